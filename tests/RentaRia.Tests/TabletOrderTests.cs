/*
 * Drives the tablet order screen end to end, as a waiter or admin would. Each test logs in through
 * HostSession, opens Masa 3 (or Masa 4), and replays a list of "tap", "type", "enter" and "wait"
 * commands. It then checks two things: the captured screen text, and the rows the commands left in
 * comenzi, comenzi_detalii and comenzi_incasari. Every body runs inside WithTables, so each test
 * starts and ends with no orders on tables 3 and 4. Db and Line read back values of the newest
 * order on a table. The sums below rest on these prices: Ciorba de burta 18, Bere 0.5l 12, Cafea
 * espresso 9, Limonada 15, Ciorba de legume 14.
 */
namespace RentaRia.Tests;

/// <summary>
/// The order screen on a tablet (Page_Comanda_Tableta), on Masa 3 and Masa 4, from the splash
/// screen through the host, as a waiter meets its jobs.
/// </summary>
public class TabletOrderTests
{
    /// <summary>
    /// Login passwords. Only the admin may open the table history. Tests that log in as admin can
    /// change the order's waiter to the one whose password is 1111.
    /// </summary>
    const string Waiter = "1111", Admin = "1234";
    /// <summary>
    /// Opens the client picker, picks the first listed client and confirms. That client carries a
    /// 10% discount and account 4111.1, which later assertions expect.
    /// </summary>
    static readonly string[] Client = ["tap Client", "tap SC Alfa Impex SRL", "tap Accept"];

    /// <summary>Logs in on a tablet, opens Masa 3, runs the commands; the tables are cleared before and after.</summary>
    static string OnMasa3(string password, params string[] commands) =>
        new HostSession(tablet: true).Run([.. HostSession.Login(password), "tap Masa 3", .. commands]);

    /// <summary>
    /// Deletes every order of tables 3 and 4 together with its payment and detail rows.
    /// </summary>
    static void ClearTables()
    {
        // Subquery of the order ids on both tables, reused by the first two deletes with the same
        // parameters.
        const string orders = "select id from comenzi where cod_masa in (@a, @b)";
        // The child rows go first. Both deletes find their orders through the subquery on comenzi,
        // so deleting comenzi earlier would leave them matching nothing and keep the payment and
        // detail rows behind.
        HostSession.Scalar($"delete from comenzi_incasari where id_comanda in ({orders})", ("@a", 3), ("@b", 4));
        HostSession.Scalar($"delete from comenzi_detalii where id_comanda in ({orders})", ("@a", 3), ("@b", 4));
        // Only after its payments and lines are gone is the order row itself removed.
        HostSession.Scalar("delete from comenzi where cod_masa in (@a, @b)", ("@a", 3), ("@b", 4));
    }

    /// <summary>
    /// Wraps a test body so its database changes never outlive it. The tables are emptied before,
    /// in case an earlier run stopped halfway, and again after.
    /// </summary>
    static void WithTables(Action test)
    {
        // Clearing before the body means an order left on Masa 3 cannot become the "newest order"
        // that Db reads.
        ClearTables();
        // The finally block runs the cleanup even when an assertion throws, so the next test still
        // starts from empty tables.
        try { test(); }
        finally { ClearTables(); }
    }

    /// <summary>A value of the newest order on a table (or of its lines, with a lines query).</summary>
    static string Db(string sql, int masa = 3) =>
        HostSession.Scalar(sql.Replace("@comanda", "(select max(id) from comenzi where cod_masa = @masa)"), ("@masa", masa)) switch
        {
            decimal d => d.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
            var value => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!.Trim(),
        };

    /// <summary>
    /// One column of the newest order's line for an article code, for example Line("101", "total")
    /// giving "36.00". The code and column are pasted into the SQL text, and the column may be an
    /// aggregate such as count(*).
    /// </summary>
    static string Line(string cod, string column) =>
        Db($"select {column} from comenzi_detalii where id_comanda = @comanda and cod_articol = '{cod}'");

    // --- add an item ----------------------------------------------------------------------------

    [Fact]
    public void Add_item_with_a_quantity_and_from_a_search() => WithTables(() =>
    {
        // The quantity entry set to 2 applies to the next tile tapped, so Ciorba de burta goes in
        // as 2 × 18 = 36. The search for "bere" then lists the beer tile, which adds one at 12.
        var output = OnMasa3(Waiter,
            "type #entryCantitateAdaugare 2", "tap Ciorba de burta",
            "type #entrySearchBox bere", "tap #buttonSearch", "tap Bere 0.5l");

        // Screen text after the search button: the word "bere" keeps the beer and drops Limonada.
        var found = output.After("tap #buttonSearch");
        Assert.Contains("Label \"Bere 0.5l\"", found);
        Assert.DoesNotContain("Label \"Limonada\"", found);
        var screen = output.After("tap Bere 0.5l");
        // Header total after both adds: 36 + 12 = 48.00.
        Assert.Contains("\"Salon  |  Masa 3  |  48.00\"", screen);
        // The soup's line shows the quantity entered and the line total, one label after the
        // other.
        Assert.Contains("Label \"Ciorba de burta\"\n        Label \"2.00\"\n        Label \"36.00\"", output.After("tap Ciorba de burta"));

        // Quantity is a bare decimal column, so Db formats it to two places: "2.00".
        Assert.Equal("2.00", Line("101", "cantitate"));
        Assert.Equal("36.00", Line("101", "total"));
        Assert.Equal("12.00", Line("304", "total"));
        // The order total matches the header, 48.00.
        Assert.Equal("48.00", Db("select total from comenzi where id = @comanda"));
        // The VAT of each line is counted once: 2.97 + 1.92.
        Assert.Equal("4.89", Db("select valoare_tva from comenzi where id = @comanda"));
        Assert.Equal("D", Db("select stare_comanda from comenzi where id = @comanda"));
    });

    /// <summary>
    /// Inside HostSession.WithArticleInSubgroup, article 102 has no stock location of its own.
    /// Adding it must take the location of its parent group, code 1, instead of asking for one.
    /// </summary>
    [Fact]
    public void An_article_without_a_stock_location_takes_its_parent_group_s() => WithTables(() => HostSession.WithArticleInSubgroup(() =>
    {
        var output = OnMasa3(Waiter, "tap Ciorba de legume");

        // "Configurati gestiunea" is the prompt that would appear had no location been found.
        Assert.DoesNotContain("Configurati gestiunea", output);
        // The order line is written with stock location 1.
        Assert.Equal("1", Line("102", "cod_gestiune"));
        // The article's own row reads "1 Bucatarie" after the add, the || concatenation joining
        // code and name.
        Assert.Equal("1 Bucatarie", HostSession.Scalar("select cod_gestiune || ' ' || denumire_gestiune from articole where cod = '102'"));
    }));

