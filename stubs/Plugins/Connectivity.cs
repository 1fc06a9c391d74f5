// Stand-in for Xam.Plugin.Connectivity (not served by the package registry). The host's --updates
// URL sets ProbeAddress, so that the reachability probe asks that server instead of the internet.
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Plugin.Connectivity;

public static class CrossConnectivity
{
    public static ConnectivityImplementation Current { get; } = new();
}

public class ConnectivityImplementation
{
    /// <summary>True when a network interface other than loopback is up.</summary>
    public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces().Any(n =>
        n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

    /// <summary>When set, IsRemoteReachable probes this address's host and port in place of the ones it is given.</summary>
    public Uri? ProbeAddress { get; set; }

    /// <summary>A real TCP connect to host:port within msTimeout; "http://" in front of the host is dropped.</summary>
    public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
    {
        if (ProbeAddress != null)
            (host, port) = (ProbeAddress.Host, ProbeAddress.Port);
        host = host.Replace("http://", "").Replace("https://", "").TrimEnd('/');
        using var client = new TcpClient();
        using var cts = new CancellationTokenSource(msTimeout);
        try
        {
            await client.ConnectAsync(host, port, cts.Token);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
