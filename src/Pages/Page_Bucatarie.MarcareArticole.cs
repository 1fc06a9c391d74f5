/*
 * Refreshes the order ticket cards from the CitesteComenzi stored procedure and toggles each order
 * item's in-progress and prepared states, both on screen and in comenzi_detalii.
 * ActualizeazaDateSelectivAsync groups the returned rows by id_comanda into CardComanda objects
 * and keeps the views of cards already in Bonuri. It redraws the cards that HasCardChanged reports
 * as changed and removes the views of cards that are gone. The two marking methods first restyle
 * the item's grid by child index, then write the new state on a worker thread and copy it into the
 * same DataRow, which the next click reads to pick its branch. With cardMode false they also move
 * the selection highlight and call CheckStatusInLucru or CheckStatusPreparat at the end.
 */
using CommunityToolkit.Maui.Core;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using static RentaRia.Classes.Global;
using Application = Microsoft.Maui.Controls.Application;
using Button = Microsoft.Maui.Controls.Button;
using DataTable = System.Data.DataTable;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace RentaRia.Pages;

public partial class Page_Bucatarie : Microsoft.Maui.Controls.ContentPage
{
    /// <summary>
    /// Reloads open orders for the selected stock point and reconciles the ticket cards with those
    /// already shown. Cards whose items did not change keep their existing view, so only new or
    /// changed tickets are redrawn.
    /// </summary>
    private async Task ActualizeazaDateSelectivAsync()
    {
        // A new table is made on every refresh, so rows held by the previous cards stay in the old
        // table and can still be compared against.
        dtArticole = new DataTable();
        FbCommand fbCommand = RentaRia.Classes.Global.GetCommand();
        FbDataAdapter fbAdapter = new FbDataAdapter();

        // The query runs on a thread-pool thread, and the card work below starts only after Fill
        // has finished.
        await Task.Run(() =>
        {
            fbCommand.CommandText = "CitesteComenzi";
            fbCommand.CommandType = CommandType.StoredProcedure;
            // gestiuneSelectata is the only argument and limits the result to the selected stock
            // point.
            fbCommand.Parameters.Add("@cod_gestiune", FbDbType.VarChar).Value = gestiuneSelectata;

            fbAdapter.SelectCommand = fbCommand;
            fbAdapter.MissingSchemaAction = MissingSchemaAction.Add;
            // With AcceptChangesDuringFill off, the filled rows stay in the Added state instead of
            // being marked Unchanged.
            fbAdapter.AcceptChangesDuringFill = false;

            fbAdapter.Fill(dtArticole);
            RentaRia.Classes.Functions.CloseConnection(fbCommand);
        });

        // Card reconciliation runs only in Bonuri mode; in other modes the refresh only replaces
        // dtArticole.
        if (eCurrentMod == EMods.Bonuri)
        {
            // Builds one card per distinct id_comanda, in order of first appearance; rows with
            // id_comanda 5, 7, 5 give card 5 with rows 0 and 2, then card 7 with row 1.
            List<CardComanda> tempAfisCards = new List<CardComanda>();
            for (int i = 0; i < dtArticole.Rows.Count; i++)
            {
                bool cardNou = true;
                int iNextId = Convert.ToInt32(dtArticole.Rows[i]["id_comanda"]);
                // An id already in the list means this row's order was grouped when its first row
                // was met.
                foreach (CardComanda listCard in tempAfisCards)
                {
                    if (listCard.ID == iNextId)
                    {
                        cardNou = false;
                        break;
                    }
                }

                if (cardNou)
                {
                    CardComanda newCard = new CardComanda();
                    newCard.ID = iNextId;

                    // Collects every row of this order from the whole table, not just the rows
                    // after i.
                    for (int j = 0; j < dtArticole.Rows.Count; j++)
                    {
                        if (Convert.ToInt32(dtArticole.Rows[j]["id_comanda"]) == newCard.ID)
                        {
                            newCard.drArticole.Add(dtArticole.Rows[j]);
                        }
                    }
                    // ArticoleStatus runs parallel to drArticole, one entry per item, and stays
                    // null until HasCardChanged marks an entry "Nou".
                    newCard.ArticoleStatus = new string[newCard.drArticole.Count];

                    tempAfisCards.Add(newCard);
                }
            }

            foreach (CardComanda NewCard in tempAfisCards)
            {
                // Here true means "needs drawing". It starts true for tickets not shown before, is
                // cleared when an old card matches, and is set again if that card changed.
                bool trebuieDesenat = true;
                bool cardChanged = false;
                // This placeholder is used only when a changed card takes over its old wrapper;
                // for new cards a wrapper is made below instead.
                StackLayout stackLayout = new StackLayout();
                foreach (CardComanda OldCard in Bonuri)
                {
                    if (NewCard.ID == OldCard.ID)
                    {
                        // Carrying over the old views lets an unchanged ticket keep its grid in
                        // place without being rebuilt.
                        NewCard.GridBon = OldCard.GridBon;
                        NewCard.VerticalSlice = OldCard.VerticalSlice;

                        trebuieDesenat = false;
                        // HasCardChanged marks new items in NewCard.ArticoleStatus before
                        // GetGridCard is called for this card.
                        if (HasCardChanged(NewCard, OldCard))
                        {
                            // Only the old grid leaves its wrapper, and the new grid goes into the
                            // same wrapper below, so the ticket keeps its place in the list.
                            OldCard.VerticalSlice.Children.Remove(OldCard.GridBon);
                            cardChanged = true;
                            stackLayout = OldCard.VerticalSlice;
                            trebuieDesenat = true;
                        } 
                    }
                }

                if (trebuieDesenat)
                {
                    // Rows[0] requires dtConfig to hold at least one row at this point, otherwise
                    // it throws.
                    bool afisSunet = RentaRia.Classes.Global.ParseBoolObject(dtConfig.Rows[0]["enable_sounds"]);

                    if (cardChanged)
                    {
                        Grid grid = GetGridCard(NewCard);
                        stackLayout.Children.Add(grid);
                        NewCard.GridBon = grid;
                        NewCard.VerticalSlice = stackLayout;
                    }
                    else
                    {
                        // A ticket not shown before gets its own wrapper at the end of the list;
                        // that wrapper is what is removed once the order disappears.
                        StackLayout stackWrap = new StackLayout();
                        stacklayoutLower_Secondary_List.Children.Add(stackWrap);

                        Grid grid = GetGridCard(NewCard);
                        stackWrap.Children.Add(grid);

                        NewCard.GridBon = grid;
                        NewCard.VerticalSlice = stackWrap;
                    }
                }
            }

            // Any shown ticket whose ID is missing from the new result has its wrapper taken out
            // of the list.
            foreach (CardComanda OldCard in Bonuri)
            {
                bool cardDisparut = true;
                foreach (CardComanda NewCard in tempAfisCards)
                {
                    if (OldCard.ID == NewCard.ID)
                    {
                        cardDisparut = false;
                        break;
                    }
                }
                

                if (cardDisparut)
                {
                   // Cards without a wrapper view are skipped.
                   if(OldCard.VerticalSlice != null)  stacklayoutLower_Secondary_List.Children.Remove(OldCard.VerticalSlice);
                }
            }

            // The next refresh compares against these cards, whose rows belong to the dtArticole
            // filled above.
            Bonuri = tempAfisCards;

            // The count is the number of distinct orders, not of item rows.
            labelMod_ComenziCards_Count.Text = Bonuri.Count.ToString();
        }
    }

