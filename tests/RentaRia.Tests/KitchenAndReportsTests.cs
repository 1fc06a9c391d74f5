/*
 * Drives the app host through scripted command lists and checks both the printed screens and the
 * database rows behind them. It covers the kitchen monitor's item, order, article and card modes,
 * the reports pages on tablet and phone, and the update check. Each test seeds orders, lines and
 * payments through Order, Line and Payment, which write straight to the tables with ids from
 * NextId. It then runs a HostSession and reads results back with Detail. Clean runs from both the
 * constructor and Dispose, so each test starts and ends with no orders on tables 1 and 2.
 */
using System.Text.Json;
using RentaRia.Classes;
using RentaRia.Host;

namespace RentaRia.Tests;

/// <summary>
/// The kitchen monitor, the reports and the updates check. Orders live on Masa 1 and Masa 2 only,
/// put there as the back office or another device would, and are removed before and after each test.
/// </summary>
public class KitchenAndReportsTests : IDisposable
{
    /// <summary>
    /// Parameter values shared by Clean's three queries: the two table codes whose orders, lines
    /// and payments these tests own.
    /// </summary>
    static readonly (string, object)[] Tables = [("@m1", 1), ("@m2", 2)];
    /// <summary>
    /// Logs in to the monitor with the kitchen password. The closing wait gives the monitor time to
    /// load, and several tests read the screen that follows it.
    /// </summary>
    static readonly string[] KitchenLogin = ["tap MONITORIZARE COMENZI", "type #entryPassword 2222", "tap AUTENTIFICARE", "wait 2"];
    /// <summary>
    /// Settings commands come first, for a fresh session whose data folder holds no saved server
    /// and so opens on the settings page.
    /// </summary>
    static readonly string[] Kitchen = [.. HostSession.Settings, .. KitchenLogin];

    /// <summary>
    /// xUnit builds a new instance for each test, so this clears rows left by an earlier run before
    /// any seeding.
    /// </summary>
    public KitchenAndReportsTests() => Clean();

    /// <summary>
    /// Removes this test's rows so later tests see none of them.
    /// </summary>
    public void Dispose() => Clean();

    [Fact]
    public void Kitchen_marks_an_item_and_a_whole_order_in_progress_and_prepared()
    {
        // Order 71 sits on table 1 and order 72 on table 2, both dated now and in the default
        // state.
        int a = Order(1, 71), b = Order(2, 72);
        // Order 71 gets article 101 with quantity 2, and order 72 gets article 303.
        int ciorba = Line(a, "101", 2), limonada = Line(b, "303", 1);

        // A server saved by a version that kept no monitor settings: the defaults apply.
        var session = new HostSession(tablet: true);
        // Writing SecureStorage.json by hand stands for a saved server, so the session opens on
        // login and needs only KitchenLogin, not the settings commands.
        File.WriteAllText(Path.Combine(session.DataDir, "SecureStorage.json"), JsonSerializer.Serialize(
            new Dictionary<string, string> { ["ipadress_key"] = "127.0.0.1", ["databasepath_key"] = HostSession.InstallFolder }));
        // The two @2 taps reach the article 101 line of order 71. Tapping 72 selects that order,
        // and the last tap acts on its whole order.
        var output = session.Run([.. KitchenLogin, "tap IN LUCRU @2", "tap PREPARAT @2", "tap 72", "tap IN LUCRU"]);

        // The monitor as first drawn, with the all filter, table 1's order selected and its line
        // listed.
        var monitor = output.After("wait 2");
        Assert.Contains("== Page_Bucatarie \"Monitorizare Comenzi - TOATE\"", monitor);
        Assert.Contains("Grid #gridSelectedMaster\n          Button\n          Label \"1\"", monitor);
        Assert.Contains("Label \"Ciorba de burta\"", monitor);
        Assert.Contains("Label \"72\"", monitor);
        // Once the line is in progress, its button offers the undo label.
        Assert.Contains("Label \"(Anuleaza)\"", output.After("tap IN LUCRU @2"));
        // The item line has its prepared flag and both timestamps set.
        Assert.Equal(1, Convert.ToInt32(Detail("preparat", ciorba)));
        Assert.IsType<DateTime>(Detail("data_inlucru", ciorba));
        Assert.IsType<DateTime>(Detail("data_preparat", ciorba));
        // The whole-order tap on order 72 set only the start time of its line, leaving it not
        // prepared.
        Assert.IsType<DateTime>(Detail("data_inlucru", limonada));
        Assert.Equal(0, Convert.ToInt32(Detail("preparat", limonada)));
    }

