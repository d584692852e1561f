/*
 * Serves a page for importing CSV files into an assessment. The constructor fixes the importer
 * tool and the option defaults. GET loads the importer details and echoes any earlier result
 * passed in the query. POST writes each uploaded file to a random path in the upload folder,
 * imports it with the bound Delimiter and the per-request flags, then deletes it. The per-file
 * messages are joined into one JSON reply whose success is true only if every file succeeded.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PelvoZa.Helpers;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using ServiceLayer.Importers;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace PelvoZa.Pages.Import
{
    /// <summary>
    /// Both attributes set the same byte limit, so the multipart form and the raw request body are
    /// capped alike.
    /// </summary>
    [RequestFormLimits(MultipartBodyLengthLimit = 1073741824)]
    [RequestSizeLimit(1073741824)]
    public class CsvModel : ImportBaseClass
    {
        private readonly ILogger<CsvModel> _logger;

        public CsvModel(
            ILogger<CsvModel> logger,
            Microsoft.AspNetCore.Hosting.IWebHostEnvironment webHostEnvironment,
            IImportService importService,
            IConfiguration config)
            : base(webHostEnvironment, importService, config)
        {
            _logger = logger;
            // Tool is read by both handlers: on GET it selects the importer information, and on
            // POST it selects the importer and the log text.
            Tool = ImporterHelpers.Csv;
            HideCalculateSeverityBasedOnCvssV3 = true;
            CalculateSeverityBasedOnCvssV3 = false;
            HideFilterDuplicateVulnerabilities = false;
            FilterDuplicateVulnerabilities = true;
            ApplySeverityFilter = true;
            IncludeInformationalSeverities = true;
            IncludeLowSeverities = true;
            IncludeMediumSeverities = true;
            IncludeHighSeverities = true;
            IncludeCriticalSeverities = true;
            // Comma is only the default shown on the form; on POST the posted value replaces it
            // through binding.
            Delimiter = ",";
        }

        /// <summary>
        /// actionSuccessful and resultMessage let a redirect back to this page show the outcome of
        /// an earlier action.
        /// </summary>
        public async Task<IActionResult> OnGetAsync(int assessmentId, bool actionSuccessful = false, string resultMessage = "")
        {
            _logger.LogDebug(LoggingHelpers.InfoLoadingPage($"import {Tool}", $"Assessment ID: {assessmentId}"));
            ActionSuccessful = actionSuccessful;
            ResultMessage = resultMessage;
            AssessmentId = assessmentId;
            ImporterDto = await ImportService.GetImporterInformationAsync(Tool);
            return Page();
        }


        /// <summary>
        /// Required with MaxLength(1) limits the delimiter to one character; an empty or longer
        /// value makes ModelState invalid, so POST returns the error JSON before any file is
        /// written.
        /// </summary>
        [BindProperty]
        [Required]
        [MaxLength(1)]
        public string Delimiter { get; set; }

        public async Task<JsonResult> OnPostAsync(int assessmentId, IList<IFormFile> files, bool calculateSeverityBasedOnCvssV3, bool filterDuplicateVulnerabilities, bool applySeverityFilter, bool includeInformationalSeverities, bool includeLowSeverities, bool includeMediumSeverities, bool includeHighSeverities, bool includeCriticalSeverities)
        {
            if (!ModelState.IsValid)
            {
                string errorMessage = "Import failed, model invalid";
                _logger.LogError(errorMessage);
                return new JsonResult(new { error = true, message = errorMessage, success = false });
            }
            AssessmentId = assessmentId;
            try
            {
                _logger.LogDebug($"Running {Tool} importer");
                ImporterTool = ImportService.GetImporter(Tool);
                var userResultTotal = new StringBuilder();
                var allFilesHandled = true;
                // With an empty files list the loop does nothing, and the reply has an empty
                // message and success true.
                foreach (var formFile in files)
                {
                    var destinationFilePath = GetRandomFilePathInUploadFolder();
                    // Closing the stream before the import ensures the import service can open the
                    // complete file by its path.
                    using (var stream = System.IO.File.Create(destinationFilePath))
                    {
                        formFile.CopyTo(stream);
                        stream.Flush();
                    }
                    ImportingResult results;
                    try
                    {
                        results = await ImportService.ImportCsvAsync(destinationFilePath, Delimiter, assessmentId, calculateSeverityBasedOnCvssV3, filterDuplicateVulnerabilities, applySeverityFilter, includeInformationalSeverities, includeLowSeverities, includeMediumSeverities, includeHighSeverities, includeCriticalSeverities);
                    }
                    finally
                    {
                        // The copied file is removed also when the import throws.
                        DeleteFile(destinationFilePath);
                    }
                    var userResult = ImporterHelpers.GenerateUserResponse(formFile.FileName, results);
                    userResultTotal.AppendLine(userResult);
                    // One failed file marks the whole reply unsuccessful, but the remaining files
                    // are still imported.
                    if (!results.ActionSuccessful)
                    {
                        allFilesHandled = false;
                    }
                    _logger.LogInformation($"Import result {userResult}");
                }
                return new JsonResult(new { message = userResultTotal.ToString(), success = allFilesHandled });
            }
            catch (Exception ex)
            {
                string errorMessage = $"Import failed{Environment.NewLine}{ex.Message}";
                _logger.LogError(ex, errorMessage);
                return new JsonResult(new { message = errorMessage, success = false });
            }
        }
    }
}
