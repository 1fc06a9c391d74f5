/*
 * Finishes a table order's payment screen and follows up with the fiscal receipt. A tender button
 * fills the amount boxes and works out change. FinalizeazaIncasarea then checks the amounts, marks
 * the order collected in the database, writes one comenzi_incasari row per non-zero tender and
 * updates the cached order row. TiparesteBon only goes ahead once comandaIncasata has been set by
 * that path. It raises a print request and can listen for the printer's per-order event to flag
 * the receipt as printed. The methods share IndexComandaSelectata and the cached table
 * DatabaseCacheMasa.DtComenziMasa as the source of the order's id, total, waiter and table.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Essentials;
using RentaRia.Classes;
using CommunityToolkit.Maui.Views;
using RentaRia.CustomControls;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FirebirdSql.Data.FirebirdClient;
using System.Globalization;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
    /// <summary>
    /// Current receipt-print listener. It is kept in a field so that the next print request can
    /// cancel the previous one before replacing it.
    /// </summary>
    FbRemoteEvent fbEvent_TiparireBon;
    /// <summary>
    /// Timestamp written into the data column of every payment row that FinalizeazaIncasarea
    /// inserts, so all tenders of one collection share the same time.
    /// </summary>
    DateTime incasareData;

    //incasari
    private void buttonIncasareValoareCec_Clicked(object sender, EventArgs e)
    {
        // Greys out the other three tender buttons and highlights the CEC one, so only the chosen
        // tender looks selected.
        buttonIncasareNumerar.Background = Colors.LightGray;
        buttonIncasareNumerar.TextColor = Colors.Black;

        buttonIncasareCard.Background = Colors.LightGray;
        buttonIncasareCard.TextColor = Colors.Black;

        buttonIncasareBonuri.Background = Colors.LightGray;
        buttonIncasareBonuri.TextColor = Colors.Black;

        buttonIncasareCEC.Background = Global.TryGetColor("Saga");
        buttonIncasareCEC.TextColor = Colors.White;

        // Puts the whole order total into the CEC box. The total is read from the cached row and
        // commas become dots before the invariant parse, so a cached "45,5" shows as "45.50".
        entryIncasareValoareCec.Text = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00");

        // The other tenders are zeroed, so the CEC amount alone is the total collected.
        entryIncasareValoareNumerar.Text = entryIncasareValoareCard.Text = entryIncasareValoareBonuri.Text = "0.00";

        labelIncasareTotalIncasat.Text = Convert.ToDecimal(entryIncasareValoareCec.Text.Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00");

        // Change is collected minus due. Pressing CEC on an order whose due label equals its total
        // gives 0.00.
        labelIncasareRestClient.Text = (Convert.ToDecimal(labelIncasareTotalIncasat.Text.Replace(",", "."), CultureInfo.InvariantCulture) - Convert.ToDecimal(labelIncasareTotalDePlata.Text.Replace(",", "."), CultureInfo.InvariantCulture)).ToString("0.00");
    }
    /// <summary>
    /// Leaves payment mode without writing anything, hides the payment grid and gives back the main
    /// screen.
    /// </summary>
    private void buttonIncasareRenunta_Clicked(object sender, EventArgs e)
    {
        mod_Incasare = false;

        gridIncasareBon.IsVisible = false;

        HideOrShowMainUI(true);
        EnableOrDisableMainUI(true);
    }

    private async Task FinalizeazaIncasarea()
    {
        // Rest is collected minus due, so a negative value means the tenders fall short of the
        // bill and the order would be only partly paid. It is recomputed first from the amounts
        // as typed, since a tap on Accept does not take the focus from the amount box.
        entryIncasareValoare_Unfocused(entryIncasareValoareNumerar, EventArgs.Empty);
        // For example, with a total of 100 and 60 typed as cash, the change is -40 and the payment
        // is refused here.
        if (Convert.ToDecimal(labelIncasareRestClient.Text.Replace(",", "."), CultureInfo.InvariantCulture) < 0)
        {
            EDialogResult result = await this.ShowPopupAsyncEx($"Nu puteti face o incasare partiala!", EDialogButtons.Accept);
            return;
        }

        // A tender that fails VerificaValoareIncasare is reset to "0.00". Because the inserts
        // below skip any tender whose text is exactly "0.00", that tender then gets no payment
        // row.
        if (!VerificaValoareIncasare(entryIncasareValoareNumerar.Text))
        {
            entryIncasareValoareNumerar.Text = "0.00";
        }
        if (!VerificaValoareIncasare(entryIncasareValoareCard.Text))
        {
            entryIncasareValoareCard.Text = "0.00";
        }
        if (!VerificaValoareIncasare(entryIncasareValoareBonuri.Text))
        {
            entryIncasareValoareBonuri.Text = "0.00";
        }
        if (!VerificaValoareIncasare(entryIncasareValoareCec.Text))
        {
            entryIncasareValoareCec.Text = "0.00";
        }

        // The selected index can point past the last cached order. The list is cleared here and
        // the method stops before any row lookup uses that index.
        if (DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1 < IndexComandaSelectata)
        {
            _dataComenziMasa.Clear();
            return;
        }

        // Card, meal vouchers and CEC give no change, so together they may not exceed the order
        // total; only cash may be overpaid. For example, with a total of 100, card 80 plus CEC 30
        // is 110 and is rejected, while card 80 plus cash 50 passes.
        if (Convert.ToDecimal(entryIncasareValoareCard.Text.Replace(",", "."), CultureInfo.InvariantCulture) + Convert.ToDecimal(entryIncasareValoareBonuri.Text.Replace(",", "."), CultureInfo.InvariantCulture) + Convert.ToDecimal(entryIncasareValoareCec.Text.Replace(",", "."), CultureInfo.InvariantCulture) > Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"], CultureInfo.InvariantCulture))
        {
            EDialogResult result = await this.ShowPopupAsyncEx($"Totalul sumelor pentru modalitatile de plata care nu accepta rest este mai mare decat suma de incasat!", EDialogButtons.Accept);
            return;
        }

        FbCommand cmd;
        try
        {
            // One command object serves every write below. Its parameters are cleared before each
            // reuse so that names from the previous statement are not sent again.
            cmd = Global.GetCommand();
            // State 'I' marks the order as collected and tip_doc 'B' is stored as its document
            // type. This update runs before any payment row is inserted.
            cmd.CommandText = "UPDATE comenzi set stare_comanda = @stare_comanda, tip_doc = @tip_doc where id = @id";
            cmd.Parameters.Add("@stare_comanda", FbDbType.Char).Value = Convert.ToChar("I");
            cmd.Parameters.Add("@tip_doc", FbDbType.Char).Value = Convert.ToChar("B");
            cmd.Parameters.Add("@id", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"].ToString().Trim();
            // The blocking open, execute and close calls run on a worker thread so the UI stays
            // responsive; each write is awaited before the next one starts.
            await Task.Run(() =>
            {
                Functions.OpenConnection(cmd);
                cmd.ExecuteNonQuery();
                Functions.CloseConnection(cmd);
            });

            // The test compares text, so only a box reading exactly "0.00" skips its row.
            if (entryIncasareValoareNumerar.Text != "0.00")
            {
                cmd.Parameters.Clear();

                // restNumerar is the change to hand back: all tenders minus the order total. With
                // a total of 100, cash 120 and card 0, it is 20.
                decimal restNumerar = Convert.ToDecimal(entryIncasareValoareNumerar.Text.Replace(",", "."), CultureInfo.InvariantCulture) + Convert.ToDecimal(entryIncasareValoareCard.Text.Replace(",", "."), CultureInfo.InvariantCulture) +
                                                  Convert.ToDecimal(entryIncasareValoareBonuri.Text.Replace(",", "."), CultureInfo.InvariantCulture) + Convert.ToDecimal(entryIncasareValoareCec.Text.Replace(",", "."), CultureInfo.InvariantCulture) -
                                                  Convert.ToDecimal((DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString()).Replace(",", "."), CultureInfo.InvariantCulture);

                cmd.CommandText = "INSERT into comenzi_incasari(id, id_comanda, data, cod_ospatar, cod_masa, mod_plata, valoare, explicatie, incasat, id_nota, ndp) values(@id, @id_comanda, @data, @cod_ospatar, @cod_masa, @mod_plata, @valoare, @explicatie, @incasat, @id_nota, @ndp)";
                // Each payment row takes a fresh id from Global.GetNextID just before its own
                // insert.
                cmd.Parameters.Add("@id", FbDbType.Integer).Value = Global.GetNextID("id", "comenzi_incasari", "");
                cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                cmd.Parameters.Add("@data", FbDbType.TimeStamp).Value = incasareData;
                cmd.Parameters.Add("@cod_ospatar", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"];
                cmd.Parameters.Add("@cod_masa", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_masa"];
                cmd.Parameters.Add("@mod_plata", FbDbType.VarChar).Value = "NUMERAR";
                // The cash row stores what is kept: cash handed over minus change. In the example
                // above, valoare is 120 - 20 = 100, while incasat below keeps the 120 handed over.
                cmd.Parameters.Add("@valoare", FbDbType.Decimal).Value = Convert.ToDecimal(entryIncasareValoareNumerar.Text.Replace(",", "."), CultureInfo.InvariantCulture) - restNumerar;
                // Payment rows written here carry no note id and an empty ndp.
                cmd.Parameters.Add("@id_nota", FbDbType.Decimal).Value = 0;
                cmd.Parameters.Add("@ndp", FbDbType.VarChar).Value = string.Empty;
                cmd.Parameters.Add("@explicatie", FbDbType.VarChar).Value = entryIncasareExplicatieNumerar.Text ?? "";
                cmd.Parameters.Add("@incasat", FbDbType.Decimal).Value = Convert.ToDecimal(entryIncasareValoareNumerar.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                await Task.Run(() =>
                {
                    Functions.OpenConnection(cmd);
                    cmd.ExecuteNonQuery();
                    Functions.CloseConnection(cmd);
                });
            }

            // Card, meal voucher and CEC rows store the same amount in valoare and incasat, since
            // none of these tenders gives change.
            if (entryIncasareValoareCard.Text != "0.00")
            {
                cmd.Parameters.Clear();

                cmd.CommandText = "INSERT into comenzi_incasari(id, id_comanda, data, cod_ospatar, cod_masa, mod_plata, valoare, explicatie, incasat, id_nota, ndp) values(@id, @id_comanda, @data, @cod_ospatar, @cod_masa, @mod_plata, @valoare, @explicatie, @incasat, @id_nota, @ndp)";
                cmd.Parameters.Add("@id", FbDbType.Integer).Value = Global.GetNextID("id", "comenzi_incasari", "");
                cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                cmd.Parameters.Add("@data", FbDbType.TimeStamp).Value = incasareData;
                cmd.Parameters.Add("@cod_ospatar", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"];
                cmd.Parameters.Add("@cod_masa", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_masa"];
                cmd.Parameters.Add("@mod_plata", FbDbType.VarChar).Value = "CARD";
                cmd.Parameters.Add("@valoare", FbDbType.Decimal).Value = Convert.ToDecimal(entryIncasareValoareCard.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                cmd.Parameters.Add("@id_nota", FbDbType.Decimal).Value = 0;
                cmd.Parameters.Add("@ndp", FbDbType.VarChar).Value = string.Empty;
                cmd.Parameters.Add("@explicatie", FbDbType.VarChar).Value = entryIncasareExplicatieCard.Text ?? "";
                cmd.Parameters.Add("@incasat", FbDbType.Decimal).Value = Convert.ToDecimal(entryIncasareValoareCard.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                await Task.Run(() =>
                {
                    Functions.OpenConnection(cmd);
                    cmd.ExecuteNonQuery();
                    Functions.CloseConnection(cmd);
                });
            }

            if (entryIncasareValoareBonuri.Text != "0.00")
            {
                cmd.Parameters.Clear();

                cmd.CommandText = "INSERT into comenzi_incasari(id, id_comanda, data, cod_ospatar, cod_masa, mod_plata, valoare, explicatie, incasat, id_nota, ndp) values(@id, @id_comanda, @data, @cod_ospatar, @cod_masa, @mod_plata, @valoare, @explicatie, @incasat, @id_nota, @ndp)";
                cmd.Parameters.Add("@id", FbDbType.Integer).Value = Global.GetNextID("id", "comenzi_incasari", "");
                cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                cmd.Parameters.Add("@data", FbDbType.TimeStamp).Value = incasareData;
                cmd.Parameters.Add("@cod_ospatar", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"];
                cmd.Parameters.Add("@cod_masa", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_masa"];
                cmd.Parameters.Add("@mod_plata", FbDbType.VarChar).Value = "BONURI";
                cmd.Parameters.Add("@valoare", FbDbType.Decimal).Value = Convert.ToDecimal(entryIncasareValoareBonuri.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                cmd.Parameters.Add("@id_nota", FbDbType.Decimal).Value = 0;
                cmd.Parameters.Add("@ndp", FbDbType.VarChar).Value = string.Empty;
                cmd.Parameters.Add("@explicatie", FbDbType.VarChar).Value = entryIncasareExplicatieBonuri.Text ?? "";
                cmd.Parameters.Add("@incasat", FbDbType.Decimal).Value = Convert.ToDecimal(entryIncasareValoareBonuri.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                await Task.Run(() =>
                {
                    Functions.OpenConnection(cmd);
                    cmd.ExecuteNonQuery();
                    Functions.CloseConnection(cmd);
                });
            }

            if (entryIncasareValoareCec.Text != "0.00")
            {
                cmd.Parameters.Clear();

                cmd.CommandText = "INSERT into comenzi_incasari(id, id_comanda, data, cod_ospatar, cod_masa, mod_plata, valoare, explicatie, incasat, id_nota, ndp) values(@id, @id_comanda, @data, @cod_ospatar, @cod_masa, @mod_plata, @valoare, @explicatie, @incasat, @id_nota, @ndp)";
                cmd.Parameters.Add("@id", FbDbType.Integer).Value = Global.GetNextID("id", "comenzi_incasari", "");
                cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                cmd.Parameters.Add("@data", FbDbType.TimeStamp).Value = incasareData;
                cmd.Parameters.Add("@cod_ospatar", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"];
                cmd.Parameters.Add("@cod_masa", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_masa"];
                cmd.Parameters.Add("@mod_plata", FbDbType.VarChar).Value = "CEC";
                cmd.Parameters.Add("@valoare", FbDbType.Decimal).Value = Convert.ToDecimal(entryIncasareValoareCec.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                cmd.Parameters.Add("@id_nota", FbDbType.Decimal).Value = 0;
                cmd.Parameters.Add("@ndp", FbDbType.VarChar).Value = string.Empty;
                cmd.Parameters.Add("@explicatie", FbDbType.VarChar).Value = entryIncasareExplicatieCec.Text ?? "";
                cmd.Parameters.Add("@incasat", FbDbType.Decimal).Value = Convert.ToDecimal(entryIncasareValoareCec.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                await Task.Run(() =>
                {
                    Functions.OpenConnection(cmd);
                    cmd.ExecuteNonQuery();
                    Functions.CloseConnection(cmd);
                });
            }
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx("A aparut o eroare la incasarea comenzii!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
            return;
        }

        // The cached row is marked collected ("I") only after the database writes have succeeded.
        DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["stare_comanda"] = "I";
        // Leaves payment mode and records that the order is paid; TiparesteBon checks this flag
        // before it will print.
        mod_Incasare = false;
        comandaIncasata = true;

        // Called only after a successful collection, when the cache and flags already show the
        // order as paid.
        await ValideazaComandaFermaAsync(false, false);
    }
    #region "tipareste bon"
    /// <summary>
    /// Asks for the fiscal receipt of the selected order by setting bprint_request on its database
    /// row. It can also listen for the printer's confirmation event.
    /// </summary>
    private async Task TiparesteBon()
    {
        if (comandaIncasata)
        {
            bool tipareste = false;
            // If the order is already flagged as printed, the receipt is reprinted only on an
            // explicit Yes; any other answer skips printing.
            if (Global.ParseBoolObject(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["b_tiparit"]))
            {
                EDialogResult result = await this.ShowPopupAsyncEx("Doriti sa il retipariti?", EDialogButtons.DaNu, "Bonul fiscal a fost deja tiparit!");

                if (result == EDialogResult.DA)
                {
                    tipareste = true;
                }
            }
            else
            {
                tipareste = true;
            }

            if (tipareste)
            {
                // The listener is queued before the request: the printer may post "bontiparit_<id>"
                // as soon as the request is committed, and an event posted before the queue is lost.
                if (!Global.ParseBoolObject(DtConfig.Rows[0]["leave_table_after_fiscalreceipt"]))
                {
                    // Listens for the per-order Firebird event "bontiparit_<id>" to learn when the
                    // receipt has actually printed. The previous listener is cancelled here rather
                    // than inside its own event: right after an event the client re-queues it on
                    // the same connection, and a cancel at that moment hangs the app.
                    fbEvent_TiparireBon?.CancelEvents();
                    // The listener gets its own connection built from the shared connection
                    // string.
                    fbEvent_TiparireBon = new FbRemoteEvent(Global.GetFirebirdConnection().ConnectionString);

                    fbEvent_TiparireBon.RemoteEventCounts += (s, ex) =>
                    {
                        // Only a count of exactly 1 is treated as a print. The event comes on the
                        // client's own thread, so the cache and the snackbar are handled on the UI's.
                        if (ex.Counts == 1) MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // IndexComandaSelectata is read when the event arrives rather than
                            // when the listener was set up, so the printed flag goes to whichever
                            // order is selected at that moment.
                            DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["b_tiparit"] = 1;
                            var cancellationTokenSource = new CancellationTokenSource();
                            var snackbarOptions = new SnackbarOptions
                            {
                                BackgroundColor = Colors.White,
                                TextColor = Colors.Black,
                                ActionButtonTextColor = Colors.Red,
                                CornerRadius = new CornerRadius(10)
                            };

                            string text = "Bonul a fost tiparit cu succes!";
                            string actionButtonText = "OK";
                            // The confirmation snackbar stays for five seconds unless its OK
                            // button dismisses it first.
                            TimeSpan duration = TimeSpan.FromSeconds(5);

                            var snackbar = Snackbar.Make(text, null, actionButtonText, duration, snackbarOptions);

                            snackbar.Show(cancellationTokenSource.Token);
                        });
                    };

                    fbEvent_TiparireBon.Open();
                    // The event name is "bontiparit_" followed by the trimmed order id, so the
                    // listener reacts only to this order's receipt.
                    fbEvent_TiparireBon.QueueEvents(new string[] { "bontiparit_" + DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"].ToString().Trim() });
                }

                try
                {
                    // Unlike the payment writes, this request runs on the calling thread without
                    // Task.Run.
                    FbCommand cmd = Global.GetCommand();
                    cmd.CommandText = "UPDATE comenzi set bprint_request = 1 where id = @id";
                    cmd.Parameters.Add("@id", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                    Functions.OpenConnection(cmd);
                    cmd.ExecuteNonQuery();
                    Functions.CloseConnection(cmd);
                }
                catch (Exception ex)
                {
                    await this.ShowPopupAsyncEx("A aparut o eroare la tiparirea bonului fiscal!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
                    EnableOrDisableMainUI(true);
                    return;
                }

                // With leave_table_after_fiscalreceipt set, no print listener is registered and
                // the page is closed right after the request.
                if (Global.ParseBoolObject(DtConfig.Rows[0]["leave_table_after_fiscalreceipt"]))
                {
                    await this.Navigation.PopAsync();
                }
            }
        }
        else
        {
            // Printing is refused until FinalizeazaIncasarea has set comandaIncasata.
            await this.ShowPopupAsyncEx("Comanda nu a fost incasata!", EDialogButtons.Accept);
        }

        // The main UI is re-enabled on every path; a print-request failure re-enables it before
        // returning early.
        EnableOrDisableMainUI(true);
    }
    #endregion

    #region "management clienti"
    /// <summary>
    /// Opens client management. Without a connection it returns quietly and leaves the screen as it
    /// was.
    /// </summary>
    private async void buttonClient_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        HideOrShowMainUI(false);

        // A cover grid is shown while the client list loads, then hidden once AfiseazaClientiAsync
        // finishes.
        gridCoverClient.IsVisible = true;

        await AfiseazaClientiAsync();

        gridCoverClient.IsVisible = false;

        // The phone operations popup is closed and its reference dropped, so a later open has to
        // build a new one.
        _customPopupOperatiiComandaPhone.Close(null);
        _customPopupOperatiiComandaPhone = null;

        // The client grid is shown while the main UI stays hidden, because HideOrShowMainUI(false)
        // was called above.
        gridClient.IsVisible = true;
    }
    #endregion
}
