/*
 * Builds a bar with two toggle buttons that apply a status change to every article row shown in
 * stacklayoutListaArticole. Each row is a Grid whose first child is its indicator button and whose
 * attached DataRow holds "data_inlucru" and "preparat". The handlers pass these to
 * MarcheazaArticolInLucru or MarcheazaArticolPreparat with false. Each button's text colour is its
 * toggle state: black means the next click applies the change, red means it undoes it. Marking all
 * rows as prepared disables the in-progress button until the prepared toggle is cleared again.
 */
using System.Data;
using System.Timers;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using RentaRia.Classes;

namespace RentaRia.Pages;

public partial class Page_Bucatarie : ContentPage
{
	/// <summary>
	/// Returns a one-row grid whose two equal star columns each hold one button.
	/// </summary>
	private Grid GetGridBaraEditare()
	{
		Grid gridContainer = new()
		{
			RowSpacing = 0,
			ColumnSpacing = 2 * Global.UIMultiplierWidth,
			Margin = new Thickness(8 * Global.UIMultiplierWidth * Global.SizeMultiplier, -2 * Global.UIMultiplierHeight * Global.SizeMultiplier, 8 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0 * Global.UIMultiplierHeight * Global.SizeMultiplier)
		};
		gridContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55 * Global.UIMultiplierHeight) });
		gridContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
		gridContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

		BoxView	boxViewBackground = new()
		{
			Color = Colors.Transparent,
			CornerRadius = 0
		};

		Button buttonInLucru = new()
			{
				Text = "IN LUCRU",
				Margin = new Thickness(2 * Global.UIMultiplierWidth, 0 * Global.UIMultiplierHeight, 1 * Global.UIMultiplierWidth, 4 * Global.UIMultiplierHeight),
				BackgroundColor = Colors.LightGray,
				TextColor = Colors.Black,
				FontSize = 14 * Global.UIMultiplierWidth,
				CornerRadius = 0
			};
		// Black text is the off state. The first click passes rows with no data_inlucru and a
		// preparat of "0" to MarcheazaArticolInLucru, then turns the text red. The next click
		// passes rows that have a data_inlucru value and are still unprepared to the same method.
		buttonInLucru.Clicked += async (s, e) =>
		{
			if (buttonInLucru.TextColor == Colors.Black)
			{
				// ToList takes a snapshot of the children, so the loop does not depend on the live
				// collection while the awaited marking calls run.
				foreach (Grid gridArticol in stacklayoutListaArticole.Children.ToList())
				{
					Button buttonIndicator = (Button)gridArticol.Children[0];
					DataRow drArticol = gridArticol.GetValue(AttachedProperties.DataRowProperty) as DataRow;
					// Trim lets a padded "0" match here, while the prepared handler below compares
					// preparat without trimming.
					if (drArticol["data_inlucru"] == DBNull.Value && drArticol["preparat"].ToString().Trim() == "0")
					{
						await MarcheazaArticolInLucru(drArticol, buttonIndicator, false);
					}
				}
				buttonInLucru.TextColor = Colors.Red;
			}
			else
			{
				foreach (Grid gridArticol in stacklayoutListaArticole.Children.ToList())
				{
					Button buttonIndicator = (Button)gridArticol.Children[0];
					DataRow drArticol = gridArticol.GetValue(AttachedProperties.DataRowProperty) as DataRow;
					if (drArticol["data_inlucru"] != DBNull.Value && drArticol["preparat"].ToString().Trim() == "0")
					{
						await MarcheazaArticolInLucru(drArticol, buttonIndicator, false);
					}
				}
				buttonInLucru.TextColor = Colors.Black;
			}
		};

		Button buttonPreparat = new()
			{
				Text = "PREPARAT",
				Margin = new Thickness(1 * Global.UIMultiplierWidth, 0 * Global.UIMultiplierHeight, 2 * Global.UIMultiplierWidth, 4 * Global.UIMultiplierHeight),
				TextColor = Colors.Black,
				BackgroundColor = Colors.LightGrey,
				FontSize = 14 * Global.UIMultiplierWidth,
				CornerRadius = 0
			};
		buttonPreparat.Clicked += async (s, e) =>
		{
			if (buttonPreparat.TextColor == Colors.Black)
			{
				foreach (Grid gridArticol in stacklayoutListaArticole.Children.ToList())
				{
					Button buttonIndicator = (Button)gridArticol.Children[0];
					DataRow drArticol = gridArticol.GetValue(AttachedProperties.DataRowProperty) as DataRow;
					if (drArticol["preparat"].ToString() == "0")
					{
						await MarcheazaArticolPreparat(drArticol, buttonIndicator, false);

						// In Articole mode, the third child of gridSelectedMaster shows the
						// counter as all rows out of all rows. For example, 7 rows give "7  / 7".
						if (eCurrentMod == EMods.Articole)
						{
							int count = stacklayoutListaArticole.Children.Count;
							Label labelArticoleRamase = (Label)gridSelectedMaster.Children[2];
							labelArticoleRamase.Text = count.ToString() + "  / " + count.ToString();
						}

					}
				}
				buttonPreparat.TextColor = Colors.Red;

				// Resets the in-progress button to its off colours and disables it while every row
				// counts as prepared.
				buttonInLucru.BackgroundColor = Colors.LightGray;
				buttonInLucru.TextColor = Colors.Black;
				buttonInLucru.IsEnabled = false;
			}
			else
			{
				// Undoing calls MarcheazaArticolPreparat on every row, whatever its preparat
				// value. In Articole mode it sets the counter to "0 / count".
				foreach (Grid gridArticol in stacklayoutListaArticole.Children.ToList())
				{
					Button buttonIndicator = (Button)gridArticol.Children[0];
					DataRow drArticol = gridArticol.GetValue(AttachedProperties.DataRowProperty) as DataRow;
					await MarcheazaArticolPreparat(drArticol, buttonIndicator, false);

					if (eCurrentMod == EMods.Articole)
					{
						int count2 = stacklayoutListaArticole.Children.Count;
						Label labelArticoleRamase = (Label)gridSelectedMaster.Children[2];
						labelArticoleRamase.Text = 0.ToString() + " / " + count2.ToString();
					}
				}
				buttonInLucru.IsEnabled = true;
				buttonPreparat.TextColor = Colors.Black;
			}
		};

		// The transparent BoxView spans both columns and is added first, so both buttons are drawn
		// above it.
		gridContainer.Add(boxViewBackground, 0, 0);
		gridContainer.SetColumnSpan(boxViewBackground, 2);

		gridContainer.Add(buttonInLucru, 0, 0);
		gridContainer.SetColumnSpan(buttonInLucru, 1);

		gridContainer.Add(buttonPreparat, 1, 0);
		gridContainer.SetColumnSpan(buttonPreparat, 1);

		return gridContainer;
	}
}
