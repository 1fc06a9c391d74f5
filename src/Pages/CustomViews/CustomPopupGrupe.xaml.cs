/*
 * Builds a popup whose inner layouts and cancel button are exposed through properties so callers
 * can fill it and react to it. The constructor sizes the container, cancel area and label from the
 * Global multipliers, with separate phone and non-phone values, and clicking cancel closes the
 * popup.
 */
using RentaRia.Classes;
using CommunityToolkit.Maui.Views;
using RentaRia.Pages;
using static RentaRia.Classes.Global;

namespace RentaRia.Pages.CustomViews;

public partial class CustomPopupGrupe : Popup
{
    public StackLayout StackLayoutGrupe
    {
        get { return stacklayoutGWindow; }
    }

    public StackLayout StacklayoutLiniiGrupe 
    {
        get { return stacklayoutLiniiGrupe; }
    }

    public Button ButtonGrupeRenunta
    {
        get { return buttonGrupeRenunta; }
    }

	public CustomPopupGrupe()
	{
		InitializeComponent();
        // The named elements exist only after InitializeComponent, so this sizing must follow it.
        if (!IsPhone)
        {
            stacklayoutGWindow.Padding = new Thickness(25);
            stacklayoutGWindow.WidthRequest = 900 * UIMultiplierWidth;
            gridAnuleaza.WidthRequest = 180 * UIMultiplierWidth;
            gridAnuleaza.HeightRequest = 60 * UIMultiplierHeight;
            buttonGrupeRenunta.Background = Colors.White;
            // Scales the font size set in XAML, whereas the phone branch replaces it with 30 times
            // the multiplier.
            labelAnuleaza.FontSize *= UIMultiplierWidth;
            labelAnuleaza.HorizontalOptions = LayoutOptions.Start;
            labelAnuleaza.Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0);

        }
        else
        {
            stacklayoutGWindow.BackgroundColor = Colors.White;
            stacklayoutGWindow.Padding = new Thickness(25 * Global.UIMultiplierWidth, 25 * Global.UIMultiplierHeight);
            // Phone width also applies SizeMultiplier, so width multipliers of 1.2 and 1.0 give
            // 300 * 1.2 * 1.0 = 360.
            stacklayoutGWindow.WidthRequest = 300 * UIMultiplierWidth * SizeMultiplier;
            gridAnuleaza.WidthRequest = 300 * Global.UIMultiplierWidth;
            gridAnuleaza.HeightRequest = 100 * Global.UIMultiplierHeight;
            buttonGrupeRenunta.BackgroundColor = Colors.LightGray;
            labelAnuleaza.Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0);
            labelAnuleaza.FontSize = 30 * Global.UIMultiplierWidth;
        }
        
    }
    private void buttonGrupeRenunta_Clicked(object sender, EventArgs e)
    {
        Close();
    }

}
