/*
 * Counts hosts and vulnerabilities for one assessment, with the total and then the five
 * severities. IAssessmentService.GetStatisticsAsync returns it.
 */
namespace ServiceLayer.DTOs;

public class StatisticsDto
{
    public int NumberOfHosts { get; set; }
    public int NumberOfVulnerabilities { get; set; }
    public int NumberOfCriticalVulnerabilities { get; set; }
    public int NumberOfHighVulnerabilities { get; set; }
    public int NumberOfMediumVulnerabilities { get; set; }
    public int NumberOfLowVulnerabilities { get; set; }
    public int NumberOfInformationalVulnerabilities { get; set; }
}
