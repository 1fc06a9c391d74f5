/*
 * Builds a popup of six option buttons, three box views, a title, a separator and a warning label,
 * all declared in the XAML layout. The constructor loads that layout, then rescales padding,
 * widths, heights and font sizes with the Global multipliers, choosing one of two sizing schemes
 * by Global.IsPhone. Public read-only properties hand the named controls to code outside the
 * popup, which can attach handlers or change them after construction. The cancel button is the
 * only control handled here, and it closes the popup.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Plugin.Connectivity;
using RentaRia.Classes;
using RentaRia.Pages;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Button = Microsoft.Maui.Controls.Button;

namespace RentaRia.Pages.CustomViews;

public partial class CustomPopupValidareComanda : Popup
{

    //..................................................................................................
    //....................  VALIDARE COMANDA  ..........................................................
    public Microsoft.Maui.Controls.StackLayout StacklayoutPopupValidareComanda { get { return this.stacklayoutVCWindow; } }

    /// <summary>
    /// Each getter returns the control field itself, so any change made through it, such as new
    /// text or visibility, shows in the popup at once.
    /// </summary>
    public Microsoft.Maui.Controls.Button ButtonValidareComanda_ToateProdusele { get { return this.buttonValidareComanda_ToateProdusele; } }
    public Microsoft.Maui.Controls.Button ButtonValidareComanda_ProduseNoi { get { return this.buttonValidareComanda_ProduseNoi; } }
    public Microsoft.Maui.Controls.Button ButtonValidareComanda_ProduseAnulate { get { return this.buttonValidareComanda_ProduseAnulate; } }
    public Microsoft.Maui.Controls.Button ButtonValidareComanda_CuTiparire { get { return this.buttonValidareComanda_CuTiparire; } }
    public Microsoft.Maui.Controls.Button ButtonValidareComanda_FaraTiparire { get { return this.buttonValidareComanda_FaraTiparire; } }
    public Microsoft.Maui.Controls.Button ButtonValidareComanda_Renunta { get { return this.buttonValidareComanda_Renunta; } }
    public Microsoft.Maui.Controls.BoxView BoxviewValidareComanda_ToateProdusele { get { return this.boxviewValidareComanda_ToateProdusele; } }
    public Microsoft.Maui.Controls.BoxView BoxviewValidareComanda_ProduseNoi { get { return this.boxviewValidareComanda_ProduseNoi; } }
    public Microsoft.Maui.Controls.BoxView BoxviewValidareComanda_ProduseAnulate { get { return this.boxviewValidareComanda_ProduseAnulate; } }
    public Microsoft.Maui.Controls.Label LabelValidareComandaWarning { get { return this.labelValidareComandaWarning; } }
    public Microsoft.Maui.Controls.Label LabelVCTitlu { get { return this.labelVCTitlu; } }


    public CustomPopupValidareComanda()
	{
		// The named control fields are filled in by this call, so every sizing step below must
		// come after it.
		InitializeComponent();

        // The sizing below is not for phones. Most font sizes use *=, which scales the size set in
        // XAML rather than replacing it. For example, a XAML size of 16 with SizeMultiplier 1.2
        // and UIMultiplierWidth 1.5 becomes 16 × 1.8 = 28.8.
        if (!Global.IsPhone)
        {
            this.stacklayoutVCWindow.Padding = new Thickness(25 * Global.UIMultiplierWidth, 25 * Global.UIMultiplierHeight);
            this.stacklayoutVCWindow.WidthRequest = 575 * Global.UIMultiplierWidth;
            this.labelValidareComandaWarning.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            this.labelVCTitlu.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            // Unlike its neighbours, the separator gets an absolute size built from a base of 18,
            // so its XAML font size is ignored.
            this.labelVCSeparator.FontSize = 18 * Global.SizeMultiplier * Global.UIMultiplierWidth;
            this.gridVCOptiuni.HeightRequest = 200 * Global.UIMultiplierHeight;
            this.gridVCOptiuni.RowSpacing = 25 * Global.UIMultiplierHeight;
            this.buttonValidareComanda_CuTiparire.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            this.buttonValidareComanda_FaraTiparire.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            this.buttonValidareComanda_Renunta.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            this.buttonValidareComanda_ToateProdusele.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            this.buttonValidareComanda_ProduseNoi.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            this.buttonValidareComanda_ProduseAnulate.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            
            // The negative margins make each box view extend 3 scaled units past its layout slot
            // on every side.
            this.boxviewValidareComanda_ToateProdusele.Margin = new Thickness(-3 * Global.UIMultiplierWidth, -3 * Global.UIMultiplierHeight);
            this.boxviewValidareComanda_ProduseNoi.Margin = new Thickness(-3 * Global.UIMultiplierWidth, -3 * Global.UIMultiplierHeight);
            this.boxviewValidareComanda_ProduseAnulate.Margin = new Thickness(-3 * Global.UIMultiplierWidth, -3 * Global.UIMultiplierHeight);
            
        }
        
        // This test is the opposite of the one above, so the two blocks never both run for the
        // same IsPhone value.
        if (Global.IsPhone)
        {
            this.stacklayoutVCWindow.Padding = new Thickness(25 * Global.UIMultiplierWidth, 25 * Global.UIMultiplierHeight);
            this.stacklayoutVCWindow.WidthRequest = 600 * Global.UIMultiplierWidth;
            this.labelValidareComandaWarning.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            // On phones the title and separator scale their XAML size by width alone, without
            // SizeMultiplier.
            this.labelVCTitlu.FontSize *= Global.UIMultiplierWidth;
            this.labelVCSeparator.FontSize *= Global.UIMultiplierWidth;
            // Unlike the non-phone branch, the grid height here also includes SizeMultiplier, and
            // RowSpacing keeps its XAML value.
            this.gridVCOptiuni.HeightRequest = 200 * Global.UIMultiplierHeight * Global.SizeMultiplier;
            // Button fonts are set outright rather than scaled, so their XAML size and
            // SizeMultiplier have no effect. For example, UIMultiplierWidth 1.5 gives 20 × 1.5 =
            // 30.
            this.buttonValidareComanda_CuTiparire.FontSize = 20 * Global.UIMultiplierWidth;
            this.buttonValidareComanda_FaraTiparire.FontSize = 20 * Global.UIMultiplierWidth;
            this.buttonValidareComanda_Renunta.FontSize = 20 * Global.UIMultiplierWidth;
            this.buttonValidareComanda_ToateProdusele.FontSize = 20 * Global.UIMultiplierWidth;
            this.buttonValidareComanda_ProduseNoi.FontSize = 20 * Global.UIMultiplierWidth;
            this.buttonValidareComanda_ProduseAnulate.FontSize = 20 * Global.UIMultiplierWidth;
            this.buttonValidareComanda_ToateProdusele.HeightRequest = 85 * Global.UIMultiplierHeight;
            this.buttonValidareComanda_ProduseNoi.HeightRequest = 85 * Global.UIMultiplierHeight;
            this.buttonValidareComanda_ProduseAnulate.HeightRequest = 85 * Global.UIMultiplierHeight;
            this.buttonValidareComanda_CuTiparire.HeightRequest = 85 * Global.UIMultiplierHeight;
            this.buttonValidareComanda_FaraTiparire.HeightRequest = 85 * Global.UIMultiplierHeight;
            this.buttonValidareComanda_Renunta.HeightRequest = 85 * Global.UIMultiplierHeight;
            // Box views are set 5 scaled units taller than the 85-unit buttons.
            this.boxviewValidareComanda_ToateProdusele.HeightRequest = 90 * Global.UIMultiplierHeight;
            this.boxviewValidareComanda_ProduseAnulate.HeightRequest = 90 * Global.UIMultiplierHeight;
            this.boxviewValidareComanda_ProduseNoi.HeightRequest = 90 * Global.UIMultiplierHeight;
            // These margins are fixed at 2 units and are not multiplied, so they stay the same on
            // every screen size.
            this.buttonValidareComanda_ToateProdusele.Margin = new Thickness(2, 0, 2, 0);
            this.buttonValidareComanda_ProduseNoi.Margin = new Thickness(2, 0, 2, 0);
            this.buttonValidareComanda_ProduseAnulate.Margin = new Thickness(2, 0, 2, 0);
        }


    }

    /// <summary>
    /// Close, from the CommunityToolkit Popup base, dismisses the popup without passing a result
    /// back.
    /// </summary>
    private void buttonValidareComanda_Renunta_Clicked(object sender, EventArgs e)
    {
        this.Close();
    }

}
