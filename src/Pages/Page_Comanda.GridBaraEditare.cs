/*
 * Builds the order page's MAUI views: a row grid for each ordered item, a selector button for each
 * order, and an action bar whose buttons depend on an item's state. Each item row shows the name,
 * the formatted quantity, the line total and any notes. The row also stores its source order row,
 * an origin string, the state "Normal" and, when a catalogue row matches, that row, all as
 * attached properties. GetGridBaraEditare picks its layout from the enum value it receives, and
 * any value without a branch yields an empty grid.
 */
using RentaRia.Classes;
using System.Data;
using System.Globalization;
using static RentaRia.Classes.Global;
namespace RentaRia.Pages;

public partial class Page_Comanda
{
	/// <summary>
	/// Returns a two-row grid: a fixed 60-unit line holding name, quantity and price over a
	/// full-width tap button, and an auto-height line holding the notes. The drArticol argument is
	/// not read here.
	/// </summary>
	private Grid GetNewGridArticolComanda(DataRow drArticolComanda, DataRow drArticol, decimal cantitate, string origin)
	{
		var gridArticol = new Grid()
		{
			ColumnSpacing = 0,
			RowSpacing = 2,
		};
		// These attached properties let any code holding the grid get back to its source row,
		// origin and display state.
		gridArticol.SetValue(AttachedProperties.DataRowProperty, drArticolComanda);
		gridArticol.SetValue(AttachedProperties.OriginProperty, origin);
		gridArticol.SetValue(AttachedProperties.StateProperty, "Normal");

		gridArticol.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
		gridArticol.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }); // pentru specificatii

		// Star widths are relative, so the three columns split the width 60/20/20 between the
		// name, quantity and total.
		gridArticol.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
		gridArticol.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
		gridArticol.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });


		// The button is added first and spans all three columns of row 0, so it sits behind the
		// labels. Because the labels are InputTransparent, a tap anywhere on the line reaches this
		// button.
		var buttonEditare = new Button {Margin = new Thickness(5,0,5,0), Background = Colors.LightGray, CornerRadius = 0 };
		buttonEditare.Clicked += (s, e) => buttonDeschidereBaraEditare_Clicked(s, e);

		
		// The StyleId values ("Nume", "Cantitate", "Pret", "labelSpecificatii") tag each label so
		// it can be told apart from the others inside the row grid.
		var lblName = new Label { Text = drArticolComanda["denumire_articol"].ToString(), VerticalOptions = LayoutOptions.Center,Margin=new Thickness(20,0,5,0), InputTransparent = true , StyleId = "Nume" , TextColor = Colors.Black, FontAttributes=FontAttributes.Bold};
		lblName.FontSize = 14;
		// The quantity goes to text in the current culture, any comma becomes a dot, and the
		// result is parsed back with the invariant culture. It is then shown with two decimals.
		// For example, 2.5 becomes "2,5", then "2.5", then 2.5, and is shown as "2.50" (or "2,50"
		// under a comma culture).
		var lblCant = new Label { Text = Convert.ToDecimal(cantitate.ToString().Replace(",","."),CultureInfo.InvariantCulture).ToString("0.00"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, InputTransparent = true , StyleId = "Cantitate", TextColor = Colors.Black, FontAttributes = FontAttributes.Bold , LineBreakMode = LineBreakMode.NoWrap };
		lblCant.FontSize = 14;
		// The line total is the VAT-inclusive unit price column, read the same comma-to-dot way,
		// times the quantity. For example, "12,5" × 2 = 25, shown as "25.00".
		var lblPret = new Label { Text = (Convert.ToDecimal(drArticolComanda["pret_tva"].ToString().Replace(",",".") , CultureInfo.InvariantCulture) * cantitate).ToString("0.00") , VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, InputTransparent = true, StyleId = "Pret"  , TextColor = Colors.Black, FontAttributes = FontAttributes.Bold , LineBreakMode = LineBreakMode.NoWrap};
		lblPret.FontSize = 14;

		// A narrow accent bar is created hidden. It is later added with no row or column, so it
		// lands in cell (0,0) at the left edge of the name cell.
		var boxview = new BoxView { Color = Colors.CornflowerBlue, WidthRequest = 5.5, HorizontalOptions=LayoutOptions.Start, IsVisible =false , CornerRadius=new CornerRadius(3,0,3,0), Margin=new Thickness(0,1,0,1) };

		var lblSpecificatii = new Label { Margin = new Thickness(16, 4, 16, 4) , StyleId = "labelSpecificatii" , TextColor = Colors.Black, VerticalTextAlignment = TextAlignment.Center };
		lblSpecificatii.Text = drArticolComanda["specificatii"].ToString();
		// Makes the notes text one point larger than the label's default size.
		lblSpecificatii.FontSize = lblSpecificatii.FontSize + 1;
		Grid.SetColumnSpan(lblSpecificatii, 3);
		// Notes that are empty or only whitespace hide the label, so the auto-height row collapses
		// to nothing.
		if (string.IsNullOrWhiteSpace(drArticolComanda["specificatii"].ToString()))
			lblSpecificatii.IsVisible = false;

		var boxviewSpecificatii = new BoxView { CornerRadius = new CornerRadius(2, 2, 2, 2), IsVisible = false, Color = Colors.LightGray, HeightRequest = 10, Margin = new Thickness(8, 0, 8, 4), Opacity = 0.4 };
		// This branch runs when the notes label has text. Its Height is not measured yet at this
		// point, so the copied value is not a real layout height.
		if (!string.IsNullOrEmpty(lblSpecificatii.Text))
		{
			boxviewSpecificatii.IsVisible = true;
			boxviewSpecificatii.HeightRequest = lblSpecificatii.Height;
		}

		// Finds the catalogue row whose cod equals the item's code. The code is trimmed, and each
		// single quote is doubled so the value stays inside the filter's string literal; for
		// example, O'K becomes 'O''K'. FirstOrDefault gives null when nothing matches, and then
		// the secondary property is left unset.
		var drArticol2 = DatabaseCache.DtArticole.Select("cod = '" + drArticolComanda["cod_articol"].ToString().Trim().Replace("'", "''") +"'").FirstOrDefault();
		if (drArticol2 is not null)
			gridArticol.SetValue(AttachedProperties.SecondaryDataRowProperty, drArticol2);

		// Adding order sets the layering: the button at the bottom, the labels above it, and the
		// accent bar on top.
		gridArticol.Add(buttonEditare);
		gridArticol.SetColumnSpan(buttonEditare, 3);
		gridArticol.Add(lblName, 0, 0);
		gridArticol.Add(lblCant, 1, 0);
		gridArticol.Add(lblPret, 2, 0);
		// The notes label goes in the auto-height row under the name, quantity and total.
		gridArticol.Add(lblSpecificatii, 0, 1);
		gridArticol.Add(boxview);

		return gridArticol;
	}

	/// <summary>
	/// Builds one order selector. The order id goes into ClassId as text, and its height is 60
	/// scaled by both the size and height multipliers.
	/// </summary>
	private Grid GetGridOptiunePickerComanda(string text, int idComanda, bool comandaCurenta)
	{
		var gridButton = new Grid { HeightRequest = 60 * Global.SizeMultiplier * Global.UIMultiplierHeight };

		var buttonComanda = new Button { Text = text, Background = Colors.LightGray, TextColor = Colors.Black, ClassId = idComanda.ToString() , Margin = new Thickness(Global.UIMultiplierWidth * 3f, Global.UIMultiplierHeight * 3f), CornerRadius = 0};
		buttonComanda.FontSize = 14;
		buttonComanda.Clicked += (s, e) => buttonSchimbareComanda_Clicked(s, e);
		// The current order gets a theme colour, white text, and later a 7-unit margin instead of
		// 3, so its button looks inset within its cell.
		if (comandaCurenta)
		{
			buttonComanda.Background = Global.TryGetColor("Saga");
			buttonComanda.TextColor = Colors.White;
		}
		gridButton.Add(buttonComanda, 0, 0);
		if (comandaCurenta)
			buttonComanda.Margin = new Thickness(Global.UIMultiplierWidth * 7f, Global.UIMultiplierHeight * 7f);

		return gridButton;
	}

	

	/// <summary>
	/// Returns the action bar for one item state. Its outer margin is 8 on the sides and 6 at the
	/// bottom, scaled by the UI and size multipliers, with no top margin.
	/// </summary>
	private Grid GetGridBaraEditare(EBaraEditare be)
	{
		var gridBaraEdit = new Grid { Margin = new Thickness(8 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0 * Global.UIMultiplierHeight * Global.SizeMultiplier, 8 * Global.UIMultiplierWidth * Global.SizeMultiplier, 6 * Global.UIMultiplierHeight * Global.SizeMultiplier), RowSpacing = 0, ColumnSpacing = 2, };
		// The fixed local factor of 2 doubles the bar's row height and font sizes. At multiplier 1
		// the row is 60 × 2 = 120 and the font is 13 × 2 = 26.
		float sizeMultiplierLocal = 2;

		// A normal item gets add, subtract, notes and delete buttons. The notes column has weight
		// .4, which makes it twice as wide as each of the others.
		if (be == EBaraEditare.Normal)
		{
			gridBaraEdit.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60 * (sizeMultiplierLocal) * Global.UIMultiplierHeight) });
			gridBaraEdit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
			gridBaraEdit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
			gridBaraEdit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.4, GridUnitType.Star) });
			gridBaraEdit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });

			var buttonAdauga = new Button { Background = Colors.LightGray , CornerRadius = 0 };
			buttonAdauga.Clicked += (s, e) => buttonEditAdauga_Clicked(s, e);
			// The icons sit in the same cells as their buttons and are InputTransparent, so taps
			// fall through to the buttons. Each 17 × 2 margin per side shrinks the icon inside its
			// cell.
			var imageAdauga = new Image() { Source = "plus_add" , Margin=  new Thickness(17 * Global.UIMultiplierWidth * sizeMultiplierLocal, 17 * Global.UIMultiplierHeight * sizeMultiplierLocal), InputTransparent=true };

			var buttonScade = new Button {Background= Colors.LightGray , CornerRadius = 0 };
			buttonScade.Clicked += (s, e) => buttonEditScade_Clicked(s, e);
			var imageScade = new Image() { Source = "minus_remove.png" , Margin =  new Thickness(17 * Global.UIMultiplierWidth * sizeMultiplierLocal, 17 * Global.UIMultiplierHeight * sizeMultiplierLocal), InputTransparent = true };

			var buttonSpecificatii = new Button {Background = Colors.LightGray , CornerRadius = 0, Text = "Specificatii" , TextColor = Colors.Black , FontAttributes=FontAttributes.Bold, Padding = 1 , FontSize = 13 * Global.UIMultiplierWidth * sizeMultiplierLocal};
			buttonSpecificatii.Clicked += (s, e) => buttonEditSpecificatii_Clicked(s, e);

			var buttonSterge = new Button {Background = Colors.LightGray , CornerRadius = 0, ImageSource = "elimina.png" };
			buttonSterge.Clicked += (s, e) => buttonEditStergere_Clicked(s, e);
			var imageSterge = new Image() { Source = "elimina.png" , Margin = new Thickness(22 * Global.UIMultiplierWidth * sizeMultiplierLocal, 22 * Global.UIMultiplierHeight * sizeMultiplierLocal), InputTransparent = true };

			gridBaraEdit.Add(buttonAdauga, 0, 0);
			gridBaraEdit.Add(imageAdauga, 0, 0);
			gridBaraEdit.Add(buttonScade, 1, 0);
			gridBaraEdit.Add(imageScade, 1, 0);
			gridBaraEdit.Add(buttonSpecificatii, 2, 0);
			gridBaraEdit.Add(buttonSterge, 3, 0);
			gridBaraEdit.Add(imageSterge, 3, 0);

			return gridBaraEdit;
		}

		// Ordered and prepared items share one bar: served, notes and cancel, in columns weighted
		// .34, .34 and .32.
		if (be == EBaraEditare.Comandat || be == EBaraEditare.Preparat)
		{
			gridBaraEdit.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60 * (sizeMultiplierLocal) * Global.UIMultiplierHeight) });
			gridBaraEdit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.34, GridUnitType.Star) });
			gridBaraEdit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.34, GridUnitType.Star) });
			gridBaraEdit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.32, GridUnitType.Star) });

			var buttonServit = new Button { Text = "Servit", Background = Colors.LightGray , FontSize = 13 * Global.UIMultiplierWidth * sizeMultiplierLocal , CornerRadius = 0 , TextColor = Colors.Green };
			buttonServit.Clicked += (s, e) => buttonEditServire_Clicked(s, e);

			var buttonSpecificatii = new Button { Text = "Specificatii", Background = Colors.LightGray, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold, Padding = 1, CornerRadius = 0, FontSize = 13 * Global.UIMultiplierWidth * sizeMultiplierLocal };
			buttonSpecificatii.Clicked += (s, e) => buttonEditSpecificatii_Clicked(s, e);

			var buttonAnuleaza = new Button { Text = "Anuleaza", Background = Colors.LightGray, TextColor = Colors.Red , CornerRadius = 0, FontSize = 13 * Global.UIMultiplierWidth * sizeMultiplierLocal };
			buttonAnuleaza.Clicked += (s, e) => buttonEditAnulare_Clicked(s, e);

			gridBaraEdit.Add(buttonServit, 0, 0);
			gridBaraEdit.Add(buttonSpecificatii, 1, 0);
			gridBaraEdit.Add(buttonAnuleaza, 2, 0);
			return gridBaraEdit;
		}

		// For a served item, the "Servit" button runs a different handler,
		// buttonEditDeServire_Clicked, and gets a filled background. Notes sits beside it in an
		// equal half.
		if (be == EBaraEditare.Servit)
		{
			gridBaraEdit.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60 * (sizeMultiplierLocal) * Global.UIMultiplierHeight) });
			gridBaraEdit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });
			gridBaraEdit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) });

			var buttonServit = new Button { Text = "Servit", TextColor = Colors.WhiteSmoke, FontSize = 13 * Global.UIMultiplierWidth * sizeMultiplierLocal , Background = Color.FromArgb("678D58") , CornerRadius = 0};
			buttonServit.Clicked += (s, e) => buttonEditDeServire_Clicked(s, e);

			var buttonSpecificatii = new Button {Text = "Specificatii", Background = Colors.LightGray , TextColor = Colors.Black, FontAttributes = FontAttributes.Bold, Padding = 1 , FontSize = 13 * Global.UIMultiplierWidth * sizeMultiplierLocal , CornerRadius = 0};
			buttonSpecificatii.Clicked += (s, e) => buttonEditSpecificatii_Clicked(s, e);

			gridBaraEdit.Add(buttonServit, 0, 0);
			gridBaraEdit.Add(buttonSpecificatii, 1, 0);
			return gridBaraEdit;
		}

		// A discount line offers only a cancel button, which spans the full width.
		if (be == EBaraEditare.Discount)
		{
			gridBaraEdit.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60 * (sizeMultiplierLocal) * Global.UIMultiplierHeight) });
			gridBaraEdit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


			var buttonAnuleaza = new Button { Text = "Anuleaza", Background = Colors.LightGray, TextColor = Colors.Red, FontSize = 13 * Global.UIMultiplierWidth * sizeMultiplierLocal , CornerRadius = 0};
			buttonAnuleaza.Clicked += (s, e) => buttonEditAnulare_Clicked(s, e);


			gridBaraEdit.Add(buttonAnuleaza, 0, 0);

			return gridBaraEdit;
		}

		// Any other enum value returns the grid with only its margin and spacing set, with no
		// rows, columns or buttons.
		return gridBaraEdit;
	}
}
