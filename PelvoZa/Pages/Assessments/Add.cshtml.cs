/*
 * The GET handler prepares a blank assessment tied to the project from the query and loads that
 * project's breadcrumb. The POST handler validates the form, adds the assessment through the
 * service and, on success, redirects to the new assessment's Select page. A failed check
 * re-renders this page with ResultMessage and ActionSuccessful set. An exception instead redirects
 * to the project's assessment list with those values in the route. Every outcome is logged with a
 * LoggingHelpers message.
 */
using Microsoft.AspNetCore.Mvc;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using Microsoft.Extensions.Logging;

using PelvoZa.Helpers;

namespace PelvoZa.Pages.Assessments
{
    public class AddModel : MeldeVexPageModel
    {
        private readonly IMetadataService _metadataService;
        private readonly IAssessmentService _assessmentService;
        private readonly ILogger<AddModel> _logger;
        /// <summary>
        /// Makes every message built on this page name an assessment.
        /// </summary>
        private readonly LoggingHelpers.ObjectType _objectType = LoggingHelpers.ObjectType.Assessment;

        public AddModel(
            IMetadataService metadataService,
            IAssessmentService assessmentService,
            ILogger<AddModel> logger)
        {
            _metadataService = metadataService;
            _assessmentService = assessmentService;
            _logger = logger;
        }

        [BindProperty]
        public AssessmentDto Assessment {  get; set; }

        public async Task<IActionResult> OnGetAsync(
            int projectId,
            string resultMessage = "",
            bool actionSuccessful = true)
        {
            ResultMessage = resultMessage;
            ActionSuccessful = actionSuccessful;

            _logger.LogDebug(LoggingHelpers.InfoLoadingPage("add assessment", $"Project ID: {projectId}"));

            // 0 is the int default, so a missing or unbindable projectId ends here. The page then
            // renders with neither Assessment nor Breadcrumb set.
            if (projectId == 0)
            {
                ResultMessage = LoggingHelpers.ErrorObjectCouldNotBeFound(projectId, _objectType);
                ActionSuccessful = false;
                _logger.LogError(ResultMessage);
                return Page();
            }

            Breadcrumb = await _metadataService.GetBreadcrumbFromProjectIdAsync(projectId);

            Assessment = new AssessmentDto();
            // Preset so the new assessment starts under the requested project.
            Assessment.ProjectId = projectId;

            return Page();
        }

        public async Task<IActionResult> OnPostAsync(AssessmentDto assessment)
        {
            // OnGetAsync is not run again, so the re-rendered form has no Breadcrumb.
            if (!ModelState.IsValid)
            {
                ResultMessage = LoggingHelpers.ErrorInvalidModelState(assessment.Id, _objectType, LoggingHelpers.OperationType.Add);
                _logger.LogError(ResultMessage);
                ActionSuccessful = false;
                return Page();
            }

            try
            {
                _logger.LogDebug(LoggingHelpers.InfoActionOnObject(assessment.Id, _objectType, LoggingHelpers.OperationType.Add, LoggingHelpers.OperationStatus.Running));

                int newId = await _assessmentService.AddAsync(assessment);

                // A returned ID of 0 counts as a failed add and is reported with the posted
                // assessment's ID.
                if (newId == 0)
                {
                    ResultMessage = LoggingHelpers.ErrorObjectCouldNotBeFound(assessment.Id, _objectType);
                    ActionSuccessful = false;
                    _logger.LogError(ResultMessage);
                    return Page();
                }

                ActionSuccessful = true;
                ResultMessage = LoggingHelpers.InfoActionOnObject(newId, _objectType, LoggingHelpers.OperationType.Add, LoggingHelpers.OperationStatus.Successful);
                _logger.LogInformation(ResultMessage);

                // Success leaves this page, and the route carries only the new ID to select.
                return RedirectToPage(RedirectHelpers.AssessmentsRedirects.Select, new { assessmentId = newId });
            }
            catch (Exception ex)
            {
                ActionSuccessful = false;
                ResultMessage = LoggingHelpers.InfoActionOnObject(assessment.Id, _objectType, LoggingHelpers.OperationType.Add, LoggingHelpers.OperationStatus.Failed);
                _logger.LogError(ex, ResultMessage);
                // The failure message and flag travel as route values to the list of the posted
                // assessment's project.
                return RedirectToPage(RedirectHelpers.AssessmentsRedirects.List, new { projectId = assessment.ProjectId, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
            }
        }
    }
}
