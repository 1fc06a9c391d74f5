/*
 * Builds the tablet order page in code: an absolute layout holds a four-column main grid and,
 * added after it, a hidden dark overlay that draws on top. Column 0 shows the order picker and the
 * order's item list, while columns 1 to 3 show the toolbar, the search and filter tools, the
 * product grid and the page buttons. Controls are kept in fields so the rest of the class can
 * show, hide or fill them.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using RentaRia.CustomControls;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    #region controale

    private ToolbarItem toolbaritemInformatiiMasa;
    private Grid gridMain;
    private RowDefinition rowdefMain01;
    private RowDefinition rowdefMain02;
    private RowDefinition rowdefMain03;
    /// <summary>
    /// Added last, so this is row index 4, after an unnamed star row; the page buttons and the
    /// lower transfer bar share it.
    /// </summary>
    private RowDefinition rowdefMain04;
    private Button buttonOperatiiSpeciale;
    private Grid gridToolbar;
    private Button buttonComandaFerma;
    private Button buttonComandaServita;
    private Button buttonNotaDePlata;
    /// <summary>
    /// Each highlight box shares its button's toolbar column and is added just before that button,
    /// so it draws behind it; its negative margin makes it show as a frame around the button.
    /// </summary>
    private BoxView boxviewIncasare;
    private Button buttonIncasare;
    private Button buttonTiparireBon;
    private BoxView boxviewClient;
    private Button buttonClient;
    private BoxView boxviewIstoricMasa;
    private Button buttonIstoricMasa;
    private Grid gridPickerComanda;
    private Button buttonPickerComanda;
    private Image imagePickerComanda_Status;
    private Grid gridInfoArticoleComanda;
    private Label labelArticoleDenumire;
    private Label labelArticoleCantitate;
    private Label labelArticoleTotal;
    private ScrollView scrollviewArticoleComanda;
    private StackLayout stacklayoutArticoleComanda;
    private Grid gridExtraTools;
    private Border frameCantitateAdaugare;
    private NoUnderlineEntry entryCantitateAdaugare;
    private Border frameSearchBox;
    private NoUnderlineEntry entrySearchBox;
    private Button buttonSearchBox_Clear;
    private Button buttonSearch;
    private Image imageSearch;
    private Grid gridFiltruGrupe;
    private Button buttonGrupe;
    private Label labelGrupeHeader;
    private Grid gridFiltruGestiuni;
    private Button buttonGestiuni;
    private Label labelGestiuniHeader;
    private ScrollView scrollviewArticole;
    private StackLayout stacklayoutArticole;
    private Grid gridArticole;
    /// <summary>
    /// Covers the product scroll area in the same grid cells with a faded layer and a spinner, and
    /// starts hidden.
    /// </summary>
    private Grid gridCoverArticole;
    private BoxView boxviewCoverArticole;
    private ScrollView scrollviewButoanePagini;
    private StackLayout stacklayoutButoanePagini;
    private Grid gridLowerScreenBar;
    private Button buttonTransferAcceptare;
    private Label labelTransferAcceptare;
    private Image imageTransferAcceptare;
    private Button buttonTransferRenunta;
    private Label labelTransferRenunta;
    private Image imageTransferRenunta;
    private BoxView boxviewFadeBackground;

    #endregion

    #region grafica

    private void InitializeComponent()
    {
        Color culoareSaga = (Color)Application.Current.Resources["Saga"];

        Title = "";

        toolbaritemInformatiiMasa = new ToolbarItem();
        ToolbarItems.Add(toolbaritemInformatiiMasa);

        AbsoluteLayout absolutelayoutMain = new AbsoluteLayout();

        #region grid principal

        gridMain = new Grid();
        AbsoluteLayout.SetLayoutBounds(gridMain, new Rect(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(gridMain, AbsoluteLayoutFlags.All);

        TapGestureRecognizer tapGridMain = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        tapGridMain.Tapped += TapGestureRecognizer_Tapped;
        gridMain.GestureRecognizers.Add(tapGridMain);

        rowdefMain01 = new RowDefinition();
        rowdefMain02 = new RowDefinition();
        rowdefMain03 = new RowDefinition();
        rowdefMain04 = new RowDefinition();
        gridMain.RowDefinitions.Add(rowdefMain01);
        gridMain.RowDefinitions.Add(rowdefMain02);
        gridMain.RowDefinitions.Add(rowdefMain03);
        gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        gridMain.RowDefinitions.Add(rowdefMain04);

        gridMain.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        gridMain.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        gridMain.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        gridMain.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        #endregion

        #region bara de butoane

        buttonOperatiiSpeciale = new Button
        {
            Text = "Operatii speciale",
            Background = culoareSaga,
            CornerRadius = 0,
            Margin = new Thickness(3, 5, 3, 5),
            FontAttributes = FontAttributes.Bold,
            FontSize = 17
        };
        Grid.SetRow(buttonOperatiiSpeciale, 0);
        Grid.SetColumn(buttonOperatiiSpeciale, 0);
        buttonOperatiiSpeciale.Clicked += buttonOperatiiSpeciale_Clicked;
        gridMain.Children.Add(buttonOperatiiSpeciale);

        gridToolbar = new Grid
        {
            Margin = new Thickness(0, 5, 2, 5),
            ColumnSpacing = 3
        };
        Grid.SetRow(gridToolbar, 0);
        Grid.SetColumn(gridToolbar, 1);
        Grid.SetColumnSpan(gridToolbar, 3);
        gridToolbar.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.15, GridUnitType.Star)));
        gridToolbar.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.15, GridUnitType.Star)));
        gridToolbar.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.14, GridUnitType.Star)));
        gridToolbar.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.14, GridUnitType.Star)));
        gridToolbar.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.14, GridUnitType.Star)));
        gridToolbar.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.14, GridUnitType.Star)));
        gridToolbar.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.14, GridUnitType.Star)));

        buttonComandaFerma = new Button
        {
            Text = "Trimite comanda",
            Padding = new Thickness(1),
            CornerRadius = 0,
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = Colors.Blue,
            TextColor = Colors.White
        };
        Grid.SetColumn(buttonComandaFerma, 0);
        buttonComandaFerma.Clicked += buttonComandaFerma_Clicked;
        gridToolbar.Children.Add(buttonComandaFerma);

        buttonComandaServita = new Button
        {
            Text = "Comanda servita",
            Padding = new Thickness(1),
            CornerRadius = 0,
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = Colors.Green,
            TextColor = Colors.White
        };
        Grid.SetColumn(buttonComandaServita, 1);
        buttonComandaServita.Clicked += buttonComandaServita_Clicked;
        gridToolbar.Children.Add(buttonComandaServita);

        buttonNotaDePlata = new Button
        {
            Text = "Nota de plata",
            Padding = new Thickness(1),
            CornerRadius = 0,
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = Colors.DarkGray,
            TextColor = Colors.White
        };
        Grid.SetColumn(buttonNotaDePlata, 2);
        buttonNotaDePlata.Clicked += buttonNotaDePlata_Clicked;
        gridToolbar.Children.Add(buttonNotaDePlata);

        boxviewIncasare = new BoxView
        {
            CornerRadius = new CornerRadius(4),
            BackgroundColor = Colors.CornflowerBlue,
            Margin = new Thickness(-4),
            IsVisible = false
        };
        Grid.SetColumn(boxviewIncasare, 3);
        gridToolbar.Children.Add(boxviewIncasare);

        buttonIncasare = new Button
        {
            Text = "Incasare",
            Padding = new Thickness(1),
            CornerRadius = 0,
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = Colors.DarkRed,
            TextColor = Colors.White
        };
        Grid.SetColumn(buttonIncasare, 3);
        buttonIncasare.Clicked += buttonIncasare_Clicked;
        gridToolbar.Children.Add(buttonIncasare);

        buttonTiparireBon = new Button
        {
            Padding = new Thickness(1),
            Text = "Tiparire bon",
            CornerRadius = 0,
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = Colors.DarkGray,
            TextColor = Colors.White
        };
        Grid.SetColumn(buttonTiparireBon, 4);
        buttonTiparireBon.Clicked += buttonTiparireBon_Clicked;
        gridToolbar.Children.Add(buttonTiparireBon);

        boxviewClient = new BoxView
        {
            CornerRadius = new CornerRadius(4),
            BackgroundColor = Colors.CornflowerBlue,
            Margin = new Thickness(-4),
            IsVisible = false
        };
        Grid.SetColumn(boxviewClient, 5);
        gridToolbar.Children.Add(boxviewClient);

        buttonClient = new Button
        {
            Text = "Client",
            Padding = new Thickness(1),
            CornerRadius = 0,
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = Colors.DarkGray,
            TextColor = Colors.White
        };
        Grid.SetColumn(buttonClient, 5);
        buttonClient.Clicked += buttonClient_Clicked;
        gridToolbar.Children.Add(buttonClient);

        boxviewIstoricMasa = new BoxView
        {
            CornerRadius = new CornerRadius(4),
            BackgroundColor = Colors.CornflowerBlue,
            Margin = new Thickness(-4),
            IsVisible = false
        };
        Grid.SetColumn(boxviewIstoricMasa, 6);
        gridToolbar.Children.Add(boxviewIstoricMasa);

        buttonIstoricMasa = new Button
        {
            Padding = new Thickness(1),
            Text = "Istoric masa",
            CornerRadius = 0,
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = Colors.DarkGray,
            TextColor = Colors.White
        };
        Grid.SetColumn(buttonIstoricMasa, 6);
        buttonIstoricMasa.Clicked += buttonIstoricMasa_Clicked;
        gridToolbar.Children.Add(buttonIstoricMasa);

        gridMain.Children.Add(gridToolbar);

        #endregion

        #region pickerare comanda

        gridPickerComanda = new Grid();
        Grid.SetRow(gridPickerComanda, 1);
        Grid.SetColumn(gridPickerComanda, 0);
        for (int coloana = 0; coloana < 5; coloana++)
        {
            gridPickerComanda.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.25, GridUnitType.Star)));
        }

        buttonPickerComanda = new Button
        {
            Text = "Comenzi",
            TextColor = Colors.Black,
            IsEnabled = false,
            FontAttributes = FontAttributes.Bold,
            Padding = new Thickness(1),
            BackgroundColor = Colors.LightGray,
            Margin = new Thickness(3, 0, 3, 0),
            CornerRadius = 0
        };
        Grid.SetColumn(buttonPickerComanda, 0);
        Grid.SetColumnSpan(buttonPickerComanda, 5);
        buttonPickerComanda.Clicked += buttonPickerComanda_Clicked;
        gridPickerComanda.Children.Add(buttonPickerComanda);

        imagePickerComanda_Status = new Image
        {
            Source = ImageSource.FromFile("comenzi.png"),
            Margin = new Thickness(12, 12, 16, 12)
        };
        Grid.SetColumn(imagePickerComanda_Status, 4);
        gridPickerComanda.Children.Add(imagePickerComanda_Status);

        gridMain.Children.Add(gridPickerComanda);

        #endregion

        #region articole comanda

        gridInfoArticoleComanda = new Grid();
        Grid.SetRow(gridInfoArticoleComanda, 2);
        Grid.SetColumn(gridInfoArticoleComanda, 0);
        gridInfoArticoleComanda.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        gridInfoArticoleComanda.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.6, GridUnitType.Star)));
        gridInfoArticoleComanda.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.2, GridUnitType.Star)));
        gridInfoArticoleComanda.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.2, GridUnitType.Star)));

        labelArticoleDenumire = new Label
        {
            Text = "Denumire",
            VerticalOptions = LayoutOptions.Center,
            FontSize = 14,
            FontAttributes = FontAttributes.Bold
        };
        Grid.SetRow(labelArticoleDenumire, 0);
        Grid.SetColumn(labelArticoleDenumire, 0);
        gridInfoArticoleComanda.Children.Add(labelArticoleDenumire);

        labelArticoleCantitate = new Label
        {
            Text = "Cantitate",
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            FontSize = 14,
            FontAttributes = FontAttributes.Bold
        };
        Grid.SetRow(labelArticoleCantitate, 0);
        Grid.SetColumn(labelArticoleCantitate, 1);
        gridInfoArticoleComanda.Children.Add(labelArticoleCantitate);

        labelArticoleTotal = new Label
        {
            Text = "Total",
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            FontSize = 14,
            FontAttributes = FontAttributes.Bold
        };
        Grid.SetRow(labelArticoleTotal, 0);
        Grid.SetColumn(labelArticoleTotal, 2);
        gridInfoArticoleComanda.Children.Add(labelArticoleTotal);

        gridMain.Children.Add(gridInfoArticoleComanda);

        scrollviewArticoleComanda = new ScrollView();
        Grid.SetRow(scrollviewArticoleComanda, 3);
        Grid.SetColumn(scrollviewArticoleComanda, 0);
        Grid.SetRowSpan(scrollviewArticoleComanda, 2);

        stacklayoutArticoleComanda = new StackLayout
        {
            Spacing = 5,
            Padding = new Thickness(0, 3, 0, 0),
            Margin = new Thickness(0, 0, 0, -2)
        };
        scrollviewArticoleComanda.Content = stacklayoutArticoleComanda;

        gridMain.Children.Add(scrollviewArticoleComanda);

        #endregion

        #region cautare si filtre

        gridExtraTools = new Grid
        {
            ColumnSpacing = 0,
            RowSpacing = 0
        };
        Grid.SetRow(gridExtraTools, 1);
        Grid.SetColumn(gridExtraTools, 1);
        Grid.SetColumnSpan(gridExtraTools, 3);
        gridExtraTools.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.16, GridUnitType.Star)));
        gridExtraTools.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.24, GridUnitType.Star)));
        gridExtraTools.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.21, GridUnitType.Star)));
        gridExtraTools.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.09, GridUnitType.Star)));
        gridExtraTools.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.15, GridUnitType.Star)));
        gridExtraTools.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.15, GridUnitType.Star)));

        frameCantitateAdaugare = new Border
        {
            StrokeThickness = 1,
            StrokeShape = new Rectangle(),
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 2, 8),
            Stroke = culoareSaga
        };
        Grid.SetColumn(frameCantitateAdaugare, 0);
        gridExtraTools.Children.Add(frameCantitateAdaugare);

        entryCantitateAdaugare = new NoUnderlineEntry
        {
            Margin = new Thickness(0, 5, 0, 0),
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(NoUnderlineEntry)),
            FontAttributes = FontAttributes.Italic,
            Keyboard = Keyboard.Numeric,
            HorizontalTextAlignment = TextAlignment.Center
        };
        Grid.SetColumn(entryCantitateAdaugare, 0);
        entryCantitateAdaugare.Unfocused += entryCantitateAdaugare_Unfocused;
        entryCantitateAdaugare.Focused += entryCantitateAdaugare_Focused;
        gridExtraTools.Children.Add(entryCantitateAdaugare);

        Grid gridSearchBox = new Grid();
        Grid.SetColumn(gridSearchBox, 1);
        Grid.SetColumnSpan(gridSearchBox, 2);
        gridSearchBox.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.88, GridUnitType.Star)));
        gridSearchBox.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.12, GridUnitType.Star)));

        frameSearchBox = new Border
        {
            StrokeThickness = 1,
            StrokeShape = new Rectangle(),
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 0, 8),
            Stroke = culoareSaga
        };
        Grid.SetColumn(frameSearchBox, 0);
        Grid.SetColumnSpan(frameSearchBox, 2);
        gridSearchBox.Children.Add(frameSearchBox);

        entrySearchBox = new NoUnderlineEntry
        {
            Placeholder = "Cautare...",
            Margin = new Thickness(10, 5, 0, 0),
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(NoUnderlineEntry))
        };
        Grid.SetColumn(entrySearchBox, 0);
        Grid.SetColumnSpan(entrySearchBox, 2);
        gridSearchBox.Children.Add(entrySearchBox);

        buttonSearchBox_Clear = new Button
        {
            Text = "X",
            TextColor = Colors.Black,
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
            HorizontalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 0, 8),
            BackgroundColor = Colors.Transparent
        };
        Grid.SetColumn(buttonSearchBox_Clear, 1);
        buttonSearchBox_Clear.Clicked += buttonSearchBox_Clear_Clicked;
        gridSearchBox.Children.Add(buttonSearchBox_Clear);

        gridExtraTools.Children.Add(gridSearchBox);

        buttonSearch = new Button
        {
            BackgroundColor = Colors.LightGray,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
            CornerRadius = 0
        };
        buttonSearch.Clicked += buttonSearch_Clicked;
        Grid.SetColumn(buttonSearch, 3);
        gridExtraTools.Children.Add(buttonSearch);

        imageSearch = new Image
        {
            Source = ImageSource.FromFile("produse_search.png"),
            InputTransparent = true,
            VerticalOptions = LayoutOptions.Fill
        };
        Grid.SetColumn(imageSearch, 3);
        gridExtraTools.Children.Add(imageSearch);

        gridFiltruGrupe = new Grid();
        Grid.SetColumn(gridFiltruGrupe, 4);

        buttonGrupe = new Button
        {
            Text = "TOATE",
            CornerRadius = 0,
            TextColor = culoareSaga,
            Margin = new Thickness(2, 0, 0, 0),
            BackgroundColor = Colors.LightGray,
            FontAttributes = FontAttributes.Bold
        };
        buttonGrupe.Clicked += buttonGrupe_Clicked;
        gridFiltruGrupe.Children.Add(buttonGrupe);

        labelGrupeHeader = new Label
        {
            Text = "Grupa",
            InputTransparent = true,
            Margin = new Thickness(2, 0, 0, 0)
        };
        gridFiltruGrupe.Children.Add(labelGrupeHeader);

        gridExtraTools.Children.Add(gridFiltruGrupe);

        gridFiltruGestiuni = new Grid();
        Grid.SetColumn(gridFiltruGestiuni, 5);

        buttonGestiuni = new Button
        {
            Text = "TOATE",
            CornerRadius = 0,
            Margin = new Thickness(2, 0, 0, 0),
            TextColor = culoareSaga,
            BackgroundColor = Colors.LightGray,
            FontAttributes = FontAttributes.Bold
        };
        buttonGestiuni.Clicked += buttonGestiuni_Clicked;
        gridFiltruGestiuni.Children.Add(buttonGestiuni);

        labelGestiuniHeader = new Label
        {
            Text = "Gestiune",
            InputTransparent = true,
            Margin = new Thickness(2, 0, 0, 0)
        };
        gridFiltruGestiuni.Children.Add(labelGestiuniHeader);

        gridExtraTools.Children.Add(gridFiltruGestiuni);

        gridMain.Children.Add(gridExtraTools);

        #endregion

        #region articole

        scrollviewArticole = new ScrollView();
        Grid.SetRow(scrollviewArticole, 2);
        Grid.SetColumn(scrollviewArticole, 1);
        Grid.SetColumnSpan(scrollviewArticole, 3);
        Grid.SetRowSpan(scrollviewArticole, 2);

        stacklayoutArticole = new StackLayout();

        gridArticole = new Grid
        {
            ColumnSpacing = 0,
            RowSpacing = 2
        };
        gridArticole.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        stacklayoutArticole.Children.Add(gridArticole);

        scrollviewArticole.Content = stacklayoutArticole;
        gridMain.Children.Add(scrollviewArticole);

        gridCoverArticole = new Grid
        {
            IsVisible = false
        };
        Grid.SetRow(gridCoverArticole, 2);
        Grid.SetColumn(gridCoverArticole, 1);
        Grid.SetColumnSpan(gridCoverArticole, 3);
        Grid.SetRowSpan(gridCoverArticole, 2);

        boxviewCoverArticole = new BoxView
        {
            BackgroundColor = Colors.White,
            Opacity = 0.4,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        gridCoverArticole.Children.Add(boxviewCoverArticole);

        ActivityIndicator activityindicatorCoverArticole = new ActivityIndicator
        {
            IsRunning = true,
            Color = Colors.CornflowerBlue,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        gridCoverArticole.Children.Add(activityindicatorCoverArticole);

        gridMain.Children.Add(gridCoverArticole);

        #endregion

        #region butoane pagini

        scrollviewButoanePagini = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal
        };
        Grid.SetRow(scrollviewButoanePagini, 4);
        Grid.SetColumn(scrollviewButoanePagini, 1);
        Grid.SetColumnSpan(scrollviewButoanePagini, 3);

        stacklayoutButoanePagini = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Spacing = 0
        };
        scrollviewButoanePagini.Content = stacklayoutButoanePagini;

        gridMain.Children.Add(scrollviewButoanePagini);

        #endregion

        #region transfer pozitii

        gridLowerScreenBar = new Grid
        {
            ColumnSpacing = 0,
            Margin = new Thickness(0, 0, 0, 3),
            IsVisible = false
        };
        Grid.SetRow(gridLowerScreenBar, 4);
        Grid.SetColumn(gridLowerScreenBar, 1);
        Grid.SetColumnSpan(gridLowerScreenBar, 3);
        for (int coloana = 0; coloana < 5; coloana++)
        {
            gridLowerScreenBar.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0.25, GridUnitType.Star)));
        }

        Grid gridTransferAcceptare = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(0.3, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.7, GridUnitType.Star)))
        };
        Grid.SetColumn(gridTransferAcceptare, 3);

        buttonTransferAcceptare = new Button
        {
            CornerRadius = 0,
            BackgroundColor = Colors.LightGray
        };
        Grid.SetColumnSpan(buttonTransferAcceptare, 2);
        buttonTransferAcceptare.Clicked += buttonTransferAcceptare_Clicked;
        gridTransferAcceptare.Children.Add(buttonTransferAcceptare);

        labelTransferAcceptare = new Label
        {
            Text = "Accept",
            TextColor = Colors.Black,
            FontSize = 16,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(10, 0, 0, 0)
        };
        Grid.SetColumn(labelTransferAcceptare, 1);
        gridTransferAcceptare.Children.Add(labelTransferAcceptare);

        imageTransferAcceptare = new Image
        {
            Source = ImageSource.FromFile("check"),
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            Margin = new Thickness(15)
        };
        gridTransferAcceptare.Children.Add(imageTransferAcceptare);

        gridLowerScreenBar.Children.Add(gridTransferAcceptare);

        Grid gridTransferRenunta = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(0.3, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.7, GridUnitType.Star)))
        };
        Grid.SetColumn(gridTransferRenunta, 4);

        buttonTransferRenunta = new Button
        {
            CornerRadius = 0,
            BackgroundColor = Colors.LightGray
        };
        Grid.SetColumnSpan(buttonTransferRenunta, 2);
        buttonTransferRenunta.Clicked += buttonTransferRenunta_Clicked;
        gridTransferRenunta.Children.Add(buttonTransferRenunta);

        labelTransferRenunta = new Label
        {
            Text = "Renunt",
            TextColor = Colors.Black,
            FontSize = 16,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(10, 0, 0, 0)
        };
        Grid.SetColumn(labelTransferRenunta, 1);
        gridTransferRenunta.Children.Add(labelTransferRenunta);

        imageTransferRenunta = new Image
        {
            Source = ImageSource.FromFile("rotate_left"),
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            Margin = new Thickness(15)
        };
        gridTransferRenunta.Children.Add(imageTransferRenunta);

        gridLowerScreenBar.Children.Add(gridTransferRenunta);

        gridMain.Children.Add(gridLowerScreenBar);

        #endregion

        absolutelayoutMain.Children.Add(gridMain);

        boxviewFadeBackground = new BoxView
        {
            Color = Colors.Black,
            Opacity = 0.65,
            IsVisible = false
        };
        AbsoluteLayout.SetLayoutBounds(boxviewFadeBackground, new Rect(0.5, 0.5, 1, 1));
        AbsoluteLayout.SetLayoutFlags(boxviewFadeBackground, AbsoluteLayoutFlags.All);
        absolutelayoutMain.Children.Add(boxviewFadeBackground);

        Content = absolutelayoutMain;
    }

    #endregion
}
