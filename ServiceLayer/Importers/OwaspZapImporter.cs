/*
 * Reads an XML scan report and turns each alert item under each site element into a Vulnerability
 * attached to a host of the given assessment. ImportAsync walks the sites and copies each site's
 * name, host and port onto every alert beneath it. It also converts the HTML text fields, maps the
 * risk code to a severity and folds all instances into one detail text built by
 * GenerateInstanceText. Each finished vulnerability then goes through AddVulnerabilityToHostAsync,
 * which finds or creates the host, applies the severity filter and the duplicate check, and
 * updates the shared ImportingResult. The three host-IP lists are filled there and counted only at
 * the end of ImportAsync, or in its catch block if the import stops part-way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using FenveTix.Entities;

namespace ServiceLayer.Importers
{
    /// <summary>
    /// Each ImportAsync call builds its own result and host lists, so between calls only the
    /// injected services are shared.
    /// </summary>
    public class OwaspZapImporter : IImporter
    {
        /// <summary>
        /// Used for host lookup and creation and for storing vulnerabilities; in this class every
        /// database effect of an import goes through it.
        /// </summary>
        private readonly IHostService _hostService;
        private readonly ILogger<OwaspZapImporter> _logger;

        public OwaspZapImporter(IHostService hostService, ILogger<OwaspZapImporter> logger)
        {
            _hostService = hostService;
            _logger = logger;
        }

        /// <summary>
        /// The same value is stamped onto each vulnerability as its ScanTool.
        /// </summary>
        public string Name { get => ImporterHelpers.OwaspZap; }

        /// <summary>
        /// The five include flags are read only when applySeverityFilter is true, and
        /// calculateSeverityBasedOnCvssV3 is passed on nowhere in this method.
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
            // Holds a non-null element from the start so the catch block can call ToString on it
            // even if loading fails before any site is reached.
            XElement currentNode = new XElement("test");

            // The same IP can be added many times, once per alert; the lists are de-duplicated
            // only when counted.
            List<string> identifiedHostIps = new List<string>();
            List<string> importedHostIps = new List<string>();
            List<string> duplicateHostIps = new List<string>();

            try
            {
                _logger.LogDebug($"Running importer {Name}. Importing file {targetFile}.");

                // A missing file or malformed XML throws here and lands in the catch block, which
                // reports the import as failed.
                XDocument xDocument = XDocument.Load(targetFile);

                // Descendants matches site elements at any depth, not only direct children of the
                // root.
                var sites = (from issue in xDocument.Descendants("site") select issue).ToList();

                foreach (XElement site in sites)
                {
                    // Updated before parsing each site, so an error log shows the whole site
                    // element that was being read.
                    currentNode = site;

                    string hostName = string.Empty;
                    if (site.Attribute("name") != null)
                    {
                        hostName = site.Attribute("name").Value;
                    }

                    string hostIp = string.Empty;
                    if (site.Attribute("host") != null)
                    {
                        hostIp = site.Attribute("host").Value;
                    }

                    // Stays 0 when the attribute is missing; TryParse also leaves it at 0 when the
                    // text is not a valid integer.
                    int port = 0;
                    if (site.Attribute("port") != null)
                    {
                        Int32.TryParse(site.Attribute("port").Value, out port);
                    }

                    var alertitems = (from alertitem in site.Descendants("alertitem") select alertitem).ToList();

                    foreach (XElement alertitem in alertitems)
                    {
                        // A new vulnerability per alert item; all alerts of one site share that
                        // site's port and host.
                        Vulnerability vuln = new Vulnerability();
                        vuln.ScanTool = ImporterHelpers.OwaspZap;
                        vuln.Port = port;
                        vuln.PluginOutput = string.Empty;

                        if (alertitem.Element("pluginid") != null)
                        {
                            vuln.PluginId = alertitem.Element("pluginid").Value;
                        }

                        if (alertitem.Element("name") != null)
                        {
                            // The alert name fills both the synopsis and the plugin name.
                            vuln.Synopsis = HtmlToTextHelpers.ConvertHtml(alertitem.Element("name").Value);
                            vuln.PluginName = HtmlToTextHelpers.ConvertHtml(alertitem.Element("name").Value);
                        }

                        if (alertitem.Element("desc") != null)
                        {
                            vuln.Description = HtmlToTextHelpers.ConvertHtml(alertitem.Element("desc").Value);
                        }

                        if (alertitem.Element("solution") != null)
                        {
                            vuln.Solution = HtmlToTextHelpers.ConvertHtml(alertitem.Element("solution").Value);
                        }

                        if(alertitem.Element("reference") != null)
                        {
                            // Splitting on each newline character and dropping empty entries
                            // removes blank lines; where NewLine is "\r\n", "a\r\n\r\nb" becomes
                            // "a" and "b", joined back as "a\r\nb".
                            string convertedReference = HtmlToTextHelpers.ConvertHtml(alertitem.Element("reference").Value);
                            vuln.MoreInformation = string.Join(Environment.NewLine, 
                                convertedReference.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                        }

                        // Descendants also finds nested tag elements, which is why the loop reads
                        // a child named tag inside each one.
                        var alertitemTags = (from tag in alertitem.Descendants("tag") select tag).ToList();
                        foreach (XElement tag in alertitemTags)
                        {
                            string tagElementValue = string.Empty;
                            string tagLinkElementValue = string.Empty;

                            if(tag.Element("tag") != null)
                            {
                                tagElementValue = tag.Element("tag").Value;

                                if(tag.Element("link") != null)
                                {
                                    tagLinkElementValue = tag.Element("link").Value;
                                }
                            }

                            // A tag is kept only when both its text and its link are non-empty;
                            // the link is only read when the inner tag element exists.
                            if(!string.IsNullOrEmpty(tagElementValue) && !string.IsNullOrEmpty(tagLinkElementValue))
                            {
                                vuln.AddMoreInformation(tagElementValue + " " + tagLinkElementValue);
                            }
                        }

                        // Only the exact strings "0" to "4" call SetSeverity; any other value,
                        // including one with surrounding spaces, leaves severity untouched.
                        if(alertitem.Element("riskcode") != null)
                        {
                            string riskcode = alertitem.Element("riskcode").Value;
                            if(riskcode == "0")
                            {
                                vuln.SetSeverity(0);
                            }
                            else if(riskcode == "1")
                            {
                                vuln.SetSeverity(1);
                            }
                            else if (riskcode == "2")
                            {
                                vuln.SetSeverity(2);
                            }
                            else if (riskcode == "3")
                            {
                                vuln.SetSeverity(3);
                            }
                            else if (riskcode == "4")
                            {
                                vuln.SetSeverity(4);
                            }
                        }

                        // Every instance of the alert is merged into this one vulnerability, not
                        // stored as a vulnerability of its own.
                        var alertInstances = (from instance in alertitem.Descendants("instance") select instance).ToList();

                        foreach (XElement instance in alertInstances)
                        {
                            string uri = string.Empty;
                            string method = string.Empty;
                            string param = string.Empty;
                            string attack = string.Empty;
                            string evidence = string.Empty;
                            string otherinfo = string.Empty;

                            if(instance.Element("uri") != null)
                            {
                                uri = instance.Element("uri").Value;
                                // Each instance with a uri overwrites Path, so the last such
                                // instance wins.
                                vuln.Path = uri;
                            }

                            if (instance.Element("method") != null)
                            {
                                method = instance.Element("method").Value;
                            }

                            if (instance.Element("param") != null)
                            {
                                param = instance.Element("param").Value;
                            }

                            if (instance.Element("attack") != null)
                            {
                                attack = instance.Element("attack").Value;
                            }

                            if (instance.Element("evidence") != null)
                            {
                                evidence = instance.Element("evidence").Value;
                            }

                            if (instance.Element("otherinfo") != null)
                            {
                                otherinfo = instance.Element("otherinfo").Value;
                            }

                            string instanceText = GenerateInstanceText(uri, method, param, attack, evidence, otherinfo);

                            // Instance blocks are joined by an extra newline; each block already
                            // ends with one, so they appear separated by a blank line.
                            if(string.IsNullOrEmpty(vuln.IssueDetail))
                            {
                                vuln.IssueDetail = instanceText;
                            }
                            else
                            {
                                vuln.IssueDetail += Environment.NewLine + instanceText;
                            }
                        }

                        // Awaited one alert at a time, so a host created for the first alert of a
                        // site is found by the lookup for the next one.
                        await AddVulnerabilityToHostAsync(hostIp, hostName, assessmentId, vuln, importingResult,
                            applySeverityFilter, includeInformationalSeverities, includeLowSeverities, 
                            includeMediumSeverities, includeHighSeverities, includeCriticalSeverities, 
                            filterDuplicateVulnerabilities, identifiedHostIps, importedHostIps, duplicateHostIps);
                    }
                }

                // Example: host A created on the first alert and found again on two later ones
                // gives identified 1, imported 1 and duplicate 0, since Except removes hosts
                // created in this run.
                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Distinct().Except(importedHostIps).Count();
            }
            catch (Exception e)
            {
                // Counts reflect only the alerts processed before the failure.
                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Distinct().Except(importedHostIps).Count();

                importingResult.ActionSuccessful = false;
                importingResult.ErrorMessage = e.Message;

                _logger.LogError($"Error when importing file {targetFile}. Error message: {e.Message}. Current node: {currentNode.ToString()}");
                return importingResult;
            }

            importingResult.ActionSuccessful = true;

            stopwatchTotalExecutionTime.Stop();
            importingResult.TotalExecutionTime = stopwatchTotalExecutionTime.Elapsed;
            return importingResult;
        }

        /// <summary>
        /// Resolves the host, then applies the severity filter and then the duplicate rule,
        /// updating counters on the shared result; it always returns 0.
        /// </summary>
        private async Task<int> AddVulnerabilityToHostAsync(string hostIp, string hostName, int assessmentId, Vulnerability vuln, ImportingResult importingResult,
            bool applySeverityFilter, bool includeInformationalSeverities, bool includeLowSeverities, bool includeMediumSeverities, bool includeHighSeverities, bool includeCriticalSeverities,
            bool filterDuplicateVulnerabilities, List<string> identifiedHostIps, List<string> importedHostIps, List<string> duplicateHostIps)
        {

            // Recorded before any filtering, so a host whose alerts are all filtered out still
            // counts as identified.
            identifiedHostIps.Add(hostIp);
            var host = await _hostService.GetAsync(hostIp, assessmentId);

            if (host == null)
            {
                host = new DTOs.HostDto()
                {
                    AssessmentId = assessmentId,
                    Ip = hostIp,
                    Name = hostName
                };

                // The host is read back by its new id and that copy is used from here on.
                host.Id = await _hostService.AddAsync(host);

                host = await _hostService.GetAsync(host.Id);

                importedHostIps.Add(hostIp);
            }
            else
            {
                // Any later alert for a host created earlier in this run also lands here, which is
                // why the final count subtracts importedHostIps.
                duplicateHostIps.Add(hostIp);
            }

            vuln.HostId = host.Id;

            // Counted before the filter, so identified equals filtered plus imported plus
            // duplicates skipped.
            importingResult.NumberOfIdentifiedVulnerabilities++;

            if (applySeverityFilter)
            {
                // Drops a vulnerability only when its severity matches one of these five names,
                // case-insensitively, and that name's flag is false; any other severity text
                // passes.
                if (
                    (string.Equals(vuln.Severity, "Informational", System.StringComparison.OrdinalIgnoreCase) && (includeInformationalSeverities == false))
                    ||
                    (string.Equals(vuln.Severity, "Low", System.StringComparison.OrdinalIgnoreCase) && (includeLowSeverities == false))
                    ||
                    (string.Equals(vuln.Severity, "Medium", System.StringComparison.OrdinalIgnoreCase) && (includeMediumSeverities == false))
                    ||
                    (string.Equals(vuln.Severity, "High", System.StringComparison.OrdinalIgnoreCase) && (includeHighSeverities == false))
                    ||
                    (string.Equals(vuln.Severity, "Critical", System.StringComparison.OrdinalIgnoreCase) && (includeCriticalSeverities == false))
                    )
                {
                    // The host is already created or found at this point, so filtering skips only
                    // the vulnerability.
                    importingResult.NumberOfFilteredVulnerabilities++;
                    return 0;
                }
            }

            // HasVulnerabilityAsync is queried even when duplicate filtering is off; with
            // filtering off every vulnerability that passes the filter is added.
            if ((await _hostService.HasVulnerabilityAsync(host.Id, vuln) == false) || (filterDuplicateVulnerabilities == false))
            {
                await _hostService.AddVulnerabilityAsync(host, vuln);
                importingResult.NumberOfImportedVulnerabilities++;
            }
            else
            {
                importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                // The detail line names the host and the plugin id, port, protocol and path of the
                // skipped vulnerability.
                importingResult.AddImportDetail(
                    $"Duplicate vulnerability not imported. Host: {host.Name} / {host.Ip}. Plugin id: {vuln.PluginId}, Port: {vuln.Port}, Protocol: {vuln.Protocol}, Path: {vuln.Path}");
            }
            return 0;
        }

        /// <summary>
        /// Writes one labelled line per non-empty field in a fixed order; for uri "/login" and
        /// method "GET" only, the text is "uri:/login" and "method:GET", each followed by a
        /// newline.
        /// </summary>
        private string GenerateInstanceText(string uri, string method, string param, string attack, string evidence, string otherinfo)
        {
            StringBuilder text = new StringBuilder();
            // Compared with string.Empty rather than IsNullOrEmpty; the caller always passes
            // non-null strings.
            if (uri != string.Empty)
            {
                text.AppendLine("uri:" + uri);
            }

            if (method != string.Empty)
            {
                text.AppendLine("method:" + method);
            }

            if (param != string.Empty)
            {
                text.AppendLine("param:" + param);
            }

            if (attack != string.Empty)
            {
                text.AppendLine("attack:" + attack);
            }

            if (evidence != string.Empty)
            {
                text.AppendLine("evidence:" + evidence);
            }

            if (otherinfo != string.Empty)
            {
                text.AppendLine("otherinfo:" + otherinfo);
            }

            // The whole block, labels and newlines included, is HTML-encoded before it is stored
            // as IssueDetail.
            return HtmlHelpers.HtmlEncode(text.ToString());
        }
    }
}
