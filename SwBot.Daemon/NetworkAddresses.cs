using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SwBot.Daemon;

/// <summary>
/// The addresses the daemon serves on, for the Qt client to offer as choices.
///
/// <para/>IPv4 only: the choice shown is at most which interface to listen on, and an IPv4 per network
/// is a choice a player can reason about while an IPv6 privacy address is not. Loopback and the
/// tunnels a VPN adds are not addresses a device could reach the daemon from, so they are not offered.
/// </summary>
internal static class NetworkAddresses
{
    /// <summary>Best effort: a host that cannot enumerate its interfaces gets an empty list.</summary>
    public static IReadOnlyList<string> Local()
    {
        var addresses = new List<string>();
        try
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces that are down are left out, even if they hold addresses.
                if (nic.OperationalStatus != OperationalStatus.Up)
                    continue;
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                    nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    continue;

                // Every IPv4 address of an interface is listed. An address on two interfaces
                // appears twice.
                foreach (var unicast in nic.GetIPProperties().UnicastAddresses)
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                        addresses.Add(unicast.Address.ToString());
            }
        }
        catch (NetworkInformationException)
        {
            // No interface is reachable any other way, and loopback still works.
        }
        // The list is filled outside the try, so an enumeration that fails partway returns what it
        // gathered by then.
        return addresses;
    }

    /// <summary>
    /// Exact, case-sensitive match. "LOCALHOST" or a host with a port is not treated as loopback.
    /// IPv6 loopback is accepted both bracketed and bare.
    /// </summary>
    public static bool IsLoopbackHost(string host) =>
        host == "127.0.0.1" || host == "localhost" || host == "[::1]" || host == "::1";
}
