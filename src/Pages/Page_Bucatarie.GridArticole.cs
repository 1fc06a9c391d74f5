/*
 * Builds one kitchen order line as a two-row Grid from a DataRow: a full-width background button
 * with time, item name, quantity, unit and table labels over it, plus "IN LUCRU" and "PREPARAT"
 * buttons and an optional specifications row. The row's state (prepared, not started, or in
 * progress, judged by the "preparat" and "data_inlucru" columns) picks the color set and which
 * cancel hint shows. Tapping the background moves a single page-wide selection marker, held in
 * gridSelectedArticol and articolLastSelected, to this grid. The status buttons call
 * MarcheazaArticolInLucru or MarcheazaArticolPreparat with the row and its background button. In
 * Articole mode, marking prepared also recounts the list for the selected master's "done / total"
 * label.
 */
using System;
using System.Data;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using RentaRia.Classes;

namespace RentaRia.Pages;


public partial class Page_Bucatarie : ContentPage
{
	/// <summary>
	/// Children are added in a fixed order that the click handler depends on: index 10 must stay
	/// boxSelectat, so inserting or reordering Add calls earlier in the method breaks selection.
	/// </summary>
	Grid GetGridArticol(DataRow dr)
	{
		// Star widths add up to 0.98 and are shared proportionally, so the name column gets about
		// 41% of the width; the first row is a fixed 65 scaled units (97.5 at a multiplier of 1.5)
		// and the second row sizes to the specifications text.
		Grid newGrid = new()
		{
			ColumnSpacing = 0,
			ColumnDefinitions =
			{
				new() { Width = new GridLength(0.1, GridUnitType.Star) },
				new() { Width = new GridLength(0.4, GridUnitType.Star) },
				new() { Width = new GridLength(0.08, GridUnitType.Star) },
				new() { Width = new GridLength(0.08, GridUnitType.Star) },
				new() { Width = new GridLength(0.08, GridUnitType.Star) },
				new() { Width = new GridLength(0.12, GridUnitType.Star) },
				new() { Width = new GridLength(0.12, GridUnitType.Star) },
			},
			RowDefinitions =
			{
				new() { Height = new GridLength(65 * Global.UIMultiplierHeight) },
				new() { Height = new GridLength(1, GridUnitType.Star) },
			}
		};

		// Narrow selection bar at the left edge, hidden until this row is tapped.
		BoxView boxSelectat = new()
		{
			BackgroundColor = Colors.CornflowerBlue,
			WidthRequest = 5 * Global.UIMultiplierWidth,
			HorizontalOptions = LayoutOptions.Start,
			IsVisible = false,
			CornerRadius = 0,
			Margin = new Thickness(2 * Global.UIMultiplierWidth, 4 * Global.UIMultiplierHeight, 0, 4 * Global.UIMultiplierHeight)
		};

		// The 7-unit left margin leaves room for the selection bar, which sits at 2 units and is 5
		// wide.
		Button buttonMain = new()
		{
			CornerRadius = 0,
			BackgroundColor = nepreparatButtonColor,
			Margin = new Thickness(7 * Global.UIMultiplierWidth, 2 * Global.UIMultiplierHeight, 2 * Global.UIMultiplierWidth, 2 * Global.UIMultiplierHeight)
		};
		buttonMain.Clicked += (s, e) =>
		{
			// Only one row shows the marker: the previously selected grid's bar is hidden before
			// this grid takes its place.
			if (gridSelectedArticol != null)
            {
                ((BoxView)gridSelectedArticol.Children[10]).IsVisible = false;
            }

            // The bar restarts at opacity 0 and fades to 1 over 350 ms, so each tap replays the
            // fade.
            gridSelectedArticol = newGrid;

            ((BoxView)gridSelectedArticol.Children[10]).IsVisible = true;
            ((BoxView)gridSelectedArticol.Children[10]).Opacity = 0;
            ((BoxView)gridSelectedArticol.Children[10]).FadeTo(1, 350);

            // Stores the row id so other page code can tell which line was last tapped.
            articolLastSelected = Convert.ToInt32(dr["id"]);
		};

		// Faint white square behind the quantity, shown only when the quantity is above 1; it
		// passes taps through to the background button.
		BoxView boxCantitate = new()
		{
			BackgroundColor = Colors.White,
			WidthRequest = 22 * Global.UIMultiplierWidth,
			HeightRequest = 22 * Global.UIMultiplierHeight,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center,
			InputTransparent = true,
			Opacity = 0.1
		};

		// The labels are input-transparent so a tap anywhere on the row text reaches buttonMain
		// underneath.
		Label oraLabel = new()
		{
			Text = Convert.ToDateTime(dr["data_comanda"]).ToString("HH:mm:ss"),
			VerticalTextAlignment = TextAlignment.Center,
			Margin = new(18 * Global.UIMultiplierWidth, 0, 0, 0),
			FontSize = 14 * Global.UIMultiplierWidth,
			InputTransparent = true,
		};

		Label denumireLabel = new()
		{
			Text = dr["denumire_articol"].ToString().Trim(),
			VerticalTextAlignment = TextAlignment.Center,
			Margin = new(5 * Global.UIMultiplierWidth, 0, 0, 0),
			FontSize = 14 * Global.UIMultiplierWidth,
			InputTransparent = true,
		};

		Label cantitateLabel = new()
		{
			Text = dr["cantitate"].ToString().Trim(),
			VerticalTextAlignment = TextAlignment.Center,
			HorizontalTextAlignment = TextAlignment.Center,
			FontSize = 14 * Global.UIMultiplierWidth,
			InputTransparent = true,
		};

		Label umLabel = new()
		{
			Text = dr["um"].ToString().Trim(),
			VerticalTextAlignment = TextAlignment.Center,
			HorizontalTextAlignment = TextAlignment.Center,
			FontSize = 14 * Global.UIMultiplierWidth,
			InputTransparent = true,
		};

		// A blank space keeps the table column's text non-empty; the table code is shown only in
		// Articole mode.
		Label masaLabel = new()
		{
			Text = " ",
			VerticalTextAlignment = TextAlignment.Center,
			HorizontalTextAlignment = TextAlignment.Center,
			FontSize = 13 * Global.UIMultiplierWidth,
			InputTransparent = true,
		};

		if (eCurrentMod == EMods.Articole)
			masaLabel.Text = dr["cod_masa"].ToString().Trim();

        Button buttonInLucru = new()
		{
			HeightRequest = 48 * Global.UIMultiplierHeight,
			Text = "IN LUCRU",
			TextColor = Colors.Black,
			Margin = new(7 * Global.UIMultiplierWidth, 5 * Global.UIMultiplierHeight, 5 * Global.UIMultiplierWidth, 7 * Global.UIMultiplierHeight),
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center,
			FontSize = 14 * Global.UIMultiplierWidth,
			BackgroundColor = Colors.WhiteSmoke,
			CornerRadius = 0,
		};

		// The negative bottom margin lets the hint extend below the button centre; being
		// input-transparent, taps on it reach the button.
		Label anuleazaLblInLucru = new()
        {
			Text = "(Anuleaza)",
			TextColor = Colors.Red,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center,
			Margin = new Thickness(0, 0, 0, -28 * Global.UIMultiplierHeight),
			FontSize = 12 * Global.UIMultiplierWidth,
			IsVisible = false,
			InputTransparent = true,
		};

		buttonInLucru.Clicked += async (sender, e) =>
		{
			// Without a connection the tap does nothing, with no message.
			if (!Global.IsConnectionAvailable())
				return;

			await MarcheazaArticolInLucru(dr, buttonMain, false);
		};

		Button buttonPreparat = new()
        {
			HeightRequest = 48 * Global.UIMultiplierHeight,
			Text = "PREPARAT",
			TextColor = Colors.Black,
			Margin = new(7 * Global.UIMultiplierWidth, 5 * Global.UIMultiplierHeight, 5 * Global.UIMultiplierWidth, 7 * Global.UIMultiplierHeight),
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center,
			FontSize = 14 * Global.UIMultiplierWidth,
			BackgroundColor = Colors.WhiteSmoke,
			CornerRadius = 0,
		};

		Label anuleazaLblPreparat = new()
		{
			Text = "(Anuleaza)",
			TextColor = Colors.Red,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center,
			Margin = new Thickness(0, 0, 0, -28 * Global.UIMultiplierHeight),
			FontSize = 12 * Global.UIMultiplierWidth,
			IsVisible = false,
            InputTransparent = true,
		};

        buttonPreparat.Clicked += async (sender, e) =>
        {
			if (!Global.IsConnectionAvailable())
				return;

			await MarcheazaArticolPreparat(dr, buttonMain, false);

            // Runs after the await, so the counts read whatever "preparat" values the stored rows
            // hold once the call returns. Every child of stacklayoutListaArticole must be a Grid
            // carrying a DataRow in the attached property.
            if (eCurrentMod == EMods.Articole)
            {
                int count = 0;
                int countProg = 0;
                foreach (Grid gr in stacklayoutListaArticole.Children)
                {
                    DataRow drLoop = gr.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                    count++;

                    // Any value other than "0" counts as prepared; with 5 rows of which 2 are
                    // prepared the label reads "2 / 5".
                    if (drLoop["preparat"].ToString() != "0")
                        countProg++;
                }

                // Assumes the selected master grid's third child is a Label.
                Label label = (Label)gridSelectedMaster.Children[2];
                label.Text = countProg + " / " + count;
            }


            // Resets the in-progress button to its neutral look after the item is marked prepared.
            buttonInLucru.BackgroundColor = Colors.WhiteSmoke;
            buttonInLucru.TextColor = Colors.Black;
        };

        // Prepared wins over in-progress: a row with both a true "preparat" and a "data_inlucru"
        // value gets the prepared colors and hides the IN LUCRU button.
        if (Global.ParseBoolObject(dr["preparat"]))
		{
			buttonMain.BackgroundColor = preparatButtonColor;
			oraLabel.TextColor = preparatLabelColor;
			denumireLabel.TextColor = preparatLabelColor;
			cantitateLabel.TextColor = preparatLabelColor;
			umLabel.TextColor = preparatLabelColor;
			masaLabel.TextColor = preparatLabelColor;
			buttonInLucru.IsEnabled = false;
			buttonInLucru.IsVisible = false;
			anuleazaLblPreparat.IsVisible = true;
		}
		else if (dr["data_inlucru"] == DBNull.Value)
		{
			buttonMain.BackgroundColor = nepreparatButtonColor;
			oraLabel.TextColor = nepreparatLabelColor;
			denumireLabel.TextColor = nepreparatLabelColor;
			cantitateLabel.TextColor = nepreparatLabelColor;
			umLabel.TextColor = nepreparatLabelColor;
			masaLabel.TextColor = nepreparatLabelColor;
		}
		else
		{
			buttonMain.BackgroundColor = inlucruButtonColor;
			oraLabel.TextColor = inlucruLabelColor;
			denumireLabel.TextColor = inlucruLabelColor;
			cantitateLabel.TextColor = inlucruLabelColor;
			umLabel.TextColor = inlucruLabelColor;
			masaLabel.TextColor = inlucruLabelColor;

			anuleazaLblInLucru.IsVisible = true;
			anuleazaLblInLucru.TextColor = Colors.Red;
		}

		// Runs after the state colors so a quantity above 1 overrides the quantity text to black
		// on the highlight box; a quantity of 3 shows the box, 1 does not. A non-numeric quantity
		// makes Convert.ToInt32 throw.
		if (Convert.ToInt32(dr["cantitate"]) > 1)
        {
			boxCantitate.IsVisible = true;
			cantitateLabel.TextColor = Colors.Black;
        }
		else
        {
			boxCantitate.IsVisible = false;
		}

		Label specificatiiLabel = new()
		{
			Text = dr["specificatii"].ToString(),
			Margin = new Thickness(20 * Global.UIMultiplierWidth, 0 * Global.UIMultiplierHeight, 20 * Global.UIMultiplierWidth, 6 * Global.UIMultiplierHeight),
			StyleId = "labelSpecificatii",
            TextColor = Colors.Black,
		};

		// Scales the label's default font size by the width multiplier instead of setting a fixed
		// size.
		specificatiiLabel.FontSize *= Global.UIMultiplierWidth;

		// Hides the second row's text when specifications are empty or whitespace, so the star row
		// collapses.
		if (string.IsNullOrWhiteSpace(dr["specificatii"].ToString()))
			specificatiiLabel.IsVisible = false;

		// buttonMain spans all seven columns as the row background; the labels added after it are
		// drawn on top.
		newGrid.Add(buttonMain, 0, 0);
		newGrid.SetColumnSpan(buttonMain, 7);
		newGrid.Add(boxCantitate, 2, 0);
		newGrid.SetColumnSpan(boxCantitate, 1);
		newGrid.Add(oraLabel, 0, 0);
		newGrid.SetColumnSpan(oraLabel, 1);
		newGrid.Add(denumireLabel, 1, 0);
		newGrid.SetColumnSpan(denumireLabel, 1);
		newGrid.Add(cantitateLabel, 2, 0);
		newGrid.SetColumnSpan(cantitateLabel, 1);
		newGrid.Add(umLabel, 3, 0);
		newGrid.SetColumnSpan(umLabel, 1);
		newGrid.Add(masaLabel, 4, 0);
		newGrid.SetColumnSpan(masaLabel, 1);
		newGrid.Add(buttonInLucru, 5, 0);
		newGrid.SetColumnSpan(buttonInLucru, 1);
		newGrid.Add(buttonPreparat, 6, 0);
		newGrid.SetColumnSpan(buttonPreparat, 1);
		newGrid.Add(specificatiiLabel, 0, 1);
		newGrid.SetColumnSpan(specificatiiLabel, 7);

		// Added after the content so the selection bar draws over the background button.
		newGrid.Add(boxSelectat, 0, 0);
		newGrid.SetColumnSpan(boxSelectat, 1);

		newGrid.Add(anuleazaLblInLucru, 5, 0);
		newGrid.SetColumnSpan(anuleazaLblInLucru, 1);

		newGrid.Add(anuleazaLblPreparat, 6, 0);
		newGrid.SetColumnSpan(anuleazaLblPreparat, 1);

		return newGrid;
	}
}
