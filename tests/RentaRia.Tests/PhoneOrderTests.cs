/*
 * Drives the host through HostSession on the phone device: each case logs in, runs a command
 * script and then checks two things, the text slices that Output.After cuts from what the host
 * printed, and the rows that Scalar reads back from the shared Firebird database. The only state
 * the cases share is that database. Each case first clears the orders of Masa 1 and Masa 2. Some
 * cases then seed an already sent and served order directly in SQL, so that they begin from a
 * reopened table rather than one built through the screens.
 */
namespace RentaRia.Tests;

/// <summary>
/// The phone order screen, from the splash screen, on Masa 1 and Masa 2 of the Salon: add, edit,
/// send, serve, bill, pay, receipt, client, history, order picker and the special operations.
/// </summary>
public sealed class PhoneOrderTests : IDisposable
{
    // Each test starts and ends with no order on its tables.
    public PhoneOrderTests() => ClearTables();

    /// <summary>
    /// xUnit disposes the instance after each case, so this second clearing leaves Masa 1 and 2
    /// empty even when a case fails half way.
    /// </summary>
    public void Dispose() => ClearTables();

    /// <summary>
    /// Runs three deletes per table, and each one opens its own connection through Scalar.
    /// </summary>
    static void ClearTables()
    {
        // Only the two tables that the cases use are cleared; orders on other tables are left
        // alone.
        foreach (var masa in new[] { 1, 2 })
        {
            // The child rows go first because both deletes find their order ids through comenzi;
            // once the orders were gone, these subqueries would match nothing and the payments and
            // lines would stay behind.
            HostSession.Scalar("delete from comenzi_incasari where id_comanda in (select id from comenzi where cod_masa = @masa)", ("@masa", masa));
            HostSession.Scalar("delete from comenzi_detalii where id_comanda in (select id from comenzi where cod_masa = @masa)", ("@masa", masa));
            // The orders themselves are deleted last, after every row that pointed at them.
            HostSession.Scalar("delete from comenzi where cod_masa = @masa", ("@masa", masa));
        }
    }

    /// <summary>Logs in (the waiter unless told), runs the commands on the phone, and returns the output.</summary>
    static string Run(params string[] commands) => RunAs("1111", commands);

    /// <summary>
    /// The login commands come first, so every script starts on the tables screen. Password 1111 is
    /// the waiter whose code is 2: the first case reads cod_ospatar 2 after such a login, and the
    /// waiter-change case ends with code 2 after typing 1111.
    /// </summary>
    static string RunAs(string password, params string[] commands) =>
        new HostSession(tablet: false).Run([.. HostSession.Login(password), .. commands]);

    /// <summary>Opens Masa 1 and adds the articles from the picker.</summary>
    static string[] Add(params string[] articles) => ["tap Masa 1", .. Articles(articles)];

    /// <summary>
    /// Each call adds exactly one "tap Inapoi la comanda", which the cases count when they pass nth
    /// to After. Tapping the same article twice gives one line of quantity 2: in the item-move
    /// case, two Bere taps make 24.00.
    /// </summary>
    static string[] Articles(params string[] articles) => ["tap Adauga articol", .. articles.Select(a => "tap " + a), "tap Inapoi la comanda"];

    /// <summary>
    /// An open order on Masa 1 of the given waiter, with one Limonada (15.00) sent and served, as
    /// an earlier visit leaves it. An order made and left in one visit races the order's refresh
    /// listener, so the jobs that leave the page start from this one.
    /// </summary>
    static void SeedOrder(int ospatar = 2, int masa = 1)
    {
        // The order id is max(id) + 1, computed inside the same insert-select. The values 13.76 +
        // 1.24 = 15.00 match one Limonada. State 'D' is the open state, which the cases contrast
        // with 'I' for paid and 'A' for cancelled.
        HostSession.Scalar("insert into comenzi (id, nr_comanda, cod_masa, cod_locatie, denumire_locatie, cod_ospatar, data_comanda, valoare, valoare_tva, total, stare_comanda, preluata, data_preluare, b_tiparit, tip_doc) " +
            "select coalesce(max(id), 0) + 1, 1, @masa, 1, 'Salon', @ospatar, current_timestamp, 13.76, 1.24, 15.00, 'D', 0, current_timestamp, 0, 'NA' from comenzi", ("@masa", masa), ("@ospatar", ospatar));
        // The line finds its order by table through a subquery, so it relies on that table holding
        // only the order just inserted, which ClearTables ensures. The line is marked ordered and
        // served and not cancelled. Its price is 13.7615 net and 15 with VAT at 9.
        HostSession.Scalar("insert into comenzi_detalii (id, id_comanda, tip_descarcare, cod_gestiune, denumire_gestiune, cod_articol, denumire_articol, denumire_tip, um, tva, cantitate, pret, pret_tva, " +
            "valoare, valoare_tva, total, cont_ven, cont_che, data_adaugare, comandat, data_comanda, servit, data_servire, anulat, specificatii, n_tiparit, id_meniu, id_grup_meniu, nr_meniuri, categorie) " +
            "select coalesce(max(id), 0) + 1, (select id from comenzi where cod_masa = @masa), '', '2', 'Bar', '303', 'Limonada', 'Marfuri', 'buc', 9, 1, 13.7615, 15, 13.76, 1.24, 15, '707', '607', " +
            "current_timestamp, 1, current_timestamp, 1, current_timestamp, 0, '', 0, -1, -1, 0, '' from comenzi_detalii", ("@masa", masa));
    }

