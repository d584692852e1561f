/*
 * The GET handler fills the shared export form for the Nessus exporter with the delimiter field
 * hidden. The POST handler checks whether the signed-in user is licensed against the configured
 * license folder. It then has the export service build the file and returns it as a download under
 * a random .nessus name.
 */
using FenveTix.Entities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using static PelvoZa.Helpers.LoggingHelpers;

namespace PelvoZa.Pages.Export;

/// <summary>
/// Exports the assessment's hosts and findings to a .nessus file.
/// </summary>
public class NessusModel(IExportService exportService, ILogger<NessusModel> logger, UserManager<ApplicationUser> userManager, ILicenseService licenseService, IConfiguration config, IWebHostEnvironment webHostEnvironment)
    : ExportBaseClass
{
    public async Task<IActionResult> OnGetAsync(int assessmentId)
    {
        AssessmentId = assessmentId;
        Tool = ExporterHelpers.Nessus;
        // A .nessus file has no delimiter, so the shared export form hides that field.
        HideDelimiter = true;
        logger.LogDebug(InfoLoadingPage($"Export {Tool}", $"Assessment ID: {assessmentId}"));
        ExporterDto = await exportService.GetExporterInformationAsync(Tool);
        return Page();
    }

    public async Task<IActionResult> OnPostAsync(int assessmentId)
    {
        // LicenseFolder is resolved under the content root.
        var licenseFolder = Path.Combine(webHostEnvironment.ContentRootPath, config["LicenseFolder"]);
        var user = await userManager.GetUserAsync(User);
        // The result only travels on to ExportToNessusAsync, which decides its effect on the file.
        var isLoadedWithLicense = await licenseService.IsUserLicensedAsync(user.Id, licenseFolder);

        var fileBytes = await exportService.ExportToNessusAsync(assessmentId, isLoadedWithLicense);
        logger.LogInformation($"Assessment {assessmentId} exported to {ExporterHelpers.Nessus}");
        // A random name such as "a1b2c3d4.e5f" becomes "a1b2c3d4.nessus".
        var targetFileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".nessus";
        // The download is served with the XML media type.
        return File(fileBytes, "application/xml", targetFileName);
    }
}
