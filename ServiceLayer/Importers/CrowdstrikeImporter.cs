/*
 * Imports findings from a delimited CSV export into an assessment. CsvHelper maps each record into
 * a CrowdstrikeHelper, which converts itself to a HostVulnerabilityDto. The DTOs are grouped by
 * IP, and for each IP the host is looked up through IHostService and created on demand. Each DTO
 * that passes the optional severity filter is mapped by AutoMapper onto a new Vulnerability and
 * stored for that host. Counts and elapsed time come back in an ImportingResult even when the
 * import fails.
 */
using CsvHelper;
using Microsoft.Extensions.Logging;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ServiceLayer.Importers
{
    public class CrowdstrikeImporter : IImporter
    {
        private readonly Microsoft.Extensions.Logging.ILogger<CrowdstrikeImporter> _logger;
        private readonly AutoMapper.IMapper _mapper;
        private readonly IHostService _hostService;

        public CrowdstrikeImporter(AutoMapper.IMapper mapper, IHostService hostService, Microsoft.Extensions.Logging.ILogger<CrowdstrikeImporter> logger)
        {
            _logger = logger;
            _mapper = mapper;
            _hostService = hostService;

            // Comma is the default. Any other separator must be assigned to Delimiter before
            // ImportAsync, which copies it into the CsvHelper configuration.
            Delimiter = ",";
        }

        public string Name => ImporterHelpers.CrowdStrike;
        public string Delimiter { get; set; }

        /// <summary>
        /// The whole file is parsed into memory before any host or vulnerability is written, so a
        /// CSV that fails to parse stores nothing.
        /// </summary>
        public async Task<ImportingResult> ImportAsync(string targetFile, int assessmentId, bool calculateSeverityBasedOnCvssV3, bool filterDuplicateVulnerabilities,
            bool applySeverityFilter,
            bool includeInformationalSeverities,
            bool includeLowSeverities,
            bool includeMediumSeverities,
            bool includeHighSeverities,
            bool includeCriticalSeverities)
        {
            var stopwatchTotalExecutionTime = new Stopwatch();
            var stopwatchSingleQueryExecutionTime = new Stopwatch();

            stopwatchTotalExecutionTime.Start();

            var importingResult = new ImportingResult();
            var identifiedHostIps = new List<string>();
            var importedHostIps = new List<string>();
            var duplicateHostIps = new List<string>();

            try
            {
                _logger.LogDebug($"Running importer {Name}. Importing file {targetFile}.");

                var hostVulnerabilitiesCollection = new List<ServiceLayer.Helpers.CrowdstrikeHelper>();

                // MissingFieldFound = null lets records with absent fields parse with default
                // values. The HeaderValidated delegate only logs expected headers that the file
                // lacks, replacing CsvHelper's default of throwing.
                var config = new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = Delimiter,
                    MissingFieldFound = null,
                    HeaderValidated = args =>
                    {
                        foreach (var invalidHeader in args.InvalidHeaders)
                        {
                            _logger.LogDebug($"Missing header: " + invalidHeader.Names[0]);
                        }

                        return;
                    }
                };

                using (var reader = new StreamReader(targetFile))
                using (var csv = new CsvReader(reader, config))
                {
                    try
                    {
                        // ToList forces every record to be read inside the using blocks, because
                        // GetRecords is lazy and would otherwise read after the reader is
                        // disposed.
                        hostVulnerabilitiesCollection = csv.GetRecords<ServiceLayer.Helpers.CrowdstrikeHelper>().ToList();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"Error while parsing the CSV file. Please make sure that you have choosen the correct delimiter.");
                        // The parse error is logged with its details and replaced by a message
                        // pointing at the delimiter, which the outer catch copies into
                        // ImportingResult.ErrorMessage.
                        throw new Exception("Error while parsing the CSV file. Please make sure that you have choosen the correct delimiter.");
                    }
                }

                var hostVulnerabilities = new List<HostVulnerabilityDto>();

                foreach (var helper in hostVulnerabilitiesCollection)
                {
                    var hostVulnerability = helper.ConvertToHostVulnerabilityDto();
                    hostVulnerabilities.Add(hostVulnerability);
                }

                var uniqueIpAddresses = hostVulnerabilities.Select(x => x.Ip).Distinct().ToList();

                foreach (var ip in uniqueIpAddresses)
                {
                    identifiedHostIps.Add(ip);

                    var hostExists = false;

                    // A null result means the assessment has no host with this IP yet. Creation
                    // waits until a row for it passes the filter.
                    var host = await _hostService.GetAsync(ip, assessmentId);

                    if (host != null)
                    {
                        hostExists = true;
                    }

                    var hostVulns = hostVulnerabilities.Where(x => x.Ip == ip).ToList();

                    foreach (var hostVuln in hostVulns)
                    {
                        // This is counted before filtering, so identified equals filtered plus
                        // imported for the rows handled.
                        importingResult.NumberOfIdentifiedVulnerabilities++;

                        // Severity is compared by name, ignoring case, against the five enum
                        // values. A row with any other severity text, or an empty one, is never
                        // filtered.
                        if (applySeverityFilter)
                        {
                            if (string.Equals(hostVuln.Severity, FenveTix.Helpers.EnumCollection.Severity.Informational.ToString(), StringComparison.OrdinalIgnoreCase) && !includeInformationalSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }
                            else if (string.Equals(hostVuln.Severity, FenveTix.Helpers.EnumCollection.Severity.Low.ToString(), StringComparison.OrdinalIgnoreCase) && !includeLowSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }
                            else if (string.Equals(hostVuln.Severity, FenveTix.Helpers.EnumCollection.Severity.Medium.ToString(), StringComparison.OrdinalIgnoreCase) && !includeMediumSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }
                            else if (string.Equals(hostVuln.Severity, FenveTix.Helpers.EnumCollection.Severity.High.ToString(), StringComparison.OrdinalIgnoreCase) && !includeHighSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }
                            else if (string.Equals(hostVuln.Severity, FenveTix.Helpers.EnumCollection.Severity.Critical.ToString(), StringComparison.OrdinalIgnoreCase) && !includeCriticalSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }
                        }

                        // A host is created only for the first passing row of its IP, so an IP
                        // whose rows are all filtered counts as identified but is never created.
                        // Setting hostExists makes later rows reuse it.
                        if (!hostExists)
                        {
                            host = new HostDto();
                            _mapper.Map(hostVuln, host);
                            host.AssessmentId = assessmentId;
                            // The id is cleared after mapping so no id copied from the DTO reaches
                            // AddAsync. The returned id is then used to reload the host.
                            host.Id = 0;
                            host.Id = await _hostService.AddAsync(host);

                            host = await _hostService.GetAsync(host.Id);

                            importedHostIps.Add(ip);
                            hostExists = true;
                        }
                        else
                        {
                            // Every later row for an IP adds it here, including IPs created
                            // earlier in this loop, and the final Except removes those. For
                            // example, a new IP with three rows lands once in importedHostIps and
                            // twice here, giving 0 duplicate hosts.
                            duplicateHostIps.Add(ip);
                        }

                        var vulnerability = new Vulnerability();
                        _mapper.Map(hostVuln, vulnerability);
                        // This is cleared like the host id, so no id copied from the DTO is passed
                        // on.
                        vulnerability.Id = 0;
                        vulnerability.ScanTool = ImporterHelpers.CrowdStrike;

                        // Each row that passes the filter is stored, with no check against the
                        // host's existing vulnerabilities.
                        await _hostService.AddVulnerabilityAsync(host, vulnerability);
                        importingResult.NumberOfImportedVulnerabilities++;
                    }
                }

                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();

                importingResult.ActionSuccessful = true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error while importing file " + targetFile + ".");

                importingResult.ActionSuccessful = false;
                // ErrorMessage carries the exception text, which for parse failures is the
                // delimiter hint raised above.
                importingResult.ErrorMessage = ex.Message;
                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();
            }

            // Timing stops after the try/catch, so TotalExecutionTime is set on both success and
            // failure.
            stopwatchTotalExecutionTime.Stop();
            importingResult.TotalExecutionTime = stopwatchTotalExecutionTime.Elapsed;

            return importingResult;
        }
    }
}
