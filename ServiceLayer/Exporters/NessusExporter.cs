/*
 * Builds a Nessus-style XML report from host and vulnerability DTOs and returns it as bytes.
 * ExportAsync creates one NessusClientData_v2 root holding a single Report element, then asks
 * CreateNessusHostAndVulnerabilityXElement for one ReportHost per host. That method writes six
 * HostProperties tags and attaches a ReportItem, built by CreateNessusVulnXml, for each
 * vulnerability whose HostId matches the host's Id. getXElement is the shared helper that turns a
 * name and a possibly null string into a child element.
 */
using Microsoft.Extensions.Logging;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using System.Text;
using System.Xml.Linq;

namespace ServiceLayer.Exporters
{
    public class NessusExporter : INessusExporter
    {
        private readonly ILogger<NessusExporter> _logger;

        public NessusExporter(ILogger<NessusExporter> logger)
        {
            _logger = logger;
        }

        public string Name => ExporterHelpers.Nessus;

        public async Task<byte[]> ExportAsync(string delimiter, List<HostDto> hosts, List<VulnerabilityDto> vulnerabilities)
        {
            XElement root = new XElement("NessusClientData_v2");

            var report = new XElement("Report");
            // The report name is stamped with local time from DateTime.Now in yyyy-MM-dd HH:mm:ss
            // form, so two exports of the same data produce different bytes.
            var reportAttribute = new XAttribute("name", "MeldeVex report " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            report.Add(reportAttribute);

            // Hosts are written in list order. Vulnerabilities are matched to hosts afterwards, so
            // one whose HostId matches no host in the list is left out of the output entirely.
            foreach (var host in hosts)
            {
                report.Add(CreateNessusHostAndVulnerabilityXElement(host, vulnerabilities));
            }

            root.Add(report);

            // root.ToString() yields indented XML with no declaration, so the declaration is
            // prepended by hand; it names no encoding.
            var xDocString = "<?xml version=\"1.0\" ?>" + Environment.NewLine + root.ToString();

            // The bytes come from Encoding.Default, so their encoding follows the runtime default
            // rather than anything stated in the XML declaration.
            return Encoding.Default.GetBytes(xDocString);
        }

        private XElement CreateNessusHostAndVulnerabilityXElement(HostDto hostDto, List<VulnerabilityDto> vulnerabilities)
        {
            var reportHost = new XElement("ReportHost");
            // XAttribute rejects a null value by throwing, so unlike the tags below, a host with a
            // null Name stops the whole export.
            var reportHostAttribute = new XAttribute("name", hostDto.Name);
            reportHost.Add(reportHostAttribute);

            var hostpropertiesEl = new XElement("HostProperties");

            // The six tags are always written in this fixed order: type, operating-system,
            // netbios-name, host-ip, mac-address, host-fqdn. Null properties become empty tags
            // rather than being omitted, so every host carries all six.
            var tagEl = new XElement("tag");
            var tagElAttribute = new XAttribute("name", "type");
            tagEl.Add(tagElAttribute);
            tagEl.Value = hostDto.SystemType ?? string.Empty;
            hostpropertiesEl.Add(tagEl);
            tagEl = new XElement("tag");
            tagElAttribute = new XAttribute("name", "operating-system");
            tagEl.Add(tagElAttribute);
            tagEl.Value = hostDto.OperatingSystem ?? string.Empty;
            hostpropertiesEl.Add(tagEl);
            tagEl = new XElement("tag");
            tagElAttribute = new XAttribute("name", "netbios-name");
            tagEl.Add(tagElAttribute);
            tagEl.Value = hostDto.NetbiosName ?? string.Empty;
            hostpropertiesEl.Add(tagEl);
            tagEl = new XElement("tag");
            tagElAttribute = new XAttribute("name", "host-ip");
            tagEl.Add(tagElAttribute);
            tagEl.Value = hostDto.Ip ?? string.Empty;
            hostpropertiesEl.Add(tagEl);
            tagEl = new XElement("tag");
            tagElAttribute = new XAttribute("name", "mac-address");
            tagEl.Add(tagElAttribute);
            tagEl.Value = hostDto.MacAddress ?? string.Empty;
            hostpropertiesEl.Add(tagEl);
            tagEl = new XElement("tag");
            tagElAttribute = new XAttribute("name", "host-fqdn");
            tagEl.Add(tagElAttribute);
            tagEl.Value = hostDto.Fqdn ?? string.Empty;
            hostpropertiesEl.Add(tagEl);

            reportHost.Add(hostpropertiesEl);

            //Add all vulnerabilities:
            foreach (var vuln in vulnerabilities.Where(x => x.HostId == hostDto.Id))
            {
                // This scans the full vulnerability list once per host and keeps list order among
                // the matches, so n hosts and m vulnerabilities cost n×m comparisons.
                reportHost.Add(CreateNessusVulnXml(vuln));
            }

            return reportHost;
        }

        private static XElement CreateNessusVulnXml(VulnerabilityDto vuln)
        {
            var reportElement = new XElement("ReportItem");

            // Attributes come before child elements. The string-valued ones fall back to an empty
            // string because XAttribute throws on a null value; Port and SeverityNumber are passed
            // as objects and formatted by XAttribute itself.
            var reportPortAttribute = new XAttribute("port", vuln.Port);
            reportElement.Add(reportPortAttribute);
            reportPortAttribute = new XAttribute("svc_name", vuln.ServiceName ?? string.Empty);
            reportElement.Add(reportPortAttribute);
            reportPortAttribute = new XAttribute("protocol", vuln.Protocol ?? string.Empty);
            reportElement.Add(reportPortAttribute);
            reportPortAttribute = new XAttribute("severity", vuln.SeverityNumber);
            reportElement.Add(reportPortAttribute);
            reportPortAttribute = new XAttribute("pluginID", vuln.PluginId ?? string.Empty);
            reportElement.Add(reportPortAttribute);
            reportPortAttribute = new XAttribute("pluginName", vuln.PluginName ?? string.Empty);
            reportElement.Add(reportPortAttribute);
            reportPortAttribute = new XAttribute("pluginFamily", vuln.PluginFamily ?? string.Empty);
            reportElement.Add(reportPortAttribute);
            reportElement.Add(getXElement("vuln_publication_date", vuln.VulnerabilityPublicationDate));
            reportElement.Add(getXElement("solution", vuln.Solution));
            reportElement.Add(getXElement("description", vuln.Description));
            reportElement.Add(getXElement("risk_factor", vuln.RiskFactor));
            reportElement.Add(getXElement("plugin_publication_date", vuln.PluginPublicationDate));
            reportElement.Add(getXElement("cvss_vector", vuln.Cvss2Vector));
            reportElement.Add(getXElement("cvss_temporal_vector", vuln.Cvss2TemporalVector));
            reportElement.Add(getXElement("cvss3_vector", vuln.Cvss3Vector));
            reportElement.Add(getXElement("cvss3_temporal_vector", vuln.Cvss3TemporalVector));
            reportElement.Add(getXElement("synopsis", vuln.Synopsis));
            reportElement.Add(getXElement("plugin_type", vuln.PluginType));
            reportElement.Add(getXElement("patch_publication_date", vuln.PatchPublicationDate));
            reportElement.Add(getXElement("plugin_modification_date", vuln.PluginModificationDate));
            reportElement.Add(getXElement("stig_severity", vuln.StigSeverity));
            // Scores go through plain ToString(), which for numeric types formats with the current
            // culture. For example, 7.5 can come out as "7,5" where the comma is the decimal
            // separator, unlike the XAttribute-formatted numbers above.
            reportElement.Add(getXElement("vpr_score", vuln.VprScore.ToString()));
            reportElement.Add(getXElement("cvss_base_score", vuln.Cvss2BaseScore.ToString()));
            reportElement.Add(getXElement("cvss3_base_score", vuln.Cvss3BaseScore.ToString()));
            reportElement.Add(getXElement("cvss_temporal_score", vuln.Cvss2TemporalScore.ToString()));
            reportElement.Add(getXElement("cvss3_temporal_score", vuln.Cvss3TemporalScore.ToString()));
            // Multi-valued fields are stored as one string joined with Environment.NewLine. Each
            // piece becomes its own repeated element, so "X" + NewLine + "Y" yields two cve
            // elements. An empty or null field yields none.
            if (!string.IsNullOrEmpty(vuln.CveNumbers))
            {
                foreach (var cveItem in vuln.CveNumbers.Split(Environment.NewLine))
                {
                    reportElement.Add(getXElement("cve", cveItem));
                }
            }

            if (!string.IsNullOrEmpty(vuln.OsvdbNumbers))
            {
                foreach (var osvdbItem in vuln.OsvdbNumbers.Split(Environment.NewLine))
                {
                    reportElement.Add(getXElement("osvdb", osvdbItem));
                }
            }

            if (!string.IsNullOrEmpty(vuln.BidNumbers))
            {
                foreach (var bidItem in vuln.BidNumbers.Split(Environment.NewLine))
                {
                    reportElement.Add(getXElement("bid", bidItem));
                }
            }

            // The remaining fields follow in fixed order. Each is emitted even when its value is
            // null, as an empty element, so every ReportItem has the same set of children apart
            // from the repeated cve, osvdb and bid entries.
            reportElement.Add(getXElement("plugin_version", vuln.PluginVersion));
            reportElement.Add(getXElement("exploit_available", vuln.ExploitAvailable));
            reportElement.Add(getXElement("exploited_by_nessus", vuln.ExploitedByNessus));
            reportElement.Add(getXElement("exploit_framework_metasploit", vuln.ExploitFrameworkMetasploit));
            reportElement.Add(getXElement("exploitability_ease", vuln.ExploitabilityEase));
            reportElement.Add(getXElement("plugin_output", vuln.PluginOutput));
            reportElement.Add(getXElement("see_also", vuln.MoreInformation));
            reportElement.Add(getXElement("exploit_framework_canvas", vuln.ExploitFrameworkCanvas));
            reportElement.Add(getXElement("canvas_package", vuln.CanvasPackage));
            reportElement.Add(getXElement("metasploit_name", vuln.MetasploitName));
            reportElement.Add(getXElement("compliance-info", vuln.ComplianceInfo));
            reportElement.Add(getXElement("compliance-result", vuln.ComplianceResult));
            reportElement.Add(getXElement("compliance-actual-value", vuln.ComplianceActualValue));
            reportElement.Add(getXElement("compliance-audit-file", vuln.ComplianceAuditFile));
            reportElement.Add(getXElement("compliance-policy-value", vuln.CompliancePolicyValue));
            reportElement.Add(getXElement("compliance-check-name", vuln.ComplianceCheckName));
            reportElement.Add(getXElement("compliance-solution", vuln.ComplianceSolution));
            reportElement.Add(getXElement("compliance-reference", vuln.ComplianceReference));
            reportElement.Add(getXElement("compliance-see-also", vuln.ComplianceMoreInformation));

            return reportElement;
        }

        /// <summary>
        /// Null is turned into an empty string so that the element is always present, just empty.
        /// Setting Value stores the text as a text node, so XElement escapes any markup characters
        /// in it when serialized.
        /// </summary>
        private static XElement getXElement(string name, string value)
        {
            return new XElement(name)
            {
                Value = value ?? string.Empty
            };
        }
    }
}
