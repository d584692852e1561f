/*
 * Backs a form for creating a host under an assessment. The GET handler prepares an empty host
 * tied to the assessment and loads its breadcrumb. The POST handler stamps the assessment ID onto
 * the submitted host and saves it through the host service. The outcome lives in the inherited
 * ActionSuccessful and ResultMessage properties. After a save attempt, both are passed as route
 * values to the hosts list page, whose GET handler reads them back; validation failures re-render
 * this page directly instead.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using PelvoZa.Helpers;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using static PelvoZa.Helpers.RedirectHelpers;
using static PelvoZa.Helpers.LoggingHelpers;

namespace PelvoZa.Pages.Hosts
{
    public class AddModel(IMetadataService metadataService, IHostService hostService, ILogger<AddModel> logger) : MeldeVexPageModel
    {
        #region private fields
        private readonly IMetadataService _metadataService = metadataService;
        private readonly IHostService _hostService = hostService;
        private readonly ILogger<AddModel> _logger = logger;
        private readonly ObjectType _objectType = ObjectType.Host;
        #endregion


        #region bound properties
        public int AssessmentId { get; set; }
        public HostDto Host { get; set; }
        #endregion


        #region public methods
        public async Task<IActionResult> OnGetAsync(int assessmentId)
        {
            _logger.LogDebug(InfoLoadingPage("add host", $"Assessment ID: {assessmentId}"));
            // An ID of 0 is treated as no assessment. Unlike the POST handler, this branch does
            // not return, so the breadcrumb lookup and form setup below still run with 0.
            if (assessmentId == 0)
            {
                ActionSuccessful = false;
                ResultMessage = ErrorObjectCouldNotBeFound(assessmentId, _objectType);
                _logger.LogError(ResultMessage);
            }

            Breadcrumb = await _metadataService.GetBreadcrumbFromAssessmentIdAsync(assessmentId);
            AssessmentId = assessmentId;
            // The new host starts out linked to the requested assessment.
            Host = new();
            Host.AssessmentId = assessmentId;
            return Page();
        }

        public async Task<IActionResult> OnPostAsync(HostDto host, int assessmentId)
        {
            if (!ModelState.IsValid)
            {
                ActionSuccessful = false;
                ResultMessage = ErrorInvalidModelState(host.Id, _objectType, OperationType.Add);
                _logger.LogError(ResultMessage);
                return Page();
            }
            if (assessmentId == 0)
            {
                ActionSuccessful = false;
                ResultMessage = ErrorObjectCouldNotBeFound(assessmentId, ObjectType.Assessment);
                _logger.LogError(ResultMessage);
                return Page();
            }

            try
            {
                _logger.LogDebug(InfoActionOnObject(host.Id, _objectType, OperationType.Add, OperationStatus.Running));
                // The assessment ID from the request overrides whatever the posted host carried,
                // so the host is added to the assessment named by the assessmentId parameter.
                host.AssessmentId = assessmentId;
                int newId = await _hostService.AddAsync(host);
                // A returned ID of 0 is read as a failed insert. This path re-renders the page
                // rather than redirecting, so the list page never receives this message.
                if (newId == 0)
                {
                    ActionSuccessful = false;
                    ResultMessage = InfoActionOnObject(newId, _objectType, OperationType.Add, OperationStatus.Failed);
                    _logger.LogError(ResultMessage);
                    return Page();
                }
                ActionSuccessful = true;
                ResultMessage = InfoActionOnObject(newId, _objectType, OperationType.Add, OperationStatus.Successful);
                _logger.LogInformation(ResultMessage);
            }
            catch (Exception e)
            {
                ActionSuccessful = false;
                // host.Id is used here because no new ID was obtained before the exception.
                ResultMessage = InfoActionOnObject(host.Id, _objectType, OperationType.Add, OperationStatus.Failed);
                _logger.LogError(e, ResultMessage);
            }

            return RedirectToPage(HostsRedirects.List, new { assessmentId, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
        }
        #endregion
    }
}
