/*
 * Describes an exporter, keyed by a Guid, and the users who marked it as a favourite through a
 * many-to-many join table.
 */
namespace FenveTix.Entities
{
    public class Exporter
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public string HelpText { get; set; }
        public ICollection<ApplicationUser> MadeFavoriteByUsers { get; set; } = new List<ApplicationUser>();
    }
}
