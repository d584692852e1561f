/*
 * Renders a report-creation page for one template and one assessment, then returns the finished
 * report as a .docx download. The GET handler fills the display properties from the template and
 * assessment services and loads the assessment statistics. The POST handler resolves the template
 * file and the license folder from configuration and checks whether the signed-in user is
 * licensed. It then passes the template file and the license flag to the report service. Failures
 * on GET are logged and rethrown, while failures on POST become a page message through
 * ResultMessage and ActionSuccessful.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using FenveTix.Entities;
using PelvoZa.Helpers;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using System.ComponentModel;

namespace PelvoZa.Pages.Report;

public class CreateModel : MeldeVexPageModel
{
    private readonly IConfiguration _config;
    private readonly IWebHostEnvironment _webHostEnvironment;
    private readonly ITemplateService _templateService;
    private readonly IAssessmentService _assessmentService;
    private readonly IReportService _reportService;
    private readonly ILogger<CreateModel> _logger;
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly ILicenseService _licenseService;

    /// <summary>
    /// Statistics is the only bound property, so the ModelState check in OnPostAsync covers what is
    /// posted for it. The properties below are set only during GET and are not posted back.
    /// </summary>
    [BindProperty]
    public StatisticsDto Statistics { get; set; }

    public int TemplateId { get; set; }
    [DisplayName("Template name")]
    public string TemplateName { get; set; }
    [DisplayName("Template version")]
    public string TemplateVersion { get; set; }
    public int AssessmentId { get; set; }
    [DisplayName("Assessment name")]
    public string AssessmentName { get; set; }


    public CreateModel(
        IConfiguration config,
        IWebHostEnvironment webHostEnvironment,
        ITemplateService templateService,
        IAssessmentService assessmentService,
        IReportService reportService,
        ILogger<CreateModel> logger,
        UserManager<ApplicationUser> userManager,
        ILicenseService licenseService)
    {
        _config = config;
        _webHostEnvironment = webHostEnvironment;
        _templateService = templateService;
        _assessmentService = assessmentService;
        _reportService = reportService;
        _logger = logger;
        _userManager = userManager;
        _licenseService = licenseService;
    }

    public async Task<IActionResult> OnGetAsync(int templateId, int assessmentId)
    {
        try
        {
            _logger.LogDebug(LoggingHelpers.InfoLoadingPage("create report", $"Template ID: {templateId}, Assessment ID: {assessmentId}"));

            TemplateId = templateId;
            AssessmentId = assessmentId;

            var template = await _templateService.GetAsync(templateId);
            TemplateName = template.Name;
            TemplateVersion = template.Version;

            var assessment = await _assessmentService.GetAsync(assessmentId);
            AssessmentName = assessment.Name;

            Statistics = await _assessmentService.GetStatisticsAsync(assessmentId);

            _logger.LogInformation("Loaded create report");

            return Page();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not load create report");
            // Rethrowing after logging hands the failure to the app's exception handling instead
            // of rendering a partly filled page.
            throw;
        }
    }

    public async Task<IActionResult> OnPostAsync(int templateId, int assessmentId)
    {
        // Invalid posted statistics re-render the page without building a report.
        if (!ModelState.IsValid)
        {
            return Page();
        }

        try
        {
            var template = await _templateService.GetAsync(templateId);

            // The template files sit under the web root, in the folder formed from the two
            // configured relative paths. A missing key hands Path.Combine a null argument, which
            // throws and is caught below.
            string templatesFilesFolder = Path.Combine(_webHostEnvironment.WebRootPath,
                _config["TemplatesFolder"],
                _config["TemplatesFilesRelativeFolder"]);

            var templateFile = await _templateService.GetTemplateFileAsync(templateId, templatesFilesFolder);

            // The license folder is resolved under the content root rather than the web root,
            // unlike the template folder.
            string licenseFolder = Path.Combine(_webHostEnvironment.ContentRootPath, _config["LicenseFolder"]);

            var user = await _userManager.GetUserAsync(User);
            bool isUserLicensed = await _licenseService.IsUserLicensedAsync(user.Id, licenseFolder);

            var reportCreationStopWatch = new System.Diagnostics.Stopwatch();
            reportCreationStopWatch.Start();

            // The report service receives the license flag along with the template file, and
            // decides there how the flag affects the output.
            var reportBytes = await _reportService.CreateReportAsync(assessmentId, templateId, templateFile, isUserLicensed);

            reportCreationStopWatch.Stop();
            var timeElapsed = reportCreationStopWatch.Elapsed;

            ActionSuccessful = true;
            // The download name comes from the template name plus .docx, passed through
            // GenerateFileName. The octet-stream content type makes the browser save the file
            // rather than show it.
            var fileName = _templateService.GenerateFileName($"{template.Name}.docx");
            return File(reportBytes, "application/octet-stream", fileName);
        }
        catch (Exception ex)
        {
            // A locked template file surfaces as an exception whose message contains this phrase,
            // matched ignoring case. Only then is the Word hint appended to the shown message.
            if (ex.Message.Contains("because it is being used by another process.", StringComparison.InvariantCultureIgnoreCase))
            {
                ResultMessage = ex.Message + " This normally happens when an user has the template opened in Microsoft Word.";
            }
            else
            {
                ResultMessage = ex.Message;
            }
            ActionSuccessful = false;
        }

        // This is reached only after a failed creation, so the page is re-rendered to show
        // ResultMessage.
        return Page();
    }
}
