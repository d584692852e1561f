/*
 * Razor page model whose GET handler does nothing but render the page.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PelvoZa.Pages.User;

public class AccessDeniedModel : PageModel
{
    public void OnGet()
    {
        
    }

}
