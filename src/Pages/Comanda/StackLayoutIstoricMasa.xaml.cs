/*
 * Code-behind for a history page whose controls are defined in its XAML. The constructor builds
 * those controls, then scales their font sizes, grid row heights and margins by factors read from
 * Global. The read-only properties at the end hand the named controls to other code, which can
 * fill the list, attach button handlers and read the date range.
 */
using RentaRia.Classes;
using System.Reflection.Emit;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using FirebirdSql.Data.FirebirdClient;

namespace RentaRia.Pages.Comanda;

public partial class StackLayoutIstoricMasa : ContentPage
{
	public StackLayoutIstoricMasa()
	{
		// This must run before any scaling below, because it creates the XAML controls and assigns
		// the named fields.
		InitializeComponent();


        // Each font size is multiplied in place, so the XAML value is the base size. For example,
        // 14 with SizeMultiplier 1.2 and UIMultiplierWidth 0.9 becomes 14 × 1.08 = 15.12.
        buttonIstoricMasaRenunta.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
        labelIstoricMasaTitlu_NrCom.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
        labelIstoricMasaTitlu_NrFact.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
        labelIstoricMasaTitlu_DataComanda.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
        labelIstoricMasaTitlu_Total.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
        labelIstoricMasaTitlu_S.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
        labelIstoricMasaTitlu_CodClient.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
        labelIstoricMasaTitlu_DenumireClient.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

        // Row heights are set as fixed base values times the height factor, replacing whatever the
        // XAML declared. For example, 55 with UIMultiplierHeight 1.2 gives 66.
        rowdefIstoricMasa01.Height = 55 * Global.UIMultiplierHeight;
        rowdefIstoricMasa02.Height = 42 * Global.UIMultiplierHeight;
        rowdefIstoricMasa03.Height = 70 * Global.UIMultiplierHeight;

        // Only the first header label gets a left inset. All header labels share the same scaled
        // top offset, so the header row stays aligned.
        labelIstoricMasaTitlu_NrCom.Margin = new Thickness(Global.UIMultiplierWidth * 10, Global.UIMultiplierHeight * 18, 0, 0);
        labelIstoricMasaTitlu_NrFact.Margin = new Thickness(0, Global.UIMultiplierHeight * 18, 0, 0);
        labelIstoricMasaTitlu_DataComanda.Margin = new Thickness(0, Global.UIMultiplierHeight * 18, 0, 0);
        labelIstoricMasaTitlu_Total.Margin = new Thickness(0, Global.UIMultiplierHeight * 18, 0, 0);
        labelIstoricMasaTitlu_S.Margin = new Thickness(0, Global.UIMultiplierHeight * 18, 0, 0);
        labelIstoricMasaTitlu_CodClient.Margin = new Thickness(0, Global.UIMultiplierHeight * 18, 0, 0);
        labelIstoricMasaTitlu_DenumireClient.Margin = new Thickness(0, Global.UIMultiplierHeight * 18, 0, 0);


        datepickerIstoricMasa_DataInitiala.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
        datepickerIstoricMasa_DataFinala.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

        // The two-argument Thickness puts the first value on left and right and the second on top
        // and bottom.
        datepickerIstoricMasa_DataInitiala.Margin = new Thickness(Global.UIMultiplierWidth * 5, Global.UIMultiplierHeight * 5);
        datepickerIstoricMasa_DataFinala.Margin = new Thickness(Global.UIMultiplierWidth * 5, Global.UIMultiplierHeight * 5);

        gridIstoricComandaLegenda.Margin = new Thickness(0, 10 * Global.UIMultiplierHeight, 0, 0);
        buttonIstoricMasaDeschideComanda.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
        buttonIstoricMasaDeschideComanda.Margin = new Thickness(Global.UIMultiplierWidth * 3, Global.UIMultiplierHeight * 3);
        buttonIstoricMasaRenunta.Margin = new Thickness(Global.UIMultiplierWidth * 3, Global.UIMultiplierHeight * 3);

        // The legend and footer labels are scaled by the width factor alone, without
        // SizeMultiplier, unlike the title labels and buttons above.
        labelIstoricMasa_Legenda1.FontSize *= Global.UIMultiplierWidth;
        labelIstoricMasa_Legenda2.FontSize *= Global.UIMultiplierWidth;
        labelIstoricMasa_Legenda3.FontSize *= Global.UIMultiplierWidth;
        labelIstoricMasa_Legenda4.FontSize *= Global.UIMultiplierWidth;
        labelIstoricMasaDeschideComanda.FontSize *= Global.UIMultiplierWidth;
        labelIstoricMasaRenunta.FontSize *= Global.UIMultiplierWidth;
    }

    /// <summary>
    /// Each property returns the named XAML field directly, so callers act on the live controls
    /// shown on this page.
    /// </summary>
    public StackLayout StacklayoutIstoricMasa => stacklayoutIstoricMasa;
    public StackLayout StacklayoutIstoricMasaLista => stacklayoutIstoricMasa_Lista;
    public Button ButtonIstoricMasaDeschideComanda => buttonIstoricMasaDeschideComanda;
    public ScrollView ScrollviewIstoricMasaLista => scrollviewIstoricMasa_Lista;
    public Button ButtonIstoricMasaRenunta => buttonIstoricMasaRenunta;
    public Grid GridCoverIstoricComanda => gridCoverIstoricComanda;
    public DatePicker DatepickerIstoricMasaDataInitiala => datepickerIstoricMasa_DataInitiala;
    public DatePicker DatepickerIstoricMasaDataFinala => datepickerIstoricMasa_DataFinala;
}
