/*
 * Switches the kitchen page between monitored locations and between the Comenzi, Articole and
 * Bonuri views, handles log-off and the jump to settings, and recolours the selected order and its
 * edit bar from the state of the listed item rows. Each switch handler stops early without a
 * connection, disables the related buttons and shows a cover grid, updates shared state, awaits
 * ActualizeazaDateAsync with any error swallowed, and then re-enables the controls. The shared
 * state is eCurrentMod, gestiuneSelectata, buttonSelectedGestiune, gridSelectedMaster and the
 * Global defaults. CheckStatusBaraEditare runs CheckStatusInLucru before CheckStatusPreparat, so
 * wherever both set the same colour, the second one's value stands.
 */
using System.Data;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;

namespace RentaRia.Pages;

public partial class Page_Bucatarie : ContentPage
{
    /// <summary>
    /// Schimbare gestiune monitorizata.
    /// </summary>
    private async void buttonSchimbareGestiune_Clicked(object sender, DataRow dr, bool extra)
    {
        // The connection check comes before any control is disabled, so returning here leaves
        // nothing to undo.
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        // Which cover is shown depends on the current mode: the left list is covered in the two
        // list modes and the card area is covered in Bonuri.
        if (eCurrentMod == EMods.Comenzi || eCurrentMod == EMods.Articole)
        {
            gridCover_Left.IsVisible = true;
        }

        if (eCurrentMod == EMods.Bonuri)
        {
            gridCover_Cards.IsVisible = true;
        }

        stacklayoutB_Gestiuni.IsEnabled = false;

        // When extra is false, dr is a location row and its columns are read. When extra is true,
        // the choice means all locations and dr is not used.
        if (!extra)
        {
            // reset selectie 
            if (buttonSelectedGestiune != null)
            {
                // This returns the previously selected button to neutral colours. It is null
                // before the first selection.
                buttonSelectedGestiune.Background = Colors.LightGray;
                buttonSelectedGestiune.TextColor = Colors.Black;
            }

            // set buton selectat.
            buttonSelectedGestiune = sender as Button;
            // The sender must be the tapped Button, because the result of the as-cast is used
            // without a null check.
            buttonSelectedGestiune.Background = Global.TryGetColor("Saga");
            buttonSelectedGestiune.TextColor = Colors.White;

            // The code and the name come from the same row. The code goes into gestiuneSelectata,
            // while the Global default keeps the display name.
            gestiuneSelectata = dr["cod_gestiune"].ToString().Trim();

            SetTitle(dr["denumire_gestiune"].ToString().Trim());

            Global.DefaultGestiuneMonitorizare = dr["denumire_gestiune"].ToString().Trim();
        }
        else
        {
            // reset selectie 
            if (buttonSelectedGestiune != null)
            {
                // This does the same reset as in the single-location branch. Only the stored
                // values differ.
                buttonSelectedGestiune.Background = Colors.LightGray;
                buttonSelectedGestiune.TextColor = Colors.Black;
            }

            // set buton selectat.
            buttonSelectedGestiune = sender as Button;
            buttonSelectedGestiune.Background = Global.TryGetColor("Saga");
            buttonSelectedGestiune.TextColor = Colors.White;

            // An empty code, an empty Global default and the title TOATE together mark the
            // all-locations choice.
            gestiuneSelectata = "";

            SetTitle("TOATE");

            Global.DefaultGestiuneMonitorizare = string.Empty;
        }

        // The location buttons stay disabled until the reload finishes, so a second tap cannot
        // start an overlapping refresh. Any error from the reload is swallowed so that they are
        // re-enabled below.
        try
        {
            await ActualizeazaDateAsync();
        }
        catch (Exception exDetails)
        {
            // The message is only copied into a local variable, so a failed reload leaves no trace
            // beyond the data that was already shown.
            string ignore = exDetails.Message;
        }

        // Only the card cover is hidden here, whichever mode showed a cover above.
        gridCover_Cards.IsVisible = false;

        stacklayoutB_Gestiuni.IsEnabled = true;

        // Both list-mode buttons are enabled after a location change, whatever mode is active.
        buttonMod_Comenzi.IsEnabled = true;

        buttonMod_Articole.IsEnabled = true;

        // After a location change, the preview box is hidden and the Incarcare control is left
        // disabled.
        BoxPreview.IsVisible = false;

        Incarcare.IsEnabled = false;
    }

