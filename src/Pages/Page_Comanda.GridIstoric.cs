/*
 * Builds the row views for two lists and the article grid from DataRows, and writes one detail row
 * into the Firebird table comenzi_detalii. In every row grid, a button spans all columns and sits
 * under labels marked InputTransparent, so a tap anywhere on the row reaches the button. The
 * source DataRow is attached to the grid, and in history rows to the button too, through
 * AttachedProperties. InitButoaneArticole builds the article grids once, behind the showArticole
 * flag, places them two per row, and on every call refreshes the selected page.
 */
using CommunityToolkit.Maui.Core;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using System.Data;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
	/// <summary>
	/// Builds one history row from the columns nr_comanda, data_preluare, total, stare_comanda,
	/// denumire_client and, for state "I", b_tiparit. The five star widths add up to 1.0, so each
	/// value is that column's share of the row width.
	/// </summary>
	private Grid GetGridModIstoricComanda(DataRow dr)
	{
		Grid grid = new Grid();
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.135, GridUnitType.Star) });
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.28, GridUnitType.Star) });
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.075, GridUnitType.Star) });
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.36, GridUnitType.Star) });

		grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

		// Added first, so it lies under the button and labels in the same cell, and it starts
		// hidden.
		var parentFrame = new BoxView
		{
			CornerRadius = 3,
			Color = Global.TryGetColor("Saga"),
			IsVisible = false
		};

		var button = new Button
		{
			Background = Colors.LightGray,
			HeightRequest = 60,
			Margin = new(3 * Global.UIMultiplierWidth, 3 * Global.UIMultiplierHeight),
			CornerRadius = 0
		};

		// The button is the sender passed to the handler.
		button.Clicked += (s, e) => buttonIstoricMasaSelecteaza_Clicked(s, e);
		// Attaching the row to the button lets the click handler get back to the row from the
		// sender alone.
		button.SetValue(AttachedProperties.DataRowProperty, dr);

		var lblNrComanda = new Label
		{
			Text = dr["nr_comanda"].ToString(),
			Margin = new(15 * Global.UIMultiplierWidth, 0, 0, 0),
			VerticalOptions = LayoutOptions.Center,
			InputTransparent = true,
			TextColor = Colors.Black
		};
		// Scales the label's default font size instead of setting a fixed size, as the client row
		// does.
		lblNrComanda.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

		var lblDataPreluare = new Label
		{
			Text = Convert.ToDateTime(dr["data_preluare"]).ToString("dd.MM.yyyy HH:mm"),
			Margin = new(0, 0, 10, 0),
			VerticalOptions = LayoutOptions.Center,
			InputTransparent = true,
			LineBreakMode = LineBreakMode.NoWrap,
			TextColor = Colors.Black,
		};
		lblDataPreluare.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

		var lblTotal = new Label
		{
			Text = Convert.ToDecimal(dr["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00"),
			Margin = new(0, 0, 10, 0),
			VerticalOptions = LayoutOptions.Center,
			InputTransparent = true,
			TextColor = Colors.Black
		};
		lblTotal.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

		var lblStareComanda = new Label
		{
			Text = dr["stare_comanda"].ToString(),
			Margin = new(0, 0, 10, 0),
			VerticalOptions = LayoutOptions.Center,
			InputTransparent = true,
			FontAttributes = FontAttributes.Bold,
			LineBreakMode = LineBreakMode.NoWrap,
			TextColor = Colors.Black
		};
		lblStareComanda.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

		var lblDenumireClient = new Label
		{
			Text = dr["denumire_client"].ToString(),
			Margin = new(0, 0, 10, 0),
			VerticalOptions = LayoutOptions.Center,
			InputTransparent = true,
			TextColor = Colors.Black
		};
		lblDenumireClient.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

		// Sets the default colour pair, which stays for any state other than "D" and "I"; the "A"
		// block sets the same values again. Background always comes from the stored initial
		// colour.
		button.SetValue(AttachedProperties.InitialColorProperty, Colors.LightGray);
		button.SetValue(AttachedProperties.SelectedColorProperty, Global.TryGetColor("Saga"));
		button.Background = (Color)button.GetValue(AttachedProperties.InitialColorProperty);

		// The state tests are exact, case-sensitive string matches on the label text taken from
		// stare_comanda.
		if (lblStareComanda.Text == "A")
		{
			button.SetValue(AttachedProperties.InitialColorProperty, Colors.LightGray);
			button.SetValue(AttachedProperties.SelectedColorProperty, Global.TryGetColor("Saga"));
			button.Background = (Color)button.GetValue(AttachedProperties.InitialColorProperty);
		}

		if (lblStareComanda.Text == "D")
		{
			// State "D" uses a green pair: the initial colour plus a darker selected shade.
			button.SetValue(AttachedProperties.InitialColorProperty, Color.FromArgb("90ee90"));
			button.SetValue(AttachedProperties.SelectedColorProperty, Color.FromArgb("75d175"));
			button.Background = (Color)button.GetValue(AttachedProperties.InitialColorProperty);
		}

		if (lblStareComanda.Text == "I")
		{
			// Only "I" rows look at b_tiparit: 1 gives the printed colour pair, any other value
			// the unprinted pair. A null b_tiparit counts as unprinted.
			if (dr["b_tiparit"] != DBNull.Value && Convert.ToInt32(dr["b_tiparit"]) == 1)
			{
				button.SetValue(AttachedProperties.InitialColorProperty, Color.FromArgb("e5d9a5"));
				button.SetValue(AttachedProperties.SelectedColorProperty, Color.FromArgb("d1c490"));
				button.Background = (Color)button.GetValue(AttachedProperties.InitialColorProperty);
			}
			else
			{
				button.SetValue(AttachedProperties.InitialColorProperty, Color.FromArgb("ffa699"));
				button.SetValue(AttachedProperties.SelectedColorProperty, Color.FromArgb("db8a7f"));
				button.Background = (Color)button.GetValue(AttachedProperties.InitialColorProperty);
			}
		}

		// The grid carries the same row, so code that walks the grid's children can read it
		// without going through the button.
		grid.SetValue(AttachedProperties.DataRowProperty, dr);

		grid.Add(parentFrame);
		grid.Add(button);
		// Spanning all five columns makes the whole row one tap target under the input-transparent
		// labels.
		grid.SetColumnSpan(button, 5);

		grid.Add(lblNrComanda, 0, 0);
		grid.Add(lblDataPreluare, 1, 0);
		grid.Add(lblTotal, 2, 0);
		grid.Add(lblStareComanda, 3, 0);
		grid.Add(lblDenumireClient, 4, 0);

		return grid;
	}

	/// <summary>
	/// Builds one client row from denumire, cod_fiscal and discount, with column widths 0.5, 0.33
	/// and 0.17 (sum 1.0). Unlike the history row, the DataRow is attached only to the grid, not to
	/// the button.
	/// </summary>
	private Grid GetGridModClient(DataRow dr)
	{
		Grid grid = new Grid();
		grid.HeightRequest = 300;

		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star) });
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.17, GridUnitType.Star) });
		grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

		Button button = new Button
		{
			Background = Colors.LightGray,
			HeightRequest = 60 * Global.SizeMultiplier * Global.UIMultiplierHeight,
			CornerRadius = 0
		};

		button.Clicked += (s, e) => { buttonClientSelecteaza_Clicked(s, e); };

		Label lblDenumire = new Label
		{
			Text = dr["denumire"].ToString(),
			Margin = new(10 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0, 0, 0),
			VerticalOptions = LayoutOptions.Center,
			InputTransparent = true,
			FontAttributes = FontAttributes.Bold
		};
		// Font size is a fixed 12 scaled by the multipliers, not the label's default.
		lblDenumire.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

		Label lblCodFiscal = new Label
		{
			Text = dr["cod_fiscal"].ToString().Trim(),
			VerticalOptions = LayoutOptions.Center,
			InputTransparent = true,
			LineBreakMode = LineBreakMode.NoWrap,
			Margin = new(25, 0, 0, 0)
		};
		lblCodFiscal.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

		Label lblDiscount = new Label
		{
			Text = Convert.ToDecimal(dr["discount"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString() + "%",
			VerticalOptions = LayoutOptions.Center,
			InputTransparent = true,
			LineBreakMode = LineBreakMode.NoWrap,
			HorizontalTextAlignment = TextAlignment.Start,
		};
		lblDiscount.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

		grid.SetValue(AttachedProperties.DataRowProperty, dr);

		grid.Add(button);
		grid.SetColumnSpan(button, 3);

		grid.Add(lblDenumire, 0, 0);
		grid.Add(lblCodFiscal, 1, 0);
		grid.Add(lblDiscount, 2, 0);

		return grid;
	}

	/// <summary>
	/// Builds the article grids only while showArticole is set, then always refreshes the page
	/// given by Global.PaginaArticoleSelectata.
	/// </summary>
	public async Task InitButoaneArticole()
	{
		if (showArticole)
		{
			List<Grid> grids = new List<Grid>();

			await Task.Run(() =>
			{
				// Builds at most NumarArticolePagina grids, and none when DtArticole is empty.
				for (int i = 0; i < Math.Min(Global.NumarArticolePagina, DatabaseCache.DtArticole.Rows.Count); i++)
				{
					DataRow drArticol = DatabaseCache.DtArticole.Rows[i];
					
					Grid grid = GetGridArticol(drArticol);
					grid.Margin = new Thickness(1);
					grid.HeightRequest = 100;

					(grid.Children[0] as Button).Clicked += (s, e) => { buttonAdaugaArticolComanda_Clicked(s, e); };
					(grid.Children[2] as ImageButton).Clicked += (s, e) => { buttonVerificaInformatiiArticol_Clicked(s, e); };

					grids.Add(grid);
				}
			});

			// Places the grids two per row: for 5 grids the positions are (col 0, row 0), (1,0),
			// (0,1), (1,1), (0,2).
			int row = 0;
			int col = 0;

			foreach (var grid in grids)
			{
				gridArticole.Add(grid, col, row);

				col++;

				if (col > 1)
				{
					col = 0;
					row++;
					// A row definition is appended each time a row fills, so the 5-grid case
					// appends two.
					gridArticole.AddRowDefinition(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				}
			}

			// Cleared so later calls skip rebuilding and only refresh the page.
			showArticole = false;
		}

		// Runs whether or not grids were just built.
		ActualizeazaPaginaArticole(Global.PaginaArticoleSelectata, DatabaseCache.DtArticole);
	}

	/// <summary>
	/// Inserts one comenzi_detalii row taken field by field from drArticol, and does nothing when
	/// drArticol is null. Being async void, it cannot be awaited, and callers continue before any
	/// error popup closes.
	/// </summary>
	private async void IncarcaArticolInBazaDeDate(DataRow drArticol)
	{
		if (drArticol != null)
		{
			FbConnection conn = Global.GetFirebirdConnection();

			FbCommand cmd = conn.CreateCommand();
			// Each @name in the VALUES list takes the parameter of the same name added below.
			cmd.CommandText = "INSERT into comenzi_detalii (id, id_comanda, tip_descarcare, cod_gestiune, denumire_gestiune, cod_articol, denumire_articol, denumire_tip, um, tva, cantitate,  pret, pret_tva, valoare, valoare_tva, total, cont_ven, cont_che, data_adaugare, comandat, data_comanda, servit, data_servire, anulat, preparat, specificatii, n_tiparit, id_meniu, id_grup_meniu, nr_meniuri, categorie) values (@id, @id_comanda, @tip_descarcare, @cod_gestiune, @denumire_gestiune, @cod_articol, @denumire_articol, @denumire_tip, @um, @tva, @cantitate, @pret, @pret_tva, @valoare, @valoare_tva, @total, @cont_ven, @cont_che, @data_adaugare, @comandat, @data_comanda, @servit, @data_servire, @anulat, @preparat, @specificatii, @n_tiparit, @id_meniu, @id_grup_meniu, @nr_meniuri, @categorie)";

			// drArticol must contain every column read here. The indexer throws before the try
			// block, so that error never reaches the popup below.
			cmd.Parameters.Add("@id", FbDbType.Integer).Value = drArticol["id"];
			cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = drArticol["id_comanda"];
			cmd.Parameters.Add("@tip_descarcare", FbDbType.VarChar).Value = drArticol["tip_descarcare"];
			cmd.Parameters.Add("@nr_descarcare", FbDbType.VarChar).Value = drArticol["nr_descarcare"];
			cmd.Parameters.Add("@cod_gestiune", FbDbType.VarChar).Value = drArticol["cod_gestiune"];
			cmd.Parameters.Add("@denumire_gestiune", FbDbType.VarChar).Value = drArticol["denumire_gestiune"];
			cmd.Parameters.Add("@cod_articol", FbDbType.VarChar).Value = drArticol["cod_articol"];
			cmd.Parameters.Add("@denumire_articol", FbDbType.VarChar).Value = drArticol["denumire_articol"];
			cmd.Parameters.Add("@denumire_tip", FbDbType.VarChar).Value = drArticol["denumire_tip"];
			cmd.Parameters.Add("@um", FbDbType.VarChar).Value = drArticol["um"];
			cmd.Parameters.Add("@tva", FbDbType.Integer).Value = drArticol["tva"];
			cmd.Parameters.Add("@cantitate", FbDbType.Double).Value = drArticol["cantitate"];
			cmd.Parameters.Add("@pret", FbDbType.Double).Value = drArticol["pret"];
			cmd.Parameters.Add("@pret_tva", FbDbType.Double).Value = drArticol["pret_tva"];
			cmd.Parameters.Add("@valoare", FbDbType.Double).Value = drArticol["valoare"];
			cmd.Parameters.Add("@valoare_tva", FbDbType.Double).Value = drArticol["valoare_tva"];
			cmd.Parameters.Add("@total", FbDbType.Double).Value = drArticol["total"];
			cmd.Parameters.Add("@cont_ven", FbDbType.VarChar).Value = drArticol["cont_ven"];
			cmd.Parameters.Add("@cont_che", FbDbType.VarChar).Value = drArticol["cont_che"];
			// The date columns are sent as FbDbType.Date.
			cmd.Parameters.Add("@data_adaugare", FbDbType.Date).Value = drArticol["data_adaugare"];
			cmd.Parameters.Add("@comandat", FbDbType.SmallInt).Value = drArticol["comandat"];
			cmd.Parameters.Add("@data_comanda", FbDbType.Date).Value = drArticol["data_comanda"];
			cmd.Parameters.Add("@servit", FbDbType.SmallInt).Value = drArticol["servit"];
			cmd.Parameters.Add("@data_servire", FbDbType.Date).Value = drArticol["data_servire"];
			cmd.Parameters.Add("@anulat", FbDbType.SmallInt).Value = drArticol["anulat"];
			cmd.Parameters.Add("@preparat", FbDbType.SmallInt).Value = drArticol["preparat"];
			cmd.Parameters.Add("@specificatii", FbDbType.VarChar).Value = drArticol["specificatii"];
			cmd.Parameters.Add("@n_tiparit", FbDbType.SmallInt).Value = drArticol["n_tiparit"];
			cmd.Parameters.Add("@id_meniu", FbDbType.Integer).Value = drArticol["id_meniu"];
			cmd.Parameters.Add("@id_grup_meniu", FbDbType.SmallInt).Value = drArticol["id_grup_meniu"];
			cmd.Parameters.Add("@nr_meniuri", FbDbType.SmallInt).Value = drArticol["nr_meniuri"];
			cmd.Parameters.Add("@categorie", FbDbType.VarChar).Value = drArticol["categorie"];

			try
			{
				// Opening, executing and the first close all sit inside the try, so a failure at
				// any step lands in the catch.
				Global.OpenConnectionEx(conn);
				cmd.ExecuteNonQuery();
				Functions.CloseConnection(conn);
			}
			catch (Exception ex)
			{
				// The message joins a fixed line with the full error text from
				// Global.GetFullErrorMessage, and the user must accept it.
				await this.ShowPopupAsyncEx("A aparut o eroare la incarcarea articolului in baza de date!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
			}
			finally
			{
				// Closes the connection on both the success and the error path.
				Functions.CloseConnection(conn);
			}
		}
	}
}
