/*
 * A page whose XAML controls are exposed through read-only properties, so other code can fill the
 * client list, read the search entry and handle the accept and cancel buttons. The constructor
 * builds the controls and then rescales their fonts, margins and row heights using the multipliers
 * in Global.
 */
using RentaRia.Classes;
using Microsoft.Maui.Controls;

namespace RentaRia.Pages.Comanda
{
    public partial class StackLayoutClient : ContentPage
    {
        /// <summary>
        /// Each property returns the field that InitializeComponent fills from the XAML, so callers
        /// get the live control itself.
        /// </summary>
        public StackLayout StacklayoutClient => stacklayoutClient;

        public StackLayout StacklayoutButoaneClienti => stacklayoutButoaneClienti;

        public ScrollView ScrollviewButoanePaginiClienti => scrollviewButoanePaginiClienti;

        public Button ButtonClientAccepta => buttonClientAccepta;

        public Button ButtonClientRenunta => buttonClientRenunta;

        public Button ButtonClientCautare => buttonClient_Cautare;

        public Button ButtonSearchBox_Clear => buttonSearchBox_Clear;

        public Entry EntryClientCautare => entryClient_Cautare;

        public StackLayout StacklayoutClientLista => stacklayoutClient_Lista;

        public Grid GridCoverClient => gridCoverClient;

        public ScrollView ScrollViewClient => scrollviewClient;

        public StackLayoutClient()
        {
            // This must run first, because every scaling line below reads or writes the fields it
            // creates.
            InitializeComponent();

            // The multiplication scales the size set in XAML. For example, 14 × SizeMultiplier 1.2
            // × UIMultiplierWidth 1.5 gives 25.2.
            buttonClientAccepta.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            buttonClientRenunta.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            // The two-argument Thickness sets horizontal and vertical spacing. A width multiplier
            // of 2 gives 6 on the left and right.
            buttonClientAccepta.Margin = new Thickness(Global.UIMultiplierWidth * 3, Global.UIMultiplierHeight * 3);
            buttonClientRenunta.Margin = new Thickness(Global.UIMultiplierWidth * 3, Global.UIMultiplierHeight * 3);

            // This replaces the XAML row height with an absolute size. For example, 65 × 1.5 gives
            // 97.5.
            rowdefClient01.Height = 65f * Global.UIMultiplierHeight;
            rowdefClient02.Height = 32f * Global.UIMultiplierHeight;
            rowdefClient03.Height = 60f * Global.UIMultiplierHeight;
            entryClient_Cautare.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            imageSearch_Client.Margin = new Thickness(20f * Global.SizeMultiplier * Global.UIMultiplierWidth, 20f * Global.SizeMultiplier * Global.UIMultiplierHeight);
            labelClientTitlu_Denumire.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            labelClientTitlu_CodFiscal.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            labelClientTitlu_Discount.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            labelClientTitlu_Adresa.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            labelClientTitlu_Delegat.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            // Only the top margin is set; the left, right and bottom stay 0.
            labelClientTitlu_Denumire.Margin = new Thickness(0, Global.UIMultiplierHeight * 3, 0, 0);
            labelClientTitlu_CodFiscal.Margin = new Thickness(0, Global.UIMultiplierHeight * 3, 0, 0);
            labelClientTitlu_Discount.Margin = new Thickness(0, Global.UIMultiplierHeight * 3, 0, 0);
            labelClientTitlu_Adresa.Margin = new Thickness(0, Global.UIMultiplierHeight * 3, 0, 0);
            labelClientTitlu_Delegat.Margin = new Thickness(0, Global.UIMultiplierHeight * 3, 0, 0);
            // These two labels are scaled by width alone, without SizeMultiplier.
            labelClientAcccepta.FontSize *= Global.UIMultiplierWidth;
            labelClientRenunta.FontSize *= Global.UIMultiplierWidth;
        }
    }

}
