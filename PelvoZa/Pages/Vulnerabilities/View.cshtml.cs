/*
 * Shows one vulnerability chosen by id. OnGetAsync loads it through the vulnerability service. If
 * there is no such record, it redirects to the list page with an error; otherwise it fetches the
 * breadcrumb and renders. Any exception is caught and written into ResultMessage, and the page
 * still renders, possibly with Vulnerability null.
 */
using Microsoft.AspNetCore.Mvc;
using PelvoZa.Helpers;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using static PelvoZa.Helpers.LoggingHelpers;

namespace PelvoZa.Pages.Vulnerabilities
{
    public class ViewModel : MeldeVexPageModel
    {
        private readonly IMetadataService _metadataService;
        private readonly IVulnerabilityService _vulnerabilityService;
        private readonly ILogger<ViewModel> _logger;
        /// <summary>
        /// Public field, null until OnGetAsync loads it; it can still be null when the page renders
        /// after an exception.
        /// </summary>
        public VulnerabilityDto Vulnerability;
        private readonly ObjectType _objectType = ObjectType.Vulnerability;

        public ViewModel(IMetadataService metadataService, IVulnerabilityService vulnerabilityService, ILogger<ViewModel> logger)
        {
            _metadataService = metadataService;
            _vulnerabilityService = vulnerabilityService;
            _logger = logger;
        }

        /// <summary>
        /// assessmentId and hostId are bound from the request but not read by this handler.
        /// </summary>
        public async Task<IActionResult> OnGetAsync(int id, int assessmentId, int hostId, string resultMessage = "", bool actionSuccessful = true)
        {
            this.ActionSuccessful = actionSuccessful;
            this.ResultMessage = resultMessage;
            try
            {
                _logger.LogDebug(InfoActionOnObject(id, _objectType, OperationType.View, OperationStatus.Running));
                Vulnerability = await _vulnerabilityService.GetAsync(id);
                if (Vulnerability == null)
                {
                    this.ActionSuccessful = false;
                    this.ResultMessage = ErrorObjectCouldNotBeFound(id, _objectType);
                    _logger.LogError(ResultMessage);

                    // Only the message and flag are carried over; no assessmentId or hostId is
                    // passed to the list page.
                    return RedirectToPage(RedirectHelpers.VulnerabilitiesRedirects.List,
                    new
                    {
                        this.ResultMessage,
                        this.ActionSuccessful,
                    });
                }

                // Fetched only once the record is known to exist, so a missing id costs no
                // breadcrumb lookup.
                Breadcrumb = await _metadataService.GetBreadcrumbFromVulnerabilityIdAsync(id);
                _logger.LogInformation(InfoActionOnObject(id, _objectType, OperationType.View, OperationStatus.Successful));
            }
            catch (Exception ex)
            {
                // Failures from either service call end here; Breadcrumb may be unset, and the
                // page is rendered instead of redirecting.
                this.ActionSuccessful = false;
                this.ResultMessage = InfoActionOnObject(id, _objectType, OperationType.View, OperationStatus.Failed);
                _logger.LogError(ex, ResultMessage);
            }

            return Page();
        }
    }
}
