/*
 * A page's code-behind that exposes its XAML-defined controls through read-only properties and, in
 * the constructor, sizes them for the current screen. The controls form four parallel payment rows
 * (Numerar, Card, Bonuri, CEC), each with a set button, a numeric entry and a data label, plus
 * total labels and action buttons. Every size is a base number multiplied by
 * Global.UIMultiplierWidth, Global.UIMultiplierHeight and, for some controls,
 * Global.SizeMultiplier, so the layout follows those global factors. Nothing here fills in amounts
 * or totals; other code reaches the controls through the getters to do that.
 */
using CommunityToolkit.Maui.Views;
using Plugin.Connectivity;
using RentaRia.Classes;
using RentaRia.CustomControls;
using System.Transactions;
using System.Security.Cryptography;
using Plugin.Settings.Abstractions;

namespace RentaRia.Pages.Comanda
{
    public partial class StackLayoutIncasare : ContentPage
    {
        #region Getters
        /// <summary>
        /// Each getter returns the private field that InitializeComponent assigns from the XAML, so
        /// callers get the same control instance the page displays, not a copy.
        /// </summary>
        public ScrollView StacklayoutIncasare
        {
            get => stacklayoutIncasare;
        }
        public Button ButtonIncasareAccepta
        {
            get => buttonIncasareAccepta;
        }
        public ActivityIndicator ActivityIndicatorIncasare
        {
            get => activityIndicatorIncasare;
        }
        public Label LabelBacsis
        {
            get => labelBacsis;
        }
        public Button ButtonIncasareBacsis
        {
            get => buttonIncasareBacsis;
        }
        public Button ButtonIncasareAcceptaTipareste
        {
            get => buttonIncasareAcceptaTipareste;
        }
        public Button ButtonIncasareRenunta
        {
            get => buttonIncasareRenunta;
        }
        /// <summary>
        /// The Numerar, Card, Bonuri and CEC groups repeat one pattern of grid, set button, value
        /// entry and data label, so a change to one row usually has to be made in all four.
        /// </summary>
        public Grid GridIncasareNumerar
        {
            get => gridIncasare_Numerar;  
        }
        public Button ButtonIncasareSetNumerar
        {
            get => buttonIncasare_SetNumerar;
        }
        public Entry EntryIncasareValoareNumerar
        {
            get => entryIncasare_Valoare_Numerar;
        }
        public Label LayoutIncasareDataNumerar
        {
            get => layoutIncasare_Data_Numerar;
        }
        public Grid GridIncasareCard
        {
            get => gridIncasare_Card;
        }
        public Button ButtonIncasareSetCard
        {
            get => buttonIncasare_SetCard;
        }
        public Entry EntryIncasareValoareCard
        {
            get => entryIncasare_Valoare_Card;
        }
        public Label LayoutIncasareDataCard
        {
            get => layoutIncasare_Data_Card;
        }
        public Grid GridIncasareBonuri
        {
            get => gridIncasare_Bonuri;
        }
        public Button ButtonIncasareSetBonuri
        {
            get => buttonIncasare_SetBonuri;
        }
        public Entry EntryIncasareValoareBonuri
        {
            get => entryIncasare_Valoare_Bonuri;
        }
        public Label LayoutIncasareDataBonuri
        {
            get => layoutIncasare_Data_Bonuri;
        }
        public Grid GridIncasareCEC
        {
            get => gridIncasare_CEC;
        }
        public Button ButtonIncasareSetCEC
        {
            get => buttonIncasare_SetCEC;
        }
        public Entry EntryIncasareValoareCEC
        {
            get => entryIncasare_Valoare_CEC;
        }
        public Label LayoutIncasareDataCEC
        {
            get => layoutIncasare_Data_CEC;
        }
        /// <summary>
        /// TotalDePlata, TotalIncasat and RestClient hold the figures, while TDP, TTI and RC are
        /// the smaller labels beside them; the constructor sizes both sets.
        /// </summary>
        public Label LabelIncasareTotalDePlata
        {
            get => labelIncasare_TotalDePlata;
        }
        public Label LabelIncasareTotalIncasat
        {
            get => labelIncasare_TotalIncasat;
        }
        public Label LabelIncasareRestClient
        {
            get => labelIncasare_RestClient;
        }
        public Label LabelIncasareTTI
        {
            get => labelIncasare_TTI;
        }
        public Label LabelIncasareTDP
        {
            get => labelIncasare_TDP;
        }
        public Label LabelIncasareRC
        {
            get => labelIncasare_RC;
        }
        public BoxView BoxviewIInfo
        {
            get => boxviewIInfo;
        }
        #endregion

