/*
 * Shows the restaurant's tables for the selected serving space and takes the user from a table to
 * its order page. The constructor builds the toolbar and the serving-space selector, which is a
 * row of buttons on tablets and one button that opens a popup on phones, and writes the chosen
 * space into Global. OnAppearing and every space or view-mode change call AfiseazaMese.
 * AfiseazaMese empties the cached table rows so DtMese loads them again, then builds one tile per
 * row into either a grid or, in the positioned view, an absolute layout. Tile clicks, the options
 * popup, the update panels and the connectivity handler all share the fade overlay and the popup
 * fields.
 */
using System.Data;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics.Converters;

namespace RentaRia.Pages;
public partial class Page_Mese : ContentPage
{
    bool reloadPage = true;

    string reloadIdComanda;

    /// <summary>
    /// The serving-space button that is currently highlighted. buttonSpatiiServire_Clicked changes
    /// the selection only when this is non-null, and it restores this button's gray look before
    /// moving the highlight.
    /// </summary>
    Button selectedSpatiuServire;

    /// <summary>
    /// Phone-only button that shows the current space name and opens the selection popup when
    /// tapped. When there are no spaces it is created but never added to the layout.
    /// </summary>
    Button buttonSelectorSpatiiServire;

    /// <summary>
    /// Backing store for DtMese. AfiseazaMese empties it before each render, so the next read of
    /// the getter fetches fresh rows.
    /// </summary>
    DataTable _dataMese;

    DataTable _dataSpatiiServire;

    /// <summary>
    /// Backing store for DtMeseOspatari, loaded lazily in the same way as _dataMese.
    /// </summary>
    DataTable _dataMeseOspatari;

    /// <summary>
    /// The options popup currently shown; a new one is built on every click of the options item.
    /// The handlers that act on it close it and set this field to null, so they must run while the
    /// popup is still open.
    /// </summary>
    PopupOptiuniMese _popupOptiuniMese;

    /// <summary>
    /// Phone space-selection popup. It is created by buttonSelectorSpatiiServire_Clicked and closed
    /// and cleared by buttonSpatiiServire_Clicked.
    /// </summary>
    CustomPopupSpatiiServirePhone _customPopupSpatiiServirePhone;

    ToolbarItem toolbaritemOptiuni;

    ToolbarItem toolbaritemUserName;

    ToolbarItem toolbaritemSeparator;


    /// <summary>
    /// Builds the toolbar, picks the initial serving space and sizes the layout for phone or
    /// tablet. The order of steps matters. The first space is written into Global before the
    /// device-specific branches, which may then replace it. On phones NumarMesePerRand is forced to
    /// 1 before the column definitions are added.
    /// </summary>
    public Page_Mese()
    {
        InitializeComponent();

        NavigationPage.SetHasNavigationBar(this, true);
        NavigationPage.SetHasBackButton(this, false);

        // The toolbar is cleared first, so it ends up holding the user name, the separator and the
        // options icon in that order.
        ToolbarItems.Clear();

        toolbaritemOptiuni = new ToolbarItem() { IconImageSource = "options_second.png" };
        toolbaritemOptiuni.Clicked += (s, e) =>
        {
            // The toolbar item forwards to the same handler a button would use, so the options
            // popup opens from here.
            buttonOptiuniMese_Clicked(s, e);
        };

        toolbaritemSeparator = new ToolbarItem() { Text = " | " };
        // User.Nume must already be set when the page is created, because it is uppercased here.
        toolbaritemUserName = new ToolbarItem() { Text = User.Nume.ToUpper() };
        ToolbarItems.Add(toolbaritemUserName);
        ToolbarItems.Add(toolbaritemSeparator);
        ToolbarItems.Add(toolbaritemOptiuni);

        // Shows the running version on the tablet update panel; the phone panel gets its own label
        // further down.
        labelUVersiuneaCurenta.Text = "Versiunea curenta: " + Global.CurrentVersion;

        // The first space row becomes the default selection. The tablet branch below may replace
        // it with the remembered DefaultSpatiuServire.
        if (DatabaseCache.DtSpatiiServire.Rows.Count > 0)
        {
            Global.SpatiuServireSelectat = Convert.ToInt32(DatabaseCache.DtSpatiiServire.Rows[0]["cod"]);
            Global.SpatiuServireSelectatNume = DatabaseCache.DtSpatiiServire.Rows[0]["nume"].ToString();
        }

        if (!Global.IsPhone)
        {
            // Tablets get a fixed-height row for the space buttons, scaled by the height
            // multiplier (with a multiplier of 1.2 that is 75 × 1.2 = 90 units), and the
            // phone-only orders image is hidden.
            rowSpatiiServire.Height = (float)(75 * Global.UIMultiplierHeight);
            imageComenziStack.IsVisible = false;
        }
        else
        {
            rowSpatiiServire.Height = (float)(130 * Global.UIMultiplierHeight);
            // Phones show one tile per row, and the view-mode toggle button and its image are
            // taken off the main grid.
            Global.NumarMesePerRand = 1;
            gridMain.Children.Remove(buttonChangeViewMode);
            gridMain.Children.Remove(imageChangeViewMode);
        }

        if (Global.NumarMesePerRand > 1)
        {
            // Adds NumarMesePerRand - 1 equal star columns to gridMese; with 4 tiles per row, 3
            // columns are added here.
            for (int i = 0; i < Global.NumarMesePerRand - 1; i++)
            {
                gridMese.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }
        }

        if (Global.IsPhone)
        {
            // Phones get one selector button labelled with the first space's name instead of a row
            // of buttons.
            if (DatabaseCache.DtSpatiiServire.Rows.Count > 0)
            {
                buttonSelectorSpatiiServire = new Button()
                {
                    Text = DatabaseCache.DtSpatiiServire.Rows[0]["nume"].ToString(),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Colors.LightGray,
                    FontAttributes = FontAttributes.Bold,
                    CornerRadius = 0,
                    TextColor = Colors.Black,
                    Margin = new Thickness(1, 1),
                };
                // The font scales with screen width: 35 × UIMultiplierWidth.
                buttonSelectorSpatiiServire.FontSize = (float)(35 * Global.UIMultiplierWidth);

                buttonSelectorSpatiiServire.Clicked += (s, e) =>
                {
                    buttonSelectorSpatiiServire_Clicked(s, e);
                };

                stacklayoutSpatiuServire.Add(buttonSelectorSpatiiServire);

                // With a single space there is nothing to choose, so the selector row shrinks to
                // 0.1 absolute units. With more spaces the row takes 0.13 star of the page grid.
                if (DatabaseCache.DtSpatiiServire.Rows.Count == 1)
                {
                    rowSpatiiServire.Height = new GridLength(0.1);
                }
                else
                {
                    rowSpatiiServire.Height = new GridLength(0.13, GridUnitType.Star);
                }
            }
            else
            {
                // With no spaces the selector is created disabled but is not added to any layout.
                // The selected space is reset to code 0 with an empty name, and the title gets no
                // space suffix.
                buttonSelectorSpatiiServire = new Button()
                {
                    Text = "Spatii Servire",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Colors.LightGray,
                    FontAttributes = FontAttributes.Bold,
                    IsEnabled = false,
                };

                Global.SpatiuServireSelectat = 0;
                Global.SpatiuServireSelectatNume = "";
                Title = "Restaurant";
                stacklayoutSpatiuServire.IsVisible = false;
            }
        }
        else
        {
            // On tablets there is one button per space row, holding the space code in ClassId and
            // the whole row in DataRowProperty.
            foreach (DataRow rSpatiuServire in RentaRia.Classes.DatabaseCache.DtSpatiiServire.Rows)
            {
                Button button = new Button()
                {
                    Text = rSpatiuServire["nume"].ToString(),
                    TextColor = Colors.Black,
                    BackgroundColor = Colors.LightGray,
                    ClassId = rSpatiuServire["cod"].ToString().Trim(),
                    CornerRadius = 0,
                    Margin = new Thickness((float)(2 * Global.UIMultiplierWidth), (float)(4 * Global.UIMultiplierHeight)),
                    WidthRequest = (float)(140 * Global.UIMultiplierWidth),

                    Padding = new Thickness((float)(1 * Global.UIMultiplierWidth), (float)(1 * Global.UIMultiplierHeight))
                };
                // Multiplies the platform default font size instead of setting an absolute size.
                button.FontSize *= Global.UIMultiplierHeight * Global.SizeMultiplier;

                button.Clicked += (s, e) =>
                {
                    buttonSpatiiServire_Clicked(s, e);
                };

                // The fallback selection pass below reads the row back from this property.
                button.SetValue(AttachedProperties.DataRowProperty, rSpatiuServire);

                // A button is selected when no default is remembered or when its trimmed name
                // matches the default. The first match writes its name back into the default, so
                // later rows match only that same name. With an empty default, the first space is
                // selected.
                if (Global.DefaultSpatiuServire == string.Empty || Global.DefaultSpatiuServire == rSpatiuServire["nume"].ToString().Trim())
                {
                    Global.DefaultSpatiuServire = rSpatiuServire["nume"].ToString().Trim();

                    button.Background = (Brush)Global.TryGetColor("Saga");
                    button.TextColor = Colors.White;

                    selectedSpatiuServire = button;

                    // Code and name both go into Global. The name is looked up again by code
                    // across all rows, so if codes repeat, the name of the first row with that
                    // code is used.
                    Global.SpatiuServireSelectat = Convert.ToInt32(rSpatiuServire["cod"]);

                    foreach (DataRow rSpatiuSelectat in RentaRia.Classes.DatabaseCache.DtSpatiiServire.Rows)
                    {
                        if (Convert.ToInt32(rSpatiuSelectat["cod"].ToString().Trim()) == Global.SpatiuServireSelectat)
                        {
                            Global.SpatiuServireSelectatNume = rSpatiuSelectat["nume"].ToString();
                            break;
                        }
                    }

                    // The tablet title shows the selected space; phones never reach this call.
                    SetTitle(rSpatiuServire["nume"].ToString());
                }

                stacklayoutSpatiuServire.Add(button);
            }

            // When the remembered default matches no space, this pass picks a selection from the
            // buttons already in the stack.
            if (selectedSpatiuServire == null)
            {
                Global.DefaultSpatiuServire = string.Empty;

                // Every button carrying a row goes through this block in turn and is painted
                // DarkGray. The last one leaves its code, name and title in Global and on the
                // page.
                foreach (View viewButon in stacklayoutSpatiuServire.Children)
                {
                    Button butonCurent = (Button)viewButon;

                    if (butonCurent is not null)
                    {
                        if (butonCurent.GetValue(AttachedProperties.DataRowProperty) is DataRow rowButon)
                        {
                            Global.DefaultSpatiuServire = rowButon["nume"].ToString().Trim();

                            butonCurent.BackgroundColor = Colors.DarkGray;

                            selectedSpatiuServire = butonCurent;

                            Global.SpatiuServireSelectat = Convert.ToInt32(rowButon["cod"]);

                            foreach (DataRow rSpatiuSelectat in RentaRia.Classes.DatabaseCache.DtSpatiiServire.Rows)
                            {
                                if (Convert.ToInt32(rSpatiuSelectat["cod"].ToString().Trim()) == Global.SpatiuServireSelectat)
                                {
                                    Global.SpatiuServireSelectatNume = rSpatiuSelectat["nume"].ToString();
                                    break;
                                }
                            }

                            SetTitle(rowButon["nume"].ToString());
                        }
                    }
                }
            }
        }

        // Spacing on the phone update panel scales with both the UI multiplier and SizeMultiplier;
        // with 1.0 and 1.5 that is 5 × 1.0 × 1.5 = 7.5 units.
        popupPhone_Updateuri.Padding = new Thickness((float)(5 * Global.UIMultiplierWidth * Global.SizeMultiplier), (float)(5 * Global.UIMultiplierHeight * Global.SizeMultiplier));

        stacklayoutPhone_Window.Padding = new Thickness((float)(10 * Global.UIMultiplierWidth * Global.SizeMultiplier), (float)(10 * Global.UIMultiplierHeight * Global.SizeMultiplier));
        stacklayoutPhone_Window.HorizontalOptions = LayoutOptions.FillAndExpand;

        // Multiplies the existing font size of the phone download button, so the result depends on
        // the size it already has.
        buttonActualizariDescarcaPHONE.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
        buttonActualizariDescarcaPHONE.Margin = new Thickness((float)(1 * Global.UIMultiplierWidth), (float)(1 * Global.UIMultiplierHeight));

        buttonActualizariInchidePHONE.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
        buttonActualizariInchidePHONE.Margin = new Thickness((float)(1 * Global.UIMultiplierWidth), (float)(1 * Global.UIMultiplierHeight));

        labelUVersiuneaCurentaPHONE.Text = "Versiunea curenta: " + Global.CurrentVersion;

        // Button captions are split onto two lines with the platform newline.
        buttonActualizariDescarcaPHONE.Text = "Descarca" + Environment.NewLine + "ultima versiune";
        buttonActualizariInchidePHONE.Text = "Continua" + Environment.NewLine + "cu versiunea curenta";
    }