    [Fact]
    public void Kitchen_bar_marks_and_undoes_every_line_of_a_whole_order_while_the_monitor_reloads()
    {
        // One order with six lines of different articles. Each mark triggers a reload while later
        // lines are still being marked.
        int a = Order(1, 71);
        // Each mark fires the monitor's reload; with several lines the reload comes mid-pass.
        int[] lines = [.. new[] { "101", "102", "103", "201", "202", "303" }.Select(article => Line(a, article, 1))];

        // Set by the callback between the two command lists, after the first whole-order tap.
        int marked = 0;

        // The first list logs in, taps IN LUCRU and waits. The callback then counts lines with a
        // start time. The second list taps IN LUCRU again to undo, then PREPARAT.
        var output = new HostSession(tablet: true).RunAround([.. Kitchen, "wait 2", "tap IN LUCRU", "wait 8"],
            () => marked = lines.Count(id => Detail("data_inlucru", id) is DateTime), ["tap IN LUCRU", "wait 8", "tap PREPARAT", "wait 8"]);

        // A mid-pass reload must not end the run.
        Assert.DoesNotContain("[crash]", output);
        // All six lines got a start time on the first tap, and none were skipped by a reload.
        Assert.Equal(lines.Length, marked);
        // Once the burst has passed, the monitor shows every line in progress, so the second tap undoes every line.
        Assert.Equal(lines.Length, output.After("screen").Split("Label \"(Anuleaza)\"").Length - 1);
        // The undo cleared every start time, and PREPARAT then set every line prepared.
        Assert.All(lines, id => Assert.IsType<DBNull>(Detail("data_inlucru", id)));
        Assert.All(lines, id => Assert.Equal(1, Convert.ToInt32(Detail("preparat", id))));
        // The output after the third wait 8, which follows PREPARAT, no longer lists order 71.
        Assert.DoesNotContain("Label \"71\"", output.After("wait 8", 3));
    }

    [Fact]
    public void Kitchen_articles_mode_counts_prepared_keeps_the_selection_and_prepares_per_article()
    {
        int a = Order(1, 71), b = Order(2, 72);
        // Article 101 appears in both orders: c1 with quantity 2 and c2 with quantity 1.
        int c1 = Line(a, "101", 2), c2 = Line(b, "101", 1), lim = Line(b, "303", 1);

        // The commands switch to articles and select lemonade. Switching to the all filter reloads
        // the list. Selecting article 101 and tapping PREPARAT then acts on that article.
        var output = new HostSession(tablet: true).Run([.. Kitchen,
            "tap ARTICOLE", "tap Limonada", "tap TOATE", "tap Ciorba de burta", "tap PREPARAT"]);

        var articles = output.After("tap ARTICOLE");
        // 0 / 2 counts lines, not units: the two lines of article 101 hold quantities 2 and 1,
        // which would sum to 3.
        Assert.Contains("Label \"Ciorba de burta\"\n          Label \"0 / 2\"", articles);
        Assert.Contains("Label \"Limonada\"\n        Label \"0 / 1\"", articles);
        // After a reload the selected article is found again by its code.
        Assert.Contains("Grid #gridSelectedMaster\n          Button\n          Label \"Limonada\"", output.After("tap TOATE"));
        // Preparing the article reached both orders' lines of it.
        Assert.Equal(1, Convert.ToInt32(Detail("preparat", c1)));
        Assert.Equal(1, Convert.ToInt32(Detail("preparat", c2)));
        // The lemonade line was left unprepared.
        Assert.Equal(0, Convert.ToInt32(Detail("preparat", lim)));
    }