        /// <summary>
        /// InitializeComponent has to run first, because every later statement dereferences fields
        /// that it creates from the XAML.
        /// </summary>
        public StackLayoutIncasare()
        {
            InitializeComponent();

            // A chained assignment yields the assigned value, so all four amount entries get the
            // same numeric keyboard.
            entryIncasare_Valoare_CEC.Keyboard =
                entryIncasare_Valoare_Bonuri.Keyboard =
                entryIncasare_Valoare_Card.Keyboard = 
                entryIncasare_Valoare_Numerar.Keyboard = Keyboard.Numeric;

            // Only the first payment row gets this scaled top margin, which separates it from the
            // content above.
            gridIncasare_Numerar.Margin = new Thickness(0, (float)8 * Global.UIMultiplierHeight, 0, 0);

            // The four amount entries start empty, whatever text the XAML gives them.
            entryIncasare_Valoare_Numerar.Text = string.Empty;
            entryIncasare_Valoare_Card.Text = string.Empty;
            entryIncasare_Valoare_Bonuri.Text = string.Empty;
            entryIncasare_Valoare_CEC.Text = string.Empty;

            // Dimensionare din setari SizeMultiplier
            buttonIncasareBacsis.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            // The compound operator scales the font size set in XAML instead of replacing it; with
            // a base of 14, SizeMultiplier 1.2 and UIMultiplierWidth 1.5 the result is 14 × 1.8 =
            // 25.2. Running these lines a second time on the same instance would scale the size
            // again.
            buttonIncasareAccepta.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            buttonIncasareAcceptaTipareste.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

            labelIncasareTitlu_ModPlata.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            labelIncasareTitlu_Valoare.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
            labelIncasareTitlu_Data.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

            // The row heights are absolute values built from base heights; with UIMultiplierHeight
            // 1.5 the first row becomes 65 × 1.5 = 97.5 units.
            rowdefIncasare01.Height = (float)65 * Global.UIMultiplierHeight;
            rowdefIncasare02.Height = (float)32 * Global.UIMultiplierHeight;
            rowdefIncasare03.Height = (float)100 * Global.UIMultiplierHeight;
            rowdefIncasare04.Height = (float)70 * Global.UIMultiplierHeight;

            // Each column title gets the same small left and top inset of 3 scaled units.
            labelIncasareTitlu_ModPlata.Margin = new Thickness((float)3 * Global.UIMultiplierHeight, (float)3 * Global.UIMultiplierHeight, 0, 0);
            labelIncasareTitlu_Valoare.Margin = new Thickness((float)3 * Global.UIMultiplierHeight, (float)3 * Global.UIMultiplierHeight, 0, 0);
            labelIncasareTitlu_Data.Margin = new Thickness((float)3 * Global.UIMultiplierHeight, (float)3 * Global.UIMultiplierHeight, 0, 0);

            stacklayoutIncasare_Optiuni.Spacing = (float)1 * Global.UIMultiplierHeight;

            // The four option rows also scale with SizeMultiplier, so they grow with the larger
            // button text, unlike the rows above that scale by height alone.
            rowdefIncasareOpt01.Height = (float)45 * Global.SizeMultiplier * Global.UIMultiplierHeight;
            rowdefIncasareOpt02.Height = (float)45 * Global.SizeMultiplier * Global.UIMultiplierHeight;
            rowdefIncasareOpt03.Height = (float)45 * Global.SizeMultiplier * Global.UIMultiplierHeight;
            rowdefIncasareOpt04.Height = (float)45 * Global.SizeMultiplier * Global.UIMultiplierHeight;

            // The two-argument Thickness sets left and right to the first value and top and bottom
            // to the second, giving each set button a horizontal gap of 3 scaled units and no
            // vertical one.
            buttonIncasare_SetNumerar.Margin = new Thickness((float)3 * Global.UIMultiplierWidth, 0);
            buttonIncasare_SetCard.Margin = new Thickness((float)3 * Global.UIMultiplierWidth, 0);
            buttonIncasare_SetBonuri.Margin = new Thickness((float)3 * Global.UIMultiplierWidth, 0);
            buttonIncasare_SetCEC.Margin = new Thickness((float)3 * Global.UIMultiplierWidth, 0);

            buttonIncasare_SetNumerar.WidthRequest = (float)250 * Global.UIMultiplierWidth;
            buttonIncasare_SetCard.WidthRequest = (float)250 * Global.UIMultiplierWidth;
            buttonIncasare_SetBonuri.WidthRequest = (float)250 * Global.UIMultiplierWidth;
            buttonIncasare_SetCEC.WidthRequest = (float)250 * Global.UIMultiplierWidth;

            // The set buttons get 1.25 times the usual font factor on top of their XAML size.
            buttonIncasare_SetNumerar.FontSize *= 1.25 * Global.SizeMultiplier * Global.UIMultiplierWidth;
            buttonIncasare_SetCard.FontSize *= 1.25 * Global.SizeMultiplier * Global.UIMultiplierWidth;
            buttonIncasare_SetBonuri.FontSize *= 1.25 * Global.SizeMultiplier * Global.UIMultiplierWidth;
            buttonIncasare_SetCEC.FontSize *= 1.25 * Global.SizeMultiplier * Global.UIMultiplierWidth;

            // The entries are requested 25 base units wider than the set buttons, 275 against 250.
            entryIncasare_Valoare_Numerar.WidthRequest = (float)275 * Global.UIMultiplierWidth;
            entryIncasare_Valoare_Card.WidthRequest = (float)275  * Global.UIMultiplierWidth;
            entryIncasare_Valoare_Bonuri.WidthRequest = (float)275  * Global.UIMultiplierWidth;
            entryIncasare_Valoare_CEC.WidthRequest = (float)275  * Global.UIMultiplierWidth;

            // The entry fonts scale by screen width only, not by SizeMultiplier.
            entryIncasare_Valoare_Numerar.FontSize *= 1.15 * Global.UIMultiplierWidth;
            entryIncasare_Valoare_Card.FontSize *= 1.15 * Global.UIMultiplierWidth;
            entryIncasare_Valoare_Bonuri.FontSize *= 1.15 * Global.UIMultiplierWidth;
            entryIncasare_Valoare_CEC.FontSize *= 1.15f * Global.UIMultiplierWidth;

            // The data labels use the same 1.15 width factor as the entries, and the 12-unit top
            // margin lowers their text so it lines up with the entry beside it.
            layoutIncasare_Data_Numerar.FontSize *= Global.UIMultiplierWidth * 1.15f;
            layoutIncasare_Data_Card.FontSize *= Global.UIMultiplierWidth * 1.15f;
            layoutIncasare_Data_Bonuri.FontSize *= Global.UIMultiplierWidth * 1.15f;
            layoutIncasare_Data_CEC.FontSize *= Global.UIMultiplierWidth * 1.15f;

            layoutIncasare_Data_Numerar.Margin = new Thickness(0, (float)12 * Global.UIMultiplierHeight, 0, 0);
            layoutIncasare_Data_Card.Margin = new Thickness(0, (float)12 * Global.UIMultiplierHeight, 0, 0);
            layoutIncasare_Data_Bonuri.Margin = new Thickness(0, (float)12 * Global.UIMultiplierHeight, 0, 0);
            layoutIncasare_Data_CEC.Margin = new Thickness(0, (float)12 * Global.UIMultiplierHeight, 0, 0);

            // These use plain assignment, so any XAML font size is discarded; with SizeMultiplier
            // 1 and UIMultiplierWidth 1.5 the totals become 33 and RestClient becomes 40 × 1.5 =
            // 60.
            labelIncasare_TotalIncasat.FontSize = 22 * Global.SizeMultiplier * Global.UIMultiplierWidth;
            labelIncasare_TotalDePlata.FontSize = 22 * Global.SizeMultiplier * Global.UIMultiplierWidth;
            labelIncasare_RestClient.FontSize = 40 * Global.SizeMultiplier * Global.UIMultiplierWidth;
            labelIncasare_TTI.FontSize = 22 * Global.SizeMultiplier * Global.UIMultiplierWidth;
            labelIncasare_TDP.FontSize = 22 * Global.SizeMultiplier * Global.UIMultiplierWidth;
            labelIncasare_RC.FontSize = 22 * Global.SizeMultiplier * Global.UIMultiplierWidth;

            // The labels on the left side get a left inset of 10 scaled units, while RC and
            // RestClient below get a right inset instead; RestClient alone has no top margin.
            labelIncasare_TTI.Margin = new Thickness(Global.UIMultiplierWidth * 10, Global.UIMultiplierHeight * 5, 0, 0);
            labelIncasare_TotalIncasat.Margin = new Thickness(Global.UIMultiplierWidth * 10, Global.UIMultiplierHeight * 5, 0, 0);
            labelIncasare_TDP.Margin = new Thickness(Global.UIMultiplierWidth * 10, Global.UIMultiplierHeight * 5, 0, 0);
            labelIncasare_TotalDePlata.Margin = new Thickness(Global.UIMultiplierWidth * 10, Global.UIMultiplierHeight * 5, 0, 0);
            labelIncasare_RC.Margin = new Thickness(0, Global.UIMultiplierHeight * 5, Global.UIMultiplierWidth * 10, 0);
            labelIncasare_RestClient.Margin = new Thickness(0, 0, Global.UIMultiplierWidth * 10, 0);

            // The four action buttons share a 3-unit scaled gap on every side, using the
            // horizontal and vertical form of Thickness.
            buttonIncasareBacsis.Margin = new Thickness(Global.UIMultiplierWidth * 3, Global.UIMultiplierHeight * 3);
            buttonIncasareAccepta.Margin = new Thickness(Global.UIMultiplierWidth * 3, Global.UIMultiplierHeight * 3);
            buttonIncasareAcceptaTipareste.Margin = new Thickness(Global.UIMultiplierWidth * 3, Global.UIMultiplierHeight * 3);
            buttonIncasareRenunta.Margin = new Thickness(Global.UIMultiplierWidth * 3, Global.UIMultiplierHeight * 3);

            // This label scales its XAML font size by screen width only, not by SizeMultiplier
            // like the action buttons.
            labelIncasareRenunta.FontSize *= Global.UIMultiplierWidth;
        }

        private void entryIncasare_Valoare_Card_Focused(object sender, FocusEventArgs e)
        {
            int a = 0;
        }
    }
}
