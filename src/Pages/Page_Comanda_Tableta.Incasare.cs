/*
 * Runs the payment panel of the tablet order page, plus a few nearby actions that share the same
 * page state. The payment handler first checks the connection, the order's articles and the user's
 * rights. It then closes any open client, table history or transfer mode. After that it either
 * shows an already paid order's recorded payments, read-only, from comenzi_incasari, or prefills a
 * new payment with the whole order total as cash. The panel toggles on mod_Incasare and is also
 * closed by the cancel handler. The file also switches orders from the picker, validates an order
 * and flags it for printing, filters cached clients by name, and checks typed payment amounts.
 */
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;
using RentaRia.Pages.Comanda;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static RentaRia.Classes.Global;

namespace RentaRia.Pages
{
    public partial class Page_Comanda_Tableta : ContentPage
    {
        /// <summary>
        /// Holds the rows of the last client name search. It is cleared before each search and
        /// replaced by a new table only when the search finds matches.
        /// </summary>
        DataTable dtClientiCautare;

        /// <summary>
        /// Order picker overlay, created on first use by CreateViewPopupPickerComanda. It is set
        /// back to null after an order is picked, so the next use builds a new one.
        /// </summary>
        CustomPopupPickerComanda _customPopupPickerComanda;

        /// <summary>
        /// Client search panel whose entry, list, page buttons and cover grid are used by the
        /// payment and search handlers.
        /// </summary>
        StackLayoutClient _viewClient;

        #region Incasare

        /// <summary>
        /// Opens or closes the payment panel for the selected order (IndexComandaSelectata). While
        /// the panel is open, the payment button stays disabled. Every refusal path below turns it
        /// back on.
        /// </summary>
        async void buttonIncasare_Clicked(System.Object sender, System.EventArgs e)
        {
            // Returns with no message when there is no connection, and leaves every button as it
            // was.
            if (!Global.IsConnectionAvailable())
                return;

            // The order counts as empty when the article list layout has no child views.
            if (stacklayoutArticoleComanda.Children.Count == 0)
            {
                await this.ShowPopupAsyncEx("Nu exista articole selectate pe masa curenta!", EDialogButtons.Accept);
                return;
            }

            // The client and table history buttons are made usable, and the payment button is
            // greyed out until the panel is closed or the action is refused.
            buttonClient.IsEnabled = true;
            buttonClient.TextColor = Colors.White;
            buttonIstoricMasa.IsEnabled = true;
            buttonIstoricMasa.TextColor = Colors.White;
            buttonIncasare.IsEnabled = false;
            buttonIncasare.TextColor = Colors.Black;

            // Only users with the payment right, or admins, get past this point. Everyone else
            // gets the missing-rights message.
            if (User.PoateIncasaComanda || User.IsAdmin)
            {
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    CreateViewIncasare();
                });

                // The tip amount is shown with two decimals and a RON suffix, e.g. 5 becomes "5.00
                // RON".
                _viewIncasare.LabelBacsis.Text = Bacsis.ToString("0.00") + " RON";

