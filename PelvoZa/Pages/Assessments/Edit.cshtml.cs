/*
 * The GET handler loads one assessment and its breadcrumb for the edit form. The POST handler
 * validates the posted data and re-reads the stored assessment to confirm it exists. It then saves
 * the posted version with UpdateAsync and redirects to the View page with the outcome in the
 * route. Checks that fail before the save re-render this page, while exceptions are caught, logged
 * and turned into a failure message.
 */
using Microsoft.AspNetCore.Mvc;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using Microsoft.Extensions.Logging;

using PelvoZa.Helpers;

namespace PelvoZa.Pages.Assessments
{
    public class EditModel : MeldeVexPageModel
    {
        private readonly IMetadataService _metadataService;
        private readonly IAssessmentService _assessmentService;
        private readonly ILogger<EditModel> _logger;
        private readonly LoggingHelpers.ObjectType _objectType = LoggingHelpers.ObjectType.Assessment;

        public EditModel(
            IMetadataService metadataService,
            IAssessmentService assessmentService,
            ILogger<EditModel> logger)
        {
            _metadataService = metadataService;
            _assessmentService = assessmentService;
            _logger = logger;
        }


        [BindProperty]
        public AssessmentDto Assessment { get; set; }

        /// <summary>
        /// The message and flag parameters let a redirect from another page show its outcome here.
        /// </summary>
        public async Task<IActionResult> OnGetAsync(int assessmentId, string resultMessage = "", bool actionSuccessful = true)
        {
            ActionSuccessful = actionSuccessful;
            ResultMessage = resultMessage;

            _logger.LogDebug(LoggingHelpers.InfoLoadingPage("edit assessments", $"Assessment ID: {assessmentId}"));

            // 0 is the int default, so a missing or unbindable assessmentId stops here without
            // calling the service.
            if (assessmentId == 0)
            {
                ActionSuccessful = false;
                ResultMessage = LoggingHelpers.ErrorObjectCouldNotBeFound(assessmentId, _objectType);

                _logger.LogError(ResultMessage);
                return Page();
            }

            try
            {
                Assessment = await _assessmentService.GetAsync(assessmentId);

                // A null result means no stored assessment has this ID.
                if (Assessment == null)
                {
                    ActionSuccessful = false;
                    ResultMessage = LoggingHelpers.ErrorObjectCouldNotBeFound(assessmentId, _objectType);
                    _logger.LogError(ResultMessage);
                    return Page();
                }

                Breadcrumb = await _metadataService.GetBreadcrumbFromAssessmentIdAsync(assessmentId);

                _logger.LogInformation(LoggingHelpers.InfoActionOnObject(assessmentId, _objectType, LoggingHelpers.OperationType.Load, LoggingHelpers.OperationStatus.Successful));
            }
            catch (Exception ex)
            {
                // The exception is logged and the page still renders, showing the failure message.
                ActionSuccessful = false;
                ResultMessage = LoggingHelpers.InfoActionOnObject(assessmentId, _objectType, LoggingHelpers.OperationType.Load, LoggingHelpers.OperationStatus.Failed);
                _logger.LogError(ex, ResultMessage);
            }

            return Page();
        }

        public async Task<IActionResult> OnPostAsync(AssessmentDto assessment)
        {
            if (!ModelState.IsValid)
            {
                ActionSuccessful = false;
                ResultMessage = LoggingHelpers.ErrorInvalidModelState(assessment.Id, _objectType, LoggingHelpers.OperationType.Edit);
                _logger.LogError(ResultMessage);
                return Page();
            }

            try
            {
                _logger.LogDebug(LoggingHelpers.InfoActionOnObject(assessment.Id, _objectType, LoggingHelpers.OperationType.Edit, LoggingHelpers.OperationStatus.Running));

                // The stored copy only proves the ID exists; UpdateAsync saves the posted
                // assessment, not this copy.
                Assessment = await _assessmentService.GetAsync(assessment.Id);

                if (Assessment == null)
                {
                    ActionSuccessful = false;
                    ResultMessage = LoggingHelpers.ErrorObjectCouldNotBeFound(assessment.Id, _objectType);
                    _logger.LogError(ResultMessage);
                    return Page();
                }

                await _assessmentService.UpdateAsync(assessment);

                ActionSuccessful = true;
                ResultMessage = LoggingHelpers.InfoActionOnObject(assessment.Id, _objectType, LoggingHelpers.OperationType.Edit, LoggingHelpers.OperationStatus.Successful);
                _logger.LogInformation(ResultMessage);
            }
            catch (Exception ex)
            {
                ResultMessage = LoggingHelpers.InfoActionOnObject(assessment.Id, _objectType, LoggingHelpers.OperationType.Edit, LoggingHelpers.OperationStatus.Failed);
                _logger.LogError(ex, ResultMessage);
                ActionSuccessful = false;
            }

            // Both success and a caught exception end here, carrying the message and flag to the
            // View page.
            return RedirectToPage(RedirectHelpers.AssessmentsRedirects.View, new {assessmentId = Assessment.Id, resultMessage = ResultMessage, actionSuccessful=ActionSuccessful});
        }
    }
}
