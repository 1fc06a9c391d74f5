/*
 * Shows and edits the article lines of the selected table order on a tablet, keeping three things
 * in step: the in-memory line table _dtArticoleMasa, the order rows in
 * DatabaseCacheMasa.DtComenziMasa and the Firebird tables comenzi and comenzi_detalii. Tapping an
 * article either merges it into a matching open line or builds a new row with CreeazaRowArticol. A
 * new row may first create the order and restart the per-order event listener. Each line button is
 * a Grid in stacklayoutArticoleComanda that carries its DataRow through an attached property,
 * which lets later updates find it. Quantity changes recompute the line, rewrite it and roll the
 * totals up to the order.
 */
using CommunityToolkit.Maui.Alerts;
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using RentaRia.Classes;
using static Microsoft.Maui.ApplicationModel.Permissions;
using static RentaRia.Classes.Functions;

namespace RentaRia.Pages
{
    public partial class Page_Comanda_Tableta : ContentPage
    {
        /// <summary>
        /// True once InitButoaneArticole has filled gridArticole, so later calls return at once and
        /// the grid is not filled twice.
        /// </summary>
        bool showedArticles;
        /// <summary>
        /// Firebird event listener for the selected order. UpdateComanda_StartMonitorizare creates
        /// it and UpdateComanda_StopMonitorizare disposes it, and each restart replaces the
        /// instance.
        /// </summary>
        FbRemoteEvent fbEvent_UpdateComanda;

        /// <summary>
        /// Reads the invoice number column of the selected order into a new DataTable. The order id
        /// comes from the DtComenziMasa row at IndexComandaSelectata, so that index must point at
        /// an existing row. MissingSchemaAction.Add lets Fill build the columns, and
        /// AcceptChangesDuringFill = false leaves the loaded rows in the Added state instead of
        /// Unchanged.
        /// </summary>
        DataTable IncarcaNumereFactura()
        {
            var data = new DataTable();

            var fbCommand = Global.GetCommand();
            fbCommand.CommandText = "SELECT nr_factura from comenzi where id = @id";
            fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];

            var fbAdapter = new FbDataAdapter
            {
                SelectCommand = fbCommand,
                MissingSchemaAction = MissingSchemaAction.Add,
                AcceptChangesDuringFill = false
            };

            fbAdapter.Fill(data);
            // The command is released through the shared helper once Fill has read the result.
            Functions.CloseConnection(fbCommand);