    [Fact]
    public void A_quantity_that_is_not_a_number_is_refused_and_a_negative_one_adds_one() => WithTables(() =>
    {
        // "abc" is refused with a message, and Accept closes it. Then -2 is typed and the same
        // tile tapped again.
        var output = OnMasa3(Waiter, "type #entryCantitateAdaugare abc", "tap Ciorba de burta", "tap Accept",
            "type #entryCantitateAdaugare -2", "tap Ciorba de burta");

        // The message appears after the first tap of the soup.
        Assert.Contains("Cantitatea introdusa nu este valida!", output.After("tap Ciorba de burta"));
        // After the second tap a single portion was added: quantity 1.00, total 18.00.
        var added = output.After("tap Ciorba de burta", 2);
        Assert.Contains("\"Salon  |  Masa 3  |  18.00\"", added);
        Assert.Contains("Label \"Ciorba de burta\"\n        Label \"1.00\"\n        Label \"18.00\"", added);
        // The line list holds exactly one "1.000 18.00". The refused try wrote no line, and -2 did
        // not become 2. The concatenated quantity keeps the column's three decimals, since Db
        // formats only bare decimals.
        Assert.Equal("1.000 18.00", Db("select list(cantitate || ' ' || total) from comenzi_detalii where id_comanda = @comanda"));
        Assert.Equal("18.00", Db("select total from comenzi where id = @comanda"));
    });

    [Fact]
    public void Group_and_stock_location_filters_narrow_the_tiles() => WithTables(() =>
    {
        // Picks the Bauturi group, then resets with TOATE GRUPELE. It then filters by the
        // Bucatarie stock location.
        var output = OnMasa3(Waiter,
            "tap #buttonGrupe", "tap Bauturi", "tap #buttonGrupe", "tap TOATE GRUPELE",
            "tap #buttonGestiuni", "tap Bucatarie");

        // With Bauturi chosen the group button shows the group's name, and only drinks are listed.
        var bauturi = output.After("tap Bauturi");
        Assert.Contains("Button \"Bauturi\" #buttonGrupe", bauturi);
        Assert.Contains("Label \"Limonada\"", bauturi);
        Assert.DoesNotContain("Label \"Ciorba de burta\"", bauturi);
        // TOATE GRUPELE brings the soup back.
        Assert.Contains("Label \"Ciorba de burta\"", output.After("tap TOATE GRUPELE"));
        // The Bucatarie location shows kitchen dishes and hides the beer.
        var bucatarie = output.After("tap Bucatarie");
        Assert.Contains("Label \"Sarmale cu mamaliga\"", bucatarie);
        Assert.DoesNotContain("Label \"Bere 0.5l\"", bucatarie);
    });

    // --- edit a line ----------------------------------------------------------------------------

    [Fact]
    public void Edit_a_new_line_quantity_notes_and_delete() => WithTables(() =>
    {
        // Bere is added and raised twice to 3 with plus, then lowered to 2 with minus. It gets the
        // note "Cu lamaie". Apa plata is then added and deleted with the bin icon.
        var output = OnMasa3(Waiter,
            "tap Bere 0.5l", "tap plus_add", "tap plus_add", "tap minus_remove.png",
            "tap Specificatii", "tap Cu lamaie", "tap Accept",
            "tap Apa plata 0.5l", "tap elimina.png");

        // After the second plus: 3 × 12 = 36.00.
        Assert.Contains("Label \"3.00\"\n        Label \"36.00\"", output.After("tap plus_add", 2));
        Assert.Contains("Cu lamaie", output.After("tap Accept"));
        // The deleted water no longer shows as a line of quantity 1.00.
        Assert.DoesNotContain("Label \"Apa plata 0.5l\"\n        Label \"1.00\"", output.After("tap elimina.png"));

        // Final beer line: 2 × 12 = 24.00, with its note.
        Assert.Equal("2.00", Line("304", "cantitate"));
        Assert.Equal("24.00", Line("304", "total"));
        Assert.Equal("Cu lamaie", Line("304", "specificatii"));
        // Count of lines for article 301 is 0. A line not yet sent is removed from the table
        // outright, not flagged.
        Assert.Equal("0", Line("301", "count(*)"));
        // The order total counts only the beer, 24.00.
        Assert.Equal("24.00", Db("select total from comenzi where id = @comanda"));
    });

    [Fact]
    public void Deleting_the_only_line_greys_out_the_order_actions() => WithTables(() =>
    {
        // The only line is added and then deleted with the bin icon.
        var output = OnMasa3(Waiter, "tap Ciorba de burta", "tap elimina.png");

        // With no lines left, special operations, sending and payment are all shown disabled
        // ([off]).
        var deleted = output.After("tap elimina.png");
        Assert.Contains("Button \"Operatii speciale\" #buttonOperatiiSpeciale [off]", deleted);
        Assert.Contains("Button \"Trimite comanda\" #buttonComandaFerma [off]", deleted);
        Assert.Contains("Button \"Incasare\" #buttonIncasare [off]", deleted);
        // The order row stays, but it has no detail rows.
        Assert.Equal("0", Db("select count(*) from comenzi_detalii where id_comanda = @comanda"));
    });

    [Fact]
    public void Plus_on_a_line_of_a_dish_without_stock_tracking_adds_one() => WithTables(() =>
    {
        // A filtered tile holds a copy of the article, so the line's article keeps its stock of 0.
        var output = OnMasa3(Waiter, "tap #buttonGrupe", "tap Ciorbe si supe", "tap Ciorba de burta", "tap plus_add");

        // The plus on the soup's line raises it to 2 with no stock warning.
        var screen = output.After("tap plus_add");
        Assert.DoesNotContain("Stoc negativ!", screen);
        // 2 × 18 = 36.00 on screen, in the line and in the order total.
        Assert.Contains("Label \"2.00\"\n        Label \"36.00\"", screen);
        Assert.Equal("2.00", Line("101", "cantitate"));
        Assert.Equal("36.00", Db("select total from comenzi where id = @comanda"));
    });

