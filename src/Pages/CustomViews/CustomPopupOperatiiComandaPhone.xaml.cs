/*
 * Defines a popup of order-operation buttons for phone layouts. The constructor scales each
 * label's font and each row's size by the global width and height multipliers, and it must run
 * InitializeComponent before touching the named elements. The action buttons are exposed as
 * properties so the host page can attach its own handlers, while the cancel handler only closes
 * the popup.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using RentaRia.Classes;
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace RentaRia.Pages.CustomViews
{
    public partial class CustomPopupOperatiiComandaPhone : CommunityToolkit.Maui.Views.Popup
    {
        /// <summary>
        /// These properties hand the XAML-named controls to the caller, which must attach the
        /// action handlers itself, because only the cancel click is handled in this class.
        /// </summary>
        public StackLayout StacklayoutOCWindow => stacklayoutOCWindow;
        public Button ButtonComandaFerma => buttonComandaFerma;
        public Button ButtonComandaServita => buttonComandaServita;
        public Button ButtonNotaDePlata => buttonNotaDePlata;
        public Button ButtonIncasare => buttonIncasare;
        public Button ButtonTiparireBon => buttonTiparireBon;
        public Button ButtonClient => buttonClient;
        public Button ButtonIstoricMasa => buttonIstoricMasa;
        public Button ButtonOperatiiComandaRenunt => buttonOperatiiComandaRenunt;

        public CustomPopupOperatiiComandaPhone()
        {
            // InitializeComponent has to run first, because the named fields used below are only
            // assigned by it.
            InitializeComponent();
            // Each label's base size of 30 follows the width multiplier, so 0.8 gives 24.
            labelComandaFerma.FontSize = 30 * Global.UIMultiplierWidth;
            labelComandaServita.FontSize = 30 * Global.UIMultiplierWidth;
            labelNotaDePlata.FontSize = 30 * Global.UIMultiplierWidth;
            labelIncasare.FontSize = 30 * Global.UIMultiplierWidth;
            labelTiparireBon.FontSize = 30 * Global.UIMultiplierWidth;
            labelClient.FontSize = 30 * Global.UIMultiplierWidth;
            labelIstoricMasa.FontSize = 30 * Global.UIMultiplierWidth;

            // Row heights use the height multiplier instead, so a multiplier of 1.5 turns 100 into
            // 150.
            gridComandaFerma.HeightRequest = 100 * Global.UIMultiplierHeight;
            gridComandaServita.HeightRequest = 100 * Global.UIMultiplierHeight;
            gridNotaDePlata.HeightRequest = 100 * Global.UIMultiplierHeight;
            gridIncasare.HeightRequest = 100 * Global.UIMultiplierHeight;
            gridTiparireBon.HeightRequest = 100 * Global.UIMultiplierHeight;
            gridClient.HeightRequest = 100 * Global.UIMultiplierHeight;
            gridIstoricMasa.HeightRequest = 100 * Global.UIMultiplierHeight;

            // Row width is scaled by the width multiplier, like the cancel row, which also uses the
            // width multiplier. With a multiplier of 0.8 a row asks for 400 wide, inside a
            // 320-wide popup with 25 padding each side.
            gridComandaFerma.WidthRequest = 500 * Global.UIMultiplierWidth;
            gridComandaServita.WidthRequest = 500 * Global.UIMultiplierWidth;
            gridNotaDePlata.WidthRequest = 500 * Global.UIMultiplierWidth;
            gridIncasare.WidthRequest = 500 * Global.UIMultiplierWidth;
            gridTiparireBon.WidthRequest = 500 * Global.UIMultiplierWidth;
            gridClient.WidthRequest = 500 * Global.UIMultiplierWidth;
            gridIstoricMasa.WidthRequest = 500 * Global.UIMultiplierWidth;

            // The cancel row has the same height as the action rows but a base width of 300 rather
            // than 500, so it stays narrower at every multiplier.
            gridAnuleaza.HeightRequest = 100 * Global.UIMultiplierHeight;
            gridAnuleaza.WidthRequest = 300 * Global.UIMultiplierWidth;
        }

        private void buttonOperatiiComandaRenunt_Clicked(object sender, EventArgs e)
        {
            // Close() is called with no result, so a caller awaiting the popup's result gets null.
            Close();
        }
    }
}
