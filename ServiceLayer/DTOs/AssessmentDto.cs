/*
 * Holds an assessment's details, date range and vulnerability counts for passing between layers,
 * with Name the only property marked required. Each DateTime has a paired read-only string
 * property that formats it with ToShortDateString, so the text follows the current culture.
 */
using System.ComponentModel.DataAnnotations;

namespace ServiceLayer.DTOs;

public class AssessmentDto
{
    /// <summary>
    /// Updated is not set here, so it stays DateTime.MinValue until assigned, and UpdatedDate then
    /// shows that minimum date.
    /// </summary>
    public AssessmentDto()
    {
        //The default value for the creation date is the current date
        Created = DateTime.Today;
        // Start date and end date also default to current date
        StartDate = DateTime.Today;
        EndDate = DateTime.Today;
    }

    public int Id { get; set; }
    [Required] public string Name { get; set; }
    public string Customer { get; set; }
    public string Scope { get; set; }
    public string Limitations { get; set; }
    public string Description { get; set; }

    public string Notes { get; set; }

    public string Status { get; set; }

    public DateTime Created { get; set; }

    //Created date in readable form
    public string CreatedDate
    {
        get { return Created.ToShortDateString(); }
    }

    [Display(Name = "Last updated")] public DateTime Updated { get; set; }

    public string UpdatedDate
    {
        get { return Updated.ToShortDateString(); }
    }

    [Display(Name = "Start date")] public DateTime StartDate { get; set; }

    public string StartDateString
    {
        get { return StartDate.ToShortDateString(); }
    }

    [Display(Name = "End date")] public DateTime EndDate { get; set; }

    public string EndDateString
    {
        get { return EndDate.ToShortDateString(); }
    }

    public int ProjectId { get; set; }
    /// <summary>
    /// Nullable, unlike ProjectId, so it can hold no value at all instead of an id.
    /// </summary>
    public int? PreviousAssessmentId { get; set; }

    /// <summary>
    /// These are plain settable values, and nothing in this class keeps the total in line with the
    /// per-severity counts.
    /// </summary>
    public int NumberOfHosts { get; set; }
    public int NumberOfVulnerabilities { get; set; }
    public int NumberOfCriticalVulnerabilities { get; set; }
    public int NumberOfHighVulnerabilities { get; set; }
    public int NumberOfMediumVulnerabilities { get; set; }
    public int NumberOfLowVulnerabilities { get; set; }
}