    /// <summary>
    /// After Send the host asks whether to print, so callers follow it with "tap Cu tiparire" or
    /// "tap Fara tiparire".
    /// </summary>
    static readonly string[] Send = ["tap Operatii comanda", "tap #buttonComandaFerma"];
    /// <summary>
    /// Opens the payment panel. Callers then type the amounts and pick one of the Accept buttons.
    /// </summary>
    static readonly string[] Pay = ["tap Operatii comanda", "tap #buttonIncasare"];
    /// <summary>
    /// The client SC Alfa Impex SRL carries a 10% discount. The client cases show it as a "DISCOUNT
    /// CLIENT 10%" line.
    /// </summary>
    static readonly string[] Client = ["tap Operatii comanda", "tap #buttonClient", "tap SC Alfa Impex SRL", "tap #buttonClientAccepta"];

    /// <summary>The first value of a query on Masa 1 (its orders or their lines).</summary>
    static object Masa1(string sql) => HostSession.Scalar(sql, ("@masa", 1));

    /// <summary>
    /// This sums over every order on Masa 1, so with two orders it gives their combined total.
    /// </summary>
    static decimal Total() => Convert.ToDecimal(Masa1("select sum(total) from comenzi where cod_masa = @masa"));

    /// <summary>
    /// The field text is pasted into the SQL after "d.", so a caller can pass an expression; any
    /// further columns in it must carry their own "d." alias. When no line matches, the null
    /// becomes "", which is how the cases check that a line was deleted. The Trim strips padding
    /// from char columns.
    /// </summary>
    static string Line(string field, string article) => HostSession.Scalar(
        $"select d.{field} from comenzi_detalii d join comenzi c on c.id = d.id_comanda where c.cod_masa = @masa and d.denumire_articol = @art",
        ("@masa", 1), ("@art", article))?.ToString()!.Trim() ?? "";

    /// <summary>
    /// Returns the amount counted toward the bill and the amount handed over, as "value/tendered".
    /// Example: 20 cash given against 10 due prints "10.00/20.00". When that payment mode has no
    /// row, it returns "".
    /// </summary>
    static string Payment(string mode) => HostSession.Scalar(
        "select cast(i.valoare as varchar(20)) || '/' || cast(i.incasat as varchar(20)) from comenzi_incasari i join comenzi c on c.id = i.id_comanda where c.cod_masa = @masa and i.mod_plata = @mod",
        ("@masa", 1), ("@mod", mode))?.ToString() ?? "";

    [Fact]
    public void Adding_items_creates_the_order_with_its_lines_and_totals()
    {
        // Typing 2 before tapping Bere adds one Bere line of quantity 2. That is 2 × 12.00 =
        // 24.00, next to the Limonada's 15.00.
        var output = Run([.. Add("Limonada"), "tap Adauga articol", "type #entryCantitateAdaugare 2", "tap Bere 0.5l", "tap Inapoi la comanda"]);

        // The first "tap Inapoi la comanda" comes from Add and the second ends the script, so this
        // slice is the order screen with both articles on it.
        var screen = output.After("tap Inapoi la comanda", 2);
        Assert.Contains("Salon | Masa 1 | 39.00", screen);
        Assert.Contains("Label \"24.00\"", screen);
        Assert.Equal(39.00m, Total());
        // The tax of the whole order is kept on the order row; 5.07 is read from there.
        Assert.Equal(5.07m, Convert.ToDecimal(Masa1("select valoare_tva from comenzi where cod_masa = @masa")));
        Assert.Equal("D", Masa1("select stare_comanda from comenzi where cod_masa = @masa").ToString());
        Assert.Equal(2, Convert.ToInt32(Masa1("select cod_ospatar from comenzi where cod_masa = @masa")));
        Assert.Equal(2.000m, Convert.ToDecimal(Line("cantitate", "Bere 0.5l")));
    }

    [Fact]
    public void A_quantity_that_is_not_a_number_is_refused_and_a_negative_one_adds_one()
    {
        // "abc" is refused and "tap Accept" closes the message. Then -2 is typed, and the next
        // Limonada tap still adds a single unit.
        var output = Run("tap Masa 1", "tap Adauga articol", "type #entryCantitateAdaugare abc", "tap Limonada", "tap Accept",
            "type #entryCantitateAdaugare -2", "tap Limonada", "tap Inapoi la comanda");

        // The first Limonada tap is the refused one. The second shows the table at 15.00, so one
        // unit was added.
        Assert.Contains("Cantitate nevalida!", output.After("tap Limonada"));
        Assert.Contains("Salon | Masa 1 | 15.00", output.After("tap Limonada", 2));
        Assert.Contains("Label \"Limonada\"\n    Label \"1.00\"\n    Label \"15.00\"", output.After("tap Inapoi la comanda"));
        // list() over the table's lines yields a single "1.000 15.00", so the refused attempt left
        // no line of its own.
        Assert.Equal("1.000 15.00", Masa1("select list(d.cantitate || ' ' || d.total) from comenzi_detalii d join comenzi c on c.id = d.id_comanda where c.cod_masa = @masa"));
        Assert.Equal(15.00m, Total());
    }

    [Fact]
    public void An_article_without_a_stock_location_takes_its_parent_group_s_and_keeps_it() => HostSession.WithArticleInSubgroup(() =>
    {
        // The lambda runs before WithArticleInSubgroup's finally puts the seed back. The "1
        // Bucatarie" read below was therefore written by the host while it added the article.
        var output = Run(Add("Ciorba de legume"));

        Assert.DoesNotContain("Lipsa gestiune!", output);
        Assert.Equal("1", Line("cod_gestiune", "Ciorba de legume"));
        Assert.Equal("1 Bucatarie", HostSession.Scalar("select cod_gestiune || ' ' || denumire_gestiune from articole where cod = '102'"));
    });

