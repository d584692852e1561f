/*
 * Implements a two-step host deletion. The GET handler loads the host and its breadcrumb for a
 * confirmation view. The POST handler fetches the host again by ID, looks up its assessment and
 * asks the host service to delete it. Failures while loading re-render the page with
 * ActionSuccessful false and an error in ResultMessage. The POST result, successful or not, is
 * redirected to the owning assessment's hosts list together with that message and flag.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using static PelvoZa.Helpers.RedirectHelpers;
using static PelvoZa.Helpers.LoggingHelpers;
using PelvoZa.Helpers;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;

namespace PelvoZa.Pages.Hosts
{
    public class DeleteModel(IMetadataService metadataService, IHostService hostService, ILogger<DeleteModel> logger) : MeldeVexPageModel
    {
        #region private fields
        private readonly IMetadataService _metadataService = metadataService;
        private readonly IHostService _hostService = hostService;
        private readonly ILogger<DeleteModel> _logger = logger;
        private readonly ObjectType _objectType = ObjectType.Host;
        #endregion


        #region bound properties
        public HostDto Host { get; set; }
        #endregion


        #region public methods
        public async Task<IActionResult> OnGetAsync(int id)
        {
            _logger.LogDebug(InfoLoadingPage("delete host", $"ID: {id}"));
            // ID 0 is treated as not found without calling the service.
            if (id == 0)
            {
                ResultMessage = ErrorObjectCouldNotBeFound(id, _objectType);
                _logger.LogError(ResultMessage);
                ActionSuccessful = false;
                return Page();
            }

            try
            {
                Host = await _hostService.GetAsync(id);
                if (Host == null)
                {
                    ResultMessage = ErrorObjectCouldNotBeFound(id, _objectType);
                    _logger.LogError(ResultMessage);
                    ActionSuccessful = false;
                    return Page();
                }
                // The breadcrumb is loaded only once the host is known to exist.
                Breadcrumb = await _metadataService.GetBreadcrumbFromHostIdAsync(id);
                _logger.LogInformation(InfoActionOnObject(id, _objectType, OperationType.Load, OperationStatus.Successful));
            }
            catch (Exception e)
            {
                // On an exception Host may remain unset, and the page is still rendered with the
                // failure message.
                ActionSuccessful = false;
                ResultMessage = InfoActionOnObject(id, _objectType, OperationType.Load, OperationStatus.Failed);
                _logger.LogError(e, ResultMessage);
            }

            return Page();
        }

        public async Task<IActionResult> OnPostAsync(int id)
        {
            if (!ModelState.IsValid)
            {
                ResultMessage = ErrorInvalidModelState(id, _objectType, OperationType.Delete);
                _logger.LogError(ResultMessage);
                ActionSuccessful = false;
                return Page();
            }
            if (id == 0)
            {
                ResultMessage = ErrorObjectCouldNotBeFound(id, _objectType);
                _logger.LogError(ResultMessage);
                ActionSuccessful = false;
                return Page();
            }

            // This starts at 0 so the redirect still has a value if the lookups below throw. In
            // that case the list page receives assessment ID 0.
            int assessmentId = 0;
            try
            {
                _logger.LogDebug(InfoActionOnObject(id, _objectType, OperationType.Delete, OperationStatus.Running));
                var host = await _hostService.GetAsync(id);
                // The assessment ID is read before DeleteAsync runs, so the redirect can return to
                // that assessment's host list.
                assessmentId = await _hostService.GetAssessmentIdAsync(id);
                // The service's boolean result becomes the page's success flag directly and
                // chooses which of the two messages below is built.
                ActionSuccessful = await _hostService.DeleteAsync(host);
                if (ActionSuccessful)
                {
                    ResultMessage = InfoActionOnObject(id, _objectType, OperationType.Delete, OperationStatus.Successful);
                    _logger.LogInformation(ResultMessage);
                }
                else
                {
                    ResultMessage = InfoActionOnObject(id, _objectType, OperationType.Delete, OperationStatus.Failed);
                    _logger.LogError(ResultMessage);
                }
            }
            catch (Exception e)
            {
                ResultMessage = InfoActionOnObject(id, _objectType, OperationType.Delete, OperationStatus.Failed);
                _logger.LogError(e, ResultMessage);
                ActionSuccessful = false;
            }

            // Both success and failure reach this redirect, so the outcome is shown on the list
            // page.
            return RedirectToPage(HostsRedirects.List, new { assessmentId, actionSuccessful = ActionSuccessful, resultMessage = ResultMessage });
        }
        #endregion
    }
}
