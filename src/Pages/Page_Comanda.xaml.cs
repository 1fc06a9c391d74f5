/*
 * Drives the order screen for the currently selected table, reading and writing the shared order
 * cache in DatabaseCacheMasa.DtComenziMasa and the order-line table _dtArticoleMasa.
 * IndexComandaSelectata picks the order that is shown, and most methods index into the cache with
 * it. Lookup tables such as groups, stores, config, waiters and clients are loaded on first use
 * and kept. OnAppearing chooses the order, loads lines and buttons, and restores the client
 * discount. PickerComanda_UpdateComanda switches the shown order and moves a Firebird event
 * listener to it, which runs ExecuteUpdateComanda when the database signals the order.
 * ActualizeazaValoareComanda recomputes an order's totals from its lines and writes them back.
 */
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Platform;
using Plugin.Connectivity;
using RentaRia.Classes;
using RentaRia.Classes;
using RentaRia.CustomControls;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using static Microsoft.Maui.ApplicationModel.Permissions;
using static System.Runtime.InteropServices.JavaScript.JSType;
using static RentaRia.Classes.Global;

namespace RentaRia.Pages
{
    public partial class Page_Comanda : ContentPage
    {
        /// <summary>
        /// Backing fields for the lazy Dt* properties below. A null or empty table counts as not
        /// loaded.
        /// </summary>
        DataTable _dataClienti;
        DataTable _dataConfig;
        DataTable _dataGestiuni;
        DataTable _dataGrupeArticole;
        DataTable _dataGrupeSpecificatii;
        DataTable _dataMeseOspatari;
        DataTable _dataOspatari;

        /// <summary>
        /// True until the first OnAppearing finishes its one-time branch. That branch subscribes to
        /// connectivity and selects the initial order.
        /// </summary>
        bool firstLoad = true;
        /// <summary>
        /// Event listener for the order on screen, replaced each time PickerComanda_UpdateComanda
        /// is asked to refresh monitoring.
        /// </summary>
        FbRemoteEvent fbEvent_UpdateComanda;
        Image imagePageBack;
        Image imagePageForward;
        /// <summary>
        /// Started in the constructor and restarted from zero by ResetTimer_UpdateComanda, so its
        /// elapsed time is the time since the last reset.
        /// </summary>
        Stopwatch swEventUpdateComanda_Cooldown;

        /// <summary>
        /// A row position in DtComenziMasa, not the order id. OnAppearing derives it from
        /// Global.IdComandaSelectata.
        /// </summary>
        private int IndexComandaSelectata { get; set; }
        private bool IsComandaCreata { get; set; }
        private decimal ProcentDiscountTotal { get; set; }
        /// <summary>
        /// Loaded on first read through Global.IncarcaDateArticoleGrupe. Because an empty table is
        /// treated like null, an empty result is fetched again on every read.
        /// </summary>
        private DataTable DtArticoleGrupe
        {
            get
            {
                if (_dataGrupeArticole != null && _dataGrupeArticole.Rows.Count > 0)
                    return _dataGrupeArticole;
                else
                {
                    _dataGrupeArticole = Global.IncarcaDateArticoleGrupe();
                    return _dataGrupeArticole;
                }
            }
        }
        /// <summary>
        /// Same lazy pattern, loaded through Global.IncarcaDateGestiuni.
        /// </summary>
        private DataTable DtGestiuni
        {
            get
            {
                if (_dataGestiuni != null && _dataGestiuni.Rows.Count > 0)
                    return _dataGestiuni;
                else
                {
                    _dataGestiuni = Global.IncarcaDateGestiuni();
                    return _dataGestiuni;
                }
            }
        }
        /// <summary>
        /// Same lazy pattern, loaded through Global.IncarcaDateGrupeSpecificatii.
        /// </summary>
        private DataTable DtGrupeSpecificatii
        {
            get
            {
                if (_dataGrupeSpecificatii != null && _dataGrupeSpecificatii.Rows.Count > 0)
                    return _dataGrupeSpecificatii;
                else
                {
                    _dataGrupeSpecificatii = Global.IncarcaDateGrupeSpecificatii();
                    return _dataGrupeSpecificatii;
                }
            }
        }
        /// <summary>
        /// Same lazy pattern, loaded through Global.IncarcaDateConfig.
        /// </summary>
        private DataTable DtConfig
        {
            get
            {
                if (_dataConfig != null && _dataConfig.Rows.Count > 0)
                    return _dataConfig;
                else
                {
                    _dataConfig = Global.IncarcaDateConfig();
                    return _dataConfig;
                }
            }
        }