    [Fact]
    public void The_article_picker_searches_within_a_stock_location_and_group()
    {
        // The filters narrow step by step: first the Bucatarie location, then the Ciorbe si supe
        // group, then the search text "burta". Each After slice below is the tile list at one of
        // those steps.
        var output = Run("tap Masa 1", "tap Adauga articol", "tap #buttonGestiuni", "tap Bucatarie",
            "tap #buttonGrupe", "tap Ciorbe si supe", "type #entrySearchBox burta", "enter #entrySearchBox");

        var bucatarie = output.After("tap Bucatarie");
        Assert.Contains("Sarmale cu mamaliga", bucatarie);
        Assert.DoesNotContain("Limonada", bucatarie);
        var ciorbe = output.After("tap Ciorbe si supe");
        Assert.Contains("Ciorba de legume", ciorbe);
        Assert.DoesNotContain("Sarmale", ciorbe);
        var found = output.After("enter #entrySearchBox");
        Assert.Contains("Ciorba de burta", found);
        Assert.DoesNotContain("Ciorba de legume", found);
        // No popup may open when the search runs.
        Assert.DoesNotContain("popup CustomPopup ", found);
    }

    [Fact]
    public void Article_filters_that_match_nothing_leave_no_tiles()
    {
        // Bauturi holds the Limonada, but Bucatarie has none of that group's articles, so the
        // combined filter leaves no tiles.
        var output = Run("tap Masa 1", "tap Adauga articol", "tap #buttonGrupe", "tap Bauturi", "tap #buttonGestiuni", "tap Bucatarie");

        Assert.Contains("Limonada", output.After("tap Bauturi"));
        var none = output.After("tap Bucatarie");
        Assert.DoesNotContain("Limonada", none);
        Assert.DoesNotContain("Bere 0.5l", none);
    }

    [Fact]
    public void Editing_lines_changes_the_quantity_and_notes_and_deletes_a_line()
    {
        // "tap elimina" right after Add removes the selected Bere line. The Limonada then goes 1 +
        // 2 − 1 = 2, and its notes get Cu gheata.
        Run([.. Add("Limonada", "Bere 0.5l"), "tap elimina", "tap Limonada", "tap plus_add", "tap plus_add", "tap minus_remove",
            "tap Specificatii", "tap Cu gheata", "tap #buttonSpecificatiiAccepta"]);

        Assert.Equal(2.000m, Convert.ToDecimal(Line("cantitate", "Limonada")));
        Assert.Equal("Cu gheata", Line("specificatii", "Limonada"));
        Assert.Equal("", Line("id", "Bere 0.5l"));
        // Two Limonadas at 15.00 each make 30.00, with no Bere left on the order.
        Assert.Equal(30.00m, Total());
    }

    [Fact]
    public void Plus_on_a_line_of_a_dish_without_stock_tracking_adds_one()
    {
        // A filtered tile holds a copy of the article, so the line's article keeps its stock of 0.
        var output = Run("tap Masa 1", "tap Adauga articol", "tap #buttonGrupe", "tap Ciorbe si supe", "tap Ciorba de burta", "tap Inapoi la comanda", "tap plus_add");

        // The slice after the plus shows quantity 2.00 and no negative-stock warning.
        var screen = output.After("tap plus_add");
        Assert.DoesNotContain("Stoc negativ!", screen);
        Assert.Contains("Label \"2.00\"", screen);
        Assert.Equal(2.000m, Convert.ToDecimal(Line("cantitate", "Ciorba de burta")));
    }

    [Fact]
    public void Sending_to_the_kitchen_requests_the_ticket_and_marks_the_lines_ordered()
    {
        // Sending with Cu tiparire raises the kitchen print request on the order and on its line.
        var output = Run([.. Add("Limonada"), .. Send, "tap Cu tiparire"]);

        Assert.Contains("Validare comanda ferma", output.After("tap #buttonComandaFerma"));
        Assert.Equal(1, Convert.ToInt32(Masa1("select cprint_request from comenzi where cod_masa = @masa")));
        Assert.Equal("1", Line("comandat", "Limonada"));
        Assert.Equal("1", Line("cprint_request", "Limonada"));
    }

    [Fact]
    public void Serving_needs_a_sent_order_and_then_marks_the_lines_served()
    {
        // The first serve comes before any send and is refused; "tap Accept" closes the refusal.
        // After a send without printing, the second serve goes through.
        var output = Run([.. Add("Limonada"), "tap Operatii comanda", "tap #buttonComandaServita", "tap Accept",
            .. Send, "tap Fara tiparire", "tap Operatii comanda", "tap #buttonComandaServita"]);

        // With no nth given, After returns the slice of the first serve, which is the refused one.
        Assert.Contains("trebuie sa efectuati mai intai o comanda ferma", output.After("tap #buttonComandaServita"));
        Assert.Equal("1", Line("servit", "Limonada"));
        Assert.NotEqual("", Line("data_servire", "Limonada"));
    }

    [Fact]
    public void Serving_right_after_sending_with_print_reads_the_reloaded_lines()
    {
        // The four articles make 15.00 + 12.00 + 9.00 + 8.00 = 44.00. The serve comes straight
        // after a send with printing.
        var output = Run([.. Add("Limonada", "Bere 0.5l", "Cafea espresso", "Apa plata 0.5l"), "wait 1", .. Send, "tap Cu tiparire", "tap Operatii comanda", "tap #buttonComandaServita"]);

        Assert.DoesNotContain("Cannot find column", output);
        Assert.Contains("Label \"Limonada\"", output.After("tap #buttonComandaServita"));
        Assert.Equal("1", Line("servit", "Limonada"));
        Assert.Equal(44.00m, Total());
    }

