/*
 * Builds the whole Rapoarte page in code as an AbsoluteLayout. A full-size tablet grid holds the
 * date pickers, the two mode buttons and two report tables, and also hosts a hidden, disabled
 * phone grid with the same controls and shorter column lists. A dimming box and two detail popups,
 * all hidden at first, are stacked above that grid. Tablet and phone mode buttons share the same
 * click handlers, and both popup close buttons share one handler.
 */
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace RentaRia.Pages;

public partial class Page_Rapoarte : ContentPage
{
    #region Declarari
    #region UI

    #region Tabel SituatieComenzi
    #region Macheta Situatie Comenzi
    /// <summary>
    /// Tablet grid: five star rows in ratio 0.09/0.09/0.03/0.71/0.09 and four equal columns.
    /// </summary>
    Grid gridMain;
    Grid gridCoverTabel;
    Label labelDataInitiala;
    DatePicker datepickerDataInitiala;
    Label labelDataFinala;
    DatePicker datepickerDataFinala;
    Button buttonSituatieComenzi;
    Button buttonIncasari;

    #endregion
    #region Situatie Comenzi Header
    /// <summary>
    /// This table and the incasari table are both placed at row 2, column 0 with column span 4 and
    /// row span 2, so they cover the same cells.
    /// </summary>
    Grid gridTabelSituatieComenzi;
    RowDefinition rowdefTabelSituatieComenzi01;
    ScrollView scrollviewHeaderSC;
    Grid gridHeaderSituatiiComenzi;
    ColumnDefinition coldefTableSCHeader01, coldefTableSCHeader02, coldefTableSCHeader03, coldefTableSCHeader04, coldefTableSCHeader05, coldefTableSCHeader06, coldefTableSCHeader07, coldefTableSCHeader08, coldefTableSCHeader09, coldefTableSCHeader10;
    Label labelSCHeader01, labelSCHeader02, labelSCHeader03, labelSCHeader04, labelSCHeader05, labelSCHeader06, labelSCHeader07, labelSCHeader08, labelSCHeader09, labelSCHeader10;
    #endregion

    //----------

    
    #region Situatie Comenzi Date
    ScrollView scrollviewSituatiiComenzi_Tableta;
    StackLayout stacklayoutSituatieComenzi_Tableta;
    #endregion
    #endregion
    
    #region Tabel Incasari
    #region Incasari Header
    Grid gridTabelIncasari;
    RowDefinition rowdefTabelIncasari01;
    ScrollView scrollviewHeaderI;
    Grid gridHeaderIncasari;
    ColumnDefinition coldefTableIHeader01, coldefTableIHeader02, coldefTableIHeader03, coldefTableIHeader04, coldefTableIHeader05, coldefTableIHeader06, coldefTableIHeader07;
    Label labelIHeader01, labelIHeader02, labelIHeader03, labelIHeader04, labelIHeader05, labelIHeader06, labelIHeader07;
    #endregion
    #region Incasari Date
    ScrollView scrollviewIncasari_Tableta;
    StackLayout stacklayoutIncasari_Tableta;
    #endregion
    #endregion

    //---------

