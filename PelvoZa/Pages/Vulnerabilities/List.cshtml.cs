/*
 * Backs the vulnerability list page for one assessment, optionally narrowed to a host. OnGetAsync
 * fetches no vulnerabilities itself. It only fills the status message, breadcrumb and
 * previous-assessment data that the view renders. OnGetIdentifyNewAndFixedAsync finds the previous
 * assessment and asks the vulnerability service to compare it with the current one. It then
 * redirects to the list page, passing the outcome as query values that OnGetAsync reads back into
 * ActionSuccessful and ResultMessage. The column lists and ModalRowWidth are fixed layout data for
 * the view.
 */
using Microsoft.AspNetCore.Mvc;
using PelvoZa.Helpers;
using Serilog;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using static PelvoZa.Helpers.LoggingHelpers;

namespace PelvoZa.Pages.Vulnerabilities
{
    /// <summary>
    /// ActionSuccessful, ResultMessage and Breadcrumb are inherited from MeldeVexPageModel and
    /// form, together with the properties below, the state the view reads.
    /// </summary>
    public class ListModel : MeldeVexPageModel
    {
        private readonly IMetadataService _metadataService;
        private readonly ILogger<ListModel> _logger;
        private readonly IAssessmentService _assessmentService;
        private readonly IVulnerabilityService _vulnerabilityService;
        /// <summary>
        /// Fixed to Vulnerability and passed to InfoActionOnObject so log lines and result messages
        /// name the object type.
        /// </summary>
        private readonly ObjectType _objectType = ObjectType.Vulnerability;
        public ListModel(IMetadataService metadataService, ILogger<ListModel> logger, IAssessmentService assessmentService, IVulnerabilityService vulnerabilityService)
        {
            _metadataService = metadataService;
            _logger = logger;
            _assessmentService = assessmentService;
            _vulnerabilityService = vulnerabilityService;
            // Created empty so the view always gets a non-null instance; no handler in this class
            // fills it.
            this.VulnerabilityTemplate = new VulnerabilityDto();
        }

        public int HostId { get; set; }
        public VulnerabilityDto VulnerabilityTemplate { get; set; }
        /// <summary>
        /// Header captions in display order; the first entry is empty, giving an unlabelled leading
        /// column. Being expression-bodied, a new list is built on every read.
        /// </summary>
        public List<string> TableColumns =>
        [
            "",
            "Vulnerability ID",
            "Host ID",
            "Tags",
            "Host name",
            "IP",
            "Operating System",
            "Plugin ID",
            "Plugin Name",
            "Severity",
            "Port",
            "Protocol",
            "Service Name",
            "Description",
            "Solution",
            "Notes",
            "Vulnerability Publication Date",
            "Patch Publication Date",
            "More Information",
            "Scan Tool",
            "Risk Factor",
            "VPR Score",
            "CVSSv3 Vector",
            "CVSSv3 Temporal Vector",
            "CVSSv3 Base Score",
            "CVSSv3 Temporal Score",
            "CVSSv2 Vector",
            "CVSSv2 Temporal Vector",
            "CVSSv2 Base Score",
            "CVSSv2 Temporal Score",
            "STIG Severity",
            "CVE Numbers",
            "BID Numbers",
            "OSVDB Numbers",
            "In the News",
            "Plugin Output",
            "Plugin Family",
            "Plugin Type",
            "Plugin Version",
            "Plugin Publication Date",
            "Plugin Modification Date",
            "Compliance Info",
            "Compliance Result",
            "Compliance Actual Value",
            "Compliance Check Name",
            "Compliance Check Id",
            "Compliance Audit File",
            "Compliance Policy Value",
            "Compliance Solution",
            "Compliance Reference",
            "Compliance More Information",
            "Exploited by Nessus",
            "Exploited by Malware",
            "Exploit Framework Core",
            "Exploit Available",
            "Exploitability Ease",
            "Exploit Framework Metasploit",
            "Metasploit Name",
            "Exploit Framework Canvas",
            "Canvas Package",
            "Path",
            "Location",
            "Request",
            "Response",
            "Response Display",
            "Remediation Background",
            "Remediation Detail",
            "Issue Background",
            "Issue Detail",
            "Serial Number",
            "Issue Type",
            "Issue Name",
            "Vulnerability Classifications",
        ];
        /// <summary>
        /// Captions from TableColumns that the view leaves out of the modal: the blank leading
        /// column and the two ID columns.
        /// </summary>
        public List<string> HiddenColumnsInModal =>
        [
            "",
            "Vulnerability ID",
            "Host ID",
        ];
        public int ModalRowWidth
        {
            get
            {
                return 5;
            }
        }
        /// <summary>
        /// Set by both handlers from the request's assessmentId.
        /// </summary>
        public int CurrentAssessmentId { get; private set; }
        /// <summary>
        /// Only set by OnGetAsync after the zero check; it stays null on that early return and in
        /// OnGetIdentifyNewAndFixedAsync.
        /// </summary>
        public AssessmentDto PreviousAssessment { get; private set; }
        /// <summary>
        /// Requests with assessmentId 0 get the page with no list, saying that the assessment is
        /// unknown.
        /// </summary>
        public async Task<IActionResult> OnGetAsync(int assessmentId, int hostId, string resultMessage = "", bool actionSuccessful = true)
        {
            // Message and flag arrive as query values from redirects such as the one in
            // OnGetIdentifyNewAndFixedAsync, so they are copied first and the checks below may
            // overwrite them.
            this.ActionSuccessful = actionSuccessful;
            this.ResultMessage = resultMessage;
            this.HostId = hostId;
            CurrentAssessmentId = assessmentId;

            _logger.LogDebug(InfoLoadingPage("list vulnerabilities", $"Assessment ID: {assessmentId}"));
            // Returning here leaves Breadcrumb and PreviousAssessment at their defaults.
            if (assessmentId == 0)
            {
                this.ActionSuccessful = false;
                this.ResultMessage = $"Could not load assessment, assessment ID {assessmentId} is unknown";
                return Page();
            }

            // A nonzero hostId takes precedence, giving a host-level breadcrumb. Otherwise the
            // breadcrumb is built from the assessment, which is nonzero by this point.
            if ( hostId != 0)
            {
                this.Breadcrumb = await _metadataService.GetBreadcrumbFromHostIdAsync(hostId);
            }
            else if (assessmentId != 0)
            {
                this.Breadcrumb = await _metadataService.GetBreadcrumbFromAssessmentIdAsync(assessmentId);
            }

            AssessmentDto previousAssessment = await _assessmentService.GetPreviousAssessment(assessmentId);
            // A missing previous assessment is replaced by a placeholder with Id 0, so the view
            // can always read Name and Id.
            if (previousAssessment == null)
            {
                this.PreviousAssessment = new AssessmentDto{ Name = "No previous assessment", Id = 0 };
            }
            else
            {
                this.PreviousAssessment = previousAssessment;
            }
            return Page();
        }

