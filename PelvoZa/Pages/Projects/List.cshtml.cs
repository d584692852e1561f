/*
 * Loads every project for the list in one request and carries over any outcome message that a
 * redirect passed in, so the list shows both together.
 */
using Microsoft.AspNetCore.Mvc;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;

namespace PelvoZa.Pages.Projects;

/// <summary>
/// Every project, by name, each leading to its assessments.
/// </summary>
public class ListModel(IProjectService projectService) : MeldeVexPageModel
{
    public List<ProjectDto> Projects { get; private set; }

    public async Task<IActionResult> OnGetAsync(string resultMessage = "", bool actionSuccessful = true)
    {
        ResultMessage = resultMessage;
        ActionSuccessful = actionSuccessful;
        // PageSize int.MaxValue puts all projects on a single page, ordered by the name column, so
        // no paging is needed.
        Projects = await projectService.GetAsync(new PaginationAndSortingParameters { SortColumn = "name", PageSize = int.MaxValue });
        return Page();
    }
}