        /// <summary>
        /// Loaded with Global.GetDataTable("clienti"). SetupUI clones its schema, and OnAppearing
        /// searches it by client code.
        /// </summary>
        private DataTable DtClienti
        {
            get
            {
                if (_dataClienti != null && _dataClienti.Rows.Count > 0)
                    return _dataClienti;
                else
                {
                    _dataClienti = Global.GetDataTable("clienti");
                    return _dataClienti;
                }
            }
        }

        /// <summary>
        /// Returns every order row of the current table whose data_comanda falls in the range
        /// chosen on the two history date pickers.
        /// </summary>
        private DataTable IncarcaIstoric()
        {
            DataTable dtIstoric = new DataTable();
            FbCommand selectIstoric = Global.GetCommand();
            selectIstoric.CommandText = "SELECT * from comenzi where cod_masa = @cod_masa and data_comanda >= @data_i and data_comanda < @data_sf";
            selectIstoric.Parameters.Add("@cod_masa", FbDbType.Integer).Value = Global.CodMasaCurenta;
            selectIstoric.Parameters.Add("@data_i", FbDbType.Date).Value = datepickerIstoricMasa_DataInitiala.Date;
            // Adding one day to the end date and comparing with < makes the whole last day count.
            // Picking day D in both pickers gives the window from D at midnight up to, but not
            // including, D+1 at midnight.
            selectIstoric.Parameters.Add("@data_sf", FbDbType.Date).Value = datepickerIstoricMasa_DataFinala.Date.Value.AddDays(1);
            // MissingSchemaAction.Add builds the columns from the query. With
            // AcceptChangesDuringFill false, the filled rows keep the Added row state.
            FbDataAdapter adapterIstoric = new FbDataAdapter { SelectCommand = selectIstoric, MissingSchemaAction = MissingSchemaAction.Add, AcceptChangesDuringFill = false };
            adapterIstoric.Fill(dtIstoric);
            Functions.CloseConnection(selectIstoric);
            return dtIstoric;
        }

        private DataTable DtOspatari
        {
            get
            {
                if (_dataOspatari != null && _dataOspatari.Rows.Count > 0)
                    return _dataOspatari;
                else
                {
                    _dataOspatari = Global.IncarcaDateOspatari();
                    return _dataOspatari;
                }
            }
        }
        private DataTable DtMeseOspatari
        {
            get
            {
                if (_dataMeseOspatari != null && _dataMeseOspatari.Rows.Count > 0)
                    return _dataMeseOspatari;
                else
                {
                    _dataMeseOspatari = Global.IncarcaDateMeseOspatari();
                    return _dataMeseOspatari;
                }
            }
        }

        /// <summary>
        /// Group and store filters start at "TOATE".
        /// </summary>
        string filtruDenumireGrupa = "TOATE";
        string filtruDenumireGestiune = "TOATE";
        bool discountArticol = true;
        bool discountValoric = true;
        /// <summary>
        /// Starts at -1, which is not a valid row index.
        /// </summary>
        int transferaArticol_ComandaSelectata = -1;
        int transferComanda_SpatiuServireSelectat = 1;
        bool showArticole = true;
        public int PaginaCurenta = 1;