    /// <summary>
    /// Loads table rows lazily through Global.IncarcaDateMese. A null or empty cache starts a new
    /// load, so a result with no rows is requested again on every read.
    /// </summary>
    DataTable DtMese
    {
        get
        {
            if (_dataMese == null || _dataMese.Rows.Count == 0)
            {
                _dataMese = Global.IncarcaDateMese();
            }

            return _dataMese;
        }
    }

    /// <summary>
    /// Same lazy-load rule as DtMese, using Global.IncarcaDateMeseOspatari.
    /// </summary>
    DataTable DtMeseOspatari
    {
        get
        {
            if (_dataMeseOspatari == null || _dataMeseOspatari.Rows.Count == 0)
            {
                _dataMeseOspatari = Global.IncarcaDateMeseOspatari();
            }
            return _dataMeseOspatari;
        }
    }

    /// <summary>
    /// Runs every time the page is shown: it subscribes to connectivity changes again, then renders
    /// the tiles behind the cover grid.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Removing the handler before adding it keeps one subscription when the page appears
        // again, for example after coming back from an order page.
        Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

        gridCoverTable.IsVisible = true;

        try
        {
            // The || short-circuits. With at least one space, the tables are not loaded here but
            // inside AfiseazaMese. With no spaces, reading DtMese loads them, and rendering
            // happens only if rows exist.
            if (DatabaseCache.DtSpatiiServire.Rows.Count > 0 || DtMese.Rows.Count > 0)
            {
                AfiseazaMese();
            }
        }
        catch (Exception ex)
        {
            // An async void method has no caller that could catch an exception, so render errors
            // are shown to the user here.
            await this.ShowPopupAsyncEx($"A aparut o eroare la afisarea meselor!{Environment.NewLine}{Global.GetFullErrorMessage(ex)}", EDialogButtons.Accept);
        }
        finally
        {
            // The cover is hidden in finally so that a failed render does not leave it on screen.
            gridCoverTable.IsVisible = false;
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Unsubscribes so a page that is not shown ignores network changes, then calls
        // DatabaseCacheMasa.ClearCacheMasa.
        Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;

        DatabaseCacheMasa.ClearCacheMasa();
    }

