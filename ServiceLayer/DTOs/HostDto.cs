/*
 * Describes one host of an assessment: its identity and network details, its scan start and end,
 * and its vulnerability counts.
 */
namespace ServiceLayer.DTOs;

public class HostDto
{
    public int Id { get; set; }
    public int AssessmentId { get; set; }
    public string Name { get; set; }
    public string Ip { get; set; }
    /// <summary>
    /// A long kept next to the Ip text.
    /// </summary>
    public long IpSortValue { get; set; }
    public string Description { get; set; }
    public string Notes { get; set; }
    public string OperatingSystem { get; set; }
    public string Fqdn { get; set; }
    public string NetbiosName { get; set; }
    public string MacAddress { get; set; }
    public string SystemType { get; set; }
    public string Tags { get; set; }
    /// <summary>
    /// The scan start and end are held as plain strings, not DateTime values.
    /// </summary>
    public string HostScanStart { get; set; }
    public string HostScanEnd { get; set; }

    /// <summary>
    /// The total count comes first, followed by one count for each of the five severities.
    /// </summary>
    public int NumberOfVulnerabilities { get; set; }
    public int NumberOfCriticalVulnerabilities { get; set; }
    public int NumberOfHighVulnerabilities { get; set; }
    public int NumberOfMediumVulnerabilities { get; set; }
    public int NumberOfLowVulnerabilities { get; set; }
    public int NumberOfInformationalVulnerabilities { get; set; }
}
