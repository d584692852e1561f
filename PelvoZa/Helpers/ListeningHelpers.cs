/*
 * Turns the ListeningOptions IpAddress and Port text into typed values. When either is invalid it
 * throws ArgumentException naming the setting and the raw value.
 */
using System.Net;

namespace PelvoZa.Helpers
{
    /// <summary>
    /// Reads the address and port the web server listens on from the settings.
    /// </summary>
    public static class ListeningHelpers
    {
        public static IPAddress ParseIpAddress(string ipAddress)
        {
            if (!IPAddress.TryParse(ipAddress, out var address))
            {
                throw new ArgumentException($"ListeningOptions:IpAddress \"{ipAddress}\" is not an IP address.");
            }
            return address;
        }

        public static int ParsePort(string port)
        {
            // Only 0 to 65535 passes: "8080" gives 8080, while "70000" or "http" throws.
            // Surrounding spaces and a leading sign are accepted by int.TryParse.
            if (!int.TryParse(port, out var number) || number < IPEndPoint.MinPort || number > IPEndPoint.MaxPort)
            {
                throw new ArgumentException($"ListeningOptions:Port \"{port}\" is not a port number.");
            }
            return number;
        }
    }
}
