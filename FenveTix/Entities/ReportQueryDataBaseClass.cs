namespace FenveTix.Entities
{
    /// <summary>
    /// One finding flattened with its host: the columns that report template queries, the SQLite
    /// lab and the SQLite export read.
    /// </summary>
    public abstract class ReportQueryDataBaseClass : VulnerabilityBaseClass
    {
        public int Id { get; set; }
        public int HostId { get; set; }
        public Host Host { get; set; }
        public string HostName { get; set; }
        public string Ip { get; set; }
        public long IpSortValue { get; set; }
        public string Fqdn { get; set; }
        public string NetbiosName { get; set; }
        public string OperatingSystem { get; set; }
        public string SystemType { get; set; }
        public string MacAddress { get; set; }
        public string HostDescription { get; set; }
        public string HostNotes { get; set; }
        public string HostTags { get; set; }
    }

    public class ReportQueryData : ReportQueryDataBaseClass
    {
    }

    public class ReportQueryDataFullTable : ReportQueryDataBaseClass
    {
    }
}