    [Fact]
    public void A_reopened_table_shows_its_order_and_asks_for_the_bill()
    {
        // The table opens on the seeded order, with no popup. Its order picker reads "Comanda 1 -
        // 15.00".
        SeedOrder();

        var output = Run("tap Masa 1", "tap Operatii comanda", "tap #buttonNotaDePlata");

        var table = output.After("tap Masa 1");
        Assert.Contains("Label \"Limonada\"", table);
        Assert.Contains("Comanda 1 - 15.00", table);
        Assert.DoesNotContain("popup CustomPopup ", table);
        // Asking for the bill raises the bill print request on the order and on its line.
        Assert.Equal(1, Convert.ToInt32(Masa1("select nprint_request from comenzi where cod_masa = @masa")));
        Assert.Equal("1", Line("nprint_request", "Limonada"));
    }

    [Fact]
    public void A_reopened_order_shows_a_line_that_another_device_changes_and_collects_its_new_total()
    {
        SeedOrder();

        // The before-script ends on "wait 2", and the database is changed only after the host has
        // printed the "screen" that RunAround appends. The other device's update therefore lands
        // while the order is open on this one.
        var output = new HostSession(tablet: false).RunAround([.. HostSession.Login("1111"), "tap Masa 1", "wait 2"],
            () =>
            {
                Masa1("update comenzi set total = 45 where cod_masa = @masa");
                Masa1("update comenzi_detalii set cantitate = 3, total = 45 where id_comanda in (select id from comenzi where cod_masa = @masa)");
            }, ["wait 4", "screen", .. Pay, "tap Accept fara tiparire bon"]);

        // The "wait 2" slice was printed before the update and still shows quantity 1.
        Assert.Contains("Label \"Limonada\"\n    Label \"1.00\"", output.After("wait 2"));
        // The first "screen" is the one RunAround appends after the before-script. The second one
        // is in the after-script, so it shows the screen once the host has seen the new rows.
        var refreshed = output.After("screen", 2);
        Assert.Contains("Label \"Limonada\"\n    Label \"3.00\"", refreshed);
        Assert.Contains("Salon | Masa 1 | 45.00", refreshed);
        Assert.Contains("Comanda 1 - 45.00", refreshed);
        // The payment panel asks for the new 45.00. Accepting without a receipt then records cash
        // of 45.00 given and 45.00 counted.
        Assert.Contains("Label \"45.00\" #labelIncasareTotalDePlata", output.After("tap #buttonIncasare"));
        Assert.Equal("I", Masa1("select stare_comanda from comenzi where cod_masa = @masa").ToString());
        Assert.Equal("45.00/45.00", Payment("NUMERAR"));
    }

    [Fact]
    public void Payment_in_cash_and_card_closes_the_order_with_its_payments()
    {
        SeedOrder();

        // 15.00 is due. The 5.00 on card leaves 10.00 to be paid in cash, so 20.00 in cash brings
        // 10.00 back as change. Tapping the card note field moves focus off the card amount before
        // the change is read.
        var output = Run(["tap Masa 1", .. Pay, "type #entryIncasareValoareNumerar 20", "type #entryIncasareValoareCard 5",
            "tap #entryIncasareExplicatieCard", "tap Accept fara tiparire bon"]);

        Assert.Contains("Label \"10.00\" #labelIncasareRestClient", output.After("tap #entryIncasareExplicatieCard"));
        Assert.Contains("== Page_Mese", output.After("tap Accept fara tiparire bon"));
        Assert.Equal("I", Masa1("select stare_comanda from comenzi where cod_masa = @masa").ToString());
        // After payment the order is closed with state 'I' and document type 'B', and the host
        // returns to the tables page.
        Assert.Equal("B", Masa1("select tip_doc from comenzi where cod_masa = @masa").ToString()!.Trim());
        Assert.Equal("10.00/20.00", Payment("NUMERAR"));
        Assert.Equal("5.00/5.00", Payment("CARD"));
    }

    [Fact]
    public void A_partial_or_overpaid_card_payment_is_refused_and_the_panel_stays()
    {
        SeedOrder();

        // Cash of 5.00 against 15.00 due is refused as partial, and "tap Accept" closes that
        // message. The card is then set to 20.00, over the 15.00 due, and is refused because card
        // payments give no change.
        var output = Run(["tap Masa 1", .. Pay,
            "type #entryIncasareValoareNumerar 5", "tap #entryIncasareExplicatieNumerar", "tap Accept fara tiparire bon", "tap Accept",
            "tap #buttonIncasareCard", "type #entryIncasareValoareCard 20", "tap #entryIncasareExplicatieCard", "tap Accept + tiparire bon"]);

        var partial = output.After("tap Accept fara tiparire bon");
        Assert.Contains("Nu puteti face o incasare partiala!", partial);
        Assert.Contains("#gridIncasareBon", partial);
        var card = output.After("tap Accept + tiparire bon");
        Assert.Contains("modalitatile de plata care nu accepta rest", card);
        // Both times the host stays on the order page with the panel open, and the order stays
        // open.
        Assert.Contains("== Page_Comanda", card);
        Assert.Equal("D", Masa1("select stare_comanda from comenzi where cod_masa = @masa").ToString());
        // Neither attempt saved a payment, so both lookups return "".
        Assert.Equal("", Payment("NUMERAR") + Payment("CARD"));
    }

