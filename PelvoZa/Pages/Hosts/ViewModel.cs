/*
 * Shows one host read-only. The GET handler echoes any message and flag from a redirect, such as
 * one from the edit page, then loads the host and its breadcrumb and renders the page. A missing
 * host sends the user to the hosts list instead.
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
    public class ViewModel(IMetadataService metadataService, IHostService hostService, ILogger<ViewModel> logger) : MeldeVexPageModel
    {
        #region private fields
        private readonly IMetadataService _metadataService = metadataService;
        private readonly IHostService _hostService = hostService;
        private readonly ILogger<ViewModel> _logger = logger;
        private readonly ObjectType _objectType = ObjectType.Host;
        #endregion


        #region bound properties
        public HostDto Host { get; set; }
        #endregion


        #region public methods
        public async Task<IActionResult> OnGetAsync(int id, string resultMessage = "", bool actionSuccessful = true)
        {
            // These values arrive from the query string when another page redirects here; errors
            // below overwrite them.
            ActionSuccessful = actionSuccessful;
            ResultMessage = resultMessage;
            try
            {
                _logger.LogDebug(InfoActionOnObject(id, _objectType, OperationType.View, OperationStatus.Running));
                Host = await _hostService.GetAsync(id);
                if (Host == null)
                {
                    ActionSuccessful = false;
                    ResultMessage = ErrorObjectCouldNotBeFound(id, _objectType);
                    _logger.LogError(ResultMessage);
                    // The redirect carries no assessmentId, so the list page's handler binds it as
                    // 0.
                    return RedirectToPage(HostsRedirects.List, new { resultMessage = ResultMessage, actionSuccessful = ActionSuccessful});
                }
                Breadcrumb = await _metadataService.GetBreadcrumbFromHostIdAsync(id);
                _logger.LogInformation(InfoActionOnObject(id, _objectType, OperationType.View, OperationStatus.Successful));
            }
            catch (Exception e)
            {
                // After an exception the page is still rendered, with Host possibly unset and the
                // failure message set.
                ActionSuccessful = false;
                ResultMessage = InfoActionOnObject(id, _objectType, OperationType.View, OperationStatus.Failed);
                _logger.LogError(e, ResultMessage);
            }
            return Page();
        }
        #endregion
    }
}
