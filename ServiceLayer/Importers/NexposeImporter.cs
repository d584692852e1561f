/*
 * Reads a Nexpose XML scan report and stores its hosts and findings for one assessment through the
 * host service. The report's vulnerability definitions are first parsed into an in-memory template
 * list. Each node element then becomes a host whose node-level tests, service-level tests and open
 * services without tests become findings. Each finding from a test is a fresh copy of its template
 * with port, protocol, service and synopsis filled in. Findings can be dropped by a per-severity
 * filter before any database work, and are then saved against the created or existing host,
 * optionally skipping ones it already has. Counts and timings are returned in an ImportingResult,
 * and an exception becomes a failed result rather than being rethrown.
 */
namespace ServiceLayer.Importers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using FenveTix.Entities;
    using FenveTix.Helpers;
    using ServiceLayer.DTOs;
    using ServiceLayer.Helpers;
    using ServiceLayer.Interfaces;
    using System.Xml.Linq;
    using Microsoft.Extensions.Logging;
    using EnumCollection = FenveTix.Helpers.EnumCollection;

    /// <summary>
    /// The only state kept across calls is the template list, and each ImportAsync call replaces it
    /// before reading any node.
    /// </summary>
    public class NexposeImporter : IImporter
    {
        /// <summary>
        /// Every existence check, read and write of hosts and their vulnerabilities goes through
        /// this service; the importer itself does no storage.
        /// </summary>
        private readonly IHostService _hostService;
        private readonly ILogger<NexposeImporter> _logger;

        /// <summary>
        /// Templates parsed from the report's vulnerability definitions.
        /// GetVulnerabilityFromTemplateVulnerability searches only this list, so it must be filled
        /// before the node loop resolves any test id.
        /// </summary>
        private List<Vulnerability> AvailableVulnerabilities = new List<Vulnerability>();

        public NexposeImporter(IHostService hostService, ILogger<NexposeImporter> logger)
        {
            this._hostService = hostService;
            this._logger = logger;
        }

        /// <summary>
        /// The same value is stamped as ScanTool on every finding this importer builds, whether
        /// copied from a template or made for an open port.
        /// </summary>
        public string Name
        {
            get
            {
                return ImporterHelpers.Nexpose;
            }
        }

        /// <summary>
        /// The severity include flags matter only when applySeverityFilter is true; each one keeps
        /// findings whose Severity text matches that level, ignoring case. Work is saved node by
        /// node, so a failure part way through leaves earlier hosts and findings in the database,
        /// and the result's counters show how far the import got.
        /// </summary>
        public async Task<ImportingResult> ImportAsync(string targetFile, int assessmentId, bool calculateSeverityBasedOnCvssV3, bool filterDuplicateVulnerabilities, bool applySeverityFilter, bool includeInformationalSeverities, bool includeLowSeverities, bool includeMediumSeverities, bool includeHighSeverities, bool includeCriticalSeverities)
        {
            Stopwatch stopwatchTotalExecutionTime = new Stopwatch();
            // Started and stopped around each node's save phase and never reset, so Elapsed totals
            // the database time of all nodes rather than the last one.
            Stopwatch stopwatchSaveToDatabaseExecutionTime = new Stopwatch();
            stopwatchTotalExecutionTime.Start();

            var importingResult = new ImportingResult();

            // The IPs are kept as lists rather than counts so that several nodes with the same
            // address can be collapsed by Distinct when the totals are worked out.
            List<string> identifiedHostIps = new List<string>();
            List<string> importedHostIps = new List<string>();
            List<string> duplicateHostIps = new List<string>();

            try
            {
                this._logger.LogDebug($"Running importer {Name}. Importing file {targetFile}.");

                // The whole report is loaded into memory; a missing file or malformed XML throws
                // here and ends in the catch with every counter still at zero.
                XDocument document = XDocument.Load(targetFile);

                // Loaded from the whole document up front, so a node's tests resolve no matter
                // where the definitions sit in the file relative to the nodes.
                AvailableVulnerabilities = GetVulnerabilities(document);
                this._logger.LogDebug($"Found {AvailableVulnerabilities.Count} vulnerabilities templates in the file.");

                // Descendants matches node elements at any depth, not only direct children of the
                // root.
                var nodes = from issue in document.Descendants("node") select issue;

                foreach (var nexposeNode in nodes.ToList())
                {
                    var newHostDto = new HostDto();
                    newHostDto.AssessmentId = assessmentId;

                    List<Vulnerability> hostVulnerabilities = new List<Vulnerability>();

                    // Name falls back to the IP; a node without an address attribute leaves both
                    // Ip and Name unset.
                    if (nexposeNode.Attribute("address") != null)
                    {
                        newHostDto.Ip = nexposeNode.Attribute("address").Value;
                        newHostDto.Name = newHostDto.Ip;
                    }

                    if (nexposeNode.Attribute("hardware-address") != null)
                    {
                        newHostDto.MacAddress = nexposeNode.Attribute("hardware-address").Value;
                    }

                    // Only the first name becomes the FQDN; any further names on the node are
                    // dropped.
                    var hostNames = nexposeNode.Elements("names").Elements("name").ToList();
                    if (hostNames.Count() > 0)
                    {
                        newHostDto.Fqdn = hostNames[0].Value;
                    }

                    var operatingSystems = nexposeNode.Elements("fingerprints").Elements("os").ToList();
                    if (operatingSystems.Count() > 0)
                    {
                        var operatingSystemProduct = string.Empty;
                        var operatingSystemProductVersion = string.Empty;

                        if (operatingSystems[0].Attribute("product") != null)
                        {
                            operatingSystemProduct = operatingSystems[0].Attribute("product").Value;
                        }

                        if (operatingSystems[0].Attribute("version") != null)
                        {
                            operatingSystemProductVersion = operatingSystems[0].Attribute("version").Value;
                        }

                        // Product and version are joined with a space, for example product Linux
                        // with version 3.10 gives "Linux 3.10". Without a version the product
                        // alone is used, which is an empty string when the os element has no
                        // product either.
                        if (operatingSystemProductVersion != string.Empty)
                        {
                            newHostDto.OperatingSystem = $"{operatingSystemProduct} {operatingSystemProductVersion}";
                        }
                        else
                        {
                            newHostDto.OperatingSystem = operatingSystemProduct;
                        }
                    }

                    // Node-level tests are not tied to an endpoint, so they are stored below with
                    // port 0 and N/A for protocol and service.
                    var tests = nexposeNode.Elements("tests").Elements("test").ToList();
                    foreach (var test in tests)
                    {
                        // Counted before lookup and filtering, so the identified total includes
                        // findings that are later filtered out or fail to save.
                        importingResult.NumberOfIdentifiedVulnerabilities++;

                        // The id attribute is required; a test without one throws and fails the
                        // whole import through the catch.
                        var nexposeVulnerabilityId = test.Attribute("id").Value.Trim();

                        Vulnerability hostVulnerability = GetVulnerabilityFromTemplateVulnerability(nexposeVulnerabilityId);
                        // Unlike the service-level path, which throws, a missing template here
                        // returns at once. Nodes handled earlier stay saved, and the host counts
                        // and TotalExecutionTime are left unfilled on this path.
                        if (hostVulnerability == null)
                        {
                            string error = $"Result contain a finding with ID {nexposeVulnerabilityId}. Could not find vulnerability information for this ID.";
                            this._logger.LogError(error);

                            importingResult.ActionSuccessful = false;
                            importingResult.ErrorMessage = error;

                            return importingResult;
                        }

                        hostVulnerability.ScanTool = ImporterHelpers.Nexpose;
                        hostVulnerability.Port = 0;
                        hostVulnerability.Protocol = "N/A";
                        hostVulnerability.ServiceName = "N/A";
                        // The test element's own text, converted from HTML, is the per-host
                        // evidence; it replaces the template title that the copy carried as
                        // Synopsis.
                        hostVulnerability.Synopsis = HtmlToTextHelpers.ConvertHtml(test.Value);

                        // For those who checks PCI compliance
                        if (test.Attribute("pci-compliance-status") != null)
                        {
                            hostVulnerability.ComplianceResult = test.Attribute("pci-compliance-status").Value.Trim();
                            hostVulnerability.ComplianceCheckName = "pci-compliance-status";
                        }

                        // A finding whose level is excluded is counted as filtered and skipped
                        // before it reaches the host's list, so it never costs a database call. A
                        // Severity text that matches none of the five levels passes the filter and
                        // is kept.
                        if (applySeverityFilter)
                        {
                            if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.Informational.ToString(), StringComparison.OrdinalIgnoreCase) && !includeInformationalSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }

                            if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.Low.ToString(), StringComparison.OrdinalIgnoreCase) && !includeLowSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }

                            if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.Medium.ToString(), StringComparison.OrdinalIgnoreCase) && !includeMediumSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }

                            if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.High.ToString(), StringComparison.OrdinalIgnoreCase) && !includeHighSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }

                            if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.Critical.ToString(), StringComparison.OrdinalIgnoreCase) && !includeCriticalSeverities)
                            {
                                importingResult.NumberOfFilteredVulnerabilities++;
                                continue;
                            }
                        }

                        hostVulnerabilities.Add(hostVulnerability);
                    }

                    // Protocol and port attributes are required; a missing attribute or a port
                    // that is not an integer throws and fails the import.
                    var endpoints = nexposeNode.Elements("endpoints").Elements("endpoint").ToList();
                    foreach (var endpoint in endpoints)
                    {
                        string protocol = endpoint.Attribute("protocol").Value;
                        int port = Convert.ToInt32(endpoint.Attribute("port").Value);
                        string serviceName = string.Empty;

                        var services = endpoint.Elements("services").Elements("service").ToList();
                        foreach (var service in services)
                        {
                            // serviceName is overwritten for each service, so every finding below
                            // carries the name of the service it sits under.
                            serviceName = service.Attribute("name").Value;

                            var serviceFindings = service.Elements("tests").Elements("test").ToList();
                            // A service with no tests still records that its port is open, as a
                            // synthetic Informational finding not taken from any template.
                            if (serviceFindings.Count() == 0)
                            {
                                importingResult.NumberOfIdentifiedVulnerabilities++;

                                var hostVulnerability = new Vulnerability();

                                hostVulnerability.ScanTool = ImporterHelpers.Nexpose;
                                hostVulnerability.Port = port;
                                hostVulnerability.Protocol = protocol;
                                hostVulnerability.ServiceName = serviceName;

                                hostVulnerability.SetSeverity((int)EnumCollection.Severity.Informational);
                                // For port 443/tcp under a service named HTTPS this builds
                                // PluginId and PluginName "HTTPS detection", synopsis "Port
                                // 443/tcp was found to be open" and a matching description.
                                hostVulnerability.Description = $"The service {serviceName} was found to be listening on port {port.ToString()}/{protocol}";
                                hostVulnerability.Synopsis = $"Port {port.ToString()}/{protocol} was found to be open";
                                hostVulnerability.Solution = "Protect your target with an IP filter.";
                                hostVulnerability.PluginId = $"{serviceName} detection";
                                hostVulnerability.PluginName = $"{serviceName} detection";
                                hostVulnerability.PluginType = "Port scanner";
                                hostVulnerability.PluginFamily = $"Service detection";

                                // Same filter as for node-level tests; here continue moves on to
                                // the next service of this endpoint.
                                if (applySeverityFilter)
                                {
                                    if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.Informational.ToString(), StringComparison.OrdinalIgnoreCase) && !includeInformationalSeverities)
                                    {
                                        importingResult.NumberOfFilteredVulnerabilities++;
                                        continue;
                                    }

                                    if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.Low.ToString(), StringComparison.OrdinalIgnoreCase) && !includeLowSeverities)
                                    {
                                        importingResult.NumberOfFilteredVulnerabilities++;
                                        continue;
                                    }

                                    if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.Medium.ToString(), StringComparison.OrdinalIgnoreCase) && !includeMediumSeverities)
                                    {
                                        importingResult.NumberOfFilteredVulnerabilities++;
                                        continue;
                                    }

                                    if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.High.ToString(), StringComparison.OrdinalIgnoreCase) && !includeHighSeverities)
                                    {
                                        importingResult.NumberOfFilteredVulnerabilities++;
                                        continue;
                                    }

                                    if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.Critical.ToString(), StringComparison.OrdinalIgnoreCase) && !includeCriticalSeverities)
                                    {
                                        importingResult.NumberOfFilteredVulnerabilities++;
                                        continue;
                                    }
                                }

                                hostVulnerabilities.Add(hostVulnerability);
                            }
                            else
                            {
                                foreach (var serviceFinding in serviceFindings)
                                {
                                    importingResult.NumberOfIdentifiedVulnerabilities++;

                                    var nexposeVulnerabilityId = serviceFinding.Attribute("id").Value.Trim();

                                    // Here a missing template throws, and the catch turns that
                                    // into a failed result carrying this message, with host counts
                                    // filled from the partial lists.
                                    var hostVulnerability = GetVulnerabilityFromTemplateVulnerability(nexposeVulnerabilityId)
                                        ?? throw new InvalidDataException($"Result contain a finding with ID {nexposeVulnerabilityId}. Could not find vulnerability information for this ID.");
                                    hostVulnerability.ScanTool = ImporterHelpers.Nexpose;
                                    hostVulnerability.Port = port;
                                    hostVulnerability.Protocol = protocol;
                                    hostVulnerability.ServiceName = serviceName;
                                    hostVulnerability.Synopsis = HtmlToTextHelpers.ConvertHtml(serviceFinding.Value);

                                    // For those who checks PCI compliance
                                    if (serviceFinding.Attribute("pci-compliance-status") != null)
                                    {
                                        hostVulnerability.ComplianceResult = serviceFinding.Attribute("pci-compliance-status").Value.Trim();
                                        hostVulnerability.ComplianceCheckName = "pci-compliance-status";
                                    }

                                    // Same filter again; continue moves on to the next finding of
                                    // this service.
                                    if (applySeverityFilter)
                                    {
                                        if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.Informational.ToString(), StringComparison.OrdinalIgnoreCase) && !includeInformationalSeverities)
                                        {
                                            importingResult.NumberOfFilteredVulnerabilities++;
                                            continue;
                                        }

                                        if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.Low.ToString(), StringComparison.OrdinalIgnoreCase) && !includeLowSeverities)
                                        {
                                            importingResult.NumberOfFilteredVulnerabilities++;
                                            continue;
                                        }

                                        if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.Medium.ToString(), StringComparison.OrdinalIgnoreCase) && !includeMediumSeverities)
                                        {
                                            importingResult.NumberOfFilteredVulnerabilities++;
                                            continue;
                                        }

                                        if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.High.ToString(), StringComparison.OrdinalIgnoreCase) && !includeHighSeverities)
                                        {
                                            importingResult.NumberOfFilteredVulnerabilities++;
                                            continue;
                                        }

                                        if (string.Equals(hostVulnerability.Severity, FenveTix.Helpers.EnumCollection.Severity.Critical.ToString(), StringComparison.OrdinalIgnoreCase) && !includeCriticalSeverities)
                                        {
                                            importingResult.NumberOfFilteredVulnerabilities++;
                                            continue;
                                        }
                                    }

                                    hostVulnerabilities.Add(hostVulnerability);
                                }
                            }
                        }
                    }

                    // Added before the existence check so every node counts as identified, even if
                    // saving that host fails afterwards.
                    identifiedHostIps.Add(newHostDto.Ip);
                    stopwatchSaveToDatabaseExecutionTime.Start();
                    // Saving starts only after all of the node's findings are built and filtered.
                    if (!(await this._hostService.ExistsAsync(newHostDto.Ip, assessmentId)))
                    {
                        await this._hostService.AddAsync(newHostDto);
                        importedHostIps.Add(newHostDto.Ip);
                    }
                    else
                    {
                        // An existing host is not added again, but it still receives this node's
                        // findings below.
                        duplicateHostIps.Add(newHostDto.Ip);
                    }

                    // Re-read so the stored host's Id is available whether it was just added or
                    // already existed.
                    var addedHost = await this._hostService.GetAsync(newHostDto.Ip, assessmentId);

                    foreach (var vulnerability in hostVulnerabilities)
                    {
                        // The check runs for every finding, but its result matters only when
                        // filterDuplicateVulnerabilities is true; otherwise the finding is added
                        // even if the host already has it.
                        bool hostHasVulnerability = await this._hostService.HasVulnerabilityAsync(addedHost.Id, vulnerability);

                        if (hostHasVulnerability && filterDuplicateVulnerabilities)
                        {
                            importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                            importingResult.AddImportDetail($"Duplicate vulnerability not imported. Host: {newHostDto.Name} / {newHostDto.Ip}. Plugin id: {vulnerability.PluginId}, Port: {vulnerability.Port}, Protocol: {vulnerability.Protocol}, Path: {vulnerability.Path}");
                        }
                        else
                        {
                            // A return of zero or less is treated as a failed insert: it is logged
                            // and left out of the imported count, and the loop carries on with the
                            // next finding.
                            if (await this._hostService.AddVulnerabilityAsync(addedHost, vulnerability) > 0)
                            {
                                importingResult.NumberOfImportedVulnerabilities++;
                            }
                            else
                            {
                                this._logger.LogError($"Could not import vulnerability {vulnerability.PluginId} for host {addedHost.Name} / {addedHost.Ip}");
                            }
                        }
                    }
                    stopwatchSaveToDatabaseExecutionTime.Stop();
                }

                // Each count uses distinct IPs. For nodes A (new), A again and B (already stored),
                // identified is 2 and imported is 1. Duplicates are [A, B] except [A], giving 1,
                // so an IP imported earlier in the same run is never also counted as a duplicate.
                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();

                // The save time adds up each node's host and finding saves.
                importingResult.SaveToDatabaseExecutionTime = stopwatchSaveToDatabaseExecutionTime.Elapsed;
                importingResult.ActionSuccessful = true;
            }
            catch (Exception ex)
            {
                // Vulnerability counters keep the values reached before the exception, so the
                // caller sees partial progress rather than zeros.
                importingResult.ActionSuccessful = false;
                importingResult.ErrorMessage = ex.Message;

                this._logger.LogError(ex.Message, ex);

                // Host counts are worked out from the partial lists by the same rules as on the
                // success path.
                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();
            }

            stopwatchTotalExecutionTime.Stop();
            // Set on both the success and the exception path, but not on the early return for a
            // missing node-level template.
            importingResult.TotalExecutionTime = stopwatchTotalExecutionTime.Elapsed;

            return importingResult;
        }

        /// <summary>
        /// Returns a new Vulnerability built from the template whose PluginId equals the given id,
        /// or null when no template matches.
        /// </summary>
        private Vulnerability GetVulnerabilityFromTemplateVulnerability(string nexposeId)
        {
            // The match is exact and case-sensitive, and the first template wins when ids repeat.
            // Callers trim their id, while template ids are stored exactly as read.
            Vulnerability vulnerability = AvailableVulnerabilities.FirstOrDefault(x => x.PluginId == nexposeId);

            if (vulnerability == null)
            {
                return null;
            }

            // A fresh object is needed for each finding because callers then set port, service,
            // synopsis and compliance on it; writing those onto the template would carry them into
            // every later finding with the same id.
            Vulnerability newVulnerability = new Vulnerability();
            newVulnerability.PluginId = vulnerability.PluginId;
            newVulnerability.PluginName = vulnerability.PluginName;
            newVulnerability.PluginFamily = vulnerability.PluginFamily;
            newVulnerability.Synopsis = vulnerability.Synopsis;
            newVulnerability.Cvss2BaseScore = vulnerability.Cvss2BaseScore;
            newVulnerability.Cvss3BaseScore = vulnerability.Cvss3BaseScore;
            newVulnerability.Cvss2Vector = vulnerability.Cvss2Vector;
            newVulnerability.Cvss3Vector = vulnerability.Cvss3Vector;
            newVulnerability.VulnerabilityPublicationDate = vulnerability.VulnerabilityPublicationDate;
            newVulnerability.Description = vulnerability.Description;
            newVulnerability.MoreInformation = vulnerability.MoreInformation;
            newVulnerability.ExploitAvailable = vulnerability.ExploitAvailable;
            newVulnerability.ExploitabilityEase = vulnerability.ExploitabilityEase;
            newVulnerability.CveNumbers = vulnerability.CveNumbers;
            newVulnerability.BidNumbers = vulnerability.BidNumbers;
            newVulnerability.Solution = vulnerability.Solution;
            // Severity is rebuilt from the numeric level through SetSeverity rather than copied as
            // text, just as the other paths set it.
            newVulnerability.SetSeverity(vulnerability.SeverityNumber);

            return newVulnerability;
        }

        /// <summary>
        /// Builds one template for each vulnerability element found anywhere in the document, in
        /// document order.
        /// </summary>
        private List<Vulnerability> GetVulnerabilities(XDocument document)
        {
            List<Vulnerability> returnList = new List<Vulnerability>();

            var definedVulnerabilities = document.Descendants("vulnerability").ToList();

            foreach (var definedVulnerability in definedVulnerabilities.ToList())
            {
                // Read main vulnerability attributes from definedVulnerability tag

                var vulnerabilityObject = new Vulnerability();
                if (definedVulnerability.Attribute("id") != null)
                {
                    // The id gives a provisional name and family, for example id abc-def-ghi gives
                    // PluginName "abc def ghi" and PluginFamily "abc". An id with no dash, or one
                    // that starts with a dash, leaves PluginFamily unset.
                    vulnerabilityObject.PluginId = definedVulnerability.Attribute("id").Value;
                    vulnerabilityObject.PluginName = definedVulnerability.Attribute("id").Value.Replace("-", " ");

                    int positionFirstMinus = definedVulnerability.Attribute("id").Value.IndexOf("-");
                    if (positionFirstMinus > 0)
                    {
                        vulnerabilityObject.PluginFamily = definedVulnerability.Attribute("id").Value.Substring(0, positionFirstMinus);
                    }
                }

                // When present, the title replaces the id-derived PluginName and becomes the
                // initial Synopsis, which callers replace with each test's text.
                if (definedVulnerability.Attribute("title") != null)
                {
                    vulnerabilityObject.Synopsis = definedVulnerability.Attribute("title").Value;
                    vulnerabilityObject.PluginName = definedVulnerability.Attribute("title").Value;
                }

                // Nexpose severity levels 1-10 to Portal Severity 1-4
                //  10 	High 			9 	High 			8 	High
                //  7 	Medium          6 	Medium 			5 	Medium 			4 	Medium
                //  3 	Low 			2 	Low 			1 	Low 			0 	Low
                if (definedVulnerability.Attribute("severity") != null)
                {
                    // A severity that is not an integer throws FormatException and fails the
                    // import. For example, 9 maps to High, 5 to Medium and 2 to Low, and negative
                    // values also fall to Low. Without the attribute, the template keeps the
                    // default severity of a new Vulnerability.
                    int severity = Convert.ToInt32(definedVulnerability.Attribute("severity").Value);

                    if (severity >= 8)
                    {
                        vulnerabilityObject.SetSeverity((int)EnumCollection.Severity.High);
                    }
                    else if (severity >= 4)
                    {
                        vulnerabilityObject.SetSeverity((int)EnumCollection.Severity.Medium);
                    }
                    else
                    {
                        vulnerabilityObject.SetSeverity((int)EnumCollection.Severity.Low);
                    }
                }

                // Parsed with the current culture's number format; a value that does not parse
                // leaves both scores unset instead of throwing. The one score fills both the v2
                // and the v3 field.
                if (definedVulnerability.Attribute("cvssScore") != null && decimal.TryParse(definedVulnerability.Attribute("cvssScore").Value, out decimal cvssScore))
                {
                    vulnerabilityObject.Cvss2BaseScore = cvssScore;
                    vulnerabilityObject.Cvss3BaseScore = cvssScore;
                }

                if (definedVulnerability.Attribute("cvssVector") != null)
                {
                    // The single vector string is stored in both the v2 and the v3 field.
                    vulnerabilityObject.Cvss2Vector = definedVulnerability.Attribute("cvssVector").Value;
                    vulnerabilityObject.Cvss3Vector = definedVulnerability.Attribute("cvssVector").Value;
                }

                if (definedVulnerability.Attribute("published") != null)
                {
                    var dateString = definedVulnerability.Attribute("published").Value;
                    // The first eight characters are read as yyyyMMdd and anything after them is
                    // ignored. A shorter or non-numeric string throws, and so does a month or day
                    // that DateTime rejects.
                    int year = Convert.ToInt32(dateString.Substring(0, 4));
                    int month = Convert.ToInt32(dateString.Substring(4, 2));
                    int day = Convert.ToInt32(dateString.Substring(6, 2));

                    var newDate = new DateTime(year, month, day);
                    // InvariantCulture makes the slashes in the format come out as literal slashes
                    // whatever the current culture.
                    vulnerabilityObject.VulnerabilityPublicationDate = newDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                }

                // The description element is required; a definition without one throws here and
                // fails the whole import.
                vulnerabilityObject.Description = HtmlToTextHelpers.ConvertHtml(definedVulnerability.Element("description").Value.Trim());


                // Read exploit information
                var exploits = definedVulnerability.Element("exploits")?.Elements("exploit")?.ToList();
                // ExploitAvailable is set to the text "true" only when at least one exploit
                // element exists. ExploitabilityEase ends up as the last exploit's skillLevel, and
                // an exploit without that attribute throws.
                if (exploits != null && exploits.Any())
                {
                    vulnerabilityObject.ExploitAvailable = "true";
                    foreach (var exploit in exploits)
                    {
                        vulnerabilityObject.ExploitabilityEase = exploit.Attribute("skillLevel").Value;
                    }
                }

                var references = definedVulnerability.Elements("references")?.Elements("reference")?.ToList();

                // Sources are compared exactly; a reference without a source attribute casts to
                // null and is skipped, as is any source other than BID, CVE or URL.
                foreach (var reference in references)
                {
                    if ((string)reference.Attribute("source") == "BID")
                    {
                        vulnerabilityObject.AddBidNumber(reference.Value);
                    }
                    else if ((string)reference.Attribute("source") == "CVE")
                    {
                        vulnerabilityObject.AddCveNumber(reference.Value);
                    }
                    else if ((string)reference.Attribute("source") == "URL")
                    {
                        vulnerabilityObject.AddMoreInformation(reference.Value);
                    }
                }

                // The solution element is required just as the description is; a definition
                // without one throws and fails the import.
                vulnerabilityObject.Solution = HtmlToTextHelpers.ConvertHtml(definedVulnerability.Element("solution").Value.Trim());
                returnList.Add(vulnerabilityObject);
            }

            return returnList;
        }
    }
}
