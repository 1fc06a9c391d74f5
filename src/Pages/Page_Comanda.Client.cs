/*
 * Lets the order screen assign a client to the selected order, replace that order's
 * client-discount line, and reopen past orders from a history list. Accepting a client writes the
 * client fields into the cached order row and the database. It then removes any active discount
 * line and, when the client's percentage is positive, adds a new negative line, in both the
 * in-memory article table and the visible list. Client search filters the loaded client table by
 * name and passes the matches to the paging helpers. The history panel loads orders for a date
 * range and highlights the picked order. Opening that order either switches to its cached copy or
 * imports it and its articles.
 */
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using RentaRia.CustomControls;
using RentaRia.Pages.CustomViews;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
    /// <summary>
    /// Set when the history panel is first opened. While true, reopening the panel keeps the
    /// current dates and list without reloading, and date changes trigger a reload. It is cleared
    /// only when a history order is opened.
    /// </summary>
    bool mod_IstoricMasa;

    /// <summary>
    /// Holds the rows from the last non-blank client search. It must already be non-null, because
    /// each search clears it first. A search with matches replaces it with a new table. A search
    /// without matches leaves it cleared.
    /// </summary>
    DataTable _dtClientiCautare;
    /// <summary>
    /// The grid of the active client-discount line in the order's article list, or null when the
    /// order has none.
    /// </summary>
    Grid gridDiscountClient;
    /// <summary>
    /// The history row button currently highlighted, or null before the first pick. Its parent Grid
    /// carries the order's DataRow.
    /// </summary>
    Button selectedIstoricMasaComanda;
    /// <summary>
    /// Percentage of the client discount last added. It is reset to 0 before any new discount line
    /// is built.
    /// </summary>
    decimal ProcentDiscountClient;

    private async void buttonClientAccepta_Clicked(object sender, EventArgs e)
	{
		if (!Global.IsConnectionAvailable())
		{
			return;
		}

		// The client row is read from the parent of the selected client control. The
		// null-forgiving operators mean a missing selection throws here instead of being handled.
		DataRow dr = (selectedClient!.Parent.GetValue(AttachedProperties.DataRowProperty) as DataRow)!;
		FbCommand fbCommand = Global.GetCommand();

        // The cached order row is changed first, because the UPDATE parameters below read their
        // values back from this row.
        DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_client"] = dr["cod"];
		DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"] = dr["denumire"];
		DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cont_client"] = dr["analitic"];
		DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["adresa"] = dr["adresa"];

		try
		{
			fbCommand.CommandText = "UPDATE comenzi set cod_client = @cod_client, denumire_client = @denumire_client, cont_client = @cont_client, adresa = @adresa where id = @id";
			fbCommand.Parameters.Add("@cod_client", FbDbType.VarChar).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_client"];
			fbCommand.Parameters.Add("@denumire_client", FbDbType.VarChar).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"];
			fbCommand.Parameters.Add("@cont_client", FbDbType.VarChar).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cont_client"];
			fbCommand.Parameters.Add("@adresa", FbDbType.VarChar).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["adresa"];
			fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]);

			// Only this UPDATE runs off the UI thread. The DELETE and INSERT further down run
			// synchronously inside the handler.
			await Task.Run(() =>
			{
				Functions.OpenConnection(fbCommand);
				fbCommand.ExecuteNonQuery();
				Functions.CloseConnection(fbCommand);
			});

		}
		catch (Exception ex)
		{
			await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea discount-ului selectat in functie de client!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
			return;
		}

		// Cleared so the scan below reports only a discount line that exists in the current
		// article list.
		gridDiscountClient = null!;
		ProcentDiscountClient = 0;


		//verifica pentru aplicatie existenta
		foreach (View view in stacklayoutArticoleComanda.Children)
		{
			if (view is Grid)
			{
				DataRow DR = (view.GetValue(AttachedProperties.DataRowProperty) as DataRow)!;

				// A line counts as the client discount when its name contains "DISCOUNT CLIENT"
				// and it is not cancelled. This is the prefix the new line's name gets below. If
				// several lines match, the last one in the list is kept.
				if (DR != null && DR["denumire_articol"].ToString().Trim().Contains("DISCOUNT CLIENT") && Convert.ToInt32(DR["anulat"]) == 0)
				{
					gridDiscountClient = (Grid)view;
				}
			}
		}

		// When the selected client has no positive discount, an existing "DISCOUNT CLIENT" line
		// is removed and no new line is added.
		if (Convert.ToDouble(dr["discount"]) > 0 || gridDiscountClient != null)
		{
			if (gridDiscountClient != null)
			{
				// The old line is deleted by name and id. It is removed from the in-memory table
				// and the visible list before the DELETE runs.
				DataRow drDiscountClientVechi = (gridDiscountClient.GetValue(AttachedProperties.DataRowProperty) as DataRow)!;

				fbCommand.Parameters.Clear();
				fbCommand.CommandText = @"DELETE from comenzi_detalii where denumire_articol = @denumire_articol and id = @id";
				fbCommand.Parameters.Add("@denumire_articol", FbDbType.VarChar).Value = drDiscountClientVechi["denumire_articol"];
				fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = drDiscountClientVechi["id"];

				try
				{
					//stergere din baza de date
					_dtArticoleMasa.Rows.Remove(drDiscountClientVechi);

					//stergere gridRand din comanda
					stacklayoutArticoleComanda.Children.Remove(gridDiscountClient);
					gridDiscountClient = null!;

					// Recalculates the order value after the old discount leaves the article
					// table. This runs before the order total is read for the new discount.
					ActualizeazaValoareComanda(IndexComandaSelectata);

					Functions.OpenConnection(fbCommand);
					fbCommand.ExecuteNonQuery();
					Functions.CloseConnection(fbCommand);
				}
				catch (Exception ex)
				{
					await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea discount-ului selectat in functie de client!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
					return;
				}
			}

			if (Convert.ToDouble(dr["discount"]) > 0)
			{
			// For example, a client discount of 10 and an order total of 250 give 10 / 100 * 250 =
			// 25.
			double discountClient = Convert.ToDouble(dr["discount"]) / 100 * Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]);

			DataRow drDiscountClient = _dtArticoleMasa.NewRow();
			drDiscountClient["id"] = Global.GetNextID("id", "comenzi_detalii", "");
			drDiscountClient["id_comanda"] = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]);
			drDiscountClient["tip_descarcare"] = "";
			drDiscountClient["cod_gestiune"] = string.Empty;
			drDiscountClient["denumire_gestiune"] = string.Empty;
			drDiscountClient["cod_articol"] = string.Empty;
			// Convert.ToInt32 rounds a fractional percentage to the nearest integer, ties to even,
			// so 12.5 is labelled as 12%.
			drDiscountClient["denumire_articol"] = "DISCOUNT CLIENT " + Convert.ToInt32(dr["discount"]) + "%";
			drDiscountClient["denumire_tip"] = "Nedefinit";
			drDiscountClient["um"] = string.Empty;
			drDiscountClient["tva"] = 0;
			// A quantity of -1 with a positive price of 25 gives a value and total of -25, which
			// lowers the order total.
			drDiscountClient["cantitate"] = -1m;
			drDiscountClient["pret"] = discountClient;
			drDiscountClient["pret_tva"] = discountClient;
			drDiscountClient["valoare"] = -discountClient;
			drDiscountClient["valoare_tva"] = 0;
			drDiscountClient["total"] = -discountClient;
			drDiscountClient["cont_ven"] = "667";
			drDiscountClient["cont_che"] = string.Empty;
			drDiscountClient["data_adaugare"] = DateTime.Now;
			drDiscountClient["comandat"] = 1;
			drDiscountClient["data_comanda"] = DateTime.Now;
			drDiscountClient["servit"] = 1;
			drDiscountClient["data_servire"] = DateTime.Now;
			drDiscountClient["anulat"] = 0;
			drDiscountClient["specificatii"] = string.Empty;
			drDiscountClient["n_tiparit"] = 0;
			drDiscountClient["id_meniu"] = -1;
			drDiscountClient["id_grup_meniu"] = -1;
			drDiscountClient["nr_meniuri"] = 0;
			drDiscountClient["categorie"] = string.Empty;

			fbCommand.Parameters.Clear();
			fbCommand.CommandText = "INSERT into comenzi_detalii (id, id_comanda, tip_descarcare, cod_gestiune, denumire_gestiune, cod_articol, denumire_articol, denumire_tip, um, tva, cantitate,  pret, pret_tva, valoare, valoare_tva, total, cont_ven, cont_che, data_adaugare, comandat, data_comanda, servit, data_servire, anulat, specificatii, n_tiparit, id_meniu, id_grup_meniu, nr_meniuri, categorie) values (@id, @id_comanda, @tip_descarcare, @cod_gestiune, @denumire_gestiune, @cod_articol, @denumire_articol, @denumire_tip, @um, @tva, @cantitate, @pret, @pret_tva, @valoare, @valoare_tva, @total, @cont_ven, @cont_che, @data_adaugare, @comandat, @data_comanda, @servit, @data_servire, @anulat, @specificatii, @n_tiparit, @id_meniu, @id_grup_meniu, @nr_meniuri, @categorie)";
			fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = drDiscountClient["id"];
			fbCommand.Parameters.Add("@id_comanda", FbDbType.Integer).Value = drDiscountClient["id_comanda"];
			fbCommand.Parameters.Add("@tip_descarcare", FbDbType.VarChar).Value = drDiscountClient["tip_descarcare"];
			fbCommand.Parameters.Add("@nr_descarcare", FbDbType.VarChar).Value = drDiscountClient["nr_descarcare"];
			fbCommand.Parameters.Add("@cod_gestiune", FbDbType.VarChar).Value = drDiscountClient["cod_gestiune"];
			fbCommand.Parameters.Add("@denumire_gestiune", FbDbType.VarChar).Value = drDiscountClient["denumire_gestiune"];
			fbCommand.Parameters.Add("@cod_articol", FbDbType.VarChar).Value = drDiscountClient["cod_articol"];
			fbCommand.Parameters.Add("@denumire_articol", FbDbType.VarChar).Value = drDiscountClient["denumire_articol"];
			fbCommand.Parameters.Add("@denumire_tip", FbDbType.VarChar).Value = drDiscountClient["denumire_tip"];
			fbCommand.Parameters.Add("@um", FbDbType.VarChar).Value = drDiscountClient["um"];
			fbCommand.Parameters.Add("@tva", FbDbType.Integer).Value = drDiscountClient["tva"];
			fbCommand.Parameters.Add("@cantitate", FbDbType.Numeric).Value = drDiscountClient["cantitate"];
			fbCommand.Parameters.Add("@pret", FbDbType.Numeric).Value = drDiscountClient["pret"];
			fbCommand.Parameters.Add("@pret_tva", FbDbType.Numeric).Value = drDiscountClient["pret_tva"];
			fbCommand.Parameters.Add("@valoare", FbDbType.Numeric).Value = drDiscountClient["valoare"];
			fbCommand.Parameters.Add("@valoare_tva", FbDbType.Numeric).Value = drDiscountClient["valoare_tva"];
			fbCommand.Parameters.Add("@total", FbDbType.Numeric).Value = drDiscountClient["total"];
			fbCommand.Parameters.Add("@cont_ven", FbDbType.VarChar).Value = drDiscountClient["cont_ven"];
			fbCommand.Parameters.Add("@cont_che", FbDbType.VarChar).Value = drDiscountClient["cont_che"];
			fbCommand.Parameters.Add("@data_adaugare", FbDbType.TimeStamp).Value = drDiscountClient["data_adaugare"];
			fbCommand.Parameters.Add("@comandat", FbDbType.SmallInt).Value = drDiscountClient["comandat"];
			fbCommand.Parameters.Add("@data_comanda", FbDbType.TimeStamp).Value = drDiscountClient["data_comanda"];
			fbCommand.Parameters.Add("@servit", FbDbType.SmallInt).Value = drDiscountClient["servit"];
			fbCommand.Parameters.Add("@data_servire", FbDbType.TimeStamp).Value = drDiscountClient["data_servire"];
			fbCommand.Parameters.Add("@anulat", FbDbType.SmallInt).Value = drDiscountClient["anulat"];
			fbCommand.Parameters.Add("@specificatii", FbDbType.VarChar).Value = drDiscountClient["specificatii"];
			fbCommand.Parameters.Add("@n_tiparit", FbDbType.SmallInt).Value = drDiscountClient["n_tiparit"];
			fbCommand.Parameters.Add("@id_meniu", FbDbType.Integer).Value = drDiscountClient["id_meniu"];
			fbCommand.Parameters.Add("@id_grup_meniu", FbDbType.SmallInt).Value = drDiscountClient["id_grup_meniu"];
			fbCommand.Parameters.Add("@nr_meniuri", FbDbType.SmallInt).Value = drDiscountClient["nr_meniuri"];
			fbCommand.Parameters.Add("@categorie", FbDbType.VarChar).Value = drDiscountClient["categorie"];
			try
			{
				//adaugare rand articol nou in comanda
				gridDiscountClient = GetGridArticolComanda(drDiscountClient, -1, "ArticoleComanda");
				// Attaching the row lets the scan above recognise this grid as the discount line
				// on the next client change.
				gridDiscountClient.SetValue(AttachedProperties.DataRowProperty, drDiscountClient);
				// The position is computed before the grid is added, so it is the current child
				// count plus one.
				gridDiscountClient.SetValue(AttachedProperties.ListPositionProperty, stacklayoutArticoleComanda.Children.Count + 1);

				// The stored percentage is parsed after replacing a comma with a period under the
				// invariant culture, so "7,5" becomes 7.5.
				ProcentDiscountClient = Convert.ToDecimal(dr["discount"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
				stacklayoutArticoleComanda.Add(gridDiscountClient);

				//insereaza in baza de date
				_dtArticoleMasa.Rows.Add(drDiscountClient);

				// The in-memory row is added and the total recalculated before the INSERT runs. If
				// the INSERT throws, the line stays on screen and the popup is shown.
				ActualizeazaValoareComanda(IndexComandaSelectata);

				Functions.OpenConnection(fbCommand);
				fbCommand.ExecuteNonQuery();
				Functions.CloseConnection(fbCommand);
			}
			catch (Exception ex)
			{
				await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea discount-ului selectat in functie de client!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
				return;
			}
			}
		}

		// Leaves client mode, clears the selection and search text, and brings back the main UI.
		mod_Client = false;
		buttonClientAccepta.IsEnabled = false;
		selectedClient = null;

		RefreshHeaderText(true);
		entryClient_Cautare.Text = string.Empty;
		gridClient.IsVisible = false;
		HideOrShowMainUI(true);
		EnableOrDisableMainUI(true);
	}
    /// <summary>
    /// Runs the same name filter as entryClient_Cautare_TextChanged, with errors reported in a
    /// popup.
    /// </summary>
    private async void buttonClientiCautare(object sender, EventArgs e)
    {
        try
        {
            var dtStructure = DtClienti.Clone();
            dtStructure.Clear();

            // When the search text is blank, nothing happens and the previous results stay
            // displayed.
            if (!string.IsNullOrWhiteSpace(entryClient_Cautare.Text))
            {
                _dtClientiCautare.Clear();

                await Task.Run(() =>
                {
                    //cauta in clienti dupa text in denumire
                    var foundRows = from x in DtClienti.AsEnumerable()
                                    where Regex.IsMatch(x.Field<string>("denumire") ?? string.Empty, Regex.Escape(entryClient_Cautare.Text), RegexOptions.IgnoreCase)
                                    select x;

                    if (foundRows.Any())
                    {
                        _dtClientiCautare = foundRows.CopyToDataTable();
                    }
                });

                //calcul pagini clienti paginare
                Global.CalculeazaNumarPaginiClienti(_dtClientiCautare);

                //afisare clienti
                ActualizeazaPaginaClienti(0, _dtClientiCautare);

                dtStructure = _dtClientiCautare;
            }
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx("A aparut o eroare la cautarea clientilor in baza de date!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
            return;
        }
    }
    
    /// <summary>
    /// The same search as buttonClientiCautare, run on each text change, without a try/catch.
    /// </summary>
    private async void entryClient_Cautare_TextChanged(object sender, TextChangedEventArgs e)
	{
		var dtStructure = DtClienti.Clone();
		dtStructure.Clear();

		if (!string.IsNullOrWhiteSpace(entryClient_Cautare.Text))
		{
			_dtClientiCautare.Clear();

			await Task.Run(() =>
			{
				//cauta in clienti dupa text in denumire
				var foundRows = from x in DtClienti.AsEnumerable()
								where Regex.IsMatch(x.Field<string>("denumire") ?? string.Empty, Regex.Escape(entryClient_Cautare.Text), RegexOptions.IgnoreCase)
								select x;

				if (foundRows.Any())
				{
					_dtClientiCautare = foundRows.CopyToDataTable();
				}
			});

			//calcul pagini clienti paginare
			Global.CalculeazaNumarPaginiClienti(_dtClientiCautare);

			//afisare clienti
			ActualizeazaPaginaClienti(0, _dtClientiCautare);

			dtStructure = _dtClientiCautare;
		}
	}



	/// <summary>
	/// On the first opening the date range is reset and the history is loaded. Later openings only
	/// show the panel again until an order is opened.
	/// </summary>
	private async void buttonIstoricMasa_Clicked(object sender, EventArgs e)
	{
		if (!Global.IsConnectionAvailable())
		{
			return;
		}
		HideOrShowMainUI(false);

		bool sePopuleazaTabela = false;
		if (!mod_IstoricMasa)
		{
			DateTime ziua = DateTime.Now.Date;

			// The start date is limited to yesterday and the end date to today. For example,
			// opened on the 15th, the range is the 14th to the 15th.
			datepickerIstoricMasa_DataInitiala.MaximumDate = ziua.AddDays(-1);
			datepickerIstoricMasa_DataInitiala.Date = ziua.AddDays(-1);

			// Setting the end date's minimum from the start date keeps the range from being
			// inverted.
			datepickerIstoricMasa_DataFinala.MinimumDate = datepickerIstoricMasa_DataInitiala.Date;
			datepickerIstoricMasa_DataFinala.MaximumDate = ziua;
			datepickerIstoricMasa_DataFinala.Date = ziua;

			selectedClient = default;

			mod_IstoricMasa = true;
			mod_Client = false;
			mod_Incasare = false;

			// The cover grid stays visible while the history loads, so the list cannot be used
			// half-filled.
			gridCoverIstoricComanda.IsVisible = true;

			await AfiseazaIstoricAsync();			

			gridCoverIstoricComanda.IsVisible = false;
		}

		// The phone operations popup is closed and dropped on every opening, whether the history
		// was reloaded or not.
		_customPopupOperatiiComandaPhone.Close();
		_customPopupOperatiiComandaPhone = null;

		gridIstoricMasa.IsVisible = true;
	}
	/// <summary>
	/// Rebuilds the history list from scratch. IncarcaIstoric runs on a worker thread, and each
	/// returned row gets a grid whose list position is its row index.
	/// </summary>
	private async Task AfiseazaIstoricAsync()
	{
		stacklayoutIstoricComenzi.Children.Clear();
		DataTable dt = await Task.Run(IncarcaIstoric);		

		for (int i = 0; i < dt.Rows.Count; i++)
		{
			Grid gridComanda = GetGridModIstoricComanda(dt.Rows[i]);
			gridComanda.SetValue(AttachedProperties.ListPositionProperty, i);
			stacklayoutIstoricComenzi.Add(gridComanda);			
		}
	}


	/// <summary>
	/// Keeps a single highlighted history row. The first pick also enables the open-order button.
	/// </summary>
	private void buttonIstoricMasaSelecteaza_Clicked(object sender, EventArgs e)
	{
		//resetare selectie anterioara
		if (selectedIstoricMasaComanda != null)
		{
			Color initialColor = (Color)selectedIstoricMasaComanda.GetValue(AttachedProperties.InitialColorProperty);

			selectedIstoricMasaComanda.Background = initialColor;			

			// Children from index 2 of the row grid are cast to Label, so any other child type
			// there would throw.
			for (int i = 2; i < ((Grid)selectedIstoricMasaComanda.Parent).Children.Count; i++)
			{
				((Label)((Grid)selectedIstoricMasaComanda.Parent).Children[i]).TextColor = Colors.Black;
			}
		}
		else
			buttonIstoricDeschideComanda.IsEnabled = true;


		//se preia obiectul Butonul cu Id-ul Masei Comenzii
		selectedIstoricMasaComanda = (Button)sender;
		Color selectedColor = (Color)selectedIstoricMasaComanda.GetValue(AttachedProperties.SelectedColorProperty);

		selectedIstoricMasaComanda.Background = selectedColor;		

		for (int i = 2; i < ((Grid)selectedIstoricMasaComanda.Parent).Children.Count; i++)
		{
			((Label)((Grid)selectedIstoricMasaComanda.Parent).Children[i]).TextColor = Colors.White;
		}
	}

	/// <summary>
	/// Keeps the end date on or after the start date, and the start date at least one day before
	/// the end date. For example, an end date of the 10th limits the start date to the 9th. The
	/// history is then reloaded.
	/// </summary>
	private async void datepickerIstoricMasaData_DateSelected(object sender, EventArgs e)
	{
		if (mod_IstoricMasa)
		{
			//stabileste interval zilnic pentru rapoarte
			if ((DatePicker)sender == datepickerIstoricMasa_DataInitiala)
			{
				datepickerIstoricMasa_DataFinala.MinimumDate = datepickerIstoricMasa_DataInitiala.Date;
			}
			else
			{
				datepickerIstoricMasa_DataInitiala.MaximumDate = datepickerIstoricMasa_DataFinala.Date.Value.AddDays(-1);
			}

			gridCoverIstoricComanda.IsVisible = true;

			await AfiseazaIstoricAsync();			

			gridCoverIstoricComanda.IsVisible = false;
		}
	}

	/// <summary>
	/// Only hides the panel. The history mode flag stays set, so reopening the panel reuses the
	/// loaded list and dates.
	/// </summary>
	private void buttonIstoricRenunta_Clicked(object sender, EventArgs e)
	{
		HideOrShowMainUI(true);
		EnableOrDisableMainUI(true);

		gridIstoricMasa.IsVisible = false;
	}

	/// <summary>
	/// Opens the highlighted history order. An order already in the cache is reused, and otherwise
	/// the order and its articles are imported.
	/// </summary>
	private async void buttonIstoricDeschideComanda_Clicked(object sender, EventArgs e)
	{
		if (!Global.IsConnectionAvailable())
		{
			return;
		}

		DataRow DR = (selectedIstoricMasaComanda!.Parent.GetValue(AttachedProperties.DataRowProperty) as DataRow)!;

		//se verifica sa nu fie deschisa comanda in meniu deja
		bool addComandaToDataTable = true;
		int IndexInComenziNOU = 0;

		// If the order id occurs more than once in the cache, the index of the last match is kept.
		for (int i = 0; i < DatabaseCacheMasa.DtComenziMasa.Rows.Count; i++)
		{
			if (Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[i]["id"]) == Convert.ToInt32(DR["id"]))
			{
				addComandaToDataTable = false;
				IndexInComenziNOU = i;
			}
		}

		if (addComandaToDataTable)
		{
			// Articles are loaded on the UI thread. Because AcceptChangesDuringFill is false, the
			// filled rows keep the Added state.
			DataTable dtIstoricArticoleMasa = new();
			FbCommand fbCommand = Global.GetCommand();
			fbCommand.CommandText = "SELECT * from comenzi_detalii where id_comanda = @id_comanda";
			fbCommand.Parameters.Add("@id_comanda", FbDbType.Integer).Value = DR["id"];

			FbDataAdapter fbDataAdapter = new()
			{
				SelectCommand = fbCommand,
				MissingSchemaAction = MissingSchemaAction.Add,
				AcceptChangesDuringFill = false
			};
			fbDataAdapter.Fill(dtIstoricArticoleMasa);
			Functions.CloseConnection(fbCommand);

			// ImportRow appends the order to the end of the cache, which is why Count - 1 is used
			// as its index below.
			DatabaseCacheMasa.DtComenziMasa.ImportRow(DR);
			for (int i = 0; i < dtIstoricArticoleMasa.Rows.Count; i++)
			{
				DataRow drArticolIstoric = _dtArticoleMasa.NewRow();

				// The values are copied by position, so this relies on the detail table's columns
				// coming back in the same order as the columns of _dtArticoleMasa.
				drArticolIstoric.ItemArray = (dtIstoricArticoleMasa.Rows[i].ItemArray.Clone() as object[])!;

				_dtArticoleMasa.Rows.Add(drArticolIstoric);
			}

			await PickerComanda_UpdateComanda(DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1, true, true);
			ActualizeazaValoareComanda(DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1);

			// Event listening on fbEvent_TiparireBon is cancelled only after a newly imported
			// order, and only when that object exists.
			if (fbEvent_TiparireBon != null)
				fbEvent_TiparireBon.CancelEvents();
		}
		else
		{
			await PickerComanda_UpdateComanda(IndexInComenziNOU, true, true);
		}

		// Leaving history mode makes the next opening of the panel reset the dates and reload the
		// list.
		mod_IstoricMasa = false;
		gridIstoricMasa.IsVisible = false;
		HideOrShowMainUI(true);
		EnableOrDisableMainUI(true);
	}
}
