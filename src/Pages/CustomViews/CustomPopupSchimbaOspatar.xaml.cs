/*
 * Shows a CommunityToolkit popup with a password entry and accept and cancel buttons, scaling its
 * layout from the Global size multipliers after the XAML loads. The constructor takes one of two
 * sizing branches, one for phones and one for everything else. Read-only properties expose the
 * scroll view, entry and both buttons so code outside the class can reach them. The cancel handler
 * only closes the popup.
 */
using System;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using RentaRia.Classes;

namespace RentaRia.Pages.CustomViews
{
    public partial class CustomPopupSchimbaOspatar : Popup
    {
        /// <summary>
        /// Each property returns the field generated from the XAML, and there is no setter, so
        /// callers can read a control or subscribe to it but cannot replace it.
        /// </summary>
        public ScrollView ScrollViewSchimbaOspatar { get => scrollviewSchimbaOspatar; }
        public Entry EntrySchimbaOspatar_Parola { get => entrySchimbaOspatar_Parola; }
        public Button ButtonSchimbaOspatarAccepta { get => buttonSchimbaOspatarAccepta; }
        public Button ButtonSchimbaOspatarRenunta { get => buttonSchimbaOspatarRenunta; }

        public CustomPopupSchimbaOspatar()
        {
            // Must run before any sizing below, because the named fields it creates are null until
            // then.
            InitializeComponent();

            // Non-phone branch: sizes are a base value times the width or height multiplier, and
            // fonts also get SizeMultiplier.
            if (!Global.IsPhone)
            {
                // Window
                stacklayoutSOWindow.Padding = new Thickness(25 * Global.UIMultiplierWidth, 25 * Global.UIMultiplierHeight);
                stacklayoutSOWindow.WidthRequest = 600 * Global.UIMultiplierWidth;
                //Header
                labelSOTitlu.FontSize = labelSOTitlu.FontSize * Global.SizeMultiplier * Global.UIMultiplierWidth;
                labelSOSeparator01.FontSize = labelSOSeparator01.FontSize * Global.SizeMultiplier * Global.UIMultiplierWidth;
                // The indent multiplies the width and height multipliers together. With both at
                // 1.2, it is 27 × 1.44 = 38.88.
                labelSOInfo01.Margin = new Thickness(27 * Global.UIMultiplierWidth * Global.UIMultiplierHeight, 0, 0, 0);
                // Interface
                gridSOInterf.WidthRequest = 500 * Global.UIMultiplierWidth;
                gridSOInterf.HeightRequest = 60 * Global.UIMultiplierHeight;
                entrySchimbaOspatar_Parola.FontSize = entrySchimbaOspatar_Parola.FontSize * Global.SizeMultiplier * Global.UIMultiplierWidth;
                buttonSchimbaOspatarAccepta.Margin = new Thickness(2 * Global.SizeMultiplier * Global.UIMultiplierWidth, 2 * Global.UIMultiplierHeight);
                buttonSchimbaOspatarAccepta.FontSize = buttonSchimbaOspatarAccepta.FontSize * Global.SizeMultiplier * Global.UIMultiplierWidth;
                buttonSchimbaOspatarRenunta.Margin = new Thickness(2 * Global.SizeMultiplier * Global.UIMultiplierWidth, 2 * Global.UIMultiplierHeight);
                buttonSchimbaOspatarRenunta.FontSize = buttonSchimbaOspatarRenunta.FontSize * Global.SizeMultiplier * Global.UIMultiplierWidth;
                gridAccepta.HeightRequest = 60 * Global.UIMultiplierHeight;
                gridAccepta.WidthRequest = 180 * Global.UIMultiplierWidth;
                gridAnuleaza.HeightRequest = 60 * Global.UIMultiplierHeight;
                gridAnuleaza.WidthRequest = 180 * Global.UIMultiplierWidth;
                // These two labels are scaled by the width multiplier only, not by SizeMultiplier.
                labelAnuleaza.FontSize = labelAnuleaza.FontSize * Global.UIMultiplierWidth;
                labelAccepta.FontSize = labelAccepta.FontSize * Global.UIMultiplierWidth;
                labelAccepta.Margin = new Thickness(10 * Global.UIMultiplierWidth);
                labelAnuleaza.Margin = new Thickness(10 * Global.UIMultiplierWidth);


            }
            else // Pentru Mobile
            {
                // Phone branch: fixed widths also include SizeMultiplier. For example, 350 × 1 ×
                // 1.2 = 420.
                scrollviewSchimbaOspatar.WidthRequest = 350 * Global.UIMultiplierWidth * Global.SizeMultiplier;
                gridSOInterf.WidthRequest = 300 * Global.UIMultiplierWidth * Global.SizeMultiplier;
                // Window
                stacklayoutSOWindow.Padding = new Thickness(25 * Global.UIMultiplierWidth * Global.SizeMultiplier, 25 * Global.UIMultiplierHeight * Global.SizeMultiplier);
                stacklayoutSOWindow.HorizontalOptions = LayoutOptions.FillAndExpand;
                // Header
                labelSOInfo01.Margin = new Thickness(3 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0, 0, 0);
                //Interface
                gridAccepta.HeightRequest = 100 * Global.UIMultiplierHeight;
                gridAccepta.WidthRequest = 275 * Global.UIMultiplierWidth;
                gridAnuleaza.HeightRequest = 100 * Global.UIMultiplierHeight;
                gridAnuleaza.WidthRequest = 275 * Global.UIMultiplierWidth;
                labelAccepta.Margin = new Thickness(10 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0, 0, 0);
                labelAnuleaza.Margin = new Thickness(10 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0, 0, 0);
                // Replaces the XAML font size with an absolute base of 30 rather than scaling it.
                labelAccepta.FontSize = 30 * Global.UIMultiplierWidth;
                labelAnuleaza.FontSize = 30 * Global.UIMultiplierWidth;
                // The number converts to a uniform Thickness of 15 on every side.
                imageAccepta.Margin = 15;
                imageAnuleaza.Margin = 15;
            }

        }

        void buttonSchimbaOspatarRenunta_Clicked(object sender, EventArgs e)
        {
            // Dismisses the popup without passing a result value.
            Close();
        }
    }
}
