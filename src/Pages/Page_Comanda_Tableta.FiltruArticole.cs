/*
 * Part of the order page that handles article and client search resets, the group and storage
 * filter popups, order status checks, order cancellation and the order picker popup. The two
 * filter-name fields hold the current group and storage filter; each popup button keeps its name
 * in StyleId, and the button whose StyleId matches the field is highlighted. Clearing a search
 * resets the page index to 0 and recounts pages through Global. It then refreshes the list and
 * shows only the numbered page buttons up to the new page count. Cancelling an order updates the
 * local article stock and then shows a neighbouring order or leaves the page.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics.Text;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;


namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    CustomPopupGrupe _customPopupGrupe;
    CustomPopupGestiuni _customPopupGestiuni;
    /// <summary>
    /// "TOATE" is the StyleId of the all-groups button, so with this value that button starts
    /// highlighted. The match uses the group name (denumire), not its code, so two groups with the
    /// same name would both be highlighted.
    /// </summary>
    string filtruDenumireGrupa = "TOATE";
    string filtruDenumireGestiune = "TOATE";


    #region SEARCHBOX-ARTICOLE
    /// <summary>
    /// When a group or storage filter is active, clearing the text returns to the filtered list in
    /// dtArticoleCautare and empties only the sub-search table. With no filter active, it shows the
    /// user's full article list again.
    /// </summary>
    private async void buttonSearchBox_Clear_Clicked(object sender, EventArgs e)
    {
        try
        {
            // If the box is already empty nothing happens, not even the page-button refresh below.
            if (!string.IsNullOrWhiteSpace(entrySearchBox.Text))
            {
                entrySearchBox.Text = string.Empty;
                if (!filtreazaGestiune && !filtreazaGrupa)
                {
                    Global.PaginaArticoleSelectata = 0;
                    dtArticoleCautare.Clear();
                    Global.CalculeazaNumarPagini(User.dtArticoleUser);
                    ActualizeazaPaginaArticole(0, User.dtArticoleUser);
                }
                else
                {
                    Global.PaginaArticoleSelectata = 0;
                    dtArticoleSubCautare.Clear();
                    Global.CalculeazaNumarPagini(dtArticoleCautare);
                    ActualizeazaPaginaArticole(0, dtArticoleCautare);
                }

				// Each page button's text is its 1-based page number. With NumarPagini = 3, the
				// buttons "4" and above are hidden and disabled. Text that is not a number makes
				// Convert.ToInt32 throw, which the catch below reports.
				foreach (Button button in this.stacklayoutButoanePagini.Children)
				{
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
				// The "no results" label is dropped from the article list and the field is set to
				// null, so a later search can add a new one.
				if (this.labelMesajLipsaRezultatCautare != null)
				{
					this.stacklayoutArticole.Children.Remove(this.labelMesajLipsaRezultatCautare);
					this.labelMesajLipsaRezultatCautare = null;
				}
			}
		}
		catch(Exception ex)
        {
			await this.ShowPopupAsyncEx("A aparut o eroare la stergerea cautarii articolelor!"+Environment.NewLine+Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
        }
	}
	#endregion

	#region ARTICOLE / GRUPE
	/// <summary>
	/// Creates the group popup only while the field is null. It places the popup's layout in
	/// gridMain at row 0, column 0, spanning 4 columns and 5 rows, so it covers the main grid.
	/// </summary>
	private void CreateViewCustomPopupGrupe()
	{
		if(_customPopupGrupe == null)
		{
			this._customPopupGrupe = new CustomPopupGrupe();
			this._customPopupGrupe.CanBeDismissedByTappingOutsideOfPopup = false;
			this._customPopupGrupe.ButtonGrupeRenunta.Clicked += (s, e) => buttonGrupeRenunta_Clicked(s, e);
			this.gridMain.Add(this._customPopupGrupe.StackLayoutGrupe, 0, 0);
			this.gridMain.SetColumnSpan(this._customPopupGrupe.StackLayoutGrupe, 4);
			this.gridMain.SetRowSpan(this._customPopupGrupe.StackLayoutGrupe, 5);
		}
	}
	/// <summary>
	/// Builds a new group popup on every click, which replaces the stored instance. Every button,
	/// including the all-groups one, goes to buttonAfiseazaArticoleGrupa_Clicked. That handler
	/// receives the group code in ClassId and the name in StyleId.
	/// </summary>
	private async void buttonGrupe_Clicked(object sender, EventArgs e)
	{
		this._customPopupGrupe = new CustomPopupGrupe();
		this._customPopupGrupe.ButtonGrupeRenunta.Clicked += (s, e) => buttonGrupeRenunta_Clicked(s, e);
		this._customPopupGrupe.StacklayoutLiniiGrupe.Children.Clear();
		// Only this first row gets the yellow background; rows added further down have none.
		StackLayout stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, Background = Colors.Yellow };
		this._customPopupGrupe.StacklayoutLiniiGrupe.Children.Add(stackLayout);
		Button button = new Button
		{
			Text = "TOATE GRUPELE",
			CornerRadius = 0,
			TextColor = Colors.Black,
			BackgroundColor = Colors.WhiteSmoke,
			Margin = new Thickness(4 * Global.UIMultiplierWidth, 4 * Global.UIMultiplierHeight),
			FontSize = 14 * Global.UIMultiplierWidth,
			WidthRequest = 150 * Global.UIMultiplierWidth,
			HeightRequest = 75 * Global.UIMultiplierHeight,
			Padding = new Thickness(1 * Global.UIMultiplierWidth, 1 * Global.UIMultiplierHeight),
			StyleId = "TOATE"
		};
		button.Clicked += (s, e) => buttonAfiseazaArticoleGrupa_Clicked(s, e);
		stackLayout.Children.Add(button);
		// The active filter is shown in the "Saga" colour with white text; every other button has
		// its border removed.
		if (button.StyleId == filtruDenumireGrupa) {
			button.BackgroundColor = Global.TryGetColor("Saga");
			button.TextColor = Colors.White;
		}
		else
			button.BorderWidth = 0;

		int a = 0;
		int b = 1;
		foreach( DataRow dataRow in this.DtArticoleGrupe.Rows)
		{
			//verificam daca grupa este blocata
			bool allowGrupa = true;
			// The trimmed code must exactly match a blocked code (case-sensitive) for the group to
			// be hidden. The loop keeps scanning after a match, so duplicate entries in the
			// blocked list change nothing.
			foreach(string grupaBlocata in User.BlockedGrupe)
			{
				if(dataRow["cod"].ToString().Trim() == grupaBlocata)
				{
					allowGrupa = false;
				}
			}
			if (allowGrupa)
			{
				Button buttonGrupa = new Button
				{
					Text = dataRow["denumire"].ToString().Trim(),
					BackgroundColor = Colors.WhiteSmoke,
					CornerRadius = 0,
					TextColor = Colors.Black,
					Margin = new Thickness(4 * Global.UIMultiplierWidth, 4 * Global.UIMultiplierHeight),
					FontSize = 14 * Global.UIMultiplierWidth,
					WidthRequest = 150 * Global.UIMultiplierWidth,
					HeightRequest = 75 * Global.UIMultiplierHeight,
					ClassId = dataRow["cod"].ToString().Trim(),
					StyleId = dataRow["denumire"].ToString().Trim(),
				};
				buttonGrupa.Clicked += (s, e) => buttonAfiseazaArticoleGrupa_Clicked(s, e);
				stackLayout.Children.Add(buttonGrupa);
				if (buttonGrupa.StyleId == filtruDenumireGrupa) {
					buttonGrupa.BackgroundColor = Global.TryGetColor("Saga");
					buttonGrupa.TextColor = Colors.White;
				}
				else
					buttonGrupa.BorderWidth = 0;

				// b counts the buttons in the current row. The first row starts at 1 because of
				// the all-groups button: groups 1 to 3 raise b to 4, and group 4 starts a new row
				// with b = 0. After that, each row holds five buttons. A new row is appended as
				// soon as one fills, even if no more groups follow.
				if (b < 4)
				{
					b++;
				}
				else
				{
					a++;
					stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
					this._customPopupGrupe.StacklayoutLiniiGrupe.Children.Add(stackLayout);
					b = 0;
				}
			}
		}
		// Awaits until the popup is closed.
		await this.ShowPopupAsync(this._customPopupGrupe);
	}
	#endregion

	#region ARTICOLE / GESTIUNI
	/// <summary>
	/// Same lazy, one-time embedding as the group popup, using the storage popup's layout and the
	/// same 4x5 span.
	/// </summary>
	private void CreateViewCustomPopupGestiuni()
	{
		if (this._customPopupGestiuni == null)
		{
			
			this._customPopupGestiuni = new CustomPopupGestiuni();
			this._customPopupGestiuni.CanBeDismissedByTappingOutsideOfPopup = false;
			this._customPopupGestiuni.ButtonGestiuniRenunta.Clicked += (s, e) => buttonGestiuniRenunta_Clicked(s, e);
			this.gridMain.Add(this._customPopupGestiuni.StackLayoutPopupGestiuni, 0, 0);
			this.gridMain.SetColumnSpan(this._customPopupGestiuni.StackLayoutPopupGestiuni, 4);
			this.gridMain.SetRowSpan(this._customPopupGestiuni.StackLayoutPopupGestiuni, 5);
		}
	}	
	/// <summary>
	/// Builds the storage (gestiune) popup with the same layout and highlighting rules as the group
	/// popup. It reads codes from cod_gestiune and names from denumire_gestiune. Every button goes
	/// to buttonAfiseazaArticoleGestiuni_Clicked.
	/// </summary>
	private async void buttonGestiuni_Clicked(object sender, EventArgs e)
	{
		this._customPopupGestiuni = new CustomPopupGestiuni();
		this._customPopupGestiuni.ButtonGestiuniRenunta.Clicked += (s, e) => buttonGestiuniRenunta_Clicked(s, e);
		this._customPopupGestiuni.StacklayoutLiniiGestiuni.Children.Clear();
		StackLayout stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
		Button buttonToateGestiunile = new Button
		{
			Text = "TOATE GESTIUNILE",
			BackgroundColor = Colors.WhiteSmoke,
			CornerRadius = 0,
			TextColor = Colors.Black,
			Margin = new Thickness(4 * Global.UIMultiplierWidth,4*Global.UIMultiplierHeight),
			FontSize = 14 * Global.UIMultiplierWidth,
			WidthRequest = 150 * Global.UIMultiplierWidth,
			HeightRequest = 75 * Global.UIMultiplierHeight,
			Padding = new Thickness(1 * Global.UIMultiplierWidth, 1 * Global.UIMultiplierHeight),
			StyleId = "TOATE"
		};
		buttonToateGestiunile.Clicked += (s, e) => buttonAfiseazaArticoleGestiuni_Clicked(s, e);
		stackLayout.Children.Add(buttonToateGestiunile);
		this._customPopupGestiuni.StacklayoutLiniiGestiuni.Children.Add(stackLayout);
		if (buttonToateGestiunile.StyleId == filtruDenumireGestiune)
		{
			buttonToateGestiunile.BackgroundColor = Global.TryGetColor("Saga");
			buttonToateGestiunile.TextColor = Colors.White;
		}
		else
			buttonToateGestiunile.BorderWidth = 0;

		int a = 0;
		int b = 1;

		foreach (DataRow dataRow in this.DtGestiuni.Rows)
		{
			//verificam daca gestiunea este blocat
			bool allowGestiune = true;
			// A storage is hidden when its trimmed code exactly equals an entry in
			// User.BlockedGestiuni.
			foreach(string gestiuneBlocata in User.BlockedGestiuni)
			{
				if(dataRow["cod_gestiune"].ToString().Trim() == gestiuneBlocata)
				{
					allowGestiune = false;
				}
			}
			if (allowGestiune)
			{
				Button buttonGestiuni = new Button
				{
					Text = dataRow["denumire_gestiune"].ToString().Trim(),
					BackgroundColor = Colors.WhiteSmoke,
					CornerRadius = 0,
					TextColor = Colors.Black,
					Margin = new Thickness(4 * Global.UIMultiplierWidth, 4 * Global.UIMultiplierHeight),
					FontSize = 14 * Global.UIMultiplierWidth,
					WidthRequest = 150 * Global.UIMultiplierWidth,
					HeightRequest = 75 * Global.UIMultiplierHeight,
					Padding = new Thickness(1 * Global.UIMultiplierWidth, 1 * Global.UIMultiplierHeight),
					ClassId = dataRow["cod_gestiune"].ToString().Trim(),
					StyleId = dataRow["denumire_gestiune"].ToString().Trim(),
				};
				buttonGestiuni.Clicked += (s, e) => buttonAfiseazaArticoleGestiuni_Clicked(s, e);
				stackLayout.Children.Add(buttonGestiuni);
				if (buttonGestiuni.StyleId == filtruDenumireGestiune)
				{
					buttonGestiuni.BackgroundColor = Global.TryGetColor("Saga");
					buttonGestiuni.TextColor = Colors.White;
				}
				else
					buttonGestiuni.BorderWidth = 0;

				// Same row count as the groups: four entries share the first row with the all
				// button, and each later row holds five.
				if (b < 4)
				{
					b++;
				}
				else
				{
					a++;
					stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
					this._customPopupGestiuni.StacklayoutLiniiGestiuni.Children.Add(stackLayout);
					b = 0;
				}
			}
		}
		await this.ShowPopupAsync(this._customPopupGestiuni);
	}
	#endregion

	#region CLIENTI / SERACHBOX
	/// <summary>
	/// The "no results" label is removed from the client list first, even when the search box is
	/// already empty.
	/// </summary>
	private async void buttonClientiSearchBox_Clear(object sender, EventArgs e)
	{
		try
		{
			if (this.labelMesajLipsaRezultatCautare != null)
			{
				this._viewClient.StacklayoutClientLista.Children.Remove(this.labelMesajLipsaRezultatCautare);
				this.labelMesajLipsaRezultatCautare = null;
			}
			// The full client cache is restored and the view goes back to page 0 only when the box
			// had text.
			if (!string.IsNullOrWhiteSpace(this._viewClient.EntryClientCautare.Text))
			{
				this._viewClient.EntryClientCautare.Text = string.Empty;

				Global.PaginaClientiSelectata = 0;
				dtClientiCautare.Clear();
				Global.CalculeazaNumarPaginiClienti(DatabaseCache.DtClienti);
				ActualizeazaPaginaClienti(0, DatabaseCache.DtClienti);

			}
			// Runs on every call, so the client page buttons are brought back in line with
			// NumarPaginiClienti even without a reset.
			foreach (Button button in this._viewClient.StacklayoutButoaneClienti	.Children)
			{
				if(Convert.ToInt32(button.Text) > Global.NumarPaginiClienti)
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
		}
		catch (Exception ex)
		{
			await this.ShowPopupAsyncEx("A aparut o eroare la stergerea cautarii clientilor!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
		}
	}
	#endregion

	/// <summary>
	/// Returns false for an empty order. For "Comandat" every line must have left the Normal/Anulat
	/// states; for "Servit" no line may still be Normal, Comandat or Preparat. Lines with no
	/// state are ignored.
	/// </summary>
	private bool VerificaStatusComanda(string status)
	{
		bool validStatusComanda = true;
		if (this.stacklayoutArticoleComanda.Children.Count > 0)
		{
			// The foreach casts each child to Grid, so any child of another type throws.
			foreach (Grid gridChild in this.stacklayoutArticoleComanda.Children)
			{
				var origin = gridChild.GetValue(AttachedProperties.StateProperty) as string;
				var articolDataRow = gridChild.GetValue(AttachedProperties.DataRowProperty) as DataRow;
				if (status == "Comandat" && origin != null) {
					if (origin == "Normal" || origin == "Anulat") {
						validStatusComanda = false;
					}
				}
				if (status == "Servit" && origin != null)
				{
					if (origin == "Comandat" || origin == "Normal" || origin == "Preparat")
					{
						validStatusComanda = false;
					}
				}
			}
		}
		else
			validStatusComanda = false;
		// For a non-empty order and any status other than "Comandat" or "Servit", the result stays
		// true.
		return validStatusComanda;
	}

	/// <summary>
	/// Drops the stored reference to the special-operations popup only when a connection is
	/// available; without one the field keeps its value.
	/// </summary>
	private void buttonOperatiiSpecialaAnuleaza_Clicked(object sender, EventArgs e)
	{
		if (!Global.IsConnectionAvailable())
		{
			return;
		}
		_customPopupOperatiiSpeciale = null;
	}	
	/// <summary>
	/// Cancelling needs the AnuleazaComanda right. An already collected order also needs
	/// AnuleazaComandaIncasata. An admin may always cancel.
	/// </summary>
	private async void buttonOSAnuleazaComanda_Clicked(object sender, EventArgs e)
	{
		this._customPopupOperatiiSpeciale.Close();
		this._customPopupOperatiiSpeciale = null;
		var allowAnuleazaComanda = false;
		if (User.AnuleazaComanda)
		{
			if (this.comandaIncasata && !User.AnuleazaComandaIncasata)
				allowAnuleazaComanda = false;
			else
				allowAnuleazaComanda = true;
		}
		if (User.IsAdmin) allowAnuleazaComanda = true;

		if (allowAnuleazaComanda)
		{
			// While an article or order transfer is in progress, the request is silently ignored
			// even for a permitted user.
			if (!mod_TransferaArticol && !mod_TransferaComanda)
			{
				string message = "Operatia este ireversibila!";
				// The dialog title warns that the order was collected instead of the default
				// irreversibility warning.
				if (this.comandaIncasata)
					message = "Comanda a fost incasata!";
				var dialogAnuleazaComanda = await this.ShowPopupAsyncEx("Sigur doriti sa anulati comanda?", EDialogButtons.DaNu, message);
				switch (dialogAnuleazaComanda)
				{
					case EDialogResult.NU:
						break;
					case EDialogResult.DA:
						this.ResetTimer_UpdateComanda();
						try
						{
							// If the database call fails, the error is shown and the method
							// returns before the local stock or the view is touched.
							await DataBaseTransactions.AnuleazaComanda(DatabaseCacheMasa.DtComenziMasa, this.IndexComandaSelectata);
						}
						catch (Exception ex)
						{
							await this.ShowPopupAsyncEx("A aparut o eroare la anularea comenzii!"+Environment.NewLine+Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
							return;
						}
						// Every order line except the edit bar gives its quantity back to the
						// cached article. For example, stoc "10.000" and stoc_tmp "2.000" with
						// cantitate 2 become "12.000" and "0.000".
						foreach (Grid grid in this.stacklayoutArticoleComanda.Children)
						{
							if (grid != this.gridBaraEditare)
							{
								var dataRows = grid.GetValue(AttachedProperties.DataRowProperty) as DataRow;
								// Single quotes in the code are doubled so the DataTable.Select
								// filter string stays valid.
								var dataRowArticol = DatabaseCache.DtArticole.Select("cod = '" + dataRows["cod_articol"].ToString().Trim().Replace("'", "''") + "'").FirstOrDefault();
								if (dataRowArticol != null)
								{
									dataRowArticol["stoc"] = (Convert.ToDecimal(dataRowArticol["stoc"], CultureInfo.InvariantCulture) + Convert.ToDecimal(dataRows["cantitate"], CultureInfo.InvariantCulture)).ToString("0.000").Trim();
									dataRowArticol["stoc_tmp"] = (Convert.ToDecimal(dataRowArticol["stoc_tmp"], CultureInfo.InvariantCulture) - Convert.ToDecimal(dataRows["cantitate"], CultureInfo.InvariantCulture)).ToString("0.000").Trim();
								}
							}
						}
						// Commits the edits so the cached article rows no longer show as modified.
						DatabaseCache.DtArticole.AcceptChanges();
						// A collected order had these buttons and the article grid disabled;
						// cancelling turns them back on.
						if (comandaIncasata)
						{							
							this.buttonComandaFerma.IsEnabled = true;
							this.buttonComandaFerma.Opacity = 1;
							this.buttonComandaFerma.TextColor = Colors.White;

							this.buttonComandaServita.IsEnabled = true;
							this.buttonComandaServita.Opacity = 1;
							this.buttonComandaServita.TextColor = Colors.White;

							this.buttonNotaDePlata.IsEnabled = true;
							this.buttonNotaDePlata.Opacity = 1;
							this.buttonNotaDePlata.TextColor = Colors.White;

							this.buttonIncasare.IsEnabled = true;
							this.buttonIncasare.Opacity = 1;
							this.buttonIncasare.TextColor = Colors.White;

							this.buttonClient.IsEnabled = true;
							this.buttonClient.Opacity = 1;
							this.buttonClient.TextColor = Colors.White;

							this.gridArticole.IsEnabled = true;
						}
						//if this is the last order, reset comanda
						if (DatabaseCacheMasa.DtComenziMasa.Rows.Count == 0)
						{
							// When the table has no rows left, the page returns to its no-order
							// state.
							this.buttonOperatiiSpeciale.IsEnabled = false;
							this.isComandaCreata = false;
							this.comandaTransmisa = false;
							this.comandaServita = false;
							this.comandaIncasata = false;
						}

						// Clears the displayed lines and cancels any pending receipt-printing
						// events before another order is loaded.
						this.stacklayoutArticoleComanda.Children.Clear();
						if(this.fbEvent_TiparireBon != null)
						{
							this.fbEvent_TiparireBon.CancelEvents();
						}

						// Shows the previous order if one exists, otherwise the next one,
						// otherwise index 0. For example, index 2 shows 1, and index 0 of three
						// rows shows 1.
						if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
						{
							// AICI FACE REFRESH LA COMANDA
							if (this.IndexComandaSelectata > 0)
							{	
								PickerComanda_UpdateComanda(this.IndexComandaSelectata-1,true, true);
							}
							else if (this.IndexComandaSelectata < DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1)
							{
								PickerComanda_UpdateComanda(this.IndexComandaSelectata +1, true, true);
							}
							else
							{
								PickerComanda_UpdateComanda(0,true, true);
							}
						}
						else
						{
							// With no orders left, the page is closed.
							await this.Navigation.PopAsync();
						}
						break;
					default:
						break;
				}
			}
		}
		else
		{
			// A user without the needed right only sees the mesajLipsaDrept alert.
			await this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept, "Alerta!");
		}
	}
	/// <summary>
	/// Lists one option per order of the table as "Comanda &lt;nr_comanda&gt; - &lt;total&gt;".
	/// Commas in the total become dots before it is parsed with the invariant culture, so "12,5" is
	/// shown as 12.50. The last argument is true only for the currently selected order.
	/// </summary>
	private async void buttonPickerComanda_Clicked(object sender, EventArgs e)
	{
		this._customPopupPickerComanda = new CustomPopupPickerComanda();
		this._customPopupPickerComanda.CanBeDismissedByTappingOutsideOfPopup = false;
		this._customPopupPickerComanda.ButtonPickerComandaAnuleaza.Clicked += (s, d) => buttonPickerComandaAnuleaza_Clicked(s, d);
		this._customPopupPickerComanda.StacklayoutPickerComanda.Children.Clear();
		for (var i = 0; i < DatabaseCacheMasa.DtComenziMasa.Rows.Count; i++)
		{
			if (i != this.IndexComandaSelectata)
			{
				this._customPopupPickerComanda.StacklayoutPickerComanda.Children.Add(GetGridOptiunePickerComanda("Comanda " + DatabaseCacheMasa.DtComenziMasa.Rows[i]["nr_comanda"].ToString() + " - " + Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[i]["total"].ToString().Replace(",",".") ,CultureInfo.InvariantCulture).ToString("0.00"), i, false));
			}
			else
				this._customPopupPickerComanda.StacklayoutPickerComanda.Children.Add(GetGridOptiunePickerComanda("Comanda " + DatabaseCacheMasa.DtComenziMasa.Rows[i]["nr_comanda"].ToString() + " - " + Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[i]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00"), i, true));
		}
		await this.ShowPopupAsync(this._customPopupPickerComanda);
	}

}
