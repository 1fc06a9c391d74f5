/*
 * Builds one single-row Grid per DataRow for the report lists on Page_Rapoarte, with a full-width
 * light-gray Button drawn beneath input-transparent Labels so that a tap anywhere on the row
 * reaches the button. GetGridSituatieComenzi and GetGridIncasari make a three-column row for the
 * narrow layout and attach the row to the button for buttonDeschideComandaDetalii_Clicked, while
 * GetGridSituatieComenzi_Tableta makes a ten-column row whose widths follow the header column
 * definitions and whose sizes scale with Global multipliers. Names are looked up by code in
 * dtOspatari and dtMese, and an unmatched code leaves the label empty.
 */
using Microsoft.Maui.Controls;
using RentaRia.Classes;
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using System.Globalization;

namespace RentaRia.Pages;

public partial class Page_Rapoarte : ContentPage
{
    #region GRID GENERATION

    /// <summary>
    /// Builds the narrow-layout row from data_comanda, cod_masa and cod_ospatar, showing the date,
    /// the raw table code and the name looked up from dtOspatari.
    /// </summary>
    private Grid GetGridSituatieComenzi(DataRow dr)
    {
        // Star widths 0.5/0.25/0.25 split the width 2:1:1, so on a 400-unit-wide row the columns
        // get 200, 100 and 100.
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        
        // DataTable.Select takes a filter expression built from the code's text, and
        // FirstOrDefault yields null when no row has that cod, which the label below turns into
        // empty text.
        var ospatar = dtOspatari.Select($"cod = {dr["cod_ospatar"]}").FirstOrDefault();

        var btnBlank = new Button
        {
            BackgroundColor = Colors.LightGray,
            HeightRequest = 60,
            Margin = new Thickness(3, 3, 0, 3),
            CornerRadius = 0
        };
        // The DataRow rides on the button as an attached property so the shared click handler can
        // read which row was tapped from the sender.
        btnBlank.SetValue(AttachedProperties.DataRowProperty, dr);
        btnBlank.Clicked += (s, e) => buttonDeschideComandaDetalii_Clicked(s, e);

        // Convert.ToDateTime turns the column into a DateTime, shown as day.month.year and 24-hour
        // time.
        var lblDataOra = new Label
        {
            Text = Convert.ToDateTime(dr["data_comanda"]).ToString("dd.MM.yyyy HH:mm"),
            Margin = new Thickness(10, 0, 0, 0),
            InputTransparent = true,
            FontSize = 14,
            TextColor = Colors.Black,
            VerticalTextAlignment = TextAlignment.Center
        };

        var lblMasa = new Label
        {
            Text = dr["cod_masa"].ToString(),
            InputTransparent = true,
            FontSize = 14,
            TextColor = Colors.Black,
            VerticalTextAlignment = TextAlignment.Center
        };

        var lblOspatar = new Label
        {
            Text = ospatar == null ? string.Empty : ospatar["nume"].ToString(),
            InputTransparent = true,
            FontSize = 14,
            TextColor = Colors.Black,
            VerticalTextAlignment = TextAlignment.Center
        };

        // The button goes in first and spans all three columns so it sits under the labels added
        // after it, and InputTransparent on each label passes taps down to it.
        grid.Add(btnBlank, 0 ,0);
        grid.SetColumnSpan(btnBlank, 3);
        grid.Add(lblDataOra, 0, 0);
        grid.Add(lblMasa,1 ,0);
        grid.Add(lblOspatar, 2, 0);

        return grid;
    }

