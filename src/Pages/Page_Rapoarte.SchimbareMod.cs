/*
 * Handles the Rapoarte page's switch between the order-status table and the payments table, the
 * detail popups for a row, and the date-picker buttons. The two mode handlers flip the shared
 * ModTabel field and toggle which grids and button colours show. Phone and tablet use separate
 * controls. They call AfiseazaDate under a cover grid while it loads. The details and close
 * handlers read ModTabel to decide which popup to fill or hide, so the mode must be set before a
 * row button is pressed.
 */
using Microsoft.Maui.Graphics;
using System.Data;
using System.Globalization;
using System.Linq;
using RentaRia.Classes;
using Color = Microsoft.Maui.Graphics.Color;

namespace RentaRia.Pages;

public partial class Page_Rapoarte : ContentPage
{
    /// <summary>
    /// Current report mode, starting as SituatieComenzi; every handler in this file branches on it.
    /// </summary>
    ModRapoarte ModTabel = ModRapoarte.SituatieComenzi;


    /// <summary>
    /// Does nothing if already in SituatieComenzi mode, so repeated taps do not clear and reload
    /// the table.
    /// </summary>
    private async void ButtonModSituatieComenzi_CLicked(object sender, EventArgs e)
	{
		if (ModTabel != ModRapoarte.SituatieComenzi)
		{
            if (Global.IsPhone)
            {
                // Old rows are removed before the reload so AfiseazaDate does not append to a
                // stale list.
                stacklayoutSituatieComenzi.Children.Clear();

                ModTabel = ModRapoarte.SituatieComenzi;

                //Configure View Mode
                buttonSituatieComenzi_Phone.BackgroundColor = Colors.DarkGray;
                buttonIncasari_Phone.BackgroundColor = Colors.LightGray;
                gridIncasariColumns.IsVisible = false;
                gridIncasari.IsVisible = false;
                gridSituatieComenziColumns.IsVisible = true;
                gridSituatieComenzi.IsVisible = true;


                // The cover grid overlays the table while the awaited load runs and is hidden once
                // AfiseazaDate returns.
                gridCoverTabel_Phone.IsVisible = true;
                await AfiseazaDate();
                gridCoverTabel_Phone.IsVisible = false;

            }
            else
            {
                // Tablet layout uses its own stack and a single table grid per mode instead of
                // separate header and body grids.
                stacklayoutSituatieComenzi_Tableta.Children.Clear();

                ModTabel = ModRapoarte.SituatieComenzi;
                buttonSituatieComenzi.BackgroundColor = Colors.DarkGray;
                buttonIncasari.BackgroundColor = Colors.LightGray;

                gridTabelIncasari.IsVisible = false;
                gridTabelSituatieComenzi.IsVisible = true;

                gridCoverTabel.IsVisible = true;
                await AfiseazaDate();
                gridCoverTabel.IsVisible = false;
            }

        }
    }

    /// <summary>
    /// Mirror of the SituatieComenzi handler for the payments mode, but the reload happens only
    /// when the payments stack holds no children.
    /// </summary>
    private async void ButtonModIncasari_Clicked(object sender, EventArgs e)
	{
		if (ModTabel != ModRapoarte.Incasari)
		{
            if (Global.IsPhone)
            {
                stacklayoutIncasari.Children.Clear();

                ModTabel = ModRapoarte.Incasari;

                //Configure View Mode
                buttonIncasari_Phone.BackgroundColor = Colors.DarkGray;
                buttonSituatieComenzi_Phone.BackgroundColor = Colors.LightGray;
                gridSituatieComenzi.IsVisible = false;
                gridSituatieComenziColumns.IsVisible = false;
                gridIncasariColumns.IsVisible = true;
                gridIncasari.IsVisible = true;

                // Data is loaded only when the payments stack is empty.
                if (stacklayoutIncasari.Children.Count == 0)
                {
                    gridCoverTabel_Phone.IsVisible = true;
                    await AfiseazaDate();
                    gridCoverTabel_Phone.IsVisible = false;
                }
            }
            else
            {
                stacklayoutIncasari_Tableta.Children.Clear();

                ModTabel = ModRapoarte.Incasari;
                buttonIncasari.BackgroundColor = Colors.DarkGray;
                buttonSituatieComenzi.BackgroundColor = Colors.LightGray;

                gridTabelSituatieComenzi.IsVisible = false;
                gridTabelIncasari.IsVisible = true;

                // The reload is guarded by the child count of stacklayoutIncasari.
                if (stacklayoutIncasari.Children.Count == 0)
                {
                    gridCoverTabel.IsVisible = true;
                    await AfiseazaDate();
                    gridCoverTabel.IsVisible = false;
                }
            }
        }
    }

