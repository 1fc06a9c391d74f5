/*
 * Builds, in code, the MAUI grids used as per-item action bars and as client rows on the tablet
 * order page. GetGridBaraEditare picks a button set from a BaraEditare value and wires each button
 * to a click handler of the page. GetGridModClient turns one client DataRow into a tappable
 * five-column row. Each call returns a new grid sized by the Global scale factors, and neither
 * method changes page state beyond attaching event handlers.
 */
using CommunityToolkit.Maui.Alerts;
using RentaRia.Classes;
using System.Data;
using System.Globalization;

namespace RentaRia.Pages
{
    public partial class Page_Comanda_Tableta : ContentPage
    {
        /// <summary>
        /// Returns a one-row bar whose buttons depend on be; every branch tests be on its own, and
        /// a value that matches no branch gives back an empty grid with only the margin set.
        /// </summary>
        private Grid GetGridBaraEditare(BaraEditare be)
        {
            // Margins are 8 left and right and 6 bottom, each scaled by the width or height factor
            // times Global.SizeMultiplier, so the bar keeps the same proportions across screen
            // sizes.
            Grid gridComenzi = new Grid() { RowSpacing = 0, ColumnSpacing = 2f * Global.UIMultiplierWidth, Margin = new Thickness(8f * Global.UIMultiplierWidth * Global.SizeMultiplier, 0f * Global.UIMultiplierHeight * Global.SizeMultiplier, 8f * Global.UIMultiplierWidth * Global.SizeMultiplier, 6 * Global.UIMultiplierHeight * Global.SizeMultiplier) };
            // Kept at 1, so it does not change any size below; every height, margin and font size
            // is still multiplied by it.
            float multiplier = 1f;
            // Compares against the enum's zero value through the literal 0, the only state that
            // offers add, subtract, specifications and delete.
            if (be == 0)
            {
                gridComenzi.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60 * multiplier * Global.UIMultiplierHeight) });
                // Star weights 0.2/0.2/0.4/0.2 give the Specificatii column twice the width of
                // each icon column; on a 500-unit-wide bar, ignoring spacing, that is 100, 100,
                // 200 and 100.
                gridComenzi.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.2f, GridUnitType.Star) });
                gridComenzi.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.2f, GridUnitType.Star) });
                gridComenzi.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.4f, GridUnitType.Star) });
                gridComenzi.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.2f, GridUnitType.Star) });

                Button buttonAdd = new Button()
                {
                    BackgroundColor = Colors.LightGray,
                    CornerRadius = 0
                };
                // Each lambda forwards the sender and event args unchanged, so the handler sees
                // the Button itself as the sender.
                buttonAdd.Clicked += (s, e) => buttonEditAdaugare_Clicked(s, e);
                // InputTransparent lets taps on the icon reach the button underneath; without it
                // the image would swallow the click over most of the cell.
                Image ImgAdd = new Image() { Source = "plus_add", Margin = new Thickness(22f * Global.UIMultiplierWidth * multiplier, 22f * Global.UIMultiplierHeight * multiplier), InputTransparent = true };

                Button buttonMinus = new Button()
                {
                    BackgroundColor = Colors.LightGray,
                    CornerRadius = 0,
                    Padding = new Thickness(22f)
                };
                buttonMinus.Clicked += (s, e) => buttonEditScadere_Clicked(s, e);
                Image ImgMinus = new Image() { Source = "minus_remove.png", Margin = new Thickness(22f * Global.UIMultiplierWidth * multiplier, 22f * Global.UIMultiplierHeight * multiplier), InputTransparent = true };

                Button buttonSpec = new Button()
                {
                    Text = "Specificatii",
                    BackgroundColor = Colors.LightGray,
                    FontAttributes = FontAttributes.Bold,
                    Padding = 1,
                    TextColor = Colors.Black,
                    FontSize = 13 * Global.UIMultiplierWidth * multiplier,
                    CornerRadius = 0
                };
                buttonSpec.Clicked += (s, e) => buttonEditSpecificatii_Clicked(s, e);

                Button buttonDelete = new Button()
                {
                    BackgroundColor = Colors.LightGray,
                    TextColor = Colors.Red,
                    CornerRadius = 0
                };
                buttonDelete.Clicked += (s, e) => buttonEditStergere_Clicked(s, e);
                Image ImgDelete = new Image() { Source = "elimina.png", Margin = new Thickness(22f * Global.UIMultiplierWidth * multiplier, 22f * Global.UIMultiplierHeight * multiplier), InputTransparent = true };

                // Each image is added after its button in the same cell so that it draws on top of
                // the button; adding them in the other order would hide the icon behind the
                // button.
                gridComenzi.Add(buttonAdd, 0, 0);
                gridComenzi.Add(ImgAdd, 0, 0);
                gridComenzi.Add(buttonMinus, 1, 0);
                gridComenzi.Add(ImgMinus, 1, 0);
                gridComenzi.Add(buttonSpec, 2, 0);
                gridComenzi.Add(buttonDelete, 3, 0);
                gridComenzi.Add(ImgDelete, 3, 0);
            }

            // Items in the Comandat and Preparat states get the same three buttons: mark as
            // served, specifications and cancel.
            if (be == BaraEditare.Comandat || be == BaraEditare.Preparat)
            {
                gridComenzi.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60 * multiplier * Global.UIMultiplierHeight) });
                // Weights 0.34/0.34/0.32 sum to 1, so the three buttons split the width almost
                // evenly.
                gridComenzi.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.34f, GridUnitType.Star) });
                gridComenzi.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.34f, GridUnitType.Star) });
                gridComenzi.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.32f, GridUnitType.Star) });

                Button buttonServit = new Button()
                {
                    Text = "Servit",
                    BackgroundColor = Colors.LightGray,
                    FontSize = 13 * Global.UIMultiplierWidth * multiplier,
                    TextColor = Color.FromArgb("678D58"),
                    CornerRadius = 0
                };
                buttonServit.Clicked += (s, e) => buttonEditServire_Clicked(s, e);

                Button buttonSpec = new Button()
                {
                    Text = "Specificatii",
                    BackgroundColor = Colors.LightGray,
                    TextColor = Colors.Black,
                    FontAttributes = FontAttributes.Bold,
                    Padding = 1,
                    FontSize = 13 * Global.UIMultiplierWidth * multiplier,
                    CornerRadius = 0
                };
                buttonSpec.Clicked += (s, e) => buttonEditSpecificatii_Clicked(s, e);

                Button buttonCancel = new Button()
                {
                    Text = "Anuleaza",
                    BackgroundColor = Colors.LightGray,
                    TextColor = Colors.DarkRed,
                    FontSize = 13 * Global.UIMultiplierWidth * multiplier,
                    CornerRadius = 0
                };
                buttonCancel.Clicked += (s, e) => buttonEditAnulare_Clicked(s, e);

                gridComenzi.Add(buttonServit, 0, 0);
                gridComenzi.Add(buttonSpec, 1, 0);
                gridComenzi.Add(buttonCancel, 2, 0);
            }

            // In the Servit state the Servit button is drawn filled green instead of with green
            // text, showing the current state.
            if (be == BaraEditare.Servit)
            {
                gridComenzi.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60 * multiplier * Global.UIMultiplierHeight) });
                gridComenzi.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5f, GridUnitType.Star) });
                gridComenzi.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5f, GridUnitType.Star) });

                Button buttonServit = new Button()
                {
                    Text = "Servit",
                    BackgroundColor = Color.FromArgb("678D58"),
                    TextColor = Colors.WhiteSmoke,
                    FontSize = 13 * Global.UIMultiplierWidth * multiplier,
                    CornerRadius = 0
                };
                // Unlike the Comandat/Preparat bar, tapping Servit here calls
                // buttonEditDeservire_Clicked rather than buttonEditServire_Clicked.
                buttonServit.Clicked += (s, e) => buttonEditDeservire_Clicked(s, e);

                Button buttonSpec = new Button()
                {
                    Text = "Specificatii",
                    BackgroundColor = Colors.LightGray,
                    TextColor = Colors.Black,
                    FontAttributes = FontAttributes.Bold,
                    Padding = 1,
                    FontSize = 13 * Global.UIMultiplierWidth * multiplier,
                    CornerRadius = 0
                };
                buttonSpec.Clicked += (s, e) => buttonEditSpecificatii_Clicked(s, e);

                gridComenzi.Add(buttonServit, 0, 0);
                gridComenzi.Add(buttonSpec, 1, 0);
            }

            // A Discount item offers only the cancel button.
            if (be == BaraEditare.Discount)
            {
                gridComenzi.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60 * multiplier * Global.UIMultiplierHeight) });
                // A single star column lets the cancel button fill the whole bar width.
                gridComenzi.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1f, GridUnitType.Star) });

                Button buttonCancel = new Button()
                {
                    Text = "Anuleaza",
                    BackgroundColor = Colors.LightGray,
                    TextColor = Colors.DarkRed,
                    FontSize = 13 * Global.UIMultiplierWidth * multiplier,
                    CornerRadius = 0
                };
                buttonCancel.Clicked += (s, e) => buttonEditAnulare_Clicked(s, e);

                gridComenzi.Add(buttonCancel, 0, 0);
            }

            // The grid is not added to any parent here; the caller must place it in the layout.
            return gridComenzi;
        }

        /// <summary>
        /// Builds one client row. A full-width button sits underneath five labels that show the
        /// row's name, fiscal code, discount, address and delegate columns.
        /// </summary>
        private Grid GetGridModClient(DataRow dr)
        {
            Grid gridClient = new Grid();
            // The five equal 0.25 star weights are relative to each other, so each column gets one
            // fifth of the width and not one quarter.
            gridClient.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25f, GridUnitType.Star) });
            gridClient.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25f, GridUnitType.Star) });
            gridClient.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25f, GridUnitType.Star) });
            gridClient.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25f, GridUnitType.Star) });
            gridClient.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25f, GridUnitType.Star) });
            gridClient.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1f, GridUnitType.Star) });

            Button buttonSelecteazaClient = new Button() { BackgroundColor = Colors.LightGray, CornerRadius = 0 };
            buttonSelecteazaClient.Clicked += (s, e) => buttonClientSelecteaza_Clicked(s, e);
            Label LabelDenumire = new Label()
            {
                Text = dr["denumire"].ToString(),
                Margin = new Thickness(10f * Global.UIMultiplierWidth, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
                FontAttributes = FontAttributes.Bold
            };
            // Multiplies the label's default font size by the width factor; the same step is
            // repeated for each label below.
            LabelDenumire.FontSize *= Global.UIMultiplierWidth;
            Label LabelCodFiscal = new Label()
            {
                Text = dr["cod_fiscal"].ToString(),
                Margin = new Thickness(0, 0, 10f, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                InputTransparent = true,
                LineBreakMode = LineBreakMode.NoWrap
            };
            LabelCodFiscal.FontSize *= Global.UIMultiplierWidth;
            // Commas become dots before the value is parsed with the invariant culture, so "12,5"
            // reads as 12.5. The decimal is then printed with the current culture, so the result
            // may show a comma again, as in "12,5%". An empty or non-numeric value makes
            // Convert.ToDecimal throw a FormatException.
            Label LabelDiscount = new Label()
            {
                Text = Convert.ToDecimal(dr["discount"].ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString() + "%",
                Margin = new Thickness(0, 0, 10f, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                InputTransparent = true,
                LineBreakMode = LineBreakMode.NoWrap
            };
            LabelDiscount.FontSize *= Global.UIMultiplierWidth;
            Label LabelAdresa = new Label()
            {
                Text = dr["adresa"].ToString(),
                Margin = new Thickness(0, 0, 10f, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                InputTransparent = true,
                LineBreakMode = LineBreakMode.WordWrap,
            };
            LabelAdresa.FontSize *= Global.UIMultiplierWidth;
            Label LabelDelegat = new Label()
            {
                Text = dr["delegat"].ToString(),
                Margin = new Thickness(0, 0, 10f, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                InputTransparent = true,
                LineBreakMode = LineBreakMode.WordWrap,
            };
            LabelDelegat.FontSize *= Global.UIMultiplierWidth;

            // The source DataRow is stored on the grid through an attached property, so the row
            // stays with the view that displays it.
            gridClient.SetValue(AttachedProperties.DataRowProperty, dr);
            // The button is added first, at cell 0,0, and then spans all five columns, so every
            // label drawn over it lies inside its tap area.
            gridClient.Add(buttonSelecteazaClient);
            gridClient.SetColumnSpan(buttonSelecteazaClient, 5);

            // All labels are InputTransparent, so a tap anywhere on the row reaches
            // buttonSelecteazaClient. NoWrap keeps the fiscal code and discount on one line, while
            // the address and delegate may wrap.
            gridClient.Add(LabelDenumire, 0, 0);
            gridClient.Add(LabelCodFiscal, 1, 0);
            gridClient.Add(LabelDiscount, 2, 0);
            gridClient.Add(LabelAdresa, 3, 0);
            gridClient.Add(LabelDelegat, 4, 0);

            return gridClient;
        }
    }
}
