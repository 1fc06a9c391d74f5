/*
 * A popup options menu whose constructor resizes padding, spacing, font sizes and row grids from
 * the shared Global multipliers, using smaller base sizes when Global.IsPhone is false and larger
 * ones, plus Global.SizeMultiplier on widths and most fonts, when it is true. The buttons and the
 * updates grid are exposed through read-only properties so the code that opens the popup can
 * attach its own handlers or read the grid. Only the cancel handler is wired here, and it just
 * closes the popup.
 */
using CommunityToolkit.Maui.Views;
using RentaRia.Classes;
using System;

namespace RentaRia.Pages.CustomViews;

public partial class PopupOptiuniMese : Popup
{
    //variabila pentru a mentine pozitia la actualizari sincronizari si puncere in asteptare
    public Microsoft.Maui.Controls.Grid GridActualizari
    {
        // Returns the live element created from XAML rather than a copy, so layout changes made
        // through it show in the open popup.
        get { return gridActualizari; }
    }
    //variabila pentru a afisa rapoartele
    public Microsoft.Maui.Controls.Button ButtonRapoarte
    {
        get { return buttonRapoarte; }
    }

    //variabila pentru actualizari
    public Microsoft.Maui.Controls.Button ButtonActualizari
    {
        get { return buttonActualizari; }
    }

    //variabila pentru setari
    public Microsoft.Maui.Controls.Button ButtonSetari
    {
        get { return buttonSetari; }
    }

    //variabila pentru log off
    public Microsoft.Maui.Controls.Button ButtonLogOff
    {
        get { return buttonLogOff; }
    }

    //variabila pentru anulare
    public Microsoft.Maui.Controls.Button ButtonOptiuniMeseAnuleaza
    {
        get { return buttonOptiuniMeseAnuleaza; }
    }

    public PopupOptiuniMese()
    {
        // This must run first because the named elements are only created here, and the scaling
        // below multiplies font sizes that the XAML sets.
        InitializeComponent();
        // Each new popup starts from the XAML values, so the multiplications below happen once per
        // instance and never compound.
        if (!Global.IsPhone) //verificare daca aplicatia va rula pe PC
        {
            //rescrie proprietatile procentual in functie de rezolutie deoarece valorile definite in xaml pentru un telefon cu rezolutia 1280 x 720 nu functioneaza pentru o rezolutie de orice tip
            stacklayoutOptiuniMese.Padding = new Microsoft.Maui.Thickness(25 * Global.UIMultiplierWidth, 25 * Global.UIMultiplierHeight);
            stacklayoutOptiuniMese.Spacing = 2 * Global.UIMultiplierWidth;
            stacklayoutOptiuni.Spacing = 2 * Global.UIMultiplierWidth;

            // The font is scaled from its own XAML value: a size of 20 with a width multiplier of
            // 1.5 becomes 30.
            labelRapoarte.FontSize = labelRapoarte.FontSize * Global.UIMultiplierWidth;
            labelActualizari.FontSize = labelActualizari.FontSize * Global.UIMultiplierWidth;
            labelSetari.FontSize = labelSetari.FontSize * Global.UIMultiplierWidth;
            labelLogOff.FontSize = labelLogOff.FontSize * Global.UIMultiplierWidth;

            // The four option rows share one base size of 60 by 300, so they stay aligned. With a
            // height multiplier of 1.2 each row is 72 tall.
            gridRapoarte.HeightRequest = 60 * Global.UIMultiplierHeight;
            gridActualizari.HeightRequest = 60 * Global.UIMultiplierHeight;
            gridSetari.HeightRequest = 60 * Global.UIMultiplierHeight;
            gridLogOff.HeightRequest = 60 * Global.UIMultiplierHeight;

            gridRapoarte.WidthRequest = 300 * Global.UIMultiplierWidth;
            gridActualizari.WidthRequest = 300 * Global.UIMultiplierWidth;
            gridSetari.WidthRequest = 300 * Global.UIMultiplierWidth;
            gridLogOff.WidthRequest = 300 * Global.UIMultiplierWidth;

            gridAnuleaza.HeightRequest = 60 * Global.UIMultiplierHeight;
            gridAnuleaza.WidthRequest = 180 * Global.UIMultiplierWidth;
            labelAnuleaza.Margin = new Microsoft.Maui.Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0);
            labelAnuleaza.FontSize = labelAnuleaza.FontSize * Global.UIMultiplierWidth;

            // The panel's base width of 450 leaves room for the 300-wide rows plus 25 of padding
            // on each side.
            stacklayoutOptiuniMese.WidthRequest = Global.UIMultiplierWidth * 450;
        }
        else
        {
            //rescrie proprietatile procentual in functie de rezolutie deoarece valorile definite in xaml pentru un telefon cu rezolutia 1280 x 720 nu functioneaza pentru o rezolutie de orice tip
            stacklayoutOptiuniMese.Padding = new Microsoft.Maui.Thickness(25 * Global.UIMultiplierWidth, 25 * Global.UIMultiplierHeight);
            stacklayoutOptiuniMese.Spacing = 2 * Global.UIMultiplierWidth;
            stacklayoutOptiuni.Spacing = 2 * Global.UIMultiplierWidth;

            // The phone width uses both multipliers: 300 × 1.5 × 2 gives 900.
            stacklayoutOptiuniMese.WidthRequest = 300 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            // The margin from the XAML is removed so the options line up with the panel's padding.
            stacklayoutOptiuni.Margin = new Microsoft.Maui.Thickness(0);

            labelRapoarte.FontSize = labelRapoarte.FontSize * Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelActualizari.FontSize = labelActualizari.FontSize * Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelSetari.FontSize = labelSetari.FontSize * Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelLogOff.FontSize = labelLogOff.FontSize * Global.UIMultiplierWidth * Global.SizeMultiplier;

            // Phone rows use larger bases of 100 by 500, scaled by the resolution multipliers but
            // not by SizeMultiplier.
            gridRapoarte.HeightRequest = 100 * Global.UIMultiplierHeight;
            gridActualizari.HeightRequest = 100 * Global.UIMultiplierHeight;
            gridSetari.HeightRequest = 100 * Global.UIMultiplierHeight;
            gridLogOff.HeightRequest = 100 * Global.UIMultiplierHeight;

            gridRapoarte.WidthRequest = 500 * Global.UIMultiplierWidth;
            gridActualizari.WidthRequest = 500 * Global.UIMultiplierWidth;
            gridSetari.WidthRequest = 500 * Global.UIMultiplierWidth;
            gridLogOff.WidthRequest = 500 * Global.UIMultiplierWidth;

            gridAnuleaza.HeightRequest = 100 * Global.UIMultiplierHeight;
            gridAnuleaza.WidthRequest = 300 * Global.UIMultiplierWidth;
            // Unlike the other labels, the cancel text is set from a fixed base of 30 instead of
            // its XAML size, and it skips SizeMultiplier.
            labelAnuleaza.FontSize = 30 * Global.UIMultiplierWidth;
            labelAnuleaza.Margin = new Microsoft.Maui.Thickness(10 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0, 0, 0);
        }
    }

    private void buttonOptiuniMeseAnuleaza_Clicked(object sender, EventArgs e)
    {
        // Close is called with no result, so whoever awaits the popup gets no value back from a
        // cancel.
        this.Close();
    }
}
