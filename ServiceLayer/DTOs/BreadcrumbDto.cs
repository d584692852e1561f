namespace ServiceLayer.DTOs;

/// <summary>
/// The trail from a project down to a finding that the pages show above their content.
/// </summary>
public class BreadcrumbDto
{
    public int ProjectId { get; set; }
    public string ProjectName { get; set; }
    public int AssessmentId { get; set; }
    public string AssessmentName { get; set; }
    public int HostId { get; set; }
    public string HostName { get; set; }
    public int VulnerabilityId { get; set; }
    public string VulnerabilityName { get; set; }
}
