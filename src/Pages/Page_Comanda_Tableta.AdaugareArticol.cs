/*
 * Adds a tapped article to the open order of the tablet order page, and manages how the order's
 * lines are selected and edited. A tap on an article tile is checked in a fixed order: connection,
 * user right, order state, stock, price and stock location. If the article has no location, one is
 * taken from its group or a parent group and saved. The quantity box is then read and
 * AdaugaButonArticolComanda, ActualizeazaDiscountClient and ActualizeazaStoc run in that order.
 * Other methods load the table's order lines and history from Firebird and refresh the title and
 * order picker. DeschideBaraEditare shares selectedArticoleComanda, lastArticolAdaugat and
 * gridBaraEditare, and depends on fixed child positions in the line and edit-bar grids.
 */
using Plugin.Settings;
using System.Data;
using System.Globalization;
using System.Security.Cryptography;
using RentaRia.Classes;
using CommunityToolkit.Maui.Views;
using System.Xml.Serialization;
using System.Linq;
using FbDbType = FirebirdSql.Data.FirebirdClient.FbDbType;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Platform;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{   
    bool HasDiscountArticol;
    /// <summary>
    /// Backing fields for the Dt* properties below. Read them only through those properties,
    /// because a field may still be null or empty until its property reloads it.
    /// </summary>
    DataTable _dataConfig, _dataGestiuni, _dataArticoleGrupe, _dataOspatari, _dataMeseOspatari, _dataGrupeSpecificatii;

    // Each cached table is reloaded whenever it is null or has no rows, as on the phone page.
    DataTable DtConfig => _dataConfig?.Rows.Count > 0 ? _dataConfig : (_dataConfig = Global.IncarcaDateConfig());
    DataTable DtGestiuni => _dataGestiuni?.Rows.Count > 0 ? _dataGestiuni : (_dataGestiuni = Global.IncarcaDateGestiuni());
    /// <summary>
    /// Used when an article has no location, to walk from its group code up through the parent
    /// groups.
    /// </summary>
    DataTable DtArticoleGrupe => _dataArticoleGrupe?.Rows.Count > 0 ? _dataArticoleGrupe : (_dataArticoleGrupe = Global.IncarcaDateArticoleGrupe());
    DataTable DtOspatari => _dataOspatari?.Rows.Count > 0 ? _dataOspatari : (_dataOspatari = Global.IncarcaDateOspatari());
    DataTable DtMeseOspatari => _dataMeseOspatari?.Rows.Count > 0 ? _dataMeseOspatari : (_dataMeseOspatari = Global.IncarcaDateMeseOspatari());
    DataTable DtGrupeSpecificatii => _dataGrupeSpecificatii?.Rows.Count > 0 ? _dataGrupeSpecificatii : (_dataGrupeSpecificatii = Global.IncarcaDateGrupeSpecificatii());

    /// <summary>
    /// The order-line button that is highlighted (DarkGray), or null when no line is selected.
    /// DeschideBaraEditare sets and clears it, and a second tap on the same button clears it.
    /// </summary>
    Button selectedArticoleComanda;
    /// <summary>
    /// Grid of the order line whose state marker (child 6) is shown, or null when no marker is
    /// shown. DeschideBaraEditare sets it and clears it.
    /// </summary>
    Grid lastArticolAdaugat;

    /// <summary>
    /// Prebuilt edit bars, one for each line state. DeschideBaraEditare inserts the chosen one
    /// right after the selected line. The discount bar also serves Bacsis lines while cashing.
    /// </summary>
    Grid BaraEditare_Normal;
    Grid BaraEditare_Comandat;
    Grid BaraEditare_Preparat;
    Grid BaraEditare_Servit;
    Grid BaraEditare_Discount;
    /// <summary>
    /// Comma-separated order ids. Null or "-1" means there are none. IncarcaArticoleMasa adds each
    /// id to its query as its own parameter.
    /// </summary>
    string _idComanda;

    /// <summary>
    /// The tapped tile carries its article DataRow in AttachedProperties.DataRowProperty. Each
    /// refused check shows a popup and returns before any line is added, except for a missing
    /// connection, which returns silently.
    /// </summary>
    private async void buttonAdaugaArticolComanda_Clicked(object sender, EventArgs e) // butonul de adaugare a unui articol in comanda
    {
        if (!Global.IsConnectionAvailable())
            return;

        if (User.VindeArticol || User.IsAdmin)
        {
            // With no orders at the table, the state check is skipped. Otherwise
            // IndexComandaSelectata must be a valid row index of DtComenziMasa.
            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
            {
                string stareComanda = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["stare_comanda"].ToString().Trim();
                if (stareComanda == "A" || stareComanda == "I")
                {
                    await this.ShowPopupAsyncEx("Nu puteti modifica o comanda inchisa sau anulata!" + Environment.NewLine + "Trebuie creata o comanda noua.", EDialogButtons.Accept, "");
                    return;
                }
            }

            // Runs before the remaining checks, so the timer is reset even when the add is refused
            // later.
            ResetTimer_UpdateComanda();

            // An empty box means one unit. The quantity is read from this text further down.
            if (string.IsNullOrEmpty(entryCantitateAdaugare.Text))
            {
                entryCantitateAdaugare.Text = "1.000";
            }

            // The row object stored on the tile. A location filled in below is written into this
            // same row.
            DataRow drArticol = ((Button)sender).GetValue(AttachedProperties.DataRowProperty) as DataRow;

            // Articles flagged nestocat skip the stock check.
            bool verificaStoc = !Global.ParseBoolObject(drArticol["nestocat"]);
            // The stock text may use a comma as the decimal separator. For example, "2,5" becomes
            // "2.5" and parses to 2.5. Text that is not a number throws here, outside the try
            // block below.
            decimal stocArticol = Convert.ToDecimal(drArticol["stoc"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);


            // Zero or negative stock refuses a stocked article unless Global.AllowNegativeStock is
            // set. For example, stock 0 with nestocat false is refused.
            if (stocArticol <= 0 && verificaStoc && !Global.AllowNegativeStock)
            {
                await this.ShowPopupAsyncEx("Nu este permisa vanzarea pe stoc negativ!" + Environment.NewLine + "Stocul actual al articolului este " + Convert.ToDecimal(drArticol["stoc"].ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString() + " buc!", EDialogButtons.Accept, "Eroare");
                return;
            }

            else if (Convert.ToDecimal(drArticol["pret"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) <= 0 || Convert.ToDecimal(drArticol["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) <= 0) // pretul <=0 sau pret_tva<=0 nu avem voie sa vindem
            {
                // Reached when either the price or the price with VAT is zero or less.
                await this.ShowPopupAsyncEx("Nu este permisa vanzarea!" + Environment.NewLine + "Pretul articolului este 0!", EDialogButtons.Accept, "Eroare");
                return;
            }

            // Discount and markup articles are recognised by name and skip the location step. They
            // match "DISCOUNT" or "ADAOS" exactly after trimming, or names starting with "DISCOUNT
            // CLIENT" or "DISCOUNT MENIU".
            bool exceptieDiscount = drArticol["denumire"].ToString().Trim() == "DISCOUNT" ||
                drArticol["denumire"].ToString().StartsWith("DISCOUNT CLIENT") ||
                drArticol["denumire"].ToString().StartsWith("DISCOUNT MENIU") ||
                drArticol["denumire"].ToString().Trim() == "ADAOS";

            // Articles that are neither aprovizionabil nor produs, and are nestocat, also skip the
            // location step.
            bool exceptieComponentaPFA = !Convert.ToBoolean(drArticol["aprovizionabil"]) &&
                !Convert.ToBoolean(drArticol["produs"]) && Convert.ToBoolean(drArticol["nestocat"]); // pt oferta pfa bug-ul cu destocare

            // Only articles with a blank cod_gestiune look for a location. A location that is
            // found is saved both to the row and to the articole table.
            if (drArticol["cod_gestiune"].ToString().Trim() == string.Empty && !exceptieDiscount && !exceptieComponentaPFA)
            {
                string codGestiuneImplicita = string.Empty; // daca codul de gestiune al articolului e gol, dau update in baza de date si completez codGestiune pe articol
                string denumireGestiuneImplicita = string.Empty;
                
                //  Verific in dtArticoleGrupe daca codul grupei pe care l-am ales are cod gestiune, daca nu are, merg in sus pana la parinte pana gasim unul care are.
                string codGrupa = drArticol["cod_grupa"].ToString().Trim();

                // Group codes are dotted paths, and each pass drops the last segment to move to
                // the parent. For example, "1.2.3" without a location becomes "1.2", then "1".
                // Since "1" has no dot, Remove(0) gives "" and the loop ends.
                while (codGrupa != string.Empty)
                {
                    // SingleOrDefault throws if two groups have the same trimmed code, so group
                    // codes must be unique.
                    DataRow drGrupa = DtArticoleGrupe.AsEnumerable().Where(gr => gr["cod"].ToString().Trim() == codGrupa).SingleOrDefault();

                    if (drGrupa != null)
                    {
                        if (drGrupa["cod_gestiune"].ToString().Trim() != string.Empty)
                        {
                            // codGrupa stays non-empty on a match, and the check below relies on
                            // that.
                            codGestiuneImplicita = drGrupa["cod_gestiune"].ToString().Trim();
                            denumireGestiuneImplicita = drGrupa["denumire_gestiune"].ToString().Trim();

                            break;
                        }

                        else
                        {
                            codGrupa = codGrupa.Remove(codGrupa.LastIndexOf(".") > 0 ? codGrupa.LastIndexOf(".") : 0);
                        }
                    }

                    else
                    {
                        // An unknown group code clears codGrupa, which the check below reads as no
                        // location found.
                        codGrupa = string.Empty;
                        break;
                    }
                }

                // The article is refused when no group up to the top has a location, when it has
                // no group at all, or when the location that was found is not in DtGestiuni. An
                // empty location code matches no row in DtGestiuni, so this branch is also taken
                // when nothing was found.
                if (codGrupa.Trim() == string.Empty || drArticol["cod_grupa"].ToString().Trim() == string.Empty || DtGestiuni.AsEnumerable().Where(a => a["COD_GESTIUNE"].ToString().Trim() == codGestiuneImplicita).Count() == 0)
                {
                    if (!exceptieComponentaPFA)
                    {
                        await this.ShowPopupAsyncEx("Configurati gestiunea articolului din PubLine desktop." + Environment.NewLine + "Pretul articolului este 0!", EDialogButtons.Accept, "Eroare");
                        return;
                    }
                }

                // Both the code and the name must be non-empty. When a group has a code but no
                // name, the article is left unchanged and the add carries on.
                if (!Functions.IsNullOrEmpty(codGestiuneImplicita) && !Functions.IsNullOrEmpty(denumireGestiuneImplicita))
                {
                    // The in-memory row is updated first, and the command parameters take their
                    // values from it.
                    drArticol["cod_gestiune"] = codGestiuneImplicita;
                    drArticol["denumire_gestiune"] = denumireGestiuneImplicita;

                    FirebirdSql.Data.FirebirdClient.FbCommand command = Global.GetCommand();
                    command.CommandText = "UPDATE articole SET cod_gestiune=@cod_gestiune,denumire_gestiune=@denumire_gestiune WHERE cod=@cod";
                    command.Parameters.Add("@cod_gestiune", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = drArticol["cod_gestiune"].ToString();
                    command.Parameters.Add("@denumire_gestiune", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = drArticol["denumire_gestiune"].ToString();
                    command.Parameters.Add("@cod", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = drArticol["cod"].ToString();
                    // Any error from the UPDATE is ignored. The row keeps the new location either
                    // way, and the connection is closed in every case.
                    Functions.OpenConnection(command);
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch { }
                    finally
                    {
                        Functions.CloseConnection(command);
                    }
                }
            }

            // Reaching this point enables the order's action buttons at full opacity, even before
            // the quantity is validated.
            buttonOperatiiSpeciale.IsEnabled = true;
            buttonOperatiiSpeciale.Opacity = 1;
            buttonComandaFerma.IsEnabled = true;
            buttonComandaFerma.Opacity = 1;
            buttonComandaFerma.TextColor = Colors.White;
            buttonComandaServita.IsEnabled = true;
            buttonComandaServita.Opacity = 1;
            buttonComandaServita.TextColor = Colors.White;
            buttonNotaDePlata.IsEnabled = true;
            buttonNotaDePlata.Opacity = 1;
            buttonNotaDePlata.TextColor = Colors.White;
            buttonIncasare.IsEnabled = true;
            buttonIncasare.Opacity = 1;
            buttonIncasare.TextColor = Colors.White;
            buttonTiparireBon.IsEnabled = true;
            buttonTiparireBon.Opacity = 1;
            buttonTiparireBon.TextColor = Colors.White;

            decimal addCantitate;
            // The text is parsed with invariant culture after commas are turned into dots, then
            // rounded to three decimals. A malformed entry makes the first TryParse return false.
            if (!decimal.TryParse(entryCantitateAdaugare.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out addCantitate) || !decimal.TryParse(addCantitate.ToString("0.000"), NumberStyles.Any, CultureInfo.InvariantCulture, out addCantitate))
            {
                await this.ShowPopupAsyncEx("Cantitatea introdusa nu este valida!", EDialogButtons.Accept, "");
                return;
            }
            // A tap on a tile does not take the focus from the quantity box, so the box's rule is applied here.
            entryCantitateAdaugare_Unfocused(entryCantitateAdaugare, EventArgs.Empty);
            // The unfocus handler rewrites the box, and the value is read back from it, so a
            // negative entry adds one unit. For example, "-2" passes the parse above, the box
            // becomes "1.000", and addCantitate is 1.
            addCantitate = Convert.ToDecimal(entryCantitateAdaugare.Text.Replace(",", "."), CultureInfo.InvariantCulture);

            try
            {
                // A false result returns with no popup and skips the discount and stock updates.
                if (!await AdaugaButonArticolComanda(drArticol, addCantitate))
                    return;
                // The client discount is recomputed after the new line is in the order.
                await ActualizeazaDiscountClient();
                // Stock is adjusted only after the line has been added. If adding the line fails,
                // stock is left as it was and the error is shown.
                await ActualizeazaStoc(drArticol, addCantitate);
                // The box is reset to 1.000 only after a successful add. On an error, the entered
                // value stays.
                entryCantitateAdaugare.Text = 1m.ToString("0.000");

                // Both flags are set to false after every successful add.
                comandaTransmisa = false;
                comandaServita = false;
            }
            catch (Exception ex)
            {
                // Catches errors from adding the line, the discount and the stock update only. The
                // earlier checks run outside this try block.
                await this.ShowPopupAsyncEx(ex.Message, EDialogButtons.Accept, "Eroare");
                Console.WriteLine(ex);
            }
            finally
            {
                // Re-enabled whatever the outcome of the steps above.
                gridArticole.IsEnabled = true;
            }
        }
        else
        {
            await this.ShowPopupAsyncEx("Utilizatorul '" + User.Nume + "' nu are dreptul de a efectua aceasta actiune!", EDialogButtons.Accept, "");
        }
    }

    /// <summary>
    /// The box is emptied on focus, so typing replaces the value instead of appending to it.
    /// </summary>
    private void entryCantitateAdaugare_Focused(object sender, EventArgs e) // cand intram in optiunea de cantitate
    {
        entryCantitateAdaugare.Text = string.Empty;
    }

    /// <summary>
    /// Rewrites the box with three decimals. Blank, unparsable or negative text becomes 1.000. For
    /// example, "2,5" gives 2.500, "abc" gives 1.000, "-1" gives 1.000 and "0" gives 0.000.
    /// ToString uses the current culture, so the separator can be a comma, which is why readers of
    /// the box replace commas first.
    /// </summary>
    private void entryCantitateAdaugare_Unfocused(object sender, EventArgs e) // cand iesim din optiunea de cantitate
    {
        if (!string.IsNullOrWhiteSpace(entryCantitateAdaugare.Text))
        {
            decimal cantitate;
            if (decimal.TryParse(entryCantitateAdaugare.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out cantitate))
            {
                if (cantitate < 0)
                {
                    entryCantitateAdaugare.Text = 1m.ToString("0.000");
                }
                else
                {
                    entryCantitateAdaugare.Text = cantitate.ToString("0.000");
                }
            }
            else
            {
                entryCantitateAdaugare.Text = 1m.ToString("0.000");
            }
        }
        else
        {
            entryCantitateAdaugare.Text = 1m.ToString("0.000");
        }
    }

    /// <summary>
    /// Fills _dtArticoleMasa with every line of this table's orders in state D, plus the lines of
    /// the orders listed in _idComanda.
    /// </summary>
    private void IncarcaArticoleMasa() // incarcarea articolelor in cazul in care se returneaza de la fereastra de selectare tip masa
    {
        _dtArticoleMasa = new DataTable();
        var command = Global.GetCommand();
   
        command.CommandText = "SELECT cd.* from comenzi_detalii cd join comenzi c on cd.id_comanda = c.id where (c.cod_masa=@cod_masa and c.stare_comanda = 'D')";
        // Each id becomes its own parameter. For example, "12, 15" adds " OR c.id IN
        // (@id_comanda0,@id_comanda1)". The condition then reads: (this table and state D) OR id
        // in the list.
        if (_idComanda != null && _idComanda != "-1")
        {
            string[] iduriComenzi = _idComanda.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (iduriComenzi.Length > 0)
            {
                command.CommandText += " OR c.id IN (" + string.Join(",", iduriComenzi.Select((id, i) => "@id_comanda" + i)) + ")";
                for (int i = 0; i < iduriComenzi.Length; i++)
                    command.Parameters.Add("@id_comanda" + i, FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = iduriComenzi[i];
            }
        }

        command.Parameters.Add("@cod_masa", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = Global.CodMasaCurenta;
        var fbDataAdapter = new FirebirdSql.Data.FirebirdClient.FbDataAdapter(command);
        // Fill opens the connection if it is closed. The connection is then closed explicitly.
        fbDataAdapter.Fill(_dtArticoleMasa);
      
        Functions.CloseConnection(command);

        // Makes ID the primary key so rows can be looked up by id with Rows.Find.
        _dtArticoleMasa.PrimaryKey = new DataColumn[] { _dtArticoleMasa.Columns["ID"] };
        // Lines added on the screen get the column's default in the database, -1 (not linked to
        // another line), so they are listed again when the order is shown anew.
        _dtArticoleMasa.Columns["id_leg"].DefaultValue = -1;
    }

    /// <summary>
    /// Loads this table's orders whose date falls in the picked range, with both end days included.
    /// The upper bound is the day after the final date and is compared with &lt;. For a range from
    /// day 1 to day 3, the query takes dates from day 1 up to, but not including, day 4.
    /// </summary>
    private DataTable IncarcaIstoric()
    {
        DataTable dtIstoric = new DataTable();
        var command = Global.GetCommand();
        command.CommandText = "SELECT * from comenzi where cod_masa = @cod_masa and data_comanda >= @data_i and data_comanda < @data_sf";
        command.Parameters.Add("@cod_masa", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = Global.CodMasaCurenta;
        command.Parameters.Add("@data_i", FirebirdSql.Data.FirebirdClient.FbDbType.Date).Value = _viewIstoricMasa.DatepickerIstoricMasaDataInitiala.Date;
        command.Parameters.Add("@data_sf", FirebirdSql.Data.FirebirdClient.FbDbType.Date).Value = _viewIstoricMasa.DatepickerIstoricMasaDataFinala.Date.Value.AddDays(1);

        var fbda = new FirebirdSql.Data.FirebirdClient.FbDataAdapter(command);
        fbda.Fill(dtIstoric);
      
        Functions.CloseConnection(command);
        return dtIstoric;
    }

    /// <summary>
    /// Sets the title to the user's name. When an order exists, it adds who opened it (if that was
    /// another waiter) and the client name. The toolbar then shows the space, the table and either
    /// the order total or 0.00.
    /// </summary>
    private void RefreshHeaderText(bool showValue)
    {
        string denumireCont = string.Empty;
        string denumireClient = string.Empty;

        if (isComandaCreata)
        {
            // Applies only when the order's waiter is not the current user. A waiter code missing
            // from DtOspatari adds nothing.
            if (User.Cod != Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"]))
            {
                DataRow[] drc = DtOspatari.Select("cod = " + Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"]).ToString());

                if (drc.Length > 0)
                {
                    denumireCont = " (deschisa de " + drc[0]["nume"].ToString() + ")";
                }
            }

            if (!string.IsNullOrWhiteSpace(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"].ToString().Trim()))
            {
                denumireClient = "  |  " + DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"].ToString().Trim();
            }
        }

        // With no order created, both extras stay empty and the title is only the user's name.
        Title = User.Nume + denumireCont + denumireClient;

        if (showValue)
        {
            // The stored total is parsed after commas become dots, then shown with two decimals.
            // For example, "12,5" is shown as 12.50.
            toolbaritemInformatiiMasa.Text = Global.SpatiuServireSelectatNume + "  |  " + Global.MasaSelectataNume + "  |  " + Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00");
        }
        else
        {
            toolbaritemInformatiiMasa.Text = Global.SpatiuServireSelectatNume + "  |  " + Global.MasaSelectataNume + "  |  " + "0.00";
        }
    }

    /// <summary>
    /// Shows "Comanda &lt;nr_comanda&gt; - &lt;total&gt;". indexComanda must be a valid row index
    /// of DtComenziMasa.
    /// </summary>
    private void RefreshPickerComandaText(int indexComanda)
    {
        buttonPickerComanda.Text = "Comanda " + DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["nr_comanda"].ToString() + " - " + Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00");
    }

    /// <summary>
    /// A tap on an order-line button toggles its selection and its edit bar.
    /// </summary>
    private void buttonDeschidereBaraEditare_Clicked(object sender, EventArgs e) // bara de editare articol
    {
        DeschideBaraEditare((Button)sender);
    }

    /// <summary>
    /// Each tap runs three stages in order: the line grid's state marker, the selection highlight
    /// and transfer arrows, and the edit bar. A second tap on the same line undoes what the first
    /// tap did.
    /// </summary>
    private void DeschideBaraEditare(Button selectedButton)
    {    
        // A panel whose view has not been created yet counts as hidden. While any panel is
        // visible, the marker stage is skipped and ordinary lines get no edit bar.
        bool _stacklayoutIncasareIsVisible = _viewIncasare is not null ? _viewIncasare.StacklayoutIncasare.IsVisible : false;
        bool _stacklayoutClientIsVisible = _viewClient is not null ? _viewClient.StacklayoutClient.IsVisible : false;
        bool _stacklayoutIstoricMasaIsVisible = _viewIstoricMasa is not null ? _viewIstoricMasa.StacklayoutIstoricMasa.IsVisible : false;

        if (!mod_TransferaComanda && !_stacklayoutIncasareIsVisible && !_stacklayoutClientIsVisible && !_stacklayoutIstoricMasaIsVisible)
        {
            // The previous marker is hidden first, so at most one marker is visible.
            if (lastArticolAdaugat != null)
            {
                // Child index 6 of an order-line grid is its state marker. The line layout must
                // keep that position.
                Microsoft.Maui.Controls.View lastBoxViewState = (Microsoft.Maui.Controls.View)lastArticolAdaugat.Children[6];
                lastBoxViewState.IsVisible = false;
            }


            // For a different line, its marker fades in from transparent over 350 ms. The
            // animation is not awaited.
            if (lastArticolAdaugat != (Grid)selectedButton.Parent)
            {
                lastArticolAdaugat = (Grid)selectedButton.Parent;

                Microsoft.Maui.Controls.View boxViewState = (Microsoft.Maui.Controls.View)lastArticolAdaugat.Children[6];
                boxViewState.IsVisible = true;
                boxViewState.Opacity = 0;

                _ = boxViewState.FadeTo(1, 350);
            }

            else
            {
                Microsoft.Maui.Controls.View lastBoxViewState = (Microsoft.Maui.Controls.View)lastArticolAdaugat.Children[6];
                lastBoxViewState.IsVisible = false; //dca dau in acelasi buton, iar cand e deschis sa il inchida
                lastArticolAdaugat = null;
            }
        }

        // The selection stage is skipped while a whole order is being transferred.
        if (!mod_TransferaComanda)
        {
            if (selectedArticoleComanda != null)
            {
                // The previous selection goes back to LightGray before the new one is chosen.
                selectedArticoleComanda.BackgroundColor = Colors.LightGray;
            }

            // Tapping the selected button again deselects it. In article-transfer mode, both
            // arrows are then greyed out.
            if (selectedArticoleComanda == selectedButton)
            {
                selectedArticoleComanda = null;

                if (mod_TransferaArticol)
                {
                    if (_viewTransferaProduse.ButtonTransferaDreapta.IsEnabled == true)
                    {
                        _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                        _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                    }
                    if (_viewTransferaProduse.ButtonTransferaStanga.IsEnabled == true)
                    {
                        _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                        _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";
                    }
                }
            }

            else
            {
                selectedArticoleComanda = selectedButton;
                // The state is read from the line grid's StateProperty. Lines in state "Nul"
                // cannot be selected.
                string state = ((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.StateProperty) as string;

                if (state != "Nul")
                {
                    if (mod_TransferaArticol)
                    {
                        // During an article transfer, the origin decides which arrow opens:
                        // "ArticoleComanda" enables the right arrow and "ModTransferProdus"
                        // enables the left one. Discount lines cannot be transferred, so they are
                        // deselected instead.
                        if (state != "Discount")
                        {
                            if ((string)((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.OriginProperty) == "ArticoleComanda")
                            {
                                _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = true;
                                _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                                _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright.png";
                                _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";
                            }

                            if ((string)((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.OriginProperty) == "ModTransferProdus")
                            {
                                _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                                _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = true;
                                _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                                _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft.png";
                            }
                        }

                        else
                        {
                            selectedArticoleComanda.BackgroundColor = Colors.LightGray;
                            selectedArticoleComanda = null;

                            if (gridBaraEditare is not null)
                            {
                                stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                                gridBaraEditare = null;
                            }

                            _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                            _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                            _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                            _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";
                        }
                    }

                    // Checked because the discount branch above may have cleared the selection.
                    if (selectedArticoleComanda is not null)
                    {
                        selectedArticoleComanda.BackgroundColor = Colors.DarkGray;
                    }
                }
                else
                {
                    // A "Nul" line clears the selection, the marker and the edit bar, and greys
                    // out both transfer arrows.
                    selectedArticoleComanda.BackgroundColor = Colors.LightGray;
                    selectedArticoleComanda = null;

                    if(lastArticolAdaugat != null)
                    {
                        Microsoft.Maui.Controls.View lastBoxViewState = (Microsoft.Maui.Controls.View)lastArticolAdaugat.Children[6];
                        lastBoxViewState.IsVisible = false; //dca dau in acelasi buton, iar cand e deschis sa il inchida
                        lastBoxViewState.Opacity = 0;
                        lastArticolAdaugat = null;
                    }

                    if (gridBaraEditare is not null)
                    {
                        stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                        gridBaraEditare = null;
                    }
                    _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                    _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                    _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                    _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";

                }
            }
        }

        // The edit-bar stage runs only outside both transfer modes. The old bar is removed first,
        // so the list never holds two bars.
        if (!mod_TransferaArticol && !mod_TransferaComanda) // deschidere sau inchidere bara de editare
        {
           if(gridBaraEditare != null)  
           {
                stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
           }

            if(selectedArticoleComanda != null)
            {
                DataRow dr = ((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                string state = ((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.StateProperty) as string;

                // Ordinary lines get a bar only when anulat is "0", the order is not cashed, and
                // no panel is visible.
                if (dr["anulat"].ToString().Trim() == "0" && !comandaIncasata && !_stacklayoutIncasareIsVisible && !_stacklayoutClientIsVisible && !_stacklayoutIstoricMasaIsVisible)
                {
                    // Discount and Bacsis lines share the discount bar.
                    if (state != "Discount" && state != "Bacsis")
                    {
                        if (state == "Normal")
                        {
                            gridBaraEditare = BaraEditare_Normal; 
                            string cantitate = dr["cantitate"].ToString();
                            decimal convertedcantitate = Convert.ToDecimal(cantitate.Replace(",", "."), CultureInfo.InvariantCulture);
                            // On the Normal bar, child 2 (a button) and child 3 (its image) are
                            // disabled and dimmed when the quantity is exactly 1. For example,
                            // "1.000" disables them and "2.000" enables them.
                            if (convertedcantitate == 1)
                            {
                                ((Button)gridBaraEditare.Children[2]).IsEnabled = false;
                                ((Button)gridBaraEditare.Children[2]).Opacity = 0.5;
                                ((Image)gridBaraEditare.Children[3]).Opacity = 0.5;
                            }
                            else
                            {
                                ((Button)gridBaraEditare.Children[2]).IsEnabled = true;
                                ((Button)gridBaraEditare.Children[2]).Opacity = 1;
                                ((Image)gridBaraEditare.Children[3]).Opacity = 1;
                            }

                        }

                        if (state == "Comandat")
                        {
                            gridBaraEditare = BaraEditare_Comandat;
                        }

                        if (state == "Preparat")
                        {
                            gridBaraEditare = BaraEditare_Preparat;
                        }

                        if (state == "Servit")
                        {
                            gridBaraEditare = BaraEditare_Servit;
                        }
                    }
                    
                    else
                    {
                        gridBaraEditare = BaraEditare_Discount;
                    }

                    // The bar is inserted directly after the line grid, which must be a direct
                    // child of stacklayoutArticoleComanda.
                    Grid parent = (Grid)selectedArticoleComanda.Parent;
                    int index = stacklayoutArticoleComanda.Children.IndexOf(parent);
                    stacklayoutArticoleComanda.Insert(index + 1, gridBaraEditare);
                }
                else if (state =="Bacsis" && mod_Incasare)
                {
                    // While cashing, a Bacsis line gets the discount bar even when the conditions
                    // above for ordinary lines fail.
                    gridBaraEditare = BaraEditare_Discount; ;
                    Grid parent = (Grid)selectedArticoleComanda.Parent;
                    int index = stacklayoutArticoleComanda.Children.IndexOf(parent);
                    stacklayoutArticoleComanda.Insert(index + 1, gridBaraEditare);
                }
                else
                {
                    // Any other case clears the selection and removes the bar.
                    selectedArticoleComanda.BackgroundColor = Colors.LightGray;
                    selectedArticoleComanda = null;
                    if (gridBaraEditare is not null)
                    {
                        stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                    }
                    gridBaraEditare = null;
                }
            }    
        }    
    }


    
}
