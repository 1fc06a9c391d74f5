/*
 * Handles the tip popup on the tablet order page and refreshes the paged grid of article tiles.
 * Accepting a tip reads the popup entry and, in percent mode, converts it into an amount of the
 * selected order's total. It then either rewrites the existing non-cancelled BACSIS line or
 * inserts a new one, keeping the visible rows, the local line table and the comenzi_detalii table
 * in step. The two mode buttons only switch which box is visible, and the accept handler reads
 * that visibility to decide between percent and amount. The page routine maps a page number onto a
 * fixed pool of tiles, hiding spare tiles and collapsing unused grid rows.
 */
using System.Data;
using CommunityToolkit.Maui.Core;
using RentaRia.Classes;
using RentaRia.Pages.Comanda;
using RentaRia.Pages.CustomViews;
using FirebirdSql.Data.FirebirdClient;
using System.Globalization;
using Microsoft.Maui.Controls.Shapes;
using System.Drawing;
using Size = Microsoft.Maui.Graphics.Size;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
	/// <summary>
	/// Editing bar row kept inside stacklayoutArticoleComanda; the tip scan skips it before reading
	/// an attached DataRow from each row.
	/// </summary>
	Grid gridBaraEditare;

	/// <summary>
	/// Local copy of the order's lines; the tip handler updates or appends rows here alongside the
	/// database and the visible list, matching existing rows by the id column.
	/// </summary>
	DataTable _dtArticoleMasa;
	/// <summary>
	/// When true, accepting a tip also refreshes the labels and the cash entry of _viewIncasare.
	/// </summary>
	private bool mod_Incasare = false;

	StackLayoutIncasare _viewIncasare = null;
	/// <summary>
	/// Set while the tip popup is open; the handlers below use it without a null check, and a
	/// successful accept closes it and sets it back to null.
	/// </summary>
	CustomPopupBacsis? _customPopupBacsis = null;
	/// <summary>
	/// Row index into DatabaseCacheMasa.DtComenziMasa of the order whose total and id the tip
	/// handlers read.
	/// </summary>
	private int IndexComandaSelectata { get; set; }
	
	/// <summary>
	/// Last accepted tip amount, stored after the order value is recalculated and shown on the
	/// payment view.
	/// </summary>
	private double Bacsis { get; set; }
	
	/// <summary>
	/// Validates the entry, turns it into an amount, writes it to the order as one BACSIS line,
	/// recalculates the order and closes the popup. A validation or database failure shows a
	/// message and returns with the popup still open.
	/// </summary>
	private async void buttonBacsisAccepta_Clicked(object s, EventArgs e)
	{
		double bacsisInput = 0;
		// Commas become dots and parsing uses the invariant culture, so both 12,5 and 12.5 read as
		// 12.5; empty, unparseable, zero or negative input is refused.
		if ((_customPopupBacsis.EntryBacsis.Text.IsNullOrEmpty()) || !double.TryParse(_customPopupBacsis.EntryBacsis.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out bacsisInput) || bacsisInput <= 0)
		{
			await this.ShowPopupAsyncEx("Valoarea introdusa nu este valida!", EDialogButtons.Accept);
			_customPopupBacsis.EntryBacsis.Focus();
			return;
		}
		bacsisInput = Convert.ToDouble(_customPopupBacsis.EntryBacsis.Text.Replace(",", "."), CultureInfo.InvariantCulture);
		// Percent mode is recognised by the visible percent box. The percentage becomes an amount
		// of the order total, capped at 15% of it: with a total of 200, an input of 10 gives 20
		// and passes, while 20 gives 40 against a cap of 30 and is refused.
		if (_customPopupBacsis.BoxviewBacsisProcentual.IsVisible)
		{
			bacsisInput = (Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]) * bacsisInput) / 100;
			if (bacsisInput > Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]) * 0.15)
			{
				await this.ShowPopupAsyncEx("Procentul bacsisului introdus nu poate fi mai mare de 15%!", EDialogButtons.Accept);
				_customPopupBacsis.EntryBacsis.Focus();
				return;
			}
		}

		bool bacsisNou = true;
		// Looks for an existing tip among the displayed rows; only the first non-cancelled BACSIS
		// row is rewritten and the loop stops there, so a second tip replaces the first instead of
		// adding to it.
		for (int i = 0; i < stacklayoutArticoleComanda.Children.Count; i++)
		{
			Grid row = (Grid)stacklayoutArticoleComanda.Children[i];

			if (row != gridBaraEditare)
			{
				DataRow drTemp = row.GetValue(AttachedProperties.DataRowProperty) as DataRow;
				// The name is compared trimmed and case-sensitively, and a line whose anulat value
				// is 1 is ignored, so a cancelled tip leads to a new line being inserted.
				if (drTemp["denumire_articol"].ToString().Trim() == "BACSIS" && drTemp["anulat"].ToString() != "1")
				{
					// The fourth child of an order row is the label that shows the line total.
					Label labelTotalArticol = (Label)row.Children[3];
					labelTotalArticol.Text = bacsisInput.ToString("0.00");

					// Tip lines are created with quantity 1 and no VAT, which is why price, price
					// with VAT, value and total all take the same amount.
					var drUpdate = _dtArticoleMasa.Select("id = " + drTemp["id"].ToString().Trim()).FirstOrDefault();
					drUpdate["total"] = bacsisInput;
					drUpdate["pret"] = bacsisInput;
					drUpdate["pret_tva"] = bacsisInput;
					drUpdate["valoare"] = bacsisInput;

					_dtArticoleMasa.AcceptChanges();

					FbCommand cmd = Global.GetCommand();
					cmd.CommandText = "UPDATE comenzi_detalii set valoare = @valoare, pret = @pret, pret_tva = @pret_tva, total = @total where id = @id";

					cmd.Parameters.Add("@valoare", FbDbType.Numeric).Value = drUpdate["valoare"];
					cmd.Parameters.Add("@total", FbDbType.Numeric).Value = drUpdate["total"];
					cmd.Parameters.Add("@pret_tva", FbDbType.Numeric).Value = drUpdate["pret_tva"];
					cmd.Parameters.Add("@pret", FbDbType.Numeric).Value = drUpdate["pret"];
					cmd.Parameters.Add("@id", FbDbType.Integer).Value = drUpdate["id"];

					try
					{
						Functions.OpenConnection(cmd);
						cmd.ExecuteNonQuery();
						Functions.CloseConnection(cmd);
					}
					catch (Exception ex)
					{
						await this.ShowPopupAsyncEx("A aparut o eroare la adaugarea bacsisului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
						return;
					}
					bacsisNou = false;
					break;
				}
			}
		}

		if (bacsisNou)
		{
			DataRow dr = _dtArticoleMasa.NewRow();
			// The same id from Global.GetNextID goes into the data row and into the insert, so the
			// table row and the database row match.
			dr["id"] = Global.GetNextID("id", "comenzi_detalii");
			dr["id_comanda"] = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]);
			dr["tip_descarcare"] = "";
			dr["cod_gestiune"] = string.Empty;
			dr["denumire_gestiune"] = string.Empty;
			dr["cod_articol"] = string.Empty;
			dr["denumire_articol"] = "BACSIS";
			dr["denumire_tip"] = "Nedefinit";
			dr["um"] = string.Empty;
			dr["tva"] = 0;
			dr["cantitate"] = 1m;
			dr["pret"] = bacsisInput;
			dr["pret_tva"] = bacsisInput;
			dr["valoare"] = bacsisInput;
			dr["valoare_tva"] = 0;
			dr["total"] = bacsisInput;
			dr["cont_ven"] = "667";
			dr["cont_che"] = string.Empty;
			dr["data_adaugare"] = DateTime.Now;
			dr["comandat"] = 1;
			dr["data_comanda"] = DateTime.Now;
			dr["servit"] = 1;
			dr["data_servire"] = DateTime.Now;
			dr["anulat"] = 0;
			dr["specificatii"] = string.Empty;
			dr["n_tiparit"] = 0;
			dr["id_meniu"] = -1;
			dr["id_grup_meniu"] = -1;
			dr["nr_meniuri"] = 0;
			dr["categorie"] = string.Empty;

			FbCommand cmd = Global.GetCommand();
			cmd.CommandText = "INSERT into comenzi_detalii (id, id_comanda, tip_descarcare, cod_gestiune, denumire_gestiune, cod_articol, denumire_articol, denumire_tip, um, tva, cantitate,  pret, pret_tva, valoare, valoare_tva, total, cont_ven, cont_che, data_adaugare, comandat, data_comanda, servit, data_servire, anulat, specificatii, n_tiparit, id_meniu, id_grup_meniu, nr_meniuri, categorie) values (@id, @id_comanda, @tip_descarcare, @cod_gestiune, @denumire_gestiune, @cod_articol, @denumire_articol, @denumire_tip, @um, @tva, @cantitate, @pret, @pret_tva, @valoare, @valoare_tva, @total, @cont_ven, @cont_che, @data_adaugare, @comandat, @data_comanda, @servit, @data_servire, @anulat, @specificatii, @n_tiparit, @id_meniu, @id_grup_meniu, @nr_meniuri, @categorie)";

			cmd.Parameters.Add("@id", FbDbType.Integer).Value = dr["id"];
			cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = dr["id_comanda"];
			cmd.Parameters.Add("@tip_descarcare", FbDbType.VarChar).Value = dr["tip_descarcare"];
			cmd.Parameters.Add("@nr_descarcare", FbDbType.VarChar).Value = dr["nr_descarcare"];
			cmd.Parameters.Add("@cod_gestiune", FbDbType.VarChar).Value = dr["cod_gestiune"];
			cmd.Parameters.Add("@denumire_gestiune", FbDbType.VarChar).Value = dr["denumire_gestiune"];
			cmd.Parameters.Add("@cod_articol", FbDbType.VarChar).Value = dr["cod_articol"];
			cmd.Parameters.Add("@denumire_articol", FbDbType.VarChar).Value = dr["denumire_articol"];
			cmd.Parameters.Add("@denumire_tip", FbDbType.VarChar).Value = dr["denumire_tip"];
			cmd.Parameters.Add("@um", FbDbType.VarChar).Value = dr["um"];
			cmd.Parameters.Add("@tva", FbDbType.Integer).Value = dr["tva"];
			cmd.Parameters.Add("@cantitate", FbDbType.Numeric).Value = dr["cantitate"];
			cmd.Parameters.Add("@pret", FbDbType.Numeric).Value = dr["pret"];
			cmd.Parameters.Add("@pret_tva", FbDbType.Numeric).Value = dr["pret_tva"];
			cmd.Parameters.Add("@valoare", FbDbType.Numeric).Value = dr["valoare"];
			cmd.Parameters.Add("@valoare_tva", FbDbType.Numeric).Value = dr["valoare_tva"];
			cmd.Parameters.Add("@total", FbDbType.Numeric).Value = dr["total"];
			cmd.Parameters.Add("@cont_ven", FbDbType.VarChar).Value = dr["cont_ven"];
			cmd.Parameters.Add("@cont_che", FbDbType.VarChar).Value = dr["cont_che"];
			cmd.Parameters.Add("@data_adaugare", FbDbType.TimeStamp).Value = dr["data_adaugare"];
			cmd.Parameters.Add("@comandat", FbDbType.SmallInt).Value = dr["comandat"];
			cmd.Parameters.Add("@data_comanda", FbDbType.TimeStamp).Value = dr["data_comanda"];
			cmd.Parameters.Add("@servit", FbDbType.SmallInt).Value = dr["servit"];
			cmd.Parameters.Add("@data_servire", FbDbType.TimeStamp).Value = dr["data_servire"];
			cmd.Parameters.Add("@anulat", FbDbType.SmallInt).Value = dr["anulat"];
			cmd.Parameters.Add("@specificatii", FbDbType.VarChar).Value = dr["specificatii"];
			cmd.Parameters.Add("@n_tiparit", FbDbType.SmallInt).Value = dr["n_tiparit"];
			cmd.Parameters.Add("@id_meniu", FbDbType.Integer).Value = dr["id_meniu"];
			cmd.Parameters.Add("@id_grup_meniu", FbDbType.SmallInt).Value = dr["id_grup_meniu"];
			cmd.Parameters.Add("@nr_meniuri", FbDbType.SmallInt).Value = dr["nr_meniuri"];
			cmd.Parameters.Add("@categorie", FbDbType.VarChar).Value = dr["categorie"];

			// Restarts the order update timer just before the insert is sent.
			ResetTimer_UpdateComanda();
			try
			{
				// The insert runs off the UI thread so the screen stays responsive. The row is
				// shown and added to the table only after it succeeds.
				await Task.Run(() =>
				{
					Functions.OpenConnection(cmd);
					cmd.ExecuteNonQuery();
					Functions.CloseConnection(cmd);
				});
				// GetGridArticolComanda builds the row control from the new DataRow; a later tip
				// scan finds this line through that attached row and its BACSIS name.
				Grid row = GetGridArticolComanda(dr, 1, "ArticoleComanda");
				gridArticole.SetValue(AttachedProperties.ListPositionProperty, stacklayoutArticoleComanda.Children.Count + 1);
				stacklayoutArticoleComanda.Add(row);
				_dtArticoleMasa.Rows.Add(dr);
			}
			catch (Exception ex)
			{
				await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea discount-ului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
				return;
			}
		}

		// Recalculates the value of the selected order, which the payment branch then reads back
		// from DtComenziMasa.
		ActualizeazaValoareComanda(IndexComandaSelectata);
		Bacsis = bacsisInput;
		if (mod_Incasare)
		{
			// In payment mode the amount to collect is the order total, which already holds the tip
			// line. For example, a total of 200 and a tip of 20 gives 220.00.
			var TotalIncasat = Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]);
			_viewIncasare.LabelIncasareTotalIncasat.Text = TotalIncasat.ToString("0.00");
			_viewIncasare.LabelBacsis.Text = Bacsis.ToString("0.00");
			_viewIncasare.LabelIncasareTotalDePlata.Text = _viewIncasare.LabelIncasareTotalIncasat.Text;
			// A cash amount already entered grows by the tip, parsed and formatted in the current
			// culture: 150.00 with a tip of 20 becomes 170.00, while an untouched 0.00 stays as it
			// is.
			if (_viewIncasare.EntryIncasareValoareNumerar.Text != "0.00")
			{
				_viewIncasare.EntryIncasareValoareNumerar.Text = (Convert.ToDouble(_viewIncasare.EntryIncasareValoareNumerar.Text, CultureInfo.CurrentCulture) + (bacsisInput)).ToString("0.00");
			}
		}

		// Reached only after success; every early return above leaves the popup open for another
		// attempt.
		_customPopupBacsis.Close();
		_customPopupBacsis = null;
	}

	/// <summary>
	/// Switches the popup to amount mode by hiding the percent box and its cap label and showing
	/// the amount box, so the accept handler uses the entry as an amount.
	/// </summary>
	private void buttonBacsisModValoric_Clicked(object s, EventArgs e)
	{
		if (_customPopupBacsis.BoxviewBacsisProcentual.IsVisible)
		{
			_customPopupBacsis.BoxviewBacsisProcentual.IsVisible = false;
			_customPopupBacsis.LabelMaxProcent.IsVisible = false;
		}
		_customPopupBacsis.BoxviewBacsisValoric.IsVisible = true;
	}

	/// <summary>
	/// Switches to percent mode and shows the cap as 15% of the selected order total; for a total
	/// of 200 the label reads Maxim 15% (30.00 RON).
	/// </summary>
	private void buttonBacsisModProcentual_Clicked(object s, EventArgs e)
	{
		if (_customPopupBacsis.BoxviewBacsisValoric.IsVisible)
		{
			_customPopupBacsis.BoxviewBacsisValoric.IsVisible = false;
		}

		var comandaTotal = (Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]) * 0.15).ToString("0.00");

		_customPopupBacsis.BoxviewBacsisProcentual.IsVisible = true;
		_customPopupBacsis.LabelMaxProcent.Text = $"Maxim 15% ({comandaTotal} RON)";
		_customPopupBacsis.LabelMaxProcent.IsVisible = true;
	}

	#region Schimbare pagina articole

	private void buttonSchimbarePagina_Clicked(object sender, EventArgs e)
	{
		SchimbarePagina((Button)sender);
	}

	/// <summary>
	/// Fills the reused tiles of gridArticole with one page of articles. Pages count from 0, each
	/// holds Global.NumarArticolePagina articles, and the last page may be partial.
	/// </summary>
	void ActualizeazaPaginaArticole(int pagina, DataTable articole)
	{
		int indexStart = pagina * Global.NumarArticolePagina;
		int indexStop = indexStart + Global.NumarArticolePagina;

		// Clamps the end to the article count: with 20 per page and 23 articles, page 1 runs from
		// index 20 to 23, so 3 tiles are shown.
		if (indexStop > articole.Rows.Count)
		{
			indexStop = articole.Rows.Count;
		}

		int nrArticoleDeAfisat = indexStop - indexStart;
		int nrRanduriDeAfisat;

		// Tiles past the page's article count are hidden rather than removed, so the same tile
		// pool serves every page.
		for (int j = 0; j < gridArticole.Children.Count; j++)
		{
			Grid gridArticol = (Grid)gridArticole.Children[j];

			if (j < nrArticoleDeAfisat)
			{
				gridArticol.IsVisible = true;
			}
			else
			{
				gridArticol.IsVisible = false;
			}
		}

		// Rows needed is the ceiling of articles divided by articles per row: at 4 per row, 3
		// articles need 1 row, 8 need 2 and 9 need 3.
		if (nrArticoleDeAfisat % Global.NumarArticolePerRand != 0)
		{
			nrRanduriDeAfisat = (nrArticoleDeAfisat / Global.NumarArticolePerRand) + 1;
		}
		else
		{
			nrRanduriDeAfisat = (nrArticoleDeAfisat / Global.NumarArticolePerRand);
		}
		// Used rows get the scaled tile height and the rest collapse to 0, so hidden tiles leave
		// no empty space.
		for (int i = 0; i < gridArticole.RowDefinitions.Count; i++)
		{
			if (i < nrRanduriDeAfisat)
			{
				gridArticole.RowDefinitions[i].Height = 90 * Global.SizeMultiplier * Global.UIMultiplierHeight;
			}
			else
			{
				gridArticole.RowDefinitions[i].Height = 0;
			}
		}

		Global.PaginaArticoleSelectata = pagina;

		for (int j = 0; j < nrArticoleDeAfisat; j++)
		{
			if (indexStart < articole.Rows.Count)
			{
				// Tile j receives article indexStart; ClassId keeps the index within the whole
				// table, not the tile position.
				DataRow dr = articole.Rows[indexStart];

				var gridArticol = (Grid)gridArticole.Children[j];
				gridArticol.ClassId = indexStart.ToString();
				// The DataRow is attached to the tile, its button and its stock icon, so each of
				// their handlers can read the article directly.
				gridArticol.SetValue(AttachedProperties.DataRowProperty, dr);
				Button buttonNomenclatorArticol = (Button)gridArticol.Children[0];
				buttonNomenclatorArticol.SetValue(AttachedProperties.DataRowProperty, dr);
				Label denumireArticol = (Label)gridArticol.Children[1];
				denumireArticol.Text = articole.Rows[indexStart]["denumire"].ToString().Trim();

				ImageButton imageButtonInfoStock = (ImageButton)gridArticol.Children[2];
				imageButtonInfoStock.SetValue(AttachedProperties.DataRowProperty, dr);
				// Flags are stored as integer text; Convert.ToInt32 throws on text that is not a
				// number.
				bool nestocat = Convert.ToBoolean(Convert.ToInt32(articole.Rows[indexStart]["nestocat"].ToString().Trim()));
				bool aprovizionabil = Convert.ToBoolean(Convert.ToInt32(articole.Rows[indexStart]["aprovizionabil"].ToString().Trim()));
				var isManufactured = Convert.ToBoolean(Convert.ToInt32(articole.Rows[indexStart]["produs"].ToString().Trim()));
				// Only stocked articles get a stock icon, red when stock is 0 or below and blue
				// otherwise; a non-stocked article leaves the icon source unchanged.
				if (!nestocat)
				{
					if (Convert.ToInt32(dr["stoc"]) <= 0)
					{
						imageButtonInfoStock.Source = "info_red.png";
					}
					else
					{
						imageButtonInfoStock.Source = "info_blue.png";
					}
				}
				indexStart++;
			}
		}
	}
	#endregion
}
