/*
 * Handles the actions a user can take on the selected order of the current table, which is the
 * DatabaseCacheMasa.DtComenziMasa row at IndexComandaSelectata. These actions are: moving it to
 * another cod_ospatar after a password match, cancelling it, adjusting its local total, and
 * marking its on-screen lines as ordered ("Comandat") or served ("Servit"). Each on-screen line is
 * a child of stacklayoutArticoleComanda that carries its detail DataRow and its state string
 * through AttachedProperties. The waiter change, validation and serving paths update the in-memory
 * rows and send one Firebird UPDATE per affected row. Popups are held in fields between the
 * handler that shows them and the button handlers that close them and set the field to null, so
 * the order of close, use and clear matters.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;

namespace RentaRia.Pages
{
    public partial class Page_Comanda : ContentPage
    {
        /// <summary>
        /// Open popups kept in fields so the handlers wired to their buttons can close them later;
        /// a null field means the page no longer tracks that popup.
        /// </summary>
        CustomPopupOperatiiComandaPhone _customPopupOperatiiComandaPhone;
        CustomPopupSchimbaOspatar _customPopupSchimbaOspatar;
        CustomPopupValidareComanda _customPopupValidareComanda;
        /// <summary>
        /// Text shown by buttonAnuleazaComanda_Clicked when the rights check denies the
        /// cancellation.
        /// </summary>
        string mesajLipsaDrept;

        async void buttonSchimbaOspatarAccepta_Clicked(object sender, EventArgs e)
        {
            if (Global.IsConnectionAvailable() == false)
                return;

            // From here on a tap outside cannot dismiss the popup, so the error paths below can
            // return and leave it open for another attempt.
            _customPopupSchimbaOspatar.CanBeDismissedByTappingOutsideOfPopup = false;

            if (Functions.IsNullOrEmpty(_customPopupSchimbaOspatar.EntrySchimbaOspatar_Parola.Text))
            {
                await this.ShowPopupAsyncEx("Introduceti parola!", EDialogButtons.Accept);
                _customPopupSchimbaOspatar.EntrySchimbaOspatar_Parola.Text = String.Empty;
                return;
            }

            // Passwords are stored encrypted, as the login compares them.
            string parolaIntrodusa = "#" + Global.EncryptStringAES(_customPopupSchimbaOspatar.EntrySchimbaOspatar_Parola.Text, Global.EncryptedKey);
            // The first row whose trimmed parola equals the encrypted input wins; if two rows
            // share a password, the earlier one in DtOspatari is used.
            DataRow drOspatar = null;
            foreach (DataRow drOspatarRow in DtOspatari.Rows)
            {
                if (drOspatarRow["parola"].ToString().Trim() == parolaIntrodusa)
                {
                    drOspatar = drOspatarRow;
                    break;
                }
            }

            if (drOspatar == null)
            {
                await this.ShowPopupAsyncEx("Parola incorecta!", EDialogButtons.Accept);
                _customPopupSchimbaOspatar.EntrySchimbaOspatar_Parola.Text = String.Empty;
                return;
            }

            if (drOspatar["parola"].ToString().Trim() == parolaIntrodusa)
            {
                // A password match is not enough: a DtMeseOspatari row must pair the same
                // cod_ospatar with Global.CodMasaCurenta, both compared as trimmed strings.
                bool isMasaLaOspatar = false;
                foreach (DataRow dr in DtMeseOspatari.Rows)
                {
                    if (dr["cod_ospatar"].ToString().Trim() == drOspatar["cod"].ToString().Trim() && dr["cod_masa"].ToString().Trim() == Global.CodMasaCurenta)
                    {
                        isMasaLaOspatar = true;
                        break;
                    }
                }

                if (isMasaLaOspatar == false)
                {
                    await this.ShowPopupAsyncEx("Ospatarul nu are acces la aceasta masa!", EDialogButtons.Accept, "Operatia a fost anulata.");
                    _customPopupSchimbaOspatar.EntrySchimbaOspatar_Parola.Text = String.Empty;
                    return;
                }

                // The cache row is changed before the database write, and the error path below
                // returns without setting this value back.
                DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"] = drOspatar["cod"].ToString().Trim();

                // OpenConnection and CloseConnection wrap the call in try/finally, so the
                // connection is closed on both success and error.
                FbCommand command = Global.GetCommand();
                command.CommandText = "UPDATE comenzi set cod_ospatar = @cod_ospatar where id = @id";
                command.Parameters.Add("@cod_ospatar", FbDbType.Integer).Value = Convert.ToInt32(drOspatar["cod"]);
                command.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]);

                try
                {
                    Functions.OpenConnection(command);
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // On a database error the popup stays open and the main UI stays disabled.
                    await this.ShowPopupAsyncEx(ex.Message, EDialogButtons.Accept, "Eroare");
                    return;
                }
                finally
                {
                    Functions.CloseConnection(command);
                }

                await this.ShowPopupAsyncEx("Comanda a fost transferata ospatarului " + drOspatar["nume"] + ".", EDialogButtons.Accept);
                RefreshHeaderText(true);
            }

            // Reached only after a successful transfer; closing the popup, clearing the field and
            // enabling the main UI end the flow.
            _customPopupSchimbaOspatar.Close(null);
            _customPopupSchimbaOspatar = null;
            EnableOrDisableMainUI(true);
        }

        /// <summary>
        /// Only drops the reference and re-enables the main UI; Close is not called on the popup
        /// here.
        /// </summary>
        void buttonSchimbaOspatarRenunta_Clicked(object sender, EventArgs e)
        {
            _customPopupSchimbaOspatar = null;
            EnableOrDisableMainUI(true);
        }

        /// <summary>
        /// User.AnuleazaComanda allows cancelling unless comandaIncasata is set and
        /// User.AnuleazaComandaIncasata is false, and User.IsAdmin overrides both. Example:
        /// AnuleazaComanda true, comandaIncasata true, AnuleazaComandaIncasata false and IsAdmin
        /// false gives false, so mesajLipsaDrept is shown.
        /// </summary>
        async void buttonAnuleazaComanda_Clicked(object sender, EventArgs e)
        {
            bool canAnuleazaComanda = false;

            if (User.AnuleazaComanda)
            {
                if (comandaIncasata && !User.AnuleazaComandaIncasata)
                    canAnuleazaComanda = false;
                else
                    canAnuleazaComanda = true;
            }

            if (User.IsAdmin)
                canAnuleazaComanda = true;

            if (canAnuleazaComanda)
            {
                await OperatiiSpeciale_AnuleazaComanda();
            
                // The count is read after the cancellation. With one order row or none left there
                // is nothing to switch to, so the picker button is disabled and dimmed and its
                // image hidden.
                if (DatabaseCacheMasa.DtComenziMasa.Rows.Count <= 1) {
                    buttonPickerComanda.IsEnabled = false;
                    buttonPickerComanda.Opacity = 0.5;
                    imagePickerComanda.Opacity = 0;
                }
            }
            else
            {
                // Returns without re-enabling the main UI.
                await this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept, "Alerta!");
                return;
            }

            EnableOrDisableMainUI(true);
        }

        /// <summary>
        /// Closes the special-operations popup, then asks for a yes/no confirmation. On DA it
        /// cancels through DataBaseTransactions.AnuleazaComanda, returns each line's quantity to
        /// stock, clears the list, and then selects a neighbouring order or leaves the page. If the
        /// cancellation throws, the error is shown and nothing on screen or in stock changes.
        /// </summary>
        async Task OperatiiSpeciale_AnuleazaComanda()
        {
            _customPopupOperatiiSpeciale.Close(null);
            _customPopupOperatiiSpeciale = null;

            switch (await this.ShowPopupAsyncEx("Sigur doriti sa anulati comanda?", EDialogButtons.DaNu))
            {
                case EDialogResult.DA:

                    ResetTimer_UpdateComanda();

                    try
                    {
                        await DataBaseTransactions.AnuleazaComanda(DatabaseCacheMasa.DtComenziMasa, IndexComandaSelectata);
                    }
                    catch (Exception ex)
                    {
                        await this.ShowPopupAsyncEx("A aparut o eroare la anularea comenzii!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
                        return;
                    }

                    // The edit bar carries no DataRow, so it is skipped. Every other line's
                    // DataRow gives cod_articol and cantitate, which are added back to stoc and
                    // taken off stoc_tmp. Example: stoc "5.000", stoc_tmp "2.000" and cantitate 2
                    // give "7.000" and "0.000".
                    foreach (View view in stacklayoutArticoleComanda.Children)
                    {
                        if (view == this.gridBaraEditare)
                            continue;

                        DataRow drDetaliiComanda = (DataRow)view.GetValue(AttachedProperties.DataRowProperty);
                        // Single quotes in the code are doubled so the DataTable.Select filter
                        // string stays well formed.
                        DataRow drArticol = DatabaseCache.DtArticole.Select("cod = '" + drDetaliiComanda["cod_articol"].ToString().Trim().Replace("'", "''") + "'").FirstOrDefault();
                        if (drArticol != null)
                        {
                            drArticol["stoc"] = (Convert.ToDecimal(drArticol["stoc"], CultureInfo.InvariantCulture) + Convert.ToDecimal(drDetaliiComanda["cantitate"], CultureInfo.InvariantCulture)).ToString("0.000").Trim();
                            drArticol["stoc_tmp"] = (Convert.ToDecimal(drArticol["stoc_tmp"], CultureInfo.InvariantCulture) - Convert.ToDecimal(drDetaliiComanda["cantitate"], CultureInfo.InvariantCulture)).ToString("0.000").Trim();
                        }
                    }
                    // Commits the stock edits so the DtArticole rows are no longer marked as
                    // modified.
                    DatabaseCache.DtArticole.AcceptChanges();
                    stacklayoutArticoleComanda.Children.Clear();
                    
                    _dataComenziMasa?.Clear();

                    // Indexes refer to the table after the cancellation. The previous order is
                    // preferred, otherwise the next one. Example: index 0 with 3 rows moves to 1,
                    // and index 0 with 1 row falls to the last branch and reloads 0. With no rows
                    // left the page is popped.
                    if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
                    {
                        if (IndexComandaSelectata > 0)
                            await PickerComanda_UpdateComanda(IndexComandaSelectata - 1, true, true);
                        else if (IndexComandaSelectata < DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1)
                            await PickerComanda_UpdateComanda(IndexComandaSelectata + 1, true, true);
                        else
                            await PickerComanda_UpdateComanda(0, true, true);
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }

                    break;
                case EDialogResult.NU:
                    break;
            }
        }

        /// <summary>
        /// Reads total as text with commas turned into dots, so a value printed as "12,50" or
        /// "12.50" parses under the invariant culture. It adds value and writes the sum to both
        /// valoare and total. Example: total "12,50" and value -2.5 give 10.00 in both columns.
        /// </summary>
        void ModificaValoareComandaLocal(int indexComanda, decimal value)
        {
            decimal curentValue = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
            curentValue += value;
            DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare"] = curentValue;
            DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"] = curentValue;
        }

        /// <summary>
        /// Same calculation for a row passed in directly instead of by index into DtComenziMasa.
        /// </summary>
        void ModificaValoareComandaLocal(DataRow drComanda, decimal value)
        {
            decimal curentValue = Convert.ToDecimal(drComanda["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
            curentValue += value;
            drComanda["valoare"] = curentValue;
            drComanda["total"] = curentValue;
        }

        /// <summary>
        /// Without a connection the reference is kept; otherwise it is dropped.
        /// </summary>
        void buttonOperatiiSpecialeAnuleaza_Clicked(object sender, EventArgs e)
        {
            if (Global.IsConnectionAvailable() == false)
                return;

            _customPopupOperatiiSpeciale = null;
        }

        /// <summary>
        /// A new operations popup is built on each click and its buttons are wired to this page's
        /// handlers. Those handlers close it through _customPopupOperatiiComandaPhone, and the
        /// await lasts until it closes.
        /// </summary>
        async void buttonOperatiiComanda_Clicked(object sender, EventArgs e)
        {
            _customPopupOperatiiComandaPhone = new CustomPopupOperatiiComandaPhone();
            _customPopupOperatiiComandaPhone.CanBeDismissedByTappingOutsideOfPopup = false;
            _customPopupOperatiiComandaPhone.ButtonComandaFerma.Clicked += (s, a) => buttonComandaFerma_Clicked(s, a);
            _customPopupOperatiiComandaPhone.ButtonComandaServita.Clicked += (s, b) => buttonComandaServita_Clicked(s, b);
            _customPopupOperatiiComandaPhone.ButtonClient.Clicked += (s, d) => buttonClient_Clicked(s, d);
            _customPopupOperatiiComandaPhone.ButtonIncasare.Clicked += (s, g) => buttonIncasare_Clicked(s, g);
            _customPopupOperatiiComandaPhone.ButtonIstoricMasa.Clicked += (s, h) => buttonIstoricMasa_Clicked(s, h);
            _customPopupOperatiiComandaPhone.ButtonNotaDePlata.Clicked += (s, i) => buttonNotaDePlata_Clicked(s, i);
            _customPopupOperatiiComandaPhone.ButtonTiparireBon.Clicked += (s, p) => buttonTiparireBon_Clicked(s, p);
            await this.ShowPopupAsync(_customPopupOperatiiComandaPhone);
        }

        /// <summary>
        /// Prepares the validation popup from the current lines. It enables ProduseNoi only if some
        /// line is still "Normal", and relabels the print button when the order was already sent or
        /// served. It then closes the operations popup and shows the validation popup.
        /// </summary>
        async void buttonComandaFerma_Clicked(object sender, EventArgs e)
        {
            if (Global.IsConnectionAvailable() == false)
                return;

            _customPopupValidareComanda = new CustomPopupValidareComanda();
            // With no lines on screen, only a notice is shown, and the operations popup stays
            // open.
            if (stacklayoutArticoleComanda.Children.Count == 0)
            {
                switch (await this.ShowPopupAsyncEx("Nu exista articole active pe comanda curenta!", EDialogButtons.Accept))
                {
                    default:
                        return;
                }
            }

            bool existsComandaFermaOrServita = false;
            if (comandaTransmisa || comandaServita)
            {
                existsComandaFermaOrServita = true;
            }

            bool existsArticoleNoiComanda = false;
            bool existsArticoleAnulat = false;
            // "Normal" marks lines not yet sent and "Anulat" marks cancelled ones; ProduseNoi is
            // enabled only when at least one "Normal" line exists.
            foreach (Grid view in stacklayoutArticoleComanda.Children)
            {
                string state = view.GetValue(AttachedProperties.StateProperty) as string;
                if (state != null)
                {
                    if (state.Trim() == "Anulat")
                        existsArticoleAnulat = true;

                    if (state.Trim() == "Normal")
                        existsArticoleNoiComanda = true;
                }
            }

            if (!existsArticoleNoiComanda)
            {
                _customPopupValidareComanda.ButtonValidareComanda_ProduseNoi.IsEnabled = false;
            }
            else
            {
                _customPopupValidareComanda.ButtonValidareComanda_ProduseNoi.IsEnabled = true;
            }


            // After an earlier firm order or serving, the title and print button text change.
            // Otherwise both print buttons are explicitly enabled.
            if (existsComandaFermaOrServita)
            {
                _customPopupValidareComanda.LabelVCTitlu.Text = "Nu ati adaugat articole noi la comanda dupa ultima Comanda Ferma!";
                _customPopupValidareComanda.ButtonValidareComanda_CuTiparire.Text = "Re-Tiparire";
            }
            else
            {
                _customPopupValidareComanda.ButtonValidareComanda_CuTiparire.Text = "Cu tiparire";
                _customPopupValidareComanda.ButtonValidareComanda_CuTiparire.IsEnabled = true;
                _customPopupValidareComanda.ButtonValidareComanda_FaraTiparire.IsEnabled = true;
            }

            // The operations popup is closed before the validation popup is shown, so only one of
            // them is open at a time.
            _customPopupOperatiiComandaPhone.Close(null);
            _customPopupOperatiiComandaPhone = null;

            _customPopupValidareComanda.ButtonValidareComanda_ToateProdusele.Clicked += (s, x) => buttonCFToateProdusele_Clicked(s, x);
            _customPopupValidareComanda.ButtonValidareComanda_ProduseNoi.Clicked += (s, a) => buttonCFProduseNoi_Clicked(s, a);
            _customPopupValidareComanda.ButtonValidareComanda_CuTiparire.Clicked += (s, b) => buttonValidareComanda_CuTiparire_Clicked(s, b);
            _customPopupValidareComanda.ButtonValidareComanda_FaraTiparire.Clicked += (s, c) => buttonCFFaraTiparire_Clicked(s, c);
            await this.ShowPopupAsync(_customPopupValidareComanda);

            // The popup's handlers may have cleared the field by the time it closes.
            _customPopupValidareComanda?.BoxviewValidareComanda_ProduseNoi.IsVisible = false;
            _customPopupValidareComanda?.BoxviewValidareComanda_ToateProdusele.IsVisible = false;
        }

        /// <summary>
        /// Only one of the two selection boxes is visible at a time. ValideazaComandaFermaAsync
        /// reads ProduseNoi's visibility when printing.
        /// </summary>
        void buttonCFToateProdusele_Clicked(object sender, EventArgs e)
        {
            _customPopupValidareComanda.BoxviewValidareComanda_ProduseNoi.IsVisible = false;
            _customPopupValidareComanda.BoxviewValidareComanda_ToateProdusele.IsVisible = true;
            _customPopupValidareComanda.BoxviewValidareComanda_ToateProdusele.Color = Colors.CornflowerBlue;
        }

        void buttonCFProduseNoi_Clicked(object sender, EventArgs e)
        {
            _customPopupValidareComanda.BoxviewValidareComanda_ToateProdusele.IsVisible = false;
            _customPopupValidareComanda.BoxviewValidareComanda_ProduseNoi.IsVisible = true;
            _customPopupValidareComanda.BoxviewValidareComanda_ProduseNoi.Color = Colors.CornflowerBlue;
        }

        void buttonCFRenunta_Clicked(object sender, EventArgs e)
        {
            _customPopupValidareComanda = null;
            EnableOrDisableMainUI(true);
        }

        /// <summary>
        /// Clearing the field before validating works here because, with tiparire false,
        /// ValideazaComandaFermaAsync never reads the popup.
        /// </summary>
        async void buttonCFFaraTiparire_Clicked(object sender, EventArgs e)
        {
            if (Global.IsConnectionAvailable() == false)
                return;

            _customPopupValidareComanda.Close(null);
            _customPopupValidareComanda = null;

            await ValideazaComandaFermaAsync(false, true);
        }

        /// <summary>
        /// The field is cleared only after validation because, with tiparire true,
        /// ValideazaComandaFermaAsync reads the popup's box visibility. Afterwards cprint_request =
        /// 1 is also set on the comenzi row of the selected order.
        /// </summary>
        async void buttonValidareComanda_CuTiparire_Clicked(object sender, EventArgs e)
        {
            if (Global.IsConnectionAvailable() == false)
                return;

            _customPopupValidareComanda.Close(null);
            await ValideazaComandaFermaAsync(true, true);
            _customPopupValidareComanda = null;

            FbCommand command = Global.GetCommand();
            command.CommandText = "UPDATE comenzi set cprint_request = 1 where id = @id";
            command.Parameters.Add("@id", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];

            try
            {
                Functions.OpenConnection(command);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la validarea comenzii cu tiparire!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
                return;
            }
            finally
            {
                Functions.CloseConnection(command);
            }
        }

        /// <summary>
        /// Turns every "Normal" line into "Comandat": it recolours its Nume, Cantitate and Pret
        /// labels, marks the matching _dtArticoleMasa row, and sends one UPDATE per line on a new
        /// connection. If a write fails, the method returns at once: lines already handled stay
        /// "Comandat", later ones stay "Normal", and comandaTransmisa is not set.
        /// </summary>
        async Task ValideazaComandaFermaAsync(bool tiparire, bool pageCloseCheck)
        {
            if (selectedArticoleComanda != null)
            {
                // The selection and edit bar are cleared before the loop, so only order lines
                // remain to be scanned.
                if (gridBaraEditare != null)
                    stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);

                selectedArticoleComanda.Background = Colors.LightGray;
                selectedArticoleComanda = null;
            }

            foreach (View view in stacklayoutArticoleComanda.Children)
            {
                if (view is Grid)
                {
                    DataRow drDetaliiComanda = ((Grid)view).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                    string state = ((Grid)view).GetValue(AttachedProperties.StateProperty) as string;
                    if (drDetaliiComanda != null && state == "Normal")
                    {
                        foreach (View view2 in ((Grid)view).Children)
                        {
                            if (view2 is Label)
                            {
                                if ((((Label)view2).StyleId == "Nume") || (((Label)view2).StyleId == "Cantitate") || (((Label)view2).StyleId == "Pret"))
                                {
                                    ((Label)view2).TextColor = Color.FromArgb("255C99");
                                }
                            }
                        }

                        ((Grid)view).SetValue(AttachedProperties.StateProperty, "Comandat");

                        ResetTimer_UpdateComanda();

                        // Limits the search to detail rows of the current order; only the row with
                        // the same trimmed id gets comandat and data_comanda.
                        DataRow[] drsArticole = _dtArticoleMasa.Select("id_comanda = " + DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"].ToString());
                        foreach (DataRow dr in drsArticole)
                        {
                            if (dr["id"].ToString().Trim() == drDetaliiComanda["id"].ToString().Trim())
                            {
                                dr["comandat"] = 1;
                                dr["data_comanda"] = DateTime.Now;
                            }
                        }

                        // save order to database
                        FbConnection fbNewConnection = Global.GetFirebirdConnection();
                        FbCommand command = fbNewConnection.CreateCommand();
                        command.Parameters.Clear();
                        command.Parameters.Add("@data_comanda", FbDbType.TimeStamp).Value = DateTime.Now;
                        command.Parameters.Add("@id", FbDbType.Integer).Value = drDetaliiComanda["id"];
                        try
                        {
                            string sqlSetPrintRequest = string.Empty;
                            string sqlSelect = string.Empty;

                            // When printing, cprint_request = 1 is added to the SET clause. The
                            // WHERE clause gets "and comandat = 0" if the ProduseNoi box is
                            // visible, or "and anulat = 0" if ProduseAnulate is visible; when both
                            // are visible, the latter wins.
                            if (tiparire)
                            {
                                sqlSetPrintRequest = ", cprint_request = 1";

                                if (_customPopupValidareComanda.BoxviewValidareComanda_ProduseNoi.IsVisible)
                                    sqlSelect = "and comandat = 0";

                                if (_customPopupValidareComanda.BoxviewValidareComanda_ProduseAnulate.IsVisible)
                                    sqlSelect = "and anulat = 0";
                            }

                            command.CommandText = "UPDATE comenzi_detalii set comandat = 1, data_comanda = @data_comanda" + sqlSetPrintRequest + " where id = @id " + sqlSelect;
                            Global.OpenConnectionEx(fbNewConnection);
                            command.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            await this.ShowPopupAsyncEx("A aparut o eroare la salvarea validarii in baza de date!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
                            return;
                        }
                        finally
                        {
                            Functions.CloseConnection(fbNewConnection);
                        }
                    }
                }
            }
            _customPopupValidareComanda = null;

            if (lastArticolAdaugat != null)
            {
                // Expects the warning BoxView at child index 5 of the line grid; it is hidden once
                // the lines are validated.
                BoxView bWarning = (BoxView)((Grid)lastArticolAdaugat).Children[5];
                bWarning.IsVisible = false;
                bWarning.Opacity = 0;
                lastArticolAdaugat = null;
            }
            comandaTransmisa = true;

            if (pageCloseCheck)
            {
                // Leaves the table only when pageCloseCheck is set and the first DtConfig row has
                // leave_table_after_valid_order true, with a 200 ms pause before popping.
                if (DtConfig != null && DtConfig.Rows.Count > 0 && Global.ParseBoolObject(DtConfig.Rows[0]["leave_table_after_valid_order"]))
                {
                    await Task.Delay(200);
                    await Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// Works only after a firm order (comandaTransmisa). Each line in state "Comandat" or
        /// "Preparat" that is not in preparation becomes "Servit", both in _dtArticoleMasa and in
        /// comenzi_detalii. Without a firm order only a notice is shown, and the operations popup
        /// stays open.
        /// </summary>
        async void buttonComandaServita_Clicked(object sender, EventArgs e)
        {
            if (comandaTransmisa)
            {
                bool existsArticoleSubPreparare = false;
                // Removed before the loop because every Grid left in the list is indexed through
                // its DataRow without a null check.
                if (gridBaraEditare != null)
                    stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);

                foreach (View view in stacklayoutArticoleComanda.Children)
                {
                    if (view is Grid)
                    {
                        DataRow drDetaliiComanda = ((Grid)view).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                        string state = ((Grid)view).GetValue(AttachedProperties.StateProperty) as string;

                        bool servit = true;
                        // A line counts as in preparation when data_inlucru is set but
                        // data_preparat is still null. Such a line is not served and blocks
                        // comandaServita.
                        if (drDetaliiComanda["data_inlucru"] != DBNull.Value && drDetaliiComanda["data_preparat"] == DBNull.Value)
                        {
                            servit = false;
                            existsArticoleSubPreparare = true;
                        }
                        
                        if ((state == "Comandat" || state == "Preparat") && servit)
                        {
                            foreach (View view2 in ((Grid)view).Children)
                            {
                                if (view2 is Label)
                                {
                                    if ((((Label)view2).StyleId == "Nume") || (((Label)view2).StyleId == "Cantitate") || (((Label)view2).StyleId == "Pret"))
                                        ((Label)view2).TextColor = Color.FromArgb("678D58");
                                }
                            }
                            ((Grid)view).SetValue(AttachedProperties.StateProperty, "Servit");

                            DataRow[] drsArticole = _dtArticoleMasa.Select("id_comanda = " + DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"].ToString());
                            // One timestamp is shared by the local rows and the database write, so
                            // both hold the same data_servire.
                            DateTime serveDate = DateTime.Now;
                            foreach (DataRow dr in drsArticole)
                            {
                                if (dr["id"].ToString().Trim() == drDetaliiComanda["id"].ToString().Trim())
                                {
                                    dr["servit"] = 1;
                                    dr["data_servire"] = serveDate;
                                }
                            }

                            // save order to database
                            FbConnection fbConnection = Global.GetFirebirdConnection();
                            FbCommand command = fbConnection.CreateCommand();
                            command.CommandText = "UPDATE comenzi_detalii set servit = 1, data_servire = @data_servire where id = @id";
                            command.Parameters.Clear();
                            command.Parameters.Add("@data_servire", FbDbType.TimeStamp).Value = serveDate;
                            command.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(drDetaliiComanda["id"]);
                            try
                            {
                                Global.OpenConnectionEx(fbConnection);
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                await this.ShowPopupAsyncEx("A aparut o eroare la servirea comenzii!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
                                return;
                            }
                            finally
                            {
                                Functions.CloseConnection(fbConnection);
                            }
                        }
                    }
                }

                // The order counts as served only when no line was still in preparation; otherwise
                // the served lines change but the flag stays false.
                if (!existsArticoleSubPreparare)
                    comandaServita = true;

                if (selectedArticoleComanda != null)
                {
                    if (gridBaraEditare != null)
                    {
                        stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                        selectedArticoleComanda.Background = Colors.LightGray;
                        selectedArticoleComanda = null;
                    }
                }
                if (lastArticolAdaugat != null)
                {
                    lastArticolAdaugat = null;
                }
            }
            else
            {
                switch (await this.ShowPopupAsyncEx("Pentru a putea servi comanda trebuie sa efectuati mai intai o comanda ferma!", EDialogButtons.Accept))
                {
                    default:
                        return;
                }
            }
            // Reached only when a firm order exists and no write failed; the operations popup
            // closes and the main UI is enabled again.
            _customPopupOperatiiComandaPhone.Close(null);
            _customPopupOperatiiComandaPhone = null;
            EnableOrDisableMainUI(true);
        }
    }
}
