/*
 * Closes the currently open assessment by having the cookie service update the response cookies,
 * then sends the user back to the assessment list of the given project. Progress is logged as
 * running, then as successful or failed. If anything throws, the exception is caught and the user
 * is sent to the same list page with a failure flag and message attached as route values.
 */
using Microsoft.AspNetCore.Mvc;
using ServiceLayer.Interfaces;
using Microsoft.Extensions.Logging;

using PelvoZa.Helpers;

namespace PelvoZa.Pages.Assessments
{
    public class CloseModel : MeldeVexPageModel
    {
        
        private readonly ICookieService _cookieService;
        private readonly ILogger<CloseModel> _logger;
        /// <summary>
        /// Fixed object type passed into every log message so each one describes an assessment.
        /// </summary>
        private readonly LoggingHelpers.ObjectType _objectType = LoggingHelpers.ObjectType.Assessment;


        public CloseModel(ICookieService cookieService, ILogger<CloseModel> logger)
        {
            _cookieService = cookieService;
            _logger = logger;
        }

        public async Task<ActionResult> OnGetAsync(int assessmentId, int projectId)
        {
            try
            {
                _logger.LogDebug(LoggingHelpers.InfoActionOnObject(assessmentId, _objectType, LoggingHelpers.OperationType.Close, LoggingHelpers.OperationStatus.Running));

                // Only the response cookie collection is passed in; assessmentId is used solely in
                // log messages, not to choose what is closed.
                await _cookieService.CloseAssessmentAsync(Response.Cookies);

                _logger.LogInformation(LoggingHelpers.InfoActionOnObject(assessmentId, _objectType, LoggingHelpers.OperationType.Close, LoggingHelpers.OperationStatus.Successful));
                // On success no result values are passed, so the list page receives only
                // projectId.
                return RedirectToPage(RedirectHelpers.AssessmentsRedirects.List, new { projectId = projectId });
            }
            catch (Exception ex)
            {
                ActionSuccessful = false;
                ResultMessage = LoggingHelpers.InfoActionOnObject(assessmentId, _objectType, LoggingHelpers.OperationType.Close, LoggingHelpers.OperationStatus.Failed);
                _logger.LogError(ex, ResultMessage);

                return RedirectToPage(RedirectHelpers.AssessmentsRedirects.List, new { projectId = projectId, actionSuccessful = ActionSuccessful, resultMessage = ResultMessage });
            }
        }
    }
}
