/*
 * Builds the overlay panels of a tablet order page and fills some of them from data. There is a
 * grid of other tables to move the current order to, a history list of orders, a row of order
 * buttons for moving items between orders, and lazily created client, history and payment panels.
 * Each Create method builds its panel once, wires the panel's controls to handlers in the page,
 * and places it in gridMain at column 1, row 1. The loaders clear and refill these panels without
 * null checks, so the matching Create method has to run first. Selection state is kept in page
 * fields.
 */
using System.Data;
using RentaRia.Pages.Comanda;
using RentaRia.Classes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics.Converters;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using System.CodeDom.Compiler;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
	/// <summary>
	/// Panel for a table's order history; stays null until CreateViewIstoricView runs, and
	/// AfiseazaIstoricAsync dereferences it directly.
	/// </summary>
	StackLayoutIstoricMasa _viewIstoricMasa;
	/// <summary>
	/// Panel for moving an order to another table; created by CreateViewTransferaComanda and used
	/// without a null check by TransferComanda_IncarcaMeseAsync.
	/// </summary>
	StackLayoutTransferaComanda _viewTransferaComanda;

	/// <summary>
	/// Loads the tables of the given serving space on a worker thread, then builds one button per
	/// table except the current one. The buttons are placed five per row, and the first table the
	/// user has row access to is preselected.
	/// </summary>
	private async Task TransferComanda_IncarcaMeseAsync(int idSpatiuServire)
    {
		// The article cover is shown while tables load and is swapped back at the end of the
		// method.
		gridCoverArticole.IsVisible = true;
		boxviewCoverArticole.IsVisible = false;

		// Removes the buttons from the previous load before refilling.
		_viewTransferaComanda.GridTransferComandaComenzi.Children.Clear();
		DataTable dtMeseTransfer = new DataTable();
		// The query runs through Task.Run so the UI thread is not blocked; the controls below are
		// built after the await.
		dtMeseTransfer = await Task.Run(() => Global.IncarcaDateMese(idSpatiuServire));
		int rand = 0, coloana = 0;

		// Reset so that the first accessible table of this load becomes the selection.
		transferComanda_selectedButoaneMasa = null;
		foreach (DataRow dr in dtMeseTransfer.Rows)
		{
			// The current table is skipped, since an order cannot be moved onto its own table.
			if (dr["cod"].ToString().Equals(Global.CodMasaCurenta))
				continue;

			var btn = new Button
			{
				HeightRequest = 70 * Global.SizeMultiplier * Global.UIMultiplierHeight,
				Margin = new Thickness(5 * Global.SizeMultiplier * Global.UIMultiplierWidth, 5 * Global.SizeMultiplier * Global.UIMultiplierHeight),
				ClassId = dr["cod"].ToString(),
				CornerRadius = 0
			};

			btn.Clicked += (s, e) => buttonModTransfer_SchimbaMasaSelectata_Clicked(s, e);

			// Background comes from the row's colour string; a null column or a string the
			// converter rejects falls back to PaleGreen.
			if (dr["buttoncolor_masalibera"] != System.DBNull.Value)
			{
				try
				{
					ColorTypeConverter converter = new ColorTypeConverter();
					btn.Background = (Color)converter.ConvertFromInvariantString(dr["buttoncolor_masalibera"].ToString().Trim());
				}
				catch
				{
					btn.Background = Colors.PaleGreen;
				}
			}
			else
			{
				btn.Background = Colors.PaleGreen;
			}
			// The whole row is attached to the button so click handling can read the table's data
			// from it.
			btn.SetValue(AttachedProperties.DataRowProperty, dr);

			string idComenziMasa = string.Empty;
			string numComenziMasa = string.Empty;
			string codOspatar = string.Empty;
			string userOspatar = string.Empty;
			string numeOspatar = string.Empty; //nume ospatar
			int idComandaSelectata = 0;
			int numarComandaSelectata = 0;
			int codOspatarSelectat = 0;
			string userOspatarSelectat = string.Empty;
			string numeOspatarSelectat = string.Empty;

			//preluam datele
			//Id-ul comenzii selectat
			string tempString = dr["id_comanda"].ToString();
			// Columns here are comma-separated lists. A string of 99 or more characters has its
			// last entry dropped, e.g. a long "4,8,…,21" loses ",21". Only the first entry is
			// parsed below, so each column must hold at least one numeric entry or Split(...)[0] /
			// int.Parse throws and the load stops.
			if (tempString.Length >= 99)
			{
				tempString = string.Join(",", tempString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), 0, tempString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length - 1);
			};
			idComenziMasa = tempString;
			idComandaSelectata = int.Parse(idComenziMasa.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0]);

			//Numarul comenzii selectat
			tempString = dr["nr_comanda"].ToString();
			if (tempString.Length >= 99)
			{
				tempString = string.Join(",", tempString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), 0, tempString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length - 1);
			};
			numComenziMasa = tempString;
			numarComandaSelectata = int.Parse(numComenziMasa.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0]);

			//Id-ul ospatarului selectat
			codOspatar = dr["cod_ospatar"].ToString(); //preia cod ospatar
			// Only the first waiter code, username and name are kept; with "3,5" the code becomes
			// 3.
			codOspatarSelectat = int.Parse(codOspatar.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0]);

			//codul unic de ospatar
			userOspatar = dr["username_ospatar"].ToString();
			userOspatarSelectat = userOspatar.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0];

			numeOspatar = dr["nume_ospatar"].ToString();
			numeOspatarSelectat = numeOspatar.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0];

			bool esteLibera = true;
			// has_acces must convert to a boolean; a DBNull value makes Convert.ToBoolean throw.
			bool areAcces = Convert.ToBoolean(dr["has_acces"]);

			// A first order id of -1 marks a free table; any other id, e.g. "12,15" giving 12,
			// marks it occupied.
			if (idComandaSelectata != -1)
			{
				esteLibera = false;
			}

			// Access comes from the row flag, or from the user being admin or having access to all
			// tables.
			if (areAcces || User.IsAdmin || User.AccesTotalMese)
			{
				//daca masa este libera afisez culoarea ei din DB
				if (esteLibera)
				{
					try
					{
						ColorTypeConverter converter = new ColorTypeConverter();
						// Free tables keep their configured colour as the initial colour, with the
						// same PaleGreen fallback, and LimeGreen when selected.
						btn.SetValue(AttachedProperties.InitialColorProperty, (Color)converter.ConvertFromInvariantString(dr["buttoncolor_masalibera"].ToString().Trim()));
					}
					catch
					{
						btn.SetValue(AttachedProperties.InitialColorProperty, Colors.PaleGreen);
					}
					btn.SetValue(AttachedProperties.SelectedColorProperty, Colors.LimeGreen);
					btn.Background = (Color)btn.GetValue(AttachedProperties.InitialColorProperty);
				}
				else //daca nu este libera setam culoarea default pentru masa cu comanda
				{
					// Occupied tables use a fixed pair of hex colours, the lighter one as the
					// initial colour and the stronger one for selection.
					btn.SetValue(AttachedProperties.InitialColorProperty, Color.FromArgb("FDEB8B"));
					btn.SetValue(AttachedProperties.SelectedColorProperty, Color.FromArgb("FFE247"));
					btn.Background = (Color)btn.GetValue(AttachedProperties.InitialColorProperty);
				}

			}
			else
			{

				//access denied
				btn.BackgroundColor = Colors.Gray;
				// Buttons without access are grey and tagged "NoAccess"; they get no initial or
				// selected colour property.
				btn.StyleId = "NoAccess";
			}

			//selecteaza primul buton din grid
			if (transferComanda_selectedButoaneMasa == null & areAcces)
			{
				transferComanda_selectedButoaneMasa = btn;
				// The smaller margin makes the selected button visibly larger than the 5-unit
				// margin of the others.
				transferComanda_selectedButoaneMasa.Margin = new Thickness(1 * Global.UIMultiplierWidth, 1 * Global.UIMultiplierHeight);
				transferComanda_selectedButoaneMasa.BackgroundColor = (Color)transferComanda_selectedButoaneMasa.GetValue(AttachedProperties.SelectedColorProperty);
			}

			// InputTransparent lets taps on the labels reach the button underneath.
			StackLayout btnContent = new StackLayout
			{
				Margin = new Thickness(16 * Global.SizeMultiplier * Global.UIMultiplierWidth, 12 * Global.SizeMultiplier * Global.UIMultiplierHeight),
				InputTransparent = true
			};
			var lblMasa = new Label
			{
				Text = dr["denumire"].ToString(),
				FontSize = 25 * Global.SizeMultiplier * Global.UIMultiplierWidth,
				FontAttributes = FontAttributes.Bold
			};

			btnContent.Children.Add(lblMasa);
			var lblComanda = new Label
			{
				Text = "Libera",
				FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth
			};
			btnContent.Children.Add(lblComanda);

			if (esteLibera)
			{
				lblComanda.Text = "Libera";
			}
			else
			{
				// Occupied tables show the first waiter's username instead of "Libera".
				lblComanda.Text = userOspatarSelectat;
			}

			var grid = new Grid
			{
			};

			// Button and labels share cell 0,0, so the labels draw over the button.
			grid.Add(btn, 0, 0);
			grid.Add(btnContent, 0, 0);
			_viewTransferaComanda.GridTransferComandaComenzi.Add(grid, coloana, rand);

			// Columns 0–4 are used; after the fifth table the column wraps and a star row is
			// added. With 7 tables they fill (0..4,0), then (0,1) and (1,1).
			coloana++;
			if (coloana > 4)
			{
				coloana = 0;
				rand++;

				_viewTransferaComanda.GridTransferComandaComenzi.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			}
		}

		gridCoverArticole.IsVisible = false;
		boxviewCoverArticole.IsVisible = true;
		//Activeaza butonul Seteaza Accept doar daca exista butoane in grid
		if (_viewTransferaComanda.GridTransferComandaComenzi.Children.Count > 0 && transferComanda_selectedButoaneMasa != null)
			buttonTransferAcceptare.IsEnabled = true;
		else
			buttonTransferAcceptare.IsEnabled = false;
	}

	/// <summary>
	/// Loads the history on a worker thread and lists it newest first by data_comanda, tagging each
	/// entry with its position. It then highlights the first entry and enables opening it; an empty
	/// result shows a message instead.
	/// </summary>
	private async Task AfiseazaIstoricAsync()
	{
		_viewIstoricMasa.StacklayoutIstoricMasaLista.Children.Clear();

		DataTable dtIstoric = await Task.Run(IncarcaIstoric);


		if (dtIstoric.Rows.Count > 0)
		{
			// Sorting uses the DefaultView, so entries are read through the view rather than the
			// table's raw row order.
			dtIstoric.DefaultView.Sort = "data_comanda DESC";
			for (int i = 0; i < dtIstoric.DefaultView.Count; i++)
			{
				var gridIstoricComanda = GetGridModIstoricComanda(dtIstoric.DefaultView[i].Row);
				gridIstoricComanda.SetValue(AttachedProperties.ListPositionProperty, i);
				_viewIstoricMasa.StacklayoutIstoricMasaLista.Add(gridIstoricComanda);
			}

			// Relies on the layout of the grid from GetGridModIstoricComanda: child 0 is the
			// border view and child 1 is the button.
			Grid selectedGrid = (Grid)_viewIstoricMasa.StacklayoutIstoricMasaLista.Children[0];
			Button btn = (Button)selectedGrid.Children[1];
			selectedIstoricMasaComanda = btn;
			btn.Background = (Color)selectedIstoricMasaComanda.GetValue(AttachedProperties.SelectedColorProperty);
			View border = (View)((Grid)selectedIstoricMasaComanda.Parent).Children[0];
			border.IsVisible = true;
			// All labels in the selected entry turn white to stay readable on the selected colour.
			for (int i = 0; i < ((Grid)selectedIstoricMasaComanda.Parent).Children.Count; i++)
			{
				var control = ((Grid)selectedIstoricMasaComanda.Parent).Children[i];
				if (control is Label)
				{
					((Label)control).TextColor = Colors.White;
				}
			}
			this._viewIstoricMasa.ButtonIstoricMasaDeschideComanda.IsEnabled = true;
		}
		else
		{
			// With no rows only the message is added; the open button's enabled state is left
			// unchanged here.
			Label label = new Label
			{
				Text = "Nu a fost gasita nicio comanda in intervalul selectat!",
				FontSize = 17,
				TextColor = Colors.Black,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 100, 0, 0)
			};
			_viewIstoricMasa.StacklayoutIstoricMasaLista.Add(label);
		}
	}

	/// <summary>
	/// Adds a button for every order of the table except the one at IndexComandaSelectata, then a
	/// "Comanda noua" button. Labels use the row position plus one, so numbering has a gap where
	/// the current order is skipped.
	/// </summary>
	private void TransferaProduse_AdaugaButoaneComenzi(bool selectFirst)
	{
		for (int i = 0; i < DatabaseCacheMasa.DtComenziMasa.Rows.Count; i++)
		{
			if (i != IndexComandaSelectata)
			{
				Button btn = new Button
				{
					Text = ("Comanda " + (i + 1).ToString()),
					ClassId = DatabaseCacheMasa.DtComenziMasa.Rows[i]["id"].ToString().Trim(),
					BackgroundColor = Colors.LightGray,
					CornerRadius = 0,
					TextColor = Colors.Black,
					HeightRequest = 60 * Global.UIMultiplierHeight,
					Margin = new Thickness(Global.UIMultiplierWidth * 3, Global.UIMultiplierHeight * 3),
					Padding = new Thickness(Global.UIMultiplierWidth * 1, Global.UIMultiplierHeight * 1),
					WidthRequest = 120 * Global.UIMultiplierWidth,
					FontSize = 13 * Global.SizeMultiplier * Global.UIMultiplierWidth
				};
				btn.Clicked += (s, e) => buttonModTransfer_SchimbaComanda_Clicked(s, e);

				//select the first, or otherwise the last
				if (selectFirst && transferaArticol_ComandaSelectata == -1)
				{
					transferaArticol_ComandaSelectata = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[i]["id"]);
					transferaArticol_selectedButoaneComanda = btn;
					transferaArticol_selectedButoaneComanda.BackgroundColor = Global.TryGetColor("Saga");
					transferaArticol_selectedButoaneComanda.TextColor = Colors.White;

				}
				else if (transferaArticol_ComandaSelectata == -1 && i == DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1)
				{
					transferaArticol_ComandaSelectata = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[i]["id"]);
					transferaArticol_selectedButoaneComanda = btn;
					transferaArticol_selectedButoaneComanda.BackgroundColor = Global.TryGetColor("Saga");
					transferaArticol_selectedButoaneComanda.TextColor = Colors.White;

				}

				_viewTransferaProduse.StacklayoutTransferProduseComenzi.Children.Add(btn);
			}

		}

		// The new-order button has no ClassId; its StyleId "ComandaNoua" is what tells it apart
		// from the order buttons.
		Button buttonComandaNoua = new Button
		{
			Text = "Comanda noua",
			StyleId = "ComandaNoua",
			BackgroundColor = Colors.LightGray,
			Margin = new Thickness(Global.UIMultiplierWidth * 5, Global.UIMultiplierHeight * 5),
			Padding = new Thickness(Global.UIMultiplierWidth * 1, Global.UIMultiplierHeight * 1),
			FontAttributes = FontAttributes.Bold,
			CornerRadius = 0,
			WidthRequest = 140 * Global.UIMultiplierWidth,
			HeightRequest = 60 * Global.UIMultiplierHeight,
			TextColor = Colors.Black,
			FontSize = 13 * Global.SizeMultiplier * Global.UIMultiplierWidth,
		};

		buttonComandaNoua.Clicked += (s, e) => buttonModTransfer_SchimbaComanda_Clicked(s, e);

		//daca are doar una sa fie selectata cea noua
		if (DatabaseCacheMasa.DtComenziMasa.Rows.Count <= 1)
		{
			transferaArticol_selectedButoaneComanda = buttonComandaNoua;
			transferaArticol_selectedButoaneComanda.BackgroundColor = Global.TryGetColor("Saga");
			transferaArticol_selectedButoaneComanda.TextColor = Colors.White;
		}

		_viewTransferaProduse.StacklayoutTransferProduseComenzi.Children.Add(buttonComandaNoua);

	}

	/// <summary>
	/// Creates the item-transfer panel once and places it over columns 1–3 and rows 1–3 of
	/// gridMain; later calls do nothing.
	/// </summary>
	private void CreateViewTransferaProduse()
	{
		if (_viewTransferaProduse == null)
		{

			_viewTransferaProduse = new StackLayoutTransferaProduse();
			_viewTransferaProduse.ButtonTransferaStanga.Clicked += (s, ex) => buttonTransferaStanga_Clicked(s, ex);
			_viewTransferaProduse.ButtonTransferaDreapta.Clicked += (s, ex) => buttonTransferaDreapta_Clicked(s, ex);

			gridMain.Add(_viewTransferaProduse.StacklayoutTransferaProduse, 1, 1);
			gridMain.SetColumnSpan(_viewTransferaProduse.StacklayoutTransferaProduse, 3);
			gridMain.SetRowSpan(_viewTransferaProduse.StacklayoutTransferaProduse, 3);
		}
	}

	/// <summary>
	/// Same one-time creation for the order-transfer panel, with no events wired here.
	/// </summary>
	private void CreateViewTransferaComanda()
	{
		if (_viewTransferaComanda == null)
		{
			_viewTransferaComanda = new StackLayoutTransferaComanda();

			gridMain.Add(_viewTransferaComanda.StacklayoutTransferaComanda, 1, 1);
			gridMain.SetColumnSpan(_viewTransferaComanda.StacklayoutTransferaComanda, 3);
			gridMain.SetRowSpan(_viewTransferaComanda.StacklayoutTransferaComanda, 3);
		}
	}

	/// <summary>
	/// Creates the client panel once. Both the Completed event of the search entry and the search
	/// button run the same search handler. It spans four rows.
	/// </summary>
	private void CreateViewClient()
	{
		if (_viewClient == null)
		{
			_viewClient = new StackLayoutClient();
			_viewClient.ButtonSearchBox_Clear.Clicked += (s, ex) => buttonClientiSearchBox_Clear(s, ex);
			_viewClient.EntryClientCautare.Completed += (s, ex) => ButtonClient_Cautare_Clicked(s, ex);
			_viewClient.ButtonClientCautare.Clicked += (s, ex) => ButtonClient_Cautare_Clicked(s, ex);
			_viewClient.ButtonClientAccepta.Clicked += (s, ex) => buttonClientAccepta_Clicked(s, ex);
			_viewClient.ButtonClientRenunta.Clicked += (s, ex) => buttonClientRenunta_Clicked(s, ex);

			gridMain.Add(_viewClient.StacklayoutClient, 1, 1);
			gridMain.SetColumnSpan(_viewClient.StacklayoutClient, 3);
			gridMain.SetRowSpan(_viewClient.StacklayoutClient, 4);
		}
	}

	/// <summary>
	/// Creates the history panel once. Both date pickers share one handler, so changing either date
	/// triggers the same refresh path.
	/// </summary>
	private void CreateViewIstoricView()
	{
		if (_viewIstoricMasa == null)
		{
			_viewIstoricMasa = new StackLayoutIstoricMasa();
			_viewIstoricMasa.ButtonIstoricMasaDeschideComanda.Clicked += (s, ex) => buttonIstoricMasaDeschideComanda_Clicked(s, ex);
			_viewIstoricMasa.ButtonIstoricMasaRenunta.Clicked += (s, ex) => buttonIstoricMasaRenunta_Clicked(s, ex);
			_viewIstoricMasa.DatepickerIstoricMasaDataInitiala.DateSelected += (s, ex) => datepickerIstoricMasaData_DateSelected(s, ex);
			_viewIstoricMasa.DatepickerIstoricMasaDataFinala.DateSelected += (s, ex) => datepickerIstoricMasaData_DateSelected(s, ex);

			// Adding to gridMain is queued on the main thread, so the panel may not be in the grid
			// yet when this method returns.
			MainThread.BeginInvokeOnMainThread(() =>
			{
				gridMain.Add(_viewIstoricMasa.StacklayoutIstoricMasa, 1, 1);
				gridMain.SetColumnSpan(_viewIstoricMasa.StacklayoutIstoricMasa, 3);
				gridMain.SetRowSpan(_viewIstoricMasa.StacklayoutIstoricMasa, 4);
			});
		}
	}

	/// <summary>
	/// Creates the payment panel once. All four amount entries share one Unfocused handler, and
	/// each payment type has its own set button.
	/// </summary>
	private void CreateViewIncasare()
	{
		if (_viewIncasare == null)
		{
			_viewIncasare = new StackLayoutIncasare();
			_viewIncasare.EntryIncasareValoareNumerar.Unfocused += (s, ex) => entryIncasare_Valoare_Unfocused(s, ex);

			_viewIncasare.EntryIncasareValoareCard.Unfocused += (s, ex) => entryIncasare_Valoare_Unfocused(s, ex);

			_viewIncasare.EntryIncasareValoareBonuri.Unfocused += (s, ex) => entryIncasare_Valoare_Unfocused(s, ex);

			_viewIncasare.EntryIncasareValoareCEC.Unfocused += (s, ex) => entryIncasare_Valoare_Unfocused(s, ex);
			_viewIncasare.ButtonIncasareSetNumerar.Clicked += (s, ex) => buttonIncasare_SetNumerar_Clicked(s, ex);
			_viewIncasare.ButtonIncasareSetCard.Clicked += (s, ex) => buttonIncasare_SetCard_Clicked(s, ex);
			_viewIncasare.ButtonIncasareSetBonuri.Clicked += (s, ex) => buttonIncasare_SetBonuri_Clicked(s, ex);
			_viewIncasare.ButtonIncasareSetCEC.Clicked += (s, ex) => buttonIncasare_SetCEC_Clicked(s, ex);
			_viewIncasare.ButtonIncasareAccepta.Clicked += (s, ex) => buttonIncasareAccepta_Clicked(s, ex);
			_viewIncasare.ButtonIncasareAcceptaTipareste.Clicked += (s, ex) => buttonIncasareAcceptaTipareste_Clicked(s, ex);
			_viewIncasare.ButtonIncasareRenunta.Clicked += (s, ex) => buttonIncasareRenunta_Clicked(s, ex);
			_viewIncasare.ButtonIncasareBacsis.Clicked += (s, ex) => buttonOSBacsis_Clicked(s, ex);
			gridMain.Add(_viewIncasare.StacklayoutIncasare, 1, 1);
			gridMain.SetColumnSpan(_viewIncasare.StacklayoutIncasare, 3);
			gridMain.SetRowSpan(_viewIncasare.StacklayoutIncasare, 4);
		}
	}
}
