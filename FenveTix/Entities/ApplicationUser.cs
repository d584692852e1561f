/*
 * Extends the Identity user with a one-to-one licence and two many-to-many favourite lists, one
 * for importers and one for exporters.
 */
using Microsoft.AspNetCore.Identity;

namespace FenveTix.Entities
{
    public class ApplicationUser : IdentityUser
    {
        public License License { get; set; }
        public ICollection<Importer> FavoriteImporters { get; set; } = new List<Importer>();
        public ICollection<Exporter> FavoriteExporters { get; set; } = new List<Exporter>();
    }
}