    [Fact]
    public void A_partial_payment_accepted_while_its_amount_has_focus_is_refused()
    {
        SeedOrder();

        // Here the accept comes while the cash amount still has focus, with no tap elsewhere
        // first. The partial amount is refused just as it is after a focus change.
        var output = Run(["tap Masa 1", .. Pay, "type #entryIncasareValoareNumerar 5", "tap Accept fara tiparire bon"]);

        var refused = output.After("tap Accept fara tiparire bon");
        Assert.Contains("Nu puteti face o incasare partiala!", refused);
        Assert.Contains("#gridIncasareBon", refused);
        Assert.Equal("D", Masa1("select stare_comanda from comenzi where cod_masa = @masa").ToString());
        Assert.Equal("", Payment("NUMERAR"));
    }

    [Fact]
    public void Payment_with_the_fiscal_receipt_reports_the_printed_receipt()
    {
        SeedOrder();

        // The seeded order starts with b_tiparit 0. Printing the fiscal receipt sets it to 1 and
        // closes the order as paid.
        var output = Run(["tap Masa 1", .. Pay, "tap Accept + tiparire bon"]);

        Assert.Contains("[snackbar] Bonul a fost tiparit cu succes!", output.After("tap Accept + tiparire bon"));
        Assert.Equal(1, Convert.ToInt32(Masa1("select b_tiparit from comenzi where cod_masa = @masa")));
        Assert.Equal("I", Masa1("select stare_comanda from comenzi where cod_masa = @masa").ToString());
    }

    [Fact]
    public void History_opens_a_paid_order_whose_receipt_is_printed_then_asks_before_a_reprint()
    {
        SeedOrder();
        // The taken-at time is today's midnight plus 930 minutes, which is 15:30; the history row
        // shows it that way.
        Masa1("update comenzi set stare_comanda = 'I', tip_doc = 'B', data_preluare = dateadd(930 minute to cast(current_date as timestamp)) where cod_masa = @masa");

        // "tap 15.00" picks the history row by its total. The first receipt print succeeds and
        // sets b_tiparit. The second print therefore asks before reprinting, and "tap Nu"
        // declines.
        var output = Run("tap Masa 1", "tap Operatii comanda", "tap #buttonIstoricMasa", "tap 15.00", "tap Deschide comanda",
            "tap Operatii comanda", "tap #buttonTiparireBon", "tap Operatii comanda", "tap #buttonTiparireBon", "tap Nu");

        var history = output.After("tap #buttonIstoricMasa");
        Assert.Contains("Label \"I\"", history);
        Assert.Contains(DateTime.Today.ToString("dd.MM.yyyy") + " 15:30", history);
        Assert.Contains("Label \"Limonada\"", output.After("tap Deschide comanda"));
        Assert.Contains("[snackbar] Bonul a fost tiparit cu succes!", output.After("tap #buttonTiparireBon"));
        Assert.Contains("Doriti sa il retipariti?", output.After("tap #buttonTiparireBon", 2));
        Assert.DoesNotContain("popup", output.After("tap Nu"));
        // Declining the reprint leaves the flag at 1.
        Assert.Equal(1, Convert.ToInt32(Masa1("select b_tiparit from comenzi where cod_masa = @masa")));
    }

    [Fact]
    public void Choosing_a_client_sets_it_on_the_order_with_its_discount()
    {
        SeedOrder();
        SeedOrder(masa: 2);

        // On Masa 2 the coffee and the client make 15.00 + 9.00 = 24.00, with a 2.40 discount.
        // Then "back" leads to Masa 1, whose client is set before its coffee is added.
        var output = Run(["tap Masa 2", .. Articles("Cafea espresso"), .. Client, "back", "tap Masa 1", .. Client,
            .. Articles("Cafea espresso"), "tap Cafea espresso", "tap plus_add", "tap elimina"]);

        // The first client accept was on Masa 2, so the second slice is the one for Masa 1. There
        // the 10% of 15.00 is shown as -1.50.
        var screen = output.After("tap #buttonClientAccepta", 2);
        Assert.Contains("Label \"DISCOUNT CLIENT 10%\"", screen);
        Assert.Contains("Label \"-1.50\"", screen);
        // The discount follows the lines that are added or changed after it.
        Assert.Contains("Salon | Masa 1 | 21.60", output.After("tap Inapoi la comanda", 2));
        var plus = output.After("tap plus_add");
        // The plus makes two coffees: 15.00 + 18.00 = 33.00, so the discount is -3.30 and the
        // total 29.70.
        Assert.Contains("Label \"DISCOUNT CLIENT 10%\"\n    Label \"-1.00\"\n    Label \"-3.30\"", plus);
        Assert.Contains("Salon | Masa 1 | 29.70", plus);
        // Deleting the coffee recomputes the discount from the lines that remain.
        var deleted = output.After("tap elimina");
        // "tap elimina" deletes the selected coffee line. That leaves 15.00 − 1.50 = 13.50.
        Assert.Contains("Label \"DISCOUNT CLIENT 10%\"\n    Label \"-1.00\"\n    Label \"-1.50\"", deleted);
        Assert.Contains("Salon | Masa 1 | 13.50", deleted);
        Assert.Equal("1", Masa1("select cod_client from comenzi where cod_masa = @masa").ToString()!.Trim());
        Assert.Equal("SC Alfa Impex SRL", Masa1("select denumire_client from comenzi where cod_masa = @masa").ToString()!.Trim());
        Assert.Equal(-1.50m, Convert.ToDecimal(Line("total", "DISCOUNT CLIENT 10%")));
        Assert.Equal(13.50m, Total());
        // The other table's discount line of the same name is left as it was.
        Assert.Equal(-2.40m, Convert.ToDecimal(HostSession.Scalar("select d.total from comenzi_detalii d join comenzi c on c.id = d.id_comanda " +
            "where c.cod_masa = @masa and d.denumire_articol = 'DISCOUNT CLIENT 10%'", ("@masa", 2))));
    }

