/*
 * Shows one assessment for confirmation and then deletes it. The GET handler loads the assessment
 * and its breadcrumb; a failure sets ResultMessage and ActionSuccessful and still renders the page
 * rather than returning an error status. The POST handler deletes the assessment by the posted id,
 * then redirects to its project's assessment list with the outcome as route values, so the list
 * page can show the message.
 */
using Microsoft.AspNetCore.Mvc;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using Microsoft.Extensions.Logging;

using PelvoZa.Helpers;

namespace PelvoZa.Pages.Assessments
{
    public class DeleteModel : MeldeVexPageModel
    {
        private readonly IMetadataService _metadataService;
        private readonly IAssessmentService _assessmentService;
        private readonly ILogger<DeleteModel> _logger;
        /// <summary>
        /// Every LoggingHelpers message on this page gets this object kind, so each message names
        /// an assessment.
        /// </summary>
        private readonly LoggingHelpers.ObjectType _objectType = LoggingHelpers.ObjectType.Assessment;

        public DeleteModel(IMetadataService metadataService, IAssessmentService assessmentService, ILogger<DeleteModel> logger)
        {
            _metadataService = metadataService;
            _assessmentService = assessmentService;
            _logger = logger;
        }

        /// <summary>
        /// Bound on POST, so values the form posts for it, such as ProjectId, are set before
        /// OnPostAsync runs.
        /// </summary>
        [BindProperty]
        public AssessmentDto Assessment { get; set; }

        /// <summary>
        /// resultMessage and actionSuccessful pass on an earlier outcome to the page; the checks
        /// below overwrite them when something fails.
        /// </summary>
        public async Task<IActionResult> OnGetAsync(int assessmentId, string resultMessage = "", bool actionSuccessful = true)
        {
            ResultMessage = resultMessage;
            ActionSuccessful = actionSuccessful;
            _logger.LogDebug(LoggingHelpers.InfoLoadingPage("delete assessments", $"Assessment ID: {assessmentId}"));

            // Model binding leaves an int at 0 when the value is missing or not a number, so 0
            // counts as not found and the service is never called.
            if (assessmentId == 0)
            {
                ResultMessage = LoggingHelpers.ErrorObjectCouldNotBeFound(assessmentId, _objectType);

                _logger.LogError(ResultMessage);

                ActionSuccessful = false;
                return Page();
            }

            try
            {
                Assessment = await _assessmentService.GetAsync(assessmentId);

                if (Assessment == null)
                {
                    ResultMessage = LoggingHelpers.ErrorObjectCouldNotBeFound(assessmentId, _objectType);
                    _logger.LogError(ResultMessage);

                    ActionSuccessful = false;
                    return Page();
                }

                // Loaded only after the assessment is found; if this throws, the catch marks the
                // load as failed even though Assessment is already set.
                Breadcrumb = await _metadataService.GetBreadcrumbFromAssessmentIdAsync(assessmentId);

                _logger.LogInformation(LoggingHelpers.InfoActionOnObject(assessmentId, _objectType, LoggingHelpers.OperationType.Load, LoggingHelpers.OperationStatus.Successful));
            }
            catch (Exception ex)
            {
                ActionSuccessful = false;
                ResultMessage = LoggingHelpers.InfoActionOnObject(assessmentId, _objectType, LoggingHelpers.OperationType.Load, LoggingHelpers.OperationStatus.Failed);
                _logger.LogError(ex, ResultMessage);
            }



            return Page();
        }

        /// <summary>
        /// Checks run in order (model state, then id, then the lookup), and each failure returns
        /// before anything is deleted.
        /// </summary>
        public async Task<IActionResult> OnPostAsync(int id)
        {
            if (!ModelState.IsValid)
            {
                ResultMessage = LoggingHelpers.ErrorInvalidModelState(id, _objectType, LoggingHelpers.OperationType.Delete);
                _logger.LogError(ResultMessage);
                ActionSuccessful = false;
                return Page();
            }

            if (id == 0)
            {
                ResultMessage = LoggingHelpers.ErrorObjectCouldNotBeFound(id, _objectType);
                _logger.LogError(ResultMessage);
                ActionSuccessful = false;
                return Page();
            }

            // The project posted by the form, kept when the assessment is already gone.
            int projectId = Assessment.ProjectId;
            try
            {
                _logger.LogDebug(LoggingHelpers.InfoActionOnObject(id, _objectType, LoggingHelpers.OperationType.Delete, LoggingHelpers.OperationStatus.Running));

                // Reloaded by id instead of trusting the bound Assessment. If it is not found,
                // reading ProjectId throws, and the catch reports a failed delete.
                AssessmentDto assessment = await _assessmentService.GetAsync(id);
                projectId = assessment.ProjectId;

                // The service's bool alone decides success; false is logged as an error but still
                // leads to the same redirect.
                ActionSuccessful = await _assessmentService.DeleteAsync(assessment);


                if(ActionSuccessful) { 
                    ResultMessage = LoggingHelpers.InfoActionOnObject(id, _objectType, LoggingHelpers.OperationType.Delete, LoggingHelpers.OperationStatus.Successful);
                    _logger.LogInformation(ResultMessage);
                }
                else { 
                    ResultMessage = LoggingHelpers.InfoActionOnObject(id, _objectType, LoggingHelpers.OperationType.Delete, LoggingHelpers.OperationStatus.Failed);
                    _logger.LogError(ResultMessage);
                }
            }
            catch (Exception ex)
            {
                ResultMessage = LoggingHelpers.InfoActionOnObject(id, _objectType, LoggingHelpers.OperationType.Delete, LoggingHelpers.OperationStatus.Failed);
                _logger.LogError(ex, ResultMessage);
                ActionSuccessful = false;
            }

            // Success and failure both go to the list of the project found above. For example,
            // deleting assessment 7 of project 3 redirects with projectId=3 and the outcome in the
            // query string.
            return RedirectToPage(RedirectHelpers.AssessmentsRedirects.List, new { projectId = projectId, actionSuccessful = ActionSuccessful, resultMessage = ResultMessage});
        }
    }
}
