/*
 * Handles the article side of the tablet order page: searching articles, changing the quantity of
 * the selected order line, deleting it, and building the tile for one article. A search filters
 * either the user's article list or the already filtered list, then rebuilds the first page and
 * the page buttons. The edit handlers read two rows attached to the parent grid of
 * `selectedArticoleComanda`: the order line (`DataRowProperty`) and the article
 * (`SecondaryDataRowProperty`). They share `gridBaraEditare`, `gridArticole` and
 * `_dtArticoleMasa`, and deletion clears `gridBaraEditare` and the selection, so the edit handlers
 * need a newly selected line before they run again.
 */
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using RentaRia.Pages;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    /// <summary>
    /// Holds the matches of a search run inside an active group or store filter, kept apart from
    /// `dtArticoleCautare`, which holds the filtered list being searched.
    /// </summary>
    DataTable dtArticoleSubCautare;

    #region Functii

    private async void buttonSearch_Clicked(object sender, EventArgs e)
    {
        try
        {
            // An empty or whitespace-only search box does nothing, so the current list and page
            // buttons stay as they are.
            if (!string.IsNullOrWhiteSpace(entrySearchBox.Text))
            {
                entrySearchBox.Unfocus();

                DataTable dtSelectedArticole = DatabaseCache.DtArticole.Clone();
                dtSelectedArticole.Rows.Clear();

                // The cover grid stays visible while the search runs in the background and is
                // hidden once the first page has been rebuilt.
                gridCoverArticole.IsVisible = true;

                // The search goes into a separate table when a group or store filter is active, so
                // the filtered articles that it searches are left untouched.
                if (!filtreazaGrupa && !filtreazaGestiune)
                {
                    // The table is cleared first, so a search with no match leaves it empty, and
                    // the page count and page 0 are then computed from zero rows.
                    dtArticoleCautare.Clear();

                    await Task.Run(() =>
                    {
                        // `Regex.Escape` makes the typed text match literally, so this is a
                        // case-insensitive substring test on `denumire`. For example, "cola"
                        // matches "Coca-Cola 0.5L", and a "." in the text only matches a dot.
                        var results = User.dtArticoleUser.AsEnumerable().Where(x => Regex.IsMatch(x.Field<string>("denumire"), Regex.Escape(entrySearchBox.Text), RegexOptions.IgnoreCase)).ToList();

                        if (results.Any())
                        {
                            dtArticoleCautare = results.CopyToDataTable();
                        }
                    });

                    Global.CalculeazaNumarPagini(dtArticoleCautare);

                    ActualizeazaPaginaArticole(0, dtArticoleCautare);

                    dtSelectedArticole = dtArticoleCautare;
                }
                else
                {
                    // Cleared for the same reason as the unfiltered branch: with no match the
                    // sub-search table stays empty and the page count comes from zero rows.
                    dtArticoleSubCautare.Clear();

                    await Task.Run(() =>
                    {
                        var results = dtArticoleCautare.AsEnumerable().Where(x => Regex.IsMatch(x.Field<string>("denumire"), Regex.Escape(entrySearchBox.Text), RegexOptions.IgnoreCase)).ToList();

                        if (results.Any())
                        {
                            dtArticoleSubCautare = results.CopyToDataTable();
                        }
                    });

                    Global.CalculeazaNumarPagini(dtArticoleSubCautare);

                    ActualizeazaPaginaArticole(0, dtArticoleSubCautare);

                    dtSelectedArticole = dtArticoleSubCautare;
                }

                gridCoverArticole.IsVisible = false;

                // Each page button's text is its page number. With `NumarPagini` = 3 and buttons
                // "1" to "5", buttons 4 and 5 are hidden and disabled, and 1 to 3 are shown and
                // enabled.
                if (Global.NumarPagini > 0)
                {
                    for (int i = 0; i < stacklayoutButoanePagini.Children.Count; i++)
                    {
                        Button button = (Button)stacklayoutButoanePagini.Children[i];
                        button.Background = Colors.LightGray;
                        if (Convert.ToInt32(button.Text) > Global.NumarPagini)
                        {
                            button.IsEnabled = false;
                            button.IsVisible = false;
                        }
                        else
                        {
                            button.IsEnabled = true;
                            button.IsVisible = true;
                        }
                    }

                    // setam butonul de pagina 1
                    Button b = (Button)stacklayoutButoanePagini.Children[0];
                    // The first button is marked dark grey and stored as `selectedButoanePagina`,
                    // because page 0 (shown as "1") was just loaded.
                    b.Background = Colors.DarkGray;
                    selectedButoanePagina = b;
                }

                // Any earlier "no results" label is taken off the list when the new search has
                // rows, and the field is set to null so later searches do not remove it twice.
                if (dtSelectedArticole.Rows.Count > 0)
                {
                    if (labelMesajLipsaRezultatCautare != null)
                    {
                        stacklayoutArticole.Children.Remove(labelMesajLipsaRezultatCautare);
                        labelMesajLipsaRezultatCautare = null;
                    }
                }
                else
                {
                    // With no results every page button is greyed and disabled, but visibility is
                    // left as set above.
                    for (int i = 0; i < stacklayoutButoanePagini.Children.Count; i++)
                    {
                        Button button = (Button)stacklayoutButoanePagini.Children[i];
                        button.Background = Colors.LightGray;
                        button.IsEnabled = false;
                    }

                    // The old label is removed before a new one is created, so the list never
                    // shows two "no results" messages.
                    if (labelMesajLipsaRezultatCautare != null)
                    {
                        stacklayoutArticole.Children.Remove(labelMesajLipsaRezultatCautare);
                    }

                    // Margin and font size are scaled by the size and height multipliers. For
                    // example, 18 becomes 27 when their product is 1.5.
                    labelMesajLipsaRezultatCautare = new()
                    {
                        Text = "Cautarea nu a returnat niciun rezultat!",
                        Margin = new(0, 25 * Global.SizeMultiplier * Global.UIMultiplierHeight, 0, 0),
                        FontSize = 18 * Global.UIMultiplierHeight * Global.SizeMultiplier,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    stacklayoutArticole.Add(labelMesajLipsaRezultatCautare);
                }
            }
        }
        catch (Exception ex)
        {
            _ = await this.ShowPopupAsyncEx("A aparut o eroare la cautarea articolelor!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
        }
    }


    private async void buttonEditAdaugare_Clicked(object sender, EventArgs e)
    {
        // Quantity changes are not applied at all without a connection.
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        // The secondary row is the article (with `stoc` and `nestocat`). The primary row is the
        // order line whose `cantitate` and `total` are edited.
        DataRow drArticol = ((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.SecondaryDataRowProperty) as DataRow;
        DataRow drArticolComanda = ((Grid)selectedArticoleComanda.Parent).GetValue(AttachedProperties.DataRowProperty) as DataRow;

        // As on the article tile, a stock of zero or less blocks the increase only for a
        // stock-tracked article, and only when the negative-stock setting is off. The message
        // shows the stock parsed with a dot decimal separator, whatever the device culture.
        if (Convert.ToDecimal(drArticol["stoc"]) <= 0 && !Global.ParseBoolObject(drArticol["nestocat"]) && !Global.AllowNegativeStock)
        {
            _ = await this.ShowPopupAsyncEx("Stoc negativ!" + Environment.NewLine + "Stocul actual al articolului este " + Convert.ToDecimal((drArticol["stoc"].ToString().Replace(",", ".")), CultureInfo.InvariantCulture).ToString() + " buc!", EDialogButtons.Accept, "Eroare");
            return;
        }

        (gridBaraEditare.Children[0] as Button).IsEnabled = false;
        gridArticole.IsEnabled = false;

        // Values are read as text, commas are turned into dots, and the result is parsed with the
        // invariant culture, so "2,5" and "2.5" both give 2.5 on any device locale.
        drArticolComanda["cantitate"] = Convert.ToDecimal((drArticolComanda["cantitate"].ToString().Replace(",", ".")), CultureInfo.InvariantCulture) + 1;
        // The total is recomputed from the new quantity. For example, quantity 2 → 3 with
        // `pret_tva` 12.50 gives a total of 37.50.
        drArticolComanda["total"] = Convert.ToDecimal((drArticolComanda["cantitate"].ToString().Replace(",", ".")), CultureInfo.InvariantCulture) * Convert.ToDecimal((drArticolComanda["pret_tva"].ToString().Replace(",", ".")), CultureInfo.InvariantCulture);

        // Once the quantity is above 1, the decrease button (child 2) and its icon (child 3) are
        // enabled and made fully opaque again.
        if (Convert.ToDecimal((drArticolComanda["cantitate"].ToString().Replace(",", ".")), CultureInfo.InvariantCulture) > 1)
        {
            (gridBaraEditare.Children[2] as Button).IsEnabled = true;
            (gridBaraEditare.Children[2] as Button).Opacity = 1;
            (gridBaraEditare.Children[3] as Image).Opacity = 1;
        }

        // The add button and the article grid were disabled above so repeated taps cannot start a
        // second increase while these awaits run. The `finally` block turns them back on even if
        // an update throws.
        try
        {
            bool adaugaInLocal = gridBaraEditare == null;
            await ActualizeazaButonArticolComanda(drArticolComanda, stacklayoutArticoleComanda, true, false, adaugaInLocal);
            // Reports a change of +1 for the article to `ActualizeazaStoc`, after the order line
            // tile has been refreshed.
            await ActualizeazaStoc(drArticol, 1);

            // The client discount is recalculated only when the discount grid exists, and
            // `HasDiscountArticol` is set before that call.
            if (gridDiscountClient != null)
            {
                HasDiscountArticol = true;
                await ActualizeazaDiscountClient();
            }
        }
        catch (Exception ex)
        {
            _ = await this.ShowPopupAsyncEx("A aparut o eroare la marirea cantitatii articolului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
        }
        finally
        {
            // butonul de Adaugare e in grid-ul cu Editare
            (gridBaraEditare.Children[0] as Button).IsEnabled = true;
            gridArticole.IsEnabled = true;
        }
    }

    private async void buttonEditScadere_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        DataRow dr = (selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow;

        // Lowering only runs from a quantity above 1, so this handler never takes a line below 1.
        // Removing a line goes through the delete handler instead.
        if (Convert.ToDecimal(dr["cantitate"]) > 1)
        {
            bool canRemove = true;
            try
            {
                (gridBaraEditare.Children[2] as Button).IsEnabled = false;
                gridArticole.IsEnabled = false;

                // The same comma-to-dot, invariant-culture parsing as the add handler. For
                // example, 3 → 2 with `pret_tva` 12.50 gives a total of 25.00.
                dr["cantitate"] = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) - 1;
                dr["total"] = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) * Convert.ToDecimal(dr["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

                bool adaugaInLocal = gridBaraEditare == null;
                await ActualizeazaButonArticolComanda(dr, stacklayoutArticoleComanda, true, false, adaugaInLocal);

                DataRow drArticol = (selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.SecondaryDataRowProperty) as DataRow;
                // The change of -1 is reported against the article row, which is read from the
                // secondary property.
                await ActualizeazaStoc(drArticol, -1);

                // When the line reaches 1, the pressed button and its icon are dimmed to 0.5.
                // `canRemove` is cleared so the `finally` block does not re-enable the decrease
                // button.
                if (Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) == 1)
                {
                    (sender as Button).IsEnabled = false;
                    (sender as Button).Opacity = 0.5;
                    (gridBaraEditare.Children[3] as Image).Opacity = 0.5;
                    canRemove = false;
                }

                if (gridDiscountClient != null)
                {
                    HasDiscountArticol = true;
                    await ActualizeazaDiscountClient();
                }
            }
            catch (Exception ex)
            {
                _ = await this.ShowPopupAsyncEx("A aparut o eroare la miscorarea cantitatii articolului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
            }
            finally
            {
                // Re-enables the decrease button only when the quantity is still above 1. The
                // article grid is always re-enabled.
                if (canRemove)
                {
                    (gridBaraEditare.Children[2] as Button).IsEnabled = true;
                }

                gridArticole.IsEnabled = true;
            }
        }
    }

    private async void buttonEditStergere_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        Grid gridParent = (selectedArticoleComanda.Parent as Grid);

        DataRow drSelectat = gridParent.GetValue(AttachedProperties.DataRowProperty) as DataRow;

        // se intampla cand se sterg articolele pentru BACSIS, la care se aplica discountul
        if (drSelectat["total"] == DBNull.Value && drSelectat["valoare"] != DBNull.Value && drSelectat["valoare_tva"] != DBNull.Value)
        {
            // daca total e null si nu e nicio diferenta I si G (valoare + valoare_tva)
            drSelectat["total"] = Convert.ToDecimal(drSelectat["valoare"]) + Convert.ToDecimal(drSelectat["valoare_tva"]);
        }

        // A deletion that would push the order total below zero is refused with `mesajLipsaDrept`.
        // For example, an order total of 50 and a line of 60 gives -10, and nothing is deleted.
        if (Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]) - Convert.ToDecimal(drSelectat["total"]) < 0)
        {
            await this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept, "");
        }
        else
        {
            gridArticole.IsEnabled = false;

            // The order update timer is reset before the deletion starts.
            ResetTimer_UpdateComanda();

            try
            {
                // doar daca avem conectivitate stergem
                await Task.Run(() =>
                {
                    FbCommand com = Global.GetCommand();
                    // One statement removes the line and every line linked to it through `id_leg`.
                    com.CommandText = "DELETE from comenzi_detalii where id = @id or id_leg = @id";
                    com.Parameters.Add("@id", FbDbType.Integer).Value = drSelectat["id"];
                    Functions.OpenConnection(com);
                    com.ExecuteNonQuery();
                    Functions.CloseConnection(com);
                });

                DataRow drArticol = (selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                DataRow drArticolSelectat = (selectedArticoleComanda.Parent as Grid).GetValue(AttachedProperties.SecondaryDataRowProperty) as DataRow;
                // The stock change is the negative of the line's full quantity. For example,
                // deleting a line of 3 reports -3.
                await ActualizeazaStoc(drArticolSelectat, -Convert.ToDecimal(drArticol["cantitate"]));

                string idComanda = drSelectat["id"].ToString();
                // For a tip line, `Bacsis` is lowered by the line total. In payment mode, the
                // collected total shown becomes the order total minus that line, and the amount
                // due is copied from it.
                if (drSelectat["denumire_articol"].ToString().Trim().Contains("BACSIS"))
                {
                    Bacsis -= Convert.ToDouble(drSelectat["total"]);
                    if (mod_Incasare)
                    {
                        double totalFaraBacsis = Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]) - Convert.ToDouble(drSelectat["total"]);
                        _viewIncasare.LabelIncasareTotalIncasat.Text = totalFaraBacsis.ToString("0.00");
                        _viewIncasare.LabelBacsis.Text = Bacsis.ToString("0.00");
                        _viewIncasare.LabelIncasareTotalDePlata.Text = _viewIncasare.LabelIncasareTotalIncasat.Text;
                    }
                }

                // Linked lines are looked up in the local table, and the UI is scanned only when
                // at least one exists.
                DataRow drArticolLeg = _dtArticoleMasa.Select("id_leg = " + idComanda).FirstOrDefault();

                if (drArticolLeg != null)
                {
                    // The loop runs backwards so that removing a child does not shift the
                    // positions still to be visited. The edit bar is skipped because it is not an
                    // order line grid.
                    for (int i = stacklayoutArticoleComanda.Count - 1; i >= 0; i--)
                    {
                        Grid gridContine = stacklayoutArticoleComanda[i] as Grid;

                        if (gridContine != gridBaraEditare)
                        {
                            DataRow drComandaDetalii = gridContine.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                            if (drComandaDetalii["id_leg"].ToString().Trim() == drSelectat["id"].ToString())
                            {
                                stacklayoutArticoleComanda.Children.Remove(gridContine);
                                _dtArticoleMasa.Rows.Remove(drComandaDetalii);
                            }
                        }
                    }

                    _dtArticoleMasa.AcceptChanges();
                }

                // The deleted line itself is removed from the local table after its linked lines,
                // and changes are accepted so the table keeps no deleted-row state.
                _dtArticoleMasa.Rows.Remove(_dtArticoleMasa.Select("id = " + idComanda).FirstOrDefault());
                _dtArticoleMasa.AcceptChanges();

                // Both the line's grid and the edit bar are removed before the order value is
                // recomputed for the selected order.
                stacklayoutArticoleComanda.Children.Remove(gridParent);
                stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                ActualizeazaValoareComanda(IndexComandaSelectata);

                // Clearing the edit bar and the selection means the quantity and delete handlers
                // need a new selection before they can run again.
                gridBaraEditare = null;
                selectedArticoleComanda = null;

                // Greys out the order actions when the order list is empty after this removal.
                if ((stacklayoutArticoleComanda.Children.Count) == 0)
                {
                    buttonOperatiiSpeciale.IsEnabled = false;
                    buttonOperatiiSpeciale.Opacity = 0.4f;

                    buttonComandaFerma.IsEnabled = false;
                    buttonComandaFerma.Opacity = 0.4f;
                    buttonComandaFerma.TextColor = Colors.Black;

                    buttonComandaServita.IsEnabled = false;
                    buttonComandaServita.Opacity = 0.4f;
                    buttonComandaServita.TextColor = Colors.Black;

                    buttonNotaDePlata.IsEnabled = false;
                    buttonNotaDePlata.Opacity = 0.4f;
                    buttonNotaDePlata.TextColor = Colors.Black;

                    buttonIncasare.IsEnabled = false;
                    buttonIncasare.Opacity = 0.4f;
                    buttonIncasare.TextColor = Colors.Black;

                    buttonTiparireBon.IsEnabled = false;
                    buttonTiparireBon.Opacity = 0.4f;
                    buttonTiparireBon.TextColor = Colors.Black;
                }
                // The client discount is recalculated on every deletion, without the
                // `gridDiscountClient` check used by the quantity handlers.
                await ActualizeazaDiscountClient();

                // Remaining order line grids are renumbered from 1 in display order. For example,
                // deleting the second of three lines turns the old third line into position 2.
                for (int i = 0; i < stacklayoutArticoleComanda.Children.Count; i++)
                {
                    Grid gridArticol = stacklayoutArticoleComanda.Children[i] as Grid;

                    if (gridArticol != null)
                    {
                        gridArticol.SetValue(AttachedProperties.ListPositionProperty, i + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                _ = await this.ShowPopupAsyncEx("A aparut o eroare la stergerea articolului din comanda curenta!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
            }
            finally
            {
                // The article grid is re-enabled whether the deletion succeeded or threw.
                gridArticole.IsEnabled = true;
            }
        }
    }

    /// <summary>
    /// Builds one article tile on a 4-by-2 grid of equal star cells. A full-size button carries the
    /// article row and adds it to the order, a label shows the text, and a small info button opens
    /// the article details.
    /// </summary>
    private Grid GetGridArticol(DataRow dr)
    {
        // grid-ul principal
        Grid gridArticol = new();

        gridArticol.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });
        gridArticol.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });
        gridArticol.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });
        gridArticol.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });

        gridArticol.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) });
        gridArticol.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) });

        Button buttonAdaugaArticolComanda = new()
        {
            BackgroundColor = Colors.LightGray,
            ClassId = "ButtonAction",
            CornerRadius = 0,
        };

        // The tile button and the info button both carry the same article row, so each click
        // handler can read the article from its sender.
        buttonAdaugaArticolComanda.SetValue(AttachedProperties.DataRowProperty, dr);
        buttonAdaugaArticolComanda.Clicked += (s, e) => buttonAdaugaArticolComanda_Clicked(s, e);

        // Label cu textul articolului
        Label labelArticolComanda = new()
        {
            Text = "PLACEHOLDER",
            InputTransparent = true,
            ClassId = "LabelInfo",
            FontSize = 13,
            Margin = new((7 * Global.UIMultiplierWidth * Global.SizeMultiplier), (7 * Global.UIMultiplierHeight * Global.SizeMultiplier)),
            TextColor = Colors.Black
        };

        // The base size of 13 is scaled afterwards by the width and size multipliers. For example,
        // 13 × 1.2 gives 15.6.
        labelArticolComanda.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

        ImageButton buttonInfoArticolComanda = new()
        {
            Background = Colors.Transparent,
            Padding = 4.5,
            ClassId = "ButtonInfo",
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.End,
            Margin = new((5 * Global.SizeMultiplier * Global.UIMultiplierWidth), (5 * Global.SizeMultiplier * Global.UIMultiplierHeight), (2 * Global.SizeMultiplier * Global.UIMultiplierWidth), (2 * Global.SizeMultiplier * Global.UIMultiplierHeight)),
            Source = "info_blue.png"
        };

        buttonInfoArticolComanda.SetValue(AttachedProperties.DataRowProperty, dr);
        buttonInfoArticolComanda.Clicked += (s, e) => buttonVerificaInformatiiArticol_Clicked(s, e);

        // The button is added first and spans all four columns and both rows, so the label and the
        // info button added after it sit on top of it.
        gridArticol.Add(buttonAdaugaArticolComanda, 0, 0);
        gridArticol.SetColumnSpan(buttonAdaugaArticolComanda, 4);
        gridArticol.SetRowSpan(buttonAdaugaArticolComanda, 2);

        gridArticol.Add(labelArticolComanda);
        gridArticol.SetColumnSpan(labelArticolComanda, 4);
        gridArticol.SetRowSpan(labelArticolComanda, 2);

        gridArticol.Add(buttonInfoArticolComanda, 3, 2);

        return gridArticol;
    }

    #endregion
}