        /// <summary>
        /// Builds one editing bar per EBaraEditare state before SetupUI runs. It then starts the
        /// cooldown stopwatch and greys out the order picker when the table has at most one order.
        /// </summary>
        public Page_Comanda()
        {
            InitializeComponent();

            BaraEditare_Normal = GetGridBaraEditare(EBaraEditare.Normal);
            BaraEditare_Comandat = GetGridBaraEditare(EBaraEditare.Comandat);
            BaraEditare_Preparat = GetGridBaraEditare(EBaraEditare.Preparat);
            BaraEditare_Servit = GetGridBaraEditare(EBaraEditare.Servit);
            BaraEditare_Discount = GetGridBaraEditare(EBaraEditare.Discount);

            SetupUI();

            swEventUpdateComanda_Cooldown = new Stopwatch();
            swEventUpdateComanda_Cooldown.Start();

            // With zero or one order there is nothing to switch to. The RowChanged and RowDeleted
            // handlers update the picker afterwards.
            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count <= 1)
            {

                buttonPickerComanda.IsEnabled = false;
                buttonPickerComanda.Opacity = 0.5d;
                imagePickerComanda.Opacity = 0;
            }
        }

        /// <summary>
        /// Wires entry and button events, prepares empty search tables, and scales fonts and
        /// margins by SizeMultiplier, UIMultiplierWidth and UIMultiplierHeight.
        /// </summary>
        private void SetupUI()
        {
            buttonOperatiiSpeciale.Clicked += (s, e) => buttonOperatiiSpeciale_Clicked(s, e);
            entryClient_Cautare.Completed += (s, e) => buttonClientiCautare(s, e);
            entrySearchBox.Completed += (s, e) => this.buttonSearch_Clicked(s, e);

            // DataTable.Clone copies only the schema, so both article search tables start empty
            // with the columns of the user's articles.
            _dtArticoleCautare = User.dtArticoleUser.Clone();
            _dtArticoleCautare.Clear();
            _dtArticoleSubCautare = _dtArticoleCautare.Clone();
            _dtArticoleSubCautare.Clear();

            // Reading DtClienti here forces the client list to load during page construction.
            _dtClientiCautare = DtClienti.Clone();
            _dtClientiCautare.Clear();

            // These handlers fire for changes made to the shared cache anywhere, not only on this
            // page.
            DatabaseCacheMasa.DtComenziMasa.RowDeleted += DtComenziMasa_RowDeleted;
            DatabaseCacheMasa.DtComenziMasa.RowChanged += DtComenziMasa_RowChanged;

            stacklayoutNavigareArticole.Spacing = 1 * UIMultiplierWidth;

            //StackLayout Articole Comanda - Customize + resize
            labelDenumireComanda.FontSize = 14 * SizeMultiplier * UIMultiplierWidth;
            labelCantitateComanda.FontSize = 14 * SizeMultiplier * UIMultiplierWidth;
            labelPretArticol.FontSize = 14 * SizeMultiplier * UIMultiplierWidth;

            //StackLayout Articole Adaugate - Customize + Resize
            entryCantitateAdaugare.Text = 1m.ToString("0.000");
            // Grows the existing font size rather than replacing it. With both multipliers at 1,
            // the font gets 1 point larger.
            entryCantitateAdaugare.FontSize = entryCantitateAdaugare.FontSize + UIMultiplierWidth * SizeMultiplier;

            //StackLayout Grupe - Customize + Resize
            buttonGrupe.FontSize = 14 * SizeMultiplier * UIMultiplierWidth;
            buttonGrupe.Margin = new Thickness(5 * UIMultiplierWidth, 5 * UIMultiplierHeight, 5 * UIMultiplierWidth, 5 * UIMultiplierHeight);
            buttonGrupe.Padding = new Thickness(0, 17 * UIMultiplierHeight, 0, 0);
            labelGrupeHeader.FontSize = 13 * SizeMultiplier * UIMultiplierWidth;
            labelGrupeHeader.Margin = new Thickness(13 * UIMultiplierWidth, 10 * UIMultiplierHeight, 0, 0);

            //StackLayout Gestiuni - Customize + Resize
            buttonGestiuni.FontSize = 14 * SizeMultiplier * UIMultiplierWidth;
            buttonGestiuni.Margin = new Thickness(5 * UIMultiplierWidth, 5 * UIMultiplierHeight, 5 * UIMultiplierWidth, 5 * UIMultiplierHeight);
            buttonGestiuni.Padding = new Thickness(0, 17 * UIMultiplierHeight, 0, 0);
            labelGestiuniHeader.FontSize = 13 * SizeMultiplier * UIMultiplierWidth;
            labelGestiuniHeader.Margin = new Thickness(13 * UIMultiplierWidth, 10 * UIMultiplierHeight, 0, 0);

            //StackLayout Operatii speciale - Customize + Resize
            buttonOperatiiSpeciale.FontSize = 30 * UIMultiplierWidth;

            //Operatii comanda - Customize + Resize
            buttonOperatiiComanda.FontSize = 30 * UIMultiplierWidth;

            // Built once at setup with the current user's name.
            mesajLipsaDrept = $"Utilizatorul '{User.Nume}' nu are dreptul de a efectua aceasta actiune!";

            // InputTransparent lets taps pass through the arrow images to the navigation buttons
            // underneath. Only the back arrow is placed in the grid here.
            imagePageBack = new Image {Source = ("page_arrowleft.png"), InputTransparent = true, Aspect = Aspect.AspectFill}; ;
            imagePageForward = new Image { Source = ("page_arrowright.png"), InputTransparent = true, Aspect = Aspect.AspectFill }; ;

            gridbutoaneNavigareArticole.Add(imagePageBack, column: 1, row: 1);

            #region Incasare
            // A chained assignment that gives all four payment entries the numeric keyboard. Each
            // entry then shares one Unfocused handler.
            entryIncasareValoareNumerar.Keyboard = entryIncasareValoareBonuri.Keyboard = entryIncasareValoareCec.Keyboard = entryIncasareValoareCard.Keyboard = Keyboard.Numeric;
            entryIncasareValoareNumerar.Unfocused += (s, e) => this.entryIncasareValoare_Unfocused(s, e);
            entryIncasareValoareNumerar.Text = string.Empty;

            entryIncasareValoareCard.Unfocused += (s, e) => this.entryIncasareValoare_Unfocused(s, e);
            entryIncasareValoareCard.Text = string.Empty;

            entryIncasareValoareBonuri.Unfocused += (s, e) => this.entryIncasareValoare_Unfocused(s, e);
            entryIncasareValoareBonuri.Text = string.Empty;

            entryIncasareValoareCec.Unfocused += (s, e) => this.entryIncasareValoare_Unfocused(s, e);
            entryIncasareValoareCec.Text = string.Empty;
            #endregion

            // Both history pickers share one handler, so changing either bound triggers it.
            datepickerIstoricMasa_DataFinala.DateSelected += (s, e) => datepickerIstoricMasaData_DateSelected(s, e);
            datepickerIstoricMasa_DataInitiala.DateSelected += (s, e) => datepickerIstoricMasaData_DateSelected(s, e);

            // Client page 0 has no previous page, so the back button starts disabled and faded.
            if(Global.PaginaClientiSelectata == 0)
            {
                buttonClientiPageBack.IsEnabled = false;
                buttonClientiPageBack.Opacity = 0.2;
            }
        }

