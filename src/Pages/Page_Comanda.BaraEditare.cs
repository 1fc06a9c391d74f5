/*
 * Shows an editing bar under the tapped article line of an order, and lets the user mark articles
 * as served or not served, writing each change to the comenzi_detalii table. Each article line is
 * a Grid whose attached properties hold its state, origin, list position and DataRow.
 * DeschideBaraEditare reads these properties to move the selection marker, set the transfer arrows
 * and insert the bar that matches the state. The serve and unserve handlers first change the
 * line's colours and state, then call DeschideBaraEditare again so the bar follows the new state.
 * Only after that do they write the flag to Firebird on a background task.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using RentaRia.Pages.CustomViews;
using System.Data;
using System.Globalization;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using System.Data.Common;
using System.Linq;
using System;
using Microsoft.Maui.Devices;
using CommunityToolkit.Maui.Views;
using System.Threading.Tasks;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
    /// <summary>
    /// Prebuilt bars, one per article state; DeschideBaraEditare picks one of them and inserts it
    /// into stacklayoutArticoleComanda.
    /// </summary>
    Grid BaraEditare_Normal;
    Grid BaraEditare_Comandat;
    Grid BaraEditare_Preparat;
    Grid BaraEditare_Servit;
    /// <summary>
    /// Bar shown for Discount lines and also for Bacsis lines.
    /// </summary>
    Grid BaraEditare_Discount;
    /// <summary>
    /// Bar last inserted into the list; it is removed before any new insert, but only some paths
    /// set this field back to null.
    /// </summary>
    Grid gridBaraEditare;
    /// <summary>
    /// Line grid whose marker view (child 5) is currently shown; null when no line is marked.
    /// </summary>
    Grid lastArticolAdaugat;
    /// <summary>
    /// Selected article button, drawn DarkGray, or null when nothing is selected; its Parent is the
    /// line Grid that carries the attached properties.
    /// </summary>
    Button selectedArticoleComanda;

    private void DeschideBaraEditare(Button selectedButton)
    {

        View boxViewSelectat;
        if (lastArticolAdaugat != null)
        {
            // Child 5 of each line grid is taken to be the marker; the previous marker is hidden
            // first so only one stays visible.
            boxViewSelectat = (View)lastArticolAdaugat.Children[5];
            boxViewSelectat.IsVisible = false;
        }
        // A different line moves the marker to that line, while the same line toggles the marker
        // off and forgets the line.
        if (lastArticolAdaugat != (Grid)selectedButton.Parent)
        {
            lastArticolAdaugat = (Grid)selectedButton.Parent;
            boxViewSelectat = (View)lastArticolAdaugat.Children[5];
            boxViewSelectat.IsVisible = true;
            boxViewSelectat.Opacity = 1;
            boxViewSelectat.FadeTo(1, 350);
        }
        else
        {
            boxViewSelectat = (View)lastArticolAdaugat.Children[5];
            boxViewSelectat.IsVisible = false;
            lastArticolAdaugat = null;
        }

        // While a whole order is being transferred, selection and arrows are left untouched and
        // the method later returns without a bar.
        if (!mod_TransferaComanda)
        {
            if (selectedArticoleComanda != null)
            {
                // The previous button goes back to LightGray before the new selection is decided.
                selectedArticoleComanda.Background = Colors.LightGray;
            }
            //verifica daca se apasa butonul care este deja selectat
            if (selectedArticoleComanda == selectedButton)
            {
                selectedArticoleComanda = null;

                // With nothing selected in article transfer mode, both arrows are disabled and the
                // down arrow shows its gray image.
                if (mod_TransferaArticol)
                {
                    buttonTransferaProduseJos.IsEnabled = false;
                    buttonTransferaProduseSus.IsEnabled = false;
                    buttonTransferaProduseJos.ImageSource = "arrowdown_gray.png";
                    buttonTransferaProduseSus.ImageSource = "arrowup.png";
                }
            }
            else
            {
                selectedArticoleComanda = selectedButton;

                string state;
                // State is a string attached property on the line grid, such as "Normal",
                // "Comandat", "Preparat", "Servit", "Discount", "Bacsis" or "Nul".
                state = (string)((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.StateProperty);

                //nu se efectueaza nimik daca state este null
                if (state != "Nul")
                {
                    if (mod_TransferaArticol == true)
                    {
                        // The origin tells which list the line belongs to: a line from
                        // ArticoleComanda enables only the down arrow, and a line from
                        // ModTransferProdus enables only the up arrow.
                        if (state != "Discount")
                        {
                            if ((string)((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.OriginProperty) == "ArticoleComanda")
                            {
                                buttonTransferaProduseJos.IsEnabled = true;
                                buttonTransferaProduseJos.ImageSource = "arrowdown.png";
                                buttonTransferaProduseJos.Background = Colors.LightGray;
                                buttonTransferaProduseSus.IsEnabled = false;
                                buttonTransferaProduseSus.ImageSource = "arrowup.png";
                            }
                            if ((string)((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.OriginProperty) == "ModTransferProdus")
                            {
                                buttonTransferaProduseJos.IsEnabled = false;
                                buttonTransferaProduseJos.ImageSource = "arrowdown_gray.png";//cand nu e selectat il se coloreaza gri
                                buttonTransferaProduseSus.IsEnabled = true;
                                buttonTransferaProduseSus.ImageSource = "arrowup.png";
                                buttonTransferaProduseSus.Background = Colors.LightGray;
                            }
                        }
                        else
                        {
                            // Discount lines cannot be transferred, so selecting one in transfer
                            // mode is undone and the bar is removed.
                            selectedArticoleComanda.Background = Colors.LightGray;
                            selectedArticoleComanda = null;

                            if (gridBaraEditare != null)
                            {
                                stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                                gridBaraEditare = null;
                            }

                            buttonTransferaProduseJos.IsEnabled = false;
                            buttonTransferaProduseSus.IsEnabled = false;

                        }
                    }

                    // The selection may have been cleared by the Discount branch, so only a
                    // remaining selection is drawn DarkGray.
                    if (selectedArticoleComanda != null)
                    {
                        selectedArticoleComanda.Background = Colors.DarkGray;
                    }
                }
                else
                {
                    // A "Nul" line cannot be selected, so the selection, marker border and
                    // editing bar are all cleared.
                    selectedArticoleComanda.Background = Colors.LightGray;
                    selectedArticoleComanda = null;

                    if (lastArticolAdaugat != null)
                    {
                        // boxViewSelectat here is the marker of the previous line, assigned above,
                        // because lastArticolAdaugat was not null.
                        boxViewSelectat.IsVisible = false;
                        boxViewSelectat.Opacity = 1;//pentru ca opacity sa nu ramana 0
                        lastArticolAdaugat = null;
                    }

                    if (gridBaraEditare != null)
                    {
                        stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                        gridBaraEditare = null;
                    }

                    buttonTransferaProduseJos.IsEnabled = false;
                    buttonTransferaProduseSus.IsEnabled = false;
                }
            }
        }

        // Any bar on screen is taken out here before it is placed again; the early returns below
        // leave it removed.
        if (gridBaraEditare != null)
        {
            stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
        }

        if (mod_TransferaArticol || mod_TransferaComanda)
        {
            return;
        }

        if (selectedArticoleComanda == null)
        {
            return;
        }
        
        // The order state is read from the cached row of the currently selected order.
        string comandaState = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["stare_comanda"].ToString().Trim();

        //nu se pot face modificari daca comanda a fost preluata in incasare
        if (comandaState == "I")//incasare
        {
            return;
        }
        
        DataRow drSelectat,drComanda;

        // The line's DataRow holds the database fields; only rows whose anulat field trims to "0"
        // get a bar, and any other value deselects the line and drops the bar.
        drSelectat = (DataRow)((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.DataRowProperty);

        string produsState;
        produsState = (string)((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.StateProperty);

        //pentru ca la sectiv bt buttoanele avansat nu se folose 1 modul anulat in baza de date
        if (drSelectat["anulat"].ToString().Trim() == "0")
        {
            // Discount and Bacsis lines use the Discount bar, and each other state maps to its own
            // bar.
            if (produsState != "Discount" && produsState != "Bacsis")
            {
                if (produsState == "Normal")
                {
                    gridBaraEditare = BaraEditare_Normal;

                    // The quantity may be stored with a comma, so it is changed to a dot and
                    // parsed invariantly. For example "1,000" becomes 1.000, equals 1, and the
                    // button at child 2 is disabled with the image at child 3 dimmed to 0.5.
                    if (Convert.ToDecimal(drSelectat["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) == 1)
                    {
                        ((Button)gridBaraEditare.Children[2]).IsEnabled = false;
                        ((Button)gridBaraEditare.Children[2]).Background = Colors.LightGray;
                        ((Image)gridBaraEditare.Children[3]).Opacity = 0.5;

                    }
                    else
                    {
                        ((Button)gridBaraEditare.Children[2]).IsEnabled = true;
                        ((Button)gridBaraEditare.Children[2]).Background = Colors.LightGray;
                        ((Image)gridBaraEditare.Children[3]).Opacity = 1;
                    }
                }
                if (produsState == "Comandat")
                {
                    gridBaraEditare = BaraEditare_Comandat;
                }
                if (produsState == "Preparat")
                {
                    gridBaraEditare = BaraEditare_Preparat;
                }
                if (produsState == "Servit")
                {
                    gridBaraEditare = BaraEditare_Servit;
                }
                // ListPosition on the line grid gives the index in stacklayoutArticoleComanda
                // where the bar is inserted.
                int position = (int)((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.ListPositionProperty);
                stacklayoutArticoleComanda.Children.Insert(position, gridBaraEditare);

            }
            else
            {
                gridBaraEditare = BaraEditare_Discount;

                int position = (int)((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.ListPositionProperty);
                //position clca numarul comenzi din stacklayout dupa btn apasat sau plusat cu 1
                if (position == 0)
                {
                    stacklayoutArticoleComanda.Children.Insert(stacklayoutArticoleComanda.Children.Count, gridBaraEditare);
                }
                else
                {
                    stacklayoutArticoleComanda.Children.Insert(position, gridBaraEditare);

                }
            }
        }
        else
        {
            // For a row with any other anulat value, the selection is cleared and no bar is shown.
            selectedArticoleComanda.Background = Colors.LightGray;
            selectedArticoleComanda = null;

            if (gridBaraEditare != null)
            {
                stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
            }

            gridBaraEditare = null;
        }
    }

    /// <summary>
    /// Tap handler for every article button; all of the selection logic lives in
    /// DeschideBaraEditare.
    /// </summary>
    private void buttonDeschidereBaraEditare_Clicked(object sender, EventArgs e)
    {
        Button selectedButton = (Button)sender;
        DeschideBaraEditare(selectedButton);
    }
    private void entrySearchBox_Focused(object sender, FocusEventArgs e)
    {

    }
    /// <summary>
    /// Marks the selected article as served, and expects an article to be selected. It first
    /// re-reads the row from comenzi_detalii, so the check uses current database values rather than
    /// the cached DataRow.
    /// </summary>
    private async void buttonEditServire_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }
        Grid gridProdus;
        DataRow drSelectat;
        DateTime dt;

        gridProdus = (Grid)selectedArticoleComanda.Parent;
        drSelectat = (DataRow)gridProdus.GetValue(AttachedProperties.DataRowProperty);

        DataTable dtArticolActualizat = new DataTable();
        FbConnection connection = Global.GetFirebirdConnection();
        FbCommand comanda = connection.CreateCommand();

        try
        {
            comanda.CommandText = "SELECT * from comenzi_detalii where id = @id";
            comanda.Parameters.Add("@id", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = Convert.ToInt32(drSelectat["id"]);

            FbDataAdapter da = new FbDataAdapter(comanda);
            da.Fill(dtArticolActualizat);

            // Only the command is closed here and the connection is closed in finally; the same
            // command object is reused later for the update.
            Functions.CloseConnection(comanda);
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx("A aparut o eroare la servirea articolului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "");
            return;
        }
        finally
        {
            Functions.CloseConnection(connection);//merge si aici si in try nu poate fi aici returnul
        }

        if (dtArticolActualizat.Rows.Count > 0)
        {
            bool ok = true;
            // An article that has data_inlucru but no data_preparat is still in work and cannot be
            // served, while a missing data_inlucru is accepted.
            if(dtArticolActualizat.Rows[0]["data_preparat"] == DBNull.Value && dtArticolActualizat.Rows[0]["data_inlucru"] != DBNull.Value)
            {
                ok = false;
            }

            if (ok == true)
            {
                // An article that is already served is left unchanged, and no message is shown.
                bool val = Global.ParseBoolObject(drSelectat["servit"]);

                if (val != true)
                {
                    dt = DateTime.Now;
                    ResetTimer_UpdateComanda();

                    foreach (View el in gridProdus.Children)
                    {
                        // Every label except the specifications label takes the served colour.
                        if (el is Label && el.StyleId != "labelSpecificatii")
                        {
                            ((Label)el).TextColor = Color.FromHex("678D58");
                        }
                    }

                    gridProdus.SetValue(AttachedProperties.StateProperty, "Servit");

                    // Clearing the field first makes DeschideBaraEditare treat the button as a new
                    // selection instead of a second tap, so the line stays selected and the Servit
                    // bar replaces the old bar.
                    Button btnSelectedArticoleComanda;
                    btnSelectedArticoleComanda = selectedArticoleComanda;
                    selectedArticoleComanda = null;
                    DeschideBaraEditare(btnSelectedArticoleComanda);

                    // The order-level flags are recomputed after the line state has changed.
                    comandaTransmisa = VerificaStatusComanda("Comandat");
                    comandaServita = VerificaStatusComanda("Servit");

                    // The cached row and the UI change before the database write, and the catch
                    // only shows a popup, so a failed write leaves them showing the article as
                    // served.
                    drSelectat["servit"] = 1;
                    drSelectat["data_servire"] = dt;
                    try
                    {
                        // The update reuses the SELECT command, whose @id parameter is still
                        // attached, so only @data_servire needs to be added.
                        await Task.Run(() =>
                        {
                            comanda.CommandText = "UPDATE comenzi_detalii set servit = 1, data_servire = @data_servire where id = @id";
                            comanda.Parameters.Add("@data_servire", FirebirdSql.Data.FirebirdClient.FbDbType.TimeStamp).Value = dt;

                            Global.OpenConnectionEx(comanda.Connection);
                            comanda.ExecuteNonQuery();
                            Functions.CloseConnection(connection);
                            //// trebuie neaparata inchis dupa ExecuteNonQuery! altfel se pierd comenzile! 

                            return;
                        });
                        // The order value is recalculated only after the update completes without
                        // throwing.
                        ActualizeazaValoareComanda(IndexComandaSelectata);


                    }
                    catch (Exception ex)
                    {
                        await this.ShowPopupAsyncEx("A aparut o eroare la marcarea ca servit in baza de date!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "");

                        return;
                    }
                    finally
                    {
                        Functions.CloseConnection(connection);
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
    /// Prints the receipt, then closes the phone operations popup and clears its field.
    /// </summary>
    private async void buttonTiparireBon_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }
        await TiparesteBon();

        _customPopupOperatiiComandaPhone.Close();
        _customPopupOperatiiComandaPhone = null;
    }
    /// <summary>
    /// Reverses a serve; only an article whose cached servit flag parses as true is changed, and
    /// otherwise nothing happens.
    /// </summary>
    private async void buttonEditDeServire_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        Grid gridProdus;
        DataRow drSelectat;

        gridProdus = (Grid)selectedArticoleComanda.Parent;
        drSelectat = (DataRow)gridProdus.GetValue(AttachedProperties.DataRowProperty);

        bool serv = Global.ParseBoolObject(drSelectat["servit"]);

        if (serv == true)
        {
            foreach (View el in gridProdus.Children)
            {
                if (el is Label && el.StyleId != "labelSpecificatii")
                {
                    ((Label)el).TextColor = Color.FromArgb("255C99");
                }
            }

            // The state returns to Comandat when preparat trims to "0" and to Preparat for any
            // other value, so the bar matches the step before serving.
            if (drSelectat["preparat"].ToString().Trim() == "0")
            {
                gridProdus.SetValue(AttachedProperties.StateProperty, "Comandat");
            }
            else
            {
                gridProdus.SetValue(AttachedProperties.StateProperty, "Preparat");
            }

            Button btnSelectedArticoleComanda;
            btnSelectedArticoleComanda = selectedArticoleComanda;
            selectedArticoleComanda = null;
            // As in the serve handler, clearing the selection lets DeschideBaraEditare reselect
            // the button and show the bar for the restored state.
            DeschideBaraEditare(btnSelectedArticoleComanda);


            comandaTransmisa = VerificaStatusComanda("Comandat");
            comandaServita = VerificaStatusComanda("Servit");

            
            // Only servit is reset; data_servire keeps its stored value both in the cached row and
            // in the table.
            drSelectat["servit"] = 0;
            //nu a mai aparut problema la comenzi_detali mod full nu, ea poate aparea si fara
            FbConnection connection = Global.GetFirebirdConnection();
            FbCommand comanda = connection.CreateCommand();
            try
            {
                await Task.Run(() =>
                {
                    comanda.CommandText = "UPDATE comenzi_detalii set servit = 0 where id = @id";
                    comanda.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(drSelectat["id"]);

                    Global.OpenConnectionEx(comanda.Connection);
                    comanda.ExecuteNonQuery();
                    Functions.CloseConnection(connection);
                    //// trebuie neaparata inchis dupa ExecuteNonQuery! altfel se pierd comenzile! 
                    return;
                });
                
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la deservirea articolului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "");
                return;
            }
            finally
            {
                Functions.CloseConnection(connection);//merge si aici si in try nu poate fi aici returnul
            }
        }
    }
}
