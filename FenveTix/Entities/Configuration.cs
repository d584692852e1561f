namespace FenveTix.Entities
{
    /// <summary>
    /// One named setting; ConfigurationHelpers holds the names.
    /// </summary>
    public class Configuration
    {
        public int Id { get; set; }
        public string ConfigName { get; set; }
        public string ConfigValue { get; set; }
        public string ConfigOther { get; set; }
        public DateTime ConfigDate { get; set; }
    }
}
