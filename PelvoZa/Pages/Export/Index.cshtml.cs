/*
 * The GET handler stores the assessment ID and any outcome passed in by a redirect, then loads
 * every exporter. IsFavorite checks one exporter against the signed-in user.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using ServiceLayer.DTOs;
using ServiceLayer.Interfaces;

namespace PelvoZa.Pages.Export;

/// <summary>
/// The exporters, each with the signed-in user's favourite mark, and the export pages of the
/// assessment.
/// </summary>
public class IndexModel : MeldeVexPageModel
{
    private readonly IExportService _exportService;

    public IndexModel(IExportService exportService)
    {
        _exportService = exportService;
    }

    public int AssessmentId { get; set; }
    public List<ExporterDto> Exporters { get; set; }

    public bool IsFavorite(ExporterDto exporter)
    {
        // An exporter is a favourite when any of its MadeFavoriteByUsers has the Id from the
        // NameIdentifier claim. The claim is read again for each user in the list.
        return exporter.MadeFavoriteByUsers.Any(x => x.Id == User.FindFirstValue(ClaimTypes.NameIdentifier));
    }

    /// <summary>
    /// actionSuccessful defaults to false here, whereas the assessment pages default it to true.
    /// </summary>
    public async Task<IActionResult> OnGetAsync(int assessmentId, bool actionSuccessful = false, string resultMessage = "")
    {
        AssessmentId = assessmentId;
        ActionSuccessful = actionSuccessful;
        ResultMessage = resultMessage;
        Exporters = await _exportService.ListExportersAsync();
        return Page();
    }
}
