/*
 * Serves a page that shows exporter details for an assessment and, on post, returns that
 * assessment as a downloadable SQLite file. GET loads the exporter information for the Sqlite
 * tool. POST resolves the current user, checks their license against a folder under the content
 * root named by configuration, and passes that flag to the export service. The resulting bytes are
 * sent under a random .sqlite file name, and any failure is logged and rethrown.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using FenveTix.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using PelvoZa.Helpers;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;

namespace PelvoZa.Pages.Export;

public class SqliteModel : ExportBaseClass
{
    private readonly IExportService _exportService;
    private readonly ILogger<SqliteModel> _logger;
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly ILicenseService _licenseService;
    private readonly IConfiguration _config;
    private readonly IWebHostEnvironment _webHostEnvironment;

    public SqliteModel(IExportService exportService, ILogger<SqliteModel> logger, UserManager<ApplicationUser> userManager, ILicenseService licenseService, IConfiguration config, IWebHostEnvironment webHostEnvironment)
    {
        _exportService = exportService;
        _logger = logger;
        _userManager = userManager;
        _licenseService = licenseService;
        _config = config;
        _webHostEnvironment = webHostEnvironment;
        // Both handlers use Tool for the exporter lookup and for log text.
        Tool = ExporterHelpers.Sqlite;
        HideDelimiter = true;
    }

    public async Task<IActionResult> OnGetAsync(int assessmentId)
    {
        AssessmentId = assessmentId;
        _logger.LogDebug(LoggingHelpers.InfoLoadingPage($"Export {Tool}", $"Assessment ID: {assessmentId}"));
        ExporterDto = await _exportService.GetExporterInformationAsync(Tool);
        return Page();
    }

    public async Task<IActionResult> OnPostAsync(int assessmentId)
    {
        if (!ModelState.IsValid)
        {
            _logger.LogError($"Error while trying to export {Tool}. Modelstate invalid");
            return Page();
        }

        try
        {
            // A random name such as "abcd1234.xyz" loses its extension and is joined with "sqlite"
            // to give "abcd1234.sqlite", so each download gets a fresh name.
            var filename = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            var targetFileName = string.Join(".", new[] { filename, "sqlite"});
            _logger.LogInformation($"Exporting to {Tool} to file {targetFileName}");
            
            //Check if loaded with license
            var licenseFolder = Path.Combine(_webHostEnvironment.ContentRootPath, _config["LicenseFolder"]);
            // get the current user
            var user = await _userManager.GetUserAsync(User);
            // This check must finish before the export, because its result is an argument to
            // ExportToSqliteAsync.
            var isLoadedWithLicense = await _licenseService.IsUserLicensedAsync(user!.Id, licenseFolder);

            var fileBytes = await _exportService.ExportToSqliteAsync(assessmentId, isLoadedWithLicense);

            _logger.LogInformation("File exported");
            return File(fileBytes, "application/octet-stream", targetFileName);
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"Error while exporting to {Tool}");
            // A bare throw keeps the original stack trace and leaves the response to the
            // framework's error handling after logging.
            throw;
        }
    }
}