    [Fact]
    public void Kitchen_cards_mode_marks_whole_orders_from_their_card()
    {
        int a = Order(1, 71), b = Order(2, 72);
        // One line per order, so each card holds a single line.
        int ciorba = Line(a, "101", 1), limonada = Line(b, "303", 1);

        // In cards mode, the L tap and the third P tap act on cards. The asserts below show which
        // line each one reached.
        var output = new HostSession(tablet: true).Run([.. Kitchen, "tap BONURI", "tap L", "tap P @3"]);

        var cards = output.After("tap BONURI");
        // One card per order: two orders give a count of 2.
        Assert.Contains("Label \"2\" #labelMod_ComenziCards_Count", cards);
        // Each card title puts table and order number on two lines.
        Assert.Contains("Label \"Masa 1\\nComanda 71\"", cards);
        Assert.Contains("Label \"Masa 2\\nComanda 72\"", cards);
        // Order 71's line got only a start time, while order 72's line was marked prepared.
        Assert.IsType<DateTime>(Detail("data_inlucru", ciorba));
        Assert.Equal(0, Convert.ToInt32(Detail("preparat", ciorba)));
        Assert.Equal(1, Convert.ToInt32(Detail("preparat", limonada)));
    }

    [Fact]
    public void Kitchen_cards_mode_redraws_a_card_that_loses_a_line()
    {
        int a = Order(1, 71);
        Line(a, "101", 1);
        // The second line is the one cancelled mid-session.
        int sarmale = Line(a, "201", 1);

        // The callback sets anulat on the second line while the cards screen is open, as another
        // device would.
        var output = new HostSession(tablet: true).RunAround([.. Kitchen, "tap BONURI"],
            () => HostSession.Scalar("update comenzi_detalii set anulat = 1 where id = @id", ("@id", sarmale)), ["wait 6", "screen"]);

        // Before the cancel, the card lists both lines.
        Assert.Contains("Sarmale cu mamaliga", output.After("tap BONURI"));
        // The output after the second screen command, following the wait, shows the redrawn card.
        var card = output.After("screen", 2);
        // The card keeps the first line and drops the cancelled one.
        Assert.Contains("Ciorba de burta", card);
        Assert.DoesNotContain("Sarmale cu mamaliga", card);
    }

    [Fact]
    public void Kitchen_filter_and_mode_are_kept_through_log_off_and_the_options_popup_works()
    {
        int a = Order(1, 71), b = Order(2, 72);
        Line(a, "101", 1);
        Line(b, "303", 1);

        // The commands set the bar filter and cards mode, open the options popup and dismiss it
        // with Renunt. They then log off and back in to check both settings survive, and finally
        // open Setari and press back.
        var output = new HostSession(tablet: true).Run([.. Kitchen, "tap Bar", "tap BONURI",
            "tap #toolbaritemOptiuni", "tap Renunt", "tap #toolbaritemOptiuni", "tap Log off",
            "type #entryPassword 2222", "tap AUTENTIFICARE", "wait 2", "tap #toolbaritemOptiuni", "tap Setari", "back"]);

        // The bar filter keeps order 72, whose only line is article 303, and drops order 71 with
        // article 101.
        var bar = output.After("tap Bar");
        Assert.Contains("== Page_Bucatarie \"Monitorizare Comenzi - BAR\"", bar);
        Assert.Contains("Label \"72\"", bar);
        Assert.DoesNotContain("Label \"71\"", bar);
        // No update is known, so the popup's updates button is off.
        Assert.Contains("Button #buttonActualizari [off]", output.After("tap #toolbaritemOptiuni"));
        Assert.DoesNotContain("-- popup", output.After("tap Renunt"));
        Assert.Contains("== Page_Autentificare", output.After("tap Log off"));
        // The screen after the second login wait keeps the bar filter and cards mode.
        var again = output.After("wait 2", 2);
        Assert.Contains("\"Monitorizare Comenzi - BAR\"", again);
        Assert.Contains("Label \"Masa 2\\nComanda 72\"", again);
        Assert.DoesNotContain("Comanda 71", again);
        Assert.Contains("== Page_Setari", output.After("tap Setari"));
        // Settings is the only page left: back leaves the app.
        Assert.Contains("[back] the app did not handle it", output.After("back"));
    }

