/*
 * Describes a report template, its files and options, the per-severity colours and names it
 * applies, and the users who marked it as a favourite.
 */
namespace FenveTix.Entities
{
    public class Template
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public string ImageName { get; set; }
        public string TemplateFileName { get; set; }
        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        /// <summary>
        /// One value on the template row, shared by all users, and separate from the per-user
        /// favourites held in MadeFavoriteByUsers.
        /// </summary>
        public bool IsFavorite { get; set; }
        public bool OptionInsertNewLineAfterMulticellBasedTable { get; set; }

        // Colours and names that a report gives the severity cells of its tables.
        public bool ChangeSeverityColors { get; set; }
        /// <summary>
        /// Each of the five levels has the same three strings. All of them are nullable text, so a
        /// level can be left without a colour or name.
        /// </summary>
        public string CriticalSeverityBackgroundColor { get; set; }
        public string CriticalSeverityTextColor { get; set; }
        public string CriticalSeverityName { get; set; }
        public string HighSeverityBackgroundColor { get; set; }
        public string HighSeverityTextColor { get; set; }
        public string HighSeverityName { get; set; }
        public string MediumSeverityBackgroundColor { get; set; }
        public string MediumSeverityTextColor { get; set; }
        public string MediumSeverityName { get; set; }
        public string LowSeverityBackgroundColor { get; set; }
        public string LowSeverityTextColor { get; set; }
        public string LowSeverityName { get; set; }
        public string InformationalSeverityBackgroundColor { get; set; }
        public string InformationalSeverityTextColor { get; set; }
        public string InformationalSeverityName { get; set; }

        /// <summary>
        /// Mapped in DataContext with no navigation back from ApplicationUser. The rows linking it
        /// go away when either the user or the template is deleted.
        /// </summary>
        public ICollection<ApplicationUser> MadeFavoriteByUsers { get; set; } = new List<ApplicationUser>();
    }
}
