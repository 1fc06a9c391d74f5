/*
 * Shows a popup whose stack layout is exposed read-only through StacklayoutTCPSS, with a cancel
 * button that closes it; the constructor scales the cancel area and its label by the global width
 * multiplier.
 */
using CommunityToolkit.Maui.Views;
using RentaRia.Classes;

namespace RentaRia.Pages.CustomViews;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CustomPopupTransferaComanda_PickerSpatiiServire : Popup
{
    public StackLayout StacklayoutTCPSS
    {
        get
        {
            return stacklayoutTCPSS;
        }
    }
    public CustomPopupTransferaComanda_PickerSpatiiServire()
	{
		InitializeComponent();

        // Height also uses the width multiplier, which keeps the 3:1 shape; a multiplier of 0.5
        // gives 150 by 50.
        gridAnuleaza.WidthRequest = 300 * Global.UIMultiplierWidth;
        gridAnuleaza.HeightRequest = 100 * Global.UIMultiplierWidth;

        labelAnuleaza.Margin = new Thickness(10 * Global.UIMultiplierWidth);
        labelAnuleaza.FontSize = 30 * Global.UIMultiplierWidth;
    }
    private void buttonTCPCAnuleaza_Clicked(object sender, EventArgs e)
    {
        // Close is called with no argument, so no result value is passed back.
        this.Close();
    }
}
