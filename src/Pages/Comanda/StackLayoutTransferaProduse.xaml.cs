/*
 * Scales a product-transfer page to the screen and exposes its XAML-named layouts, transfer
 * buttons and images so other code can fill them and attach handlers. The constructor builds the
 * controls first, then resizes heights, fonts, row definitions and margins using the Global width,
 * height and size multipliers.
 */
using RentaRia.Classes;

using Microsoft.Maui.Controls;
using RentaRia.Pages.Comanda;


namespace RentaRia.Pages.Comanda;

public partial class StackLayoutTransferaProduse : ContentPage
{

    /// <summary>
    /// These read-only properties hand out the XAML-generated fields; the fields hold controls only
    /// once the constructor has run InitializeComponent.
    /// </summary>
    public StackLayout StacklayoutTransferaProduse { get => stacklayoutTransferaProduse; }
    public StackLayout StacklayoutTransferProduseArticole { get => stacklayoutTransferProduse_Articole; }
    public StackLayout StacklayoutTransferProduseComenzi { get => stacklayoutTransferProduse_Comenzi; }
    public Button ButtonTransferaDreapta { get => buttonTransferaDreapta; }
    public Button ButtonTransferaStanga { get => buttonTransferaStanga; }

    public Image ImageTransferaDreapta { get => imageTransferaDreapta; }
    public Image ImageTransferaStanga { get => imageTransferaStanga; }

    public StackLayoutTransferaProduse()
	{
		// This must run first, because it creates every control that the lines below resize.
		InitializeComponent();

        //Buttons
        buttonTransferaDreapta.HeightRequest = 60 * Global.UIMultiplierHeight;
        buttonTransferaStanga.HeightRequest = 60 * Global.UIMultiplierHeight;

        //Fonts
        buttonTransferaDreapta.FontSize *= Global.UIMultiplierWidth;
        buttonTransferaStanga.FontSize *= Global.UIMultiplierWidth;

        //Grid
        rowdefTransferaProduse01.Height = (50 * Global.UIMultiplierHeight);
        rowdefTransferaProduse02.Height = (70 * Global.UIMultiplierHeight);
        rowdefTransferaProduse03.Height = (20 * Global.UIMultiplierHeight);

        //Labels
        labelTransferProduse_Info.FontSize *= Global.UIMultiplierWidth;
        // Column labels get an absolute size instead: 14 × SizeMultiplier × UIMultiplierWidth, so
        // 1 × 1.2 gives 16.8, whatever the markup said.
        labelTransferProduse_Denumire.FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth;
        labelTransferProduse_Cantitate.FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth;
        labelTransferProduse_Total.FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth;
        labelTransferProduse_Denumire.Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0);
        // Negative side margins let these labels extend 2 scaled units past their cell on each
        // side.
        labelTransferProduse_Cantitate.Margin = new Thickness(-2 * Global.UIMultiplierWidth, 0, -2 * Global.UIMultiplierWidth, 0);
        labelTransferProduse_Total.Margin = new Thickness(-2 * Global.UIMultiplierWidth, 0, -2 * Global.UIMultiplierWidth, 0);

        //StackLayout
        stacklayoutTransferProduse_Butoane.Spacing = 2 * Global.UIMultiplierWidth;

        //RowDefinitions
        rowdefTransferProduse_TransferDreapta.Height = 65 * Global.UIMultiplierHeight;
        rowdefTransferProduse_TransferStanga.Height = 65 * Global.UIMultiplierHeight;

        //Images
        imageTransferaDreapta.Margin = new Thickness(Global.UIMultiplierWidth * Global.SizeMultiplier * 20, Global.UIMultiplierHeight * Global.SizeMultiplier * 20);
        imageTransferaStanga.Margin = new Thickness(Global.UIMultiplierWidth * Global.SizeMultiplier * 20, Global.UIMultiplierHeight * Global.SizeMultiplier * 20);

        //Button
        buttonTransferaDreapta.CornerRadius = 0;
        buttonTransferaStanga.CornerRadius = 0;
        buttonTransferaDreapta.Margin = new Thickness(Global.UIMultiplierWidth * Global.SizeMultiplier * 2, Global.UIMultiplierHeight * Global.SizeMultiplier * 2);
        buttonTransferaStanga.Margin = new Thickness(Global.UIMultiplierWidth * Global.SizeMultiplier * 2, Global.UIMultiplierHeight * Global.SizeMultiplier * 2);

    }
}
