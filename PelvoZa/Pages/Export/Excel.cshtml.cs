/*
 * The GET handler fills the shared export form for the Excel exporter, hides the delimiter field
 * and lists the saved profiles. The POST handler loads the chosen profile and checks whether the
 * signed-in user is licensed against the license folder. The export service then builds the
 * workbook, which is returned as a download under a random name. A missing profile re-runs the GET
 * handler, so the form reappears with the error.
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
/// Exports the assessment to an .xlsx workbook holding the columns of the chosen Excel export
/// profile.
/// </summary>
public class ExcelModel(IExportService exportService, IExcelExportProfileService excelExportProfileService, ILogger<ExcelModel> logger, UserManager<ApplicationUser> userManager, ILicenseService licenseService, IConfiguration config, IWebHostEnvironment webHostEnvironment)
    : ExportBaseClass
{
    public async Task<IActionResult> OnGetAsync(int assessmentId)
    {
        AssessmentId = assessmentId;
        Tool = ExporterHelpers.Excel;
        // A workbook has no delimiter, so the shared export form hides that field.
        HideDelimiter = true;
        logger.LogDebug(InfoLoadingPage($"Export {Tool}", $"Assessment ID: {assessmentId}"));
        ExporterDto = await exportService.GetExporterInformationAsync(Tool);
        ExcelExportProfiles = await excelExportProfileService.GetExcelExportProfilesAsync();
        return Page();
    }

    public async Task<IActionResult> OnPostAsync(int assessmentId, int excelExportProfileId)
    {
        var profile = await excelExportProfileService.GetExcelExportProfileAsync(excelExportProfileId);
        if (profile == null)
        {
            ActionSuccessful = false;
            ResultMessage = ErrorObjectCouldNotBeFound(excelExportProfileId, ObjectType.ExcelExportProfile);
            logger.LogError(ResultMessage);
            // OnGetAsync leaves ResultMessage and ActionSuccessful alone, so the error set above
            // shows on the re-rendered form.
            return await OnGetAsync(assessmentId);
        }

        // LicenseFolder is resolved under the content root.
        var licenseFolder = Path.Combine(webHostEnvironment.ContentRootPath, config["LicenseFolder"]);
        var user = await userManager.GetUserAsync(User);
        // The license result only travels on to the export service, which decides what it changes
        // in the workbook.
        var isLoadedWithLicense = await licenseService.IsUserLicensedAsync(user.Id, licenseFolder);

        // The profile names either the columns to leave out or the only columns to keep.
        var fileBytes = await exportService.ExportToExcelAsync(assessmentId, isLoadedWithLicense, profile.IncludeAllColumnsExcept, !profile.IncludeAllColumnsExcept, profile.SelectedColumns);
        logger.LogInformation($"Assessment {assessmentId} exported to {ExporterHelpers.Excel} with the profile {profile.Name}");
        // A random name such as "a1b2c3d4.e5f" loses its extension and becomes "a1b2c3d4.xlsx".
        var targetFileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".xlsx";
        // The standard media type for .xlsx workbooks.
        return File(fileBytes, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", targetFileName);
    }
}
