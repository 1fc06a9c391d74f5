/*
 * Handles the editing actions on the selected line of an order: raising or lowering its quantity,
 * choosing specifications from a popup, and deleting it. Every handler starts from
 * selectedArticoleComanda, whose parent Grid carries the order-line DataRow and, as its secondary
 * row, the item's catalog row with stock and group data. Quantity and specification changes are
 * written back through ActualizeazaButonArticolComanda, and stock is adjusted through
 * ActualizeazaStoc by the same amount. Deletion removes the line and its linked lines from the
 * database, from _dtArticoleMasa and from stacklayoutArticoleComanda, then renumbers the remaining
 * grids.
 */
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;
using System;
using System.Data;
using System.Linq;

namespace RentaRia.Pages
{
    public partial class Page_Comanda : ContentPage
    {
        /// <summary>
        /// Popup for the line being edited; created anew by buttonEditSpecificatii_Clicked and set
        /// back to null by the accept and cancel handlers.
        /// </summary>
        CustomPopupSpecificatii _customPopupSpecificatii;
        Popup _customPopup;

        #region Private Methods

        private async void buttonEditAdauga_Clicked(object sender, EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;
            var drArticol = (selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.SecondaryDataRowProperty) as DataRow;
            // An increase follows the tile's stock rule: a stock of zero or less is refused only
            // for a stock-tracked item, and only when negative stock is not allowed.
            if (System.Convert.ToDecimal(drArticol["stoc"]) <= decimal.Zero && !Global.ParseBoolObject(drArticol["nestocat"]) && !Global.AllowNegativeStock)
            {
                await this.ShowPopupAsyncEx("Stoc negativ!" + Environment.NewLine + "Stocul actual al articolului este " + System.Convert.ToDecimal(drArticol["stoc"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString() + " buc!",
                   EDialogButtons.Accept, "Eroare");
                return;
            }
            // The same parent Grid gives the order-line row, while drArticol above is the catalog
            // row used for the stock check.
            var gridArticol = (selectedArticoleComanda.Parent as Grid);
            var drSelectat = gridArticol.GetValue(AttachedProperties.DataRowProperty) as DataRow;
            // The item list is disabled while the change is saved and re-enabled in finally,
            // whatever the outcome.
            gridArticole.IsEnabled = false;
            // Values are read as text with commas turned into dots and parsed with the invariant
            // culture, so "2,5" and "2.5" both give 2.5; for example 2 becomes 3, and with
            // pret_tva 4.50 the total becomes 13.50.
            drSelectat["cantitate"] = (System.Convert.ToDecimal(drSelectat["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) + 1);
            drSelectat["total"] = (System.Convert.ToDecimal(drSelectat["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) * System.Convert.ToDecimal(drSelectat["pret_tva"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture));
            try
            {
                // The last argument is true only when no edit bar is shown.
                await ActualizeazaButonArticolComanda(drSelectat, stacklayoutArticoleComanda, true, false, gridBaraEditare == null);
                // Stock moves by one unit in step with the one-unit increase.
                await ActualizeazaStoc(drArticol, 1);
                ActualizeazaDiscountClient();
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la marirea cantitatii articolului!"
                    + Environment.NewLine + Global.GetFullErrorMessage(ex));
                return;
            }
            finally
            {
                (gridBaraEditare.Children[0] as Button).IsEnabled = true;
                gridArticole.IsEnabled = true;
            }
        }

        private async void buttonEditScade_Clicked(object sender, EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;
            var gridArticol = (selectedArticoleComanda.Parent as Grid);
            var drSelectat = gridArticol.GetValue(AttachedProperties.DataRowProperty) as DataRow;
            // Quantities of 1 or less are left unchanged, so lowering never goes below 1 here;
            // removing the line is left to buttonEditStergere_Clicked.
            if (System.Convert.ToDecimal(drSelectat["cantitate"]) > 1)
            {
                gridArticole.IsEnabled = false;
                drSelectat["cantitate"] = (System.Convert.ToDecimal(drSelectat["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) - 1);
                drSelectat["total"] = (System.Convert.ToDecimal(drSelectat["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) * System.Convert.ToDecimal(drSelectat["pret_tva"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture));
                var canRemove = true;
                // When the new quantity is 1 (for example 2 lowered to 1), canRemove stays false
                // and the finally block leaves the button at index 2 of the edit bar as it is; for
                // 3 lowered to 2 that button is enabled and painted light gray again.
                if (System.Convert.ToDecimal(drSelectat["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) == 1)
                {
                    canRemove = false;
                }
                try
                {
                    await ActualizeazaButonArticolComanda(drSelectat, stacklayoutArticoleComanda, true, false, gridBaraEditare == null);
                    var drArticol = (selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.SecondaryDataRowProperty) as DataRow;
                    // Stock is adjusted by minus one, mirroring the increase handler.
                    await ActualizeazaStoc(drArticol, -1);
                    ActualizeazaDiscountClient();
                }
                catch (Exception ex)
                {
                    await this.ShowPopupAsyncEx("A aparut o eroare la micsorarea cantitatii articolului!"
                        + Environment.NewLine + Global.GetFullErrorMessage(ex));
                    return;
                }
                finally
                {
                    if (canRemove)
                    {
                        (gridBaraEditare.Children[2] as Button).IsEnabled = true;
                        (gridBaraEditare.Children[2] as Button).Background = Colors.LightGray;
                    }
                    gridArticole.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Appends the tapped tag, whose text is carried in StyleId, to the specifications entry;
        /// the check is a substring match, so a tag already present anywhere in the text is not
        /// added again.
        /// </summary>
        private void buttonAdaugaSpecificatie_Clicked(object sender, EventArgs e)
        {
            if (!_customPopupSpecificatii.EntrySpecificatii.Text.Contains((sender as Button).StyleId))
            {
                var adauga = false;
                // A comma goes in only when the text has more than one character and does not
                // already end with one: starting from empty, tag X gives " X", and then tag Y
                // gives " X, Y".
                if (_customPopupSpecificatii.EntrySpecificatii.Text.Length > 1 &&
                    _customPopupSpecificatii.EntrySpecificatii.Text[^1] != ',')
                {
                    adauga = true;
                }
                if (adauga)
                    _customPopupSpecificatii.EntrySpecificatii.Text += ",";
                _customPopupSpecificatii.EntrySpecificatii.Text += " " + (sender as Button).StyleId;
            }
        }

        /// <summary>
        /// Cancelling clears the typed text and drops the field, so the next edit builds a new
        /// popup.
        /// </summary>
        private void buttonSpecificatiiRenunta_Clicked(object sender, EventArgs e)
        {
            _customPopupSpecificatii.EntrySpecificatii.Text = string.Empty;
            _customPopupSpecificatii = null;
        }

        private async void buttonEditSpecificatii_Clicked(object sender, EventArgs e)
        {
            // The popup can't be dismissed by tapping outside it, so it is closed only through its
            // own buttons.
            _customPopupSpecificatii = new CustomPopupSpecificatii
            {
                CanBeDismissedByTappingOutsideOfPopup = false
            };
            _customPopupSpecificatii.ButtonAccepta.Clicked += delegate (object sender, EventArgs e)
            {
                buttonSpecificatiiAccepta_Clicked(sender, e);
            };
            _customPopupSpecificatii.ButtonRenunta.Clicked += delegate (object sender, EventArgs e)
            {
                buttonSpecificatiiRenunta_Clicked(sender, e);
            };
            _customPopupSpecificatii.GridSpecificatiiTags.Children.Clear();
            var gridArticol = (selectedArticoleComanda.Parent as Grid);
            var drSelectatSecund = gridArticol.GetValue(AttachedProperties.SecondaryDataRowProperty) as DataRow;
            var drSelectat = gridArticol.GetValue(AttachedProperties.DataRowProperty) as DataRow;
            if (drSelectat != null)
            {
                // The entry starts from the line's saved specifications, trimmed.
                _customPopupSpecificatii.EntrySpecificatii.Text = drSelectat["specificatii"].ToString().Trim();
                // The tag grid gets three equal star-width columns.
                var grupaCifre = 3;
                _customPopupSpecificatii.GridSpecificatiiTags.ColumnDefinitions.Clear();
                if (grupaCifre > 1)
                {
                    for (int i = 0; i < grupaCifre; i++)
                    {
                        _customPopupSpecificatii.GridSpecificatiiTags.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star),
                        });
                    }
                }
                int row = 0;
                int col = 0;
                if (drSelectatSecund != null)
                {
                    // Only specifications whose cod_grupa matches the item's group get a button;
                    // codes are compared after trimming.
                    for (int i = 0; i < DtGrupeSpecificatii.Rows.Count; i++)
                    {
                        var dr = DtGrupeSpecificatii.Rows[i];
                        if (drSelectatSecund["cod_grupa"].ToString().Trim() == dr["cod_grupa"].ToString().Trim())
                        {
                            var buttonSpecificatie = new Button()
                            {
                                Text = dr["denumire_specificatie"].ToString().Trim(),
                                StyleId = dr["denumire_specificatie"].ToString().Trim(),
                                Background = Colors.LightGray,
                                FontSize = 12,
                                Padding = new(4, 4)
                            };
                            buttonSpecificatie.Clicked += delegate (object sender, EventArgs e)
                            {
                                buttonAdaugaSpecificatie_Clicked(sender, e);
                            };
                            buttonSpecificatie.HeightRequest = 45;
                            // Buttons fill the grid left to right and wrap after three columns:
                            // seven matching tags fill rows 0 and 1 and put the seventh at row 2,
                            // column 0.
                            _customPopupSpecificatii.GridSpecificatiiTags.Add(buttonSpecificatie, col, row);
                            col += 1;
                            if (col >= grupaCifre)
                            {
                                col = 0;
                                row += 1;
                            }
                        }
                    }
                }
            }
            await this.ShowPopupAsync(_customPopupSpecificatii);
        }

        /// <summary>
        /// Copies the entry text to the line's label and background box, stores it in the line's
        /// row, and saves the line; the popup is closed only after the save succeeds.
        /// </summary>
        private async void buttonSpecificatiiAccepta_Clicked(object sender, EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;
            var gridArticol = (selectedArticoleComanda.Parent as Grid);
            // The label and box are found by position: children 4 and 5 of the line's grid.
            var labelSpecificatii = gridArticol.Children[4] as Label;
            var boxViewSpecificatii = gridArticol.Children[5] as BoxView;
            // Empty or missing text hides both the label and its box.
            bool visible = !Functions.IsNullOrEmpty(_customPopupSpecificatii.EntrySpecificatii.Text);
            labelSpecificatii.IsVisible = visible;
            labelSpecificatii.Text = _customPopupSpecificatii.EntrySpecificatii.Text?.Trim();
            boxViewSpecificatii.IsVisible = visible;
            // The box takes the label's current measured height.
            boxViewSpecificatii.HeightRequest = labelSpecificatii.Height;
            var drSelectat = gridArticol.GetValue(AttachedProperties.DataRowProperty) as DataRow;
            drSelectat["specificatii"] = _customPopupSpecificatii.EntrySpecificatii.Text;
            try
            {
                await ActualizeazaButonArticolComanda(drSelectat, stacklayoutArticoleComanda, true, false);
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea specificatiilor!"
                    + Environment.NewLine + Global.GetFullErrorMessage(ex));
                // On failure the popup stays open and the field keeps its reference, so the user
                // can retry or cancel.
                return;
            }
            _customPopupSpecificatii.Close();
            _customPopupSpecificatii = null;
        }

        /// <summary>
        /// Deletes the selected line and every line linked to it through id_leg, then rebuilds the
        /// on-screen list and the order totals.
        /// </summary>
        private async void buttonEditStergere_Clicked(object sender, EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;
            var gridParent = (selectedArticoleComanda.Parent as Grid);
            var drSelectat = gridParent.GetValue(AttachedProperties.DataRowProperty) as DataRow;
            // When total is null but both value parts exist, it is rebuilt as valoare plus
            // valoare_tva, so the tip calculation below has a number to subtract.
            if (drSelectat["total"] == DBNull.Value && drSelectat["valoare"] != DBNull.Value && drSelectat["valoare_tva"] != DBNull.Value)
            {
                drSelectat["total"] = System.Convert.ToDecimal(drSelectat["valoare"]) + System.Convert.ToDecimal(drSelectat["valoare_tva"]);
            }
            gridArticole.IsEnabled = false;

            // The order update timer is reset before the delete is sent.
            ResetTimer_UpdateComanda();
            try
            {
                // The delete runs on a worker thread; matching on id or id_leg removes the line
                // together with the lines attached to it in one statement.
                await Task.Run(() =>
                {
                    var comandaConn = Global.GetCommand();
                    comandaConn.CommandText = "DELETE from comenzi_detalii where id = @id or id_leg = @id";
                    comandaConn.Parameters.Add("@id", FbDbType.Integer).Value = drSelectat["id"];
                    Functions.OpenConnection(comandaConn);
                    comandaConn.ExecuteNonQuery();
                    Functions.CloseConnection(comandaConn);
                });
                var gridParentSelectat = (selectedArticoleComanda.Parent as Grid);
                var drSecundarSelectat = gridParentSelectat.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                var dr = gridParentSelectat.GetValue(AttachedProperties.SecondaryDataRowProperty) as DataRow;
                // Stock is adjusted by the negative of the deleted quantity.
                await ActualizeazaStoc(dr, -System.Convert.ToDecimal(drSecundarSelectat["cantitate"]));

                var id = drSelectat["id"].ToString();
                // Lines whose name contains BACSIS also lower the tip shown on the page.
                if (drSelectat["denumire_articol"].ToString().Trim().Contains("BACSIS"))
                {
                    var textBacsis = labelBacsis.Text;
                    // The first word of the label is stripped of every character that is not a
                    // letter, digit or space, so "12.50" becomes "1250", and dividing by 100 gives
                    // 12.50 back; removing a 5.00 tip then shows "7.50 RON".
                    var bacsisAfisat = System.Convert.ToDouble(System.Text.RegularExpressions.Regex.Replace(textBacsis.Split()[0],
                        "[^0-9a-zA-Z\\ ]+", ""));
                    labelBacsis.Text = ((bacsisAfisat / 100) - System.Convert.ToDouble(drSelectat["total"])).ToString("0.00") + " RON";
                    // In collection mode, both collection totals are set to the order total minus
                    // this line's total.
                    if (mod_Incasare)
                    {
                        var totalFaraBacsis = (System.Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]) - System.Convert.ToDouble(drSelectat["total"]));
                        labelIncasareTotalIncasat.Text = totalFaraBacsis.ToString("0.00");
                        labelIncasareTotalDePlata.Text = labelIncasareTotalIncasat.Text;
                    }
                }
                // Linked lines are looked for in the table first; the layout scan below runs only
                // when at least one exists.
                var drArticoleAsociate = _dtArticoleMasa.Select($"id_leg = " + id).FirstOrDefault();
                if (drArticoleAsociate != null)
                {
                    for (int i = 0; i < stacklayoutArticoleComanda.Count; i++)
                    {
                        var gridArticol = stacklayoutArticoleComanda[i] as Grid;
                        // The edit bar is not an item grid and carries no row, so it is skipped.
                        if (gridArticol == gridBaraEditare)
                            continue;
                        var dr2 = gridArticol.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                        if (dr2["id_leg"].ToString().Trim() == drSelectat["id"].ToString())
                        {
                            stacklayoutArticoleComanda.Children.Remove(gridArticol);
                            _dtArticoleMasa.Rows.Remove(dr2);
                            // Removing a child shifts the rest down by one, so the index steps
                            // back to avoid skipping the next grid.
                            i--;
                        }
                    }
                    _dtArticoleMasa.AcceptChanges();
                }
                // The deleted line's own row is removed last, after its linked rows.
                _dtArticoleMasa.Rows.Remove(_dtArticoleMasa.Select($"id = " + id).FirstOrDefault());
                _dtArticoleMasa.AcceptChanges();
                stacklayoutArticoleComanda.Children.Remove(gridParent);
                // Both the line's grid and its edit bar leave the list, and the fields that
                // pointed to them are cleared below.
                stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                ActualizeazaValoareComanda(IndexComandaSelectata);
                gridBaraEditare = null;
                selectedArticoleComanda = null;
                ActualizeazaDiscountClient();
                // Remaining grids are renumbered from 1 in their current layout order.
                for (int i = 0; i < stacklayoutArticoleComanda.Children.Count; i++)
                {
                    if (stacklayoutArticoleComanda.Children[i] is Grid gridBR)
                        gridBR.SetValue(AttachedProperties.ListPositionProperty, i + 1);
                }
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la stergerea articolului de pe comanda curenta!"
                    + Environment.NewLine + Global.GetFullErrorMessage(ex));
                return;
            }
            finally
            {
                gridArticole.IsEnabled = true;
            }
        }

        #endregion Private Methods
    }
}
