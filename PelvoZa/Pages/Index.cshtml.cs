using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ServiceLayer.Interfaces;

namespace PelvoZa.Pages;

/// <summary>
/// The home page. A browser that has not been told yet whether a new version is out gets the
/// answer of the update server in the cookie the layout reads, and the page again with it; later
/// visits don't ask again.
/// </summary>
public class IndexModel : PageModel
{
    private readonly IUpdaterService _updaterService;
    private readonly ICookieService _cookieService;

    public IndexModel(IUpdaterService updaterService, ICookieService cookieService)
    {
        _updaterService = updaterService;
        _cookieService = cookieService;
    }

    public async Task<IActionResult> OnGetAsync()
    {
        if (!Request.Cookies.ContainsKey("IsUpdatesAvailable"))
        {
            await _cookieService.SetUpdatesAvailableAsync(Response.Cookies, await _updaterService.CheckIfNewVersionsAreAvailable());
            return RedirectToPage();
        }
        return Page();
    }
}
