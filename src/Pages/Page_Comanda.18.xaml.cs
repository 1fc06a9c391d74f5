using RentaRia.Classes;
using System.Data;
using System.Linq;
using Grid = Microsoft.Maui.Controls.Grid;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
	/// <summary>
	/// States an order row's edit bar can be in; the numeric values are set explicitly, so keep
	/// them stable if they are stored or compared as numbers.
	/// </summary>
	private enum EBaraEditare
	{
		Normal = 0,
		Comandat = 1,
		Preparat = 2,
		Servit = 3,
		Discount = 4,
		Bacsis = 5
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		gridIncasareBon.IsVisible = false;
		buttonClientAccepta.IsEnabled = false;
		await InitButoaneArticole();
		try
		{
			await RefreshComenziMasaAsync();
		}
		catch (Exception exception)
		{
			await this.ShowPopupAsyncEx("A aparut o eroare la incarcarea datelor comenzilor si articolelor!" + Environment.NewLine + RentaRia.Classes.Global.GetFullErrorMessage(exception), EDialogButtons.Accept, "");
			return;
		}
		if (IsComandaCreata && DatabaseCacheMasa.DtComenziMasa.Rows.Count > 0)
		{
			if (!string.IsNullOrEmpty(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"].ToString().Trim()))
			{
				foreach (Microsoft.Maui.IView item in stacklayoutArticoleComanda.Children)
				{
					if (item is Grid grid)
					{
						DataRow dataRow = grid.GetValue(RentaRia.Classes.AttachedProperties.DataRowProperty) as DataRow;
						// Only a line that is not cancelled counts; if several match, the last one
						// found is kept.
						if (dataRow["denumire_articol"].ToString().Trim().Contains("DISCOUNT") && Convert.ToInt32(dataRow["anulat"]) == 0)
						{
							gridDiscountClient = grid;
						}
					}
				}
			}
			string text = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_client"].ToString().Trim();
			if (!Functions.IsNullOrEmpty(text))
			{
				// Apostrophes are doubled so a client code containing one cannot break the
				// DataTable filter expression.
				DataRow dataRow2 = DtClienti?.Select("cod='" + text.Replace("'", "''") + "'").FirstOrDefault();
				if (dataRow2 != null)
				{
					// Commas become dots and the number is parsed with the invariant culture, so
					// "12,5" and "12.5" both give 12.5 whatever the device culture.
					ProcentDiscountClient = Convert.ToDecimal(dataRow2["discount"].ToString().Trim().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
				}
			}
		}
	}
}
