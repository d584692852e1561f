/*
 * Manages the many-to-many link between projects and transforms, and runs a transform over the
 * vulnerabilities of an assessment's hosts. Each paged list has a count method with the same
 * filter, so a pager gets a matching total. RunAsync loads the transform with its inputs and text
 * rewrite, and keeps hosts that hold every required input plugin ID. For each such host it picks
 * or creates target vulnerabilities with the output plugin ID, deletes the other matching input
 * vulnerabilities and rewrites the targets' text. Every run step goes through WriteLogAsync, which
 * stores a log row tagged with the run ID and stage and saves at once on the shared DataContext.
 */
using Microsoft.EntityFrameworkCore;
using ServiceLayer.Helpers;
using FenveTix;
using FenveTix.Entities;
using ServiceLayer.Interfaces;
using AutoMapper;
using ServiceLayer.DTOs;
using AutoMapper.QueryableExtensions;
using System.Data;
using System.Threading.Tasks;
using Microsoft.VisualBasic;
using Microsoft.Extensions.Logging;

namespace ServiceLayer.Services
{
    /// <summary>
    /// Service for managing project transforms
    /// </summary>
    public class ProjectTransformService : IProjectTransformService
    {
        /// <summary>
        /// One context serves every query and write in this service. WriteLogAsync calls
        /// SaveChangesAsync on it, so any change tracked at that moment is committed together with
        /// the log row.
        /// </summary>
        private readonly DataContext _dataContext;
        /// <summary>
        /// Its configuration provider is passed to ProjectTo, which turns the DTO mapping into the
        /// database select so only the mapped columns are read.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Receives debug messages. Every message passed to WriteLogAsync also goes here, besides
        /// being stored as a log row.
        /// </summary>
        private readonly ILogger<ProjectTransformService> _logger;
        /// <summary>
        /// Used by RunAsync to create a new target vulnerability and to delete the merged input
        /// vulnerabilities, so those writes go through this service's AddAsync and DeleteAsync
        /// rather than direct context calls.
        /// </summary>
        private readonly IVulnerabilityService _vulnerabilityService;
        /// <summary>
        /// Applies the transform's text rewrite to each target vulnerability in RunAsync. The
        /// plugin ID, host ID and ID are set again after the call.
        /// </summary>
        private readonly ITransformTextRewriteService _transformTextRewriteService;

        /// <summary>
        /// Constructor with injected DataContext and Mapper
        /// </summary>
        public ProjectTransformService(DataContext dataContext, IMapper mapper, ILogger<ProjectTransformService> logger, IVulnerabilityService vulnerabilityService, ITransformTextRewriteService transformTextRewriteService)
        {
            // The dependencies are stored as given; none is checked for null here.
            _mapper = mapper;
            _logger = logger;
            _dataContext = dataContext;
            _vulnerabilityService = vulnerabilityService;
            _transformTextRewriteService = transformTextRewriteService;
        }

        /// <summary>
        /// Gets list of transforms linked to project 
        /// </summary>
        /// <param name="paginationAndSortingParameters"></param>
        /// <returns>A list of TransformDto objects.</returns>
        public async Task<List<TransformDto>> GetProjectTransformsAsync(
            int projectId,
            PaginationAndSortingParameters paginationAndSortingParameters)
        {
            // Starts from the single project and flattens its Transforms navigation, so an unknown
            // project ID gives an empty list rather than an error. Sorting runs before Skip and
            // Take, so the page is cut from the sorted order: with Skip 20 and PageSize 10 the
            // result holds items 21 to 30. ProjectTo maps inside the query, and ToListAsync runs
            // it in one round trip.
            return await _dataContext.Projects
                .Where(x => x.Id == projectId)
                .Include(x => x.Transforms)
                .SelectMany(x => x.Transforms)
                .SortColumns(paginationAndSortingParameters.SortColumn, paginationAndSortingParameters.SortDirection)
                .Skip(paginationAndSortingParameters.Skip)
                .Take(paginationAndSortingParameters.PageSize)
                .ProjectTo<TransformDto>(_mapper.ConfigurationProvider)
                .ToListAsync();
        }