    [Fact]
    public void A_client_without_a_discount_takes_the_previous_client_s_discount_off()
    {
        SeedOrder();

        // The first client brings the 10% discount. The second client, code 2, has none, so the
        // discount line is deleted and the total goes back to 15.00.
        var output = Run(["tap Masa 1", .. Client, "tap Operatii comanda", "tap #buttonClient", "tap SC Beta Trading SRL", "tap #buttonClientAccepta"]);

        var screen = output.After("tap #buttonClientAccepta", 2);
        Assert.Contains("Salon | Masa 1 | 15.00", screen);
        Assert.DoesNotContain("DISCOUNT CLIENT", screen);
        Assert.Equal("2", Masa1("select cod_client from comenzi where cod_masa = @masa").ToString()!.Trim());
        Assert.Equal("", Line("total", "DISCOUNT CLIENT 10%"));
        Assert.Equal(15.00m, Total());
    }

    [Fact]
    public void Adding_with_no_line_selected_keeps_an_article_discount_and_a_fixed_total_discount_on_a_client_order()
    {
        SeedOrder();

        // The script runs in this order. The selected Limonada gets a 10% article discount. A
        // coffee is added, the client is set, and a fixed 5.00 total discount follows. Finally the
        // plus on the coffee changes a line after all three.
        var output = Run(["tap Masa 1", "tap Limonada", "tap Operatii speciale", "tap #buttonOSDiscount", "tap #buttonDiscountTipArticol",
            "tap #buttonDiscountModProcentual", "type #entryDiscount 10", "tap #buttonDiscountAccepta", "back", .. Add("Cafea espresso"),
            .. Client, "tap Operatii speciale", "tap #buttonOSDiscount", "tap #buttonDiscountTipTotal", "tap #buttonDiscountModValoric", "type #entryDiscount 5",
            "tap #buttonDiscountAccepta", "tap Cafea espresso", "tap plus_add"]);

        Assert.DoesNotContain("[crash]", output);
        // After the plus, the fixed discount is still -5.00, and no crash marker was printed.
        Assert.Contains("Label \"DISCOUNT TOTAL\"\n    Label \"-1.00\"\n    Label \"-5.00\"", output.After("tap plus_add"));
        // The Limonada's article discount stays at 10% of 15.00.
        Assert.Equal(-1.50m, Convert.ToDecimal(Line("total", "DISCOUNT Limonada")));
        Assert.Equal(-5.00m, Convert.ToDecimal(Line("total", "DISCOUNT TOTAL")));
    }

    [Fact]
    public void An_article_discount_changed_to_a_fixed_amount_keeps_its_price_and_percent()
    {
        SeedOrder();
        // These three commands open the article-discount panel for the selected line. They are
        // used twice, once per mode.
        string[] discount = ["tap Operatii speciale", "tap #buttonOSDiscount", "tap #buttonDiscountTipArticol"];

        Run(["tap Masa 1", "tap Limonada", .. discount, "tap #buttonDiscountModProcentual", "type #entryDiscount 10", "tap #buttonDiscountAccepta",
            .. discount, "tap #buttonDiscountModValoric", "type #entryDiscount 3", "tap #buttonDiscountAccepta"]);

        // 3.00 off the Limonada's 15.00 is 20%, kept as the insert keeps it.
        Assert.Equal("-3.00 3.0000 20.00", Line("total || ' ' || d.pret || ' ' || d.p_discount", "DISCOUNT Limonada"));
        // 15.00 − 3.00 = 12.00, so the fixed amount replaced the 10% rather than adding to it.
        Assert.Equal(12.00m, Total());
    }

    [Fact]
    public void A_second_order_on_the_table_is_chosen_with_the_order_picker()
    {
        SeedOrder();

        // A new order is made with one Bere at 12.00. The picker then switches back to the first
        // order.
        var output = Run(["tap Masa 1", "tap Operatii speciale", "tap #buttonOSComandaNoua", .. Articles("Bere 0.5l"),
            "tap #buttonPickerComanda", "tap Comanda 1 - 15.00"]);

        var picker = output.After("tap #buttonPickerComanda");
        Assert.Contains("Button \"Comanda 1 - 15.00\"", picker);
        Assert.Contains("Button \"Comanda 2 - 12.00\"", picker);
        var first = output.After("tap Comanda 1 - 15.00");
        Assert.Contains("Label \"Limonada\"", first);
        Assert.DoesNotContain("Bere", first);
        // Both orders stay open on the table.
        Assert.Equal(2, Convert.ToInt32(Masa1("select count(*) from comenzi where cod_masa = @masa and stare_comanda = 'D'")));
    }

