/*
 * Implements the login screen. It checks a typed password against a lazily loaded staff table and
 * then opens one of two pages, depending on the operating mode chosen with the two mode buttons.
 * Each time the page appears, it resets the controls and, if the network is reachable, shows an
 * update popup at most once per run. It also shows any error text saved by the previous run. When
 * the page disappears, both cached tables are dropped, so the next login reloads the staff and
 * rights data. The popup fields are shared between OnAppearing, which builds the popup, and the
 * two update handlers, which close it.
 */
using System.Data;
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;

namespace RentaRia.Pages;

public partial class Page_Autentificare : ContentPage
{
    /// <summary>
    /// Set nowhere in this class; the reachability result is kept in a local in OnAppearing
    /// instead.
    /// </summary>
    private bool hasInternetConnection;
    /// <summary>
    /// Backing field for DtOspatari. It is null until first read and is reset to null in
    /// OnDisappearing.
    /// </summary>
    private DataTable _dataOspatari;
    private DataTable _dataOspatariDrepturi;
    /// <summary>
    /// Only one of the two popup fields is filled, chosen by Global.IsPhone. The update button
    /// handlers make the same IsPhone choice to know which popup to close.
    /// </summary>
    private CustomPopupActualizari _customPopupActualizari;
    private CustomPopupActualizariPhone _customPopupActualizariPhone;


    
    #region Lazy Loading System Properties

    /// <summary>
    /// Loads the staff table through Global.IncarcaDateOspatari on first use. A null table or one
    /// with zero rows counts as not loaded, so an empty result is fetched again on every read.
    /// </summary>
    private DataTable DtOspatari
    {
        get
        {
            if (_dataOspatari != null && _dataOspatari.Rows.Count > 0) 
                return _dataOspatari;
            _dataOspatari = Global.IncarcaDateOspatari();
            return _dataOspatari;
        }
    }

    /// <summary>
    /// Same lazy rule as DtOspatari, for the rights rows read in monitoring mode. A table with no
    /// rows is reloaded on each access.
    /// </summary>
    private DataTable DtOspatariDrepturi
    {
        get
        {
            if (_dataOspatariDrepturi is { Rows.Count: > 0 }) 
                return _dataOspatariDrepturi;
            _dataOspatariDrepturi = Global.IncarcaDateOspatariDrepturi();
            return _dataOspatariDrepturi;
        }
    }

    #endregion
    
    
    /// <summary>
    /// The window title and the version label both come from Global.CurrentVersion, so they always
    /// match the running build.
    /// </summary>
    public Page_Autentificare()
	{
        InitializeComponent();
        Title = "PubLine Mobile v" + Global.CurrentVersion;
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        labelVersiuneAplicatie.Text = "v" + Global.CurrentVersion;
        // The version label scales with the width multiplier; with a multiplier of 1.2 the size is
        // 30.
        labelVersiuneAplicatie.FontSize = 25 * Global.UIMultiplierWidth;
        
        entryPassword.IsEnabled = false;  // force unfocus of entry (workaround for iOS keyboard black bar)
        entryPassword.IsEnabled = true;

        // Unfocus runs after the disable/enable toggle so that the page opens without the keyboard
        // raised; OnAppearing later moves focus back to the password entry.
        entryPassword.Unfocus();
        
        SetupUI();
    }