    #region Macheta Phone 
    Grid gridTotal;
    /// <summary>
    /// Built with IsVisible and IsEnabled false, spanning 6 rows and 4 columns of gridMain.
    /// </summary>
    Grid gridPhoneLayout;
    Grid gridCoverTabel_Phone;
    DatePicker datepickerDataInitiala_Phone;
    DatePicker datepickerDataFinala_Phone;
    Button buttonSituatieComenzi_Phone;
    Button buttonIncasari_Phone;
    #endregion
    #region Macheta Phone Situatie Comenzi
    Grid gridSituatieComenziColumns;
    //3 coloane : labelData, labelMasa si labelOspatar
    Label labelData;
    Label labelMasa;
    Label labelOspatar;
    Grid gridSituatieComenzi;
    ScrollView scrollviewSituatieComenzi;
    StackLayout stacklayoutSituatieComenzi;
    #endregion
    #region Macheta Phone Incasari
    Grid gridIncasariColumns;
    //3 Coloane : labelDataIncasare, labelMasaIncasare, labelTotal
    Label labelDataIncasare;
    Label labelMasaIncasare;
    Label labelTotal;
    Grid gridIncasari;
    ScrollView scrollviewIncasari;
    StackLayout stacklayoutIncasari;
    #endregion
    #endregion
    #region PopUp
    /// <summary>
    /// Added to the AbsoluteLayout after gridMain, then each popup after it, so later children draw
    /// on top: dimming box over the grid, popups over the box.
    /// </summary>
    BoxView boxviewFadeBackground;
    #region Popup SituatieComenzi
    /// <summary>
    /// Its grid has 14 rows: row 0 title and number, row 1 a spacer label, rows 2 to 11
    /// caption/value pairs, row 12 empty, row 13 the close button.
    /// </summary>
    ContentView popupComandaSituatieComenzi;
    StackLayout stacklayoutSCPopup;
    Label labelSCNRComanda, labelSCNRComandaINFO, labelSCData, labelSCDataINFO, labelSCMasa, labelSCMasaINFO, labelSCOspatar, labelSCOspatarINFO, labelSCGestiune, labelSCGestiuneINFO, labelSCArticol, labelSCArticolINFO, labelSCCantitate, labelSCCantitateINFO;
    Label labelSCPret, labelSCPretINFO, labelSCValoare, labelSCValoareINFO, labelSCTVA, labelSCTVAINFO, labelSCTotal, labelSCTotalINFO;
    Button buttonInchideInformatiiComanda;
    #endregion
    #region Popup Incasari
    /// <summary>
    /// Same pattern in 10 rows: pairs in rows 2 to 7, row 8 empty, close button in row 9.
    /// </summary>
    ContentView popupComandaIncasari;
    StackLayout stacklayoutIPopup;
    Label labelINRComanda, labelINRComandaInfo, labelIMasa, labelIMasaInfo, labelIDatadoc, labelIDataDocInfo, labelIOspatar, labelIOspatarINFO, labelIDataIncasare, labelIDataIncasareInfo, labelIValoare, labelIValoareInfo, labelIClient, labelIClientInfo;
    Button buttonInchideInformatiiComandaIncasari;
    #endregion
    #endregion

    #endregion
    #region Variabile
    #endregion

    /// <summary>
    /// The local Place helper sets row and column, and touches a span only when it differs from 1.
    /// </summary>
    private void InitializeComponent()
    {
        static T Place<T>(T view, int row, int column, int columnSpan = 1, int rowSpan = 1) where T : BindableObject
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            if (columnSpan != 1)
                Grid.SetColumnSpan(view, columnSpan);
            if (rowSpan != 1)
                Grid.SetRowSpan(view, rowSpan);
            return view;
        }

        static ActivityIndicator CreateIndicator() => new ActivityIndicator
        {
            IsRunning = true,
            Color = Colors.CornflowerBlue,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };

        static Button CreateModeButton(string text, Thickness margin) => new Button
        {
            BackgroundColor = Colors.LightGray,
            Text = text,
            TextColor = Colors.Black,
            FontSize = 15,
            FontAttributes = FontAttributes.Bold,
            CornerRadius = 0,
            Margin = margin
        };

        static Label CreateHeaderLabel(string text, int column, bool centered = false)
        {
            var label = new Label { Text = text, FontAttributes = FontAttributes.Bold };
            if (centered)
                label.HorizontalTextAlignment = TextAlignment.Center;
            Grid.SetColumn(label, column);
            return label;
        }