    /// <summary>
    /// Builds the tablet row for the same order data, with one label per header column from date
    /// through total.
    /// </summary>
    private Grid GetGridSituatieComenzi_Tableta(DataRow dr)
    {
        var grid = new Grid();
        // Widths are copied from the header column definitions so each cell lines up under its
        // header; the fifth column is instead a 1-star column that takes the width left over by
        // the others.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = coldefTableSCHeader01.Width });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = coldefTableSCHeader02.Width });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = coldefTableSCHeader03.Width });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = coldefTableSCHeader04.Width });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = coldefTableSCHeader06.Width });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = coldefTableSCHeader07.Width });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = coldefTableSCHeader08.Width });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = coldefTableSCHeader09.Width });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = coldefTableSCHeader10.Width });

        // Row height is 60 scaled by both the height and size multipliers, while the button below
        // uses 55 scaled by the height multiplier only.
        grid.RowDefinitions.Add(new RowDefinition { Height = 60 * Global.UIMultiplierHeight * Global.SizeMultiplier });

        var ospatar = dtOspatari.Select($"cod = {dr["cod_ospatar"]}").FirstOrDefault();

        // The margin applies 3 units scaled by the width multiplier on left and right and 3 units
        // scaled by the height multiplier on top and bottom.
        var btnBlank = new Button
        {
            BackgroundColor = Colors.LightGray,
            HeightRequest = 55 * Global.UIMultiplierHeight,
            Margin = new Thickness(3 * Global.UIMultiplierWidth, 3 * Global.UIMultiplierHeight),
            CornerRadius = 0
        };

        var lblDataOra = new Label
        {
            Text = Convert.ToDateTime(dr["data_comanda"]).ToString("dd.MM.yyyy HH:mm"),
            Margin = new Thickness(10 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0, 0, 0),
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            VerticalTextAlignment = TextAlignment.Center
        };

        var lblMasa = new Label
        {
            Text = dr["cod_masa"].ToString(),
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            VerticalTextAlignment = TextAlignment.Center
        };

        var lblOspatar = new Label
        {
            Text = ospatar == null ? string.Empty : ospatar["nume"].ToString(),
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            VerticalTextAlignment = TextAlignment.Center
        };

        var lblGestiune = new Label
        {
            Text = dr["denumire_gestiune"].ToString(),
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            VerticalTextAlignment = TextAlignment.Center
        };

        var lblArticol = new Label
        {
            Text = dr["denumire_articol"].ToString(),
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            VerticalTextAlignment = TextAlignment.Center
        };

        // Convert.ToDecimal with InvariantCulture reads a string value with a dot separator; the
        // 0.000 format pads to three decimals, so 2.5 is shown as 2.500 with the current culture's
        // decimal separator.
        var lblCantitate = new Label
        {
            Text = string.Format("{0:0.000}", Convert.ToDecimal(dr["cantitate"], CultureInfo.InvariantCulture)),
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };

        // Price uses four decimals, while value, VAT value and total below use two, so 12.3 is
        // shown as 12.30.
        var lblPret = new Label
        {
            Text = string.Format("{0:0.0000}", Convert.ToDecimal(dr["pret"], CultureInfo.InvariantCulture)),
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };

        var lblValoare = new Label
        {
            Text = string.Format("{0:0.00}", Convert.ToDecimal(dr["valoare"], CultureInfo.InvariantCulture)),
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };

        var lblValoareTva = new Label
        {
            Text = string.Format("{0:0.00}", Convert.ToDecimal(dr["valoare_tva"], CultureInfo.InvariantCulture)),
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };

        var lblTotal = new Label
        {
            Text = string.Format("{0:0.00}", Convert.ToDecimal(dr["total"], CultureInfo.InvariantCulture)),
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };

        // With no column or row given, the button lands at 0,0, and a span of 10 stretches it
        // under every label.
        grid.Add(btnBlank);
        grid.SetColumnSpan(btnBlank, 10);
        grid.Add(lblDataOra, 0, 0);
        grid.Add(lblMasa, 1, 0);
        grid.Add(lblOspatar, 2, 0);
        grid.Add(lblGestiune, 3, 0);
        grid.Add(lblArticol, 4, 0);
        grid.Add(lblCantitate, 5, 0);
        grid.Add(lblPret, 6, 0);
        grid.Add(lblValoare, 7, 0);
        grid.Add(lblValoareTva, 8, 0);
        grid.Add(lblTotal, 9, 0);

        return grid;
    }

    /// <summary>
    /// Builds the narrow-layout row for receipts, showing the data date, the table's denumire from
    /// dtMese and valoare as the amount.
    /// </summary>
    private Grid GetGridIncasari(DataRow dr)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        // Runs a parameterised query on comenzi for the row's id_comanda before the row is drawn,
        // so each call costs one database round trip.
        var dtComenzi = new DataTable();
        var cmd = Global.GetCommand();
        cmd.CommandText = "SELECT * from comenzi where id = @id_comanda";
        // The id is passed as text to an Integer-typed Firebird parameter, and the provider
        // converts it when the command runs.
        cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = dr["id_comanda"].ToString();

        // MissingSchemaAction.Add lets Fill create the result columns in the empty table, and
        // AcceptChangesDuringFill false leaves the filled rows in the Added state.
        var daComenzi = new FbDataAdapter
        {
            SelectCommand = cmd,
            MissingSchemaAction = MissingSchemaAction.Add,
            AcceptChangesDuringFill = false
        };
        daComenzi.Fill(dtComenzi);

        // The connection from Global.GetCommand is closed as soon as Fill returns, before any UI
        // is built.
        Functions.CloseConnection(cmd);

        // Tables are matched on cod against cod_masa, so this row shows the table's denumire
        // rather than the raw code that the order row shows.
        var masa = dtMese.Select($"cod = {dr["cod_masa"]}").FirstOrDefault();
        var ospatar = dtOspatari.Select($"cod = {dr["cod_ospatar"]}").FirstOrDefault();

        var btnBlank = new Button
        {
            BackgroundColor = Colors.LightGray,
            HeightRequest = 60,
            Margin = new Thickness(3, 3, 0, 3),
            CornerRadius = 0
        };
        btnBlank.SetValue(AttachedProperties.DataRowProperty, dr);
        btnBlank.Clicked += (s, e) => buttonDeschideComandaDetalii_Clicked(s, e);

        // Receipts carry their timestamp in the data column, not data_comanda as the order rows
        // do.
        var lblDataOra = new Label
        {
            Text = Convert.ToDateTime(dr["data"]).ToString("dd.MM.yyyy HH:mm"),
            Margin = new Thickness(10, 0, 0, 0),
            InputTransparent = true,
            FontSize = 14,
            TextColor = Colors.Black,
            VerticalTextAlignment = TextAlignment.Center
        };

        var lblMasa = new Label
        {
            Text = masa == null ? string.Empty : masa["denumire"].ToString(),
            InputTransparent = true,
            FontSize = 14,
            TextColor = Colors.Black,
            VerticalTextAlignment = TextAlignment.Center
        };

        // The amount in the third column is valoare formatted to two decimals.
        var lblTotal = new Label
        {
            Text = string.Format("{0:0.00}", Convert.ToDecimal(dr["valoare"], CultureInfo.InvariantCulture)),
            InputTransparent = true,
            FontSize = 14,
            TextColor = Colors.Black,
            VerticalTextAlignment = TextAlignment.Center
        };

        // As in the order row, the spanning button is added before the labels so it stays
        // underneath them.
        grid.Add(btnBlank, 0, 0);
        grid.SetColumnSpan(btnBlank, 3);
        grid.Add(lblDataOra, 0,0);
        grid.Add(lblMasa, 1,0);
        grid.Add(lblTotal, 2, 0);

        return grid;
    }

    #endregion
}