        /// <summary>
        /// Gets list of transforms that are not linked to project 
        /// </summary>
        /// <param name="paginationAndSortingParameters"></param>
        /// <returns>A list of TransformDto objects.</returns>
        public async Task<List<TransformDto>> GetAvailableTransformsAsync(
            int projectId,
            PaginationAndSortingParameters paginationAndSortingParameters)
        {
            // Keeps transforms with no link to this project. A transform linked only to other
            // projects still counts as available, and an unknown project ID makes every transform
            // available. The inner lambda's x is the linked project and shadows the outer
            // transform x. Paging follows the same sort, skip and take order as
            // GetProjectTransformsAsync.
            return await _dataContext.Transforms
                .Where(x => x.Projects.Any(x => x.Id == projectId) == false)
                .SortColumns(paginationAndSortingParameters.SortColumn, paginationAndSortingParameters.SortDirection)
                .Skip(paginationAndSortingParameters.Skip)
                .Take(paginationAndSortingParameters.PageSize)
                .ProjectTo<TransformDto>(_mapper.ConfigurationProvider)
                .ToListAsync();
        }

        /// <summary>
        /// Counts all transforms
        /// </summary>
        /// <returns>Number of available transforms</returns>
        public async Task<int> CountAvailableAsync(int projectId)
        {
            // Uses the same filter as GetAvailableTransformsAsync but without sorting or paging,
            // so it gives the total that list's pager needs. Example: 12 transforms with 5 linked
            // to this project give 7.
            return await _dataContext.Transforms
                .Where(x => x.Projects.Any(x => x.Id == projectId) == false)
                .CountAsync();
        }

        /// <summary>
        /// Counts all transforms
        /// </summary>
        /// <returns>Number of total transforms</returns>
        public async Task<int> CountAsync(int projectId)
        {
            // Counts the same set that GetProjectTransformsAsync pages through. It returns 0 for a
            // project with no links and for an unknown project ID.
            return await _dataContext.Projects
                .Where(x => x.Id == projectId)
                .Include(x => x.Transforms)
                .SelectMany(x => x.Transforms)
                .CountAsync();
        }

        /// <summary>
        /// Links a given transform to a given project
        /// </summary>
        public async Task<int> LinkAsync(int transformId, int projectId)
        {
            // FirstAsync throws InvalidOperationException when no transform has this ID, so the
            // call fails before the project is read. The transform's inputs are loaded with it.
            var transform = await _dataContext.Transforms
                .Include(x => x.Inputs)
                .Where(x => x.Id == transformId)
                .FirstAsync();

            // Also throws when the project does not exist; nothing is saved in either failure
            // case.
            var project = await _dataContext.Projects
                .Where(x => x.Id == projectId)
                .FirstAsync();

            // Adding the transform to the project's navigation collection is what creates the link
            // row when changes are saved.
            project.Transforms.Add(transform);

            // Update begins tracking the project and the entities reachable from it for saving.
            // SaveChangesAsync then writes them in one call, and the number of affected rows
            // becomes the method's result.
            _dataContext.Projects.Update(project);
            return await _dataContext.SaveChangesAsync();
        }

        /// <summary>
        /// Unlinks a given transform from a given project
        /// </summary>
        public async Task<int> UnlinkAsync(int transformId, int projectId)
        {
            // Unlike LinkAsync, this includes the project's Transforms, because the link to drop
            // has to be found in the loaded collection. FirstAsync throws when the project does
            // not exist.
            var project = await _dataContext.Projects
                .Include(x => x.Transforms)
                .Where(x => x.Id == projectId)
                .FirstAsync();

            // Searched in memory. First throws InvalidOperationException when the transform is not
            // linked to this project, so unlinking an absent link fails instead of returning 0.
            var transform = project.Transforms
                .Where(x => x.Id == transformId)
                .First();

            // Removing the transform from the collection deletes only the link on save; the
            // transform and project rows remain.
            project.Transforms.Remove(transform);

            _dataContext.Projects.Update(project);
            // Returns the number of rows written, as LinkAsync does.
            return await _dataContext.SaveChangesAsync();
        }

