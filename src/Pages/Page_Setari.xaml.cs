/*
 * Connection settings page: the user enters a server address and a database path, and a tap on the
 * connect button, or Completed on the path entry, runs buttonConectare_Clicked. That handler
 * checks the inputs and the network state, then awaits Conectare, which opens a Firebird
 * connection and hands back any failure as a returned Exception instead of throwing it. On success
 * the page stores the new settings in Global and pushes Page_Autentificare. OnAppearing resets the
 * controls and drops the cached configuration table each time the page is shown again.
 */
using System;
using System.Threading.Tasks;
using RentaRia.CustomControls;
using RentaRia.Classes;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace RentaRia.Pages;

public partial class Page_Setari : ContentPage
{
    /// <summary>
    /// Cached configuration table read through DtConfig; OnAppearing clears and nulls it so each
    /// connect attempt reloads it.
    /// </summary>
    private System.Data.DataTable _dtConfig;
    /// <summary>
    /// Set after the first non-phone font scaling, because that scaling multiplies the current size
    /// and would compound on every appearance.
    /// </summary>
    private bool _entryFontsScaled;
    public Page_Setari()
    {
        InitializeComponent();
        Title = "Publine Mobile";
        BindingContext = this;
        // Clears the shared database cache each time the page is created, so nothing cached from
        // an earlier connection is reused.
        DatabaseCache.ClearCache();

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        labelVersiune.Text = "v" + Global.CurrentVersion;
        labelVersiune.FontSize = 25.0f * Global.UIMultiplierWidth;
        // Completed chains the fields: Enter in the address moves focus to the path, and Enter in
        // the path starts the connect attempt.
        entryIP.Completed += (s, e) => { entryPath.Focus(); };
        entryPath.Completed += (s, e) => { buttonConectare_Clicked(s, e); };
        entryIP.Text = Global.IPAdress;
        entryPath.Text = Global.PubLinePath;
        labelInstructiuni.IsEnabled = true;
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        labelAdresaIP.IsEnabled = true;
        labelCale.IsEnabled = true;
        entryIP.IsEnabled = true;
        entryPath.IsEnabled = true;
        buttonConectare.IsEnabled = true;

        labelAdresaIP.IsVisible = true;
        labelCale.IsVisible = true;
        entryIP.IsVisible = true;
        entryPath.IsVisible = true;
        buttonConectare.IsVisible = true;
        activityIndicator.IsVisible = false;
        buttonConectare.Text = "Conectare";

        // Non-phone layouts scale the XAML font sizes, while phones get absolute sizes and
        // margins, so repeating the phone branch does not compound.
        if (!Global.IsPhone)
        {
            if (!_entryFontsScaled)
            {
                // Example: a size of 14 with multiplier 1 becomes 16.8, and without the flag a
                // second appearance would make it 20.16.
                entryIP.FontSize *= Global.UIMultiplierWidth * 1.2f;
                entryPath.FontSize *= Global.UIMultiplierWidth * 1.2f;
            }
            _entryFontsScaled = true;
        }
        else
        {
            gridMain.Padding = new Thickness(15f * Global.UIMultiplierWidth, 0);
            labelAdresaIP.Margin = new Thickness(30f * Global.UIMultiplierWidth, 5, 0, 0);
            labelCale.Margin = new Thickness(30f * Global.UIMultiplierWidth, 5, 0, 0);
            labelAdresaIP.FontSize = 15f * Global.SizeMultiplier * Global.UIMultiplierHeight;
            labelCale.FontSize = 15f * Global.SizeMultiplier * Global.UIMultiplierHeight;
            entryIP.VerticalOptions = LayoutOptions.Center;
            entryPath.VerticalOptions = LayoutOptions.Center;

            borderIP.Margin = new Thickness(30f * Global.UIMultiplierWidth, 0, 0,0);
            borderPath.Margin = new Thickness(30f * Global.UIMultiplierWidth, 0, 0, 0);
            entryIP.FontSize = 14f * Global.SizeMultiplier * Global.UIMultiplierHeight;
            entryPath.FontSize = 14f * Global.SizeMultiplier * Global.UIMultiplierHeight;

            buttonConectare.BackgroundColor = Colors.LightGray;
            buttonConectare.Margin = new Thickness(75, 0, 75, 0);
            buttonConectare.HeightRequest = 50;
            buttonConectare.FontSize = 15;

            labelInstructiuni.BackgroundColor = Colors.LightGray;
            labelInstructiuni.Margin = new Thickness(50, 10, 50, 0);
            labelInstructiuni.BackgroundColor = Colors.White;
            labelInstructiuni.Padding = 0;
            labelInstructiuni.HeightRequest = 50;
            labelInstructiuni.FontSize = 15;

            buttonConectare.Text = "Conectare";
        }

        // Dropping the table forces DtConfig to query the configuration again on the next connect.
        _dtConfig?.Clear();
        _dtConfig = null;

    }

