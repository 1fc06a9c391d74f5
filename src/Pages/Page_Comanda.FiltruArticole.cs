/*
 * Holds the parts of the order page that pick and filter the article list and move between orders
 * on a table. The group and store popups are built from DtArticoleGrupe and DtGestiuni, each with
 * a "TOATE" button that clears its filter. A click on any popup button stores the filter in page
 * state, calls FiltreazaArticole, sets the page navigation buttons and closes the popup through
 * the field that holds it. The order helpers reload the table's orders, add an article's price to
 * the order's totals and write them to Firebird, check line states and payment input, and move
 * stock between "stoc" and "stoc_tmp".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui.Controls.Shapes;
using RentaRia.CustomControls;
using RentaRia.Pages.CustomViews;
using ImageButton = Microsoft.Maui.Controls.ImageButton;
using static RentaRia.Classes.Global;
using static RentaRia.Classes.AttachedProperties;
using static RentaRia.Classes.Functions;
using static RentaRia.Classes.DatabaseCache;
using static RentaRia.Classes.DatabaseCacheMasa;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
    /// <summary>
    /// Each open popup is kept in a field so that the handler of a button inside it can close it;
    /// the field is null while that popup is not open.
    /// </summary>
    CustomPopupGestiuni _customPopupGestiuni;
    CustomPopupGrupe _customPopupGrupe;
    CustomPopupPickerComandaPhone _customPopupPickerComandaPhone;
    /// <summary>
    /// Replaced with a new empty list each time RefreshComenziMasaAsync reloads the table's orders.
    /// </summary>
    List<double> meseDiscount;

    #region Meniu Articole

    /// <summary>
    /// Builds a new group popup on every click, so its buttons always match the current rows of
    /// DtArticoleGrupe and the current filter.
    /// </summary>
    private async void buttonGrupe_Clicked(object sender, EventArgs e)
    {
        _customPopupGrupe = new CustomPopupGrupe();
        _customPopupGrupe.CanBeDismissedByTappingOutsideOfPopup = false;
        _customPopupGrupe.ButtonGrupeRenunta.Clicked += (s, h) => buttonGrupeRenunta_Clicked(s, h);
        
        _customPopupGrupe.StacklayoutLiniiGrupe.Children.Clear();
            
        // StyleId "TOATE" is the marker that buttonAfiseazaArticoleGrupa_Clicked reads to clear
        // the group filter instead of setting one.
        Button buttonAllGrupe = new Button()
        {
            Text = "TOATE GRUPELE",
            Background = Colors.LightGray,
            Margin = new Thickness(4 * UIMultiplierWidth, 4 * UIMultiplierHeight),
            FontSize = 14 * SizeMultiplier * UIMultiplierWidth, 
            WidthRequest = 250 * UIMultiplierWidth * SizeMultiplier,
            HeightRequest = 60 * SizeMultiplier * UIMultiplierHeight, 
            Padding = new Thickness(1 * UIMultiplierWidth, 1 * UIMultiplierHeight),
            FontAttributes = FontAttributes.Bold,
            StyleId = "TOATE",
            TextColor = Colors.Black,
            CornerRadius = 0,
        };
        buttonAllGrupe.Clicked += (s, ex) => buttonAfiseazaArticoleGrupa_Clicked(s, ex);
        _customPopupGrupe.StacklayoutLiniiGrupe.Add(buttonAllGrupe);
            
        // The active filter is found by comparing StyleId with filtruDenumireGrupa, so "TOATE" is
        // highlighted when no group filter is set.
        if (buttonAllGrupe.StyleId == filtruDenumireGrupa)
        {
            buttonAllGrupe.Background = TryGetColor("Saga");
            buttonAllGrupe.TextColor = Colors.White;
        }
        else
            buttonAllGrupe.BorderWidth = 0;

        foreach (DataRow drGrupa in DtArticoleGrupe.Rows)
        {
            // ClassId carries the group code and StyleId the trimmed name; the click handler
            // copies both into filtruCodGrupa and filtruDenumireGrupa.
            Button btnGrupa = new Button()
            {
                Text = drGrupa["denumire"].ToString().Trim(),
                Background = Colors.LightGray,
                Margin = new Thickness(4 * UIMultiplierWidth, 4 * UIMultiplierHeight),
                FontSize = 14 * SizeMultiplier * UIMultiplierWidth, 
                WidthRequest = 250 * UIMultiplierWidth * SizeMultiplier,
                HeightRequest = 60 * SizeMultiplier * UIMultiplierHeight, 
                Padding = new Thickness(1 * UIMultiplierWidth, 1 * UIMultiplierHeight),
                ClassId = drGrupa["cod"].ToString(),
                StyleId = drGrupa["denumire"].ToString().Trim(),
                TextColor = Colors.Black,
                CornerRadius = 0,
            };
            btnGrupa.Clicked += (s, ex) => buttonAfiseazaArticoleGrupa_Clicked(s, ex);
            _customPopupGrupe.StacklayoutLiniiGrupe.Add(btnGrupa);

            if (btnGrupa.StyleId == filtruDenumireGrupa)
            {
                btnGrupa.TextColor = Colors.White;
                btnGrupa.Background = TryGetColor("Saga");
            }
            else
                btnGrupa.BorderWidth = 0;
        }

        await this.ShowPopupAsync(_customPopupGrupe);
    }

    /// <summary>
    /// Only drops the reference to the group popup; the button is wired to this handler before the
    /// popup is shown.
    /// </summary>
    private void buttonGrupeRenunta_Clicked(object s, EventArgs e)
    {
        _customPopupGrupe = null;
    }
    
    /// <summary>
    /// Builds the store popup the same way the group popup is built, from the rows of DtGestiuni.
    /// </summary>
    private async void buttonGestiuni_Clicked(object sender, EventArgs e)
    {
        _customPopupGestiuni = new CustomPopupGestiuni();
        _customPopupGestiuni.CanBeDismissedByTappingOutsideOfPopup = false;
        _customPopupGestiuni.ButtonGestiuniRenunta.Clicked += (s, h) => buttonGestiuniRenunta_Clicked(s, h);
        
        _customPopupGestiuni.StacklayoutLiniiGestiuni.Children.Clear();
            
        Button buttonAllGestiuni = new Button()
        {
            Text = "TOATE GESTIUNILE",
            Background = Colors.LightGray,
            Margin = new Thickness(4 * UIMultiplierWidth, 4 * UIMultiplierHeight),
            FontSize = 14 * SizeMultiplier * UIMultiplierWidth, 
            WidthRequest = 250 * UIMultiplierWidth * SizeMultiplier,
            HeightRequest = 60 * SizeMultiplier * UIMultiplierHeight, 
            Padding = new Thickness(1 * UIMultiplierWidth, 1 * UIMultiplierHeight),
            HorizontalOptions = LayoutOptions.Center,
            FontAttributes = FontAttributes.Bold,
            StyleId = "TOATE",
            TextColor = Colors.Black,
            CornerRadius = 0,
        };
        buttonAllGestiuni.Clicked += (s, ex) => buttonAfiseazaArticoleGestiuni_Clicked(s, ex);
        _customPopupGestiuni.StacklayoutLiniiGestiuni.Add(buttonAllGestiuni);
            
        if (buttonAllGestiuni.StyleId == filtruDenumireGestiune)
        {
            buttonAllGestiuni.TextColor = Colors.White;
            buttonAllGestiuni.Background = TryGetColor("Saga");
        }
        else
            buttonAllGestiuni.BorderWidth = 0;

        foreach (DataRow drGestiune in DtGestiuni.Rows)
        {
            Button btnGestiune = new Button()
            {
                Text = drGestiune["denumire_gestiune"].ToString().Trim(), 
                Background = Colors.LightGray,
                Margin = new Thickness(4 * UIMultiplierWidth, 4 * UIMultiplierHeight),
                FontSize = 14 * SizeMultiplier * UIMultiplierWidth, 
                WidthRequest = 250 * UIMultiplierWidth * SizeMultiplier,
                HeightRequest = 60 * SizeMultiplier * UIMultiplierHeight, 
                Padding = new Thickness(1 * UIMultiplierWidth, 1 * UIMultiplierHeight),
                HorizontalOptions = LayoutOptions.Center,
                ClassId = drGestiune["cod_gestiune"].ToString(), 
                StyleId = drGestiune["denumire_gestiune"].ToString(),
                TextColor = Colors.Black,
                CornerRadius = 0,
            };
            btnGestiune.Clicked += (s, ex) => buttonAfiseazaArticoleGestiuni_Clicked(s, ex);
            _customPopupGestiuni.StacklayoutLiniiGestiuni.Add(btnGestiune);

            if (btnGestiune.StyleId == filtruDenumireGestiune)
            {
                btnGestiune.TextColor = Colors.White;
                btnGestiune.Background = TryGetColor("Saga");
            }
            else
                btnGestiune.BorderWidth = 0;
        }

        await this.ShowPopupAsync(_customPopupGestiuni);
    }

    private void buttonGestiuniRenunta_Clicked(object s, EventArgs e)
    {
        _customPopupGestiuni = null;
    }
    
    /// <summary>
    /// Shared by every group button: "TOATE" clears the group filter, and any other button sets the
    /// filter from the code and name kept on the button.
    /// </summary>
    private async void buttonAfiseazaArticoleGrupa_Clicked(object sender, EventArgs ex)
    {
        if (((Button)sender).StyleId != "TOATE")
        {
            filtreazaGrupa = true;
            filtruCodGrupa = ((Button)sender).ClassId;
            filtruDenumireGrupa = ((Button)sender).StyleId;
        }
        else
        {
            filtreazaGrupa = false;
            filtruCodGrupa = string.Empty;
            filtruDenumireGrupa = "TOATE";
        }

        // The filter fields must be set before this call, because FiltreazaArticole rebuilds the
        // list and NumarPagini from them.
        await FiltreazaArticole();

        // Both navigation buttons are enabled only when the filtered list fills more than one
        // page; otherwise they are disabled and dimmed to half opacity.
        if (NumarPagini > 1)
        {
            buttonNavigareInainte.IsEnabled = true;
            buttonNavigareInainte.Background = Colors.LightGray;
            buttonNavigareInapoi.IsEnabled = true;
            buttonNavigareInapoi.Background = Colors.LightGray;
        }
        else
        {
            buttonNavigareInainte.IsEnabled = false;
            buttonNavigareInainte.Background = Colors.LightGray;
            buttonNavigareInainte.Opacity = 0.5;
            buttonNavigareInapoi.IsEnabled = false;
            buttonNavigareInapoi.Background = Colors.LightGray;
            buttonNavigareInapoi.Opacity = 0.5;
        }

        // Assumes the group popup is still open; the field is nulled afterwards, so a second click
        // on a stale button would find no popup to close.
        _customPopupGrupe.Close();
        _customPopupGrupe = null;
    }
    
    /// <summary>
    /// Store filter counterpart of the group handler; it also sets boxviewFadeBackground to 0.65
    /// opacity before filtering.
    /// </summary>
    private async void buttonAfiseazaArticoleGestiuni_Clicked(object sender, EventArgs ex)
    {
        boxviewFadeBackground.Opacity = 0.65f;
        
        if (((Button)sender).StyleId != "TOATE")
        {
            filtreazaGestiune = true;
            filtruCodGestiune = ((Button)sender).ClassId;
            filtruDenumireGestiune = ((Button)sender).StyleId;
        }
        else
        {
            filtreazaGestiune = false;
            filtruCodGestiune = string.Empty;
            filtruDenumireGestiune = "TOATE";
        }

        await FiltreazaArticole();
        
        // The back button is disabled whatever the page count, and the forward button is enabled
        // only when there is more than one page.
        buttonNavigareInapoi.IsEnabled = false;
        if (NumarPagini > 1)
        {
            buttonNavigareInainte.IsEnabled = true;
        }
        else
        {
            buttonNavigareInainte.IsEnabled = false;
        }

        _customPopupGestiuni.Close();
        _customPopupGestiuni = null;
    }

    /// <summary>
    /// Picks the table to page through. With an empty search box, _dtArticoleCautare is used only
    /// if it has rows and DtArticole otherwise. With search text, _dtArticoleCautare is always
    /// used, so a search with no match shows an empty page rather than the full list.
    /// </summary>
    private void SchimbarePagina(int page)
    {
        PaginaArticoleSelectata = page;

        if (string.IsNullOrWhiteSpace(entrySearchBox.Text))
        {
            if (_dtArticoleCautare.Rows.Count > 0)
                ActualizeazaPaginaArticole(PaginaArticoleSelectata, _dtArticoleCautare);
            else
                ActualizeazaPaginaArticole(PaginaArticoleSelectata, DtArticole);
        }
        else
            ActualizeazaPaginaArticole(PaginaArticoleSelectata, _dtArticoleCautare);
    }

    #endregion
    
    #region Picker Comanda
    
    /// <summary>
    /// IncarcaArticoleMasa runs on a thread pool thread, and the next steps wait for it because
    /// they read DtComenziMasa.
    /// </summary>
    private async Task RefreshComenziMasaAsync()
    {
        //Imi iau din DB comenzile disponibile pe masa respectiva
        await Task.Run(() => IncarcaArticoleMasa());

        //Daca exista comenzi pe masa, incarcam comanda selectata
        meseDiscount = new List<double>();
        // With at least one order on the table, the selected one is loaded and the table total and
        // header are refreshed. Without orders IsComandaCreata is set to false, so the page acts
        // as if no order exists yet.
        if (DtComenziMasa.Rows.Count > 0)
        {
            IsComandaCreata = true;
            
            //Incarc comanda
            await PickerComanda_UpdateComanda(IndexComandaSelectata, true, true);
            ActualizeazaValoareMasa();
            RefreshHeaderText(true);
        }
        else
        {
            IsComandaCreata = false;
            RefreshHeaderText(false);
        }
    }

    //Metoda pentru reincarcarea comenzii curente din Baza de date (fara a reciti masa)
    private async Task ExecuteUpdateComanda()
    {
        // The table's orders are reloaded only when the table already has orders. Any exception in
        // this method is caught and ignored.
        try
        {
            //Daca un articol este selectat, il memoram pana la reincarcarea comenzii
            DataRow drSelectedArticol = null;
            if (selectedArticoleComanda != null)
            {
                // The selected line's DataRow is read from its parent Grid before the reload,
                // because the reload rebuilds the line grids.
                DataRow tmpSelectedGridData = ((Grid)selectedArticoleComanda.Parent).GetValue(DataRowProperty) as DataRow;
                if (tmpSelectedGridData != null)
                {
                    drSelectedArticol = tmpSelectedGridData;
                }
            }

            //Memoram in DataTable articolele disponibile pentru the Table, si le actualizam in cache
            if (DtComenziMasa.Rows.Count > 0)
            {
                await Task.Run(() => IncarcaArticoleMasa());
                
                await PickerComanda_UpdateComanda(IndexComandaSelectata, true, false);
                ActualizeazaValoareComanda(IndexComandaSelectata);
            }

            if (drSelectedArticol != null)
            {
                //Cautam articolul intre toate articolele comenzii, si daca il gasim, il marcam ca selectat
                foreach (Grid g in stacklayoutArticoleComanda.Children)
                {
                    Grid gridArticol = (Grid)g;
                    if (gridArticol != null)
                    {
                        DataRow drTestArticol = gridArticol.GetValue(DataRowProperty) as DataRow;
                        if (drTestArticol != null)
                        {
                            // After the rebuild the same line is found by its name and by its
                            // comandat, servit, preparat and anulat values, all trimmed. Only the
                            // first match reopens the edit bar, so two lines equal in all five
                            // fields are treated as one.
                            if (drTestArticol["denumire_articol"].ToString().Trim() == drSelectedArticol["denumire_articol"].ToString().Trim() &&
                                drTestArticol["comandat"].ToString().Trim() == drSelectedArticol["comandat"].ToString().Trim() &&
                                drTestArticol["servit"].ToString().Trim() == drSelectedArticol["servit"].ToString().Trim() &&
                                drTestArticol["preparat"].ToString().Trim() == drSelectedArticol["preparat"].ToString().Trim() &&
                                drTestArticol["anulat"].ToString().Trim() == drSelectedArticol["anulat"].ToString().Trim())
                            {
                                // Child 0 of each line grid is assumed to be the Button that
                                // DeschideBaraEditare expects.
                                DeschideBaraEditare((Button)gridArticol.Children[0]);
                                break;
                            }
                        }
                    }
                }
            }
        }
        catch
        {
            
        }
    }

    //Metoda folosita cand se adauga articole in comanda, pt a ajusta si pretul comenzii
    private void MaresteValoareComanda(int indexComanda, DataRow dtArticol)
    {
        //Adaugam pretul articolului adaugat
        var totalCurent = Convert.ToDecimal(dtArticol["pret_tva"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture) * Convert.ToDecimal(dtArticol["cantitate"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture);

        //Adaugam TVA-ul articolului adaugat
        var totalTvaCurent = Convert.ToDecimal(dtArticol["valoare_tva"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture);

        //Adaugam valoarea pretului la valoarea ramasa a comenzii
        DtComenziMasa.Rows[indexComanda]["valoare"] = Convert.ToDecimal(DtComenziMasa.Rows[indexComanda]["valoare"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture) + (totalCurent - totalTvaCurent);
        
        //Adaugam valoarea cu TVA la valoarea ramasa a comenzii
        DtComenziMasa.Rows[indexComanda]["total"] = Convert.ToDecimal(DtComenziMasa.Rows[indexComanda]["total"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture) + totalCurent;

        //Adaugam valoarea TVA-ului la valoarea ramasa a comenzii
        DtComenziMasa.Rows[indexComanda]["valoare_tva"] = Convert.ToDecimal(DtComenziMasa.Rows[indexComanda]["valoare_tva"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture) + totalTvaCurent;

        //Actualizam textul comenzii curente si header-ul
        RefreshPickerComandaText(IndexComandaSelectata);
        // The picker text is refreshed for IndexComandaSelectata, not for the indexComanda
        // argument.
        RefreshHeaderText(true);

        //Cand primim un nou articol, updatam valoarea in baza de date, instant
        FbConnection fcon = GetFirebirdConnection();
        FbCommand fcmd = fcon.CreateCommand();
        // The new totals are written to the database at once. Only an order row whose id matches
        // and whose stare_comanda equals "D" is updated.
        fcmd.CommandText = "UPDATE comenzi set valoare = @valoare, total = @total, valoare_tva = @valoare_tva where id = @id and stare_comanda = @stare_comanda";
        fcmd.Parameters.Add("@valoare", FbDbType.Decimal).Value = DtComenziMasa.Rows[indexComanda]["valoare"];
        fcmd.Parameters.Add("@valoare_tva", FbDbType.Decimal).Value = DtComenziMasa.Rows[indexComanda]["valoare_tva"];
        fcmd.Parameters.Add("@total", FbDbType.Decimal).Value = DtComenziMasa.Rows[indexComanda]["total"];
        // The id parameter is declared as a Decimal while its value is taken from the order's id
        // column.
        fcmd.Parameters.Add("@id", FbDbType.Decimal).Value = DtComenziMasa.Rows[indexComanda]["id"];
        // The order state is passed as a one-character string.
        fcmd.Parameters.Add("@stare_comanda", FbDbType.Char).Value = "D";
        // The connection is opened just before the command runs and closed right after it, with no
        // transaction around the write.
        OpenConnectionEx(fcon);
        fcmd.ExecuteNonQuery();
        RentaRia.Classes.Functions.CloseConnection(fcon);
    }

    #endregion
    
    #region Comenzi RentaRia Functions

    /// <summary>
    /// Returns false when the order has no lines. For "Comandat", any line in state Normal or
    /// Anulat gives false. For "Servit", any line in state Comandat, Normal or Preparat gives
    /// false. Lines with no state never block, and any other status string returns true when lines
    /// exist. Example: lines Comandat and Servit give false for "Servit".
    /// </summary>
    private bool VerificaStatusComanda(string status)
    {
        bool result = true;
        if (stacklayoutArticoleComanda.Children.Count > 0)
        {
            // Every child of the lines stack is cast to Grid, so the stack must hold only Grid
            // children.
            foreach (Grid g in stacklayoutArticoleComanda.Children)
            {
                var gridState = g.GetValue(StateProperty) as string;
                if (status == "Comandat")
                {
                    if (gridState != null && (gridState == "Normal" || gridState == "Anulat"))
                    {
                        result = false;
                    }
                }

                if (status == "Servit")
                {
                    if (gridState != null && (gridState == "Comandat" || gridState == "Normal" || gridState == "Preparat"))
                    {
                        result = false;
                    }
                }
            }
        }
        else
            result = false;

        return result;
    }

    //Metoda pentru a verifica daca incasarea este valida sau nu
    private bool VerificaValoareIncasare(string campIncasare)
    {
        // Empty or null input is invalid. Other input has its commas replaced by dots and is
        // parsed with NumberStyles.Any in the invariant culture. The parsed amount must be
        // strictly positive: "0" and "-5" are rejected, and "12,5" is accepted as 12.5.
        var valid = true;
        
        //Verificam daca valoarea incasata a fost completata
        if (string.IsNullOrEmpty(campIncasare))
            return false;
        
        //Verific si daca textul scris este ok ca si format
        if (decimal.TryParse(campIncasare.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var incasat))
        {
            if (incasat <= decimal.Zero)
                valid = false;
        }
        else
            valid = false;

        return valid;
    }
    #endregion

    #region Global Functions
    //Metode
    private async Task ActualizeazaStoc(DataRow drArticol, decimal cantitate)
    {
        // Moves cantitate from "stoc" to "stoc_tmp" on the article row, so the sum of the two
        // stays the same. A negative quantity moves stock back. A null "stoc" counts as zero, but
        // "stoc_tmp" must hold a number or the conversion throws.
        if (drArticol != null)
        {
            var stoc = drArticol["stoc"] != DBNull.Value ? Convert.ToDecimal(drArticol["stoc"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture) : default(decimal);
            var stocTmp = Convert.ToDecimal(drArticol["stoc_tmp"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
            var currentStoc = drArticol["stoc"] != DBNull.Value ? stoc : default(decimal);

            var newStocTmp = stocTmp + cantitate;
            var newStoc = stoc - cantitate;

            drArticol["stoc_tmp"] = newStocTmp;
            drArticol["stoc"] = newStoc;

            var codArticol = drArticol["cod"].ToString().Trim();

            foreach (Grid gridArticol in gridArticole.Children)
            {
                DataRow drTmp = gridArticol.GetValue(DataRowProperty) as DataRow;
                if (drTmp != null)
                {
                    if (codArticol == drTmp["cod"].ToString().Trim())
                    {
                        // The info icon changes only when the stock crosses zero. Example: stoc 1
                        // less 1 gives 0, so the icon turns "info_red". Stoc 0 with cantitate -2
                        // gives 2, so it turns "info_blue". Changes that stay on one side of zero
                        // leave the icon as it is.
                        if ((currentStoc > decimal.Zero && newStoc <= decimal.Zero) || (currentStoc <= decimal.Zero && newStoc > decimal.Zero))
                        {
                            // Child 2 of each article grid is assumed to be the stock ImageButton;
                            // the loop stops at the first grid whose code matches.
                            var imgStoc = (ImageButton)gridArticol.Children[2];
                            imgStoc.Source = currentStoc > decimal.Zero ? "info_red" : "info_blue";
                            break;
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region Gesture Handlers
    /// <summary>
    /// Lists every order on the table in row order. Each option carries its row index i, and the
    /// selected order is flagged true. The label is "Comanda {nr_comanda} - {total}", with the
    /// total shown to two decimals, so "45,5" is shown as "45.50".
    /// </summary>
    private async void buttonPickerComanda_Clicked(object sender, EventArgs e)
    {
        _customPopupPickerComandaPhone = new CustomPopupPickerComandaPhone();
        _customPopupPickerComandaPhone.CanBeDismissedByTappingOutsideOfPopup = false;
        _customPopupPickerComandaPhone.ButtonPickerComandaAnuleaza.Clicked += (s, d) => buttonPickerComandaAnuleaza_Clicked(s, d);
        
        _customPopupPickerComandaPhone.StackLayoutPickerComanda.Children.Clear();

        //Adaugam restul comenzilor pe _customPopupPickerComanda
        for (int i = 0; i < DtComenziMasa.Rows.Count; i++)
        {
            if (i != IndexComandaSelectata)
            {
                _customPopupPickerComandaPhone.StackLayoutPickerComanda.Children.Add(GetGridOptiunePickerComanda("Comanda " + DtComenziMasa.Rows[i]["nr_comanda"].ToString() + " - " + Convert.ToDecimal(DtComenziMasa.Rows[i]["total"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture).ToString("0.00"), i, false));
            }
            else
            {
                //Adaugam si comanda curenta, dar acesteia ii dam focus (e bold)
                _customPopupPickerComandaPhone.StackLayoutPickerComanda.Children.Add(GetGridOptiunePickerComanda("Comanda " + DtComenziMasa.Rows[i]["nr_comanda"].ToString() + " - " + Convert.ToDecimal(DtComenziMasa.Rows[i]["total"].ToString().Replace(',', '.'), CultureInfo.InvariantCulture).ToString("0.00"), i, true));
            }
        }
        
        await this.ShowPopupAsync(_customPopupPickerComandaPhone);
    }

    /// <summary>
    /// Only clears the reference; the picker popup itself is not closed here.
    /// </summary>
    private void buttonPickerComandaAnuleaza_Clicked(object s, EventArgs e)
    {
        _customPopupPickerComandaPhone = null;
    }

    /// <summary>
    /// Without a connection the method returns at once and the picker stays open. Otherwise it
    /// closes the picker, which must still be open because its field is used without a null check.
    /// </summary>
    private async void buttonSchimbareComanda_Clicked(object sender, EventArgs e)
    {
        if (!IsConnectionAvailable())
            return;

        _customPopupPickerComandaPhone.Close();
        _customPopupPickerComandaPhone = null;
        
        // The button's ClassId must hold the order's row index in DtComenziMasa, as a whole-number
        // string that Convert.ToInt32 can read.
        await PickerComanda_UpdateComanda(Convert.ToInt32(((Button)sender).ClassId), true, true);
    }
    #endregion
}