        /// <summary>
        /// Executes a transform
        /// </summary>
        public async Task<bool> RunAsync(

            Guid runId,
            int transformId,
            int projectId,
            int assessmentId)
        {
            // Fetch transform
            var transform = await _dataContext.Transforms
                .Include(x => x.Inputs)
                .Include(x => x.TextRewrite)
                .Where(x => x.Id == transformId)
                .FirstAsync();

            // Check if there is no output plugin ID
            if (string.IsNullOrEmpty(transform.OutputPluginId) == true)
            {
                // Create log
                await WriteLogAsync(
                    runId,
                    transformId,
                    transform.Name,
                    projectId,
                    ProjectTransformLogType.Error,
                    ProjectTransformRunStage.Start,
                    $"Transform does not have an output plugin ID. Transform execution stopped.");

                // Returns false only in this case, before any host is loaded or any vulnerability
                // touched. All later outcomes end with true, including hosts skipped for missing
                // plugin IDs or missing targets.
                return false;
            }

            // Create a list of all required plugin IDs
            var requiredPluginIds = transform.Inputs
                .Where(x => x.IsRequired == true)
                .Select(x => x.PluginId)
                .ToList();

            // Create a list of all optional required plugin IDs
            var optionalPluginIds = transform.Inputs
                .Where(x => x.IsRequired == false)
                .Select(x => x.PluginId)
                .ToList();

            // Create a list of all plugin IDs
            var allPluginIds = transform.Inputs
                .Select(x => x.PluginId)
                .ToList();

            // Create log
            await WriteLogAsync(
                runId,
                transformId,
                transform.Name,
                projectId,
                ProjectTransformLogType.Debug,
                ProjectTransformRunStage.Start,
                $"Loaded transform. Required Plugin IDs: {string.Join(",", requiredPluginIds)} Optional Required Plugin IDs: {string.Join(",", optionalPluginIds)}.");

            // Create a list of all hosts
            var hosts = new List<Host>();

            // Check if assessmentId is set
            if (assessmentId > 0)
            {
                // Hosts are loaded only for a positive assessment ID. For zero or a negative value
                // the list stays empty, the host loop does nothing and the run ends with true
                // after the start logs. Each host's vulnerabilities are read by a separate query
                // inside the loop.
                hosts = await _dataContext.Hosts
                    .Where(x => x.AssessmentId == assessmentId)
                    .ToListAsync();

                // Create log
                _logger.LogDebug($"Loading hosts from Assessment ID {assessmentId}");
            }

            // Check if there are required input conditions
            var requiredInputConditions = requiredPluginIds.Any();

            // Create log
            if (requiredInputConditions == false)
            {
                // Logged once per run, not per host. With no required plugin IDs, the loop below
                // marks every loaded host as meeting its conditions without looking at its
                // vulnerabilities.
                await WriteLogAsync(
                runId,
                transformId,
                transform.Name,
                projectId,
                ProjectTransformLogType.Debug,
                ProjectTransformRunStage.FilterHosts,
                $"No required input plugin IDs. Transform will be applied to each host where ANY of the optional plugin IDs exists.");
            }

            // Iterate trough each host
            foreach (var host in hosts)
            {
                // Create log
                _logger.LogDebug($"Host \"{host.Name}\": Checking if transform (ID: {transformId}) input conditions are met");

                // Create a list of all vulnerabilities in current host
                var hostVulnerabilities = await _dataContext.Hosts
                    .Where(x => x.Id == host.Id)
                    .SelectMany(x => x.Vulnerabilities)
                    .ToListAsync();

                // Create a boolean to store if required input conditions are met for current host
                var requiredInputConditionsAreMet = false;

                // Check if required conditions are empty
                if (requiredInputConditions == false)
                {
                    // Every host passes here. Its vulnerabilities to transform are only those
                    // matching some input plugin ID, so a host holding none of them still goes on
                    // to target preparation with an empty merge list.
                    requiredInputConditionsAreMet = true;
                }
                else
                {
                    // Check if requiredInputConditions are met
                    requiredInputConditionsAreMet = requiredPluginIds.All(pluginId => hostVulnerabilities.Select(x=>x.PluginId).Contains(pluginId));

                    // Check if requiredInputConditions are met
                    if (requiredInputConditionsAreMet == true)
                    {
                        // Create log
                        var message = $"Host \"{host.Name}\": All required input plugin IDs are found. Transform will be applied to host.";
                        // Example: with required IDs A and B, a host holding A, B and C passes. A
                        // host holding only A fails, and the warning below lists B as missing.
                        // Repeating a required ID in the inputs does not change the result of All.
                        _logger.LogDebug(message);
                        // The message reaches the logger here and again inside WriteLogAsync, and
                        // is stored as a Success row for the FilterHosts stage.
                        await WriteLogAsync(runId, transformId, transform.Name, projectId, ProjectTransformLogType.Success, ProjectTransformRunStage.FilterHosts, message);
                    }
                    else
                    {
                        // Create list of found required plugin IDs
                        var foundPluginIds = requiredPluginIds
                            .Where(pluginId => hostVulnerabilities.Select(x => x.PluginId).Contains(pluginId))
                            .ToList();

                        // Create list of missing required plugin IDs
                        var requiredPluginIdsAreNotFound = requiredPluginIds
                            .Except(foundPluginIds)
                            .ToList();

                        // Create log
                        await WriteLogAsync(
                            runId, 
                            transformId, 
                            transform.Name, 
                            projectId, 
                            ProjectTransformLogType.Warning, 
                            ProjectTransformRunStage.FilterHosts, 
                            $"Host \"{host.Name}\": Missing required plugin IDs {string.Join(",", requiredPluginIdsAreNotFound)}. Transform will NOT be applied to host."
                        );
                    }
                }

                // Check if required input conditions are met
                if (requiredInputConditionsAreMet == true)
                {
                    // Create a list of vulnerabilities that will be transformed
                    var vulnerabilitiesToBeTransformed = hostVulnerabilities
                        .Where(x => allPluginIds.Contains(x.PluginId))
                        .ToList();

                    // Create log
                    await WriteLogAsync(
                        runId,
                        transformId,
                        transform.Name,
                        projectId,
                        ProjectTransformLogType.Debug,
                        ProjectTransformRunStage.Start,
                        $"Host \"{host.Name}\": Transform will be applied for vulnerabilities with plugin IDs: {string.Join(",", vulnerabilitiesToBeTransformed.Select(x => x.PluginId).ToList())}."
                        );

                    // Create variable to store target vulnerabilities
                    var targetVulnerabilities = new List<Vulnerability>();

                    // When the output plugin ID is marked new, each qualifying host gets one fresh
                    // vulnerability with only the output plugin ID and host ID set, and it becomes
                    // the sole target; the rest of its content comes from the text rewrite.
                    // Otherwise the host's existing vulnerabilities with that plugin ID become the
                    // targets, and a host with none is skipped before anything is deleted.
                    if (transform.OutputPluginIdIsNew == true)
                    {
                        // Create log
                        await WriteLogAsync(
                            runId,
                            transformId,
                            transform.Name,
                            projectId,
                            ProjectTransformLogType.Debug,
                            ProjectTransformRunStage.PrepareTarget,
                            $"Host \"{host.Name}\": Created a new vulnerability with plugin ID: {transform.OutputPluginId}."
                            );

                        // Create target vulnerability. Required fields must be populated.
                        var vulnId = await _vulnerabilityService.AddAsync(new Vulnerability
                        {
                            PluginId = transform.OutputPluginId,
                            HostId = host.Id,
                        });

                        // Reloads the created row through this context by the ID the service
                        // returned, limited to this host, so the text rewrite below works on the
                        // stored entity.
                        var targetVulnerability = await _dataContext.Vulnerabilities
                            .Where(x => x.HostId == host.Id && x.Id == vulnId)
                            .FirstOrDefaultAsync();

                        // Add targetVulnerability to the list or target vulnerabilities
                        targetVulnerabilities.Add(targetVulnerability);
                    }
                    else
                    {
                        // Create log
                        await WriteLogAsync(
                            runId,
                            transformId,
                            transform.Name,
                            projectId,
                            ProjectTransformLogType.Debug,
                            ProjectTransformRunStage.PrepareTarget,
                            $"Host \"{host.Name}\": Loading transform output with plugin ID: {transform.OutputPluginId}."
                            );

                        // Populate variable with all vulnerabilities that have the same plugin ID as transform output plugin ID
                        var outputPluginVulnerabilities = hostVulnerabilities
                            .Where(x => x.PluginId == transform.OutputPluginId)
                            .ToList();

                        // Check if there is no target vulnerability
                        if (outputPluginVulnerabilities.Count == 0)
                        {
                            // Create log
                            await WriteLogAsync(
                                runId,
                                transformId,
                                transform.Name,
                                projectId,
                                ProjectTransformLogType.Error,
                                ProjectTransformRunStage.PrepareTarget,
                                $"Host \"{host.Name}\": A target vulnerability with plugin ID: {transform.OutputPluginId} was not found."
                                );


                            // Log task ending and continue to next host
                            await WriteLogAsync(
                                runId,
                                transformId,
                                transform.Name,
                                projectId,
                                ProjectTransformLogType.Warning,
                                ProjectTransformRunStage.PrepareTarget,
                                $"Host \"{host.Name}\": Transform execution stopped."
                            );

                            // Skip to next host
                            continue;
                        }
                        // Check if there is one target vulnerability
                        else if (outputPluginVulnerabilities.Count == 1)
                        {
                            // Populate target vulnerability
                            targetVulnerabilities = outputPluginVulnerabilities;

                            // Create log
                            await WriteLogAsync(
                                runId,
                                transformId,
                                transform.Name,
                                projectId,
                                ProjectTransformLogType.Success,
                                ProjectTransformRunStage.PrepareTarget,
                                $"Host \"{host.Name}\": Target vulnerability with plugin ID: {outputPluginVulnerabilities[0].PluginId} loaded.");
                        }
                        // Check if there are more than one target vulnerabilities
                        else if (outputPluginVulnerabilities.Count > 1)
                        {
                            // Populate target vulnerability
                            targetVulnerabilities = outputPluginVulnerabilities;

                            // Create log
                            await WriteLogAsync(
                                runId,
                                transformId,
                                transform.Name,
                                projectId,
                                ProjectTransformLogType.Info,
                                ProjectTransformRunStage.PrepareTarget,
                                $"Host \"{host.Name}\": Multiple vulnerabilities found with plugin ID: {transform.OutputPluginId}. Transform will run and will randomly use ONE of the vulnerabilities as target.");
                        }
                    }

                    // Create a list of vulnerabilities that will be removed
                    var vulnerabilitiesToBeRemoved = vulnerabilitiesToBeTransformed
                        .Where(x => x.PluginId != transform.OutputPluginId)
                        .ToList();

                    // Create log
                    await WriteLogAsync(
                        runId, 
                        transformId, 
                        transform.Name, 
                        projectId, 
                        ProjectTransformLogType.Debug, 
                        ProjectTransformRunStage.Merge,
                        $"Host \"{host.Name}\": Merging vulnerabilities with plugin IDs: {string.Join(",", vulnerabilitiesToBeRemoved.Select(x => x.PluginId).ToList())} into plugin ID: {transform.OutputPluginId}."
                        );

                    // Go over all vulnerability to be merged
                    foreach (var vulnerability in vulnerabilitiesToBeRemoved)
                    {
                        // Deletes each matching input vulnerability whose plugin ID differs from
                        // the output ID, one service call per row; rows with the output ID are
                        // kept as targets. Example: inputs A, B and C with output C, on a host
                        // holding A, B and C, delete A and B and keep C as the target. With a new
                        // output D, all of A, B and C are deleted and the new D row is the target.
                        await _vulnerabilityService.DeleteAsync(vulnerability.Id);
                    }

                    // Create log
                    await WriteLogAsync(
                        runId, 
                        transformId, 
                        transform.Name, 
                        projectId, 
                        ProjectTransformLogType.Success, 
                        ProjectTransformRunStage.Merge,
                        $"Host \"{host.Name}\": Vulnerabilities mergedplugin IDs: {string.Join(",", vulnerabilitiesToBeRemoved.Select(x => x.PluginId).ToList())} since they are merged into plugin ID: {transform.OutputPluginId}."
                        );

                    // Check if there is a text rewrite
                    if (transform.TextRewrite == null)
                    {
                        // Create log
                        await WriteLogAsync(
                                runId, 
                                transformId, 
                                transform.Name, 
                                projectId, 
                                ProjectTransformLogType.Warning, 
                                ProjectTransformRunStage.TextRewrite,
                                $"Host \"{host.Name}\": Text will not be rewritted since transform text rewrite is inactive.");
                    }
                    else
                    {
                        // Go over all target vulnerabilities and rewrite texts
                        foreach (var targetVulnerability in targetVulnerabilities)
                        {
                            // Create log
                            await WriteLogAsync(
                                runId, 
                                transformId, 
                                transform.Name, 
                                projectId, 
                                ProjectTransformLogType.Debug, 
                                ProjectTransformRunStage.TextRewrite, 
                                $"Host \"{host.Name}\": Performing text rewrite of vulnerability: {targetVulnerability.PluginId}."
                            );

                            // Save target ID (because it ain't overwritten)
                            var vulnerabilityId = targetVulnerability.Id;

                            // Apply text rewrite to vulnerability
                            _transformTextRewriteService.ApplyTextRewriteToVulnerability(transform.TextRewrite, targetVulnerability);

                            // Copy plugin ID, host ID and vulnerability ID which is overwritten
                            targetVulnerability.PluginId = transform.OutputPluginId;
                            // Together with the plugin ID set just above, this ties the rewritten
                            // row to the output plugin ID and to this host, whatever the rewrite
                            // put into those fields.
                            targetVulnerability.HostId = host.Id;
                            // Sets the key back to the value read before the rewrite, so Update
                            // targets the same row.
                            targetVulnerability.Id = vulnerabilityId;
                            // Update marks the entity's properties as modified. The save that
                            // follows writes each target in its own call, so a target rewritten
                            // before a later failure stays saved.
                            _dataContext.Vulnerabilities.Update(targetVulnerability);

                            // Save changes
                            await _dataContext.SaveChangesAsync();

                            // Create log
                            await WriteLogAsync(
                                runId,
                                transformId,
                                transform.Name,
                                projectId,
                                ProjectTransformLogType.Success,
                                ProjectTransformRunStage.TextRewrite,
                                $"Host \"{host.Name}\": Text rewrite executed.");
                        }                        
                    }
                }
            }

            // Reached after every loaded host has been processed or skipped. Per-host outcomes
            // show only in the stored logs, not in the return value.
            return true;
        }