    [Fact]
    public void A_discount_and_a_tip_change_the_amount_due()
    {
        SeedOrder();

        // A 3.00 total discount comes first. Then a 2.00 tip is given, and a 5.00 tip is given
        // after it.
        var output = Run(["tap Masa 1",
            "tap Operatii speciale", "tap #buttonOSDiscount", "type #entryDiscount 3", "tap #buttonDiscountAccepta",
            "tap Operatii speciale", "tap #buttonOSBacsis", "type #entryBacsis 2", "tap #buttonBacsisAccepta",
            "tap Operatii speciale", "tap #buttonOSBacsis", "type #entryBacsis 5", "tap #buttonBacsisAccepta", .. Pay]);

        // A second tip replaces the first, on its line and in the label.
        var due = output.After("tap #buttonIncasare");
        // 15.00 − 3.00 + 5.00 = 17.00 is due.
        Assert.Contains("Label \"17.00\" #labelIncasareTotalDePlata", due);
        Assert.Contains("Label \"5.00 RON\" #labelBacsis", due);
        Assert.Equal(-3.00m, Convert.ToDecimal(Line("total", "DISCOUNT TOTAL")));
        Assert.Equal(5.00m, Convert.ToDecimal(Line("total", "BACSIS")));
        Assert.Equal(5.00m, Convert.ToDecimal(Line("pret", "BACSIS")));
        Assert.Equal(17.00m, Total());
    }

    [Fact]
    public void Changing_the_waiter_takes_a_known_password()
    {
        // The seeded order belongs to waiter 1, and the session logs in with 1234. The wrong
        // password 9999 is refused and "tap Accept" closes the message; the second try uses 1111.
        SeedOrder(ospatar: 1);

        var output = RunAs("1234", "tap Masa 1", "tap Operatii speciale", "tap #buttonOSSchimbaOspatar",
            "type #entrySchimbaOspatar_Parola 9999", "tap #buttonSchimbaOspatarAccepta", "tap Accept",
            "type #entrySchimbaOspatar_Parola 1111", "tap #buttonSchimbaOspatarAccepta");

        Assert.Contains("Parola incorecta!", output.After("tap #buttonSchimbaOspatarAccepta"));
        Assert.Contains("Comanda a fost transferata ospatarului Ion Popescu.", output.After("tap #buttonSchimbaOspatarAccepta", 2));
        // The order now belongs to waiter 2, the one that the password 1111 logs in.
        Assert.Equal(2, Convert.ToInt32(Masa1("select cod_ospatar from comenzi where cod_masa = @masa")));
    }

    [Fact]
    public void Cancelling_the_order_cancels_it_and_its_lines()
    {
        SeedOrder();

        // Cancelling asks for confirmation, and "tap Da" gives it.
        var output = Run("tap Masa 1", "tap Operatii speciale", "tap #buttonOSAnuleazaComanda", "tap Da");

        Assert.Contains("Sigur doriti sa anulati comanda?", output.After("tap #buttonOSAnuleazaComanda"));
        Assert.Contains("== Page_Mese", output.After("tap Da"));
        Assert.Equal("A", Masa1("select stare_comanda from comenzi where cod_masa = @masa").ToString());
        // The cancel marks both the order and its line as cancelled, and it deletes neither.
        Assert.Equal("1", Line("anulat", "Limonada"));
    }

    [Fact]
    public void Items_move_to_another_order_of_the_table()
    {
        SeedOrder();

        // Order 2 gets two Bere lines and a coffee, 24.00 + 9.00 = 33.00. One Bere is moved down
        // to order 1. After the save, the coffee is tapped and one more new order is made.
        var output = Run(["tap Masa 1", "tap Operatii speciale", "tap #buttonOSComandaNoua", .. Articles("Bere 0.5l", "Bere 0.5l", "Cafea espresso"),
            "tap Operatii speciale", "tap #buttonOSTransferaProduse", "tap Bere 0.5l", "tap Jos", "tap #buttonTPAccepta",
            "tap Cafea espresso", "tap Operatii speciale", "tap #buttonOSComandaNoua"]);

        var saved = output.After("tap #buttonTPAccepta");
        Assert.Contains("Comanda 2 - 21.00", saved);
        Assert.Contains("Label \"Cafea espresso\"", saved);
        // After the save the order screen works again: a tapped line gets its edit bar, and a new order is made.
        Assert.Contains("Grid #BaraEditare_Normal", output.After("tap Cafea espresso", 2));
        Assert.Contains("Button \"Comanda 3 - 0.00\" #buttonPickerComanda", output.After("tap #buttonOSComandaNoua", 2));
        Assert.Equal(3, Convert.ToInt32(Masa1("select count(*) from comenzi where cod_masa = @masa")));
        // Order 1 becomes 15.00 + 12.00 = 27.00, and order 2 keeps 12.00 + 9.00 = 21.00.
        Assert.Equal(27.00m, Convert.ToDecimal(Masa1("select total from comenzi where cod_masa = @masa and nr_comanda = 1")));
        Assert.Equal(21.00m, Convert.ToDecimal(Masa1("select total from comenzi where cod_masa = @masa and nr_comanda = 2")));
        Assert.Equal("Bere 0.5l 1.000", Masa1("select d.denumire_articol || ' ' || d.cantitate from comenzi_detalii d join comenzi c on c.id = d.id_comanda " +
            "where c.cod_masa = @masa and c.nr_comanda = 1 and d.cod_articol = '304'").ToString());
    }

