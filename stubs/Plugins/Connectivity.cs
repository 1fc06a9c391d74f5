// Stand-in for Xam.Plugin.Connectivity (not served by the package registry).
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

    /// <summary>A real TCP connect to host:port within msTimeout; "http://" in front of the host is dropped.</summary>
    public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
    {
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
