/*
 * Handles the edit-bar actions for the selected line of a tablet order: serving, unserving,
 * cancelling, editing specifications, and starting the product or order transfers. The serve,
 * unserve, cancel and specification handlers find the selected line through
 * selectedArticoleComanda, whose parent Grid carries the line's DataRow and a state string in
 * attached properties. They then change the grid's look and state, the in-memory row, and the
 * comenzi_detalii table in Firebird, in that order. Serving and cancelling first re-read the line
 * from the database and check data_inlucru and data_preparat. The specifications popup is stored
 * in _customPopupSpecificatii, built by buttonEditSpecificatii_Clicked and released by its Accept
 * and Renunta handlers.
 */
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Pages.Comanda;
using RentaRia.Pages.CustomViews;
using RentaRia.Classes;
using System.Globalization;
using System.Xml.Linq;
using CommunityToolkit.Maui.Core;
using System.Data;
using System.Data.Common;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    /// <summary>
    /// Holds the open specifications popup. Accept reads its entry text, and Accept and Renunta set
    /// it back to null.
    /// </summary>
    CustomPopupSpecificatii _customPopupSpecificatii;

    #region Baraeditare



    /// <summary>
    /// Marks the selected line as served, but only after a fresh read of its database row shows it
    /// is not in progress. A line that is already served, or whose id returns no row, is left
    /// unchanged and no message is shown.
    /// </summary>
    private async void buttonEditServire_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
            return;

        // Expects an item button to be selected, because the line's grid is reached through the
        // button's Parent.
        Grid gridSelectat = (Grid)selectedArticoleComanda.Parent;
        DataRow drSelectat = gridSelectat.GetValue(AttachedProperties.DataRowProperty) as DataRow;

        DateTime dt;

        ResetTimer_UpdateComanda();

        // Verificam daca articolul curent se poate servi
        DataTable dtArticolActualizat = new DataTable();
        FbConnection fbConnection = Global.GetFirebirdConnection();
        // This command is kept for the UPDATE further down, so the @id parameter added here is
        // still in its collection when the UPDATE runs.
        FbCommand fbCommand = fbConnection.CreateCommand();
        try
        {
            fbCommand.CommandText = "SELECT * from Comenzi_detalii where id = @id";

            fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(drSelectat["id"]);

            FbDataAdapter fda = new FbDataAdapter(fbCommand);
            fda.Fill(dtArticolActualizat);

            // The finally block closes the connection again, and the UPDATE reopens it later
            // through Global.OpenConnectionEx.
            Functions.CloseConnection(fbCommand);
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx("A aparut o eroare la servirea articolului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
            return;
        }
        finally
        {
            Functions.CloseConnection(fbConnection);
        }
        if (dtArticolActualizat.Rows.Count > 0)
        {
            var exec = true;
            // Serving is blocked only when the line has data_inlucru but no data_preparat. Every
            // other combination, including both values null, lets serving go ahead.
            if (dtArticolActualizat.Rows[0]["data_preparat"] == DBNull.Value && dtArticolActualizat.Rows[0]["data_inlucru"] != DBNull.Value)
            {
                exec = false;
            }
            if (exec)
            {
                if (!Global.ParseBoolObject(drSelectat["servit"]))
                {
                    dt = DateTime.Now;

                    ResetTimer_UpdateComanda();

                    // Gives every Label in the line's grid the served colour, except the one whose
                    // StyleId is "labelSpecificatii".
                    foreach (Element el in gridSelectat.Children)
                    {
                        if (el is Label && el.StyleId != "labelSpecificatii")
                        {
                            ((Label)el).TextColor = Color.FromArgb("678D58");
                        }
                    }

                    // The state is set before VerificaStatusComanda runs below, so the recomputed
                    // flags already count this line as "Servit".
                    gridSelectat.SetValue(AttachedProperties.StateProperty, "Servit");
                    Button selectedBtn = selectedArticoleComanda;
                    // The selection is cleared before the saved button is passed to
                    // DeschideBaraEditare, so that method gets the button while no line is
                    // selected.
                    selectedArticoleComanda = null;
                    DeschideBaraEditare(selectedBtn);

                    comandaTransmisa = VerificaStatusComanda("Comandat");
                    comandaServita = VerificaStatusComanda("Servit");

                    // The row and the grid change before the database write. The catch below only
                    // shows a message and does not put them back.
                    drSelectat["servit"] = 1;
                    drSelectat["data_servire"] = dt;

                    // Disables the item grid while the write runs on a worker thread. The finally
                    // block turns it back on whatever the outcome.
                    gridArticole.IsEnabled = false;
                    try
                    {
                        await Task.Run(() =>
                        {
                            // Only @data_servire is added here, and the WHERE clause uses the @id
                            // value left from the SELECT above.
                            fbCommand.CommandText = "UPDATE comenzi_detalii set servit = 1, data_servire = @data_servire where id = @id";

                            fbCommand.Parameters.Add("@data_servire", FbDbType.TimeStamp).Value = dt;

                            Global.OpenConnectionEx(fbConnection);
                            fbCommand.ExecuteNonQuery();

                            Functions.CloseConnection(fbConnection);
                        });

                        // Recalculates the order value only after the UPDATE has succeeded.
                        ActualizeazaValoareComanda(IndexComandaSelectata);
                    }
                    catch (Exception ex)
                    {
                        await this.ShowPopupAsyncEx("A aparut o eroare la servirea articolului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                        return;
                    }
                    finally
                    {
                        Functions.CloseConnection(fbConnection);
                        gridArticole.IsEnabled = true;
                    }
                }
            }
            else
            {
                await this.ShowPopupAsyncEx("Articolul nu poate fi servit!", EDialogButtons.Accept, "Articol in lucru!");
            }
        }
    }
    /// <summary>
    /// Needs at least one line on the current table. It closes the special-operations popup and
    /// drops its reference before the transfer starts.
    /// </summary>
    private async void buttonOSTransferaProduse_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
            return;

        if (stacklayoutArticoleComanda.Children.Count == 0)
        {
            await this.ShowPopupAsyncEx("Nu exista articole selectate pe masa curenta!", EDialogButtons.Accept, "");
            return;
        }

        _customPopupOperatiiSpeciale.Close();
        _customPopupOperatiiSpeciale = null;

        await OperatiiSpeciale_TransferaProduse();
    }
    /// <summary>
    /// Same flow as the product transfer, but without the check for an empty line list.
    /// </summary>
    private async void buttonOSTransferaComanda_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
            return;

        _customPopupOperatiiSpeciale.Close();
        _customPopupOperatiiSpeciale = null;

        await OperatiiSpeciale_TransferaComanda();
    }
    /// <summary>
    /// Builds the specifications popup for the selected line. The entry is filled from the primary
    /// row's "specificatii", and one tag button is added for each DtGrupeSpecificatii row whose
    /// cod_grupa matches the secondary row's cod_grupa. If either row is missing, the popup opens
    /// with an empty entry and no tags.
    /// </summary>
    private async void buttonEditSpecificatii_Clicked(object sender, EventArgs e)
    {
        _customPopupSpecificatii = new CustomPopupSpecificatii();
        _customPopupSpecificatii.CanBeDismissedByTappingOutsideOfPopup = false;
        _customPopupSpecificatii.ButtonAccepta.Clicked += (s, e) => buttonSpecificatiiAccepta_Clicked(s, e);
        _customPopupSpecificatii.ButtonRenunta.Clicked += (s, e) => buttonSpecificatiiRenunta_Clicked(s, e);

        _customPopupSpecificatii.GridSpecificatiiTags.Children.Clear();

        Grid gridSelectat = (Grid)selectedArticoleComanda.Parent;
        DataRow drSelectat = gridSelectat.GetValue(AttachedProperties.SecondaryDataRowProperty) as DataRow;

        if (drSelectat != null)
        {
            DataRow drSelectat1 = gridSelectat.GetValue(AttachedProperties.DataRowProperty) as DataRow;
            if (drSelectat1 != null)
            {
                _customPopupSpecificatii.EntrySpecificatii.Text = drSelectat1["specificatii"].ToString().Trim();

                // Tags are laid out in five equal star-sized columns.
                int tags = 5;
                _customPopupSpecificatii.GridSpecificatiiTags.ColumnDefinitions.Clear();
                if (tags > 1)
                {
                    for (int c = 0; c < tags; c++)
                    {
                        _customPopupSpecificatii.GridSpecificatiiTags.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    }
                }

                // Fills the grid left to right and wraps after five tags. For example, seven
                // matching specifications go to row 0, columns 0 to 4, and then row 1, columns 0
                // and 1.
                int row = 0, col = 0;
                for (int k = 0; k < DtGrupeSpecificatii.Rows.Count; k++)
                {
                    DataRow dr = DtGrupeSpecificatii.Rows[k];
                    if (drSelectat["cod_grupa"].ToString().Trim() == dr["cod_grupa"].ToString().Trim())
                    {
                        Button btn = new Button()
                        {
                            Text = dr["denumire_specificatie"].ToString().Trim(),
                        };

                        // StyleId holds the same trimmed specification name as the button text.
                        btn.StyleId = dr["denumire_specificatie"].ToString().Trim();
                        btn.BackgroundColor = Colors.LightGray;
                        // Font size, padding and height are scaled by the global size and UI
                        // multipliers.
                        btn.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
                        btn.Padding = new Thickness(4 * Global.UIMultiplierWidth, 4 * Global.UIMultiplierHeight);

                        btn.Clicked += (s, args) => buttonAdaugaSpecificatie_Clicked(s, e);
                        btn.HeightRequest = 45 * Global.SizeMultiplier * Global.UIMultiplierHeight;

                        _customPopupSpecificatii.GridSpecificatiiTags.Add(btn, col, row);

                        col++;
                        if (col >= tags)
                        {
                            col = 0;
                            row++;
                        }
                    }
                }
            }
        }
        _customPopupSpecificatii.EntrySpecificatii.Focus();

        await this.ShowPopupAsync(_customPopupSpecificatii);
    }
    /// <summary>
    /// Reverses serving, and only for a line whose row has servit set. The state goes back to
    /// "Comandat" when preparat is "0" and to "Preparat" for any other value. The UPDATE clears
    /// only servit, so data_servire stays in both the row and the table.
    /// </summary>
    private async void buttonEditDeservire_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
            return;

        Grid gridSelectat = (Grid)selectedArticoleComanda.Parent;
        DataRow drSelectat = gridSelectat.GetValue(AttachedProperties.DataRowProperty) as DataRow;

        if (Global.ParseBoolObject(drSelectat["servit"]))
        {
            ResetTimer_UpdateComanda();

            foreach (Element el in gridSelectat.Children)
            {
                if (el is Label && el.StyleId != "labelSpecificatii")
                {
                    ((Label)el).TextColor = Color.FromArgb("255C99");
                }
            }

            // For example, preparat "0" gives "Comandat", while "1" gives "Preparat".
            if (drSelectat["preparat"].ToString().Trim() == "0")
            {
                gridSelectat.SetValue(AttachedProperties.StateProperty, "Comandat");
            }
            else
            {
                gridSelectat.SetValue(AttachedProperties.StateProperty, "Preparat");
            }

            Button selectedBtn = selectedArticoleComanda;
            selectedArticoleComanda = null;
            DeschideBaraEditare(selectedBtn);

            comandaTransmisa = VerificaStatusComanda("Comandat");
            comandaServita = VerificaStatusComanda("Servit");

            drSelectat["servit"] = 0;

            // Opens its own connection, and the finally block below closes it.
            FbConnection fbConnection = Global.GetFirebirdConnection();
            FbCommand fbCommand = fbConnection.CreateCommand();

            gridArticole.IsEnabled = false;
            try
            {
                await Task.Run(() =>
                {
                    fbCommand.CommandText = "UPDATE comenzi_detalii set servit = 0 where id = @id";

                    fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(drSelectat["id"]);

                    Global.OpenConnectionEx(fbConnection);
                    fbCommand.ExecuteNonQuery();
                });

                ActualizeazaValoareComanda(IndexComandaSelectata);
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la deservirea articolului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                return;
            }
            finally
            {
                Functions.CloseConnection(fbConnection);
                gridArticole.IsEnabled = true;
            }
        }
    }
    /// <summary>
    /// Cancels the selected line. The user needs the AnuleazaArticol right or must be an admin.
    /// Cancelling is allowed only when a fresh read shows neither data_inlucru nor data_preparat
    /// set, and a line already marked anulat is left unchanged.
    /// </summary>
    private async void buttonEditAnulare_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
            return;

        if (User.AnuleazaArticol == false && User.IsAdmin == false)
        {
            await this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept, "");
            return;
        }

        Grid gridParent = (Grid)selectedArticoleComanda.Parent;
        DataRow drSelectat = gridParent.GetValue(AttachedProperties.DataRowProperty) as DataRow;

        // Verificam daca articolul curent se poate anula
        DataTable dtArticolActualizat = new DataTable();
        // The same command runs the SELECT and later the UPDATE, so the @id parameter set here is
        // reused by the UPDATE.
        FbCommand fbCommand = Global.GetCommand();
        try
        {
            await Task.Run(() =>
            {
                fbCommand.CommandText = "SELECT * from comenzi_detalii where id = @id";

                fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(drSelectat["id"]);

                FbDataAdapter fda = new FbDataAdapter(fbCommand);
                fda.Fill(dtArticolActualizat);

                // Closes the command's connection. Functions.OpenConnection reopens it before the
                // UPDATE.
                Functions.CloseConnection(fbCommand);
            });
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx("A aparut o eroare la anularea articolului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
            return;
        }

        if (dtArticolActualizat.Rows.Count > 0)
        {
            // If either timestamp is present, the else branches run. For example, data_inlucru set
            // with data_preparat null reaches the last else, which shows the same message as the
            // branch above it.
            if (dtArticolActualizat.Rows[0]["data_preparat"] == DBNull.Value && dtArticolActualizat.Rows[0]["data_inlucru"] == DBNull.Value)
            {
                if (!Global.ParseBoolObject(drSelectat["anulat"]))
                {
                    gridArticole.IsEnabled = false;

                    ResetTimer_UpdateComanda();

                    try
                    {
                        fbCommand.CommandText = "UPDATE comenzi_detalii set anulat = 1, data_anulare = @data_anulare where id = @id";

                        // DateTime.Now is read separately here and for the in-memory row, so the
                        // two timestamps can differ slightly.
                        fbCommand.Parameters.Add("@data_anulare", FbDbType.TimeStamp).Value = DateTime.Now;

                        Functions.OpenConnection(fbCommand);
                        fbCommand.ExecuteNonQuery();
                        Functions.CloseConnection(fbCommand);

                        drSelectat["anulat"] = 1;
                        drSelectat["data_anulare"] = DateTime.Now;

                        // A red overlay spanning three columns marks the line as cancelled. The
                        // code below assumes the grid's children begin with the item button at
                        // index 0, followed by three labels.
                        BoxView box = new BoxView() { Color = Colors.Red, Opacity = 0.8f, Margin = new Thickness(4 * Global.UIMultiplierWidth, 28 * Global.UIMultiplierHeight * Global.SizeMultiplier) };

                        gridParent.Children.Add(box);
                        gridParent.SetColumnSpan(box, 3);

                        ((Label)gridParent.Children[1]).Opacity = 0.4f;
                        ((Label)gridParent.Children[2]).Opacity = 0.4f;
                        ((Label)gridParent.Children[3]).Opacity = 0.4f;
                        ((Button)gridParent.Children[0]).BackgroundColor = Colors.LightGray;

                        // Clears gridDiscountTotal when the cancelled grid was the discount line,
                        // before its state is replaced with "Anulat".
                        if (gridParent.GetValue(AttachedProperties.StateProperty) as string == "Discount")
                            gridDiscountTotal = null;
                        gridParent.SetValue(AttachedProperties.StateProperty, "Anulat");

                        ActualizeazaValoareComanda(IndexComandaSelectata);

                        // Removes the edit bar from the line list. The positions are then
                        // renumbered from 1, and every child is cast to Grid.
                        stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);

                        // The tip is left as it is. In payment mode the cancelled item's total is
                        // taken off the amount due and the collected amount. Cash is reduced only
                        // when it is not "0.00". For example, a total of 12.50 with cash 40.00
                        // leaves 27.50 cash.
                        if (mod_Incasare)
                        {
                            _viewIncasare.LabelBacsis.Text = Bacsis.ToString("0.00");
                            // The label texts and the row total are parsed with the current
                            // culture, so the displayed numbers must use that culture's format.
                            _viewIncasare.LabelIncasareTotalDePlata.Text = (Convert.ToDouble(_viewIncasare.LabelIncasareTotalDePlata.Text, CultureInfo.CurrentCulture) - Convert.ToDouble(drSelectat["total"], CultureInfo.CurrentCulture)).ToString();
                            _viewIncasare.LabelIncasareTotalIncasat.Text = (Convert.ToDouble(_viewIncasare.LabelIncasareTotalIncasat.Text, CultureInfo.CurrentCulture) - Convert.ToDouble(drSelectat["total"], CultureInfo.CurrentCulture)).ToString();
                            if (_viewIncasare.EntryIncasareValoareNumerar.Text != "0.00")
                            {
                                _viewIncasare.EntryIncasareValoareNumerar.Text = (Convert.ToDouble(_viewIncasare.EntryIncasareValoareNumerar.Text, CultureInfo.CurrentCulture) - Convert.ToDouble(drSelectat["total"], CultureInfo.CurrentCulture)).ToString("0.00");
                            }
                        }

                        gridBaraEditare = null;
                        selectedArticoleComanda = null;
                        // For example, with three line grids left after the bar is removed, their
                        // ListPositionProperty values become 1, 2 and 3.
                        for (int i = 0; i < stacklayoutArticoleComanda.Children.Count; i++)
                        {
                            Grid grid = (Grid)stacklayoutArticoleComanda.Children[i];
                            if (grid != null)
                                grid.SetValue(AttachedProperties.ListPositionProperty, i + 1);
                        }
                        // Only clears comandaServita, and only when no line is still "Servit".
                        // comandaTransmisa is not recalculated here.
                        if (!VerificaStatusComanda("Servit"))
                        {
                            comandaServita = false;
                        }

                    }
                    catch (Exception ex)
                    {
                        await this.ShowPopupAsyncEx("A aparut o eroare la anularea articolului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                        return;
                    }
                    finally
                    {
                        gridArticole.IsEnabled = true;
                    }
                }
            }
            else if (dtArticolActualizat.Rows[0]["data_preparat"] != DBNull.Value && dtArticolActualizat.Rows[0]["data_inlucru"] != DBNull.Value)
            {
                await this.ShowPopupAsyncEx("Articolul nu mai poate fi anulat.", EDialogButtons.Accept, "Articol preparat!");
            }
            else
            {
                await this.ShowPopupAsyncEx("Articolul nu mai poate fi anulat.", EDialogButtons.Accept, "Articol preparat!");
            }
        }
    }


    #endregion

    #region Specificatii

    /// <summary>
    /// Applies the popup text to the selected line. Child 5 of the line's grid is the
    /// specifications Label and child 4 is its background BoxView. Both branches below show the
    /// trimmed text and size the box to the label's Height, and both hide the two views and zero
    /// the box height when the entry is blank.
    /// </summary>
    private async void buttonSpecificatiiAccepta_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
            return;

        Grid selectedGrid = (Grid)selectedArticoleComanda.Parent;
        Label labelSelectat = (Label)selectedGrid.Children[5];
        BoxView boxSelectat = (BoxView)selectedGrid.Children[4];
        if (!string.IsNullOrWhiteSpace(labelSelectat.Text))
        {
            labelSelectat.IsVisible = true;
            labelSelectat.Text = _customPopupSpecificatii.EntrySpecificatii.Text.Trim();
            boxSelectat.IsVisible = true;
            boxSelectat.HeightRequest = labelSelectat.Height;
            if (string.IsNullOrWhiteSpace(_customPopupSpecificatii.EntrySpecificatii.Text))
            {
                labelSelectat.IsVisible = false;
                boxSelectat.IsVisible = false;
                boxSelectat.HeightRequest = 0;
            }
        }
        else
        {
            labelSelectat.IsVisible = true;
            labelSelectat.Text = _customPopupSpecificatii.EntrySpecificatii.Text.Trim();
            boxSelectat.IsVisible = true;
            boxSelectat.HeightRequest = labelSelectat.Height;
            if (string.IsNullOrWhiteSpace(_customPopupSpecificatii.EntrySpecificatii.Text))
            {
                labelSelectat.IsVisible = false;
                boxSelectat.IsVisible = false;
                boxSelectat.HeightRequest = 0;
            }
        }

        DataRow drSelectat = selectedGrid.GetValue(AttachedProperties.DataRowProperty) as DataRow;
        // The row keeps the untrimmed entry text, while the label shows the trimmed text.
        drSelectat["specificatii"] = _customPopupSpecificatii.EntrySpecificatii.Text;

        // The popup is closed before the line's button is refreshed. If the refresh throws, the
        // method returns before clearing _customPopupSpecificatii, so the field still holds the
        // closed popup.
        _customPopupSpecificatii.Close();
        try
        {
            await ActualizeazaButonArticolComanda(drSelectat, stacklayoutArticoleComanda, true, false, false);
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea specificatiilor!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
            return;
        }

        _customPopupSpecificatii = null;
    }
    /// <summary>
    /// Empties the entry and drops the popup reference. Close is not called here.
    /// </summary>
    private void buttonSpecificatiiRenunta_Clicked(object sender, EventArgs e)
    {
        _customPopupSpecificatii.EntrySpecificatii.Text = string.Empty;
        _customPopupSpecificatii = null;
    }

    #endregion

}
