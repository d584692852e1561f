/*
 * Serves the page that lists a project's assessments. The handler loads no rows itself: it sets
 * the project number, the fixed column headings and the breadcrumb, and passes on the outcome of
 * any redirect that led here.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using ServiceLayer.Interfaces;
using PelvoZa.Helpers;

namespace PelvoZa.Pages.Assessments
{
    public class ListModel : MeldeVexPageModel
    {
        private readonly IMetadataService _metadataService;
        private readonly ILogger<ListModel> _logger;

        public int CurrentProjectId { get; private set; }

        public ListModel(IMetadataService metadataService, ILogger<ListModel> logger)
        {
            _metadataService = metadataService;
            _logger = logger;
        }

        /// <summary>
        /// Headings in table order, built fresh on each read; the first one is empty, so that
        /// column has no title.
        /// </summary>
        public List<string> TableColumns { get { return new List<string>() { "", "ID", "Name", "Customer", "Description", "Notes", "Start date", "End date" }; } }

        public List<string> HiddenColumnsInModal { get { return new List<string>() { "", "ID" }; } }

        public int ModalRowWidth { get { return 5; } }

        public async Task<IActionResult> OnGetAsync(
            int projectId,
            string resultMessage = "",
            bool actionSuccessful = true)
        {
            ActionSuccessful = actionSuccessful;
            ResultMessage = resultMessage;

            // Exposed to the view as the project the table belongs to.
            CurrentProjectId = projectId;

            _logger.LogDebug(LoggingHelpers.InfoLoadingPage("list assessments", $"Project ID: {projectId}"));

            Breadcrumb = await _metadataService.GetBreadcrumbFromProjectIdAsync(projectId);

            return Page();
        }
    }
}