    [Fact]
    public void An_item_transfer_keeps_the_discount_and_tip_lines_and_drops_the_moved_line()
    {
        SeedOrder();

        // Order 2 holds Bere 12.00 and coffee 9.00, with the client's 10%, which is -2.10, and
        // then a 5.00 tip. The coffee and the tip line are both moved down to order 1.
        var output = Run(["tap Masa 1", "tap Operatii speciale", "tap #buttonOSComandaNoua", .. Articles("Bere 0.5l", "Cafea espresso"),
            .. Client, "tap Operatii speciale", "tap #buttonOSBacsis", "type #entryBacsis 5", "tap #buttonBacsisAccepta",
            "tap Operatii speciale", "tap #buttonOSTransferaProduse", "tap Cafea espresso", "tap Jos", "tap BACSIS", "tap Jos", "tap #buttonTPAccepta"]);

        // The tip goes with the coffee; the discount stays.
        var saved = output.After("tap #buttonTPAccepta");
        Assert.Contains("Label \"DISCOUNT CLIENT 10%\"", saved);
        Assert.DoesNotContain("BACSIS", saved);
        Assert.DoesNotContain("Cafea", saved);
        Assert.DoesNotContain("A aparut o eroare", saved);
        // Order 1 becomes 15.00 + 9.00 + 5.00 = 29.00. Order 2 keeps its -2.10 discount as it was,
        // so 12.00 − 2.10 = 9.90.
        Assert.Equal("29.00 9.90", Masa1("select list(total, ' ') from (select total from comenzi where cod_masa = @masa order by nr_comanda)").ToString());
        // Each stored order total equals the sum of its uncancelled lines.
        Assert.Equal("29.00 9.90", Masa1("select list(t, ' ') from (select (select sum(total) from comenzi_detalii where id_comanda = c.id and anulat = 0) t " +
            "from comenzi c where cod_masa = @masa order by nr_comanda)").ToString());
        Assert.Equal("BACSIS 1.000, Cafea espresso 1.000, Limonada 1.000 | Bere 0.5l 1.000, DISCOUNT CLIENT 10% -1.000", Masa1("select list(l, ' | ') from (select " +
            "(select list(denumire_articol || ' ' || cantitate, ', ') from (select * from comenzi_detalii where id_comanda = c.id order by denumire_articol)) l " +
            "from comenzi c where cod_masa = @masa order by nr_comanda)").ToString());
    }

    [Fact]
    public void An_item_moved_up_whole_goes_to_the_end_of_the_current_order()
    {
        SeedOrder();

        // The Limonada is moved up from the seeded order into the new one.
        Run(["tap Masa 1", "tap Operatii speciale", "tap #buttonOSComandaNoua", .. Articles("Bere 0.5l", "Cafea espresso"),
            "tap Operatii speciale", "tap #buttonOSTransferaProduse", "tap Limonada", "tap Sus", "tap #buttonTPAccepta"]);

        // The lines are saved in the order that the list shows.
        Assert.Equal("Bere 0.5l, Cafea espresso, Limonada", Masa1("select list(trim(denumire_articol), ', ') from (select d.denumire_articol from comenzi_detalii d " +
            "join comenzi c on c.id = d.id_comanda where c.cod_masa = @masa order by d.id)").ToString());
    }

    [Fact]
    public void Declining_to_save_an_item_transfer_keeps_both_orders_as_they_were()
    {
        SeedOrder();
        // The seeded order is raised to two Limonadas, 2 × 15.00 = 30.00, so that a single unit
        // can be moved.
        Masa1("update comenzi_detalii set cantitate = 2, total = 30 where id_comanda in (select id from comenzi where cod_masa = @masa)");
        Masa1("update comenzi set total = 30 where cod_masa = @masa");

        // The script makes a new order and picks the first one again, then moves one Limonada
        // down. Three taps on Renunt follow, and the final "tap Nu" declines saving.
        var output = Run("tap Masa 1", "tap Operatii speciale", "tap #buttonOSComandaNoua", "tap #buttonPickerComanda", "tap Comanda 1 - 30.00",
            "tap Operatii speciale", "tap #buttonOSTransferaProduse", "tap Limonada", "tap Jos", "tap Renunt", "tap Renunt", "tap Renunt", "tap Nu", "tap #buttonPickerComanda");

        // The question's own Renunt goes back to the panel with the move kept.
        var back = output.After("tap Renunt", 2);
        Assert.Contains("StackLayout #stacklayoutTPComandaNoua\n    Button\n    Label \"Limonada\"", back);
        Assert.DoesNotContain("-- popup", back);
        var declined = output.After("tap Nu");
        Assert.Contains("\"Salon | Masa 1 | 30.00\"", declined);
        Assert.Contains("Label \"Limonada\"\n    Label \"2.00\"\n    Label \"30.00\"", declined);
        // The new order is still empty at 0.00 in the picker at the end.
        Assert.Contains("Button \"Comanda 2 - 0.00\"", output.After("tap #buttonPickerComanda", 2));
        Assert.Equal("30.00 0.00", Masa1("select list(total, ' ') from (select total from comenzi where cod_masa = @masa order by nr_comanda)").ToString());
        // The seeded line is unchanged at 2, with no line copied to the other order.
        Assert.Equal("Limonada 2.000", Masa1("select list(d.denumire_articol || ' ' || d.cantitate) from comenzi_detalii d join comenzi c on c.id = d.id_comanda where c.cod_masa = @masa").ToString());
    }

    [Fact]
    public void The_order_moves_to_another_table()
    {
        SeedOrder();

        // The whole order is moved to Masa 2 and confirmed.
        var output = Run("tap Masa 1", "tap Operatii speciale", "tap #buttonOSTransferaComanda", "tap Masa 2", "tap #buttonTransferComandaAccepta");

        Assert.Contains("== Page_Mese", output.After("tap #buttonTransferComandaAccepta"));
        Assert.Equal(0, Convert.ToInt32(Masa1("select count(*) from comenzi where cod_masa = @masa")));
        // The moved order keeps its location, 1 Salon. Since Masa 2 is one of the two cleared
        // tables, the order does not outlive this case.
        Assert.Equal("1 Salon", HostSession.Scalar("select cod_locatie || ' ' || trim(denumire_locatie) from comenzi where cod_masa = @masa", ("@masa", 2)));
    }
}
