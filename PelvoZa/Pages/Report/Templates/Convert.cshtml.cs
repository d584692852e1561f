/*
 * Takes an uploaded template file on POST, hands its bytes to the template service for conversion
 * and sends the result back as a download. The download is named after the upload, with
 * "_converted" inserted before the extension. GET only copies the assessment id, result message
 * and success flag from the query into the page. When POST fails, it re-renders this page with
 * ResultMessage and ActionSuccessful set on the base page model.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ServiceLayer.Interfaces;
using PelvoZa.Helpers;

using static PelvoZa.Helpers.LoggingHelpers;

namespace PelvoZa.Pages.Report.Templates
{
    public class ConvertModel : MeldeVexPageModel
    {
        private readonly ILogger<ConvertModel> _logger;
        private readonly ITemplateService _templateService;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly IConfiguration _config;
        /// <summary>
        /// Shared by every log and error message this model writes.
        /// </summary>
        private static readonly ObjectType _objectType = ObjectType.Template;

        public ConvertModel(ILogger<ConvertModel> logger, ITemplateService templateService, IWebHostEnvironment webHostEnvironment, IConfiguration config)
        {
            _logger = logger;
            _templateService = templateService;
            _webHostEnvironment = webHostEnvironment;
            _config = config;
        }

        [BindProperty]
        public IFormFile TemplateFile { get; set; }
        public int AssessmentId { get; set; }

        public void OnGet(int assessmentId, string resultMessage = "", bool actionSuccessful = true)
        {
            this.AssessmentId = assessmentId;
            this.ResultMessage = resultMessage;
            this.ActionSuccessful = actionSuccessful;
        }

        public async Task<IActionResult> OnPostAsync(int assessmentId)
        {
            // Invalid binding re-renders this page rather than redirecting, so the error message
            // shows on the same form.
            if (!ModelState.IsValid)
            {
                ResultMessage = ErrorInvalidModelState(0, _objectType, OperationType.Convert);

                _logger.LogError(ResultMessage);

                ActionSuccessful = false;

                return Page();
            }

            try
            {
                _logger.LogDebug(InfoActionOnObject(0, _objectType, OperationType.Convert, OperationStatus.Running));

                // Example: "report.docx" gives "report_converted.docx", and a name with no
                // extension such as "report" gives "report_converted".
                string convertedFileName = Path.GetFileNameWithoutExtension(TemplateFile.FileName)
                            + "_converted"
                            + Path.GetExtension(TemplateFile.FileName);

                using (var ms = new MemoryStream())
                {
                    // The whole upload is buffered in memory because the service takes a byte
                    // array.
                    TemplateFile.CopyTo(ms);

                    byte[] fileBytes = ms.ToArray();

                    byte[] convertedFile = await _templateService.ConvertMeldeVexScanReportAssistantTemplate(fileBytes);

                    ResultMessage = "Template converted";
                    _logger.LogInformation(ResultMessage);

                    ActionSuccessful = true;

                    // A file result ends the request with the download, so the ResultMessage and
                    // ActionSuccessful set above never reach a rendered page.
                    return File(convertedFile, "application/octet-stream", convertedFileName);
                }
            }
            catch (Exception ex)
            {
                // Every failure lands here, including a null TemplateFile when nothing was
                // uploaded. The exception message is appended for the user.
                ResultMessage = "Converting template file failed!" + Environment.NewLine + ex.Message;
                _logger.LogError(ex, ResultMessage);

                ActionSuccessful = false;

                return Page();
            }
        }
    }
}