    /// <summary>
    /// Rescales the login controls once, from the constructor. Phones get fixed sizes and a hidden
    /// mode selector. Other devices scale fonts and heights by the global width and height
    /// multipliers.
    /// </summary>
    public void SetupUI()
    {
        labelUVersiuneaCurentaPHONE.Text = "Versiunea curenta: " + Global.CurrentVersion;
        labelUVersiuneaCurenta.Text = "Versiunea curenta: " + Global.CurrentVersion;
        
        // Setup UI: Ajusteaza interfata in functie de rezolutie
        stacklayoutAutentificare.Spacing *= Global.UIMultiplierWidth;

        // On phones both mode buttons are hidden, so the mode in Global.ModOperare cannot be
        // changed from this page and login follows whatever mode is already stored.
        if (Global.IsPhone)
        {
            buttonMod_MonitorizareComenzi.IsVisible = false;
            buttonMod_Restaurant.IsVisible = false;
            
            gridSchimbareMod.BackgroundColor = Colors.Red;
            
            labelParola.FontSize = 15;
            labelParola.Margin = new Thickness(0, 0, 0, 5);
            labelParola.HorizontalOptions = LayoutOptions.Start;
            
            // The entry size is multiplied here, but a few lines later it is set to a fixed 16,
            // and that value wins on phones.
            entryPassword.FontSize *= (Global.UIMultiplierWidth * 1.2f);
            
            buttonAuthenticate.HeightRequest = 50;
            buttonAuthenticate.FontSize = 15;
            
            buttonMod_MonitorizareComenzi.WidthRequest = 200;
            buttonMod_MonitorizareComenzi.FontSize = 13;
            buttonMod_Restaurant.WidthRequest = 150;
            buttonMod_Restaurant.FontSize = 13;
            
            buttonAuthenticate.Margin = new Thickness(0, 0, 0, 0);
            frameEntryPassword.Margin = new Thickness(0, 0, 0, 0);
            entryPassword.FontSize = 16;
            entryPassword.VerticalOptions = LayoutOptions.Center;
        }
        else
        {
            labelParola.FontSize = 20 * Global.UIMultiplierWidth;
            
            // Multiplies the current XAML font size rather than setting it, so the result depends
            // on the value declared in the markup.
            entryPassword.FontSize *= (Global.UIMultiplierWidth * 1.25f);
            
            buttonAuthenticate.HeightRequest = 70 * Global.UIMultiplierHeight;
            buttonAuthenticate.FontSize = 18 * Global.UIMultiplierWidth;
        }
    }
    

    /// <summary>
    /// Runs on every return to this page, including after logging out of a later page, so it
    /// re-enables the login controls that a successful login left disabled. The update popup is
    /// guarded by a global flag so it appears only once per run. The saved error file is deleted
    /// after display, so each error is shown once.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        DatabaseCache.ClearCache();

        // Setup Event Completed pentru entryPassword
        entryPassword.Completed -= EntryPassword_Completed;
        // Removing before adding keeps exactly one Completed handler, because OnAppearing runs
        // each time the page is shown and would otherwise stack handlers.
        entryPassword.Completed += EntryPassword_Completed;

        labelParola.IsEnabled = true;
        entryPassword.IsEnabled = true;
        buttonAuthenticate.IsEnabled = true;
        buttonAuthenticate.Background = Colors.LightGray;

