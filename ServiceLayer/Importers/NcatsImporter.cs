/*
 * Imports a comma-separated scanner export row by row into one assessment, adding one
 * vulnerability per kept row through IHostService and creating each host the first time its IP
 * appears. Columns are read by position and the header row is skipped. Severity is a digit from 0
 * to 4 that drives both the filter and the stored level. CreateVulnerability turns a row's text
 * fields into a Vulnerability entity. Counters on ImportingResult grow as rows are handled, and
 * any exception, such as a short row or an unparsable number, ends the run with a failed result
 * holding the counts so far.
 */
namespace ServiceLayer.Importers
{
    using AutoMapper;
    using Microsoft.Extensions.Logging;
    using Microsoft.VisualBasic.FileIO;
    using FenveTix.Entities;
    using FenveTix.Helpers;
    using ServiceLayer.DTOs;
    using ServiceLayer.Helpers;
    using ServiceLayer.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    
    public class NcatsImporter : IImporter
    {
        private readonly IHostService _hostService;
        private readonly ILogger<NcatsImporter> _logger;

        public NcatsImporter(IHostService hostService, ILogger<NcatsImporter> logger)
        {
            _hostService = hostService;
            _logger = logger;
        }

        public string Name
        {
            get { return ImporterHelpers.Ncats; }
        }


