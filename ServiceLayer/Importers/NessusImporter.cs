/*
 * Imports a scan export file into the host store for one assessment and returns an ImportingResult
 * with counts, a success flag, timing and messages. ImportAsync first checks the header with
 * IsNessusFile, then has CleanFile rewrite the file in place, then loads the assessment's stored
 * hosts keyed by IP. It then streams the XML one ReportHost at a time: GetHostWithProperties
 * builds the host, GetVulnerability builds and filters each ReportItem, and the key helpers drop
 * duplicates. New hosts and their new vulnerabilities are then written through IHostService.
 * GetVulnerability reads the CalculateSeverityBasedOnCvssV3 field, so ImportAsync sets it before
 * any parsing.
 */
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
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using HtmlAgilityPack;
using CsvHelper;
using Microsoft.Extensions.Logging;
using static System.Collections.Specialized.BitVector32;
using ServiceLayer.Enums;

namespace ServiceLayer.Importers
{
    /// <summary>
    /// Implements IImporter for scan files whose root tag is NessusClientData_v2, using
    /// IHostService for every read and write of hosts and vulnerabilities.
    /// </summary>
    public class NessusImporter : IImporter
    {
        #region Declarations

        private readonly IHostService _hostService;
        private readonly ILogger<NessusImporter> _logger;
        /// <summary>
        /// Holds the flag passed to the latest ImportAsync call; GetVulnerability reads it instead
        /// of taking it as an argument.
        /// </summary>
        public bool CalculateSeverityBasedOnCvssV3;
        /// <summary>
        /// IsNessusFile matches this text exactly, including the closing bracket, so a root tag
        /// that carries attributes does not match.
        /// </summary>
        private const string NessusFileXmlTag = "<NessusClientData_v2>";

        #endregion


        #region Constructors

        public NessusImporter(IHostService hostService, ILogger<NessusImporter> logger)
        {
            _hostService = hostService;
            _logger = logger;
        }

        #endregion


        /// <summary>
        /// Also written into each parsed vulnerability's ScanTool.
        /// </summary>
        public string Name => ImporterHelpers.Nessus;


