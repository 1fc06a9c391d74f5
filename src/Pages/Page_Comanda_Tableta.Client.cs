/*
 * Handles choosing a client for the selected order, highlighting an entry in the table's order
 * history, sending the bill to print and validating an order without printing. Accepting a client
 * copies its code, name, account and address into the cached order row and writes them to comenzi.
 * It then removes the matching discount line and, when the client's percentage is positive,
 * appends a negative "DISCOUNT CLIENT" line sized from the order total. The bill handler sets
 * nprint_request = 1 on qualifying detail rows, then on discount rows, then on the order itself.
 * The handlers share IndexComandaSelectata, the cached order rows, _dtArticoleMasa and the grids
 * in stacklayoutArticoleComanda, whose attached DataRow carries each line's data.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using RentaRia.Pages.Comanda;
using RentaRia.Pages.CustomViews;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Button = Microsoft.Maui.Controls.Button;
using Colors = Microsoft.Maui.Graphics.Colors;
using Grid = Microsoft.Maui.Controls.Grid;
using View = Microsoft.Maui.Controls.View;
using BoxView = Microsoft.Maui.Controls.BoxView;
using CheckBox = Microsoft.Maui.Controls.CheckBox;
using Color = Microsoft.Maui.Graphics.Color;
using ImageButton = Microsoft.Maui.Controls.ImageButton;
using InputView = Microsoft.Maui.Controls.InputView;
using Label = Microsoft.Maui.Controls.Label;
using Layout = Microsoft.Maui.Controls.Layout;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using VisualElement = Microsoft.Maui.Controls.VisualElement;
using Microsoft.Maui.Controls;

#nullable disable
namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    /// <summary>
    /// Client button picked in the client panel. Its parent Grid carries the client DataRow read on
    /// accept, and it is reset to null after accept or cancel.
    /// </summary>
    Button selectedClient;
    /// <summary>
    /// History button currently highlighted. The first child of its parent Grid is an image that is
    /// shown only while that entry is selected.
    /// </summary>
    Button selectedIstoricMasaComanda;
    /// <summary>
    /// Grid of the order line treated as the discount line: either the one found by the scan on
    /// accept or the newly created client discount line.
    /// </summary>
    Grid gridDiscountClient;
    /// <summary>
    /// Client discount percentage, parsed with commas turned into dots under the invariant culture.
    /// It is set only when a new discount line is inserted.
    /// </summary>
    decimal ProcentDiscountClient;


    /// <summary>
    /// Persists the chosen client on the selected order, then rebuilds the client discount line,
    /// then closes the client panel. Each failing database step shows a popup and returns early,
    /// which leaves the panel open.
    /// </summary>
    private async void buttonClientAccepta_Clicked(object sender, EventArgs e)
    {
        // Without a connection nothing is changed, not even the cache.
        if (!Global.IsConnectionAvailable()) return;


        DataRow dr;
        // The client's cod, denumire, analitic, adresa and discount all come from the DataRow
        // attached to the Grid that contains the selected button.
        dr = (selectedClient.Parent as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow;
        // This single command is reused for the UPDATE, the DELETE and the INSERT. Its parameters
        // are cleared before each new statement.
        FbCommand cmd = Global.GetCommand();
        // The cached order row is changed before the UPDATE runs, and the catch below only shows a
        // message and returns.
        DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_client"] = dr["cod"];
        DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"] = dr["denumire"];
        DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cont_client"] = dr["analitic"];
        DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["adresa"] = dr["adresa"];
        try
        {
            cmd.CommandText = "UPDATE comenzi set cod_client = @cod_client, denumire_client = @denumire_client, cont_client = @cont_client, adresa = @adresa where id = @id";
            cmd.Parameters.Add("@cod_client", FbDbType.VarChar).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_client"];
            cmd.Parameters.Add("@denumire_client", FbDbType.VarChar).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"];
            cmd.Parameters.Add("@cont_client", FbDbType.VarChar).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cont_client"];
            cmd.Parameters.Add("@adresa", FbDbType.VarChar).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["adresa"];
            // The id is converted to Int32 to match the FbDbType.Integer parameter.
            cmd.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]);

            // Open, execute and close run on a worker thread so the UI thread stays free. The
            // await resumes on the UI context, which the control changes that follow need.
            await Task.Run(() =>
            {
                Functions.OpenConnection(cmd);
                cmd.ExecuteNonQuery();
                Functions.CloseConnection(cmd);
            });
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx("A aparut o eroare la selectarea clientului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
            return;
        }

        //trebuie sa aplicam discount pentru clientul selectat
        //mai intai verificam daca deja avem pe comanda detaliu de tip DISCOUNT CLIENT
        gridDiscountClient = null;
        // Only Grid children with an attached DataRow are checked. Every non-cancelled line whose
        // name contains "DISCOUNT" overwrites the result, so the last such line in the list wins.
        foreach (View stackLayoutChild in stacklayoutArticoleComanda.Children)
        {
            if (stackLayoutChild is Grid)
            {
                Grid grid = (Grid)stackLayoutChild;
                DataRow dr2 = grid.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                if (dr2 == null) continue;
                if (dr2["denumire_articol"].ToString().Trim().Contains("DISCOUNT") && Convert.ToInt32(dr2["anulat"]) == 0) 
                    gridDiscountClient = grid;
            }
        }

        // When the client's discount is zero or less, a previous client's discount line is
        // removed, any other discount line is left on the order untouched, and no line is added.
        if (Convert.ToDouble(dr["discount"]) > 0 || (gridDiscountClient?.GetValue(AttachedProperties.DataRowProperty) as DataRow)?["denumire_articol"].ToString().Contains("DISCOUNT CLIENT") == true)
        {
            // This line is deleted whether or not it is a client discount when the new client has
            // a positive discount.
            if (gridDiscountClient != null)
            {
                DataRow dr2 = gridDiscountClient.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                //am gasit grid cu discount. trebuie sa sterg acest articol
                cmd.Parameters.Clear();
                // The row is matched by both its name and its id.
                cmd.CommandText = "DELETE from comenzi_detalii where denumire_articol = @denumire_articol and id = @id";
                cmd.Parameters.Add("@denumire_articol", FbDbType.VarChar).Value = dr2["denumire_articol"];
                cmd.Parameters.Add("@id", FbDbType.Integer).Value = dr2["id"];

                try
                {
                    // The row leaves the local table and the stack before the DELETE runs. The
                    // recalculation therefore sees the order without it, even if the database call
                    // then fails.
                    _dtArticoleMasa.Rows.Remove(dr2);
                    stacklayoutArticoleComanda.Children.Remove(gridDiscountClient);
                    gridDiscountClient = null;
                    ActualizeazaValoareComanda(IndexComandaSelectata);

                    await Task.Run(() =>
                    {
                        Functions.OpenConnection(cmd);
                        cmd.ExecuteNonQuery();
                        Functions.CloseConnection(cmd);
                    });
                }
                catch (Exception ex)
                {
                    await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea discount-ului pentru clientul selectat!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                    return;
                }
            }

            // A second check is needed because the outer block also runs for a zero discount when
            // only an old client line had to be removed.
            if (Convert.ToDouble(dr["discount"]) > 0)
            {
            //actualizam grid-ul in functie de procent discount
            double rezultat = (Convert.ToDouble(dr["discount"]) / 100) * Convert.ToDouble(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]);
            DataRow newDr = _dtArticoleMasa.NewRow();
            // The id comes from Global.GetNextID for comenzi_detalii, so it exists before the
            // INSERT and the grid can use it.
            newDr["id"] = Global.GetNextID("id", "comenzi_detalii");
            newDr["id_comanda"] = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]);
            newDr["tip_descarcare"] = "";
            newDr["cod_gestiune"] = string.Empty;
            newDr["denumire_gestiune"] = string.Empty;
            newDr["cod_articol"] = string.Empty;

            // The percentage in the name is rounded to an integer, e.g. 12.7 gives "DISCOUNT
            // CLIENT 13%". The "DISCOUNT CLIENT" prefix is what lets the next accept find and
            // replace this line.
            newDr["denumire_articol"] = "DISCOUNT CLIENT " + (Convert.ToInt32(dr["discount"])).ToString() + "%";
            newDr["denumire_tip"] = "Nedefinit";
            newDr["um"] = string.Empty;
            newDr["tva"] = 0;
            newDr["cantitate"] = -1m;
            newDr["pret"] = rezultat;
            newDr["pret_tva"] = rezultat;
            newDr["valoare"] = -rezultat;
            newDr["valoare_tva"] = 0;
            newDr["total"] = -rezultat;
            newDr["cont_ven"] = "667";
            newDr["cont_che"] = string.Empty;
            newDr["data_adaugare"] = DateTime.Now;
            newDr["comandat"] = 1;
            newDr["data_comanda"] = DateTime.Now;
            newDr["servit"] = 1;
            newDr["data_servire"] = DateTime.Now;
            newDr["anulat"] = 0;
            newDr["specificatii"] = string.Empty;
            newDr["n_tiparit"] = 0;
            newDr["id_meniu"] = -1;
            newDr["id_grup_meniu"] = -1;
            newDr["nr_meniuri"] = 0;
            newDr["categorie"] = string.Empty;
            // Unlike the rounded label, p_discount keeps the exact percentage as a decimal.
            newDr["p_discount"] = Convert.ToDecimal(dr["discount"]);

            cmd.Parameters.Clear();
            cmd.CommandText = "INSERT into comenzi_detalii (id, id_comanda, tip_descarcare, cod_gestiune, denumire_gestiune, cod_articol, denumire_articol, denumire_tip, um, tva, cantitate,  pret, pret_tva, valoare, valoare_tva, total, cont_ven, cont_che, data_adaugare, comandat, data_comanda, servit, data_servire, anulat, specificatii, n_tiparit, id_meniu, id_grup_meniu, nr_meniuri, categorie, p_discount) values (@id, @id_comanda, @tip_descarcare, @cod_gestiune, @denumire_gestiune, @cod_articol, @denumire_articol, @denumire_tip, @um, @tva, @cantitate, @pret, @pret_tva, @valoare, @valoare_tva, @total, @cont_ven, @cont_che, @data_adaugare, @comandat, @data_comanda, @servit, @data_servire, @anulat, @specificatii, @n_tiparit, @id_meniu, @id_grup_meniu, @nr_meniuri, @categorie, @p_discount)";
            cmd.Parameters.Add("@id", FbDbType.Integer).Value = newDr["id"];
            cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = newDr["id_comanda"];
            cmd.Parameters.Add("@tip_descarcare", FbDbType.VarChar).Value = newDr["tip_descarcare"];
            cmd.Parameters.Add("@nr_descarcare", FbDbType.VarChar).Value = newDr["nr_descarcare"];
            cmd.Parameters.Add("@cod_gestiune", FbDbType.VarChar).Value = newDr["cod_gestiune"];
            cmd.Parameters.Add("@denumire_gestiune", FbDbType.VarChar).Value = newDr["denumire_gestiune"];
            cmd.Parameters.Add("@cod_articol", FbDbType.VarChar).Value = newDr["cod_articol"];
            cmd.Parameters.Add("@denumire_articol", FbDbType.VarChar).Value = newDr["denumire_articol"];
            cmd.Parameters.Add("@denumire_tip", FbDbType.VarChar).Value = newDr["denumire_tip"];
            cmd.Parameters.Add("@um", FbDbType.VarChar).Value = newDr["um"];
            cmd.Parameters.Add("@tva", FbDbType.Integer).Value = newDr["tva"];
            cmd.Parameters.Add("@cantitate", FbDbType.Numeric).Value = newDr["cantitate"];
            cmd.Parameters.Add("@pret", FbDbType.Numeric).Value = newDr["pret"];
            cmd.Parameters.Add("@pret_tva", FbDbType.Numeric).Value = newDr["pret_tva"];
            cmd.Parameters.Add("@valoare", FbDbType.Numeric).Value = newDr["valoare"];
            cmd.Parameters.Add("@valoare_tva", FbDbType.Numeric).Value = newDr["valoare_tva"];
            cmd.Parameters.Add("@total", FbDbType.Numeric).Value = newDr["total"];
            cmd.Parameters.Add("@cont_ven", FbDbType.VarChar).Value = newDr["cont_ven"];
            cmd.Parameters.Add("@cont_che", FbDbType.VarChar).Value = newDr["cont_che"];
            cmd.Parameters.Add("@data_adaugare", FbDbType.TimeStamp).Value = newDr["data_adaugare"];
            cmd.Parameters.Add("@comandat", FbDbType.SmallInt).Value = newDr["comandat"];
            cmd.Parameters.Add("@data_comanda", FbDbType.TimeStamp).Value = newDr["data_comanda"];
            cmd.Parameters.Add("@servit", FbDbType.SmallInt).Value = newDr["servit"];
            cmd.Parameters.Add("@data_servire", FbDbType.TimeStamp).Value = newDr["data_servire"];
            cmd.Parameters.Add("@anulat", FbDbType.SmallInt).Value = newDr["anulat"];
            cmd.Parameters.Add("@specificatii", FbDbType.VarChar).Value = newDr["specificatii"];
            cmd.Parameters.Add("@n_tiparit", FbDbType.SmallInt).Value = newDr["n_tiparit"];
            cmd.Parameters.Add("@id_meniu", FbDbType.Integer).Value = newDr["id_meniu"];
            cmd.Parameters.Add("@id_grup_meniu", FbDbType.SmallInt).Value = newDr["id_grup_meniu"];
            cmd.Parameters.Add("@nr_meniuri", FbDbType.SmallInt).Value = newDr["nr_meniuri"];
            cmd.Parameters.Add("@categorie", FbDbType.VarChar).Value = newDr["categorie"];
            cmd.Parameters.Add("@p_discount", FbDbType.Numeric).Value = newDr["p_discount"];

            try
            {
                // The same DataRow is attached to the grid, and its list position is one past the
                // current child count.
                gridDiscountClient = GetGridArticolComanda(newDr, -1, "ArticoleComanda");
                gridDiscountClient.SetValue(AttachedProperties.DataRowProperty, newDr);
                gridDiscountClient.SetValue(AttachedProperties.ListPositionProperty, stacklayoutArticoleComanda.Children.Count + 1);
                ProcentDiscountClient = Convert.ToDecimal(dr["discount"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                // Inserting at Count appends the line at the end of the order list.
                stacklayoutArticoleComanda.Children.Insert(stacklayoutArticoleComanda.Children.Count, gridDiscountClient);
                // gridDiscountTotal is pointed at the same grid as gridDiscountClient.
                gridDiscountTotal = gridDiscountClient;

                // The row is added locally and totals are recalculated before the INSERT, so a
                // failed insert leaves the line on screen and shows the popup.
                _dtArticoleMasa.Rows.Add(newDr);
                ActualizeazaValoareComanda(IndexComandaSelectata);

                await Task.Run(() =>
                {
                    Functions.OpenConnection(cmd);
                    cmd.ExecuteNonQuery();
                    Functions.CloseConnection(cmd);
                });
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea discount-ului pentru clientul selectat!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                return;
            }
            }
        }

        // Reached after a successful accept, or when there was no discount to add or remove. This
        // closes the client panel, disables accept, clears the selection and search text, and
        // refreshes the header.
        SwitchUIMod(false, _viewClient.StacklayoutClient);
        mod_Client = false;
        _viewClient.ButtonClientAccepta.IsEnabled = false;
        selectedClient = null;
        RefreshHeaderText(true);
        boxviewClient.IsVisible = false;
        _viewClient.EntryClientCautare.Text = string.Empty;
        
    }

    /// <summary>
    /// Closes the client panel without touching the order. It re-enables buttonClient with white
    /// text and clears the selection and search.
    /// </summary>
    private void buttonClientRenunta_Clicked(object sender, EventArgs e)
    {
        SwitchUIMod(false, _viewClient.StacklayoutClient);
        buttonClient.IsEnabled = true;
        buttonClient.TextColor = Colors.White;
        mod_Client = false;
        _viewClient.ButtonClientAccepta.IsEnabled = false;
        selectedClient = null;
        boxviewClient.IsVisible = false;
        _viewClient.EntryClientCautare.Text = string.Empty;
    }

    /// <summary>
    /// Moves the highlight to the pressed history entry. The sender must be a Button inside a Grid
    /// whose first child is the highlight image, and the colors come from its attached InitialColor
    /// and SelectedColor properties.
    /// </summary>
    private void buttonIstoricMasaSelecteaza_Clicked(object sender, EventArgs e)
    {
        // The previous entry gets its initial color back, its image is hidden and its labels are
        // set to black.
        if (selectedIstoricMasaComanda != null)
        {
            Color initialColor = (Color)selectedIstoricMasaComanda.GetValue(AttachedProperties.InitialColorProperty);
            selectedIstoricMasaComanda.Background = initialColor;

            View bkgImg = (View)((Grid)selectedIstoricMasaComanda.Parent).Children[0];
            bkgImg.IsVisible = false;
            for (int i = 0; i < ((Grid)selectedIstoricMasaComanda.Parent).Children.Count;i++)
            {
                View child = (View)((Grid)selectedIstoricMasaComanda.Parent).Children[i];
                if (child is Label)
                    ((Label)child).TextColor = Colors.Black;
            }
        }
        else
        {
            // The open-order button is enabled only on the first selection, since one entry stays
            // selected from then on.
            _viewIstoricMasa.ButtonIstoricMasaDeschideComanda.IsEnabled = true;
        }
        selectedIstoricMasaComanda = (Button)sender;
        Color selectedColor = (Color)selectedIstoricMasaComanda.GetValue(AttachedProperties.SelectedColorProperty);
        selectedIstoricMasaComanda.Background = selectedColor;
        View image = (View)((Grid)selectedIstoricMasaComanda.Parent).Children[0];
        image.IsVisible = true;

        // The labels of the new entry are turned white to stand out against the selected color.
        for (int i = 0; i < ((Grid)selectedIstoricMasaComanda.Parent).Children.Count; i++)
        {
            View child = (View)((Grid)selectedIstoricMasaComanda.Parent).Children[i];
            if (child is Label)
                ((Label)child).TextColor = Colors.White;
        }
    }

    /// <summary>
    /// Stops silently without a connection, otherwise awaits TiparesteBon.
    /// </summary>
    private async void buttonTiparireBon_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable()) return;

        await TiparesteBon();
    }
    /// <summary>
    /// Requests a printed bill by setting nprint_request = 1 on qualifying lines and then on the
    /// order. It needs the PrintNotaPlata right or admin rights. These database calls run
    /// synchronously on the UI thread.
    /// </summary>
    private async void buttonNotaDePlata_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable()) return;

        // Any child counts here, including the edit bar, so the real article check comes later
        // through hasArticles.
        if (stacklayoutArticoleComanda.Children.Count == 0)
        {
            await this.ShowPopupAsyncEx("Nu exista articole selectate pe masa curenta!", EDialogButtons.Accept, "");
            return;
        }

        if (User.PrintNotaPlata || User.IsAdmin)
        {
            try
            {
            FbCommand cmd = Global.GetCommand();
            // One parameter is added once, and its value is reassigned for each row and finally
            // for the order id.
            cmd.CommandText = "UPDATE comenzi_detalii set nprint_request = 1 where id = @id";            
            cmd.Parameters.Add("@id", FbDbType.Integer);

            if (stacklayoutArticoleComanda.Children.Count > 0)
            {
                bool hasArticles = false;
                // The edit bar is taken out of the stack so the loop only sees article grids. It
                // is not put back here.
                if (gridBaraEditare != null)
                    stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);

                foreach (View grid in stacklayoutArticoleComanda.Children)
                {
                    if (grid is Grid && ((Grid)grid).GetValue(AttachedProperties.DataRowProperty) is DataRow dr1)
                    {
                        var state = ((Grid)grid).GetValue(AttachedProperties.StateProperty) as string;
                        if (dr1 != null)
                        {
                            bool canPrint = false;
                            // With accept_payment_without_order set in the first config row, a
                            // line only needs a positive quantity, no cancellation and a state
                            // other than "Discount". Otherwise it must also be ordered and served.
                            // For example, cantitate 2 with comandat 1 and servit 0 is marked only
                            // when the flag is set.
                            if (DtConfig != null && DtConfig.Rows.Count > 0 && 
                                Global.ParseBoolObject(DtConfig.Rows[0]["accept_payment_without_order"]))
                            {
                                canPrint = true;
                            }

                            if (canPrint)
                            {
                                //doar cantitate > 0, doar daca nu e anulat, sa nu fie disount
                                if (Convert.ToDecimal(dr1["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) > 0 && Convert.ToInt32(dr1["anulat"]) == 0 && state != "Discount")
                                {
                                    cmd.Parameters[0].Value = dr1["id"];
                                    Functions.OpenConnection(cmd);
                                    cmd.ExecuteNonQuery();
                                    Functions.CloseConnection(cmd);
                                    hasArticles = true;

                                }
                            }
                            else
                            {
                                if (Convert.ToDecimal(dr1["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) > 0 && !Global.ParseBoolObject(dr1["anulat"]) &&
                                    Global.ParseBoolObject(dr1["comandat"]) && Global.ParseBoolObject(dr1["servit"]) &&
                                state != "Discount")
                                {
                                    cmd.Parameters[0].Value = dr1["id"];
                                    Functions.OpenConnection(cmd);
                                    cmd.ExecuteNonQuery();
                                    Functions.CloseConnection(cmd);
                                    hasArticles = true;
                                    
                                }
                            }

                        }


                    }
                }

                // Discount lines are marked only when at least one article qualified. Otherwise a
                // popup explains that a served article is needed, and the order is not marked.
                if (hasArticles)
                {
                    foreach (View grid in stacklayoutArticoleComanda.Children)
                    {
                        if (grid is Grid && ((Grid)grid).GetValue(AttachedProperties.DataRowProperty) is DataRow dr1)
                        {
                            var state = ((Grid)grid).GetValue(AttachedProperties.StateProperty) as string;
                            if (dr1 != null && state == "Discount")
                            {
                                cmd.Parameters[0].Value = dr1["id"];
                                Functions.OpenConnection(cmd);
                                cmd.ExecuteNonQuery();
                                Functions.CloseConnection(cmd);
                                hasArticles = true;
                            }
                        }
                    }

                }
                else
                {
                    await this.ShowPopupAsyncEx("Pentru tiparirea notei de plata trebuie sa aveti cel putin un articol servit.", EDialogButtons.Accept, "");
                    return;
                }


            }

            ResetTimer_UpdateComanda();

            // The same statement text is reassigned, and the shared parameter now carries the
            // selected order's id.
            cmd.CommandText = "UPDATE comenzi set nprint_request = 1 where id = @id";
            cmd.Parameters[0].Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
            Functions.OpenConnection(cmd);
            cmd.ExecuteNonQuery();
            Functions.CloseConnection(cmd);
            }
            catch (Exception ex)
            {
                // On any database error the popup is shown and the method returns, skipping the
                // snackbar and the fade-background reset.
                await this.ShowPopupAsyncEx("A aparut o eroare la trimiterea notei de plata!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                return;
            }

            var source = new CancellationTokenSource();
            var options = new SnackbarOptions
            {
                BackgroundColor = Colors.White,
                TextColor = Colors.Black,
                ActionButtonTextColor = Colors.Red,
                CornerRadius = new CornerRadius(10),
                
            };
            var text = "Nota de plata a fost trimisa spre tiparire!";
            var actionButtonText = "";
            var duration = TimeSpan.FromSeconds(1);

            // A one-second confirmation is shown, anchored to buttonComandaServita.
            await buttonComandaServita.DisplaySnackbar(text, null, actionButtonText, duration, options, source.Token);
        }
        else
        {
            // Without the right, only the mesajLipsaDrept message is shown and nothing is written.
            await this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept, "");
        }
        // Reached after a successful request or after a refused right, but not after the early
        // returns.
        boxviewFadeBackground.IsVisible = false;

    }
    /// <summary>
    /// After the connection check, closes and drops the validation popup before awaiting
    /// ValideazaComandaFermaAsync(false, true).
    /// </summary>
    private async void buttonValidareComanda_FaraTiparire_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable()) return;

        _customPopupValidareComanda.Close();
        _customPopupValidareComanda = null;
        await ValideazaComandaFermaAsync(false, true);
    }

}
