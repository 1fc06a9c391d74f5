/*
 * Applies a discount to the selected order on the tablet page, either to one selected article or
 * to the whole order, as a fixed amount or as a percentage. The four type and mode buttons set the
 * discountArticol and discountValoric flags and the matching popup highlights. The accept handler
 * reads those flags and the entry text, then validates the input and computes the discount amount.
 * It then either rewrites the existing matching discount line, in the cached _dtArticoleMasa
 * table, its on-screen label and the comenzi_detalii table, or inserts a new discount line into
 * all three. Finally it refreshes the order value and closes the popup.
 */
using System.Data;
using FirebirdSql.Data.FirebirdClient;

using RentaRia.Classes;
using RentaRia.Pages.CustomViews;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Maui.Layouts;
using System.Collections.Concurrent;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    /// <summary>
    /// Popup currently open for entering a discount; set to null after accepting or cancelling, so
    /// each use needs a freshly assigned instance.
    /// </summary>
    CustomPopupDiscount _customPopupDiscount;
    /// <summary>
    /// When not null, the order already has a total discount and the accept handler refuses to add
    /// another one.
    /// </summary>
    Grid gridDiscountTotal;
    /// <summary>
    /// True when the discount targets the currently selected article, false when it targets the
    /// whole order; set by the two type buttons.
    /// </summary>
    bool discountArticol;
    /// <summary>
    /// True when the entered number is an amount, false when it is a percentage; set by the two
    /// mode buttons.
    /// </summary>
    bool discountValoric;
    /// <summary>
    /// Percentage of the article discount, written to p_discount; for an amount discount it is
    /// derived from the amount and the article total.
    /// </summary>
    decimal ProcentDiscountArticol;
    /// <summary>
    /// Percentage of a percentage-based total discount, written to p_discount; an amount-based
    /// total discount stores DBNull there instead.
    /// </summary>
    decimal ProcentDiscountTotal;

    /// <summary>
    /// Validates the popup input for the chosen type and mode and computes discountValoare. It then
    /// updates the first matching live discount line or, when none exists, inserts a new one.
    /// Validation popups and database errors end the handler early, leaving the discount popup
    /// open.
    /// </summary>
    async void buttonDiscountAccepta_Clicked(object sender, EventArgs e)
    {
        // Without a connection the handler returns silently and nothing is changed.
        if (!Global.IsConnectionAvailable())
            return;

        // discountValoare is always the positive discount amount; it is stored negated in total
        // and valoare and positive in pret and pret_tva.
        double discountValoare = 0.00;
        double discountInput = 0.00;
        bool hasTotal = false;
        bool hasDiscountValoricTotal = false;
        bool hasDiscountProcentualTotal = false;
        bool HasDiscountArticol = false;
        // executaDiscount becomes true only once the input passes validation, and it gates the
        // insert of a new discount line.
        bool executaDiscount = false;
        if (discountArticol)
        {
            if (discountValoric)
            {
                // Commas are turned into dots before parsing with the invariant culture, so "12,5"
                // and "12.5" both parse as 12.5.
                if (!string.IsNullOrWhiteSpace(_customPopupDiscount.EntryDiscount.Text) && double.TryParse(_customPopupDiscount.EntryDiscount.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out discountInput))
                {
                    // The selected article's DataRow is read from the attached property of the
                    // Grid that contains selectedArticoleComanda, so that control must sit inside
                    // an article Grid.
                    DataRow drArticol = (selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow;

                    // An amount larger than the article's total is rejected against the article's
                    // own "total" column, not the order total.
                    if (discountInput > Convert.ToDouble(drArticol["total"]))
                    {
                        EDialogResult result = await this.ShowPopupAsyncEx(($"Valoarea discount-ului nu poate fi mai mare decat pretul articolului!"), EDialogButtons.Accept);
                        if (result == EDialogResult.DA)
                        {
                            _customPopupDiscount.EntryDiscount.Focus();
                            return;
                        }
                    }

                    if (discountInput <= 0)
                    {
                        EDialogResult result = await this.ShowPopupAsyncEx($"Valoarea discount-ului nu poate fi mai mica sau egala cu 0!", EDialogButtons.Accept);
                        if (result == EDialogResult.DA)
                        {
                            _customPopupDiscount.EntryDiscount.Focus();
                            return;
                        }
                    }
                    else
                    {
                        discountValoare = discountInput;
                        // The amount is turned into a percentage of the article total, for example
                        // 5 off an article totalling 20 gives 5 / 20 * 100 = 25.
                        ProcentDiscountArticol = Convert.ToDecimal(discountInput) / Convert.ToDecimal(drArticol["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) * 100;
                        executaDiscount = true;
                        HasDiscountArticol = true;
                    }
                }
                else
                {
                    // Empty or unparsable text ends the handler whichever button the user presses.
                    EDialogResult result = await this.ShowPopupAsyncEx("Valoarea introdusa este invalida!", EDialogButtons.Accept);
                    if (result == EDialogResult.DA)
                        _customPopupDiscount.EntryDiscount.Focus();
                    return;
                }
            }
            else
            {
                // A percentage is accepted only in the range greater than 0 and at most 100;
                // anything else, including empty text, shows the error and returns.
                if (!string.IsNullOrWhiteSpace(_customPopupDiscount.EntryDiscount.Text) && double.TryParse(_customPopupDiscount.EntryDiscount.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out discountInput) && discountInput > 0 && discountInput <= 100)
                {
                    DataRow drArticol = (selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                    ProcentDiscountArticol = Convert.ToDecimal(discountInput);
                    // The percentage is converted to an amount of the article total, for example
                    // 10 percent of 45 gives 4.5.
                    discountValoare = discountInput / 100 * Convert.ToDouble(drArticol["total"]);
                    executaDiscount = true;
                    HasDiscountArticol = true;
                }
                else
                {
                    await this.ShowPopupAsyncEx("Procentul introdus este invalid!", EDialogButtons.Accept, "Eroare");
                    return;
                }
            }
        }
        else
        {
            // Only one total discount is allowed per order, checked before any input is parsed.
            if (gridDiscountTotal != null)
            {
                await this.ShowPopupAsyncEx("Nu puteti adauga mai multe discount-uri totale pe comanda!", EDialogButtons.Accept, "Eroare");
                return;
            }

            if (discountValoric)
            {
                if (!string.IsNullOrWhiteSpace(_customPopupDiscount.EntryDiscount.Text) && double.TryParse(_customPopupDiscount.EntryDiscount.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out discountInput))
                {
                    // The amount is compared with the "total" of the order row at
                    // IndexComandaSelectata in the cached order table.
                    if (discountInput > Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]))
                    {
                        EDialogResult result = await this.ShowPopupAsyncEx(($"Valoarea discount-ului nu poate fi mai mare decat valoarea comenzii/mai mica sau egala cu 0!"), EDialogButtons.Accept);
                        if (result == EDialogResult.DA)
                        {
                            _customPopupDiscount.EntryDiscount.Focus();
                            return;
                        }
                    }

                    if (discountInput <= 0)
                    {
                        EDialogResult result = await this.ShowPopupAsyncEx($"Valoarea discount-ului nu poate fi mai mica sau egala cu 0!", EDialogButtons.Accept);
                        if (result == EDialogResult.DA)
                        {
                            _customPopupDiscount.EntryDiscount.Focus();
                            return;
                        }
                    }
                    else
                    {
                        // An amount-based total discount keeps no percentage;
                        // hasDiscountValoricTotal later makes p_discount DBNull.
                        discountValoare = discountInput;
                        executaDiscount = true;
                        hasTotal = true;
                        hasDiscountValoricTotal = true;
                    }
                }
                else
                {
                    EDialogResult result = await this.ShowPopupAsyncEx("Valoarea introdusa este invalida!", EDialogButtons.Accept, "Eroare");
                    if (result == EDialogResult.DA)
                    {
                        _customPopupDiscount.EntryDiscount.Focus();
                        return;
                    }
                }
            }
            else
            {
                // Same range rule as the article percentage: greater than 0 and at most 100.
                if (!string.IsNullOrWhiteSpace(_customPopupDiscount.EntryDiscount.Text) && double.TryParse(_customPopupDiscount.EntryDiscount.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out discountInput) && discountInput > 0 && discountInput <= 100)
                {
                    ProcentDiscountTotal = Convert.ToDecimal(discountInput);
                    // The amount is the percentage of the selected order's total, for example 20
                    // percent of 150 gives 30.
                    discountValoare = discountInput / 100 * Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]);
                    executaDiscount = true;
                    hasDiscountProcentualTotal = true;
                    hasTotal = true;
                }
                else
                {
                    EDialogResult result = await this.ShowPopupAsyncEx("Procentul introdus este invalid!", EDialogButtons.Accept, "Eroare");
                    if (result == EDialogResult.DA)
                    {
                        _customPopupDiscount.EntryDiscount.Focus();
                        return;
                    }
                }
            }
        }
        // discountNou stays true when no existing discount line matched. In that case a new discount line is
        // inserted below instead of updating one.
        bool discountNou = true;
        // Scans the article grids for an existing discount line to overwrite; every child is cast
        // to Grid, so the stack layout is expected to hold only Grids.
        for (int i = 0; i < stacklayoutArticoleComanda.Children.Count; i++)
        {
            Grid currentGrid = (Grid)stacklayoutArticoleComanda.Children[i];
            // gridBaraEditare is the editing bar inserted among the article rows and carries no
            // article DataRow, so it is skipped.
            if (currentGrid != gridBaraEditare)
            {
                DataRow drArticol = currentGrid.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                string stateProperty = currentGrid.GetValue(AttachedProperties.StateProperty) as string;
                // Only grids marked with the "Discount" state whose row is not cancelled (anulat
                // other than "1") are candidates.
                if (!Functions.IsNullOrEmpty(stateProperty) && stateProperty == "Discount" && drArticol["anulat"].ToString() != "1")
                {
                    if (discountArticol)
                    {
                        {
                            // For an article discount, a discount line matches only if its id_leg
                            // equals the selected article's id, so each article has at most one
                            // live discount line updated here.
                            DataRow gridArticolDataRow = (selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow;

                            if (gridArticolDataRow["id"].ToString().Trim() != drArticol["id_leg"].ToString().Trim())
                                continue;
                        }
                    }
                    else
                    {
                        // For a total discount, the line is recognised by its fixed name "DISCOUNT
                        // TOTAL", the same name used when such a line is inserted below.
                        if (drArticol["denumire_articol"].ToString().Trim() != "DISCOUNT TOTAL")
                            continue;
                    }
                    // The fourth child of the discount grid is the label showing the amount, and
                    // it is updated to two decimals.
                    Label labelValoareDiscount = (Label)((Grid)currentGrid).Children[3];
                    labelValoareDiscount.Text = discountValoare.ToString("0.00");
                    // The cached row is looked up again by id through a DataTable filter
                    // expression, so the changes land in _dtArticoleMasa itself.
                    DataRow drDiscount = _dtArticoleMasa.Select("id = " + drArticol["id"].ToString().Trim()).FirstOrDefault();
                    drDiscount["total"] = -discountValoare;
                    drDiscount["pret"] = discountValoare;
                    drDiscount["pret_tva"] = discountValoare;
                    drDiscount["valoare"] = -discountValoare;


                    if (hasTotal)
                    {
                        // id_leg -1 marks a discount that is not linked to any article.
                        drDiscount["id_leg"] = "-1";
                        if (hasDiscountValoricTotal)
                            drDiscount["p_discount"] = DBNull.Value;
                        else
                            drDiscount["p_discount"] = ProcentDiscountTotal;
                    }
                    else
                    {
                        drDiscount["p_discount"] = ProcentDiscountArticol;
                    }

                    // AcceptChanges marks the edited cached rows as unchanged; the database is
                    // written separately by the UPDATE below.
                    _dtArticoleMasa.AcceptChanges();

                    // The UPDATE writes back the same columns just changed in the cached row,
                    // matched by the line's id.
                    FbCommand command = Global.GetCommand();
                    command.CommandText = "UPDATE comenzi_detalii set valoare = @valoare, pret = @pret, pret_tva = @pret_tva, total = @total, p_discount = @p_discount, id_leg = @id_leg where id = @id";
                    command.Parameters.Add("@valoare", FbDbType.Numeric).Value = drDiscount["valoare"];
                    command.Parameters.Add("@total", FbDbType.Numeric).Value = drDiscount["total"];
                    command.Parameters.Add("@pret_tva", FbDbType.Numeric).Value = drDiscount["pret_tva"];
                    command.Parameters.Add("@pret", FbDbType.Numeric).Value = drDiscount["pret"];
                    command.Parameters.Add("@p_discount", FbDbType.Numeric).Value = drDiscount["p_discount"];
                    command.Parameters.Add("@id_leg", FbDbType.Integer).Value = drDiscount["id_leg"];
                    command.Parameters.Add("@id", FbDbType.Integer).Value = drDiscount["id"];
                    try
                    {
                        Functions.OpenConnection(command);
                        command.ExecuteNonQuery();
                        Functions.CloseConnection(command);
                    }
                    catch (Exception ex)
                    {
                        // On failure the handler returns after the message, so the popup stays
                        // open and the order value is not refreshed.
                        await this.ShowPopupAsyncEx("A aparut o eroare la adaugarea discountului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
                        return;
                    }

                    // Only the first matching discount line is updated, and marking it found skips
                    // the insert path.
                    discountNou = false;
                    break;
                }
            }
        }

        if (discountNou)
        {
            // A new line is created only when validation succeeded; otherwise the handler falls
            // through to refresh and close.
            if (executaDiscount)
            {
                DataRow dr = _dtArticoleMasa.NewRow();
                // The new id comes from Global.GetNextID for comenzi_detalii before the row is
                // inserted.
                dr["id"] = Global.GetNextID("id", "comenzi_detalii");
                dr["id_comanda"] = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]);
                dr["tip_descarcare"] = "";
                dr["cod_gestiune"] = string.Empty;
                dr["denumire_gestiune"] = string.Empty;
                dr["cod_articol"] = string.Empty;
                if (hasTotal)
                {
                    dr["denumire_articol"] = "DISCOUNT TOTAL";
                    // Total discount lines use the fixed name and id_leg -1 that the update loop
                    // above relies on to find them again.
                    dr["id_leg"] = "-1";
                    if (hasDiscountValoricTotal)
                        dr["p_discount"] = DBNull.Value;
                    else
                        dr["p_discount"] = ProcentDiscountTotal;
                }
                else
                {
                    DataRow drArticol = selectedArticoleComanda.Parent.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                    string denumireArticol = drArticol["denumire_articol"].ToString();
                    // String.Split with an empty separator array splits on whitespace, so
                    // result[0] is the first word of the article name.
                    string[] stringSeparators = new string[] { };
                    string[] result;
                    result = denumireArticol.Split(stringSeparators, StringSplitOptions.None);
                    // Characters other than letters, digits and spaces are removed, for example a
                    // first word "Pizza-Margherita" becomes "PizzaMargherita" and the line is
                    // named "DISCOUNT PizzaMargherita".
                    string trimmedString = Regex.Replace(result[0], "[^0-9a-zA-Z\\ ]+", "");
                    dr["denumire_articol"] = "DISCOUNT " + trimmedString;
                    // id_leg links the discount line to the article's id, which the update loop
                    // uses to find this line next time.
                    dr["id_leg"] = Convert.ToInt32(drArticol["id"]);
                    dr["p_discount"] = ProcentDiscountArticol;
                }
                dr["denumire_tip"] = "Nedefinit";
                dr["um"] = string.Empty;
                dr["tva"] = 0;
                // Quantity -1 with a positive pret makes total equal to minus the price, for
                // example pret 4.5 gives total -4.5.
                dr["cantitate"] = -1m;
                dr["pret"] = discountValoare;
                dr["pret_tva"] = discountValoare;
                dr["valoare"] = -discountValoare;
                dr["valoare_tva"] = 0;
                dr["total"] = -discountValoare;
                dr["cont_ven"] = "667";
                dr["cont_che"] = string.Empty;
                dr["data_adaugare"] = DateTime.Now;
                // The line is marked as ordered and served at creation, with the same current time
                // for adding, ordering and serving.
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

                FbCommand updateCommand = Global.GetCommand();
                // The parameters are filled from the new DataRow column by column, so the row and
                // the database line hold the same values.
                updateCommand.CommandText = "INSERT into comenzi_detalii (id, id_comanda, tip_descarcare, cod_gestiune, denumire_gestiune, cod_articol, denumire_articol, denumire_tip, um, tva, cantitate,  pret, pret_tva, valoare, valoare_tva, total, cont_ven, cont_che, data_adaugare, comandat, data_comanda, servit, data_servire, anulat, specificatii, n_tiparit, id_meniu, id_grup_meniu, nr_meniuri, categorie,id_leg, p_discount) values (@id, @id_comanda, @tip_descarcare, @cod_gestiune, @denumire_gestiune, @cod_articol, @denumire_articol, @denumire_tip, @um, @tva, @cantitate, @pret, @pret_tva, @valoare, @valoare_tva, @total, @cont_ven, @cont_che, @data_adaugare, @comandat, @data_comanda, @servit, @data_servire, @anulat, @specificatii, @n_tiparit, @id_meniu, @id_grup_meniu, @nr_meniuri, @categorie, @id_leg, @p_discount)";
                updateCommand.Parameters.Add("@id", FbDbType.Integer).Value = dr["id"];
                updateCommand.Parameters.Add("@id_comanda", FbDbType.Integer).Value = dr["id_comanda"];
                updateCommand.Parameters.Add("@tip_descarcare", FbDbType.VarChar).Value = dr["tip_descarcare"];
                updateCommand.Parameters.Add("@nr_descarcare", FbDbType.VarChar).Value = dr["nr_descarcare"];
                updateCommand.Parameters.Add("@cod_gestiune", FbDbType.VarChar).Value = dr["cod_gestiune"];
                updateCommand.Parameters.Add("@denumire_gestiune", FbDbType.VarChar).Value = dr["denumire_gestiune"];
                updateCommand.Parameters.Add("@cod_articol", FbDbType.VarChar).Value = dr["cod_articol"];
                updateCommand.Parameters.Add("@denumire_articol", FbDbType.VarChar).Value = dr["denumire_articol"];
                updateCommand.Parameters.Add("@denumire_tip", FbDbType.VarChar).Value = dr["denumire_tip"];
                updateCommand.Parameters.Add("@um", FbDbType.VarChar).Value = dr["um"];
                updateCommand.Parameters.Add("@tva", FbDbType.Integer).Value = dr["tva"];
                updateCommand.Parameters.Add("@cantitate", FbDbType.Numeric).Value = dr["cantitate"];
                updateCommand.Parameters.Add("@pret", FbDbType.Numeric).Value = dr["pret"];
                updateCommand.Parameters.Add("@pret_tva", FbDbType.Numeric).Value = dr["pret_tva"];
                updateCommand.Parameters.Add("@valoare", FbDbType.Numeric).Value = dr["valoare"];
                updateCommand.Parameters.Add("@valoare_tva", FbDbType.Numeric).Value = dr["valoare_tva"];
                updateCommand.Parameters.Add("@total", FbDbType.Numeric).Value = dr["total"];
                updateCommand.Parameters.Add("@cont_ven", FbDbType.VarChar).Value = dr["cont_ven"];
                updateCommand.Parameters.Add("@cont_che", FbDbType.VarChar).Value = dr["cont_che"];
                updateCommand.Parameters.Add("@data_adaugare", FbDbType.TimeStamp).Value = dr["data_adaugare"];
                updateCommand.Parameters.Add("@comandat", FbDbType.SmallInt).Value = dr["comandat"];
                updateCommand.Parameters.Add("@data_comanda", FbDbType.TimeStamp).Value = dr["data_comanda"];
                updateCommand.Parameters.Add("@servit", FbDbType.SmallInt).Value = dr["servit"];
                updateCommand.Parameters.Add("@data_servire", FbDbType.TimeStamp).Value = dr["data_servire"];
                updateCommand.Parameters.Add("@anulat", FbDbType.SmallInt).Value = dr["anulat"];
                updateCommand.Parameters.Add("@specificatii", FbDbType.VarChar).Value = dr["specificatii"];
                updateCommand.Parameters.Add("@n_tiparit", FbDbType.SmallInt).Value = dr["n_tiparit"];
                updateCommand.Parameters.Add("@id_meniu", FbDbType.Integer).Value = dr["id_meniu"];
                updateCommand.Parameters.Add("@id_grup_meniu", FbDbType.SmallInt).Value = dr["id_grup_meniu"];
                updateCommand.Parameters.Add("@nr_meniuri", FbDbType.SmallInt).Value = dr["nr_meniuri"];
                updateCommand.Parameters.Add("@categorie", FbDbType.VarChar).Value = dr["categorie"];
                updateCommand.Parameters.Add("@p_discount", FbDbType.Numeric).Value = dr["p_discount"];
                updateCommand.Parameters.Add("@id_leg", FbDbType.Integer).Value = dr["id_leg"];
                // ResetTimer_UpdateComanda is called before the insert is started.
                ResetTimer_UpdateComanda();
                try
                {
                    // The INSERT runs on a worker thread; the UI and the cached table show the new
                    // line only after it succeeds.
                    await Task.Run(() =>
                    {
                        Functions.OpenConnection(updateCommand);
                        updateCommand.ExecuteNonQuery();
                        Functions.CloseConnection(updateCommand);
                    });

                    // The visual grid is built from the same DataRow, and the row is added to
                    // _dtArticoleMasa only after the insert succeeded.
                    Grid gridDiscount = GetGridArticolComanda(dr, -1, "ArticoleComanda");
                    if (HasDiscountArticol)
                    {
                        // An article discount is placed directly below the selected article, for
                        // example an article at position 2 gets its discount at position 3.
                        int gridPosition = (int)(selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.ListPositionProperty) + 1;
                        gridDiscount.SetValue(AttachedProperties.ListPositionProperty, gridPosition);
                        stacklayoutArticoleComanda.Children.Insert(gridPosition, gridDiscount);
                        _dtArticoleMasa.Rows.Add(dr);
                        // Every grid after the inserted one gets its current index as ListPosition
                        // again, so positions keep matching the order of the layout children.
                        for (int i = gridPosition + 1; i < stacklayoutArticoleComanda.Children.Count; i++)
                        {
                            Grid grid = (Grid)stacklayoutArticoleComanda.Children[i];
                            if (grid != null)
                            {
                                grid.SetValue(AttachedProperties.ListPositionProperty, i);
                            }
                        }
                        // After an article discount the editing bar is removed, the selection
                        // colour goes back to LightGray and the seventh child of the article grid
                        // is hidden.
                        if (gridBaraEditare != null)
                        {
                            stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                            selectedArticoleComanda.BackgroundColor = Colors.LightGray;
                            Grid parent = (Grid)selectedArticoleComanda.Parent;
                            View stergeButton = (View)parent.Children[6];
                            stergeButton.IsVisible = false;
                        }
                    }
                    // Total discount lines are appended at the end of the article list and added
                    // to the cached table.
                    if (HasDiscountTotal || hasDiscountProcentualTotal || hasDiscountValoricTotal)
                    {
                        gridDiscount.SetValue(AttachedProperties.ListPositionProperty, stacklayoutArticoleComanda.Children.Count + 1);
                        stacklayoutArticoleComanda.Children.Insert(stacklayoutArticoleComanda.Children.Count, gridDiscount);
                        _dtArticoleMasa.Rows.Add(dr);
                    }

                    // The new discount grid is kept in gridDiscountClient for both article and
                    // total discounts.
                    gridDiscountClient = gridDiscount;
                }
                catch (Exception ex)
                {
                    await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea discount-ului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                    return;
                }
            }
        }
        // Reached after an update, after a successful insert, or when nothing was applied; it
        // refreshes the selected order's value and then closes the popup.
        ActualizeazaValoareComanda(IndexComandaSelectata);
        _customPopupDiscount.Close();
        // The popup reference is cleared, so a later discount needs a new popup instance.
        _customPopupDiscount = null;
        // Hides the background shade that is shown behind the popup.
        boxviewFadeBackground.IsVisible = false;
    }

    /// <summary>
    /// Cancelling clears the entered text and drops the popup reference without changing any
    /// discount data.
    /// </summary>
    void buttonDiscountRenunta_Clicked(object sender, EventArgs e)
    {
        _customPopupDiscount.EntryDiscount.Text = string.Empty;
        _customPopupDiscount = null;
    }

    /// <summary>
    /// Selects an article discount and moves the highlight in the popup; the input keeps focus for
    /// typing.
    /// </summary>
    void buttonDiscountTipArticol_Clicked(object sender, EventArgs e)
    {
        discountArticol = true;
        _customPopupDiscount.BoxviewDiscountArticol.IsVisible = true;
        _customPopupDiscount.BoxviewDiscountTotal.IsVisible = false;
        _customPopupDiscount.EntryDiscount.Focus();
    }

    /// <summary>
    /// Selects a whole-order discount; the accept handler then checks gridDiscountTotal before
    /// anything else.
    /// </summary>
    void buttonDiscountTipTotal_Clicked(object sender, EventArgs e)
    {
        discountArticol = false;
        _customPopupDiscount.BoxviewDiscountTotal.IsVisible = true;
        _customPopupDiscount.BoxviewDiscountArticol.IsVisible = false;
        _customPopupDiscount.EntryDiscount.Focus();
    }

    /// <summary>
    /// Treats the entered number as an amount, validated against the article or order total.
    /// </summary>
    void buttonDiscountModValoric_Clicked(object sender, EventArgs e)
    {
        discountValoric = true;
        _customPopupDiscount.BoxviewDiscountValoric.IsVisible = true;
        _customPopupDiscount.BoxviewDiscountProcentual.IsVisible = false;
        _customPopupDiscount.EntryDiscount.Focus();
    }

    /// <summary>
    /// Treats the entered number as a percentage, accepted only above 0 and up to 100.
    /// </summary>
    void buttonDiscountModProcentual_Clicked(object sender, EventArgs e)
    {
        discountValoric = false;
        _customPopupDiscount.BoxviewDiscountValoric.IsVisible = false;
        _customPopupDiscount.BoxviewDiscountProcentual.IsVisible = true;
        _customPopupDiscount.EntryDiscount.Focus();
    }
}