        /// <summary>
        /// DataTable.RowChanged also fires when a row is added or modified, so the picker state
        /// follows the current row count. More than one order enables it, and one or none disables
        /// it.
        /// </summary>
        private void DtComenziMasa_RowChanged(object sender, DataRowChangeEventArgs e)
        {

            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count <= 1)
            {
                buttonPickerComanda.IsEnabled = false;
                buttonPickerComanda.Opacity = 0.5d;
                imagePickerComanda.IsVisible = false;
            }
            else
            {
                buttonPickerComanda.IsEnabled = true;
                buttonPickerComanda.Opacity = 1;
                imagePickerComanda.IsVisible = true;
            }
        }

        /// <summary>
        /// Applies the same row-count rule after a row is deleted from the cache.
        /// </summary>
        private void DtComenziMasa_RowDeleted(object sender, DataRowChangeEventArgs e)
        {

            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count <= 1)
            {
                buttonPickerComanda.IsEnabled = false;
                buttonPickerComanda.Opacity = 0.5d;
                imagePickerComanda.IsVisible = false;
            }
            else
            {
                buttonPickerComanda.IsEnabled = true;
                buttonPickerComanda.Opacity = 1;
                imagePickerComanda.IsVisible = true;
            }
        }

        /// <summary>
        /// Resets the overlay and main controls, selects an order, loads the article buttons and
        /// order data, and restores the client discount for a newly created order.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            gridIncasareBon.IsVisible = false;
            buttonClientAccepta.IsEnabled = false;
            // Passing true makes the main controls visible.
            HideOrShowMainUI(true);
            buttonPickerComanda.IsEnabled = true;

            if (firstLoad)
            {
                // Runs only on the first appearance. The direct call with null applies the current
                // network state without waiting for a change event.
                Connectivity.ConnectivityChanged += (s, e) => this.Connectivity_ConnectivityChanged(s, e);
                Connectivity_ConnectivityChanged(this, null);
                IsComandaCreata = false;
                // Rows.Find returns null when the id is not in the cache, and IndexOf returns -1
                // for it, so only an existing order is selected.
                if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0 && DatabaseCacheMasa.DtComenziMasa.Rows.IndexOf(DatabaseCacheMasa.DtComenziMasa.Rows.Find(Global.IdComandaSelectata)) >= 0)
                {
                    IndexComandaSelectata = DatabaseCacheMasa.DtComenziMasa.Rows.IndexOf(DatabaseCacheMasa.DtComenziMasa.Rows.Find(Global.IdComandaSelectata));
                    // The lines are not loaded yet: RefreshComenziMasaAsync below loads and shows them.
                    await PickerComanda_UpdateComanda(IndexComandaSelectata, false, true);
                }
                firstLoad = false;
            }
            else
            {
                // On later appearances the lines of the remembered order are redrawn. An empty
                // cache returns before the picker text, which would read a missing row.
                await AfiseazaArticoleComanda(IndexComandaSelectata);
                if (DatabaseCacheMasa.DtComenziMasa.Rows.Count < 1) return;
                RefreshPickerComandaText(IndexComandaSelectata);
            }
            // Article buttons are built before the cache refresh. If the refresh fails, the popup
            // shows and the client-discount step below is skipped.
            await InitButoaneArticole();
            try
            {
                await RefreshComenziMasaAsync();
            }
            catch (Exception exception)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la incarcarea datelor comenzilor si articolelor!" + Environment.NewLine + RentaRia.Classes.Global.GetFullErrorMessage(exception), EDialogButtons.Accept, "");
                return;
            }
            // For a newly created order that has a client, this finds the grid of the order's
            // active DISCOUNT line. When several match, the last one wins. It then reloads the
            // client's discount percent.
            if (IsComandaCreata && DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
            {
                if (!string.IsNullOrEmpty(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"].ToString().Trim()))
                {
                    foreach (Microsoft.Maui.IView item in stacklayoutArticoleComanda.Children)
                    {
                        if (item is Grid grid)
                        {
                            DataRow dataRow = grid.GetValue(RentaRia.Classes.AttachedProperties.DataRowProperty) as DataRow;
                            if (dataRow["denumire_articol"].ToString().Trim().Contains("DISCOUNT") && Convert.ToInt32(dataRow["anulat"]) == 0)
                            {
                                gridDiscountClient = grid;
                            }
                        }
                    }
                }
                string text = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_client"].ToString().Trim();
                if (!Functions.IsNullOrEmpty(text))
                {
                    // Single quotes are doubled for the DataTable.Select expression, so a code
                    // AB'C is searched as 'AB''C'.
                    DataRow dataRow2 = DtClienti?.Select("cod='" + text.Replace("'", "''") + "'").FirstOrDefault();
                    if (dataRow2 != null)
                    {
                        // Commas become dots before the invariant parse, so a stored "12,5" reads
                        // as 12.5.
                        ProcentDiscountClient = Convert.ToDecimal(dataRow2["discount"].ToString().Trim().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Connectivity.ConnectivityChanged -= (s, e) => this.Connectivity_ConnectivityChanged(s, e);
            // The order monitor is left running, as on the tablet: a later appearance does not
            // start it again.
        }

        /// <summary>
        /// Covers the page with the fade overlay while access is None or Unknown and uncovers it
        /// for any other value. It reads Connectivity.NetworkAccess instead of e because
        /// OnAppearing passes null.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.None && Connectivity.NetworkAccess != NetworkAccess.Unknown)
            {
                if (boxviewFadeBackground.IsVisible)
                    boxviewFadeBackground.IsVisible = false;
            }
            else
            {
                boxviewFadeBackground.IsVisible = true;
            }
        }

        /// <summary>
        /// true makes each listed control visible, and false hides them.
        /// </summary>
        public void HideOrShowMainUI(bool hideMainInterface)
        {
            buttonOperatiiComanda.IsVisible = hideMainInterface;
            buttonOperatiiSpeciale.IsVisible = hideMainInterface;
            labelDenumireComanda.IsVisible = hideMainInterface;
            labelCantitateComanda.IsVisible = hideMainInterface;
            labelPretArticol.IsVisible = hideMainInterface;
            stacklayoutArticoleComanda.IsVisible = hideMainInterface;
            imagePickerComanda.IsVisible = hideMainInterface;
            buttonPickerComanda.IsVisible = hideMainInterface;
            buttonAdaugaArticol.IsVisible = hideMainInterface;
        }

        /// <summary>
        /// true enables each listed control, and false disables them.
        /// </summary>
        public void EnableOrDisableMainUI(bool disableMainInterface)
        {
            buttonOperatiiComanda.IsEnabled = disableMainInterface;
            buttonOperatiiSpeciale.IsEnabled = disableMainInterface;
            labelDenumireComanda.IsEnabled = disableMainInterface;
            labelCantitateComanda.IsEnabled = disableMainInterface;
            labelPretArticol.IsEnabled = disableMainInterface;
            scrollviewArticoleComanda.IsEnabled = disableMainInterface;
            buttonPickerComanda.IsEnabled = disableMainInterface;
            buttonAdaugaArticol.IsEnabled = disableMainInterface;
        }

        /// <summary>
        /// Header text is space | table | total. With showValue true, IndexComandaSelectata must be
        /// a valid row. A stored total "45,5" is parsed as 45.5 and printed with two decimals.
        /// </summary>
        private void RefreshHeaderText(bool showValue)
        {
            if (showValue)
            {
                toolbarItemInformatiiMasa.Text = Global.SpatiuServireSelectatNume + " | " + Global.MasaSelectataNume + " | " + Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(@",", @"."), CultureInfo.InvariantCulture).ToString("0.00");
            }
            else { toolbarItemInformatiiMasa.Text = Global.SpatiuServireSelectatNume + " | " + Global.MasaSelectataNume + " | 0.00"; }
        }

        /// <summary>
        /// Shows the order number and total. Order 3 with total "120,5" reads "Comanda 3 - 120.50"
        /// under a locale that uses a dot.
        /// </summary>
        private void RefreshPickerComandaText(int indexComanda)
        {
            buttonPickerComanda.Text = $"Comanda {DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["nr_comanda"]} - {Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"].ToString().Replace(@",", @"."), CultureInfo.InvariantCulture).ToString("0.00")}";
        }

        /// <summary>
        /// Opens a Firebird event listener on the app's connection string and queues the event
        /// named after the shown order's id, so id 57 listens for refresh_bon_57. Each notification
        /// runs ExecuteUpdateComanda. Open must come before QueueEvents.
        /// </summary>
        private void UpdateComanda_StartMonitorizare()
        {
            fbEvent_UpdateComanda = new FbRemoteEvent(Global.GetFirebirdConnection().ConnectionString);
            fbEvent_UpdateComanda.RemoteEventCounts += async (object sender, FbRemoteEventCountsEventArgs e) =>
            {
                await ExecuteUpdateComanda();
            };
            fbEvent_UpdateComanda.Open();
            fbEvent_UpdateComanda.QueueEvents(new string[] { $"refresh_bon_{DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]}" });
        }

        /// <summary>
        /// Disposes the current listener and reports any error in a popup. Being async void,
        /// callers cannot wait for it.
        /// </summary>
        private async void UpdateComanda_StopMonitorizare()
        {
            try
            {
                if (fbEvent_UpdateComanda != null)
                {
                    fbEvent_UpdateComanda.RemoteEventCounts -= async (object sender, FbRemoteEventCountsEventArgs e) => await ExecuteUpdateComanda();
                    // Disposing ends the listener's own attachment. A cancelled one kept its interest,
                    // so the next listener on the order fired at once and raced its own queue.
                    fbEvent_UpdateComanda.Dispose();
                }

            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la monitorizarea comenzii!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
            }
        }

        /// <summary>
        /// Sets the cooldown stopwatch back to zero and keeps it running.
        /// </summary>
        private void ResetTimer_UpdateComanda()
        {
            swEventUpdateComanda_Cooldown.Restart();
        }

        /// <summary>
        /// Makes indexComanda the shown order. It does nothing when offline or when the cache has
        /// no orders. Lines are redrawn only when actualizeazaArticole is true, and monitoring
        /// moves to the new order only when refreshUpdateEvent is true.
        /// </summary>
        private async Task PickerComanda_UpdateComanda(int indexComanda, bool actualizeazaArticole, bool refreshUpdateEvent)
        {
            if (!Global.IsConnectionAvailable()) return;
            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count == 0) return;
            IndexComandaSelectata = indexComanda;
            // State 'I' marks a cashed order, as on the tablet.
            comandaIncasata = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["stare_comanda"].ToString().Trim() == "I";
            if (actualizeazaArticole) await AfiseazaArticoleComanda(IndexComandaSelectata);
            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 1)
            {
                // While an article or order transfer is in progress, the picker is not re-enabled
                // here.
                if ((!mod_TransferaArticol) && (!mod_TransferaComanda))
                    buttonPickerComanda.IsEnabled = true;
            }
            else
            {
                buttonPickerComanda.IsEnabled = false;
                buttonPickerComanda.Text = "Comenzi";
            }
            RefreshPickerComandaText(indexComanda);
            buttonPickerComanda.Background = Colors.LightGray;
            buttonPickerComanda.TextColor = Colors.Black;
            RefreshHeaderText(true);
            // The monitor is started again for the order now shown, as on the tablet.
            if (refreshUpdateEvent)
            {
                // StopMonitorizare has no await before Dispose, so the old listener is disposed
                // before this call returns and before the new one is created.
                UpdateComanda_StopMonitorizare();
                UpdateComanda_StartMonitorizare();
            }
        }

        /// <summary>
        /// Recomputes every order of the table. Each call writes to the database on its own and is
        /// not awaited.
        /// </summary>
        private void ActualizeazaValoareMasa()
        {
            for (int i = 0; i < DatabaseCacheMasa.DtComenziMasa.Rows.Count; i++)
            {
                ActualizeazaValoareComanda(i);
            }
        }

        /// <summary>
        /// Sums the order's lines into total, VAT and net value, stores them in the cache,
        /// refreshes the picker and header, then writes them to the comenzi table. An index past
        /// the last row returns at once.
        /// </summary>
        private async void ActualizeazaValoareComanda(int indexComanda)
        {
            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count < indexComanda + 1) return;
            decimal tempTotal = 0, tempTotalTVA = 0;
            var dtArticoleComanda = _dtArticoleMasa.Select("id_comanda = " + DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["id"]);
            for (int i = 0; i < dtArticoleComanda.Length; i++)
            {
                // A line counts when anulat is "0" and either its quantity is positive or its name
                // contains DISCOUNT, so discount lines count even with zero or negative quantity.
                if (dtArticoleComanda[i]["anulat"].ToString().Trim() == "0" && (Convert.ToDecimal(dtArticoleComanda[i]["cantitate"].ToString().Replace(@",", @"."), CultureInfo.InvariantCulture) > 0 || dtArticoleComanda[i]["denumire_articol"].ToString().Contains("DISCOUNT")))
                {
                    // Price with VAT times quantity, while valoare_tva is added as stored for the
                    // line. A line with pret_tva 10, cantitate 3 and valoare_tva 4.79 adds 30 to
                    // the total and 4.79 to VAT, which gives a net value of 25.21.
                    tempTotal += Convert.ToDecimal(dtArticoleComanda[i]["pret_tva"].ToString().Replace(@",", @"."), CultureInfo.InvariantCulture) * Convert.ToDecimal(dtArticoleComanda[i]["cantitate"].ToString().Replace(@",", @"."), CultureInfo.InvariantCulture);
                    tempTotalTVA += Convert.ToDecimal(dtArticoleComanda[i]["valoare_tva"].ToString().Replace(@",", @"."), CultureInfo.InvariantCulture);
                }
            }

            DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare"] = tempTotal - tempTotalTVA;
            DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"] = tempTotal;
            DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare_tva"] = tempTotalTVA;
            // Refreshes the text for the selected order, not for indexComanda, so recomputing
            // another order leaves the picker showing the selected one.
            RefreshPickerComandaText(IndexComandaSelectata);
            RefreshHeaderText(true);

            FbCommand updateValoareComanda = Global.GetCommand();
            try
            {
                // The WHERE on stare_comanda 'D' limits the write to orders in that state. For any
                // other state the cache gets the new totals, but the database row is left
                // unchanged.
                updateValoareComanda.CommandText = "UPDATE comenzi set valoare = @valoare, total = @total, valoare_tva = @valoare_tva where id = @id and stare_comanda = @stare_comanda";
                updateValoareComanda.Parameters.Add("@valoare", FbDbType.Decimal).Value = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare"];
                updateValoareComanda.Parameters.Add("@valoare_tva", FbDbType.Decimal).Value = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare_tva"];
                updateValoareComanda.Parameters.Add("@total", FbDbType.Decimal).Value = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"];
                updateValoareComanda.Parameters.Add("@id", FbDbType.Decimal).Value = DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["id"];
                updateValoareComanda.Parameters.Add("@stare_comanda", FbDbType.Char).Value = "D";
                Functions.OpenConnection(updateValoareComanda);
                updateValoareComanda.ExecuteNonQuery();
                Functions.CloseConnection(updateValoareComanda);
            }
            catch (Exception ex)
            {
                // On failure the cache keeps the recomputed totals, and only a popup reports the
                // error.
                await this.ShowPopupAsyncEx("A aparut o eroare la actualizarea comenzii!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "");
            }
        }
    }
}