    /// <summary>
    /// Reloads through Global.IncarcaDateConfig while the cache is null or has no rows. An empty
    /// result is fetched again on every access, and the later Rows[0] read then throws inside
    /// Conectare's try.
    /// </summary>
    private System.Data.DataTable DtConfig => _dtConfig != null && _dtConfig.Rows.Count > 0 ? _dtConfig : _dtConfig = Global.IncarcaDateConfig();

    public System.Windows.Input.ICommand TapCommand(string url) => new Command<string>(async a => await Launcher.OpenAsync(a));

    private async void buttonConectare_Clicked(System.Object sender, System.EventArgs e)
    {
        if (Functions.IsNullOrEmpty(entryIP.Text))
        {
            await this.ShowPopupAsyncEx("Adresa IP nu a fost introdusa!", EDialogButtons.Accept, "Conexiunea a esuat!");
            entryIP.Focus();
            return;
        }

        if (Functions.IsNullOrEmpty(entryPath.Text))
        {
            await this.ShowPopupAsyncEx("Calea nu a fost introdusa!", EDialogButtons.Accept, "Conexiunea a esuat!");
            entryPath.Focus();
            return;
        }

        // Both None and Unknown count as offline, so the attempt stops before any connection is
        // tried.
        if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.None || Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Unknown)
        {
            await this.ShowPopupAsyncEx("Dispozitivul nu este conectat la retea!", EDialogButtons.Accept, "");
            return;
        }

        buttonConectare.Text = "";
        activityIndicator.IsVisible = true;

        // The short delay yields so the cleared button text and the spinner render before
        // Conectare runs its blocking connection work.
        await Task.Delay(10);

        var exception = await Conectare();
        // On failure the button text and spinner are restored here. On success they stay changed
        // until OnAppearing resets them when the user returns.
        if (exception != null)
        {
            await this.ShowPopupAsyncEx("Verificati datele introduse." + Environment.NewLine + Global.GetFullErrorMessage(exception), EDialogButtons.Accept, "Conexiunea a esuat!");
            buttonConectare.Text = "Conectare";
            activityIndicator.IsVisible = false;
            return;
        }

        await Navigation.PushAsync(new Page_Autentificare());
    }

    private async Task<Exception> Conectare()
    {
        try
        {
            // The disabling is queued to the main thread, so it may apply after the connection
            // work below has started.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                labelAdresaIP.IsEnabled = false;
                labelCale.IsEnabled = false;
                entryIP.IsEnabled = false;
                buttonConectare.IsEnabled = false;
                labelInstructiuni.IsEnabled = false;
            });

            // Builds the connection from the current entry texts, not from the stored Global
            // values.
            var firebirdConn = Global.GetFirebirdConnection(entryIP.Text, Global.GetDatabasePath(entryPath.Text));
            var exception = Global.OpenConnectionWithTimeout(firebirdConn);
            if (exception != null)
                return exception;

            // Settings are stored only after the connection opens. A changed address or path also
            // resets the operating mode to Restaurant and clears the monitoring and serving
            // defaults, because those belong to the previous database.
            if (entryIP.Text != Global.IPAdress || entryPath.Text != Global.PubLinePath)
            {
                Global.IPAdress = entryIP.Text;
                Global.PubLinePath = entryPath.Text;

                Global.ModOperare = EModOperare.Restaurant;
                Global.DefaultGestiuneMonitorizare = string.Empty;
                Global.DefaultModMonitorizare = string.Empty;
                Global.DefaultSpatiuServire = string.Empty;
            }

            // Reads allow_negative_stock from the first configuration row. A missing row or column
            // throws and is returned by the catch below.
            Global.AllowNegativeStock = Global.ParseBoolObject(DtConfig.Rows[0]["allow_negative_stock"]);

            return null;
        }
        catch (Exception ex)
        {
            return ex;
        }
        finally
        {
            // Runs on every exit path, including success and failure, so the controls are enabled
            // again.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                labelAdresaIP.IsEnabled = true;
                labelCale.IsEnabled = true;
                entryIP.IsEnabled = true;
                entryPath.IsEnabled = true;
                buttonConectare.IsEnabled = true;
                labelInstructiuni.IsEnabled = true;
            });
        }
    }

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        await Launcher.OpenAsync(new Uri("https://forum.example/viewtopic.php?f=18&t=16992"));
    }
}
