/*
 * A popup that exposes its inner stack layout so callers can fill it with choices, scales its
 * cancel area by the width multiplier, and closes when cancel is clicked.
 */
using CommunityToolkit.Maui.Views;
using RentaRia.Classes;

namespace RentaRia.Pages.CustomViews;

public partial class CustomPopupTransferaArticole_PickerComanda : Popup
{
	public StackLayout StacklayoutTAPC
	{ 
	  get 
	  { 
		return stacklayoutTAPC;
	  }
	}

	public CustomPopupTransferaArticole_PickerComanda()
	{
		InitializeComponent();

		// Height, margin and font also use the width multiplier.
		gridAnuleaza.WidthRequest = 300 * Global.UIMultiplierWidth;
		gridAnuleaza.HeightRequest = 100 * Global.UIMultiplierWidth;
		labelAnuleaza.Margin = 10 * Global.UIMultiplierWidth;
		labelAnuleaza.FontSize = 30 * Global.UIMultiplierWidth;
    }

    private void buttonTAPCAnuleaza_Clicked(object sender, EventArgs e)
    {
        Close();   
    }
}
