/*
 * Runs the payment side of the order page: requesting the bill print, opening and filling the
 * payment panel, keeping its totals current and finishing the payment. Every handler reads the
 * selected order from DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]. The bill button
 * sets nprint_request = 1 on the qualifying detail rows in the database and then on the order row.
 * The payment button toggles mod_Incasare and fills the panel either from stored comenzi_incasari
 * rows, for an order already cashed, or with the whole total as cash. The two accept buttons call
 * FinalizeazaIncasarea, stop while comandaIncasata stays false, and otherwise leave the page.
 */
using RentaRia.Classes;
using RentaRia.CustomControls;
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using System.Net.Sockets;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls.Shapes;

namespace RentaRia.Pages
{
    public partial class Page_Comanda : ContentPage
    {
        /// <summary>
        /// True once the selected order counts as cashed; the payment panel then shows the stored
        /// amounts read-only, and the accept handlers test it after FinalizeazaIncasarea to decide
        /// whether to leave the page.
        /// </summary>
        bool comandaIncasata;
        /// <summary>
        /// Set on the first payment click that passes the checks and cleared by the next one, so
        /// each second click skips reloading the panel.
        /// </summary>
        bool mod_Incasare;


        /// <summary>
        /// Flags the order's articles and then the order itself for bill printing by setting
        /// nprint_request = 1, one UPDATE per row. Articles qualify on quantity, cancel state and,
        /// unless the configuration allows payment without an order, on being both ordered and
        /// served. The popup closes only when everything has been flagged.
        /// </summary>
        private async void buttonNotaDePlata_Clicked(object sender, EventArgs e)
        {
            // Nothing is written while the connection check fails.
            if (!Global.IsConnectionAvailable())
                return;
            if (stacklayoutArticoleComanda.Children.Count == 0)
            {
                EDialogResult result = await this.ShowPopupAsyncEx("Nu exista articole active pe comanda curenta!", EDialogButtons.Accept);
                return;
            }
            // One command serves every UPDATE in this method; only the value of its single @id
            // parameter changes between executions.
            FbCommand cmdUpdate = Global.GetCommand();
            cmdUpdate.CommandText = "UPDATE comenzi_detalii set nprint_request = 1 where id = @id";
            cmdUpdate.Parameters.Add("@id", FbDbType.Integer);
            bool itemsToModify = false;
            if (stacklayoutArticoleComanda.Children.Count > 0)
            {
                // The editing bar is detached before the foreach starts, since removing a child
                // while the collection is being enumerated would throw.
                if (gridBaraEditare != null)
                    stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                foreach (var item in stacklayoutArticoleComanda.Children)
                {
                    if (item is Grid)
                    {
                        // Each article grid carries its DataRow and a state string as attached
                        // properties; grids without a row are skipped.
                        var row = ((Grid)item).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                        var state = ((Grid)item).GetValue(AttachedProperties.StateProperty) as string;
                        if (row != null)
                        {
                            //Verificam daca configurarea permite nota de plata si pentru articolele ne-comandate sau ne-servite, sau doar pentru cele servite
                            bool acceptPaymentWithoutOrder = false;
                            // A missing or empty DtConfig leaves the flag false, so only ordered
                            // and served articles qualify.
                            if (DtConfig != null && DtConfig.Rows.Count > 0)
                                if (Global.ParseBoolObject(DtConfig.Rows[0]["accept_payment_without_order"]))
                                    acceptPaymentWithoutOrder = true;
                            if (acceptPaymentWithoutOrder)
                            {
                                // Quantity is parsed with comma replaced by a dot under the
                                // invariant culture, e.g. "1,5" becomes 1.5. Discount rows are
                                // left out here and handled in the second pass.
                                if (Convert.ToDecimal(row["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) > 0 && Convert.ToInt32(row["anulat"]) == 0 && state != "Discount")
                                {
                                    (cmdUpdate.Parameters[0]).Value = row["id"];
                                    // Each flagged row opens and closes the connection around its
                                    // own UPDATE.
                                    Functions.OpenConnection(cmdUpdate);
                                    cmdUpdate.ExecuteNonQuery();
                                    Functions.CloseConnection(cmdUpdate);
                                    itemsToModify = true;
                                }
                            }
                            else if (Convert.ToDecimal(row["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) > 0 && !Global.ParseBoolObject(row["anulat"]) && Global.ParseBoolObject(row["comandat"]) && Global.ParseBoolObject(row["servit"]) && state != "Discount")
                            {
                                (cmdUpdate.Parameters[0]).Value = row["id"];
                                Functions.OpenConnection(cmdUpdate);
                                cmdUpdate.ExecuteNonQuery();
                                Functions.CloseConnection(cmdUpdate);
                                itemsToModify = true;
                            }
                        }
                    }
                }
                // Discount rows are flagged only when at least one real article was flagged, so a
                // bill print is never requested for discounts alone.
                if (itemsToModify)
                {
                    //Se marcheaza aici si articolele discount
                    foreach (var item in stacklayoutArticoleComanda.Children)
                    {
                        if (item is Grid)
                        {
                            var row = ((Grid)item).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                            var state = ((Grid)item).GetValue(AttachedProperties.StateProperty) as string;
                            // Discount rows are flagged regardless of quantity, cancel or served
                            // state.
                            if (row != null && state == "Discount")
                            {
                                (cmdUpdate.Parameters[0]).Value = row["id"];
                                Functions.OpenConnection(cmdUpdate);
                                cmdUpdate.ExecuteNonQuery();
                                Functions.CloseConnection(cmdUpdate);
                                itemsToModify = true;
                            }
                        }
                    }
                }
                else
                {
                    // With no qualifying article the order row is not flagged and the popup stays
                    // open.
                    EDialogResult result = await this.ShowPopupAsyncEx("Pentru tiparirea notei de plata trebuie sa aveti cel putin un articol servit!", EDialogButtons.Accept);
                    return;
                }
            }
            ResetTimer_UpdateComanda();
            // The same command is reused for the order row; the @id parameter keeps index 0, so
            // only its value changes.
            cmdUpdate.CommandText = "UPDATE comenzi set nprint_request = 1 where id = @id";
            cmdUpdate.Parameters[0].Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];

            Functions.OpenConnection(cmdUpdate);
            cmdUpdate.ExecuteNonQuery();
            Functions.CloseConnection(cmdUpdate);

            // Closing and clearing the popup happens only on this success path; every early return
            // leaves it open.
            _customPopupOperatiiComandaPhone.Close();
            _customPopupOperatiiComandaPhone = null;
        }

        /// <summary>
        /// Opens the payment panel for the selected order. Payment is allowed when the order is
        /// served or the configuration accepts payment without an order. A cashed order shows its
        /// stored amounts with the accept buttons disabled; otherwise the whole total is proposed
        /// as cash.
        /// </summary>
        private async void buttonIncasare_Clicked(object sender, EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;

            if (stacklayoutArticoleComanda.Children.Count == 0)
            {
                EDialogResult result = await this.ShowPopupAsyncEx("Nu exista articole active pe comanda curenta!", EDialogButtons.Accept);
                // The empty-order path re-enables the main UI before returning.
                EnableOrDisableMainUI(true);
                return;
            }

            HideOrShowMainUI(false);

            // The operations popup is closed and the panel shown before the eligibility check
            // below.
            _customPopupOperatiiComandaPhone.Close();
            _customPopupOperatiiComandaPhone = null;
     
            gridIncasareBon.IsVisible = true;
            gridIncasareBon.IsEnabled = true;

            // Either condition is enough: the order is served, or the first config row allows
            // payment without an order.
            if (comandaServita || (DtConfig != null && DtConfig.Rows.Count > 0 && Global.ParseBoolObject(DtConfig.Rows[0]["accept_payment_without_order"])))
            {
                if (!mod_Incasare)
                {
                    //Intram in modul incasare
                    mod_Incasare = true;

                    // MissingSchemaAction.Add lets Fill create the table's columns from the query
                    // result. AcceptChangesDuringFill = false leaves the filled rows in the Added
                    // state.
                    FbCommand cmd = Global.GetCommand();
                    FbDataAdapter fbAdapter = new FbDataAdapter();
                    fbAdapter.SelectCommand = cmd;
                    fbAdapter.MissingSchemaAction = System.Data.MissingSchemaAction.Add;
                    fbAdapter.AcceptChangesDuringFill = false;

                    // For a cashed order both accept buttons are disabled so the stored payment
                    // cannot be submitted again, and the cached order row is set to state "I".
                    if (comandaIncasata)
                    {
                        buttonIncasareAccepta.IsEnabled = false;
                        buttonIncasareAcceptaSiTiparesteBon.IsEnabled = false;
                        comandaIncasata = true;
                        DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["stare_comanda"] = "I";

                        DataTable dtCurrent = new DataTable();

                        cmd.Parameters.Clear();
                        cmd.CommandText = "SELECT * from comenzi_incasari where id_comanda = @id_comanda";
                        cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                        fbAdapter.SelectCommand = cmd;
                        fbAdapter.MissingSchemaAction = System.Data.MissingSchemaAction.Add;
                        fbAdapter.AcceptChangesDuringFill = false;
                        // Fill runs the query on the command prepared above; the connection is
                        // closed explicitly afterwards.
                        fbAdapter.Fill(dtCurrent);
                        Functions.CloseConnection(cmd);

                        bool modNumerarAvailable = false;
                        bool modCardAvailable = false;
                        bool modBonuriAvailable = false;
                        bool modCecAvailable = false;

                        // Each stored row is matched against four literal payment modes; a later
                        // row with the same mode overwrites the earlier one, and rows with any
                        // other mode are ignored.
                        foreach (DataRow dr in dtCurrent.Rows)
                        {
                            if (dr["mod_plata"].ToString() == "NUMERAR")
                            {
                                entryIncasareValoareNumerar.Text = Convert.ToDecimal(dr["valoare"]).ToString("0.00");
                                entryIncasareExplicatieNumerar.Text = dr["explicatie"].ToString();

                                buttonIncasareNumerar.Background = Global.TryGetColor("Saga");
                                buttonIncasareNumerar.TextColor = Colors.White;

                                modNumerarAvailable = true;
                            }
                            if (dr["mod_plata"].ToString() == "CARD")
                            {
                                entryIncasareValoareCard.Text = Convert.ToDecimal(dr["valoare"]).ToString("0.00");
                                entryIncasareExplicatieCard.Text = dr["explicatie"].ToString();

                                buttonIncasareCard.Background = Global.TryGetColor("Saga");
                                buttonIncasareCard.TextColor = Colors.White;

                                modCardAvailable = true;
                            }
                            if (dr["mod_plata"].ToString() == "BONURI")
                            {
                                entryIncasareValoareBonuri.Text = Convert.ToDecimal(dr["valoare"]).ToString("0.00");
                                entryIncasareExplicatieBonuri.Text = dr["explicatie"].ToString();

                                buttonIncasareBonuri.Background = Global.TryGetColor("Saga");
                                buttonIncasareBonuri.TextColor = Colors.White;

                                modBonuriAvailable = true;
                            }
                            if (dr["mod_plata"].ToString() == "CEC")
                            {
                                entryIncasareValoareCec.Text = Convert.ToDecimal(dr["valoare"]).ToString("0.00");
                                entryIncasareExplicatieCec.Text = dr["explicatie"].ToString();

                                buttonIncasareCEC.Background = Global.TryGetColor("Saga");
                                buttonIncasareCEC.TextColor = Colors.White;

                                modCecAvailable = true;
                            }
                        }

                        // The collected total is summed from the entry texts just filled, and only
                        // for modes found. For example, NUMERAR 50.00 and CARD 37.50 give 87.50,
                        // while the Bonuri and Cec rows collapse to height 0 and are hidden.
                        decimal total = 0m;
                        
                        if (!modNumerarAvailable)
                        {
                            rowIncasareNumerar.Height = 0;
                            buttonIncasareNumerar.IsVisible = false;
                            entryIncasareValoareNumerar.IsVisible = false;
                            entryIncasareExplicatieNumerar.IsVisible = false;
                        }
                        else
                            total += Convert.ToDecimal(entryIncasareValoareNumerar.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        if (!modCardAvailable)
                        {
                            rowIncasareCard.Height = 0;
                            buttonIncasareCard.IsVisible = false;
                            entryIncasareValoareCard.IsVisible = false;
                            entryIncasareExplicatieCard.IsVisible = false;
                        }
                        else
                            total += Convert.ToDecimal(entryIncasareValoareCard.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        if (!modBonuriAvailable)
                        {
                            rowIncasareBonuri.Height = 0;
                            buttonIncasareBonuri.IsVisible = false;
                            entryIncasareValoareBonuri.IsVisible = false;
                            entryIncasareExplicatieBonuri.IsVisible = false;
                        }
                        else
                            total += Convert.ToDecimal(entryIncasareValoareBonuri.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        if (!modCecAvailable)
                        {
                            rowIncasareCec.Height = 0;
                            buttonIncasareCEC.IsVisible = false;
                            entryIncasareValoareCec.IsVisible = false;
                            entryIncasareExplicatieCec.IsVisible = false;
                        }
                        else
                            total += Convert.ToDecimal(entryIncasareValoareCec.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);

                        // Amount due comes from the cached order total with comma replaced by a
                        // dot, e.g. "87,5" shows as 87.50.
                        labelIncasareTotalDePlata.Text = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00");
                        labelIncasareTotalIncasat.Text = total.ToString("0.00");
                        // Change is collected minus due, e.g. 87.50 - 87.50 gives 0.00; an
                        // underpayment gives a negative value.
                        labelIncasareRestClient.Text = (total - Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture)).ToString("0.00");
                    }
                    else
                    {
                        //Completam default valorile incasarii

                        incasareData = DateTime.Now;

                        // The chained assignment puts the same formatted order total into the
                        // collected label, the cash entry and the due label, so change starts at
                        // the value last shown.
                        labelIncasareTotalIncasat.Text = entryIncasareValoareNumerar.Text = labelIncasareTotalDePlata.Text = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00");
                        // The other three modes start at zero, and cash is highlighted as the
                        // default mode below.
                        entryIncasareValoareBonuri.Text = entryIncasareValoareCard.Text = entryIncasareValoareCec.Text = "0.00";

                        buttonIncasareNumerar.Background = Global.TryGetColor("Saga");
                        buttonIncasareNumerar.TextColor = Colors.White;

                        // All four mode buttons are enabled for a new payment.
                        buttonIncasareNumerar.IsEnabled = true;
                        buttonIncasareCard.IsEnabled = true;
                        buttonIncasareCEC.IsEnabled = true;
                        buttonIncasareBonuri.IsEnabled = true;
                    }
                }
                else
                {
                    // The second click only clears the flag; the panel stays as it is, and the
                    // next click reloads it.
                    mod_Incasare = false;
                }
            }
            else
            {
                // This message appears after the panel has already been made visible above.
                EDialogResult result = await this.ShowPopupAsyncEx("Comanda contine articole care nu au fost comandate sau servite!", EDialogButtons.Accept);
                return;
            }
        }

        /// <summary>
        /// Shared by the four amount entries, since it works on sender. Any text
        /// VerificaValoareIncasare rejects is reset to 0.00, then the four amounts are summed and
        /// the change recomputed. The entry that lost focus is reformatted to two decimals.
        /// </summary>
        private void entryIncasareValoare_Unfocused(object sender, EventArgs e)
        {
            if (!VerificaValoareIncasare(entryIncasareValoareNumerar.Text))
                entryIncasareValoareNumerar.Text = "0.00";
            if (!VerificaValoareIncasare(entryIncasareValoareCard.Text))
                entryIncasareValoareCard.Text = "0.00";
            if (!VerificaValoareIncasare(entryIncasareValoareBonuri.Text))
                entryIncasareValoareBonuri.Text = "0.00";
            if (!VerificaValoareIncasare(entryIncasareValoareCec.Text))
                entryIncasareValoareCec.Text = "0.00";

            // Each amount is parsed with comma replaced by a dot, e.g. 60 + 30 + 0 + 0 gives
            // 90.00.
            var incasat = Convert.ToDecimal(entryIncasareValoareNumerar.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) + Convert.ToDecimal(entryIncasareValoareCard.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) + Convert.ToDecimal(entryIncasareValoareBonuri.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) + Convert.ToDecimal(entryIncasareValoareCec.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);

            labelIncasareTotalIncasat.Text = incasat.ToString("0.00");
            // Change uses the due label, not the cache: with 87.50 due, 90.00 collected gives
            // 2.50.
            labelIncasareRestClient.Text = (incasat - Convert.ToDecimal(labelIncasareTotalDePlata.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture)).ToString("0.00");

            ((Entry)sender).Text = Convert.ToDecimal(((Entry)sender).Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00");
        }

        /// <summary>
        /// Finalizes the payment and then prints the fiscal receipt. The page is left only when the
        /// order ends up cashed.
        /// </summary>
        private async void buttonIncasareAcceptaSiTipareste_Clicked(object sender, EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;

            // The busy indicator is shown before the long work and hidden on every exit path
            // below.
            activityIndicatorIncasare.IsVisible = true;
            await Task.Delay(10);//Mandatory to refresh the layout
            try
            {
                await FinalizeazaIncasarea();
                // A refused payment has shown its message and leaves the order uncashed; the
                // panel stays open so the amounts can be corrected.
                if (!comandaIncasata) { activityIndicatorIncasare.IsVisible = false; return; }
            }
            catch (Exception exc)
            {
                // Exceptions from FinalizeazaIncasarea are shown with their full message, and the
                // panel stays open.
                await this.ShowPopupAsyncEx("A aparut o eroare la incasarea comenzii cu tiparirea bonului fiscal!" + Environment.NewLine + Global.GetFullErrorMessage(exc), EDialogButtons.Accept);
                activityIndicatorIncasare.IsVisible = false;
                return;
            }

            // Printing runs only after the payment was recorded and comandaIncasata is true.
            await TiparesteBon();
            activityIndicatorIncasare.IsVisible = false;
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Finalizes the payment without printing, then hides the panel, restores the main UI and
        /// leaves the page.
        /// </summary>
        private async void buttonIncasareAccepta_Clicked(object sender, EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;

            activityIndicatorIncasare.IsVisible = true;
            await Task.Delay(10);//Mandatory to refresh the layout
            try
            {
                await FinalizeazaIncasarea();

                // The same refusal check as the printing handler: while the order is not cashed,
                // the panel stays open for corrections.
                if (!comandaIncasata) { activityIndicatorIncasare.IsVisible = false; return; }
                gridIncasareBon.IsVisible = false;
                HideOrShowMainUI(true);
            }
            catch (Exception exc)
            {
                // Any exception from finalizing is shown and leaves the panel open with the
                // indicator hidden.
                await this.ShowPopupAsyncEx("A aparut o eroare la incasarea comenzii!" + Environment.NewLine + Global.GetFullErrorMessage(exc), EDialogButtons.Accept);
                activityIndicatorIncasare.IsVisible = false;
                return;
            }
            activityIndicatorIncasare.IsVisible = true;
            // Leaving the page happens only after a successful, cashed finalization.
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Selects cash as the single payment mode: it is highlighted, gets the whole order total,
        /// and the other three modes are reset to 0.00.
        /// </summary>
        private void buttonIncasareValoareNumerar_Clicked(object sender, EventArgs e)
        {
            buttonIncasareNumerar.Background = Global.TryGetColor("Saga");
            buttonIncasareNumerar.TextColor = Colors.White;

            buttonIncasareCard.Background = Colors.LightGray;
            buttonIncasareCard.TextColor = Colors.Black;
            buttonIncasareBonuri.Background = Colors.LightGray;
            buttonIncasareBonuri.TextColor = Colors.Black;
            buttonIncasareCEC.Background = Colors.LightGray;
            buttonIncasareCEC.TextColor = Colors.Black;

            // This line converts the cached total object directly, unlike the comma-replacing
            // parse used by the other mode buttons.
            entryIncasareValoareNumerar.Text = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]).ToString("0.00");
            entryIncasareValoareCard.Text = entryIncasareValoareBonuri.Text = entryIncasareValoareCec.Text = "0.00";

            labelIncasareTotalIncasat.Text = Convert.ToDecimal(entryIncasareValoareNumerar.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00");
            // Change is collected minus the due label, so with the full total in one mode it is
            // normally 0.00.
            labelIncasareRestClient.Text = (Convert.ToDecimal(labelIncasareTotalIncasat.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) - Convert.ToDecimal(labelIncasareTotalDePlata.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture)).ToString("0.00");
        }

        /// <summary>
        /// Selects card as the single payment mode, with the same pattern as the cash button:
        /// highlight, the full total in its entry, the others zeroed.
        /// </summary>
        private void buttonIncasareValoareCard_Clicked(object sender, EventArgs e)
        {
            buttonIncasareNumerar.Background = Colors.LightGray;
            buttonIncasareNumerar.TextColor = Colors.Black;

            buttonIncasareCard.Background = Global.TryGetColor("Saga");
            buttonIncasareCard.TextColor = Colors.White;
            buttonIncasareBonuri.Background = Colors.LightGray;
            buttonIncasareBonuri.TextColor = Colors.Black;
            buttonIncasareCEC.Background = Colors.LightGray;
            buttonIncasareCEC.TextColor = Colors.Black;

            // The cached total is parsed with comma replaced by a dot, e.g. "87,5" becomes 87.50.
            entryIncasareValoareCard.Text = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00");
            entryIncasareValoareNumerar.Text = entryIncasareValoareBonuri.Text = entryIncasareValoareCec.Text = "0.00";

            labelIncasareTotalIncasat.Text = Convert.ToDecimal(entryIncasareValoareCard.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00");
            // With the full total in the card entry, change comes out as 0.00 when the due label
            // matches the cached total.
            labelIncasareRestClient.Text = (Convert.ToDecimal(labelIncasareTotalIncasat.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) - Convert.ToDecimal(labelIncasareTotalDePlata.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture)).ToString("0.00");
        }

        /// <summary>
        /// Selects meal vouchers as the single payment mode, with the same pattern as the cash and
        /// card buttons.
        /// </summary>
        private void buttonIncasareValoareBonuri_Clicked(object sender, EventArgs e)
        {
            buttonIncasareNumerar.Background = Colors.LightGray;
            buttonIncasareNumerar.TextColor = Colors.Black;

            buttonIncasareCard.Background = Colors.LightGray;
            buttonIncasareCard.TextColor = Colors.Black;
            buttonIncasareBonuri.Background = Global.TryGetColor("Saga");
            buttonIncasareBonuri.TextColor = Colors.White;
            buttonIncasareCEC.Background = Colors.LightGray;
            buttonIncasareCEC.TextColor = Colors.Black;

            // The voucher entry takes the whole order total and the other three entries are set to
            // 0.00.
            entryIncasareValoareBonuri.Text = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00");
            entryIncasareValoareNumerar.Text = entryIncasareValoareCard.Text = entryIncasareValoareCec.Text = "0.00";

            labelIncasareTotalIncasat.Text = Convert.ToDecimal(entryIncasareValoareBonuri.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00");
            // Change is recomputed from the collected and due labels, e.g. 87.50 - 87.50 gives
            // 0.00.
            labelIncasareRestClient.Text = (Convert.ToDecimal(labelIncasareTotalIncasat.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) - Convert.ToDecimal(labelIncasareTotalDePlata.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture)).ToString("0.00");
        }
    }
}