        // Setup modul de operare
        if (Global.ModOperare == EModOperare.Restaurant)
        {
            // Highlights the active mode button; the same styling is repeated in the two mode
            // click handlers, and the three places must stay in step.
            buttonMod_Restaurant.Background = Global.TryGetColor("Saga");
            buttonMod_Restaurant.TextColor = Colors.White;
            
            buttonMod_MonitorizareComenzi.Background = Colors.LightGray;
            buttonMod_MonitorizareComenzi.TextColor = Colors.Black;

            buttonMod_Restaurant.FontAttributes = FontAttributes.Bold;
            buttonMod_MonitorizareComenzi.FontAttributes = FontAttributes.None;
        }
        else
        {
            buttonMod_Restaurant.Background = Colors.LightGray;

            buttonMod_MonitorizareComenzi.Background = Global.TryGetColor("Saga");
            
            buttonMod_Restaurant.FontAttributes = FontAttributes.None;
            buttonMod_MonitorizareComenzi.FontAttributes = FontAttributes.Bold;
        }
        
        
        // Verifica daca exista actualizari
        var canCheckUpdates = await HasInternetConnection();
        // Skips the whole update check when offline, so GetAppUpdates is never called without a
        // reachable network.
        if (canCheckUpdates)
        {
            try
            {
                await UpdateInfo.GetAppUpdates();

                // An update list that is null or empty shows nothing and leaves the flag unset, so
                // the check repeats on the next appearance until a popup is actually shown.
                if (UpdateInfo.ListaActualizari is { Count: > 0 } && !Global.ShowedUpdateWindowOnStartup)
                {
                    // Verifica daca exista actualizare CRITICA
                    // Daca exista, nu mai arata optiunea de "Continua cu versiunea curenta"
                    bool existaUpdateCritic = false;
                    // Any single entry marked CriticalUpdate is enough; it makes the popup hide
                    // the option to continue with the current version.
                    Actualizare Update = UpdateInfo.ListaActualizari.Where(x => x.UpdateChoice == UpdateChoice.CriticalUpdate).FirstOrDefault();
                    if (Update != null)
                        existaUpdateCritic = true;
                    
                    if (Global.IsPhone)
                    {
                        _customPopupActualizariPhone = new CustomPopupActualizariPhone(existaUpdateCritic);
                        // Both popup buttons are forwarded to this page's handlers, which close
                        // the popup through the field set just above.
                        _customPopupActualizariPhone.ButtonActualizariDescarcaPHONE.Clicked += (s, e) => { buttonActualizariDescarca_Clicked(s, e); };
                        _customPopupActualizariPhone.ButtonActualizariInchidePHONE.Clicked += (s, e) => { buttonActualizariInchide_Clicked(s, e); };
                    
                        for (int i = 0; i < UpdateInfo.ListaActualizari.Count; i++)
                        {
                            _customPopupActualizariPhone.StacklayoutUpdateuriPHONE.Children.Add(GetUpdateGrid(UpdateInfo.ListaActualizari[i]));
                        }

                        // Awaiting the popup means the admin check and the flag below run only
                        // after the popup is closed.
                        var resultPhone = await this.ShowPopupAsync(_customPopupActualizariPhone);
                    }
                    else
                    {
                        _customPopupActualizari = new CustomPopupActualizari(existaUpdateCritic);
                        _customPopupActualizari.ButtonActualizariDescarca.Clicked += (s, e) => { buttonActualizariDescarca_Clicked(s, e); };
                        _customPopupActualizari.ButtonActualizariInchide.Clicked += (s, e) => { buttonActualizariInchide_Clicked(s, e); };

                        for (int i = 0; i < UpdateInfo.ListaActualizari.Count; i++)
                        {
                            _customPopupActualizari.StacklayoutUpdateuri.Add(GetUpdateGrid(UpdateInfo.ListaActualizari[i]));
                        }

                        var result = await this.ShowPopupAsync(_customPopupActualizari);
                    }

                    // Daca nu utilizatorul nu e admin, are dezactivat buton de actualizare
                    if (User.IsAdmin == false)
                    {
                        buttonActualizariDescarca.IsEnabled = false;
                        labelInfoAdmin.IsVisible = true;
                    }

                    // Set only after a popup has been shown and closed, so a failure while loading
                    // updates leaves the check eligible to run again on the next appearance.
                    Global.ShowedUpdateWindowOnStartup = true;
                }
            }
            catch (Exception ex)
            {
                Functions.ShowPopupAsyncEx("A aparut o eroare la preluarea actualizarilor!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "");
            }
        }

        // Verifica daca la ultima accesare a programului s-a produs o eroare, si daca da, afiseaza error message
        string stareerori = string.Empty;
        // Reads the error file that the previous run may have written. An empty file is neither
        // shown nor deleted.
        if (File.Exists(Global.ErrorsFilePath))
        {
            stareerori = File.ReadAllText(Global.ErrorsFilePath);
            if (!string.IsNullOrEmpty(stareerori))
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la ultima accesare a aplicatiei!" + Environment.NewLine + stareerori, EDialogButtons.Accept, "Eroare");
                
                File.Delete(Global.ErrorsFilePath);
            }
        }

