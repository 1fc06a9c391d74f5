/*
 * Popup that scales its XAML layout to the screen through global width and height multipliers,
 * exposes its window, picker container and cancel button to callers, and closes when cancel is
 * clicked.
 */
using CommunityToolkit.Maui.Views;

namespace RentaRia.Pages.CustomViews;

public partial class CustomPopupPickerComanda : Popup
{
	
	public StackLayout StackLayoutPopupPickerComanda { get => stacklayoutPCWindow; } 

	public StackLayout StacklayoutPickerComanda { get => stacklayoutPickerComanda; }
	public Button ButtonPickerComandaAnuleaza { get => buttonPickerComandaAnuleaza; }
	public CustomPopupPickerComanda()
	{
		InitializeComponent();

		// Two-value Thickness sets horizontal padding from the width multiplier and vertical
		// padding from the height multiplier.
		stacklayoutPCWindow.Padding = new Thickness(Classes.Global.UIMultiplierWidth * 25, Classes.Global.UIMultiplierHeight * 25);
		// The title scales by twice the width multiplier, so a multiplier of 1 doubles its font
		// size.
		labelPCTitlu.FontSize *= Classes.Global.UIMultiplierWidth * 2;
		labelPCSeparator01.FontSize *= Classes.Global.UIMultiplierWidth;
		labelPCSeparator02.FontSize *= Classes.Global.UIMultiplierWidth;
		//stacklayoutPickerComanda
		stacklayoutPickerComanda.Spacing = 5 * Classes.Global.UIMultiplierWidth;
		stacklayoutPickerComanda.WidthRequest = 450 * Classes.Global.UIMultiplierWidth;

		//gridAnuleaza
		gridAnuleaza.HeightRequest = Classes.Global.UIMultiplierHeight * 60;
		gridAnuleaza.WidthRequest = Classes.Global.UIMultiplierWidth * 180;
		labelAnuleaza.FontSize *= Classes.Global.UIMultiplierWidth;
		labelAnuleaza.Margin = new Thickness(10 *Classes.Global.UIMultiplierWidth, 0, 0, 0);

	}

	/// <summary>
	/// Closes the popup.
	/// </summary>
	private void buttonPickerComandaAnuleaza_Clicked(object sender, EventArgs e)
	{
		this.Close();
	}
}