    /// <summary>
    /// Reads each item row under stacklayoutListaArticole and colours the selected order: the
    /// in-progress colours are used when every row has a data_inlucru value, and the unprepared
    /// colours otherwise. In the selected order's grid, child 0 is the button, children 1 and 2 are
    /// labels, and children 3 and 4 are labels that are recoloured only in Comenzi mode.
    /// </summary>
    private void CheckStatusInLucru()
    {
        // A reload while the bar marks a whole order line by line can leave no order selected.
        if (gridBaraEditare != null && gridSelectedMaster != null)
        {
            bool toateInLucru = true;

            foreach (Grid gridMaster in stacklayoutListaArticole.Children)
            {
                // Every child must be a Grid that carries a DataRow in DataRowProperty, or the
                // column read below fails.
                DataRow drMaster = gridMaster.GetValue(AttachedProperties.DataRowProperty) as DataRow;

                // A DBNull in data_inlucru means the row has not been started. For example, rows
                // with values A, B and DBNull end with toateInLucru false.
                if (drMaster["data_inlucru"] != DBNull.Value)
                {
                    // toate articolele sunt inlucru
                }
                else
                {
                    // The loop does not break at the first unstarted row, so every row is still
                    // read.
                    toateInLucru = false;
                }
            }

            // The same all-or-nothing rule holds on an empty list: with no rows, toateInLucru stays
            // true and the order is coloured as in progress.
            if (toateInLucru)
            {
                // toate articolele sunt inlucru

                (gridSelectedMaster.Children[1] as Label).TextColor = inlucruLabelColor;
                (gridSelectedMaster.Children[2] as Label).TextColor = inlucruLabelColor;

                // In Comenzi mode, labels 3 and 4 turn black in the in-progress state, while in
                // the unprepared branch they take the same colour as labels 1 and 2.
                if (eCurrentMod == EMods.Comenzi)
                {
                    (gridSelectedMaster.Children[3] as Label).TextColor = Colors.Black;
                    (gridSelectedMaster.Children[4] as Label).TextColor = Colors.Black;
                }

                (gridBaraEditare.Children[1] as Button).TextColor = Colors.Red;

                (gridSelectedMaster.Children[0] as Button).BackgroundColor = inlucruButtonSelectedColor;
                (gridSelectedMaster.Children[0] as Button).SetValue(AttachedProperties.InitialColorProperty, inlucruButtonColor);
                (gridSelectedMaster.Children[0] as Button).SetValue(AttachedProperties.SelectedColorProperty, inlucruButtonSelectedColor);
            }
            else
            {
                // cel putin un articol este nepreparat

                (gridSelectedMaster.Children[1] as Label).TextColor = nepreparatLabelColor;
                (gridSelectedMaster.Children[2] as Label).TextColor = nepreparatLabelColor;

                if (eCurrentMod == EMods.Comenzi)
                {
                    (gridSelectedMaster.Children[3] as Label).TextColor = nepreparatLabelColor;
                    (gridSelectedMaster.Children[4] as Label).TextColor = nepreparatLabelColor;
                }

                (gridBaraEditare.Children[1] as Button).TextColor = Colors.Black;

                (gridSelectedMaster.Children[0] as Button).BackgroundColor = nepreparatButtonSelectedColor;
                (gridSelectedMaster.Children[0] as Button).SetValue(AttachedProperties.InitialColorProperty, nepreparatButtonColor);
                (gridSelectedMaster.Children[0] as Button).SetValue(AttachedProperties.SelectedColorProperty, nepreparatButtonSelectedColor);
            }
        }
    }

