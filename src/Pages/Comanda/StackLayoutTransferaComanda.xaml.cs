/*
 * Exposes a XAML-defined page's two stack layouts, grid and scroll view through read-only
 * properties for other code to use; the constructor builds the XAML tree, then scales it by global
 * UI multipliers.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Xaml;
using RentaRia.Classes;
using System.Diagnostics.CodeAnalysis;

namespace RentaRia.Pages.Comanda
{
    public partial class StackLayoutTransferaComanda : ContentPage
    {
        public Microsoft.Maui.Controls.StackLayout StacklayoutTransferaComanda { get => stacklayoutTransferaComanda; }

        public Microsoft.Maui.Controls.Grid GridTransferComandaComenzi { get => gridTransferComanda_Comenzi; }
        
		public Microsoft.Maui.Controls.StackLayout StacklayoutTransferComandaSpatiiServire { get => stacklayoutTransferComanda_SpatiiServire; }
        
		public Microsoft.Maui.Controls.ScrollView ScrollViewTransferaComanda { get => scrollviewTransferaComanda; }

        public StackLayoutTransferaComanda()
        {
            InitializeComponent();
            // Base heights times the height multiplier; a multiplier of 1.2 gives 60 here and 84
            // for the next two rows.
            rowdefTC01.Height = 50f * Global.UIMultiplierHeight;
            rowdefTC02.Height = 70f * Global.UIMultiplierHeight;
            rowdefTC03.Height = 70f * Global.UIMultiplierHeight;
            // Multiplies the XAML-set size in place, using the width multiplier rather than
            // height.
            labelTCInfo.FontSize *= Global.UIMultiplierWidth;
        }
    }
}
