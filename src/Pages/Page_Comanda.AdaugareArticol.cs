/*
 * Adds catalogue items to the selected table order and supports the item grid around it: search,
 * paging, an item information popup and the quantity box. A tile tap runs
 * buttonAdaugaArticolComanda_Clicked, which checks the order state, stock and price, resolves a
 * missing warehouse and normalizes the quantity. It then calls AdaugaButonArticolComanda, which
 * either adds the quantity to a matching unsent row or builds a new row and grid, creating the
 * order in the database on the first add. Only after that is stock adjusted. The new item's button
 * is kept in buttonToSelect so that going back to the order view can open the edit bar on it.
 */
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Internals;
using Plugin.Connectivity;
using RentaRia.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
    /// <summary>
    /// Holds the item information popup while it is open. Each info tap replaces it, and the
    /// popup's close button sets it to null.
    /// </summary>
    CustomViews.CustomPopupInformatiiArticol _customPopupInformatiiArticol;
    /// <summary>
    /// Holds the result of a text search made inside the group or warehouse filtered list
    /// (_dtArticoleCautare), as opposed to a search over all of the user's items.
    /// </summary>
    DataTable _dtArticoleSubCautare;
    /// <summary>
    /// Set to button child 0 of the most recently created order item grid.
    /// buttonNavigareInapoiPagina_Clicked consumes it to open the edit bar, then clears it.
    /// </summary>
    Button buttonToSelect;

    /// <summary>
    /// Returns false when creating the order fails or CreeazaRowArticol yields null, otherwise
    /// true. It merges into an existing row or adds a new one. gridArticole stays disabled for the
    /// duration; on the false paths it is left disabled and the caller's finally re-enables it.
    /// </summary>
    private async Task<bool> AdaugaButonArticolComanda(DataRow drArticol, decimal cantitate)
    {
        gridArticole.IsEnabled = false;

        // The new item's 1-based list position. The edit bar grid sits in the same stack and is
        // not counted, so three items plus the bar (4 children) give 4, not 5.
        int listPos = stacklayoutArticoleComanda.Children.Count + 1;
        if (gridBaraEditare != null && gridBaraEditare.Parent == stacklayoutArticoleComanda)
        {
            listPos -= 1;
        }

        var addArticol = true;

        if (DatabaseCacheMasa.DtComenziMasa != null && DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
        {
            // Only a row of the selected order with the same code that is neither sent (comandat)
            // nor served and has a positive quantity can absorb the new quantity. Apostrophes in
            // the code are doubled so the Select filter expression stays valid.
            var existentArticol = _dtArticoleMasa.Select("id_comanda = " + DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"].ToString() + " AND cod_articol = '" + drArticol["cod"].ToString().Replace("'", "''") + "' AND comandat = 0 AND servit = 0 and cantitate > 0").FirstOrDefault();

            if (existentArticol != null)
            {
                // The stored quantity may be text with a comma decimal separator, so it is
                // normalized before adding. For example, "2,500" plus 1 gives 3.5.
                existentArticol["cantitate"] = Convert.ToDecimal(existentArticol["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) + cantitate;
                var moveApply = false;
                if (gridBaraEditare != null)
                {
                    // Finds the edit bar's index among the stack children. If the bar is not
                    // there, the index ends equal to the child count.
                    var indexGridBaraEditare = 0;
                    foreach (Grid gridArticolItem in stacklayoutArticoleComanda.Children)
                    {
                        if (gridArticolItem == gridBaraEditare)
                        {
                            break;
                        }
                        indexGridBaraEditare++;
                    }

                    var indexArticol = 0;
                    foreach (Grid gridArticolItem in stacklayoutArticoleComanda.Children)
                    {
                        var dr = gridArticolItem.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                        if (dr == existentArticol)
                        {
                            // When the edit bar sits directly below the matching item, the bar is
                            // left in place and moveApply stays false.
                            if (indexGridBaraEditare == indexArticol + 1)
                            {
                                continue;
                            }

                            // The removal is posted to the main thread, and gridBaraEditare
                            // becomes null only when that callback runs, not immediately.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                                gridBaraEditare = null;
                            });
                            moveApply = true;

                            break;
                        }
                        indexArticol++;
                    }
                }
                else
                {
                    // With no edit bar open, the updated item is always passed with moveApply set.
                    moveApply = true;
                }

                await ActualizeazaButonArticolComanda(existentArticol, stacklayoutArticoleComanda, true, true, moveApply);

                // Marks the merge as done so the new-row branch below is skipped.
                addArticol = false;
                gridArticole.IsEnabled = true;
            }
        }

        if (addArticol)
        {
            // A detached row built from the order-items schema, used only to build the grid. It is
            // replaced further down by the row CreeazaRowArticol returns.
            DataRow drArticolAdaugat = _dtArticoleMasa.NewRow();
            drArticolAdaugat["denumire_articol"] = drArticol["denumire"];
            drArticolAdaugat["cantitate"] = cantitate;
            drArticolAdaugat["pret_tva"] = drArticol["pret_tva"];
            drArticolAdaugat["anulat"] = "0";
            drArticolAdaugat["cod_articol"] = drArticol["cod"];

            Grid gridArticol = GetNewGridArticolComanda(drArticolAdaugat, drArticol, cantitate, "ArticoleComanda");
            gridArticol.SetValue(AttachedProperties.ListPositionProperty, listPos);
            stacklayoutArticoleComanda.Add(gridArticol);

            // The first item added creates the order in the database. Monitoring is stopped and
            // started again afterwards. On failure the user sees the error and the method returns
            // false.
            if (!IsComandaCreata)
            {
                try
                {
                    await DataBaseTransactions.CreeazaComanda(DatabaseCacheMasa.DtComenziMasa);
                    IsComandaCreata = true;

                    UpdateComanda_StopMonitorizare();
                    UpdateComanda_StartMonitorizare();
                }
                catch (Exception ex)
                {
                    await this.ShowPopupAsyncEx("A aparut o eroare la creearea comenzii noi!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "");
                    return false;
                }
            }

            // Child 0 of the item grid is its button. It is remembered so the edit bar can be
            // opened on it when the order view is shown again.
            buttonToSelect = (Button)((Layout)gridArticol).Children[0];

            View lastSeparatorLine;

            // Child 5 of an item grid is its separator line. If an item was added before, that
            // item's separator is hidden. Otherwise this grid becomes lastArticolAdaugat and its
            // separator fades in over 350 ms.
            if (lastArticolAdaugat != null)
            {
                lastSeparatorLine = (View)((Layout)lastArticolAdaugat).Children[5];
                lastSeparatorLine.IsVisible = false;
            }
            else
            {
                lastArticolAdaugat = gridArticol;
                lastSeparatorLine = (View)((Layout)lastArticolAdaugat).Children[5];
                lastSeparatorLine.IsVisible = true;
                lastSeparatorLine.Opacity = 0;
                lastSeparatorLine.FadeTo(1, 350);
            }

            // The row that is kept and saved comes from CreeazaRowArticol. It is attached to the
            // grid so that lookups by DataRow, such as the merge search above, find this grid.
            drArticolAdaugat = CreeazaRowArticol(drArticol, null, cantitate, IndexComandaSelectata, true);
            if (drArticolAdaugat == null)
            {
                return false;
            }
            gridArticol.SetValue(AttachedProperties.DataRowProperty, drArticolAdaugat);

            // The order total is raised by the new row before the row is sent to the database.
            MaresteValoareComanda(IndexComandaSelectata, drArticolAdaugat);

            IncarcaArticolInBazaDeDate(drArticolAdaugat);
        }

        gridArticole.IsEnabled = true;
        return true;
    }

    // salveaza articolul in baza de date
    private async void buttonAdaugaArticolComanda_Clicked(object sender, EventArgs e)
    {
        // Without a connection the tap is ignored with no message.
        if (!Global.IsConnectionAvailable()) return;

        if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
        {
            // State "A" or "I" marks an order that can no longer change. The check only runs when
            // the table has at least one order.
            string stareComanda = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["stare_comanda"].ToString().Trim();

            if (stareComanda == "A" || stareComanda == "I")
            {
                await this.ShowPopupAsyncEx("Nu puteti modifica o comanda inchisa sau anulata!" + Environment.NewLine + "Trebuie creata o comanda noua.", EDialogButtons.Accept, "");
                return;
            }
        }

        DataRow drArticol = ((Button)sender).Parent.GetValue(AttachedProperties.DataRowProperty) as DataRow;
        bool isNestocat = Global.ParseBoolObject(drArticol["nestocat"]);
        decimal stocArticol = Convert.ToDecimal(drArticol["stoc"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

        // The check looks only at current stock, not at the requested quantity. Stock 0.5 with
        // quantity 3 passes, while stock 0 blocks unless the item is unstocked or negative stock
        // is allowed.
        if (stocArticol <= 0 && !isNestocat && !Global.AllowNegativeStock)
        {
            await this.ShowPopupAsyncEx("Nu este permisa vanzarea pe stoc negativ!" + Environment.NewLine + "Stocul actual al articolului este " + Convert.ToDecimal(drArticol["stoc"].ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString() + " buc!", EDialogButtons.Accept, "Eroare");
            return;
        }

        // A zero or negative price, with or without VAT, blocks the sale.
        if (Convert.ToDecimal(drArticol["pret"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) <= 0 || Convert.ToDecimal(drArticol["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) <= 0)
        {
            await this.ShowPopupAsyncEx("Nu puteti vinde cu pret 0.", EDialogButtons.Accept, "Vanzare nepermisa");
            return;
        }

        // Discount, markup and tip items are recognized by name alone and are exempt from the
        // warehouse requirement.
        var articolIsDiscount = drArticol["denumire"].ToString().Trim() == "DISCOUNT" || drArticol["denumire"].ToString().StartsWith("DISCOUNT CLIENT") || drArticol["denumire"].ToString().StartsWith("DISCOUNT MENIU") || drArticol["denumire"].ToString().Trim() == "ADAOS" || drArticol["denumire"].ToString().Trim() == "BACSIS";
        // Items that are neither procurable nor products and are unstocked are also exempt from
        // the warehouse requirement.
        var articolIsExcludedGestiune = !Convert.ToBoolean(drArticol["aprovizionabil"]) && !Convert.ToBoolean(drArticol["produs"]) && Convert.ToBoolean(drArticol["nestocat"]);

        // With exactly one known warehouse, an item without one simply takes it, and the group
        // search below is skipped.
        if (drArticol["cod_gestiune"].ToString().Trim() == string.Empty && !articolIsDiscount && !articolIsExcludedGestiune && DtGestiuni.Rows.Count == 1)
        {
            drArticol["cod_gestiune"] = DtGestiuni.Rows[0]["cod_gestiune"].ToString().Trim();
            drArticol["denumire_gestiune"] = DtGestiuni.Rows[0]["denumire_gestiune"].ToString().Trim();
        }

        if (drArticol["cod_gestiune"].ToString().Trim() == string.Empty && !articolIsDiscount && !articolIsExcludedGestiune)
        {
            var codGestiuneImplicita = string.Empty;
            var denumireGestiuneImplicita = string.Empty;
            var areGestiuneImplicita = false;

            var dataGrupaArticol = drArticol["cod_grupa"].ToString().Trim();

            // Walks up the dotted group code until a group with a warehouse is found. For example,
            // "1.2.3" becomes "1.2", then "1". "1" then has no dot, so Remove(0) empties it and
            // the loop ends. A group code that is not found ends the loop with an empty code.
            while (!areGestiuneImplicita && dataGrupaArticol != string.Empty)
            {
                // SingleOrDefault throws if two groups share the same code. The exception is not
                // caught in this handler.
                DataRow drGrupa = DtArticoleGrupe.AsEnumerable().Where(gr => gr["cod"].ToString().Trim() == dataGrupaArticol).SingleOrDefault();

                if (drGrupa != null)
                {
                    if (drGrupa["cod_gestiune"].ToString().Trim() != string.Empty)
                    {
                        codGestiuneImplicita = drGrupa["cod_gestiune"].ToString().Trim();
                        denumireGestiuneImplicita = drGrupa["denumire_gestiune"].ToString().Trim();
                        areGestiuneImplicita = true;
                    }
                    else
                    {
                        dataGrupaArticol = dataGrupaArticol.Remove(dataGrupaArticol.LastIndexOf(".") > 0 ? dataGrupaArticol.LastIndexOf(".") : 0);
                    }
                }
                else
                {
                    dataGrupaArticol = string.Empty;
                    areGestiuneImplicita = true;
                }
            }

            // The sale is refused when no group up the hierarchy has a warehouse or a group was
            // found missing, when the item has no group, or when the resulting warehouse is not
            // among the known warehouses. Items exempt from the warehouse requirement pass.
            if (dataGrupaArticol.Trim() == string.Empty || drArticol["cod_grupa"].ToString().Trim() == string.Empty || DtGestiuni.AsEnumerable().Where(a => a["COD_GESTIUNE"].ToString().Trim() == codGestiuneImplicita).Count() == 0)
            {
                if (!articolIsExcludedGestiune)
                {
                    await this.ShowPopupAsyncEx("Lipsa gestiune!" + Environment.NewLine + "Configurati gestiunea articolului in PubLine desktop!", EDialogButtons.Accept, "Vanzare nepermisa");
                    return;
                }
            }

            // Only a warehouse found through the group chain is copied onto the item and saved. A
            // failed update shows the error, but the add still goes ahead.
            if (!Functions.IsNullOrEmpty(codGestiuneImplicita) && !Functions.IsNullOrEmpty(denumireGestiuneImplicita))
            {
                drArticol["cod_gestiune"] = codGestiuneImplicita;
                drArticol["denumire_gestiune"] = denumireGestiuneImplicita;

                // salveaza si in baza de date pt evitarea erorii 'gestiune lipsa'
                FbCommand fbCommandUpdate = Global.GetCommand();
                fbCommandUpdate.CommandText = "UPDATE articole SET cod_gestiune=@cod_gestiune,denumire_gestiune=@denumire_gestiune WHERE cod=@cod";
                fbCommandUpdate.Parameters.Add("@cod_gestiune", FbDbType.VarChar).Value = drArticol["cod_gestiune"].ToString();
                fbCommandUpdate.Parameters.Add("@denumire_gestiune", FbDbType.VarChar).Value = drArticol["denumire_gestiune"].ToString();
                fbCommandUpdate.Parameters.Add("@cod", FbDbType.VarChar).Value = drArticol["cod"].ToString();

                try
                {
                    // The connection is opened just for this statement and closed in finally
                    // whether the update succeeds or not.
                    Functions.OpenConnection(fbCommandUpdate);
                    fbCommandUpdate.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    await this.ShowPopupAsyncEx(ex.Message, EDialogButtons.Accept, "Eroare");
                }
                finally
                {
                    Functions.CloseConnection(fbCommandUpdate);
                }
            }
        }

        // An empty quantity box means one unit.
        if (entryCantitateAdaugare.Text == "")
        {
            entryCantitateAdaugare.Text = "1.000";
        }

        // Rounds the entered quantity to three decimals through formatting. For example, "2,5"
        // becomes "2.500", which parses back as 2.5. Text that is not a number is refused.
        if (!decimal.TryParse(entryCantitateAdaugare.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out var cantitate) || !decimal.TryParse(cantitate.ToString("0.000"), NumberStyles.Any, CultureInfo.InvariantCulture, out cantitate))
        {
            await this.ShowPopupAsyncEx("Cantitate nevalida!", EDialogButtons.Accept, "Vanzare nepermisa");
            return;
        }
        // A tap on a tile does not take the focus from the quantity box, so the box's rule is applied here.
        entryCantitateAdaugare_Unfocused(entryCantitateAdaugare, null);
        // The quantity is read again after the normalization above. A negative entry such as "-2"
        // passes the first parse, is reset to "1.000" by the focus rule and so adds one unit. "0"
        // stays 0.000.
        cantitate = Convert.ToDecimal(entryCantitateAdaugare.Text.Replace(",", "."), CultureInfo.InvariantCulture);

        try
        {
            if (!await AdaugaButonArticolComanda(drArticol, cantitate))
                return;
            // The client discount is recalculated only when the item was actually placed on the
            // order.
            ActualizeazaDiscountClient();

            // Stock is adjusted only after the item has been placed on the order; an item that was
            // not placed leaves it as it was.
            await ActualizeazaStoc(drArticol, cantitate);

            // The quantity box returns to one unit after each successful add.
            entryCantitateAdaugare.Text = 1m.ToString("0.000");
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx(ex.Message, EDialogButtons.Accept, "Eroare");
        }
        finally
        {
            // This also re-enables the grid after AdaugaButonArticolComanda returned false with it
            // still disabled.
            gridArticole.IsEnabled = true;
        }
    }

    private async void buttonVerificaInformatiiArticol_Clicked(object sender, EventArgs e)
    {
        // A fresh popup is built on every tap. The close handler drops the field reference.
        _customPopupInformatiiArticol = new CustomViews.CustomPopupInformatiiArticol();
        _customPopupInformatiiArticol.CanBeDismissedByTappingOutsideOfPopup = false;
        _customPopupInformatiiArticol.ButtonInformatiiArticolInchide.Clicked += (s, p) => buttonInchideInformatiiArticol_Clicked(s, p);

        var drArticol = ((ImageButton)sender).GetValue(AttachedProperties.DataRowProperty) as DataRow;

        // The tile's row is refreshed from the item cache by code, so the popup shows current
        // stock and prices and the tile keeps the fresh row.
        if (DatabaseCache.DtArticole.Select("cod = '" + drArticol["cod"].ToString().Trim().Replace("'", "''") + "'").FirstOrDefault() is DataRow drArticolNew)
        {
            drArticol = drArticolNew;
            ((ImageButton)sender).SetValue(AttachedProperties.DataRowProperty, drArticol);
        }

        _customPopupInformatiiArticol.LabelInformatiiArticol_Title.Text = drArticol["denumire"].ToString().Trim();
        _customPopupInformatiiArticol.LabelInformatiiArticol_Cod.Text = drArticol["cod"].ToString().Trim();
        _customPopupInformatiiArticol.LabelInformatiiArticol_CodGestiune.Text = drArticol["cod_gestiune"].ToString().Trim();
        _customPopupInformatiiArticol.LabelInformatiiArticol_DenumireGestiune.Text = drArticol["denumire_gestiune"].ToString().Trim();
        _customPopupInformatiiArticol.LabelInformatiiArticol_CodGrupa.Text = drArticol["cod_grupa"].ToString().Trim();

        string denumireGrupa = string.Empty;

        // The loop does not stop at a match, so if several groups share the code, the last one's
        // name is shown.
        foreach (DataRow dr in DtArticoleGrupe.Rows)
        {
            if (dr["cod"].ToString() == _customPopupInformatiiArticol.LabelInformatiiArticol_CodGrupa.Text)
            {
                denumireGrupa = dr["denumire"].ToString();
            }
        }

        _customPopupInformatiiArticol.LabelInformatiiArticol_DenumireGrupa.Text = denumireGrupa;
        _customPopupInformatiiArticol.LabelInformatiiArticol_Pret.Text = Convert.ToDecimal(drArticol["pret"], CultureInfo.InvariantCulture).ToString("0.00").Trim();
        _customPopupInformatiiArticol.LabelInformatiiArticol_PretTVA.Text = Convert.ToDecimal(drArticol["pret_tva"], CultureInfo.InvariantCulture).ToString("0.00").Trim();
        _customPopupInformatiiArticol.LabelInformatiiArticol_TVA.Text = drArticol["tva"].ToString().Trim() + "%";
        _customPopupInformatiiArticol.LabelInformatiiArticol_TipArticol.Text = drArticol["den_tip"].ToString().Trim();
        // Total stock is stoc plus stoc_tmp. For example, 5 and 2 show as "7.000", and any comma
        // is replaced with a dot for display.
        _customPopupInformatiiArticol.LabelInformatiiArticol_StocSAGA.Text = (Convert.ToDecimal(drArticol["stoc"], CultureInfo.InvariantCulture) + Convert.ToDecimal(drArticol["stoc_tmp"], CultureInfo.InvariantCulture)).ToString("0.000").Trim().Replace(",", ".");
        _customPopupInformatiiArticol.LabelInformatiiArticol_StocNetransferat.Text = Convert.ToDecimal(drArticol["stoc_tmp"], CultureInfo.InvariantCulture).ToString("0.000").Trim().Replace(",", ".");
        _customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.Text = Convert.ToDecimal(drArticol["stoc"], CultureInfo.InvariantCulture).ToString("0.000").Trim();

        // Unstocked items ("1") hide the stock label and its caption.
        if (drArticol["nestocat"].ToString() != "1")
        {
            _customPopupInformatiiArticol.LabelIAStoc.IsVisible = true;
            _customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.IsVisible = true;
        }
        else
        {
            _customPopupInformatiiArticol.LabelIAStoc.IsVisible = false;
            _customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.IsVisible = false;
        }

        // The stock text is parsed back so that zero or negative stock shows in red.
        if (Convert.ToDecimal(_customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.Text.Replace(",", "."), CultureInfo.InvariantCulture) <= 0)
        {
            _customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.TextColor = Colors.Red;
        }
        else
        {
            _customPopupInformatiiArticol.LabelInformatiiArticol_Stoc.TextColor = Colors.Black;
        }

        await this.ShowPopupAsync(_customPopupInformatiiArticol);
    }

    private async void buttonSearch_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(entrySearchBox.Text))
            {
                entrySearchBox.Unfocus();
                DataTable dtArticoleToSearchIn = DatabaseCache.DtArticole.Clone();
                dtArticoleToSearchIn.Rows.Clear();

                // Without a group or warehouse filter, the search runs over all of the user's
                // items. With a filter, it runs within the filtered list. If nothing matches, the
                // cleared table stays empty, because CopyToDataTable is only called when rows
                // exist.
                if (!filtreazaGrupa && !filtreazaGestiune)
                {
                    _dtArticoleCautare.Clear();

                    await Task.Run(() =>
                    {
                        // The text is escaped, so the match is a literal, case-insensitive
                        // substring. "1+1" matches only the characters 1+1.
                        var drArticole = User.dtArticoleUser.AsEnumerable().Where(x => Regex.IsMatch(x.Field<string>("denumire"), Regex.Escape(entrySearchBox.Text), RegexOptions.IgnoreCase));

                        if (drArticole.Any())
                        {
                            _dtArticoleCautare = drArticole.CopyToDataTable();
                        }
                    });

                    // Page count and the first page come from the search result.
                    Global.CalculeazaNumarPagini(_dtArticoleCautare);
                    ActualizeazaPaginaArticole(0, _dtArticoleCautare);
                    dtArticoleToSearchIn = _dtArticoleCautare;
                }
                else
                {
                    _dtArticoleSubCautare.Clear();

                    await Task.Run(() =>
                    {
                        // Filtered search narrows _dtArticoleCautare without changing it. The
                        // result goes into the sub-search table instead.
                        var drArticoleSubCautare = _dtArticoleCautare.AsEnumerable().Where(x => Regex.IsMatch(x.Field<string>("denumire"), Regex.Escape(entrySearchBox.Text), RegexOptions.IgnoreCase));

                        if (drArticoleSubCautare.Any())
                        {
                            _dtArticoleSubCautare = drArticoleSubCautare.CopyToDataTable();
                        }
                    });

                    Global.CalculeazaNumarPagini(_dtArticoleSubCautare);
                    ActualizeazaPaginaArticole(0, _dtArticoleSubCautare);
                    dtArticoleToSearchIn = _dtArticoleSubCautare;
                }
            }
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx("A aparut o eroare la cautarea articolelor!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "");
        }
    }

    /// <summary>
    /// Clearing the search returns to page 0 of either the full item cache or the filtered list,
    /// whichever was being searched. It does nothing when the box is already blank.
    /// </summary>
    private async void buttonSearchBox_Clear_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(entrySearchBox.Text))
            {
                entrySearchBox.Text = string.Empty;

                if (!filtreazaGrupa && !filtreazaGestiune)
                {
                    Global.PaginaArticoleSelectata = 0;
                    _dtArticoleCautare.Clear();

                    Global.CalculeazaNumarPagini(DatabaseCache.DtArticole);
                    ActualizeazaPaginaArticole(0, DatabaseCache.DtArticole);
                }
                else
                {
                    Global.PaginaArticoleSelectata = 0;
                    _dtArticoleSubCautare.Clear();

                    Global.CalculeazaNumarPagini(_dtArticoleCautare);
                    ActualizeazaPaginaArticole(0, _dtArticoleCautare);
                }

                // Backward paging is off on the first page, and forward paging is enabled only
                // when there is more than one page.
                buttonNavigareInapoi.IsEnabled = false;

                if (Global.NumarPagini > 1)
                {
                    buttonNavigareInainte.IsEnabled = true;
                }
                else
                {
                    buttonNavigareInainte.IsEnabled = false;
                    buttonNavigareInainte.Opacity = 0.20;
                }
            }
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx("A aparut o eroare la cautarea articolelor!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "");
        }
    }

    /// <summary>
    /// The box is emptied on focus so the user types a new quantity, not appending to the old one.
    /// </summary>
    private void entryCantitateAdaugare_Focused(object sender, FocusEventArgs e)
    {
        entryCantitateAdaugare.Text = string.Empty;
    }

    /// <summary>
    /// The rule for the quantity text: a valid non-negative value is shown with three decimals, so
    /// "2,5" becomes "2.500". Negative, unparsable or blank text becomes "1.000".
    /// </summary>
    private void entryCantitateAdaugare_Unfocused(object sender, FocusEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(entryCantitateAdaugare.Text))
        {
            if (decimal.TryParse(entryCantitateAdaugare.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out var val))
            {
                if (val >= 0)
                {
                    entryCantitateAdaugare.Text = val.ToString("0.000");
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
        else
        {
            entryCantitateAdaugare.Text = 1m.ToString("0.000");
        }
    }

    /// <summary>
    /// Switches to the item grid. On the first page the backward paging button is disabled and
    /// dimmed.
    /// </summary>
    private void buttonAdaugaArticol_Clicked(object sender, EventArgs e)
    {
        HideOrShowMainUI(false);
        gridPhoneLayout.IsVisible = true;

        if (Global.PaginaArticoleSelectata == 0)
        {
            buttonNavigareInapoi.IsEnabled = false;
            buttonNavigareInapoi.Opacity = 0.50;
        }
    }

    /// <summary>
    /// On return to the order view, if an item was just added, the edit bar opens on it and the
    /// list scrolls to the selected order item.
    /// </summary>
    private void buttonNavigareInapoiPagina_Clicked(object sender, EventArgs e)
    {
        gridPhoneLayout.IsVisible = false;
        HideOrShowMainUI(true);

        if (buttonToSelect != null)
        {
            DeschideBaraEditare(buttonToSelect);
            buttonToSelect = null;
            scrollviewArticoleComanda.ScrollToAsync(0.00, selectedArticoleComanda.Y, true);
        }
    }

    /// <summary>
    /// Moves one page forward. Once past page 0, both paging buttons are enabled and shown fully
    /// opaque.
    /// </summary>
    private void buttonNavigareInainte_Clicked(object sender, EventArgs e)
    {
        SchimbarePagina(Global.PaginaArticoleSelectata + 1);

        if (Global.PaginaArticoleSelectata > 0)
        {
            buttonNavigareInainte.IsEnabled = true;
            buttonNavigareInainte.Opacity = 1.00;
            buttonNavigareInapoi.IsEnabled = true;
            buttonNavigareInapoi.Background = Colors.LightGray;
            buttonNavigareInapoi.Opacity = 1.00;
        }
        else
        {
            buttonNavigareInainte.IsEnabled = false;
            buttonNavigareInainte.Opacity = 0.50;
        }
    }

    /// <summary>
    /// Moves one page back. On reaching page 0, the backward button is disabled and dimmed.
    /// </summary>
    private void buttonNavigareInapoi_Clicked(object sender, EventArgs e)
    {
        SchimbarePagina(Global.PaginaArticoleSelectata - 1);

        if (Global.PaginaArticoleSelectata <= Global.NumarPagini - 1)
        {
            buttonNavigareInapoi.IsEnabled = true;
            buttonNavigareInapoi.Opacity = 1;
        }

        if (Global.PaginaArticoleSelectata == 0)
        {
            buttonNavigareInapoi.IsEnabled = false;
            buttonNavigareInapoi.Opacity = 0.50;
        }
    }

    /// <summary>
    /// Only the field is cleared here, so the next info tap builds a new popup.
    /// </summary>
    private void buttonInchideInformatiiArticol_Clicked(object sender, EventArgs e)
    {
        _customPopupInformatiiArticol = null;
    }
}
