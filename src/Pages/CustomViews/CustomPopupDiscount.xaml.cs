/*
 * A discount entry popup built on the CommunityToolkit Popup. Its XAML controls are exposed as
 * read-only properties so outside code can attach handlers and read the entry and selection boxes.
 * The constructor only sizes the layout, with one branch for non-phone devices and one for phones,
 * both driven by the multipliers in Classes.Global. The only behavior handled here is closing the
 * popup from buttonDiscountRenunta_Clicked.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace RentaRia.Pages.CustomViews;

public partial class CustomPopupDiscount : Popup
{
    /// <summary>
    /// Each property returns the XAML-generated field itself, so a caller gets the live control,
    /// and any change it makes shows in the popup.
    /// </summary>
    public Button ButtonDiscountTipArticol { get { return buttonDiscountTipArticol; } }
    public Button ButtonDiscountTipTotal { get { return buttonDiscountTipTotal; } }
    public Button ButtonDiscountModValoric { get { return buttonDiscountModValoric; } }
    public Button ButtonDiscountModProcentual { get { return buttonDiscountModProcentual; } }
    public Entry EntryDiscount { get { return entryDiscount; } }
    public Button ButtonDiscountAccepta { get { return buttonDiscountAccepta; } }
    public Button ButtonDiscountRenunta { get { return buttonDiscountRenunta; } }
    public BoxView BoxviewDiscountArticol { get { return boxviewDiscountArticol; } }
    public BoxView BoxviewDiscountTotal { get { return boxviewDiscountTotal; } }
    public BoxView BoxviewDiscountValoric { get { return boxviewDiscountValoric; } }
    public BoxView BoxviewDiscountProcentual { get { return boxviewDiscountProcentual; } }
    public ScrollView ScrollViewPopupDiscount { get { return scrollviewPopupDiscount; } }

    public CustomPopupDiscount()
	{
		InitializeComponent();
        // The non-phone branch scales heights by UIMultiplierHeight and widths by
        // UIMultiplierWidth. Only the padding and the entry frame margins also use SizeMultiplier;
        // for example, UIMultiplierHeight 1.2 gives a first row 72 high.
        if (!Classes.Global.IsPhone)
        {
            rowdefDiscount01.Height = 60 * Classes.Global.UIMultiplierHeight;
            rowdefDiscount02.Height = 20 * Classes.Global.UIMultiplierWidth;
            gridAccepta.HeightRequest = 60 * Classes.Global.UIMultiplierHeight;
            gridAccepta.WidthRequest = 180 * Classes.Global.UIMultiplierWidth;
            gridAnuleaza.HeightRequest = 60 * Classes.Global.UIMultiplierHeight;
            gridAnuleaza.WidthRequest = 180 * Classes.Global.UIMultiplierWidth;
            // The compound assignment scales the font size set in XAML instead of replacing it. It
            // runs once per instance, right after InitializeComponent, so the scaling does not
            // stack.
            labelAccepta.FontSize *= Classes.Global.UIMultiplierWidth;
            labelAnuleaza.FontSize *= Classes.Global.UIMultiplierWidth;
            labelAccepta.Margin = new Thickness(10 * Classes.Global.UIMultiplierWidth, 0, 0, 0);
            labelAnuleaza.Margin = new Thickness(10 * Classes.Global.UIMultiplierWidth, 0, 0, 0);
            gridDButoane.Padding = new Thickness(1 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier);
            frameEntryDiscount.Margin = new Thickness(2 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier, 0,
                                                      2 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier, 0);
            // The early return keeps the phone sizing below from overwriting the values just set.
            return;
        }

        // On phones, the scroll view, titles, option grid and option buttons also use
        // SizeMultiplier; for example, 350 with width 1.0 and size 0.9 gives 315. The Accept and
        // Cancel grids and labels use only the UI multipliers, and fonts here are set as absolute
        // values.
        scrollviewPopupDiscount.WidthRequest = 350 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier;
        labelDTitle.FontSize = 25 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier;
        labelInfo01.FontSize = 12 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier;
        labelInfo02.FontSize = 12 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier;
        gridDOptiuni.WidthRequest = 300 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier;
        gridDButoane.WidthRequest = 300 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier;
        buttonDiscountTipArticol.FontSize = 12 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier;
        buttonDiscountTipTotal.FontSize = 12 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier;
        buttonDiscountModValoric.FontSize = 12 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier;
        buttonDiscountModProcentual.FontSize = 12 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier;

        rowdefDiscount01.Height = 50 * Classes.Global.UIMultiplierHeight * Classes.Global.SizeMultiplier;
        rowdefDiscount02.Height = 20 * Classes.Global.UIMultiplierWidth * Classes.Global.SizeMultiplier;
        gridAccepta.HeightRequest = 100 * Classes.Global.UIMultiplierHeight;
        gridAccepta.WidthRequest = 275 * Classes.Global.UIMultiplierWidth;
        gridAnuleaza.HeightRequest = 100 * Classes.Global.UIMultiplierHeight;
        gridAnuleaza.WidthRequest = 275 * Classes.Global.UIMultiplierWidth;
        labelAccepta.FontSize = 30 * Classes.Global.UIMultiplierWidth;
        labelAnuleaza.FontSize = 30 * Classes.Global.UIMultiplierWidth;
        labelAnuleaza.Margin = new Thickness(10 * Classes.Global.UIMultiplierWidth, 0, 0, 0);
        labelAccepta.Margin = new Thickness(10 * Classes.Global.UIMultiplierWidth, 0, 0, 0);
        // The image margins are a fixed 15 that no multiplier scales.
        imageAccepta.Margin = new Thickness(15);
        imageAnuleaza.Margin = new Thickness(15);
    }

    /// <summary>
    /// Calls Popup.Close without passing a result.
    /// </summary>
    void buttonDiscountRenunta_Clicked(object sender, EventArgs e)
    {
        Close();
    }
}
