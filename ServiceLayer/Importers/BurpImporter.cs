/*
 * Loads an XML scan report, strips its namespaces and turns every issue element into a
 * Vulnerability attached to a host of the given assessment, keeping running counters in an
 * ImportingResult. For each issue the fields are read with empty-text and port-0 defaults, the
 * host is found or created through the host service keyed by IP, severity is mapped and optionally
 * filtered, and duplicates are optionally skipped before storing. Host counts come from three IP
 * lists at the end, or in the catch when any step throws, so one failing issue stops the whole run
 * but partial counts are still reported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using FenveTix.Entities;
using FenveTix.Helpers.EnumCollection;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using DocumentFormat.OpenXml.Bibliography;
using HtmlAgilityPack;
using System.Text.Unicode;
using Microsoft.Extensions.Logging;
using FenveTix.Helpers;
using System.Net;
using ServiceLayer.DTOs;

namespace ServiceLayer.Importers
{
    public class BurpImporter : IImporter
    {
        
        /// <summary>
        /// Host service used for every host lookup, host creation, duplicate check and
        /// vulnerability insert; it is the only store this importer writes to.
        /// </summary>
        private IHostService _hostService;
        private readonly ILogger<BurpImporter> _logger;

        public BurpImporter(IHostService hostService, ILogger<BurpImporter> logger)
        {
            _hostService = hostService;
            _logger = logger;
        }

        /// <summary>
        /// The same value is stamped on each imported vulnerability as its ScanTool.
        /// </summary>
        public string Name => ImporterHelpers.Burp;

        public async Task<ImportingResult> ImportAsync(string targetFile, int assessmentId, bool calculateSeverityBasedOnCvssV3, bool filterDuplicateVulnerabilities, bool applySeverityFilter, bool includeInformationalSeverities, bool includeLowSeverities, bool includeMediumSeverities, bool includeHighSeverities, bool includeCriticalSeverities)
        {
            // Timing covers the whole run, but TotalExecutionTime is only set on the success path;
            // the catch returns before it is assigned.
            Stopwatch stopwatchTotalExecutionTime = new Stopwatch();
            stopwatchTotalExecutionTime.Start();

            // Into this one you are going to collect all the meta information about importation.
            ImportingResult importingResult = new ImportingResult();
            // IPs of hosts created during this run; used to tell new hosts apart from hosts that
            // already existed in the assessment.
            List<string> importedHostIps = new List<string>();
            // IP of the host used by every processed issue, one entry per issue, so Distinct is
            // applied when counting.
            List<string> identifiedHostIps = new List<string>();
            // IPs of hosts that already existed before this run, added once per issue that hits
            // them, so duplicates are removed when counting.
            List<string> duplicateHostIps = new List<string>();
            
            try
            {
            
                _logger.LogDebug($"Running importer {Name}. Importing file {targetFile}.");
                XDocument burpResults;
                // The reader is disposed right after loading, so the whole report is held in
                // memory as an XDocument from here on.
                using (XmlReader reader = XmlReader.Create(targetFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }))
                {
                    burpResults = XDocument.Load(reader);
                }
                // Must run before the queries below: they look up unqualified names such as
                // "issue" and "host", which would not match elements in a namespace.
                RemoveNamespaces(burpResults);

                // Descendants finds issue elements at any depth; ToList fixes the set before the
                // loop starts writing to the store.
                List<XElement> issues = burpResults.Descendants("issue").Select(issue => issue).ToList();

                foreach (var e in issues)
                {

                    // Before adding each vulnerability increase the identification counter.
                    importingResult.NumberOfIdentifiedVulnerabilities++;

                    //Variables
                    string serialNumber = string.Empty;
                    string type = string.Empty;
                    string name = string.Empty;
                    string targetUrl = string.Empty;
                    string targetIp = string.Empty;
                    string path = string.Empty;
                    string location = string.Empty;
                    string severity = string.Empty;
                    string confidence = string.Empty;
                    string issueBackground = string.Empty;
                    string remediationBackground = string.Empty;
                    string references = string.Empty;
                    string issueDetail = string.Empty;
                    string remediationDetail = string.Empty;
                    string requestBase = string.Empty;
                    string responseBase = string.Empty;
                    string vulnerabilityClassifications = string.Empty;
                    // Stays 0 when the host text is missing or is not an absolute URI.
                    int port = 0;



                    //VALUES
                    if(e.Element("serialNumber") != null)
                    {
                        serialNumber = e.Element("serialNumber").Value;
                    }
                    if (e.Element("type") != null)
                    {
                        type = e.Element("type").Value;
                    }
                    if (e.Element("name") != null)
                    {
                        name = e.Element("name").Value;
                    }
                    if (e.Element("host") != null)
                    {
                        targetUrl = e.Element("host").Value;
                        Uri validatedUri;
                        if (Uri.TryCreate(targetUrl, UriKind.Absolute, out validatedUri))
                        {
                            targetUrl = validatedUri.Scheme + "://" + validatedUri.Host;
                            port = validatedUri.Port;
                        }
                        // When the ip attribute is absent targetIp stays empty, and all such
                        // issues share one host whose IP is empty.
                        if (e.Element("host").Attribute("ip") != null)
                        {
                            targetIp = e.Element("host").Attribute("ip").Value;
                        }
                        
                    }
                    if (e.Element("path") != null)
                    {
                        path = WebUtility.UrlDecode(e.Element("path").Value);
                    }
                    if (e.Element("location") != null)
                    {
                        location = WebUtility.UrlDecode(e.Element("location").Value);
                    }
                    if (e.Element("severity") != null)
                    {
                        severity = e.Element("severity").Value;
                    }
                    if (e.Element("confidence") != null)
                    {
                        confidence = e.Element("confidence").Value;
                    }
                    if (e.Element("issueBackground") != null)
                    {
                        issueBackground = HtmlToTextHelpers.ConvertHtml(e.Element("issueBackground").Value);
                    }
                    if (e.Element("remediationBackground") != null)
                    {
                        remediationBackground = HtmlToTextHelpers.ConvertHtml(e.Element("remediationBackground").Value);
                    }
                    if (e.Element("references") != null)
                    {
                        references = e.Element("references").Value;
                    }
                    if (e.Element("issueDetail") != null)
                    {
                        issueDetail = HtmlToTextHelpers.ConvertHtml(e.Element("issueDetail").Value);
                    }
                    if (e.Element("remediationDetail") != null)
                    {
                        remediationDetail = HtmlToTextHelpers.ConvertHtml(e.Element("remediationDetail").Value);
                    }
                    if (e.Element("requestresponse") != null && e.Element("requestresponse").Element("request") != null )
                    {
                        // The request is base64-decoded and then URL-decoded; the response below
                        // is only base64-decoded.
                        requestBase = WebUtility.UrlDecode(convertFromBase64(e.Element("requestresponse").Element("request")));
                    }
                    if (e.Element("requestresponse") != null && e.Element("requestresponse").Element("response") != null )
                    {
                        responseBase = convertFromBase64(e.Element("requestresponse").Element("response"));
                    }
                    if (e.Element("vulnerabilityClassifications") != null)
                    {
                        vulnerabilityClassifications = HtmlToTextHelpers.ConvertHtml(e.Element("vulnerabilityClassifications").Value);
                        vulnerabilityClassifications = vulnerabilityClassifications.Trim();
                    }


                    // To this decide where to save this vulnerability, each importer has its own way of identifying hosts. 
                    HostDto host = new HostDto();

                    // If there is no host with the same is as the targets host, we going to create a new one.
                    if (!await _hostService.ExistsAsync(targetIp, assessmentId))
                    {
                        host = new HostDto();
                        host.Ip = targetIp;
                        host.Name = targetUrl;
                        host.AssessmentId = assessmentId;
                        // After adding, the host is read back by IP so the DTO used below reflects
                        // what the store holds, including its Id.
                        host.Id = await _hostService.AddAsync(host);
                        host = await _hostService.GetAsync(host.Ip, assessmentId);
                        importedHostIps.Add(host.Ip);
                        identifiedHostIps.Add(host.Ip);
                    }
                    else
                    {
                        host = await _hostService.GetAsync(targetIp, assessmentId);
                        identifiedHostIps.Add(host.Ip);
                        // A host created earlier in this run is found by ExistsAsync on later
                        // issues; this check keeps it out of the duplicate list.
                        if (!importedHostIps.Contains(targetIp))
                        {
                            duplicateHostIps.Add(host.Ip);
                        }
                        
                    }



                    // Create the Vulnerability object.
                    Vulnerability vulnerability = new Vulnerability();
                    vulnerability.ScanTool = ImporterHelpers.Burp;
                    vulnerability.HostId = host.Id;
                    vulnerability.Port = port;
                    // Matching is by substring in this order, so "Information" maps to
                    // Informational and "High" to High; text matching none leaves SetSeverity
                    // uncalled.
                    if (severity.Contains("information", StringComparison.OrdinalIgnoreCase)) { vulnerability.SetSeverity((int)Severity.Informational); }
                    else if (severity.Contains("low", StringComparison.OrdinalIgnoreCase)) { vulnerability.SetSeverity((int)Severity.Low); }
                    else if (severity.Contains("medium", StringComparison.OrdinalIgnoreCase)) { vulnerability.SetSeverity((int)Severity.Medium); }
                    else if (severity.Contains("high", StringComparison.OrdinalIgnoreCase)) { vulnerability.SetSeverity((int)Severity.High); }
                    else if (severity.Contains("critical", StringComparison.OrdinalIgnoreCase)) { vulnerability.SetSeverity((int)Severity.Critical); }

                    // The host was already found or created above, so a host is counted as
                    // identified or imported even when all of its issues are filtered out here.
                    if (applySeverityFilter == true)
                    {
                        // Comparison is against the enum member names, ignoring case; a severity
                        // equal to none of them is never filtered.
                        if (string.Equals(vulnerability.Severity, Severity.Informational.ToString(), StringComparison.OrdinalIgnoreCase) && (includeInformationalSeverities == false))
                        {
                            importingResult.NumberOfFilteredVulnerabilities++;
                            continue;
                        }
                        else if (string.Equals(vulnerability.Severity, Severity.Low.ToString(), StringComparison.OrdinalIgnoreCase) && (includeLowSeverities == false))
                        {
                            importingResult.NumberOfFilteredVulnerabilities++;
                            continue;
                        }
                        else if (string.Equals(vulnerability.Severity, Severity.Medium.ToString(), StringComparison.OrdinalIgnoreCase) && (includeMediumSeverities == false))
                        {
                            importingResult.NumberOfFilteredVulnerabilities++;
                            continue;
                        }
                        else if (string.Equals(vulnerability.Severity, Severity.High.ToString(), StringComparison.OrdinalIgnoreCase) && (includeHighSeverities == false))
                        {
                            importingResult.NumberOfFilteredVulnerabilities++;
                            continue;
                        }
                        else if (string.Equals(vulnerability.Severity, Severity.Critical.ToString(), StringComparison.OrdinalIgnoreCase) && (includeCriticalSeverities == false))
                        {
                            importingResult.NumberOfFilteredVulnerabilities++;
                            continue;
                        }
                    }

                    vulnerability.IssueBackground = issueBackground;
                    vulnerability.IssueDetail = issueDetail;
                    // Request and response are HTML-encoded first, then passed through
                    // SanitizeWord, in that order.
                    vulnerability.Response = XmlStringSanitizerHelpers.SanitizeWord(HtmlHelpers.HtmlEncode(responseBase));
                    vulnerability.Request = XmlStringSanitizerHelpers.SanitizeWord(HtmlHelpers.HtmlEncode(requestBase));
                    vulnerability.RemediationBackground = remediationBackground;
                    vulnerability.RemediationDetail = remediationDetail;
                    vulnerability.MoreInformation = references;
                    vulnerability.Location = location;
                    vulnerability.Path = path;
                    vulnerability.PluginId  = type;
                    vulnerability.PluginName = name;
                    // Solution and RemediationBackground receive the same text.
                    vulnerability.Solution = remediationBackground;
                    vulnerability.Confidence = confidence;
                    vulnerability.SerialNumber = serialNumber;
                    // The type text also serves as PluginId; an empty or non-numeric type makes
                    // Convert.ToInt32 throw, which ends the whole import through the catch below.
                    vulnerability.IssueType = Convert.ToInt32(type);
                    vulnerability.IssueName = name;
                    vulnerability.VulnerabilityClassifications = vulnerabilityClassifications;

                    // Before inserting the vulnerability see if it doesnt already exists.
                    if (await _hostService.HasVulnerabilityAsync(host.Id, vulnerability) && filterDuplicateVulnerabilities)
                    {
                        importingResult.NumberOfDuplicateVulnerabilitiesNotImported++;
                        importingResult.AddImportDetail($"Duplicate vulnerability not imported. Host: {host.Name} / {host.Ip}. Plugin id: {vulnerability.PluginId}, Port: {vulnerability.Port}, Protocol: {vulnerability.Protocol}, Path: {vulnerability.Path}");
                        continue;
                    }
                    else
                    {
                        await _hostService.AddVulnerabilityAsync(host, vulnerability);
                        // After adding each vulnerability increase the import counter.
                        importingResult.NumberOfImportedVulnerabilities++;
                    }

                }

                // Example: issues on new host B, B and existing host A, A give identified [B, B,
                // A, A] = 2, imported [B] = 1 and duplicate [A, A] = 1.
                importingResult.NumberOfIdentifiedHosts = identifiedHostIps.Distinct().Count();
                importingResult.NumberOfImportedHosts = importedHostIps.Distinct().Count();
                // Except drops any IP that was also imported in this run before counting distinct
                // ones.
                importingResult.NumberOfDuplicateHostsNotImported = duplicateHostIps.Except(importedHostIps).Distinct().Count();

            }
            catch (Exception e)
            {
                // Nothing here removes hosts or vulnerabilities stored before the failure; the
                // counters reflect the issues processed up to that point.
                _logger.LogError(e, $"Error while importing file {targetFile}.");
                importingResult.ActionSuccessful = false;
                importingResult.ErrorMessage = e.Message;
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
        /// Removes every xmlns declaration, then renames each element to its local name so that
        /// later name lookups work no matter which prefix or default namespace the report used.
        /// </summary>
        private static void RemoveNamespaces(XDocument document)
        {
            var elements = document.Descendants();
            // Remove on the sequence collects the matching attributes before deleting them, so the
            // tree is not changed while it is being walked.
            elements.Attributes()
                .Where(a => a.IsNamespaceDeclaration)
                .Remove();

            foreach (var element in elements)
            {
                // Strip the for any alias, which can vary.
                element.Name = element.Name.LocalName;
            }
        }

        /// <summary>
        /// A request or response is base64 encoded when its base64 attribute says so; one exported
        /// with base64="false" is plain text and is kept as it is.
        /// </summary>
        private static string convertFromBase64(XElement element)
        {
            if ((string)element.Attribute("base64") == "false")
            {
                return element.Value;
            }
            // Any attribute value other than exactly "false", including a missing attribute, leads
            // to base64 decoding; invalid base64 throws FormatException, which aborts the import,
            // and the decoded bytes are read as UTF-8.
            byte[] data = Convert.FromBase64String(element.Value);
            return Encoding.UTF8.GetString(data);
        }

        
    }
}
