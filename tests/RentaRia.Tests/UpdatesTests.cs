/*
 * Starts the Python updates stub with chosen release rows, points a session at it, and checks the
 * popup at login and the Actualizari list on the tables screen. It also checks how many requests
 * reached the stub. UpdatesServer picks a free loopback port, writes the releases to a temporary
 * TSV and launches the script. It then waits until the port accepts connections and counts stderr
 * lines that mention POST as requests. Dispose stops the process and deletes the file, so each
 * test holds the server in a using.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace RentaRia.Tests;

/// <summary>
/// The update check at login and Options → Actualizari on the tables screen, against
/// stubs/updates/server.py. The host's installed version is 1.0.0 (the app assembly's).
/// </summary>
public class UpdatesTests
{
    /// <summary>
    /// Tab-separated, in the header order that Start writes: program, version, date, details,
    /// minimum version. The minimum, 1.0.0, equals the installed version.
    /// </summary>
    const string Optional = "PM\t1.1.0\t2026-12-01T00:00:00\tMonitorizare comenzi pe gestiuni\t1.0.0";
    /// <summary>
    /// What the host prints when the download is opened.
    /// </summary>
    const string Download = "[open] https://updates.example/programe/RentaRia.apk";

    [Fact]
    public void Login_lists_a_newer_optional_release_and_Continua_goes_on_to_the_tables()
    {
        using var server = UpdatesServer.Start(Optional);

        // Updates sets where this session's app looks for releases.
        var output = new HostSession(tablet: true) { Updates = server.Url }.Run([.. HostSession.Settings,
            "tap Continua", "type #entryPassword 1111", "tap AUTENTIFICARE", "tap Masa 1"]);

        var popup = output.After("tap Conectare");
        Assert.Contains("-- popup CustomPopupActualizari #_customPopupActualizari --", popup);
        Assert.Contains("Label \"Versiunea 1.1.0\"", popup);
        Assert.Contains("Button \"Continua cu versiunea curenta\" #buttonActualizariInchide", popup);
        // No critical label appears for an optional release.
        Assert.DoesNotContain("#labelCriticalUpdate", popup);
        Assert.DoesNotContain("-- popup", output.After("tap Continua"));
        Assert.Contains("== Page_Mese", output.After("tap AUTENTIFICARE"));
        Assert.Contains("== Page_Comanda_Tableta", output.After("tap Masa 1"));
    }

    [Fact]
    public void Login_with_a_critical_release_offers_only_the_download_which_ends_the_app()
    {
        // Minimum version 2.0.0 is above the installed 1.0.0.
        using var server = UpdatesServer.Start("PM\t2.0.0\t2026-12-10T00:00:00\tVersiune obligatorie\t2.0.0");

        var output = new HostSession(tablet: false) { Updates = server.Url }.Run([.. HostSession.Settings, "tap Descarca", "screen"]);

        var popup = output.After("tap Conectare");
        Assert.Contains("-- popup CustomPopupActualizariPhone #_customPopupActualizariPhone --", popup);
        Assert.Contains("Label \"Pentru a folosi aplicatia, trebuie sa descarcati ultima versiune!\" #labelCriticalUpdate", popup);
        // There is no close button, only the download.
        Assert.DoesNotContain("#buttonActualizariInchidePHONE", popup);
        Assert.Contains(Download, output.After("tap Descarca"));
        // Environment.Exit ended the program: no later command ran.
        Assert.DoesNotContain("> screen", output);
    }

    [Fact]
    public void Actualizari_on_the_tables_screen_lists_the_release_again_closes_and_downloads()
    {
        using var server = UpdatesServer.Start(Optional);

        var output = new HostSession(tablet: false) { Updates = server.Url }.Run([.. HostSession.Settings, "tap Continua",
            "type #entryPassword 1111", "tap AUTENTIFICARE", "tap #toolbaritemOptiuni", "tap Actualizari", "tap #buttonActualizariInchidePHONE",
            "tap Masa 1", "back", "tap #toolbaritemOptiuni", "tap Actualizari", "tap #buttonActualizariDescarcaPHONE"]);

        var list = output.After("tap Actualizari");
        Assert.Contains("ContentView #popupPhone_Updateuri", list);
        Assert.Contains("Label \"Versiunea 1.1.0\"", list);
        Assert.DoesNotContain("#popupPhone_Updateuri", output.After("tap #buttonActualizariInchidePHONE"));
        Assert.Contains("== Page_Comanda", output.After("tap Masa 1"));
        Assert.Contains(Download, output.After("tap #buttonActualizariDescarcaPHONE"));
        // Three requests: the login check and each of the two Actualizari taps.
        Assert.Equal(3, server.Requests.Count);
    }

    [Fact]
    public void No_newer_release_shows_no_popup_and_no_Actualizari()
    {
        using var server = UpdatesServer.Start("PM\t1.0.0\t2026-11-02T00:00:00\tPrima versiune\t1.0.0");

        var output = new HostSession(tablet: true) { Updates = server.Url }.Run([.. HostSession.Login("1111"), "tap #toolbaritemOptiuni"]);

        // The login asked the server, and it sent nothing newer than 1.0.0.
        Assert.Single(server.Requests);
        // No update popup after saving the server.
        Assert.DoesNotContain("-- popup", output.After("tap Conectare"));
        Assert.Contains("== Page_Mese", output.After("tap AUTENTIFICARE"));
        var options = output.After("tap #toolbaritemOptiuni");
        Assert.Contains("-- popup PopupOptiuniMese", options);
        // No newer release is known, so the options popup leaves out Actualizari.
        Assert.DoesNotContain("Actualizari", options);
    }
}

/// <summary>stubs/updates/server.py on a free loopback port, serving the given releases (rows of releases.tsv), with the requests it served.</summary>
sealed class UpdatesServer : IDisposable
{
    readonly Process process;
    readonly string file;
    public string Url { get; }
    /// <summary>
    /// Filled on the stderr reader's thread, so additions lock the list.
    /// </summary>
    public List<string> Requests { get; } = [];

    UpdatesServer(Process process, string url, string file) => (this.process, Url, this.file) = (process, url, file);

    public static UpdatesServer Start(params string[] releases)
    {
        // Port 0 lets the system pick a free port, which is read back and released for the script
        // to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder until one holds stubs/updates/server.py.
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "updates", "server.py")))
            dir = dir.Parent!;
        var file = Path.GetTempFileName();
        // The header row comes first, then one release row per argument.
        File.WriteAllLines(file, ["program\tversiune\tdata\tdetalii\tversiune_minima", .. releases]);
        var start = new ProcessStartInfo("python3") { RedirectStandardError = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(dir.FullName, "stubs", "updates", "server.py"));
        start.ArgumentList.Add(port.ToString());
        start.ArgumentList.Add(file);
        var server = new UpdatesServer(Process.Start(start)!, $"http://127.0.0.1:{port}/", file);
        // The stub logs requests on stderr, and lines mentioning POST are counted as served
        // requests.
        server.process.ErrorDataReceived += (s, e) => { if (e.Data?.Contains("POST") == true) lock (server.Requests) server.Requests.Add(e.Data); };
        server.process.BeginErrorReadLine();
        // Polls up to 50 times, 100 ms apart, about five seconds in all, and returns at the first
        // successful connect.
        for (int i = 0; i < 50; i++)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                return server;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        // Stops the process and removes the file before failing.
        server.Dispose();
        throw new InvalidOperationException("the updates server did not start");
    }

    public void Dispose()
    {
        // Kills the stub only if it is still running, and waits for it to exit before deleting the
        // file.
        if (!process.HasExited)
        {
            process.Kill();
            process.WaitForExit();
        }
        File.Delete(file);
    }
}
