/*
 * Host operations within an assessment. Hosts can be added one at a time from a DTO or in bulk as
 * entities, and vulnerabilities can be attached to them. Hosts are found by id, by IP within an
 * assessment, or through a paged listing filtered by FilterType and license. A current assessment
 * can also be compared with a previous one.
 */
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Enums;
using ServiceLayer.Helpers;

namespace ServiceLayer.Interfaces;

public interface IHostService
{
    Task<int> AddAsync(HostDto dto);
    /// <summary>
    /// The bulk add takes entity objects and returns a bool, while the single add takes a DTO and
    /// returns an int.
    /// </summary>
    Task<bool> AddAsync(List<Host> hosts);
    Task<int> AddVulnerabilityAsync(HostDto dto, Vulnerability vulnerability);
    Task<int> AddVulnerabilitiesAsync(HostDto dto, List<VulnerabilityDto> vulnerabilitiesDto);
    Task<List<VulnerabilityDto>> GetVulnerabilitiesAsync(int id);
    Task<bool> DeleteAsync(HostDto dto);
    Task<bool> ExistsAsync(string ip, int assessmentId);
    Task<bool> HasVulnerabilityAsync(int id, Vulnerability vuln);
    Task<HostDto> GetAsync(int id);
    /// <summary>
    /// The IP is matched within one assessment, so the same IP can exist in several assessments.
    /// </summary>
    Task<HostDto> GetAsync(string ip, int assessmentId);
    Task<List<HostDto>> GetAsync(int assessmentId, FilterType filterType, bool userHasValidLicense, PaginationAndSortingParameters paginationAndSortingParameters);
    Task<int> CountAsync(int id, bool isAssessment);
    Task<int> UpdateAsync(HostDto dto);
    Task<int> GetAssessmentIdAsync(int hostId);
    /// <summary>
    /// Both assessment ids are passed explicitly, and the result is an int.
    /// </summary>
    Task<int> IdentifyNewAndDecommissionedHostsAsync(int currentAssessmentId, int previousAssessmentId);
}
