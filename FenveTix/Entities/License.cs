namespace FenveTix.Entities
{
    /// <summary>
    /// A user's registered licence: the file in the licence folder that LicenseService verifies.
    /// </summary>
    public class License
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public string ApplicationUserId { get; set; }
        public ApplicationUser ApplicationUser { get; set; }
    }

    /// <summary>
    /// A removed licence may not be registered again until QuarantinedEndDate.
    /// </summary>
    public class QuarantinedLicense
    {
        public int Id { get; set; }
        public string ExpiryDateTimeString { get; set; }
        public DateTime QuarantinedStartDate { get; set; }
        public DateTime QuarantinedEndDate { get; set; }
    }
}