    [Fact]
    public void Kitchen_shows_a_line_that_another_device_sends()
    {
        // The order starts with one line, so the monitor has something to show before the second
        // line arrives.
        int a = Order(1, 71);
        Line(a, "101", 1);

        // The callback adds a line during the session; the four-second wait lets it appear without
        // any tap.
        var output = new HostSession(tablet: true).RunAround([.. Kitchen, "wait 2"], () => Line(a, "201", 1), ["wait 4", "screen"]);

        // Before the callback the new line is absent.
        Assert.DoesNotContain("Sarmale cu mamaliga", output.After("wait 2"));
        Assert.Contains("Label \"Sarmale cu mamaliga\"", output.After("screen", 2));
    }

    [Fact]
    public void Kitchen_shows_the_second_of_two_changes_that_another_device_makes_two_seconds_apart()
    {
        int a = Order(1, 71);
        int first = Line(a, "101", 1), second = Line(a, "201", 1);
        // Sets a line's start time in the database, as another device marking it in progress
        // would.
        const string start = "update comenzi_detalii set data_inlucru = current_timestamp where id = @id";

        var output = new HostSession(tablet: true).RunAround([.. Kitchen, "wait 2"], () =>
        {
            HostSession.Scalar(start, ("@id", first));
            // The two changes are made two seconds apart, so the monitor must show the later one
            // as well as the first.
            Thread.Sleep(2000);
            HostSession.Scalar(start, ("@id", second));
        }, ["wait 8", "screen"]);

        // Two undo labels mean both lines show as in progress, the second one included.
        Assert.Equal(2, output.After("screen", 2).Split("Label \"(Anuleaza)\"").Length - 1);
        // The second update did reach the database.
        Assert.IsType<DateTime>(Detail("data_inlucru", second));
    }

    [Fact]
    public void Reports_on_a_tablet_list_orders_and_collections_of_the_chosen_days()
    {
        // Seeds two orders on consecutive days for the date-range checks.
        SeedReport();

        // The commands set a one-day range, switch to collections, then widen the end date by a
        // day.
        var output = new HostSession(tablet: true).Run([.. HostSession.Login("1111"), "tap #toolbaritemOptiuni", "tap Rapoarte",
            "date #datepickerDataInitiala 05.03.2024", "date #datepickerDataFinala 05.03.2024", "tap INCASARI",
            "date #datepickerDataFinala 06.03.2024"]);

        Assert.Contains("== Page_Rapoarte", output.After("tap Rapoarte"));
        var orders = output.After("date #datepickerDataFinala 05.03.2024");
        // The row holds order time, table, waiter, the gestiune name that Line copied from the
        // article, the article and the quantity.
        Assert.Contains("Label \"05.03.2024 12:30\"\n        Label \"1\"\n        Label \"Ion Popescu\"\n        Label \"Bucatarie\"\n        Label \"Ciorba de burta\"\n        Label \"2.000\"", orders);
        Assert.Contains("Label \"Cafea espresso\"", orders);
        // The second order falls on the next day, outside the range.
        Assert.DoesNotContain("Limonada", orders);
        // Totals row: quantity 2 + 1 = 3, then value, VAT and total, where 41.29 + 3.71 = 45.00.
        Assert.Contains("Label \"Total\"\n    Label \"3.000\"\n    Label \"41.29\"\n    Label \"3.71\"\n    Label \"45.00\"", orders);
        var collections = output.After("tap INCASARI");
        // Collection row: order number 5, table, order time, waiter, payment time, amount and
        // client.
        Assert.Contains("Label \"5\"\n        Label \"Masa 1\"\n        Label \"05.03.2024 12:30\"\n        Label \"Ion Popescu\"\n        Label \"05.03.2024 13:00\"\n        Label \"45.00\"\n        Label \"SC Alfa Impex SRL\"", collections);
        // Table 2's payment is on the next day, outside the range.
        Assert.DoesNotContain("Masa 2", collections);
        var twoDays = output.After("date #datepickerDataFinala 06.03.2024");
        Assert.Contains("Label \"Masa 2\"", twoDays);
        // Two days sum both payments: 45.00 + 15.00 = 60.00.
        Assert.Contains("Label \"Total\"\n    Label \"60.00\"", twoDays);
    }

