/*
 * Imports vulnerability rows from a delimited text file into one assessment and returns counts of
 * what was found, filtered, skipped and stored. The whole file is parsed into HostVulnerabilityDto
 * records first. The rows are then handled one distinct IP at a time: the host is created through
 * IHostService unless it already exists, and each of its rows is filtered by severity, checked for
 * duplicates and added. Counters on ImportingResult grow as rows are handled. Any exception ends
 * the run with a failed result that still carries the counts reached so far.
 */
namespace ServiceLayer.Importers
{
    using AutoMapper;
    using CsvHelper;
    using CsvHelper.Configuration;
    using Microsoft.Extensions.Logging;
    using FenveTix.Entities;
    using FenveTix.Helpers;
    using EnumCollection = FenveTix.Helpers.EnumCollection;
    using ServiceLayer.DTOs;
    using ServiceLayer.Helpers;
    using ServiceLayer.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    
    public class CsvImporter : IImporter
    {

        private readonly IMapper _mapper;
        private readonly IHostService _hostService;
        private readonly ILogger<CsvImporter> _logger;

        public CsvImporter(IMapper mapper, IHostService hostService, ILogger<CsvImporter> logger)
        {
            _mapper = mapper;
            _hostService = hostService;
            _logger = logger;
        }

        public string Name
        {
            get { return ImporterHelpers.Csv; }
        }

        /// <summary>
        /// Set by the caller before ImportAsync and passed straight into the CsvHelper
        /// configuration; the parse error below points the user back to it.
        /// </summary>
        public string Delimiter { get; set; }

