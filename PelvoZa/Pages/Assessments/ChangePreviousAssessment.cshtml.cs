/*
 * Lets a user pick, change or clear the assessment recorded as the previous one for a given
 * assessment. The two page-loading GET handlers fill the list of choices through LoadDataAsync and
 * differ only in the ReturnUrl they set for the view. The change and clear handlers call the
 * assessment service instead, then redirect to the returnUrl they were given, with the outcome
 * passed as route values. No state survives between requests, so each handler builds its own.
 */
using Microsoft.AspNetCore.Mvc;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;

using PelvoZa.Helpers;
using Microsoft.Extensions.Logging;

namespace PelvoZa.Pages.Assessments
{
    public class ChangePreviousAssessmentModel : MeldeVexPageModel
    {
        private readonly IMetadataService _metadataService;
        private readonly ILogger<ChangePreviousAssessmentModel> _logger;
        private readonly IAssessmentService _assessmentService;

        /// <summary>
        /// Assessments of the same project, minus the current one, filled only by LoadDataAsync; it
        /// stays null in the change and clear handlers, which redirect instead of rendering.
        /// </summary>
        public List<AssessmentDto> SelectablePreviousAssessments { get; private set; }
        public int CurrentAssessmentId { get; private set; }
        public int PreviousAssessmentId { get; private set; }

        public string ReturnUrl { get; set; }

        public ChangePreviousAssessmentModel(IMetadataService metadataService, ILogger<ChangePreviousAssessmentModel> logger, IAssessmentService assessmentService)
        {
            _metadataService = metadataService;
            _logger = logger;
            _assessmentService = assessmentService;
        }

        /// <summary>
        /// Named handler reached with handler=ChangePreviousAssessmentFromHostsList; apart from the
        /// ReturnUrl it sets, it matches the vulnerabilities variant below.
        /// </summary>
        public async Task<IActionResult> OnGetChangePreviousAssessmentFromHostsListAsync(int assessmentId)
        {
            _logger.LogDebug(LoggingHelpers.InfoLoadingPage("change previous assessment", $"Assessment ID: {assessmentId}"));

            await LoadDataAsync(assessmentId);
            ReturnUrl = "/Hosts/List";

            return Page();
        }

        public async Task<IActionResult> OnGetChangePreviousAssessmentFromVulnerabilitiesListAsync(int assessmentId)
        {
            _logger.LogDebug(LoggingHelpers.InfoLoadingPage("change previous assessment", $"Assessment ID: {assessmentId}"));

            await LoadDataAsync(assessmentId);
            ReturnUrl = "/Vulnerabilities/List";

            return Page();
        }

        /// <summary>
        /// Turns the service's boolean result into ActionSuccessful and ResultMessage, then
        /// redirects to returnUrl with assessmentId so the target page can reopen the same
        /// assessment and show the message.
        /// </summary>
        public async Task<IActionResult> OnGetClearPreviousAssessmentAsync(int assessmentId, string returnUrl)
        {
            _logger.LogDebug(LoggingHelpers.InfoLoadingPage("clear previous assessment", $"Assessment ID: {assessmentId}"));

            if (await _assessmentService.ClearPreviousAssessment(assessmentId))
            {
                ActionSuccessful = true;
                ResultMessage = "Previous assessment cleared";
            }
            else
            {
                ActionSuccessful = false;
                ResultMessage = "Previous assessment could not be cleared";
            }

            return RedirectToPage(returnUrl, new { assessmentId = assessmentId, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
        }

        /// <summary>
        /// Same flow as clearing; the redirect carries currentAssessmentId as assessmentId, so
        /// changing assessment 12's previous one to 9 returns to returnUrl with assessmentId=12.
        /// </summary>
        public async Task<IActionResult> OnGetChangePreviousAssessmentAsync(int currentAssessmentId, int newPreviousAssessmentId, string returnUrl)
        {
            if (await _assessmentService.ChangePreviousAssessment(currentAssessmentId, newPreviousAssessmentId))
            {
                ActionSuccessful = true;
                ResultMessage = "Previous assessment changed successfully";
            }
            else
            {
                ActionSuccessful = false;
                ResultMessage = "Previous assessment could not be changed";
            }

            return RedirectToPage(returnUrl, new { assessmentId = currentAssessmentId, resultMessage = ResultMessage, actionSuccessful = ActionSuccessful });
        }


        private async Task<bool> LoadDataAsync(int assessmentId)
        {
            CurrentAssessmentId = assessmentId;

            Breadcrumb = await _metadataService.GetBreadcrumbFromAssessmentIdAsync(assessmentId);

            var currentAssessment = await _assessmentService.GetAsync(assessmentId);

            // Only one page of at most 100 assessments of the project is fetched, so in a larger
            // project some assessments are not offered as choices.
            List<AssessmentDto> allAssessments = await _assessmentService.GetAsync(currentAssessment.ProjectId, new PaginationAndSortingParameters() { PageSize = 100 });

            // The current assessment is excluded so it cannot be chosen as its own previous
            // assessment.
            SelectablePreviousAssessments = allAssessments
                .Where(x => x.Id != currentAssessment.Id)
                .ToList();

            return true;
        }
    }
}