    [Fact]
    public void An_ordered_line_takes_notes_and_is_cancelled_not_deleted() => WithTables(() =>
    {
        // Two lines are sent to the kitchen without printing. The sent beer gets the note "Cu
        // gheata", and the sent soup is cancelled with Anuleaza.
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Bere 0.5l", "tap Trimite comanda", "tap Fara tiparire",
            "tap Bere 0.5l", "tap Specificatii", "tap Cu gheata", "tap Accept",
            "tap Ciorba de burta", "tap Anuleaza");

        // The bar shown for the sent beer offers Servit but no plus button.
        var bar = output.After("tap Bere 0.5l", 2);
        Assert.Contains("Button \"Servit\"", bar);
        Assert.DoesNotContain("plus_add", bar);
        // Adding a note to a sent line raises no error.
        Assert.DoesNotContain("Eroare", output.After("tap Accept"));
        // Cancelling the soup drops it from the header: 30 − 18 = 12.00.
        Assert.Contains("\"Salon  |  Masa 3  |  12.00\"", output.After("tap Anuleaza"));

        Assert.Equal("Cu gheata", Line("304", "specificatii"));
        // The sent soup's row stays in comenzi_detalii with anulat = 1, unlike the unsent delete
        // earlier. The order total counts only the beer.
        Assert.Equal("1", Line("101", "anulat"));
        Assert.Equal("12.00", Db("select total from comenzi where id = @comanda"));
    });

    [Fact]
    public void Cancelling_an_ordered_line_leaves_the_tip_as_it_is() => WithTables(() =>
    {
        // Sends soup and beer, cancels the soup, then opens the payment panel.
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Bere 0.5l", "tap Trimite comanda", "tap Fara tiparire",
            "tap Ciorba de burta", "tap Anuleaza", "tap Incasare");

        // The panel's tip label stays at 0.00 RON.
        Assert.Contains("Label \"0.00 RON\" #labelBacsis", output.After("tap Incasare"));
        Assert.Equal("1", Line("101", "anulat"));
        // No BACSIS line was written by the cancellation.
        Assert.Equal("0", Db("select count(*) from comenzi_detalii where id_comanda = @comanda and denumire_articol = 'BACSIS'"));
    });

    // --- send to the kitchen, served ---------------------------------------------------------------

    [Fact]
    public void Send_to_kitchen_with_print_then_mark_served() => WithTables(() =>
    {
        // Sends soup and beer with printing, then marks the whole order served.
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Bere 0.5l", "tap Trimite comanda", "tap CU TIPARIRE", "tap Comanda servita");

        // Sending opens the validation popup, in which the cancelled-products button is disabled
        // because nothing was cancelled.
        var popup = output.After("tap Trimite comanda");
        Assert.Contains("-- popup CustomPopupValidareComanda", popup);
        Assert.Contains("Button \"PRODUSE ANULATE\" #buttonValidareComanda_ProduseAnulate [off]", popup);
        // Choosing CU TIPARIRE closes the popup.
        Assert.DoesNotContain("-- popup", output.After("tap CU TIPARIRE"));
        Assert.Contains("[snackbar] Comanda a fost servita!", output.After("tap Comanda servita"));

        // Printing sets cprint_request on the order and on both lines, and each sent line gets
        // comandat and its send time.
        Assert.Equal("1", Db("select cprint_request from comenzi where id = @comanda"));
        Assert.Equal("2", Db("select count(*) from comenzi_detalii where id_comanda = @comanda and comandat = 1 and cprint_request = 1 and data_comanda is not null"));
        // Served sets servit and data_servire on both lines.
        Assert.Equal("2", Db("select count(*) from comenzi_detalii where id_comanda = @comanda and servit = 1 and data_servire is not null"));
    });

    [Fact]
    public void Send_needs_items_and_served_needs_a_sent_order() => WithTables(() =>
    {
        // Sends with an empty table, closes the message, adds the soup and taps served before any
        // send.
        var output = OnMasa3(Waiter,
            "tap Trimite comanda", "tap Accept", "tap Ciorba de burta", "tap Comanda servita");

        // Sending with no lines is refused with a message.
        Assert.Contains("Nu exista articole selectate pe masa curenta!", output.After("tap Trimite comanda"));
        // Served is refused until the order has been sent.
        Assert.Contains("Pentru a putea servi comanda trebuie sa efectuati in prealabil o comanda ferma!", output.After("tap Comanda servita"));
        // The soup line stays neither sent nor served.
        Assert.Equal("0", Line("101", "servit"));
        Assert.Equal("0", Line("101", "comandat"));
    });

    // --- bill, payment, fiscal receipt ----------------------------------------------------------

    [Fact]
    public void Bill_then_cash_payment_with_change_frees_the_table() => WithTables(() =>
    {
        // Prints the bill and opens payment. It enters 50 in cash and 0.00 on card, accepts, and
        // opens Masa 3 again.
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Nota de plata", "tap Incasare",
            "type #entryIncasare_Valoare_Numerar 50", "type #entryIncasare_Valoare_Card 0.00",
            "tap #buttonIncasareAccepta", "tap Masa 3");

        // The bill request is confirmed by a snackbar and stored as nprint_request = 1.
        Assert.Contains("[snackbar] Nota de plata a fost trimisa spre tiparire!", output.After("tap Nota de plata"));
        // Change is shown once the card amount is typed: 50 − 18 = 32.00.
        Assert.Contains("Label \"32.00\" #labelIncasare_RestClient", output.After("type #entryIncasare_Valoare_Card 0.00"));
        // Accepting returns to the tables, with Masa 3 marked free.
        Assert.Contains("Label \"Masa 3\"\n        Label \"Libera\"", output.After("tap #buttonIncasareAccepta"));
        // Opened again, the table is free: no order is left over from the visit before.
        var again = output.After("tap Masa 3", 2);
        // The reopened table shows 0.00, and its order picker is disabled because there is no
        // order to pick.
        Assert.Contains("\"Salon  |  Masa 3  |  0.00\"", again);
        Assert.Contains("Button \"Comenzi\" #buttonPickerComanda [off]", again);

        // The newest order is still the paid one: the subquery in Db does not filter by state.
        Assert.Equal("1", Db("select nprint_request from comenzi where id = @comanda"));
        Assert.Equal("I", Db("select stare_comanda from comenzi where id = @comanda"));
        // A paid order is closed (I) with document type B.
        Assert.Equal("B", Db("select tip_doc from comenzi where id = @comanda"));
        // The payment row records the mode, the amount due (18.00) and the cash handed over
        // (50.00).
        Assert.Equal("NUMERAR 18.00 50.00", Db("select mod_plata || ' ' || valoare || ' ' || incasat from comenzi_incasari where id_comanda = @comanda"));
    });

    [Fact]
    public void A_partial_payment_accepted_while_its_amount_has_focus_is_refused() => WithTables(() =>
    {
        // Types 10 in cash and accepts at once, without leaving the cash field first.
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Incasare", "type #entryIncasare_Valoare_Numerar 10", "tap #buttonIncasareAccepta");

        // Ten of eighteen is refused as a partial payment. The order stays open, and no payment
        // row is written.
        Assert.Contains("Nu puteti face o incasare partiala!", output.After("tap #buttonIncasareAccepta"));
        Assert.Equal("D", Db("select stare_comanda from comenzi where id = @comanda"));
        Assert.Equal("0", Db("select count(*) from comenzi_incasari where id_comanda = @comanda"));
    });

    [Fact]
    public void A_refused_payment_keeps_the_payment_panel_open() => WithTables(() =>
    {
        // Unlike the previous test, the card field is typed after cash, so 10 is a finished entry.
        // The refusal then comes from "accept and print".
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Incasare", "type #entryIncasare_Valoare_Numerar 10", "type #entryIncasare_Valoare_Card 0.00",
            "tap #buttonIncasareAcceptaTipareste", "tap Accept");

        // The same partial-payment message appears for accept-and-print.
        Assert.Contains("Nu puteti face o incasare partiala!", output.After("tap #buttonIncasareAcceptaTipareste"));
        // After the message is closed, the payment panel is still shown, with no popup over it.
        var panel = output.After("tap Accept");
        Assert.Contains("Button #buttonIncasareAcceptaTipareste", panel);
        Assert.DoesNotContain("-- popup", panel);
        // State stays D, with no receipt requested and no payment row.
        Assert.Equal("D 0", Db("select stare_comanda || ' ' || bprint_request from comenzi where id = @comanda"));
        Assert.Equal("0", Db("select count(*) from comenzi_incasari where id_comanda = @comanda"));
    });

    [Fact]
    public void Fiscal_receipt_only_for_a_paid_order_and_with_the_card_payment() => WithTables(() =>
    {
        // Asks for a receipt before paying, closes the refusal, then pays the full amount by card
        // with accept-and-print.
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Tiparire bon", "tap Accept",
            "tap Incasare", "tap CARD", "tap #buttonIncasareAcceptaTipareste");

        // A receipt for an unpaid order is refused.
        Assert.Contains("Comanda nu a fost incasata!", output.After("tap Tiparire bon"));
        // Paying with print returns to the tables page.
        Assert.Contains("== Page_Mese", output.After("tap #buttonIncasareAcceptaTipareste"));
        Assert.Equal("I", Db("select stare_comanda from comenzi where id = @comanda"));
        // The fiscal printer's stand-in took the request: printed, and the request cleared.
        Assert.Equal("1 0", Db("select b_tiparit || ' ' || bprint_request from comenzi where id = @comanda"));
        // The card payment covers the 18.00 total.
        Assert.Equal("CARD 18.00", Db("select mod_plata || ' ' || valoare from comenzi_incasari where id_comanda = @comanda"));
    });

    [Fact]
    public void Fiscal_receipt_of_a_paid_order_reports_the_printed_receipt() => WithTables(() =>
    {
        // The first session pays the order without printing. The second, as admin, reopens it from
        // the history and asks for the receipt.
        OnMasa3(Waiter, "tap Ciorba de burta", "tap Incasare", "tap #buttonIncasareAccepta");

        var output = OnMasa3(Admin, "tap Istoric masa", "tap 18.00", "tap Deschide comanda", "tap Tiparire bon");

        // The reopened paid order reports the receipt as printed.
        Assert.Contains("Bonul a fost tiparit cu succes!", output.After("tap Tiparire bon"));
        // The receipt flag is set and the request cleared.
        Assert.Equal("1 0", Db("select b_tiparit || ' ' || bprint_request from comenzi where id = @comanda"));
    });

    [Fact]
    public void A_receipt_confirmed_after_the_page_closed_leaves_the_open_table_alone() => WithTables(() =>
    {
        // RunAround replays the first commands, runs the database action, then replays the rest.
        // The paid receipt of Masa 3 is pending when Masa 2 is opened.
        var output = new HostSession(tablet: true).RunAround(
            [.. HostSession.Login(Waiter), "tap Masa 3", "tap Ciorba de burta", "tap Incasare", "tap #buttonIncasareAcceptaTipareste", "tap Masa 2"],
            // The back office confirms the receipt of Masa 3's order while Masa 2 is open.
            () => HostSession.Scalar("execute block (masa integer = @masa) as declare id integer; begin " +
                "select max(id) from comenzi where cod_masa = :masa into :id; post_event 'bontiparit_' || id; end", ("@masa", 3)),
            ["wait 2"]);

        // The event arrives while another table is on screen, and the run must not crash.
        Assert.DoesNotContain("[crash]", output);
        // Masa 2's screen is still shown after the wait, with its own 0.00 total.
        Assert.Contains("\"Salon  |  Masa 2  |  0.00\"", output.After("wait 2"));
        // Masa 3's order remains closed, with b_tiparit = 1.
        Assert.Equal("I 1", Db("select stare_comanda || ' ' || b_tiparit from comenzi where id = @comanda"));
    });

    [Fact]
    public void A_search_with_a_group_chosen_lists_only_the_group_s_articles() => WithTables(() =>
    {
        // Chooses the soups group, searches for "de", then adds Ciorba de legume from the results.
        var output = OnMasa3(Waiter,
            "tap #buttonGrupe", "tap Ciorbe si supe", "type #entrySearchBox de", "tap #buttonSearch", "tap Ciorba de legume");

        // The search keeps the chosen group on its button and lists only soups. The chicken
        // schnitzel is missing even though "de" matches its name.
        var found = output.After("tap #buttonSearch");
        Assert.Contains("Button \"Ciorbe si supe\" #buttonGrupe", found);
        Assert.Contains("Label \"Supa de pui cu taitei\"", found);
        Assert.DoesNotContain("Label \"Snitel de pui cu cartofi\"", found);
        // The added soup's line holds its price, 14.00.
        Assert.Equal("14.00", Line("102", "total"));
    });

    [Fact]
    public void A_filter_that_matches_nothing_says_so_until_one_matches_again() => WithTables(() =>
    {
        // Bauturi with the Bucatarie location matches nothing. Switching the location to Bar
        // brings Limonada back, and it is added.
        var output = OnMasa3(Waiter,
            "tap #buttonGrupe", "tap Bauturi", "tap #buttonGestiuni", "tap Bucatarie", "tap #buttonGestiuni", "tap Bar", "tap Limonada");

        // The empty result shows the no-result message and no Limonada tile.
        var none = output.After("tap Bucatarie");
        Assert.Contains("Cautarea nu a returnat niciun rezultat!", none);
        Assert.DoesNotContain("Label \"Limonada\"", none);
        // Once a filter matches again, the message is gone.
        var bar = output.After("tap Bar");
        Assert.DoesNotContain("Cautarea nu a returnat", bar);
        Assert.Contains("Label \"Limonada\"", bar);
        // Limonada's line costs 15.00.
        Assert.Equal("15.00", Line("303", "total"));
    });

    // --- client, history, order picker ------------------------------------------------------------

    [Fact]
    public void Client_is_set_with_its_discount() => WithTables(() =>
    {
        // Masa 4 gets a soup and the client first, then back returns to the tables. On Masa 3:
        // soup 18 + beer 12, then the client. Further steps: coffee 9, a second soup by tile, plus
        // on the selected line, and the coffee deleted.
        var output = new HostSession(tablet: true).Run([.. HostSession.Login(Waiter), "tap Masa 4", "tap Ciorba de burta", .. Client, "back",
            "tap Masa 3", "tap Ciorba de burta", "tap Bere 0.5l", .. Client,
            "tap Cafea espresso", "tap Ciorba de burta", "tap plus_add", "tap Cafea espresso", "tap elimina.png"]);

        // The second Accept is the client confirmation on Masa 3. The title shows the waiter and
        // the client, and a discount line appears.
        var screen = output.After("tap Accept", 2);
        Assert.Contains("== Page_Comanda_Tableta \"Ion Popescu  |  SC Alfa Impex SRL\"", screen);
        Assert.Contains("Label \"DISCOUNT CLIENT 10%\"", screen);
        // 10% off 30 gives 27.00.
        Assert.Contains("\"Salon  |  Masa 3  |  27.00\"", screen);
        // The discount follows the lines that are added or changed after it.
        Assert.Contains("\"Salon  |  Masa 3  |  35.10\"", output.After("tap Cafea espresso"));
        // The plus lands on the line whose tap comes before it. The discount line reads quantity
        // −1.00 and −5.70, which fits 57 = 2 × 18 + 12 + 9 less 10%, 51.30.
        var plus = output.After("tap plus_add");
        Assert.Contains("Label \"DISCOUNT CLIENT 10%\"\n        Label \"-1.00\"\n        Label \"-5.70\"", plus);
        Assert.Contains("\"Salon  |  Masa 3  |  51.30\"", plus);
        // Deleting the coffee recomputes the discount from the lines that remain.
        var deleted = output.After("tap elimina.png");
        Assert.Contains("Label \"DISCOUNT CLIENT 10%\"\n        Label \"-1.00\"\n        Label \"-4.80\"", deleted);
        Assert.Contains("\"Salon  |  Masa 3  |  43.20\"", deleted);

        // The client's code, name and account are stored on the order, trimmed because the columns
        // pad them.
        Assert.Equal("1 SC Alfa Impex SRL 4111.1", Db("select trim(cod_client) || ' ' || trim(denumire_client) || ' ' || trim(cont_client) from comenzi where id = @comanda"));
        // Both tables carry a line with this exact name, and Db picks the table through its second
        // argument.
        const string discount = "select total from comenzi_detalii where id_comanda = @comanda and denumire_articol = 'DISCOUNT CLIENT 10%'";
        Assert.Equal("-4.80", Db(discount));
        Assert.Equal("43.20", Db("select total from comenzi where id = @comanda"));
        // The other table's discount line of the same name is left as it was.
        Assert.Equal("-1.80", Db(discount, 4));
        Assert.Equal("16.20", Db("select total from comenzi where id = @comanda", 4));
    });

    [Fact]
    public void Client_search_after_a_search_with_no_result_lists_and_sets_the_client() => WithTables(() =>
    {
        // "type" only fills the client search box. "enter" presses Enter in it, which runs the
        // search.
        const string zzz = "type #entryClient_Cautare zzz", search = "enter #entryClient_Cautare";
        // Searches "zzz" with no result, then "alfa", then "zzz" again. It clears the box,
        // searches "zzz", cancels, reopens the picker and sets the client.
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Client", zzz, search, "type #entryClient_Cautare alfa", search,
            zzz, search, "tap #buttonSearchBox_Clear", zzz, search, "tap #buttonClientRenunta", "tap Client",
            "tap SC Alfa Impex SRL", "tap Accept");

        // The first Enter, on "zzz", reports no result.
        Assert.Contains("Cautarea nu a returnat niciun rezultat!", output.After(search));
        // The second Enter, on "alfa", lists only the matching client, and the no-result message
        // is gone.
        var found = output.After(search, 2);
        Assert.Contains("Label \"SC Alfa Impex SRL\"", found);
        Assert.DoesNotContain("SC Beta", found);
        Assert.DoesNotContain("Cautarea nu a returnat", found);
        // The clear button lists all clients again and hides the message.
        Assert.Contains("Label \"SC Beta Trading SRL\"", output.After("tap #buttonSearchBox_Clear"));
        Assert.DoesNotContain("Cautarea nu a returnat", output.After("tap #buttonSearchBox_Clear"));
        // Reopening the picker after a no-result search starts without the message.
        Assert.DoesNotContain("Cautarea nu a returnat", output.After("tap Client", 2));
        Assert.Contains("\"Ion Popescu  |  SC Alfa Impex SRL\"", output.After("tap Accept"));
        // Client 1 is set, and the soup is discounted: 18 − 1.80 = 16.20.
        Assert.Equal("1 16.20", Db("select trim(cod_client) || ' ' || total from comenzi where id = @comanda"));
    });

    [Fact]
    public void A_client_without_a_discount_takes_the_previous_client_s_discount_off() => WithTables(() =>
    {
        // First session: soup plus the discounted client.
        OnMasa3(Waiter, ["tap Ciorba de burta", .. Client]);
        // Second session on the same open order: client 2, who has no discount.
        var output = OnMasa3(Waiter, "tap Client", "tap SC Beta Trading SRL", "tap Accept");

        var screen = output.After("tap Accept");
        // The previous 10% line is removed, so the total returns to 18.00.
        Assert.Contains("\"Salon  |  Masa 3  |  18.00\"", screen);
        Assert.DoesNotContain("DISCOUNT CLIENT", screen);
        Assert.Equal("2 18.00", Db("select trim(cod_client) || ' ' || total from comenzi where id = @comanda"));
        // Firebird's STARTING operator matches any line name beginning with DISCOUNT; none remain.
        Assert.Equal("0", Db("select count(*) from comenzi_detalii where id_comanda = @comanda and denumire_articol starting 'DISCOUNT'"));
    });

    [Fact]
    public void Table_history_opens_a_paid_order_and_prints_its_receipt() => WithTables(() =>
    {
        // Pays the soup in full, so that the history has a closed order to show.
        OnMasa3(Waiter, "tap Ciorba de burta", "tap Incasare", "tap #buttonIncasareAccepta");
        Assert.Equal("I", Db("select stare_comanda from comenzi where id = @comanda"));
        // Sets the payment time to 1192 minutes after today's midnight, 19 × 60 + 52, which the
        // panel should show as 19:52.
        Db("update comenzi_incasari set data = dateadd(1192 minute to cast(current_date as timestamp)) where id_comanda = @comanda");

        // A waiter's session is refused the table history.
        var waiter = OnMasa3(Waiter, "tap Istoric masa");
        Assert.Contains("nu are dreptul de a efectua aceasta actiune!", waiter.After("tap Istoric masa"));

        // As admin: opens the history, picks the order by its 18.00 amount, opens it, views its
        // payment and prints its receipt.
        var output = OnMasa3(Admin, "tap Istoric masa", "tap 18.00", "tap Deschide comanda", "tap Incasare", "tap Tiparire bon");
        var history = output.After("tap Istoric masa");
        // The history lists the order's total and its state I.
        Assert.Contains("Label \"18.00\"\n        Label \"I\"", history);
        // Splitting on the #gridExtraTools marker keeps only the text before it, so the matches
        // cannot come from later on the screen.
        var opened = output.After("tap Deschide comanda").Split("#gridExtraTools")[0];
        // The reopened order shows in the picker with its number and total.
        Assert.Contains("Button \"Comanda 1 - 18.00\" #buttonPickerComanda", opened);
        Assert.Contains("Label \"Ciorba de burta\"", opened);
        // The payment panel shows the payment's time on the 24-hour clock.
        Assert.Contains("Label \"" + DateTime.Today.ToString("dd.MM.yyyy") + " 19:52\" #layoutIncasare_Data_Numerar", output.After("tap Incasare"));
        // The receipt request set b_tiparit on the paid order.
        Assert.Equal("1", Db("select b_tiparit from comenzi where id = @comanda"));
    });

    [Fact]
    public void A_new_order_on_the_table_and_the_order_picker() => WithTables(() =>
    {
        // Order 1 gets the soup and the client (18 − 1.80 = 16.20). A new order gets a coffee,
        // then the picker switches back to order 1.
        var output = OnMasa3(Waiter, [
            "tap Ciorba de burta", .. Client,
            "tap Operatii speciale", "tap Comanda noua", "tap Cafea espresso",
            "tap #buttonPickerComanda", "tap Comanda 1 - 16.20"]);

        // A new order starts at 0.00 and becomes order 2 in the picker.
        Assert.Contains("Button \"Comanda 2 - 0.00\" #buttonPickerComanda", output.After("tap Comanda noua"));
        var added = output.After("tap Cafea espresso");
        Assert.DoesNotContain("Eroare", added);
        // The coffee goes to order 2 without error: 9.00.
        Assert.Contains("Button \"Comanda 2 - 9.00\" #buttonPickerComanda", added);
        Assert.Contains("Button \"Comanda 2 - 9.00\"", output.After("tap #buttonPickerComanda"));
        // Order 1 is listed again with the lines added in this visit, and only with them.
        var first = output.After("tap Comanda 1 - 16.20").Split("#gridExtraTools")[0];
        Assert.Contains("Label \"Ciorba de burta\"", first);
        Assert.Contains("Label \"DISCOUNT CLIENT 10%\"", first);
        Assert.DoesNotContain("Cafea espresso", first);

        // Two open orders (state D) now exist on the table.
        Assert.Equal("2", Db("select count(*) from comenzi where cod_masa = @masa and stare_comanda = 'D'"));
        Assert.Equal("9.00", Db("select total from comenzi where id = @comanda"));
        // The newest order holds only the coffee, code 302.
        Assert.Equal("302", Db("select cod_articol from comenzi_detalii where id_comanda = @comanda"));
    });

    // --- special operations -------------------------------------------------------------------------

    [Fact]
    public void Discount_on_the_total_refuses_too_much_then_applies_and_a_tip_is_added() => WithTables(() =>
    {
        // On 30 of food, a discount of 100 on the total is refused. Two Accepts follow: one closes
        // the warning, the other leaves the value dialog. Then 10% is applied, and a tip of 5 is
        // added.
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Bere 0.5l",
            "tap Operatii speciale", "tap Discount", "tap Total", "type #entryDiscount 100", "tap Accept", "tap Accept",
            "tap Procentual", "type #entryDiscount 10", "tap Accept",
            "tap Operatii speciale", "tap Bacsis", "type #entryBacsis 5", "tap Accept");

        // The first Accept triggers the warning that the discount exceeds the order.
        Assert.Contains("Valoarea discount-ului nu poate fi mai mare decat valoarea comenzii", output.After("tap Accept"));
        // After the third Accept: 30 − 3 = 27.00.
        Assert.Contains("\"Salon  |  Masa 3  |  27.00\"", output.After("tap Accept", 3));
        Assert.Contains("Label \"BACSIS\"", output.After("tap Accept", 4));

        // One DISCOUNT TOTAL line of −3.00 is written, with no line left from the refused try.
        Assert.Equal("-3.00", Db("select total from comenzi_detalii where id_comanda = @comanda and denumire_articol = 'DISCOUNT TOTAL'"));
        Assert.Equal("1", Db("select count(*) from comenzi_detalii where id_comanda = @comanda and denumire_articol starting 'DISCOUNT'"));
        // The tip line is marked both sent and served as it is written.
        Assert.Equal("5.00 1 1", Db("select total || ' ' || comandat || ' ' || servit from comenzi_detalii where id_comanda = @comanda and denumire_articol = 'BACSIS'"));
        // 27 + 5 = 32.00.
        Assert.Equal("32.00", Db("select total from comenzi where id = @comanda"));
    });

    [Fact]
    public void A_line_that_another_device_changes_updates_the_total_that_is_collected() => WithTables(() =>
    {
        // The session adds the soup and waits. Meanwhile, as if from another device, the line and
        // the order are changed to 3 portions worth 54. Then the session waits, shows the screen
        // and collects.
        var output = new HostSession(tablet: true).RunAround([.. HostSession.Login(Waiter), "tap Masa 3", "tap Ciorba de burta", "wait 2"],
            () =>
            {
                Db("update comenzi set total = 54 where id = @comanda");
                Db("update comenzi_detalii set cantitate = 3, total = 54 where id_comanda = @comanda");
            }, ["wait 4", "screen", "tap Incasare", "tap #buttonIncasareAccepta"]);

        var refreshed = output.After("screen", 2);
        Assert.Contains("Label \"Ciorba de burta\"\n        Label \"3.00\"\n        Label \"54.00\"", refreshed);
        Assert.Contains("\"Salon  |  Masa 3  |  54.00\"", refreshed);
        Assert.Contains("Comanda 1 - 54.00", refreshed);
        // The payment panel asks for 54.00, and the payment row records 54 due and 54 paid.
        Assert.Contains("Label \"54.00\" #labelIncasare_TotalDePlata", output.After("tap Incasare"));
        Assert.Equal("I", Db("select stare_comanda from comenzi where id = @comanda"));
        Assert.Equal("NUMERAR 54.00 54.00", Db("select mod_plata || ' ' || valoare || ' ' || incasat from comenzi_incasari where id_comanda = @comanda"));
    });

    [Fact]
    public void The_payment_panel_shows_the_tip_set_last_after_switching_orders() => WithTables(() =>
    {
        // A tip of 2 is set, then a tip of 5 in the payment panel. After cancelling, a new order
        // is made and order 1 is picked again (18 + 5 = 23.00) before reopening payment.
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Operatii speciale", "tap Bacsis", "type #entryBacsis 2", "tap Accept",
            "tap Incasare", "tap Adauga bacsis", "type #entryBacsis 5", "tap Accept", "tap #buttonIncasareRenunta",
            "tap Operatii speciale", "tap Comanda noua", "tap #buttonPickerComanda", "tap Comanda 1 - 23.00", "tap Incasare");

        // The second Accept confirms the 5.00 tip inside the payment panel.
        Assert.Contains("Label \"5.00\" #labelBacsis", output.After("tap Accept", 2));
        // Reopened on order 1, the panel still shows 5.00 RON.
        Assert.Contains("Label \"5.00 RON\" #labelBacsis", output.After("tap Incasare", 2));
        // Only one tip line exists, priced 5: the second tip replaced the first. min(id) is used
        // because the newest order is the empty new one.
        Assert.Equal("5.00 5.0000", Db("select list(total || ' ' || pret) from comenzi_detalii where denumire_articol = 'BACSIS' and id_comanda = (select min(id) from comenzi where cod_masa = @masa)"));
        Assert.Equal("23.00", Db("select total from comenzi where id = (select min(id) from comenzi where cod_masa = @masa)"));
    });

    [Fact]
    public void Change_waiter_checks_the_password() => WithTables(() =>
    {
        // As admin, with a beer on the order: the wrong password 9999 is refused, Accept closes
        // the message, and 1111 is confirmed.
        var output = OnMasa3(Admin,
            "tap Bere 0.5l", "tap Operatii speciale", "tap Schimba ospatar",
            "type #entrySchimbaOspatar_Parola 9999", "tap Accept", "tap Accept",
            "type #entrySchimbaOspatar_Parola 1111", "tap Accept");

        // The first Accept gives the wrong-password message.
        Assert.Contains("Parola gresita!", output.After("tap Accept"));
        // The third Accept confirms the transfer.
        Assert.Contains("Comanda a fost transferata ospatarului Ion Popescu.", output.After("tap Accept", 3));
        // The order now belongs to waiter 2.
        Assert.Equal("2", Db("select cod_ospatar from comenzi where id = @comanda"));
    });

    [Fact]
    public void Cancel_order_after_confirmation() => WithTables(() =>
    {
        // Cancelling the order asks for confirmation before doing anything.
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Operatii speciale", "tap Anuleaza comanda", "tap DA");

        Assert.Contains("Sigur doriti sa anulati comanda?", output.After("tap Anuleaza comanda"));
        // Confirming frees the table.
        Assert.Contains("Label \"Masa 3\"\n        Label \"Libera\"", output.After("tap DA"));
        // A cancelled order keeps its row with state A and a total of 0.00, and its soup line
        // stays with anulat = 1.
        Assert.Equal("A 0.00", Db("select stare_comanda || ' ' || total from comenzi where id = @comanda"));
        Assert.Equal("1", Line("101", "anulat"));
    });

    [Fact]
    public void Transfer_items_to_a_new_order() => WithTables(() =>
    {
        // Opens the product transfer, selects the beer, moves it with the arrow and accepts.
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Bere 0.5l", "tap Operatii speciale", "tap Transfera produse",
            "tap Bere 0.5l", "tap arrowright.png", "tap #buttonTransferAcceptare");

        // Before a move, the target is a "Comanda noua".
        Assert.Contains("Button \"Comanda noua\" #transferaArticol_selectedButoaneComanda", output.After("tap Transfera produse"));
        // After the move, the target has become "Comanda 2".
        Assert.Contains("Button \"Comanda 2\" #transferaArticol_selectedButoaneComanda", output.After("tap arrowright.png"));
        // Accepting shows order 2, worth 12.00, in the picker.
        Assert.Contains("Button \"Comanda 2 - 12.00\" #buttonPickerComanda", output.After("tap #buttonTransferAcceptare"));

        // Totals listed in id order: the soup stays in order 1 at 18.00, and the beer is in order
        // 2 at 12.00.
        Assert.Equal("18.00 12.00", Db("select list(total, ' ') from (select total from comenzi where cod_masa = @masa order by id)"));
        // The newest order holds the beer with quantity 1.
        Assert.Equal("304 1.000", Db("select cod_articol || ' ' || cantitate from comenzi_detalii where id_comanda = @comanda"));
    });

    [Fact]
    public void Transfer_keeps_the_discount_and_tip_lines_and_drops_the_moved_line() => WithTables(() =>
    {
        // Soup 18 + beer 12 less the 10% client discount gives 27, and a tip of 5 makes 32. The
        // beer and the tip are moved to a new order, and order 1 is then picked at 15.00.
        var output = OnMasa3(Waiter, [
            "tap Ciorba de burta", "tap Bere 0.5l", .. Client,
            "tap Operatii speciale", "tap Bacsis", "type #entryBacsis 5", "tap Accept",
            "tap Operatii speciale", "tap Transfera produse", "tap Bere 0.5l", "tap arrowright.png", "tap BACSIS", "tap arrowright.png",
            "tap #buttonTransferAcceptare", "tap #buttonPickerComanda", "tap Comanda 1 - 15.00"]);

        // The tip goes with the beer; the discount stays.
        Assert.DoesNotContain("A aparut o eroare", output.After("tap #buttonTransferAcceptare"));
        // Order 1's text before #gridExtraTools keeps the discount and has neither the tip nor the
        // beer.
        var first = output.After("tap Comanda 1 - 15.00").Split("#gridExtraTools")[0];
        Assert.Contains("Label \"DISCOUNT CLIENT 10%\"", first);
        Assert.DoesNotContain("BACSIS", first);
        Assert.DoesNotContain("Bere", first);

        // Order 1: 18 − 3 = 15.00. Order 2: 12 + 5 = 17.00. The discount is not recomputed on the
        // soup alone.
        Assert.Equal("15.00 17.00", Db("select list(total, ' ') from (select total from comenzi where cod_masa = @masa order by id)"));
        // For each order in id order, its line names and quantities in name order. The discount
        // line has quantity −1, and the orders are joined by " | ".
        Assert.Equal("Ciorba de burta 1.000, DISCOUNT CLIENT 10% -1.000 | BACSIS 1.000, Bere 0.5l 1.000", Db("select list(l, ' | ') from (select (select list(denumire_articol || ' ' || cantitate, ', ') " +
            "from (select * from comenzi_detalii where id_comanda = c.id order by denumire_articol)) l from comenzi c where cod_masa = @masa order by id)"));
        // The sums of the lines that are not cancelled match the stored totals.
        Assert.Equal("15.00 17.00", Db("select list(t, ' ') from (select (select sum(total) from comenzi_detalii where id_comanda = c.id and anulat = 0) t from comenzi c where cod_masa = @masa order by id)"));
    });

    [Fact]
    public void Declining_to_save_a_transfer_keeps_both_orders() => WithTables(() =>
    {
        // Order 1 has two soups (36), order 2 a beer (12). From order 1, one soup is moved toward
        // a new order. Cancelling the transfer is then answered with "Nu" to the save prompt.
        var output = OnMasa3(Waiter,
            "type #entryCantitateAdaugare 2", "tap Ciorba de burta", "tap Operatii speciale", "tap Comanda noua", "tap Bere 0.5l",
            "tap #buttonPickerComanda", "tap Comanda 1 - 36.00", "tap Operatii speciale", "tap Transfera produse",
            "tap Ciorba de burta", "tap arrowright.png", "tap #buttonTransferRenunta", "tap Nu");

        // Cancelling a transfer with a pending move asks whether to save.
        Assert.Contains("Doriti sa salvati modificarile?", output.After("tap #buttonTransferRenunta"));
        // One of the two moved and taken back: the order shows and keeps both.
        Assert.Contains("\"Salon  |  Masa 3  |  36.00\"", output.After("tap Nu"));
        // Declining puts the moved portion back: the line again shows 2.00 and 36.00.
        Assert.Contains("Label \"Ciorba de burta\"\n      Label \"2.00\"\n      Label \"36.00\"", output.After("tap Nu"));
        // No third order was created, and the totals stay 36 and 12.
        Assert.Equal("36.00 12.00", Db("select list(total, ' ') from (select total from comenzi where cod_masa = @masa order by id)"));
        Assert.Equal("2.00", Db("select cantitate from comenzi_detalii where cod_articol = '101' and id_comanda = (select min(id) from comenzi where cod_masa = @masa)"));
        // The newest order still holds only the beer.
        Assert.Equal("304", Db("select cod_articol from comenzi_detalii where id_comanda = @comanda"));
    });

    [Fact]
    public void Product_transfer_tapped_again_closes_and_saving_on_leaving_saves_and_closes() => WithTables(() =>
    {
        // Two taps, to open the special operations and then the product transfer.
        string[] transfer = ["tap Operatii speciale", "tap Transfera produse"];
        // The transfer is opened and closed by the same button. It is opened again, one soup is
        // moved into order 2, and the cancel is answered "Da" to save.
        var output = OnMasa3(Waiter, [
            "type #entryCantitateAdaugare 2", "tap Ciorba de burta", "tap Operatii speciale", "tap Comanda noua", "tap Bere 0.5l",
            "tap #buttonPickerComanda", "tap Comanda 1 - 36.00", .. transfer, .. transfer,
            .. transfer, "tap Ciorba de burta", "tap arrowright.png", "tap #buttonTransferRenunta", "tap Da"]);

        // After the second opening tap, the transfer panel is gone.
        Assert.DoesNotContain("#stacklayoutTransferaProduse", output.After("tap Transfera produse", 2));
        // Saving also closes the panel.
        Assert.DoesNotContain("#stacklayoutTransferaProduse", output.After("tap Da"));
        // One soup of two moved into order 2: 18.00 left in order 1, and 12 + 18 = 30.00 in order
        // 2.
        Assert.Equal("18.00 30.00", Db("select list(total, ' ') from (select total from comenzi where cod_masa = @masa order by id)"));
    });

    [Fact]
    public void Transfer_one_of_the_orders_to_another_table() => WithTables(() =>
    {
        // Order 1 has the soup, and the new order 2 has the beer. From order 2, the order is
        // transferred to Masa 4.
        var output = OnMasa3(Waiter,
            "tap Ciorba de burta", "tap Operatii speciale", "tap Comanda noua", "tap Bere 0.5l",
            "tap Operatii speciale", "tap Transfera comanda", "tap Masa 4", "tap #buttonTransferAcceptare");

        // The list of target tables offers Masa 4 and leaves out the current Masa 3.
        var tables = output.After("tap Transfera comanda");
        Assert.Contains("Label \"Masa 4\"", tables);
        Assert.DoesNotContain("Label \"Masa 3\"", tables);
        // On the new table only its own orders are offered: the moved one.
        var moved = output.After("tap #buttonTransferAcceptare");
        Assert.Contains("\"Salon  |  Masa 4  |  12.00\"", moved);
        Assert.Contains("Button \"Comanda 2 - 12.00\" #buttonPickerComanda [off]", moved);

        // Masa 3's newest order is now order 1, with the soup at 18.00.
        Assert.Equal("18.00", Db("select total from comenzi where id = @comanda"));
        // The moved order takes Masa 4's location: code 1, Salon.
        Assert.Equal("1 Salon 12.00", Db("select cod_locatie || ' ' || trim(denumire_locatie) || ' ' || total from comenzi where id = @comanda", masa: 4));
    });
}
