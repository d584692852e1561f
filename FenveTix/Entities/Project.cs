/*
 * A project owns its assessments, which are deleted along with it. It shares transforms with other
 * projects through a join table.
 */
namespace FenveTix.Entities
{
    public class Project
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public string Status { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public List<Assessment> Assessments { get; set; } = new List<Assessment>();
        public ICollection<Transform> Transforms { get; set; } = new List<Transform>();
    }
}
