/*
 * Handles three actions on the tablet order page: moving items between orders, choosing a serving
 * space and table when moving a whole order, and showing an item information popup.
 * buttonTransferaDreapta_Clicked moves quantity from the selected row in
 * stacklayoutArticoleComanda into the article list of _viewTransferaProduse. It merges into a
 * destination row in the same state where one exists, then shifts the price between the two
 * orders' local totals. The serving-space and table handlers each keep one highlighted button in a
 * field and restore the previous one first. The info popup is rebuilt on every click, and its
 * field is cleared by the close handler.
 */
#pragma warning disable CS8073

using CommunityToolkit.Maui.Views;

using Microsoft.Maui.Layouts;

using RentaRia.Classes;
using RentaRia.Pages.Comanda;
using RentaRia.Pages.CustomViews;

using System.Data;
using System.Globalization;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    /// <summary>
    /// Holds the info popup. It is replaced by a new instance on each info click and set to null
    /// when that popup's close button is clicked.
    /// </summary>
    CustomPopupInformatiiArticol _customPopupInformatiiArticol;
    /// <summary>
    /// The table button currently highlighted in order-transfer mode. It is null until the first
    /// pick, and is restored to its InitialColorProperty colour and normal margin when another
    /// table is chosen.
    /// </summary>
    Button transferComanda_selectedButoaneMasa;
    /// <summary>
    /// The serving-space button currently highlighted in order-transfer mode. Its colours are reset
    /// before the new button is taken, so it must already hold a button when a serving-space click
    /// arrives.
    /// </summary>
    Button transferComanda_selectedButoaneSpatiuServire;

    /// <summary>
    /// Moves the selected source item into the destination order shown in the transfer view. If the
    /// quantity is above 1, one unit moves: 3 leaves 2 behind and adds 1 to the destination. At 1
    /// or below, the whole quantity moves: 0.5 leaves a zero-quantity placeholder row at the same
    /// list position, and the destination gains 0.5.
    /// </summary>
    private async void buttonTransferaDreapta_Clicked(object sender, EventArgs e)
    {
        // Without a connection the click does nothing, including the UI refresh at the end.
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        ResetTimer_UpdateComanda();

        // With no selected item nothing happens, not even the picker refresh.
        if (selectedArticoleComanda != null)
        {
            // The selected button's parent Grid carries the item's DataRow as an attached
            // property, and that row is edited in place below.
            Grid gridParent = (Grid)selectedArticoleComanda.Parent;
            DataRow dr = gridParent.GetValue(AttachedProperties.DataRowProperty) as DataRow;

            // Refuses the move if the whole item row total exceeds the order total, compared as
            // integers. With an order total of 10 and an item total of 15 the result is -5, so the
            // popup shows and nothing moves.
            if (Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]) - Convert.ToInt32(dr["total"]) < 0)
            {
                await this.ShowPopupAsyncEx("Nu puteti transfera acest articol deoarece totalul comenzii va deveni negativ!", EDialogButtons.Accept);
            }
            else
            {
                // Marks the transfer as changed and lets it be accepted.
                transferaArticol_EfectuatModificari = true;
                buttonTransferAcceptare.IsEnabled = true;
                DataRow drArticolExistent = null;
                Grid gridArticolExistent = null;

                // When the destination button is the new-order button, the new order is created
                // and the order buttons are rebuilt with nothing selected. No existing row is
                // searched, so the item goes down the no-match branch.
                if (transferaArticol_selectedButoaneComanda.StyleId == "ComandaNoua")
                {
                    await DataBaseTransactions.CreeazaComanda(DatabaseCacheMasa.DtComenziMasa);
                    transferaArticol_selectedButoaneComanda.BackgroundColor = Colors.LightGray;
                    transferaArticol_selectedButoaneComanda = null;
                    transferaArticol_ComandaSelectata = -1;
                    _viewTransferaProduse.StacklayoutTransferProduseComenzi.Children.Clear();
                    _viewTransferaProduse.StacklayoutTransferProduseArticole.Children.Clear();
                    TransferaProduse_AdaugaButoaneComenzi(false);
                }
                else
                {
                    // Looks for a destination row with the same cod_articol and the same state as
                    // the source. The states are checked in this order: servit gives "Servit",
                    // comandat plus preparat gives "Preparat", comandat alone gives "Comandat",
                    // and otherwise "Normal".
                    foreach (Grid view in _viewTransferaProduse.StacklayoutTransferProduseArticole.Children)
                    {
                        DataRow drArticolDestinatie = view.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                        string state = view.GetValue(AttachedProperties.StateProperty) as string;

                        if (drArticolDestinatie["cod_articol"].ToString() == dr["cod_articol"].ToString())
                        {
                            // A matching row left at zero quantity is dropped instead of merged.
                            // The immediate break matters, because the foreach must not continue
                            // over a collection that was just changed. No match is recorded, so a
                            // fresh destination row is added.
                            if (drArticolDestinatie["cantitate"].ToString() == "0")  //Efectuam curatarea datelor
                            {
                                _viewTransferaProduse.StacklayoutTransferProduseArticole.Children.Remove(view);
                                break;
                            }

                            // Flags are compared as trimmed strings equal to "1", and servit takes
                            // precedence over comandat.
                            if (dr["servit"].ToString().Trim() == "1")
                            {
                                if (state == "Servit")
                                {
                                    drArticolExistent = drArticolDestinatie;
                                    gridArticolExistent = view;
                                    break;
                                }
                                // Same code but a different state, so the search continues through
                                // the destination list.
                                continue;
                            }
                            else if (dr["comandat"].ToString().Trim() == "1")
                            {
                                if (dr["preparat"].ToString().Trim() == "1")
                                {
                                    if (state == "Preparat")
                                    {
                                        drArticolExistent = drArticolDestinatie;
                                        gridArticolExistent = view;
                                        break;
                                    }
                                    continue;
                                }
                                else
                                {
                                    if (state == "Comandat")
                                    {
                                        drArticolExistent = drArticolDestinatie;
                                        gridArticolExistent = view;
                                        break;
                                    }
                                    continue;
                                }
                            }
                            else
                            {
                                if (state == "Normal")
                                {
                                    drArticolExistent = drArticolDestinatie;
                                    gridArticolExistent = view;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The quantity that actually moves. It multiplies pret_tva when the two order
                // totals are adjusted at the end.
                decimal cantitateExacta;

                // A matching destination row exists, so quantities merge into it instead of adding
                // a new grid.
                if (drArticolExistent != null)
                {
                    // At 1 or below, the whole remaining quantity moves. A clone with quantity 0,
                    // all flags cleared and data_inlucru set to null replaces the source grid at
                    // the same ListPosition.
                    if (Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) <= 1)
                    {
                        DataRow drArticolPlecat = _dtArticoleMasa.NewRow();
                        drArticolPlecat.ItemArray = dr.ItemArray.Clone() as object[];

                        drArticolPlecat["cantitate"] = 0;
                        drArticolPlecat["comandat"] = drArticolPlecat["preparat"] = drArticolPlecat["servit"] = 0;
                        drArticolPlecat["data_inlucru"] = DBNull.Value;

                        cantitateExacta = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                        Grid gridArticolPlecat = GetGridArticolComanda(drArticolPlecat, 0, "ArticoleComanda");
                        gridArticolPlecat.SetValue(AttachedProperties.ListPositionProperty, (int)gridParent.GetValue(AttachedProperties.ListPositionProperty));
                        // The placeholder is inserted before the original is removed, so it takes
                        // the original's slot in the list.
                        stacklayoutArticoleComanda.Children.Insert((int)gridArticolPlecat.GetValue(AttachedProperties.ListPositionProperty), gridArticolPlecat);
                        _ = stacklayoutArticoleComanda.Children.Remove(gridParent);
                        selectedArticoleComanda = null;

                        // Selection moves to the merged destination row's button; if its grid has
                        // several Buttons, the last one wins. The arrows flip so that only moving
                        // back to the left is enabled.
                        foreach (View view in gridArticolExistent.Children)
                        {
                            if (view is Button)
                            {
                                selectedArticoleComanda = (Button)view;

                                selectedArticoleComanda.BackgroundColor = Colors.DarkGray;
                                _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                                _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = true;
                                _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                                _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft.png";
                            }
                        }

                        // Adds the full source quantity to the destination. For example, 2 + 0.5 =
                        // 2.5.
                        drArticolExistent["cantitate"] = Convert.ToDecimal(drArticolExistent["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) + Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                        await ActualizeazaButonArticolComanda(drArticolExistent, _viewTransferaProduse.StacklayoutTransferProduseArticole, false, false);
                    }
                    else
                    {
                        // Above 1, only one unit moves: the source goes down by 1, the destination
                        // goes up by 1, and both buttons are redrawn.
                        cantitateExacta = 1;
                        dr["cantitate"] = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) - 1;
                        await ActualizeazaButonArticolComanda(dr, stacklayoutArticoleComanda, false, false);
                        drArticolExistent["cantitate"] = Convert.ToDecimal(drArticolExistent["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) + 1;
                        await ActualizeazaButonArticolComanda(drArticolExistent, _viewTransferaProduse.StacklayoutTransferProduseArticole, false, false);
                    }
                }
                else
                {
                    // No matching destination row. If the quantity is above 1, a clone with
                    // quantity 1 is added to the transfer list with origin "ModTransferProdus" and
                    // carries the source's list position, and the source loses one unit.
                    if (Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) > 1)
                    {
                        DataRow drArticolPlecat = _dtArticoleMasa.NewRow();
                        drArticolPlecat.ItemArray = dr.ItemArray.Clone() as object[];

                        drArticolPlecat["cantitate"] = 1;
                        Grid gridArticol = GetGridArticolComanda(drArticolPlecat, Convert.ToDecimal(drArticolPlecat["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture), "ModTransferProdus");
                        gridArticol.SetValue(AttachedProperties.ListPositionProperty, (int)gridParent.GetValue(AttachedProperties.ListPositionProperty));
                        _viewTransferaProduse.StacklayoutTransferProduseArticole.Children.Add(gridArticol);

                        cantitateExacta = 1;
                        dr["cantitate"] = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) - 1;
                        await ActualizeazaButonArticolComanda(dr, stacklayoutArticoleComanda, false, false);
                    }
                    else
                    {
                        // At 1 or below, a zero-quantity placeholder stays in the source list. The
                        // original grid itself, still holding its row with its quantity and flags,
                        // moves to the destination list.
                        DataRow drArticolPlecat = _dtArticoleMasa.NewRow();
                        drArticolPlecat.ItemArray = dr.ItemArray.Clone() as object[];

                        drArticolPlecat["cantitate"] = 0;
                        drArticolPlecat["comandat"] = drArticolPlecat["preparat"] = drArticolPlecat["servit"] = 0;
                        drArticolPlecat["data_inlucru"] = DBNull.Value;

                        Grid gridArticolPlecat = GetGridArticolComanda(drArticolPlecat, 0, "ArticoleComanda");
                        gridArticolPlecat.SetValue(AttachedProperties.ListPositionProperty, (int)gridParent.GetValue(AttachedProperties.ListPositionProperty));
                        stacklayoutArticoleComanda.Children.Insert((int)gridArticolPlecat.GetValue(AttachedProperties.ListPositionProperty), gridArticolPlecat);
                        cantitateExacta = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

                        stacklayoutArticoleComanda.Children.Remove(gridParent);
                        // The grid is removed from the source list before being added to the
                        // transfer list. selectedArticoleComanda still points at its button, so
                        // the arrows flip to allow only moving back.
                        _viewTransferaProduse.StacklayoutTransferProduseArticole.Children.Add(gridParent);

                        // Retagging the origin marks this grid as belonging to the transfer list.
                        gridParent.SetValue(AttachedProperties.OriginProperty, "ModTransferProdus");
                        _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                        _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = true;
                        _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                        _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft.png";
                    }
                }

                // Finds the destination order row by id with DataTable.Select. First() throws if
                // no row matches.
                DataRow rowDestinatie = DatabaseCacheMasa.DtComenziMasa.Select("id = " + transferaArticol_ComandaSelectata.ToString()).First();

                // Moves value between orders. With a pret_tva of 12.50 and 1 unit moved, the
                // source total drops by 12.50 and the destination rises by 12.50. The check at the
                // top used the whole row total instead of this amount.
                ModificaValoareComandaLocal(IndexComandaSelectata, -Convert.ToDecimal(dr["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) * cantitateExacta);
                ModificaValoareComandaLocal(rowDestinatie, Convert.ToDecimal(dr["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) * cantitateExacta);
            }

            // Runs whether the move happened or was refused, so the current order's display is
            // refreshed either way.
            PickerComanda_UpdateComanda(IndexComandaSelectata, false, true);
            SwitchUIGeneral(false);
        }
    }

    /// <summary>
    /// Switches the serving space in order-transfer mode. The Button's ClassId holds the numeric
    /// space id, and Convert.ToInt32 throws if it is not a number.
    /// </summary>
    private async void buttonModTransfer_SchimbaSpatiuServire_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        int idSpatiuServire = Convert.ToInt32(((Button)sender).ClassId);

        // The old highlight goes back to light gray with black text before the sender gets the
        // Saga colour with white text.
        transferComanda_selectedButoaneSpatiuServire.BackgroundColor = Colors.LightGray;
        transferComanda_selectedButoaneSpatiuServire.TextColor = Colors.Black;
        transferComanda_selectedButoaneSpatiuServire = (Button)sender;
        transferComanda_selectedButoaneSpatiuServire.BackgroundColor = Global.TryGetColor("Saga");
        transferComanda_selectedButoaneSpatiuServire.TextColor = Colors.White;

        // The fade overlay is hidden before the tables of the new space are loaded.
        boxviewFadeBackground.IsVisible = false;
        await TransferComanda_IncarcaMeseAsync(idSpatiuServire);
    }

    /// <summary>
    /// Selects the destination table for an order transfer. A StyleId of "NoAccess" shows a refusal
    /// popup and leaves the current selection unchanged.
    /// </summary>
    private async void buttonModTransfer_SchimbaMasaSelectata_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        if (((Button)sender).StyleId != "NoAccess")
        {
            if (transferComanda_selectedButoaneMasa != null)
            {
                // Restores the previous table's scaled margin of 5 and its stored initial colour.
                // The new table gets a margin of 1, so it draws larger, in dark green.
                transferComanda_selectedButoaneMasa.Margin = new Thickness(5 * Global.SizeMultiplier * Global.UIMultiplierWidth, 5 * Global.SizeMultiplier * Global.UIMultiplierHeight);
                transferComanda_selectedButoaneMasa.BackgroundColor = (Color)transferComanda_selectedButoaneMasa.GetValue(AttachedProperties.InitialColorProperty);
            }

            transferComanda_selectedButoaneMasa = (Button)sender;
            transferComanda_selectedButoaneMasa.Margin = new Thickness(1 * Global.UIMultiplierWidth, 1 * Global.UIMultiplierHeight);
            transferComanda_selectedButoaneMasa.BackgroundColor = Colors.DarkGreen;
            // Any accessible table choice makes the transfer acceptable.
            buttonTransferAcceptare.IsEnabled = true;
        }
        else
        {
            await this.ShowPopupAsyncEx("Nu aveti acces la aceasta masa!", EDialogButtons.Accept);
        }
    }

    /// <summary>
    /// Builds and shows a fresh info popup for the tapped item. Tapping outside cannot close it, so
    /// the close button is the way out, and its handler is attached to each new instance.
    /// </summary>
    private async void buttonVerificaInformatiiArticol_Clicked(object sender, EventArgs e)
    {
        _customPopupInformatiiArticol = new CustomPopupInformatiiArticol();
        _customPopupInformatiiArticol.CanBeDismissedByTappingOutsideOfPopup = false;
        _customPopupInformatiiArticol.ButtonInformatiiArticolInchide.Clicked += (s, p) => buttonInformatiiArticolInchide_Clicked(s, p);

        // Starts from the row stored on the ImageButton and replaces it with the catalog row of
        // the same trimmed cod when one exists. The catalog row is written back onto the button,
        // so later taps start from it.
        DataRow drComandaArticol = ((ImageButton)sender).GetValue(AttachedProperties.DataRowProperty) as DataRow;
        DataRow rowArticol = DatabaseCache.DtArticole.Select("cod = '" + drComandaArticol["cod"].ToString().Trim() + "'").FirstOrDefault();

        if (rowArticol != null)
        {
            drComandaArticol = rowArticol;
            ((ImageButton)sender).SetValue(AttachedProperties.DataRowProperty, drComandaArticol);
        }

        _customPopupInformatiiArticol.LabelInformatiiArticol_Title.Text = drComandaArticol["denumire"].ToString().Trim();
        _customPopupInformatiiArticol.LabelInformatiiArticol_Cod.Text = drComandaArticol["cod"].ToString().Trim();
        _customPopupInformatiiArticol.LabelInformatiiArticol_CodGestiune.Text = drComandaArticol["cod_gestiune"].ToString().Trim();
        _customPopupInformatiiArticol.LabelInformatiiArticol_DenumireGestiune.Text = drComandaArticol["denumire_gestiune"].ToString().Trim();
        _customPopupInformatiiArticol.LabelInformatiiArticol_CodGrupa.Text = drComandaArticol["cod_grupa"].ToString().Trim();
        string denumireGrupa = string.Empty;
        // Resolves the group name by scanning all groups for the displayed cod_grupa. The last
        // match wins, and the name stays empty if none is found.
        foreach (DataRow row in DtArticoleGrupe.Rows)
        {
            if (row["cod"].ToString().Trim() == _customPopupInformatiiArticol.LabelInformatiiArticol_CodGrupa.Text)
            {
                denumireGrupa = row["denumire"].ToString().Trim();
            }
        }

        _customPopupInformatiiArticol.LabelInformatiiArticol_DenumireGrupa.Text = denumireGrupa;
        // Prices are parsed with the invariant culture but formatted with the current one, so the
        // decimal separator can be a comma here.
        _customPopupInformatiiArticol.LabelInformatiiArticol_Pret.Text = Convert.ToDecimal(drComandaArticol["pret"], CultureInfo.InvariantCulture).ToString("0.00");
        _customPopupInformatiiArticol.LabelInformatiiArticol_PretTVA.Text = Convert.ToDecimal(drComandaArticol["pret_tva"], CultureInfo.InvariantCulture).ToString("0.00");
        _customPopupInformatiiArticol.LabelInformatiiArticol_TVA.Text = drComandaArticol["tva"].ToString() + "%";
        _customPopupInformatiiArticol.LabelInformatiiArticol_TipArticol.Text = drComandaArticol["den_tip"].ToString();
        // Shows stoc plus stoc_tmp to three decimals with any comma turned into a dot. For
        // example, 4 and 1.5 give "5.500", and stoc_tmp alone gives "1.500".
        _customPopupInformatiiArticol.LabelInformatiiArticol_StocSAGA.Text = (Convert.ToDecimal(drComandaArticol["stoc"], CultureInfo.InvariantCulture) + Convert.ToDecimal(drComandaArticol["stoc_tmp"], CultureInfo.InvariantCulture)).ToString("0.000").Replace(",", ".");
        _customPopupInformatiiArticol.LabelInformatiiArticol_StocNetransferat.Text = Convert.ToDecimal(drComandaArticol["stoc_tmp"], CultureInfo.InvariantCulture).ToString("0.000").Replace(",", ".");
        _customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.Text = Convert.ToDecimal(drComandaArticol["stoc"], CultureInfo.InvariantCulture).ToString("0.000").Trim();

        // A nestocat value of "1" hides the stock label and its caption. Any other value shows
        // them.
        if (drComandaArticol["nestocat"].ToString().Trim() != "1")
        {
            _customPopupInformatiiArticol.LabelIAStoc.IsVisible = true;
            _customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.IsVisible = true;
        }
        else
        {
            _customPopupInformatiiArticol.LabelIAStoc.IsVisible = false;
            _customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.IsVisible = false;
        }

        _customPopupInformatiiArticol.LabelInformatiiArticol_Pret.HorizontalOptions = LayoutOptions.End;
        _customPopupInformatiiArticol.LabelInformatiiArticol_PretTVA.HorizontalOptions = LayoutOptions.End;
        _customPopupInformatiiArticol.LabelInformatiiArticol_TVA.HorizontalOptions = LayoutOptions.End;
        _customPopupInformatiiArticol.LabelInformatiiArticol_StocSAGA.HorizontalOptions = LayoutOptions.End;
        _customPopupInformatiiArticol.LabelInformatiiArticol_StocNetransferat.HorizontalOptions = LayoutOptions.End;
        _customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.HorizontalOptions = LayoutOptions.End;

        // The stock text may carry a comma separator, so it is normalised before parsing; zero or
        // negative stock turns red.
        if (Convert.ToDecimal(_customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.Text.Replace(",", "."), CultureInfo.InvariantCulture) <= 0)
        {
            _customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.TextColor = Colors.Red;
        }
        else
        {
            _customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.TextColor = Colors.Black;
        }

        await this.ShowPopupAsync(_customPopupInformatiiArticol);
    }

    /// <summary>
    /// Only drops the reference to the popup instance.
    /// </summary>
    private void buttonInformatiiArticolInchide_Clicked(object sender, EventArgs e)
    {
        _customPopupInformatiiArticol = null;
    }
}
