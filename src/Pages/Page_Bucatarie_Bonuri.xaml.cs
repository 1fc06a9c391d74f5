/*
 * Drives the page's order-monitoring view. On appearing, it rebuilds the toolbar, watches network
 * state and loads data; later, a Firebird remote event triggers throttled reloads.
 * ActualizeazaDateAsync reads the rows of a stored procedure for the selected gestiune into the
 * shared dtArticole table. By eCurrentMod it then groups them per order (Comenzi), per article
 * code (Articole) or into order cards (Bonuri). In the first two modes, masterLastSelected keeps
 * one left-hand entry selected across reloads, and AfiseazaArticoleComandaAsync fills the
 * right-hand list with that entry's lines.
 */
using CommunityToolkit.Maui.Views;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;
using Microsoft.Maui.Graphics.Text;
using System.Data;
using FirebirdSql.Data.FirebirdClient;

namespace RentaRia.Pages;

public partial class Page_Bucatarie
{
    /// <summary>
    /// As an async void override, it hands control back to the framework at its first await. Only
    /// the data refresh is wrapped in a try, and a failure there shows a popup instead of reaching
    /// the framework.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // ConnectivityChanged is a static event, so removing before adding keeps a single
        // subscription however many times the page appears. Without the removal, each appearance
        // would add one more call per change.
        Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

        NavigationPage.SetHasBackButton(this, false);

        // Stabilire elemente bara Navigare
        ToolbarItems.Clear();
        // The toolbar items are created anew after Clear on every appearance, so each item's
        // Clicked handler is attached once. The name item shows User.Nume upper-cased.
        toolbaritemOptiuni = new ToolbarItem()
        {
            IconImageSource = "options_second.png"
        };
        toolbaritemOptiuni.Clicked += (s, e) => buttonOptiuniBucatarie_Clicked(s, e);

        toolbaritemSeparator = new ToolbarItem()
        {
            Text = " | "
        };

        toolbaritemUserName = new ToolbarItem()
        {
            Text = User.Nume.ToUpper()
        };


        // Adaugare elemente bara navigare
        ToolbarItems.Add(toolbaritemUserName);
        // The order of the Add calls sets the display order: name, then separator, then options.
        ToolbarItems.Add(toolbaritemSeparator);
        ToolbarItems.Add(toolbaritemOptiuni);

        if (eCurrentMod == EMods.Comenzi || eCurrentMod == EMods.Articole)
            gridCover_Left.IsVisible = true;
        if (eCurrentMod == EMods.Bonuri)
            gridCover_Cards.IsVisible = true;

        gridCover_Left.IsVisible = false;
        gridCover_Cards.IsVisible = false;

        // Both side backgrounds get the same WhiteSmoke tint at 15% opacity.
        boxviewBucatarie_Left.Color = Colors.WhiteSmoke;
        boxviewBucatarie_Left.Opacity = .15;

        boxviewBucatarie_Right.Color = Colors.WhiteSmoke;
        boxviewBucatarie_Right.Opacity = .15;

        // The load runs after a 500 ms pause and only while the no-connection popup is hidden, so
        // an offline page shows the popup and sends no query.
        await Task.Delay(500); 

        if (!popupLipsaConexiune.IsVisible)
        {
            try
            {
                await ActualizeazaDateAsync();
            }
            catch (Exception ex)
            {
                // The message joins a fixed text and Global.GetFullErrorMessage output on two
                // lines; the return skips the gestiune scroll below.
                await this.ShowPopupAsyncEx($"A aparut o eroare la actualizarea datelor!" + Environment.NewLine +
                                $"{Global.GetFullErrorMessage(ex)}");

		        return;
            }
        }

