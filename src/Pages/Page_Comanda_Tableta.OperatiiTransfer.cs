/*
 * Runs three table-page operations behind user rights: asking for a fiscal receipt, moving article
 * lines between two orders of the same table, and opening the panel that moves a whole order to
 * another table. Printing sets bprint_request on the order row. When the page stays open
 * afterwards, a Firebird event listener marks the cached row as printed. The two transfer entry
 * points are toggles that cannot both be active: entering one closes the client, history and
 * payment panels and locks the general UI through SwitchUIGeneral(false), and leaving it calls
 * SwitchUIGeneral(true). Article transfers are rebuilt on screen from detached row copies and
 * written back only by TransferaProduse_SalveazaModificari.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui.Graphics.Text;
using RentaRia.Classes;
using System;
using System.Data;
using System.Diagnostics.Metrics;
using System.Globalization;
using System.Linq;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.PlatformConfiguration;
using static Microsoft.Maui.ApplicationModel.Permissions;
using RentaRia.Pages.Comanda;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    /// <summary>
    /// True while the client panel is open; both transfer entry points close it, hide its overlay
    /// and re-enable buttonClient before showing their own panel.
    /// </summary>
    bool mod_Client;
    /// <summary>
    /// True while the table-history panel is open; closed the same way as the client panel when a
    /// transfer panel opens.
    /// </summary>
    bool mod_IstoricMasa;
    /// <summary>
    /// Database id of the order receiving transferred articles, not a row index: it is matched
    /// against the "id" column and written as id_comanda. -1 means no target, and it is set back to
    /// -1 whenever the article-transfer panel closes.
    /// </summary>
    int transferaArticol_ComandaSelectata = -1;
    /// <summary>
    /// Listener for the receipt-printed event of the latest print request, kept in a field so the
    /// next request can cancel it before creating a new one.
    /// </summary>
    FbRemoteEvent fbEvent_TiparireBon;

    // The first serving area, as on the phone: its button starts selected and its tables are
    // the ones listed first (TransferComanda_IncarcaMese(1)).
    int transferComanda_SpatiuServireSelectat = 1;
    /// <summary>
    /// Text shown when the user lacks the right for an operation; all three entry points in this
    /// file show it on refusal.
    /// </summary>
    string mesajLipsaDrept;

    /// <summary>
    /// A receipt is requested only for a paid order (comandaIncasata) and only by a user with
    /// BonFiscal or admin rights. An order already marked b_tiparit can be reprinted only with
    /// BonFiscal2 and after a yes/no confirmation. Without BonFiscal2 the method shows
    /// mesajLipsaDrept and stops there.
    /// </summary>
    async Task TiparesteBon()
    {
        if (User.BonFiscal || User.IsAdmin)
        {
            if (comandaIncasata)
            {
                bool tipareste = false;
                // b_tiparit is read from the cached order row at IndexComandaSelectata, so the
                // cache decides whether this counts as a reprint.
                if (Global.ParseBoolObject(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["b_tiparit"]))
                {
                    if (User.BonFiscal2)
                    {
                        if ((await this.ShowPopupAsyncEx("Doriti sa il retipariti?", EDialogButtons.DaNu, "Bonul fiscal a fost deja tiparit!")) == EDialogResult.DA)
                        {
                            tipareste = true;
                        }
                    }
                    else
                    {
                        await this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept, "");
                        return;
                    }
                }
                else
                {
                    // First print of this order: no confirmation is asked.
                    tipareste = true;
                }
                // Stays false when the user answers no to the reprint question, which skips both
                // the listener and the database request.
                if (tipareste)
                {
                    // The listener is queued before the request: the printer may post
                    // "bontiparit_<id>" as soon as the request is committed, and an event posted
                    // before the queue is lost.
                    if (!Global.ParseBoolObject(DtConfig.Rows[0]["leave_table_after_fiscalreceipt"]))
                    {
                        // This branch runs when the page stays open. It listens for the Firebird
                        // event "bontiparit_<id>" so the cached row is marked as printed once the
                        // receipt has actually come out. For order id 42 it waits on
                        // "bontiparit_42". The previous listener is cancelled here rather than
                        // inside its own event: right after an event the client re-queues it on
                        // the same connection, and a cancel at that moment hangs the app.
                        fbEvent_TiparireBon?.CancelEvents();
                        fbEvent_TiparireBon = new FbRemoteEvent(Global.GetFirebirdConnection().ConnectionString);
                        // The event may come after the page has closed, when the cache holds another table's orders.
                        DataRow drComandaBon = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata];
                        fbEvent_TiparireBon.RemoteEventCounts += (s, ex) =>
                        {
                            // The handler acts only when the event count is exactly 1. The event comes
                            // on the client's own thread, so the row and the alert are handled on the UI's.
                            if (ex.Counts == 1) MainThread.BeginInvokeOnMainThread(() =>
                            {
                                drComandaBon["b_tiparit"] = 1;
                                DisplayAlert("", Environment.NewLine + "Bonul a fost tiparit cu succes!", "OK");
                            });
                        };
                        fbEvent_TiparireBon.Open();
                        // The event name is built from the trimmed order id; the same id is sent
                        // in the UPDATE below.
                        fbEvent_TiparireBon.QueueEvents(new string[] { "bontiparit_" + DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"].ToString().Trim() });
                    }

                    // The request is only a flag, bprint_request = 1, on the order row. Nothing
                    // here waits for the print itself; confirmation comes through the event
                    // listener or not at all.
                    try
                    {
                        var cmdBonPrint = Global.GetCommand();
                        cmdBonPrint.CommandText = "UPDATE comenzi set bprint_request = 1 where id = @id";
                        cmdBonPrint.Parameters.Add("@id", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                        cmdBonPrint.OpenConnection();
                        cmdBonPrint.ExecuteNonQuery();
                        cmdBonPrint.CloseConnection();
                    }
                    catch (Exception error)
                    {
                        // On a database failure the method returns before the leave-table logic;
                        // no request was made, so no print confirmation comes.
                        await this.ShowPopupAsyncEx("A aparut o eroare la tiparirea bonului fiscal!" + Environment.NewLine + Global.GetFullErrorMessage(error), EDialogButtons.Accept, "Eroare");
                        return;
                    }
                    // With leave_table_after_fiscalreceipt set, no listener was created. Instead a
                    // five-second snackbar is shown on buttonComandaServita and the page is
                    // popped, returning to the previous page.
                    if (Global.ParseBoolObject(DtConfig.Rows[0]["leave_table_after_fiscalreceipt"]))
                    {
                        var cancellationTokenSource = new CancellationTokenSource();
                        var snackbarOptions = new SnackbarOptions
                        {
                            BackgroundColor = Colors.White,
                            TextColor = Colors.Black,
                            ActionButtonTextColor = Colors.Red,
                            CornerRadius = new CornerRadius(10),
                        };
                        string text = "Bonul a fost tiparit cu succes!";
                        string actionButtonText = "OK";
                        TimeSpan duration = TimeSpan.FromSeconds(5);

                        await buttonComandaServita.DisplaySnackbar(text, null, actionButtonText, duration, snackbarOptions, cancellationTokenSource.Token);

                        // After this pop the cached rows may belong to another table, which is why
                        // the listener branch above captures its row beforehand.
                        await Navigation.PopAsync();
                    }
                }
            }
            else
            {
                await this.ShowPopupAsyncEx("Comanda nu a fost incasata!", EDialogButtons.Accept, "");
            }
        }
        else
        {
            await this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept, "");
        }
        // Hides the fade overlay on the paths that reach the end. The early returns for a missing
        // reprint right and for a failed UPDATE leave it as it was.
        boxviewFadeBackground.IsVisible = false;
    }
    /// <summary>
    /// Toggles the article-transfer panel. Nothing happens while the order-transfer panel is open.
    /// The first call opens the panel, and the next call closes it, offering to save if lines were
    /// moved.
    /// </summary>
    async Task OperatiiSpeciale_TransferaProduse()
    {
        if (User.TransferaProduse || User.IsAdmin)
        {
            // The transfer view is created on the main thread before the mode checks below use
            // _viewTransferaProduse.
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                CreateViewTransferaProduse();
            });

            if (!mod_TransferaComanda)
            {
                if (!mod_TransferaArticol)
                {
                    // Entering transfer mode: the general UI is locked first, then any open side
                    // panel is closed and its button restored to enabled with white text.
                    await SwitchUIGeneral(false);

                    if (mod_Client)
                    {
                        _viewClient.StacklayoutClient.IsEnabled = false;
                        _viewClient.StacklayoutClient.IsVisible = false;
                        stacklayoutButoanePagini.IsVisible = true;

                        boxviewClient.IsVisible = false;
                        mod_Client = false;

                        buttonClient.IsEnabled = true;
                        buttonClient.TextColor = Colors.White;
                    }
                    if (mod_IstoricMasa)
                    {
                        _viewIstoricMasa.StacklayoutIstoricMasa.IsVisible = false;
                        _viewIstoricMasa.StacklayoutIstoricMasa.IsEnabled = false;
                        stacklayoutButoanePagini.IsVisible = true;
                        boxviewIstoricMasa.IsVisible = false;
                        mod_IstoricMasa = false;

                        buttonIstoricMasa.IsEnabled = true;
                        buttonIstoricMasa.TextColor = Colors.White;
                    }
                    if (mod_Incasare)
                    {
                        _viewIncasare.StacklayoutIncasare.IsVisible = false;
                        _viewIncasare.StacklayoutIncasare.IsEnabled = false;
                        stacklayoutButoanePagini.IsVisible = true;
                        boxviewIncasare.IsVisible = false;
                        mod_Incasare = false;

                        buttonIncasare.IsEnabled = true;
                        buttonIncasare.TextColor = Colors.White;
                    }

                    _viewTransferaProduse.StacklayoutTransferaProduse.IsVisible = true;

                    mod_TransferaArticol = true;

                    // With no article selected, both arrow buttons are disabled and shown with
                    // gray icons, so nothing can be moved until a line is picked.
                    if (selectedArticoleComanda == null)
                    {
                        _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                        _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                        _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                        _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";
                    }

                    // Both panel lists are cleared, so a reopened panel never shows lines left
                    // from a previous session.
                    _viewTransferaProduse.StacklayoutTransferProduseComenzi.Children.Clear();
                    _viewTransferaProduse.StacklayoutTransferProduseArticole.Children.Clear();

                    // After the order buttons are added, transferaArticol_ComandaSelectata is read
                    // as the id of an existing order. Select(...).First() throws
                    // InvalidOperationException when no cached order has that id.
                    TransferaProduse_AdaugaButoaneComenzi(true);

                    // The target's lines are listed only when the table has more than one order;
                    // with a single order the right-hand list stays empty.
                    if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 1)
                    {
                        DataRow rowComanda = DatabaseCacheMasa.DtComenziMasa.Select("id = " + transferaArticol_ComandaSelectata.ToString()).First(); ;
                        var rowsArticole = _dtArticoleMasa.Select("id_comanda = " + rowComanda["id"].ToString());

                        if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 1)
                        {
                            foreach (var x in rowsArticole)
                            {
                                // Each line is shown as a detached copy: NewRow is never added to
                                // _dtArticoleMasa, and the cloned ItemArray is a separate array,
                                // so edits in the panel do not change the cached rows. Quantity
                                // "2,5" becomes "2.5" and parses under the invariant culture to
                                // 2.5.
                                DataRow rowArticol = _dtArticoleMasa.NewRow();
                                rowArticol.ItemArray = (object[])x.ItemArray.Clone();
                                _viewTransferaProduse.StacklayoutTransferProduseArticole.Children.Add(GetGridArticolComanda(rowArticol, Convert.ToDecimal(rowArticol["cantitate"].ToString().Replace(",", "."), CultureInfo.InvariantCulture), "ModTransferProdus"));
                            }
                        }
                    }

                    // A fresh session starts with no changes and the accept button disabled until
                    // a line is moved.
                    transferaArticol_EfectuatModificari = false;
                    buttonTransferAcceptare.IsEnabled = false;
                }
                else
                {
                    // Leaving transfer mode. With pending moves the user chooses between saving
                    // and discarding; without them the panel simply closes.
                    if (transferaArticol_EfectuatModificari)
                    {
                        if ((await this.ShowPopupAsyncEx("Doriti sa salvati modificarile?", EDialogButtons.DaNu, "Au fost efectuate modificari!")) == EDialogResult.DA)
                        {
                            // The save rewrites both orders in the database, then
                            // IncarcaArticoleMasa reloads the table's articles so the cache
                            // matches what was written.
                            TransferaProduse_SalveazaModificari();
                            IncarcaArticoleMasa();
                        }
                        else
                        {
                            // On discard only the arrows are reset; the detached copies are
                            // dropped when the lists are cleared on the next opening.
                            _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                            _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                            _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                            _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";
                        }
                        // The source order's lines are redrawn from data so the main list no
                        // longer shows the moves made on screen.
                        AfiseazaArticoleComanda(IndexComandaSelectata);
                        await SwitchUIGeneral(true);
                        mod_TransferaArticol = false;
                        _viewTransferaProduse.StacklayoutTransferaProduse.IsVisible = false;
                        if (selectedArticoleComanda != null)
                        {
                            selectedArticoleComanda.BackgroundColor = Colors.LightGray;
                            selectedArticoleComanda = null;
                        }
                        // Clearing the target id here keeps a later opening from starting on the
                        // previous session's order.
                        transferaArticol_ComandaSelectata = -1;
                    }
                    else
                    {
                        await SwitchUIGeneral(true);
                        mod_TransferaArticol = false;
                        _viewTransferaProduse.StacklayoutTransferaProduse.IsVisible = false;
                        if (selectedArticoleComanda != null)
                        {
                            selectedArticoleComanda.BackgroundColor = Colors.LightGray;
                            selectedArticoleComanda = null;
                        }
                        transferaArticol_ComandaSelectata = -1;
                    }
                }
            }
        }
        else
        {
            await this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept, "");
        }
    }
    /// <summary>
    /// Replaces the stored lines of both orders with what the two panel lists show now. The left
    /// list (stacklayoutArticoleComanda) belongs to the order at IndexComandaSelectata, and the
    /// right list belongs to the order whose id is transferaArticol_ComandaSelectata. With no
    /// connection available it returns without writing or warning.
    /// </summary>
    void TransferaProduse_SalveazaModificari()
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }
        var cmdUpdateComanda = Global.GetCommand();
        ResetTimer_UpdateComanda();
        // All detail rows of the source order are deleted first, then those of the target, on one
        // opened connection. Every line still wanted must therefore be reinserted by the loops
        // below.
        cmdUpdateComanda.CommandText = "DELETE from comenzi_detalii where id_comanda = @id_comanda";
        cmdUpdateComanda.Parameters.Add("@id_comanda", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"].ToString().Trim();

        cmdUpdateComanda.OpenConnection();
        cmdUpdateComanda.ExecuteNonQuery();

        cmdUpdateComanda.CommandText = "DELETE from comenzi_detalii where id_comanda = @id_comanda";
        // The same command and parameter are reused; only the value changes to the target order's
        // id.
        cmdUpdateComanda.Parameters["@id_comanda"].Value = transferaArticol_ComandaSelectata.ToString().Trim();
        cmdUpdateComanda.ExecuteNonQuery();

        cmdUpdateComanda.CloseConnection();

        // foreach with an explicit Grid type casts every child, so each child of the list must be
        // a Grid. Children without an attached DataRow are skipped.
        foreach (Grid x in stacklayoutArticoleComanda.Children)
        {
            // A line moved whole leaves a zero-quantity placeholder here, which is not written back.
            if (x.GetValue(AttachedProperties.DataRowProperty) is DataRow row && Convert.ToDecimal(row["cantitate"], CultureInfo.InvariantCulture) != 0)
            {
                // Each on-screen row is matched to the article catalogue by code. A row whose code
                // is not in DtArticole (a discount, a tip) is written back on this order, as a copy
                // with a new id: the catalogue lines written before it may have taken its old one.
                DataRow rowArticol = DatabaseCache.DtArticole.Select("cod = '" + row["cod_articol"].ToString().Trim() + "'").FirstOrDefault();
                if (rowArticol != null)
                {
                    // Catalogue lines are rebuilt through CreeazaRowArticol against the source
                    // order's index, with the on-screen quantity.
                    var _rowComanda = CreeazaRowArticol(rowArticol, row, Convert.ToDecimal(row["cantitate"], CultureInfo.InvariantCulture), IndexComandaSelectata, false);
                    IncarcaArticolInBazaDeDate(_rowComanda);
                }
                else
                {
                    // A line made on this screen has no preparat yet, and the column takes no null.
                    row["id_comanda"] = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                    if (row["preparat"] == DBNull.Value) row["preparat"] = 0;
                    DataRow rowNou = _dtArticoleMasa.NewRow();
                    rowNou.ItemArray = (object[])row.ItemArray.Clone();
                    rowNou["id"] = Global.GetNextID("id", "comenzi_detalii");
                    IncarcaArticolInBazaDeDate(rowNou);
                }
            }
        }
        // Same pass for the right-hand list, writing the lines onto the target order.
        foreach (Grid x in _viewTransferaProduse.StacklayoutTransferProduseArticole.Children)
        {
            if (x.GetValue(AttachedProperties.DataRowProperty) is DataRow row && Convert.ToDecimal(row["cantitate"], CultureInfo.InvariantCulture) != 0)
            {
                DataRow rowArticol = DatabaseCache.DtArticole.Select("cod = '" + row["cod_articol"].ToString().Trim() + "'").FirstOrDefault();
                if (rowArticol != null)
                {
                    // The target's row index is found by scanning for its id. If no row matches,
                    // indexComanda stays 0 and the first cached order is used.
                    int indexComanda = 0;
                    for (int i = 0; i < DatabaseCacheMasa.DtComenziMasa.Rows.Count; i++)
                    {
                        if (Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[i]["id"]) == transferaArticol_ComandaSelectata)
                        {
                            indexComanda = i;
                        }
                    }
                    var _rowComanda = CreeazaRowArticol(rowArticol, row, Convert.ToDecimal(row["cantitate"], CultureInfo.InvariantCulture), indexComanda, false);
                    IncarcaArticolInBazaDeDate(_rowComanda);
                }
                else
                {
                    // Lines without a catalogue match get the target id directly, since the row
                    // index above is used only by CreeazaRowArticol.
                    row["id_comanda"] = transferaArticol_ComandaSelectata;
                    if (row["preparat"] == DBNull.Value) row["preparat"] = 0;
                    DataRow rowNou = _dtArticoleMasa.NewRow();
                    rowNou.ItemArray = (object[])row.ItemArray.Clone();
                    rowNou["id"] = Global.GetNextID("id", "comenzi_detalii");
                    IncarcaArticolInBazaDeDate(rowNou);
                }
            }
        }

        // Both orders' totals are recomputed after the inserts. The target is found by id again,
        // and First() requires that id to exist in the cache.
        ActualizeazaValoareComanda(IndexComandaSelectata);
        ActualizeazaValoareComanda(DatabaseCacheMasa.DtComenziMasa.Rows.IndexOf(DatabaseCacheMasa.DtComenziMasa.Select("id = " + transferaArticol_ComandaSelectata).First()));
    }
    /// <summary>
    /// Toggles the whole-order transfer panel, refusing while the article-transfer panel is open.
    /// Opening builds one button per serving area plus a blank extra one, then lists tables through
    /// TransferComanda_IncarcaMese. Closing saves nothing.
    /// </summary>
    async Task OperatiiSpeciale_TransferaComanda()
    {
        if (User.TransferaComanda || User.IsAdmin)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                CreateViewTransferaComanda();
            });

            if (!mod_TransferaArticol)
            {
                if (!mod_TransferaComanda)
                {
                    await SwitchUIGeneral(false);

                    if (mod_Client)
                    {
                        _viewClient.StacklayoutClient.IsEnabled = false;
                        _viewClient.StacklayoutClient.IsVisible = false;
                        stacklayoutButoanePagini.IsVisible = true;

                        boxviewClient.IsVisible = false;
                        mod_Client = false;

                        buttonClient.IsEnabled = true;
                        buttonClient.TextColor = Colors.White;
                    }

                    if (mod_IstoricMasa)
                    {
                        _viewIstoricMasa.StacklayoutIstoricMasa.IsVisible = false;
                        _viewIstoricMasa.StacklayoutIstoricMasa.IsEnabled = false;
                        stacklayoutButoanePagini.IsVisible = true;
                        boxviewIstoricMasa.IsVisible = false;
                        mod_IstoricMasa = false;

                        buttonIstoricMasa.IsEnabled = true;
                        buttonIstoricMasa.TextColor = Colors.White;
                    }

                    if (mod_Incasare)
                    {
                        _viewIncasare.StacklayoutIncasare.IsVisible = false;
                        _viewIncasare.StacklayoutIncasare.IsEnabled = false;
                        stacklayoutButoanePagini.IsVisible = true;
                        boxviewIncasare.IsVisible = false;
                        mod_Incasare = false;

                        buttonIncasare.IsEnabled = true;
                        buttonIncasare.TextColor = Colors.White;
                    }

                    _viewTransferaComanda.StacklayoutTransferaComanda.IsVisible = true;

                    mod_TransferaComanda = true;

                    // The article selection is dropped outright, without resetting its highlight
                    // as the article-transfer exit does.
                    selectedArticoleComanda = null;

                    _viewTransferaComanda.StacklayoutTransferComandaSpatiiServire.Children.Clear();

                    // One button per serving area. ClassId carries the area code that the shared
                    // click handler reads.
                    foreach (DataRow x in DatabaseCache.DtSpatiiServire.Rows)
                    {
                        Button button = new Button
                        {
                            Text = x["nume"].ToString(),
                            BackgroundColor = Colors.LightGray,
                            ClassId = x["cod"].ToString(),
                            CornerRadius = 0,
                            TextColor = Colors.Black,
                            Margin = new Thickness(3 * Global.UIMultiplierWidth, 3 * Global.UIMultiplierHeight),
                            Padding = new Thickness(1 * Global.UIMultiplierWidth, 1 * Global.UIMultiplierHeight),
                            WidthRequest = 120 * Global.UIMultiplierWidth,
                            HeightRequest = 60 * Global.UIMultiplierHeight,
                            FontSize = 13 * Global.SizeMultiplier * Global.UIMultiplierWidth
                        };
                        button.Clicked += (s, ex) =>
                        {
                            buttonModTransfer_SchimbaSpatiuServire_Clicked(s, ex);
                        };
                        // cod must convert to an integer. The area whose code equals
                        // transferComanda_SpatiuServireSelectat is colored and remembered as the
                        // selected button.
                        if (Convert.ToInt32(x["cod"]) == transferComanda_SpatiuServireSelectat)
                        {
                            button.BackgroundColor = Global.TryGetColor("Saga");
                            button.TextColor = Colors.White;
                            transferComanda_selectedButoaneSpatiuServire = button;
                        }
                        _viewTransferaComanda.StacklayoutTransferComandaSpatiiServire.Children.Add(button);
                    }

                    // index is the area whose tables are listed first: 1 normally, 0 when there
                    // are no areas.
                    int index = 1;

                    // Extra unlabeled button with ClassId "0", always added after the area buttons
                    // and wired to the same click handler.
                    Button buttonSpatiuServire = new Button
                    {
                        Text = "",
                        BackgroundColor = Colors.LightGray,
                        ClassId = "0",
                        CornerRadius = 0,
                        Margin = new Thickness(3 * Global.UIMultiplierWidth, 3 * Global.UIMultiplierHeight),
                        Padding = new Thickness(1 * Global.UIMultiplierWidth, 1 * Global.UIMultiplierHeight),
                        HeightRequest = 60 * Global.UIMultiplierHeight,
                        WidthRequest = 120 * Global.UIMultiplierWidth,
                        FontSize = 13 * Global.SizeMultiplier * Global.UIMultiplierWidth
                    };
                    buttonSpatiuServire.Clicked += (s, ex) =>
                    {
                        buttonModTransfer_SchimbaSpatiuServire_Clicked(s, ex);
                    };

                    // With no serving areas, the unlabeled button becomes the selected one and the
                    // tables for code 0 are loaded.
                    if (DatabaseCache.DtSpatiiServire.Rows.Count == 0)
                    {
                        transferComanda_selectedButoaneSpatiuServire = buttonSpatiuServire;
                        index = 0;
                    }

                    _viewTransferaComanda.StacklayoutTransferComandaSpatiiServire.Children.Add(buttonSpatiuServire);

                    TransferComanda_IncarcaMese(index);
                }
                else
                {
                    // Closing only restores the UI and hides the panel; any selection made in it
                    // is not applied here.
                    await SwitchUIGeneral(true);
                    mod_TransferaComanda = false;
                    _viewTransferaComanda.StacklayoutTransferaComanda.IsVisible = false;
                }
            }
        }
        else
        {
            // Refusal as in the other entry points, showing mesajLipsaDrept.
            this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept, "");
        }
    }
}
