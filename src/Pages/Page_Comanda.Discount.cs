/*
 * Applies discounts, cancels order items and opens product transfer on the order page. The accept
 * handler validates the entered value and turns it into an amount. It then either rewrites the
 * matching discount row or inserts a new one, in both _dtArticoleMasa and comenzi_detalii.
 * Matching goes by id_leg for an item discount and by the name "DISCOUNT TOTAL" for a whole-order
 * discount. The discount and cancel paths share selectedArticoleComanda,
 * stacklayoutArticoleComanda and IndexComandaSelectata, and end by calling
 * ActualizeazaValoareComanda and restoring the main UI.
 */
using static RentaRia.Classes.Functions;
using static RentaRia.Classes.Extensions;
using static RentaRia.Classes.Global;
using RentaRia.Classes;
using Extensions = RentaRia.Classes.Extensions;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Graphics;
using System.Globalization;
using System.Data;
using RentaRia.Pages.CustomViews;
using System.Text.RegularExpressions;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
    /// <summary>
    /// Reads two flags: discountArticol picks the selected item or the whole order as target, and
    /// discountValoric picks a fixed amount or a percentage. Both become an amount,
    /// valoareDiscount, which is then written with negative total and valoare and positive pret and
    /// pret_tva.
    /// </summary>
    private async void buttonDiscountAccepta_Clicked(object sender, EventArgs e)
    {
        // Without a connection the handler returns silently and the popup stays open.
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        double valoareDiscount = 0;
        double valoareDiscountParsed = 0;
        // Commas become dots before an invariant-culture parse, so "12,5" and "12.5" both give
        // 12.5. Empty, unparsable, zero or negative input shows a message and puts focus back in
        // the entry.
        if(Functions.IsNullOrEmpty(_customPopupDiscount.EntryDiscount.Text) || !double.TryParse(_customPopupDiscount.EntryDiscount.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out valoareDiscountParsed) || valoareDiscountParsed <= 0)
        {
            await Extensions.ShowPopupAsyncEx(this, "Valoarea introdusa nu este valida!", EDialogButtons.Accept, "");
            _customPopupDiscount.EntryDiscount.Focus();
            return;
        }

        if (discountArticol)
        {
            // The selected item's row is read from the grid that hosts selectedArticoleComanda,
            // through the attached DataRowProperty.
            DataRow dr = (selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow;
            if (discountValoric)
            {
                // A fixed amount may equal the item total but not exceed it.
                if (valoareDiscountParsed > Convert.ToDouble(dr["total"]))
                {
                    await Extensions.ShowPopupAsyncEx(this, "Valoarea discount-ului nu poate fi mai mare decat totalul articolului!", EDialogButtons.Accept, "");
                    _customPopupDiscount.EntryDiscount.Focus();
                    return;
                }
                valoareDiscount = valoareDiscountParsed;
            }
            else
            {
                // For an item, 100 percent is still accepted, so the range is above 0 up to 100
                // inclusive.
                if (valoareDiscountParsed > 100)
                {
                    await Extensions.ShowPopupAsyncEx(this, "Procentul introdus este invalid!", EDialogButtons.Accept, "");
                    _customPopupDiscount.EntryDiscount.Focus();
                    return;
                }
                // Example: 15 percent of an item total of 40.00 gives 0.15 * 40 = 6.00.
                valoareDiscount = (valoareDiscountParsed / 100.0) * Convert.ToDouble(dr["total"]);
            }
        }
        else
        {
            if(discountValoric)
            {
                // The whole-order total comes from the selected order's row in
                // DatabaseCacheMasa.DtComenziMasa.
                if (valoareDiscountParsed > Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]))
                {
                    await Extensions.ShowPopupAsyncEx(this, "Valoarea discount-ului nu poate fi mai mare totalul comenzii!", EDialogButtons.Accept, "");
                    _customPopupDiscount.EntryDiscount.Focus();
                    return;
                }
                valoareDiscount = valoareDiscountParsed;
            }
            else
            {
                // For the whole order, 100 itself is rejected, so the accepted range is above 0
                // and below 100.
                if(valoareDiscountParsed >= 100)
                {
                    await Extensions.ShowPopupAsyncEx(this, "Procentul introdus este invalid!", EDialogButtons.Accept, "");
                    _customPopupDiscount.EntryDiscount.Focus();
                    return;
                }

                // The entered percentage is kept in ProcentDiscountTotal so the total discount row
                // can store it in p_discount further down.
                ProcentDiscountTotal = Convert.ToDecimal(valoareDiscountParsed);
                valoareDiscount = (valoareDiscountParsed / 100.0) * Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]);
            }
        }

        // Looks for an existing, non-cancelled discount row for the same target and updates it, so
        // repeated discounts replace each other instead of stacking.
        bool createNewDiscountRow = true;
        for (int i = 0; i < stacklayoutArticoleComanda.Children.Count; i++)
        {
            Grid gridArticol = (Grid)stacklayoutArticoleComanda.Children[i];
            // gridBaraEditare sits among the children but is skipped here.
            if (gridArticol == gridBaraEditare)
            {
                continue;
            }

            DataRow drArticol = gridArticol.GetValue(AttachedProperties.DataRowProperty) as DataRow;

            string state = gridArticol.GetValue(AttachedProperties.StateProperty) as string;
            if (!Functions.IsNullOrEmpty(state))
            {
                if (state == "Discount")
                {
                    // Cancelled discount rows are ignored, so if the only match is cancelled a new
                    // discount row is inserted.
                    if (drArticol["anulat"].ToString() == "1")
                    {
                        continue;
                    }

                    if(discountArticol)
                    {
                        DataRow drSelectat = (selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                        // For an item discount, a row matches only when its id_leg equals the
                        // selected item's id.
                        if (drSelectat["id"].ToString().Trim() != drArticol["id_leg"].ToString().Trim())
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // For an order discount, a row matches by name, the same "DISCOUNT TOTAL"
                        // that the insert path gives.
                        if (drArticol["denumire_articol"].ToString().Trim() != "DISCOUNT TOTAL")
                        {
                            continue;
                        }
                    }

                    // The label at child index 3 of the item grid is set to the new amount with
                    // two decimals.
                    Label totalDiscountArticol = (Label)gridArticol.Children[3];
                    totalDiscountArticol.Text = valoareDiscount.ToString("0.00");
                    // The row to change is looked up in _dtArticoleMasa by id. Example: a 6.00
                    // discount gives total and valoare -6.00 and pret and pret_tva 6.00.
                    DataRow dr = _dtArticoleMasa.Select("id = " + drArticol["id"].ToString().Trim()).FirstOrDefault();
                    dr["total"] = -valoareDiscount;
                    dr["pret"] = valoareDiscount;
                    dr["pret_tva"] = valoareDiscount;
                    dr["valoare"] = -valoareDiscount;

                    if(!discountArticol)
                    {
                        // id_leg -1 marks an order-level discount that is linked to no item.
                        dr["id_leg"] = "-1";
                        if(discountValoric)
                        {
                            dr["p_discount"] = DBNull.Value;
                        }
                        else
                        {
                            dr["p_discount"] = ProcentDiscountTotal;
                        }
                    }
                    else
                    {
                        // For an item discount p_discount always holds a percentage: a fixed 5.00
                        // on an item total of 40.00 is stored as 5 * 100 / 40 = 12.5.
                        dr["p_discount"] = discountValoric ? (valoareDiscountParsed * 100 / Convert.ToDouble(((selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow)["total"])) : valoareDiscountParsed;
                    }

                    // The in-memory changes are accepted before the database write. If the write
                    // fails, the label and row keep the new values, the error is shown and the
                    // popup stays open.
                    _dtArticoleMasa.AcceptChanges();

                    FbCommand fbCommand = Global.GetCommand();
                    fbCommand.CommandText = "UPDATE comenzi_detalii set valoare = @valoare, pret = @pret, pret_tva = @pret_tva, total = @total, p_discount = @p_discount, id_leg = @id_leg where id = @id";
                    fbCommand.Parameters.Add("@valoare", FbDbType.Double).Value = dr["valoare"];
                    fbCommand.Parameters.Add("@total", FbDbType.Double).Value = dr["total"];
                    fbCommand.Parameters.Add("@pret_tva", FbDbType.Double).Value = dr["pret_tva"];
                    fbCommand.Parameters.Add("@pret", FbDbType.Double).Value = dr["pret"];
                    fbCommand.Parameters.Add("@p_discount", FbDbType.Double).Value = dr["p_discount"];
                    fbCommand.Parameters.Add("@id_leg", FbDbType.Integer).Value = dr["id_leg"];
                    fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = dr["id"];
                    try
                    {
                        Functions.OpenConnection(fbCommand);
                        fbCommand.ExecuteNonQuery();
                        Functions.CloseConnection(fbCommand);
                    }
                    catch(Exception ex)
                    {
                        await Extensions.ShowPopupAsyncEx(this, "A aparut o eroare la adaugarea discountului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "");
                        return;
                    }

                    // Only the first matching discount row is updated.
                    createNewDiscountRow = false;
                    break;
                }
            }
        }

        if(createNewDiscountRow)
        {
            // The new row gets its id from Global.GetNextID and belongs to the selected order.
            // Quantity -1 pairs with the negative valoare and total.
            DataRow dr = _dtArticoleMasa.NewRow();
            dr["id"] = Global.GetNextID("id", "comenzi_detalii", "");
            dr["id_comanda"] = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]);
            dr["tip_descarcare"] = "";
            dr["cod_gestiune"] = string.Empty;
            dr["denumire_gestiune"] = string.Empty;
            dr["cod_articol"] = string.Empty;
            dr["denumire_articol"] = "DISCOUNT";
            dr["denumire_tip"] = "Nedefinit";
            dr["um"] = string.Empty;
            dr["tva"] = 0;
            dr["cantitate"] = -1m;

            if(!discountArticol)
            {
                // An order-level row is named "DISCOUNT TOTAL", which is what the search loop
                // above matches on next time.
                dr["denumire_articol"] = "DISCOUNT TOTAL";
                dr["id_leg"] = "-1";
                if (discountValoric)
                {
                    dr["p_discount"] = DBNull.Value;
                }
                else
                {
                    dr["p_discount"] = ProcentDiscountTotal;
                }
            }
            else
            {
                DataRow drParent = (selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                string denumireArticol = drParent["denumire_articol"].ToString();
                // Split() with no arguments splits on whitespace, and only the first word is kept.
                // The regex then strips everything but letters, digits and spaces. Example:
                // "Pizza-Mare Quattro" gives "Pizza-Mare", then "PizzaMare", so the name becomes
                // "DISCOUNT PizzaMare".
                string[] denumireArticolSplit = denumireArticol.Split();
                string str = denumireArticolSplit[0];
                string denumireArticolFiltered = Regex.Replace(str, "[^0-9a-zA-Z\\ ]+", "");
                dr["denumire_articol"] = "DISCOUNT " + denumireArticolFiltered;
                // id_leg links the discount to the parent item, which is how the search loop finds
                // it later.
                dr["id_leg"] = Convert.ToInt32(drParent["id"]);
                if(!discountValoric)
                {
                    dr["p_discount"] = valoareDiscountParsed;
                }
                else
                {
                    // A fixed amount is converted to a percentage of the parent total, the same
                    // way as in the update path.
                    dr["p_discount"] = (valoareDiscountParsed * 100 / Convert.ToDouble(drParent["total"]));
                }
            }
            // Sign convention: pret and pret_tva are positive and valoare and total negative, so
            // adding up the rows lowers the order.
            dr["pret"] = valoareDiscount;
            dr["pret_tva"] = valoareDiscount;
            dr["valoare"] = -valoareDiscount;
            dr["valoare_tva"] = 0;
            dr["total"] = -valoareDiscount;
            dr["cont_ven"] = "667";
            dr["cont_che"] = string.Empty;
            dr["data_adaugare"] = DateTime.Now;
            dr["comandat"] = 1;
            dr["data_comanda"] = DateTime.Now;
            dr["servit"] = 1;
            dr["data_servire"] = DateTime.Now;
            dr["anulat"] = 0;
            dr["specificatii"] = string.Empty;
            dr["n_tiparit"] = 0;
            dr["id_meniu"] = -1;
            dr["id_grup_meniu"] = -1;
            dr["nr_meniuri"] = 0;
            dr["categorie"] = string.Empty;

            FbCommand fbCommand = Global.GetCommand();
            fbCommand.CommandText = "INSERT into comenzi_detalii (id, id_comanda, tip_descarcare, cod_gestiune, denumire_gestiune, cod_articol, denumire_articol, denumire_tip, um, tva, cantitate,  pret, pret_tva, valoare, valoare_tva, total, cont_ven, cont_che, data_adaugare, comandat, data_comanda, servit, data_servire, anulat, specificatii, n_tiparit, id_meniu, id_grup_meniu, nr_meniuri, categorie,id_leg, p_discount) values (@id, @id_comanda, @tip_descarcare, @cod_gestiune, @denumire_gestiune, @cod_articol, @denumire_articol, @denumire_tip, @um, @tva, @cantitate, @pret, @pret_tva, @valoare, @valoare_tva, @total, @cont_ven, @cont_che, @data_adaugare, @comandat, @data_comanda, @servit, @data_servire, @anulat, @specificatii, @n_tiparit, @id_meniu, @id_grup_meniu, @nr_meniuri, @categorie, @id_leg, @p_discount)";
            fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = dr["id"];
            fbCommand.Parameters.Add("@id_comanda", FbDbType.Integer).Value = dr["id_comanda"];
            fbCommand.Parameters.Add("@tip_descarcare", FbDbType.VarChar).Value = dr["tip_descarcare"];
            fbCommand.Parameters.Add("@nr_descarcare", FbDbType.VarChar).Value = dr["nr_descarcare"];
            fbCommand.Parameters.Add("@cod_gestiune", FbDbType.VarChar).Value = dr["cod_gestiune"];
            fbCommand.Parameters.Add("@denumire_gestiune", FbDbType.VarChar).Value = dr["denumire_gestiune"];
            fbCommand.Parameters.Add("@cod_articol", FbDbType.VarChar).Value = dr["cod_articol"];
            fbCommand.Parameters.Add("@denumire_articol", FbDbType.VarChar).Value = dr["denumire_articol"];
            fbCommand.Parameters.Add("@denumire_tip", FbDbType.VarChar).Value = dr["denumire_tip"];
            fbCommand.Parameters.Add("@um", FbDbType.VarChar).Value = dr["um"];
            fbCommand.Parameters.Add("@tva", FbDbType.Integer).Value = dr["tva"];
            fbCommand.Parameters.Add("@cantitate", FbDbType.Double).Value = dr["cantitate"];
            fbCommand.Parameters.Add("@pret", FbDbType.Double).Value = dr["pret"];
            fbCommand.Parameters.Add("@pret_tva", FbDbType.Double).Value = dr["pret_tva"];
            fbCommand.Parameters.Add("@valoare", FbDbType.Double).Value = dr["valoare"];
            fbCommand.Parameters.Add("@valoare_tva", FbDbType.Double).Value = dr["valoare_tva"];
            fbCommand.Parameters.Add("@total", FbDbType.Double).Value = dr["total"];
            fbCommand.Parameters.Add("@cont_ven", FbDbType.VarChar).Value = dr["cont_ven"];
            fbCommand.Parameters.Add("@cont_che", FbDbType.VarChar).Value = dr["cont_che"];
            fbCommand.Parameters.Add("@data_adaugare", FbDbType.TimeStamp).Value = dr["data_adaugare"];
            fbCommand.Parameters.Add("@comandat", FbDbType.SmallInt).Value = dr["comandat"];
            fbCommand.Parameters.Add("@data_comanda", FbDbType.TimeStamp).Value = dr["data_comanda"];
            fbCommand.Parameters.Add("@servit", FbDbType.SmallInt).Value = dr["servit"];
            fbCommand.Parameters.Add("@data_servire", FbDbType.TimeStamp).Value = dr["data_servire"];
            fbCommand.Parameters.Add("@anulat", FbDbType.SmallInt).Value = dr["anulat"];
            fbCommand.Parameters.Add("@specificatii", FbDbType.VarChar).Value = dr["specificatii"];
            fbCommand.Parameters.Add("@n_tiparit", FbDbType.SmallInt).Value = dr["n_tiparit"];
            fbCommand.Parameters.Add("@id_meniu", FbDbType.Integer).Value = dr["id_meniu"];
            fbCommand.Parameters.Add("@id_grup_meniu", FbDbType.SmallInt).Value = dr["id_grup_meniu"];
            fbCommand.Parameters.Add("@nr_meniuri", FbDbType.SmallInt).Value = dr["nr_meniuri"];
            fbCommand.Parameters.Add("@categorie", FbDbType.VarChar).Value = dr["categorie"];
            fbCommand.Parameters.Add("@p_discount", FbDbType.Double).Value = dr["p_discount"];
            fbCommand.Parameters.Add("@id_leg", FbDbType.Integer).Value = dr["id_leg"];

            ResetTimer_UpdateComanda();

            try
            {
                // The insert runs on a worker thread so the UI stays responsive. The grid and the
                // local row are added only after it succeeds.
                await Task.Run(() =>
                {
                    Functions.OpenConnection(fbCommand);
                    fbCommand.ExecuteNonQuery();
                    Functions.CloseConnection(fbCommand);
                });

                // The grid and the local row are created only after the insert succeeds, so a
                // failed insert leaves the list and _dtArticoleMasa unchanged.
                Grid gridArticol = GetGridArticolComanda(dr, -1, "ArticoleComanda");
                if (discountArticol)
                {
                    // An item discount goes right after its parent: for a parent at position 3 it
                    // is inserted at child index 4.
                    int index = (int)(selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.ListPositionProperty) + 1;
                    gridArticol.SetValue(AttachedProperties.ListPositionProperty, index);
                    stacklayoutArticoleComanda.Children.Insert(index, gridArticol);

                    // Every later grid then gets its child index as its position, for example 5, 6
                    // and so on.
                    for (int i = index + 1; i < stacklayoutArticoleComanda.Children.Count; i++)
                    {
                        Grid gridArticolList = (Grid)stacklayoutArticoleComanda.Children[i];
                        if (gridArticolList != null)
                        {
                            gridArticolList.SetValue(AttachedProperties.ListPositionProperty, i);
                        }
                    }
                }
                else
                    {
                    // An order-level discount is appended at the end, with position set to the
                    // child count plus one.
                    gridArticol.SetValue(AttachedProperties.ListPositionProperty, stacklayoutArticoleComanda.Children.Count + 1);
                    stacklayoutArticoleComanda.Add(gridArticol);
                }

                // The new row joins _dtArticoleMasa last, after its grid is in the list.
                _dtArticoleMasa.Rows.Add(dr);
            }
            catch(Exception ex)
            {
                await Extensions.ShowPopupAsyncEx(this, "A aparut o eroare la aplicarea discount-ului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "");
                return;
            }
        }

        // Runs only after the update or insert path succeeded. It is called with the selected
        // order index, then the popup is closed, its reference cleared and the main UI re-enabled.
        ActualizeazaValoareComanda(IndexComandaSelectata);

        _customPopupDiscount.Close();
        _customPopupDiscount = null;
        EnableOrDisableMainUI(true);
    }

    /// <summary>
    /// Cancelling only drops the popup reference and re-enables the main UI. Nothing in the data or
    /// the database changes.
    /// </summary>
    private void buttonDiscountRenunta_Clicked(object sender, EventArgs e)
    {
        _customPopupDiscount = null;
        EnableOrDisableMainUI(true);
    }

    /// <summary>
    /// Cancels the selected item if the user has AnuleazaArticol or admin rights. The item's
    /// current state is re-read from comenzi_detalii rather than trusting the cached row.
    /// Cancellation goes ahead only if neither data_preparat nor data_inlucru is set.
    /// </summary>
    private async void buttonEditAnulare_Clicked(object sender, EventArgs e)
    {
        if(User.AnuleazaArticol || User.IsAdmin)
        {
            Grid gridParent = (Grid)selectedArticoleComanda.Parent;
            DataRow drSelectat = gridParent.GetValue(AttachedProperties.DataRowProperty) as DataRow;
            DataTable dtArticolActualizat = new();
            FbCommand fbCommand = Global.GetCommand();
            try
            {
                // The SELECT runs on a worker thread. The fetched row is used only to check
                // preparation state.
                await Task.Run(() =>
                {
                    fbCommand.CommandText = "SELECT * from comenzi_detalii where id = @id";
                    fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(drSelectat["id"]);
                    FbDataAdapter fbDataAdapter = new(fbCommand);
                    fbDataAdapter.Fill(dtArticolActualizat);
                    Functions.CloseConnection(fbCommand);
                });
            }
            catch(Exception ex)
            {
                await Extensions.ShowPopupAsyncEx(this, "A aparut o eroare la anularea articolului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "");
                return;
            }

            if (dtArticolActualizat.Rows.Count > 0)
            {
                // Both timestamps empty means work on the item has not started, so it can still be
                // cancelled.
                if (dtArticolActualizat.Rows[0]["data_preparat"] == DBNull.Value && dtArticolActualizat.Rows[0]["data_inlucru"] == DBNull.Value)
                {
                    // An item already marked anulat is left as is, with no message.
                    if (!Global.ParseBoolObject(drSelectat["anulat"]))
                    {
                        try
                        {
                            // The command still carries the @id parameter from the SELECT, so this
                            // UPDATE targets the same item.
                            fbCommand.CommandText = "UPDATE comenzi_detalii set anulat = 1, data_anulare = @data_anulare where id = @id";
                            fbCommand.Parameters.Add("@data_anulare", FbDbType.TimeStamp).Value = System.DateTime.Now;
                            Functions.OpenConnection(fbCommand);
                            fbCommand.ExecuteNonQuery();
                            Functions.CloseConnection(fbCommand);
                            // The cached row is updated to match the database, so later checks of
                            // anulat, such as the discount search, see the change.
                            drSelectat["anulat"] = 1;
                            drSelectat["data_anulare"] = DateTime.Now;

                            // A semi-transparent red bar across three columns, inset 4
                            // horizontally and 28 vertically, marks the item as cancelled. Its
                            // labels are dimmed and its button greyed.
                            BoxView boxView = new()
                            {
                                Color = Colors.Red,
                                Opacity = 0.8,
                                Margin = new Thickness(4, 28),
                            };
                            gridParent.Add(boxView);
                            gridParent.SetColumnSpan(boxView, 3);

                            ((Label)gridParent.Children[1]).Opacity = 0.4;
                            ((Label)gridParent.Children[2]).Opacity = 0.4;
                            ((Label)gridParent.Children[3]).Opacity = 0.4;
                            ((Button)gridParent.Children[0]).Background = Colors.LightGray;
                            // The state becomes "Anulat", so the discount search loop, which acts
                            // only on "Discount", no longer treats this grid as a discount.
                            gridParent.SetValue(AttachedProperties.StateProperty, "Anulat");

                            ActualizeazaValoareComanda(IndexComandaSelectata);

                            // The edit bar is removed before renumbering, so positions run 1, 2, 3
                            // over item grids only.
                            stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                            gridBaraEditare = null;

                            for (int i = 0; i < stacklayoutArticoleComanda.Children.Count; i++)
                            {
                                Grid gridArticol = (Grid)stacklayoutArticoleComanda.Children[i];
                                if (gridArticol != null)
                                {
                                    gridArticol.SetValue(AttachedProperties.ListPositionProperty, i + 1);
                                }
                            }

                            // comandaServita is cleared when VerificaStatusComanda("Servit")
                            // returns false after the cancellation.
                            if (!VerificaStatusComanda("Servit"))
                            {
                                comandaServita = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            await Extensions.ShowPopupAsyncEx(this, "A aparut o eroare la anularea articolului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "");
                            return;
                        }

                    }
                }
                else if (dtArticolActualizat.Rows[0]["data_preparat"] != DBNull.Value && dtArticolActualizat.Rows[0]["data_inlucru"] != DBNull.Value)
                {
                    // Every case where a timestamp is set shows the same message.
                    await Extensions.ShowPopupAsyncEx(this, "Articolul nu mai poate fi anulat!", EDialogButtons.Accept, "Articol preparat!");
                }
                else if (dtArticolActualizat.Rows[0]["data_preparat"] != DBNull.Value)
                {
                    await Extensions.ShowPopupAsyncEx(this, "Articolul nu mai poate fi anulat!", EDialogButtons.Accept, "Articol preparat!");
                }
                else
                {
                    await Extensions.ShowPopupAsyncEx(this, "Articolul nu mai poate fi anulat!", EDialogButtons.Accept, "Articol preparat!");
                }
            }
        }
        else
        {
            // Without the right, mesajLipsaDrept is shown and nothing changes.
            await Extensions.ShowPopupAsyncEx(this, mesajLipsaDrept, EDialogButtons.Accept, "Alerta!");
        }
    }

    /// <summary>
    /// Opens the product transfer panel when the order has items. An empty list shows a message and
    /// re-enables the main UI. Otherwise the main UI is hidden, gridTransferaProduse is shown, the
    /// special-operations popup is closed and cleared, and OperatiiSpeciale_TransferaProduse is
    /// awaited.
    /// </summary>
    private async void buttonTransferaProduse_Clicked(object sender, EventArgs e)
    {
        if(!Global.IsConnectionAvailable())
        {
            return;
        }

        if (stacklayoutArticoleComanda.Children.Count == 0)
        {
            await Extensions.ShowPopupAsyncEx(this, "Nu exista articole active pe masa curenta!", EDialogButtons.Accept, "");
            EnableOrDisableMainUI(true);
            return;
        }

        HideOrShowMainUI(false);

        gridTransferaProduse.IsVisible = true;
        _customPopupOperatiiSpeciale.Close();
        _customPopupOperatiiSpeciale = null;
        await OperatiiSpeciale_TransferaProduse();
    }
}
