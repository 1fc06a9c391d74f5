/*
 * Handles part of a tablet order page: a factory for order-picker buttons, the group and gestiune
 * filter buttons, the firm-order confirmation popup and the served action. The filter handlers
 * close their popup, store the chosen code and name in shared page fields, clear the search box
 * and call FiltreazaArticole. The firm-order handler wires the popup's buttons, then reads each
 * line grid's attached State to enable or disable the new and cancelled views before showing the
 * popup. The served handler needs comandaTransmisa to be set. It marks eligible lines Servit in
 * the grid, the in-memory table and the comenzi_detalii rows, then shows a snackbar and clears the
 * editing state.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Layouts;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;
using System.Data;

namespace RentaRia.Pages;

//--------------------------------- BUTOANE FILTRU ----------------------------------

public partial class Page_Comanda_Tableta
{
    /// <summary>
    /// Holds the confirmation popup; each firm-order click builds a new one, and the Renunta button
    /// sets it back to null.
    /// </summary>
    CustomPopupValidareComanda _customPopupValidareComanda;

    //Reface Grid pentru Picker in stilul butoanelor pentru Grupe
    private Grid GetGridOptiunePickerComanda(string text, int idComanda, bool comandaCurenta)
    {
        // The row height scales with both multipliers. For example, with both at 1 the row is 65
        // units and the 60-unit button inside it has 5 units to spare.
        Grid gridRow = new Grid
        {
            HeightRequest = 65 * Global.SizeMultiplier * Global.UIMultiplierHeight,
            RowSpacing = 5
        };

        // ClassId carries the order id as text, so the shared handler
        // buttonSchimbareComanda_Clicked can tell which order was picked.
        Button button = new()
        {
            Text = text,
            TextColor = Colors.Black,
            HeightRequest = Global.UIMultiplierHeight * 60,
            WidthRequest = Global.UIMultiplierHeight * 300,
            BackgroundColor = Colors.LightGray,
            ClassId = idComanda.ToString(),
            Margin = new Thickness(Global.UIMultiplierWidth * 3, Global.UIMultiplierHeight * 3),
            Padding = (Thickness)1,
            CornerRadius = 0
        };
        // Scales the platform's default font size instead of setting an absolute value, so text
        // grows with the same multipliers as the button.
        button.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
        button.Clicked += (s, e) => { buttonSchimbareComanda_Clicked(s, e); };

        gridRow.Add(button, 0, 0);

        // The current order gets a wider 7-unit margin, the "Saga" brush and white text, so it
        // stands out from the light-gray buttons.
        if (comandaCurenta)
        {
            button.Margin = new Thickness(Global.UIMultiplierWidth * 7, Global.UIMultiplierHeight * 7);
            button.Background = (Brush)Global.TryGetColor("Saga");
            button.TextColor = Colors.White;
        }

        return gridRow;
    }
}

//------------------------------- BUTOANE FILTRU --------------------------------------

//Buton pentru selectarea grupei dupa care se filtreaza produsele
public partial class Page_Comanda_Tableta
{
    /// <summary>
    /// The sender's StyleId holds the group name and its ClassId holds the group code. A StyleId of
    /// "TOATE" means no group filter, with an empty code.
    /// </summary>
    private async void buttonAfiseazaArticoleGrupa_Clicked(object sender, EventArgs e)
    {
        // Expects _customPopupGrupe to be set, since Close is called on it without a null check,
        // and then drops the reference.
        _customPopupGrupe.Close();
        _customPopupGrupe = null;

        if (((Button)sender).StyleId != "TOATE")
        {
            filtreazaGrupa = true;
            filtruCodGrupa = ((Button)sender).ClassId;
            filtruDenumireGrupa = ((Button)sender).StyleId;
        }
        else
        {
            filtreazaGrupa = false;
            filtruCodGrupa = string.Empty;
            filtruDenumireGrupa = "TOATE";
        }

        //Reset search box
        entrySearchBox.Text = string.Empty;

        // Takes no arguments, so the filter fields and the cleared search text must be set before
        // this call.
        await FiltreazaArticole();
    }
}

//Butonul de editare a comenzii curente

public partial class Page_Comanda_Tableta
{
    private void buttonPickerComandaAnuleaza_Clicked(object sender, EventArgs e)
    {
        // Only clears the reference; nothing is closed here.
        _customPopupPickerComanda = null;
    }

    /// <summary>
    /// Builds a fresh popup on every click and wires all its buttons before deciding whether it
    /// will be shown at all.
    /// </summary>
    private async void buttonComandaFerma_Clicked(object sender, EventArgs e)
    {
        bool afiseazaComandaCuTiparire = false;

        _customPopupValidareComanda = new CustomPopupValidareComanda();

        // Taps outside cannot dismiss the popup, so it ends only through one of its own buttons.
        _customPopupValidareComanda.CanBeDismissedByTappingOutsideOfPopup = false;
        _customPopupValidareComanda.ButtonValidareComanda_Renunta.Clicked += (s, p) =>
        { buttonValidareComanda_Renunta_Clicked(s, p); };

        _customPopupValidareComanda.ButtonValidareComanda_CuTiparire.Clicked += (s, v) =>
        { buttonValidareComanda_CuTiparire_Clicked(s, v); };

        _customPopupValidareComanda.ButtonValidareComanda_FaraTiparire.Clicked += (s, x) =>
        { buttonValidareComanda_FaraTiparire_Clicked(s, x); };

        // The three view buttons act like tabs, and each one shows only its own BoxView marker. In
        // the all-products view the print button reads RE-TIPARIRE once the order is transmitted
        // or served. The new and cancelled views always set it to CU TIPARIRE.
        _customPopupValidareComanda.ButtonValidareComanda_ToateProdusele.Clicked += delegate (object s, EventArgs e)
        {
            _customPopupValidareComanda.BoxviewValidareComanda_ToateProdusele.IsVisible = true;
            _customPopupValidareComanda.BoxviewValidareComanda_ProduseNoi.IsVisible = false;
            _customPopupValidareComanda.BoxviewValidareComanda_ProduseAnulate.IsVisible = false;

            if (comandaTransmisa || comandaServita)
            {
                _customPopupValidareComanda.ButtonValidareComanda_CuTiparire.Text = "RE-TIPARIRE";
            }
            else
            {
                _customPopupValidareComanda.ButtonValidareComanda_CuTiparire.Text = "CU TIPARIRE";
            }
        };

        _customPopupValidareComanda.ButtonValidareComanda_ProduseNoi.Clicked += delegate (object s, EventArgs e)
        {
            _customPopupValidareComanda.BoxviewValidareComanda_ToateProdusele.IsVisible = false;
            _customPopupValidareComanda.BoxviewValidareComanda_ProduseNoi.IsVisible = true;
            _customPopupValidareComanda.BoxviewValidareComanda_ProduseAnulate.IsVisible = false;
            _customPopupValidareComanda.ButtonValidareComanda_CuTiparire.Text = "CU TIPARIRE";
        };

        _customPopupValidareComanda.ButtonValidareComanda_ProduseAnulate.Clicked += delegate (object s, EventArgs e)
        {
            _customPopupValidareComanda.BoxviewValidareComanda_ToateProdusele.IsVisible = false;
            _customPopupValidareComanda.BoxviewValidareComanda_ProduseNoi.IsVisible = false;
            _customPopupValidareComanda.BoxviewValidareComanda_ProduseAnulate.IsVisible = true;
            _customPopupValidareComanda.ButtonValidareComanda_CuTiparire.Text = "CU TIPARIRE";
        };

        // With no line grids, only a message appears and the popup built above is never shown.
        if (stacklayoutArticoleComanda.Children.Count == 0)
        {
            await this.ShowPopupAsyncEx("Nu exista articole selectate pe masa curenta!");
        }
        else
        {
            // Transmitted or cashed orders get the reprint layout and the warning set further
            // down.
            if (comandaTransmisa || comandaIncasata)
            {
                afiseazaComandaCuTiparire = true;
            }

            bool exists_state_normal = false;
            bool exists_state_anulat = false;

            // The cast assumes every child of the list is a Grid. A State of "Anulat" enables the
            // cancelled view and "Normal" enables the new view, while null or any other State
            // enables neither. For example, lines in Normal and Servit enable new items and
            // disable cancelled ones.
            foreach (Grid child in stacklayoutArticoleComanda.Children)
            {
                //Verificam starea de anulat sau normal a produsului
                var artState = child.GetValue(AttachedProperties.StateProperty) as string;
                if (artState != null)
                {
                    if (artState.Trim() == "Anulat")
                    {
                        exists_state_anulat = true;
                    }

                    if (artState.Trim() == "Normal")
                    {
                        exists_state_normal = true;
                    }
                }
            }

            if (exists_state_anulat == false)
            {
                //Toate produsele anulate nu sunt disponibil
                _customPopupValidareComanda.ButtonValidareComanda_ProduseAnulate.IsEnabled = false;
            }
            else
            {
                _customPopupValidareComanda.ButtonValidareComanda_ProduseAnulate.IsEnabled = true;
            }

            if (exists_state_normal == false)
            {
                //Toate produsele anulate
                _customPopupValidareComanda.ButtonValidareComanda_ProduseNoi.IsEnabled = false;
            }
            else
            {
                _customPopupValidareComanda.ButtonValidareComanda_ProduseNoi.IsEnabled = true;
            }

            // The popup always opens on the all-products view, whichever of the other views are
            // enabled.
            _customPopupValidareComanda.BoxviewValidareComanda_ToateProdusele.IsVisible = true;
            _customPopupValidareComanda.BoxviewValidareComanda_ProduseNoi.IsVisible = false;
            _customPopupValidareComanda.BoxviewValidareComanda_ProduseAnulate.IsVisible = false;

            if (afiseazaComandaCuTiparire)
            {
                _customPopupValidareComanda.LabelValidareComandaWarning.Text = "Nu ati adaugat articole noi la comanda dupa ultima Comanda Ferma!";
                _customPopupValidareComanda.LabelValidareComandaWarning.IsVisible = true;
                _customPopupValidareComanda.LabelValidareComandaWarning.HorizontalOptions = LayoutOptions.Center;
                _customPopupValidareComanda.LabelValidareComandaWarning.VerticalOptions = LayoutOptions.Center;
                _customPopupValidareComanda.ButtonValidareComanda_CuTiparire.Text = "RE-TIPARIRE";
                _customPopupValidareComanda.LabelVCTitlu.IsVisible = false;
            }
            else
            {
                // The warning gets a height of 0 as well as being hidden, so it takes no space in
                // the popup.
                _customPopupValidareComanda.LabelValidareComandaWarning.HeightRequest = 0;
                _customPopupValidareComanda.LabelValidareComandaWarning.IsVisible = false;
                _customPopupValidareComanda.ButtonValidareComanda_CuTiparire.Text = "CU TIPARIRE";
                _customPopupValidareComanda.ButtonValidareComanda_CuTiparire.IsEnabled = true;
                _customPopupValidareComanda.ButtonValidareComanda_FaraTiparire.IsEnabled = true;
                _customPopupValidareComanda.LabelVCTitlu.IsVisible = true;
            }

            // The await keeps this handler pending until the popup closes.
            await this.ShowPopupAsync(_customPopupValidareComanda);
        }
    }

    private void buttonValidareComanda_Renunta_Clicked(object sender, EventArgs e)
    {
        _customPopupValidareComanda = null;
    }
}

//Buton pentru selectarea gestiunii dupa care se filtreaza produsele
public partial class Page_Comanda_Tableta
{
    /// <summary>
    /// Works like the group handler, but on the gestiune fields, and it also sets the fade
    /// background's opacity to 0.65.
    /// </summary>
    private async void buttonAfiseazaArticoleGestiuni_Clicked(object sender, EventArgs e)
    {
        _customPopupGestiuni.Close();
        _customPopupGestiuni = null;

        boxviewFadeBackground.Opacity = 0.65;

        if (((Button)sender).StyleId != "TOATE")
        {
            filtreazaGestiune = true;
            filtruCodGestiune = ((Button)sender).ClassId;
            filtruDenumireGestiune = ((Button)sender).StyleId;
        }
        else
        {
            filtreazaGestiune = false;
            filtruCodGestiune = string.Empty;
            filtruDenumireGestiune = "TOATE";
        }

        //Reset search box
        entrySearchBox.Text = string.Empty;

        await FiltreazaArticole();
    }
}

//Buton Comanda Servita
public partial class Page_Comanda_Tableta
{
    private async void buttonComandaServita_Clicked(object sender, EventArgs e)
    {
        // Hides the fade background before anything else, whichever branch runs.
        boxviewFadeBackground.IsVisible = false;

        // A line can be served only after a firm order has set comandaTransmisa; otherwise only a
        // message is shown.
        if (comandaTransmisa)
        {
            bool servitPartial = false;

            // Removes the edit bar first, so the loop below goes over article lines only.
            if (gridBaraEditare != null)
            {
                stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
            }

            // Children that are not Grids are skipped.
            foreach (var view in stacklayoutArticoleComanda.Children)
            {
                if (view is Grid)
                {
                    var dataRow = ((Grid)view).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                    var state = ((Grid)view).GetValue(AttachedProperties.StateProperty) as string;

                    //Verificam daca produsul e PREPARAT / REDUCTA
                    bool articolPrepPreg = true;

                    //Verific daca produsul e P/R
                    if (dataRow["data_inlucru"] != DBNull.Value && dataRow["data_preparat"] == DBNull.Value)
                    {
                        // A line that is in work (data_inlucru set) but not yet prepared
                        // (data_preparat null) is skipped and makes the serve partial. For
                        // example, a dessert still in work keeps its colour, and comandaServita
                        // stays false.
                        articolPrepPreg = false;
                        servitPartial = true;
                    }


                    // Only lines in Comandat or Preparat that passed the check above are served;
                    // lines already Servit or in any other state are left alone.
                    if ((state == "Comandat" || state == "Preparat") && articolPrepPreg)
                    {
                        foreach (var child in ((Grid)view).Children)
                        {
                            if (child is Label label && (label.StyleId == "Nume" || label.StyleId == "Cantitate" || label.StyleId == "Pret"))
                            {
                                // Marks the name, quantity and price labels of a served line in
                                // green.
                                label.TextColor = Microsoft.Maui.Graphics.Color.FromArgb("678D58");
                            }
                        }

                        ((Grid)view).SetValue(AttachedProperties.StateProperty, "Servit");

                        // Selects the current order's rows by the id in DtComenziMasa at
                        // IndexComandaSelectata, then updates only the row whose trimmed id text
                        // matches this line's DataRow. The id is joined into the filter expression
                        // as text.
                        DataRow[] foundRows = _dtArticoleMasa.Select("id_comanda = " + DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"] + "");
                        // One timestamp is used for both the in-memory row and the database, so
                        // they match.
                        DateTime dtNow = DateTime.Now;

                        foreach (DataRow row in foundRows)
                        {
                            if (row["id"].ToString().Trim() == dataRow["id"].ToString().Trim())
                            {
                                row["servit"] = 1;
                                row["data_servire"] = dtNow;
                            }
                        }

                        // Each served item opens and closes its own connection. A failed UPDATE shows
                        // the error and stops before the success message, as on the phone; the
                        // in-memory row and the label colour have already changed by then.
                        FbConnection con = Global.GetFirebirdConnection();
                        FbCommand command = con.CreateCommand();

                        // The values go in as typed parameters, a Firebird timestamp and an
                        // integer, not as text inside the SQL.
                        command.CommandText = "UPDATE comenzi_detalii set servit = 1, data_servire = @data_servire where id = @id";


                        command.Parameters.Add("@data_servire", FbDbType.TimeStamp).Value = dtNow;
                        command.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(dataRow["id"]);

                        try
                        {
                            Global.OpenConnectionEx(con);
                            command.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            await this.ShowPopupAsyncEx("A aparut o eroare la servirea comenzii!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                            return;
                        }
                        finally
                        {
                            // The finally block closes the connection on success and also on the
                            // early return after an error.
                            Functions.CloseConnection(con);
                        }
                    }
                }

            }

            //Feedback pe buton
            var token = new CancellationTokenSource();

            // Sets the snackbar's look; it is anchored to the served button and stays for 5
            // seconds.
            var snackbarOptions = new SnackbarOptions
            {
                BackgroundColor = Colors.White,
                TextColor = Colors.Black,
                ActionButtonTextColor = Colors.Red,
                CornerRadius = new CornerRadius(10),
            };

            string text = "Comanda a fost servita!";
            string actionButtonText = "OK";
            TimeSpan duration = TimeSpan.FromSeconds(5);

            await buttonComandaServita.DisplaySnackbar(text, null, actionButtonText, duration, snackbarOptions, token.Token);

            //Reset timer pentru a nu se sterge articolele servite
            ResetTimer_UpdateComanda();

            // Only a full serve sets comandaServita, which the firm-order popup later reads to
            // label the print button RE-TIPARIRE.
            if (!servitPartial)
            {
                comandaServita = true;
            }

            // Removes the selected line's edit bar if it is still attached and sets that line's
            // background back to light gray.
            if (selectedArticoleComanda != null)
            {
                //Remove show UPDATE/DELETE
                if (gridBaraEditare != null)
                {
                    stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                }

                //Change color comanda current to gray
                selectedArticoleComanda.BackgroundColor = Colors.LightGray;
                selectedArticoleComanda = null;
            }

            //Remove NOU mark de pe ultimul articol
            if (lastArticolAdaugat != null)
            {
                // Child 6 of the last added line is taken to be the NOU marker. It stays in the
                // layout with IsVisible true but becomes transparent, so the row keeps its size.
                View grid = (View)lastArticolAdaugat.Children[6];

                grid.IsVisible = true;
                grid.Opacity = 0;

                lastArticolAdaugat = null;
            }

        }
        else
        {
            // Reached when no firm order has set comandaTransmisa; nothing is changed.
            await this.ShowPopupAsyncEx("Pentru a putea servi comanda trebuie sa efectuati in prealabil o comanda ferma!");
        }
    }
}