    /// <summary>
    /// Opens the popup for the tapped row. Each row button carries its DataRow through the
    /// DataRowProperty attached property. The handler does nothing when
    /// Global.IsConnectionAvailable returns false.
    /// </summary>
    private void buttonDeschideComandaDetalii_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        if (ModTabel == ModRapoarte.SituatieComenzi)
        {
            boxviewFadeBackground.IsVisible = true;
            popupComandaSituatieComenzi.IsVisible = true;

            DataRow drSituatieComanda = ((Button)sender).GetValue(Classes.AttachedProperties.DataRowProperty) as DataRow;
            // Looks up the waiter by code in dtOspatari; if no row matches, the waiter label is
            // left empty.
            var ospatar = dtOspatari.Select($"cod = {drSituatieComanda["cod_ospatar"].ToString()}").FirstOrDefault();

            //Update labels
            labelSCNRComandaINFO.Text = drSituatieComanda["id_comanda"].ToString();
            labelSCDataINFO.Text = Convert.ToDateTime(drSituatieComanda["data_comanda"]).ToString("dd.MM.yyyy HH:mm");
            labelSCMasaINFO.Text = drSituatieComanda["cod_masa"].ToString();
            labelSCOspatarINFO.Text = ospatar != null ? ospatar["nume"].ToString() : string.Empty;
            labelSCGestiuneINFO.Text = drSituatieComanda["denumire_gestiune"].ToString();
            labelSCArticolINFO.Text = drSituatieComanda["denumire_articol"].ToString();
            // Convert.ToDecimal parses with the invariant culture, so a stored "2.5" reads as 2.5
            // and is shown as "2.500". The output format uses the current culture's decimal
            // separator.
            labelSCCantitateINFO.Text = string.Format("{0:0.000}", Convert.ToDecimal(drSituatieComanda["cantitate"], CultureInfo.InvariantCulture));
            labelSCPretINFO.Text = string.Format("{0:0.0000}", Convert.ToDecimal(drSituatieComanda["pret"], CultureInfo.InvariantCulture));
            labelSCValoareINFO.Text = string.Format("{0:0.00}", Convert.ToDecimal(drSituatieComanda["valoare"], CultureInfo.InvariantCulture));
            labelSCTVAINFO.Text = string.Format("{0:0.00}", Convert.ToDecimal(drSituatieComanda["valoare_tva"], CultureInfo.InvariantCulture));
            labelSCTotalINFO.Text = string.Format("{0:0.00}", Convert.ToDecimal(drSituatieComanda["total"], CultureInfo.InvariantCulture));

        }

        if (ModTabel == ModRapoarte.Incasari)
        {
            boxviewFadeBackground.IsVisible = true;
            popupComandaIncasari.IsVisible = true;

            // A payment row holds only id_comanda, so the order's number, date and client are
            // fetched from the comenzi table by that id.
            DataRow drIncasare = ((Button)sender).GetValue(Classes.AttachedProperties.DataRowProperty) as DataRow;
            DataTable dtIncasare = new DataTable();
            var cmd_incasare = Global.GetCommand();
            cmd_incasare.CommandText = @"SELECT * from comenzi where id = @id_comanda";
            cmd_incasare.Parameters.Add("@id_comanda", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = drIncasare["id_comanda"];
            FirebirdSql.Data.FirebirdClient.FbDataAdapter da_incasare = new FirebirdSql.Data.FirebirdClient.FbDataAdapter();
            da_incasare.SelectCommand = cmd_incasare;
            // MissingSchemaAction.Add lets Fill build the columns from the query result.
            // AcceptChangesDuringFill false leaves the filled rows in the Added state.
            da_incasare.MissingSchemaAction = MissingSchemaAction.Add;
            da_incasare.AcceptChangesDuringFill = false;
            da_incasare.Fill(dtIncasare);
            // The command is handed to Functions.CloseConnection only after Fill has copied the
            // result into dtIncasare.
            Functions.CloseConnection(cmd_incasare);

            // Table and waiter names come from the cached dtMese and dtOspatari tables; a missing
            // match gives an empty label.
            var masa = dtMese.Select($"cod = {drIncasare["cod_masa"]?.ToString()}").FirstOrDefault();
            var ospatar = dtOspatari.Select($"cod = {drIncasare["cod_ospatar"]?.ToString()}").FirstOrDefault();

            //Update labels
            labelINRComandaInfo.Text = dtIncasare.Rows[0]["nr_comanda"].ToString();
            labelIMasaInfo.Text = masa != null ? masa["denumire"].ToString() : string.Empty;
            labelIDataDocInfo.Text = Convert.ToDateTime(dtIncasare.Rows[0]["data_comanda"]).ToString("dd.MM.yyyy HH:mm");
            labelIOspatarINFO.Text = ospatar != null ? ospatar["nume"].ToString() : string.Empty;
            labelIDataIncasareInfo.Text = Convert.ToDateTime(drIncasare["data"]).ToString("dd.MM.yyyy HH:mm");
            labelIValoareInfo.Text = string.Format("{0:0.00}", Convert.ToDecimal(drIncasare["valoare"], CultureInfo.InvariantCulture));
            labelIClientInfo.Text = dtIncasare.Rows[0]["denumire_client"].ToString();

        }
    }

    /// <summary>
    /// Hides the fade overlay and the popup that matches the current mode.
    /// </summary>
    private void buttonInchideInformatiiComanda_Clicked(object sender, EventArgs e)
    {
        boxviewFadeBackground.IsVisible = false;

        if (ModTabel == ModRapoarte.SituatieComenzi)
        {
            popupComandaSituatieComenzi.IsVisible = false;
        }

        if (ModTabel == ModRapoarte.Incasari)
        {
            popupComandaIncasari.IsVisible = false;
        }
    }

    /// <summary>
    /// Enables, shows and focuses the start-date picker so the platform picker opens from a button
    /// tap.
    /// </summary>
    private void buttonDataInitiala_Clicked(object sender, EventArgs e)
    {
        datepickerDataInitiala.IsEnabled = true;
        datepickerDataInitiala.IsVisible = true;
        datepickerDataInitiala.Focus();
    }

    /// <summary>
    /// Same as the start-date button, for the end-date picker.
    /// </summary>
    private void buttonDataFinala_Clicked(object sender, EventArgs e)
    {
        datepickerDataFinala.IsEnabled = true;
        datepickerDataFinala.IsVisible = true;
        datepickerDataFinala.Focus();
    }


}
