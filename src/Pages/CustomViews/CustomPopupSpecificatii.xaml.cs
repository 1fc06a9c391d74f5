/*
 * A CommunityToolkit popup whose read-only properties expose its XAML-named controls, so other
 * code can read the entry, reach the two buttons and fill the tags grid. The constructor builds
 * the controls, then resizes them with the Global multipliers. It uses a wider non-phone layout or
 * a phone layout that also scales by SizeMultiplier. Clicking the cancel button closes the popup.
 */
using CommunityToolkit.Maui.Views;
using RentaRia.Classes;

namespace RentaRia.Pages.CustomViews;

public partial class CustomPopupSpecificatii : Popup
{
	/// <summary>
	/// Each getter returns the control instance created by InitializeComponent, not a copy.
	/// </summary>
	public StackLayout StackLayoutPopupSpecificatii { get => stacklayoutSWindow; }

	public Entry EntrySpecificatii { get => entrySpecificatiiPopup; }

	public Button ButtonAccepta { get => buttonSpecificatiiAccepta; }

	public Button ButtonRenunta { get => buttonSpecificatiiRenunta; }

	public Grid GridSpecificatiiTags { get => gridSpecificatiiTags; }

	public CustomPopupSpecificatii()
    {
		// Must run first, because the named control fields used below are only assigned here.
		InitializeComponent();

		if (!Global.IsPhone)
		{
			// Horizontal padding follows the width multiplier and vertical padding follows the
			// height multiplier.
			stacklayoutSWindow.Padding = new(25 * Global.UIMultiplierWidth, 25 * Global.UIMultiplierHeight);
			// For example, with UIMultiplierWidth 1.2 the requested width is 550 × 1.2 = 660.
			stacklayoutSWindow.WidthRequest = 550 * Global.UIMultiplierWidth;

			//LABEL TITLE
			labelSTitlu.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

			//LABEL SEPARATOR1
			labelSSeparator01.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

			//GRID MAIN
			gridSMain.WidthRequest = 500 * Global.UIMultiplierWidth;
			// This height is scaled by the width multiplier, so the grid keeps its 500:60
			// proportion.
			gridSMain.HeightRequest = 60 * Global.UIMultiplierWidth;

			//GRID TAGS
			gridSpecificatiiTags.ColumnSpacing = 1 * Global.UIMultiplierWidth;

			//BUTTON ACCEPTA
			buttonSpecificatiiAccepta.FontSize *= Global.UIMultiplierWidth;
			// The "*=" font lines above scale the size set in XAML, while button heights and
			// widths are recomputed from fixed base values.
			buttonSpecificatiiAccepta.HeightRequest = 60 * Global.UIMultiplierHeight;
			buttonSpecificatiiAccepta.WidthRequest = 180 * Global.UIMultiplierWidth;


			//BUTTON ANULEAZA
			buttonSpecificatiiRenunta.FontSize *= Global.UIMultiplierWidth;
			buttonSpecificatiiRenunta.HeightRequest = 60 * Global.UIMultiplierHeight;
			buttonSpecificatiiRenunta.WidthRequest = 180 * Global.UIMultiplierWidth;
		}
		else
		{
            //LAYOUT
            stacklayoutSWindow.Padding = new(25 * Global.UIMultiplierWidth, 25 * Global.UIMultiplierHeight);
            // The phone branch also applies SizeMultiplier, so with multipliers 1 and 1.5 the
            // width is 350 × 1 × 1.5 = 525.
            stacklayoutSWindow.WidthRequest = 350 * Global.UIMultiplierWidth * Global.SizeMultiplier;

			//LABEL TITLE
			labelSTitlu.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

			//LABEL SEPARATOR1
			labelSSeparator01.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

			//GRID MAIN
			gridSMain.WidthRequest = 300 * Global.UIMultiplierWidth * Global.SizeMultiplier;

            //GRID ACTION BUTTONS
            gridActionButtons.WidthRequest = 300 * Global.UIMultiplierWidth * Global.SizeMultiplier;

            //GRID TAGS
            gridSpecificatiiTags.ColumnSpacing = 1 * Global.UIMultiplierWidth;

			//GRID ACCEPTA
			gridAccepta.HeightRequest = 100 * Global.UIMultiplierHeight;
			// The action-button grids get a fixed base size here instead of the buttons
			// themselves.
			gridAccepta.WidthRequest = 275 * Global.UIMultiplierWidth;

            //GRID REFUZA
            gridAnuleaza.HeightRequest = 100 * Global.UIMultiplierHeight;
            gridAnuleaza.WidthRequest = 275 * Global.UIMultiplierWidth;

			//LABEL ANULEAZA
			labelAnuleaza.FontSize = 30 * Global.UIMultiplierWidth;

			//LABEL ACCEPTA
			labelAccepta.FontSize = 30 * Global.UIMultiplierWidth;

			//LABEL ANULEAZA MARGIN
			labelAnuleaza.Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0);

			//LABEL ACCEPTA MARGIN
			labelAccepta.Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0);

			//BUTTON ACCEPTA
			buttonSpecificatiiAccepta.Margin = new Thickness(1 * Global.SizeMultiplier * Global.UIMultiplierWidth, 5 * Global.SizeMultiplier * Global.UIMultiplierHeight, 0, 1 * Global.SizeMultiplier * Global.UIMultiplierHeight);

			//BUTTON ANULEAZA
			buttonSpecificatiiRenunta.Margin = new Thickness(0, 5 * Global.SizeMultiplier * Global.UIMultiplierHeight , 1 * Global.SizeMultiplier * Global.UIMultiplierWidth, 1 * Global.SizeMultiplier * Global.UIMultiplierHeight);

			//IMAGE ACCEPTA MARGIN
			imageAccepta.Margin = new Thickness(15);

			//IMAGE REFUZA MARGIN
			imageAnuleaza.Margin = new Thickness(15);
        }
	}

    /// <summary>
    /// Closing dismisses the popup.
    /// </summary>
    private void buttonSpecificatiiRenunta_Clicked(object sender, EventArgs e)
    {
        Close();
    }
}
