using CsvHelper.Configuration.Attributes;
using ServiceLayer.DTOs;

namespace ServiceLayer.Helpers;

/// <summary>
/// One row of a CrowdStrike Falcon Spotlight vulnerability export (CSV): a CVE found on a host.
/// </summary>
public class CrowdstrikeHelper
{
	[Name("Hostname")] public string Hostname { get; set; }
	[Name("Local IP")] public string LocalIp { get; set; }
	[Name("OS Version")] public string OsVersion { get; set; }
	[Name("CVE ID")] public string CveId { get; set; }
	[Name("CVE Description")] public string CveDescription { get; set; }
	[Name("Severity")] public string Severity { get; set; }
	[Name("CVSS Base Score")] public string CvssBaseScore { get; set; }
	[Name("Product")] public string Product { get; set; }
	[Name("Remediation")] public string Remediation { get; set; }
	[Name("Status")] public string Status { get; set; }

	/// <summary>
	/// The CVE becomes the finding's plugin; a severity Spotlight gives as NONE or UNKNOWN, or not
	/// at all, counts as informational.
	/// </summary>
	public HostVulnerabilityDto ConvertToHostVulnerabilityDto()
	{
		var hostVulnerability = new HostVulnerabilityDto
		{
			HostName = Hostname,
			Ip = LocalIp,
			OperatingSystem = OsVersion,
			PluginId = CveId,
			PluginName = CveId + (string.IsNullOrEmpty(Product) ? "" : " in " + Product),
			CveNumbers = CveId,
			Description = CveDescription,
			Solution = Remediation,
			Notes = Status
		};
		if (decimal.TryParse(CvssBaseScore, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var score))
		{
			hostVulnerability.Cvss3BaseScore = score;
		}
		hostVulnerability.SetSeverityNumber(Enum.TryParse<FenveTix.Helpers.EnumCollection.Severity>(Severity, true, out var severity)
			? severity.ToString()
			: FenveTix.Helpers.EnumCollection.Severity.Informational.ToString());
		return hostVulnerability;
	}
}
