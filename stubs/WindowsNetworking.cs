// Replacement for Windows.Networking (HostName) and Windows.Networking.Connectivity (NetworkInformation) over
// System.Net: the host names are the machine's DNS name and the addresses of its adapters that are up, and the
// internet connection profile is the adapter with a default gateway.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Windows.Networking.Connectivity;

namespace Windows.Networking
{
    /// <summary>
    /// Bluetooth (3) of the platform enum is missing here, so the constructor only tells domain
    /// names from IP addresses.
    /// </summary>
    public enum HostNameType
    {
        DomainName = 0,
        Ipv4 = 1,
        Ipv6 = 2
    }

    public sealed class HostName
    {
        public HostName(string hostName)
        {
            IPAddress address;
            CanonicalName = DisplayName = hostName;
            Type = !IPAddress.TryParse(hostName, out address) ? HostNameType.DomainName
                : address.AddressFamily == AddressFamily.InterNetwork ? HostNameType.Ipv4 : HostNameType.Ipv6;
        }

        internal HostName(string hostName, IPInformation ipInformation) : this(hostName)
        {
            IPInformation = ipInformation;
        }

        public string CanonicalName { get; }

        public string DisplayName { get; }

        public HostNameType Type { get; }

        public IPInformation IPInformation { get; }
    }
}

namespace Windows.Networking.Connectivity
{
    public static class NetworkInformation
    {
        static IEnumerable<NetworkInterface> UpAdapters => NetworkInterface.GetAllNetworkInterfaces().Where(a => a.OperationalStatus == OperationalStatus.Up);

        public static IReadOnlyList<HostName> GetHostNames()
        {
            var names = new List<HostName> { new HostName(Dns.GetHostName()) };
            foreach (var adapter in UpAdapters)
                foreach (var address in adapter.GetIPProperties().UnicastAddresses)
                    names.Add(new HostName(address.Address.ToString(), new IPInformation { NetworkAdapter = new NetworkAdapter { NetworkAdapterId = adapter.Id } }));
            return names;
        }

        public static ConnectionProfile GetInternetConnectionProfile()
        {
            var adapter = UpAdapters.FirstOrDefault(a => a.GetIPProperties().GatewayAddresses.Any());
            return adapter == null ? null : new ConnectionProfile { NetworkAdapter = new NetworkAdapter { NetworkAdapterId = adapter.Id } };
        }
    }

    public sealed class ConnectionProfile
    {
        public NetworkAdapter NetworkAdapter { get; internal set; }
    }

    public sealed class NetworkAdapter
    {
        /// <summary>
        /// This is a string, the adapter's NetworkInterface.Id, where the platform's
        /// NetworkAdapterId is a Guid.
        /// </summary>
        public string NetworkAdapterId { get; internal set; }
    }

    public sealed class IPInformation
    {
        public NetworkAdapter NetworkAdapter { get; internal set; }
    }
}
