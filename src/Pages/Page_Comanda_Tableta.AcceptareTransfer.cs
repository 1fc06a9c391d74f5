/*
 * Handles the buttons of the table screen's transfer modes and a few related actions: moving items
 * between orders, moving the selected order to another table and service space, adding a preset
 * note to an item's note box, adjusting cached order totals, and handing an order to another
 * waiter by password. The handlers share page state: the mode flags mod_TransferaArticol and
 * mod_TransferaComanda, the target order id transferaArticol_ComandaSelectata, the changed flag
 * transferaArticol_EfectuatModificari, and IndexComandaSelectata into the cached
 * DatabaseCacheMasa.DtComenziMasa. Each database write takes a command from Global.GetCommand and
 * wraps ExecuteNonQuery between Functions.OpenConnection and Functions.CloseConnection. Once a
 * transfer is accepted or cancelled, the handlers hide the transfer panels, clear the row
 * highlight and return the page to its general UI through SwitchUIGeneral(true).
 */
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;
using System.Data;
using System.Globalization;
using System.Linq;
namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    /// <summary>
    /// Holds the change-waiter popup while it is open. It is created in
    /// buttonOSSchimbaOspatar_Clicked and set back to null after a successful change or on cancel.
    /// </summary>
    CustomPopupSchimbaOspatar _customPopupSchimbaOspatar;

    #region Eventuri butoane
    /// <summary>
    /// Cancels the transfer screen. If nothing changed, it only leaves the mode. If something
    /// changed, "Da" saves and reloads the lines. "Nu" drops a newly created empty target order
    /// from the cache and the database and reloads the saved lines. Any other answer returns and
    /// leaves the transfer screen as it is.
    /// </summary>
    private async void buttonTransferRenunta_Clicked(object sender, EventArgs e)
    {
        // With no connection the button does nothing, so the page stays in its current transfer
        // mode.
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        if (transferaArticol_EfectuatModificari)
        {
            var res = await this.ShowPopupAsyncEx("Doriti sa salvati modificarile?", EDialogButtons.DaNuRenunt, "Au fost efectuate modificari!");

            if (res == EDialogResult.DA)
            {
                TransferaProduse_SalveazaModificari();
                IncarcaArticoleMasa();
                SwitchUIGeneral(true);
            }
            else if (res == EDialogResult.NU)
            {
                if (_viewTransferaProduse != null)
                {
                    _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                    _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                    _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                    _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";
                }

                // Only an order that the transfer created, still without lines, is taken back; an
                // order the items were moved to keeps its own (-1 matches no order).
                int idComandaNoua = _dtArticoleMasa.Select("id_comanda = " + transferaArticol_ComandaSelectata).Length == 0 ? transferaArticol_ComandaSelectata : -1;
                // When idComandaNoua is -1 the Select finds no row, so the Delete is skipped.
                var drComanda = DatabaseCacheMasa.DtComenziMasa.Select("id = " + idComandaNoua.ToString()).FirstOrDefault();
                drComanda?.Delete();
                // AcceptChanges removes the deleted row from the table for good, so it doesn't
                // stay behind as a row in the Deleted state.
                DatabaseCacheMasa.DtComenziMasa.AcceptChanges();

                FbCommand cmd = Global.GetCommand();
                cmd.CommandText = "DELETE from comenzi where id = @id";
                cmd.Parameters.Add("@id", FbDbType.Integer).Value = idComandaNoua;

                try
                {
                    Functions.OpenConnection(cmd);
                    cmd.ExecuteNonQuery();
                    Functions.CloseConnection(cmd);
                }
                catch (Exception ex)
                {
                    // On failure it returns before the reload, so the transfer screen stays open
                    // with the grayed arrows.
                    await this.ShowPopupAsyncEx("A aparut o eroare la renuntarea transferului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                    return;
                }

                // The moves changed the order's lines in place, so the saved ones are read back first.
                IncarcaArticoleMasa();
                // Recomputes the shown order's value from the lines just reloaded.
                ActualizeazaValoareComanda(IndexComandaSelectata);

                SwitchUIGeneral(true);
            }
            else
            {
                // The third answer discards nothing and saves nothing; the transfer screen stays
                // as it was.
                return;
            }

            // This tail is shared by the "Da" and "Nu" paths: it shows the selected order's lines
            // again and clears the highlighted row.
            AfiseazaArticoleComanda(IndexComandaSelectata);
            await SwitchUIGeneral(true);
            if (selectedArticoleComanda != null)
            {
                selectedArticoleComanda.BackgroundColor = Colors.LightGray;
                selectedArticoleComanda = null;
            }

            // -1 marks that no target order is chosen.
            transferaArticol_ComandaSelectata = -1;
            if (_viewTransferaProduse != null)
            {
                mod_TransferaArticol = false;
                _viewTransferaProduse.StacklayoutTransferaProduse.IsVisible = false;
            }
            if (_viewTransferaComanda != null)
            {
                mod_TransferaComanda = false;
                _viewTransferaComanda.StacklayoutTransferaComanda.IsVisible = false;
            }
        }
        else
        {
            // Nothing was changed, so the handler only leaves whichever transfer mode is active.
            await SwitchUIGeneral(true);
            if (selectedArticoleComanda != null)
            {
                selectedArticoleComanda.BackgroundColor = Colors.LightGray;
                selectedArticoleComanda = null;
            }

            transferaArticol_ComandaSelectata = -1;
            if (_viewTransferaProduse != null)
            {
                mod_TransferaArticol = false;
                _viewTransferaProduse.StacklayoutTransferaProduse.IsVisible = false;
            }
            if (_viewTransferaComanda != null)
            {
                mod_TransferaComanda = false;
                _viewTransferaComanda.StacklayoutTransferaComanda.IsVisible = false;
            }
        }
    }

    /// <summary>
    /// Accepts the active transfer. The two mode blocks are checked one after the other, so if both
    /// flags were set the item transfer would run first.
    /// </summary>
    private async void buttonTransferAcceptare_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        if (mod_TransferaArticol)
        {
            TransferaProduse_SalveazaModificari();
            IncarcaArticoleMasa();


            if (selectedArticoleComanda != null)
            {
                // A selected cell whose parent Grid is tagged "ModTransferProdus" belongs to the
                // transfer view. After the reload that row may be gone, so the selection is
                // dropped and both arrows are grayed out.
                var origin = (selectedArticoleComanda.Parent as Grid)?.GetValue(AttachedProperties.OriginProperty);
                if ((string)origin == "ModTransferProdus")
                {
                    selectedArticoleComanda = null;
                    _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                    _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                    _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                    _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";
                }
            }

            transferaArticol_EfectuatModificari = false;
            buttonTransferAcceptare.IsEnabled = false;

            // Actualizeaza Valoare comanda
            int indexComanda = 0;
            for (int i = 0; i < DatabaseCacheMasa.DtComenziMasa.Rows.Count; i++)
            {
                DataRow drComanda = DatabaseCacheMasa.DtComenziMasa.Rows[i];
                if (Convert.ToInt32(drComanda["id"]) == transferaArticol_ComandaSelectata)
                {
                    indexComanda = i;
                }
            }

            PickerComanda_UpdateComanda(indexComanda, true, true);

            mod_TransferaArticol = false;
            _viewTransferaProduse.StacklayoutTransferaProduse.IsVisible = false;

            await SwitchUIGeneral(true);
        }

        if (mod_TransferaComanda)
        {
            // Expects both a table button and a service-space button to have been chosen. The
            // table's data comes from the button's attached DataRow, and the space code comes from
            // the other button's ClassId.
            DataRow drMasa = transferComanda_selectedButoaneMasa.GetValue(AttachedProperties.DataRowProperty) as DataRow;
            string codSpatiuServire = transferComanda_selectedButoaneSpatiuServire.ClassId;
            string denumireSpatiuServire = string.Empty;


            // Get denumireSpatiuServire
            foreach (DataRow dr in DatabaseCache.DtSpatiiServire.Rows)
            {
                // Both codes are compared as integers, so "03" and "3" match. If no space matches,
                // the name stays empty and is written as such.
                if (Convert.ToInt32(dr["cod"].ToString().Trim()) == Convert.ToInt32(codSpatiuServire))
                {
                    denumireSpatiuServire = dr["nume"].ToString();
                    break;
                }
            }

            FbCommand cmd = Global.GetCommand();
            // The order keeps its id; only its table and location columns are rewritten.
            cmd.CommandText = "UPDATE comenzi set cod_masa = @cod_masa, cod_locatie = @cod_locatie, denumire_locatie = @denumire_locatie where id = @id";
            cmd.Parameters.Add("@cod_masa", FbDbType.Integer).Value = drMasa["cod"];
            cmd.Parameters.Add("@cod_locatie", FbDbType.Integer).Value = codSpatiuServire;
            cmd.Parameters.Add("@denumire_locatie", FbDbType.VarChar).Value = denumireSpatiuServire;
            cmd.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]);

            try
            {
                Functions.OpenConnection(cmd);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la transferul comenzii!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                return;
            }
            finally
            {
                // The finally block closes the connection whether the update succeeds or the error
                // popup is shown.
                Functions.CloseConnection(cmd);
            }

            // The globals now point to the new table, so the cache is rebuilt for it below.
            Global.IdComanda = drMasa["id_comanda"].ToString().Trim();
            Global.MasaSelectataNume = drMasa["denumire"].ToString();
            Global.CodMasaCurenta = drMasa["cod"].ToString();

            // The new table's orders replace the cached ones of the table left, and the moved order
            // stays the one shown.
            object idComandaMutata = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
            DatabaseCacheMasa.ClearCacheMasa();
            // Rows.Find looks the id up by the table's primary key. If the moved order is not
            // among the new table's orders, Find gives null and IndexOf gives -1.
            IndexComandaSelectata = DatabaseCacheMasa.DtComenziMasa.Rows.IndexOf(DatabaseCacheMasa.DtComenziMasa.Rows.Find(idComandaMutata));

            try
            {
                RefreshComenziMasaAsync();
            }
            catch (Exception ex)
            {
                await this.ShowPopupAsyncEx("A aparut o eroare la acceptarea transferului!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
                return;
            }

            mod_TransferaComanda = false;
            _viewTransferaComanda.StacklayoutTransferaComanda.IsVisible = false;

            await SwitchUIGeneral(true);
        }
    }

    /// <summary>
    /// Appends the tapped button's StyleId to the note text unless the text already contains it as
    /// a substring. A comma goes first only when the text is longer than one character and doesn't
    /// already end in one. Example: "fara" becomes "fara," and then "fara, " plus the note. Empty
    /// text just gets a space and the note.
    /// </summary>
    private void buttonAdaugaSpecificatie_Clicked(object sender, EventArgs e)
    {
        string specificatie = ((Button)sender).StyleId;
        if (!_customPopupSpecificatii.EntrySpecificatii.Text.Contains(specificatie))
        {
            bool adaugaVirgulaNaintePlus = false;
            if (_customPopupSpecificatii.EntrySpecificatii.Text.Length > 1 && _customPopupSpecificatii.EntrySpecificatii.Text[_customPopupSpecificatii.EntrySpecificatii.Text.Length - 1] != ',')
            {
                adaugaVirgulaNaintePlus = true;
            }

            if (adaugaVirgulaNaintePlus)
            {
                _customPopupSpecificatii.EntrySpecificatii.Text += ",";
            }
            _customPopupSpecificatii.EntrySpecificatii.Text += " " + specificatie;
        }
    }

    /// <summary>
    /// Adds value, which may be negative, to the "total" of the order at indexComanda and writes
    /// the sum to both "valoare" and "total". The stored text has its comma turned into a dot and
    /// is parsed invariantly, so "12,50" plus -3 gives 9.50 in both columns.
    /// </summary>
    private void ModificaValoareComandaLocal(int indexComanda, decimal value)
    {
        decimal ValoareVeche = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
        ValoareVeche += value;
        DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["valoare"] = ValoareVeche;
        DatabaseCacheMasa.DtComenziMasa.Rows[indexComanda]["total"] = ValoareVeche;
    }

    /// <summary>
    /// Same calculation as the index overload, applied directly to a given order row.
    /// </summary>
    private void ModificaValoareComandaLocal(DataRow drComanda, decimal value)
    {
        decimal ValoareVeche = Convert.ToDecimal(drComanda["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
        ValoareVeche += value;
        drComanda["valoare"] = ValoareVeche;
        drComanda["total"] = ValoareVeche;
    }

    /// <summary>
    /// Replaces the special-operations popup with the change-waiter popup. It can't be dismissed by
    /// tapping outside, so only its buttons or pressing Enter in the password box close it. Enter
    /// runs the same accept handler as the button.
    /// </summary>
    private async void buttonOSSchimbaOspatar_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        _customPopupOperatiiSpeciale.Close();
        _customPopupOperatiiSpeciale = null;

        _customPopupSchimbaOspatar = new CustomPopupSchimbaOspatar();
        _customPopupSchimbaOspatar.CanBeDismissedByTappingOutsideOfPopup = false;
        _customPopupSchimbaOspatar.ButtonSchimbaOspatarAccepta.Clicked += (s, a) => buttonSchimbaOspatarAccepta_Clicked(s, a);
        _customPopupSchimbaOspatar.ButtonSchimbaOspatarRenunta.Clicked += (s, a) => buttonSchimbaOspatarRenunta_Clicked(s, a);
        _customPopupSchimbaOspatar.EntrySchimbaOspatar_Parola.Completed += (s, a) => buttonSchimbaOspatarAccepta_Clicked(s, a);
        _customPopupSchimbaOspatar.EntrySchimbaOspatar_Parola.Focus();
        await this.ShowPopupAsync(_customPopupSchimbaOspatar);
    }

    /// <summary>
    /// Finds the waiter whose stored password matches the one typed, checks that this waiter is
    /// assigned to the current table, and then writes the new waiter to the cached order and to the
    /// comenzi row. The popup closes only after a successful change. A wrong password clears the
    /// box and keeps the popup open.
    /// </summary>
    private async void buttonSchimbaOspatarAccepta_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        if (!String.IsNullOrWhiteSpace(_customPopupSchimbaOspatar.EntrySchimbaOspatar_Parola.Text))
        {
            // NewRow gives a detached placeholder that a match replaces. If several waiters share
            // the password, the loop keeps the last one.
            DataRow drUser = DtOspatari.NewRow();
            bool isFound = false;
            // Passwords are stored as the login stores them: "#" and the AES of the password.
            string parolaIntrodusa = "#" + Global.EncryptStringAES(_customPopupSchimbaOspatar.EntrySchimbaOspatar_Parola.Text, Global.EncryptedKey);
            foreach (DataRow dr in DtOspatari.Rows)
            {
                if (dr["parola"].ToString().Trim() == parolaIntrodusa)
                {
                    drUser = dr;
                    isFound = true;
                }
            }

            if (isFound)
            {
                if (drUser["parola"].ToString().Trim() == parolaIntrodusa)
                {
                    bool isMasaOspatarFound = false;
                    foreach (DataRow dr in DtMeseOspatari.Rows)
                    {
                        if (dr["cod_ospatar"].ToString().Trim() == drUser["cod"].ToString().Trim()
                        && dr["cod_masa"].ToString().Trim() == Global.CodMasaCurenta)
                        {
                            isMasaOspatarFound = true;
                        }
                    }

                    if (isMasaOspatarFound)
                    {
                        // The cache is updated before the database write, with the code stored as
                        // trimmed text.
                        DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["cod_ospatar"] = drUser["cod"].ToString().Trim();

                        FbCommand fbCommand = Global.GetCommand();
                        fbCommand.CommandText = "UPDATE comenzi set cod_ospatar = @cod_ospatar where id = @id";
                        fbCommand.Parameters.Add("@cod_ospatar", FbDbType.Integer).Value = Convert.ToInt32(drUser["cod"]);
                        fbCommand.Parameters.Add("@id", FbDbType.Integer).Value = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"]);

                        // The update runs on a background thread, so the UI stays responsive while
                        // the database is reached.
                        await Task.Run(() =>
                        {
                            Functions.OpenConnection(fbCommand);
                            fbCommand.ExecuteNonQuery();
                            Functions.CloseConnection(fbCommand);
                        });

                        await this.ShowPopupAsyncEx("Comanda a fost transferata ospatarului " + drUser["nume"]?.ToString() + ".", EDialogButtons.Accept, "");
                        RefreshHeaderText(true);
                    }
                    else
                    {
                        // Returns without closing the popup, so another password can be tried.
                        await this.ShowPopupAsyncEx("Ospatarul nu are acces la aceasta masa!", EDialogButtons.Accept, "Operatia a fost anulata.");
                        return;
                    }

                    _customPopupSchimbaOspatar.Close();
                    _customPopupSchimbaOspatar = null;
                }
            }
            else
            {
                await this.ShowPopupAsyncEx("Parola gresita!", EDialogButtons.Accept, "");
                _customPopupSchimbaOspatar.EntrySchimbaOspatar_Parola.Text = String.Empty;
                return;
            }
        }
        else
        {
            await this.ShowPopupAsyncEx("Introduceti parola!", EDialogButtons.Accept, "");
            _customPopupSchimbaOspatar.EntrySchimbaOspatar_Parola.Text = String.Empty;
        }
    }

    /// <summary>
    /// Clears the password box and drops the page's reference to the popup.
    /// </summary>
    private void buttonSchimbaOspatarRenunta_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        _customPopupSchimbaOspatar.EntrySchimbaOspatar_Parola.Text = String.Empty;
        _customPopupSchimbaOspatar = null;
    }
    #endregion
}
