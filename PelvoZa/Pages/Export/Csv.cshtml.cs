/*
 * The GET handler fills the shared export form with the CSV exporter's details and a comma as the
 * default delimiter. The POST handler checks the user's licence and passes the result, along with
 * the posted delimiter, to the export service, then sends the returned bytes as a download.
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
/// Exports the assessment's findings to a CSV file with the chosen delimiter.
/// </summary>
public class CsvModel(IExportService exportService, ILogger<CsvModel> logger, UserManager<ApplicationUser> userManager, ILicenseService licenseService, IConfiguration config, IWebHostEnvironment webHostEnvironment)
    : ExportBaseClass
{
    public async Task<IActionResult> OnGetAsync(int assessmentId)
    {
        AssessmentId = assessmentId;
        Tool = ExporterHelpers.Csv;
        Delimiter = ",";
        logger.LogDebug(InfoLoadingPage($"Export {Tool}", $"Assessment ID: {assessmentId}"));
        ExporterDto = await exportService.GetExporterInformationAsync(Tool);
        return Page();
    }

    public async Task<IActionResult> OnPostAsync(int assessmentId, string delimiter)
    {
        var licenseFolder = Path.Combine(webHostEnvironment.ContentRootPath, config["LicenseFolder"]);
        var user = await userManager.GetUserAsync(User);
        // user.Id needs a signed-in user; the licence folder comes from the LicenseFolder setting
        // under the content root.
        var isLoadedWithLicense = await licenseService.IsUserLicensedAsync(user.Id, licenseFolder);

        var fileBytes = await exportService.ExportToCsvAsync(assessmentId, delimiter, isLoadedWithLicense);
        logger.LogInformation($"Assessment {assessmentId} exported to {ExporterHelpers.Csv}");
        // A random base name with its extension swapped for .csv gives each download a fresh name,
        // such as x2k4m9qa.csv.
        var targetFileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".csv";
        return File(fileBytes, "text/csv", targetFileName);
    }
}