        // Focus is requested last, after any popups have closed, so the keyboard opens for the
        // password.
        entryPassword.Focus();
    }


    /// <summary>
    /// Pressing the keyboard's completion key runs the same login as the button, with the same
    /// sender and arguments.
    /// </summary>
    private void EntryPassword_Completed(object sender, EventArgs e)
    {
        buttonAuthenticate_Clicked(sender, e);
    }


    /// <summary>
    /// Drops both cached tables, so the next login after returning here reloads staff and rights. A
    /// password or rights change made elsewhere is then picked up.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        _dataOspatari?.Clear();
        _dataOspatariDrepturi?.Clear();
        _dataOspatari = null;
        _dataOspatariDrepturi = null;
    }

    
    /// <summary>
    /// Returns false right away when the device reports no connection. Otherwise it probes a remote
    /// host on port 80 with a 3000 ms timeout.
    /// </summary>
    private async Task<bool> HasInternetConnection()
    {
        string URL = "http://www.google.com";
        var current = Plugin.Connectivity.CrossConnectivity.Current;

        if (!current.IsConnected)
            return false;

        return await current.IsRemoteReachable(URL, 80, 3000);
    }

    
    /// <summary>
    /// Builds one entry of the update list: a light gray box spanning all rows as background, then
    /// version, date and details in three rows. The first two rows have fixed heights scaled by
    /// SizeMultiplier and UIMultiplierHeight; the details row sizes to its text.
    /// </summary>
    private Grid GetUpdateGrid(Actualizare update)
    {
        Grid grid = new Grid() { RowSpacing = 3 };
        // With both multipliers at 1 the rows are 30 and 25 units tall; at 1.5 and 1.2 the first
        // becomes 54.
        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30 * Global.SizeMultiplier * Global.UIMultiplierHeight, GridUnitType.Absolute) });
        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25 * Global.SizeMultiplier * Global.UIMultiplierHeight, GridUnitType.Absolute) });
        grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

        BoxView linia = new BoxView() { Color = Colors.LightGray };

        Label labelVersiune = new Label() { Text = "Versiunea " + update.Versiune, TextColor = Colors.Black, Margin = new Thickness(8 * Global.SizeMultiplier * Global.UIMultiplierWidth, 3 * Global.SizeMultiplier * Global.UIMultiplierHeight, 8 * Global.SizeMultiplier * Global.UIMultiplierWidth, 1 * Global.SizeMultiplier * Global.UIMultiplierHeight), FontSize = 24 * Global.SizeMultiplier * Global.UIMultiplierWidth, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
        // Only the date part of update.Data is shown, formatted with the current culture's short
        // date pattern.
        Label labelData = new Label() { Text = "Data: " + update.Data.Date.ToShortDateString(), TextColor = Colors.Black, Margin = new Thickness(8 * Global.SizeMultiplier * Global.UIMultiplierWidth, 0, 8 * Global.SizeMultiplier * Global.UIMultiplierWidth, 1 * Global.SizeMultiplier * Global.UIMultiplierHeight), FontSize = 18 * Global.SizeMultiplier * Global.UIMultiplierWidth, VerticalOptions = LayoutOptions.Center };
        Label labelDetalii = new Label() { Text = update.Detalii, TextColor = Colors.Black, Margin = new Thickness(8 * Global.SizeMultiplier * Global.UIMultiplierWidth, 5 * Global.SizeMultiplier * Global.UIMultiplierHeight, 8 * Global.SizeMultiplier * Global.UIMultiplierWidth, 15 * Global.SizeMultiplier * Global.UIMultiplierHeight), FontSize = 16 * Global.SizeMultiplier * Global.UIMultiplierWidth };

        grid.Add(linia, 0, 0);
        grid.SetColumnSpan(linia, 3);
        grid.SetRowSpan(linia, 3);
        
        grid.Add(labelVersiune, 0, 0);
        grid.SetColumnSpan(labelVersiune, 1);
        grid.Add(labelData, 0, 1);
        grid.SetColumnSpan(labelDetalii, 1);
        grid.Add(labelDetalii, 0, 2);
        grid.SetColumnSpan(labelDetalii, 1);

        return grid;
    }

    
    /// <summary>
    /// Login flow. It requires network access, disables input and shows the spinner, then encrypts
    /// the typed text and looks it up in DtOspatari. It then loads the user and opens Page_Mese in
    /// Restaurant mode. In any other mode it opens Page_Bucatarie only for admins or users with the
    /// monitoring right. Each failure path restores the button text and the controls before
    /// returning.
    /// </summary>
    private async void buttonAuthenticate_Clicked(object sender, EventArgs e)
    {
        // Unknown is treated like no network, so login is refused when connectivity cannot be
        // determined.
        if (Connectivity.NetworkAccess == NetworkAccess.None || Connectivity.NetworkAccess == NetworkAccess.Unknown)
        {
            // Verifica conexiunea la Internet
            await this.ShowPopupAsyncEx("Dispozitivul nu este conectat la retea!", EDialogButtons.Accept, "");
            return;
        }
        
        int codEroare = 0;
        Exception exp = null;
        try
        {
            labelParola.IsEnabled = false;
            entryPassword.IsEnabled = false;
            buttonAuthenticate.Text = "";
            activityIndicator.IsVisible = true;
            // The short delay lets the UI loop draw the disabled entry and the spinner before the
            // synchronous table work starts.
            await Task.Delay(10);

            if (Functions.IsNullOrEmpty(entryPassword.Text))
            {
                await this.ShowPopupAsyncEx("Introduceti parola!", EDialogButtons.Accept, "");
                buttonAuthenticate.Text = "AUTENTIFICARE";
                activityIndicator.IsVisible = false;
                entryPassword.Text = String.Empty;

                EnableUI();
                
                return;
            }

            // Stored passwords are compared in their encrypted form with a leading "#" added. For
            // example, if EncryptStringAES returns "Xy==", the first pass looks for "#Xy==" in the
            // parola column.
            string parolaIntrodusa = "#" + Global.EncryptStringAES(entryPassword.Text, Global.EncryptedKey);
            DataRow rowOspatarCurent = null;

            // Verifica daca parola este pentru admin sau un user
            foreach (DataRow row in DtOspatari.Rows)
            {
                // Stored values are trimmed before comparing, so padding in the database column
                // does not block a match. The first matching row wins.
                if (parolaIntrodusa == row["parola"].ToString()?.Trim())
                {
                    rowOspatarCurent = row;
                    break;
                }
            }

            labelInfoAdmin.IsVisible = false;
            // Daca nu s-a gasit nicio parola pentru admin/user, mai verifica o data fara primul caracter (diez)
            if (rowOspatarCurent == null)
            {
                // The second pass drops the "#" and matches rows stored without the prefix. A
                // password therefore matches whether or not the stored value carries the "#".
                foreach (DataRow row in DtOspatari.Rows)
                {
                    if (parolaIntrodusa.Substring(1) == row["parola"].ToString().Trim())
                    {
                        rowOspatarCurent = row; 
                        break;
                    }
                }

                if (rowOspatarCurent == null)
                {
                    await this.ShowPopupAsyncEx("Parola gresita!", EDialogButtons.Accept, "");
                    buttonAuthenticate.Text = "AUTENTIFICARE";
                    activityIndicator.IsVisible = false;
                    entryPassword.Focus();
                    EnableUI();
                    return;
                }
            }

            // User.LoadUser sets the session from the matched row; IsAdmin and Cod, which the
            // rights check below uses, are read from User after this call.
            User.LoadUser(rowOspatarCurent);
            
            // Mod Operare: Restaurant
            if (Global.ModOperare == EModOperare.Restaurant)
            {
                await Navigation.PushAsync(new Page_Mese());
            }
            // Mod Operare: Monitorizare Comenzi
            else  
            {
                // Verifica daca userul logat este admin sau are drepturi pentru operare modul de monitorizare a comenzilor
                bool areAccesLaMesele = false;
                if (User.IsAdmin)
                {
                    areAccesLaMesele = true;
                }
                else
                {
                    // Scans every rights row without stopping early. Access is granted when any
                    // row has this user's code, the monitoring menu key and an acces value that
                    // ParseBoolObject reads as true. No matching row means no access.
                    foreach (DataRow row in DtOspatariDrepturi.Rows)
                    {
                        // Convert.ToInt32 throws on a DBNull or non-numeric code; that lands in
                        // the catch below and is reported as an error.
                        if (System.Convert.ToInt32(row["cod_ospatar"]) == User.Cod)
                        {
                            if (row["meniu"].ToString() == "toolStripMenuItem_MonitorizareComenzi")
                            {
                                if (Global.ParseBoolObject(row["acces"]))
                                {
                                    areAccesLaMesele = true;
                                }
                            }
                        }
                    }
                }

                if (areAccesLaMesele)
                {
                    // After a successful push the controls stay disabled; OnAppearing re-enables
                    // them when the user comes back to this page.
                    await Navigation.PushAsync(new Page_Bucatarie());
                }
                else
                {
                    await this.ShowPopupAsyncEx($"Utilizatorul '{User.Nume}' nu are acces la modul de monitorizare al comenzilor!", EDialogButtons.Accept, "");
                    buttonAuthenticate.Text = "AUTENTIFICARE";
                    activityIndicator.IsVisible = false;
                    EnableUI();
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            exp = ex;
            codEroare = 1;
        }

        // Errors are recorded in the catch and handled here, so the popup is awaited outside the
        // catch block. Code 1 shows the full exception text and re-enables every control.
        switch (codEroare)
        {
            case 1:
                await this.ShowPopupAsyncEx(exp.ToString(), EDialogButtons.Accept, "");

                buttonAuthenticate.Text = "AUTENTIFICARE";
                activityIndicator.IsVisible = false;
                labelParola.IsEnabled = true;
                entryPassword.IsEnabled = true;
                buttonAuthenticate.IsEnabled = true;
                buttonMod_Restaurant.IsEnabled = true;
                buttonMod_MonitorizareComenzi.IsEnabled = true;

                break; 
        }
        
        // Reached after a successful navigation or a handled error. It resets the button and
        // spinner and clears the typed password, so it is not left in the entry.
        buttonAuthenticate.Text = "AUTENTIFICARE";
        activityIndicator.IsVisible = false;
        entryPassword.Text = String.Empty;
    }


    /// <summary>
    /// Re-enables the password entry, the login button and both mode buttons. Failed-login paths
    /// call it after restoring the button text and hiding the spinner.
    /// </summary>
    void EnableUI()
    {
        labelParola.IsEnabled = true;
        entryPassword.IsEnabled = true;
        buttonAuthenticate.IsEnabled = true;
        buttonMod_Restaurant.IsEnabled = true;
        buttonMod_MonitorizareComenzi.IsEnabled = true;
    }


    /// <summary>
    /// Opens the download link in the system launcher, closes whichever popup matches the device
    /// type, then ends the process with exit code 0 so the new package can be installed.
    /// </summary>
    private async void buttonActualizariDescarca_Clicked(object sender, EventArgs e)
    {
        await Launcher.OpenAsync(new Uri(@"https://updates.example/programe/RentaRia.apk"));
        if (Global.IsPhone)
        {
            _customPopupActualizariPhone.Close();
        }
        else
        {
            _customPopupActualizari.Close();
        }
        Environment.Exit(0);
    }

    
    /// <summary>
    /// Closes the popup for the current device type without starting a download. The field it uses
    /// must have been set by OnAppearing for that device type.
    /// </summary>
    public async void buttonActualizariInchide_Clicked(object sender, EventArgs e)
    {
        if (Global.IsPhone)
        {
            _customPopupActualizariPhone.Close();
        }
        else
        {
            _customPopupActualizari.Close();
        }
    }
    
    
    /// <summary>
    /// Stores Restaurant as the mode, so the next login opens Page_Mese, then moves focus back to
    /// the password entry.
    /// </summary>
    private void ButtonMod_Restaurant_Clicked(object sender, EventArgs e)
    {
        Global.ModOperare = EModOperare.Restaurant;
        
        buttonMod_Restaurant.Background = Global.TryGetColor("Saga");
        buttonMod_Restaurant.TextColor = Colors.White;
        
        buttonMod_MonitorizareComenzi.Background = Colors.LightGray;
        buttonMod_MonitorizareComenzi.TextColor = Colors.Black;

        buttonMod_Restaurant.FontAttributes = FontAttributes.Bold;
        buttonMod_MonitorizareComenzi.FontAttributes = FontAttributes.None;

        entryPassword.Focus();
    }

    
    private void ButtonMod_MonitorizareComenzi_Clicked(object sender, EventArgs e)
    {
        // Stores monitoring mode, so the next login goes through the rights check before opening
        // Page_Bucatarie.
        Global.ModOperare = EModOperare.MonitorizareComenzi;
        
        buttonMod_Restaurant.Background = Colors.LightGray;
        buttonMod_Restaurant.TextColor = Colors.Black;
        
        buttonMod_MonitorizareComenzi.Background = Global.TryGetColor("Saga");
        buttonMod_MonitorizareComenzi.TextColor = Colors.White;

        buttonMod_Restaurant.FontAttributes = FontAttributes.None;
        // The Bold flag is added to the existing attributes rather than replacing them, unlike the
        // Restaurant handler.
        buttonMod_MonitorizareComenzi.FontAttributes |= FontAttributes.Bold;
        
        entryPassword.Focus();
    }

    
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Hacky Fix: Force unfocus, si schimba flag IsEnabled
        // Face ca procesul sa detecteze focus pe entry, fara a exista keyboard input
        // Scopul este de a evita necesitatea exitului din aplicatie, urmat de restart
        // Bug Workaround
        entryPassword.IsEnabled = false;  
        // Toggling IsEnabled makes the entry accept focus again without requiring the app to be
        // closed and restarted.
        entryPassword.IsEnabled = true;
    }
}
