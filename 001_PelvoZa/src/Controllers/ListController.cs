using Microsoft.AspNetCore.Mvc;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;

namespace PelvoZa.Controllers;

/// <summary>
/// The rows of the site's list tables (wwwroot/js/list.js): one page of them, sorted, with the
/// table's draw counter sent back and the number of rows there are in all.
/// </summary>
[ApiController]
[Route("api")]
public class ListController : ControllerBase
{
    [HttpGet("assessments")]
    public async Task<IActionResult> GetAssessmentsAsync(int projectId, [FromQuery] PaginationAndSortingParameters parameters, [FromServices] IAssessmentService assessmentService)
    {
        return Table(parameters, await assessmentService.CountAsync(projectId), await assessmentService.GetAsync(projectId, parameters));
    }

    private OkObjectResult Table<T>(PaginationAndSortingParameters parameters, int count, List<T> rows)
    {
        return Ok(new { draw = parameters.Draw, recordsTotal = count, recordsFiltered = count, data = rows });
    }
}
