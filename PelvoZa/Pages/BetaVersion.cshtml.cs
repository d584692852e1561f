/*
 * Razor page model for the beta version page, reachable without signing in.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PelvoZa.Pages
{
    [AllowAnonymous]
    public class BetaVersionModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
