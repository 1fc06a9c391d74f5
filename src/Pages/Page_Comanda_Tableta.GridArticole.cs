/*
 * Builds the on-screen row for one order item as a Grid. The top row holds the name, quantity and
 * line total over a full-width button, and an auto-height second row holds the specifications
 * text. GetGridArticolComanda builds rows for items already on the order, colouring them and
 * setting a state string from the row's status columns. GetNewGridArticolComanda builds rows for
 * newly added items and leaves them in the "Normal" state. Both attach the order DataRow, an
 * origin string, the state string and, when one is found in DatabaseCache.DtArticole, a catalog
 * DataRow to the Grid as attached properties. Both route taps on the row to
 * buttonDeschidereBaraEditare_Clicked.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using Plugin.Settings;
using RentaRia.Classes;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    /// <summary>
    /// The quantity shown and priced comes from the cantitate parameter, while the row's own
    /// cantitate column is read only for the zero-quantity check below; each column name read here
    /// must exist in the DataRow's table or the indexer throws.
    /// </summary>
    private Grid GetGridArticolComanda(DataRow drArticolComanda, decimal cantitate, string origin)
    {
        Grid gridAcDetails = new Grid
        {
            ColumnSpacing = 0,
            RowSpacing = 2 * Global.UIMultiplierHeight * Global.SizeMultiplier
        };

        // Storing the source row, origin and state on the Grid itself lets any handler that
        // receives this Grid, or one of its children, read them back without a separate lookup.
        gridAcDetails.SetValue(AttachedProperties.DataRowProperty,
            drArticolComanda);

        gridAcDetails.SetValue(AttachedProperties.OriginProperty,
            origin);

        // The state starts at "Normal", and the checks below overwrite it in sequence, so the last
        // matching check decides the final value.
        gridAcDetails.SetValue(AttachedProperties.StateProperty,
           "Normal");

        // The top row has a fixed height; for example, with SizeMultiplier 1 and
        // UIMultiplierHeight 1.5 it is 90 units tall, while the second row sizes itself to the
        // specifications content.
        gridAcDetails.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(60 * Global.SizeMultiplier * Global.UIMultiplierHeight)
        });

        gridAcDetails.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(1, GridUnitType.Auto)
        });

        // The star weights 0.6, 0.2 and 0.2 split the width 60/20/20 between name, quantity and
        // price.
        gridAcDetails.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(0.6, GridUnitType.Star)
        });
        gridAcDetails.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(0.2, GridUnitType.Star)
        });
        gridAcDetails.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(0.2, GridUnitType.Star)
        });

        // This left-edge marker is created hidden, and nothing in this method makes it visible; it
        // is added last so it draws above the other children in cell 0,0.
        var boxViewState = new BoxView
        {
            Color = Colors.CornflowerBlue,
            WidthRequest = 5 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            HorizontalOptions = LayoutOptions.Start,
            IsVisible = false,
            CornerRadius = new CornerRadius(3 * Global.UIMultiplierWidth, 0, 3 * Global.UIMultiplierWidth, 0),
            Margin = new Thickness(0, 1 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, 1 * Global.UIMultiplierHeight * Global.SizeMultiplier)
        };

        // The button is added first and spans all three columns, so it sits underneath the labels;
        // the labels are InputTransparent, so taps on them reach the button.
        var buttonResize = new Button
        {
            Margin = new Thickness(5 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0, 5 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0),
            Padding = new Thickness(0),
            BackgroundColor = Colors.LightGray,
            CornerRadius = 0
        };
        // The sender passed on is this button, whose parent is the Grid carrying the attached
        // properties.
        buttonResize.Clicked += (s, e) => buttonDeschidereBaraEditare_Clicked(s, e);

        var labelNume = new Label
        {
            Text = drArticolComanda["denumire_articol"].ToString(),
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(20 * Global.SizeMultiplier * Global.UIMultiplierWidth, 0,
                5 * Global.SizeMultiplier * Global.UIMultiplierWidth, 0),
            InputTransparent = true,
            StyleId = "Nume",
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold
        };
        // The font size is scaled from the label's default size; for example, 14 with
        // UIMultiplierWidth 1.2 and SizeMultiplier 1 becomes 16.8.
        labelNume.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

        // The decimal goes through text with any comma turned into a dot and is then parsed
        // invariantly, so 2.5 printed as "2,5" becomes "2.5" and is displayed as "2.50".
        var labelCantitate = new Label
        {
            Text = Convert.ToDecimal(cantitate.ToString().Replace(",", "."), CultureInfo.InvariantCulture)
                .ToString("0.00"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            InputTransparent = true,
            StyleId = "Cantitate",
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.NoWrap
        };
        labelCantitate.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

        // The line total is the VAT-inclusive unit price times the quantity; for example, a
        // pret_tva of "12,50" becomes 12.50, and times 2 it shows "25.00".
        var labelPret = new Label
        {
            Text = (Convert.ToDecimal(drArticolComanda["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) *
                    cantitate).ToString("0.00"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            InputTransparent = true,
            StyleId = "Pret",
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.NoWrap
        };
        labelPret.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

        // The specifications label goes in row 1 and spans all three columns.
        var labelSpecificatii = new Label
        {
            Text = drArticolComanda["specificatii"].ToString(),
            Margin = new Thickness(16 * Global.UIMultiplierWidth * Global.SizeMultiplier,
                4 * Global.UIMultiplierHeight * Global.SizeMultiplier,
                16 * Global.UIMultiplierWidth * Global.SizeMultiplier,
                8 * Global.UIMultiplierHeight * Global.SizeMultiplier),
            StyleId = "labelSpecificatii",
            TextColor = Colors.Black,
            VerticalTextAlignment = TextAlignment.Center
        };
        labelSpecificatii.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

        // A null column gives DBNull, whose ToString is empty, so the label is hidden both for
        // missing and for blank specifications.
        if (string.IsNullOrWhiteSpace(drArticolComanda["specificatii"].ToString()))
            labelSpecificatii.IsVisible = false;

        var boxViewSpecificatii = new BoxView
        {
            Color = Colors.LightGray,
            CornerRadius = new CornerRadius(2 * Global.UIMultiplierWidth, //TopLeft radius
                2 * Global.UIMultiplierHeight, //TopRight radius
                2 * Global.UIMultiplierWidth, //BottomLeft radius
                2 * Global.UIMultiplierHeight), //BottomRight radius
            Opacity = 0.4,
            IsVisible = false,
            HeightRequest = 0,
            Margin = new Thickness(8 * Global.UIMultiplierWidth * Global.SizeMultiplier,
                0 * Global.UIMultiplierHeight * Global.SizeMultiplier,
                8 * Global.UIMultiplierWidth * Global.SizeMultiplier,
                4 * Global.UIMultiplierHeight * Global.SizeMultiplier)
        };

        // The grey background box is shown only when there is specification text, and its height
        // request is the label's current Height scaled by the UI multipliers.
        if (!string.IsNullOrEmpty(labelSpecificatii.Text))
        {
            boxViewSpecificatii.IsVisible = true;
            boxViewSpecificatii.HeightRequest = labelSpecificatii.Height * Global.UIMultiplierHeight * Global.SizeMultiplier;
        }

        gridAcDetails.SetValue(AttachedProperties.StateProperty, "Normal");

        // The quantity is compared as text, so only a value whose ToString is exactly "0" greys
        // the row and sets the state to "Nul".
        if (drArticolComanda["cantitate"].ToString() == "0")
        {
            labelNume.TextColor = Colors.Gray;
            labelCantitate.TextColor = Colors.Gray;
            labelPret.TextColor = Colors.Gray;
            gridAcDetails.SetValue(AttachedProperties.StateProperty, "Nul");
        }

        // This check runs after the zero-quantity check, so an ordered row turns blue and
        // "Comandat" even if it was grey.
        if (drArticolComanda["comandat"].ToString() == "1")
        {
            labelNume.TextColor = Color.FromArgb("255C99");
            labelCantitate.TextColor = Color.FromArgb("255C99");
            labelPret.TextColor = Color.FromArgb("255C99");
            gridAcDetails.SetValue(AttachedProperties.StateProperty, "Comandat");
        }

        // Within this chain, servit beats preparat, which beats data_inlucru; for example, a row
        // with comandat 1 and servit 1 ends green with the state "Servit".
        if (drArticolComanda["servit"].ToString() == "1")
        {
            labelNume.TextColor = Color.FromArgb("678D58");
            labelCantitate.TextColor = Color.FromArgb("678D58");
            labelPret.TextColor = Color.FromArgb("678D58");
            gridAcDetails.SetValue(AttachedProperties.StateProperty, "Servit");
        }
        else if (drArticolComanda["preparat"].ToString() == "1")
        {
            labelNume.TextColor = Colors.Purple;
            labelCantitate.TextColor = Colors.Purple;
            labelPret.TextColor = Colors.Purple;
            gridAcDetails.SetValue(AttachedProperties.StateProperty, "Preparat");
        }
        else if (drArticolComanda["data_inlucru"] != DBNull.Value)
        {
            // A non-null data_inlucru only turns the text orange-brown and leaves the state from
            // the earlier checks unchanged.
            labelNume.TextColor = Color.FromArgb("bf4c00");
            labelCantitate.TextColor = Color.FromArgb("bf4c00");
            labelPret.TextColor = Color.FromArgb("bf4c00");
        }

        // Insertion order sets the drawing order: the button is at the bottom, then the labels,
        // then the specifications box before its label so the text stays on top, and the state
        // marker last; Add without a row or column places a view at 0,0.
        gridAcDetails.Add(buttonResize);
        Grid.SetColumnSpan(buttonResize, 3);
        gridAcDetails.Add(labelNume, 0, 0);
        gridAcDetails.Add(labelCantitate, 1, 0);
        gridAcDetails.Add(labelPret, 2, 0);
        gridAcDetails.Add(boxViewSpecificatii, 0, 1);
        Grid.SetColumnSpan(boxViewSpecificatii, 3);
        gridAcDetails.Add(labelSpecificatii, 0, 1);
        Grid.SetColumnSpan(labelSpecificatii, 3);
        gridAcDetails.Add(boxViewState);

        // Any trimmed value other than "0" marks the row as cancelled, and that includes the empty
        // text produced by a null column.
        if (drArticolComanda["anulat"].ToString().Trim() != "0")
        {
            // Thickness(horizontal, vertical) leaves a thin strike line; with all multipliers at
            // 1, the 60-unit row minus 28 units at the top and at the bottom gives a 4-unit red
            // bar through the middle of row 0.
            var boxViewLine = new BoxView
            {
                Color = Colors.Red,
                Opacity = 0.8,
                Margin = new Thickness(
                    4 * Global.UIMultiplierWidth,
                    28 * Global.UIMultiplierHeight * Global.SizeMultiplier)
            };

            gridAcDetails.Add(boxViewLine);
            Grid.SetColumnSpan(boxViewLine, 3);

            labelNume.Opacity = 0.5;
            labelCantitate.Opacity = 0.5;
            labelPret.Opacity = 0.5;
            
            gridAcDetails.SetValue(AttachedProperties.StateProperty, "Anulat");
        }

        // The name test is case-sensitive Contains, and it runs after the status and cancel
        // checks, so a DISCOUNT or BACSIS row always ends orange with its own state, even when it
        // is cancelled or served.
        if (drArticolComanda["denumire_articol"].ToString().Trim().Contains("DISCOUNT"))
        {
            labelNume.TextColor = Colors.DarkOrange;
            labelCantitate.TextColor = Colors.DarkOrange;
            labelPret.TextColor = Colors.DarkOrange;
            gridAcDetails.SetValue(AttachedProperties.StateProperty, "Discount");
        }
        else if (drArticolComanda["denumire_articol"].ToString().Trim().Contains("BACSIS"))
        {
            labelNume.TextColor = Colors.DarkOrange;
            labelCantitate.TextColor = Colors.DarkOrange;
            labelPret.TextColor = Colors.DarkOrange;
            gridAcDetails.SetValue(AttachedProperties.StateProperty, "Bacsis");
        }

        else
        {
            // Single quotes in the code are doubled for the DataTable filter syntax, so the code
            // O'X becomes cod = 'O''X'; the first match is used, and with no match the secondary
            // property stays unset.
            var drSecondary = DatabaseCache.DtArticole
            .Select($"cod = '{drArticolComanda["cod_articol"].ToString().Trim().Replace("'", "''")}'")
            .FirstOrDefault();

            if (drSecondary != null)
            {
                gridAcDetails.SetValue(AttachedProperties.SecondaryDataRowProperty, drSecondary);
            }
        }

        return gridAcDetails;
    }

    /// <summary>
    /// Builds a row with the same structure as GetGridArticolComanda but without status colouring
    /// or a cancel line, with an empty hidden specifications label, and with the catalog lookup
    /// made for every item, whatever its name.
    /// </summary>
    private Grid GetNewGridArticolComanda(DataRow drArticolComanda, DataRow drArticol, decimal cantitate, string origin)
    {
        Grid gridAcDetails = new Grid
        {
            ColumnSpacing = 0,
            RowSpacing = 2 * Global.UIMultiplierHeight * Global.SizeMultiplier
        };

        gridAcDetails.SetValue(AttachedProperties.DataRowProperty,
            drArticolComanda);

        gridAcDetails.SetValue(AttachedProperties.OriginProperty,
            origin);

        gridAcDetails.SetValue(AttachedProperties.StateProperty,
            "Normal");

        gridAcDetails.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(60 * Global.SizeMultiplier * Global.UIMultiplierHeight)
        });

        gridAcDetails.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(1, GridUnitType.Auto)
        });

        gridAcDetails.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(0.6, GridUnitType.Star)
        });
        gridAcDetails.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(0.2, GridUnitType.Star)
        });
        gridAcDetails.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(0.2, GridUnitType.Star)
        });

        var boxViewState = new BoxView
        {
            Color = Colors.CornflowerBlue,
            WidthRequest = 5 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            HorizontalOptions = LayoutOptions.Start,
            IsVisible = false,
            CornerRadius = new CornerRadius(3 * Global.UIMultiplierWidth, 0, 3 * Global.UIMultiplierWidth, 0),
            Margin = new Thickness(0, 1 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0,
                1 * Global.UIMultiplierHeight * Global.SizeMultiplier)
        };

        var buttonResize = new Button
        {
            Margin = new Thickness(5 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0,
                5 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0),
            BackgroundColor = Colors.LightGray,
            CornerRadius = 0
        };
        buttonResize.Clicked += (s, e) => buttonDeschidereBaraEditare_Clicked(s, e);

        var labelNume = new Label
        {
            Text = drArticolComanda["denumire_articol"].ToString(),
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(20 * Global.SizeMultiplier * Global.UIMultiplierWidth, 0,
                5 * Global.SizeMultiplier * Global.UIMultiplierWidth, 0),
            InputTransparent = true,
            StyleId = "Nume",
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold
        };
        labelNume.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

        var labelCantitate = new Label
        {
            Text = Convert.ToDecimal(cantitate.ToString().Replace(",", "."), CultureInfo.InvariantCulture)
                .ToString("0.00"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            InputTransparent = true,
            StyleId = "Cantitate",
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.NoWrap
        };
        labelCantitate.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

        var labelPret = new Label
        {
            Text = (Convert.ToDecimal(drArticolComanda["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) *
                    cantitate).ToString("0.00"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            InputTransparent = true,
            StyleId = "Pret",
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.NoWrap
        };
        labelPret.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

        // The margins here scale only by the UI multipliers and not by SizeMultiplier, unlike in
        // the first builder.
        var labelSpecificatii = new Label
        {
            Margin = new Thickness(16 * Global.UIMultiplierWidth,
                4 * Global.UIMultiplierHeight,
                16 * Global.UIMultiplierWidth,
                8 * Global.UIMultiplierHeight),
            StyleId = "labelSpecificatii",
            TextColor = Colors.Black,
            VerticalTextAlignment = TextAlignment.Center,
            IsVisible = false
        };
        labelSpecificatii.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

        var boxViewSpecificatii = new BoxView
        {
            Color = Colors.LightGray,
            CornerRadius = new CornerRadius(2 * Global.UIMultiplierWidth, //TopLeft radius
                2 * Global.UIMultiplierHeight, //TopRight radius
                2 * Global.UIMultiplierWidth, //BottomLeft radius
                2 * Global.UIMultiplierHeight), //BottomRight radius
            Opacity = 0.4,
            IsVisible = false,
            HeightRequest = 0,
            Margin = new Thickness(8 * Global.UIMultiplierWidth,
                0 * Global.UIMultiplierHeight,
                8 * Global.UIMultiplierWidth,
                4 * Global.UIMultiplierHeight)
        };

        //Secondary DataRow from DatabaseCache
        var drSecondary = DatabaseCache.DtArticole
            .Select($"cod = '{drArticolComanda["cod_articol"].ToString().Trim().Replace("'", "''")}'")
            .FirstOrDefault();

        // The lookup is the same as in the first builder; with no match, SecondaryDataRowProperty
        // is left unset on this Grid.
        if (drSecondary != null)
        {
            gridAcDetails.SetValue(AttachedProperties.SecondaryDataRowProperty, drSecondary);
        }

        // The children are added in the same order as in GetGridArticolComanda, so both kinds of
        // row have the same layering and StyleIds.
        gridAcDetails.Add(buttonResize);
        Grid.SetColumnSpan(buttonResize, 3);
        gridAcDetails.Add(labelNume, 0, 0);
        gridAcDetails.Add(labelCantitate, 1, 0);
        gridAcDetails.Add(labelPret, 2, 0);
        gridAcDetails.Add(boxViewSpecificatii, 0, 1);
        Grid.SetColumnSpan(boxViewSpecificatii, 3);
        gridAcDetails.Add(labelSpecificatii, 0, 1);
        Grid.SetColumnSpan(labelSpecificatii, 3);
        gridAcDetails.Add(boxViewState);

        // The state stays "Normal" because no status checks run for a new row.
        return gridAcDetails;
    }
}