        public async Task<ImportingResult> ImportAsync(string targetFile, int assessmentId, bool calculateSeverityBasedOnCvssV3, bool filterDuplicateVulnerabilities, bool applySeverityFilter, bool includeInformationalSeverities, bool includeLowSeverities, bool includeMediumSeverities, bool includeHighSeverities, bool includeCriticalSeverities)
        {
            Stopwatch stopwatchTotalExecutionTime = new Stopwatch();
            stopwatchTotalExecutionTime.Start();
            ImportingResult importingResult = new ImportingResult();
            // These lists collect IPs as they are handled so the host counts can be computed both
            // after success and in the catch block, where they reflect only the work done before
            // the failure.
            var identifiedHostIps = new List<string>();
            var importedHostIps = new List<string>();
            var duplicateHostIps = new List<string>();

            try
            {
                var hostVulnerabilities = new List<HostVulnerabilityDto>();
                _logger.LogDebug($"Running importer {Name}. Importing file {targetFile}.");

                // Setting MissingFieldFound to null stops CsvHelper from throwing on a missing
                // field, which leaves that property at its default. The HeaderValidated handler
                // replaces the default throw with a debug log, so files with absent columns still
                // import.
                CsvConfiguration csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = Delimiter,
                    MissingFieldFound = null,
                    HeaderValidated = args =>
                    {
                        foreach (var invalidHeader in args.InvalidHeaders)
                        {
                            _logger.LogDebug("Missing header: " + invalidHeader.Names[0]);
                        }
                    },
                };

                using (var reader = new StreamReader(targetFile))
                {
                    using (var csv = new CsvReader(reader, csvConfig))
                    {
                        try
                        {
                            // ToList forces the lazy GetRecords enumeration while the reader is
                            // still open, so every parse error surfaces inside this try.
                            hostVulnerabilities = csv.GetRecords<HostVulnerabilityDto>().ToList();
                        }
                        catch (Exception ex)
                        {
                            // The outer catch copies this message into ErrorMessage, and the
                            // parser's own error stays as InnerException.
                            throw new Exception("Error while parsing the CSV file. Please make sure that you have choosen the correct delimiter.", ex);
                        }

                    }
                }

                // IPs are compared by exact string equality, so two spellings of the same address
                // become separate hosts.
                var identifiedIps = hostVulnerabilities.Select(x => x.Ip).Distinct().ToList();

                foreach (var ip in identifiedIps)
                {
                    identifiedHostIps.Add(ip);
                    var hostVulns = hostVulnerabilities.Where(x => x.Ip == ip).ToList();
                    var hostDto = new HostDto();

                    // Each IP is visited once, so a host lands in exactly one list: it is
                    // imported, or it is a duplicate because it existed before this run.
                    if(!await _hostService.ExistsAsync(ip, assessmentId))
                    {
                        hostDto = new HostDto();
                        // First cannot throw because the IP came from these same rows; host fields
                        // are mapped from this first row only.
                        var firstVuln = hostVulns.First();
                        _mapper.Map(firstVuln, hostDto);
                        hostDto.AssessmentId = assessmentId;
                        // Id is cleared so AddAsync creates a new record whatever the mapping set;
                        // the host is then read back by the returned id, so later calls and detail
                        // messages use the stored record.
                        hostDto.Id = 0;
                        hostDto.Id = await _hostService.AddAsync(hostDto);
                        hostDto = await _hostService.GetAsync(hostDto.Id);
                        importedHostIps.Add(ip);
                    }
                    else
                    {
                        duplicateHostIps.Add(ip);
                        hostDto = await _hostService.GetAsync(ip, assessmentId);
                    }

                    foreach (var vulnerability in hostVulns)
                    {
                        importingResult.NumberOfIdentifiedVulnerabilities++;

                        // A severity matching none of the five level names, compared
                        // case-insensitively, passes the filter. Example: with
                        // includeLowSeverities false, a "LOW" row is counted as filtered, while a
                        // "Moderate" row is kept.
                        if (applySeverityFilter)
                        {
                            if (string.Equals(vulnerability.Severity, EnumCollection.Severity.Informational.ToString(), StringComparison.OrdinalIgnoreCase) && !includeInformationalSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }
                            else if (string.Equals(vulnerability.Severity, EnumCollection.Severity.Low.ToString(), StringComparison.OrdinalIgnoreCase) && !includeLowSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }
                            else if (string.Equals(vulnerability.Severity, EnumCollection.Severity.Medium.ToString(), StringComparison.OrdinalIgnoreCase) && !includeMediumSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }
                            else if (string.Equals(vulnerability.Severity, EnumCollection.Severity.High.ToString(), StringComparison.OrdinalIgnoreCase) && !includeHighSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }
                            else if (string.Equals(vulnerability.Severity, EnumCollection.Severity.Critical.ToString(), StringComparison.OrdinalIgnoreCase) && !includeCriticalSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }
                        }

                        var vuln = new Vulnerability();
                        _mapper.Map(vulnerability, vuln);
                        // Id is zeroed so the vulnerability is stored as new, and an empty
                        // ScanTool falls back to the importer name.
                        vuln.Id = 0;
                        if (string.IsNullOrEmpty(vuln.ScanTool)) { vuln.ScanTool = ImporterHelpers.Csv; }

                        // The existence lookup runs for every row; when duplicate filtering is off
                        // the row is always added. A skipped duplicate adds one line to
                        // ImportDetails.
                        if (await _hostService.HasVulnerabilityAsync(hostDto.Id, vuln) && filterDuplicateVulnerabilities)
                        {
                            importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                            importingResult.AddImportDetail($"Duplicate vulnerability not imported. Host: {hostDto.Name} / {hostDto.Ip}. Plugin id: {vuln.PluginId}, Port: {vuln.Port}, Protocol: {vuln.Protocol}, Path: {vuln.Path}");
                            continue;
                        }
                        else
                        {
                            await _hostService.AddVulnerabilityAsync(hostDto, vuln);
                            importingResult.NumberOfImportedVulnerabilities++;
                        }
                    }
                }

                // Example: IPs A and B, where only B existed before the run, give 2 identified, 1
                // imported and 1 duplicate.
                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();
            }

            catch (Exception ex)
            {
                // Nothing stored before the failure is undone. TotalExecutionTime keeps its
                // default because the stopwatch is read only on success.
                _logger.LogError(ex, "Error while importing file " + targetFile + ".");
                importingResult.ActionSuccessful = false;
                importingResult.ErrorMessage = ex.Message;
                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();
                return importingResult;
            }

            importingResult.ActionSuccessful = true;
            stopwatchTotalExecutionTime.Stop();
            importingResult.TotalExecutionTime = stopwatchTotalExecutionTime.Elapsed;
            return importingResult;
        }
    }
}
