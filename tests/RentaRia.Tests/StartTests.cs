/*
 * Runs the host through the start path and checks the printed screens. This covers settings on a
 * first start, login once a server is saved, the error popup for a database folder that doesn't
 * exist, field checks on settings, password checks on login, the monitor page in monitoring mode,
 * and the tables page. A session keeps its saved server in SecureStorage.json inside DataDir,
 * which some tests write or read directly. The tables test adds its own order and line and removes
 * them in finally.
 */
using System.Text.Json;

namespace RentaRia.Tests;

/// <summary>The path from the splash screen through settings and login to the tables.</summary>
public class StartTests
{
    [Fact]
    public void Start_goes_to_settings_and_with_a_saved_server_to_login()
    {
        var session = new HostSession(tablet: false);

        // A new session has nothing saved, so it opens on settings, and Conectare saves and moves
        // to login.
        var first = session.Run(HostSession.Settings);
        Assert.StartsWith("== Page_Setari", first);
        Assert.Contains("== Page_Autentificare", first.After("tap Conectare"));

        // A second run of the same session reuses the saved server and opens straight on login.
        Assert.StartsWith("== Page_Autentificare", session.Run());
    }

    [Fact]
    public void Start_with_an_unreachable_server_shows_the_error_then_settings()
    {
        var session = new HostSession(tablet: false);
        // Saves a server whose database folder doesn't exist, so the start check fails.
        File.WriteAllText(Path.Combine(session.DataDir, "SecureStorage.json"),
            JsonSerializer.Serialize(new Dictionary<string, string> { ["ipadress_key"] = "127.0.0.1", ["databasepath_key"] = "/nu/exista" }));

        var output = session.Run("tap Accept");

        // The splash output is everything before the Accept command.
        var splash = output[..output.IndexOf("> tap Accept")];
        Assert.Contains("-- popup CustomPopup --", splash);
        Assert.Contains("/nu/exista", splash);
        Assert.Contains("== Page_Setari", output.After("tap Accept"));
    }

    [Fact]
    public void Settings_saves_the_server_and_opens_login()
    {
        var session = new HostSession(tablet: true);

        var output = session.Run(HostSession.Settings);

        Assert.Contains("== Page_Autentificare", output.After("tap Conectare"));
        // The saved file maps the two keys to the values the settings commands typed.
        var saved = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(session.DataDir, "SecureStorage.json")))!;
        Assert.Equal("127.0.0.1", saved["ipadress_key"]);
        Assert.Equal(HostSession.InstallFolder, saved["databasepath_key"]);
    }

    [Fact]
    public void Settings_refuses_an_empty_field_and_a_wrong_folder()
    {
        // Only the IP is typed, so the first Conectare meets an empty path field. After Accept, a
        // path that doesn't exist is tried.
        var output = new HostSession(tablet: false).Run(
            "type #entryIP 127.0.0.1", "tap Conectare", "tap Accept",
            "type #entryPath /nu/exista", "tap Conectare");

        var empty = output.After("tap Conectare");
        Assert.Contains("-- popup CustomPopup --", empty);
        Assert.Contains("== Page_Setari", empty);
        // The second Conectare names the bad path and does not reach login.
        var wrong = output.After("tap Conectare", 2);
        Assert.Contains("/nu/exista", wrong);
        Assert.DoesNotContain("Page_Autentificare", wrong);
    }

    [Fact]
    public void Login_opens_the_tables_for_a_waiter()
    {
        var output = new HostSession(tablet: false).Run(HostSession.Login("1111"));

        var tables = output.After("tap AUTENTIFICARE");
        Assert.Contains("== Page_Mese", tables);
        // The name of the waiter with password 1111 shows in upper case on the tables page.
        Assert.Contains("\"ION POPESCU\"", tables);
    }

    [Fact]
    public void Login_refuses_a_wrong_or_empty_password()
    {
        // Tapping AUTENTIFICARE first with no password, then with a wrong one.
        var output = new HostSession(tablet: false).Run([.. HostSession.Settings,
            "tap AUTENTIFICARE", "tap Accept", "type #entryPassword 9999", "tap AUTENTIFICARE"]);

        Assert.Contains("Introduceti parola!", output.After("tap AUTENTIFICARE"));
        var wrong = output.After("tap AUTENTIFICARE", 2);
        Assert.Contains("Parola gresita!", wrong);
        Assert.DoesNotContain("Page_Mese", wrong);
    }

    [Fact]
    public void Login_in_monitoring_mode_opens_the_kitchen_monitor()
    {
        var output = new HostSession(tablet: true).Run([.. HostSession.Settings,
            "tap MONITORIZARE COMENZI", "type #entryPassword 2222", "tap AUTENTIFICARE"]);

        Assert.Contains("== Page_Bucatarie", output.After("tap AUTENTIFICARE"));
    }

    [Fact]
    public void Tables_show_free_and_taken_tables_and_switch_area()
    {
        // One past the current largest id, as the kitchen helpers compute it.
        int id = Convert.ToInt32(HostSession.Scalar("select coalesce(max(id), 0) + 1 from comenzi"));
        // Taken at 15:30 today, with a line not sent yet: the tile shows the order's time.
        HostSession.Scalar("insert into comenzi (id, nr_comanda, cod_masa, cod_locatie, cod_ospatar, data_comanda, stare_comanda) values (@id, 1, 6, 1, 2, dateadd(930 minute to cast(current_date as timestamp)), 'D')", ("@id", id));
        // A line with comandat 0 keeps the order waiting; its id is computed in the same
        // statement. The order above is dated 930 minutes past midnight, which is 15:30.
        HostSession.Scalar("insert into comenzi_detalii (id, id_comanda, comandat) select coalesce(max(id), 0) + 1, @id, 0 from comenzi_detalii", ("@id", id));
        // This class has no shared cleanup, so finally removes the order and line even when an
        // assert fails.
        try
        {
            var output = new HostSession(tablet: false).Run([.. HostSession.Login("1111"),
                "tap #buttonSelectorSpatiiServire", "tap Terasa"]);

            var salon = output.After("tap AUTENTIFICARE");
            Assert.Contains("Label \"Masa 5\"\n        Label \"Libera\"", salon);
            // Table 6's tile shows the waiter, the waiting label and the order time.
            Assert.Contains("Label \"Masa 6\"\n        Label \"ion\"\n        Label \"Comanda in asteptare:\"\n        Label \"15:30:00\"", salon);
            // Switching to Terasa lists that area's tables.
            Assert.Contains("Label \"Terasa 1\"", output.After("tap Terasa"));
        }
        finally
        {
            // Lines are deleted first, then the order they point to.
            HostSession.Scalar("delete from comenzi_detalii where id_comanda = @id", ("@id", id));
            HostSession.Scalar("delete from comenzi where id = @id", ("@id", id));
        }
    }

    [Fact]
    public void Tables_switch_view_and_offer_the_options()
    {
        // The commands switch the view, open settings, save again and log back in, then log off.
        var output = new HostSession(tablet: true).Run([.. HostSession.Login("1111"),
            "tap #buttonChangeViewMode", "tap #toolbaritemOptiuni", "tap Setari",
            .. HostSession.Settings, "type #entryPassword 1111", "tap AUTENTIFICARE",
            "tap #toolbaritemOptiuni", "tap Log off"]);

        Assert.Contains("#layoutMese", output.After("tap #buttonChangeViewMode"));
        Assert.Contains("Log off", output.After("tap #toolbaritemOptiuni"));
        Assert.Contains("== Page_Setari", output.After("tap Setari"));
        Assert.Contains("== Page_Autentificare", output.After("tap Log off"));
    }
}
