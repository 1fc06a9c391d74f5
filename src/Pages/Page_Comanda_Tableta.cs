/*
 * Builds the tablet order screen for one table. The constructor fetches a grid for each of five
 * edit-bar kinds, sizes and colours the controls by the global UI multipliers, adds the article
 * grid's rows and columns and shows the first page of the user's articles. Each time the page
 * appears it takes the current order id and reloads the table's orders. SwitchUIGeneral and
 * SwitchUIMod move the screen between article entry and either the lower action bar or a given
 * panel, and both clear any selected order line. The row handlers on the shared table-orders cache
 * enable the order picker only while the table holds more than one order.
 */
using RentaRia.Classes;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
	//SetupUI
	#region CONSTRUCTOR

	public Page_Comanda_Tableta()
	{
		InitializeComponent();

		// Each edit-bar grid is fetched once here and kept in a field for the life of this page
		// instance.
		BaraEditare_Normal = GetGridBaraEditare(BaraEditare.Normal);
		BaraEditare_Comandat = GetGridBaraEditare(BaraEditare.Comandat);
		BaraEditare_Preparat = GetGridBaraEditare(BaraEditare.Preparat);
		BaraEditare_Servit = GetGridBaraEditare(BaraEditare.Servit);
		BaraEditare_Discount = GetGridBaraEditare(BaraEditare.Discount);

		// SetupUI adds the article grid's extra columns and rows, so it runs before
		// InitButoaneArticole and the first page fill below.
		SetupUI();

		// Started at once, so its elapsed time counts from page creation.
		swEventUpdateComanda_Cooldown = new System.Diagnostics.Stopwatch();
		swEventUpdateComanda_Cooldown.Start();

		InitButoaneArticole();
		// The page count comes from the user's article table, then one button is added per page,
		// and page index 0, the first, is shown.
		Global.CalculeazaNumarPagini(User.dtArticoleUser);
		AdaugaButoanePagini();
		ActualizeazaPaginaArticole(0, User.dtArticoleUser);
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();

		// The table's orders: those still open on it, and the ones Page_Mese listed. They are read
		// here, as on the phone, once Page_Mese has left and cleared the previous table's cache.
		_idComanda = Global.IdComanda;
		RefreshComenziMasaAsync();
	}

	private void SetupUI()
	{
		//Panou cu articolele mapate
		entrySearchBox.Completed += (s, e) => buttonSearch_Clicked(s, e);

		// DataTable.Clone copies only the columns, so this gives an empty table with the same
		// schema as the user's articles, ready to hold search results.
		dtArticoleCautare = Classes.User.dtArticoleUser.Clone();
		dtArticoleCautare.Clear();

		// The sub-search table takes its schema from the search table, so both share the article
		// columns.
		dtArticoleSubCautare = dtArticoleCautare.Clone();
		dtArticoleSubCautare.Clear();

		// Empty client table with the client cache's schema, for client search results.
		dtClientiCautare = Classes.DatabaseCache.DtClienti.Clone();
		dtClientiCautare.Clear();


		//Panou cu butoane
		DatabaseCacheMasa.DtComenziMasa.RowChanged += DtComenziMasa_RowChanged;

		DatabaseCacheMasa.DtComenziMasa.RowDeleted += DtComenziMasa_RowDeleted;


        //Upper Panel
        buttonOperatiiSpeciale.BackgroundColor = Color.FromArgb("8F8F8F");
		// White text matches the enabled state that SwitchUIGeneral(true) restores; the disabled
		// state switches it to black at 0.4 opacity.
		buttonOperatiiSpeciale.TextColor = Colors.White;

		buttonComandaFerma.BackgroundColor = Color.FromArgb("255C99");
		buttonComandaFerma.TextColor = Colors.White;

		buttonComandaServita.BackgroundColor = Color.FromArgb("678D58");
		buttonComandaServita.TextColor = Colors.White;

		buttonNotaDePlata.BackgroundColor = Color.FromArgb("8F8F8F");
		buttonNotaDePlata.TextColor = Colors.White;

		buttonIncasare.BackgroundColor = Color.FromArgb("AD5D4E");
		buttonIncasare.TextColor = Colors.White;

		buttonTiparireBon.BackgroundColor = Color.FromArgb("8F8F8F");
		buttonTiparireBon.TextColor = Colors.White;

		buttonClient.BackgroundColor = Color.FromArgb("8F8F8F");
		buttonClient.TextColor = Colors.White;

        buttonIstoricMasa.BackgroundColor = Color.FromArgb("8F8F8F");
        buttonIstoricMasa.TextColor = Colors.White;

        // Every size below is a base value times the global multipliers; widths and horizontal
        // spacing use the width multiplier, heights the height multiplier.
        gridMain.ColumnSpacing = (1 * Global.UIMultiplierWidth);
		gridMain.RowSpacing = (1 * Global.UIMultiplierHeight);

		// With a height multiplier of 1.5 the four rows are 120, 97.5, 37.5 and 90 units high.
		rowdefMain01.Height = (80 * Global.UIMultiplierHeight);
		rowdefMain02.Height = (65 * Global.UIMultiplierHeight);
		rowdefMain03.Height = (25 * Global.UIMultiplierHeight);
		rowdefMain04.Height = (60 * Global.UIMultiplierHeight);


		// Font size is 14 times SizeMultiplier times the width multiplier, e.g. 14 × 1.2 × 1.5 =
		// 25.2.
		labelArticoleDenumire.FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth;
		labelArticoleCantitate.FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth;
		labelArticoleTotal.FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth;

		labelArticoleDenumire.Margin = new((Global.UIMultiplierWidth * 10), 0, 0, 0);
		// The negative left and right margins let these labels reach 2 scaled units into the
		// neighbouring columns.
		labelArticoleCantitate.Margin = new((-2 * Global.UIMultiplierWidth), 0, (-2 * Global.UIMultiplierWidth), 0);
		labelArticoleTotal.Margin = new((-2 * Global.UIMultiplierWidth), 0, (-2 * Global.UIMultiplierWidth), 0);

		// The "0.000" format writes the default quantity as 1 with three decimals, using the
		// current culture's decimal separator.
		entryCantitateAdaugare.Text = 1m.ToString("0.000");

		// The *= form scales the size set in the markup instead of replacing it, unlike the fixed
		// 14-based sizes above.
		entryCantitateAdaugare.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

		buttonSearch.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
		buttonSearch.Margin = new(5 * Global.UIMultiplierWidth, 0 * Global.UIMultiplierHeight, 2 * Global.UIMultiplierHeight, 8 * Global.UIMultiplierHeight);

		entrySearchBox.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

		// This two-value Thickness applies the first value to left and right and the second to top
		// and bottom.
		imageSearch.Margin = new(20 * Global.SizeMultiplier * Global.UIMultiplierWidth, 20 * Global.SizeMultiplier * Global.UIMultiplierHeight);

		buttonSearchBox_Clear.FontSize = 20 * Global.UIMultiplierWidth;

		buttonGrupe.FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth;
		buttonGrupe.Margin = new(2 * Global.UIMultiplierWidth, 0 * Global.UIMultiplierWidth, 2 * Global.UIMultiplierHeight, 8 * Global.UIMultiplierHeight);
		buttonGrupe.Padding = new(0, 17 * Global.UIMultiplierHeight, 0, 0);

		labelGrupeHeader.FontSize = 13 * Global.SizeMultiplier * Global.UIMultiplierWidth;
		labelGrupeHeader.Margin = new(13 * Global.UIMultiplierWidth, 10 * Global.UIMultiplierHeight, 0, 0);

		buttonGestiuni.FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth;
		buttonGestiuni.Margin = new(2 * Global.UIMultiplierWidth, 0 * Global.UIMultiplierWidth, 3 * Global.UIMultiplierHeight, 8 * Global.UIMultiplierHeight);
		buttonGestiuni.Padding = new(0, 17 * Global.UIMultiplierHeight, 0, 0);

		labelGestiuniHeader.FontSize = 13 * Global.SizeMultiplier * Global.UIMultiplierWidth;
		labelGestiuniHeader.Margin = new(13 * Global.UIMultiplierWidth, 10 * Global.UIMultiplierHeight, 0, 0);


		buttonPickerComanda.FontSize *= Global.UIMultiplierWidth;
		buttonPickerComanda.Margin = new(5 * Global.UIMultiplierWidth, 0 * Global.UIMultiplierWidth, 5 * Global.UIMultiplierWidth, 8 * Global.UIMultiplierHeight);

		buttonOperatiiSpeciale.Margin = new(5 * Global.UIMultiplierWidth, 5, 5 * Global.UIMultiplierWidth, 5);


		buttonTransferAcceptare.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
		buttonTransferRenunta.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

		labelTransferAcceptare.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
		labelTransferRenunta.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

		buttonTransferAcceptare.Margin = new(Global.UIMultiplierWidth * 4, 1 * Global.UIMultiplierHeight);
		buttonTransferRenunta.Margin = new(Global.UIMultiplierWidth * 4, 1 * Global.UIMultiplierHeight);

		// The message is built once with the user name current at construction.
		mesajLipsaDrept = "Utilizatorul '" + Classes.User.Nume + "' nu are dreptul de a efectua aceasta actiune!";


        imagePickerComanda_Status.Margin = new(12 * Global.UIMultiplierWidth, 12 * Global.UIMultiplierHeight, 16 * Global.UIMultiplierWidth, 12 * Global.UIMultiplierHeight);


		//gridArticole
		if (Classes.Global.NumarArticolePerRand > 1)
		{
			// Adds one column fewer than NumarArticolePerRand, e.g. 4 per row adds 3 star columns,
			// each taking an equal share of the width.
			for (int i = 0; i < Classes.Global.NumarArticolePerRand - 1; i++)
			{
				gridArticole.ColumnDefinitions.Add(
					new ColumnDefinition()
					{
                        Width = new(1, GridUnitType.Star)
                    }
				);
			}
		}

		// Rows per page are the page size divided by the per-row count, e.g. 20 articles at 4 per
		// row give 5 rows.
		var randuri = Classes.Global.NumarArticolePagina / Classes.Global.NumarArticolePerRand;


		for (int i = 0; i < randuri; i++)
		{
			// Row height is absolute, 90 units scaled by both multipliers, so it stays fixed
			// whatever the screen height.
			gridArticole.RowDefinitions.Add(new()
			{
				Height = new((90 * Global.SizeMultiplier) * Global.UIMultiplierHeight, GridUnitType.Absolute)
			});
		}
    }
	#endregion


	//Da toate butoanele disabled sau enabled custom
	private async Task SwitchUIGeneral(bool optiune)
	{
		// True shows the article grid, search, filters and page buttons, enables the action
		// buttons and hides the lower bar; false hides those, dims the actions to 0.4 with black
		// text, removes the edit bar and shows the lower bar.
		if (optiune)
		{
			gridArticole.IsEnabled = true;
			gridArticole.IsVisible = true;

			entryCantitateAdaugare.IsVisible = true;

			frameCantitateAdaugare.IsVisible = true;


			entrySearchBox.IsEnabled = true;
			entrySearchBox.IsVisible = true;


			frameSearchBox.IsVisible = true;
			buttonSearchBox_Clear.IsVisible = true;

			buttonSearch.IsVisible = true;
			imageSearch.IsVisible = true;

			gridFiltruGrupe.IsVisible = true;
			gridFiltruGestiuni.IsVisible = true;

			scrollviewButoanePagini.IsEnabled = true;
			scrollviewButoanePagini.IsVisible = true;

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


			buttonClient.IsEnabled = true;
			buttonClient.Opacity = 1;
			buttonClient.TextColor = Colors.White;


			buttonTiparireBon.IsEnabled = true;
			buttonTiparireBon.Opacity = 1;
			buttonTiparireBon.TextColor = Colors.White;


			buttonIstoricMasa.IsEnabled = true;
			buttonIstoricMasa.Opacity = 1;
			buttonIstoricMasa.TextColor = Colors.White;

			// A table with zero or one order has nothing to switch between, so the picker is
			// enabled only above one order.
			if (Classes.DatabaseCacheMasa.DtComenziMasa.Rows.Count > 1)
			{
				buttonPickerComanda.IsEnabled = true;
				buttonPickerComanda.Opacity = 1;
				imagePickerComanda_Status.Source = "comenzi.png";
			}
			else
			{
				buttonPickerComanda.IsEnabled = false;
				buttonPickerComanda.Opacity = 0.6;
				imagePickerComanda_Status.Opacity = 0;
			}

			//stergem socoteala
			if (selectedArticoleComanda is not null)
			{
				selectedArticoleComanda.BackgroundColor = Colors.LightGray;

				// The selected line's parent grid holds the view to hide at child index 6; it is
				// hidden and made transparent, and both selection fields are cleared so no line
				// stays highlighted.
				var VBoxContent = ((Grid)selectedArticoleComanda.Parent).Children[6] as View;
				VBoxContent.IsVisible = false;
				VBoxContent.Opacity = 0;

				lastArticolAdaugat = null;
				selectedArticoleComanda = null;
			}

			gridLowerScreenBar.IsVisible = false;

			// The table value is refreshed after the selection is cleared.
			ActualizeazaValoareMasa();

		}
		else
		{
			gridArticole.IsEnabled = false;
			gridArticole.IsVisible = false;


			entryCantitateAdaugare.IsVisible = false;

			frameCantitateAdaugare.IsVisible = false;

			entrySearchBox.IsEnabled = false;
			entrySearchBox.IsVisible = false;

			frameSearchBox.IsVisible = false;
			buttonSearchBox_Clear.IsVisible = false;

			buttonSearch.IsVisible = false;
			imageSearch.IsVisible = false;

			gridFiltruGrupe.IsVisible = false;
			gridFiltruGestiuni.IsVisible = false;

			scrollviewButoanePagini.IsEnabled = false;
			scrollviewButoanePagini.IsVisible = false;

			buttonComandaFerma.IsEnabled = false;
			buttonComandaFerma.Opacity = 0.4;
			buttonComandaFerma.TextColor = Colors.Black;

			buttonComandaServita.IsEnabled = false;
			buttonComandaServita.Opacity = 0.4;
			buttonComandaServita.TextColor = Colors.Black;

			buttonNotaDePlata.IsEnabled = false;
			buttonNotaDePlata.Opacity = 0.4;
			buttonNotaDePlata.TextColor = Colors.Black;

			buttonIncasare.IsEnabled = false;
			buttonIncasare.Opacity = 0.4;
			buttonIncasare.TextColor = Colors.Black;

			buttonClient.IsEnabled = false;
			buttonClient.Opacity = 0.4;
			buttonClient.TextColor = Colors.Black;

			buttonTiparireBon.IsEnabled = false;
			buttonTiparireBon.Opacity = 0.4;
			buttonTiparireBon.TextColor = Colors.Black;

			buttonIstoricMasa.IsEnabled = false;
			buttonIstoricMasa.Opacity = 0.4;
			buttonIstoricMasa.TextColor = Colors.Black;
			
			buttonPickerComanda.IsEnabled = false;
			buttonPickerComanda.Opacity = 0.6;

			imagePickerComanda_Status.Opacity = 0.6;

			if (gridBaraEditare is not null)
			{
				// Children.Remove leaves the list as it is when the edit bar is not in it, so this
				// is harmless if the bar was never shown.
				stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
			}

			//stergem soacoteala
			if (selectedArticoleComanda is not null)
			{
				selectedArticoleComanda.BackgroundColor = Colors.LightGray;

				var VBoxContent = ((Grid)selectedArticoleComanda.Parent).Children[6] as View;
				VBoxContent.IsVisible = false;
				VBoxContent.Opacity = 0;

				lastArticolAdaugat = null;
				selectedArticoleComanda = null;
			}

			gridLowerScreenBar.IsVisible = true;

			// The grid is hidden at this point; only its enabled state follows comandaIncasata, so
			// it stays disabled while that flag is set.
			if (comandaIncasata)
			{
				gridArticole.IsEnabled = false;
			}
			else
			{
				gridArticole.IsEnabled = true;
			}

		}
	}

	//Disable selectori comanda
	private void DtComenziMasa_RowChanged(object sender, System.Data.DataRowChangeEventArgs e)
	{
		// DataTable.RowChanged fires when a row is added or changed, so a newly added second order
		// enables the picker.
		if (Classes.DatabaseCacheMasa.DtComenziMasa.Rows.Count <= 1)
		{
			// With 0 or 1 orders the picker is disabled and its status image hidden.
			buttonPickerComanda.IsEnabled = false;
			buttonPickerComanda.Opacity = 0.5;
			imagePickerComanda_Status.IsVisible = false;
		}
		else
		{
			buttonPickerComanda.IsEnabled = true;
			buttonPickerComanda.Opacity = 1;
			imagePickerComanda_Status.IsVisible = true;
		}
	}

	//Disable selectori comanda
	private void DtComenziMasa_RowDeleted(object sender, System.Data.DataRowChangeEventArgs e)
	{
		// The same rule applies after a deletion, so dropping to one order disables the picker
		// again.
		if (Classes.DatabaseCacheMasa.DtComenziMasa.Rows.Count <= 1)
		{
			buttonPickerComanda.IsEnabled = false;
			buttonPickerComanda.Opacity = 0.5;
			imagePickerComanda_Status.IsVisible = false;
		}
		else
		{
			buttonPickerComanda.IsEnabled = true;
			buttonPickerComanda.Opacity = 1;
			imagePickerComanda_Status.IsVisible = true;
		}
	}

	//SwitchUIMod(boolean: true if we want UI mod, stacklayout: what part of the mod should be visible/enabled)
	private void SwitchUIMod(bool optiune, View stacklayoutMod)
	{
		// True hides the article entry controls, clears any selected line and shows the given
		// panel; false restores the entry controls and hides that panel. The action buttons in the
		// upper panel are not touched in either case.
		if (optiune)
		{
			gridArticole.IsEnabled = false;
			gridArticole.IsVisible = false;

			entryCantitateAdaugare.IsVisible = false;

			frameCantitateAdaugare.IsVisible = false;

			frameSearchBox.IsVisible = false;
			entrySearchBox.IsEnabled = false;
			entrySearchBox.IsVisible = false;

			buttonSearchBox_Clear.IsVisible = false;

			buttonSearch.IsVisible = false;
			imageSearch.IsVisible = false;

			gridFiltruGrupe.IsVisible = false;
			gridFiltruGestiuni.IsVisible = false;

			stacklayoutButoanePagini.IsEnabled = false;
			stacklayoutButoanePagini.IsVisible = false;

			// The edit bar is removed so it does not stay under a line that is no longer selected.
			if (gridBaraEditare is not null)
			{
				stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
			}

			if (selectedArticoleComanda is not null)
			{
				selectedArticoleComanda.BackgroundColor = Colors.LightGray;
			}

			if (selectedArticoleComanda is not null)
			{
				var VBoxContent = ((Grid)selectedArticoleComanda.Parent).Children[6] as View;
				VBoxContent.Opacity = 0;
				VBoxContent.IsVisible = false;

				lastArticolAdaugat = null;
				selectedArticoleComanda = null;
			}
			// The picker stays disabled while the panel is open, whatever the order count.
			buttonPickerComanda.IsEnabled = false;
			buttonPickerComanda.Opacity = 0.6;

			stacklayoutMod.IsVisible = true;
			stacklayoutMod.IsEnabled = true;
		}
		else
		{
			gridArticole.IsVisible = true;

			// When the entry controls come back, the grid is enabled only if comandaIncasata is
			// not set.
			if (comandaIncasata)
			{
				gridArticole.IsEnabled = false;
			}
			else
			{
				gridArticole.IsEnabled = true;
			}

			entryCantitateAdaugare.IsVisible = true;

			entrySearchBox.IsEnabled = true;

			frameCantitateAdaugare.IsVisible = true;
			frameSearchBox.IsVisible = true;
			entrySearchBox.IsVisible = true;

			buttonSearchBox_Clear.IsVisible = true;

			buttonSearch.IsVisible = true;
			imageSearch.IsVisible = true;

			gridFiltruGrupe.IsVisible = true;
			gridFiltruGestiuni.IsVisible = true;

			stacklayoutButoanePagini.IsEnabled = true;
			stacklayoutButoanePagini.IsVisible = true;

			// Same picker rule as in SwitchUIGeneral; this branch also restores the status image's
			// opacity to 1.
			if (Classes.DatabaseCacheMasa.DtComenziMasa.Rows.Count > 1)
			{
                buttonPickerComanda.IsEnabled = true;
                buttonPickerComanda.Opacity = 1;
                imagePickerComanda_Status.Source = "comenzi.png";
				imagePickerComanda_Status.Opacity = 1;
			}
			else
			{
				buttonPickerComanda.IsEnabled = false;
				buttonPickerComanda.Opacity = 0.6;
                imagePickerComanda_Status.Opacity = 0;
            }

			// The caller must pass the same panel it opened with true, since only that view is
			// hidden here.
			stacklayoutMod.IsVisible = false;
			stacklayoutMod.IsEnabled = false;
			stacklayoutMod = null;

		}
	}
}
