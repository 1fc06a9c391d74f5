/*
 * A popup whose constructor sizes and styles its window, inner list area and cancel button for
 * either phone or non-phone layout, scaling fixed sizes by global UI multipliers; the properties
 * hand named XAML elements to callers, and the cancel button closes the popup with a null result.
 */
using System;
using RentaRia.Classes;

namespace RentaRia.Pages.CustomViews;

public partial class CustomPopupGestiuni : CommunityToolkit.Maui.Views.Popup
{

    public Microsoft.Maui.Controls.StackLayout StackLayoutPopupGestiuni
    {
        get { return this.stacklayoutGTWindow; }
    }

    public Microsoft.Maui.Controls.StackLayout StacklayoutLiniiGestiuni
    {
        get { return this.stacklayoutLiniiGestiuni; }
    }

    public Microsoft.Maui.Controls.Button ButtonGestiuniRenunta
    {
        get { return this.buttonGestiuniRenunta; }
    }

    public CustomPopupGestiuni()
	{
		// This must run first, because the named elements used below are only created here.
		InitializeComponent();
        if (!Global.IsPhone)
        {
            stacklayoutGTWindow.WidthRequest = 900 * Global.UIMultiplierWidth;
            stacklayoutGestiuni.Padding = new Microsoft.Maui.Thickness(10, 0, 10, 0);
            gridAnuleaza.HeightRequest = 60 * Global.UIMultiplierHeight;
            gridAnuleaza.WidthRequest = 180 * Global.UIMultiplierWidth;
            buttonGestiuniRenunta.Background = Colors.White;
            // This multiplies the XAML font size, so a base size of 20 with a multiplier of 1.5
            // becomes 30.
            labelAnuleaza.FontSize *= Global.UIMultiplierWidth;
            labelAnuleaza.HorizontalOptions = LayoutOptions.Start;
            labelAnuleaza.Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0);
        }
        else
        {
            stacklayoutGTWindow.BackgroundColor = Colors.White;
            stacklayoutGTWindow.Padding = new Microsoft.Maui.Thickness(25 * Global.UIMultiplierWidth, 25 * Global.UIMultiplierHeight);
            stacklayoutGTWindow.Spacing = 2 * Global.UIMultiplierWidth;
            stacklayoutGestiuni.Spacing = 2 * Global.UIMultiplierWidth;
            // Only the window width also uses SizeMultiplier, so 300 × 1.2 × 1.5 gives 540.
            stacklayoutGTWindow.WidthRequest = 300 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            gridAnuleaza.WidthRequest = 300 * Global.UIMultiplierWidth;
            gridAnuleaza.HeightRequest = 100 * Global.UIMultiplierHeight;
            buttonGestiuniRenunta.Background = Colors.LightGray;
            labelAnuleaza.HorizontalOptions = LayoutOptions.Start;
            labelAnuleaza.Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0);
            // The phone layout sets an absolute scaled font size instead of scaling the XAML
            // value.
            labelAnuleaza.FontSize = 30 * Global.UIMultiplierWidth;
        }
	}

    private void buttonGestiuniRenunta_Clicked(object sender, EventArgs e)
    {
        // A caller awaiting this popup's result receives null.
        this.Close(null);
    }
}