    [Fact]
    public void Reports_on_a_phone_open_the_details_of_a_line_and_of_a_collection()
    {
        SeedReport();

        // Phone pickers carry a _Phone suffix. Tapping the order time opens a line's details and
        // INCHIDE closes them. Tapping the amount opens a collection's details.
        var output = new HostSession(tablet: false).Run([.. HostSession.Login("1111"), "tap #toolbaritemOptiuni", "tap Rapoarte",
            "date #datepickerDataInitiala_Phone 05.03.2024", "date #datepickerDataFinala_Phone 05.03.2024",
            "tap 05.03.2024 12:30", "tap INCHIDE", "tap INCASARI", "tap 45.00"]);

        var orders = output.After("date #datepickerDataFinala_Phone 05.03.2024");
        Assert.Contains("Label \"05.03.2024 12:30\"\n          Label \"1\"\n          Label \"Ion Popescu\"", orders);
        Assert.DoesNotContain("06.03.2024 19:00", orders);
        var details = output.After("tap 05.03.2024 12:30");
        Assert.Contains("ContentView #popupComandaSituatieComenzi", details);
        Assert.Contains("Label \"Ciorba de burta\" #labelSCArticolINFO", details);
        // The popup total for the article 101 line of quantity 2.
        Assert.Contains("Label \"36.00\" #labelSCTotalINFO", details);
        Assert.DoesNotContain("#popupComandaSituatieComenzi", output.After("tap INCHIDE"));
        Assert.Contains("Label \"05.03.2024 13:00\"\n          Label \"Masa 1\"\n          Label \"45.00\"", output.After("tap INCASARI"));
        var payment = output.After("tap 45.00");
        // The payment details carry the order number and the client.
        Assert.Contains("Label \"5\" #labelINRComandaInfo", payment);
        Assert.Contains("Label \"SC Alfa Impex SRL\" #labelIClientInfo", payment);
    }

    [Fact]
    public void Reports_on_a_phone_list_a_line_once_when_the_end_date_moves_the_start_date()
    {
        SeedReport();

        // The start date is today: an earlier end date corrects it.
        var output = new HostSession(tablet: false).Run([.. HostSession.Login("1111"), "tap #toolbaritemOptiuni", "tap Rapoarte",
            "date #datepickerDataFinala_Phone 06.03.2024"]);

        // Setting an end date before the default start date pulled the start date to it, giving a
        // one-day range.
        var orders = output.After("date #datepickerDataFinala_Phone 06.03.2024");
        Assert.Contains("DatePicker \"06.03.2024\" #datepickerDataInitiala_Phone", orders);
        // Exactly one output line holds the order time, so the order is listed once and not twice.
        Assert.Single(orders.Split('\n'), line => line.Contains("Label \"06.03.2024 19:00\""));
    }

    [Fact]
    public void Reports_on_a_phone_name_the_table_of_another_serving_area()
    {
        // The order is on table 1 in area Salon. The Payment below records table 7 separately.
        int a = Order(1, 5, new DateTime(2024, 3, 5, 12, 30, 0), "I");
        Line(a, "303", 1);
        // Paid on Terasa 1, while the tables screen shows the Salon.
        Payment(a, 7, new DateTime(2024, 3, 5, 13, 0, 0), 15m);

        var output = new HostSession(tablet: false).Run([.. HostSession.Login("1111"), "tap #toolbaritemOptiuni", "tap Rapoarte",
            "date #datepickerDataInitiala_Phone 05.03.2024", "date #datepickerDataFinala_Phone 05.03.2024", "tap INCASARI", "tap 15.00"]);

        // The collection row names the payment's table, table 7, as Terasa 1, rather than the
        // order's table.
        Assert.Contains("Label \"05.03.2024 13:00\"\n          Label \"Terasa 1\"\n          Label \"15.00\"", output.After("tap INCASARI"));
        Assert.Contains("Label \"Terasa 1\" #labelIMasaInfo", output.After("tap 15.00"));
    }