    /// <summary>
    /// Rebuilds every tile from scratch. In the list mode, tiles fill gridMese left to right and
    /// top to bottom. In the positioned mode, each tile goes into layoutMese at the row's x and y,
    /// shifted by the smallest coordinates.
    /// </summary>
    void AfiseazaMese()
    {
        // Makes visible only the container for the active mode; the other one has no children
        // after the clears below.
        if (Global.DefaultMeseViewMode == false)
        {
            viewmodeNormal.IsVisible = true;
            viewmodeAbsolute.IsVisible = false;
        }
        else
        {
            viewmodeNormal.IsVisible = false;
            viewmodeAbsolute.IsVisible = true;
        }

        gridMese.Children.Clear();
        layoutMese.Children.Clear();

        // Emptying the cached rows makes the next read of DtMese call IncarcaDateMese again, so
        // each render works on freshly loaded rows.
        _dataMese?.Clear();

        // The minimums start high so that the scan below lowers them to the smallest x and y.
        double minX = 100000;
        double minY = 100000;

        if (Global.DefaultMeseViewMode == true)
        {
            foreach (DataRow r in DtMese.Rows)
            {
                if (Convert.ToDouble(r["x"]) <= minX)
                {
                    minX = Convert.ToDouble(r["x"]);
                }

                if (Convert.ToDouble(r["y"]) <= minY)
                {
                    minY = Convert.ToDouble(r["y"]);
                }
            }

            // Unless a minimum equals 50000, the origin is moved back 10 units so the top-left
            // tile sits 10 units from the edge. With minX 120 and minY 40, tiles are placed at x -
            // 110 and y - 30.
            if (minX != 50000 && minY != 50000)
            {
                minX -= 10;
                minY -= 10;
            }
            else
            {
                minX = 0;
                minY = 0;
            }
        }

        // row and col point at the next free cell; col wraps at NumarMesePerRand.
        int row = 0, col = 0;
        foreach (DataRow r in DtMese.Rows)
        {
            if (!Global.IsPhone)
            {
                Grid gridMasa = GetGridMasa_Tableta(r);

                // Stores the tile's linear index. With 3 tiles per row, the tile at row 1, column
                // 2 gets 1 × 3 + 2 = 5.
                gridMasa.SetValue(AttachedProperties.ListPositionProperty, row * Global.NumarMesePerRand + col);

                if (Global.DefaultMeseViewMode == false)
                {
                    // List-mode tablet tiles have a fixed height of 190 units, scaled; with a
                    // multiplier of 1.1 that is 209.
                    gridMasa.HeightRequest = (float)(190 * Global.UIMultiplierHeight);

                    gridMese.Add(gridMasa, col, row);
                }
                else
                {
                    // Each positioned tile is at least 100 wide and 70 high before scaling, so a
                    // row width of 80 becomes 100.
                    double width = Convert.ToDouble(r["width"]) > 100 ? Convert.ToDouble(r["width"]) : 100;
                    double height = Convert.ToDouble(r["height"]) > 70 ? Convert.ToDouble(r["height"]) : 70;

                    ((Label)gridMasa.Children[1]).VerticalOptions = LayoutOptions.Start;
                    ((Label)gridMasa.Children[1]).HeightRequest = 22.5 * Global.UIMultiplierHeight;
                    ((Label)gridMasa.Children[2]).Margin = new Thickness(13 * Global.UIMultiplierWidth, 0, 0, 0);
                    ((Label)gridMasa.Children[2]).VerticalOptions = LayoutOptions.Start;

                    // Child indexes follow the add order in GetGridMasa_Tableta: 0 button, 1 name,
                    // 2 state, 3 timers, 4 loader. The name spans from row 0 and the state label
                    // starts at row 2, so both sit near the top of the small tile.
                    gridMasa.SetRow(gridMasa.Children[1], 0);
                    gridMasa.SetRowSpan(gridMasa.Children[1], 3);
                    gridMasa.SetRow(gridMasa.Children[2], 2);
                    gridMasa.SetRowSpan(gridMasa.Children[2], 3);

                    // The timers and loader are hidden in the compact tile. buttonMese_Clicked
                    // makes child 4 visible again when the tile is tapped.
                    for (int i = 3; i < gridMasa.Children.Count; i++)
                    {
                        View view = (View)gridMasa.Children[i];
                        view.IsVisible = false;
                    }

                    // Positions are shifted by minX and minY but not scaled, while width and
                    // height are multiplied by the UI multipliers.
                    AbsoluteLayout.SetLayoutBounds(gridMasa, new Rect(((Convert.ToDouble(r["x"]) - minX)), ((Convert.ToDouble(r["y"]) - minY)), width * Global.UIMultiplierWidth, height * Global.UIMultiplierHeight));
                    layoutMese.Children.Add(gridMasa);
                }

            }
            else
            {
                // On phones every tile is built by GetGridMasa and placed in gridMese.
                Grid gridMasa = GetGridMasa(r);

                gridMasa.SetValue(AttachedProperties.ListPositionProperty, row * Global.NumarMesePerRand + col);

                gridMese.Add(gridMasa, col, row);
            }

            // After the last column, col wraps to 0 and a star row is added for the next line.
            // With 1 tile per row on phones, a row is added after every tile.
            col++;
            if (col > (Global.NumarMesePerRand) - 1)
            {
                col = 0;
                row++;

                gridMese.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            }
        }
    }

