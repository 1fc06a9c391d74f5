/*
 * Adds a private enum, numbered 0 to 5, to the partial page class.
 */
using RentaRia.Classes;
using System.Data;
using System.Linq;
using Grid = Microsoft.Maui.Controls.Grid;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
	/// <summary>
	/// Because Normal is 0, an unassigned EBaraEditare value defaults to Normal.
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
}
