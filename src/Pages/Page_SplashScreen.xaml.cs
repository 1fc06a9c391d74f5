/*
 * Runs the startup splash sequence: the constructor records screen metrics and phone or tablet
 * layout settings in Global, and the first OnAppearing walks a progress bar through staged checks.
 * Missing connection settings, no network or a failed Firebird open each send the user to
 * Page_Setari. Otherwise the config table is read to set AllowNegativeStock before
 * Page_Autentificare is pushed.
 */
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui.Storage;
using RentaRia.Classes;
using System.Data;
using Font = Microsoft.Maui.Font;

namespace RentaRia.Pages;


public partial class Page_SplashScreen : ContentPage
{
    private DataTable _dtConfig;
    /// <summary>
    /// Cached config table: a null or row-less cache is reloaded through Global.IncarcaDateConfig,
    /// so an empty result is fetched again on every access.
    /// </summary>
    private DataTable DtConfig
    {
        get
        {
            if (_dtConfig != null && _dtConfig.Rows.Count > 0)
            {
                return _dtConfig;
            }
            else
            {
                _dtConfig = Global.IncarcaDateConfig();
                return _dtConfig;
            }
        }
    }
    /// <summary>
    /// Limits the checks and navigation to the first appearance; later appearances only refresh the
    /// display metrics.
    /// </summary>
    private bool isFirst = true;
    public Page_SplashScreen()
	{
		InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        SetupUI();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance and overwrites the screen values that SetupUI stored in the
        // constructor.
        GetDeviceDisplayInfo();
        if (isFirst)
        {
            isFirst = false;
            //Loading stage: first
            await progressBar.ProgressTo(0.3, 1, Easing.Linear);
            // Without an IP address and database path there is nothing to connect to, so the
            // settings page opens.
            if (Functions.IsNullOrEmpty(Global.IPAdress) || Functions.IsNullOrEmpty(Global.PubLinePath))
            {
                await progressBar.ProgressTo(1, 1, Easing.Linear);
                await Navigation.PushAsync(new Page_Setari());
                return;
            }
            // Unknown access is treated the same as no access.
            if(Connectivity.NetworkAccess == NetworkAccess.None || Connectivity.NetworkAccess == NetworkAccess.Unknown)
            {
                await progressBar.ProgressTo(1, 1, Easing.Linear);
                await Navigation.PushAsync(new Page_Setari());
                return;
            }
            //Loading stage: second - database connection check
            await progressBar.ProgressTo(0.6, 1, Easing.Linear);
            FbConnection firebirdConnection = Global.GetFirebirdConnection(Global.IPAdress, Global.GetDatabasePath());
            // A returned exception signals failure instead of a throw; null means the connection
            // opened.
            Exception exFirebird = Global.OpenConnectionWithTimeout(firebirdConnection);
            if (exFirebird != null)
            {
                await progressBar.ProgressTo(1, 1, Easing.Linear);
                // The error text is shown before redirecting so the user knows which setting to
                // change.
                await this.ShowPopupAsyncEx(exFirebird.Message, EDialogButtons.Accept, "");
                await Navigation.PushAsync(new Page_Setari());
                return;
            }
            // Runs only after the connection check succeeds. The setting is read only when DtConfig
            // returns at least one row.
            DataTable dtConfig = DtConfig;
            if (dtConfig != null && dtConfig.Rows.Count > 0)
                Global.AllowNegativeStock = Global.ParseBoolObject(dtConfig.Rows[0]["allow_negative_stock"]);
            await progressBar.ProgressTo(1, 1, Easing.Linear);
            await Navigation.PushAsync(new Page_Autentificare());
        }

    }

    private void GetDeviceDisplayInfo()
    {
        // Retrieve the DisplayInfo
        var displayInfo = DeviceDisplay.MainDisplayInfo;

        // Access a display's properties
        var width = displayInfo.Width;
        var height = displayInfo.Height;
        var density = displayInfo.Density;
        Global.ScreenWidth = width;
        Global.ScreenHeight = height;
        Global.ScreenDensity = density;
        // Tablets swap width and height, so a 1200 by 1920 display becomes width 1920, height
        // 1200.
        if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
        {
            double aux = Global.ScreenWidth;
            Global.ScreenWidth = Global.ScreenHeight;
            Global.ScreenHeight = aux;
        }
        // The multipliers are computed after the swap, so they use the swapped dimensions.
        Global.UIMultiplierHeight = Global.CalculateUIHeightMultiplier(Global.ScreenDensity, Global.ScreenHeight);
        Global.UIMultiplierWidth = Global.CalculateUIWIdthMultiplier(Global.ScreenDensity, Global.ScreenWidth);
    }

    private void SetupUI()
    {
        // Retrieve the DisplayInfo
        var displayInfo = DeviceDisplay.MainDisplayInfo;

        // Access a display's properties
        var width = displayInfo.Width;
        var height = displayInfo.Height;
        var density = displayInfo.Density;
        Global.ScreenWidth = width;
        Global.ScreenHeight = height;
        Global.ScreenDensity = density;

        
        // Phones swap width and height, use a 1.9 size multiplier and show 2 articles per row;
        // other idioms keep the raw sizes, a multiplier of 1 and 5 per row.
        if(DeviceInfo.Current.Idiom == DeviceIdiom.Phone)
        {
            Global.IsPhone = true;

            double aux = Global.ScreenWidth;
            Global.ScreenWidth = Global.ScreenHeight;
            Global.ScreenHeight = aux;

            Global.SizeMultiplier = 1.9f;

            Global.NumarArticolePerRand = 2;
        }
        else
        {
            Global.IsPhone = false;

            Global.SizeMultiplier = 1f;

            Global.NumarArticolePerRand = 5;
        }
        Global.UIMultiplierHeight = Global.CalculateUIHeightMultiplier(Global.ScreenDensity, Global.ScreenHeight);
        Global.UIMultiplierWidth = Global.CalculateUIWIdthMultiplier(Global.ScreenDensity, Global.ScreenWidth);
    }

}