    /// <summary>
    /// Builds a tablet tile for one table row: a full-size button colored by access and state,
    /// labels for the name and the waiter, a column of order-stage times, and a hidden loader. The
    /// row's order and waiter columns hold comma-separated lists, and only their first entries are
    /// used for display and for deciding whether the table is free.
    /// </summary>
    Grid GetGridMasa_Tableta(DataRow dr)
    {
        string arrIDComanda = string.Empty;
        string arrNRComanda = string.Empty;

        string arrCoduriOspatari = string.Empty;
        string arrUseriOspatari = string.Empty;
        string arrNumeOspatari = string.Empty;

        int idComandaMasa = 0;
        int nrComandaMasa = 0;

        int codOspatar = 0;
        string userOspatar = string.Empty;
        string numeOspatar = string.Empty;

        // Lists of 99 characters or more lose their last entry, so a list ending in ",4" drops the
        // "4"; shorter lists are kept whole.
        string tempID = dr["id_comanda"].ToString();
        if (tempID.Length >= 99)
        {
            tempID = String.Join(",", tempID.Split(',', StringSplitOptions.RemoveEmptyEntries), 0, tempID.Split(',', StringSplitOptions.RemoveEmptyEntries).Length - 1);
        }
        arrIDComanda = tempID;
        // The first id decides the state, and -1 marks a free table. An empty column has no
        // entries, so indexing [0] throws.
        idComandaMasa = int.Parse(arrIDComanda.Split(',', StringSplitOptions.RemoveEmptyEntries)[0]);

        string tempNR = dr["nr_comanda"].ToString();
        if (tempNR.Length >= 99)
        {
            tempNR = String.Join(",", tempNR.Split(',', StringSplitOptions.RemoveEmptyEntries), 0, tempNR.Split(',', StringSplitOptions.RemoveEmptyEntries).Length - 1);
        }
        arrNRComanda = tempNR;
        nrComandaMasa = int.Parse(arrNRComanda.Split(',', StringSplitOptions.RemoveEmptyEntries)[0]);

        arrCoduriOspatari = dr["cod_ospatar"].ToString();
        // The first entry of cod_ospatar must parse as an integer, or building the tile throws.
        codOspatar = int.Parse(arrCoduriOspatari.Split(',', StringSplitOptions.RemoveEmptyEntries)[0]);
        arrUseriOspatari = dr["username_ospatar"].ToString();
        userOspatar = arrUseriOspatari.Split(',', StringSplitOptions.RemoveEmptyEntries)[0];
        arrNumeOspatari = dr["nume_ospatar"].ToString();
        numeOspatar = arrNumeOspatari.Split(',', StringSplitOptions.RemoveEmptyEntries)[0];

        // ClassId holds the table code. StyleId "Normal" marks a tile that buttonMese_Clicked will
        // open; it is switched to "NoAccess" below.
        Button buttonMasa = new Button()
        {
            CornerRadius = 0,
            Margin = new Thickness((float)(1 * Global.UIMultiplierWidth), (float)(1 * Global.UIMultiplierHeight)),
            StyleId = "Normal",
            ClassId = dr["cod"].ToString(),
            BorderWidth = 0,
        };
        buttonMasa.Clicked += (s, e) =>
        {
            buttonMese_Clicked(s, e);
        };
        // The click handler reads the table row back from this attached property.
        buttonMasa.SetValue(AttachedProperties.DataRowProperty, dr);

        bool libera = true;
        // Access starts from the row's own flag. AccesTotalMese grants every table before the
        // occupied-table check runs, and that check can still take access away.
        bool hasAcces = Convert.ToBoolean(dr["has_acces"]);

        if (User.AccesTotalMese == true)
        {
            hasAcces = true;
        }

        // An occupied table is restricted for users who have neither AccesMese nor admin rights,
        // unless their username is in the table's waiter list.
        if (idComandaMasa != -1)
        {
            libera = false;

            if (User.AccesMese == false)
            {
                if (User.IsAdmin == false)
                {
                    // Each entry of the comma list is compared whole against the user name.
                    if (dr["username_ospatar"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).Any(u => u.Trim() == User.Username) == false)
                    {
                        hasAcces = false;
                    }
                }
            }
        }

        // Admins always get a colored, clickable tile. A free table uses the row's configured
        // color when ColorTypeConverter can parse it, and PaleGreen when the value is null or
        // fails to parse. An occupied table uses a fixed hex color. A tile without access turns
        // gray and is marked NoAccess.
        if (hasAcces == true || User.IsAdmin == true)
        {
            if (libera == true)
            {
                if (dr["buttoncolor_masalibera"] != DBNull.Value)
                {
                    try
                    {
                        ColorTypeConverter colorConv = new ColorTypeConverter();
                        buttonMasa.BackgroundColor = (Color)colorConv.ConvertFromInvariantString(dr["buttoncolor_masalibera"].ToString().Trim());
                    }
                    catch
                    {
                        buttonMasa.BackgroundColor = Colors.PaleGreen;
                    }
                }
                else
                {
                    buttonMasa.BackgroundColor = Colors.PaleGreen;
                }
            }
            else
            {
                buttonMasa.BackgroundColor = Color.FromArgb("fdeb8b");
            }
        }
        else
        {
            buttonMasa.BackgroundColor = Colors.Gray;
            buttonMasa.StyleId = "NoAccess";
        }

        // The tile is a 4×4 star grid. The button fills all of it and the labels are layered on
        // top.
        Grid gridinButonMasa = new Grid()
        {
            BackgroundColor = Colors.Transparent,
            RowSpacing = 0,
            ColumnSpacing = 0,
            Margin = new Thickness((float)(Global.UIMultiplierWidth * 2), (float)(Global.UIMultiplierHeight * 2))
        };
        gridinButonMasa.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });
        gridinButonMasa.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });
        gridinButonMasa.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });
        gridinButonMasa.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });
        gridinButonMasa.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.25, GridUnitType.Star) });
        gridinButonMasa.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.25, GridUnitType.Star) });
        gridinButonMasa.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.25, GridUnitType.Star) });
        gridinButonMasa.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.25, GridUnitType.Star) });

        // In the positioned mode, fonts and margins shrink to 65%, so the name font becomes 30 ×
        // 1.0 × 0.65 = 19.5.
        float multiplierFont = 1;
        if (Global.DefaultMeseViewMode == true)
        {
            multiplierFont = 0.65f;
        }

        Label labelMasaDenumire = new Label()
        {
            Text = dr["denumire"].ToString(),
            FontSize = 30 * Global.UIMultiplierWidth * multiplierFont,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(15 * Global.UIMultiplierWidth * multiplierFont, 10 * Global.UIMultiplierHeight * multiplierFont, 0, 0),

            InputTransparent = true,
            LineBreakMode = LineBreakMode.NoWrap,
        };

        // "STARE" is replaced below by "Libera" or by the first waiter's username.
        Label labelMasaOspatar = new Label()
        {
            Text = "STARE",
            FontSize = 18 * Global.UIMultiplierWidth * multiplierFont,
            Margin = new Thickness(15 * Global.UIMultiplierWidth * multiplierFont, 10 * Global.UIMultiplierHeight * multiplierFont, 0, 0),

            InputTransparent = true,
            LineBreakMode = LineBreakMode.NoWrap,
        };

        // Holds up to four stage rows, one for each non-null timestamp. InputTransparent lets taps
        // pass through to the button underneath.
        Grid orderTimersGrid = new Grid
        {
            InputTransparent = true,
            Padding = new Thickness(0, (float)(10 * Global.UIMultiplierHeight), 0, (float)(12 * Global.UIMultiplierHeight))
        };
        orderTimersGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
        orderTimersGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
        orderTimersGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
        orderTimersGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });

        if (libera == true)
        {
            labelMasaOspatar.Text = "Libera";
        }
        else
        {
            // tRow advances only when a stage is present, so the stages shown stack from row 0
            // without gaps. With only ferma and servita set, they land in rows 0 and 1.
            int tRow = 0;

            labelMasaOspatar.Text = userOspatar;

            if (dr["data_comanda_asteptare"] != DBNull.Value)
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness((float)(15 * Global.UIMultiplierWidth), 0, (float)(15 * Global.UIMultiplierWidth), (float)(-2 * Global.UIMultiplierHeight))
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3f, GridUnitType.Star) });

                var titleLabel = new Label
                {
                    Text = "Comanda in asteptare:",
                    FontSize = (float)(13 * Global.UIMultiplierWidth),
                    InputTransparent = true,
                    TextColor = Colors.Black
                };

                // Times are formatted on a 24-hour clock as HH:mm:ss.
                var timeLabel = new Label
                {
                    Text = Convert.ToDateTime(dr["data_comanda"]).ToString("HH:mm:ss"),
                    FontSize = (float)(13 * Global.UIMultiplierWidth),
                    InputTransparent = true,
                    TextColor = Colors.Black,
                    HorizontalOptions = LayoutOptions.Center
                };

                grid.Add(titleLabel, 0, 0);
                grid.Add(timeLabel, 1, 0);

                orderTimersGrid.Add(grid, 0, tRow++);
            }

            if (dr["data_comanda_ferma"] != DBNull.Value)
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness((float)(15 * Global.UIMultiplierWidth), 0, (float)(15 * Global.UIMultiplierWidth), (float)(-2 * Global.UIMultiplierHeight))
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3f, GridUnitType.Star) });

                var titleLabel = new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth),
                    InputTransparent = true,
                    TextColor = Color.FromArgb("255C99")
                };
                titleLabel.Text = "Comanda ferma:";

                var timeLabel = new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth),
                    InputTransparent = true,
                    TextColor = Color.FromArgb("255C99"),
                    HorizontalOptions = LayoutOptions.Center
                };
                timeLabel.Text = Convert.ToDateTime(dr["data_comanda_ferma"]).ToString("HH:mm:ss");

                // On phones the later stages use a 20-unit font, while the waiting row keeps 13.
                if (Global.IsPhone)
                {
                    titleLabel.FontSize = (float)(20 * Global.UIMultiplierWidth);
                    timeLabel.FontSize = (float)(20 * Global.UIMultiplierWidth);
                }

                grid.Add(titleLabel, 0, 0);
                grid.Add(timeLabel, 1, 0);

                orderTimersGrid.Add(grid, 0, tRow++);
            }

            if (dr["data_comanda_preparata"] != DBNull.Value)
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness((float)(15 * Global.UIMultiplierWidth), 0, (float)(15 * Global.UIMultiplierWidth), (float)(-2 * Global.UIMultiplierHeight))
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3f, GridUnitType.Star) });

                var titleLabel = new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth),
                    InputTransparent = true,
                    TextColor = Colors.Purple
                };
                titleLabel.Text = "Comanda preparata:";

                var timeLabel = new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth),
                    InputTransparent = true,
                    TextColor = Colors.Purple,
                    HorizontalOptions = LayoutOptions.Center
                };
                timeLabel.Text = Convert.ToDateTime(dr["data_comanda_preparata"]).ToString("HH:mm:ss");

                if (Global.IsPhone)
                {
                    titleLabel.FontSize = (float)(20 * Global.UIMultiplierWidth);
                    timeLabel.FontSize = (float)(20 * Global.UIMultiplierWidth);
                }

                grid.Add(titleLabel, 0, 0);
                grid.Add(timeLabel, 1, 0);

                orderTimersGrid.Add(grid, 0, tRow++);
            }

            if (dr["data_comanda_servita"] != DBNull.Value)
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness((float)(15 * Global.UIMultiplierWidth), 0, (float)(15 * Global.UIMultiplierWidth), (float)(-2 * Global.UIMultiplierHeight))
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3f, GridUnitType.Star) });

                var titleLabel = new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth),
                    InputTransparent = true,
                    TextColor = Color.FromArgb("678D58")
                };
                titleLabel.Text = "Comanda servita:";

                var timeLabel = new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth),
                    InputTransparent = true,
                    TextColor = Color.FromArgb("678D58"),
                    HorizontalOptions = LayoutOptions.Center
                };
                timeLabel.Text = Convert.ToDateTime(dr["data_comanda_servita"]).ToString("HH:mm:ss");

                if (Global.IsPhone)
                {
                    titleLabel.FontSize = (float)(20 * Global.UIMultiplierWidth);
                    timeLabel.FontSize = (float)(20 * Global.UIMultiplierWidth);
                }

                grid.Add(titleLabel, 0, 0);
                grid.Add(timeLabel, 1, 0);

                orderTimersGrid.Add(grid, 0, tRow++);
            }

            // An occupied table with no stage timestamps shows a single "Ocupata" line instead.
            if (orderTimersGrid.Children.Count == 0)
            {
                orderTimersGrid.Add(new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth),
                    Margin = new Thickness((float)(15 * Global.UIMultiplierWidth), 0, (float)(15 * Global.UIMultiplierWidth), (float)(-2 * Global.UIMultiplierHeight)),
                    InputTransparent = true,
                    Text = "Ocupata",
                    TextColor = Colors.IndianRed
                }, 0, 0);
            }
        }

        // A hidden spinner covering the whole tile. It is added last so it sits at index 4, which
        // buttonMese_Clicked relies on.
        ActivityIndicator loader = new()
        {
            IsRunning = true,
            Color = Colors.CornflowerBlue,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            IsVisible = false
        };

        labelMasaDenumire.VerticalTextAlignment = TextAlignment.Center;
        labelMasaOspatar.VerticalTextAlignment = TextAlignment.Center;
        // Resets the state label's margin, dropping the top margin it was created with.
        labelMasaOspatar.Margin = new Thickness((float)(15 * Global.UIMultiplierWidth * multiplierFont), 0, 0, 0);

        // The add order fixes the child indexes (button 0, name 1, state 2, timers 3, loader 4),
        // and AfiseazaMese and buttonMese_Clicked index children by these positions.
        gridinButonMasa.Add(buttonMasa);
        gridinButonMasa.SetColumnSpan(buttonMasa, 4);
        gridinButonMasa.SetRowSpan(buttonMasa, 4);

        gridinButonMasa.Add(labelMasaDenumire, 0, 0);
        gridinButonMasa.SetColumnSpan(labelMasaDenumire, 4);

        gridinButonMasa.Add(labelMasaOspatar, 0, 1);
        gridinButonMasa.SetColumnSpan(labelMasaOspatar, 4);

        gridinButonMasa.Add(orderTimersGrid, 0, 2);
        gridinButonMasa.SetColumnSpan(orderTimersGrid, 4);
        gridinButonMasa.SetRowSpan(orderTimersGrid, 2);

        gridinButonMasa.Add(loader);
        gridinButonMasa.SetColumnSpan(loader, 4);
        gridinButonMasa.SetRowSpan(loader, 4);

        return gridinButonMasa;
    }

    /// <summary>
    /// Phone version of the tile, with the same parsing, access and color rules as
    /// GetGridMasa_Tableta. It uses a two-row grid with the name and state in the two narrower left
    /// columns and the stage times in the two wider right ones, and its fonts are also scaled by
    /// SizeMultiplier.
    /// </summary>
    Grid GetGridMasa(DataRow dr)
    {
        string arrIDComanda = string.Empty;
        string arrNRComanda = string.Empty;

        string arrCoduriOspatari = string.Empty;
        string arrUseriOspatari = string.Empty;
        string arrNumeOspatari = string.Empty;

        int idComandaMasa = 0;
        int nrComandaMasa = 0;

        int codOspatar = 0;
        string userOspatar = string.Empty;
        string numeOspatar = string.Empty;

        // Same trimming and first-entry parsing as the tablet builder, with the same failure on an
        // empty column.
        string tempID = dr["id_comanda"].ToString();
        if (tempID.Length >= 99)
        {
            tempID = String.Join(",", tempID.Split(',', StringSplitOptions.RemoveEmptyEntries), 0, tempID.Split(',', StringSplitOptions.RemoveEmptyEntries).Length - 1);
        }
        arrIDComanda = tempID;
        idComandaMasa = int.Parse(arrIDComanda.Split(',', StringSplitOptions.RemoveEmptyEntries)[0]);

        string tempNR = dr["nr_comanda"].ToString();
        if (tempNR.Length >= 99)
        {
            tempNR = String.Join(",", tempNR.Split(',', StringSplitOptions.RemoveEmptyEntries), 0, tempNR.Split(',', StringSplitOptions.RemoveEmptyEntries).Length - 1);
        }
        arrNRComanda = tempNR;
        nrComandaMasa = int.Parse(arrNRComanda.Split(',', StringSplitOptions.RemoveEmptyEntries)[0]);

        arrCoduriOspatari = dr["cod_ospatar"].ToString();
        codOspatar = int.Parse(arrCoduriOspatari.Split(',', StringSplitOptions.RemoveEmptyEntries)[0]);
        arrUseriOspatari = dr["username_ospatar"].ToString();
        userOspatar = arrUseriOspatari.Split(',', StringSplitOptions.RemoveEmptyEntries)[0];
        arrNumeOspatari = dr["nume_ospatar"].ToString();
        numeOspatar = arrNumeOspatari.Split(',', StringSplitOptions.RemoveEmptyEntries)[0];

        // The LightGreen set here is always replaced by one of the color branches below.
        Button buttonMasa = new Button()
        {
            Margin = new Thickness((float)(1 * Global.UIMultiplierWidth), (float)(1 * Global.UIMultiplierHeight)),
            StyleId = "Normal",
            BackgroundColor = Colors.LightGreen,
            CornerRadius = 0
        };
        buttonMasa.Clicked += (s, e) =>
        {
            buttonMese_Clicked(s, e);
        };
        buttonMasa.SetValue(AttachedProperties.DataRowProperty, dr);

        bool libera = true;
        bool hasAcces = Convert.ToBoolean(dr["has_acces"]);

        if (User.AccesTotalMese == true)
        {
            hasAcces = true;
        }

        // Same access rule as the tablet tile: an occupied table needs AccesMese, admin rights or
        // the user's name in its waiter list.
        if (idComandaMasa != -1)
        {
            libera = false;

            if (User.AccesMese == false)
            {
                if (User.IsAdmin == false)
                {
                    if (dr["username_ospatar"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).Any(u => u.Trim() == User.Username) == false)
                    {
                        hasAcces = false;
                    }
                }
            }
        }

        if (hasAcces == true || User.IsAdmin == true)
        {
            if (libera == true)
            {
                if (dr["buttoncolor_masalibera"] != DBNull.Value)
                {
                    try
                    {
                        ColorTypeConverter colorConv = new ColorTypeConverter();
                        buttonMasa.BackgroundColor = (Color)colorConv.ConvertFromInvariantString(dr["buttoncolor_masalibera"].ToString().Trim());
                    }
                    catch
                    {
                        buttonMasa.BackgroundColor = Colors.PaleGreen;
                    }
                }
                else
                {
                    buttonMasa.BackgroundColor = Colors.PaleGreen;
                }
            }
            else
            {
                buttonMasa.BackgroundColor = Color.FromArgb("fdeb8b");
            }
        }
        else
        {
            buttonMasa.BackgroundColor = Colors.Gray;
            buttonMasa.StyleId = "NoAccess";
        }

        // Height is 190 units, scaled, split into two equal rows.
        Grid gridinButonMasa = new Grid() { RowSpacing = 0, ColumnSpacing = 0 };
        gridinButonMasa.Margin = new Thickness((float)(Global.UIMultiplierWidth * 1), (float)(Global.UIMultiplierHeight * 1));
        gridinButonMasa.HeightRequest = (float)(190 * Global.UIMultiplierHeight);

        gridinButonMasa.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.17, GridUnitType.Star) });
        gridinButonMasa.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.17, GridUnitType.Star) });
        gridinButonMasa.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.23, GridUnitType.Star) });
        gridinButonMasa.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.23, GridUnitType.Star) });

        gridinButonMasa.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) });
        gridinButonMasa.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) });

        Label labelMasaDenumire = new Label()
        {
            Text = dr["denumire"].ToString(),
            FontSize = 30 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(25 * Global.UIMultiplierWidth, 0, 0, 0),

            InputTransparent = true,
            LineBreakMode = LineBreakMode.NoWrap,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Fill,
        };

        Label labelMasaOspatar = new Label()
        {
            Text = "STARE",
            FontSize = 18 * Global.UIMultiplierHeight * Global.SizeMultiplier,
            Margin = new Thickness(25 * Global.UIMultiplierWidth, 0, 0, 0),

            InputTransparent = true,
            LineBreakMode = LineBreakMode.NoWrap,
            VerticalOptions = LayoutOptions.Center
        };

        // The 20-unit top margin is not scaled, and it pushes the stage list down inside the right
        // half.
        Grid orderTimersGrid = new Grid { InputTransparent = true, Padding = new Thickness(0), Margin = new Thickness(0, 20, 0, 0), VerticalOptions = LayoutOptions.Center, RowSpacing = 5 };
        orderTimersGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
        orderTimersGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
        orderTimersGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
        orderTimersGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });

        if (libera == true)
        {
            labelMasaOspatar.Text = "Libera";
        }
        else
        {
            int tRow = 0;

            labelMasaOspatar.Text = userOspatar;

            if (dr["data_comanda_asteptare"] != DBNull.Value)
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness((float)(15 * Global.UIMultiplierWidth), 0, (float)(15 * Global.UIMultiplierWidth), (float)(-2 * Global.UIMultiplierHeight))
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3f, GridUnitType.Star) });

                var titleLabel = new Label
                {
                    Text = "Comanda in asteptare:",
                    FontSize = (float)(13 * Global.UIMultiplierWidth * Global.SizeMultiplier),
                    InputTransparent = true,
                    TextColor = Colors.Black,
                    HorizontalOptions = LayoutOptions.Start,
                };

                var timeLabel = new Label
                {
                    Text = Convert.ToDateTime(dr["data_comanda"]).ToString("HH:mm:ss"),
                    FontSize = (float)(13 * Global.UIMultiplierWidth * Global.SizeMultiplier),
                    InputTransparent = true,
                    TextColor = Colors.Black,
                    HorizontalOptions = LayoutOptions.Center
                };

                grid.Add(titleLabel, 0, 0);
                grid.Add(timeLabel, 1, 0);

                orderTimersGrid.Add(grid, 0, tRow++);
            }

            if (dr["data_comanda_ferma"] != DBNull.Value)
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness((float)(15 * Global.UIMultiplierWidth), 0, (float)(15 * Global.UIMultiplierWidth), (float)(-2 * Global.UIMultiplierHeight))
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3f, GridUnitType.Star) });

                var titleLabel = new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth * Global.SizeMultiplier),
                    InputTransparent = true,
                    TextColor = Color.FromArgb("255C99"),
                    HorizontalOptions = LayoutOptions.Start
                };
                titleLabel.Text = "Comanda ferma:";

                var timeLabel = new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth * Global.SizeMultiplier),
                    InputTransparent = true,
                    TextColor = Color.FromArgb("255C99"),
                    HorizontalOptions = LayoutOptions.Center
                };
                timeLabel.Text = Convert.ToDateTime(dr["data_comanda_ferma"]).ToString("HH:mm:ss");

                grid.Add(titleLabel, 0, 0);
                grid.Add(timeLabel, 1, 0);

                orderTimersGrid.Add(grid, 0, tRow++);
            }

            if (dr["data_comanda_preparata"] != DBNull.Value)
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness((float)(15 * Global.UIMultiplierWidth), 0, (float)(15 * Global.UIMultiplierWidth), (float)(-2 * Global.UIMultiplierHeight))
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3f, GridUnitType.Star) });

                var titleLabel = new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth * Global.SizeMultiplier),
                    InputTransparent = true,
                    TextColor = Colors.Purple,
                    HorizontalOptions = LayoutOptions.Start
                };
                titleLabel.Text = "Comanda preparata:";

                var timeLabel = new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth * Global.SizeMultiplier),
                    InputTransparent = true,
                    TextColor = Colors.Purple,
                    HorizontalOptions = LayoutOptions.Center
                };
                timeLabel.Text = Convert.ToDateTime(dr["data_comanda_preparata"]).ToString("HH:mm:ss");

                grid.Add(titleLabel, 0, 0);
                grid.Add(timeLabel, 1, 0);

                orderTimersGrid.Add(grid, 0, tRow++);
            }

            if (dr["data_comanda_servita"] != DBNull.Value)
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness((float)(15 * Global.UIMultiplierWidth), 0, (float)(15 * Global.UIMultiplierWidth), (float)(-2 * Global.UIMultiplierHeight))
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3f, GridUnitType.Star) });

                var titleLabel = new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth * Global.SizeMultiplier),
                    InputTransparent = true,
                    TextColor = Color.FromArgb("678D58"),
                    HorizontalOptions = LayoutOptions.Start
                };
                titleLabel.Text = "Comanda servita:";

                var timeLabel = new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth * Global.SizeMultiplier),
                    InputTransparent = true,
                    TextColor = Color.FromArgb("678D58"),
                    HorizontalOptions = LayoutOptions.Center
                };
                timeLabel.Text = Convert.ToDateTime(dr["data_comanda_servita"]).ToString("HH:mm:ss");

                grid.Add(titleLabel, 0, 0);
                grid.Add(timeLabel, 1, 0);

                orderTimersGrid.Add(grid, 0, tRow++);
            }

            if (orderTimersGrid.Children.Count == 0)
            {
                orderTimersGrid.Add(new Label
                {
                    FontSize = (float)(13 * Global.UIMultiplierWidth * Global.SizeMultiplier),
                    Margin = new Thickness((float)(15 * Global.UIMultiplierWidth), 0, (float)(15 * Global.UIMultiplierWidth), (float)(-2 * Global.UIMultiplierHeight)),
                    InputTransparent = true,
                    Text = "Ocupata",
                    TextColor = Colors.IndianRed
                }, 0, 0);
            }
        }

        ActivityIndicator loader = new()
        {
            IsRunning = true,
            Color = Colors.CornflowerBlue,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            IsVisible = false
        };

        // The child order matches the tablet tile, so index 4 is again the loader that
        // buttonMese_Clicked shows.
        gridinButonMasa.Add(buttonMasa);
        gridinButonMasa.SetColumnSpan(buttonMasa, 4);
        gridinButonMasa.SetRowSpan(buttonMasa, 2);

        // Added without a cell, so the name sits in row 0, column 0.
        gridinButonMasa.Add(labelMasaDenumire);
        gridinButonMasa.SetColumnSpan(labelMasaDenumire, 2);

        gridinButonMasa.Add(labelMasaOspatar, 0, 1);
        gridinButonMasa.SetColumnSpan(labelMasaOspatar, 2);

        gridinButonMasa.Add(orderTimersGrid, 2, 0);
        gridinButonMasa.SetColumnSpan(orderTimersGrid, 2);
        gridinButonMasa.SetRowSpan(orderTimersGrid, 2);

        gridinButonMasa.Add(loader);
        gridinButonMasa.SetColumnSpan(loader, 4);
        gridinButonMasa.SetRowSpan(loader, 4);

        return gridinButonMasa;
    }

    /// <summary>
    /// Builds one card for an update entry: the version on a fixed-height first row, the date on a
    /// second, and the details filling the rest, all over a rounded gray box that spans the three
    /// rows.
    /// </summary>
    Grid GetUpdateGrid(Actualizare update)
    {
        Grid updateGrid = new Grid() { RowSpacing = 3 };
        updateGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((float)(30 * Global.SizeMultiplier * Global.UIMultiplierHeight)) });
        updateGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((float)(20 * Global.SizeMultiplier * Global.UIMultiplierHeight)) });
        updateGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var boxView = new BoxView
        {
            Color = Colors.LightGray,
            CornerRadius = new CornerRadius((float)(4 * Global.UIMultiplierWidth), (float)(4 * Global.UIMultiplierHeight), (float)(4 * Global.UIMultiplierWidth), (float)(4 * Global.UIMultiplierHeight)),
        };

        Label lbVersiune = new Label()
        {
            Text = "Versiunea " + update.Versiune,
            TextColor = Colors.Black,
            Margin = new Thickness((float)(8 * Global.SizeMultiplier * Global.UIMultiplierWidth), (float)(3 * Global.SizeMultiplier * Global.UIMultiplierHeight), (float)(8 * Global.SizeMultiplier * Global.UIMultiplierWidth), (float)(1 * Global.SizeMultiplier * Global.UIMultiplierHeight)),
            FontSize = (float)(22 * Global.SizeMultiplier * Global.UIMultiplierWidth),
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center
        };

        // The negative top margin pulls the date up toward the version line.
        Label lbData = new Label()
        {
            Text = "Data: " + update.Data.ToString(),
            TextColor = Colors.Black,
            Margin = new Thickness((float)(8 * Global.SizeMultiplier * Global.UIMultiplierWidth), (float)(-10 * Global.SizeMultiplier * Global.UIMultiplierHeight), (float)(8 * Global.SizeMultiplier * Global.UIMultiplierWidth), (float)(1 * Global.SizeMultiplier * Global.UIMultiplierHeight)),
            FontSize = (float)(18 * Global.SizeMultiplier * Global.UIMultiplierWidth),
            VerticalOptions = LayoutOptions.Center
        };

        // The details text starts after an empty line.
        Label lbDetalii = new Label()
        {
            Text = "Detalii: " + Environment.NewLine + Environment.NewLine + update.Detalii,
            TextColor = Colors.Black,
            Margin = new Thickness((float)(8 * Global.SizeMultiplier * Global.UIMultiplierWidth), (float)(5 * Global.SizeMultiplier * Global.UIMultiplierHeight), (float)(8 * Global.SizeMultiplier * Global.UIMultiplierWidth), (float)(15 * Global.SizeMultiplier * Global.UIMultiplierHeight)),
            FontSize = (float)(16 * Global.SizeMultiplier * Global.UIMultiplierWidth),
        };

        updateGrid.Add(boxView, 0, 0);
        updateGrid.SetColumnSpan(boxView, 3);
        updateGrid.SetRowSpan(boxView, 3);

        updateGrid.Add(lbVersiune, 0, 0);
        updateGrid.SetColumnSpan(lbVersiune, 1);

        updateGrid.Add(lbData, 0, 1);
        updateGrid.SetColumnSpan(lbDetalii, 1);

        updateGrid.Add(lbDetalii, 0, 2);
        updateGrid.SetColumnSpan(lbDetalii, 1);

        return updateGrid;
    }

    /// <summary>
    /// The title shows the space name in upper case, so "Terasa" gives "Restaurant  -  TERASA".
    /// </summary>
    void SetTitle(string spatiuServire)
    {
        Title = $"Restaurant  -  {spatiuServire.ToUpper()}";
    }

    /// <summary>
    /// Opens the order page for a tapped tile. Only tiles marked Normal go on. A NoAccess tile
    /// throws, and the catch turns that into an error popup.
    /// </summary>
    async void buttonMese_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (((Button)sender).StyleId == "Normal")
            {
                // The button's parent is the tile grid, and its child 4 is the loader that both
                // tile builders add.
                Grid parentGrid = (Grid)((Button)sender).Parent;
                View view = (View)parentGrid.Children[4];

                view.IsVisible = true;
                // The short await yields so the spinner can be drawn before the order page is
                // built.
                await Task.Delay(10);

                DataRow dr = ((Button)sender).GetValue(AttachedProperties.DataRowProperty) as DataRow;

                // The table name and code go into Global before navigation, for the order page to
                // use.
                Global.MasaSelectataNume = dr["denumire"].ToString();
                Global.CodMasaCurenta = dr["cod"].ToString();

                if (!Global.IsPhone)
                {
                    // The tablet page receives the trimmed order id string, and the phone page
                    // receives it untrimmed. It is set before the page is built, which reads it.
                    Global.IdComanda = dr["id_comanda"].ToString().Trim();
                    Page_Comanda_Tableta pagecomanda = new Page_Comanda_Tableta();
                    await Navigation.PushAsync(pagecomanda, false);
                }
                else
                {
                    Global.IdComanda = dr["id_comanda"].ToString();
                    Page_Comanda pagecomanda = new Page_Comanda();
                    await Navigation.PushAsync(pagecomanda, false);
                }

                // Reached after PushAsync completes, and it hides the spinner on the tapped tile.
                view.IsVisible = false;
            }
            else
            {
                throw new Exception("Ospatarul curent nu are acces la aceasta masa!");
            }
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx($"A aparut o eroare la accesarea mesei selectate!{Environment.NewLine}{Global.GetFullErrorMessage(ex)}", EDialogButtons.Accept);
        }
    }

    /// <summary>
    /// Builds a new options popup on each click and wires each of its buttons to a page handler.
    /// The update group is hidden when UpdateInfo has no entries.
    /// </summary>
    async void buttonOptiuniMese_Clicked(object s, EventArgs e3)
    {
        _popupOptiuniMese = new PopupOptiuniMese();

        if (UpdateInfo.ListaActualizari.Count == 0)
        {
            _popupOptiuniMese.GridActualizari.IsEnabled = false;
            _popupOptiuniMese.GridActualizari.IsVisible = false;
            _popupOptiuniMese.GridActualizari.Opacity = 0.4;
        }

        _popupOptiuniMese.ButtonActualizari.Clicked += (a, e) =>
        {
            buttonActualizari_Clicked(a, e);
        };
        _popupOptiuniMese.ButtonSetari.Clicked += (b, e) =>
        {
            buttonSetari_Clicked(b, e);
        };
        _popupOptiuniMese.ButtonRapoarte.Clicked += (d, e) =>
        {
            buttonRapoarte_Clicked(d, e);
        };
        _popupOptiuniMese.ButtonLogOff.Clicked += (g, e) =>
        {
            buttonLogOff_Clicked(g, e);
        };
        _popupOptiuniMese.ButtonOptiuniMeseAnuleaza.Clicked += (h, e) =>
        {
            buttonOptiuniMeseAnuleaza(h, e);
        };

        // Awaits the popup shown through the community toolkit.
        await this.ShowPopupAsync(_popupOptiuniMese);
    }

    /// <summary>
    /// Closes the options popup, fetches the updates and lists them in the panel for the device
    /// type. A fetch error is shown and ends the handler before any panel opens.
    /// </summary>
    async void buttonActualizari_Clicked(object s, EventArgs e)
    {
        _popupOptiuniMese.Close();
        _popupOptiuniMese = null;

        try
        {
            // Awaited so that ListaActualizari is read only after the fetch finishes.
            await UpdateInfo.GetAppUpdates();
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx($"A aparut o eroare la verificarea update-urilor!{Environment.NewLine}{Global.GetFullErrorMessage(ex)}", EDialogButtons.Accept);
            return;
        }

        if (Global.IsPhone)
        {
            // Old cards are removed first so that repeated checks do not stack duplicates.
            stacklayoutUpdateuriPHONE.Children.Clear();

            if (UpdateInfo.ListaActualizari.Count > 0)
            {
                // The fade overlay goes up together with the panel, and
                // buttonActualizariInchide_Clicked lowers both.
                boxviewFadeBackground.IsVisible = true;

                popupPhone_Updateuri.IsVisible = true;

                for (int i = 0; i < UpdateInfo.ListaActualizari.Count; i++)
                {
                    stacklayoutUpdateuriPHONE.Add(GetUpdateGrid(UpdateInfo.ListaActualizari[i]));
                }
            }
            else
            {
                await this.ShowPopupAsyncEx($"Nu exista nicio actualizare!", EDialogButtons.Accept);
            }
        }
        else
        {
            stacklayoutUpdateuri.Children.Clear();

            if (UpdateInfo.ListaActualizari.Count > 0)
            {
                boxviewFadeBackground.IsVisible = true;

                popupUpdateuri.IsVisible = true;

                for (int i = 0; i < UpdateInfo.ListaActualizari.Count; i++)
                {
                    stacklayoutUpdateuri.Add(GetUpdateGrid(UpdateInfo.ListaActualizari[i]));
                }
            }
            else
            {
                await this.ShowPopupAsyncEx($"Nu exista nicio actualizare!", EDialogButtons.Accept);
            }
        }

        // Dezactivez accesul utilizatorului curent la masa
        for (int j = 0; j < gridMese.Children.Count; j++)
        {
            // Each child of gridMese is a tile grid. Its buttons are disabled while the update
            // panel is open and enabled again by buttonActualizariInchide_Clicked.
            Grid gridMasa = (Grid)gridMese.Children[j];

            foreach (Button buttonMasa in gridMasa.OfType<Button>())
            {
                buttonMasa.IsEnabled = false;
            }
        }
    }

    /// <summary>
    /// Only clears the field; this handler does not close the popup.
    /// </summary>
    void buttonOptiuniMeseAnuleaza(object s, EventArgs e)
    {
        _popupOptiuniMese = null;
    }

    /// <summary>
    /// Logging off needs a connection. Without one, the handler returns and leaves the options
    /// popup open. Otherwise it drops admin rights and pops this page off the navigation stack.
    /// </summary>
    async void buttonLogOff_Clicked(object s, EventArgs e2)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        _popupOptiuniMese.Close();
        _popupOptiuniMese = null;

        User.IsAdmin = false;

        await Navigation.PopAsync();
    }

    /// <summary>
    /// Puts a new settings page under the current root and then pops to root, so the settings page
    /// is the only page left on the stack.
    /// </summary>
    async void buttonSetari_Clicked(object s, EventArgs e1)
    {
        _popupOptiuniMese.Close();
        _popupOptiuniMese = null;

        Navigation.InsertPageBefore(new Page_Setari(), Navigation.NavigationStack.First());

        await Navigation.PopToRootAsync();
    }

    /// <summary>
    /// Navigation starts without being awaited, and then the options popup is closed.
    /// </summary>
    void buttonRapoarte_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new Page_Rapoarte());

        _popupOptiuniMese.Close();
        _popupOptiuniMese = null;
    }

    /// <summary>
    /// Applies a tapped space button from either the tablet row or the phone popup. The highlight
    /// moves from selectedSpatiuServire to the tapped button, the code comes from ClassId, the name
    /// is looked up in DtSpatiiServire, and the tiles are rebuilt. Nothing changes when no button
    /// was selected before.
    /// </summary>
    private void buttonSpatiiServire_Clicked(object sender, EventArgs e4)
    {
        Button button = (Button)sender;

        if (selectedSpatiuServire != null)
        {
            selectedSpatiuServire.Background = Colors.LightGray;
            selectedSpatiuServire.TextColor = Colors.Black;

            // ClassId must hold an integer code. Code 0 means no space: the name is cleared, and
            // on tablets the title becomes "Restaurant  -  RESTAURANT".
            Global.SpatiuServireSelectat = Convert.ToInt32(button.ClassId);
            selectedSpatiuServire = button;

            selectedSpatiuServire.Background = (Brush)Global.TryGetColor("Saga");
            selectedSpatiuServire.TextColor = Colors.White;

            if (Global.SpatiuServireSelectat != 0)
            {
                foreach (DataRow row in DatabaseCache.DtSpatiiServire.Rows)
                {
                    if (Convert.ToInt32(row["cod"].ToString()) == Global.SpatiuServireSelectat)
                    {
                        Global.SpatiuServireSelectatNume = row["nume"].ToString();
                        break;
                    }
                }

                if (!Global.IsPhone)
                {
                    SetTitle(Global.SpatiuServireSelectatNume);
                }
            }
            else
            {
                Global.SpatiuServireSelectatNume = string.Empty;

                if (!Global.IsPhone)
                {
                    SetTitle("Restaurant");
                }
            }

            // The chosen name is remembered as the default that the constructor matches the next
            // time the page is built.
            Global.DefaultSpatiuServire = Global.SpatiuServireSelectatNume;

            if (Global.IsPhone)
            {
                // The phone selector button takes the caption of the chosen button.
                buttonSelectorSpatiiServire.Text = ((Button)sender).Text;
            }

            // Rendering is synchronous here, so the cover is shown and hidden within this one
            // handler.
            gridCoverTable.IsVisible = true;
            AfiseazaMese();
            gridCoverTable.IsVisible = false;
        }

        // On phones the popup is closed whether or not a selection was applied, so
        // _customPopupSpatiiServirePhone must still be set.
        if (Global.IsPhone)
        {
            _customPopupSpatiiServirePhone.Close();
            _customPopupSpatiiServirePhone = null;
        }
    }

    /// <summary>
    /// Fills the phone popup with one button per space. It highlights the current one and stores it
    /// in selectedSpatiuServire, so buttonSpatiiServire_Clicked can restore its colors when another
    /// button is tapped.
    /// </summary>
    async void buttonSelectorSpatiiServire_Clicked(object sender, EventArgs e)
    {
        _customPopupSpatiiServirePhone = new CustomPopupSpatiiServirePhone();
        // Outside taps cannot dismiss the popup.
        _customPopupSpatiiServirePhone.CanBeDismissedByTappingOutsideOfPopup = false;
        _customPopupSpatiiServirePhone.ButtonSpatiiServireRenunta.Clicked += (s, e) =>
        {
            buttonSpatiiServireRenunta_Clicked(s, e);
        };

        _customPopupSpatiiServirePhone.StacklayoutSpatiiServire.Children.Clear();

        foreach (DataRow rSpatiuServire in DatabaseCache.DtSpatiiServire.Rows)
        {
            Button button = new Button()
            {
                Text = rSpatiuServire["nume"].ToString(),
                BackgroundColor = Colors.LightGray,
                ClassId = rSpatiuServire["cod"].ToString(),
                CornerRadius = 0,
                TextColor = Colors.Black,
                Margin = new Thickness((float)(2 * Global.UIMultiplierWidth), (float)(2 * Global.UIMultiplierHeight)),
                Padding = new Thickness((float)(1 * Global.UIMultiplierWidth), (float)(1 * Global.UIMultiplierHeight)),
            };
            button.FontSize = (float)(25 * Global.UIMultiplierWidth);

            // The handler is attached directly, and the sender is the tapped button.
            button.Clicked += buttonSpatiiServire_Clicked;
            button.HeightRequest = (float)(110 * Global.UIMultiplierHeight);

            // The current space is found by comparing the row code, read as an integer, with
            // Global.SpatiuServireSelectat.
            if (Convert.ToInt32(rSpatiuServire["cod"]) == Global.SpatiuServireSelectat)
            {
                button.Background = (Brush)Global.TryGetColor("Saga");
                button.TextColor = Colors.White;

                selectedSpatiuServire = button;
            }

            _customPopupSpatiiServirePhone.StacklayoutSpatiiServire.Add(button);
        }

        try
        {
            await this.ShowPopupAsync(_customPopupSpatiiServirePhone);
        }
        catch (Exception ex)
        {
            // Popup errors are reported in a plain alert that shows only the exception message.
            await DisplayAlert("EROARE", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Drops the reference to the popup.
    /// </summary>
    private void buttonSpatiiServireRenunta_Clicked(object s, EventArgs e)
    {
        _customPopupSpatiiServirePhone = null;
    }

    /// <summary>
    /// Opens the download address with the system launcher, then hides the update panel for the
    /// device type while setting the fade overlay visible.
    /// </summary>
    async void buttonActualizariDescarca_Clicked(object sender, EventArgs e)
    {
        await Launcher.OpenAsync(new Uri("https://updates.example/programe/RentaRia.apk"));

        boxviewFadeBackground.IsVisible = true;

        if (Global.IsPhone)
        {
            popupPhone_Updateuri.IsVisible = false;
        }
        else
        {
            popupUpdateuri.IsVisible = false;
        }
    }

    /// <summary>
    /// Closes the update panel and its overlay and enables the tile buttons that
    /// buttonActualizari_Clicked disabled.
    /// </summary>
    public void buttonActualizariInchide_Clicked(object sender, EventArgs e)
    {
        boxviewFadeBackground.IsVisible = false;
        if (Global.IsPhone)
        {
            popupPhone_Updateuri.IsVisible = false;
        }
        else
        {
            popupUpdateuri.IsVisible = false;
        }

        for (int j = 0; j < gridMese.Children.Count; j++)
        {
            Grid gridMasa = (Grid)gridMese.Children[j];

            foreach (Button buttonMasa in gridMasa.OfType<Button>())
            {
                buttonMasa.IsEnabled = true;
            }
        }
    }

    /// <summary>
    /// Uses the fade overlay as an offline indicator: the access levels None and Unknown show it,
    /// and any other level hides it. The update panels use the same overlay, so a connectivity
    /// change also affects it while a panel is open.
    /// </summary>
    void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.None && Connectivity.NetworkAccess != NetworkAccess.Unknown)
        {
            if (boxviewFadeBackground.IsVisible == true)
            {
                boxviewFadeBackground.IsVisible = false;
            }
        }
        else
        {
            if (boxviewFadeBackground.IsVisible == false)
            {
                boxviewFadeBackground.IsVisible = true;
            }
        }
    }

    /// <summary>
    /// Switches between the list and positioned layouts, stores the choice in
    /// Global.DefaultMeseViewMode, rebuilds the tiles, and sets the toggle icon to match the active
    /// mode.
    /// </summary>
    void buttonChangeViewMode_Clicked(object sender, EventArgs e)
    {
        if (Global.DefaultMeseViewMode == true)
        {
            Global.DefaultMeseViewMode = false;

            imageChangeViewMode.Source = "viewmodeNormal.png";

            viewmodeNormal.IsVisible = true;
            viewmodeNormal.IsEnabled = true;

            viewmodeAbsolute.IsVisible = false;
            viewmodeAbsolute.IsEnabled = false;
        }
        else
        {
            Global.DefaultMeseViewMode = true;

            imageChangeViewMode.Source = "viewmodeAbsolute.png";

            viewmodeAbsolute.IsVisible = true;
            viewmodeAbsolute.IsEnabled = true;

            viewmodeNormal.IsVisible = false;
            viewmodeNormal.IsEnabled = false;
        }

        // Both containers are disabled during the rebuild and enabled again once AfiseazaMese
        // returns.
        gridMese.IsEnabled = false;
        layoutMese.IsEnabled = false;

        gridCoverTable.IsVisible = true;
        AfiseazaMese();
        gridMese.IsEnabled = true;
        layoutMese.IsEnabled = true;
        gridCoverTable.IsVisible = false;

        if (Global.DefaultMeseViewMode == true)
        {
            imageChangeViewMode.Source = "viewmodeAbsolute.png";
        }
        else
        {
            imageChangeViewMode.Source = "viewmodeNormal.png";
        }
    }
}