        /// <summary>
        /// Returns a result object even when the import fails, because exceptions are caught and
        /// turned into an error message. The severity filter flags only matter when
        /// applySeverityFilter is true. When filterDuplicateVulnerabilities is false, items are
        /// compared only with items already kept for the same host in this file. When it is true,
        /// they are also compared with the host's stored vulnerabilities.
        /// </summary>
        public async Task<ImportingResult> ImportAsync(string targetFile, int assessmentId, bool calculateSeverityBasedOnCvssV3, bool filterDuplicateVulnerabilities, bool applySeverityFilter, bool includeInformationalSeverities, bool includeLowSeverities, bool includeMediumSeverities, bool includeHighSeverities, bool includeCriticalSeverities)
        {

            // Must be set before the first GetVulnerability call, since that method reads the
            // field rather than a parameter.
            this.CalculateSeverityBasedOnCvssV3 = calculateSeverityBasedOnCvssV3;

            var stopwatchTotalExecutionTime = new Stopwatch();
            var stopwatchActionExecutionTime = new Stopwatch();

            stopwatchTotalExecutionTime.Start();

            var importingResult = new ImportingResult();

            // These three lists feed the host counts, which are worked out after the pass or in
            // the catch block. A host IP can appear in them more than once.
            var identifiedHostIps = new List<string>();
            var importedHostIps = new List<string>();
            var duplicateHostIps = new List<string>();
            // Set when any kept vulnerability has an exactly empty description; a missing
            // description element gives null and does not set it.
            var someVulnerabilityDescriptionIsEmpty = false;

            try
            {
                _logger.LogDebug($"Running importer {Name}. Importing file {targetFile}.");

                var targetFileName = Path.GetFileName(targetFile);

                #region Verify File

                // Cheap header check that runs before the file is changed on disk, so a file that
                // is not an export is left untouched.
                var isNessusFile = IsNessusFile(targetFile);
                if (!isNessusFile)
                {
                    var errorMessage = "Error while trying to import file. File does not seem to be a valid Nessus file (missing start header <NessusClientData_v2>).";
                    importingResult.ActionSuccessful = false;
                    importingResult.ErrorMessage = errorMessage;
                    _logger.LogError(errorMessage);
                    return importingResult;
                }

                // CleanFile replaces the file at targetFile, so the rest of the method reads the
                // rewritten content, not the original bytes.
                var fileCleanedSuccessfully = CleanFile(targetFile);
                if (!fileCleanedSuccessfully)
                {
                    var errorMessage = "Error occured while cleaning file.";
                    importingResult.ActionSuccessful = false;
                    importingResult.ErrorMessage = errorMessage;
                    _logger.LogError(errorMessage);
                    return importingResult;
                }

                #endregion

                #region First Pass

                // Load all hosts within the assessment
                Dictionary<string, HostDto> hostsInDatabaseDictionary = await LoadAllHostsAsync(assessmentId, _hostService);

                // A forward-only XmlReader keeps only one ReportHost subtree in memory at a time,
                // instead of loading the whole document.
                using (XmlReader reader = XmlReader.Create(targetFile))
                {
                    reader.MoveToContent();

                    // Both branches move the reader forward: ReadFrom consumes the whole element,
                    // and Read steps past any other node. This prevents an endless loop.
                    while (!reader.EOF)
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "ReportHost")
                        {
                            // ReadFrom leaves the reader on the node after the element, which is
                            // why this branch does not call reader.Read.
                            var hostElement = XNode.ReadFrom(reader) as XElement;
                            if (hostElement != null)
                            {
                                var hostDto = GetHostWithProperties(hostElement, assessmentId);
                                bool hostShouldBeAddedToDatabase = false;

                                // Recorded before the database check, so every ReportHost
                                // occurrence counts toward identified hosts, including repeated
                                // IPs.
                                identifiedHostIps.Add(hostDto.Ip);

                                // Hosts are matched by IP only. Name, FQDN and MAC do not affect
                                // whether a host counts as existing.
                                if (!hostsInDatabaseDictionary.ContainsKey(hostDto.Ip)) // Host is NOT in database
                                {
                                    hostShouldBeAddedToDatabase = true;
                                }
                                else // Host is in database
                                {
                                    // Replaces the freshly parsed DTO with the stored one, so the
                                    // stored Id is used. The file's host properties are not
                                    // written back.
                                    hostDto = hostsInDatabaseDictionary[hostDto.Ip];
                                    duplicateHostIps.Add(hostDto.Ip);
                                }

                                // Keyed the same way as the in-file dictionary, so stored and new
                                // items can be compared with one key format.
                                Dictionary<string, VulnerabilityDto> hostVulnerabilitiesIdentifiersDictionary = await LoadAllHostsVulnerabilitiesAsync(hostDto.Id, _hostService);

                                // List to store vulnerabilities for the host that will be added to database later
                                var newHostVulnerabilitiesNotInDatabaseYet = new Dictionary<string, VulnerabilityDto>();

                                // Every ReportItem is counted as identified before filtering, so
                                // identified equals imported plus filtered plus duplicates only
                                // when no item was dropped for another reason.
                                foreach (var item in hostElement.Elements("ReportItem"))
                                {
                                    importingResult.NumberOfIdentifiedVulnerabilities++;
                                    var vuln = GetVulnerability(item, importingResult, applySeverityFilter, includeInformationalSeverities, includeLowSeverities, includeMediumSeverities, includeHighSeverities, includeCriticalSeverities);
                                    if (vuln != null)
                                    {
                                        // Compares with empty only, so a null description from a
                                        // missing element does not set the warning flag.
                                        if (vuln.Description == string.Empty)
                                        {
                                            someVulnerabilityDescriptionIsEmpty = true;
                                        }

                                        // In this mode the host's stored vulnerabilities are
                                        // ignored, so an item already in the database is added
                                        // again unless it repeats within this host in the file.
                                        if (!filterDuplicateVulnerabilities)
                                        {
                                            if (IsVulnerabilityInDictionary(vuln, newHostVulnerabilitiesNotInDatabaseYet))
                                            {
                                                importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                                            }
                                            else
                                            {
                                                // AddVulnerabilityToDictionary checks the key again
                                                // and returns false only if it is already present,
                                                // which the previous check already rules out here.
                                                var vulnerabilityAddedToDictionary = AddVulnerabilityToDictionary(vuln, newHostVulnerabilitiesNotInDatabaseYet);
                                                if (!vulnerabilityAddedToDictionary)
                                                {
                                                    importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                                                    importingResult.OtherInformation += $"There was an unexpected error while importing the vulnerability. Vulnerability: Plugin id: {vuln.PluginId}, Port: {vuln.Port}, Path: {vuln.Path}, Protocol: {vuln.Protocol}, Serial number: {vuln.SerialNumber}, Compliance check ID: {vuln.ComplianceCheckId}";
                                                }
                                            }
                                        }
                                        else if (IsVulnerabilityInDictionary(vuln, hostVulnerabilitiesIdentifiersDictionary))
                                        {
                                            importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                                            importingResult.AddImportDetail($"Duplicate vulnerability not imported. Host: {hostDto.Name} / {hostDto.Ip}. Plugin id: {vuln.PluginId}, Port: {vuln.Port}, Path: {vuln.Path}, Protocol: {vuln.Protocol}, Serial number: {vuln.SerialNumber}, Compliance check ID: {vuln.ComplianceCheckId}");
                                        }
                                        else if (IsVulnerabilityInDictionary(vuln, newHostVulnerabilitiesNotInDatabaseYet))
                                        {
                                            importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                                        }
                                        else
                                        {
                                            // The key joins six fields with dashes. For example,
                                            // plugin 19506 on port 0 over tcp, with Path,
                                            // SerialNumber and ComplianceCheckId empty, gives
                                            // "19506-0--tcp--".
                                            newHostVulnerabilitiesNotInDatabaseYet.Add($"{vuln.PluginId}-{vuln.Port}-{vuln.Path}-{vuln.Protocol}-{vuln.SerialNumber}-{vuln.ComplianceCheckId}", vuln);
                                        }
                                    }
                                }

                                // The host is added after its items are parsed but before its
                                // vulnerabilities are saved, so AddVulnerabilitiesAsync receives a
                                // DTO whose Id comes from AddAsync.
                                if (hostShouldBeAddedToDatabase)
                                {
                                    var hostId = await _hostService.AddAsync(hostDto);
                                    hostDto.Id = hostId;
                                    // Adding the new host to the lookup means a later ReportHost
                                    // with the same IP takes the existing-host branch and is
                                    // treated as a duplicate, not inserted twice.
                                    hostsInDatabaseDictionary.Add(hostDto.Ip, hostDto);
                                    importedHostIps.Add(hostDto.Ip);
                                }

                                // Import new host vulnerabilities identified in the nessus file, but that do not exist in database yet
                                var vulnerabilitiesToAddToDatabase = newHostVulnerabilitiesNotInDatabaseYet.Values.ToList();
                                // Called once per host even when the list is empty. Each host's
                                // writes happen before the next host is read, so a later failure
                                // leaves earlier hosts written.
                                await _hostService.AddVulnerabilitiesAsync(hostDto, vulnerabilitiesToAddToDatabase);
                                importingResult.NumberOfImportedVulnerabilities += vulnerabilitiesToAddToDatabase.Count();
                            }
                            hostElement = null;
                        }
                        else
                        {
                            reader.Read();
                        }
                    }
                }
                #endregion

