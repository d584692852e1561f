/*
 * Edits one host. The GET handler accepts an optional message and success flag from a prior
 * redirect, loads the host and its breadcrumb, and renders the form. The POST handler passes the
 * submitted host to the service's update. After an update attempt, it redirects to the host view
 * page with the result as route values. The view page's GET handler reads them back, so the
 * outcome appears there rather than on this form.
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
    public class EditModel(IMetadataService metadataService, IHostService hostService, ILogger<EditModel> logger) : MeldeVexPageModel
    {
        #region private fields
        private readonly IMetadataService _metadataService = metadataService;
        private readonly IHostService _hostService = hostService;
        private readonly ILogger<EditModel> _logger = logger;
        private readonly ObjectType _objectType = ObjectType.Host;
        #endregion


        #region bound properties
        public HostDto Host { get; set; }
        #endregion 


        #region public methods
        public async Task<IActionResult> OnGetAsync(int id, string resultMessage = "", bool actionSuccessful = true)
        {
            // These values come from the query string of a redirect; any error found below
            // replaces them.
            ActionSuccessful = actionSuccessful;
            ResultMessage = resultMessage;
            _logger.LogDebug(InfoLoadingPage("edit host", $"ID: {id}"));

            if (id == 0)
            {
                ActionSuccessful = false;
                ResultMessage = ErrorObjectCouldNotBeFound(id, _objectType);
                _logger.LogError(ResultMessage);
                return Page();
            }

            try
            {
                // A null result from the service is treated as not found and stops before the
                // breadcrumb lookup.
                Host = await _hostService.GetAsync(id);
                if (Host == null)
                {
                    ActionSuccessful = false;
                    ResultMessage = ErrorObjectCouldNotBeFound(id, _objectType);
                    _logger.LogError(ResultMessage);
                    return Page();
                }
                Breadcrumb = await _metadataService.GetBreadcrumbFromHostIdAsync(id);
                _logger.LogInformation(InfoActionOnObject(id, _objectType, OperationType.Load, OperationStatus.Successful));
            }
            catch (Exception e)
            {
                ActionSuccessful = false;
                ResultMessage = InfoActionOnObject(id, _objectType, OperationType.Load, OperationStatus.Failed);
                _logger.LogError(e, ResultMessage);
            }

            return Page();
        }

        public async Task<IActionResult> OnPostAsync(HostDto host)
        {
            // On invalid input the page is re-rendered from this request alone; the Host property
            // is not reloaded here.
            if(!ModelState.IsValid)
            {
                ActionSuccessful = false;
                ResultMessage = ErrorInvalidModelState(host.Id, _objectType, OperationType.Edit);
                _logger.LogError(ResultMessage);
                return Page();
            }

            try
            {
                _logger.LogDebug(InfoActionOnObject(host.Id, _objectType, OperationType.Edit, OperationStatus.Running));
                // The result of UpdateAsync is not checked, so success here means only that no
                // exception was thrown.
                await _hostService.UpdateAsync(host);
                ActionSuccessful = true;
                ResultMessage = InfoActionOnObject(host.Id, _objectType, OperationType.Edit, OperationStatus.Successful);
                _logger.LogInformation(ResultMessage);
            }
            catch (Exception e)
            {
                ActionSuccessful = false;
                ResultMessage = InfoActionOnObject(host.Id, _objectType, OperationType.Edit, OperationStatus.Failed);
                _logger.LogError(e, ResultMessage);
            }

            // The redirect uses the posted host's ID, so the view page shows the same host whether
            // the update succeeded or failed.
            return RedirectToPage(HostsRedirects.View, new { id = host.Id, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
        }
        #endregion
    }
}
