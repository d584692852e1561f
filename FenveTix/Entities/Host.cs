/*
 * Holds one scanned host of an assessment with its vulnerabilities, and derives a numeric sort key
 * from its IP text.
 */
using System.Net;
using System.Net.Sockets;

namespace FenveTix.Entities
{
    public class Host
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Ip { get; set; }

        /// <summary>
        /// The host list sorts on this value, so that 10.0.0.9 comes before 10.0.0.10. It follows
        /// Ip: an IPv4 address gives its 32-bit number, anything else 0.
        /// </summary>
        public long IpSortValue
        {
            get
            {
                return IPAddress.TryParse(Ip, out var address) && address.AddressFamily == AddressFamily.InterNetwork
                    ? address.GetAddressBytes().Aggregate(0L, (value, part) => (value << 8) + part)
                    : 0;
            }
            // The empty setter lets EF Core map the property as a column. A value read back from
            // the database is dropped, and the getter recomputes it from Ip.
            private set { }
        }

        public string Description { get; set; }
        public string Notes { get; set; }
        public string OperatingSystem { get; set; }
        public string Fqdn { get; set; }
        public string NetbiosName { get; set; }
        public string MacAddress { get; set; }
        public string SystemType { get; set; }
        public string Tags { get; set; }
        public string HostScanStart { get; set; }
        public string HostScanEnd { get; set; }
        public int AssessmentId { get; set; }
        public Assessment Assessment { get; set; }
        public List<Vulnerability> Vulnerabilities { get; set; } = new List<Vulnerability>();
    }
}
