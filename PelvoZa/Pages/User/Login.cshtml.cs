/*
 * Checks the e-mail and password against the Identity store through SignInManager. On failure it
 * shows one shared error. On success it redirects only to a local return URL and otherwise to the
 * site root.
 */
using System.ComponentModel.DataAnnotations;
using FenveTix.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace PelvoZa.Pages.User;

/// <summary>
/// Signs a user in with the e-mail and password of the account.
/// </summary>
[AllowAnonymous]
public class LoginModel : PageModel
{
    private readonly SignInManager<ApplicationUser> _signInManager;
    private readonly ILogger<LoginModel> _logger;

    public LoginModel(SignInManager<ApplicationUser> signInManager, ILogger<LoginModel> logger)
    {
        _signInManager = signInManager;
        _logger = logger;
    }

    [BindProperty, Required, Display(Name = "E-mail")]
    public string Email { get; set; }

    [BindProperty, Required, DataType(DataType.Password)]
    public string Password { get; set; }

    /// <summary>
    /// SupportsGet lets the return URL arrive in the GET query string, so it is still bound when
    /// the form posts back.
    /// </summary>
    [BindProperty(SupportsGet = true)]
    public string ReturnUrl { get; set; }

    public void OnGet()
    {
    }

    public async Task<IActionResult> OnPostAsync()
    {
        if (!ModelState.IsValid)
        {
            return Page();
        }

        // The two false arguments make the sign-in cookie non-persistent and keep failed attempts
        // from counting towards lockout.
        var result = await _signInManager.PasswordSignInAsync(Email, Password, false, false);
        if (!result.Succeeded)
        {
            _logger.LogWarning($"Sign-in failed for {Email}");
            // The empty key makes this a model-level error. The same text covers an unknown e-mail
            // and a wrong password.
            ModelState.AddModelError(string.Empty, "Invalid e-mail or password.");
            return Page();
        }

        _logger.LogInformation($"{Email} signed in");
        // Url.IsLocalUrl is false for null, empty or off-site values, and LocalRedirect throws on
        // a non-local URL, so those values fall back to "/".
        return LocalRedirect(Url.IsLocalUrl(ReturnUrl) ? ReturnUrl : "/");
    }
}