                // Distinct counts each IP once, so a host listed twice in the file counts as one
                // identified host.
                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                // Except already returns distinct IPs. For example, if new host A appears twice in
                // the file, A is in both imported and duplicate lists, so the duplicate count is
                // 0. A stored host B appearing once gives 1.
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();
                importingResult.ActionSuccessful = true;

                if (someVulnerabilityDescriptionIsEmpty)
                {
                    // This message is assigned rather than appended, so it replaces any text
                    // appended to OtherInformation during the pass.
                    var warningMessage = "Some information seems to be missing from the Nessus import file. Please make sure that Nessus is configurered to include all data in exports. This information can be enabled in the Nessus GUI Settings > Advanced > Performance > xml_enable_plugin_attributes : yes. See https://tenable.force.com/s/article/How-to-enable-scanners-to-send-plugin-attributes-to-Tenable-sc for more information. ";
                    _logger.LogWarning(warningMessage);
                    importingResult.OtherInformation = warningMessage;
                }
            }
            catch (Exception ex)
            {
                // Anything thrown during verification, cleaning, parsing or service calls ends
                // here. Writes already made for earlier hosts are not undone here.
                importingResult.ActionSuccessful = false;
                importingResult.ErrorMessage = ex.Message;
                _logger.LogError("Error while importing file. Error message: " + ex.Message);

                // Host counts are still filled in, so the caller can see how far the import got
                // before it failed. Vulnerability counters keep whatever they reached.
                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();
            }