        // Brings the selected gestiune button into view by scrolling the horizontal list to its X
        // offset, animated; it is skipped when no gestiune button is selected.
        if (buttonSelectedGestiune != null)
            await scrollview_Gestiuni.ScrollToAsync(buttonSelectedGestiune.X, 0, true);
    }

    private async void buttonOptiuniBucatarie_Clicked(object s, EventArgs e)
    {
        // A new popup is built on every click, so the handlers attached below belong only to this
        // instance. With tapping outside disabled, only its buttons can close it.
        popupOptiuniMese = new PopupOptiuniMese();
        popupOptiuniMese.CanBeDismissedByTappingOutsideOfPopup = false;

        // An empty UpdateInfo.ListaActualizari leaves the updates button disabled and dimmed to
        // 40% opacity.
        if (UpdateInfo.ListaActualizari.Count == 0)
        {
            popupOptiuniMese.ButtonActualizari.IsEnabled = false;
            popupOptiuniMese.ButtonActualizari.Opacity = .40f;
        }

        // The reports button is both hidden and disabled on this page.
        popupOptiuniMese.ButtonRapoarte.IsVisible = false;
        popupOptiuniMese.ButtonRapoarte.IsEnabled = false;

        popupOptiuniMese.ButtonSetari.Clicked += (a, b) => buttonSetari_Clicked(a, b);
        popupOptiuniMese.ButtonLogOff.Clicked += (d, g) => buttonLogOff_Clicked(d, g);
        popupOptiuniMese.ButtonOptiuniMeseAnuleaza.Clicked += (h, i) => buttonOptiuniBucatarieAnuleaza_Clicked(h, i);

        await this.ShowPopupAsync(popupOptiuniMese);

    }

    /// <summary>
    /// Closing and then nulling the field means the next options click always starts from a new
    /// popup.
    /// </summary>
    private void buttonOptiuniBucatarieAnuleaza_Clicked(object s, EventArgs e)
    {
        popupOptiuniMese.Close();
        popupOptiuniMese = null;
    }

    /// <summary>
    /// The current Connectivity.NetworkAccess is read instead of the event args. Any state other
    /// than None or Unknown counts as connected and hides the fade and the popup together, but only
    /// if the fade is showing. None or Unknown shows both.
    /// </summary>
    private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.None && Connectivity.NetworkAccess != NetworkAccess.Unknown)
        {
            if (boxviewFadeBackground.IsVisible == true)
            {
                boxviewFadeBackground.IsVisible = false;
                popupLipsaConexiune.IsVisible = false;
            }
            return;
        }

        boxviewFadeBackground.IsVisible = true;
        popupLipsaConexiune.IsVisible = true;
    }

    private void StartMonitorizare()
    {
        // swEvent starts when monitoring starts, so an event that arrives 1.2 s later still waits
        // 1.8 s before its first reload.
        swEvent.Start();
        // Both flags are locals captured by the handler below, so every invocation raised by this
        // fbEvent reads and writes the same pair.
        bool reloadInCurs = false, reloadCerut = false;

        // The listener uses the same connection string as Global.GetFirebirdConnection.
        fbEvent = new FbRemoteEvent(Global.GetFirebirdConnection().ConnectionString);

        fbEvent.RemoteEventCounts += async (sender, e) =>
        {
            // An event that comes while a reload runs or waits is only noted, and one more reload
            // follows it, no sooner than three seconds after the last reload finished. So a burst
            // of database signals causes one reload, two at most, the reloads never overlap, and
            // the screen ends showing the burst's last state. The stopwatch restarts only after a
            // reload has finished.
            reloadCerut = true;
            if (reloadInCurs)
                return;
            reloadInCurs = true;
            while (reloadCerut)
            {
                // Example: if the previous reload ended 0.5 s ago, elapsed is 0.5 s and the loop
                // waits 2.5 s; at 3 s or more it reloads at once.
                var elapsed = swEvent.Elapsed;
                if (elapsed.TotalSeconds < 3)
                    await Task.Delay(TimeSpan.FromSeconds(3) - elapsed);
                // The flag is cleared before the reload, so an event that arrives during the
                // reload sets it again and the while loop makes one more pass.
                reloadCerut = false;
                // The mode is read on every pass. Comenzi and Articole rebuild everything behind
                // the left cover, while Bonuri calls ActualizeazaDateSelectivAsync behind the card
                // cover.
                if (eCurrentMod == EMods.Comenzi || eCurrentMod == EMods.Articole)
                {
                    gridCover_Left.IsVisible = true;
                    await ActualizeazaDateAsync();
                    gridCover_Left.IsVisible = false;
                }
                if (eCurrentMod == EMods.Bonuri)
                {
                    gridCover_Cards.IsVisible = true;
                    await ActualizeazaDateSelectivAsync();
                    gridCover_Cards.IsVisible = false;
                }

                swEvent.Restart();
            }
            reloadInCurs = false;
        };

		// The listener is opened first and then registered for the single event name it reacts to.
		fbEvent.Open();
		fbEvent.QueueEvents(new[] { "refresh_monitorizare_comenzi" });
    }

    private async Task ActualizeazaDateAsync()
    {
        // Each call replaces dtArticole with a new table, so rows attached to grids from an
        // earlier load belong to the old table.
        dtArticole = new DataTable();
        FbCommand fbCommand = Global.GetCommand();
        FbDataAdapter fbAdapter = new FbDataAdapter();

        // The query and the Fill run on a thread-pool thread; the rows are used after the await.
        await Task.Run(() =>
        {
            fbCommand.CommandText = "CitesteComenzi";
            fbCommand.CommandType = CommandType.StoredProcedure;
            // The selected gestiune code is passed as the procedure's only parameter.
            fbCommand.Parameters.Add("@cod_gestiunie", FbDbType.VarChar).Value = gestiuneSelectata;

            fbAdapter.SelectCommand = fbCommand;
            // With MissingSchemaAction.Add, Fill creates the columns on the empty table from the
            // result set. With AcceptChangesDuringFill false, the filled rows stay in the Added
            // state.
            fbAdapter.MissingSchemaAction = MissingSchemaAction.Add;
            fbAdapter.AcceptChangesDuringFill = false;
            fbAdapter.Fill(dtArticole);

            Functions.CloseConnection(fbCommand);
        });

        // The selection is cleared before rebuilding; the Comenzi and Articole cases pick it again
        // from masterLastSelected.
        gridSelectedMaster = null;
        Grid gridFirst = null;
        DataRow datarowFirst = null;

        // The warning label shows exactly when the procedure returned no rows, whatever the mode.
        if (dtArticole.Rows.Count == 0)
            labelAvertizare.IsVisible = true;
        else
            labelAvertizare.IsVisible = false;

        switch (eCurrentMod)
        {
            case EMods.Comenzi:
                stacklayoutListaComenzi.Children.Clear();
                stacklayoutListaArticole.Children.Clear();

                // comenziAdaugate holds the ids that already have a left entry, so each order gets
                // one entry, placed in the order of its first row. Both the duplicate check and
                // the status scan walk the whole list or table, so a pass costs time quadratic in
                // the row count.
                List<int> comenziAdaugate = new List<int>();

                int comandaCurenta = -1;
                int listPosition = 0;
                for (int i = 0; i < dtArticole.Rows.Count; i++)
                {
                    comandaCurenta = Convert.ToInt32(dtArticole.Rows[i]["id_comanda"]);

                    bool comandaNoua = true;
                    for (int x = 0; x < comenziAdaugate.Count; x++)
                    {
                        if (comenziAdaugate[x] == comandaCurenta)
                        {
                            comandaNoua = false;
                            break;
                        }
                    }

                    if (comandaNoua)
                    {
                        string secondaryText = "Nepregatit";
                        bool preparat = true;
                        bool inLucru = true;

                        try
                        {
                            // Walks every row of the table for lines of the same order. One line
                            // with preparat "0" makes the order not prepared, and one line without
                            // data_inlucru makes it not in work.
                            for (int j = 0; j < dtArticole.Rows.Count; j++)
                            {
                                var drCurent = dtArticole.Rows[j];

                                if (drCurent["id_comanda"].ToString() == dtArticole.Rows[i]["id_comanda"].ToString())
                                {
                                    if (drCurent["preparat"].ToString() == "0")
                                        preparat = false;

                                    if (drCurent["data_inlucru"] == DBNull.Value)
                                        inLucru = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            await this.ShowPopupAsyncEx(ex.ToString());
                        }

                        // Example: lines with preparat 1, 0, 1 that all have data_inlucru give
                        // "InLucru". If one of them also lacks data_inlucru, the text stays
                        // "Nepregatit". All preparat 1 gives "Preparat" whatever the dates.
                        if (preparat)
                            secondaryText = "Preparat";
                        else if (inLucru)
                            secondaryText = "InLucru";

                        Grid gridLeft = GetGridComanda(dtArticole.Rows[i], secondaryText);

                        gridLeft.SetValue(AttachedProperties.DataRowProperty, dtArticole.Rows[i]);
                        // ListPositionProperty holds the entry's index among distinct orders, not
                        // the row index.
                        gridLeft.SetValue(AttachedProperties.ListPositionProperty, listPosition);

                        stacklayoutListaComenzi.Children.Add(gridLeft);

                        // Row 0 always starts a new order, so whenever the table has rows,
                        // gridFirst is the top entry.
                        if (i == 0)
                        {
                            gridFirst = gridLeft;
                            datarowFirst = dtArticole.Rows[i];
                        }

                        // Only one entry is selected per load. With "-1", nothing had been chosen,
                        // so the first entry built is taken and its id recorded. Otherwise, the
                        // entry whose id equals masterLastSelected is reselected. The selected
                        // look is the SelectedColor background on child 0 plus the BoxView at
                        // child 5 shown.
                        if (gridSelectedMaster == null)
                        {
                            if (masterLastSelected == "-1")
                            {
                                gridLeft.SetValue(AttachedProperties.DataRowProperty, dtArticole.Rows[i]);

                                gridSelectedMaster = gridLeft;
                                DeschideBaraEditare();

                                masterLastSelected = dtArticole.Rows[i]["id_comanda"].ToString().Trim();
                                ((Button)gridSelectedMaster.Children[0]).BackgroundColor = (Color)((Button)gridSelectedMaster.Children[0]).GetValue(AttachedProperties.SelectedColorProperty);
                                ((BoxView)gridSelectedMaster.Children[5]).IsVisible = true;
                            }
                            else if (masterLastSelected == dtArticole.Rows[i]["id_comanda"].ToString().Trim())
                            {
                                gridLeft.SetValue(AttachedProperties.DataRowProperty, dtArticole.Rows[i]);
                                gridSelectedMaster = gridLeft;
                                DeschideBaraEditare();

                                ((Button)gridSelectedMaster.Children[0]).BackgroundColor = (Color)((Button)gridSelectedMaster.Children[0]).GetValue(AttachedProperties.SelectedColorProperty);
                                ((BoxView)gridSelectedMaster.Children[5]).IsVisible = true;
                            }
                        }

                        listPosition++;
                        comenziAdaugate.Add(comandaCurenta);
                    }
                }

                // When the remembered order is no longer among the rows, the top entry is selected
                // and masterLastSelected moves to its id.
                if (gridFirst != null)
                {
                    if (gridSelectedMaster == null)
                    {
                        gridFirst.SetValue(AttachedProperties.DataRowProperty, datarowFirst);
                        gridSelectedMaster = gridFirst;
                        DeschideBaraEditare();

                        masterLastSelected = datarowFirst["id_comanda"].ToString().Trim();
                        ((Button)gridSelectedMaster.Children[0]).BackgroundColor = (Color)((Button)gridSelectedMaster.Children[0]).GetValue(AttachedProperties.SelectedColorProperty);
                        ((BoxView)gridSelectedMaster.Children[5]).IsVisible = true;
                    }
                }

                gridCover_Left.IsVisible = false;
                if (gridSelectedMaster != null)
                {
                    try
                    {
                        // The right-hand list is built from the DataRow attached to the selected
                        // entry; an error there shows a popup and ends the method.
                        await AfiseazaArticoleComandaAsync((DataRow)((Grid)gridSelectedMaster).GetValue(AttachedProperties.DataRowProperty));
                    }
                    catch (Exception ex)
                    {
                        await this.ShowPopupAsyncEx($"A aparut o eroare la monitorizarea comenzii!" + Environment.NewLine +
                                $"{Global.GetFullErrorMessage(ex)}");

                        return;
                    }
                }

                stacklayoutListaComenzi.Orientation = StackOrientation.Vertical;
                break;
            case EMods.Articole:
                stacklayoutListaComenzi.Children.Clear();
                stacklayoutListaArticole.Children.Clear();

                // Uses the same grouping and selection scheme as Comenzi, keyed by trimmed
                // cod_articol, with the selection BoxView at child 3.
                List<string> listaArticole = new List<string>();

                int position = 0;
                string codArticolCurent = "null";
                for (int i = 0; i < dtArticole.Rows.Count; i++)
                {
                    codArticolCurent = dtArticole.Rows[i]["cod_articol"].ToString().Trim();

                    bool articolNou = true;
                    for (int x = 0; x < listaArticole.Count; x++)
                    {
                        if (listaArticole[x] == codArticolCurent)
                        {
                            articolNou = false;
                            break;
                        }
                    }

                    if (articolNou)
                    {
                        // nrComenzi counts the rows with this code and nrComenziToPrepare those
                        // with preparat "0". Example: 4 rows with 1 unprepared gives
                        // GetGridArticol_Master a prepared count of 3 and a total of 4.
                        int nrComenzi = 0;
                        int nrComenziToPrepare = 0;
                        string secondaryText = "Nepreparat";
                        bool toatePreparate = true;
                        bool inLucru = true;

                        foreach (DataRow dr in dtArticole.Rows)
                        {
                            if (dr["cod_articol"].ToString() == dtArticole.Rows[i]["cod_articol"].ToString())
                            {
                                if (dr["preparat"].ToString() == "0")
                                {
                                    toatePreparate = false;
                                    nrComenziToPrepare += 1;
                                }

                                if (dr["data_inlucru"] == DBNull.Value)
                                    inLucru = false;

                                nrComenzi += 1;
                            }
                        }

                        if (toatePreparate)
                            secondaryText = "Preparat";
                        else if (inLucru)
                            secondaryText = "InLucru";

                        Grid gridLeft = GetGridArticol_Master(dtArticole.Rows[i], secondaryText, nrComenzi - nrComenziToPrepare, nrComenzi);

                        gridLeft.SetValue(AttachedProperties.DataRowProperty, dtArticole.Rows[i]);
                        gridLeft.SetValue(AttachedProperties.ListPositionProperty, position);

                        stacklayoutListaComenzi.Children.Add(gridLeft);

                        if (i == 0)
                        {
                            gridFirst = gridLeft;
                            datarowFirst = dtArticole.Rows[i];
                        }

                        if (gridSelectedMaster == null)
                        {
                            if (masterLastSelected == "-1")
                            {
                                gridLeft.SetValue(AttachedProperties.DataRowProperty, dtArticole.Rows[i]);

                                gridSelectedMaster = gridLeft;
                                DeschideBaraEditare();

                                masterLastSelected = dtArticole.Rows[i]["cod_articol"].ToString().Trim();
                                ((Button)gridSelectedMaster.Children[0]).BackgroundColor = (Color)((Button)gridSelectedMaster.Children[0]).GetValue(AttachedProperties.SelectedColorProperty);
                                ((BoxView)gridSelectedMaster.Children[3]).IsVisible = true;
                            }
                            else if (masterLastSelected == dtArticole.Rows[i]["cod_articol"].ToString().Trim())
                            {
                                gridLeft.SetValue(AttachedProperties.DataRowProperty, dtArticole.Rows[i]);
                                gridSelectedMaster = gridLeft;
                                DeschideBaraEditare();

                                ((Button)gridSelectedMaster.Children[0]).BackgroundColor = (Color)((Button)gridSelectedMaster.Children[0]).GetValue(AttachedProperties.SelectedColorProperty);
                                ((BoxView)gridSelectedMaster.Children[3]).IsVisible = true;
                            }
                        }

                        position++;
                        listaArticole.Add(codArticolCurent);
                    }
                }

                if (gridFirst != null)
                {
                    if (gridSelectedMaster == null)
                    {
                        gridFirst.SetValue(AttachedProperties.DataRowProperty, datarowFirst);
                        gridSelectedMaster = gridFirst;
                        DeschideBaraEditare();

                        masterLastSelected = datarowFirst["cod_articol"].ToString().Trim();
                        ((Button)gridSelectedMaster.Children[0]).BackgroundColor = (Color)((Button)gridSelectedMaster.Children[0]).GetValue(AttachedProperties.SelectedColorProperty);
                        ((BoxView)gridSelectedMaster.Children[3]).IsVisible = true;
                    }
                }

                gridCover_Left.IsVisible = false;
                // There is no try here, so an error while filling the right-hand list propagates
                // to the caller of ActualizeazaDateAsync.
                if (gridSelectedMaster != null)
                    await AfiseazaArticoleComandaAsync((DataRow)((Grid)gridSelectedMaster).GetValue(AttachedProperties.DataRowProperty));

                break;
            case EMods.Bonuri:
                stacklayoutLower_Secondary_List.Children.Clear();
                // Builds one CardComanda per id_comanda, in order of first appearance. Each card
                // holds all of its order's rows, in table order.
                List<CardComanda> listaComenzi = new List<CardComanda>();

                for (int i = 0; i < dtArticole.Rows.Count; i++)
                {
                    bool comandaNoua = true;
                    int dr_com = Convert.ToInt32(dtArticole.Rows[i]["id_comanda"]);

                    foreach (var comanda in listaComenzi)
                    {
                        if (comanda.ID == dr_com)
                        {
                            comandaNoua = false;
                            break;
                        }
                    }

                    if (comandaNoua)
                    {
                        CardComanda comanda = new CardComanda { ID = dr_com };

                        for (int j = 0; j < dtArticole.Rows.Count; j++)
                        {
                            if (Convert.ToInt32(dtArticole.Rows[j]["id_comanda"]) == comanda.ID)
                                comanda.drArticole.Add(dtArticole.Rows[j]);
                        }

                        // ArticoleStatus gets one slot per row of the card; the slots start as
                        // null.
                        comanda.ArticoleStatus = new string[comanda.drArticole.Count];
                        listaComenzi.Add(comanda);
                    }
                }

                // Each card sits alone in its own StackLayout column. The card keeps both its grid
                // and that column, so later code can reach them through Bonuri.
                StackLayout vs = new StackLayout();
                for (int i = 0; i < listaComenzi.Count; i++)
                {
                    Grid gridBon = GetGridCard(listaComenzi[i]);

                    vs.Children.Add(gridBon);
                    listaComenzi[i].GridBon = gridBon;
                    listaComenzi[i].VerticalSlice = vs;

                    stacklayoutLower_Secondary_List.Children.Add(vs);
                    vs = new StackLayout();
                }

                // Bonuri is replaced as a whole and the label shows the number of cards. No
                // left-hand selection is made in this mode, so gridSelectedMaster stays null.
                Bonuri = listaComenzi;
                labelMod_ComenziCards_Count.Text = Bonuri.Count.ToString();
                break;
			}
    }

	/// <summary>
	/// Fills the right-hand list with the lines that belong to dr: the same order in Comenzi mode,
	/// or the same article code in Articole mode. Bonuri mode adds nothing.
	/// </summary>
	private async Task AfiseazaArticoleComandaAsync(DataRow dr)
	{
		stacklayoutListaArticole.Children.Clear();
		// The master list stays disabled while the lines are built, so the selection cannot change
		// mid-build; it is enabled again at the end.
		stacklayoutListaComenzi.IsEnabled = false;

		List<Task> tasks = new List<Task>();

		if (eCurrentMod == EMods.Comenzi)
		{
			for (int i = 0; i < dtArticole.Rows.Count; i++)
			{
				var drCurent = dtArticole.Rows[i];

				// Rows whose denumire_articol contains "DISCOUNT" (case-sensitive) are left out.
				// The remaining rows match when their id_comanda equals dr's as integers.
				if (!drCurent["denumire_articol"].ToString().Contains("DISCOUNT") &&
					Convert.ToInt32(drCurent["id_comanda"]) == Convert.ToInt32(dr["id_comanda"]))
				{
					// drCurent is declared inside the loop, so each task captures its own row. The
					// grid is built on a thread-pool thread, and only the Add to the layout is
					// posted to the main thread.
					tasks.Add(Task.Run(() =>
					{
						Grid gridRight = GetGridArticol(drCurent);
						gridRight.SetValue(AttachedProperties.DataRowProperty, drCurent);

						// The line whose id equals articolLastSelected shows the BoxView at child
						// 10, faded from 0 to 1 over 350 ms.
						if (articolLastSelected == Convert.ToInt32(drCurent["id"]))
						{
							((BoxView)gridRight.Children[10]).IsVisible = true;
							((BoxView)gridRight.Children[10]).Opacity = 0;
							((BoxView)gridRight.Children[10]).FadeTo(1, 350);
						}

						MainThread.BeginInvokeOnMainThread(() =>
						{
							stacklayoutListaArticole.Children.Add(gridRight);
						});
					}));
				}
			}
		}

		if (eCurrentMod == EMods.Articole)
		{
			for (int i = 0; i < dtArticole.Rows.Count; i++)
			{
				var drCurent = dtArticole.Rows[i];

				// In Articole mode, rows match when their trimmed cod_articol equals dr's.
				if (!drCurent["denumire_articol"].ToString().Contains("DISCOUNT") &&
					drCurent["cod_articol"].ToString().Trim() == dr["cod_articol"].ToString().Trim())
				{
					tasks.Add(Task.Run(() =>
					{
						Grid gridRight = GetGridArticol(drCurent);
						gridRight.SetValue(AttachedProperties.DataRowProperty, drCurent);

						if (articolLastSelected == Convert.ToInt32(drCurent["id"]))
						{
							((BoxView)gridRight.Children[10]).IsVisible = true;
							((BoxView)gridRight.Children[10]).Opacity = 0;
							((BoxView)gridRight.Children[10]).FadeTo(1, 350);
						}

						MainThread.BeginInvokeOnMainThread(() =>
						{
							stacklayoutListaArticole.Children.Add(gridRight);
						});
					}));
				}
			}
		}

		// WhenAll waits for every builder task; only then does CheckStatusBaraEditare run and the
		// master list become enabled again.
		await Task.WhenAll(tasks);
		CheckStatusBaraEditare();
		stacklayoutListaComenzi.IsEnabled = true;
	}
}
