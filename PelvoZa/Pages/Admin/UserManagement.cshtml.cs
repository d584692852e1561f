/*
 * Handles the admin page that lists users. A GET loads one page of users sorted by user name,
 * attaches each user's license from a folder under the content root, and reads whether
 * self-registration is enabled. Any result message and success flag passed to the handler are kept
 * for display.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using PelvoZa.Helpers;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;

namespace PelvoZa.Pages.Admin
{
    /// <summary>
    /// Only callers satisfying the "AllowedToManageUsers" policy reach this page's handlers.
    /// </summary>
    [Authorize("AllowedToManageUsers")]
    public class UsersManagementModel : MeldeVexPageModel
    {
        private readonly IUserService _userService;
        private readonly ILicenseService _licenseService;
        private readonly IConfiguration _config;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IConfigurationService _configurationService;

        public UsersManagementModel(IUserService userService,
        ILicenseService licenseService,
         IConfiguration config, IWebHostEnvironment webHostEnvironment,
        IConfigurationService configurationService)
        {
            _userService = userService;
            _licenseService = licenseService;
            _config = config;
            _webHostEnvironment = webHostEnvironment;
            _configurationService = configurationService;
        }

        public async Task<IActionResult> OnGetAsync(string resultMessage = "", bool actionSuccessful = true)
        {
            // Requests a single page of at most 50 users, ordered by the UserName column.
            PaginationAndSortingParameters param = new()
            {
                PageSize = 50,
                SortColumn = "UserName"
            };

            Users = await _userService.GetAsync(param);

            // A relative LicenseFolder setting resolves inside the application's content root.
            string licensePath = Path.Combine(_webHostEnvironment.ContentRootPath, _config["LicenseFolder"]!);

            // Licenses are awaited one user at a time and stored on each DTO for rendering.
            foreach (var user in Users)
            {
                var license = await _licenseService.GetLicenseAsync(user.Id, licensePath);

                user.License = license;
            }

            IsUserRegistrationAllowed = await _configurationService.AreUsersAllowedToRegisterAsync();

            // With the defaults, no message is shown and the outcome counts as successful.
            ResultMessage = resultMessage;
            ActionSuccessful = actionSuccessful;
            return Page();
        }

        public List<ServiceLayer.DTOs.UserDto> Users { get; set; }

        public bool IsUserRegistrationAllowed { get; set; }
    }
}
