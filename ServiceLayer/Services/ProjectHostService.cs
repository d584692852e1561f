/*
 * Rebuilds and queries a per-project list of hosts, merging hosts seen across a project's
 * assessments into one record each, matched by exact IP and case-insensitive name, with a history
 * of whether and how vulnerably each host appeared in each assessment. GenerateProjectHostsAsync
 * first clears the project's records through RemoveAllProjectHostsAsync. It then walks the
 * assessments oldest first, twice: the first pass adds a found history entry for every scanned
 * host, and the second adds a not-found entry for every merged host missing from an assessment,
 * both through AddHostToProjectHostsAsync. All work goes through one shared DataContext, which
 * saves after each step. The three table methods describe grid columns that line up with the
 * assessments by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using FenveTix;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;

namespace ServiceLayer.Services
{
    /// <summary>
    /// Implements IProjectHostService, reading and writing through the injected DataContext and
    /// mapping entities to DTOs with AutoMapper projections.
    /// </summary>
    public class ProjectHostService : IProjectHostService
    {
        /// <summary>
        /// Shared by every method, so changes tracked by one call are committed by the next
        /// SaveChangesAsync on this context.
        /// </summary>
        private readonly DataContext _dataContext;
        /// <summary>
        /// Its ConfigurationProvider drives ProjectTo, which builds the DTO mapping into the
        /// database query instead of mapping entities after loading them.
        /// </summary>
        private readonly IMapper _mapper;
        private readonly ILogger<ProjectHostService> _logger;

        public ProjectHostService(DataContext dataContext, IMapper mapper, ILogger<ProjectHostService> logger)
        {
            _dataContext = dataContext;
            _mapper = mapper;
            _logger = logger;
        }

        /// <summary>
        /// Counts all of the project's host records in the database, ignoring paging, for example
        /// to report a grid's total.
        /// </summary>
        public async Task<int> CountAsync(int projectId)
        {
            return await _dataContext.ProjectHosts
                .Where(x => x.ProjectId == projectId)
                .CountAsync();
        }

        /// <summary>
        /// Looks the record up by dto.Id only and ignores the other DTO fields. Returns false when
        /// no record has that id, and true after the row is removed and saved.
        /// </summary>
        public async Task<bool> DeleteAsync(ProjectHostDto dto)
        {

            ProjectHost? entity = await _dataContext.ProjectHosts
                .Where(x => x.Id == dto.Id)
                .FirstOrDefaultAsync();

            if (entity != null)
            {
                _dataContext.ProjectHosts.Remove(entity);
                await _dataContext.SaveChangesAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Filters to the project, sorts with the SortColumns helper, then pages. Sorting comes
        /// before Skip and Take so each page is a slice of the sorted order; for example, Skip 20
        /// with PageSize 10 yields rows 21 to 30.
        /// </summary>
        public async Task<List<ProjectHostDto>> GetAsync(int projectId, PaginationAndSortingParameters paginationAndSortingParameters)
        {
            return await _dataContext.ProjectHosts
                .Where(x => x.ProjectId == projectId)
                .SortColumns(paginationAndSortingParameters.SortColumn!, paginationAndSortingParameters.SortDirection!)
                .Skip(paginationAndSortingParameters.Skip)
                .Take(paginationAndSortingParameters.PageSize)
                .ProjectTo<ProjectHostDto>(_mapper.ConfigurationProvider)
                .ToListAsync();
        }

        /// <summary>
        /// Returns the single record with its assessment history projected in, or null when no
        /// record has that id.
        /// </summary>
        public async Task<ProjectHostDto> GetAsync(int id)
        {
            return await _dataContext.ProjectHosts
                .Include(x => x.AssessmentHosts)
                .Where(x => x.Id == id)
                .ProjectTo<ProjectHostDto>(_mapper.ConfigurationProvider)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns the number of AddHostToProjectHostsAsync calls that succeeded, not the number of
        /// rows written. It is 0 when removal fails, because generation is then skipped.
        /// </summary>
        public async Task<int?> GenerateProjectHostsAsync(int projectId)
        {
            _logger.LogInformation($"Generating project hosts for Project ID: {projectId}");

            // Remove all current project hosts for given project
            var result = await RemoveAllProjectHostsAsync(projectId);

            // Stats
            var numberOfModifiedProjectHosts = 0;

            // Generate project hosts
            if (result)
            {
                // Get project hosts
                var projectHostsDtos = await _dataContext.Hosts
                    .Include(x => x.Scan)
                    .ThenInclude(x => x!.Assessment)
                    .Where(x => x.Scan!.Assessment!.ProjectId == projectId)
                    .ProjectTo<HostDto>(_mapper.ConfigurationProvider)
                    .ToListAsync();

                // Ordered oldest first by StartDate, so the last element is the newest assessment;
                // the seen dates and the newly-discovered flag set in AddHostToProjectHostsAsync
                // rely on calls arriving in this order.
                var projectAssessmentDtos = await _dataContext.Assessments
                    .Where(x => x.ProjectId == projectId)
                    .SortColumns("startdate", "asc")
                    .ProjectTo<AssessmentDto>(_mapper.ConfigurationProvider)
                    .ToListAsync();
                // Used only to set isLastAssessment by comparing ids. With no assessments both
                // loops are skipped, so a null here is never dereferenced.
                var lastAssessment = projectAssessmentDtos.LastOrDefault();

                // Update all hosts found in each assessment, oldest assessment first

                foreach (var projectAssessmentDto in projectAssessmentDtos)
                {
                    // Help bool
                    var isLastAssessment = projectAssessmentDto.Id == lastAssessment.Id;

                    // Only hosts from this assessment's scans are read, so each of them was found
                    // in this assessment, which is why true is passed as the last argument below.
                    var projectAssessmentHostDtos = await _dataContext.Hosts
                        .Include(x => x.Scan)
                        .Where(x => x.Scan!.AssessmentId == projectAssessmentDto.Id)
                        .ProjectTo<HostDto>(_mapper.ConfigurationProvider)
                        .ToListAsync();

                    foreach (var projectAssessmentHostDto in projectAssessmentHostDtos)
                    {
                        // Hosts with the same IP and case-insensitive name, whether in one
                        // assessment or in different ones, merge into the same project host, and
                        // each adds its own found history entry.
                        var createProjectHostResult = await AddHostToProjectHostsAsync(
                            projectAssessmentHostDto.Id,
                            projectAssessmentHostDto.Ip,
                            projectAssessmentHostDto.Name,
                            projectAssessmentHostDto.Fqdn,
                            projectAssessmentHostDto.NetbiosName,
                            projectAssessmentHostDto.OperatingSystem,
                            projectAssessmentDto,
                            isLastAssessment,
                            true);

                        // A null result means the call failed and logged the error; only
                        // successful calls are counted.
                        if (createProjectHostResult != null) numberOfModifiedProjectHosts++;
                    }
                }

                // Update missing hosts to project hosts
                foreach (var projectAssessmentDto in projectAssessmentDtos)
                {
                    // Help bool
                    var isLastAssessment = projectAssessmentDto.Id == lastAssessment.Id;

                    // Reads every project host built by the first pass, so hosts from any
                    // assessment are checked against this one.
                    var newProjectHostDtos = await _dataContext.ProjectHosts
                        .Include(x => x.AssessmentHosts)
                        .Where(x => x.ProjectId == projectId)
                        .ProjectTo<ProjectHostDto>(_mapper.ConfigurationProvider)
                        .ToListAsync();

                    foreach (var projectHostDto in newProjectHostDtos)
                    {
                        // Only add project hosts not found in assessment, found hosts are added in previous step
                        var isFoundInAssessment = projectHostDto.AssessmentHosts!.Any(x => x.AssessmentId == projectAssessmentDto.Id);
                        // Example: of assessments A, B and C, a host scanned only in A and C gets
                        // a not-found entry for B here, so its history then covers all three.
                        if (!isFoundInAssessment)
                        {
                            // Host id 0 is passed because no scanned host exists for this
                            // assessment. With false as the last argument, the callee never looks
                            // that id up and only records a not-found entry.
                            var createProjectHostResult = await AddHostToProjectHostsAsync(0, projectHostDto.HostIp!, projectHostDto.HostName!, projectHostDto.HostFqdn, projectHostDto.HostNetbiosName, projectHostDto.HostOperatingSystem!, projectAssessmentDto, isLastAssessment, false);
                            if (createProjectHostResult != null) numberOfModifiedProjectHosts++;
                        }
                    }
                }
            }
            return numberOfModifiedProjectHosts;
        }

        /// <summary>
        /// Returns true only when both deletes are saved, and false after logging any exception.
        /// When the project has no records yet, both removals are empty and it still returns true.
        /// </summary>
        public async Task<bool> RemoveAllProjectHostsAsync(int projectId)
        {
            _logger.LogInformation($"Generating project hosts for Project ID: {projectId}");
            try
            {
                // Remove all project hosts for project
                var currentProjectHosts = await _dataContext.ProjectHosts
                    .Include(x => x.AssessmentHosts)
                    .Where(x => x.ProjectId == projectId)
                    .ToListAsync();

                // Remove all project host assessment history
                var currentProjectHostsHistory = await _dataContext.AssessmentHosts
                    .Include(x => x.ProjectHost)
                    .Where(x => x.ProjectHost!.ProjectId == projectId)
                    .ToListAsync();

                _logger.LogDebug($"Removing existing project hosts assessment history for Project ID: {projectId}");
                // History rows are deleted and saved before their project hosts, so no history row
                // still points at a host being removed. If the second save then fails, the history
                // stays deleted while the hosts remain.
                _dataContext.RemoveRange(currentProjectHostsHistory);
                await _dataContext.SaveChangesAsync();

                _logger.LogDebug($"Removing existing project hosts history for Project ID: {projectId}");
                _dataContext.RemoveRange(currentProjectHosts);
                await _dataContext.SaveChangesAsync();

                _logger.LogInformation($"Removed all project hosts for Project ID: {projectId}");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Could not remove all project hosts");
                return false;
            }

        }

        /// <summary>
        /// Finds or creates the project host matching the assessment's project, the IP and the
        /// case-insensitive name, appends one history entry for the assessment, and updates the
        /// seen dates and the newly-discovered flag. Returns the entry count of the final save, or
        /// null when the assessment is missing or any step throws.
        /// </summary>
        public async Task<int?> AddHostToProjectHostsAsync(int hostId, string hostIp, string hostName, string hostFqdn, string hostNetbiosName, string hostOperatingSystem, AssessmentDto assessmentDto, bool isLastAssessment, bool isHostFoundInAssessment)
        {
            try
            {
                var numberOfChanges = 0;

                // Check if project host already exists in the assessment's project
                var projectHost = await _dataContext.ProjectHosts
                    .Include(x => x.AssessmentHosts)
                    .FirstOrDefaultAsync(x => x.ProjectId == assessmentDto.ProjectId && x.HostIp == hostIp && x.HostName.ToLower() == hostName.ToLower());

                // Read from the database; in the found branch the stored name, start date and
                // project are used rather than the DTO's values.
                var assessment = await _dataContext.Assessments.FirstOrDefaultAsync(x => x.Id == assessmentDto.Id);

                if (assessment == null)
                {
                    _logger.LogError($"Could not add project host, could not find assessment");
                    return null;
                }

                // Create project host if host is new
                if (projectHost == null)
                {
                    // Default host
                    projectHost = new ProjectHost
                    {
                        HostIp = hostIp,
                        HostName = hostName,
                        HostFqdn = hostFqdn,
                        HostNetbiosName = hostNetbiosName,
                        HostOperatingSystem = hostOperatingSystem,
                        ProjectId = assessment.ProjectId
                    };
                    // A new host starts with no history and null seen dates, so the found branch
                    // below sets both dates from this assessment.
                    await _dataContext.ProjectHosts.AddAsync(projectHost);
                    numberOfChanges += await _dataContext.SaveChangesAsync();
                }

                // Loads the scanned host with its vulnerabilities; if no host has hostId, the
                // dereference throws and the catch returns null. Each vulnerability counts once in
                // the total and once in the bucket for its SeverityNumber, from 4 down to 0;
                // values outside 0 to 4 appear only in the total.
                if (isHostFoundInAssessment)
                {
                    // Adding host vulnerabilities statistics to assessment history
                    var host = await _dataContext.Hosts
                        .Include(x => x.Vulnerabilities)
                        .FirstOrDefaultAsync(x => x.Id == hostId);

                    // Assessment host
                    projectHost.AssessmentHosts!.Add(new AssessmentHost
                    {
                        AssessmentName = assessment.Name,
                        AssessmentStartDate = assessment.StartDate,
                        AssessmentId = assessment.Id,
                        HostId = host!.Id,
                        NumberOfVulnerabilities = host.Vulnerabilities!.Count(),
                        NumberOfCriticalVulnerabilities = host.Vulnerabilities!.Where(x => x.SeverityNumber == 4).Count(),
                        NumberOfHighVulnerabilities = host.Vulnerabilities!.Where(x => x.SeverityNumber == 3).Count(),
                        NumberOfMediumVulnerabilities = host.Vulnerabilities!.Where(x => x.SeverityNumber == 2).Count(),
                        NumberOfLowVulnerabilities = host.Vulnerabilities!.Where(x => x.SeverityNumber == 1).Count(),
                        NumberOfInformationalVulnerabilities = host.Vulnerabilities!.Where(x => x.SeverityNumber == 0).Count(),
                        HostFoundInAssessment = isHostFoundInAssessment
                    });

                    // Update dates in project host
                    if (projectHost.FirstSeenInAssessmentDate == null)
                    {
                        projectHost.FirstSeenInAssessmentDate = assessment.StartDate;
                        projectHost.FirstSeenInAssessmentName = assessment.Name;
                    }

                    if (projectHost.LastSeenInAssessmentDate == null)
                    {
                        projectHost.LastSeenInAssessmentDate = assessment.StartDate;
                        projectHost.LastSeenInAssessmentName = assessment.Name;
                    }

                    // Example with assessments A, then the later B: the call for A sets both first
                    // and last seen to A, and the call for B keeps first seen and moves last seen
                    // to B. The first-seen check only changes anything when calls arrive out of
                    // date order.
                    if (DateTime.Compare(assessment.StartDate, projectHost.FirstSeenInAssessmentDate.Value) < 0)
                    {
                        projectHost.FirstSeenInAssessmentDate = assessment.StartDate;
                        projectHost.FirstSeenInAssessmentName = assessment.Name;
                    }

                    if (DateTime.Compare(assessment.StartDate, projectHost.LastSeenInAssessmentDate.Value) > 0)
                    {
                        projectHost.LastSeenInAssessmentDate = assessment.StartDate;
                        projectHost.LastSeenInAssessmentName = assessment.Name;
                    }

                    if (isLastAssessment)
                    {
                        // Newly discovered host                         
                        if (projectHost.AssessmentHosts.Where(x => x.HostFoundInAssessment).Count() == 1)
                        {
                            // Found entries are counted in memory, including the one just added,
                            // so exactly one means the newest assessment is the only one that
                            // found the host. A host found only in the last assessment gets count
                            // 1 and true; a host also found earlier gets 2 and keeps the false set
                            // by the earlier call.
                            projectHost.NewlyDiscoveredHost = true;
                        }
                    }
                    else
                    {
                        // Any found entry from an assessment other than the newest resets the
                        // flag, because such a host was known before that assessment.
                        projectHost.NewlyDiscoveredHost = false;
                    }
                }
                else
                {
                    // Adding default assessment history for project host
                    projectHost.AssessmentHosts!.Add(new AssessmentHost
                    {
                        AssessmentName = assessmentDto.Name,
                        AssessmentStartDate = assessmentDto.StartDate,
                        AssessmentId = assessmentDto.Id,
                        HostFoundInAssessment = false
                    });

                    // The not-found entry takes its name and date from the DTO and leaves the host
                    // id and vulnerability counts at their defaults. A host missing from the
                    // newest assessment is never marked newly discovered.
                    if (isLastAssessment)
                    {
                        projectHost.NewlyDiscoveredHost = false;
                    }
                }
                // Marks the host and its attached entries for saving, so the save below writes the
                // new history entry along with any date and flag changes.
                _dataContext.ProjectHosts.Update(projectHost);
                // Assigns rather than adds, so for a new host the earlier insert is not included
                // in the returned count.
                numberOfChanges = await _dataContext.SaveChangesAsync();

                return numberOfChanges;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing scanned host, is logged with both ids and
                // returns null, which the caller does not count as modified.
                _logger.LogError(ex, $"Could not create/update project host, Host ID: {hostId}, Assessment ID: {assessmentDto.Id} ");
                return null;
            }
        }

        /// <summary>
        /// These three column methods must return lists of the same length and order. Each has nine
        /// fixed leading entries and then one entry per assessment of the project ordered by
        /// StartDate, so the column at index i lines up with assessmentHosts.{i}.
        /// </summary>
        public async Task<List<string>> GetProjectHostsTableColumnNamesAsync(int projectId)
        {
            try
            {
                // The leading empty entry matches the empty first entries of the other two lists,
                // which keeps the index positions aligned.
                var columnNames = new List<string> { "", "ID", "Host IP", "Host Name", "Host Fqdn", "Host Netbios Name", "First Seen in Assessment", "Last Seen in Assessment", "Newly Discovered Host" };

                // Reads the project's assessments, one column each.
                var assessmentDtos = await _dataContext.Assessments.Where(x => x.ProjectId == projectId).OrderBy(x => x.StartDate).ToListAsync();

                foreach (var assessmentDto in assessmentDtos)
                {
                    // Adds one header per assessment, quoting its name, so assessments that share
                    // a name get identical headers.
                    columnNames.Add(@$"Found in assessment '{assessmentDto.Name}'");
                }

                return columnNames;
            }
            catch (Exception ex)
            {
                // On failure, logs the error and returns an empty list instead of throwing.
                _logger.LogError(ex, $"Could not get project host table column names, Project ID: {projectId}");
                return new List<string>();
            }
        }

        public async Task<List<string>> GetProjectHostsTableDataNamesAsync(int projectId)
        {
            try
            {
                // The entries follow the ProjectHostDto property names in camelCase, for example
                // hostIp for HostIp.
                var columnDataNames = new List<string> { "", "id", "hostIp", "hostName", "hostFqdn", "hostNetbiosName", "firstSeenInAssessmentName", "lastSeenInAssessmentName", "newlyDiscoveredHost" };

                var assessmentDtosNames = await _dataContext.Assessments.Where(x => x.ProjectId == projectId).OrderBy(x => x.StartDate).Select(x => x.Name).ToListAsync();
                for (int i = 0; i < assessmentDtosNames.Count; i++)
                {
                    // Only the number of assessments is used; each path reads
                    // hostFoundInAssessment from entry i of a row's assessmentHosts, for example
                    // assessmentHosts.0.hostFoundInAssessment for the first.
                    columnDataNames.Add(@$"assessmentHosts.{i}.hostFoundInAssessment");
                }

                return columnDataNames;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Could not get project host table data names, Project ID: {projectId}");
                return new List<string>();
            }
        }

        public async Task<List<string>> GetProjectHostsTableColumnTitlesAsync(int projectId)
        {
            try
            {
                var columnTitles = new List<string> { "", "ID", "Host IP", "Host Name", "Host FQDN", "Host Netbios Name", "First Seen In", "Last Seen In", "Newly Discovered Host" };

                var assessmentDtos = await _dataContext.Assessments.Where(x => x.ProjectId == projectId).OrderBy(x => x.StartDate).ToListAsync();
                for (int i = 0; i < assessmentDtos.Count; i++)
                {
                    // Shows the start date as year-month-day with two-digit month and day, which
                    // tells apart columns for assessments that share a name.
                    columnTitles.Add($"Assessment start date: {assessmentDtos[i].StartDate:yyyy-MM-dd}");
                }

                return columnTitles;
            }
            catch (Exception ex)
            {
                // Uses the same empty-list fallback as the other two column methods.
                _logger.LogError(ex, $"Could not get project host table column titles, Project ID: {projectId}");
                return new List<string>();
            }
        }
    }
}
