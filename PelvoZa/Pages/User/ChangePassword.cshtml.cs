/*
 * Lets the signed-in user change their password through ASP.NET Core Identity. OnPostAsync reads
 * the user ID from the NameIdentifier claim. It then checks model validation, the new and confirm
 * match, that the user exists and that the current password is right, before calling
 * ChangePasswordAsync. Each failure sets ActionSuccessful to false, logs ResultMessage as an error
 * and re-renders this page. Success logs the message and redirects to the manage page with the
 * message and flag.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using FenveTix.Entities;
using PelvoZa.Helpers;
using static PelvoZa.Helpers.LoggingHelpers;
using static PelvoZa.Helpers.RedirectHelpers;

namespace PelvoZa.Pages.User
{
    public class ChangePasswordModel : MeldeVexPageModel
    {
        /// <summary>
        /// Passed to ErrorInvalidModelState to tag the message built when model validation fails.
        /// </summary>
        private readonly ObjectType _objectType = ObjectType.User;

        private readonly ILogger<ChangePasswordModel> _logger;
        private readonly UserManager<ApplicationUser> _userManager;

        public ChangePasswordModel(ILogger<ChangePasswordModel> logger, UserManager<ApplicationUser> userManager)
        {
            _logger = logger;
            _userManager = userManager;
        }

        [BindProperty]
        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Current password")]
        public string CurrentPassword { get; set; }

        [BindProperty]
        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "New password")]
        public string NewPassword { get; set; }

        [BindProperty]
        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Confirm new password")]
        [Compare("NewPassword", ErrorMessage = "The new password and confirmation password do not match.")]
        public string NewPasswordConfirm { get; set; }


        public async Task<IActionResult> OnGetAsync()
        {
            return Page();
        }

        /// <summary>
        /// These parameters are bound by name from the same posted form as the bound properties,
        /// and every check after model validation uses the parameters.
        /// </summary>
        public async Task<IActionResult> OnPostAsync(string? currentPassword, string? newPassword, string? newPasswordConfirm)
        {
            var userId = User.FindFirst(ClaimTypes.NameIdentifier)?.Value;


            if (!ModelState.IsValid)
            {
                ActionSuccessful = false;
                ResultMessage = ErrorInvalidModelState(userId, _objectType, OperationType.PasswordReset);
                _logger.LogError(ResultMessage);
                return Page();
            }

            if (newPassword != newPasswordConfirm)
            {
                ActionSuccessful = false;
                ResultMessage = "The new password and confirmation password do not match.";
                _logger.LogError(ResultMessage);
                return Page();
            }

            var user = await _userManager.FindByIdAsync(userId);
            if (user == null)
            {
                ActionSuccessful = false;
                ResultMessage = "Could not find the current user with ID: " + userId;

                _logger.LogError(ResultMessage);
                return Page();
            }

            // Checking the current password first gives a wrong password its own message before
            // ChangePasswordAsync is tried.
            var passwordCorrect = await _userManager.CheckPasswordAsync(user, currentPassword);

            if (passwordCorrect == false)
            {
                ActionSuccessful = false;
                ResultMessage = "The current password is incorrect";

                _logger.LogError(ResultMessage);
                return Page();
            }

            var result = await _userManager.ChangePasswordAsync(user, currentPassword, newPassword);

            if (!result.Succeeded)
            {
                ActionSuccessful = false;
                // Error descriptions are appended with a trailing space each, so two errors A and
                // B give "Password change failed: A B ".
                ResultMessage = "Password change failed: ";
                foreach (var error in result.Errors)
                {
                    ResultMessage += error.Description + " ";
                }

                _logger.LogError(ResultMessage);
                return Page();
            }

            ActionSuccessful = true;
            ResultMessage = "Password changed successfully";

            _logger.LogInformation(ResultMessage);

            // Redirecting after success means a browser refresh does not re-post the form; message
            // and success travel to the manage page as route values.
            return RedirectToPage(UserRedirects.Manage, new
            {
                message = ResultMessage,
                success = ActionSuccessful
            });
        }
    }
}