    [Fact]
    public void Reports_on_a_tablet_list_the_order_of_a_waiter_no_longer_on_the_staff()
    {
        int a = Order(1, 5, new DateTime(2024, 3, 5, 12, 30, 0), "I");
        Line(a, "303", 1);
        // Points the order at waiter code 99.
        HostSession.Scalar("update comenzi set cod_ospatar = 99 where id = @id", ("@id", a));

        var output = new HostSession(tablet: true).Run([.. HostSession.Login("1111"), "tap #toolbaritemOptiuni", "tap Rapoarte",
            "date #datepickerDataInitiala 05.03.2024", "date #datepickerDataFinala 05.03.2024"]);

        // The waiter label is empty, and the rest of the row still lists the order.
        Assert.Contains("Label \"05.03.2024 12:30\"\n        Label \"1\"\n        Label\n        Label \"Bar\"\n        Label \"Limonada\"", output.After("date #datepickerDataFinala 05.03.2024"));
    }

    [Fact]
    public async Task Updates_are_fetched_from_the_updates_server_and_listed_on_the_tables_screen()
    {
        // One release, version 1.1.0, with minimum version 1.0.0.
        using var server = UpdatesServer.Start("PM\t1.1.0\t2026-12-01T00:00:00\tMonitorizare comenzi pe gestiuni\t1.0.0");
        // UpdateInfo.Url is static. The old value is kept so finally can restore it for later
        // tests.
        string oldUrl = UpdateInfo.Url;
        UpdateInfo.Url = server.Url;
        // A probe that fails, as offline: a loopback port where none listens.
        Plugin.Connectivity.CrossConnectivity.Current.ProbeAddress = new Uri("http://127.0.0.1:9/");
        try
        {
            // A fresh temporary data folder, so the start screen is settings when nothing is saved
            // there.
            using var driver = Driver.Start(false, Directory.CreateTempSubdirectory("rentaria-").FullName);
            if (driver.Screen().StartsWith("== Page_Setari"))
                foreach (var command in HostSession.Settings)
                    driver.Run(command);
            driver.Run("type #entryPassword 1111");
            Assert.Contains("== Page_Mese", driver.Run("tap AUTENTIFICARE"));
            // Offline the login's check is skipped, so no update is known and none is offered.
            Assert.DoesNotContain("Actualizari", driver.Run("tap #toolbaritemOptiuni"));
            driver.Run("tap Renunt");

            // What the login's check does on a device that reaches the internet.
            await UpdateInfo.GetAppUpdates();
            // The fetched list holds one release, classed optional.
            Assert.Equal([UpdateChoice.OptionalUpdate], UpdateInfo.ListaActualizari.Select(u => u.UpdateChoice));

            Assert.Contains("Actualizari", driver.Run("tap #toolbaritemOptiuni"));
            // Cleared so the count below covers only the request made by tapping the button.
            server.Requests.Clear();
            var list = driver.Run("tap #buttonActualizari");
            // Opening the list asked the server once more instead of only showing the fetched
            // list.
            Assert.Single(server.Requests);
            Assert.Contains("Label \"Versiunea 1.1.0\"", list);
            Assert.Contains("Monitorizare comenzi pe gestiuni", list);
            Assert.Contains("[open] https://", driver.Run("tap #buttonActualizariDescarcaPHONE"));

            // With the server stopped, the next check fails and the app shows its error message.
            server.Dispose();
            driver.Run("tap #toolbaritemOptiuni");
            Assert.Contains("A aparut o eroare la verificarea update-urilor!", driver.Run("tap #buttonActualizari"));
        }
        finally
        {
            // Restores the static state so other tests see the old Url, an empty list and no probe
            // address.
            UpdateInfo.Url = oldUrl;
            UpdateInfo.ListaActualizari = new();
            Plugin.Connectivity.CrossConnectivity.Current.ProbeAddress = null;
        }
    }

    /// <summary>
    /// Order 5 on table 1 has a client, two lines and a 45 payment on table 1. Order 3 on table 2
    /// falls on the next day, with one line and a 15 payment.
    /// </summary>
    static void SeedReport()
    {
        int a = Order(1, 5, new DateTime(2024, 3, 5, 12, 30, 0), "I", "SC Alfa Impex SRL");
        Line(a, "101", 2);
        Line(a, "302", 1);
        Payment(a, 1, new DateTime(2024, 3, 5, 13, 0, 0), 45m);
        int b = Order(2, 3, new DateTime(2024, 3, 6, 19, 0, 0), "I");
        Line(b, "303", 1);
        Payment(b, 2, new DateTime(2024, 3, 6, 19, 30, 0), 15m);
    }

