using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;

namespace ServiceLayer.Importers
{
    /// <summary>
    /// Imports a Qualys scan report in XML. The template based report (ASSET_DATA_REPORT) lists
    /// the findings per host and their details once in a glossary; the scan results (SCAN) hold
    /// the details within each finding.
    /// </summary>
    public class QualysImporter : IImporter
    {
        private readonly IHostService _hostService;
        private readonly ILogger<QualysImporter> _logger;

        public QualysImporter(IHostService hostService, ILogger<QualysImporter> logger)
        {
            _hostService = hostService;
            _logger = logger;
        }

        public string Name { get => ImporterHelpers.Qualys; }

        /// <summary>
        /// The seeded importer supports only the duplicate filter, so the severity filter and CVSS
        /// v3 flags are ignored. Exceptions come back as ActionSuccessful false with the error
        /// message.
        /// </summary>
        public async Task<ImportingResult> ImportAsync(string targetFile, int assessmentId,
            bool calculateSeverityBasedOnCvssV3, bool filterDuplicateVulnerabilities,
            bool applySeverityFilter, bool includeInformationalSeverities,
            bool includeLowSeverities, bool includeMediumSeverities,
            bool includeHighSeverities, bool includeCriticalSeverities)
        {
            Stopwatch stopwatchTotalExecutionTime = new Stopwatch();
            stopwatchTotalExecutionTime.Start();

            ImportingResult importingResult = new ImportingResult();
            List<string> identifiedHostIps = new List<string>();
            List<string> importedHostIps = new List<string>();
            List<string> duplicateHostIps = new List<string>();

            try
            {
                _logger.LogDebug($"Running importer {Name}. Importing file {targetFile}.");

                // Qualys reports name their DTD in a DOCTYPE, which is read but never fetched.
                XDocument xDocument;
                using (XmlReader reader = XmlReader.Create(targetFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    xDocument = XDocument.Load(reader);
                }

                // Each host comes with the list of its findings, each finding as a pair of the
                // element holding the port and result and the element holding the details.
                var hosts = new List<(HostDto Host, List<(XElement Finding, XElement Details)> Findings)>();
                if (xDocument.Root.Name.LocalName == "ASSET_DATA_REPORT")
                {
                    // A finding names its details by QID. When the glossary misses a QID, the
                    // finding is still imported with what it holds itself.
                    var glossary = new Dictionary<string, XElement>();
                    foreach (XElement details in xDocument.Root.Descendants("VULN_DETAILS"))
                    {
                        glossary.TryAdd(((string)details.Element("QID") ?? string.Empty).Trim(), details);
                    }

                    foreach (XElement hostElement in xDocument.Root.Elements("HOST_LIST").Elements("HOST"))
                    {
                        var findings = hostElement.Elements("VULN_INFO_LIST").Elements("VULN_INFO")
                            .Select(info => (info, glossary.GetValueOrDefault(((string)info.Element("QID") ?? string.Empty).Trim()) ?? info))
                            .ToList();
                        hosts.Add((GetHost((string)hostElement.Element("IP"), (string)hostElement.Element("DNS"), (string)hostElement.Element("NETBIOS"), (string)hostElement.Element("OPERATING_SYSTEM"), assessmentId), findings));
                    }
                }
                else if (xDocument.Root.Name.LocalName == "SCAN")
                {
                    // Findings sit in categories under INFOS, SERVICES, VULNS and PRACTICES; the
                    // category holds the port and protocol.
                    foreach (XElement ipElement in xDocument.Root.Elements("IP"))
                    {
                        var findings = ipElement.Elements().Elements("CAT").Elements().Select(finding => (finding, finding)).ToList();
                        hosts.Add((GetHost((string)ipElement.Attribute("value"), (string)ipElement.Attribute("name"), (string)ipElement.Element("NETBIOS_HOSTNAME"), (string)ipElement.Element("OS"), assessmentId), findings));
                    }
                }
                else
                {
                    throw new Exception("File does not seem to be a valid Qualys scan report (missing root element <ASSET_DATA_REPORT> or <SCAN>).");
                }

                foreach (var (newHost, findings) in hosts)
                {
                    identifiedHostIps.Add(newHost.Ip);
                    HostDto host;
                    if (!await _hostService.ExistsAsync(newHost.Ip, assessmentId))
                    {
                        newHost.Id = await _hostService.AddAsync(newHost);
                        host = await _hostService.GetAsync(newHost.Id);
                        importedHostIps.Add(newHost.Ip);
                    }
                    else
                    {
                        host = await _hostService.GetAsync(newHost.Ip, assessmentId);
                        duplicateHostIps.Add(newHost.Ip);
                    }

                    foreach (var (finding, details) in findings)
                    {
                        importingResult.NumberOfIdentifiedVulnerabilities++;
                        Vulnerability vuln = GetVulnerability(finding, details);

                        // Findings already saved count as duplicates, also those saved earlier in
                        // this run, so a finding listed twice in the file is imported once.
                        if (filterDuplicateVulnerabilities && await _hostService.HasVulnerabilityAsync(host.Id, vuln))
                        {
                            importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                            importingResult.AddImportDetail($"Duplicate vulnerability not imported. Host: {host.Name} / {host.Ip}. Plugin id: {vuln.PluginId}, Port: {vuln.Port}, Protocol: {vuln.Protocol}, Path: {vuln.Path}");
                            continue;
                        }

                        await _hostService.AddVulnerabilityAsync(host, vuln);
                        importingResult.NumberOfImportedVulnerabilities++;
                    }
                }

                importingResult.ActionSuccessful = true;
            }
            catch (Exception ex)
            {
                // Hosts and findings saved before the error stay saved; the counts below show how
                // far the import got.
                _logger.LogError(ex, $"Error while importing file {targetFile}.");
                importingResult.ErrorMessage = ex.Message;
            }

            importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
            importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
            importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();
            stopwatchTotalExecutionTime.Stop();
            importingResult.TotalExecutionTime = stopwatchTotalExecutionTime.Elapsed;
            return importingResult;
        }

        /// <summary>
        /// The DNS name, when there is one, is the host's display name; otherwise its IP is.
        /// </summary>
        private static HostDto GetHost(string ip, string dnsName, string netbiosName, string operatingSystem, int assessmentId)
        {
            ip = (ip ?? string.Empty).Trim();
            return new HostDto()
            {
                AssessmentId = assessmentId,
                Ip = ip,
                Name = string.IsNullOrWhiteSpace(dnsName) ? ip : dnsName.Trim(),
                Fqdn = dnsName?.Trim(),
                NetbiosName = netbiosName?.Trim(),
                OperatingSystem = operatingSystem?.Trim()
            };
        }

        /// <summary>
        /// Reads one finding. The template based report writes QID, port, protocol and severity
        /// as elements and calls the texts THREAT and IMPACT; the scan results write them as
        /// attributes of the finding and its category and call the texts DIAGNOSIS and
        /// CONSEQUENCE.
        /// </summary>
        private Vulnerability GetVulnerability(XElement finding, XElement details)
        {
            XElement category = finding.Parent;
            Vulnerability vuln = new Vulnerability();
            vuln.ScanTool = ImporterHelpers.Qualys;

            vuln.PluginId = ((string)finding.Element("QID") ?? (string)finding.Attribute("number"))?.Trim();
            vuln.PluginName = ((string)details.Element("TITLE"))?.Trim();
            vuln.Synopsis = vuln.PluginName;
            vuln.PluginType = (string)finding.Element("TYPE") ?? finding.Name.LocalName;
            vuln.PluginFamily = (string)details.Element("CATEGORY") ?? (string)category.Attribute("value");
            vuln.Protocol = (string)finding.Element("PROTOCOL") ?? (string)category.Attribute("protocol");
            vuln.ServiceName = (string)finding.Element("SERVICE");
            int port;
            if (int.TryParse((string)finding.Element("PORT") ?? (string)category.Attribute("port"), out port))
            {
                vuln.Port = port;
            }

            vuln.PluginOutput = ((string)finding.Element("RESULT"))?.Trim();
            vuln.Description = string.Join(Environment.NewLine + Environment.NewLine,
                new[] { details.Element("THREAT") ?? details.Element("DIAGNOSIS"), details.Element("IMPACT") ?? details.Element("CONSEQUENCE") }
                    .Select(text => HtmlToTextHelpers.ConvertHtml((string)text))
                    .Where(text => !string.IsNullOrEmpty(text)));
            vuln.Solution = HtmlToTextHelpers.ConvertHtml((string)details.Element("SOLUTION"));

            decimal score;
            if (decimal.TryParse((string)details.Descendants("CVSS_BASE").FirstOrDefault(), NumberStyles.Number, CultureInfo.InvariantCulture, out score))
            {
                vuln.Cvss2BaseScore = score;
            }
            if (decimal.TryParse((string)details.Descendants("CVSS3_BASE").FirstOrDefault(), NumberStyles.Number, CultureInfo.InvariantCulture, out score))
            {
                vuln.Cvss3BaseScore = score;
            }

            foreach (XElement cve in details.Elements("CVE_ID_LIST").Elements("CVE_ID"))
            {
                vuln.AddCveNumber(((string)cve.Element("ID"))?.Trim());
            }

            // Qualys levels 1 to 5 become 0 Informational to 4 Critical; a missing level is
            // informational.
            int level;
            int.TryParse((string)details.Element("SEVERITY") ?? (string)finding.Attribute("severity"), out level);
            vuln.SetSeverity(Math.Clamp(level - 1, 0, 4));

            return vuln;
        }
    }
}