    /// <summary>
    /// Picks one of three states for the selected order, checked in this order of precedence: all
    /// rows prepared, then all rows in progress, then unprepared. It also enables or disables the
    /// edit bar's second button to match.
    /// </summary>
    private void CheckStatusPreparat()
    {
        if (gridBaraEditare != null && gridSelectedMaster != null)
        {
            // Both flags start true and are only ever cleared, so an empty list counts as all
            // prepared.
            bool toatePreparate = true;
            bool toateInLucru = true;

            // 'Preparat'
            foreach (Grid gridMaster in stacklayoutListaArticole.Children)
            {
                DataRow drMaster = gridMaster.GetValue(AttachedProperties.DataRowProperty) as DataRow;

                // Only the exact text 0, after trimming, marks a row as not prepared.
                if (drMaster["preparat"].ToString().Trim() == "0")
                {
                    toatePreparate = false;
                }

                if (drMaster["data_inlucru"] == DBNull.Value)
                {
                    toateInLucru = false;
                }
            }

            // Example: rows with preparat 1, 1, 0 that all have data_inlucru set end with
            // toatePreparate false and toateInLucru true, so the order gets the in-progress
            // colours.
            if (toatePreparate)
            {
                // toate articolele sunt preparate
                (gridBaraEditare.Children[2] as Button).TextColor = Colors.Red;

                (gridBaraEditare.Children[1] as Button).IsEnabled = false;
                (gridBaraEditare.Children[1] as Button).TextColor = Colors.Black;

                (gridSelectedMaster.Children[1] as Label).TextColor = preparatLabelColor;
                (gridSelectedMaster.Children[2] as Label).TextColor = preparatLabelColor;

                if (eCurrentMod == EMods.Comenzi)
                {
                    (gridSelectedMaster.Children[3] as Label).TextColor = preparatLabelColor;
                    (gridSelectedMaster.Children[4] as Label).TextColor = preparatLabelColor;
                }

                (gridSelectedMaster.Children[0] as Button).BackgroundColor = preparatButtonSelectedColor;
                (gridSelectedMaster.Children[0] as Button).SetValue(AttachedProperties.InitialColorProperty, preparatButtonColor);
                (gridSelectedMaster.Children[0] as Button).SetValue(AttachedProperties.SelectedColorProperty, preparatButtonSelectedColor);
            }
            else
            {
                // cel putin un articol este nepreparat
                (gridBaraEditare.Children[2] as Button).TextColor = Colors.Black;

                (gridBaraEditare.Children[1] as Button).IsEnabled = true;

                // This branch repeats the test from CheckStatusInLucru, but labels 3 and 4 get the
                // in-progress label colour here instead of black.
                if (toateInLucru)
                {
                    (gridSelectedMaster.Children[1] as Label).TextColor = inlucruLabelColor;
                    (gridSelectedMaster.Children[2] as Label).TextColor = inlucruLabelColor;

                    if (eCurrentMod == EMods.Comenzi)
                    {
                        (gridSelectedMaster.Children[3] as Label).TextColor = inlucruLabelColor;
                        (gridSelectedMaster.Children[4] as Label).TextColor = inlucruLabelColor;
                    }

                    (gridSelectedMaster.Children[0] as Button).BackgroundColor = inlucruButtonSelectedColor;
                    (gridSelectedMaster.Children[0] as Button).SetValue(AttachedProperties.InitialColorProperty, inlucruButtonColor);
                    (gridSelectedMaster.Children[0] as Button).SetValue(AttachedProperties.SelectedColorProperty, inlucruButtonSelectedColor);
                }
                else
                {
                    (gridSelectedMaster.Children[1] as Label).TextColor = nepreparatLabelColor;
                    (gridSelectedMaster.Children[2] as Label).TextColor = nepreparatLabelColor;

                    if (eCurrentMod == EMods.Comenzi)
                    {
                        (gridSelectedMaster.Children[3] as Label).TextColor = nepreparatLabelColor;
                        (gridSelectedMaster.Children[4] as Label).TextColor = nepreparatLabelColor;
                    }

                    (gridSelectedMaster.Children[0] as Button).BackgroundColor = nepreparatButtonSelectedColor;
                    (gridSelectedMaster.Children[0] as Button).SetValue(AttachedProperties.InitialColorProperty, nepreparatButtonColor);
                    (gridSelectedMaster.Children[0] as Button).SetValue(AttachedProperties.SelectedColorProperty, nepreparatButtonSelectedColor);
                }
            }
        }

        // This runs whenever the bar exists, even when no order is selected, so the second
        // button's background is always reset to light grey.
        if (gridBaraEditare != null)
        {
            (gridBaraEditare.Children[1] as Button).BackgroundColor = Colors.LightGray;
        }
    }