    static void Clean()
    {
        // Payments go first, matched both by their own table and by their order, since a payment's
        // table can differ from its order's. The subquery needs the orders still present.
        HostSession.Scalar("delete from comenzi_incasari where cod_masa in (@m1, @m2) or id_comanda in (select id from comenzi where cod_masa in (@m1, @m2))", Tables);
        // Lines are found through their orders, so they are deleted before the orders. Reversing
        // the order would leave these rows unmatched.
        HostSession.Scalar("delete from comenzi_detalii where id_comanda in (select id from comenzi where cod_masa in (@m1, @m2))", Tables);
        HostSession.Scalar("delete from comenzi where cod_masa in (@m1, @m2)", Tables);
    }

    /// <summary>
    /// One past the largest id, or 1 on an empty table, since coalesce turns the null max into 0.
    /// </summary>
    static int NextId(string table) => Convert.ToInt32(HostSession.Scalar($"select coalesce(max(id), 0) + 1 from {table}"));

    /// <summary>
    /// Inserts an order in area 1, Salon, for waiter 2. It is dated now unless given, in state D
    /// unless given, with a null client when none is passed. Returns its id.
    /// </summary>
    static int Order(int masa, int nr, DateTime? when = null, string stare = "D", string? client = null)
    {
        int id = NextId("comenzi");
        HostSession.Scalar("insert into comenzi (id, nr_comanda, cod_masa, cod_locatie, denumire_locatie, cod_ospatar, data_comanda, stare_comanda, denumire_client) " +
            "values (@id, @nr, @masa, 1, 'Salon', 2, @data, @stare, @client)",
            ("@id", id), ("@nr", nr), ("@masa", masa), ("@data", when ?? DateTime.Now), ("@stare", stare), ("@client", (object?)client ?? DBNull.Value));
        return id;
    }

    /// <summary>A line sent to the kitchen, priced from the article.</summary>
    static int Line(int order, string article, decimal quantity)
    {
        int id = NextId("comenzi_detalii");
        // Copies gestiune, code, name, unit and prices from the article row. With price 10, VAT
        // price 11 and quantity 2, it stores value 20, VAT 2 and total 22. An unknown article code
        // inserts no row, yet the id is still returned. The quantity is bound once per use in the
        // query.
        HostSession.Scalar("insert into comenzi_detalii (id, id_comanda, cod_gestiune, denumire_gestiune, cod_articol, denumire_articol, um, cantitate, " +
            "pret, valoare, valoare_tva, total, comandat, anulat, data_comanda) select @id, @comanda, cod_gestiune, denumire_gestiune, cod, denumire, um, @q1, " +
            "pret, pret * @q2, (pret_tva - pret) * @q3, pret_tva * @q4, 1, 0, current_timestamp from articole where cod = @cod",
            ("@id", id), ("@comanda", order), ("@q1", quantity), ("@q2", quantity), ("@q3", quantity), ("@q4", quantity), ("@cod", article));
        return id;
    }

    /// <summary>
    /// Records a cash payment by waiter 2. masa is stored on the payment itself and can differ from
    /// the order's table.
    /// </summary>
    static void Payment(int order, int masa, DateTime when, decimal value) =>
        HostSession.Scalar("insert into comenzi_incasari (id, id_comanda, data, cod_ospatar, cod_masa, mod_plata, valoare) values (@id, @comanda, @data, 2, @masa, 'NUMERAR', @valoare)",
            ("@id", NextId("comenzi_incasari")), ("@comanda", order), ("@data", when), ("@masa", masa), ("@valoare", value));

    /// <summary>
    /// Returns the raw column value, DBNull when null, so callers convert or type-check it. column
    /// goes into the SQL text and is given only literal names here.
    /// </summary>
    static object Detail(string column, int id) => HostSession.Scalar($"select {column} from comenzi_detalii where id = @id", ("@id", id));
}
