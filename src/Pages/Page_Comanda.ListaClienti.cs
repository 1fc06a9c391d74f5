/*
 * Runs the client panel of the order page: selecting a client row, paging through the client list,
 * closing the panel, and recomputing the discount rows of the selected order. AfiseazaClientiAsync
 * builds a fixed set of client grids once, and each page change reuses them, rewriting their
 * labels and visibility from DtClienti or from the search table _dtClientiCautare. The current
 * page lives in Global.PaginaClientiSelectata and is shared by the paging methods and buttons.
 * ActualizeazaDiscountClient walks the order's item rows and updates each recomputed discount in
 * its DataRow, its on-screen label, the order total and the comenzi_detalii table.
 */
using RentaRia.Classes;
using RentaRia.CustomControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using CommunityToolkit.Maui.Alerts;
using System.Threading.Tasks;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Plugin.Connectivity;
using System.Linq;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui.ApplicationModel;
using System.Reflection.PortableExecutable;
using static System.Net.Mime.MediaTypeNames;
using System.Net.Http;
using Microsoft.VisualBasic;
using FirebirdSql.Data.FirebirdClient;
using static Microsoft.Maui.ApplicationModel.Platform;
using Microsoft.Maui.Graphics;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
    /// <summary>
    /// Set once the reusable client grids are in stacklayoutClient, so AfiseazaClientiAsync builds
    /// them only once; buttonClientRenunta_Clicked clears it, after which the next call builds and
    /// adds grids again.
    /// </summary>
    bool mod_Client;
    /// <summary>
    /// Button of the highlighted client row; its parent Grid holds the labels that are recoloured
    /// along with it.
    /// </summary>
    Button selectedClient;

    /// <summary>
    /// Clicks are ignored until an order exists (IsComandaCreata); the button's Parent is cast to
    /// Grid, so each client button must sit directly in a Grid.
    /// </summary>
    private void buttonClientSelecteaza_Clicked(object sender, EventArgs e)
    {
        if (IsComandaCreata)
        {

            // Undo the previous highlight first: gray background and black text on every Label in
            // the old row.
            if (selectedClient != null)
            {
                selectedClient.Background = Colors.LightGray;

                for (var t = 0; t < ((Grid)selectedClient.Parent).Children.Count; t++)
                {
                    var view = ((Grid)selectedClient.Parent).Children[t] as View;

                    if (view is Label)
                    {
                        (view as Label).TextColor = Colors.Black;
                    }
                }
            }

            if (selectedClient != sender as Button)
            {
                buttonClientAccepta.IsEnabled = true;
            }

            selectedClient = sender as Button;

            // The new row takes the "Saga" colour with white labels; Accept is enabled even when
            // the same row is clicked again.
            selectedClient.Background = Global.TryGetColor("Saga");

            for (var t = 0; t < ((Grid)selectedClient.Parent).Children.Count; t++)
            {
                var view = ((Grid)selectedClient.Parent).Children[t] as View;

                if (view is Label)
                {
                    (view as Label).TextColor = Colors.White;
                }
            }

            buttonClientAccepta.IsEnabled = true;
            buttonClientAccepta.Background = Colors.LightGray;




        }

    }


    /// <summary>
    /// Recomputes every discount row in stacklayoutArticoleComanda. Rows whose id_leg and anulat
    /// are both not "-1" are item discounts, taken as a percentage of the selected item; the others
    /// are order discounts, taken as a percentage of the order. Each recomputed row updates its
    /// DataRow, its value label, the order total and its database row. A database error shows a
    /// popup and returns, so later discount rows are not updated.
    /// </summary>
    private async void ActualizeazaDiscountClient()
    {
        ResetTimer_UpdateComanda();

        // Shared across iterations, but each branch assigns it before use.
        decimal valoareDiscount = 0;

        // Every child of the item list is cast to Grid; the row kind is read from the State
        // attached property.
        foreach (Grid row in stacklayoutArticoleComanda.Children)
        {
            var state = row.GetValue(AttachedProperties.StateProperty) as string;

            if (state == "Discount")
            {
                var discountRow = row.GetValue(AttachedProperties.DataRowProperty) as DataRow;

                // Rows with id_leg "-1" or anulat "-1" are handled as order-level discounts in the
                // else branch, when they are a client's or hold a percentage.
                if (discountRow["id_leg"].ToString() != "-1" && discountRow["anulat"].ToString() != "-1")
                {
                    // The parent is the item currently selected on screen
                    // (selectedArticoleComanda), not the item named by id_leg. A discount linked
                    // to any other item, or any item when none is selected, is left unchanged.
                    var parentRow = (selectedArticoleComanda?.Parent as Grid)?.GetValue(AttachedProperties.DataRowProperty) as DataRow;

                    if (parentRow == null || discountRow["id_leg"].ToString().Trim() != parentRow["id"].ToString().Trim())
                    {
                        continue;
                    }

                    // Comma decimals are turned into points before parsing with the invariant
                    // culture; e.g. p_discount 10 and parent total "25,50" give 0.10 * 25.50 =
                    // 2.55.
                    valoareDiscount = Convert.ToDecimal(discountRow["p_discount"]) / 100 * Convert.ToDecimal(parentRow["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    
                    // Price fields keep the positive amount while valoare and total take the
                    // negative one, so the discount row subtracts from the order when summed.
                    discountRow["pret"] = valoareDiscount;
                    discountRow["pret_tva"] = valoareDiscount;
                    discountRow["valoare"] = -valoareDiscount;
                    discountRow["total"] = -valoareDiscount;
                    discountRow["id_leg"] = parentRow["id"];
                    discountRow["p_discount"] = Convert.ToDecimal(discountRow["p_discount"]);

                    // Children[3] of a discount row is its value label, shown with two decimals,
                    // e.g. -2.55.
                    var labelValoareDiscount = (Label)((Grid)row).Children[3];
                    var value = Convert.ToDecimal(discountRow["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    labelValoareDiscount.Text = value.ToString("0.00");

                    // Refreshes the order total after each discount, before the database write.
                    ActualizeazaValoareComanda(IndexComandaSelectata);

                    try
                    {
                        var command = Global.GetCommand();

                        // The update matches id, denumire_articol and anulat = 0 together; if the
                        // stored row no longer matches, no row changes and no error is raised.
                        command.CommandText = "UPDATE comenzi_detalii set pret = @pret, pret_tva = @pret_tva, valoare = @valoare, total = @total, id_leg = @id_leg, p_discount = @p_discount where denumire_articol = @denumire_articol and anulat = 0 and id = @id";
                        command.Parameters.Add("@pret", FbDbType.Numeric).Value = discountRow["pret"];
                        command.Parameters.Add("@pret_tva", FbDbType.Numeric).Value = discountRow["pret_tva"];
                        command.Parameters.Add("@valoare", FbDbType.Numeric).Value = discountRow["valoare"];
                        command.Parameters.Add("@total", FbDbType.Numeric).Value = discountRow["total"];
                        command.Parameters.Add("@denumire_articol", FbDbType.VarChar).Value = discountRow["denumire_articol"];
                        command.Parameters.Add("@id_leg", FbDbType.Integer).Value = discountRow["id_leg"];
                        command.Parameters.Add("@p_discount", FbDbType.Numeric).Value = discountRow["p_discount"];
                        command.Parameters.Add("@id", FbDbType.Integer).Value = discountRow["id"];

                        // The connection is opened and closed around each single update; an
                        // exception from ExecuteNonQuery skips CloseConnection in this block.
                        Functions.OpenConnection(command);

                        command.ExecuteNonQuery();

                        Functions.CloseConnection(command);
                    }
                    catch (Exception ex)
                    {
                        await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea discount-ului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                        return;
                    }

                }
                else if (discountRow["denumire_articol"].ToString().Contains("DISCOUNT CLIENT") || !discountRow["p_discount"].Equals(DBNull.Value))
                {
                    ResetTimer_UpdateComanda();

                    // With a named client on the order, the client's own percentage
                    // ProcentDiscountClient is used instead of the row's p_discount. The base is
                    // the order total minus this row's negative total, i.e. the total before this
                    // discount: order 90 with discount -10 at 10% gives 0.10 * (90 + 10) = 10.
                    if (DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"].ToString() != "")
                    {
                        valoareDiscount = ProcentDiscountClient / 100 * (Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) - Convert.ToDecimal(discountRow["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        valoareDiscount = Convert.ToDecimal(discountRow["p_discount"]) / 100 * (Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) - Convert.ToDecimal(discountRow["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture));
                    }

                    
                    discountRow["pret"] = valoareDiscount;
                    discountRow["pret_tva"] = valoareDiscount;
                    discountRow["valoare"] = -valoareDiscount;
                    discountRow["total"] = -valoareDiscount;

                    var labelValoareDiscount = (Label)((Grid)row).Children[3];
                    var value = Convert.ToDecimal(discountRow["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    labelValoareDiscount.Text = value.ToString("0.00");

                    ActualizeazaValoareComanda(IndexComandaSelectata);

                    ResetTimer_UpdateComanda();

                    try
                    {
                        var command = Global.GetCommand();

                        // Unlike the item branch, id_leg and p_discount are left as stored.
                        command.CommandText = "UPDATE comenzi_detalii set pret = @pret, pret_tva = @pret_tva, valoare = @valoare, total = @total where denumire_articol = @denumire_articol and anulat = 0 and id = @id";
                        command.Parameters.Add("@pret", FbDbType.Numeric).Value = discountRow["pret"];
                        command.Parameters.Add("@pret_tva", FbDbType.Numeric).Value = discountRow["pret_tva"];
                        command.Parameters.Add("@valoare", FbDbType.Numeric).Value = discountRow["valoare"];
                        command.Parameters.Add("@total", FbDbType.Numeric).Value = discountRow["total"];
                        command.Parameters.Add("@denumire_articol", FbDbType.VarChar).Value = discountRow["denumire_articol"];
                        command.Parameters.Add("@id", FbDbType.Integer).Value = discountRow["id"];

                        Functions.OpenConnection(command);

                        command.ExecuteNonQuery();

                        Functions.CloseConnection(command);
                    }
                    catch (Exception ex)
                    {
                        await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea discount-ului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                        return;
                    }


                }

            }
        }
    }

    /// <summary>
    /// Client grids are built once for up to NumarClientiPagina rows of DtClienti, each 60 high, on
    /// a background task, and are added to the layout after the await. If DtClienti has fewer rows
    /// than a page, only that many grids exist, and later page views, search results included, can
    /// fill no more than that. Every call ends by showing the current page.
    /// </summary>
    public async Task AfiseazaClientiAsync()
    {
        if (!mod_Client)
        {
            List<Grid> grids = new List<Grid>();

            await Task.Run(() =>
            {
                for (var t = 0; t < Math.Min(Global.NumarClientiPagina, DtClienti.Rows.Count); t++)
                {
                    DataRow row = DtClienti.Rows[t];

                    var grid = GetGridModClient(row);

                    grid.HeightRequest = 60;

                    grids.Add(grid);
                }

                return;
            });

            foreach (var grid in grids)
                stacklayoutClient.Add(grid);

            mod_Client = true;
        }

        ActualizeazaPaginaClienti(Global.PaginaClientiSelectata, DtClienti);
    }

    /// <summary>
    /// With empty search text, search results are still shown if any remain, else the full list;
    /// with search text, the search table is always used, and when it is empty every grid is
    /// hidden.
    /// </summary>
    public void SchimbarePaginaClienti(int page)
    {
        Global.PaginaClientiSelectata = page;

        if (string.IsNullOrWhiteSpace(entryClient_Cautare.Text))
        {
            if (_dtClientiCautare.Rows.Count > 0)
            {
                ActualizeazaPaginaClienti(Global.PaginaClientiSelectata, _dtClientiCautare);
            }
            else
            {
                ActualizeazaPaginaClienti(Global.PaginaClientiSelectata, DtClienti);
            }
        }
        else
        {
            ActualizeazaPaginaClienti(Global.PaginaClientiSelectata, _dtClientiCautare);
        }
    }

    /// <summary>
    /// Maps a page onto the reusable grids: page 2 with 10 per page and 25 rows gives indexInceput
    /// 20 and indexSfarsit 30, capped to 25, so totalRows is 5; the first 5 grids are filled and
    /// the rest hidden. A page past the end gives totalRows of zero or less and hides all grids.
    /// </summary>
    private void ActualizeazaPaginaClienti(int pagina, DataTable clienti)
    {

        var indexInceput = pagina * Global.NumarClientiPagina;
        var indexSfarsit = indexInceput + Global.NumarClientiPagina;

        if (indexSfarsit > clienti.Rows.Count)
        {
            indexSfarsit = clienti.Rows.Count;
        }

        Global.PaginaClientiSelectata = pagina;

        var totalRows = indexSfarsit - indexInceput;

        // Needs at least totalRows grids in stacklayoutClient, since the loop below indexes them
        // directly.
        for (var t = 0; t < stacklayoutClient.Children.Count; t++)
        {
            var grid = (Grid)stacklayoutClient.Children[t];
            if (t < totalRows)
            {
                grid.IsVisible = true;
            }
            else
            {
                grid.IsVisible = false;
            }
        }

        for (var t = 0; t < totalRows; t++)
        {
            if (indexInceput < clienti.Rows.Count)
            {
                Grid grid = (Grid)stacklayoutClient.Children[t];

                // ClassId keeps the absolute row index in the source table, and the DataRow is
                // attached for later lookup; label children 1, 2 and 3 get name, fiscal code and
                // discount.
                grid.ClassId = indexInceput.ToString();
                grid.SetValue(AttachedProperties.DataRowProperty, clienti.Rows[indexInceput]);

                ((Label)grid.Children[1]).Text = clienti.Rows[indexInceput]["denumire"].ToString().Trim();
                ((Label)grid.Children[2]).Text = clienti.Rows[indexInceput]["cod_fiscal"].ToString().Trim();
                ((Label)grid.Children[3]).Text = clienti.Rows[indexInceput]["discount"].ToString().Trim();

                indexInceput++;
            }
        }
    }

    /// <summary>
    /// The page is changed first and the button state is set from the new page; at page 0 Back is
    /// disabled and dimmed so the page cannot go below zero.
    /// </summary>
    private void buttonClientiPageBack_Clicked(object sender, EventArgs e)
    {
        SchimbarePaginaClienti(Global.PaginaClientiSelectata - 1);

        if (Global.PaginaClientiSelectata <= Global.NumarPagini - 1)
        {
            buttonClientiPageBack.IsEnabled = true;
            buttonClientiPageBack.Opacity = 1;
        }

        if (Global.PaginaClientiSelectata == 0)
        {
            buttonClientiPageBack.IsEnabled = false;
            buttonClientiPageBack.Opacity = 0.2f;
        }
    }

    /// <summary>
    /// No upper bound is checked here; past the last page the grids are simply hidden. Forward is
    /// dimmed only when the resulting page is 0 or less, and Back is re-enabled on any later page.
    /// </summary>
    private void buttonClientiPageForward_Clicked(object sender, EventArgs e)
    {
        SchimbarePaginaClienti(Global.PaginaClientiSelectata + 1);

        if (Global.PaginaClientiSelectata > 0)
        {
            buttonClientiPageForward.IsEnabled = true;
            buttonClientiPageForward.Opacity = 1;

            buttonClientiPageBack.IsEnabled = true;
            buttonClientiPageBack.Background = Colors.LightGray;
            buttonClientiPageBack.Opacity = 1;
        }
        else
        {
            buttonClientiPageForward.IsEnabled = false;
            buttonClientiPageForward.Opacity = 0.5;
        }
    }

    /// <summary>
    /// Clears selection, search text and the built-grids flag, hides the client panel and gives the
    /// main screen back its visibility and input.
    /// </summary>
    private void buttonClientRenunta_Clicked(object sender, EventArgs e)
    {
        mod_Client = false;
        selectedClient = null;

        entryClient_Cautare.Text = string.Empty;
        gridClient.IsVisible = false;

        HideOrShowMainUI(true);
        EnableOrDisableMainUI(true);
    }
}
