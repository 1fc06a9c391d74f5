/*
 * Runs the order page's special-operations menu: a popup whose buttons forward to handlers for a
 * new order, a tip, a discount and other actions. The tip path checks the entered amount or
 * percentage. It then either rewrites the selected order's existing BACSIS line or inserts a new
 * one, saves it with a Firebird command, and refreshes the item grid, the in-memory article table,
 * the tip label and, in collection mode, the payment fields. Popups are kept in fields so their
 * handlers can read their controls and close them. The tip, new-order and discount handlers close
 * the menu popup before continuing. Every calculation uses the row of
 * DatabaseCacheMasa.DtComenziMasa at IndexComandaSelectata.
 */
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
    /// <summary>
    /// Each field holds the popup that is open now, or null once its handler has closed it. The
    /// handlers below reach the popup's controls through these fields, so the field must be set
    /// before any of its buttons can fire.
    /// </summary>
    CustomPopupBacsis _customPopupBacsis;
    CustomPopupDiscount _customPopupDiscount;
    CustomPopupOperatiiSpeciale _customPopupOperatiiSpeciale;

    /// <summary>
    /// Builds a new menu popup on every click and forwards each of its buttons to the matching page
    /// handler. Tapping outside cannot dismiss it, so it stays open until a handler closes it or
    /// its cancel button is used.
    /// </summary>
    private async void buttonOperatiiSpeciale_Clicked(object sender, EventArgs e)
    {
        _customPopupOperatiiSpeciale = new CustomPopupOperatiiSpeciale();
        _customPopupOperatiiSpeciale.CanBeDismissedByTappingOutsideOfPopup = false;
        _customPopupOperatiiSpeciale.ButtonOSComandaNoua.Clicked += (s, a) => { buttonComandaNoua_Clicked(s, a); };
        _customPopupOperatiiSpeciale.ButtonOSAnuleazaComanda.Clicked += (s, b) => { buttonAnuleazaComanda_Clicked(s, b); };
        _customPopupOperatiiSpeciale.ButtonOSTransferaProduse.Clicked += (s, d) => { buttonTransferaProduse_Clicked(s, d); };
        _customPopupOperatiiSpeciale.ButtonOSDiscount.Clicked += (s, g) => { buttonDiscount_Clicked(s, g); };
        _customPopupOperatiiSpeciale.ButtonOSBacsis.Clicked += (s, h) => { buttonBacsis_Clicked(s, h); };
        _customPopupOperatiiSpeciale.ButtonOSSchimbaOspatar.Clicked += (s, i) => { buttonSchimbaOspatar_Clicked(s, i); };
        _customPopupOperatiiSpeciale.ButtonOSTransferaComanda.Clicked += (s, p) => { buttonTransferaComanda_Clicked(s, p); };
        _customPopupOperatiiSpeciale.ButtonOperatiiSpecialeAnuleaza.Clicked += (s, v) => { buttonOperatiiSpecialeAnuleaza_Clicked(s, v); };

        await this.ShowPopupAsync(_customPopupOperatiiSpeciale);
    }

    /// <summary>
    /// Closes the menu first so the tip popup is not stacked on top of it. The null check lets this
    /// handler also run when the menu was never opened.
    /// </summary>
    private async void buttonBacsis_Clicked(object s, EventArgs e)
    {
        if (_customPopupOperatiiSpeciale != null)
        {
            _customPopupOperatiiSpeciale.Close();
            _customPopupOperatiiSpeciale = null;
        }

        _customPopupBacsis = new CustomPopupBacsis();
        _customPopupBacsis.ButtonBacsisModProcentual.Clicked += (a, b) => { buttonBacsisModProcentual_Clicked(a, b); };
        _customPopupBacsis.ButtonBacsisModValoric.Clicked += (d, g) => { buttonBacsisModValoric_Clicked(d, g); };
        _customPopupBacsis.ButtonBacsisAccepta.Clicked += (h, i) => { buttonBacsisAccepta_Clicked(h, i); };
        // Pressing Enter in the entry runs the same accept logic as the accept button.
        _customPopupBacsis.EntryBacsis.Completed += (p, v) => { buttonBacsisAccepta_Clicked(p, v); };

        await this.ShowPopupAsync(_customPopupBacsis);
    }

    /// <summary>
    /// Turns the entry into a tip amount in RON and writes it to exactly one non-cancelled BACSIS
    /// line of the order. If such a line is shown, it is updated in place. Otherwise a new line is
    /// inserted. Any rejected input returns early with the popup still open and the entry focused.
    /// </summary>
    private async void buttonBacsisAccepta_Clicked(object s, EventArgs e)
    {
        double bacsisInput = 0;

        // A comma is swapped for a dot before parsing with the invariant culture, so "12,5" and
        // "12.5" both give 12.5. Empty text, unparsable text, zero and negative values are all
        // rejected.
        if (Functions.IsNullOrEmpty(_customPopupBacsis.EntryBacsis.Text) == true ||
            double.TryParse(_customPopupBacsis.EntryBacsis.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out bacsisInput) == false ||
            bacsisInput <= 0)
        {
            await this.ShowPopupAsyncEx("Valoarea introdusa nu este valida!", EDialogButtons.Accept);
            _customPopupBacsis.EntryBacsis.Focus();
            return;
        }

        // The percent marker being visible means percent mode. The input is converted to an amount
        // from the order total. Example: with a total of 200 and an input of 10, the tip becomes
        // 20. With an input of 20 it becomes 40, which is above the 30 limit (15% of 200), so it
        // is rejected.
        if (_customPopupBacsis.BoxviewBacsisProcentual.IsVisible == true)
        {
            bacsisInput = Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]) * bacsisInput / 100;
            if (bacsisInput > Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]) * 0.15)
            {
                await this.ShowPopupAsyncEx("Procentul bacsisului introdus nu poate fi mai mare de 15%!", EDialogButtons.Accept);
                _customPopupBacsis.EntryBacsis.Focus();
                return;
            }
        }

        double totalComanda = Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]);
        bool adaugaArticol = true;
        double bacsisAnterior = 0;

        // Walks the displayed item grids, skipping the edit bar, and reads each grid's DataRow
        // from the attached property. The first BACSIS line not marked cancelled is the one that
        // gets updated.
        for (int i = 0; i < stacklayoutArticoleComanda.Children.Count; i++)
        {
            var layout = stacklayoutArticoleComanda.Children[i] as Grid;
            if (layout != gridBaraEditare)
            {
                var drv = layout.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                if (drv["denumire_articol"].ToString().Trim() == "BACSIS" && drv["anulat"].ToString() != "1")
                {
                    // Child 3 of an item grid is the label that shows the line amount. It is
                    // updated before the database write.
                    var labelArticol = layout.Children[3] as Label;
                    labelArticol.Text = bacsisInput.ToString("0.00");
                    // The row is found again in _dtArticoleMasa by id, and its old total is kept
                    // in bacsisAnterior for the label arithmetic further down. Price,
                    // VAT-inclusive price, value and total all take the same amount, because the
                    // line has quantity one and no VAT.
                    var dr = _dtArticoleMasa.Select("id = " + drv["id"].ToString().Trim()).FirstOrDefault();
                    bacsisAnterior = Convert.ToDouble(dr["total"]);
                    dr["total"] = bacsisInput;
                    dr["pret"] = bacsisInput;
                    dr["pret_tva"] = bacsisInput;
                    dr["valoare"] = bacsisInput;
                    _dtArticoleMasa.AcceptChanges();
                    FbCommand cmdUpdateArticol = Global.GetCommand();
                    cmdUpdateArticol.CommandText = "UPDATE comenzi_detalii set valoare = @valoare, pret = @pret, pret_tva = @pret_tva, total = @total where id = @id";
                    cmdUpdateArticol.Parameters.Add("@valoare", FbDbType.Numeric).Value = dr["valoare"];
                    cmdUpdateArticol.Parameters.Add("@total", FbDbType.Numeric).Value = dr["total"];
                    cmdUpdateArticol.Parameters.Add("@pret_tva", FbDbType.Numeric).Value = dr["pret_tva"];
                    cmdUpdateArticol.Parameters.Add("@pret", FbDbType.Numeric).Value = dr["pret"];
                    cmdUpdateArticol.Parameters.Add("@id", FbDbType.Integer).Value = dr["id"];
                    // This update runs on the UI thread. If it fails, the method returns after the
                    // message, and the grid label and table row already hold the new amount.
                    try
                    {
                        Functions.OpenConnection(cmdUpdateArticol);
                        cmdUpdateArticol.ExecuteNonQuery();
                        Functions.CloseConnection(cmdUpdateArticol);
                    }
                    catch (Exception ex)
                    {
                        await this.ShowPopupAsyncEx("A aparut o eroare la adaugarea bacsisului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
                        return;
                    }
                    // Setting this flag to false skips the insert below. The break stops the scan
                    // at the first matching line.
                    adaugaArticol = false;
                    break;
                }
            }
        }

        // No active BACSIS line was found, so a new one is built. It has quantity 1, VAT 0, and
        // price, value and total all equal to the tip. It is marked as already ordered and served,
        // with zero prints and menu ids of -1.
        if (adaugaArticol == true)
        {
            DataRow drNew = _dtArticoleMasa.NewRow();
            drNew["id"] = Global.GetNextID("id", "comenzi_detalii");
            drNew["id_comanda"] = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]);
            drNew["tip_descarcare"] = "";
            drNew["cod_gestiune"] = string.Empty;
            drNew["denumire_gestiune"] = string.Empty;
            drNew["cod_articol"] = string.Empty;
            drNew["denumire_articol"] = "BACSIS";
            drNew["denumire_tip"] = "Nedefinit";
            drNew["um"] = string.Empty;
            drNew["tva"] = 0;
            drNew["cantitate"] = 1m;
            drNew["pret"] = bacsisInput;
            drNew["pret_tva"] = bacsisInput;
            drNew["valoare"] = bacsisInput;
            drNew["valoare_tva"] = 0;
            drNew["total"] = bacsisInput;
            drNew["cont_ven"] = "667";
            drNew["cont_che"] = string.Empty;
            drNew["data_adaugare"] = DateTime.Now;
            drNew["comandat"] = 1;
            drNew["data_comanda"] = DateTime.Now;
            drNew["servit"] = 1;
            drNew["data_servire"] = DateTime.Now;
            drNew["anulat"] = 0;
            drNew["specificatii"] = string.Empty;
            drNew["n_tiparit"] = 0;
            drNew["id_meniu"] = -1;
            drNew["id_grup_meniu"] = -1;
            drNew["nr_meniuri"] = 0;
            drNew["categorie"] = string.Empty;
            // The command is filled from the new row's columns, so the values in the table and in
            // the database match.
            FbCommand cmdInsertArticol = Global.GetCommand();
            cmdInsertArticol.CommandText = "INSERT into comenzi_detalii (id, id_comanda, tip_descarcare, cod_gestiune, denumire_gestiune, cod_articol, denumire_articol, denumire_tip, um, tva, cantitate,  pret, pret_tva, valoare, valoare_tva, total, cont_ven, cont_che, data_adaugare, comandat, data_comanda, servit, data_servire, anulat, specificatii, n_tiparit, id_meniu, id_grup_meniu, nr_meniuri, categorie) values (@id, @id_comanda, @tip_descarcare, @cod_gestiune, @denumire_gestiune, @cod_articol, @denumire_articol, @denumire_tip, @um, @tva, @cantitate, @pret, @pret_tva, @valoare, @valoare_tva, @total, @cont_ven, @cont_che, @data_adaugare, @comandat, @data_comanda, @servit, @data_servire, @anulat, @specificatii, @n_tiparit, @id_meniu, @id_grup_meniu, @nr_meniuri, @categorie)";
            cmdInsertArticol.Parameters.Add("@id", FbDbType.Integer).Value = drNew["id"];
            cmdInsertArticol.Parameters.Add("@id_comanda", FbDbType.Integer).Value = drNew["id_comanda"];
            cmdInsertArticol.Parameters.Add("@tip_descarcare", FbDbType.VarChar).Value = drNew["tip_descarcare"];
            cmdInsertArticol.Parameters.Add("@nr_descarcare", FbDbType.VarChar).Value = drNew["nr_descarcare"];
            cmdInsertArticol.Parameters.Add("@cod_gestiune", FbDbType.VarChar).Value = drNew["cod_gestiune"];
            cmdInsertArticol.Parameters.Add("@denumire_gestiune", FbDbType.VarChar).Value = drNew["denumire_gestiune"];
            cmdInsertArticol.Parameters.Add("@cod_articol", FbDbType.VarChar).Value = drNew["cod_articol"];
            cmdInsertArticol.Parameters.Add("@denumire_articol", FbDbType.VarChar).Value = drNew["denumire_articol"];
            cmdInsertArticol.Parameters.Add("@denumire_tip", FbDbType.VarChar).Value = drNew["denumire_tip"];
            cmdInsertArticol.Parameters.Add("@um", FbDbType.VarChar).Value = drNew["um"];
            cmdInsertArticol.Parameters.Add("@tva", FbDbType.Integer).Value = drNew["tva"];
            cmdInsertArticol.Parameters.Add("@cantitate", FbDbType.Numeric).Value = drNew["cantitate"];
            cmdInsertArticol.Parameters.Add("@pret", FbDbType.Numeric).Value = drNew["pret"];
            cmdInsertArticol.Parameters.Add("@pret_tva", FbDbType.Numeric).Value = drNew["pret_tva"];
            cmdInsertArticol.Parameters.Add("@valoare", FbDbType.Numeric).Value = drNew["valoare"];
            cmdInsertArticol.Parameters.Add("@valoare_tva", FbDbType.Numeric).Value = drNew["valoare_tva"];
            cmdInsertArticol.Parameters.Add("@total", FbDbType.Numeric).Value = drNew["total"];
            cmdInsertArticol.Parameters.Add("@cont_ven", FbDbType.VarChar).Value = drNew["cont_ven"];
            cmdInsertArticol.Parameters.Add("@cont_che", FbDbType.VarChar).Value = drNew["cont_che"];
            cmdInsertArticol.Parameters.Add("@data_adaugare", FbDbType.TimeStamp).Value = drNew["data_adaugare"];
            cmdInsertArticol.Parameters.Add("@comandat", FbDbType.SmallInt).Value = drNew["comandat"];
            cmdInsertArticol.Parameters.Add("@data_comanda", FbDbType.TimeStamp).Value = drNew["data_comanda"];
            cmdInsertArticol.Parameters.Add("@servit", FbDbType.SmallInt).Value = drNew["servit"];
            cmdInsertArticol.Parameters.Add("@data_servire", FbDbType.TimeStamp).Value = drNew["data_servire"];
            cmdInsertArticol.Parameters.Add("@anulat", FbDbType.SmallInt).Value = drNew["anulat"];
            cmdInsertArticol.Parameters.Add("@specificatii", FbDbType.VarChar).Value = drNew["specificatii"];
            cmdInsertArticol.Parameters.Add("@n_tiparit", FbDbType.SmallInt).Value = drNew["n_tiparit"];
            cmdInsertArticol.Parameters.Add("@id_meniu", FbDbType.Integer).Value = drNew["id_meniu"];
            cmdInsertArticol.Parameters.Add("@id_grup_meniu", FbDbType.SmallInt).Value = drNew["id_grup_meniu"];
            cmdInsertArticol.Parameters.Add("@nr_meniuri", FbDbType.SmallInt).Value = drNew["nr_meniuri"];
            cmdInsertArticol.Parameters.Add("@categorie", FbDbType.VarChar).Value = drNew["categorie"];

            ResetTimer_UpdateComanda();
            try
            {
                // The insert runs off the UI thread, so the page stays responsive while it waits
                // on the database. The grid and the table row are added only after it succeeds.
                await Task.Run(() =>
                {
                    Functions.OpenConnection(cmdInsertArticol);
                    cmdInsertArticol.ExecuteNonQuery();
                    Functions.CloseConnection(cmdInsertArticol);
                });
                Grid articol = GetGridArticolComanda(drNew, 1, "ArticoleComanda");
                gridArticole.SetValue(AttachedProperties.ListPositionProperty, stacklayoutArticoleComanda.Children.Count + 1);
                stacklayoutArticoleComanda.Add(articol);
                _dtArticoleMasa.Rows.Add(drNew);
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea discount-ului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
                return;
            }
        }

        // Called in both cases, after the line has been written. The collection block below reads
        // the order total from the same cached row.
        ActualizeazaValoareComanda(IndexComandaSelectata);

        string bacsis = labelBacsis.Text;
        // The label text is something like "12.50 RON". The first word has its separator removed
        // by the regex ("1250"), and dividing by 100 gives back 12.50. This relies on the label
        // always being written with two decimals, as on the line below.
        double bacsisInitial = Convert.ToDouble(Regex.Replace(bacsis.Split()[0], "[^0-9a-zA-Z\\ ]+", ""));
        // The label gets the new input added to its previous value, less the amount the replaced
        // BACSIS line held before, so the line and the label follow the same rule.
        labelBacsis.Text = ((bacsisInitial / 100) - bacsisAnterior + bacsisInput).ToString("0.00") + " RON";

        // In collection mode the amount due is the order total, which already holds the tip line.
        // Only payment fields that already hold a non-zero value are set to the new amount due.
        if (mod_Incasare)
        {
            double gross = Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]);
            labelIncasareTotalIncasat.Text = gross.ToString("0.00");
            labelIncasareTotalDePlata.Text = labelIncasareTotalIncasat.Text;

            // A field that shows anything other than "0.00" is treated as in use and is
            // overwritten with the full new amount due. Fields at "0.00" are left unchanged.
            if (entryIncasareValoareNumerar.Text != "0.00") { entryIncasareValoareNumerar.Text = labelIncasareTotalDePlata.Text; }
            if (entryIncasareValoareCard.Text != "0.00") { entryIncasareValoareCard.Text = labelIncasareTotalDePlata.Text; }
            if (entryIncasareValoareBonuri.Text != "0.00") { entryIncasareValoareBonuri.Text = labelIncasareTotalDePlata.Text; }
            if (entryIncasareValoareCec.Text != "0.00") { entryIncasareValoareCec.Text = labelIncasareTotalDePlata.Text; }
        }

        // The popup is closed and the field is cleared only on success, then the main page
        // controls are turned back on.
        _customPopupBacsis.Close();
        _customPopupBacsis = null;
        EnableOrDisableMainUI(true);
    }

    /// <summary>
    /// Switches the tip popup to amount mode. It hides the percent marker, collapses the row that
    /// holds the maximum-percent hint, and hides that hint. Accept then uses the input as RON
    /// directly.
    /// </summary>
    private void buttonBacsisModValoric_Clicked(object s, EventArgs e)
    {
        if (_customPopupBacsis.BoxviewBacsisProcentual.IsVisible == true)
        {
            _customPopupBacsis.BoxviewBacsisProcentual.IsVisible = false;
            _customPopupBacsis.RowdefBacsis02.Height = 0;
            _customPopupBacsis.LabelMaxProcent.IsVisible = false;
        }
        _customPopupBacsis.BoxviewBacsisValoric.IsVisible = true;
    }

    /// <summary>
    /// Switches to percent mode and shows the limit in RON, taken from the current order total.
    /// Example: a total of 200 gives "Maxim 15% (30.00 RON)". The hint row height is scaled by the
    /// same global UI multipliers as the rest of the layout.
    /// </summary>
    private void buttonBacsisModProcentual_Clicked(object s, EventArgs e)
    {
        if (_customPopupBacsis.BoxviewBacsisValoric.IsVisible == true) _customPopupBacsis.BoxviewBacsisValoric.IsVisible = false;
        string maxProcent = (Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]) * 0.15).ToString("0.00");
        _customPopupBacsis.BoxviewBacsisProcentual.IsVisible = true;
        _customPopupBacsis.RowdefBacsis02.Height = 25 * Global.UIMultiplierWidth * Global.SizeMultiplier;
        _customPopupBacsis.LabelMaxProcent.Text = "Maxim 15% (" + maxProcent + " RON)";
        _customPopupBacsis.LabelMaxProcent.IsVisible = true;
    }

    /// <summary>
    /// Does nothing when there is no connection. After the order is created, the order picker
    /// button is enabled and made fully opaque, and the main page is re-enabled.
    /// </summary>
    private async void buttonComandaNoua_Clicked(object sender, EventArgs e)
    {
        if (Global.IsConnectionAvailable() == false) return;

        await OperatiiSpeciale_ComandaNoua();
        buttonPickerComanda.IsEnabled = true;
        buttonPickerComanda.Opacity = 1;
        imagePickerComanda.Opacity = 1;

        EnableOrDisableMainUI(true);
    }

    /// <summary>
    /// Skipped while an item or order transfer is in progress. If creation fails, the message is
    /// shown and the menu popup stays open.
    /// </summary>
    async Task OperatiiSpeciale_ComandaNoua()
    {
        if (mod_TransferaArticol == true || mod_TransferaComanda == true) return;

        try
        {
            await DataBaseTransactions.CreeazaComanda(DatabaseCacheMasa.DtComenziMasa);
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx("A aparut o eroare la crearea comenzii noi!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
            return;
        }

        // The last row of the order table is selected, with index 0 when the table or its rows are
        // null. The picker is then refreshed to that order before the button is recoloured.
        int v = 0;
        if (DatabaseCacheMasa.DtComenziMasa != null && DatabaseCacheMasa.DtComenziMasa.Rows != null) v = DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1;

        await PickerComanda_UpdateComanda(v, true, true);
        buttonPickerComanda.Background = Colors.DarkGray;
        buttonPickerComanda.TextColor = Colors.Black;
        _customPopupOperatiiSpeciale.Close();
        _customPopupOperatiiSpeciale = null;
    }

    /// <summary>
    /// Prepares the discount popup but shows it only after the checks below. Until then all four
    /// mode markers are hidden.
    /// </summary>
    private async void buttonDiscount_Clicked(object sender, EventArgs e)
    {
        _customPopupDiscount = new CustomPopupDiscount();
        _customPopupDiscount.ButtonDiscountTipTotal.Clicked += (s, a) => { buttonDiscountAplicareTotal_Clicked(s, a); };
        _customPopupDiscount.ButtonDiscountTipArticol.Clicked += (s, b) => { buttonDiscountAplicareArticol_Clicked(s, b); };
        _customPopupDiscount.ButtonDiscountModProcentual.Clicked += (s, d) => { buttonDiscountTDProcentual_Clicked(s, d); };
        _customPopupDiscount.ButtonDiscountModValoric.Clicked += (s, g) => { buttonDiscountTDValoric_Clicked(s, g); };
        _customPopupDiscount.ButtonDiscountRenunta.Clicked += (s, h) => { buttonDiscountRenunta_Clicked(s, h); };
        _customPopupDiscount.ButtonDiscountAccepta.Clicked += (s, i) => { buttonDiscountAccepta_Clicked(s, i); };

        _customPopupDiscount.BoxviewDiscountProcentual.IsVisible = false;
        _customPopupDiscount.BoxviewDiscountArticol.IsVisible = false;
        _customPopupDiscount.BoxviewDiscountTotal.IsVisible = false;
        _customPopupDiscount.BoxviewDiscountValoric.IsVisible = false;

        _customPopupDiscount.CanBeDismissedByTappingOutsideOfPopup = false;

        // Returning here leaves the menu popup open and the discount popup unshown.
        if (Global.IsConnectionAvailable() == false) return;

        // With no item grids on the table, a message is shown and the main page is re-enabled
        // instead of opening the popup.
        if (stacklayoutArticoleComanda.Children.Count == 0)
        {
            await this.ShowPopupAsyncEx("Nu exista articole active pe masa curenta!", EDialogButtons.Accept);
            EnableOrDisableMainUI(true);
            return;
        }

        // Per-item discount is offered only when an item is selected. Otherwise the item button is
        // disabled and the scope starts as the whole order.
        if (selectedArticoleComanda != null)
        {
            discountArticol = true;
            _customPopupDiscount.ButtonDiscountTipArticol.IsEnabled = true;
        }
        else
        {
            discountArticol = false;
            _customPopupDiscount.ButtonDiscountTipArticol.IsEnabled = false;
        }

        // The popup always opens in amount mode, with a phone-style numeric keyboard on the entry.
        // The marker boxes are set to mirror the two page flags, so what is visible always matches
        // discountArticol and discountValoric.
        discountValoric = true;
        _customPopupDiscount.EntryDiscount.Keyboard = Microsoft.Maui.Keyboard.Telephone;
        _customPopupDiscount.BoxviewDiscountArticol.IsVisible = discountArticol;
        _customPopupDiscount.BoxviewDiscountTotal.IsVisible = !discountArticol;
        _customPopupDiscount.BoxviewDiscountValoric.IsVisible = discountValoric;
        _customPopupDiscount.BoxviewDiscountProcentual.IsVisible = !discountValoric;
        _customPopupDiscount.EntryDiscount.Focus();

        // The menu popup is closed before the discount popup is shown.
        _customPopupOperatiiSpeciale.Close();
        _customPopupOperatiiSpeciale = null;

        await this.ShowPopupAsync(_customPopupDiscount);
    }

    /// <summary>
    /// Each of the four toggles sets its page flag and shows only the matching marker of its pair.
    /// It then puts focus back in the entry so typing can continue. This one selects the per-item
    /// scope.
    /// </summary>
    private void buttonDiscountAplicareArticol_Clicked(object sender, EventArgs e)
    {
        discountArticol = true;
        _customPopupDiscount.BoxviewDiscountArticol.IsVisible = true;
        _customPopupDiscount.BoxviewDiscountTotal.IsVisible = false;
        _customPopupDiscount.EntryDiscount.Focus();
    }

    /// <summary>
    /// Selects the whole-order scope by clearing discountArticol and swapping the scope markers.
    /// </summary>
    private void buttonDiscountAplicareTotal_Clicked(object sender, EventArgs e)
    {
        discountArticol = false;
        _customPopupDiscount.BoxviewDiscountTotal.IsVisible = true;
        _customPopupDiscount.BoxviewDiscountArticol.IsVisible = false;
        _customPopupDiscount.EntryDiscount.Focus();
    }

    /// <summary>
    /// Selects amount mode by setting discountValoric and showing the amount marker instead of the
    /// percent marker.
    /// </summary>
    private void buttonDiscountTDValoric_Clicked(object sender, EventArgs e)
    {
        discountValoric = true;
        _customPopupDiscount.BoxviewDiscountValoric.IsVisible = true;
        _customPopupDiscount.BoxviewDiscountProcentual.IsVisible = false;
        _customPopupDiscount.EntryDiscount.Focus();
    }

    /// <summary>
    /// Selects percent mode by clearing discountValoric and showing the percent marker instead of
    /// the amount marker.
    /// </summary>
    private void buttonDiscountTDProcentual_Clicked(object sender, EventArgs e)
    {
        discountValoric = false;
        _customPopupDiscount.BoxviewDiscountProcentual.IsVisible = true;
        _customPopupDiscount.BoxviewDiscountValoric.IsVisible = false;
        _customPopupDiscount.EntryDiscount.Focus();
    }
}
