/*
 * Drives the hosts list for one assessment and a comparison step against an earlier assessment.
 * The default GET handler records the assessment ID and echoes any message and flag passed in by a
 * redirect from the add, delete or view pages. It also loads the breadcrumb and the previous
 * assessment, substituting a placeholder when none exists. The named handler
 * IdentifyNewAndDecommissionedHosts resolves the previous assessment's ID and asks the host
 * service to compare the two. On every path it redirects back to the default handler with the
 * outcome as route values. Table headings and modal settings are fixed values exposed as
 * properties.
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
    public class ListHostsModel(IMetadataService metadataService, ILogger<ListHostsModel> logger, IAssessmentService assessmentService, IHostService hostService) : MeldeVexPageModel
    {
        #region private fields
        private readonly IMetadataService _metadataService = metadataService;
        private readonly ILogger<ListHostsModel> _logger = logger;
        private readonly IAssessmentService _assessmentService = assessmentService;
        private readonly IHostService _hostService = hostService;
        private readonly ObjectType _objectType = ObjectType.Host;
        #endregion


        #region bound properties
        /// <summary>
        /// Set only by the handlers in this class.
        /// </summary>
        public int CurrentAssessmentId { get; private set; }
        public AssessmentDto PreviousAssessment { get; private set; }

        /// <summary>
        /// Column titles for the table headers.
        /// </summary>
        public List<string> TableColumns
        {
            get
            {
                // A new list is built on each read, so a caller can change the result without
                // affecting later reads. There are 15 titles, the first one empty.
                return new List<string>
                {
                    "",
                    "ID",
                    "Tags",
                    "IP",
                    "Name",
                    "Operating System",
                    "FQDN",
                    "Netbios Name",
                    "Description",
                    "# Vulnerabilities",
                    "# Critical",
                    "# High",
                    "# Medium",
                    "# Low",
                    "# Informational"
                };
            }
        }
        /// <summary>
        /// Column titles that are hidden in the modal table.
        /// </summary>
        public List<string> HiddenColumnsInModal
        {
            get
            {
                // These match the first two entries of TableColumns: the empty title and "ID".
                return new List<string> { "", "ID" };
            }
        }

        public int ModalRowWidth => 5;
        #endregion


        #region public methods
        public async Task<IActionResult> OnGetAsync(int assessmentId, string resultMessage = "", bool actionSuccessful = true)
        {
            ActionSuccessful = actionSuccessful;
            ResultMessage = resultMessage;
            CurrentAssessmentId = assessmentId;
            _logger.LogDebug(InfoLoadingPage("list hosts", $"Assessment ID: {assessmentId}"));
            Breadcrumb = await _metadataService.GetBreadcrumbFromAssessmentIdAsync(assessmentId);

            var previousAssessment = await _assessmentService.GetPreviousAssessment(assessmentId);
            // When there is no previous assessment, a placeholder with Id 0 and a descriptive name
            // is used, so PreviousAssessment is never null after this handler.
            if(previousAssessment == null)
            {
                PreviousAssessment = new AssessmentDto { Name = "No previous assessment", Id = 0};
            }
            else
            {
                PreviousAssessment = previousAssessment;
            }

            return Page();
        }

        /// <summary>
        /// Razor Pages selects this handler for GET requests whose handler value is
        /// IdentifyNewAndDecommissionedHosts.
        /// </summary>
        public async Task<IActionResult> OnGetIdentifyNewAndDecommissionedHostsAsync(int assessmentId, string resultMessage = "", bool actionSuccessful = true)
        {
            ActionSuccessful = actionSuccessful;
            ResultMessage = resultMessage;
            CurrentAssessmentId = assessmentId;
            _logger.LogDebug(InfoLoadingPage("identifying new and decommissioned hosts", $"Assessment ID: {CurrentAssessmentId}"));
            // Declared outside the try so the comparison below can read it. The initial 0 is
            // overwritten by the service call before use.
            int? previousAssessmentId = 0;
            try
            {
                previousAssessmentId = await _assessmentService.GetPreviousAssessmentId(CurrentAssessmentId);
                // Comparing an assessment with itself is refused, as is the absence of a previous
                // one. For example, current 7 with previous 7 or null redirects back with the
                // error message.
                if(previousAssessmentId == null || previousAssessmentId == CurrentAssessmentId)
                {
                    ActionSuccessful = false;
                    ResultMessage = "Error, no previous assessment configured. Please select a previous assessment before running this function";
                    return RedirectToPage(HostsRedirects.List, new { assessmentId = CurrentAssessmentId, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
                }
            }
            catch (Exception e)
            {
                // Errors in this handler go to the static Serilog logger rather than the injected
                // one.
                Serilog.Log.Error(e, "Could not determine the ID of previous assessment");
                ActionSuccessful = false;
                ResultMessage = "Could not determine the ID of previous assessment";
                return RedirectToPage(HostsRedirects.List, new { assessmentId = CurrentAssessmentId, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
            }

            try
            {
                // previousAssessmentId is non-null and differs from the current ID here, because of
                // the check above.
                await _hostService.IdentifyNewAndDecommissionedHostsAsync(CurrentAssessmentId, previousAssessmentId.Value);
                ActionSuccessful = true;
                ResultMessage = "Identified new and decommissioned hosts";
                _logger.LogInformation(InfoActionOnObject(assessmentId, _objectType, OperationType.IdentifyNewAndDecommissionedHosts, OperationStatus.Successful));
                // assessmentId and CurrentAssessmentId hold the same value here, so every redirect
                // in this handler returns to the same list.
                return RedirectToPage(HostsRedirects.List, new { assessmentId, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
            }
            catch (Exception e)
            {
                ActionSuccessful = false;
                ResultMessage = InfoActionOnObject(assessmentId, _objectType, OperationType.IdentifyNewAndDecommissionedHosts, OperationStatus.Failed);
                Serilog.Log.Error(e, ResultMessage);
                return RedirectToPage(HostsRedirects.List, new { assessmentId = CurrentAssessmentId, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
            }
        }
        #endregion
    }
}
