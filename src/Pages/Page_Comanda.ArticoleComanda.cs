/*
 * Handles the article side of the order page: it pages an article table into a fixed grid of
 * tiles, loads the current table's order lines from Firebird, builds new order lines with rounded
 * VAT amounts, lists one order's lines in a stack layout, filters articles by group and warehouse
 * code, and refreshes one line's totals on screen and in the database. IncarcaArticoleMasa fills
 * _dtArticoleMasa, which CreeazaRowArticol needs for NewRow and which AfiseazaArticoleComanda
 * reads, so it has to run first. FiltreazaArticole writes _dtArticoleCautare and then hands it to
 * ActualizeazaPaginaArticole.
 */
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using System.Data;
using System.Runtime.CompilerServices;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
    /// <summary>
    /// Result of the last filter. FiltreazaArticole clears it first, so it must already hold a
    /// table; when nothing matches, it stays empty.
    /// </summary>
    DataTable _dtArticoleCautare;
    /// <summary>
    /// Order lines of the current table, keyed on ID. CreeazaRowArticol adds rows here only when
    /// asked to.
    /// </summary>
    DataTable _dtArticoleMasa;
    /// <summary>
    /// Set by AfiseazaArticoleComanda. It is true only when the order has lines and none of them is
    /// in state Comandat or Normal.
    /// </summary>
    bool comandaServita;
    /// <summary>
    /// Set by AfiseazaArticoleComanda. It is true only when the order has lines and none of them is
    /// in state Normal.
    /// </summary>
    bool comandaTransmisa;
    /// <summary>
    /// With filtreazaGrupa, this picks which prefix filters FiltreazaArticole applies and which
    /// button shows a name instead of "TOATE".
    /// </summary>
    bool filtreazaGestiune;
    bool filtreazaGrupa;
    /// <summary>
    /// Both filter codes are trimmed before they are compared, so stray spaces don't change a
    /// match.
    /// </summary>
    string filtruCodGestiune;
    string filtruCodGrupa;

    /// <summary>
    /// Fills the tiles of gridArticole with one page of rows. Example: with 12 per page and 30
    /// rows, page 2 covers rows 24 to 29, so six tiles show and the rest are hidden.
    /// </summary>
    private void ActualizeazaPaginaArticole(int pagina, DataTable articole)
    {
        int indexStart = pagina * Global.NumarArticolePagina;
        // A page past the end leaves the screen and the selected page unchanged. The first page
        // is always shown, so an empty table hides every tile.
        if (indexStart > 0 && indexStart >= articole.Rows.Count) return;
        // Clamped so the last page shows only the rows that remain.
        int indexEnd = indexStart + Global.NumarArticolePagina;
        if (indexEnd > articole.Rows.Count) indexEnd = articole.Rows.Count;
        // Recorded only after the range check has passed.
        Global.PaginaArticoleSelectata = pagina;

        int nrArticole = indexEnd - indexStart;

        //Afiseaza sau ascunde controalele articolelor
        for (int i = 0; i < gridArticole.Children.Count; i++)
        {
            // Every tile is visited, so tiles left over from a longer page are hidden.
            Grid grid = (Grid)gridArticole.Children[i];
            if (i < nrArticole)
            {
                grid.IsVisible = true;
            }
            else
            {
                grid.IsVisible = false;
            }

        }

        //Calculeaza valoarea pentru Height la RowDefinitions
        int rows;
        // Rounds the row count up. Example: 7 articles at 3 per row need 3 rows.
        if (nrArticole % Global.NumarArticolePerRand != 0)
        {
            rows = nrArticole / Global.NumarArticolePerRand + 1;
        }
        else
        {
            rows = nrArticole / Global.NumarArticolePerRand;
        }

        //Afiseaza sau ascunde liniile pentru articole
        for (int i = 0; i < gridArticole.RowDefinitions.Count; i++)
        {
            // Rows the page doesn't need get height 0, so hidden tiles take no space.
            if (i < rows) gridArticole.RowDefinitions[i].Height = 100;
            else gridArticole.RowDefinitions[i].Height = 0;
        }


        // indexStart moves forward once per tile, so tile i shows row indexStart + i, and ClassId
        // keeps that absolute row index.
        for (int i = 0; i < nrArticole; i++)
        {
            Grid gridArticol = (Grid)gridArticole.Children[i];
            gridArticol.ClassId = indexStart.ToString();
            // The row is attached to the tile and to its info button, so their handlers can read
            // the article.
            gridArticol.SetValue(AttachedProperties.DataRowProperty, articole.Rows[indexStart]);

            DataRow drArticol;
            drArticol = (gridArticol.GetValue(AttachedProperties.DataRowProperty) as DataRow);

            Label label;
            // Depends on the tile layout: child 1 is the name label and child 2 is the info
            // button.
            label = (Label)gridArticol.Children[1];
            label.Text = articole.Rows[indexStart]["denumire"].ToString().Trim();

            ImageButton imageButton = (ImageButton)gridArticol.Children[2];
            imageButton.SetValue(AttachedProperties.DataRowProperty, articole.Rows[indexStart]);
            // The flags are stored as integers in text form and parsed through Int32, so "1" gives
            // true. A non-integer value throws.
            bool nestocat = Convert.ToBoolean(Convert.ToInt32(articole.Rows[indexStart]["nestocat"].ToString().Trim()));
            bool aprovizionabil = Convert.ToBoolean(Convert.ToInt32(articole.Rows[indexStart]["aprovizionabil"].ToString().Trim()));
            bool produs = Convert.ToBoolean(Convert.ToInt32(articole.Rows[indexStart]["produs"].ToString().Trim()));

            // Only stocked articles get a colour: red when stock is zero or below, blue otherwise.
            // A non-stocked article keeps whatever icon the reused tile had before.
            if (!nestocat)
            {
                if (Convert.ToInt32(articole.Rows[indexStart]["stoc"]) <= 0) imageButton.Source = "info_red.png";
                else imageButton.Source = "info_blue.png";
            }

            indexStart++;
        }
    }

    /// <summary>
    /// Loads the lines of every order at the current table whose state is 'D', plus any orders
    /// listed in Global.IdComanda.
    /// </summary>
    private void IncarcaArticoleMasa()
    {
        // Filled apart and put in place whole, so the screen reads the old table or the filled one.
        DataTable dtArticoleMasa = new DataTable();
        FbCommand Command = Global.GetCommand();
        Command.CommandText = "SELECT cd.* from comenzi_detalii cd join comenzi c on cd.id_comanda = c.id where (c.cod_masa=@cod_masa and c.stare_comanda = 'D')";
        // Global.IdComanda is a comma-separated list of ids. Null and "-1" both mean no extra
        // orders.
        if ((Global.IdComanda ?? "-1") != "-1")
        {
            // Only the parts that parse as whole numbers are joined. Example: " 12, x,15" becomes
            // "12,15".
            string iduriComenzi = string.Join(",", Global.IdComanda.Split(',').Select(x => x.Trim()).Where(x => long.TryParse(x, out _)));
            // If no part parses, the OR clause is left out and only the table's open orders load.
            if (iduriComenzi.Length > 0) Command.CommandText += " OR c.id IN (" + iduriComenzi + ")";
        }
        Command.Parameters.Add("@cod_masa", FbDbType.VarChar).Value = Global.CodMasaCurenta;
        FbDataAdapter Adapter = new FbDataAdapter(Command);
        Adapter.Fill(dtArticoleMasa);
        // The key makes the table reject a second row with the same ID when it is added.
        dtArticoleMasa.PrimaryKey = new DataColumn[] { dtArticoleMasa.Columns["ID"] };
        _dtArticoleMasa = dtArticoleMasa;
    }

    /// <summary>
    /// Builds an order line from an article row. idComanda is a row index into DtComenziMasa, not
    /// an order id. When drArticolComanda is given, its status fields are copied; otherwise the
    /// line starts as new.
    /// </summary>
    private DataRow CreeazaRowArticol(DataRow drArticol, DataRow drArticolComanda, decimal cantitate, int idComanda, bool adaugaLaMasa)
    {
        // Commas become dots and the text is parsed with the invariant culture, so "12,5" and
        // "12.5" both give 12.5.
        decimal pret_tva = Convert.ToDecimal(drArticol["pret_tva"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
        decimal tva = Convert.ToDecimal(drArticol["tva"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
        decimal pret = Convert.ToDecimal(drArticol["pret"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);

        // pret_tva rotunjit la 2 zecimale
        decimal valoare = 0;
        decimal valoare_tva = 0;
        decimal total = 0;

        if (cantitate > 0)
        {
            // The total is rounded first and the unit prices are worked back from it. Example:
            // pret_tva 3.333, quantity 3, VAT 19 gives total 10.00, pret_tva 3.33, pret 2.7983,
            // valoare_tva 1.60 and valoare 8.40.
            total = Math.Round(pret_tva * cantitate, 2, MidpointRounding.AwayFromZero);
            pret_tva = Math.Round(total / cantitate, 2, MidpointRounding.AwayFromZero);
            pret = Math.Round(pret_tva / (1 + tva / 100), 4, MidpointRounding.AwayFromZero);
            valoare_tva = Math.Round(total * tva / (100 + tva), 2, MidpointRounding.AwayFromZero);
            // Taken as a difference, so valoare plus valoare_tva always equals total.
            valoare = total - valoare_tva;
        }
        else
        {
            // With zero or negative quantity the amounts stay 0, and pret_tva keeps the unrounded
            // article price.
            pret = Convert.ToDecimal(drArticol["pret"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
        }

        // NewRow only copies the table's schema; the row stays detached until Rows.Add.
        DataRow drNewArticol = _dtArticoleMasa.NewRow();
        try
        {
            drNewArticol["id"] = Global.GetNextID("id", "comenzi_detalii");
            // idComanda must be a valid row index in DtComenziMasa, or this line throws.
            drNewArticol["id_comanda"] = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[idComanda]["id"]);
            drNewArticol["tip_descarcare"] = "";
            drNewArticol["cod_gestiune"] = drArticol["cod_gestiune"];
            drNewArticol["cod_articol"] = drArticol["cod"];
            drNewArticol["denumire_articol"] = drArticol["denumire"];
            drNewArticol["denumire_tip"] = drArticol["den_tip"];
            drNewArticol["um"] = drArticol["um"];
            drNewArticol["tva"] = drArticol["tva"];
            drNewArticol["cantitate"] = cantitate;
            drNewArticol["pret"] = pret;
            drNewArticol["pret_tva"] = pret_tva;
            drNewArticol["valoare"] = valoare;
            drNewArticol["valoare_tva"] = valoare_tva;
            drNewArticol["total"] = total;
            drNewArticol["cont_ven"] = drArticol["cont_ven"];
            drNewArticol["cont_che"] = drArticol["cont_che"];
            drNewArticol["data_adaugare"] = DateTime.Now;
        }
        catch (Exception ex)
        {
            throw;
        }

        // The warehouse name is looked up in DtGestiuni by trimmed code. An empty code, no match
        // or an error while reading the name all leave it empty.
        if (string.IsNullOrWhiteSpace(drNewArticol["cod_gestiune"].ToString().Trim()) == false)
        {
            DataRow drGestiune = DtGestiuni.Select("cod_gestiune = '" + drNewArticol["cod_gestiune"].ToString().Trim() + "'").FirstOrDefault();
            try
            {
                if (drGestiune != null)
                {
                    drNewArticol["denumire_gestiune"] = drGestiune["denumire_gestiune"];
                }
                else
                {
                    drNewArticol["denumire_gestiune"] = string.Empty;
                }
            }
            catch
            {
                drNewArticol["denumire_gestiune"] = string.Empty;
            }
        }
        else
        {
            drNewArticol["denumire_gestiune"] = string.Empty;
        }

        // Copying from an existing line keeps its ordered, served, cancelled and prepared state
        // and its notes. A new line starts with every flag at 0 and no dates.
        if (drArticolComanda != null)
        {
            drNewArticol["comandat"] = drArticolComanda["comandat"];
            drNewArticol["data_comanda"] = drArticolComanda["data_comanda"];
            drNewArticol["servit"] = drArticolComanda["servit"];
            drNewArticol["data_servire"] = drArticolComanda["data_servire"];
            drNewArticol["anulat"] = drArticolComanda["anulat"];
            drNewArticol["preparat"] = drArticolComanda["preparat"];
            drNewArticol["specificatii"] = drArticolComanda["specificatii"];
        }
        else
        {
            drNewArticol["comandat"] = 0;
            drNewArticol["data_comanda"] = DBNull.Value;
            drNewArticol["servit"] = 0;
            drNewArticol["data_servire"] = DBNull.Value;
            drNewArticol["anulat"] = 0;
            drNewArticol["preparat"] = 0;
            drNewArticol["specificatii"] = string.Empty;
        }

        // These defaults are set on every new row, whether or not a source line was given.
        drNewArticol["n_tiparit"] = 0;
        drNewArticol["id_meniu"] = -1;
        drNewArticol["id_grup_meniu"] = -1;
        drNewArticol["nr_meniuri"] = 0;
        drNewArticol["categorie"] = string.Empty;

        // When false, the caller gets a detached row and can decide later whether to add it.
        if (adaugaLaMasa) _dtArticoleMasa.Rows.Add(drNewArticol);

        return drNewArticol;
    }

    /// <summary>
    /// Rebuilds stacklayoutArticoleComanda for the order at row index indexComanda of
    /// DtComenziMasa, and works out comandaTransmisa, comandaServita and the tip total.
    /// </summary>
    private async Task AfiseazaArticoleComanda(int indexComanda)
    {
        // With no orders, the layout, flags and tip label are left as they were.
        if (DatabaseCacheMasa.DtComenziMasa.Rows.Count == 0)
        {
            await this.ShowPopupAsyncEx("Nu exista comenzi deschise!", EDialogButtons.Accept);
            return;
        }

        try
        {
            stacklayoutArticoleComanda.Clear();
            // Both flags start true and any line can clear them. An order with no lines sets both
            // to false.
            comandaTransmisa = true;
            comandaServita = true;
            double bacsis = 0;
            // Lines are matched on the order's id, taken from its row in DtComenziMasa.
            DataRow[] result = _dtArticoleMasa.Select("id_comanda = " + DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["id"].ToString());
            if (result.Length is not 0)
            {
                int i = 1;
                for (int k = 0; k < result.Length; k++)
                {
                    DataRow dr = result[k];
                    // GetGridArticolComanda builds the tile, and its State property classifies the
                    // line.
                    Grid grid = GetGridArticolComanda(dr, Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture), "ArticoleComanda");
                    // The position counts from 1 in the order the lines were selected, not in
                    // their final place on screen.
                    grid.SetValue(AttachedProperties.ListPositionProperty, i);

                    string state = grid.GetValue(AttachedProperties.StateProperty) as string;
                    if (state == "Normal")
                    {
                        comandaTransmisa = false;
                    }
                    if (state == "Comandat" || state == "Normal")
                    {
                        comandaServita = false;
                    }
                    if (state == "Bacsis")
                    {
                        // Tip lines add their total. The label is only updated when the order has
                        // lines.
                        bacsis += Convert.ToDouble(dr["total"]);
                    }

                    i++;

                    // A linked line goes right after the tile whose id matches its id_leg. Only
                    // tiles already placed are searched, so a line whose parent comes later, or is
                    // missing, is not added. Several lines linked to the same parent end up in
                    // reverse order.
                    if (dr["id_leg"].ToString() != "-1")
                    {
                        for (int j = 0; j < stacklayoutArticoleComanda.Children.Count; j++)
                        {
                            Grid _grid = (Grid)stacklayoutArticoleComanda.Children[j];
                            DataRow _dr = (_grid.GetValue(AttachedProperties.DataRowProperty) as DataRow);
                            if (dr["id_leg"].ToString().Trim() == _dr["id"].ToString().Trim())
                            {
                                int index = stacklayoutArticoleComanda.Children.IndexOf(_grid);
                                stacklayoutArticoleComanda.Children.Insert(index + 1, grid);
                            }
                        }
                    }
                    else if (dr["denumire_articol"].ToString().Trim() == "DISCOUNT TOTAL" ||
                            dr["denumire_articol"].ToString().Contains("DISCOUNT CLIENT"))
                    {
                        // Inserting at Count appends, so discount lines go after the tiles placed
                        // so far, just as Add would.
                        stacklayoutArticoleComanda.Children.Insert(stacklayoutArticoleComanda.Children.Count, grid);
                    }
                    else
                    {
                        stacklayoutArticoleComanda.Children.Add(grid);
                    }
                }

                labelBacsis.Text = bacsis.ToString("0.00") + " RON";

            }
            else
            {
                comandaTransmisa = false;
                comandaServita = false;
            }
        }
        catch (Exception ex)
        {
            // Any error only shows a popup. Tiles and flags stay as far as they had got.
            await this.ShowPopupAsyncEx("A aparut o eroare la afisarea articolelor de pe comanda curenta!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
        }
    }

    /// <summary>
    /// Rebuilds _dtArticoleCautare from User.dtArticoleUser using the active filters, labels the
    /// filter buttons, and shows the first page of the result.
    /// </summary>
    private async Task FiltreazaArticole()
    {
        // Cleared before filtering, so a filter that matches nothing leaves an empty table.
        _dtArticoleCautare.Clear();

        if (filtreazaGrupa || filtreazaGestiune)
        {
            // The filtering runs on a worker thread, and the table is read only after the await.
            await Task.Run(() =>
            {
                if (filtreazaGrupa && filtreazaGestiune)
                {
                    // A code matches itself or any code starting with it followed by a dot, so a
                    // group also brings in its subgroups. Example: "1" matches "1" and "1.2", but
                    // not "21.3".
                    var rows = User.dtArticoleUser.AsEnumerable().Where(x => (x.Field<string>("cod_grupa").Trim() == filtruCodGrupa.Trim() || x.Field<string>("cod_grupa").Trim().StartsWith(filtruCodGrupa.Trim() + ".")) &&
                                                                            (x.Field<string>("cod_gestiune").Trim() == filtruCodGestiune.Trim() || x.Field<string>("cod_gestiune").Trim().StartsWith(filtruCodGestiune.Trim() + ".")));
                    if (rows.Any())
                    {
                        // CopyToDataTable throws on an empty sequence, which is why the Any check
                        // comes first.
                        _dtArticoleCautare = rows.CopyToDataTable();
                    }
                }
                else if (filtreazaGrupa)
                {
                    var rows = User.dtArticoleUser.AsEnumerable().Where(x => (x.Field<string>("cod_grupa").Trim() == filtruCodGrupa.Trim() || x.Field<string>("cod_grupa").Trim().StartsWith(filtruCodGrupa.Trim() + ".")));
                    if (rows.Any())
                    {
                        _dtArticoleCautare = rows.CopyToDataTable();
                    }
                }
                else if (filtreazaGestiune)
                {
                    var rows = User.dtArticoleUser.AsEnumerable().Where(x => (x.Field<string>("cod_gestiune").Trim() == filtruCodGestiune.Trim() || x.Field<string>("cod_gestiune").Trim().StartsWith(filtruCodGestiune.Trim() + ".")));
                    if (rows.Any())
                    {
                        _dtArticoleCautare = rows.CopyToDataTable();
                    }
                }
            });
        }

        // The button of an active filter shows its name; the other one shows "TOATE".
        if (filtreazaGestiune && filtreazaGrupa)
        {
            buttonGrupe.Text = filtruDenumireGrupa;
            buttonGrupe.FontSize = 15 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            buttonGestiuni.Text = filtruDenumireGestiune;
            buttonGestiuni.FontSize = 15 * Global.UIMultiplierWidth * Global.SizeMultiplier;
        }
        else if (filtreazaGrupa)
        {
            buttonGrupe.Text = filtruDenumireGrupa;
            buttonGrupe.FontSize = 15 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            buttonGestiuni.Text = "TOATE";
            buttonGestiuni.FontSize = 15 * Global.UIMultiplierWidth * Global.SizeMultiplier;
        }
        else if (filtreazaGestiune)
        {

            buttonGestiuni.Text = filtruDenumireGestiune;
            buttonGestiuni.FontSize = 15 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            buttonGrupe.Text = "TOATE";
            buttonGrupe.FontSize = 15 * Global.UIMultiplierWidth * Global.SizeMultiplier;
        }

        // Matches are shown from page 0. With no filter, the full DtArticole is shown at the page
        // last selected. With filters but no match, page 0 of the empty table hides every tile.
        if (_dtArticoleCautare.Rows.Count > 0)
        {
            Global.CalculeazaNumarPagini(_dtArticoleCautare);
            ActualizeazaPaginaArticole(0, _dtArticoleCautare);
        }
        else if (filtreazaGrupa == false && filtreazaGestiune == false)
        {
            Global.CalculeazaNumarPagini(DatabaseCache.DtArticole);
            ActualizeazaPaginaArticole(Global.PaginaArticoleSelectata, DatabaseCache.DtArticole);
            buttonGrupe.Text = "TOATE";
            buttonGestiuni.Text = "TOATE";
        }
        else
        {
            Global.CalculeazaNumarPagini(_dtArticoleCautare);
            ActualizeazaPaginaArticole(0, _dtArticoleCautare);
        }
    }

    /// <summary>
    /// Recomputes dr's totals, then updates the first tile in parentStackLayout with the same
    /// article code, ordered and served state and a nonzero quantity. For that tile it refreshes
    /// the labels, arrow, edit bar and scroll, can write the line to the database, and attaches the
    /// article row.
    /// </summary>
    private async Task ActualizeazaButonArticolComanda(DataRow dr, StackLayout parentStackLayout, bool updateDatabase, bool animate, bool openToolbar = false)
    {
        decimal cantitate = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
        decimal pret = Convert.ToDecimal(dr["pret"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
        decimal pret_tva = Convert.ToDecimal(dr["pret_tva"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
        // The default Math.Round rounds midpoints to even. Example: pret_tva 2.50 and pret 2.1008
        // at quantity 3 give total 7.50, valoare 6.30 and valoare_tva 1.20.
        decimal total = Math.Round(pret_tva * cantitate, 2);
        decimal valoare = Math.Round(pret * cantitate, 2);
        decimal valoare_tva = Math.Round(total - valoare, 2);
        dr["total"] = total;
        dr["valoare"] = valoare;
        dr["valoare_tva"] = valoare_tva;

        // The order value is not recomputed while an article is being transferred.
        if (mod_TransferaArticol == false)
        {
            ActualizeazaValoareComanda(IndexComandaSelectata);
        }
        // The timer is restarted on every change, moved or not.
        ResetTimer_UpdateComanda();

        for (int i = 0; i < parentStackLayout.Children.Count; i++)
        {
            View child = (View)parentStackLayout.Children[i];
            DataRow _dr = (child.GetValue(AttachedProperties.DataRowProperty) as DataRow);
            // Fields are compared as trimmed text. The matched tile may belong to another line
            // with the same keys.
            if (_dr != null && _dr["cod_articol"].ToString().Trim() == dr["cod_articol"].ToString().Trim() &&
                               _dr["comandat"].ToString().Trim() == dr["comandat"].ToString().Trim() &&
                               _dr["servit"].ToString().Trim() == dr["servit"].ToString().Trim() &&
                               _dr["cantitate"].ToString().Trim() != "0")
            {
                ((Label)((Grid)child).Children[2]).Text = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00").Trim();
                ((Label)((Grid)child).Children[3]).Text = Convert.ToDecimal(dr["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00").Trim();

                // Quantity and total labels are children 2 and 3 of the tile, shown with two
                // decimals.
                if (animate == true)
                {
                    // If an arrow was already marked, it is hidden and lastArticolAdaugat stays as
                    // it is. Only when none was marked does this tile become the marked one and
                    // show its arrow.
                    if (lastArticolAdaugat != null)
                    {
                        View lastArticolArrow = (View)lastArticolAdaugat.Children[5];
                        lastArticolArrow.IsVisible = false;
                    }
                    else
                    {
                        lastArticolAdaugat = (Grid)child;
                        View lastSelectedArrow = (View)lastArticolAdaugat.Children[5];
                        lastSelectedArrow.IsVisible = true;
                        lastSelectedArrow.Opacity = 1;
                        await lastSelectedArrow.FadeTo(1, 350);
                    }
                }

                // The edit bar opens only when this tile's button is not already selected. The
                // scroll calls are not awaited.
                if (openToolbar == true && selectedArticoleComanda != (Button)((Grid)child).Children[0])
                {
                    DeschideBaraEditare((Button)((Grid)child).Children[0]);
                    scrollviewArticoleComanda.ScrollToAsync(0, selectedArticoleComanda.Y, true);
                }
                else
                {
                    scrollviewArticoleComanda.ScrollToAsync(0, child.Y, true);
                }

                // Only the bar of a new line has the decrease button; the bars of ordered, prepared
                // and served lines hold fewer children.
                if (gridBaraEditare == BaraEditare_Normal)
                {
                    // Children 2 and 3 of the bar are the decrease button and its icon. They are
                    // dimmed and the button disabled at a quantity of 1 or less.
                    if (Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) <= 1)
                    {
                        ((Button)((Grid)gridBaraEditare).Children[2]).IsEnabled = false;
                        ((Button)((Grid)gridBaraEditare).Children[2]).Opacity = 0.4;
                        ((Image)((Grid)gridBaraEditare).Children[3]).Opacity = 0.4;
                        ((Button)((Grid)gridBaraEditare).Children[2]).Background = Colors.LightGray;
                    }
                    else
                    {
                        ((Button)((Grid)gridBaraEditare).Children[2]).IsEnabled = true;
                        ((Button)((Grid)gridBaraEditare).Children[2]).Opacity = 1;
                        ((Image)((Grid)gridBaraEditare).Children[3]).Opacity = 1;
                        ((Button)((Grid)gridBaraEditare).Children[2]).Background = Colors.LightGray;
                    }
                }

                // The UPDATE runs only when updateDatabase is true. It matches on order, article
                // code, served and ordered, so every line in that order with the same keys gets
                // these values.
                FbCommand Command = Global.GetCommand();
                try
                {
                    await Task.Run(() =>
                    {
                        if (updateDatabase == true)
                        {
                            Command.CommandText = "UPDATE comenzi_detalii set cantitate = @cantitate, valoare = @valoare, valoare_tva = @valoare_tva, total = @total, specificatii = @specificatii where " +
                                                  "id_comanda = @id_comanda and cod_articol = @cod_articol and servit = @servit and comandat = @comandat";
                            Command.Parameters.Add("@cantitate", FbDbType.Numeric).Value = dr["cantitate"];
                            Command.Parameters.Add("@valoare", FbDbType.Numeric).Value = dr["valoare"];
                            Command.Parameters.Add("@valoare_tva", FbDbType.Numeric).Value = dr["valoare_tva"];
                            Command.Parameters.Add("@total", FbDbType.Numeric).Value = dr["total"];
                            Command.Parameters.Add("@specificatii", FbDbType.VarChar).Value = dr["specificatii"];
                            Command.Parameters.Add("@id_comanda", FbDbType.Integer).Value = dr["id_comanda"];
                            Command.Parameters.Add("@cod_articol", FbDbType.VarChar).Value = dr["cod_articol"];
                            Command.Parameters.Add("@servit", FbDbType.Boolean).Value = dr["servit"];
                            Command.Parameters.Add("@comandat", FbDbType.Boolean).Value = dr["comandat"];
                            Functions.OpenConnection(Command);
                            Command.ExecuteNonQuery();
                            Functions.CloseConnection(Command);
                        }
                    });
                }
                catch (Exception ex)
                {
                    // A failed write skips attaching the article row below.
                    await this.ShowPopupAsyncEx("A aparut o eroare la actualizarea articolului de pe comanda curenta!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
                    return;
                }


                // The article is looked up in DtArticole by trimmed code and kept on the tile as
                // its secondary row.
                DataRow _drArticol = DatabaseCache.DtArticole.Select("cod = '" + dr["cod_articol"].ToString().Trim() + "'").FirstOrDefault();
                if (_drArticol != null)
                {
                    ((Grid)child).SetValue(AttachedProperties.SecondaryDataRowProperty, _drArticol);
                }
                // Only the first matching tile is handled. If no tile matches, nothing after the
                // totals runs, including the database write.
                return;
            }
        }
    }
}