        public async Task<IActionResult> OnGetIdentifyNewAndFixedAsync(int assessmentId, string resultMessage = "", bool actionSuccessful = true)
        {
            this.ActionSuccessful = actionSuccessful;
            this.ResultMessage = resultMessage;
            this.CurrentAssessmentId = assessmentId;

            _logger.LogDebug(InfoLoadingPage("identifying new and fixed vulnerabilities", $"Assessment ID: {CurrentAssessmentId}"));

            // Starts at 0 only so the variable is definitely assigned. The try block either
            // overwrites it or returns.
            int? previousAssessmentId = 0;
            try
            {
                previousAssessmentId = await _assessmentService.GetPreviousAssessmentId(this.CurrentAssessmentId);
                // Null means no previous assessment is configured. An ID equal to the current one
                // would compare the assessment with itself. Both cases send the user back with an
                // error instead of running the comparison.
                if (previousAssessmentId == null || previousAssessmentId == CurrentAssessmentId)
                {
                    this.ActionSuccessful = false;
                    this.ResultMessage = "Error, no previous assessment configured. Please select a previous assessment before running this function";
                    // The anonymous object's property names become query values bound to
                    // OnGetAsync's assessmentId, resultMessage and actionSuccessful parameters. No
                    // hostId is sent, so it binds to 0 and the list reloads at assessment level.
                    return RedirectToPage(RedirectHelpers.VulnerabilitiesRedirects.List, new
                    {
                        assessmentId,
                        resultMessage = this.ResultMessage,
                        this.ActionSuccessful
                    });
                }
            }
            catch (Exception ex)
            {
                // Logged through the static Serilog Log rather than the injected _logger.
                Log.Error(ex, "Could not determine the ID of previous assessment");
                this.ActionSuccessful = false;
                this.ResultMessage = "Could not determine the ID of previous assessment";
                return RedirectToPage(RedirectHelpers.VulnerabilitiesRedirects.List, new
                {
                    assessmentId,
                    resultMessage = this.ResultMessage,
                    this.ActionSuccessful
                });
            }

            try
            {
                // The cast never sees null here, because the null case returned above.
                await _vulnerabilityService.IdentifyNewAndFixedVulnerabilitiesAsync(this.CurrentAssessmentId, (int)previousAssessmentId);
                this.ActionSuccessful = true;
                this.ResultMessage = "Identified new and fixed vulnerabilities";
                _logger.LogInformation(InfoActionOnObject(assessmentId, _objectType, OperationType.IdentifyNewAndFixedVulnerabilities, OperationStatus.Successful));
            }
            catch (Exception ex)
            {
                this.ActionSuccessful = false;
                // The user-facing message is the same InfoActionOnObject text that gets logged,
                // with status Failed.
                this.ResultMessage = InfoActionOnObject(assessmentId, _objectType, OperationType.IdentifyNewAndFixedVulnerabilities, OperationStatus.Failed);
                Log.Error(ex, ResultMessage);
            }

            // Success and failure share this redirect; the outcome reaches the list page only
            // through the query values.
            return RedirectToPage(RedirectHelpers.VulnerabilitiesRedirects.List, new
            {
                assessmentId,
                resultMessage = this.ResultMessage,
                this.ActionSuccessful
            });
        }
    }
}
