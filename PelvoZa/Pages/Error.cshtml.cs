/*
 * Serves an uncached error page to anyone, without an antiforgery check, naming the failed
 * request's ID.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PelvoZa.Pages;

[AllowAnonymous]
[ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
[IgnoreAntiforgeryToken]
public class ErrorModel : PageModel
{
    public string RequestId { get; set; }

    public void OnGet()
    {
        // The current Activity's ID comes first, and TraceIdentifier covers requests without one.
        RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier;
    }
}