                // Payment is allowed when the order is served or when the first config row has
                // accept_payment_without_order set. If DtConfig is null or empty, only
                // comandaServita counts.
                if (comandaServita || (DtConfig != null && DtConfig.Rows.Count > 0 && Global.ParseBoolObject(DtConfig.Rows[0]["accept_payment_without_order"]) == true))
                {
                    // When payment mode is already on, the else branch below closes the panel
                    // instead, so this handler acts as a toggle.
                    if (!mod_Incasare)
                    {
                        // Restaurare UI
                        if (mod_Client)
                        {
                            // Leaving client mode clears the search text, the chosen client and
                            // the accept button, so no half-picked client carries over into
                            // payment.
                            _viewClient.EntryClientCautare.Text = string.Empty;
                            _viewClient.ButtonClientAccepta.IsEnabled = false;
                            selectedClient = null;
                            SwitchUIMod(false, _viewClient.StacklayoutClient);
                            boxviewClient.IsVisible = false;
                            mod_Client = false;
                        }

                        if (mod_IstoricMasa)
                        {
                            // Leaving table history mode empties its list and forgets the picked
                            // history order. If an order exists, its articles are drawn again in
                            // place of the history view.
                            _viewIstoricMasa.StacklayoutIstoricMasaLista.Children.Clear();
                            _viewIstoricMasa.ButtonIstoricMasaDeschideComanda.IsEnabled = false;
                            selectedIstoricMasaComanda = null;
                            if (isComandaCreata)
                            {
                                AfiseazaArticoleComanda(IndexComandaSelectata);
                            }
                            SwitchUIMod(false, _viewIstoricMasa.StacklayoutIstoricMasa);
                            boxviewIstoricMasa.IsVisible = false;
                            mod_IstoricMasa = false;
                        }

                        if (mod_TransferaArticol)
                        {
                            // Leaving either transfer mode hides its panel and the lower bar, and
                            // shows the page buttons scroller again.
                            _viewTransferaProduse.StacklayoutTransferaProduse.IsVisible = false;
                            gridLowerScreenBar.IsVisible = false;
                            scrollviewButoanePagini.IsVisible = true;
                            mod_TransferaArticol = false;
                        }

                        if (mod_TransferaComanda)
                        {
                            _viewTransferaComanda.StacklayoutTransferaComanda.IsVisible = false;
                            gridLowerScreenBar.IsVisible = false;
                            scrollviewButoanePagini.IsVisible = true;
                            mod_TransferaComanda = false;
                        }

                        // Only one mode is active at a time: the other modes were switched off
                        // above before payment mode is switched on here.
                        SwitchUIMod(true, _viewIncasare.StacklayoutIncasare);
                        boxviewIncasare.IsVisible = true;
                        mod_Incasare = true;

                        _viewIncasare.GridIncasareNumerar.IsVisible = true;
                        // All four payment rows get their full height back, because the paid-order
                        // branch may have collapsed them to 0. For example, with SizeMultiplier
                        // 1.5 and UIMultiplierHeight 1, each row requests 90.
                        _viewIncasare.GridIncasareNumerar.HeightRequest = 60 * SizeMultiplier * UIMultiplierHeight;

                        _viewIncasare.GridIncasareCard.IsVisible = true;
                        _viewIncasare.GridIncasareCard.HeightRequest = 60 * SizeMultiplier * UIMultiplierHeight;

                        _viewIncasare.GridIncasareBonuri.IsVisible = true;
                        _viewIncasare.GridIncasareBonuri.HeightRequest = 60 * SizeMultiplier * UIMultiplierHeight;

                        _viewIncasare.GridIncasareCEC.IsVisible = true;
                        _viewIncasare.GridIncasareCEC.HeightRequest = 60 * SizeMultiplier * UIMultiplierHeight;

                        // Inputs and accept buttons start enabled. The paid-order branch below
                        // turns them all off again.
                        _viewIncasare.ButtonIncasareAccepta.IsEnabled = true;
                        _viewIncasare.ButtonIncasareAcceptaTipareste.IsEnabled = true;

                        _viewIncasare.ButtonIncasareSetNumerar.IsEnabled = true;
                        _viewIncasare.EntryIncasareValoareNumerar.IsEnabled = true;

                        _viewIncasare.ButtonIncasareSetCard.IsEnabled = true;
                        _viewIncasare.EntryIncasareValoareCard.IsEnabled = true;

                        _viewIncasare.ButtonIncasareSetBonuri.IsEnabled = true;
                        _viewIncasare.EntryIncasareValoareBonuri.IsEnabled = true;

                        _viewIncasare.ButtonIncasareSetCEC.IsEnabled = true;
                        _viewIncasare.EntryIncasareValoareCEC.IsEnabled = true;

                        // For an order already marked as paid, the panel only displays what was
                        // recorded. Nothing can be edited or accepted, and the cached order row is
                        // set to state "I".
                        if (comandaIncasata)
                        {
                            _viewIncasare.ButtonIncasareAccepta.IsEnabled = false;
                            _viewIncasare.ButtonIncasareAcceptaTipareste.IsEnabled = false;
                            comandaIncasata = true;
                            DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["stare_comanda"] = "I";

                            _viewIncasare.ButtonIncasareSetNumerar.IsEnabled = false;
                            _viewIncasare.EntryIncasareValoareNumerar.IsEnabled = false;

                            _viewIncasare.ButtonIncasareSetCard.IsEnabled = false;
                            _viewIncasare.EntryIncasareValoareCard.IsEnabled = false;

                            _viewIncasare.ButtonIncasareSetBonuri.IsEnabled = false;
                            _viewIncasare.EntryIncasareValoareBonuri.IsEnabled = false;

                            _viewIncasare.ButtonIncasareSetCEC.IsEnabled = false;
                            _viewIncasare.EntryIncasareValoareCEC.IsEnabled = false;

                            // Reads every payment stored for the order's id. Each row holds a
                            // payment method, an amount, an explanation and a timestamp.
                            FbCommand command = Global.GetCommand();
                            command.CommandText = "SELECT mod_plata, valoare, explicatie, data from comenzi_incasari where id_comanda = @id_comanda";
                            command.Parameters.Add("@id_comanda", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];

                            DataTable dataTable = new DataTable();
                            FbDataAdapter adapter = new FbDataAdapter(command);
                            adapter.Fill(dataTable);
                            Functions.CloseConnection(command);

                            // These flags record which payment methods appear in the stored rows.
                            // Methods with no row are hidden below.
                            bool modPlataNumerar = false;
                            bool modPlataCard = false;
                            bool modPlataBonuri = false;
                            bool modPlataCEC = false;

                            foreach (DataRow row in dataTable.Rows)
                            {
                                // Each known method fills its own entry and timestamp label. If
                                // one method has several rows, the last row read is the one shown.
                                if (row["mod_plata"].ToString() == "NUMERAR")
                                {
                                    _viewIncasare.EntryIncasareValoareNumerar.Text = Convert.ToDecimal(row["valoare"]).ToString("0.00");
                                    _viewIncasare.LayoutIncasareDataNumerar.Text = Convert.ToDateTime(row["data"]).ToString("dd.MM.yyyy HH:mm");
                                    modPlataNumerar = true;
                                }
                                if (row["mod_plata"].ToString() == "CARD")
                                {
                                    _viewIncasare.EntryIncasareValoareCard.Text = Convert.ToDecimal(row["valoare"]).ToString("0.00");
                                    _viewIncasare.LayoutIncasareDataCard.Text = Convert.ToDateTime(row["data"]).ToString("dd.MM.yyyy HH:mm");
                                    modPlataCard = true;
                                }
                                if (row["mod_plata"].ToString() == "BONURI")
                                {
                                    _viewIncasare.EntryIncasareValoareBonuri.Text = Convert.ToDecimal(row["valoare"]).ToString("0.00");
                                    _viewIncasare.LayoutIncasareDataBonuri.Text = Convert.ToDateTime(row["data"]).ToString("dd.MM.yyyy HH:mm");
                                    modPlataBonuri = true;
                                }
                                if (row["mod_plata"].ToString() == "CEC")
                                {
                                    _viewIncasare.EntryIncasareValoareCEC.Text = Convert.ToDecimal(row["valoare"]).ToString("0.00");
                                    _viewIncasare.LayoutIncasareDataCEC.Text = Convert.ToDateTime(row["data"]).ToString("dd.MM.yyyy HH:mm");
                                    modPlataCEC = true;
                                }
                            }

                            // Sums the amounts shown in the entries of the methods found. Commas
                            // are turned into dots so that "12,50" parses as 12.50.
                            decimal valoareIncasata = 0;

                            if (!modPlataNumerar)
                            {
                                // A method with no stored payment is hidden and its row collapsed
                                // to height 0.
                                _viewIncasare.GridIncasareNumerar.IsVisible = false;
                                _viewIncasare.GridIncasareNumerar.HeightRequest = 0;
                            }
                            else
                            {
                                valoareIncasata += Convert.ToDecimal(_viewIncasare.EntryIncasareValoareNumerar.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                            }

                            if (!modPlataCard)
                            {
                                _viewIncasare.GridIncasareCard.IsVisible = false;
                                _viewIncasare.GridIncasareCard.HeightRequest = 0;
                            }
                            else
                            {
                                valoareIncasata += Convert.ToDecimal(_viewIncasare.EntryIncasareValoareCard.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                            }

                            if (!modPlataBonuri)
                            {
                                _viewIncasare.GridIncasareBonuri.IsVisible = false;
                                _viewIncasare.GridIncasareBonuri.HeightRequest = 0;
                            }
                            else
                            {
                                valoareIncasata += Convert.ToDecimal(_viewIncasare.EntryIncasareValoareBonuri.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                            }

                            if (!modPlataCEC)
                            {
                                _viewIncasare.GridIncasareCEC.IsVisible = false;
                                _viewIncasare.GridIncasareCEC.HeightRequest = 0;
                            }
                            else
                            {
                                valoareIncasata += Convert.ToDecimal(_viewIncasare.EntryIncasareValoareCEC.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                            }

                            // The order total comes from the cached order row, parsed after the
                            // comma swap. The change is the amount paid minus that total; e.g.
                            // 50.00 cash plus 30.00 card against 80.00 gives 0.00.
                            _viewIncasare.LabelIncasareTotalDePlata.Text = (Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture)).ToString("0.00");
                            _viewIncasare.LabelIncasareTotalIncasat.Text = valoareIncasata.ToString("0.00");
                            _viewIncasare.LabelIncasareRestClient.Text = (valoareIncasata - Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture)).ToString("0.00");

                            // The totals and change are computed but hidden for a paid order, so
                            // only the per-method rows are visible.
                            _viewIncasare.LabelIncasareTTI.IsVisible = false;
                            _viewIncasare.LabelIncasareTotalIncasat.IsVisible = false;
                            _viewIncasare.LabelIncasareTDP.IsVisible = false;
                            _viewIncasare.LabelIncasareTotalDePlata.IsVisible = false;

                            _viewIncasare.LabelIncasareRC.IsVisible = false;
                            _viewIncasare.LabelIncasareRestClient.IsVisible = false;
                            _viewIncasare.BoxviewIInfo.IsVisible = false;
                        }
                        else
                        {
                            // For a new payment, all four methods share one timestamp taken now.
                            // That timestamp is kept in incasareData.
                            incasareData = DateTime.Now;
                            _viewIncasare.LayoutIncasareDataNumerar.Text =
                            _viewIncasare.LayoutIncasareDataCard.Text =
                            _viewIncasare.LayoutIncasareDataBonuri.Text =
                            _viewIncasare.LayoutIncasareDataCEC.Text = incasareData.ToString("dd.MM.yyyy HH:mm");

                            // The whole order total goes into the cash entry and both total
                            // labels. For example, a cached total of "123,40" shows as "123.40".
                            // The cash button is highlighted with the "Saga" resource.
                            _viewIncasare.LabelIncasareTotalDePlata.Text = _viewIncasare.LabelIncasareTotalIncasat.Text = _viewIncasare.EntryIncasareValoareNumerar.Text = (Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture)).ToString("0.00");
                            _viewIncasare.ButtonIncasareSetNumerar.Background = (Brush)TryGetColor("Saga");
                            _viewIncasare.ButtonIncasareSetNumerar.TextColor = Colors.White;

                            // Card, vouchers and cheque start at "0.00", so at first the whole sum
                            // is paid in cash.
                            _viewIncasare.EntryIncasareValoareCEC.Text = _viewIncasare.EntryIncasareValoareBonuri.Text = _viewIncasare.EntryIncasareValoareCard.Text = "0.00";
                            _viewIncasare.LabelIncasareTTI.IsVisible = true;
                            _viewIncasare.LabelIncasareTotalIncasat.IsVisible = true;
                            _viewIncasare.LabelIncasareTDP.IsVisible = true;
                            _viewIncasare.LabelIncasareTotalDePlata.IsVisible = true;

                            _viewIncasare.LabelIncasareRC.IsVisible = true;
                            _viewIncasare.LabelIncasareRestClient.IsVisible = true;
                            _viewIncasare.BoxviewIInfo.IsVisible = true;

                        }

                    }
                    else
                    {
                        // The second press while payment mode is on closes the panel and hides its
                        // background box.
                        SwitchUIMod(false, _viewIncasare.StacklayoutIncasare);
                        mod_Incasare = false;
                        boxviewIncasare.IsVisible = false;
                    }
                }
                else
                {
                    //Comanda contine articole care nu au fost comandate sau servite si nu e permis sa incaseze fara comanda
                    buttonIncasare.IsEnabled = true;
                    // The payment button is turned back on so the user can try again once the
                    // order is served.
                    buttonIncasare.TextColor = Colors.White;
                    await this.ShowPopupAsyncEx("Comanda contine articole care nu au fost comandate sau servite!", EDialogButtons.Accept);
                }
            }
            else
            {
                buttonIncasare.IsEnabled = true;
                buttonIncasare.TextColor = Colors.White;
                await this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept);
            }
        }

        #endregion
        #region Butoane

        async void buttonOSComandaNoua_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;

            // Checks the connection and then hands off entirely to OperatiiSpeciale_ComandaNoua.
            await OperatiiSpeciale_ComandaNoua();
        }

        /// <summary>
        /// Switches the page to the order whose index is stored as an integer in the pressed
        /// button's ClassId.
        /// </summary>
        private void buttonSchimbareComanda_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;

            //masa selectata
            PickerComanda_UpdateComanda(Convert.ToInt32(((Button)sender).ClassId), true, true);

            // Closes the picker and drops the reference, so the next use creates a new picker.
            _customPopupPickerComanda.Close(null);
            _customPopupPickerComanda = null;
        }

        #endregion
        #region Button Popup Picker Comanda

        /// <summary>
        /// Builds the order picker only once. It wires the cancel button and places the picker at
        /// cell 0,0 of gridMain, spanning 4 columns and 5 rows.
        /// </summary>
        private void CreateViewPopupPickerComanda()
        {
            if (_customPopupPickerComanda == null)
            {
                _customPopupPickerComanda = new CustomPopupPickerComanda();

                _customPopupPickerComanda.ButtonPickerComandaAnuleaza.Clicked += (s, e) => buttonPickerComandaAnuleaza_Clicked(s, e);
                gridMain.Add(_customPopupPickerComanda.StackLayoutPopupPickerComanda, 0, 0);
                Grid.SetColumnSpan(_customPopupPickerComanda.StackLayoutPopupPickerComanda, 4);
                Grid.SetRowSpan(_customPopupPickerComanda.StackLayoutPopupPickerComanda, 5);
            }
        }

        #endregion

        /// <summary>
        /// Validates the selected order as firm and then asks for it to be printed by setting
        /// cprint_request on its comenzi row.
        /// </summary>
        async void buttonValidareComanda_CuTiparire_Clicked(object sender, EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;

            // A button labelled "RE-TIPARIRE" means a reprint, which needs the PrintComandaFerma2
            // right. Without that right, the popup stays open and nothing is validated.
            if (_customPopupValidareComanda.ButtonValidareComanda_CuTiparire.Text == "RE-TIPARIRE" && User.PrintComandaFerma2 == false)
            {
                await this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept);
                return;
            }

            // The validation popup is closed before the async validation runs.
            _customPopupValidareComanda.Close(null);

            
            await ValideazaComandaFermaAsync(true, true);

            // Setam solicitare de printare
            FbCommand command1 = Global.GetCommand();
            // The print request is only a flag on the order row, keyed by the selected order's id.
            // If the update fails, the error is shown and the validation above stays in place.
            command1.CommandText = "UPDATE comenzi set cprint_request = 1 where id = @id";
            command1.Parameters.Add("@id", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
            try
            {
                Functions.OpenConnection(command1);
                command1.ExecuteNonQuery();
                Functions.CloseConnection(command1);
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la validarea comenzii cu tiparire!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                return;
            }

            
        }

        #region Butoane Clienti

        /// <summary>
        /// Filters the cached client list by the typed name, shows the first page of matches, and
        /// sets up the page buttons.
        /// </summary>
        async void ButtonClient_Cautare_Clicked(object sender, EventArgs e)
        {
            // Clone copies only the column layout. When the search text is blank, no lookup runs
            // and this stays empty, so the no-results label is shown.
            var currentDtClienti = DatabaseCache.DtClienti.Clone();
            currentDtClienti.Clear();
                // The cover grid is shown while the search runs and hidden once the results are
                // ready.
                _viewClient.GridCoverClient.IsVisible = true;

            // Only one "no results" label exists at a time. It is removed before the list's grids
            // are walked, and added again when the search returns none.
            if (labelMesajLipsaRezultatCautare != null)
            {
                _viewClient.StacklayoutClientLista.Children.Remove(labelMesajLipsaRezultatCautare);
                labelMesajLipsaRezultatCautare = null;
            }

            if (!string.IsNullOrWhiteSpace(_viewClient.EntryClientCautare.Text))
            {
                dtClientiCautare.Clear();
                // The filter runs on a background task. The typed text is escaped, so it matches
                // literally as a case-insensitive substring; "pop" matches "Popescu SRL". With no
                // match, dtClientiCautare stays the table cleared just above.
                await Task.Run(() =>
                {
                    // Field<string> returns null for a DBNull name, which is matched as an empty
                    // string.
                    var clientiGasiti = DatabaseCache.DtClienti.AsEnumerable().Where(x => Regex.IsMatch(x.Field<string>("denumire") ?? string.Empty, Regex.Escape(_viewClient.EntryClientCautare.Text), RegexOptions.IgnoreCase));
                    if (clientiGasiti.Any())
                    {
                        dtClientiCautare = clientiGasiti.CopyToDataTable();
                    }
                });

                // The page count is worked out for the result table before page 0 of it is
                // rendered.
                RentaRia.Classes.Global.CalculeazaNumarPaginiClienti(dtClientiCautare);
                ActualizeazaPaginaClienti(0, dtClientiCautare);

                currentDtClienti = dtClientiCautare;
            }

            _viewClient.GridCoverClient.IsVisible = false;

            // Page buttons whose number is above the page count are hidden and disabled. With 3
            // pages, buttons 4 and 5 disappear. Each button's text must be an integer for this
            // comparison.
            if (Global.NumarPaginiClienti > 0)
            {
                for (int i = 0; i < _viewClient.StacklayoutButoaneClienti.Children.Count; i++)
                {
                    var element = (Button)_viewClient.StacklayoutButoaneClienti.Children[i];
                    element.BackgroundColor = Colors.LightGray;

                    if (Convert.ToInt32(element.Text) > Global.NumarPaginiClienti)
                    {
                        element.IsEnabled = false;
                        element.IsVisible = false;
                    }
                    else
                    {
                        element.IsEnabled = true;
                        element.IsVisible = true;
                    }
                }
                // The first page button is marked dark grey and stored as the selected page. This
                // assumes the button layout has at least one child.
                Button firstButton = (Button)_viewClient.StacklayoutButoaneClienti.Children[0];
                firstButton.BackgroundColor = Colors.DarkGray;
                selectedButoanePaginaClient = firstButton;
            }

            // When nothing matched, every page button is disabled, though not hidden, and a single
            // scaled no-results label is added under the list.
            if (currentDtClienti.Rows.Count == 0)
            {
                for (int i = 0; i < _viewClient.StacklayoutButoaneClienti.Children.Count; i++)
                {
                    var element = (Button)_viewClient.StacklayoutButoaneClienti.Children[i];
                    element.BackgroundColor = Colors.LightGray;
                    element.IsEnabled = false;
                }

                labelMesajLipsaRezultatCautare = new Label
                {
                    Text = "Cautarea nu a returnat niciun rezultat!",
                    Margin = new Thickness(0, 25 * SizeMultiplier * UIMultiplierHeight, 0, 0),
                    FontSize = 18 * UIMultiplierHeight * SizeMultiplier,
                    HorizontalOptions = LayoutOptions.Center
                };
                _viewClient.StacklayoutClientLista.Add(labelMesajLipsaRezultatCautare);
            }

            // Takes focus off the search entry once the results are in place.
            _viewClient.EntryClientCautare.Unfocus();
        }


        #endregion
        #region utility

        /// <summary>
        /// Accepts a payment amount only if it is a number greater than zero once commas are turned
        /// into dots. "12,5" passes, while "0.00", "-5" and "abc" fail.
        /// </summary>
        bool VerificaValoareIncasare(string campIncasare)
        {
            bool r = true;

            if (string.IsNullOrWhiteSpace(campIncasare)) { r = false; }
            // Parsing uses the invariant culture after the comma swap, so a comma typed as the
            // decimal mark is read as a decimal point.
            if (!decimal.TryParse(campIncasare.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out var _))
            {
                r = false;
            }
            else
            {
                if (Convert.ToDecimal(campIncasare.Replace(",", "."), CultureInfo.InvariantCulture) <= 0) { r = false; }
            }

            return r;
        }

        /// <summary>
        /// Closes the payment panel without paying. It also clears the payment mode and turns the
        /// payment button back on.
        /// </summary>
        void buttonIncasareRenunta_Clicked(System.Object sender, System.EventArgs e)
        {
            SwitchUIMod(false, _viewIncasare.StacklayoutIncasare);
            mod_Incasare = false;
            buttonIncasare.IsEnabled = true;
            buttonIncasare.TextColor = Colors.White;
            boxviewIncasare.IsVisible = false;
        }

        #endregion

    }
}
