using Microsoft.AspNetCore.Mvc.RazorPages;
using ServiceLayer.DTOs;

namespace PelvoZa.Pages;

/// <summary>
/// Base of the site's pages: the outcome of the last action, shown by the layout, and the trail
/// from the project down to what the page shows.
/// </summary>
public class MeldeVexPageModel : PageModel
{
    public string ResultMessage { get; set; }
    public bool ActionSuccessful { get; set; }
    public BreadcrumbDto Breadcrumb { get; set; }
}