    /// <summary>
    /// Verifica statusul barei de editare.
    /// </summary>
    private void CheckStatusBaraEditare()
    {
        // The order of these two calls matters. CheckStatusPreparat overwrites the order's
        // colours, so CheckStatusInLucru only adds the second bar button's red text when not every
        // row is prepared.
        CheckStatusInLucru();

        CheckStatusPreparat();
    }

    /// <summary>
    /// Revine la Meniul Ospatari.
    /// </summary>
    private async void buttonLogOff_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        // The six Global loads run one after another on a thread-pool thread. They are awaited, so
        // the page is popped only after all six have finished.
        await Task.Run(() => {
            Global.IncarcaDateConfig();
            Global.IncarcaDateOspatari();
            Global.IncarcaDateMeseOspatari();
            Global.IncarcaDateOspatariGrupe();
            Global.IncarcaDateOspatariGestiuni();
            Global.IncarcaDateOspatariDrepturi();
        });

        User.IsAdmin = false;

        // popupOptiuniMese must be non-null here. It is cleared after closing, so it cannot be
        // closed a second time through this field.
        popupOptiuniMese.Close();
        popupOptiuniMese = null;

        await Navigation.PopAsync();
    }

    /// <summary>
    /// Deschide Setarile.
    /// </summary>
    private async void buttonSetari_Clicked(object sender, EventArgs e)
    {
        // This handler has no connection check and does not reload any Global data before leaving.
        popupOptiuniMese.Close();
        popupOptiuniMese = null;
        // The settings page is put under the current root, and the pop then removes everything
        // above it. For example, a stack of [A, Kitchen] becomes [Setari, A, Kitchen] and then
        // [Setari].
        Navigation.InsertPageBefore(new Page_Setari(), Navigation.NavigationStack.First());
        await Navigation.PopToRootAsync();
    }

    /// <summary>
    /// Only changes state and controls, and does no reloading. Each click handler calls it first
    /// and then awaits ActualizeazaDateAsync itself.
    /// </summary>
    private void ChangeMod(EMods eMods)
    {
        switch (eMods)
        {
            case EMods.Comenzi:
                {
                    // Each mode clears the selected order, because the list it pointed into is
                    // about to be rebuilt.
                    gridSelectedMaster = null;

                    gridLower_Main.IsVisible = true;
                    stacklayoutLower_Secondary.IsVisible = false;

                    buttonMod_Comenzi.Background = Global.TryGetColor("Saga");
                    buttonMod_Comenzi.TextColor = Colors.White;

                    buttonMod_Articole.Background = Colors.LightGray;
                    buttonMod_Articole.TextColor = Colors.Black;

                    buttonMod_ComenziCards.Background = Colors.LightGray;
                    buttonMod_ComenziCards.TextColor = Colors.Black;
                    labelMod_ComenziCards_Count.TextColor = Colors.Black;

                    buttonMod_Comenzi.FontAttributes = FontAttributes.Bold;
                    buttonMod_Articole.FontAttributes = FontAttributes.None;
                    buttonMod_ComenziCards.FontAttributes = FontAttributes.None;

                    // The stored mode names are Comenzi, Articole and Cards. Bonuri is stored as
                    // Cards.
                    Global.DefaultModMonitorizare = "Comenzi";

                    // In Comenzi mode, the left headers show table, time, waiter and order, and
                    // the right header shows Meniu.
                    labelBLeft_Masa.Text = "Masa";
                    labelBLeft_Ora.IsVisible = true;
                    labelBLeft_Ospatar.IsVisible = true;
                    labelBLeft_Comanda.Text = "Comanda";

                    labelBRight_Meniu.Text = "Meniu";

                    eCurrentMod = EMods.Comenzi;
                }
                break;

            case EMods.Articole:
                {
                    gridSelectedMaster = null;

                    gridLower_Main.IsVisible = true;
                    stacklayoutLower_Secondary.IsVisible = false;

                    buttonMod_Comenzi.Background = Colors.LightGray;
                    buttonMod_Comenzi.TextColor = Colors.Black;

                    buttonMod_Articole.Background = Global.TryGetColor("Saga");
                    buttonMod_Articole.TextColor = Colors.White;

                    buttonMod_ComenziCards.Background = Colors.LightGray;
                    buttonMod_ComenziCards.TextColor = Colors.Black;
                    labelMod_ComenziCards_Count.TextColor = Colors.Black;

                    buttonMod_Comenzi.FontAttributes = FontAttributes.None;
                    // The |= here adds Bold to whatever attributes the button already has, rather
                    // than replacing them.
                    buttonMod_Articole.FontAttributes |= FontAttributes.Bold;
                    buttonMod_ComenziCards.FontAttributes |= FontAttributes.None;

                    Global.DefaultModMonitorizare = "Articole";

                    // In Articole mode, the left headers become Articol and Stare, the time and
                    // waiter columns are hidden, and the right header names the table.
                    labelBLeft_Masa.Text = "Articol";
                    labelBLeft_Ora.IsVisible = false;
                    labelBLeft_Ospatar.IsVisible = false;
                    labelBLeft_Comanda.Text = "Stare";

                    labelBRight_Meniu.Text = "Masa";

                    eCurrentMod = EMods.Articole;
                }
                break;

            case EMods.Bonuri:
                {
                    gridSelectedMaster = null;

                    buttonMod_Comenzi.Background = Colors.LightGray;
                    buttonMod_Comenzi.TextColor = Colors.Black;

                    buttonMod_Articole.Background = Colors.LightGray;
                    buttonMod_Articole.TextColor = Colors.Black;

                    buttonMod_ComenziCards.Background = Global.TryGetColor("Saga");
                    buttonMod_ComenziCards.TextColor = Colors.White;
                    labelMod_ComenziCards_Count.TextColor = Colors.White;

                    buttonMod_Comenzi.FontAttributes = FontAttributes.None;
                    buttonMod_Articole.FontAttributes = FontAttributes.None;
                    buttonMod_ComenziCards.FontAttributes = FontAttributes.Bold;

                    Global.DefaultModMonitorizare = "Cards";

                    // Bonuri hides the main lower area and shows the secondary one. It does not
                    // change any header labels.
                    gridLower_Main.IsVisible = false;
                    stacklayoutLower_Secondary.IsVisible = true;

                    eCurrentMod = EMods.Bonuri;
                }
                break;
        }
    }

    private async void ButtonMod_Comenzi_Clicked(object sender, EventArgs e)    
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        // schimba modul

        buttonMod_Articole.IsEnabled = false;
        // The other two mode buttons are disabled before ChangeMod, so they cannot be tapped while
        // the mode switches.
        buttonMod_ComenziCards.IsEnabled = false;

        ChangeMod(EMods.Comenzi);

        // sterge articolele

        stacklayoutListaArticole.Children.Clear();
        labelMod_ComenziCards_Count.Text = string.Empty;

        // reactualizeaza comenzile + articolele

        buttonMod_Comenzi.IsEnabled = false;
        buttonMod_Articole.IsEnabled = false;
        buttonMod_ComenziCards.IsEnabled = false;

        // The location list is disabled along with the cover, so a location tap cannot start a
        // second reload.
        gridCover_Left.IsVisible = true;
        stacklayoutB_Gestiuni.IsEnabled = false;

        try {
            await ActualizeazaDateAsync();
        }
        catch (Exception exDetails) {
            string ignore = exDetails.Message;
        }        

        // The other two mode buttons and the location list are re-enabled here, but
        // buttonMod_Comenzi is left disabled after the reload.
        stacklayoutB_Gestiuni.IsEnabled = true;
        buttonMod_Articole.IsEnabled = true;
        buttonMod_ComenziCards.IsEnabled = true;
    }

    private async void ButtonMod_Articole_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        // schimba modul

        buttonMod_Comenzi.IsEnabled = false;
        buttonMod_ComenziCards.IsEnabled = false;

        // Follows the same sequence as the Comenzi handler, except that all four controls are
        // re-enabled at the end.
        ChangeMod(EMods.Articole);

        // sterge articolele

        stacklayoutListaArticole.Children.Clear();
        labelMod_ComenziCards_Count.Text = string.Empty;

        // reactualizeaza comenzile + articolele

        buttonMod_Comenzi.IsEnabled = false;
        buttonMod_Articole.IsEnabled = false;
        buttonMod_ComenziCards.IsEnabled = false;

        gridCover_Left.IsVisible = true;
        stacklayoutB_Gestiuni.IsEnabled = false;

        // Any error from the reload is swallowed so that the buttons and the location list below
        // are always re-enabled.
        try
        {
            await ActualizeazaDateAsync();
        }
        catch (Exception exDetails)
        {
            string ignore = exDetails.Message;
        }

        stacklayoutB_Gestiuni.IsEnabled = true;
        buttonMod_Comenzi.IsEnabled = true;
        buttonMod_Articole.IsEnabled = true;
        buttonMod_ComenziCards.IsEnabled = true;
    }

    private async void ButtonMod_ComenziGrid_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        // schimba modul

        buttonMod_Comenzi.IsEnabled = false;
        buttonMod_Articole.IsEnabled = false;

        // Unlike the list modes, this path does not clear stacklayoutListaArticole or the card
        // count, and it does not disable the location list.
        ChangeMod(EMods.Bonuri);

        // reactualizeaza comenzile + articolele

        buttonMod_Comenzi.IsEnabled = false;
        buttonMod_Articole.IsEnabled = false;
        // The cards button stays enabled during the reload, while the two list-mode buttons are
        // disabled.
        buttonMod_ComenziCards.IsEnabled = true;

        gridCover_Cards.IsVisible = true;

        try
        {
            await ActualizeazaDateAsync();
        }
        catch (Exception exDetails)
        {
            string ignore = exDetails.Message;
        }

        // The card cover is hidden and all three mode buttons are re-enabled once the reload ends,
        // whether it succeeded or not.
        gridCover_Cards.IsVisible = false;
        buttonMod_Comenzi.IsEnabled = true;
        buttonMod_Articole.IsEnabled = true;
        buttonMod_ComenziCards.IsEnabled = true;
    }

    /// <summary>
    /// Moves the edit bar in stacklayoutListaComenzi to the index after the selected order's stored
    /// list position.
    /// </summary>
    private void DeschideBaraEditare()
    {
        try
        {
            // gridSelectedMaster must be set and must carry ListPositionProperty. If either is
            // missing, the access or the unboxing throws, and the catch below handles it.
            int master = (int)gridSelectedMaster.GetValue(AttachedProperties.ListPositionProperty);

            // The bar is removed before it is inserted, so it appears only once. For example, a
            // stored position of 2 puts the bar at index 3 after the removal.
            stacklayoutListaComenzi.Children.Remove(gridBaraEditare);
            stacklayoutListaComenzi.Children.Insert(master + 1, gridBaraEditare);
        }
        catch (Exception ex)
        {
            // The whole exception text is shown, and the alert is not awaited, so this method
            // returns at once.
            DisplayAlert("Eroare!", ex.ToString(), "OK");
        }
    }
}
