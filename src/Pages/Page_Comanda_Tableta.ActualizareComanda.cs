/*
 * Keeps the state of the orders at one table and writes changes to a Firebird database. It can
 * insert an article line into comenzi_detalii, add an article's value to a cached order and save
 * the new totals, refresh the picker and action buttons from the order's stare_comanda, cancel an
 * order, and shift an article's displayed stock. Orders live in the shared
 * DatabaseCacheMasa.DtComenziMasa table, and the current order is found through
 * IndexComandaSelectata. Methods change that cache first and then redraw the page. Inserting an
 * article, refreshing an order and confirming a cancellation each call ResetTimer_UpdateComanda
 * first. A confirmed cancellation ends by selecting a neighbouring order through
 * PickerComanda_UpdateComanda, or by leaving the page when the cache holds no order.
 */
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace RentaRia.Pages
{
    public partial class Page_Comanda_Tableta : ContentPage
    {
        /// <summary>
        /// Cleared when an order is cancelled, before a neighbouring order is shown.
        /// </summary>
        DataTable _dataComenziMasa;
        /// <summary>
        /// variabila pentru a sti daca s-au transmis articole pentru tiparire (sunt comanda transmisa) sau sunt doar articole din cos care nu sunt transmise
        /// </summary>
        bool comandaTransmisa = false;

        /// <summary>
        /// pentru pagina de casa - preluarea comenzilor
        /// </summary>
        bool comandaServita = false;

        /// <summary>
        /// Set by PickerComanda_UpdateComanda, and true only when the selected order's trimmed
        /// stare_comanda is "I". Cancellation reads it for the rights check and the prompt text,
        /// and resets it to false when the cache holds no orders.
        /// </summary>
        bool comandaIncasata = false;

        /// <summary>
        /// este pentru a stii daca s-a comandat comanda sau doar s-au pus articole in cos
        /// </summary>
        bool isComandaCreata = false;


        /// <summary>
        /// Inserts one article row as a new comenzi_detalii record, copying each column of
        /// drArticol into the parameter of the same name. A null row does nothing. drArticol must
        /// hold every column read below, since a missing column throws before the try block is
        /// reached. The method is async void, so callers cannot await it, and an insert error
        /// reaches the user only through the popup.
        /// </summary>
        private async void IncarcaArticolInBazaDeDate(DataRow drArticol)
        {
            if (drArticol != null)
            {
                ResetTimer_UpdateComanda();
                FbConnection fbConnection = Global.GetFirebirdConnection();
                FbCommand fbCommand = fbConnection.CreateCommand();
                // The statement uses named parameters, so the order of the Parameters.Add calls
                // need not match the column list. A DBNull value in the row is sent as SQL NULL.
                fbCommand.CommandText = "INSERT into comenzi_detalii (id, id_comanda, tip_descarcare, cod_gestiune, denumire_gestiune, cod_articol, denumire_articol, denumire_tip, um, tva, cantitate,  pret, pret_tva, valoare, valoare_tva, total, cont_ven, cont_che, data_adaugare, comandat, data_comanda, servit, data_servire, anulat, preparat, specificatii, n_tiparit, id_meniu, id_grup_meniu, nr_meniuri, categorie) values (@id, @id_comanda, @tip_descarcare, @cod_gestiune, @denumire_gestiune, @cod_articol, @denumire_articol, @denumire_tip, @um, @tva, @cantitate, @pret, @pret_tva, @valoare, @valoare_tva, @total, @cont_ven, @cont_che, @data_adaugare, @comandat, @data_comanda, @servit, @data_servire, @anulat, @preparat, @specificatii, @n_tiparit, @id_meniu, @id_grup_meniu, @nr_meniuri, @categorie)";
                fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = drArticol["id"];
                fbCommand.Parameters.Add("@id_comanda", FbDbType.Integer).Value = drArticol["id_comanda"];
                fbCommand.Parameters.Add("@tip_descarcare", FbDbType.VarChar).Value = drArticol["tip_descarcare"];
                fbCommand.Parameters.Add("@nr_descarcare", FbDbType.VarChar).Value = drArticol["nr_descarcare"];
                fbCommand.Parameters.Add("@cod_gestiune", FbDbType.VarChar).Value = drArticol["cod_gestiune"];
                fbCommand.Parameters.Add("@denumire_gestiune", FbDbType.VarChar).Value = drArticol["denumire_gestiune"];
                fbCommand.Parameters.Add("@cod_articol", FbDbType.VarChar).Value = drArticol["cod_articol"];
                fbCommand.Parameters.Add("@denumire_articol", FbDbType.VarChar).Value = drArticol["denumire_articol"];
                fbCommand.Parameters.Add("@denumire_tip", FbDbType.VarChar).Value = drArticol["denumire_tip"];
                fbCommand.Parameters.Add("@um", FbDbType.VarChar).Value = drArticol["um"];
                fbCommand.Parameters.Add("@tva", FbDbType.Integer).Value = drArticol["tva"];
                fbCommand.Parameters.Add("@cantitate", FbDbType.Numeric).Value = drArticol["cantitate"];
                fbCommand.Parameters.Add("@pret", FbDbType.Numeric).Value = drArticol["pret"];
                fbCommand.Parameters.Add("@pret_tva", FbDbType.Numeric).Value = drArticol["pret_tva"];
                fbCommand.Parameters.Add("@valoare", FbDbType.Numeric).Value = drArticol["valoare"];
                fbCommand.Parameters.Add("@valoare_tva", FbDbType.Numeric).Value = drArticol["valoare_tva"];
                fbCommand.Parameters.Add("@total", FbDbType.Numeric).Value = drArticol["total"];
                fbCommand.Parameters.Add("@cont_ven", FbDbType.VarChar).Value = drArticol["cont_ven"];
                fbCommand.Parameters.Add("@cont_che", FbDbType.VarChar).Value = drArticol["cont_che"];
                // The add, order and serving timestamps come from the row as they are. None of
                // them is generated here.
                fbCommand.Parameters.Add("@data_adaugare", FbDbType.TimeStamp).Value = drArticol["data_adaugare"];
                fbCommand.Parameters.Add("@comandat", FbDbType.SmallInt).Value = drArticol["comandat"];
                fbCommand.Parameters.Add("@data_comanda", FbDbType.TimeStamp).Value = drArticol["data_comanda"];
                fbCommand.Parameters.Add("@servit", FbDbType.SmallInt).Value = drArticol["servit"];
                fbCommand.Parameters.Add("@data_servire", FbDbType.TimeStamp).Value = drArticol["data_servire"];
                fbCommand.Parameters.Add("@anulat", FbDbType.SmallInt).Value = drArticol["anulat"];
                fbCommand.Parameters.Add("@preparat", FbDbType.SmallInt).Value = drArticol["preparat"];
                fbCommand.Parameters.Add("@specificatii", FbDbType.VarChar).Value = drArticol["specificatii"];
                fbCommand.Parameters.Add("@n_tiparit", FbDbType.SmallInt).Value = drArticol["n_tiparit"];
                fbCommand.Parameters.Add("@id_meniu", FbDbType.Integer).Value = drArticol["id_meniu"];
                fbCommand.Parameters.Add("@id_grup_meniu", FbDbType.SmallInt).Value = drArticol["id_grup_meniu"];
                fbCommand.Parameters.Add("@nr_meniuri", FbDbType.SmallInt).Value = drArticol["nr_meniuri"];
                fbCommand.Parameters.Add("@categorie", FbDbType.VarChar).Value = drArticol["categorie"];
                // Opening the connection inside try means a failure to connect or insert is caught
                // and shown to the user rather than thrown to the caller.
                try
                {
                    Global.OpenConnectionEx(fbConnection);
                    fbCommand.ExecuteNonQuery();
                    Functions.CloseConnection(fbConnection);
                }
                catch (Exception ex)
                {
                    // The popup adds the full error text under the message, and the user only
                    // acknowledges it.
                    await this.ShowPopupAsyncEx("A aparut o eroare la incarcarea articolului in baza de date!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                }
                finally
                {
                    Functions.CloseConnection(fbConnection);
                }
            }
        }

        /// <summary>
        /// While either transfer flag is set, the picker button is left as it is and cancellation
        /// returns without a prompt.
        /// </summary>
        bool mod_TransferaArticol = false;
        /// <summary>
        /// mod_TransferaArticol also keeps the full button-enabling branch of
        /// PickerComanda_UpdateComanda from running. mod_TransferaComanda does not.
        /// </summary>
        bool mod_TransferaComanda = false;

        /// <summary>
        /// Adds one article's gross value (pret_tva × cantitate) and its VAT to the cached order at
        /// indexComanda, refreshes the picker and header, then writes the three totals to comenzi.
        /// Example: an order with valoare 50, total 60 and valoare_tva 10, plus an article with
        /// pret_tva 12, cantitate 2 and valoare_tva 4, becomes valoare 70, total 84 and valoare_tva
        /// 14.
        /// </summary>
        private void MaresteValoareComanda(int indexComanda, DataRow dtArticol)
        {
            //totalul pentru comanda
            decimal valoareArticole = Convert.ToDecimal(dtArticol["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) * Convert.ToDecimal(dtArticol["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
            // valoare_tva is already the line's VAT, and the net value added is the gross value
            // minus that VAT, for example pret_tva 12 with quantity 2 gives 24 gross; with
            // valoare_tva 4, the net is 20.
            decimal valoareArticoleTva = Convert.ToDecimal(dtArticol["valoare_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

            // Each stored value is turned into text, commas become dots and the result is parsed
            // with the invariant culture. A value printed as "12,5" or as "12.5" therefore reads
            // as 12.5. The cache changes first, so the refresh below already shows the new totals.
            DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare"] = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) + (valoareArticole - valoareArticoleTva);
            DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"] = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) + valoareArticole;
            DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare_tva"] = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) + valoareArticoleTva;
            //actualizeaza si titlul
            RefreshPickerComandaText(IndexComandaSelectata);
            // The header is redrawn from the cache, before the database write below.
            RefreshHeaderText(true);
            FbConnection fbConnection = Global.GetFirebirdConnection();
            FbCommand fbCommand = fbConnection.CreateCommand();
            // The WHERE clause also requires stare_comanda = 'D'. Orders in any other state are
            // left unchanged in the database.
            fbCommand.CommandText = "UPDATE comenzi set valoare = @valoare, total = @total, valoare_tva = @valoare_tva where id = @id and stare_comanda = @stare_comanda";
            fbCommand.Parameters.Add("@valoare", FbDbType.Decimal).Value = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare"];
            fbCommand.Parameters.Add("@valoare_tva", FbDbType.Decimal).Value = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare_tva"];
            fbCommand.Parameters.Add("@total", FbDbType.Decimal).Value = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"];
            fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["id"];
            fbCommand.Parameters.Add("@stare_comanda", FbDbType.VarChar).Value = 'D';
            // Errors from opening the connection or from the update are not caught here and pass
            // to the caller.
            Global.OpenConnectionEx(fbConnection);
            fbCommand.ExecuteNonQuery();
            Functions.CloseConnection(fbConnection);
        }

        /// <summary>
        /// actualizeaza toate campurile text (valoarea comenzii) si culorile pentru buton 
        /// </summary>
        private void PickerComanda_UpdateComanda(int indexComanda, bool actualizeazaArticole, bool refreshUpdateEvent)
        {
            // Returns with no UI change when no connection is available or the cache holds no
            // orders. The reads of Rows[indexComanda] below assume indexComanda lies between 0 and
            // Count - 1.
            if (!Global.IsConnectionAvailable())
            {
                return;
            }
            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count == 0)
            {
                return;
            }
            ResetTimer_UpdateComanda();

            // The index is stored first, so AfiseazaArticoleComanda and any later reader of
            // IndexComandaSelectata see the newly chosen order.
            IndexComandaSelectata = indexComanda;
            if (actualizeazaArticole)
            {
                AfiseazaArticoleComanda(indexComanda);
            }
            // The picker is enabled only when the table has two or more orders and neither
            // transfer mode is on. With a single order it is disabled, dimmed and its label reset
            // to "Comenzi". With two or more orders during a transfer, its state is left
            // unchanged.
            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 1)
            {
                if (!mod_TransferaArticol && !mod_TransferaComanda)
                {
                    buttonPickerComanda.IsEnabled = true;
                    buttonPickerComanda.Opacity = 1;

                    imagePickerComanda_Status.Source = "comenzi.png";
                    imagePickerComanda_Status.IsVisible = true;
                    imagePickerComanda_Status.Opacity = 1;
                }
            }
            else
            {
                buttonPickerComanda.IsEnabled = false;
                buttonPickerComanda.Opacity = 0.6;
                imagePickerComanda_Status.IsVisible = false;
                imagePickerComanda_Status.Opacity = 0;
                buttonPickerComanda.Text = "Comenzi";
            }

            RefreshPickerComandaText(indexComanda);
            RefreshHeaderText(true);

            if (DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["stare_comanda"].ToString().Trim() == "I")
            {
                comandaIncasata = true;
            }
            else
            {
                comandaIncasata = false;
            }

            // The trimmed state decides the button rules: "A" blocks all actions, "I" and "P"
            // reopen the payment buttons, and "I" also locks the article grid.
            string stareCom = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["stare_comanda"].ToString().Trim();

            //daca comanda nu e incasata si nu e in modul de gestionare comenzi (transfera comanda, transfera articol) activeaza toate butoanele
            if (!comandaIncasata && stareCom != "A" && stacklayoutArticoleComanda.Children.Count > 0 && !mod_TransferaArticol)
            {
                // This branch needs four conditions together: the order is not collected, it is
                // not "A", at least one article is shown in stacklayoutArticoleComanda, and
                // article transfer is off. An open order with no displayed articles therefore
                // takes the else branch.
                buttonComandaFerma.IsEnabled = true;
                buttonComandaFerma.Opacity = 1;
                buttonComandaFerma.TextColor = Colors.White;

                buttonComandaServita.IsEnabled = true;
                buttonComandaServita.Opacity = 1;
                buttonComandaServita.TextColor = Colors.White;

                buttonNotaDePlata.IsEnabled = true;
                buttonNotaDePlata.Opacity = 1;
                buttonNotaDePlata.TextColor = Colors.White;

                buttonIncasare.IsEnabled = true;
                buttonIncasare.Opacity = 1;
                buttonIncasare.TextColor = Colors.White;

                buttonTiparireBon.IsEnabled = true;
                buttonTiparireBon.Opacity = 1;
                buttonTiparireBon.TextColor = Colors.White;

                buttonClient.IsEnabled = true;
                buttonClient.Opacity = 1;
                buttonClient.TextColor = Colors.White;

                gridArticole.IsEnabled = true;
            }
            else
            {
                // When VerificaStatusComanda("Servit") returns false, the firm-order and served
                // buttons stay usable. Otherwise both are disabled at opacity 0.4 with black text.
                if (!VerificaStatusComanda("Servit"))
                {
                    buttonComandaServita.IsEnabled = true;
                    buttonComandaServita.Opacity = 1;
                    buttonComandaServita.TextColor = Colors.White;

                    buttonComandaFerma.IsEnabled = true;
                    buttonComandaFerma.Opacity = 1;
                    buttonComandaFerma.TextColor = Colors.White;
                }
                else
                {
                    buttonComandaServita.IsEnabled = false;
                    buttonComandaServita.Opacity = 0.4;
                    buttonComandaServita.TextColor = Colors.Black;

                    buttonComandaFerma.IsEnabled = false;
                    buttonComandaFerma.Opacity = 0.4;
                    buttonComandaFerma.TextColor = Colors.Black;
                }

                // The checks run in turn and later ones override earlier ones. A cancelled "A"
                // order ends with every action button and the article grid disabled, whatever the
                // served check set.
                if (stareCom == "A")
                {
                    buttonComandaFerma.IsEnabled = false;
                    buttonComandaFerma.Opacity = 0.4;
                    buttonComandaFerma.TextColor = Colors.Black;

                    buttonComandaServita.IsEnabled = false;
                    buttonComandaServita.Opacity = 0.4;
                    buttonComandaServita.TextColor = Colors.Black;

                    buttonNotaDePlata.IsEnabled = false;
                    buttonNotaDePlata.Opacity = 0.4;
                    buttonNotaDePlata.TextColor = Colors.Black;

                    buttonIncasare.IsEnabled = false;
                    buttonIncasare.Opacity = 0.4;
                    buttonIncasare.TextColor = Colors.Black;

                    buttonTiparireBon.IsEnabled = false;
                    buttonTiparireBon.Opacity = 0.4;
                    buttonTiparireBon.TextColor = Colors.Black;

                    buttonClient.IsEnabled = false;
                    buttonClient.Opacity = 0.4;
                    buttonClient.TextColor = Colors.Black;

                    gridArticole.IsEnabled = false;
                }
                // For "I" or "P", the bill, collection, client and receipt buttons get back their
                // enabled state and white text. Their opacity stays as earlier code set it.
                if (stareCom == "I" || stareCom == "P")
                {
                    buttonNotaDePlata.IsEnabled = true;
                    buttonNotaDePlata.TextColor = Colors.White;

                    buttonIncasare.IsEnabled = true;
                    buttonIncasare.TextColor = Colors.White;

                    buttonClient.IsEnabled = true;
                    buttonClient.TextColor = Colors.White;

                    buttonTiparireBon.IsEnabled = true;
                    buttonTiparireBon.TextColor = Colors.White;
                }
                // A collected order keeps its article grid disabled, so no articles can be added,
                // although its payment buttons stay usable.
                if (comandaIncasata)
                {
                    gridArticole.IsEnabled = false;
                }
            }

            // Any fbEvent_TiparireBon subscription is cancelled on every refresh, whether or not
            // monitoring restarts below.
            if (fbEvent_TiparireBon != null)
            {
                fbEvent_TiparireBon.CancelEvents();
            }

            // When asked, monitoring is stopped and started again after the selection and buttons
            // are updated.
            if (refreshUpdateEvent)
            {
                UpdateComanda_StopMonitorizare();

                if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
                {
                    UpdateComanda_StartMonitorizare();
                }
            }
        }

        /// <summary>
        /// Cancellation is allowed for a user with AnuleazaComanda, unless the order is collected
        /// and the user lacks AnuleazaComandaIncasata. Admins are always allowed. Example: a
        /// non-admin with AnuleazaComanda but not AnuleazaComandaIncasata is refused on a collected
        /// order.
        /// </summary>
        private async Task OperatiiSpeciale_AnuleazaComanda()
        {
            bool poateAnula = false;
            if (User.AnuleazaComanda)
            {
                if (comandaIncasata && !User.AnuleazaComandaIncasata)
                {
                    poateAnula = false;
                }
                else
                {
                    poateAnula = true;
                }
            }

            if (User.IsAdmin)
            {
                poateAnula = true;
            }

            if (poateAnula)
            {
                // In either transfer mode, the method returns with no prompt and no message.
                if (!mod_TransferaArticol && !mod_TransferaComanda)
                {
                    // The extra text on the prompt says the step cannot be undone. For a collected
                    // order, it says instead that the order has been collected.
                    string popupAdditionalText = "Operatia este ireversibila!";
                    if (comandaIncasata)
                    {
                        popupAdditionalText = "Comanda a fost incasata!";
                    }
                    var rez = await this.ShowPopupAsyncEx("Sigur doriti sa anulati comanda?", EDialogButtons.DaNu, popupAdditionalText);
                    switch (rez)
                    {
                        case EDialogResult.DA:
                            // Only a "DA" answer changes anything. Any other result falls to
                            // default and leaves the order as it was.
                            ResetTimer_UpdateComanda();
                            //comanda respectiva se anuleaza
                            try
                            {
                                // Both statements run on a worker thread. The first marks every
                                // detail line of the order cancelled with the current time and
                                // comandat = 0. The second zeroes the order totals and sets its
                                // state to 'A'. IndexComandaSelectata is read inside the lambda,
                                // so it must not change while the task runs. The two are executed
                                // separately, so an error in the second leaves the first applied.
                                await Task.Run(() =>
                                {
                                    FbCommand fbCommand = Global.GetCommand();
                                    fbCommand.CommandText = "UPDATE comenzi_detalii set anulat = @anulat, data_anulare = @data_anulare, comandat=0 where id_comanda = @id_comanda";
                                    fbCommand.Parameters.Add("@anulat", FbDbType.SmallInt).Value = 1;
                                    fbCommand.Parameters.Add("@data_anulare", FbDbType.TimeStamp).Value = DateTime.Now;
                                    fbCommand.Parameters.Add("@id_comanda", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];

                                    Functions.OpenConnection(fbCommand);
                                    fbCommand.ExecuteNonQuery();
                                    Functions.CloseConnection(fbCommand);



                                    // The same command object is reused, and the order header is
                                    // found by the same cached id.
                                    fbCommand.CommandText = "UPDATE comenzi set valoare = 0, valoare_tva = 0, total = 0, stare_comanda = 'A' where id = @id";
                                    fbCommand.Parameters.Add("id", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                                    Functions.OpenConnection(fbCommand);
                                    fbCommand.ExecuteNonQuery();
                                    Functions.CloseConnection(fbCommand);


                                });
                            }
                            catch (Exception ex)
                            {
                                // On error the popup appears and the method returns before any
                                // cache or UI change.
                                await this.ShowPopupAsyncEx("A aparut o eroare la marcarea ca anulat a comenzii in baza de date!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                                return;
                            }

                            // For a collected order, the action buttons (all except the receipt
                            // button) and the article grid are made usable again. The
                            // PickerComanda_UpdateComanda call below then sets them once more from
                            // the state of the order it shows.
                            if (comandaIncasata)
                            {
                                buttonComandaFerma.IsEnabled = true;
                                buttonComandaFerma.Opacity = 1;
                                buttonComandaFerma.TextColor = Colors.White;

                                buttonComandaServita.IsEnabled = true;
                                buttonComandaServita.Opacity = 1;
                                buttonComandaServita.TextColor = Colors.White;

                                buttonNotaDePlata.IsEnabled = true;
                                buttonNotaDePlata.Opacity = 1;
                                buttonNotaDePlata.TextColor = Colors.White;

                                buttonIncasare.IsEnabled = true;
                                buttonIncasare.Opacity = 1;
                                buttonIncasare.TextColor = Colors.White;

                                buttonClient.IsEnabled = true;
                                buttonClient.Opacity = 1;
                                buttonClient.TextColor = Colors.White;


                                gridArticole.IsEnabled = true;
                            }
                            // When the cache holds no orders, the order flags reset and special
                            // operations are disabled. This method removes no row from
                            // DtComenziMasa.
                            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count == 0)
                            {
                                buttonOperatiiSpeciale.IsEnabled = false;
                                isComandaCreata = false;
                                comandaTransmisa = false;
                                comandaServita = false;
                                comandaIncasata = false;
                            }

                            // The displayed article list is emptied before another order is shown.
                            stacklayoutArticoleComanda.Children.Clear();
                            if (fbEvent_TiparireBon != null)
                            {
                                fbEvent_TiparireBon.CancelEvents();
                            }
                            _dataComenziMasa.Clear();
                            //actualizare comanda
                            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
                            {
                                // The selection moves to the previous order when there is one.
                                // From index 0 it moves to index 1 if a second order exists, and
                                // otherwise stays at 0. Example with three orders: cancelling
                                // index 2 shows index 1, and cancelling index 0 shows index 1.
                                // With a single order, index 0 is shown again.
                                if (IndexComandaSelectata > 0)
                                {
                                    PickerComanda_UpdateComanda(IndexComandaSelectata - 1, true, true);
                                }
                                else
                                {
                                    if (IndexComandaSelectata < DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1)
                                    {
                                        PickerComanda_UpdateComanda(IndexComandaSelectata + 1, true, true);
                                    }
                                    else
                                    {
                                        PickerComanda_UpdateComanda(0, true, true);
                                    }
                                }
                            }
                            else
                            {
                                // With no cached orders left, the page is removed from the
                                // navigation stack.
                                await Navigation.PopAsync();
                            }
                            break;
                        default:
                            break;
                    }

                }
            }
            else
            {
                // A user without cancellation rights gets an alert, and nothing is changed.
                await DisplayAlert("Alerta!", " !+!++!+!+!+!+!", "OK");
            }
        }


        /// <summary>
        /// Calls ActualizeazaValoareComanda once for each cached order index, from 0 to Count - 1.
        /// On an empty cache nothing runs.
        /// </summary>
        private void ActualizeazaValoareMasa()
        {
            for (int i = 0; i < DatabaseCacheMasa.DtComenziMasa.Rows.Count; i++)
            {
                ActualizeazaValoareComanda(i);
            }
        }

        /// <summary>
        /// actualizeaza nivelul de stoc pentru articolul dat
        /// </summary>
        private async Task ActualizeazaStoc(DataRow drArticol, decimal cantitate)
        {
            // Moves cantitate from stoc to stoc_tmp on the row. Example: stoc 3, stoc_tmp 0 and
            // cantitate 1 give stoc 2 and stoc_tmp 1. A negative cantitate moves stock the other
            // way. A DBNull stoc counts as 0, while stoc_tmp must hold a value that parses.
            if (drArticol != null)
            {

                decimal stoc = drArticol["stoc"] != DBNull.Value ? Convert.ToDecimal(drArticol["stoc"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) : 0;
                decimal stoc_tmp = Convert.ToDecimal(drArticol["stoc_tmp"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                decimal stoc_vechi = drArticol["stoc"] != DBNull.Value ? stoc : 0;
                stoc_tmp = stoc_tmp + cantitate;
                stoc = stoc - cantitate;


                drArticol["stoc_tmp"] = stoc_tmp;
                drArticol["stoc"] = stoc;

                string codArticol = drArticol["cod"].ToString().Trim();
                // Finds the first Grid in gridArticole whose attached DataRow has the same cod,
                // compared after trimming and ignoring case. Children that are not a Grid, or that
                // carry no DataRow, are skipped. With no match, only the row values change.
                var btnArticol = gridArticole.Children
                    .OfType<Grid>()
                    .Where(g => g.GetValue(AttachedProperties.DataRowProperty) is DataRow row &&
                                codArticol.Equals(row["cod"].ToString().Trim(), StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault();

                if (btnArticol != null)
                {
                    // The icon changes only when stock crosses zero. Going from above 0 to 0 or
                    // below sets "info_red", and going from 0 or below to above 0 sets
                    // "info_blue". Example: stock 1 with cantitate 1 goes from 1 to 0 and turns
                    // red, while 5 to 4 leaves the icon alone. The third child of the matched grid
                    // must be an ImageButton, or the cast throws.
                    bool modificaStoc = ((stoc_vechi > 0 && stoc <= 0) || (stoc_vechi <= 0 && stoc > 0));
                    if (modificaStoc)
                    {
                        ((ImageButton)btnArticol.Children[2]).Source = stoc_vechi > 0 ? "info_red" : "info_blue";
                    }
                }
            }
        }

    }

}
