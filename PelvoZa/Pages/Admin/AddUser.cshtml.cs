/*
 * Creates a user from an admin form. GET prepares an empty UserDto, POST checks model validity and
 * matching passwords, then passes the DTO to the user service and redirects to UserManagement with
 * a message and success flag.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;

namespace PelvoZa.Pages.Admin
{
    public class AddUserModel : PageModel
    {
        private readonly IUserService _userService;

        public AddUserModel(IUserService userService)
        {
            _userService = userService;
        }

        /// <summary>
        /// The posted form is bound into this before OnPostAsync runs.
        /// </summary>
        [BindProperty]
        public UserDto UserDto { get; set; }

        public IActionResult OnGet()
        {
            UserDto = new UserDto();
            return Page();
        }

        public async Task<IActionResult> OnPostAsync()
        {
            if (!ModelState.IsValid)
            {
                return Page();
            }

            // Validate password and confirm password
            if(UserDto.Password !=  UserDto.ConfirmPassword)
            {
               // The empty key attaches the error to the whole model rather than one field.
               ModelState.AddModelError("", "Error, passwords does not match!");
               return Page();
            }

            var result = await _userService.AddUserAsync(UserDto);

            bool succeeded = false;
            string message;

            if (result.Succeeded)
            {
                succeeded = true;
                message = "User " + UserDto.UserName + " added successfully.";
            }
            else
            {
                succeeded = false;
                // Two failure descriptions, for example, become one two-line message.
                message = string.Join(Environment.NewLine, result.Errors.Select(e => e.Description));
            }

            // Both values travel as route values, so the target page must read them from the
            // request.
            return RedirectToPage("./UserManagement", new { resultMessage = message, actionSuccessful = succeeded });
        }

        
    }
}
