/*
 * Shows, reloads, filters and validates the lines of a table's orders on the tablet order page,
 * keeping the views in stacklayoutArticoleComanda in step with the in-memory table _dtArticoleMasa
 * and the Firebird database. ExecuteUpdateComanda reloads the table's lines off the UI thread,
 * redraws the selected order and then reselects the line that was open before.
 * AfiseazaArticoleComanda rebuilds one grid per order line and recomputes the comandaTransmisa,
 * comandaServita and Bacsis summary values from the line states. FiltreazaArticole narrows
 * User.dtArticoleUser into dtArticoleCautare and drives the page buttons.
 * OperatiiSpeciale_ComandaNoua adds an order, and ValideazaComandaFermaAsync moves every "Normal"
 * line to "Comandat" in the view, in memory and in the database.
 */
using CommunityToolkit.Maui.Views;
using RentaRia.Classes;
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using System.Globalization;
using CommunityToolkit.Maui.Alerts;
using RentaRia;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using RentaRia.Pages.CustomViews;
using Microsoft.Maui.Media;
using System.Data.Common;
using Plugin.Settings.Abstractions;
using static System.Net.Mime.MediaTypeNames;
using System.Data.SqlTypes;
using System.Net.NetworkInformation;
using Microsoft.Maui.Graphics;
using System.Security.Cryptography;
using Plugin.Settings;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using System.Linq;
using Microsoft.Maui.Controls.Xaml;
using System.Timers;
using Microsoft.Maui.Controls.Internals;
using CommunityToolkit.Maui;
using Microsoft.Extensions.Logging;
using Plugin.Connectivity;
namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    /// <summary>
    /// Result of the last filter run. FiltreazaArticole clears it first and replaces it only when
    /// at least one row matches, so after a filter with no match it is an empty table.
    /// </summary>
    DataTable dtArticoleCautare;

    /// <summary>
    /// Together with filtreazaGestiune this picks the filter branch: both, either one, or neither,
    /// in which case the whole of User.dtArticoleUser is paged.
    /// </summary>
    bool filtreazaGrupa;
    bool filtreazaGestiune;
    /// <summary>
    /// Created only when an active filter finds nothing and removed and nulled as soon as a run
    /// yields rows, so the message is added to stacklayoutArticole at most once.
    /// </summary>
    Label labelMesajLipsaRezultatCautare;
    /// <summary>
    /// OperatiiSpeciale_ComandaNoua appends 0 here for each order it creates.
    /// </summary>
    List<double> meseDiscount;
    /// <summary>
    /// Matched against the trimmed cod_grupa either exactly or as a prefix followed by a dot.
    /// </summary>
    string filtruCodGrupa;
    string filtruCodGestiune;

    /// <summary>
    /// ExecuteUpdateComanda does nothing until more than 1.5 seconds are shown on this stopwatch;
    /// ResetTimer_UpdateComanda is called after a line is validated and when an update fails.
    /// </summary>
    System.Diagnostics.Stopwatch swEventUpdateComanda_Cooldown;

    //FUNCTIONS
    private async Task ExecuteUpdateComanda()
    {
        // For example, a call 1.2 seconds after the stopwatch started returns at once and nothing
        // is reloaded.
        if (swEventUpdateComanda_Cooldown.Elapsed.TotalSeconds < 1.5) { return; }

        try
        {
            // Salvare proprietati articol selectat si cautare
            DataRow drSelectedArticol = null;
            // The selected line is remembered by its DataRow rather than by its view, so it can be
            // found again among the grids after the reload.
            if (selectedArticoleComanda != null)
            {
                if (((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.DataRowProperty) is DataRow dr)
                {
                    drSelectedArticol = dr;
                }
            }

            //reincarcare articole comanda
            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
            {
                // IncarcaArticoleMasa runs on a pool thread; the picker and value updates after
                // the await touch views and so run once it has finished.
                await Task.Run(() =>
                {
                    IncarcaArticoleMasa();
                });
                // refreshUpdateEvent is false here, the reverse of the call made when a new order
                // is created.
                PickerComanda_UpdateComanda(IndexComandaSelectata, actualizeazaArticole: true, refreshUpdateEvent: false);
                ActualizeazaValoareComanda(IndexComandaSelectata);
            }

            //Reselectare articol
            if (drSelectedArticol != null)
            {
                // Lines are matched on the trimmed name and the comandat, servit, preparat and
                // anulat columns, not on id, and the first match wins. With two lines alike in all
                // five columns, the edit bar opens on the upper one.
                foreach (View v in stacklayoutArticoleComanda.Children)
                {
                    Grid gridArticolComanda = (Grid)v;
                    if (gridArticolComanda != null)
                    {
                        if (gridArticolComanda.GetValue(AttachedProperties.DataRowProperty) is DataRow dr)
                        {
                            if (dr["denumire_articol"].ToString().Trim() == drSelectedArticol["denumire_articol"].ToString().Trim() &&
                                dr["comandat"].ToString().Trim() == drSelectedArticol["comandat"].ToString().Trim() &&
                                dr["servit"].ToString().Trim() == drSelectedArticol["servit"].ToString().Trim() &&
                                dr["preparat"].ToString().Trim() == drSelectedArticol["preparat"].ToString().Trim() &&
                                dr["anulat"].ToString().Trim() == drSelectedArticol["anulat"].ToString().Trim())
                            {
                                // The line's Button is expected to be the first child of its grid.
                                Button btnArticol = (Button)gridArticolComanda.Children[0];
                                DeschideBaraEditare(btnArticol);
                                return;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure during reload or reselection is swallowed after this call, with no
            // message shown.
            ResetTimer_UpdateComanda();
        }
    }
    private async void AfiseazaArticoleComanda(int indexComanda)
    {
		if(DatabaseCacheMasa.DtComenziMasa.Rows.Count == 0) {
			// Without any open order there is nothing to index, so a popup is shown instead.
			await this.ShowPopupAsyncEx("Nu exista comenzi deschise!", EDialogButtons.Accept, "Eroare!");
			return;
		}

        try
        {
            //reset si parsare comenzi in comanda
            stacklayoutArticoleComanda.Children.Clear();
            // The discount line of the order shown before went with its lines; this order's own,
            // if any, is found again below.
            gridDiscountTotal = null;
            // Tips and both flags start from their "nothing pending" values; each line below can
            // only add to Bacsis or clear a flag.
            Bacsis = 0;
            comandaTransmisa = true;
            comandaServita = true;

            // Takes only the lines whose id_comanda equals the id of the order at indexComanda;
            // that id is written straight into the filter expression.
            DataRow[] dataRows = _dtArticoleMasa.Select($"id_comanda = {DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["id"]}");
            if (dataRows.Length > 0)
            {
                // Positions count from 1 in table order, even when a linked line is inserted
                // higher up in the stack.
                int i = 1;

                for (int j = 0; j < dataRows.Length; j++)
                {
                    DataRow row = dataRows[j];
                    // The quantity text is read with a dot as decimal separator, so "2,5" becomes
                    // 2.5 whatever the device culture.
                    Grid gridArticolComanda = GetGridArticolComanda(dataRows[j], Convert.ToDecimal(row["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture), "ArticoleComanda");
                    gridArticolComanda.SetValue(AttachedProperties.ListPositionProperty, i);

                    string state = gridArticolComanda.GetValue(AttachedProperties.StateProperty) as string;

                    // A "Normal" line has not been sent, so the order is not transmitted; a
                    // "Normal" or "Comandat" line has not been served. For example, lines in
                    // states "Comandat" and "Servit" leave comandaTransmisa true and
                    // comandaServita false.
                    if (state == "Normal")
                    {
                        comandaTransmisa = false;
                    }
                    if (state == "Normal" || state == "Comandat")
                    {
                        comandaServita = false;
                    }
                    // Only tip lines that are not cancelled add to Bacsis.
                    if (state == "Bacsis" && row["anulat"].ToString() != "1")
                    {
                        Bacsis += Convert.ToDouble(row["total"]);
                    }

                    i++;

                    // A line with an id_leg other than "-1" belongs under the already shown line
                    // whose id equals it and goes directly after that line. If several lines link
                    // to the same line, each new one goes right below it: with the target at index
                    // 2, the first lands at 3, and the second takes 3 and pushes the first to 4. A
                    // line whose target is not yet in the stack is not added.
                    if (row["id_leg"].ToString() != "-1")
                    {
                        for (int k = 0; k < stacklayoutArticoleComanda.Children.Count; k++)
                        {
                            Grid currentItem = (Grid)stacklayoutArticoleComanda.Children[k];

                            var itemDataRow = currentItem.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                            if (row["id_leg"].ToString().Trim() == itemDataRow["id"].ToString().Trim())
                            {
                                var currentIndexAdded = stacklayoutArticoleComanda.Children.IndexOf(currentItem);
                                stacklayoutArticoleComanda.Children.Insert(currentIndexAdded + 1, gridArticolComanda);
                            }
                        }
                    }
                    else if (row["denumire_articol"].ToString().Trim() == "DISCOUNT TOTAL" || row["denumire_articol"].ToString().Contains("DISCOUNT CLIENT"))
                    {
                        // Inserting at Count puts the discount line at the end; if several
                        // qualify, the last one processed is kept in gridDiscountTotal.
                        stacklayoutArticoleComanda.Children.Insert(stacklayoutArticoleComanda.Children.Count, gridArticolComanda);

                        
                        gridDiscountTotal = gridArticolComanda;
                    }
                    else
                    {
                        stacklayoutArticoleComanda.Children.Add(gridArticolComanda);
                    }
                }
                
                //gasire articol discount activ
                if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
                {
                    // Any uncancelled line whose name contains "DISCOUNT" becomes
                    // gridDiscountClient, the last one in the stack winning; when none matches,
                    // the earlier value is left as it was.
                    foreach (View v in stacklayoutArticoleComanda.Children)
                    {
                        if(v is Grid)
                        {
                            DataRow dr = v.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                            if(dr["denumire_articol"].ToString().Trim().Contains("DISCOUNT") && Convert.ToInt32(dr["anulat"]) == 0)
                            {
                                gridDiscountClient = (Grid)v;
                            }
                        }
                    }

                    //gasire discount client la mese cu client
                    {
                        // The percentage comes from the client whose cod equals the order's
                        // cod_client; with no match ProcentDiscountClient keeps its previous
                        // value. This lookup runs only for orders that have lines.
                        foreach (DataRow row in DatabaseCache.DtClienti.Rows)
                        {
                            if (row["cod"].ToString().Trim() == DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["cod_client"].ToString().Trim())
                            {
                                ProcentDiscountClient = Convert.ToDecimal(row["discount"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
            else
            {
                // An order with no lines counts as neither transmitted nor served.
                comandaTransmisa = false;
                comandaServita = false;
            }
        }
        catch (Exception ex)
        {

        }
    }
    private async Task FiltreazaArticole()
    {
        // The result table is emptied before the new search, so a run with no matches leaves it
        // empty.
        dtArticoleCautare.Clear();
        // The cover stays up while filtering and paging run and is hidden at the end.
        gridCoverArticole.IsVisible = true;
        if (filtreazaGrupa || filtreazaGestiune)
        {
            await Task.Run(() =>
            {
                if (filtreazaGrupa == true && filtreazaGestiune == true)
                {
                    // A code matches when it is equal to the filter code or starts with the filter
                    // code followed by a dot. For example, filter "1" matches "1" and "1.2" but not
                    // "11.3".
                    var filteredResults = from myRow in User.dtArticoleUser.AsEnumerable()
                                          where (myRow.Field<string>("cod_grupa").Trim() == filtruCodGrupa || myRow.Field<string>("cod_grupa").Trim().StartsWith(filtruCodGrupa + ".")) &&
                                                (myRow.Field<string>("cod_gestiune").Trim() == filtruCodGestiune || myRow.Field<string>("cod_gestiune").Trim().StartsWith(filtruCodGestiune + "."))
                                          select myRow;

                    // CopyToDataTable throws when the sequence has no rows, hence the Any check
                    // before it.
                    if (filteredResults.Any())
                    {
                        dtArticoleCautare = filteredResults.CopyToDataTable();
                    }
                }
                else if (filtreazaGrupa == true)
                {
                    var filteredResults = from myRow in User.dtArticoleUser.AsEnumerable()
                                          where myRow.Field<string>("cod_grupa").Trim() == filtruCodGrupa || myRow.Field<string>("cod_grupa").Trim().StartsWith(filtruCodGrupa + ".")
                                          select myRow;

                    if (filteredResults.Any())
                    {
                        dtArticoleCautare = filteredResults.CopyToDataTable();
                    }
                }
                else if (filtreazaGestiune == true)
                {
                    var filteredResults = from myRow in User.dtArticoleUser.AsEnumerable()
                                          where myRow.Field<string>("cod_gestiune").Trim() == filtruCodGestiune || myRow.Field<string>("cod_gestiune").Trim().StartsWith(filtruCodGestiune + ".")
                                          select myRow;

                    if (filteredResults.Any())
                    {
                        dtArticoleCautare = filteredResults.CopyToDataTable();
                    }
                }
            });
        }
        //TEXT BUTOANE PAGINA

        if (filtreazaGrupa && filtreazaGestiune)
        {
            buttonGrupe.Text = filtruDenumireGrupa;
            buttonGestiuni.Text = filtruDenumireGestiune;
        }
        if (filtreazaGrupa && !filtreazaGestiune)
        {
            buttonGrupe.Text = filtruDenumireGrupa;
            buttonGestiuni.Text = "TOATE";
        }
        if (!filtreazaGrupa && filtreazaGestiune)
        {
            buttonGestiuni.Text = filtruDenumireGestiune;
            buttonGrupe.Text = "TOATE";
        }

        //TEXT BUTOANE PAGINA - FINISH

        if (dtArticoleCautare.Rows.Count > 0)
        {
            // Each page button's text is read as its page number; buttons above Global.NumarPagini
            // are disabled. With 3 pages and buttons 1 to 5, buttons 4 and 5 are disabled.
            Global.CalculeazaNumarPagini(dtArticoleCautare);
            ActualizeazaPaginaArticole(0, dtArticoleCautare);

            for (int i = 0; i < stacklayoutButoanePagini.Children.Count; i++)
            {
                Button butonPagina = (Button)stacklayoutButoanePagini.Children[i];
                butonPagina.Background = Colors.LightGray;
                if (Convert.ToInt32(butonPagina.Text) > Global.NumarPagini)
                {
                    butonPagina.IsEnabled = false;
                }
                else
                {
                    butonPagina.IsEnabled = true;
                }
            }
            // The first page button is marked dark and becomes selectedButoanePagina, since paging
            // restarts at page 0.
            Button butonPaginaPrima = (Button)stacklayoutButoanePagini.Children.FirstOrDefault();
            if (butonPaginaPrima != null && butonPaginaPrima != null)
            {
                butonPaginaPrima.Background = Colors.DarkGray;
                selectedButoanePagina = butonPaginaPrima;
            }

            if (labelMesajLipsaRezultatCautare != null)
            {
                stacklayoutArticole.Children.Remove(labelMesajLipsaRezultatCautare);
                labelMesajLipsaRezultatCautare = null;
            }
        }
        else if (!filtreazaGestiune && !filtreazaGrupa)
        {
            // Fara filtre - toate articolele utilizatorului
            Global.CalculeazaNumarPagini(User.dtArticoleUser);
            ActualizeazaPaginaArticole(0, User.dtArticoleUser);

            for (int i = 0; i < stacklayoutButoanePagini.Children.Count; i++)
            {
                Button butonPagina = (Button)stacklayoutButoanePagini.Children[i];
                if (Convert.ToInt32(butonPagina.Text) > Global.NumarPagini)
                {
                    butonPagina.IsEnabled = false;
                }
                else
                {
                    butonPagina.IsEnabled = true;
                }
            }
            Button butonPaginaPrima = (Button)stacklayoutButoanePagini.Children.FirstOrDefault();
            if (butonPaginaPrima != null && butonPaginaPrima != null)
            {
                butonPaginaPrima.Background = Colors.DarkGray;
                selectedButoanePagina = butonPaginaPrima;
            }

            buttonGrupe.Text = "TOATE";
            buttonGestiuni.Text = "TOATE";
            
            if (labelMesajLipsaRezultatCautare != null)
            {
                stacklayoutArticole.Children.Remove(labelMesajLipsaRezultatCautare);
                labelMesajLipsaRezultatCautare = null;
            }
        }
        else
        {
            // Aici filtragul nu contine elemente, ci doar afiseaza un label cu mesaj
            Global.CalculeazaNumarPagini(dtArticoleCautare);
            ActualizeazaPaginaArticole(0, dtArticoleCautare);
            for (int i = 0; i < stacklayoutButoanePagini.Children.Count; i++)
            {
                Button butonPagina = (Button)stacklayoutButoanePagini.Children[i];
                butonPagina.IsEnabled = false;
            }

            // Aici cream label-ul cu mesajul "Cautarea nu a returnat niciun rezultat"
            if (labelMesajLipsaRezultatCautare == null)
            {
                labelMesajLipsaRezultatCautare = new Label
                {
                    Text = "Cautarea nu a returnat niciun rezultat!",
                    Margin = new Thickness(0, 25 * Global.SizeMultiplier * Global.UIMultiplierHeight, 0, 0),
                    FontSize = 18 * Global.UIMultiplierHeight * Global.SizeMultiplier,
                    HorizontalOptions = LayoutOptions.Center
                };
                stacklayoutArticole.Add(labelMesajLipsaRezultatCautare);
            }
        }
        gridCoverArticole.IsVisible = false;
    }
    private async Task OperatiiSpeciale_ComandaNoua()
    {
        // While an article or an order is being moved, no new order is created.
        if (mod_TransferaArticol || mod_TransferaComanda) { return; }

        try
        {
            // On failure the popup stays open and nothing else below runs.
            await DataBaseTransactions.CreeazaComanda(DatabaseCacheMasa.DtComenziMasa);
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx("A aparut o eroare la creearea comenzii noi!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
            return;
        }
        int indexComanda = 0;
        if (DatabaseCacheMasa.DtComenziMasa != null && DatabaseCacheMasa.DtComenziMasa.Rows != null)
        {
            // The new order is taken to be the last row of DtComenziMasa, and the picker moves to
            // it.
            indexComanda = DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1;
        }
        PickerComanda_UpdateComanda(indexComanda, actualizeazaArticole: true, refreshUpdateEvent: true);

        double tarif = 0;
        // Each new order gets its own entry in meseDiscount, starting at 0.
        meseDiscount.Add(tarif);

        if(gridArticole != null)
        {
            gridArticole.IsEnabled = true;
        }

        //Dezactivare evenimente tiparire bon
        if (fbEvent_TiparireBon != null)
        {
            // Pending receipt-print events are cancelled once a fresh order exists.
            fbEvent_TiparireBon.CancelEvents();
        }

        // The special-operations popup is closed and released so it is built again next time.
        _customPopupOperatiiSpeciale.Close();
        _customPopupOperatiiSpeciale = null;
    }
    private async Task ValideazaComandaFermaAsync(bool tiparire, bool pageCloseCheck)
    {
        //Deselectam articol,sergem fundalul + textul daca e cazul
        if (selectedArticoleComanda != null)
        {
            if (gridBaraEditare != null)
            {
                stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
            }
            selectedArticoleComanda.BackgroundColor = Colors.LightGray;
            selectedArticoleComanda = null;
        }

        //Facem articolele - normale - comandate 
        foreach (View v in stacklayoutArticoleComanda.Children)
        {
            if (v is Grid)
            {
                DataRow dr = ((Grid)v).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                string state = ((Grid)v).GetValue(AttachedProperties.StateProperty) as string;
                if (dr != null)
                {
                    // Only "Normal" lines change: their name, quantity and price labels are
                    // recoloured, their state becomes "Comandat", and the matching in-memory row
                    // and database row are updated.
                    if (state == "Normal")
                    {
                        foreach (View xView in ((Grid)v).Children)
                        {
                            if (xView is Label)
                            {
                                if (((Label)xView).StyleId == "Nume" || ((Label)xView).StyleId == "Cantitate" || ((Label)xView).StyleId == "Pret")
                                {
                                    ((Label)xView).TextColor = Color.FromArgb("255C99");
                                }
                            }
                        }
                        ((Grid)v).SetValue(AttachedProperties.StateProperty, "Comandat");
                        ResetTimer_UpdateComanda();

                        // The in-memory row gets comandat = 1 and the current time; the database
                        // gets its own DateTime.Now value, taken a moment apart.
                        DataRow[] dataRows = _dtArticoleMasa.Select($"id_comanda = {DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]}");
                        foreach (DataRow r in dataRows)
                        {
                            if (r["id"].ToString().Trim() == dr["id"].ToString().Trim())
                            {
                                r["comandat"] = 1;
                                r["data_comanda"] = DateTime.Now;
                            }
                        }

                        //update DB
                        FbConnection con = Global.GetFirebirdConnection();
                        FbCommand cmd = con.CreateCommand();
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@data_comanda", FbDbType.TimeStamp).Value = DateTime.Now;
                        cmd.Parameters.Add("@id", FbDbType.Integer).Value = dr["id"];
                        try
                        {
                            string printOption = string.Empty;
                            string printCondition = string.Empty;
                            // With printing, cprint_request = 1 is added to the update. When both
                            // boxes are visible, the later assignment wins and the condition is
                            // "and anulat = 0". _customPopupValidareComanda must be set whenever
                            // tiparire is true.
                            if (tiparire)
                            {
                                printOption = ", cprint_request = 1";
                                if (_customPopupValidareComanda.BoxviewValidareComanda_ProduseNoi.IsVisible)
                                {
                                    printCondition = "and comandat = 0";
                                }
                                if (_customPopupValidareComanda.BoxviewValidareComanda_ProduseAnulate.IsVisible)
                                {
                                    printCondition = "and anulat = 0";
                                }
                            }
                            
                            // One UPDATE per line, each on a connection opened here and closed in
                            // finally.
                            cmd.CommandText = $"UPDATE comenzi_detalii set comandat = 1, data_comanda = @data_comanda{printOption} where id = @id {printCondition}";
                            Global.OpenConnectionEx(con);
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // On failure, validation stops at this line: this grid is already
                            // "Comandat" in view and memory, later lines stay "Normal", and the
                            // popup reference and comandaTransmisa are left unchanged.
                            await this.ShowPopupAsyncEx("A aparut o eroare la validarea comenzii!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                            return;
                        }
                        finally
                        {
                            Functions.CloseConnection(con);
                        }
                    }
                }
            }
        }

        //reset custom popup
        _customPopupValidareComanda = null;

        //scoatere highlight modificat articol inainte de validare comanda
        if (lastArticolAdaugat != null)
        {
            // Child 6 of the last added line's grid is its highlight BoxView, which is hidden
            // before the grid reference is dropped.
            BoxView boxview = (BoxView)lastArticolAdaugat.Children[6];
            boxview.IsVisible = false;
            boxview.Opacity = 0;

            lastArticolAdaugat = null;
        }

        // Reached only when every "Normal" line was written without error.
        comandaTransmisa = true;

        // When asked to, the page leaves the table after validation if the first config row has
        // leave_table_after_valid_order set; the 200 ms delay comes before the page is popped.
        if (pageCloseCheck)
        {
            if (DtConfig != null && DtConfig.Rows.Count > 0)
            {
                if (Global.ParseBoolObject(DtConfig.Rows[0]["leave_table_after_valid_order"]) == true)
                {
                    await Task.Delay(200);
                    await Navigation.PopAsync();
                }
            }
        }
    }
}
