/*
 * Holds one assessment with its dates and text fields. It belongs to exactly one project through
 * ProjectId and owns its hosts.
 */
namespace FenveTix.Entities
{
    public class Assessment
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Customer { get; set; }
        public string Scope { get; set; }
        public string Limitations { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public string Status { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Holds an id only. The schema gives it no foreign key, so the database does not check it
        /// against Assessments.
        /// </summary>
        public int? PreviousAssessmentId { get; set; }
        public int ProjectId { get; set; }
        public Project Project { get; set; }
        public List<Host> Hosts { get; set; } = new List<Host>();
    }
}
