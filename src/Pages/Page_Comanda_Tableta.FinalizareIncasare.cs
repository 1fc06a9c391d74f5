/*
 * Settles a table order on the tablet page in two steps. ActualizeazaDiscountClient walks the
 * article rows on screen and recomputes the discount lines. One kind of line is linked to the
 * selected article through id_leg, and an order-wide line is marked by id_leg -1. Each new value
 * goes into the row's DataRow, its label and comenzi_detalii. FinalizeazaIncasarea checks the
 * amounts typed in the payment panel, marks the order in comenzi and inserts one comenzi_incasari
 * row per payment method with an amount. Only after every write succeeds does it update the cached
 * order row and lock the page. Both methods share DatabaseCacheMasa.DtComenziMasa, indexed by
 * IndexComandaSelectata, and the flags HasDiscountArticol and HasDiscountTotal, which a normal
 * pass clears as it ends.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Graphics;
using RentaRia.Classes;
using System.Data.Common;
using RentaRia.Pages.Comanda;
using System.Data;
using Microsoft.Maui.Controls;
using Plugin.Connectivity;
using Microsoft.Maui.Controls.Shapes;
using System.Text.Json;
using System.Net.Http.Headers;
using Microsoft.Maui.Devices;
using System;
using Microsoft.VisualBasic;

namespace RentaRia.Pages
{
    public partial class Page_Comanda_Tableta : ContentPage
    {
        /// <summary>
        /// Set while scanning a row that is an order-wide discount line (id_leg -1, named DISCOUNT
        /// TOTAL or containing DISCOUNT CLIENT, with a p_discount value). It is cleared once that
        /// row has been rewritten, so on a normal pass it is true only for that one row.
        /// </summary>
        bool HasDiscountTotal;
        /// <summary>
        /// Timestamp written as data on every comenzi_incasari row of one settlement.
        /// FinalizeazaIncasarea reads it but doesn't set it, so it holds whatever was assigned
        /// before the call.
        /// </summary>
        DateTime incasareData;

        #region Metode

        /// <summary>
        /// Each article row carries its DataRow as an attached property. A row whose id_leg equals
        /// the selected article's id gets a discount on that article. An id_leg -1 discount row
        /// gets a discount on the whole order. For each changed row the DataRow, the amount label
        /// and the database are updated, in that order.
        /// </summary>
        private async Task ActualizeazaDiscountClient()
        {
            ResetTimer_UpdateComanda();

            // Shared by both discount cases, and each case overwrites it before use, so one row's
            // value never feeds another row's write.
            decimal DiscountValoare = 0;

            // The foreach casts every child of the stack to Grid; rows without an attached DataRow
            // are skipped.
            foreach (Grid gridArticoleItem in stacklayoutArticoleComanda.Children)
            {
                DataRow dataRowGridArticole;
                dataRowGridArticole = gridArticoleItem.GetValue(AttachedProperties.DataRowProperty) as DataRow; //get data row sent.

                if (dataRowGridArticole != null)
                {
                    // Runs only while an article discount is pending. The selected article's row
                    // is read from the Parent of selectedArticoleComanda, and the row whose id_leg
                    // matches its id is taken as that article's discount line. The flag is cleared
                    // only after the whole loop, so every row is compared.
                    if (HasDiscountArticol == true)
                    {
                        DataRow dataRowSelectedArticol_Comanda;
                        dataRowSelectedArticol_Comanda = selectedArticoleComanda.Parent.GetValue(AttachedProperties.DataRowProperty) as DataRow; //get data row use for selected article.

                        if (dataRowGridArticole["id_leg"].ToString().Trim() == dataRowSelectedArticol_Comanda["id"].ToString().Trim())
                        {
                            ProcentDiscountArticol = Convert.ToDecimal(dataRowGridArticole["p_discount"]);

                            // Percent of the article's total: p_discount 10 and total 45.50 give
                            // 4.55. The total is read as text with commas turned into dots and
                            // parsed invariant, so either decimal separator works.
                            DiscountValoare = ProcentDiscountArticol / 100 * Convert.ToDecimal(dataRowSelectedArticol_Comanda["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);

                            // The price fields hold the positive discount, while value and total
                            // hold the negative one, so the line subtracts from the order: 4.55
                            // becomes -4.55 in total and in the label.
                            dataRowGridArticole["pret"] = DiscountValoare;
                            dataRowGridArticole["pret_tva"] = DiscountValoare;
                            dataRowGridArticole["valoare"] = -DiscountValoare;
                            dataRowGridArticole["total"] = -DiscountValoare;
                            dataRowGridArticole["id_leg"] = dataRowSelectedArticol_Comanda["id"];
                            dataRowGridArticole["p_discount"] = ProcentDiscountArticol;

                            ((Label)((Grid)gridArticoleItem).Children[3]).Text = Convert.ToDecimal(dataRowGridArticole["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00");

                            // Called after the row and label hold the new values and before the
                            // database write.
                            ActualizeazaValoareComanda(IndexComandaSelectata);

                            try
                            {
                                FirebirdSql.Data.FirebirdClient.FbCommand fBcomanda = Global.GetCommand();
                                // Matches on id plus denumire_articol and anulat = 0, so a row
                                // with another name or marked anulat is left as it is. This
                                // statement also stores id_leg and p_discount, which the
                                // order-wide update below does not.
                                fBcomanda.CommandText = "UPDATE comenzi_detalii set pret = @pret, pret_tva = @pret_tva, valoare = @valoare, total = @total, id_leg = @id_leg, p_discount = @p_discount where denumire_articol = @denumire_articol and anulat = 0 and id = @id";
                                fBcomanda.Parameters.Add("@pret", FirebirdSql.Data.FirebirdClient.FbDbType.Numeric).Value = dataRowGridArticole["pret"];
                                fBcomanda.Parameters.Add("@pret_tva", FirebirdSql.Data.FirebirdClient.FbDbType.Numeric).Value = dataRowGridArticole["pret_tva"];
                                fBcomanda.Parameters.Add("@valoare", FirebirdSql.Data.FirebirdClient.FbDbType.Numeric).Value = dataRowGridArticole["valoare"];
                                fBcomanda.Parameters.Add("@total", FirebirdSql.Data.FirebirdClient.FbDbType.Numeric).Value = dataRowGridArticole["total"];
                                fBcomanda.Parameters.Add("@denumire_articol", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = dataRowGridArticole["denumire_articol"];
                                fBcomanda.Parameters.Add("@id_leg", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = dataRowGridArticole["id_leg"];
                                fBcomanda.Parameters.Add("@p_discount", FirebirdSql.Data.FirebirdClient.FbDbType.Numeric).Value = dataRowGridArticole["p_discount"];
                                fBcomanda.Parameters.Add("@id", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = dataRowGridArticole["id"];

                                // The connection is opened and closed around this one statement.
                                Functions.OpenConnection(fBcomanda);
                                fBcomanda.ExecuteNonQuery();
                                Functions.CloseConnection(fBcomanda);
                            }
                            catch (Exception e)
                            {
                                // The popup is awaited, then the method returns. This skips the
                                // remaining rows and the clearing of HasDiscountArticol, while the
                                // DataRow and label keep the values set above.
                                await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea discount-ului!" + Environment.NewLine + Global.GetFullErrorMessage(e), EDialogButtons.Accept, "Eroare");
                                return;
                            }
                        }
                    }

                    // An id_leg of -1 marks a line not tied to an article. Only such a line named
                    // DISCOUNT TOTAL, or containing DISCOUNT CLIENT, turns HasDiscountTotal on,
                    // and only if it has a p_discount; a null percent turns it off.
                    if (dataRowGridArticole["id_leg"].ToString().Trim() == "-1")
                    {
                        if (dataRowGridArticole["denumire_articol"].ToString().Trim() == "DISCOUNT TOTAL" || dataRowGridArticole["denumire_articol"].ToString().Trim().Contains("DISCOUNT CLIENT") == true)
                        {
                            if (dataRowGridArticole["p_discount"].Equals(DBNull.Value))
                            {
                                HasDiscountTotal = false;
                            }
                            else
                            {
                                HasDiscountTotal = true;
                                ProcentDiscountTotal = Convert.ToDecimal(dataRowGridArticole["p_discount"]);
                                // The line's grid is kept in gridDiscountTotal, and its percent in
                                // ProcentDiscountTotal.
                                gridDiscountTotal = gridArticoleItem;
                            }
                        }
                    }

                    // Runs in the same iteration that set the flag. The base is the order total
                    // minus this line's own total, and since that total is negative it is added
                    // back. Order total 90.00 with a line of -10.00 gives 100.00, and 10 percent
                    // of that is 10.00 again, so repeated runs don't compound.
                    if (HasDiscountTotal == true)
                    {
                        ResetTimer_UpdateComanda();

                        // An order with a client name uses ProcentDiscountClient instead of the
                        // percent just read from this row; an empty name uses
                        // ProcentDiscountTotal.
                        if (DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["denumire_client"].ToString() != "")
                        {
                            DiscountValoare = ProcentDiscountClient / 100 * (Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) - Convert.ToDecimal(dataRowGridArticole["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            DiscountValoare = ProcentDiscountTotal / 100 * (Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) - Convert.ToDecimal(dataRowGridArticole["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture));
                        }

                        // Same sign rule as the article line: positive price fields, negative
                        // value and total.
                        dataRowGridArticole["pret"] = DiscountValoare;
                        dataRowGridArticole["pret_tva"] = DiscountValoare;
                        dataRowGridArticole["valoare"] = -DiscountValoare;
                        dataRowGridArticole["total"] = -DiscountValoare;

                        ((Label)((Grid)gridArticoleItem).Children[3]).Text = Convert.ToDecimal(dataRowGridArticole["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00");

                        ActualizeazaValoareComanda(IndexComandaSelectata);

                        ResetTimer_UpdateComanda();

                        try
                        {
                            FirebirdSql.Data.FirebirdClient.FbCommand fBcomanda = Global.GetCommand();
                            // Matched by id, name and anulat = 0; id_leg and p_discount are not
                            // rewritten here.
                            fBcomanda.CommandText = "UPDATE comenzi_detalii set pret = @pret, pret_tva = @pret_tva, valoare = @valoare, total = @total where denumire_articol = @denumire_articol and anulat = 0 and id = @id";
                            fBcomanda.Parameters.Add("@pret", FirebirdSql.Data.FirebirdClient.FbDbType.Numeric).Value = dataRowGridArticole["pret"];
                            fBcomanda.Parameters.Add("@pret_tva", FirebirdSql.Data.FirebirdClient.FbDbType.Numeric).Value = dataRowGridArticole["pret_tva"];
                            fBcomanda.Parameters.Add("@valoare", FirebirdSql.Data.FirebirdClient.FbDbType.Numeric).Value = dataRowGridArticole["valoare"];
                            fBcomanda.Parameters.Add("@total", FirebirdSql.Data.FirebirdClient.FbDbType.Numeric).Value = dataRowGridArticole["total"];
                            fBcomanda.Parameters.Add("@denumire_articol", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = dataRowGridArticole["denumire_articol"];
                            fBcomanda.Parameters.Add("@id", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = dataRowGridArticole["id"];

                            Functions.OpenConnection(fBcomanda);
                            fBcomanda.ExecuteNonQuery();
                            Functions.CloseConnection(fBcomanda);
                        }
                        catch (Exception e)
                        {
                            // Returning here skips the clearing below, so HasDiscountTotal stays
                            // true into the next call.
                            await this.ShowPopupAsyncEx("A aparut o eroare la aplicarea discount-ului!" + Environment.NewLine + Global.GetFullErrorMessage(e), EDialogButtons.Accept, "Eroare");
                            return;
                        }

                        // Cleared so that later rows in the loop are not treated as the order-wide
                        // discount line.
                        HasDiscountTotal = false;
                    }
                }
            }

            // Cleared only on a pass that reached the end; an early return on a write error leaves
            // it set.
            HasDiscountArticol = false;
        }

        /// <summary>
        /// Settles the selected order. The checks run first, and any of them can stop the method
        /// before the database is written. Then the order row is updated and one payment row is
        /// inserted per method whose amount is not 0.00. The cache and the page change only when
        /// all of those writes succeed.
        /// </summary>
        private async Task FinalizeazaIncasarea()
        {
            // A negative remainder means the amounts entered do not cover the order. The method
            // stops here, before any state is touched. The remainder is recomputed first from the
            // amounts as typed, since a tap on Accept does not take the focus from the amount box.
            entryIncasare_Valoare_Unfocused(_viewIncasare.EntryIncasareValoareNumerar, EventArgs.Empty);
            if (Convert.ToDecimal(_viewIncasare.LabelIncasareRestClient.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) < 0)
            {
                await this.ShowPopupAsyncEx("Nu puteti face o incasare partiala!", EDialogButtons.Accept, "");
            }
            else
            {
                // Any amount that VerificaValoareIncasare rejects is replaced by 0.00, so each
                // Convert.ToDecimal below can parse it and that method is skipped when rows are
                // inserted.
                if (!VerificaValoareIncasare(_viewIncasare.EntryIncasareValoareNumerar.Text))
                {
                    _viewIncasare.EntryIncasareValoareNumerar.Text = "0.00";
                }

                if (!VerificaValoareIncasare(_viewIncasare.EntryIncasareValoareCard.Text))
                {
                    _viewIncasare.EntryIncasareValoareCard.Text = "0.00";
                }

                if (!VerificaValoareIncasare(_viewIncasare.EntryIncasareValoareBonuri.Text))
                {
                    _viewIncasare.EntryIncasareValoareBonuri.Text = "0.00";
                }

                if (!VerificaValoareIncasare(_viewIncasare.EntryIncasareValoareCEC.Text))
                {
                    _viewIncasare.EntryIncasareValoareCEC.Text = "0.00";
                }

                // The selected index can point past the last cached order. The method then stops
                // before any row lookup uses that index, as on the phone.
                if (DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1 < IndexComandaSelectata)
                {
                    // _dataComenziMasa is cleared only if it exists.
                    _dataComenziMasa?.Clear();
                    return;
                }

                // Card, BONURI and CEC give no change, so together they may not exceed the order
                // total; only cash can. For example, a total of 100.00 with card 80.00 and CEC
                // 30.00 sums to 110.00 and is refused with nothing written.
                if (Convert.ToDecimal(_viewIncasare.EntryIncasareValoareCard.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) + Convert.ToDecimal(_viewIncasare.EntryIncasareValoareBonuri.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) +
                    Convert.ToDecimal(_viewIncasare.EntryIncasareValoareCEC.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) > Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"], System.Globalization.CultureInfo.InvariantCulture))
                {
                    await this.ShowPopupAsyncEx("Totalul sumelor pentru modalitatile de plata care nu accepta rest este mai mare decat suma de incasat!", EDialogButtons.Accept, "");
                }
                else
                {
                    try
                    {
                        FirebirdSql.Data.FirebirdClient.FbCommand fBcomanda = Global.GetCommand();
                        fBcomanda.CommandText = "UPDATE comenzi set stare_comanda = @stare_comanda, tip_doc = @tip_doc where id = @id";
                        fBcomanda.Parameters.Add("@stare_comanda", FirebirdSql.Data.FirebirdClient.FbDbType.Char).Value = Convert.ToChar("I");
                        fBcomanda.Parameters.Add("@tip_doc", FirebirdSql.Data.FirebirdClient.FbDbType.Char).Value = Convert.ToChar("B");
                        fBcomanda.Parameters.Add("@id", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"].ToString().Trim();
                        Functions.OpenConnection(fBcomanda);
                        fBcomanda.ExecuteNonQuery();
                        Functions.CloseConnection(fBcomanda);

                        // A payment row is written only when the text is other than exactly 0.00,
                        // whether typed or set by the resets above. The same command object is
                        // reused, with its parameters cleared first.
                        if (_viewIncasare.EntryIncasareValoareNumerar.Text != "0.00")
                        {
                            fBcomanda.Parameters.Clear();
                            // The change to hand back is all four amounts minus the order total.
                            // For example, total 100.00 with card 30.00 and cash 100.00 gives
                            // 30.00.
                            decimal restNumerar = Convert.ToDecimal(_viewIncasare.EntryIncasareValoareNumerar.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) + Convert.ToDecimal(_viewIncasare.EntryIncasareValoareCard.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) + Convert.ToDecimal(_viewIncasare.EntryIncasareValoareBonuri.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) + Convert.ToDecimal(_viewIncasare.EntryIncasareValoareCEC.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) - Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                            fBcomanda.CommandText = "INSERT into comenzi_incasari(id, id_comanda, data, cod_ospatar, cod_masa, mod_plata, valoare,  incasat, id_nota, ndp) values(@id, @id_comanda, @data, @cod_ospatar, @cod_masa, @mod_plata, @valoare, @incasat, @id_nota, @ndp)";
                            // Each inserted row takes its id from Global.GetNextID at the moment
                            // of that insert.
                            fBcomanda.Parameters.Add("@id", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = Global.GetNextID("id", "comenzi_incasari", "");
                            fBcomanda.Parameters.Add("@id_comanda", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                            fBcomanda.Parameters.Add("@data", FirebirdSql.Data.FirebirdClient.FbDbType.TimeStamp).Value = incasareData;
                            fBcomanda.Parameters.Add("@cod_ospatar", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"];
                            fBcomanda.Parameters.Add("@cod_masa", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_masa"];
                            fBcomanda.Parameters.Add("@mod_plata", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = "NUMERAR";
                            // valoare is the cash kept for the order and incasat the cash handed
                            // over: with the numbers above, 100.00 - 30.00 = 70.00 and 100.00.
                            // Algebraically valoare equals the order total minus the non-cash
                            // amounts, which the check above keeps from going below zero.
                            fBcomanda.Parameters.Add("@valoare", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Value = Convert.ToDecimal(_viewIncasare.EntryIncasareValoareNumerar.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) - restNumerar;
                            fBcomanda.Parameters.Add("@id_nota", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Value = 0;
                            fBcomanda.Parameters.Add("@ndp", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = string.Empty;
                            fBcomanda.Parameters.Add("@incasat", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Value = Convert.ToDecimal(_viewIncasare.EntryIncasareValoareNumerar.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                            Functions.OpenConnection(fBcomanda);
                            fBcomanda.ExecuteNonQuery();
                            Functions.CloseConnection(fBcomanda);
                        }

                        // Card, BONURI and CEC rows store the same amount as both valoare and
                        // incasat, since none of them gives change.
                        if (_viewIncasare.EntryIncasareValoareCard.Text != "0.00")
                        {
                            fBcomanda.Parameters.Clear();
                            fBcomanda.CommandText = "INSERT into comenzi_incasari(id, id_comanda, data, cod_ospatar, cod_masa, mod_plata, valoare,  incasat, id_nota, ndp) values(@id, @id_comanda, @data, @cod_ospatar, @cod_masa, @mod_plata, @valoare, @incasat, @id_nota, @ndp)";
                            fBcomanda.Parameters.Add("@id", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = Global.GetNextID("id", "comenzi_incasari", "");
                            fBcomanda.Parameters.Add("@id_comanda", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                            fBcomanda.Parameters.Add("@data", FirebirdSql.Data.FirebirdClient.FbDbType.TimeStamp).Value = incasareData;
                            fBcomanda.Parameters.Add("@cod_ospatar", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"];
                            fBcomanda.Parameters.Add("@cod_masa", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_masa"];
                            fBcomanda.Parameters.Add("@mod_plata", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = "CARD";
                            fBcomanda.Parameters.Add("@valoare", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Value = Convert.ToDecimal(_viewIncasare.EntryIncasareValoareCard.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                            fBcomanda.Parameters.Add("@id_nota", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Value = 0;
                            fBcomanda.Parameters.Add("@ndp", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = string.Empty;
                            fBcomanda.Parameters.Add("@incasat", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Value = Convert.ToDecimal(_viewIncasare.EntryIncasareValoareCard.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                            Functions.OpenConnection(fBcomanda);
                            fBcomanda.ExecuteNonQuery();
                            Functions.CloseConnection(fBcomanda);
                        }

                        // Same row layout as the card payment, with mod_plata BONURI.
                        if (_viewIncasare.EntryIncasareValoareBonuri.Text != "0.00")
                        {
                            fBcomanda.Parameters.Clear();
                            fBcomanda.CommandText = "INSERT into comenzi_incasari(id, id_comanda, data, cod_ospatar, cod_masa, mod_plata, valoare,  incasat, id_nota, ndp) values(@id, @id_comanda, @data, @cod_ospatar, @cod_masa, @mod_plata, @valoare,  @incasat, @id_nota, @ndp)";
                            fBcomanda.Parameters.Add("@id", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = Global.GetNextID("id", "comenzi_incasari", "");
                            fBcomanda.Parameters.Add("@id_comanda", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                            fBcomanda.Parameters.Add("@data", FirebirdSql.Data.FirebirdClient.FbDbType.TimeStamp).Value = incasareData;
                            fBcomanda.Parameters.Add("@cod_ospatar", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"];
                            fBcomanda.Parameters.Add("@cod_masa", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_masa"];
                            fBcomanda.Parameters.Add("@mod_plata", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = "BONURI";
                            fBcomanda.Parameters.Add("@valoare", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Value = Convert.ToDecimal(_viewIncasare.EntryIncasareValoareBonuri.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                            fBcomanda.Parameters.Add("@id_nota", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Value = 0;
                            fBcomanda.Parameters.Add("@ndp", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = string.Empty;
                            fBcomanda.Parameters.Add("@incasat", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Value = Convert.ToDecimal(_viewIncasare.EntryIncasareValoareBonuri.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                            Functions.OpenConnection(fBcomanda);
                            fBcomanda.ExecuteNonQuery();
                            Functions.CloseConnection(fBcomanda);
                        }

                        // Same row layout again, with mod_plata CEC.
                        if (_viewIncasare.EntryIncasareValoareCEC.Text != "0.00")
                        {
                            fBcomanda.Parameters.Clear();
                            fBcomanda.CommandText = "INSERT into comenzi_incasari(id, id_comanda, data, cod_ospatar, cod_masa, mod_plata, valoare, incasat, id_nota, ndp) values(@id, @id_comanda, @data, @cod_ospatar, @cod_masa, @mod_plata, @valoare, @incasat, @id_nota, @ndp)";
                            fBcomanda.Parameters.Add("@id", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = Global.GetNextID("id", "comenzi_incasari", "");
                            fBcomanda.Parameters.Add("@id_comanda", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                            fBcomanda.Parameters.Add("@data", FirebirdSql.Data.FirebirdClient.FbDbType.TimeStamp).Value = incasareData;
                            fBcomanda.Parameters.Add("@cod_ospatar", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"];
                            fBcomanda.Parameters.Add("@cod_masa", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_masa"];
                            fBcomanda.Parameters.Add("@mod_plata", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = "CEC";
                            fBcomanda.Parameters.Add("@valoare", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Value = Convert.ToDecimal(_viewIncasare.EntryIncasareValoareCEC.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                            fBcomanda.Parameters.Add("@id_nota", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Value = 0;
                            fBcomanda.Parameters.Add("@ndp", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = string.Empty;
                            fBcomanda.Parameters.Add("@incasat", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Value = Convert.ToDecimal(_viewIncasare.EntryIncasareValoareCEC.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                            Functions.OpenConnection(fBcomanda);
                            fBcomanda.ExecuteNonQuery();
                            Functions.CloseConnection(fBcomanda);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure in any statement shows the full error and returns before the
                        // cache and page changes below.
                        await this.ShowPopupAsyncEx("A aparut o eroare la salvarea incasarii in baza de date!" + Environment.NewLine + Global.GetFullErrorMessage(e), EDialogButtons.Accept, "Eroare");
                        return;
                    }

                    // Reached only if all the writes succeeded. The cache row, the flags and the UI
                    // change only then, so a failed write leaves the order open and the panel up.
                    DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["stare_comanda"] = "I";

                    // SwitchUIMod is called with false for the payment panel, and mod_Incasare is
                    // cleared.
                    SwitchUIMod(false, _viewIncasare.StacklayoutIncasare);
                    mod_Incasare = false;

                    // comandaIncasata is set. The two order buttons and the article grid are then
                    // disabled, the buttons dimmed to 0.4 opacity, and boxviewIncasare hidden.
                    comandaIncasata = true;

                    buttonComandaFerma.IsEnabled = false;
                    buttonComandaFerma.Opacity = .4;
                    buttonComandaFerma.TextColor = Colors.Black;

                    buttonComandaServita.IsEnabled = false;
                    buttonComandaServita.Opacity = .4;
                    buttonComandaServita.TextColor = Colors.White;

                    gridArticole.IsEnabled = false;

                    boxviewIncasare.IsVisible = false;

                    // Awaited last, after the cache row and the page state have already changed.
                    await ValideazaComandaFermaAsync(false, false);
                }
            }
        }

        #endregion
    }
}
