/*
 * Shows the signed-in user's license, which ILicenseService loads using the user's ID and a folder
 * under the content root named by the LicenseFolder setting.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using FenveTix.Entities;
using PelvoZa.Helpers;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using static PelvoZa.Helpers.RedirectHelpers;
using static PelvoZa.Helpers.LoggingHelpers;
using Serilog;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;


namespace PelvoZa.Pages.User
{

    public class LicenseModel : MeldeVexPageModel
    {
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IConfiguration _config;
        private readonly ILicenseService _licenseService;
        private readonly ICookieService _cookieService;

        public LicenseModel(IWebHostEnvironment webHostEnvironment, IConfiguration config, ILicenseService licenseService, ICookieService cookieService)
        {
            _webHostEnvironment = webHostEnvironment;
            _config = config;
            _licenseService = licenseService;
            _cookieService = cookieService;
        }

        public LicenseDto License { get; set; }
        public string UserId { get; set; }


        public async Task<IActionResult> OnGetAsync()
        {
            var httpContext = HttpContext;
            var claimsPrincipal = httpContext.User;
            // This URI is the standard NameIdentifier claim type; if the claim is absent, userId
            // is null and is still passed to the service.
            var userId = claimsPrincipal.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value;

            // Path.Combine throws if the LicenseFolder setting is missing, and returns the setting
            // alone if it is an absolute path.
            var folderPath = Path.Combine(_webHostEnvironment.ContentRootPath, _config["LicenseFolder"]);
            License = await _licenseService.GetLicenseAsync(userId, folderPath);

            // UserId is exposed so the view can use it alongside License.
            UserId = userId;

            return Page();
        }
    }
}
