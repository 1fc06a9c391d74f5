/*
 * Builds the rows of two report tables on this page: a clickable row for one DataRow with a
 * database lookup, and a total row for each of two tables. The single row reads the comenzi record
 * by dr's id_comanda and resolves names from the in-memory dtMese and dtOspatari tables. The total
 * rows do not query anything. They sum values from the DataRow attached through
 * AttachedProperties.DataRowProperty to the Grids already in the stack layouts, so they must be
 * built after those rows are added. Every row copies its column widths from the header column
 * definitions so cells line up under the headers.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using System.Runtime;
using RentaRia.Classes;
using static System.Net.Mime.MediaTypeNames;
using Page = Microsoft.Maui.Controls.Page;

namespace RentaRia.Pages
{
    public partial class Page_Rapoarte : ContentPage
    {
                           #region GetGrid

        /// <summary>
        /// Builds one seven-column row for dr, which must have the columns id_comanda, cod_masa,
        /// cod_ospatar, data and valoare. The first six widths come from coldefTableIHeader01 to 06
        /// so the cells align with that header. The seventh column takes the remaining width.
        /// </summary>
        Grid GetGridIncasari_Tableta(DataRow dr)
        {
            Grid gridModel = new Grid();
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader01.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader02.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader03.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader04.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader05.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader06.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // The row is 60 units high before scaling. The button below asks for 55 plus a
            // vertical margin of 3 on each side.
            gridModel.RowDefinitions.Add(new RowDefinition() { Height = 60 * Global.UIMultiplierHeight * Global.SizeMultiplier });

            // Loads the comenzi record whose id equals dr["id_comanda"], passed as a typed integer
            // parameter. The code reads dt.Rows[0] below for the number, the date and the client,
            // so the query is expected to return at least one row.
            DataTable dt = new DataTable();
            FbCommand cmd = Global.GetCommand();
            cmd.CommandText = "SELECT * from comenzi where id = @id_comanda";
            cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = dr["id_comanda"];
            var da = new FbDataAdapter();
            da.SelectCommand = cmd;
            ((FbDataAdapter)da).MissingSchemaAction = MissingSchemaAction.Add;
            ((FbDataAdapter)da).AcceptChangesDuringFill = false;
            // With MissingSchemaAction.Add, Fill creates dt's columns from the result set. With
            // AcceptChangesDuringFill off, the filled rows stay in the Added state. The code below
            // only reads them.
            da.Fill(dt);
            // The connection is closed right after the fill, before any UI work. The data needed
            // from it is already in dt.
            Functions.CloseConnection(cmd);

            // The filter is text built by concatenation, so cod_masa 7 gives "cod = 7".
            // FirstOrDefault returns null when no row of dtMese matches, and lblMasa then shows an
            // empty string. The waiter lookup on the next line works the same way against
            // dtOspatari.
            DataRow drMasa = dtMese.Select("cod = " + dr["cod_masa"]?.ToString()).FirstOrDefault();
            DataRow drOspatar = dtOspatari.Select("cod = " + dr["cod_ospatar"]?.ToString()).FirstOrDefault();
            // The button spans all seven columns and is added to the grid before the labels, so it
            // is drawn underneath them and serves as the clickable background of the row.
            Button button = new Button()
            {
                BackgroundColor = Colors.LightGray,
                HeightRequest = 55 * Global.UIMultiplierHeight * Global.SizeMultiplier,
                Margin = new Thickness(3 * Global.UIMultiplierWidth, 3 * Global.UIMultiplierHeight),
                CornerRadius = 0
            };
            // Only the first label gets a left margin, which indents the row's text from the
            // button's edge.
            Label lblNr = new Label() { Text = dt.Rows[0]["nr_comanda"].ToString(), VerticalTextAlignment = TextAlignment.Center };
            lblNr.Margin = new Thickness(15 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0, 0, 0);
            // Each label is InputTransparent so that taps pass through it to the button below.
            lblNr.InputTransparent = true;
            lblNr.FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            Label lblMasa = new Label() { Text = drMasa != null ? drMasa["denumire"].ToString() : string.Empty, VerticalTextAlignment = TextAlignment.Center };
            lblMasa.InputTransparent = true;
            lblMasa.FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            // The order date comes from the comenzi record, while lblDataInc two labels down uses
            // dr["data"]. The two dates can therefore differ.
            Label lblDataCom = new Label() { Text = Convert.ToDateTime(dt.Rows[0]["data_comanda"]).ToString("dd.MM.yyyy HH:mm"), VerticalTextAlignment = TextAlignment.Center };
            lblDataCom.InputTransparent = true;
            lblDataCom.FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            Label lblOspatar = new Label() { Text = drOspatar != null ? drOspatar["nume"].ToString() : string.Empty, VerticalTextAlignment = TextAlignment.Center };
            lblOspatar.InputTransparent = true;
            lblOspatar.FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            Label lblDataInc = new Label() { Text = Convert.ToDateTime(dr["data"]).ToString("dd.MM.yyyy HH:mm"), VerticalTextAlignment = TextAlignment.Center };
            lblDataInc.InputTransparent = true;
            lblDataInc.FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            // The invariant culture governs only the conversion, so a string "12.5" parses as
            // 12.5. The 0.00 format then uses the current culture, giving "12.50" or "12,50".
            Label lblValoare = new Label() { Text = $"{ Convert.ToDecimal(dr["valoare"], CultureInfo.InvariantCulture):0.00}", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            lblValoare.InputTransparent = true;
            lblValoare.FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            Label lblClient = new Label() { Text = dt.Rows[0]["denumire_client"].ToString(), VerticalTextAlignment = TextAlignment.Center };
            lblClient.InputTransparent = true;
            lblClient.FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier;

            gridModel.Add(button);
            // Without this span the button would cover only column 0 and the rest of the row would
            // not be clickable.
            gridModel.SetColumnSpan(button, 7);

            gridModel.Add(lblNr, 0, 0);
            gridModel.Add(lblMasa, 1, 0);
            gridModel.Add(lblDataCom, 2, 0);
            gridModel.Add(lblOspatar, 3, 0);
            gridModel.Add(lblDataInc, 4, 0);
            gridModel.Add(lblValoare, 5, 0);
            gridModel.Add(lblClient, 6, 0);

            return gridModel;
        }

        /// <summary>
        /// Builds the total row for the table headed by coldefTableSCHeader01 to 10. The fifth
        /// column stretches on a tablet and takes the header's fixed width on a phone.
        /// </summary>
        Grid GetGridTotalSC()
        {
            Grid gridModel = new Grid();
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableSCHeader01.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableSCHeader02.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableSCHeader03.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableSCHeader04.Width });
            if (!Global.IsPhone)
                gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            else
                gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableSCHeader05.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableSCHeader06.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableSCHeader07.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableSCHeader08.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableSCHeader09.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableSCHeader10.Width });
            gridModel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });


            // On a phone, rows from both stacklayoutSituatieComenzi and
            // stacklayoutSituatieComenzi_Tableta are added together. On a tablet only the _Tableta
            // layout is summed.
            decimal totCantitate = 0, totVal = 0, totValTva = 0, totTotal = 0;
            if (Global.IsPhone)
            {
                // Each child is cast to Grid by the foreach. Children without an attached DataRow
                // are skipped by the null check, so they add nothing.
                foreach (Grid gr in stacklayoutSituatieComenzi.Children)
                {
                    var dr = gr.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                    if (dr != null)
                    {
                        // For example, two rows with cantitate 1.5 and 2 give totCantitate 3.5,
                        // which is shown as "3.500" below.
                        totCantitate += Convert.ToDecimal(dr["cantitate"], CultureInfo.InvariantCulture);
                        totVal += Convert.ToDecimal(dr["valoare"], CultureInfo.InvariantCulture);
                        totValTva += Convert.ToDecimal(dr["valoare_tva"], CultureInfo.InvariantCulture);
                        totTotal += Convert.ToDecimal(dr["total"], CultureInfo.InvariantCulture);
                    }
                }
            }
            foreach (Grid gr in stacklayoutSituatieComenzi_Tableta.Children)
            {
                var dr = gr.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                if (dr != null)
                {
                    totCantitate += Convert.ToDecimal(dr["cantitate"], CultureInfo.InvariantCulture);
                    totVal += Convert.ToDecimal(dr["valoare"], CultureInfo.InvariantCulture);
                    totValTva += Convert.ToDecimal(dr["valoare_tva"], CultureInfo.InvariantCulture);
                    totTotal += Convert.ToDecimal(dr["total"], CultureInfo.InvariantCulture);
                }
            }

            Label lblTot = new Label() { Text = "Total", VerticalTextAlignment = TextAlignment.Center };
            lblTot.Margin = new Thickness(20 * Global.UIMultiplierWidth, 0, 0, 0);
            lblTot.FontSize = 17 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            lblTot.FontAttributes = FontAttributes.Bold;

            // boxView1 fills column 0 in dark gray behind the word "Total". The other boxes are 65
            // percent opaque and inset by 1 horizontally and 5 vertically, which makes each one a
            // separate panel behind its number.
            BoxView boxView1 = new BoxView() { Color = Colors.DarkGray };
            BoxView boxView2 = new BoxView() { Color = Colors.DarkGray, Opacity = 0.65f, Margin = new Thickness(1 * Global.UIMultiplierWidth * Global.SizeMultiplier, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier) };
            // Quantity is formatted to three decimals, while the money totals below are formatted
            // to two.
            Label lblTotCantitate = new Label() { Text = $"{totCantitate:0.000}", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier, FontAttributes = FontAttributes.Bold };
            lblTotCantitate.InputTransparent = true;
            BoxView boxView3 = new BoxView() { Color = Colors.DarkGray, Opacity = 0.65f, Margin = new Thickness(1 * Global.UIMultiplierWidth * Global.SizeMultiplier, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier) };
            Label lblTotVal = new Label() { Text = $"{totVal:0.00}", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier, FontAttributes = FontAttributes.Bold };
            lblTotVal.InputTransparent = true;
            BoxView boxView4 = new BoxView() { Color = Colors.DarkGray, Opacity = 0.65f, Margin = new Thickness(1 * Global.UIMultiplierWidth * Global.SizeMultiplier, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier) };
            Label lblTotValTVA = new Label() { Text = $"{totValTva:0.00}", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier, FontAttributes = FontAttributes.Bold };
            lblTotValTVA.InputTransparent = true;
            BoxView boxView5 = new BoxView() { Color = Colors.DarkGray, Opacity = 0.65f, Margin = new Thickness(1 * Global.UIMultiplierWidth * Global.SizeMultiplier, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier) };
            Label lblTotTotal = new Label() { Text = $"{totTotal:0.00}", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier, FontAttributes = FontAttributes.Bold };
            lblTotTotal.InputTransparent = true;


            // Each box is added before its label in the same cell, so the label is drawn on top.
            // Columns 1 to 4 and 6 stay empty.
            gridModel.Add(boxView1, 0, 0);
            gridModel.Add(lblTot, 0, 0);

            gridModel.Add(boxView2, 5, 0);
            // The quantity total goes in column 5, the valoare total in column 7, valoare_tva in
            // column 8 and total in column 9. These indexes must match the header columns.
            gridModel.Add(lblTotCantitate, 5, 0);

            gridModel.Add(boxView3, 7, 0);
            gridModel.Add(lblTotVal, 7, 0);

            gridModel.Add(boxView4, 8, 0);
            gridModel.Add(lblTotValTVA, 8, 0);

            gridModel.Add(boxView5, 9, 0);
            gridModel.Add(lblTotTotal, 9, 0);

            return gridModel;
        }

        /// <summary>
        /// Builds the total row for the seven-column table whose single rows come from
        /// GetGridIncasari_Tableta. The last column stretches on a tablet and uses
        /// coldefTableIHeader07's width on a phone.
        /// </summary>
        Grid GetGridTotalI()
        {
            Grid gridModel = new Grid();
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader01.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader02.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader03.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader04.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader05.Width });
            gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader06.Width });
            if (!Global.IsPhone)
                gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            else
                gridModel.ColumnDefinitions.Add(new ColumnDefinition() { Width = coldefTableIHeader07.Width });
            gridModel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });


            // Only valoare is summed. Rows with values 10.00 and 2.50 give "12.50".
            decimal totVal = 0;
            // On a phone, rows in stacklayoutIncasari are counted as well as those in
            // stacklayoutIncasari_Tableta. On a tablet only the latter layout is summed.
            if (Global.IsPhone)
            {
                foreach (Grid gr in stacklayoutIncasari.Children)
                {
                    var dr = gr.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                    if (dr != null)
                    {
                        totVal += Convert.ToDecimal(dr["valoare"], CultureInfo.InvariantCulture);
                    }
                }
            }
            // Any child Grid without an attached DataRow adds nothing to the total.
            foreach (Grid gr in stacklayoutIncasari_Tableta.Children)
            {
                var dr = gr.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                if (dr != null)
                {
                    totVal += Convert.ToDecimal(dr["valoare"], CultureInfo.InvariantCulture);
                }
            }

            Label lblTot = new Label() { Text = "Total", VerticalTextAlignment = TextAlignment.Center };
            lblTot.Margin = new Thickness(20 * Global.UIMultiplierWidth, 0, 0, 0);
            lblTot.FontSize = 17 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            lblTot.FontAttributes = FontAttributes.Bold;

            // boxView1 shades column 0 behind "Total". boxView3 is the inset panel behind the sum.
            BoxView boxView1 = new BoxView() { Color = Colors.DarkGray };
            BoxView boxView3 = new BoxView() { Color = Colors.DarkGray, Opacity = 0.65f, Margin = new Thickness(1 * Global.UIMultiplierWidth * Global.SizeMultiplier, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier) };
            Label lblTotVal = new Label() { Text = $"{totVal:0.00}", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 14 * Global.UIMultiplierWidth * Global.SizeMultiplier, FontAttributes = FontAttributes.Bold };
            lblTotVal.InputTransparent = true;


            gridModel.Add(boxView1, 0, 0);
            gridModel.Add(lblTot, 0, 0);

            // The sum is placed in column 5, the same column where GetGridIncasari_Tableta shows
            // each row's valoare, so the total sits under those values.
            gridModel.Add(boxView3, 5, 0);
            gridModel.Add(lblTotVal, 5, 0);

            return gridModel;
        }

        #endregion
    }
}
