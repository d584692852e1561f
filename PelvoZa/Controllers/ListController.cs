using FenveTix.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using ServiceLayer.Enums;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using ServiceLayer.Services;

namespace PelvoZa.Controllers;

/// <summary>
/// The rows of the site's list tables (wwwroot/js/list.js): one page of them, sorted, with the
/// table's draw counter sent back and the number of rows there are in all. Hosts and findings
/// go to a user without a valid licence only as the services give them: the first few rows.
/// </summary>
[ApiController]
[Route("api")]
public class ListController(
    UserManager<ApplicationUser> userManager,
    ILicenseService licenseService,
    IWebHostEnvironment webHostEnvironment,
    IConfiguration config) : ControllerBase
{
    [HttpGet("assessments")]
    public async Task<IActionResult> GetAssessmentsAsync(int projectId, [FromQuery] PaginationAndSortingParameters parameters, [FromServices] IAssessmentService assessmentService)
    {
        var count = await assessmentService.CountAsync(projectId);
        return Table(parameters, count, count, await assessmentService.GetAsync(projectId, parameters));
    }

    [HttpGet("hosts")]
    public async Task<IActionResult> GetHostsAsync(int assessmentId, [FromQuery] PaginationAndSortingParameters parameters, [FromServices] IHostService hostService)
    {
        var licensed = await IsUserLicensedAsync(parameters);
        var count = await hostService.CountAsync(assessmentId, true);
        return Table(parameters, count, Shown(licensed, count), await hostService.GetAsync(assessmentId, FilterType.Assessment, licensed, parameters));
    }

    /// <summary>
    /// The findings of one host when hostId is given, else of the assessment, each with the host
    /// fields the list shows.
    /// </summary>
    [HttpGet("vulnerabilities")]
    public async Task<IActionResult> GetVulnerabilitiesAsync(int assessmentId, int hostId, [FromQuery] PaginationAndSortingParameters parameters, [FromServices] IVulnerabilityService vulnerabilityService, [FromServices] IHostVulnerabilityService hostVulnerabilityService)
    {
        var licensed = await IsUserLicensedAsync(parameters);
        var (targetId, filterType) = hostId != 0 ? (hostId, FilterType.Host) : (assessmentId, FilterType.Assessment);
        var count = await vulnerabilityService.CountAsync(targetId, filterType);
        return Table(parameters, count, Shown(licensed, count), await hostVulnerabilityService.GetAsync(targetId, filterType, licensed, parameters));
    }

    /// <summary>
    /// Whether the signed-in user holds a valid licence. Without one, paging starts at the first
    /// row, so the limited rows stay the first ones.
    /// </summary>
    private async Task<bool> IsUserLicensedAsync(PaginationAndSortingParameters parameters)
    {
        var user = await userManager.GetUserAsync(User);
        var licensed = await licenseService.IsUserLicensedAsync(user.Id, Path.Combine(webHostEnvironment.ContentRootPath, config["LicenseFolder"]));
        if (!licensed)
        {
            parameters.Skip = 0;
        }
        return licensed;
    }

    private static int Shown(bool licensed, int count)
    {
        return licensed ? count : Math.Min(count, VulnerabilityService.UnlicensedRowLimit);
    }

    private OkObjectResult Table<T>(PaginationAndSortingParameters parameters, int total, int shown, List<T> rows)
    {
        return Ok(new { draw = parameters.Draw, recordsTotal = total, recordsFiltered = shown, data = rows });
    }
}