            // Runs on both success and failure paths. The early returns after the header and
            // cleaning checks skip it and leave TotalExecutionTime unset.
            stopwatchTotalExecutionTime.Stop();
            importingResult.TotalExecutionTime = stopwatchTotalExecutionTime.Elapsed;

            _logger.LogDebug($"Finished running importer {Name} against file {targetFile}.");

            return importingResult;
        }

        /// <summary>
        /// Builds the same six-part key as AddVulnerabilityToDictionary and the direct Add in
        /// ImportAsync. All three must keep one format, or duplicates stop matching.
        /// </summary>
        private bool IsVulnerabilityInDictionary(VulnerabilityDto vuln, Dictionary<string, VulnerabilityDto> dictionary)
        {
            if (dictionary.ContainsKey($"{vuln.PluginId}-{vuln.Port}-{vuln.Path}-{vuln.Protocol}-{vuln.SerialNumber}-{vuln.ComplianceCheckId}"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false instead of throwing when the key exists, so callers can count the
        /// collision. The first item stored under a key is the one kept.
        /// </summary>
        private bool AddVulnerabilityToDictionary(VulnerabilityDto vuln, Dictionary<string, VulnerabilityDto> dictionary)
        {
            if (dictionary.ContainsKey($"{vuln.PluginId}-{vuln.Port}-{vuln.Path}-{vuln.Protocol}-{vuln.SerialNumber}-{vuln.ComplianceCheckId}"))
            {
                return false;
            }

            dictionary.Add($"{vuln.PluginId}-{vuln.Port}-{vuln.Path}-{vuln.Protocol}-{vuln.SerialNumber}-{vuln.ComplianceCheckId}", vuln);
            return true;
        }

        /// <summary>
        /// Builds an IP-to-host lookup for the assessment. The int.MaxValue page size asks for
        /// every host in a single page.
        /// </summary>
        private async Task<Dictionary<string, HostDto>> LoadAllHostsAsync(int assessmentId, IHostService hostService)
        {
            Dictionary<string, HostDto> hostsDictionary = new();

            
            foreach (var hostDto in await hostService.GetAsync(assessmentId, FilterType.Assessment, true, new PaginationAndSortingParameters{ PageSize = int.MaxValue}))
            {
                // Dictionary.Add throws if two stored hosts share an IP, and ImportAsync's catch
                // then turns that into a failed import.
                hostsDictionary.Add(hostDto.Ip, hostDto);
            }

            return hostsDictionary;
        }

        // Load all host vulnerabilities
        private async Task<Dictionary<string, VulnerabilityDto>> LoadAllHostsVulnerabilitiesAsync(int hostId, IHostService hostService)
        {
            // Stored vulnerabilities with equal keys collapse to the first one, because
            // AddVulnerabilityToDictionary skips keys already present.
            Dictionary<string, VulnerabilityDto> hostVulnerabilitiesDictionary = new();

            // Reads through the injected service field; the hostService argument is not used.
            var hostVulnerabilities = await _hostService.GetVulnerabilitiesAsync(hostId);

            foreach (var vuln in hostVulnerabilities)
            {
                AddVulnerabilityToDictionary(vuln, hostVulnerabilitiesDictionary);
            }
            return hostVulnerabilitiesDictionary;
        }

        /// <summary>
        /// Maps HostProperties tag elements onto the DTO by their name attribute. Property values
        /// are copied as strings, including the scan start and end times.
        /// </summary>
        private HostDto GetHostWithProperties(XElement hostXElement, int assessmentId)
        {
            var hostProperties = GetHostProperties(hostXElement);
            var hostDto = new HostDto();
            hostDto.AssessmentId = assessmentId;

            foreach (var property in hostProperties)
            {
                // Tag names are compared lower-cased, so "Host-IP" and "host-ip" both match. If a
                // tag repeats, the last one wins.
                if (property.Attribute("name")?.Value.ToLower() == "hostname")
                {
                    hostDto.Name = property.Value;
                }
                if (property.Attribute("name")?.Value.ToLower() == "system-type")
                {
                    hostDto.SystemType = property.Value;
                }
                if (property.Attribute("name")?.Value.ToLower() == "operating-system")
                {
                    hostDto.OperatingSystem = property.Value;
                }
                if (property.Attribute("name")?.Value.ToLower() == "netbios-name")
                {
                    hostDto.NetbiosName = property.Value;
                }
                if (property.Attribute("name")?.Value.ToLower() == "host-ip")
                {
                    hostDto.Ip = property.Value;
                }
                if (property.Attribute("name")?.Value.ToLower() == "mac-address")
                {
                    hostDto.MacAddress = property.Value;
                }
                if (property.Attribute("name")?.Value.ToLower() == "host-fqdn")
                {
                    hostDto.Fqdn = property.Value;
                }

                if (property.Attribute("name")?.Value.ToLower() == "host_start")
                {
                    hostDto.HostScanStart = property.Value;
                }

                if (property.Attribute("name")?.Value.ToLower() == "host_end")
                {
                    hostDto.HostScanEnd = property.Value;
                }
            }

            // Falls back to the ReportHost element's own name attribute when no hostname tag gave
            // a non-empty value.
            if (String.IsNullOrEmpty(hostDto.Name))
            {
                if (hostXElement.Attribute("name")?.Value != null)
                {
                    hostDto.Name = hostXElement.Attribute("name")?.Value;
                }
            }

            return hostDto;
        }

        /// <summary>
        /// Returns the tag children of HostProperties, or null when the host has no HostProperties
        /// element.
        /// </summary>
        private static IEnumerable<XElement> GetHostProperties(XElement hostXElement)
        {
            return hostXElement.Element("HostProperties")?.Elements("tag");
        }

        /// <summary>
        /// Returns null for items removed by the severity filter and counts them in
        /// importingResult. Otherwise it returns a DTO filled from the ReportItem's attributes and
        /// child elements. Path and SerialNumber, which are part of the dedup key, are not assigned
        /// here.
        /// </summary>
        private VulnerabilityDto? GetVulnerability(XElement vulnerabilityElement, ImportingResult importingResult, bool applySeverityFilter, bool includeInformationalSeverities, bool includeLowSeverities, bool includeMediumSeverities, bool includeHighSeverities, bool includeCriticalSeverities)
        {
            var vuln = new VulnerabilityDto();
            var severity = vulnerabilityElement.Attribute("severity")?.Value;
            // Convert.ToInt32 turns a missing attribute into 0, while a non-numeric value throws
            // FormatException and fails the whole import.
            vuln.SetSeverity(Convert.ToInt32(severity));

            // Convert.ToDecimal with null gives 0, so a missing score reads as 0. Invariant
            // culture makes "7.5" parse the same on any server locale.
            vuln.Cvss3BaseScore = Convert.ToDecimal(vulnerabilityElement.Element("cvss3_base_score")?.Value, CultureInfo.InvariantCulture);
            vuln.Cvss3Vector = vulnerabilityElement.Element("cvss3_vector")?.Value;
            vuln.Cvss3TemporalVector = vulnerabilityElement.Element("cvss3_temporal_vector")?.Value;
            vuln.Cvss3TemporalScore = Convert.ToDecimal(vulnerabilityElement.Element("cvss3_temporal_score")?.Value, CultureInfo.InvariantCulture);

            vuln.Cvss2BaseScore = Convert.ToDecimal(vulnerabilityElement.Element("cvss_base_score")?.Value, CultureInfo.InvariantCulture);
            vuln.Cvss2Vector = vulnerabilityElement.Element("cvss_vector")?.Value;
            vuln.Cvss2TemporalVector = vulnerabilityElement.Element("cvss_temporal_vector")?.Value;
            vuln.Cvss2TemporalScore = Convert.ToDecimal(vulnerabilityElement.Element("cvss_temporal_score")?.Value, CultureInfo.InvariantCulture);

            // Checks that the element exists, so items without a v3 score keep the severity from
            // the attribute even when CVSS v3 severity is requested.
            if (CalculateSeverityBasedOnCvssV3 == true && vulnerabilityElement.Element("cvss3_base_score") != null)
            {
                vuln.SetSeverityBasedOnCvss(true);
            }



            // Filtering runs before the remaining fields are read, so dropped items skip most of
            // the parsing. A severity matching none of the five names is never filtered.
            if (applySeverityFilter)
            {
                // Compares case-insensitively with the enum member names, so the value from
                // SetSeverity must be spelled like those names.
                if (string.Equals(vuln.Severity, EnumCollection.Severity.Informational.ToString(), StringComparison.OrdinalIgnoreCase) && includeInformationalSeverities == false)
                {
                    importingResult.NumberOfFilteredVulnerabilities++;
                    return null;
                }
                if (string.Equals(vuln.Severity, EnumCollection.Severity.Low.ToString(), StringComparison.OrdinalIgnoreCase) && includeLowSeverities == false)
                {
                    importingResult.NumberOfFilteredVulnerabilities++;
                    return null;
                }
                if (string.Equals(vuln.Severity, EnumCollection.Severity.Medium.ToString(), StringComparison.OrdinalIgnoreCase) && includeMediumSeverities == false)
                {
                    importingResult.NumberOfFilteredVulnerabilities++;
                    return null;
                }
                if (string.Equals(vuln.Severity, EnumCollection.Severity.High.ToString(), StringComparison.OrdinalIgnoreCase) && includeHighSeverities == false)
                {
                    importingResult.NumberOfFilteredVulnerabilities++;
                    return null;
                }
                if (string.Equals(vuln.Severity, EnumCollection.Severity.Critical.ToString(), StringComparison.OrdinalIgnoreCase) && includeCriticalSeverities == false)
                {
                    importingResult.NumberOfFilteredVulnerabilities++;
                    return null;
                }
            }

            // Port uses the same conversion, so a missing port becomes 0 and a non-numeric one
            // throws.
            vuln.Port = Convert.ToInt32(vulnerabilityElement.Attribute("port")?.Value);
            vuln.PluginId = vulnerabilityElement.Attribute("pluginID")?.Value;
            vuln.PluginName = vulnerabilityElement.Attribute("pluginName")?.Value;
            vuln.ScanTool = ImporterHelpers.Nessus;
            vuln.ServiceName = vulnerabilityElement.Attribute("svc_name")?.Value;
            vuln.Protocol = vulnerabilityElement.Attribute("protocol")?.Value;
            vuln.PluginFamily = vulnerabilityElement.Attribute("pluginFamily")?.Value;
            vuln.VulnerabilityPublicationDate = vulnerabilityElement.Element("vuln_publication_date")?.Value;
            var solution = vulnerabilityElement.Element("solution")?.Value;
            // The solution text goes through HtmlHelpers.HtmlDecode before it is stored.
            vuln.Solution = HtmlHelpers.HtmlDecode(solution);
            vuln.RiskFactor = vulnerabilityElement.Element("risk_factor")?.Value;
            vuln.Description = vulnerabilityElement.Element("description")?.Value;
            vuln.InTheNews = vulnerabilityElement.Element("in_the_news")?.Value;
            vuln.Cpe = vulnerabilityElement.Element("cpe")?.Value;
            vuln.PluginPublicationDate = vulnerabilityElement.Element("plugin_publication_date")?.Value;
            vuln.Synopsis = vulnerabilityElement.Element("synopsis")?.Value;
            vuln.PluginType = vulnerabilityElement.Element("plugin_type")?.Value;
            vuln.PatchPublicationDate = vulnerabilityElement.Element("patch_publication_date")?.Value;
            vuln.PluginModificationDate = vulnerabilityElement.Element("plugin_modification_date")?.Value;
            vuln.StigSeverity = vulnerabilityElement.Element("stig_severity")?.Value;
            vuln.VprScore = Convert.ToDecimal(vulnerabilityElement.Element("vpr_score")?.Value, CultureInfo.InvariantCulture);

            // All cve children are added one by one; the existence check avoids the loop when
            // there are none.
            if (vulnerabilityElement.Element("cve") != null)
            {
                var items = vulnerabilityElement.Elements("cve");
                foreach (var item in items)
                {
                    vuln.AddCveNumber(item.Value);
                }
            }

            // OSVDB numbers are joined with Environment.NewLine. For example, values "1" and "2"
            // give "1", a newline, then "2".
            if (vulnerabilityElement.Element("osvdb") != null)
            {
                if (vuln.OsvdbNumbers == null)
                {
                    vuln.OsvdbNumbers = String.Empty;
                }

                var items = vulnerabilityElement.Elements("osvdb");
                foreach (var item in items)
                {
                    var separator = Environment.NewLine;
                    var storedValue = vuln.OsvdbNumbers;
                    // If the stored value is still empty, including after an empty first element,
                    // the next value is written without a leading separator.
                    if (storedValue == String.Empty)
                    {
                        vuln.OsvdbNumbers = item.Value;
                    }
                    else
                    {
                        vuln.OsvdbNumbers = storedValue + separator + item.Value;
                    }
                }
            }

            if (vulnerabilityElement.Element("bid") != null)
            {
                var items = vulnerabilityElement.Elements("bid");
                foreach (var item in items)
                {
                    vuln.AddBidNumber(item.Value);
                }
            }

            vuln.PluginVersion = vulnerabilityElement.Element("plugin_version")?.Value;
            // Falls back to script_version when plugin_version is missing or empty.
            if (string.IsNullOrEmpty(vuln.PluginVersion))
            {
                vuln.PluginVersion = vulnerabilityElement.Element("script_version")?.Value;
            }
            vuln.ExploitAvailable = vulnerabilityElement.Element("exploit_available")?.Value;
            vuln.ExploitedByNessus = vulnerabilityElement.Element("exploited_by_nessus")?.Value;
            vuln.ExploitedByMalware = vulnerabilityElement.Element("exploited_by_malware")?.Value;
            vuln.ExploitFrameworkCore = vulnerabilityElement.Element("exploit_framework_core")?.Value;
            vuln.ExploitFrameworkMetasploit = vulnerabilityElement.Element("exploit_framework_metasploit")?.Value;
            vuln.ExploitabilityEase = vulnerabilityElement.Element("exploitability_ease")?.Value;
            vuln.MetasploitName = vulnerabilityElement.Element("metasploit_name")?.Value;
            // Trim runs only when the element exists, because the null-conditional stops the chain
            // before it.
            vuln.PluginOutput = vulnerabilityElement.Element("plugin_output")?.Value.Trim();
            vuln.MoreInformation = vulnerabilityElement.Element("see_also")?.Value;
            vuln.ExploitFrameworkCanvas = vulnerabilityElement.Element("exploit_framework_canvas")?.Value;
            vuln.CanvasPackage = vulnerabilityElement.Element("canvas_package")?.Value;
            vuln.ComplianceInfo = vulnerabilityElement.Element("compliance-info")?.Value.Trim();
            vuln.ComplianceResult = vulnerabilityElement.Element("compliance-result")?.Value;
            vuln.ComplianceActualValue = vulnerabilityElement.Element("compliance-actual-value")?.Value;
            // ComplianceCheckId is part of the dedup key, so compliance results from the same
            // plugin and port stay separate when their check IDs differ.
            vuln.ComplianceCheckId = vulnerabilityElement.Element("compliance-check-id")?.Value;
            vuln.ComplianceAuditFile = vulnerabilityElement.Element("compliance-audit-file")?.Value;
            vuln.ComplianceCheckName = vulnerabilityElement.Element("compliance-check-name")?.Value;
            vuln.CompliancePolicyValue = vulnerabilityElement.Element("compliance-policy-value")?.Value;
            vuln.ComplianceSolution = vulnerabilityElement.Element("compliance-solution")?.Value;
            vuln.ComplianceReference = vulnerabilityElement.Element("compliance-reference")?.Value;
            vuln.ComplianceMoreInformation = vulnerabilityElement.Element("compliance-see-also")?.Value;

            return vuln;
        }

        private static bool IsNessusFile(string targetFile)
        {
            var firstFourLines = string.Empty;

            using (var streamReader = File.OpenText(targetFile))
            {
                var line = "";
                var lineCounter = 0;

                while ((line = streamReader.ReadLine()) != null)
                {
                    firstFourLines += line;

                    lineCounter++;
                    if (lineCounter == 4)
                    {
                        break;
                    }
                }
            }

            if (firstFourLines.Contains(NessusFileXmlTag))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rewrites the file line by line, replacing "cm:compliance" with "compliance". Prefixed
        /// names would otherwise be namespaced and not match the unprefixed names GetVulnerability
        /// looks up. Returns false on any exception instead of throwing.
        /// </summary>
        private static bool CleanFile(string targetFile)
        {
            try
            {
                var directoryName = Path.GetDirectoryName(targetFile);
                // A random name in the same directory keeps the temporary file next to the
                // original, so the move stays within that directory.
                var cleanedFileName = Path.GetRandomFileName();
                var cleanedFilePath = Path.Combine(directoryName, cleanedFileName);
                using (var reader = new StreamReader(targetFile))
                using (var writer = new StreamWriter(cleanedFilePath))
                {
                    // Process the contents of the original file and write it to the temporary file
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        // ReadLine strips the line ending and WriteLine adds Environment.NewLine,
                        // so the rewritten file uses the platform's line endings.
                        writer.WriteLine(line.Replace("cm:compliance", "compliance"));
                    }
                }

                // Runs only after both using blocks have closed the streams. The original must be
                // deleted first, because File.Move fails when the destination exists.
                File.Delete(targetFile);
                File.Move(cleanedFilePath, targetFile);
                return true;
            }
            catch (Exception)
            {
                // Failures here are not logged. If the failure happens after the temporary file
                // was created, that file is left in the directory.
                return false;
            }
        }


    }
}
