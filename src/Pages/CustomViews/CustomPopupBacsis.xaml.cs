/*
 * Code-behind for a popup with an entry, two mode buttons, accept and cancel buttons. It exposes
 * the XAML-named controls through read-only properties so other code can read the entry and wire
 * up the buttons. The constructor sizes the layout once, choosing a phone or non-phone branch and
 * scaling by the multipliers in Global. The two mode handlers keep exactly one of two BoxView
 * markers visible, and the cancel handler closes the popup with no result.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using RentaRia.Classes;

namespace RentaRia.Pages.CustomViews
{
    public partial class CustomPopupBacsis : CommunityToolkit.Maui.Views.Popup
    {
        /// <summary>
        /// Getter-only wrappers around the generated fields; callers can change the controls'
        /// properties but cannot swap the controls themselves.
        /// </summary>
        public ScrollView ScrollViewPopupBacsis
        {
            get { return scrollviewPopupBacsis; }
        }

        public Button ButtonBacsisModValoric
        {
            get { return buttonBacsisModValoric; }
        }

        public Button ButtonBacsisModProcentual
        {
            get { return buttonBacsisModProcentual; }
        }

        public Entry EntryBacsis
        {
            get { return entryBacsis; }
        }

        public Button ButtonBacsisAccepta
        {
            get { return buttonBacsisAccepta; }
        }

        public Button ButtonBacsisRenunta
        {
            get { return buttonBacsisRenunta; }
        }

        public BoxView BoxviewBacsisValoric
        {
            get { return boxviewBacsisValoric; }
        }

        public BoxView BoxviewBacsisProcentual
        {
            get { return boxviewBacsisProcentual; }
        }

        public Label LabelMaxProcent
        {
            get { return labelMaxProcent; }
        }

        public RowDefinition RowdefBacsis02
        {
            get { return rowdefBacsis02; }
        }

        public CustomPopupBacsis()
        {
            InitializeComponent();
            // The label's text is fixed here rather than in XAML, and it stays hidden until the
            // percentage mode is chosen.
            labelMaxProcent.Text = "Maxim 15%";
            labelMaxProcent.IsVisible = false;

            // The non-phone branch sets only the rows, button grids and labels, then returns, so
            // none of the phone sizing below applies. For example, with UIMultiplierHeight 1.5 the
            // first row becomes 60 * 1.5 = 90.
            if (!Global.IsPhone)
            {
                rowdefBacsis01.Height = new GridLength(60f * Global.UIMultiplierHeight);
                // The second row uses the same formula in both branches.
                rowdefBacsis02.Height = new GridLength(25f * Global.UIMultiplierWidth * Global.SizeMultiplier);
                gridAccepta.HeightRequest = 60f * Global.UIMultiplierHeight;
                gridAccepta.WidthRequest = 180f * Global.UIMultiplierWidth;
                gridAnuleaza.HeightRequest = 60f * Global.UIMultiplierHeight;
                gridAnuleaza.WidthRequest = 180f * Global.UIMultiplierWidth;
                // Multiplying the current size scales the size set in XAML, so running this again
                // would compound it.
                labelAccepta.FontSize *= Global.UIMultiplierWidth;
                labelAnuleaza.FontSize *= Global.UIMultiplierWidth;
                labelAccepta.Margin = new Thickness(10f * Global.UIMultiplierWidth);
                labelAnuleaza.Margin = new Thickness(10f * Global.UIMultiplierWidth);
                return;
            }

            // On phones, widths are also multiplied by SizeMultiplier; with UIMultiplierWidth 1.2
            // and SizeMultiplier 1 this gives 350 * 1.2 = 420.
            scrollviewPopupBacsis.WidthRequest = 350f * Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelDTitle.FontSize *= Global.UIMultiplierWidth;
            labelMaxProcent.FontSize = 20f * Global.UIMultiplierWidth;
            gridDOptiuni.WidthRequest = 300f * Global.UIMultiplierWidth * Global.SizeMultiplier;
            gridDButoane.WidthRequest = 300f * Global.UIMultiplierWidth * Global.SizeMultiplier;
            buttonBacsisModValoric.FontSize = 21f * Global.UIMultiplierWidth;
            buttonBacsisModProcentual.FontSize = 21f * Global.UIMultiplierWidth;
            rowdefBacsis01.Height = new GridLength(50f * Global.UIMultiplierHeight * Global.SizeMultiplier);
            rowdefBacsis02.Height = new GridLength(25f * Global.UIMultiplierWidth * Global.SizeMultiplier);
            rowdefBacsis03.Height = new GridLength(25f * Global.UIMultiplierWidth * Global.SizeMultiplier);
            gridAccepta.HeightRequest = 100f * Global.UIMultiplierHeight;
            gridAccepta.WidthRequest = 275f * Global.UIMultiplierWidth;
            gridAnuleaza.HeightRequest = 100f * Global.UIMultiplierHeight;
            gridAnuleaza.WidthRequest = 275f * Global.UIMultiplierWidth;
            // Left margin only, unlike the uniform margin in the non-phone branch.
            labelAnuleaza.Margin = new Thickness(10f * Global.UIMultiplierWidth, 0d, 0d, 0d);
            labelAccepta.Margin = new Thickness(10f * Global.UIMultiplierWidth, 0d, 0d, 0d);
            labelAccepta.FontSize = 30f * Global.UIMultiplierWidth;
            labelAnuleaza.FontSize = 30f * Global.UIMultiplierWidth;
            imageAccepta.Margin = new Thickness(15d);
            imageAnuleaza.Margin = new Thickness(15d);
        }

        private void buttonBacsisRenunta_Clicked(object sender, EventArgs e)
        {
            // Passing null makes the popup's result null for any code awaiting it.
            Close(null);
        }

        private void buttonBacsisModValoric_Clicked(object sender, EventArgs e)
        {
            // Switching to the value mode also hides the percentage label, because that label
            // belongs only to the percentage mode.
            if (boxviewBacsisProcentual.IsVisible)
            {
                boxviewBacsisProcentual.IsVisible = false;
                labelMaxProcent.IsVisible = false;
            }
            boxviewBacsisValoric.IsVisible = true;
        }

        private void buttonBacsisModProcentual_Clicked(object sender, EventArgs e)
        {
            if (boxviewBacsisValoric.IsVisible)
            {
                boxviewBacsisValoric.IsVisible = false;
            }
            // This handler changes only visibility; it does not read or change the entry's text.
            boxviewBacsisProcentual.IsVisible = true;
            labelMaxProcent.IsVisible = true;
        }
    }
}