        /// <summary>
        /// Writes logs
        /// </summary>
        public async Task<bool> WriteLogAsync(
            Guid runId,
            int transformId,
            string transformName,
            int projectId,
            ProjectTransformLogType logType, 
            ProjectTransformRunStage runStage, 
            string message)
        {
            // Log
            _logger.LogDebug(message);

            // Make a new log entry
            var projectTransformLog = new ProjectTransformLog
            {
                RunId = runId,
                TransformId = transformId,
                ProjectId = projectId,
                LogType = logType,
                RunStage = runStage,
                Message = message,
                TimeStamp = DateTime.Now,
            };

            // Add it
            await _dataContext.ProjectTransformLogs.AddAsync(projectTransformLog);
            // Saving per entry makes each log row persist even when a later step of the run
            // throws. The save also commits whatever else the shared context is tracking at that
            // point.
            await _dataContext.SaveChangesAsync();

            // True whenever the save completes; a failed save throws instead of returning false.
            return true;
        }

        /// <summary>
        /// Gets all logs
        /// </summary>
        /// <param name="paginationAndSortingParameters"></param>
        /// <returns>A list of ProjectTransformLogs objects.</returns>
        public async Task<List<ProjectTransformLogDto>> GetLogsAsync(
            List<int> transformIds,
            int projectId,
            PaginationAndSortingParameters paginationAndSortingParameters)
        {
            // Query logs
            return await _dataContext.ProjectTransformLogs
                .Include(x=>x.Project)
                .Include(x=>x.Transform)
                .Where(x=>transformIds.Contains(x.TransformId) && x.ProjectId == projectId)
                .SortColumns(paginationAndSortingParameters.SortColumn, paginationAndSortingParameters.SortDirection)
                .Skip(paginationAndSortingParameters.Skip)
                .Take(paginationAndSortingParameters.PageSize)
                .ProjectTo<ProjectTransformLogDto>(_mapper.ConfigurationProvider)
                .ToListAsync();
        }

        /// <summary>
        /// Counts all logs
        /// </summary>
        /// <returns>Number of logs</returns>
        public async Task<int> CountLogsAsync(List<int> transformIds, int projectId)
        {
            // Uses the same filter as GetLogsAsync without paging, so it gives that list's total.
            // An empty transformIds list matches no log and yields 0.
            return await _dataContext.ProjectTransformLogs
                .Where(x => x.ProjectId == projectId && transformIds.Contains(x.TransformId))
                .CountAsync();
        }

        /// <summary>
        /// Removes logs older than X days
        /// </summary>
        public async Task<int> CleanLogsOlderThanAsync(int days)
        {
            // Get all transform logs older than X days
            var logsToRemove = _dataContext.ProjectTransformLogs
                .Where(x => x.TimeStamp < DateTime.Now.AddDays(-days));

            // Remove all
            _dataContext.RemoveRange(logsToRemove);
            
            // Save
            return await _dataContext.SaveChangesAsync();
        }
    }
}