            return data;
        }
        /// <summary>
        /// Builds a comenzi_detalii line for an article, with prices and VAT taken from the article
        /// row. idComanda is a row index into DtComenziMasa, not an order id, and the id stored
        /// comes from that row. Returns null when drArticol is null. With adaugaLaMasa false the
        /// row uses the _dtArticoleMasa schema but stays detached.
        /// </summary>
        private DataRow? CreeazaRowArticol(DataRow? drArticol, DataRow? drArticolComanda, decimal cantitate, int idComanda, bool adaugaLaMasa)
        {
            if (drArticol == null)
            {
                return null;
            }

            // Each cell is turned to text, a comma separator is swapped for a dot, and the result
            // is parsed with the invariant culture, so "12,50" and "12.50" both yield 12.50.
            decimal pret_tva = Convert.ToDecimal(drArticol["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
            decimal tva = Convert.ToDecimal(drArticol["tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

            decimal valoareFara = 0;
            decimal valoareTVA = 0;
            decimal total = 0;

            decimal pretFara = Convert.ToDecimal(drArticol["pret"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

            // Example: pret_tva 10.00, tva 19 and cantitate 3 give total 30.00, pret_tva 10.00,
            // pretFara 10/1.19 = 8.4034, valoareTVA 30*19/119 = 4.79 and valoareFara 25.21. Net is
            // total minus VAT, so the two always add up to the rounded total.
            if (cantitate > 0)
            {
                total = Math.Round(pret_tva * cantitate, 2, MidpointRounding.AwayFromZero);
                // The gross unit price is recomputed from the rounded total, so the stored
                // pret_tva matches total divided by quantity to two decimals.
                pret_tva = Math.Round(total / cantitate, 2, MidpointRounding.AwayFromZero);
                pretFara = Math.Round(pret_tva / (1 + tva / 100), 4, MidpointRounding.AwayFromZero);

                valoareTVA = Math.Round(total * tva / (100 + tva), 2, MidpointRounding.AwayFromZero);

                valoareFara = total - valoareTVA;
            }
            else
            {
                // For a zero or negative quantity, total, value and VAT stay 0. Only the article's
                // net and gross unit prices are kept.
                pretFara = Convert.ToDecimal(drArticol["pret"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
            }

            var newDrComenziDetalii = _dtArticoleMasa.NewRow();
            // Every call takes a new id from Global.GetNextID for comenzi_detalii, even when the
            // row is not added to the table.
            newDrComenziDetalii["id"] = Global.GetNextID("id", "comenzi_detalii");
            newDrComenziDetalii["id_comanda"] = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[idComanda]["id"]);
            newDrComenziDetalii["tip_descarcare"] = "";
            newDrComenziDetalii["cod_gestiune"] = drArticol["cod_gestiune"];
            newDrComenziDetalii["cod_articol"] = drArticol["cod"];
            newDrComenziDetalii["denumire_articol"] = drArticol["denumire"];
            newDrComenziDetalii["denumire_tip"] = drArticol["den_tip"];
            newDrComenziDetalii["um"] = drArticol["um"];
            newDrComenziDetalii["tva"] = drArticol["tva"];
            newDrComenziDetalii["cantitate"] = cantitate;
            newDrComenziDetalii["pret"] = pretFara; //fara tva
            newDrComenziDetalii["pret_tva"] = pret_tva; //cu tva
            newDrComenziDetalii["valoare"] = valoareFara; //fara tva
            newDrComenziDetalii["valoare_tva"] = valoareTVA;
            newDrComenziDetalii["total"] = total;
            newDrComenziDetalii["cont_ven"] = drArticol["cont_ven"];
            newDrComenziDetalii["cont_che"] = drArticol["cont_che"];            
            newDrComenziDetalii["data_adaugare"] = DateTime.Now;


            // The stock location name is looked up in DtGestiuni by code. An empty code, no match
            // or an error in the lookup all leave the name empty.
            if (!String.IsNullOrWhiteSpace(newDrComenziDetalii["cod_gestiune"].ToString().Trim()))
            {
                var drGestiuni = DtGestiuni.Select("cod_gestiune = '" + newDrComenziDetalii["cod_gestiune"].ToString().Trim() + "'").FirstOrDefault();

                try
                {
                    if (drGestiuni != null)
                    {
                        newDrComenziDetalii["denumire_gestiune"] = drGestiuni["denumire_gestiune"];
                    }
                    else
                    {
                        newDrComenziDetalii["denumire_gestiune"] = string.Empty;
                    }
                }
                catch
                {
                    newDrComenziDetalii["denumire_gestiune"] = string.Empty;
                }
            }
            else
            {
                newDrComenziDetalii["denumire_gestiune"] = string.Empty;
            }

            // When an existing order line is passed, its ordered, served, cancelled and prepared
            // flags, its dates and its specifications are carried over. Otherwise the line starts
            // with all flags 0, no dates and no specifications.
            if (drArticolComanda != null)
            {
                newDrComenziDetalii["comandat"] = drArticolComanda["comandat"];
                newDrComenziDetalii["data_comanda"] = drArticolComanda["data_comanda"];
                newDrComenziDetalii["servit"] = drArticolComanda["servit"];
                newDrComenziDetalii["data_servire"] = drArticolComanda["data_servire"];
                newDrComenziDetalii["anulat"] = drArticolComanda["anulat"];
                newDrComenziDetalii["preparat"] = drArticolComanda["preparat"];
                newDrComenziDetalii["specificatii"] = drArticolComanda["specificatii"];                
            }
            else
            {
                newDrComenziDetalii["comandat"] = 0;
                newDrComenziDetalii["data_comanda"] = DBNull.Value;
                newDrComenziDetalii["servit"] = 0;
                newDrComenziDetalii["data_servire"] = DBNull.Value;
                newDrComenziDetalii["anulat"] = 0;
                newDrComenziDetalii["preparat"] = 0;
                newDrComenziDetalii["specificatii"] = string.Empty;
            }

            // The print count starts at 0, both menu ids are set to -1 and the menu count to 0.
            newDrComenziDetalii["n_tiparit"] = 0;
            newDrComenziDetalii["id_meniu"] = -1;
            newDrComenziDetalii["id_grup_meniu"] = -1;
            newDrComenziDetalii["nr_meniuri"] = 0;
            newDrComenziDetalii["categorie"] = string.Empty;

            // Only here is the row attached to _dtArticoleMasa. A row built with adaugaLaMasa
            // false stays detached from the table.
            if (adaugaLaMasa == true)
            {
                _dtArticoleMasa.Rows.Add(newDrComenziDetalii);
            }

            return newDrComenziDetalii;
        }
        /// <summary>
        /// Subscribes to the Firebird event named "refresh_bon_" followed by the selected order's
        /// id, and runs ExecuteUpdateComanda each time counts for it arrive. Open must come before
        /// QueueEvents. Because the name is built from the current id, a new order needs the
        /// listener restarted once its row exists.
        /// </summary>
        private void UpdateComanda_StartMonitorizare()
        {
            fbEvent_UpdateComanda = new FbRemoteEvent(Global.GetFirebirdConnection().ConnectionString);
            fbEvent_UpdateComanda.RemoteEventCounts += async (sender, e) =>
            {
                await ExecuteUpdateComanda();
            };

            fbEvent_UpdateComanda.Open();
            fbEvent_UpdateComanda.QueueEvents(new[] { "refresh_bon_" + DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"].ToString() });
        }
        /// <summary>
        /// Detaches and disposes the current listener. As an async void method it lets callers
        /// continue at once. Errors thrown while disposing are shown in a popup and not rethrown.
        /// </summary>
        private async void UpdateComanda_StopMonitorizare()
        {
            try
            {
                if (fbEvent_UpdateComanda != null)
                {
                    // This removes a new lambda instance, not the one added in StartMonitorizare,
                    // so the original handler stays attached. Only Dispose stops the notifications;
                    // it also ends the listener's attachment, whose kept interest made the next
                    // listener on the order fire at once and race its own queue.
                    fbEvent_UpdateComanda.RemoteEventCounts -= async (sender, e) =>
                    {
                        await ExecuteUpdateComanda();
                    };

                    fbEvent_UpdateComanda.Dispose();
                }
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la monitorizarea comenzii!"
                    + Environment.NewLine
                    + Global.GetFullErrorMessage(ex),
                    EDialogButtons.Accept,
                    "Eroare");
            }
        }
        /// <summary>
        /// Restarting the stopwatch sets the measured cooldown back to zero.
        /// ActualizeazaButonArticolComanda calls it right after a local change to the order.
        /// </summary>
        private void ResetTimer_UpdateComanda()
        {
            swEventUpdateComanda_Cooldown.Restart();
        }
        /// <summary>
        /// Fills gridArticole with one button per article, row by row, for the first
        /// NumarArticolePagina articles, or fewer if DtArticole has fewer rows. Example: with 4 per
        /// row and 10 articles, rows 0 and 1 are full and row 2 holds columns 0 and 1.
        /// </summary>
        public void InitButoaneArticole()
        {
            if (showedArticles == true)
            {
                return;
            }

            var grids = new List<Grid>();
            for (int i = 0; i < Math.Min(Global.NumarArticolePagina, DatabaseCache.DtArticole.Rows.Count); i++)
            {
                var dr = DatabaseCache.DtArticole.Rows[i];

                var grid = GetGridArticol(dr);
                grid.Margin = 1;
                // Height scales a base of 90 by both the global size multiplier and the height UI
                // multiplier.
                grid.HeightRequest = 90 * Global.SizeMultiplier * Global.UIMultiplierHeight;

                grids.Add(grid);
            }

            int r = 0;
            int c = 0;
            foreach (var grid in grids)
            {
                gridArticole.Add(grid, c, r);

                // After NumarArticolePerRand buttons, the column wraps to 0 and the row advances.
                c++;
                if (c > Global.NumarArticolePerRand - 1)
                {
                    c = 0;
                    r++;
                }
            }

            showedArticles = true;
        }
        /// <summary>
        /// Adds an article to the selected order. A line with the same code that is not ordered or
        /// served, has a positive quantity and has no specifications takes the extra quantity;
        /// otherwise a new line and button are made. The article grid is disabled while this runs.
        /// Returns true on success and false when creating the order or the line fails, which
        /// returns with the grid still disabled.
        /// </summary>
        private async Task<bool> AdaugaButonArticolComanda(DataRow drArticol, decimal cantitate)
        {
            gridArticole.IsEnabled = false;

            // listPos is the 1-based position the new button will take. When the edit bar sits in
            // the list it fills a slot that is not an article, so one is subtracted: 5 children
            // including the bar give position 5.
            int listPos = stacklayoutArticoleComanda.Children.Count + 1;
            if (gridBaraEditare != null && gridBaraEditare.Parent == stacklayoutArticoleComanda)
            {
                listPos--;
            }

            //CAUTA ARTICOL IN COMANDA, DACA NU EXISTA, CREAZA UNUL NOU
            bool addNew = true;
            // The search runs only when the table has orders. With none, a new line is always
            // created.
            if (DatabaseCacheMasa.DtComenziMasa != null && DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
            {
                DataRow? drRezultatCautare = null;
                // The DataTable.Select runs on a worker thread, and the captured result is read
                // after the await.
                await Task.Run(() =>
                {
                    drRezultatCautare = _dtArticoleMasa.Select("id_comanda = " + DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"].ToString() +
                        " AND cod_articol = '" + drArticol["cod"].ToString() + "'" +
                        " AND comandat = 0" +
                        " AND servit = 0" +
                        " and cantitate > 0" +
                        " and specificatii = ''").FirstOrDefault();
                });

                if (drRezultatCautare != null)
                {
                    // Example: an existing quantity of 2 plus 1 gives 3. The line values and order
                    // totals are then recomputed by ActualizeazaButonArticolComanda.
                    drRezultatCautare["cantitate"] = Convert.ToDecimal(drRezultatCautare["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) + cantitate;

                    bool openToolbar = false;

                    // Decides whether the edit bar must be opened on the merged line. countGBE is
                    // the bar's index among the children. Every child is cast to Grid, so the list
                    // is expected to hold only Grid children.
                    if (gridBaraEditare != null)
                    {
                        //FIND THE POSITION OF THE GRID IN THE LIST
                        int countGBE = 0;
                        foreach (Grid grid in stacklayoutArticoleComanda.Children)
                        {
                            if (grid == gridBaraEditare)
                            {
                                break;
                            }

                            countGBE++;
                        }

                        int countGrid = 0;
                        foreach (Grid grid in stacklayoutArticoleComanda.Children)
                        {
                            DataRow? dataRow = grid.GetValue(AttachedProperties.DataRowProperty) as DataRow;

                            if (dataRow == drRezultatCautare)
                            {
                                // The bar sits right after its button. If it already follows the
                                // merged line it stays in place and the toolbar is not reopened.
                                if (countGBE == countGrid + 1)
                                {
                                    continue;
                                }

                                // Otherwise the bar is removed on the main thread so it can be
                                // reopened on the merged line.
                                MainThread.BeginInvokeOnMainThread(new Action(() =>
                                {
                                    stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                                    gridBaraEditare = null;
                                }));
                                openToolbar = true;
                                break;
                            }

                            countGrid++;
                        }
                    }
                    else
                    {
                        // With no bar open, it is opened on the merged line.
                        openToolbar = true;
                    }

                    await ActualizeazaButonArticolComanda(drRezultatCautare, stacklayoutArticoleComanda, true, true, openToolbar);
                    addNew = false;

                    ((Button)gridBaraEditare.Children[2]).IsEnabled = true; //Enable the delete button


                    // A child whose id_leg equals the merged line's id is taken as that line's
                    // discount grid, and HasDiscountArticol is set.
                    foreach (Grid child in stacklayoutArticoleComanda.Children)
                    {
                        DataRow? childRow = child.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                        if (childRow != null)
                        {
                            if (childRow["id_leg"].ToString().Trim() == drRezultatCautare["id"].ToString().Trim())
                            {
                                gridDiscountClient = child;
                                HasDiscountArticol = true;
                            }
                        }
                    }

                    gridArticole.IsEnabled = true;
                }
            }

            if (addNew == true)
            {

                // In the new-line path the discount flag is cleared first.
                HasDiscountArticol = false;

                DataRow newDrArticole;
                // This row only builds the button and is never added to the table. The real line
                // comes from CreeazaRowArticol below and is attached to the grid afterwards.
                newDrArticole = _dtArticoleMasa.NewRow();
                newDrArticole["cod_articol"] = drArticol["cod"];
                newDrArticole["denumire_articol"] = drArticol["denumire"];
                newDrArticole["cantitate"] = cantitate;
                newDrArticole["pret_tva"] = drArticol["pret_tva"];
                newDrArticole["anulat"] = "0";
                
                var gridArticol = GetNewGridArticolComanda(newDrArticole, drArticol, cantitate, "ArticoleComanda");
                gridArticol.SetValue(AttachedProperties.ListPositionProperty, listPos);

                // The order exists in the database only after the first article. Monitoring is
                // restarted once it is created so the event name uses the new order id. A failure
                // here adds nothing, and the caller turns the article buttons back on.
                if (isComandaCreata == false) //INSEAMNA CA E PRIMA DATA CAND EDITEZI COMANDA
                {
                    try
                    {
                        await DataBaseTransactions.CreeazaComanda(DatabaseCacheMasa.DtComenziMasa);
                        isComandaCreata = true;

                        UpdateComanda_StopMonitorizare();
                        UpdateComanda_StartMonitorizare();
                    }
                    catch (Exception ex)
                    {
                        await this.ShowPopupAsyncEx("A aparut o eroare la crearea unei comenzi noi!"
                            + Environment.NewLine
                            + Global.GetFullErrorMessage(ex),
                            EDialogButtons.Accept,
                            "Eroare");
                        return false;
                    }
                }

                // While a total discount grid is shown, the new button goes before the last child,
                // where that grid is expected to be.
                if (gridDiscountTotal != null)
                {
                    stacklayoutArticoleComanda.Children.Insert(stacklayoutArticoleComanda.Children.Count - 1, gridArticol);
                }
                else
                {
                    stacklayoutArticoleComanda.Add(gridArticol);
                }

                // The line is created only after the order exists, so id_comanda reads the id of
                // the order just made. A null return can only come from a null article row.
                DataRow? dr = CreeazaRowArticol(drArticol, null, cantitate, IndexComandaSelectata, true);
                if (dr == null)
                {
                    return false;
                }

                gridArticol.SetValue(AttachedProperties.DataRowProperty, dr);

                // The order's value is raised by the new line before the line is written to the
                // database.
                MaresteValoareComanda(IndexComandaSelectata, dr);

                IncarcaArticolInBazaDeDate(dr);

                // Opens the edit bar on the new button unless it is already the selected one, then
                // scrolls to the selected button.
                if (selectedArticoleComanda != ((Button)gridArticol.Children[0]))
                {
                    DeschideBaraEditare((Button)gridArticol.Children[0]);
                    scrollviewArticoleComanda.ScrollToAsync(0, selectedArticoleComanda.Y, true);
                }
                else
                {
                    scrollviewArticoleComanda.ScrollToAsync(0, gridArticol.Y, true);
                }
            }

            gridArticole.IsEnabled = true;
            return true;
        }
        /// <summary>
        /// Reloads the table's lines and rebuilds per-order state, and runs synchronously.
        /// meseDiscount gets one zero per order, so its indexes line up with the DtComenziMasa
        /// rows. isComandaCreata follows whether any order exists. When orders exist, the picker,
        /// table value and header are refreshed for the selected order.
        /// </summary>
        private void RefreshComenziMasaAsync()
        {
            IncarcaArticoleMasa();

            meseDiscount = new List<double>();
            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
            {
                isComandaCreata = true;

                //FILL MESE DISCOUNT LIST
                for (int i = 0; i < DatabaseCacheMasa.DtComenziMasa.Rows.Count; i++)
                {
                    double d = 0;
                    meseDiscount.Add(d);
                }

                PickerComanda_UpdateComanda(IndexComandaSelectata, true, true);
                ActualizeazaValoareMasa();

                RefreshHeaderText(true);
            }
            else
            {
                isComandaCreata = false;

                RefreshHeaderText(false);
            }
        }
        /// <summary>
        /// Recomputes the line values from quantity and unit prices and refreshes the order totals.
        /// It then updates the matching button and, when updateDatabase is true, the
        /// comenzi_detalii row. Example: cantitate 4, pret 8.4034 and pret_tva 10 give total 40.00,
        /// valoare 33.61 and valoare_tva 6.39.
        /// </summary>
        private async Task ActualizeazaButonArticolComanda(DataRow dr, StackLayout parentStackLayout, bool updateDatabase, bool animate, bool openToolbar = false)
        {
            decimal cantitate = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
            decimal pret = Convert.ToDecimal(dr["pret"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
            decimal pret_tva = Convert.ToDecimal(dr["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

            decimal total = Math.Round(pret_tva * cantitate, 2);
            decimal valoare = Math.Round(pret * cantitate, 2);
            decimal valoare_tva = Math.Round(total - valoare, 2);

            //UPDATE DR
            dr["total"] = total;
            dr["valoare"] = valoare;
            dr["valoare_tva"] = valoare_tva;

            // While mod_TransferaArticol is true the order totals are not recomputed here.
            // ActualizeazaValoareComanda is async void, so it is not awaited.
            if (mod_TransferaArticol == false)
            {
                ActualizeazaValoareComanda(IndexComandaSelectata); //always needed cause we update dr value for a articol
            }

            ResetTimer_UpdateComanda(); //UPDATE COMANDA WILL NEVER BE CALLED BECAUSE WE UPDATE IT RIGHT BEFORE HERE

            // Only the first child whose row matches on code, status flags, id and non-zero
            // quantity text is updated. The loop breaks after it.
            for (int i = 0; i < parentStackLayout.Children.Count; i++)
            {
                var child = (View)parentStackLayout.Children[i];

                var dataRow = child.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                if (dataRow != null && dataRow["cod_articol"].ToString().Trim() == dr["cod_articol"].ToString().Trim()
                    && dataRow["comandat"].ToString().Trim() == dr["comandat"].ToString().Trim()
                    && dataRow["servit"].ToString().Trim() == dr["servit"].ToString().Trim()
                    && dataRow["cantitate"].ToString().Trim() != "0"
                    && dataRow["id"].ToString().Trim() == dr["id"].ToString().Trim()) //CAND SE APELEAZA PENTRU TOATA MASA, UPDATEAZA VIZUAL DOAR ARTICOLELE CORECTE
                {
                    ((Label)((Grid)child).Children[2]).Text = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00").Trim();
                    ((Label)((Grid)child).Children[3]).Text = Convert.ToDecimal(dr["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00").Trim();

                    // The state marker is faded in only while lastArticolAdaugat is still empty.
                    // Once it is set, each later call hides the marker of that kept grid instead.
                    if (animate == true)
                    {
                        if(lastArticolAdaugat != null)
                        {
                            View boxViewState = (View)lastArticolAdaugat.Children[6];
                            boxViewState.IsVisible = false;
                        }
                        else
                        {
                            lastArticolAdaugat = (Grid)child;
                            View boxViewState = (View)lastArticolAdaugat.Children[6];
                            boxViewState.IsVisible = true;

                            boxViewState.Opacity = 0;
                            await boxViewState.FadeTo(1, 350);
                        }
                    }

                    // The edit bar opens on this line when asked and not already open on it.
                    // Otherwise the view only scrolls to the line.
                    if (openToolbar == true && selectedArticoleComanda != ((Button)((Grid)child).Children[0]))
                    {
                        DeschideBaraEditare((Button)((Grid)child).Children[0]);
                        scrollviewArticoleComanda.ScrollToAsync(0, selectedArticoleComanda.Y, true);
                    }
                    else
                    {
                        scrollviewArticoleComanda.ScrollToAsync(0, child.Y, true);

                        // Only the bar of a new line has the decrease button; the bars of ordered,
                        // prepared and served lines hold fewer children.
                        if (gridBaraEditare == BaraEditare_Normal)
                        {
                            ((Button)gridBaraEditare.Children[2]).IsEnabled = true;
                            ((Button)gridBaraEditare.Children[2]).Opacity = 1;

                            ((Image)gridBaraEditare.Children[3]).Opacity = 1;
                        }
                    }

                    // The statement and its parameters are built only when updateDatabase is true,
                    // and Task.Run keeps the database call off the UI thread. The WHERE clause
                    // matches order, code, both status flags and id, so a line whose flags differ
                    // in the database is not updated.
                    var fbCommand = Global.GetCommand();
                    try
                    {
                        await Task.Run(() =>
                        {
                            if (updateDatabase == true)
                            {
                                fbCommand.CommandText = "UPDATE comenzi_detalii set cantitate = @cantitate, valoare = @valoare, valoare_tva = @valoare_tva, total = @total, specificatii = @specificatii where id_comanda = @id_comanda and cod_articol = @cod_articol and servit = @servit and comandat = @comandat and id = @id";
                                fbCommand.Parameters.Add("@cantitate", FbDbType.Numeric).Value = dr["cantitate"];
                                fbCommand.Parameters.Add("@valoare", FbDbType.Numeric).Value = dr["valoare"];
                                fbCommand.Parameters.Add("@valoare_tva", FbDbType.Numeric).Value = dr["valoare_tva"];
                                fbCommand.Parameters.Add("@total", FbDbType.Numeric).Value = dr["total"];
                                fbCommand.Parameters.Add("@specificatii", FbDbType.VarChar).Value = dr["specificatii"];
                                fbCommand.Parameters.Add("@id_comanda", FbDbType.Integer).Value = dr["id_comanda"];
                                fbCommand.Parameters.Add("@cod_articol", FbDbType.VarChar).Value = dr["cod_articol"];
                                fbCommand.Parameters.Add("@servit", FbDbType.Boolean).Value = dr["servit"];
                                fbCommand.Parameters.Add("@comandat", FbDbType.Boolean).Value = dr["comandat"];
                                fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = dr["id"];

                                Functions.OpenConnection(fbCommand);
                                fbCommand.ExecuteNonQuery();
                                Functions.CloseConnection(fbCommand);
                                
                                // After the write, AcceptChanges commits the pending changes of
                                // every row in _dtArticoleMasa, not only this line's.
                                var drRow = _dtArticoleMasa.Select($"id = {dr["id"]}").FirstOrDefault();
                                if (drRow != null)
                                {
                                    drRow = dr;
                                    _dtArticoleMasa.AcceptChanges();
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // On failure a popup is shown and the method returns before the article
                        // row is attached to the button.
                        await this.ShowPopupAsyncEx("A aparut o eroare la salvarea specificatiilor" + Environment.NewLine
                            + Global.GetFullErrorMessage(ex),
                            EDialogButtons.Accept,
                            "Eroare");
                        return;
                    }

                    // When the article is still in DtArticole, that row is attached to the button
                    // as its secondary row.
                    var drArticolIP = RentaRia.Classes.DatabaseCache.DtArticole.Select("cod = '" + dr["cod_articol"].ToString().Trim() + "'").FirstOrDefault();
                    if (drArticolIP != null)
                    {
                        ((Grid)child).SetValue(AttachedProperties.SecondaryDataRowProperty, drArticolIP);
                    }

                    break;
                }
            }
        }
        /// <summary>
        /// Recomputes the totals of the order at indexComanda from its lines in _dtArticoleMasa and
        /// stores them in DtComenziMasa. It then refreshes the picker and header and writes the
        /// totals to comenzi. An index past the last order returns with nothing changed. As async
        /// void it is not awaited, so a database error only shows as a popup.
        /// </summary>
        private async void ActualizeazaValoareComanda(int indexComanda)
        {
            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count < indexComanda + 1)
            {
                return;
            }

            decimal valoareTotalaComanda = 0;
            decimal totalTVAComanda = 0;

            var dtComanda = _dtArticoleMasa.Select("id_comanda = " + DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["id"].ToString());
            for (int i = 0; i < dtComanda.Length; i++)
            {
                // Cancelled lines are skipped. A line counts when its quantity is positive or, for
                // negative amounts, when its name contains DISCOUNT.
                if (dtComanda[i]["anulat"].ToString().Trim() == "0")
                {
                    if (Convert.ToDecimal(dtComanda[i]["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) > 0 || dtComanda[i]["denumire_articol"].ToString().Contains("DISCOUNT")) //Check negative amounts
                    {
                        // The gross total uses pret_tva times quantity unrounded, not the stored
                        // total column. Example: lines of 10.00 x 3 and 5.50 x 2 with VAT 4.79 and
                        // 1.76 give total 41.00, VAT 6.55 and valoare 34.45.
                        valoareTotalaComanda += Convert.ToDecimal(dtComanda[i]["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) * Convert.ToDecimal(dtComanda[i]["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                        // valoare_tva already holds the VAT of the whole line. Net is then derived
                        // as total minus this sum.
                        totalTVAComanda += Convert.ToDecimal(dtComanda[i]["valoare_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    }
                }
            }

            DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare"] = valoareTotalaComanda - totalTVAComanda;
            DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"] = valoareTotalaComanda;
            DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare_tva"] = totalTVAComanda;
            // The picker text is refreshed for the selected order, even when indexComanda names
            // another order.
            RefreshPickerComandaText(IndexComandaSelectata);
            RefreshHeaderText(true);

            var fbCommand = Global.GetCommand();
            try
            {
                // Only a row whose stare_comanda equals the value passed is updated. For an order
                // in any other state, the in-memory totals change but the database row does not.
                fbCommand.CommandText = "UPDATE comenzi set valoare = @valoare, total = @total, valoare_tva = @valoare_tva where id = @id and stare_comanda = @stare_comanda";
                fbCommand.Parameters.Add("@valoare", FbDbType.Decimal).Value = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare"];
                fbCommand.Parameters.Add("@valoare_tva", FbDbType.Decimal).Value = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare_tva"];
                fbCommand.Parameters.Add("@total", FbDbType.Decimal).Value = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"];
                fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["id"];
                fbCommand.Parameters.Add("@stare_comanda", FbDbType.VarChar).Value = 'D';

                Functions.OpenConnection(fbCommand);
                fbCommand.ExecuteNonQuery();
                Functions.CloseConnection(fbCommand);
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la actualizarea comenzii!"
                    + Environment.NewLine
                    + Global.GetFullErrorMessage(ex),
                    EDialogButtons.Accept,
                    "Eroare");
            }
        }
    }
}