        static Label CreateColumnLabel(string text, int column, Thickness margin)
        {
            var label = new Label { Text = text, Margin = margin, FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(label, column);
            return label;
        }

        static Grid CreateColumnsGrid() => new Grid
        {
            Margin = new Thickness(3, 0, 0, 0),
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) }
            }
        };

        static Label CreatePopupCaption(string text, int row) => Place(new Label
        {
            Text = text,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
        }, row, 0);

        static Label CreatePopupValue(int row) => Place(new Label
        {
            Text = "24",
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            HorizontalOptions = LayoutOptions.Center
        }, row, 1);

        static Grid CreatePopupGrid(int rows)
        {
            var grid = new Grid
            {
                RowSpacing = 5,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) }
                }
            };
            for (int row = 0; row < rows; row++)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            return grid;
        }

        static Label CreatePopupTitle() => Place(new Label
        {
            Text = "Nr. Comanda:",
            FontSize = 20,
            FontAttributes = FontAttributes.Bold
        }, 0, 0);

        static Label CreatePopupNumber() => Place(new Label
        {
            Text = "15239",
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center
        }, 0, 1);

        static Button CreateCloseButton(int row) => Place(new Button
        {
            BackgroundColor = Colors.LightGray,
            CornerRadius = 3,
            Text = "INCHIDE",
            Margin = new Thickness(50, 0, 50, 0),
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Red,
            FontSize = 13
        }, row, 0, 2);

        static StackLayout CreatePopupStack() => new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(25),
            WidthRequest = 375,
            Spacing = 5
        };

        static ContentView CreatePopup(View content)
        {
            var popup = new ContentView
            {
                IsVisible = false,
                Padding = new Thickness(5),
                Content = content
            };
            AbsoluteLayout.SetLayoutBounds(popup, new Rect(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popup, AbsoluteLayoutFlags.All);
            return popup;
        }

        Title = "Rapoarte";

        #region Macheta Tableta
        gridMain = new Grid
        {
            ColumnSpacing = 5,
            RowSpacing = 5,
            RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(0.09, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0.09, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0.03, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0.71, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0.09, GridUnitType.Star) }
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star }
            }
        };
        AbsoluteLayout.SetLayoutBounds(gridMain, new Rect(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(gridMain, AbsoluteLayoutFlags.All);

        gridCoverTabel = Place(new Grid { IsVisible = false }, 3, 0, 4);
        gridCoverTabel.Children.Add(CreateIndicator());
        gridMain.Children.Add(gridCoverTabel);

        var gridDataInitiala = Place(new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star }
            }
        }, 0, 0);
        labelDataInitiala = Place(new Label
        {
            Text = "Data inceput : ",
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.Center,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
        }, 0, 0);
        gridDataInitiala.Children.Add(labelDataInitiala);
        datepickerDataInitiala = Place(new DatePicker
        {
            BackgroundColor = Colors.DarkGray,
            Format = "dd.MM.yyyy",
            Margin = new Thickness(0, 3, 3, 0),
            FontSize = 20,
            CharacterSpacing = 2
        }, 0, 1);
        gridDataInitiala.Children.Add(datepickerDataInitiala);
        gridMain.Children.Add(gridDataInitiala);

        var gridDataFinala = Place(new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star }
            }
        }, 0, 1);
        labelDataFinala = Place(new Label
        {
            Text = "Data sfarsit : ",
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            HorizontalOptions = LayoutOptions.Center
        }, 1, 0);
        gridDataFinala.Children.Add(labelDataFinala);
        datepickerDataFinala = Place(new DatePicker
        {
            BackgroundColor = Colors.DarkGray,
            Format = "dd.MM.yyyy",
            Margin = new Thickness(0, 3, 3, 0),
            FontSize = 20,
            CharacterSpacing = 2
        }, 1, 1);
        gridDataFinala.Children.Add(datepickerDataFinala);
        gridMain.Children.Add(gridDataFinala);

        buttonSituatieComenzi = Place(CreateModeButton("SITUATIE COMENZI", new Thickness(3, 0, 0, 0)), 1, 0);
        buttonSituatieComenzi.Clicked += ButtonModSituatieComenzi_CLicked;
        gridMain.Children.Add(buttonSituatieComenzi);

        buttonIncasari = Place(CreateModeButton("INCASARI", new Thickness(0, 0, 3, 0)), 1, 1);
        buttonIncasari.Clicked += ButtonModIncasari_Clicked;
        gridMain.Children.Add(buttonIncasari);
        #endregion

        #region Tabel SituatieComenzi
        rowdefTabelSituatieComenzi01 = new RowDefinition();
        gridTabelSituatieComenzi = Place(new Grid
        {
            Margin = new Thickness(3, 0, 0, 0),
            RowDefinitions =
            {
                rowdefTabelSituatieComenzi01,
                new RowDefinition { Height = GridLength.Star }
            }
        }, 2, 0, 4, 2);

        coldefTableSCHeader01 = new ColumnDefinition();
        coldefTableSCHeader02 = new ColumnDefinition();
        coldefTableSCHeader03 = new ColumnDefinition();
        coldefTableSCHeader04 = new ColumnDefinition();
        coldefTableSCHeader05 = new ColumnDefinition { Width = GridLength.Star };
        coldefTableSCHeader06 = new ColumnDefinition();
        coldefTableSCHeader07 = new ColumnDefinition();
        coldefTableSCHeader08 = new ColumnDefinition();
        coldefTableSCHeader09 = new ColumnDefinition();
        coldefTableSCHeader10 = new ColumnDefinition();
        gridHeaderSituatiiComenzi = new Grid
        {
            ColumnDefinitions =
            {
                coldefTableSCHeader01, coldefTableSCHeader02, coldefTableSCHeader03, coldefTableSCHeader04, coldefTableSCHeader05,
                coldefTableSCHeader06, coldefTableSCHeader07, coldefTableSCHeader08, coldefTableSCHeader09, coldefTableSCHeader10
            }
        };
        Grid.SetRow(gridHeaderSituatiiComenzi, 0);

        labelSCHeader01 = CreateHeaderLabel("Data", 0);
        labelSCHeader02 = CreateHeaderLabel("Masa", 1);
        labelSCHeader03 = CreateHeaderLabel("Ospatar", 2);
        labelSCHeader04 = CreateHeaderLabel("Gestiune", 3);
        labelSCHeader05 = CreateHeaderLabel("Articol", 4);
        labelSCHeader06 = CreateHeaderLabel("Cantitate", 5, true);
        labelSCHeader07 = CreateHeaderLabel("Pret", 6, true);
        labelSCHeader08 = CreateHeaderLabel("Valoare", 7, true);
        labelSCHeader09 = CreateHeaderLabel("TVA", 8, true);
        labelSCHeader10 = CreateHeaderLabel("Total", 9, true);
        gridHeaderSituatiiComenzi.Children.Add(labelSCHeader01);
        gridHeaderSituatiiComenzi.Children.Add(labelSCHeader02);
        gridHeaderSituatiiComenzi.Children.Add(labelSCHeader03);
        gridHeaderSituatiiComenzi.Children.Add(labelSCHeader04);
        gridHeaderSituatiiComenzi.Children.Add(labelSCHeader05);
        gridHeaderSituatiiComenzi.Children.Add(labelSCHeader06);
        gridHeaderSituatiiComenzi.Children.Add(labelSCHeader07);
        gridHeaderSituatiiComenzi.Children.Add(labelSCHeader08);
        gridHeaderSituatiiComenzi.Children.Add(labelSCHeader09);
        gridHeaderSituatiiComenzi.Children.Add(labelSCHeader10);

        scrollviewHeaderSC = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            Content = gridHeaderSituatiiComenzi
        };
        gridTabelSituatieComenzi.Children.Add(scrollviewHeaderSC);

        stacklayoutSituatieComenzi_Tableta = new StackLayout { Spacing = 0 };
        scrollviewSituatiiComenzi_Tableta = Place(new ScrollView
        {
            Margin = new Thickness(0, 10, 0, 0),
            Content = stacklayoutSituatieComenzi_Tableta
        }, 1, 0);
        gridTabelSituatieComenzi.Children.Add(scrollviewSituatiiComenzi_Tableta);
        gridMain.Children.Add(gridTabelSituatieComenzi);
        #endregion

        #region Tabel Incasari
        rowdefTabelIncasari01 = new RowDefinition();
        gridTabelIncasari = Place(new Grid
        {
            Margin = new Thickness(3, 0, 0, 0),
            RowDefinitions =
            {
                rowdefTabelIncasari01,
                new RowDefinition { Height = GridLength.Star }
            }
        }, 2, 0, 4, 2);

        coldefTableIHeader01 = new ColumnDefinition();
        coldefTableIHeader02 = new ColumnDefinition();
        coldefTableIHeader03 = new ColumnDefinition();
        coldefTableIHeader04 = new ColumnDefinition();
        coldefTableIHeader05 = new ColumnDefinition();
        coldefTableIHeader06 = new ColumnDefinition();
        coldefTableIHeader07 = new ColumnDefinition { Width = GridLength.Star };
        gridHeaderIncasari = new Grid
        {
            ColumnDefinitions =
            {
                coldefTableIHeader01, coldefTableIHeader02, coldefTableIHeader03, coldefTableIHeader04,
                coldefTableIHeader05, coldefTableIHeader06, coldefTableIHeader07
            }
        };
        Grid.SetRow(gridHeaderIncasari, 0);

        labelIHeader01 = CreateHeaderLabel("Comanda", 0);
        labelIHeader02 = CreateHeaderLabel("Masa", 1);
        labelIHeader03 = CreateHeaderLabel("Data doc.", 2);
        labelIHeader04 = CreateHeaderLabel("Ospatar", 3);
        labelIHeader05 = CreateHeaderLabel("Data incasare", 4);
        labelIHeader06 = CreateHeaderLabel("Valoare", 5, true);
        labelIHeader07 = CreateHeaderLabel("Client", 6);
        gridHeaderIncasari.Children.Add(labelIHeader01);
        gridHeaderIncasari.Children.Add(labelIHeader02);
        gridHeaderIncasari.Children.Add(labelIHeader03);
        gridHeaderIncasari.Children.Add(labelIHeader04);
        gridHeaderIncasari.Children.Add(labelIHeader05);
        gridHeaderIncasari.Children.Add(labelIHeader06);
        gridHeaderIncasari.Children.Add(labelIHeader07);

        scrollviewHeaderI = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            Content = gridHeaderIncasari
        };
        gridTabelIncasari.Children.Add(scrollviewHeaderI);

        stacklayoutIncasari_Tableta = new StackLayout { Spacing = 0 };
        scrollviewIncasari_Tableta = Place(new ScrollView
        {
            Margin = new Thickness(0, 10, 0, 0),
            Content = stacklayoutIncasari_Tableta
        }, 1, 0);
        gridTabelIncasari.Children.Add(scrollviewIncasari_Tableta);
        gridMain.Children.Add(gridTabelIncasari);
        #endregion

        gridTotal = Place(new Grid
        {
            Margin = new Thickness(5, 0, 0, 2),
            BackgroundColor = Colors.LightGray
        }, 4, 0, 4);
        gridMain.Children.Add(gridTotal);

        #region Macheta Phone
        gridPhoneLayout = new Grid
        {
            ColumnSpacing = 0,
            RowSpacing = 0,
            IsVisible = false,
            IsEnabled = false,
            RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(0.09, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0.09, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0.03, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) }
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star }
            }
        };
        Grid.SetRowSpan(gridPhoneLayout, 6);
        Grid.SetColumnSpan(gridPhoneLayout, 4);

        gridCoverTabel_Phone = Place(new Grid { IsVisible = false }, 3, 0, 2);
        gridCoverTabel_Phone.Children.Add(CreateIndicator());
        gridPhoneLayout.Children.Add(gridCoverTabel_Phone);

        datepickerDataInitiala_Phone = Place(new DatePicker
        {
            BackgroundColor = Colors.DarkGray,
            Format = "dd.MM.yyyy",
            Margin = new Thickness(3, 3, 3, 0)
        }, 0, 0);
        gridPhoneLayout.Children.Add(datepickerDataInitiala_Phone);

        datepickerDataFinala_Phone = Place(new DatePicker
        {
            BackgroundColor = Colors.DarkGray,
            Format = "dd.MM.yyyy",
            Margin = new Thickness(3, 3, 3, 0)
        }, 0, 1);
        gridPhoneLayout.Children.Add(datepickerDataFinala_Phone);

        buttonSituatieComenzi_Phone = Place(CreateModeButton("SITUATIE COMENZI", new Thickness(3, 3, 3, 0)), 1, 0);
        buttonSituatieComenzi_Phone.Clicked += ButtonModSituatieComenzi_CLicked;
        gridPhoneLayout.Children.Add(buttonSituatieComenzi_Phone);

        buttonIncasari_Phone = Place(CreateModeButton("INCASARI", new Thickness(3, 3, 3, 0)), 1, 1);
        buttonIncasari_Phone.Clicked += ButtonModIncasari_Clicked;
        gridPhoneLayout.Children.Add(buttonIncasari_Phone);

        gridSituatieComenziColumns = Place(CreateColumnsGrid(), 2, 0, 2);
        labelData = CreateColumnLabel("Data", 0, new Thickness(10, 3, 0, 0));
        labelMasa = CreateColumnLabel("Masa", 1, new Thickness(0, 3, 0, 0));
        labelOspatar = CreateColumnLabel("Ospatar", 2, new Thickness(0, 3, 0, 0));
        gridSituatieComenziColumns.Children.Add(labelData);
        gridSituatieComenziColumns.Children.Add(labelMasa);
        gridSituatieComenziColumns.Children.Add(labelOspatar);
        gridPhoneLayout.Children.Add(gridSituatieComenziColumns);

        gridSituatieComenzi = Place(new Grid
        {
            ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
        }, 3, 0, 2);
        stacklayoutSituatieComenzi = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
        scrollviewSituatieComenzi = new ScrollView { Content = stacklayoutSituatieComenzi };
        Grid.SetColumn(scrollviewSituatieComenzi, 0);
        gridSituatieComenzi.Children.Add(scrollviewSituatieComenzi);
        gridPhoneLayout.Children.Add(gridSituatieComenzi);

        gridIncasariColumns = Place(CreateColumnsGrid(), 2, 0, 2);
        gridIncasariColumns.IsVisible = false;
        labelDataIncasare = CreateColumnLabel("Data", 0, new Thickness(10, 3, 0, 0));
        labelMasaIncasare = CreateColumnLabel("Masa", 1, new Thickness(0, 3, 0, 0));
        labelTotal = CreateColumnLabel("Total", 2, new Thickness(0, 3, 0, 0));
        gridIncasariColumns.Children.Add(labelDataIncasare);
        gridIncasariColumns.Children.Add(labelMasaIncasare);
        gridIncasariColumns.Children.Add(labelTotal);
        gridPhoneLayout.Children.Add(gridIncasariColumns);

        gridIncasari = Place(new Grid { IsVisible = false }, 3, 0, 2);
        stacklayoutIncasari = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
        scrollviewIncasari = new ScrollView { Content = stacklayoutIncasari };
        gridIncasari.Children.Add(scrollviewIncasari);
        gridPhoneLayout.Children.Add(gridIncasari);

        gridMain.Children.Add(gridPhoneLayout);
        #endregion

        var absoluteLayout = new AbsoluteLayout();
        absoluteLayout.Children.Add(gridMain);

        #region PopUp
        boxviewFadeBackground = new BoxView
        {
            Color = Colors.Black,
            Opacity = 0.65,
            IsVisible = false
        };
        AbsoluteLayout.SetLayoutBounds(boxviewFadeBackground, new Rect(0.5, 0.5, 1, 1));
        AbsoluteLayout.SetLayoutFlags(boxviewFadeBackground, AbsoluteLayoutFlags.All);
        absoluteLayout.Children.Add(boxviewFadeBackground);

        #region Popup SituatieComenzi
        var gridSCPopup = CreatePopupGrid(14);
        labelSCNRComanda = CreatePopupTitle();
        labelSCNRComandaINFO = CreatePopupNumber();
        gridSCPopup.Children.Add(labelSCNRComanda);
        gridSCPopup.Children.Add(labelSCNRComandaINFO);
        gridSCPopup.Children.Add(Place(new Label { Text = "           " }, 1, 0));

        labelSCData = CreatePopupCaption("Data:", 2);
        labelSCDataINFO = CreatePopupValue(2);
        labelSCMasa = CreatePopupCaption("Masa:", 3);
        labelSCMasaINFO = CreatePopupValue(3);
        labelSCOspatar = CreatePopupCaption("Ospatar:", 4);
        labelSCOspatarINFO = CreatePopupValue(4);
        labelSCGestiune = CreatePopupCaption("Gestiune:", 5);
        labelSCGestiuneINFO = CreatePopupValue(5);
        labelSCArticol = CreatePopupCaption("Articol:", 6);
        labelSCArticolINFO = CreatePopupValue(6);
        labelSCCantitate = CreatePopupCaption("Cantitate:", 7);
        labelSCCantitateINFO = CreatePopupValue(7);
        labelSCPret = CreatePopupCaption("Pret:", 8);
        labelSCPretINFO = CreatePopupValue(8);
        labelSCValoare = CreatePopupCaption("Valoare:", 9);
        labelSCValoareINFO = CreatePopupValue(9);
        labelSCTVA = CreatePopupCaption("TVA:", 10);
        labelSCTVAINFO = CreatePopupValue(10);
        labelSCTotal = CreatePopupCaption("Total:", 11);
        labelSCTotalINFO = CreatePopupValue(11);
        gridSCPopup.Children.Add(labelSCData);
        gridSCPopup.Children.Add(labelSCDataINFO);
        gridSCPopup.Children.Add(labelSCMasa);
        gridSCPopup.Children.Add(labelSCMasaINFO);
        gridSCPopup.Children.Add(labelSCOspatar);
        gridSCPopup.Children.Add(labelSCOspatarINFO);
        gridSCPopup.Children.Add(labelSCGestiune);
        gridSCPopup.Children.Add(labelSCGestiuneINFO);
        gridSCPopup.Children.Add(labelSCArticol);
        gridSCPopup.Children.Add(labelSCArticolINFO);
        gridSCPopup.Children.Add(labelSCCantitate);
        gridSCPopup.Children.Add(labelSCCantitateINFO);
        gridSCPopup.Children.Add(labelSCPret);
        gridSCPopup.Children.Add(labelSCPretINFO);
        gridSCPopup.Children.Add(labelSCValoare);
        gridSCPopup.Children.Add(labelSCValoareINFO);
        gridSCPopup.Children.Add(labelSCTVA);
        gridSCPopup.Children.Add(labelSCTVAINFO);
        gridSCPopup.Children.Add(labelSCTotal);
        gridSCPopup.Children.Add(labelSCTotalINFO);

        buttonInchideInformatiiComanda = CreateCloseButton(13);
        buttonInchideInformatiiComanda.Clicked += buttonInchideInformatiiComanda_Clicked;
        gridSCPopup.Children.Add(buttonInchideInformatiiComanda);

        stacklayoutSCPopup = CreatePopupStack();
        stacklayoutSCPopup.Children.Add(gridSCPopup);
        popupComandaSituatieComenzi = CreatePopup(stacklayoutSCPopup);
        absoluteLayout.Children.Add(popupComandaSituatieComenzi);
        #endregion

        #region Popup Incasari
        var gridIPopup = CreatePopupGrid(10);
        labelINRComanda = CreatePopupTitle();
        labelINRComandaInfo = CreatePopupNumber();
        gridIPopup.Children.Add(labelINRComanda);
        gridIPopup.Children.Add(labelINRComandaInfo);
        gridIPopup.Children.Add(Place(new Label { Text = "           " }, 1, 0));

        labelIMasa = CreatePopupCaption("Masa:", 2);
        labelIMasaInfo = CreatePopupValue(2);
        labelIDatadoc = CreatePopupCaption("Data Doc.:", 3);
        labelIDataDocInfo = CreatePopupValue(3);
        labelIOspatar = CreatePopupCaption("Ospatar:", 4);
        labelIOspatarINFO = CreatePopupValue(4);
        labelIDataIncasare = CreatePopupCaption("Data incasare:", 5);
        labelIDataIncasareInfo = CreatePopupValue(5);
        labelIValoare = CreatePopupCaption("Valoare:", 6);
        labelIValoareInfo = CreatePopupValue(6);
        labelIClient = CreatePopupCaption("Client:", 7);
        labelIClientInfo = CreatePopupValue(7);
        gridIPopup.Children.Add(labelIMasa);
        gridIPopup.Children.Add(labelIMasaInfo);
        gridIPopup.Children.Add(labelIDatadoc);
        gridIPopup.Children.Add(labelIDataDocInfo);
        gridIPopup.Children.Add(labelIOspatar);
        gridIPopup.Children.Add(labelIOspatarINFO);
        gridIPopup.Children.Add(labelIDataIncasare);
        gridIPopup.Children.Add(labelIDataIncasareInfo);
        gridIPopup.Children.Add(labelIValoare);
        gridIPopup.Children.Add(labelIValoareInfo);
        gridIPopup.Children.Add(labelIClient);
        gridIPopup.Children.Add(labelIClientInfo);

        buttonInchideInformatiiComandaIncasari = CreateCloseButton(9);
        buttonInchideInformatiiComandaIncasari.Clicked += buttonInchideInformatiiComanda_Clicked;
        gridIPopup.Children.Add(buttonInchideInformatiiComandaIncasari);

        stacklayoutIPopup = CreatePopupStack();
        stacklayoutIPopup.Children.Add(gridIPopup);
        popupComandaIncasari = CreatePopup(stacklayoutIPopup);
        absoluteLayout.Children.Add(popupComandaIncasari);
        #endregion
        #endregion

        Content = absoluteLayout;
    }
}
