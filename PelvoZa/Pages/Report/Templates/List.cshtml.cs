/*
 * Loads all templates sorted by name, then flags each one whose ID is among the current user's
 * favourites, and keeps the assessment ID the list was opened for.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;

namespace PelvoZa.Pages.Report.Templates;

/// <summary>
/// Every template, the signed-in user's favourites marked; opened for an assessment, each leads
/// to a report on it.
/// </summary>
public class ListModel(ITemplateService templateService) : MeldeVexPageModel
{
    public List<TemplateDto> Templates { get; private set; }
    public int AssessmentId { get; private set; }

    public async Task<IActionResult> OnGetAsync(int assessmentId, string resultMessage = "", bool actionSuccessful = true)
    {
        AssessmentId = assessmentId;
        ResultMessage = resultMessage;
        ActionSuccessful = actionSuccessful;
        Templates = await templateService.GetAsync(new PaginationAndSortingParameters { SortColumn = "name", PageSize = int.MaxValue });
        // The user is identified by the NameIdentifier claim.
        var favoriteIds = await templateService.GetFavoriteIdsAsync(User.FindFirstValue(ClaimTypes.NameIdentifier));
        // A template whose Id is not in the favourite list gets IsFavorite false, so every flag is
        // set fresh on each load.
        Templates.ForEach(x => x.IsFavorite = favoriteIds.Contains(x.Id));
        return Page();
    }
}
