/*
 * Razor page model that copies the bound userId parameter into UserId for the view.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PelvoZa.Pages.User;

public class DemoModeModel : PageModel
{
    public async Task<IActionResult> OnGetAsync(string userId)
    {
        UserId = userId;

        return Page();
    }

    public string UserId { get; set; }
}