        public async Task<ImportingResult> ImportAsync(string targetFile, int assessmentId, bool calculateSeverityBasedOnCvssV3, bool filterDuplicateVulnerabilities, bool applySeverityFilter, bool includeInformationalSeverities, bool includeLowSeverities, bool includeMediumSeverities, bool includeHighSeverities, bool includeCriticalSeverities)
        {
            Stopwatch stopwatchTotalExecutionTime = new Stopwatch();
            stopwatchTotalExecutionTime.Start();
            ImportingResult importingResult = new ImportingResult();
            var identifiedHostIps = new List<string>();
            var importedHostIps = new List<string>();
            var duplicateHostIps = new List<string>();

            try
            {
                _logger.LogDebug($"Running importer {Name}. Importing file {targetFile}.");

                // TextFieldParser reads the file line by line; its default quote handling keeps a
                // comma inside a quoted field, such as a description, within that field.
                using (TextFieldParser parser = new TextFieldParser(targetFile))
                {
                    parser.TextFieldType = FieldType.Delimited;
                    parser.SetDelimiters(",");
                    // The first ReadFields call consumes the header row, so only later rows are
                    // counted and imported.
                    bool isHeader = true;

                    while (!parser.EndOfData)
                    {
                        if (!isHeader)
                        {
                            // The count is raised before the fields are read, so a row that then
                            // fails still counts as identified.
                            importingResult.NumberOfIdentifiedVulnerabilities = importingResult.NumberOfIdentifiedVulnerabilities + 1;

                            //Owner, Provider, IP, Port, Severity, Initial Detection, Latest Detection, Age (Days), CVSS Base Score, CVE, Name, Description, Solution, Source, Plugin ID
                            string[] fields = parser.ReadFields();
                            // Fields are taken by fixed position following the column list above,
                            // and Provider at index 1 is not read. A row with fewer than 15 fields
                            // throws IndexOutOfRangeException, which ends the import through the
                            // outer catch.
                            string owner = fields[0];
                            string ip = fields[2];
                            string port = fields[3];
                            string severity = fields[4];
                            string initial_detection = fields[5];
                            string latest_detection = fields[6];
                            string age_days = fields[7];
                            string cvss_base_score = fields[8];
                            string cve = fields[9];
                            string name = fields[10];
                            string description = fields[11];
                            string solution = fields[12];
                            string source = fields[13];
                            string plugin_id = fields[14];

                            // The IP is recorded before filtering, so a host whose rows are all
                            // filtered out still counts as identified but is neither imported nor
                            // a duplicate.
                            identifiedHostIps.Add(ip);

                            // Severity is matched as exact digits, so any other value, including
                            // an empty field, passes the filter. Example: with
                            // includeHighSeverities false, a "3" row is counted as filtered and
                            // skipped.
                            if (applySeverityFilter)
                            {
                                if (string.Equals(severity, "0", StringComparison.OrdinalIgnoreCase) && !includeInformationalSeverities)
                                {
                                    importingResult.NumberOfFilteredVulnerabilities++;
                                    continue;
                                }
                                else if (string.Equals(severity, "1", StringComparison.OrdinalIgnoreCase) && !includeLowSeverities)
                                {
                                    importingResult.NumberOfFilteredVulnerabilities++;
                                    continue;
                                }
                                else if (string.Equals(severity, "2", StringComparison.OrdinalIgnoreCase) && !includeMediumSeverities)
                                {
                                    importingResult.NumberOfFilteredVulnerabilities++;
                                    continue;
                                }
                                else if (string.Equals(severity, "3", StringComparison.OrdinalIgnoreCase) && !includeHighSeverities)
                                {
                                    importingResult.NumberOfFilteredVulnerabilities++;
                                    continue;
                                }
                                else if (string.Equals(severity, "4", StringComparison.OrdinalIgnoreCase) && !includeCriticalSeverities)
                                {
                                    importingResult.NumberOfFilteredVulnerabilities++;
                                    continue;
                                }
                            }

                            // The host is looked up on every row, so a host created by an earlier
                            // row of this file is found here and added to duplicateHostIps. The
                            // Except at the end removes such IPs, so only hosts that existed
                            // before the run count as duplicates.
                            var hostDto = await _hostService.GetAsync(ip, assessmentId);

                            if (hostDto == null)
                            {
                                hostDto = new HostDto();
                                hostDto.AssessmentId = assessmentId;
                                hostDto.Ip = ip;
                                // A new host takes its IP as its name and is read back by id, so
                                // the stored record is used for the vulnerability and for detail
                                // messages.
                                hostDto.Name = ip;
                                hostDto.Id = await _hostService.AddAsync(hostDto);
                                hostDto = await _hostService.GetAsync(hostDto.Id);
                                importedHostIps.Add(hostDto.Ip);
                            }
                            else
                            {
                                duplicateHostIps.Add(hostDto.Ip);
                            }

                            var vuln = CreateVulnerability(owner, ip, port, severity, initial_detection, latest_detection, age_days, cvss_base_score, cve, name, description, solution, source, plugin_id);
                            // HostId is set before the duplicate check, so the entity passed to
                            // HasVulnerabilityAsync and AddVulnerabilityAsync refers to this host.
                            vuln.HostId = hostDto.Id;

                            // The lookup runs even when duplicate filtering is off, and in that
                            // case every kept row is added.
                            if (await _hostService.HasVulnerabilityAsync(hostDto.Id, vuln) && filterDuplicateVulnerabilities)
                            {
                                importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                                importingResult.AddImportDetail($"Duplicate vulnerability not imported. Host: {hostDto.Name} / {hostDto.Ip}. Plugin id: {vuln.PluginId}, Port: {vuln.Port}, Protocol: {vuln.Protocol}, Path: {vuln.Path}");
                                continue;
                            }
                            else
                            {
                                await _hostService.AddVulnerabilityAsync(hostDto, vuln);
                                importingResult.NumberOfImportedVulnerabilities = importingResult.NumberOfImportedVulnerabilities + 1;
                            }
                        }
                        else
                        {
                            isHeader = false;
                            parser.ReadFields();
                        }
                    }
                }

                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                // Example: rows for A, A and B, where only B existed before, give identified 2
                // from A, A, B; imported 1 from A; and duplicates 1, since A, B minus A leaves B.
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();
            }

            catch (Exception ex)
            {
                // Rows stored before the failure stay stored. Only the message is logged, without
                // the exception object, and TotalExecutionTime keeps its default.
                importingResult.ActionSuccessful = false;
                importingResult.ErrorMessage = ex.Message;
                _logger.LogError(importingResult.ErrorMessage);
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

        /// <summary>
        /// Builds the entity from one row's text. Convert.ToInt32 throws FormatException on an
        /// empty or non-numeric port, which aborts the whole import.
        /// </summary>
        private Vulnerability CreateVulnerability(string owner, string ip, string port, string severity, string initial_detection, string latest_detection, string age_days, string cvss_base_score, string cve, string name, string description, string solution, string source, string plugin_id)
        {
            var result = new Vulnerability();

            result.Port = Convert.ToInt32(port);
            
            // Only the digits 0 to 4 call SetSeverity; any other text leaves the entity's severity
            // as constructed.
            if(severity == "0")
            {
                result.SetSeverity(0);
            }
            else if(severity == "1")
            {
                result.SetSeverity(1);
            }
            else if (severity == "2")
            {
                result.SetSeverity(2);
            }
            else if (severity == "3")
            {
                result.SetSeverity(3);
            }
            else if (severity == "4")
            {
                result.SetSeverity(4);
            }

            // The en-US culture parses "7.5" with a dot as the decimal separator whatever the
            // machine culture is. The single score column fills both CVSS fields, and an empty
            // value throws FormatException.
            result.Cvss2BaseScore = Convert.ToDecimal(cvss_base_score, new CultureInfo("en-US"));
            result.Cvss3BaseScore = Convert.ToDecimal(cvss_base_score, new CultureInfo("en-US"));
            result.CveNumbers = cve;
            result.PluginName = name;
            // The description column fills both Synopsis and Description.
            result.Synopsis = description;
            result.Description = description;
            result.Solution = solution;
            result.PluginId = plugin_id;
            result.ScanTool = ImporterHelpers.Ncats;

            return result;
        }
    }
}
