/*
 * Drives the client and table-history panels of the tablet order page, which act as exclusive
 * modes tracked by the mod_ flags. Opening client mode closes any other open mode, builds the page
 * buttons, fills a pool of row grids from the cached client table and highlights the client whose
 * name matches the current order. ActualizeazaPaginaClienti then rebinds that pool to the rows of
 * one page, and SchimbarePaginaClienti calls it when another page button is tapped. The selected
 * row lives in selectedClient and the current page button in selectedButoanePaginaClient, both
 * read and reset across these methods. The history handler checks the user's rights against the
 * order's waiter before opening its panel over a yesterday-to-today range.
 */
using RentaRia.Classes;
using System.Data;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta
{
    /// <summary>
    /// Page button currently highlighted. It is set when client mode opens and replaced by
    /// SchimbarePaginaClienti, which dereferences it, so it must be set before any page button is
    /// tapped.
    /// </summary>
    Button selectedButoanePaginaClient;

    /// <summary>
    /// Toggles client mode: a click while mod_Client is false opens the panel, a click while it is
    /// true closes it.
    /// </summary>
    private async void buttonClient_Clicked(object sender, EventArgs e)
    {
        if (!RentaRia.Classes.Global.IsConnectionAvailable())
            return;

        // The tab buttons mark the active panel by being disabled with black text. The client
        // button is disabled here and re-enabled at the end, so a second tap cannot start another
        // run while the awaits below are pending.
        boxviewClient.IsVisible = true;
        buttonIncasare.IsEnabled = true;
        buttonIncasare.TextColor = Colors.White;
        buttonIstoricMasa.IsEnabled = true;
        buttonIstoricMasa.TextColor = Colors.White;
        buttonClient.IsEnabled = false;
        buttonClient.TextColor = Colors.Black;

        // The click handler runs on the main thread, so this runs the view creation at once and
        // _viewClient is ready for the lines below.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            CreateViewClient();
        });

        if (!mod_Client)
        {
            // Each other open mode is closed and its flag cleared before client mode is switched
            // on, so the client panel never opens over another mode's panel.
            if (mod_IstoricMasa)
            {
                _viewIstoricMasa.StacklayoutIstoricMasaLista.Children.Clear();
                _viewIstoricMasa.ButtonIstoricMasaDeschideComanda.IsEnabled = false;
                selectedIstoricMasaComanda = null;
                SwitchUIMod(false, _viewIstoricMasa.StacklayoutIstoricMasa);
                boxviewIstoricMasa.IsVisible = false;
                mod_IstoricMasa = false;
            }

            if (mod_Incasare)
            {
                SwitchUIMod(false, _viewIncasare.StacklayoutIncasare);
                boxviewIncasare.IsVisible = false;
                mod_Incasare = false;
            }

            if (mod_TransferaArticol)
            {
                _viewTransferaProduse.StacklayoutTransferaProduse.IsVisible = false;
                gridLowerScreenBar.IsVisible = false;
                scrollviewButoanePagini.IsVisible = true;
                mod_TransferaArticol = false;
            }

            if (mod_TransferaComanda)
            {
                _viewTransferaComanda.StacklayoutTransferaComanda.IsVisible = false;
                gridLowerScreenBar.IsVisible = false;
                scrollviewButoanePagini.IsVisible = true;
                mod_TransferaComanda = false;
            }

            SwitchUIMod(true, _viewClient.StacklayoutClient);
            mod_Client = true;

            // An empty list means the grids have not been built yet; the cover stays over it until
            // the list is filled and paged below.
            if (_viewClient.StacklayoutClientLista.Children.Count == 0)
                _viewClient.GridCoverClient.IsVisible = true;

            AdaugaButoanePaginiClienti();
            // The button of the stored page (the first one if none matches) is marked as current.
            // `SchimbarePaginaClienti` compares against `selectedButoanePaginaClient` and resets its colours.
            Button firstSelectedButton = _viewClient.StacklayoutButoaneClienti.Children.OfType<Button>().FirstOrDefault(b => b.ClassId == Global.PaginaClientiSelectata.ToString()) ?? _viewClient.StacklayoutButoaneClienti.Children.FirstOrDefault() as Button;
            if (firstSelectedButton != null)
            {
                firstSelectedButton.Background = Global.TryGetColor("Saga");
                firstSelectedButton.TextColor = Colors.White;
                selectedButoanePaginaClient = firstSelectedButton;
            }

            // The invoice lookup needs a valid order index. When the order already has an invoice
            // number, the list ignores taps and Accept is disabled, so the client can no longer be
            // changed; otherwise taps are allowed and Accept is re-enabled only if a client is
            // already selected.
            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0 && IndexComandaSelectata < DatabaseCacheMasa.DtComenziMasa.Rows.Count)
            {
                DataTable dtNrFact = await Task.Run(() => IncarcaNumereFactura());
                if (dtNrFact.Rows.Count > 0)
                {
                    if (!string.IsNullOrWhiteSpace(dtNrFact.Rows[0]["nr_factura"].ToString()))
                    {
                        _viewClient.StacklayoutClientLista.InputTransparent = true;
                        _viewClient.ButtonClientAccepta.IsEnabled = false;
                    }
                    else
                    {
                        _viewClient.StacklayoutClientLista.InputTransparent = false;
                        if (selectedClient != null)
                            _viewClient.ButtonClientAccepta.IsEnabled = true;
                    }
                }
            }

            // A "no results" label left in the list by the last search is removed: the list is
            // walked as grids. The article search's label, held in the same field, stays.
            if (labelMesajLipsaRezultatCautare != null && _viewClient.StacklayoutClientLista.Children.Remove(labelMesajLipsaRezultatCautare))
                labelMesajLipsaRezultatCautare = null;

            // Vertical offset of the grid matching the order's client, used for the final scroll;
            // it stays 0 when nothing matches.
            double posToScrollTo = 0;
            await Task.Run(() =>
            {
                //daca nu exista clienti in lista
                if (_viewClient.StacklayoutClientLista.Children.Count == 0)
                {
                    // Only one page's worth of grids is built. With a page size of 20 and 45
                    // clients, 20 grids are created and later rebound to other pages' rows; with 7
                    // clients, 7 grids.
                    int limit = 0;
                    if (DatabaseCache.DtClienti.Rows.Count > Global.NumarClientiPagina)
                        limit = Global.NumarClientiPagina;
                    else
                        limit = DatabaseCache.DtClienti.Rows.Count;

                    for (int i = 0; i < limit; i++)
                    {
                        DataRow rowClient = DatabaseCache.DtClienti.Rows[i];
                        Grid newGrid = GetGridModClient(rowClient);
                        newGrid.HeightRequest = 60 * Global.UIMultiplierHeight;
                        DataRow gridRowClient = newGrid.GetValue(AttachedProperties.DataRowProperty) as DataRow;

                        // Grids are built on the worker thread, but adding them to the list is
                        // posted to the main thread.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            _viewClient.StacklayoutClientLista.Children.Add(newGrid);
                        });

                        // The match is by trimmed name against the order's denumire_client, and
                        // only when an order exists and that name is not blank. The matched grid's
                        // button and labels take the highlight colours and its button becomes
                        // selectedClient.
                        if (isComandaCreata && !string.IsNullOrEmpty(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"].ToString().Trim()) && gridRowClient["denumire"].ToString().Trim() == DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"].ToString().Trim())
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                selectedClient = newGrid.Children[0] as Button;
                                selectedClient.Background = Global.TryGetColor("Saga");

                                for (int j = 0; j < newGrid.Children.Count; j++)
                                {
                                    if (newGrid.Children[j] is Label)
                                    {
                                        Label lbl = (Label)newGrid.Children[j];
                                        lbl.TextColor = Colors.White;
                                    }
                                }
                            });

                            posToScrollTo = newGrid.Y;
                        }
                    }
                }
                else
                    foreach (View item in _viewClient.StacklayoutClientLista.Children)
                    {
                        // With the grids already built, the same name match is applied to them.
                        // When the order has a client name, each non-matching grid's button is
                        // reset to grey, but its labels keep their current colours.
                        Grid newGrid = (Grid)item;
                        DataRow gridRowClient = newGrid.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                        if (isComandaCreata && !string.IsNullOrEmpty(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"].ToString().Trim()))
                        {
                            if (gridRowClient["denumire"].ToString().Trim() == DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"].ToString().Trim())
                            {
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    selectedClient = newGrid.Children[0] as Button;
                                    selectedClient.BackgroundColor = Global.TryGetColor("Saga");

                                    for (int j = 0; j < newGrid.Children.Count; j++)
                                    {
                                        if (newGrid.Children[j] is Label)
                                        {
                                            Label lbl = (Label)newGrid.Children[j];
                                            lbl.TextColor = Colors.White;
                                        }
                                    }
                                });

                                posToScrollTo = newGrid.Y;
                            }
                            else
                            {
                                ((Button)((Grid)item).Children[0]).BackgroundColor = Colors.LightGray;
                            }
                        }
                    }
            });

            // Rebinding the pool to the stored page resets the colours. It clears selectedClient
            // if that grid now shows a different row, and re-highlights it if the row is
            // unchanged.
            ActualizeazaPaginaClienti(Global.PaginaClientiSelectata, DatabaseCache.DtClienti);

            _viewClient.GridCoverClient.IsVisible = false;

            // Scrolls without animation to the matched grid, or to the top when none matched.
            await _viewClient.ScrollViewClient.ScrollToAsync(0, posToScrollTo, false);
        }
        else
        {
            // Closing clears the selection reference but not the highlight colours; the next open
            // or page change repaints every rebound grid.
            SwitchUIMod(false, _viewClient.StacklayoutClient);
            mod_Client = false;
            _viewClient.ButtonClientAccepta.IsEnabled = false;
            selectedClient = null;
            boxviewClient.IsVisible = false;
        }

        buttonClient.IsEnabled = true;
        buttonClient.TextColor = Colors.White;

    }

    /// <summary>
    /// Rebinds the existing pool of grids to one page of rows instead of creating new ones. The
    /// page runs from pagina times the page size up to the next page's start, cut at the table end.
    /// Example with page size 20 and 45 rows: page 2 gives rows 40 to 44, so grids 0 to 4 are shown
    /// and filled and the rest hidden; page 3 gives a negative count and hides every grid. The list
    /// needs at least as many grids as the page has rows.
    /// </summary>
    private void ActualizeazaPaginaClienti(int pagina, DataTable clienti)
    {
        int intervalStart = pagina * Global.NumarClientiPagina;
        //sfarsit pagina
        int intervalEnd = intervalStart + Global.NumarClientiPagina;
        //daca limita sfarsitului este mai mare decat asa inseamna ca elementele sunt mai putine decat limita
        //este ultima pagina
        if (intervalEnd > clienti.Rows.Count)
        {
            intervalEnd = clienti.Rows.Count;
        }

        // The page is stored before filling, so reopening client mode returns to it and marks its
        // button.
        Global.PaginaClientiSelectata = pagina;

        //itereaza pentru a arata cate butoane sunt necesare
        int totalGrid = intervalEnd - intervalStart;
        for (int i = 0; i < _viewClient.StacklayoutClientLista.Children.Count; i++)
        {
            Grid gridClient = (Grid)_viewClient.StacklayoutClientLista.Children[i];
            if (i < totalGrid)
            {
                gridClient.IsVisible = true;
            }
            else
            {
                gridClient.IsVisible = false;
            }
        }

        for (int i = 0; i < totalGrid; i++)
        {
            if (intervalStart < clienti.Rows.Count)
            {
                Grid gridClient = (Grid)_viewClient.StacklayoutClientLista.Children[i];
                //daca exista un buton selectat
                if (selectedClient != null)
                {
                    // A selected grid that is refilled with a different row has its highlight
                    // and the selection reference cleared.
                    Grid gridSelectedClient = (Grid)selectedClient.Parent;
                    // The rows are compared by reference to the DataRow held on the grid.
                    if (gridClient == gridSelectedClient && gridClient.GetValue(AttachedProperties.DataRowProperty) != clienti.Rows[intervalStart])
                    {
                        Button button = (Button)gridSelectedClient.Children[0];
                        button.BackgroundColor = Colors.LightGray;
                        selectedClient = null;
                    }
                }

                // ClassId holds the row's index in the table being paged, and the DataRow is
                // attached for the name match in buttonClient_Clicked. The casts below expect the
                // selection button at child 0 and five labels after it, and throw if a grid is
                // laid out otherwise.
                gridClient.ClassId = intervalStart.ToString();
                gridClient.SetValue(AttachedProperties.DataRowProperty, clienti.Rows[intervalStart]);
                ((Button)gridClient.Children[0]).Background = Colors.LightGray;
                ((Label)gridClient.Children[1]).Text = clienti.Rows[intervalStart]["denumire"].ToString().Trim();
                ((Label)gridClient.Children[1]).TextColor = Colors.Black;

                ((Label)gridClient.Children[2]).Text = clienti.Rows[intervalStart]["cod_fiscal"].ToString().Trim();
                ((Label)gridClient.Children[2]).TextColor = Colors.Black;

                ((Label)gridClient.Children[3]).Text = clienti.Rows[intervalStart]["discount"].ToString().Trim();
                ((Label)gridClient.Children[3]).TextColor = Colors.Black;

                ((Label)gridClient.Children[4]).Text = clienti.Rows[intervalStart]["adresa"].ToString().Trim();
                ((Label)gridClient.Children[4]).TextColor = Colors.Black;

                ((Label)gridClient.Children[5]).Text = clienti.Rows[intervalStart]["delegat"].ToString().Trim();
                ((Label)gridClient.Children[5]).TextColor = Colors.Black;
                // Only a selection that survived the check above, meaning the same row rebound to
                // the same grid, gets its highlight back after the colours were reset.
                if (selectedClient != null && selectedClient.Parent == gridClient)
                {
                    selectedClient.Background = Global.TryGetColor("Saga");
                    for (int j = 0; j < gridClient.Children.Count; j++)
                    {
                        if (gridClient.Children[j] is Label lbl)
                            lbl.TextColor = Colors.White;
                    }
                }
                intervalStart++;
            }
        }
    }

    /// <summary>
    /// Switches the client list to the page whose number is stored in the tapped button's ClassId;
    /// tapping the current page button does nothing.
    /// </summary>
    public void SchimbarePaginaClienti(Button button)
    {
        if (button != selectedButoanePaginaClient)
        {
            selectedButoanePaginaClient.Background = Colors.LightGray;
            selectedButoanePaginaClient.TextColor = Colors.Black;
            Global.PaginaClientiSelectata = Convert.ToInt32(button.ClassId);
            button.Background = Global.TryGetColor("Saga");
            button.TextColor = Colors.White;
            // Centres the tapped button in the strip: X 400, width 60 and a 300-wide viewport give
            // 400 - 150 + 30 = 280. The scroll is not awaited, so paging goes on while it
            // animates.
            _viewClient.ScrollviewButoanePaginiClienti.ScrollToAsync((button.X - (_viewClient.ScrollviewButoanePaginiClienti.Width / 2)) + (button.Width / 2), 0, true);

            // With an empty search box the search results are still paged if they hold rows,
            // otherwise the full cached list; with search text, the search results are paged even
            // when empty.
            if (string.IsNullOrWhiteSpace(_viewClient.EntryClientCautare.Text))
            {
                if (dtClientiCautare.Rows.Count > 0)
                {
                    ActualizeazaPaginaClienti(Global.PaginaClientiSelectata, dtClientiCautare);
                }
                else
                    ActualizeazaPaginaClienti(Global.PaginaClientiSelectata, DatabaseCache.DtClienti);
            }
            else
                ActualizeazaPaginaClienti(Global.PaginaClientiSelectata, dtClientiCautare);

            // Stored last, so the colour reset above applied to the previous button.
            selectedButoanePaginaClient = button;
        }
    }
    private void buttonClientInainte_Clicked(object sender, EventArgs e)
    { }
    /// <summary>
    /// Toggles the table-history panel for users with the matching right: the order's own waiter
    /// needs IstoricMasa, any other user needs IstoricFull, and admins pass regardless. With no
    /// order at the selected index only admins get in.
    /// </summary>
    private async void buttonIstoricMasa_Clicked(object sender, EventArgs e)
    {
        if (!RentaRia.Classes.Global.IsConnectionAvailable())
            return;

        buttonClient.IsEnabled = true;
        buttonClient.TextColor = Colors.White;
        buttonIncasare.IsEnabled = true;
        buttonIncasare.TextColor = Colors.White;
        buttonIstoricMasa.IsEnabled = false;
        buttonIstoricMasa.TextColor = Colors.Black;

        bool hasRights = false;
        if (IndexComandaSelectata < DatabaseCacheMasa.DtComenziMasa.Rows.Count)
        {
            var dtCodOspatarComanda = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"].ToString().Trim();

            // The user's code is compared as text with the order's trimmed cod_ospatar.
            if (RentaRia.Classes.User.Cod.ToString() == dtCodOspatarComanda)
            {
                if (RentaRia.Classes.User.IstoricMasa)
                {
                    hasRights = true;
                }
            }
            else
            {
                if (RentaRia.Classes.User.IstoricFull)
                {
                    hasRights = true;
                }
            }
        }

        if (hasRights || RentaRia.Classes.User.IsAdmin)
        {
            // Runs at once on the main thread, as in client mode, so _viewIstoricMasa exists
            // below.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CreateViewIstoricView();
            });

            if (!mod_IstoricMasa)
            {
                boxviewIncasare.IsVisible = false;
                boxviewClient.IsVisible = false;
                boxviewIstoricMasa.IsVisible = true;

                if (mod_TransferaArticol)
                {
                    _viewTransferaProduse.StacklayoutTransferaProduse.IsVisible = false;
                    gridLowerScreenBar.IsVisible = false;
                    scrollviewButoanePagini.IsVisible = true;
                    mod_TransferaArticol = false;
                }

                if (mod_TransferaComanda)
                {
                    _viewTransferaComanda.StacklayoutTransferaComanda.IsVisible = false;
                    gridLowerScreenBar.IsVisible = false;
                    scrollviewButoanePagini.IsVisible = true;
                    mod_TransferaComanda = false;
                }

                // The client and payment views are null until first created, hence the checks;
                // leaving client mode also clears its search text.
                if (_viewClient != null)
                {
                    _viewClient.EntryClientCautare.Text = string.Empty;
                    _viewClient.ButtonClientAccepta.IsEnabled = false;
                    SwitchUIMod(false, _viewClient.StacklayoutClient);
                }

                if (_viewIncasare != null)
                {
                    SwitchUIMod(false, _viewIncasare.StacklayoutIncasare);
                }
                SwitchUIMod(true, _viewIstoricMasa.StacklayoutIstoricMasa);

                // The start date is capped at yesterday and set to it, and the end date may range
                // from that start to today and is set to today, so the first load covers yesterday
                // and today.
                var currentDate = DateTime.Now.Date;
                _viewIstoricMasa.DatepickerIstoricMasaDataInitiala.MaximumDate = currentDate.AddDays(-1);
                _viewIstoricMasa.DatepickerIstoricMasaDataInitiala.Date = currentDate.AddDays(-1);
                _viewIstoricMasa.DatepickerIstoricMasaDataFinala.MinimumDate = _viewIstoricMasa.DatepickerIstoricMasaDataInitiala.Date;
                _viewIstoricMasa.DatepickerIstoricMasaDataFinala.MaximumDate = currentDate;
                _viewIstoricMasa.DatepickerIstoricMasaDataFinala.Date = currentDate;

                // Client and payment modes are cleared here, so the tabs reopen their panels on
                // their next click.
                selectedClient = null;
                mod_IstoricMasa = true;
                mod_Client = false;
                mod_Incasare = false;

                // The cover blocks the panel while AfiseazaIstoricAsync loads the history.
                _viewIstoricMasa.GridCoverIstoricComanda.IsVisible = true;
                await AfiseazaIstoricAsync();
                _viewIstoricMasa.GridCoverIstoricComanda.IsVisible = false;
            }
            else
            {
                // Closing clears the history list and its selection, then shows the current
                // order's articles again if an order exists.
                SwitchUIMod(false, _viewIstoricMasa.StacklayoutIstoricMasa);
                mod_IstoricMasa = false;

                _viewIstoricMasa.StacklayoutIstoricMasaLista.Children.Clear();
                _viewIstoricMasa.ButtonIstoricMasaDeschideComanda.IsEnabled = false;
                selectedIstoricMasaComanda = null;

                if (isComandaCreata)
                {
                    AfiseazaArticoleComanda(IndexComandaSelectata);
                }

                boxviewIstoricMasa.IsVisible = false;

            }
        }
        else
        {
            // Users without either right and without admin rights only get the missing-right
            // message.
            await this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept, "");
        }
    }

    /// <summary>
    /// Selects the tapped client row, only when an order exists: the previous selection's button
    /// turns grey and its labels black, then the tapped button and its labels take the highlight
    /// and Accept is enabled. Tapping the selected row again keeps it selected.
    /// </summary>
    private void buttonClientSelecteaza_Clicked(object sender, EventArgs e)
    {
        if (isComandaCreata)
        {
            if (selectedClient != null)
            {
                selectedClient.Background = Colors.LightGray;
                Grid gridClientMaui = (Grid)selectedClient.Parent;
                for (int j = 0; j < gridClientMaui.Children.Count; j++)
                {
                    if (gridClientMaui.Children[j] is Label)
                    {
                        Label lbl = (Label)gridClientMaui.Children[j];
                        lbl.TextColor = Colors.Black;
                    }
                }
            }
            if (selectedClient != (Button)sender)
            {
                _viewClient.ButtonClientAccepta.IsEnabled = true;
            }

            selectedClient = (Button)sender;
            selectedClient.Background = Global.TryGetColor("Saga");

            Grid gridClient = (Grid)selectedClient.Parent;
            for (int j = 0; j < gridClient.Children.Count; j++)
            {
                if (gridClient.Children[j] is Label)
                {
                    Label lbl = (Label)gridClient.Children[j];
                    lbl.TextColor = Colors.White;
                }
            }
            _viewClient.ButtonClientAccepta.IsEnabled = true;
        }
    }
}
