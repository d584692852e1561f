/*
 * Loads one assessment by id for display, with its breadcrumb, and carries an incoming result
 * message and success flag onto the page. A missing assessment redirects to the list page with an
 * error, while any exception renders this page with a failure message instead.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Logging;
using PelvoZa.Helpers;
using static PelvoZa.Helpers.RedirectHelpers;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;
using System.Threading.Tasks;
using static PelvoZa.Helpers.LoggingHelpers;

namespace PelvoZa.Pages.Assessments;

public class ViewModel : MeldeVexPageModel
{
    private readonly IMetadataService _metadataService;
    private readonly IAssessmentService _assessmentService;

    private readonly ILogger<ViewModel> _logger;
    /// <summary>
    /// Passed into every log and result message so they name the assessment object type.
    /// </summary>
    private readonly ObjectType _objectType = ObjectType.Assessment;

    public ViewModel(IMetadataService metadataService, IAssessmentService assessmentService, ILogger<ViewModel> logger)
    {
        _metadataService = metadataService;
        _assessmentService = assessmentService;
        _logger = logger;
    }

    public AssessmentDto Assessment { get; set; }

    public async Task<IActionResult> OnGetAsync(int assessmentId, string resultMessage = "", bool actionSuccessful = true)
    {
        // Seeded from the query so a message passed in by a redirect shows here; any later failure
        // overwrites both values.
        ActionSuccessful = actionSuccessful;
        ResultMessage = resultMessage;

        try
        {
            _logger.LogDebug(InfoActionOnObject(assessmentId, _objectType, OperationType.View, OperationStatus.Running));

            Assessment = await _assessmentService.GetAsync(assessmentId);
            if (Assessment == null)
            {
                ActionSuccessful = false;
                ResultMessage = ErrorObjectCouldNotBeFound(assessmentId, _objectType);
                _logger.LogError(ResultMessage);

                // Route values let the list page show the error message and failed flag.
                return RedirectToPage(AssessmentsRedirects.List, new { assessmentId, ResultMessage, ActionSuccessful });
            }
            
            // If this throws, the catch still renders the page with Assessment set but no
            // breadcrumb.
            Breadcrumb = await _metadataService.GetBreadcrumbFromAssessmentIdAsync(assessmentId);
            _logger.LogInformation(InfoActionOnObject(assessmentId, _objectType, OperationType.View, OperationStatus.Successful));
        }
        catch (System.Exception ex)
        {
            ActionSuccessful = false;
            ResultMessage = InfoActionOnObject(assessmentId, _objectType, OperationType.View, OperationStatus.Failed);

            _logger.LogError(ex, ResultMessage);
        }

        return Page();
    }
}
