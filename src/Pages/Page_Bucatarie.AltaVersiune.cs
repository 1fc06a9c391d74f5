/*
 * Shows a kitchen page that is refreshed from a Firebird database in one of two views: order cards
 * (isList false) or an article list (isList true). OnAppearing resets the view state and starts a
 * 10-second timer. Each tick, like each size change and mode-button click, goes through UpdateNow
 * into Reconnect. On its first pass Reconnect reads the gestiune options from column metadata and
 * builds the layout with CreateModeIdGrid. Later passes only reload SelectGestiuneCards or
 * ListaComenzi. The nullable AreComponentsLoaded field is the state that decides between building
 * and refreshing, so any code that changes the view mode must set it consistently.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Microsoft.Maui.Controls;
using System.Windows;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using RentaRia.Data;
using RentaRia.Services;
using RentaRia.Tables;
using Microsoft.Maui.Controls.Internals;

namespace RentaRia.Pages;
public partial class Page_Bucatarie : ContentPage
{
    /// <summary>
    /// Filled by the "IPSent" message that Page_IP sends, through the subscription made in
    /// OnAppearing.
    /// </summary>
    string desktopIP;
    public string connectionString;
    public string getComenzi;
    public string Gestiune;
    public string DelayStart;


    private DeviceDisplayInfo mainDisplayInfo;
    double width, height;
    double median;
    /// <summary>
    /// Indexed by i1 when the mode buttons remove the selection marker BoxView from a placed order
    /// grid.
    /// </summary>
    Grid[] insertedComanda;
    StackLayout[] insertedArticol;
    List<int> StackLayoutId;
    /// <summary>
    /// Static, so it is shared by every page instance; the constructor replaces it with a new empty
    /// list each time a page is created.
    /// </summary>
    static List<(GestiuneModel_Cip data, StackLayout layout, Button button)> modelLayoutButtonPairsCip = new List<(GestiuneModel_Cip data, StackLayout layout, Button button)>();

    private System.Timers.Timer reconnectTimer;
    private bool _isAlertDisplayed = false;
    /// <summary>
    /// While true, Reconnect only clears both lists and loads nothing from the database.
    /// </summary>
    private bool conectionLost = false;

    /// <summary>
    /// Three states: null means not yet set, and UpdateNow then calls UpdatePageF1. False means the
    /// next Reconnect builds the gestiune bar and layout. True means Reconnect only refreshes the
    /// current view.
    /// </summary>
    bool? AreComponentsLoaded;
    bool? AreCardsLoaded;
    bool selectionFromScrollView = false;
    string selectedGestiune;
    int selectedGestiuneBTN;

    Grid Grid_Master = new Grid();
    ScrollView gestiuniScrollView = new ScrollView();
    StackLayout stackLayout = new StackLayout();


    string GestiuneOfCards;
    string FirstClick_CheckmaticScrollView = "False";
    
    #region PAGE CONSTRUCT
    public Page_Bucatarie()
	{
		InitializeComponent();
        this.SetBackgroundImage("Background1.png");
        connectionString = PropertiesService.GetDataConnectionString();
        getComenzi = "SELECT P.ID_PRODUS, T.POZITIE, " +
                              "SUM(T.CANTITATE) AS CANTITATE " +
                              "FROM TEMPCOMENZI T " +
                              "LEFT JOIN PRODUSE P ON T.ID_PRODUS = P.ID_PRODUS " +
                              "WHERE (((SELECT FIRST 1 RETCODE FROM ASKFISCAL(@CASA, 10, F.DENUMIRE, 1, 1, F.UNITATE, 1, @COMANDA, @ID_PROD__LAN, @ID_COMANDA__LAN, T.ID_UTILIZATOR, T.CANTITATE, CAST('NOW' AS TIMESTAMP)))<>1) " +
                              "OR (COALESCE(@COMANDA,0)=0 AND @ID_PROD__LAN=0 AND @ID_COMANDA__LAN=0)) ";
        
        modelLayoutButtonPairsCip = new List<(GestiuneModel_Cip data, StackLayout layout, Button button)>();

        DelayStart = "tabletstart";
	}
    protected override void OnAppearing()
	{
        base.OnAppearing();
        // Unsubscribing first keeps repeated OnAppearing calls from stacking several handlers for
        // the same message.
        MessagingCenter.Unsubscribe<Page_IP, string>(this, "IPSent");
        string UserId = UserData.ID_USER;

        MessagingCenter.Subscribe<Page_IP, string>(this, "IPSent", (sender, ipValue) =>
        {
            desktopIP = ipValue;
        });

        // When the no-connection popup is still open, two of its children are taken out before
        // LipsaConexiune_Component_Set rebuilds its content.
        if (popupLipsaConexiune.IsVisible==true)
        {
            stacklayoutLCWindow.Children.Remove(labelSeparator01);
            stacklayoutLCWindow.Children.Remove(labelLCInfo02);
            LipsaConexiune_Component_Set();
        }

        UpdatePageF1();
        // Creates a new 10-second auto-reset timer on each appearance; this drives the periodic
        // refresh.
        SetTimer();
    }

    /// <summary>
    /// In card mode AreComponentsLoaded is set to false, so the next Reconnect rebuilds the
    /// gestiune bar and layout. In list mode it is set to true, so Reconnect goes straight to
    /// ListaComenzi. Both branches mark the cards as not loaded.
    /// </summary>
    private void UpdatePageF1()
    {  
        if (isList == false) 
        {
            AreComponentsLoaded = false;
            AreCardsLoaded = false;
        }
        else if (isList == true)
        {
            AreComponentsLoaded = true;
            AreCardsLoaded = false;
        }
    }

    /// <summary>
    /// Switches to card mode and wipes the lists and the seen state. It then sets
    /// AreComponentsLoaded to true, so the immediate UpdateNow calls SelectGestiuneCards without
    /// reloading the gestiune bar.
    /// </summary>
    void ButtonMod_Comenzi_Clicked(object? sender, EventArgs e)
    {
        isList = false;
        leftcomand = true;
        BoxPreview.IsVisible = false;

        labelMod_ComenziCards_Count.Text = null;
        stacklayoutListaComenzi.Children.Clear();
        stacklayoutListaArticole.Children.Clear();
        seenList.Clear();

        for (int i = 0; i < boxviewseenList.Count; i++)
            boxviewseenList[i] = false;

        // When i1 and j1 are both zero, no marker is considered placed. Otherwise the marker is
        // removed from its grid and its slot gets a fresh BoxView before the indices return to
        // zero.
        if (i1 != 0 || j1 != 0)
        {
            insertedComanda[i1].Children.Remove(boxviewseenF1[j1]);
            boxviewseenF1[j1] = new BoxView();
            i1 = 0;
            j1 = 0;
        }

        MotivSelectat = null;
        Guid guid = Guid.NewGuid();
        // "N" formats the Guid as 32 hex digits without dashes; keeping the first 30 gives a new
        // random 30-character token for each mode switch.
        RelatareTMP = guid.ToString("N").Substring(0, 30);

        HyperlinkText(false);

        AreCardsLoaded = false;
        AreComponentsLoaded = true;
        UpdateNow();

    }

    /// <summary>
    /// Same reset as the card button, but it sets list mode, so the immediate UpdateNow ends in
    /// ListaComenzi.
    /// </summary>
    void ButtonMod_Articole_Clicked(object? sender, EventArgs e)
    {
        isList = true;
        leftcomand = true;
        BoxPreview.IsVisible = false;

        labelMod_ComenziCards_Count.Text = null;
        stacklayoutListaComenzi.Children.Clear();
        stacklayoutListaArticole.Children.Clear();
        seenList.Clear();

        for (int i = 0; i < boxviewseenList.Count; i++)
            boxviewseenList[i] = false;

        if (i1 != 0 || j1 != 0)
        {
            insertedComanda[i1].Children.Remove(boxviewseenF1[j1]);
            boxviewseenF1[j1] = new BoxView();
            i1 = 0;
            j1 = 0;

        }

        MotivSelectat = null;
        Guid guid = Guid.NewGuid();
        RelatareTMP = guid.ToString("N").Substring(0, 30);

        HyperlinkText(false);
        AreCardsLoaded = false;
        AreComponentsLoaded = true;
        UpdateNow();
    }

    /// <summary>
    /// In card mode it rebuilds the layout in card form around GestiuneCard. In list mode it resets
    /// everything to card mode with AreComponentsLoaded false. No refresh is triggered here, so the
    /// rebuild waits for the next timer tick or size change.
    /// </summary>
    void ButtonMod_ComenziGrid_Clicked(object? sender, EventArgs e)
    {
        if (isList == false)
        {
            stacklayoutListaComenzi.Children.Clear();
            Grid_Master.Children.Remove(gestiuniScrollView);
            CreateModeIdGrid(true, GestiuneCard);
        }
        else
        {
            labelMod_ComenziCards_Count.Text = null;
            stacklayoutListaComenzi.Children.Clear();
            stacklayoutListaArticole.Children.Clear();
            scrollview_Gestiuni.Content = new StackLayout();
            MotivSelectat = null;
            Guid guid = Guid.NewGuid();
            RelatareTMP = guid.ToString("N").Substring(0, 30);
            HyperlinkText(false);
            isList = false;
            AreComponentsLoaded = false;
            AreCardsLoaded = false;
            UpdatePageF1();
        }
    }
    #endregion
    #region Refreshing

    private void SetTimer()
    {
        // The interval is in milliseconds, so this is 10 seconds. With AutoReset the Elapsed event
        // repeats on a thread-pool thread until the timer is disabled.
        reconnectTimer = new System.Timers.Timer(10000);
        reconnectTimer.Elapsed += ReconnectTimer_Elapsed;
        reconnectTimer.AutoReset = true;
        reconnectTimer.Enabled = true;
    }

    private void UpdateNow()
    {
        if (AreComponentsLoaded == null)
            UpdatePageF1();
        Reconnect(connectionString);
    }

    private void Reconnect(string connectionString)
    {
        if (conectionLost == false)
        {
            // First-build path: it forces card mode, loads the gestiune bar and builds the layout.
            // Setting the flag to true afterwards makes later ticks take the refresh-only branch.
            if (AreComponentsLoaded == false)
            {
                isList = false;
                leftcomand = true;
                GetGestiuni();
                CreateModeIdGrid(false, Gestiune);
                ColorReset();
                AreComponentsLoaded = true;


            }
            else if (AreComponentsLoaded == true)
            {
                if (isList == true)
                {
                    BoxPreview.IsVisible = false;
                    ListaComenzi();
                }
                else if (isList == false)
                {
                    SelectGestiuneCards();
                }
            }
            else
            {

                // Reached only when AreComponentsLoaded is neither true nor false. The button
                // connection is closed and a toast is shown on the UI thread.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    FDConnectionForBtn.Close();
                    await Toast.Make("Selected Gestiune Null").Show();

                });
            }
        }
        else if (conectionLost == true)
        {
            stacklayoutListaComenzi.Children.Clear();
            stacklayoutListaArticole.Children.Clear();
        }
    }
    private void ReconnectTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Elapsed runs off the UI thread, so UpdateNow, which touches controls, is posted to the
        // main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            UpdateNow();
        });
    }
    #endregion
    #region Components

    /// <summary>
    /// CardMode picks the main row height, at 0.5 star for cards or 1 star otherwise, and which
    /// mode button is drawn bold and dark. The Gestiune field always takes the passed value.
    /// </summary>
    private void CreateModeIdGrid(bool CardMode, string Gestiun)
    {
        double rowPropModeId;
        double rowPropMain;

        double rowLowerPropModeId;
        double colLowerProp;

        rowLowerPropModeId = 1.0;
        colLowerProp = 0.5;

        if (CardMode == true)
        {
            rowPropModeId = 1.0;
            rowPropMain = 0.5;
            Gestiune = Gestiun;
        }
        else
        {

            Gestiune = Gestiun;
            rowPropModeId = 0.0;
            rowPropMain = 1.0;
        }
        rowdefBMain_01.Height = new GridLength(rowPropMain, GridUnitType.Star);
        
        mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        // Converts pixels to device-independent units; for example, 1920 px at density 2.0 gives a
        // width of 960 and a median of 480.
        width = mainDisplayInfo.Width / mainDisplayInfo.Density;
        median = width / 2;

        // The card-mode highlight takes precedence; otherwise isList decides whether the orders or
        // the articles button is highlighted.
        if (CardMode == true)
        {
            boxviewMod.IsVisible = true;
            buttonMod_Comenzi.FontAttributes = FontAttributes.None;
            buttonMod_Comenzi.BackgroundColor = Colors.LightGray;
            buttonMod_Comenzi.BorderColor = Colors.Transparent;
            buttonMod_Comenzi.BorderWidth = 0;

            buttonMod_Articole.FontAttributes = FontAttributes.None;
            buttonMod_Articole.BackgroundColor = Colors.LightGray;
            buttonMod_Articole.TextColor = Colors.Black;
            buttonMod_Articole.BorderColor = Colors.Transparent;
            buttonMod_Articole.BorderWidth = 0;

            buttonMod_ComenziCards.FontAttributes = FontAttributes.Bold;
            buttonMod_ComenziCards.BackgroundColor = Colors.DarkGray;
            buttonMod_ComenziCards.TextColor = Colors.Black;
            buttonMod_ComenziCards.BorderColor = Colors.Transparent;
            buttonMod_ComenziCards.BorderWidth = 0;

        }
        else if (isList == false)
        {
            boxviewMod.IsVisible = true;
            buttonMod_Comenzi.FontAttributes = FontAttributes.Bold;
            buttonMod_Comenzi.BackgroundColor = Colors.DarkGray;
            buttonMod_Comenzi.TextColor = Colors.Black;
            buttonMod_Comenzi.BorderColor = Colors.Transparent;
            buttonMod_Comenzi.BorderWidth = 0;

            buttonMod_Articole.FontAttributes = FontAttributes.None;
            buttonMod_Articole.BackgroundColor = Colors.LightGray;
            buttonMod_Articole.TextColor = Colors.Black;
            buttonMod_Articole.BorderColor = Colors.Transparent;
            buttonMod_Articole.BorderWidth = 0;

            buttonMod_ComenziCards.FontAttributes = FontAttributes.None;
            buttonMod_ComenziCards.BackgroundColor = Colors.LightGray;
            buttonMod_ComenziCards.TextColor = Colors.Black;
            buttonMod_ComenziCards.BorderColor = Colors.Transparent;
            buttonMod_ComenziCards.BorderWidth = 0;
        }
        else if (isList == true)
        {
            boxviewMod.IsVisible = true;
            buttonMod_Comenzi.FontAttributes = FontAttributes.None;
            buttonMod_Comenzi.BackgroundColor = Colors.LightGray;
            buttonMod_Comenzi.TextColor = Colors.Black;
            buttonMod_Comenzi.BorderColor = Colors.Transparent;
            buttonMod_Comenzi.BorderWidth = 0;

            buttonMod_Articole.FontAttributes = FontAttributes.Bold;
            buttonMod_Articole.BackgroundColor = Colors.DarkGray;
            buttonMod_Articole.TextColor = Colors.Black;
            buttonMod_Articole.BorderColor = Colors.Transparent;
            buttonMod_Articole.BorderWidth = 0;
            buttonMod_ComenziCards.FontAttributes = FontAttributes.None;
            buttonMod_ComenziCards.BackgroundColor = Colors.LightGray;
            buttonMod_ComenziCards.TextColor = Colors.Black;
            buttonMod_ComenziCards.BorderColor = Colors.Transparent;
            buttonMod_ComenziCards.BorderWidth = 0;

        }
        else
        {
            boxviewMod.IsVisible = false;
            buttonMod_Comenzi.BackgroundColor = Colors.LightGray;
            buttonMod_Comenzi.TextColor = Colors.Black;
            buttonMod_Articole.BackgroundColor = Colors.LightGray;
            buttonMod_Articole.TextColor = Colors.Black;
            buttonMod_ComenziCards.BackgroundColor = Colors.LightGray;
            buttonMod_ComenziCards.TextColor = Colors.Black;
        }

        
        // Once components are loaded, the lower rows get 1 star each and the two lower columns 0.5
        // star each, splitting the area evenly. Otherwise the three content lists are emptied.
        if (AreComponentsLoaded == true)
        {
            rowdefBLeft_01.Height = new GridLength(rowLowerPropModeId, GridUnitType.Star);
            rowdefBRight_01.Height = new GridLength(rowLowerPropModeId, GridUnitType.Star);
            coldefLower01.Width = new GridLength(colLowerProp, GridUnitType.Star);
            coldefLower02.Width = new GridLength(colLowerProp, GridUnitType.Star);
        }
        else
        {

            stacklayoutListaComenzi.Children.Clear();
            stacklayoutListaArticole.Children.Clear();
            stacklayoutLower_Secondary_List.Children.Clear();

        }

        // The gestiune bar is queried again on every call, and then the content for the current
        // mode is loaded.
        GetGestiuni();
        if (isList == false)
        {
            SelectGestiuneCards();
        }
        else
            ListaComenzi();

    }

    /// <summary>
    /// Reads the gestiune definition stored as the description of column COD_GESTIUNE_CARDURI of
    /// table PRODUSE in Firebird's system table RDB$RELATION_FIELDS.
    /// </summary>
    private void GetGestiuni()
    {
        scrollview_Gestiuni.Orientation = ScrollOrientation.Horizontal;
        stacklayoutB_Gestiuni.Orientation = StackOrientation.Horizontal;
        stacklayoutB_Gestiuni.Spacing = 0;

        using (FbConnection conn = new FbConnection(connectionString))
        {
            conn.Open();
            string queryGestiuni = "SELECT RDB$DESCRIPTION AS Descriere FROM RDB$RELATION_FIELDS WHERE RDB$FIELD_NAME = 'COD_GESTIUNE_CARDURI' AND RDB$RELATION_NAME = 'PRODUSE'";

            FbCommand fbCommand = new FbCommand(queryGestiuni, conn);

            using FbDataReader fbDataReader = fbCommand.ExecuteReader();
            if (fbDataReader.HasRows)
            {
                // Only the first row is used. With no rows, Gestiuni keeps whatever value it
                // already had.
                while (fbDataReader.Read())
                {
                    Gestiuni = fbDataReader["Descriere"].ToString();
                    break;
                }
            }
            // The "ʃ" characters are turned into pipes before the text is passed to the decoder.
            // The decoder fills the horizontal bar and wires each entry to BnOnClick.
            Gestiuni = Gestiuni.Replace("ʃ", "|");
            DecodePrintAreasDesc.DecodePrintAreasDescriere(Gestiuni, stacklayoutB_Gestiuni, BnOnClick);
        }

    }

    #endregion
    #region Refresh Size

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // A square size counts as portrait. Every size allocation triggers UpdateNow and therefore
        // a database refresh.
        if (width > height)
        {
            OnPageInOrientation("Landscape");
        }
        else
        {
            OnPageInOrientation("Portrait");
        }
    }

    private void OnPageInOrientation(string name)
    {
        Debug.WriteLine("Orientation:: " + name);
        this.UpdateNow();
    }


    #endregion
}
