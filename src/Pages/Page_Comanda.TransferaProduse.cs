/*
 * Handles the panel where items move between the order open on the page and another order of the
 * same table, and the step that moves a whole order to another table. The up and down buttons move
 * one unit, or the whole line when at most one unit is left, between the current-order list and
 * the other-order list. Each move changes the affected DataRows' cantitate in memory and adjusts
 * both orders' local totals, and the moved flag records that something changed. Accept or cancel
 * then either saves through TransferaProduse_SalveazaModificari or drops the moves, redraws the
 * current order and restores the main UI. The selected item button, the picked other order's id
 * and the transfer mode flags are page fields shared by these handlers, so each exit path resets
 * them.
 */
using System.Data;
using System.Globalization;
using System.Xml.Linq;
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using Plugin.Settings;
using RentaRia.Pages.CustomViews;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
    /// <summary>
    /// Leaves the transfer panel. When items were moved it asks whether to save: yes saves, and no
    /// keeps the moved rows unsaved but recomputes both totals. Without moves it only clears the
    /// selection and mode flags and hides both transfer panels.
    /// </summary>
    private async void buttonTPRenunta_Clicked(object sender, EventArgs e)
    {
        // While the connection check fails the click does nothing, and the panel stays open with
        // its state.
        if (!Global.IsConnectionAvailable())
            return;

        if (transferaArticol_EfectuatModificari)
        {
            // Any other answer (Renunt) goes back to the transfer panel with the moves kept.
            switch (await this.ShowPopupAsyncEx("Doriti sa salvati modificarile?", EDialogButtons.DaNuRenunt, "Au fost efectuate modificari!"))
            {
                case EDialogResult.DA:
                    // The save reloads the table's lines itself, from the rows just written.
                    TransferaProduse_SalveazaModificari();
                    this.EnableOrDisableMainUI(true);
                    break;
                case EDialogResult.NU:
                    // The move buttons are switched off because the selected item is dropped
                    // further down.
                    buttonTransferaProduseJos.IsEnabled = false;
                    buttonTransferaProduseSus.IsEnabled = false;
                    // On NU the totals of both orders are refreshed, because the moves already
                    // changed local totals through ModificaValoareComandaLocal.
                    this.ActualizeazaValoareComanda(IndexComandaSelectata);
                    // ActualizeazaValoareComanda takes a row index, so the other order's position
                    // is found from its id. An other order must be picked here: with no row of
                    // that id, First throws.
                    this.ActualizeazaValoareComanda(DatabaseCacheMasa.DtComenziMasa.Rows.IndexOf(DatabaseCacheMasa.DtComenziMasa.Select("id = " + transferaArticol_ComandaSelectata).First()));
                    this.EnableOrDisableMainUI(true);
                    break;
                default:
                    return;
            }

            // The list of the current order is redrawn in both cases, from the saved lines or from
            // the table's lines, which the transfer panel's copies left as they were.
            await AfiseazaArticoleComanda(IndexComandaSelectata);

            // The highlighted item goes back to the unselected gray and is forgotten, so the move
            // buttons do nothing until a new item is picked.
            if (selectedArticoleComanda is not null)
            {
                selectedArticoleComanda.Background = Colors.LightGray;
                selectedArticoleComanda = null;
            }

            // -1 marks that no other order is picked, so the next transfer starts without a
            // target.
            transferaArticol_ComandaSelectata = -1;
            mod_TransferaArticol = false;
            mod_TransferaComanda = false;

            // Only the items panel is hidden on this path; the main UI was already enabled in the
            // chosen case above, so here it is only shown again.
            gridTransferaProduse.IsVisible = false;
            this.HideOrShowMainUI(true);
        }
        else
        {
            // No moves were made, so there is nothing to save and the current order's list is not
            // redrawn.
            if (selectedArticoleComanda is not null)
            {
                selectedArticoleComanda.Background = Colors.LightGray;
                selectedArticoleComanda = null;
            }

            transferaArticol_ComandaSelectata = -1;

            mod_TransferaArticol = false;
            mod_TransferaComanda = false;

            gridTransferaProduse.IsVisible = false;
            // This path also hides the order-transfer panel, so the same button closes either
            // transfer mode.
            gridTransferaComanda.IsVisible = false;
            this.HideOrShowMainUI(true);
            this.EnableOrDisableMainUI(true);
        }
    }

    /// <summary>
    /// Opens the picker for the other order. When the picked button is the ComandaNoua entry, a new
    /// order is first created for the table and the buttons are rebuilt with false; otherwise the
    /// buttons are only rebuilt with true.
    /// </summary>
    private async void buttonTPPickerComenzi_Clicked(object sender, EventArgs e)
    {
        // StyleId ComandaNoua marks the button for an order not yet created. A button must already
        // be picked, since a null one throws on StyleId.
        if (transferaArticol_selectedButoaneComanda.StyleId == "ComandaNoua")
        {
            await DataBaseTransactions.CreeazaComanda(DatabaseCacheMasa.DtComenziMasa);
            // Once the order exists, the button's highlight and the picked id are cleared, so no
            // order is the target until one is picked again.
            transferaArticol_selectedButoaneComanda.Background = Colors.LightGray;
            transferaArticol_selectedButoaneComanda.TextColor = Colors.Black;
            transferaArticol_selectedButoaneComanda = null;
            transferaArticol_ComandaSelectata = -1;
            // With more than one order on the table, the page's own order picker becomes usable.
            // For example, one existing order plus the new one gives 2 rows.
            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 1)
            {
                buttonPickerComanda.IsEnabled = true;
                buttonPickerComanda.Opacity = 1.0;
                imagePickerComanda.Opacity = 1.0;
            }
            // The other order's item list is emptied because the new order starts with no items.
            stacklayoutTPComandaNoua.Children.Clear();
            TransferaProduse_AdaugaButoaneComenzi(false);
        }
        else
        {
            TransferaProduse_AdaugaButoaneComenzi(true);
        }

        // The popup opens in both cases after the buttons are rebuilt, so it lists the orders as
        // they are now.
        await this.ShowPopupAsync(_customPopupTransferaArticole_PickerComanda);
    }

    /// <summary>
    /// Commits the open transfer. In item mode it saves the moves and closes the panel. In order
    /// mode it writes the current order's new table and serving area straight to the database and
    /// leaves the page. The two flags are checked in turn, so if both were set, both blocks would
    /// run.
    /// </summary>
    private async void buttonTPAccepta_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
            return;

        if (mod_TransferaArticol)
        {

            // The save reloads the table's items itself, from the saved state.
            TransferaProduse_SalveazaModificari();
            // The order's list is redrawn from the saved lines, as when the changes are saved on leaving.
            await AfiseazaArticoleComanda(IndexComandaSelectata);

            // The selection is dropped only when it sits in the other-order list (origin
            // ModTransferProdus); a selected item of the current order keeps it.
            if (selectedArticoleComanda is not null && (string)selectedArticoleComanda.Parent.GetValue(AttachedProperties.OriginProperty) == "ModTransferProdus")
            {
                selectedArticoleComanda = null;
                buttonTransferaProduseJos.IsEnabled = false;
                buttonTransferaProduseSus.IsEnabled = false;
            }

            // With the flag cleared, a later cancel takes the plain path and asks nothing.
            transferaArticol_EfectuatModificari = false;
            buttonTPAccepta.IsEnabled = false;
            mod_TransferaArticol = false;

            gridTransferaProduse.IsVisible = false;
            this.HideOrShowMainUI(true);
        }

        if (mod_TransferaComanda)
        {
            // In order mode transferComanda_selectedButoaneMasa must hold a picked table button,
            // whose attached DataRow gives the new table code.
            DataRow dr = (transferComanda_selectedButoaneMasa.GetValue(AttachedProperties.DataRowProperty) as DataRow);
            // The order moves to the serving area chosen in the transfer.
            string codLocatie = transferComanda_SpatiuServireSelectat.ToString();
            string denumireSpatiuServire = string.Empty;

            // Looks up the name of the target serving area. If no code matches, the name stays an
            // empty string and is still written.
            foreach (DataRow spatiuServire in DatabaseCache.DtSpatiiServire.Rows)
            {
                // cod is trimmed before conversion, so codes stored with padding spaces still
                // match; a non-numeric cod throws FormatException here.
                if (Convert.ToInt32(spatiuServire["cod"].ToString().Trim()) == transferComanda_SpatiuServireSelectat)
                {
                    denumireSpatiuServire = spatiuServire["nume"].ToString();
                    break;
                }
            }


            FbCommand command = Global.GetCommand();

            // Only the order's row, keyed by its id, gets the new table, serving area code and the
            // name found above; its item rows are not part of this statement.
            command.CommandText = "UPDATE comenzi set cod_masa = @cod_masa, cod_locatie = @cod_locatie, denumire_locatie = @denumire_locatie where id = @id";

            command.Parameters.Add("@cod_masa", FbDbType.Integer).Value = dr["cod"];
            command.Parameters.Add("@cod_locatie", FbDbType.Integer).Value = codLocatie;
            command.Parameters.Add("@denumire_locatie", FbDbType.VarChar).Value = denumireSpatiuServire;
            // The id comes from the order at IndexComandaSelectata, so the order open on the page
            // is the one being moved.
            command.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]);

            Functions.OpenConnection(command);
            command.ExecuteNonQuery();
            Functions.CloseConnection(command);

            // After the order has moved, the page is closed with PopAsync rather than refreshed.
            this.EnableOrDisableMainUI(true);
            await Navigation.PopAsync();
        }
    }

    /// <summary>
    /// Moves the selected item up, from the other order's list (stacklayoutTPComandaNoua) into the
    /// current order's list (stacklayoutTPComandaCurenta). It first looks for a line of the same
    /// article to merge into, then moves one unit or the whole remainder. Both lists, the in-memory
    /// rows and both local totals are updated together.
    /// </summary>
    private async void buttonTransferaProduseSus_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
            return;

        if (selectedArticoleComanda is not null)
        {
            Grid gridArticol = (Grid)selectedArticoleComanda.Parent;
            DataRow dr = gridArticol.GetValue(AttachedProperties.DataRowProperty) as DataRow;

            // drComanda is the other order, the source of this move, and its total must not drop
            // below zero.
            DataRow drComanda = DatabaseCacheMasa.DtComenziMasa.Select($"id = {transferaArticol_ComandaSelectata}").First();

            // The whole line's total is subtracted, whether one unit or the whole line moves. For
            // example, an order total of 50 against a line of 30 leaves 20 and passes.
            if (Convert.ToInt32(drComanda["total"]) - Convert.ToInt32(dr["total"]) < 0)
            {
                await this.ShowPopupAsyncEx("Nu puteti transfera acest articol deoarece totalul comenzii va deveni negativ!", EDialogButtons.Accept, "");
                return;
            }


            // Set before the move itself, so a later cancel asks about saving.
            transferaArticol_EfectuatModificari = true;
            buttonTPAccepta.IsEnabled = true;

            DataRow drArticolExistent = null;
            Grid gridArticolExistent = null;

            // currentChildren is a list position counted from 1, as the grids store it. It defaults
            // to one past the last item, which appends at the end, and is overwritten by the list
            // position of a zero-quantity placeholder removed below.
            int currentChildren = stacklayoutTPComandaCurenta.Children.Count + 1;

            // The scan looks for a line of the same article in the current list. A zero-quantity
            // placeholder of that article, such as the one a move down leaves, is removed and its
            // position reused, so the article returns to its old place. Otherwise only a line in
            // the same stage is merged: servit matches Servit, comandat with preparat matches
            // Preparat, comandat alone matches Comandat, and neither matches Normal.
            foreach (var gridArticolDestinatie in stacklayoutTPComandaCurenta.Children)
            {
                DataRow drArticolDestinatie = (gridArticolDestinatie as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                string state = (gridArticolDestinatie as Grid).GetValue(AttachedProperties.StateProperty) as string;

                if (drArticolDestinatie["cod_articol"].ToString() == dr["cod_articol"].ToString())
                {
                    if (drArticolDestinatie["cantitate"].ToString() == "0")
                    {
                        // The removal inside the foreach is followed at once by break, so the
                        // changed collection is not enumerated further.
                        stacklayoutTPComandaCurenta.Children.Remove(gridArticolDestinatie);
                        currentChildren = (int)(gridArticolDestinatie as Grid).GetValue(AttachedProperties.ListPositionProperty);
                        break;
                    }

                    if (dr["servit"].ToString() == "1")
                    {
                        if (state == "Servit")
                        {
                            drArticolExistent = drArticolDestinatie;
                            gridArticolExistent = (Grid)gridArticolDestinatie;
                            break;
                        }
                    }
                    else if (dr["comandat"].ToString() == "1")
                    {
                        if (dr["preparat"].ToString() == "1")
                        {
                            if (state == "Preparat")
                            {
                                drArticolExistent = drArticolDestinatie;
                                gridArticolExistent = (Grid)gridArticolDestinatie;
                                break;
                            }
                        }
                        else
                        {
                            if (state == "Comandat")
                            {
                                drArticolExistent = drArticolDestinatie;
                                gridArticolExistent = (Grid)gridArticolDestinatie;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (state == "Normal")
                        {
                            drArticolExistent = drArticolDestinatie;
                            gridArticolExistent = (Grid)gridArticolDestinatie;
                            break;
                        }
                    }
                }
            }

            // cantitateExacta is the amount that actually moves, used at the end to shift both
            // totals. It is 1 when a unit is split off, or else the whole remaining quantity,
            // which can be a fraction such as 0.5.
            decimal cantitateExacta;

            if (drArticolExistent is not null)
            {
                // Quantities are read through ToString, with commas turned into dots, and parsed
                // with the invariant culture, so "2,5" and "2.5" both give 2.5. When at most one
                // unit is left, the whole line merges into the existing one.
                if (Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) <= 1)
                {
                    // The source list keeps a zero-quantity copy with its stage flags and
                    // data_inlucru cleared, so the article's place stays in the other order. The
                    // real grid is then removed.
                    DataRow drArticolRamas = _dtArticoleMasa.NewRow();
                    drArticolRamas.ItemArray = dr.ItemArray.Clone() as object[];
                    drArticolRamas["cantitate"] = 0;
                    drArticolRamas["comandat"] = drArticolRamas["servit"] = drArticolRamas["preparat"] = 0;
                    drArticolRamas["data_inlucru"] = DBNull.Value;
                    cantitateExacta = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    var grid = GetGridArticolComanda(drArticolRamas, 0, "ModTransferProdus");
                    stacklayoutTPComandaNoua.Children.Add(grid);

                    stacklayoutTPComandaNoua.Children.Remove(gridArticol);

                    selectedArticoleComanda = null;

                    // The selection jumps to the button of the line that received the quantity, so
                    // the next move down takes from it. If that grid held several Buttons, the
                    // last one would end up selected.
                    foreach (var item in gridArticolExistent.Children)
                    {
                        if (item is Button)
                        {
                            selectedArticoleComanda = (Button)item;
                            selectedArticoleComanda.Background = Colors.DarkGray;
                            buttonTransferaProduseJos.IsEnabled = true;
                            buttonTransferaProduseSus.IsEnabled = false;
                        }
                    }

                    // For example, an existing 2 plus a moved 0.5 gives 2.5; the grid is then
                    // refreshed from the changed row.
                    drArticolExistent["cantitate"] = Convert.ToDecimal(drArticolExistent["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) + Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

                    await ActualizeazaButonArticolComanda(drArticolExistent, stacklayoutTPComandaCurenta, false, false, false);
                }
                else
                {
                    // With more than one unit, exactly one unit leaves the source line and joins
                    // the existing line, and both grids are refreshed. For example, 3 and 2 become
                    // 2 and 3.
                    cantitateExacta = 1;

                    dr["cantitate"] = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) - 1;

                    await ActualizeazaButonArticolComanda(dr, stacklayoutTPComandaNoua, false, false, false);

                    drArticolExistent["cantitate"] = Convert.ToDecimal(drArticolExistent["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) + 1;

                    await ActualizeazaButonArticolComanda(drArticolExistent, stacklayoutTPComandaCurenta, false, false, false);
                }
            }
            else
            {

                // With no line to merge into and more than one unit, a copy of quantity 1 gets its
                // own grid in the current list while the source keeps the rest. For example, 4
                // becomes 3 there and 1 here. The copy keeps the source's stage flags.
                if (Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) > 1)
                {
                    DataRow drArticolMutat = _dtArticoleMasa.NewRow();
                    drArticolMutat.ItemArray = dr.ItemArray.Clone() as object[];
                    drArticolMutat["cantitate"] = 1;

                    var grid = GetGridArticolComanda(drArticolMutat, Convert.ToDecimal(drArticolMutat["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture), "ArticoleComanda");
                    // The list position counts from 1, so the grid goes in one index lower, as in
                    // the zero-quantity branch below.
                    grid.SetValue(AttachedProperties.ListPositionProperty, currentChildren);

                    cantitateExacta = 1;

                    stacklayoutTPComandaCurenta.Children.Insert(currentChildren - 1, grid);

                    dr["cantitate"] = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) - 1;

                    await ActualizeazaButonArticolComanda(dr, stacklayoutTPComandaNoua, false, false, false);
                }
                else
                {
                    // With at most one unit and no line to merge into, the source grid itself
                    // moves into the current list and leaves a zero-quantity placeholder behind.
                    // It keeps the selection, so only moving it back down is offered.
                    DataRow drArticolRamas = _dtArticoleMasa.NewRow();
                    drArticolRamas.ItemArray = dr.ItemArray.Clone() as object[];
                    drArticolRamas["cantitate"] = 0;
                    drArticolRamas["comandat"] = drArticolRamas["servit"] = drArticolRamas["preparat"] = 0;
                    drArticolRamas["data_inlucru"] = DBNull.Value;
                    var grid = GetGridArticolComanda(drArticolRamas, 0, "ModTransferProdus");
                    stacklayoutTPComandaNoua.Children.Add(grid);

                    cantitateExacta = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

                    stacklayoutTPComandaNoua.Children.Remove(gridArticol);

                    gridArticol.SetValue(AttachedProperties.ListPositionProperty, currentChildren);
                    stacklayoutTPComandaCurenta.Children.Insert(currentChildren - 1, gridArticol);

                    // Origin ArticoleComanda marks the grid as part of the current order's list,
                    // which buttonTPAccepta_Clicked checks to decide whether to drop the
                    // selection.
                    gridArticol.SetValue(AttachedProperties.OriginProperty, "ArticoleComanda");

                    buttonTransferaProduseJos.IsEnabled = true;
                    buttonTransferaProduseSus.IsEnabled = false;
                }
            }

            // Totals shift by pret_tva × cantitateExacta, and the current order gains what the
            // other loses. For example, pret_tva 12.5 moved one unit per click gives +12.5 and
            // −12.5 each time.
            this.ModificaValoareComandaLocal(IndexComandaSelectata, Convert.ToDecimal(dr["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) * cantitateExacta);
            this.ModificaValoareComandaLocal(drComanda, -Convert.ToDecimal(dr["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) * cantitateExacta);

            await PickerComanda_UpdateComanda(IndexComandaSelectata, false, true);

            // Only the down button's background is reset here; the move down resets the up
            // button's.
            buttonTransferaProduseJos.Background = Colors.LightGray;
        }
    }

    /// <summary>
    /// Moves the selected item down, from the current order's list into the other order's list, one
    /// unit at a time or the whole line when at most one unit is left, and shifts the totals the
    /// opposite way to the move up. If the ComandaNoua button is picked, that order is created
    /// before the move.
    /// </summary>
    private async void buttonTransferaProduseJos_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
            return;

        if (selectedArticoleComanda is not null)
        {
            Grid gridParent = (Grid)selectedArticoleComanda.Parent;
            DataRow dr = gridParent.GetValue(AttachedProperties.DataRowProperty) as DataRow;

            // Here the current order is the source, so its total must cover the selected line's
            // total.
            if (Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]) - Convert.ToInt32(dr["total"]) < 0)
            {
                await this.ShowPopupAsyncEx("Nu puteti transfera acest articol deoarece totalul comenzii va deveni negativ!", EDialogButtons.Accept, "");
                return;
            }


            transferaArticol_EfectuatModificari = true;
            buttonTPAccepta.IsEnabled = true;

            DataRow drArticolExistent = null;
            Grid gridArticolExistent = null;

            // Moving down onto ComandaNoua creates the order before the move, then clears the
            // target list and rebuilds the order buttons.
            if (transferaArticol_selectedButoaneComanda.StyleId == "ComandaNoua")
            {
                await DataBaseTransactions.CreeazaComanda(DatabaseCacheMasa.DtComenziMasa);
                transferaArticol_selectedButoaneComanda.Background = Colors.LightGray;
                transferaArticol_selectedButoaneComanda.TextColor = Colors.Black;
                transferaArticol_selectedButoaneComanda = null;
                transferaArticol_ComandaSelectata = -1;
                stacklayoutTPComandaNoua.Children.Clear();
                TransferaProduse_AdaugaButoaneComenzi(false);
            }

            // Only a zero-quantity placeholder of the same article in the other list is removed,
            // and the moved quantity then gets a grid of its own.
            foreach (var gridArticolDestinatie in stacklayoutTPComandaNoua.Children)
            {
                DataRow drArticolDestinatie = (gridArticolDestinatie as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                string state = (gridArticolDestinatie as Grid).GetValue(AttachedProperties.StateProperty) as string;

                if (drArticolDestinatie["cod_articol"].ToString() == dr["cod_articol"].ToString())
                {
                    if (drArticolDestinatie["cantitate"].ToString() == "0")
                    {
                        stacklayoutTPComandaNoua.Children.Remove(gridArticolDestinatie);
                        break;
                    }
                }
            }

            decimal cantitateExacta;

            if (drArticolExistent is not null)
            {
                if (Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) <= 1)
                {
                    DataRow drArticolRamas = _dtArticoleMasa.NewRow();
                    drArticolRamas.ItemArray = dr.ItemArray.Clone() as object[];
                    drArticolRamas["cantitate"] = 0;
                    cantitateExacta = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    var grid = GetGridArticolComanda(drArticolRamas, 0, "ArticoleComanda");
                    grid.SetValue(AttachedProperties.ListPositionProperty, (int)gridParent.GetValue(AttachedProperties.ListPositionProperty));

                    stacklayoutTPComandaCurenta.Children.Insert((int)grid.GetValue(AttachedProperties.ListPositionProperty), grid);

                    stacklayoutTPComandaCurenta.Children.Remove(gridParent);

                    selectedArticoleComanda = null;

                    foreach (var item in gridArticolExistent.Children)
                    {
                        if (item is Button)
                        {
                            selectedArticoleComanda = (Button)item;
                            selectedArticoleComanda.Background = Colors.DarkGray;
                            buttonTransferaProduseJos.IsEnabled = false;
                            buttonTransferaProduseSus.IsEnabled = true;
                        }
                    }

                    drArticolExistent["cantitate"] = Convert.ToDecimal(drArticolExistent["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) + Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

                    await ActualizeazaButonArticolComanda(drArticolExistent, stacklayoutTPComandaNoua, false, false, false);
                }
                else
                {
                    cantitateExacta = 1;

                    dr["cantitate"] = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) - 1;

                    await ActualizeazaButonArticolComanda(dr, stacklayoutTPComandaCurenta, false, false, false);

                    drArticolExistent["cantitate"] = Convert.ToDecimal(drArticolExistent["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) + 1;

                    await ActualizeazaButonArticolComanda(drArticolExistent, stacklayoutTPComandaNoua, false, false, false);
                }
            }

            else
            {
                // With more than one unit, a copy of quantity 1 is appended to the other list with
                // origin ModTransferProdus and the source grid's list position, while the current
                // line drops by one.
                if (Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) > 1)
                {
                    DataRow drArticolMutat = _dtArticoleMasa.NewRow();
                    drArticolMutat.ItemArray = dr.ItemArray.Clone() as object[];
                    drArticolMutat["cantitate"] = 1;

                    var grid = GetGridArticolComanda(drArticolMutat, Convert.ToDecimal(drArticolMutat["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture), "ModTransferProdus");
                    grid.SetValue(AttachedProperties.ListPositionProperty, (int)gridParent.GetValue(AttachedProperties.ListPositionProperty));

                    stacklayoutTPComandaNoua.Add(grid);

                    cantitateExacta = 1;

                    dr["cantitate"] = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) - 1;

                    await ActualizeazaButonArticolComanda(dr, stacklayoutTPComandaCurenta, false, false, false);
                }
                else
                {
                    // With at most one unit, a placeholder takes the source grid's place in the
                    // current list, and the source grid itself moves to the other list.
                    DataRow drArticolRamas = _dtArticoleMasa.NewRow();
                    drArticolRamas.ItemArray = dr.ItemArray.Clone() as object[];
                    drArticolRamas["cantitate"] = 0;
                    drArticolRamas["comandat"] = drArticolRamas["servit"] = drArticolRamas["preparat"] = 0;
                    drArticolRamas["data_inlucru"] = DBNull.Value;
                    var grid = GetGridArticolComanda(drArticolRamas, 0, "ArticoleComanda");
                    grid.SetValue(AttachedProperties.ListPositionProperty, (int)gridParent.GetValue(AttachedProperties.ListPositionProperty));

                    // The list position counts from 1, so inserting at it puts the placeholder
                    // just after the source grid; once the source grid is removed, the placeholder
                    // falls into that grid's index. For example, with position 3 and the source at
                    // index 2, the placeholder goes to 3 and then to 2.
                    stacklayoutTPComandaCurenta.Children.Insert((int)grid.GetValue(AttachedProperties.ListPositionProperty), grid);

                    cantitateExacta = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

                    stacklayoutTPComandaCurenta.Children.Remove(gridParent);

                    stacklayoutTPComandaNoua.Children.Add(gridParent);

                    // Origin ModTransferProdus marks the grid as part of the other order's list,
                    // which decides whether accept clears the selection.
                    gridParent.SetValue(AttachedProperties.OriginProperty, "ModTransferProdus");

                    // The selection stays on the moved button, so only the move back up is
                    // offered.
                    buttonTransferaProduseJos.IsEnabled = false;
                    buttonTransferaProduseSus.IsEnabled = true;
                }
            }

            // The other order is looked up only now, after any new order was created; Select with
            // transferaArticol_ComandaSelectata needs a row of that id for First to succeed.
            DataRow drComanda = DatabaseCacheMasa.DtComenziMasa.Select($"id = {transferaArticol_ComandaSelectata}").First();

            // This is the mirror of the move up: the current order loses pret_tva ×
            // cantitateExacta and the other order gains it.
            this.ModificaValoareComandaLocal(IndexComandaSelectata, -Convert.ToDecimal(dr["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) * cantitateExacta);
            this.ModificaValoareComandaLocal(drComanda, Convert.ToDecimal(dr["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) * cantitateExacta);

            await PickerComanda_UpdateComanda(IndexComandaSelectata, false, true);

            buttonTransferaProduseSus.Background = Colors.LightGray;
        }
    }
}