    /// <summary>
    /// Returns true when cc1 has an item id that cc2 lacks, and marks that item "Nou" in cc1, or
    /// when cc1 has lost items (it holds fewer than cc2).
    /// </summary>
    private bool HasCardChanged(CardComanda cc1, CardComanda cc2)
    {
        // i follows the position of dr1 in cc1.drArticole so the matching ArticoleStatus entry can
        // be marked.
        bool changed = false;
        int i = 0;
        foreach (DataRow dr1 in cc1.drArticole)
        {
            bool found = false;
            foreach (DataRow dr2 in cc2.drArticole)
            {
                // Ids are compared as trimmed text, and the inner loop does not stop at the first
                // match.
                if (dr1["id"].ToString().Trim() == dr2["id"].ToString().Trim())
                {
                    found = true;
                }
            }

            if (found == false)
            {
                cc1.ArticoleStatus[i] = "Nou";
                changed = true;
            }
            i++;
        }

        // Only ids are compared, so an item whose other columns changed does not count. Old ids
        // {1,2,3} and new {1,2} give true through the count; new {1,4} marks index 1 "Nou"; new
        // {1,2,3} gives false.
        return changed || cc1.drArticole.Count < cc2.drArticole.Count;
    }

    private async Task MarcheazaArticolInLucru(DataRow dr, Button buttonArticol, bool cardMode)
    {
        // In list mode the selection marker (child 10) is hidden on the previous grid and faded in
        // from opacity 0 to 1 over 350 ms on this item's grid; the child indices must match the
        // layout that builds these grids.
        if (cardMode == false)
        {
            if(gridSelectedArticol != null)
            {
                ((BoxView)((Grid)gridSelectedArticol).Children[10]).IsVisible = false;
            }

            gridSelectedArticol = (Grid)buttonArticol.Parent;
            ((BoxView)((Grid)gridSelectedArticol).Children[10]).IsVisible = true;
            ((BoxView)((Grid)gridSelectedArticol).Children[10]).Opacity = 0;

            MainThread.BeginInvokeOnMainThread(() => {
                ((BoxView)((Grid)gridSelectedArticol).Children[10]).FadeTo(1, 350);
            });
        }

        // An empty data_inlucru means the item is not in progress; this branch sets it and the
        // else branch clears it.
        if (dr["data_inlucru"] == DBNull.Value)
        {
            Grid gridArticol = (Grid)buttonArticol.Parent;
            // The view changes before the write, while dr changes only after the write succeeds,
            // so the next click is decided by what reached the database.
            buttonArticol.BackgroundColor = inlucruButtonColor;
            if (cardMode == false)
            {
                ((BoxView)gridArticol.Children[1]).Color = Colors.White;
                ((Label)gridArticol.Children[2]).TextColor = inlucruLabelColor; 
                ((Label)gridArticol.Children[3]).TextColor = inlucruLabelColor; 
                ((Label)gridArticol.Children[4]).TextColor = inlucruLabelColor;
                ((Label)gridArticol.Children[5]).TextColor = inlucruLabelColor;
                ((Label)gridArticol.Children[6]).TextColor = inlucruLabelColor;
                ((Label)gridArticol.Children[11]).IsVisible = true;

                // A quantity above 1 keeps child 4 black, overriding the state colour just set.
                if (Convert.ToInt32(dr["cantitate"]) > 1)
                {
                    ((Label)gridArticol.Children[4]).TextColor = Colors.Black;
                }
            }
            else
            {
                ((Label)gridArticol.Children[1]).TextColor = inlucruLabelColor;
                ((Label)gridArticol.Children[2]).TextColor = inlucruLabelColor;
                ((Button)gridArticol.Children[3]).TextColor = Colors.Red;
                ((Button)gridArticol.Children[5]).IsVisible = true;
            }

            try
            {
                await Task.Run(() =>
                {
                    // One timestamp is taken so the database and dr receive the same value.
                    DateTime paramDateTime = DateTime.Now;
                    FbConnection fbConnection = RentaRia.Classes.Global.GetFirebirdConnection();
                    FbCommand fbCommand2 = fbConnection.CreateCommand();
                    fbCommand2.CommandText = "UPDATE comenzi_detalii set data_inlucru = @data_inlucru where id = @id";
                    fbCommand2.Parameters.Add("@data_inlucru", FbDbType.Date).Value = paramDateTime;
                    fbCommand2.Parameters.Add("@id", FbDbType.Integer).Value = dr["id"].ToString().Trim();
                    RentaRia.Classes.Global.OpenConnectionEx(fbConnection);
                    fbCommand2.ExecuteNonQuery();
                    RentaRia.Classes.Functions.CloseConnection(fbConnection);
                    // If ExecuteNonQuery throws, this line is skipped and dr keeps its previous
                    // state.
                    dr["data_inlucru"] = paramDateTime;
                });
            }
            catch (System.Exception ex)
            {
                // The alert is not awaited, so the method goes on while it is shown.
                DisplayAlert("Eroare!", ex.ToString(), "OK");
            }

            if (cardMode == false)
            {
                // The status check runs whether or not the write succeeded.
                CheckStatusInLucru();
            }
        }
        else
        {
            Grid gridArticol = (Grid)buttonArticol.Parent;
            // Clearing branch: the item returns to the not-prepared colours and the in-progress
            // label (child 11) is hidden.
            buttonArticol.BackgroundColor = nepreparatButtonColor;
            if (cardMode == false)
            {
                ((BoxView)gridArticol.Children[1]).Color = Colors.White;
                ((Label)gridArticol.Children[2]).TextColor = nepreparatLabelColor; 
                ((Label)gridArticol.Children[3]).TextColor = nepreparatLabelColor; 
                ((Label)gridArticol.Children[4]).TextColor = nepreparatLabelColor;
                ((Label)gridArticol.Children[5]).TextColor = nepreparatLabelColor;
                ((Label)gridArticol.Children[6]).TextColor = nepreparatLabelColor;
                ((Label)gridArticol.Children[11]).IsVisible = false;

                if (Convert.ToInt32(dr["cantitate"]) > 1)
                {
                    ((Label)gridArticol.Children[4]).TextColor = Colors.Black;
                }

                //Bara editare
                ((Button)gridBaraEditare.Children[1]).TextColor = Colors.Black;
            }
            else
            {
                ((Label)gridArticol.Children[1]).TextColor = nepreparatLabelColor;
                ((Label)gridArticol.Children[2]).TextColor = nepreparatLabelColor;
                ((Button)gridArticol.Children[3]).TextColor = Colors.Black;
                ((Button)gridArticol.Children[5]).IsVisible = false;
            }

            try
            {
                await Task.Run(() =>
                {
                    FbConnection fbConnection = RentaRia.Classes.Global.GetFirebirdConnection();
                    FbCommand fbCommand2 = fbConnection.CreateCommand();
                    fbCommand2.CommandText = "UPDATE comenzi_detalii set data_inlucru = @data_inlucru where id = @id";
                    fbCommand2.Parameters.Add("@data_inlucru", FbDbType.Date).Value = DBNull.Value;
                    fbCommand2.Parameters.Add("@id", FbDbType.Integer).Value = dr["id"].ToString().Trim();
                    RentaRia.Classes.Global.OpenConnectionEx(fbConnection);
                    fbCommand2.ExecuteNonQuery();
                    RentaRia.Classes.Functions.CloseConnection(fbConnection);
                    dr["data_inlucru"] = DBNull.Value;
                });
            }
            catch (System.Exception)
            {
                // This branch shows a fixed message instead of the exception text shown by the
                // setting branch.
                DisplayAlert("Eroare! Nu apasati de mai multe ori pana nu s-a realizat actiunea dorita!", "Apasati OK pentru a continua", "OK");
            }

            if (cardMode == false)
            {
                CheckStatusInLucru();
            }
        }
    }
    /// <summary>
    /// Toggles the prepared flag with the same selection, restyle, write and status-check order as
    /// MarcheazaArticolInLucru.
    /// </summary>
    private async Task MarcheazaArticolPreparat(DataRow dr, Button buttonArticol, bool cardMode)
    {
        if (cardMode == false)
        {
            if (gridSelectedArticol != null)
            {
                ((BoxView)((Grid)gridSelectedArticol).Children[10]).IsVisible = false;
            }

            gridSelectedArticol = (Grid)buttonArticol.Parent;
            ((BoxView)((Grid)gridSelectedArticol).Children[10]).IsVisible = true;
            ((BoxView)((Grid)gridSelectedArticol).Children[10]).Opacity = 0;

            // Queues the fade on the UI thread, as the other method does through MainThread.
            Device.BeginInvokeOnMainThread(() => {
                ((BoxView)((Grid)gridSelectedArticol).Children[10]).FadeTo(1, 350);
            });
        }

        // A row not yet prepared is marked prepared; otherwise the mark is removed.
        if (RentaRia.Classes.Global.ParseBoolObject(dr["preparat"]) == false)
        {
            Grid gridArticol = (Grid)buttonArticol.Parent;
            buttonArticol.BackgroundColor = preparatButtonColor;

            if (cardMode == false)
            {
                ((BoxView)gridArticol.Children[1]).Color = Colors.White;
                ((Label)gridArticol.Children[2]).TextColor = preparatLabelColor;
                ((Label)gridArticol.Children[3]).TextColor = preparatLabelColor;
                ((Label)gridArticol.Children[4]).TextColor = preparatLabelColor;
                ((Label)gridArticol.Children[5]).TextColor = preparatLabelColor;
                ((Label)gridArticol.Children[6]).TextColor = preparatLabelColor;

                ((Button)gridArticol.Children[7]).IsVisible = false;
                ((Button)gridArticol.Children[7]).IsEnabled = false;
                ((Label)gridArticol.Children[12]).IsVisible = true;
                ((Label)gridArticol.Children[11]).IsVisible = false;

                if (Convert.ToInt32(dr["cantitate"]) > 1)
                {
                    ((Label)gridArticol.Children[4]).TextColor = Colors.Black;
                }
            }
            else
            {
                ((Label)gridArticol.Children[1]).TextColor = preparatLabelColor;
                ((Label)gridArticol.Children[2]).TextColor = preparatLabelColor;
                ((Button)gridArticol.Children[3]).IsVisible = false; ;
                ((Button)gridArticol.Children[4]).TextColor = Colors.Red;
                ((Button)gridArticol.Children[5]).IsVisible = false;
            }
            // Here the connection is created on the calling thread and closed in finally, after
            // the awaited write, whether it succeeded or threw.
            FbConnection fbConnection = RentaRia.Classes.Global.GetFirebirdConnection();
            try
            {
                FbCommand fbCommand2 = fbConnection.CreateCommand();
                fbCommand2.CommandText = "UPDATE comenzi_detalii set preparat = @preparat, data_preparat = @data_preparat where id = @id";
                // preparat is written as 1, and data_preparat gets the current time.
                fbCommand2.Parameters.Add("@preparat", FbDbType.SmallInt).Value = 1;
                fbCommand2.Parameters.Add("@data_preparat", FbDbType.Date).Value = DateTime.Now;
                fbCommand2.Parameters.Add("@id", FbDbType.Integer).Value = dr["id"].ToString().Trim();
                await Task.Run(() =>
                {
                    RentaRia.Classes.Global.OpenConnectionEx(fbConnection);
                    fbCommand2.ExecuteNonQuery();
                    // dr is updated only after a successful ExecuteNonQuery.
                    dr["preparat"] = 1;
                });
            }
            catch (System.Exception)
            {
                DisplayAlert("Eroare! Nu apasati de mai multe ori pana nu s-a realizat actiunea dorita!", "Apasati OK pentru a continua", "OK");
            }
            finally
            {
                RentaRia.Classes.Functions.CloseConnection(fbConnection);
            }

            // Only the prepared status is checked here, because the in-progress state is not
            // touched.
            if (cardMode == false)
            {
                CheckStatusPreparat();
            }
        }
        else
        {
            // Unmarking brings back button 7 and hides label 12 in list mode; an item that is
            // still in progress then gets its in-progress colours again.
            Grid gridArticol = (Grid)buttonArticol.Parent;
            buttonArticol.BackgroundColor = nepreparatButtonColor;

            if (cardMode == false)
            {
                ((BoxView)gridArticol.Children[1]).Color = Colors.White;
                ((Label)gridArticol.Children[2]).TextColor = nepreparatLabelColor;
                ((Label)gridArticol.Children[3]).TextColor = nepreparatLabelColor;
                ((Label)gridArticol.Children[4]).TextColor = nepreparatLabelColor;
                ((Label)gridArticol.Children[5]).TextColor = nepreparatLabelColor;
                ((Label)gridArticol.Children[6]).TextColor = nepreparatLabelColor;

                ((Button)gridArticol.Children[7]).IsVisible = true;
                ((Button)gridArticol.Children[7]).IsEnabled = true;
                ((Button)gridArticol.Children[7]).BackgroundColor = Colors.WhiteSmoke;
                ((Button)gridArticol.Children[7]).TextColor = Colors.Black;
                ((Label)gridArticol.Children[12]).IsVisible = false;

                // An item that was in progress before it was prepared goes back to the in-progress
                // look, not to plain not-prepared, because data_inlucru is kept.
                if (dr["data_inlucru"] != DBNull.Value)
                {
                    ((Label)gridArticol.Children[11]).IsVisible = true;
                    buttonArticol.BackgroundColor = inlucruButtonColor;
                    ((Label)gridArticol.Children[2]).TextColor = inlucruLabelColor;
                    ((Label)gridArticol.Children[3]).TextColor = inlucruLabelColor;
                    ((Label)gridArticol.Children[4]).TextColor = inlucruLabelColor;
                    ((Label)gridArticol.Children[5]).TextColor = inlucruLabelColor;
                    ((Label)gridArticol.Children[6]).TextColor = inlucruLabelColor;
                }

                if (Convert.ToInt32(dr["cantitate"]) > 1)
                {
                    ((Label)gridArticol.Children[4]).TextColor = Colors.Black;
                }
            }
            else
            {
                ((Label)gridArticol.Children[1]).TextColor = nepreparatLabelColor;
                ((Label)gridArticol.Children[2]).TextColor = nepreparatLabelColor;
                ((Button)gridArticol.Children[3]).IsVisible = true   ; ;
                ((Button)gridArticol.Children[4]).TextColor = Colors.Black;
                ((Button)gridArticol.Children[5]).IsVisible = false;

                if (dr["data_inlucru"] != DBNull.Value)
                {
                    buttonArticol.BackgroundColor = inlucruButtonColor;
                    ((Label)gridArticol.Children[1]).TextColor = inlucruLabelColor;
                    ((Label)gridArticol.Children[2]).TextColor = inlucruLabelColor;
                    ((Button)gridArticol.Children[3]).TextColor = Colors.Red;
                }
            }


            // Unlike the marking branch, this write opens and closes its own connection inside the
            // worker lambda.
            try
            {
                await Task.Run(() =>
                {
                    FbConnection fbConnection = RentaRia.Classes.Global.GetFirebirdConnection();
                    FbCommand fbCommand2 = fbConnection.CreateCommand();
                    fbCommand2.CommandText = "UPDATE comenzi_detalii set preparat = @preparat, data_preparat = @data_preparat where id = @id";
                    fbCommand2.Parameters.Add("@preparat", FbDbType.SmallInt).Value = 0;
                    fbCommand2.Parameters.Add("@data_preparat", FbDbType.Date).Value = DBNull.Value;
                    fbCommand2.Parameters.Add("@id", FbDbType.Integer).Value = dr["id"].ToString().Trim();

                    RentaRia.Classes.Global.OpenConnectionEx(fbConnection);
                    fbCommand2.ExecuteNonQuery();
                    RentaRia.Classes.Functions.CloseConnection(fbConnection);

                    // preparat and data_preparat are cleared in the database, but only preparat is
                    // copied into dr.
                    dr["preparat"] = 0;
                });
            }
            catch (System.Exception)
            {
                DisplayAlert("Eroare! Nu apasati de mai multe ori pana nu s-a realizat actiunea dorita!", "Apasati OK pentru a continua", "OK");
            }

            // Both checks run because unmarking can bring back the in-progress state as well as
            // change the prepared one.
            if (cardMode == false)
            {
                CheckStatusInLucru();
                CheckStatusPreparat();
            }
        }
    }
}
