/*
 * Event handlers for the tablet order page: clearing an item's specifications, dismissing the
 * group and warehouse popups, resetting the quantity entry, and browsing a table's order history.
 * Reopening a past order copies its header row into DatabaseCacheMasa.DtComenziMasa and its detail
 * rows into _dtArticoleMasa, then selects it through PickerComanda_UpdateComanda. A history order
 * already in the cache is only re-selected. Changing either date picker while mod_IstoricMasa is
 * set reloads the history list, with a cover grid shown during the load.
 */
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using RentaRia.Pages.Comanda;
using RentaRia.Pages.CustomViews;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
	#region ButtonEvents 

	private async void buttonSSterge_Clicked(object sender, System.EventArgs e)
	{
		if (!Global.IsConnectionAvailable())
		{
			return;
		}

		_customPopupSpecificatii.EntrySpecificatii.Text = string.Empty;

		// Relies on the selected item's parent Grid holding the specification BoxView at child
		// index 4 and its Label at index 5, and carrying its DataRow as an attached property.
		var parinte = (Grid)selectedArticoleComanda.Parent;
		var labelSpec = (Label)parinte.Children[5];
		var bxv = (BoxView)parinte.Children[4];
		labelSpec.IsVisible = false;
		bxv.IsVisible = false;
		bxv.HeightRequest = 0;
		var row = parinte.GetValue(AttachedProperties.DataRowProperty) as DataRow;
		row["specificatii"] = string.Empty;

		// The popup closes before the refresh; _customPopupSpecificatii is set to null only if the
		// refresh succeeds, because the catch branch returns first.
		_customPopupSpecificatii.Close(null);

		try
		{
			await this.ActualizeazaButonArticolComanda(row, this.stacklayoutArticoleComanda, true, false, false);
		}
		catch (Exception ex)
		{
			await this.ShowPopupAsyncEx("A aparut o eroare la stergerea specificatiilor!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
			return;
		}

		_customPopupSpecificatii = null;
	}

	#endregion ButtonEvents 

	private void buttonGrupeRenunta_Clicked(object sender, EventArgs e)
	{
		_customPopupGrupe = null;

		this.buttonGrupe.TextColor = Colors.Black;
		this.buttonGestiuni.TextColor = Colors.Black;
	}

	private void buttonGestiuniRenunta_Clicked(object sender, System.EventArgs e)
	{
		_customPopupGestiuni = null;
		this.buttonGrupe.TextColor = Colors.Black;
		this.buttonGestiuni.TextColor = Colors.Black;
	}

	private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
	{

		entryCantitateAdaugare.IsEnabled = false;
		entryCantitateAdaugare.IsEnabled = true;
		entryCantitateAdaugare.Text = "1.000";
		entrySearchBox.IsEnabled = false;
		entrySearchBox.IsEnabled = true;
	}

	private void buttonIstoricMasaDeschideComanda_Clicked(object sender, EventArgs e)
	{
		if (!Global.IsConnectionAvailable())
		{
			return;
		}

		SwitchUIMod(false, _viewIstoricMasa.StacklayoutIstoricMasa);

		var row = ((Grid)this.selectedIstoricMasaComanda.Parent).GetValue(AttachedProperties.DataRowProperty) as DataRow;

		var comandaNeincarcata = true;
		var index_pozitionare = 0;
		// The loop does not break, so if the id occurs more than once, the index of the last match
		// is kept.
		for (int i = 0; i < DatabaseCacheMasa.DtComenziMasa.Rows.Count; i++)
		{
			if (Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[i]["id"]) == Convert.ToInt32(row["id"]))
			{
				comandaNeincarcata = false;
				index_pozitionare = i;
			}
		}

		if (comandaNeincarcata)
		{
			var dtIstoricArticoleMasa = new DataTable();
			var cmd = Global.GetCommand();
			cmd.CommandText = @"SELECT * from comenzi_detalii where id_comanda = @id_comanda";
			cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = row["id"];
			var fbAdapter = new FbDataAdapter(cmd);
			fbAdapter.Fill(dtIstoricArticoleMasa);
			Functions.CloseConnection(cmd);

			// ImportRow appends a copy at the end of the table, which is why the calls below pass
			// Rows.Count - 1 as the order index.
			DatabaseCacheMasa.DtComenziMasa.ImportRow(row);

			for (int i = 0; i < dtIstoricArticoleMasa.Rows.Count; i++)
			{
				var r = this._dtArticoleMasa.NewRow();
				// Copies values by position, so _dtArticoleMasa must have the same column order as
				// comenzi_detalii returns for SELECT *.
				r.ItemArray = dtIstoricArticoleMasa.Rows[i].ItemArray.Clone() as object[];
				this._dtArticoleMasa.Rows.Add(r);
			}

			this.PickerComanda_UpdateComanda(DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1, true, true);
			this.ActualizeazaValoareComanda(DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1);
			// Stops the receipt-printing Firebird event listener once an order has been loaded
			// from history.
			if (this.fbEvent_TiparireBon != null)
			{
				this.fbEvent_TiparireBon.CancelEvents();
			}
		}
		else
		{
			this.PickerComanda_UpdateComanda(index_pozitionare, true, true);
		}

		buttonOperatiiSpeciale.IsEnabled = true;
		buttonOperatiiSpeciale.Opacity = 1;
	}

	private void buttonIstoricMasaRenunta_Clicked(object sender, EventArgs e)
	{
		if (!Global.IsConnectionAvailable())
		{
			return;
		}

		SwitchUIMod(false, _viewIstoricMasa.StacklayoutIstoricMasa);

		buttonIstoricMasa.IsEnabled = true;
		buttonIstoricMasa.TextColor = Colors.White;
		mod_IstoricMasa = false;
		_viewIstoricMasa.StacklayoutIstoricMasaLista.Children.Clear();

		_viewIstoricMasa.ButtonIstoricMasaDeschideComanda.IsEnabled = false;

		selectedIstoricMasaComanda = null;

		boxviewIstoricMasa.IsVisible = false;

		// The current order's items are redrawn only when an order exists, since the history list
		// has just been cleared.
		if (isComandaCreata)
		{
			this.AfiseazaArticoleComanda(this.IndexComandaSelectata);
		}
	}

	private async void datepickerIstoricMasaData_DateSelected(object sender, EventArgs e)
	{
		if (!this.mod_IstoricMasa)
		{
			return;
		}
		if ((DatePicker)sender == _viewIstoricMasa.DatepickerIstoricMasaDataInitiala)
		{
			// A chosen start date becomes the earliest date allowed for the end picker.
			_viewIstoricMasa.DatepickerIstoricMasaDataFinala.MinimumDate = _viewIstoricMasa.DatepickerIstoricMasaDataInitiala.Date;
		}
		else
		{
			// The start picker's latest date is one day before the end date: an end date of the
			// 10th allows a start date no later than the 9th.
			_viewIstoricMasa.DatepickerIstoricMasaDataInitiala.MaximumDate = _viewIstoricMasa.DatepickerIstoricMasaDataFinala.Date.Value.AddDays(-1);
		}

		_viewIstoricMasa.GridCoverIstoricComanda.IsVisible = true;
		await AfiseazaIstoricAsync();
		_viewIstoricMasa.GridCoverIstoricComanda.IsVisible = false;

		_viewIstoricMasa.DatepickerIstoricMasaDataInitiala.Unfocus();
		_viewIstoricMasa.DatepickerIstoricMasaDataFinala.Unfocus();
	}
}
