namespace FenveTix.Helpers.EnumCollection
{
    /// <summary>
    /// The number is a finding's SeverityNumber, the name its Severity.
    /// </summary>
    public enum Severity
    {
        Informational = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        Critical = 4
    }

    /// <summary>
    /// Tags stored, by name, in the comma-separated Tags of hosts and findings.
    /// </summary>
    public enum Tag
    {
        open,
        confirmed,
        reviewed,
        closed,
        New,
        Decommissioned,
        Fixed
    }
}
