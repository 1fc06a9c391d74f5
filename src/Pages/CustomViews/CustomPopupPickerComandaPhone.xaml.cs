/*
 * Builds a popup whose padding, widths, heights and cancel-label font are scaled by the Global
 * multipliers at construction, exposes its picker layouts and cancel button to callers, and closes
 * itself when that button is clicked.
 */
using RentaRia.Classes;

namespace RentaRia.Pages.CustomViews;

public partial class CustomPopupPickerComandaPhone : CommunityToolkit.Maui.Views.Popup
{


    /// <summary>
    /// Read-only pass-throughs to the XAML-named elements, so callers can fill or wire them.
    /// </summary>
    public StackLayout StacklayoutPickerComandaWindowPhone { get => stacklayoutPhone_PCWindow; }
    public StackLayout StackLayoutPickerComanda { get => stacklayoutPickerComenzi; }
    public Button ButtonPickerComandaAnuleaza { get => buttonPickerComandaAnuleaza; }

    #region FUNCTII
    public CustomPopupPickerComandaPhone()
    {
        InitializeComponent();
        stacklayoutPhone_PCWindow.Padding = new Thickness(25 * Global.UIMultiplierWidth,
                                                         25 * Global.UIMultiplierHeight);
        // Unlike the grid width, this also multiplies by SizeMultiplier: width multiplier 1 and
        // size multiplier 1.5 give 450.
        stacklayoutPhone_PCWindow.WidthRequest = 300 * Global.UIMultiplierWidth * Global.SizeMultiplier;

        gridAnuleaza.HeightRequest = 100 * Global.UIMultiplierHeight;
        gridAnuleaza.WidthRequest = 300 * Global.UIMultiplierWidth;

        labelAnuleaza.Margin = new Thickness(10 * Global.UIMultiplierWidth);
        labelAnuleaza.FontSize = 30 * Global.UIMultiplierWidth;

    }
    #endregion

    private void buttonPickerComandaAnuleaza_Clicked(object sender, EventArgs e)
    {
        // Dismisses the popup.
        Close();
    }
}
