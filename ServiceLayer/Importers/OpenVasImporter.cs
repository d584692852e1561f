using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using FenveTix.Entities;
using FenveTix.Helpers.EnumCollection;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;

namespace ServiceLayer.Importers
{
    /// <summary>
    /// Imports an OpenVAS (GVM) XML report export. Each result element becomes a vulnerability on
    /// the host named in its host element.
    /// </summary>
    public class OpenVasImporter : IImporter
    {
        private readonly IHostService _hostService;
        private readonly ILogger<OpenVasImporter> _logger;

        public OpenVasImporter(IHostService hostService, ILogger<OpenVasImporter> logger)
        {
            _hostService = hostService;
            _logger = logger;
        }

        public string Name { get => ImporterHelpers.OpenVas; }

        /// <summary>
        /// The seeded importer supports only the severity filter, so the CVSS v3 and duplicate
        /// flags are ignored: every result that passes the filter is added. Exceptions come back as
        /// ActionSuccessful false with the error message.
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

            // Indexed by severity number, 0 Informational to 4 Critical.
            bool[] includeSeverities = { includeInformationalSeverities, includeLowSeverities, includeMediumSeverities, includeHighSeverities, includeCriticalSeverities };

            try
            {
                _logger.LogDebug($"Running importer {Name}. Importing file {targetFile}.");

                XDocument xDocument = XDocument.Load(targetFile);

                // The export's root is a report element, which usually wraps a second report
                // holding the results; a GMP answer wraps it in get_reports_response.
                string rootName = xDocument.Root.Name.LocalName;
                if (rootName != "report" && rootName != "get_reports_response")
                {
                    throw new Exception("File does not seem to be a valid OpenVAS XML report (missing root element <report>).");
                }

                // Only direct children of results are read, so result references nested in notes,
                // overrides or deltas are not taken as findings of their own.
                var results = xDocument.Descendants("results").Elements("result").ToList();

                foreach (var hostResults in results.GroupBy(result => GetHostIp(result.Element("host"))))
                {
                    string hostIp = hostResults.Key;
                    string hostName = (string)hostResults.First().Element("host")?.Element("hostname");
                    identifiedHostIps.Add(hostIp);

                    var host = await _hostService.GetAsync(hostIp, assessmentId);
                    if (host == null)
                    {
                        host = new HostDto()
                        {
                            AssessmentId = assessmentId,
                            Ip = hostIp,
                            Name = string.IsNullOrEmpty(hostName) ? hostIp : hostName,
                            Fqdn = hostName
                        };
                        host.Id = await _hostService.AddAsync(host);
                        host = await _hostService.GetAsync(host.Id);
                        importedHostIps.Add(hostIp);
                    }
                    else
                    {
                        duplicateHostIps.Add(hostIp);
                    }

                    foreach (XElement result in hostResults)
                    {
                        importingResult.NumberOfIdentifiedVulnerabilities++;
                        Vulnerability vuln = GetVulnerability(result);

                        // The host is kept even when all its results are filtered out.
                        if (applySeverityFilter && !includeSeverities[vuln.SeverityNumber])
                        {
                            importingResult.NumberOfFilteredVulnerabilities++;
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
        /// The host element holds the IP as its own text, followed by child elements such as
        /// asset and hostname, so only the text nodes are read.
        /// </summary>
        private static string GetHostIp(XElement host)
        {
            if (host == null)
            {
                throw new Exception("Result without a host element found in the OpenVAS report.");
            }

            return string.Concat(host.Nodes().OfType<XText>().Select(text => text.Value)).Trim();
        }

        private Vulnerability GetVulnerability(XElement result)
        {
            Vulnerability vuln = new Vulnerability();
            vuln.ScanTool = ImporterHelpers.OpenVas;

            // The port is written as "443/tcp", or "general/tcp" for results not tied to a port,
            // which get port 0 and keep "general" as service name.
            string[] portParts = ((string)result.Element("port") ?? string.Empty).Split('/');
            int port;
            if (int.TryParse(portParts[0], out port))
            {
                vuln.Port = port;
            }
            else
            {
                vuln.ServiceName = portParts[0];
            }
            vuln.Protocol = portParts.Length > 1 ? portParts[1] : string.Empty;

            // The description element holds what the test found on this host.
            vuln.PluginOutput = ((string)result.Element("description") ?? string.Empty).Trim();

            XElement nvt = result.Element("nvt") ?? new XElement("nvt");
            vuln.PluginId = (string)nvt.Attribute("oid");
            vuln.PluginName = (string)nvt.Element("name");
            vuln.PluginFamily = (string)nvt.Element("family");

            decimal cvssBase;
            if (decimal.TryParse((string)nvt.Element("cvss_base"), NumberStyles.Number, CultureInfo.InvariantCulture, out cvssBase))
            {
                vuln.Cvss2BaseScore = cvssBase;
            }

            // Tags are one pipe-separated list of key=value pairs; a key written twice keeps its
            // first value.
            var tags = new Dictionary<string, string>();
            foreach (string tag in ((string)nvt.Element("tags") ?? string.Empty).Split('|'))
            {
                int separator = tag.IndexOf('=');
                if (separator > 0)
                {
                    tags.TryAdd(tag.Substring(0, separator).Trim(), tag.Substring(separator + 1).Trim());
                }
            }

            vuln.Cvss2Vector = tags.GetValueOrDefault("cvss_base_vector");
            vuln.Synopsis = HtmlToTextHelpers.ConvertHtml(tags.GetValueOrDefault("summary"));
            vuln.Description = string.Join(Environment.NewLine + Environment.NewLine,
                new[] { "summary", "insight", "affected", "impact" }
                    .Select(key => HtmlToTextHelpers.ConvertHtml(tags.GetValueOrDefault(key)))
                    .Where(text => !string.IsNullOrEmpty(text)));

            // Newer exports carry the solution as its own nvt element, older ones only as a tag.
            vuln.Solution = HtmlToTextHelpers.ConvertHtml((string)nvt.Element("solution") ?? tags.GetValueOrDefault("solution"));

            foreach (XElement reference in nvt.Elements("refs").Elements("ref"))
            {
                string type = (string)reference.Attribute("type");
                if (string.Equals(type, "cve", StringComparison.OrdinalIgnoreCase))
                {
                    vuln.AddCveNumber((string)reference.Attribute("id"));
                }
                else if (string.Equals(type, "url", StringComparison.OrdinalIgnoreCase))
                {
                    vuln.AddMoreInformation((string)reference.Attribute("id"));
                }
            }

            // Log and Debug results, and any unknown threat, are informational. A High result
            // scoring 9.0 or more is critical.
            string threat = ((string)result.Element("threat") ?? string.Empty).Trim();
            vuln.RiskFactor = threat;
            decimal severity;
            decimal.TryParse((string)result.Element("severity"), NumberStyles.Number, CultureInfo.InvariantCulture, out severity);
            if (threat.Equals("Critical", StringComparison.OrdinalIgnoreCase) || (threat.Equals("High", StringComparison.OrdinalIgnoreCase) && severity >= 9.0m))
            {
                vuln.SetSeverity((int)Severity.Critical);
            }
            else if (threat.Equals("High", StringComparison.OrdinalIgnoreCase))
            {
                vuln.SetSeverity((int)Severity.High);
            }
            else if (threat.Equals("Medium", StringComparison.OrdinalIgnoreCase))
            {
                vuln.SetSeverity((int)Severity.Medium);
            }
            else if (threat.Equals("Low", StringComparison.OrdinalIgnoreCase))
            {
                vuln.SetSeverity((int)Severity.Low);
            }
            else
            {
                vuln.SetSeverity((int)Severity.Informational);
            }

            return vuln;
        }
    }
}
