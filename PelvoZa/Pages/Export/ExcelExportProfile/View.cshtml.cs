/*
 * Loads one Excel export profile by id and renders it on a Razor page, keeping the assessment id
 * alongside. If the service returns null, the page still renders, with a failure flag and a
 * not-found message that is also logged.
 */
using ServiceLayer.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;
using PelvoZa.Helpers;
using static PelvoZa.Helpers.LoggingHelpers;
using ServiceLayer.Helpers.Excel;

namespace PelvoZa.Pages.Export.ExcelExportProfile
{
    public class ViewModel : MeldeVexPageModel
    {
        private readonly ILogger<ViewModel> _logger;
        private readonly IExcelExportProfileService _excelExportProfileService;
        /// <summary>
        /// Passed to the not-found message builder so the error names the kind of object that was
        /// missing.
        /// </summary>
        readonly ObjectType _objectType = ObjectType.ExcelExportProfile;

        public int AssessmentId { get; set; }

        public ViewModel(ILogger<ViewModel> logger, IExcelExportProfileService excelExportProfileService)
        {
            _logger                          = logger;
            _excelExportProfileService = excelExportProfileService;
        }

        [BindProperty]
        public ExcelExportProfileDto ExcelExportProfile { get; set; }

        public async Task<IActionResult> OnGetAsync(int assessmentId, int excelExportProfileId)
        {
            // Set before the lookup, so it is kept even when the profile is not found.
            AssessmentId = assessmentId;
            ExcelExportProfile = await _excelExportProfileService.GetExcelExportProfileAsync(excelExportProfileId);
            if (ExcelExportProfile == null)
            {
                ActionSuccessful = false;
                ResultMessage    = ErrorObjectCouldNotBeFound(excelExportProfileId, _objectType);
                _logger.LogError(ResultMessage);
            } 

            // The page is returned in both cases, so the view must cope with a null profile.
            return Page();
        }
    }
}
