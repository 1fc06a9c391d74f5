using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;
using System.Data;
using static RentaRia.Classes.Global;
using static RentaRia.Classes.Functions;
using FirebirdSql.Data.FirebirdClient;
using Plugin.Connectivity;

#if ANDROID
using RentaRia.Platforms.Android.CustomRenderer;
#endif
namespace RentaRia.Pages
{
    public partial class Page_Comanda : ContentPage
	{
        CustomPopupTransferaArticole_PickerComanda _customPopupTransferaArticole_PickerComanda;
        CustomPopupTransferaComanda_PickerSpatiiServire _customPopupTransferaComanda_PickerSpatiiServire;
        bool mod_TransferaArticol;
        bool mod_TransferaComanda;
        bool transferaArticol_EfectuatModificari;
        Button transferaArticol_selectedButoaneComanda;
        Button transferComanda_selectedButoaneSpatiuServire;

        #region Transfera Produse
        private async Task OperatiiSpeciale_TransferaProduse()
        {
            if (!mod_TransferaComanda)
            {
                stacklayoutTPComandaCurenta.Children.Clear();
                DataRow[] arrayArticole = _dtArticoleMasa.Select("id_comanda = " + DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"].ToString());
                if (arrayArticole.Length > 0)
                {
                    int counter = 1;
                    for (int I = 0; I < arrayArticole.Length; I++)
                    {
                        // A copy, as in the target list, so the moves leave the table's lines as they are.
                        DataRow dr = _dtArticoleMasa.NewRow();
                        dr.ItemArray = arrayArticole[I].ItemArray.Clone() as object[];
                        Grid grid = GetGridArticolComanda(dr, Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture), "ArticoleComanda");
                        grid.SetValue(AttachedProperties.ListPositionProperty, counter);
                        counter++;
                        stacklayoutTPComandaCurenta.Add(grid);
                    }
                }
                if (!mod_TransferaArticol) // INTRARE IN TRANSFERAPRODUSE
                {
                    mod_TransferaArticol = true;
                    if (selectedArticoleComanda == null)
                    {
                        buttonTransferaProduseSus.IsEnabled = false;
                        buttonTransferaProduseJos.IsEnabled = false;
                    }
                    stacklayoutTPComandaNoua.Children.Clear();

                    TransferaProduse_AdaugaButoaneComenzi(true);

                    if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 1)
                    {
                        DataRow drComanda = DatabaseCacheMasa.DtComenziMasa.Select("id = " + transferaArticol_ComandaSelectata).First();
                        DataRow[] arrayArticoleModTransfer = _dtArticoleMasa.Select("id_comanda = " + drComanda["id"].ToString());
                        if (DatabaseCacheMasa.DtComenziMasa.Rows.Count > 1)
                        {
                            foreach (DataRow row in arrayArticoleModTransfer)
                            {
                                DataRow newRow = _dtArticoleMasa.NewRow();
                                newRow.ItemArray = row.ItemArray.Clone() as object[];
                                DataRow dr = newRow;
                                stacklayoutTPComandaNoua.Children.Add(GetGridArticolComanda(dr, Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture), "ModTransferProdus"));
                            }
                        }
                    }
                    transferaArticol_EfectuatModificari = false;
                }
                else if (transferaArticol_EfectuatModificari) // IESIRE DIN TRANSFERAPRODUSE CU SALVARE MODIFICARI
                {
                    switch (await this.ShowPopupAsyncEx("Doriti sa salvati modificarile?", EDialogButtons.DaNuRenunt, "Au fost efectuate modificari!"))
                    {
                        case EDialogResult.DA:
                            TransferaProduse_SalveazaModificari();
                            break;
                        case EDialogResult.NU:
                            buttonTransferaProduseJos.IsEnabled = false;
                            buttonTransferaProduseSus.IsEnabled = false;
                            break;
                        case EDialogResult.Renunt:
                            break;
                    }
                    await AfiseazaArticoleComanda(IndexComandaSelectata);
                    mod_TransferaArticol = false;
                    if (selectedArticoleComanda != null)
                    {
                        selectedArticoleComanda.Background = Colors.LightGray;
                        selectedArticoleComanda = null;
                    }
                    transferaArticol_ComandaSelectata = -1;
                }
                else // IESIRE FARA SALVARE INTRARE IN TRANSFERAPRODUSE
                {
                    mod_TransferaArticol = false;
                    if (selectedArticoleComanda != null)
                    {
                        selectedArticoleComanda.Background = Colors.LightGray;
                        selectedArticoleComanda = null;
                    }
                    transferaArticol_ComandaSelectata = -1;
                }
            }
            else
            {
                await this.ShowPopupAsyncEx("ERROR404", EDialogButtons.Accept);
            }
        }

        private void TransferaProduse_AdaugaButoaneComenzi(bool selectFirst)
        {
            _customPopupTransferaArticole_PickerComanda = new CustomPopupTransferaArticole_PickerComanda();
            for (int i = 0; i < DatabaseCacheMasa.DtComenziMasa.Rows.Count; i++)
            {
                if (i != IndexComandaSelectata)
                {
                    Button button = new Button() { Text = "Comanda " + (i + 1), TextColor = Colors.Black, ClassId = DatabaseCacheMasa.DtComenziMasa.Rows[i]["id"].ToString().Trim()};
                    button.Background = Colors.LightGray;
                    button.Margin = new Thickness(3, 3);
                    button.Padding = new Thickness(1, 1);
                    button.WidthRequest = 200 * Global.UIMultiplierWidth * Global.SizeMultiplier;
                    button.HeightRequest = 110 * Global.UIMultiplierHeight;
                    button.FontSize = 30 * Global.UIMultiplierWidth;
                    button.CornerRadius = 0;
                    button.Clicked += (s, e) => buttonModTransfer_SchimbaComanda_Clicked(s, e);
                    
                    bool select = true;
                    if (!selectFirst)
                    {
                        if (i != DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1)
                        {
                            select = false;
                        }
                    }
                        
                    if (select)
                    {
                        if(transferaArticol_ComandaSelectata == -1)
                        {
                            transferaArticol_ComandaSelectata = Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[i]["id"]);
                        }

                        if (transferaArticol_selectedButoaneComanda != null)
                        {
                            if (transferaArticol_selectedButoaneComanda.ClassId == button.ClassId)
                            {
                                button.Background = Global.TryGetColor("Saga");
                                button.TextColor = Colors.White;
                                labelTPPickerComenzi.Text = button.Text;
                            }
                        }
                        else
                        {
                            transferaArticol_selectedButoaneComanda = button;
                            transferaArticol_selectedButoaneComanda.Background = Global.TryGetColor("Saga");
                            transferaArticol_selectedButoaneComanda.TextColor = Colors.White;
                            labelTPPickerComenzi.Text = button.Text;
                        }
                    }

                    _customPopupTransferaArticole_PickerComanda.StacklayoutTAPC.Add(button);
                }
            }
            Button buttonComandaNoua = new Button() { Text = "Comanda noua", StyleId = "ComandaNoua" };
            buttonComandaNoua.Background = Colors.LightGray;
            buttonComandaNoua.TextColor = Colors.Black;
            buttonComandaNoua.Margin = new Thickness(5, 5);
            buttonComandaNoua.Padding = new Thickness(1, 1);
            buttonComandaNoua.FontAttributes = FontAttributes.Bold;
            buttonComandaNoua.WidthRequest = 200 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            buttonComandaNoua.HeightRequest = 110 * Global.UIMultiplierHeight;
            buttonComandaNoua.FontSize = 30 * Global.UIMultiplierWidth;
            buttonComandaNoua.CornerRadius = 0;
            buttonComandaNoua.Clicked += (s, ex) => buttonModTransfer_SchimbaComanda_Clicked(s, ex);

            if (DatabaseCacheMasa.DtComenziMasa.Rows.Count <= 1)
            {
                transferaArticol_selectedButoaneComanda = buttonComandaNoua;
                transferaArticol_selectedButoaneComanda.Background = Global.TryGetColor("Saga");
                transferaArticol_selectedButoaneComanda.TextColor = Colors.White;
                labelTPPickerComenzi.Text = buttonComandaNoua.Text;
            }

            buttonComandaNoua.Margin = new Thickness(3, 4);
            _customPopupTransferaArticole_PickerComanda.StacklayoutTAPC.Add(buttonComandaNoua);
        }

        private async void buttonModTransfer_SchimbaComanda_Clicked(object sender, EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;

            if (transferaArticol_EfectuatModificari)
            {
                switch (await this.ShowPopupAsyncEx("Doriti sa salvati modificarile?", EDialogButtons.DaNuRenunt, "Au fost efectuate modificari!"))
                {
                    case EDialogResult.DA:
                        TransferaProduse_SalveazaModificari();
                        break;
                    case EDialogResult.NU:
                        buttonTransferaProduseJos.IsEnabled = false;
                        buttonTransferaProduseSus.IsEnabled = false;
                        await AfiseazaArticoleComanda(IndexComandaSelectata);
                        break;
                    case EDialogResult.Renunt:
                        break;
                }
                transferaArticol_selectedButoaneComanda = (Button)sender;
                if (selectedArticoleComanda != null && (string)selectedArticoleComanda.Parent.GetValue(AttachedProperties.OriginProperty) == "ModTransferProdus")
                {
                    selectedArticoleComanda = null;
                    buttonTransferaProduseJos.IsEnabled = false;
                    buttonTransferaProduseSus.IsEnabled = false;
                }
                stacklayoutTPComandaNoua.Children.Clear();
                if (((Button)sender).StyleId == "ComandaNoua")
                {
                    transferaArticol_selectedButoaneComanda.StyleId = "ComandaNoua";
                }
                else
                {
                    int comandaSelectata = Convert.ToInt32(((Button)sender).ClassId);
                    transferaArticol_ComandaSelectata = comandaSelectata;
                    DataRow drComanda = DatabaseCacheMasa.DtComenziMasa.Select("id = " + transferaArticol_ComandaSelectata).First();
                    DataRow[] arrayArticoleModTransfer = _dtArticoleMasa.Select("id_comanda = " + drComanda["id"].ToString());
                    foreach (DataRow row in arrayArticoleModTransfer)
                    {
                        DataRow newRow = _dtArticoleMasa.NewRow();
                        newRow.ItemArray = row.ItemArray.Clone() as object[];
                        DataRow dr = newRow;
                        stacklayoutTPComandaNoua.Children.Add(GetGridArticolComanda(dr, Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture), "ModTransferProdus"));
                    }
                }
                transferaArticol_EfectuatModificari = false;
                labelTPPickerComenzi.Text = ((Button)sender).Text;

                _customPopupTransferaArticole_PickerComanda.Close();
            }
            else
            {
                transferaArticol_selectedButoaneComanda = (Button)sender;
                if (selectedArticoleComanda != null && (string)selectedArticoleComanda.Parent.GetValue(AttachedProperties.OriginProperty) == "ModTransferProdus")
                {
                    selectedArticoleComanda = null;
                    buttonTransferaProduseJos.IsEnabled = false;
                    buttonTransferaProduseSus.IsEnabled = false;
                }
                stacklayoutTPComandaNoua.Children.Clear();
                if (((Button)sender).StyleId == "ComandaNoua")
                {
                    transferaArticol_selectedButoaneComanda.StyleId = "ComandaNoua";
                }
                else
                {
                    int comandaSelectata = Convert.ToInt32(((Button)sender).ClassId);
                    transferaArticol_ComandaSelectata = comandaSelectata;
                    DataRow drComanda = DatabaseCacheMasa.DtComenziMasa.Select("id = " + transferaArticol_ComandaSelectata).First();
                    DataRow[] arrayArticoleModTransfer = _dtArticoleMasa.Select("id_comanda = " + drComanda["id"].ToString());
                    foreach (DataRow row in arrayArticoleModTransfer)
                    {
                        DataRow newRow = _dtArticoleMasa.NewRow();
                        newRow.ItemArray = row.ItemArray.Clone() as object[];
                        DataRow dr = newRow;
                        stacklayoutTPComandaNoua.Children.Add(GetGridArticolComanda(dr, Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture), "ModTransferProdus"));
                    }
                }
                transferaArticol_EfectuatModificari = false;
                _customPopupTransferaArticole_PickerComanda.Close();
                labelTPPickerComenzi.Text = ((Button)sender).Text;
            }
        }

        private void TransferaProduse_SalveazaModificari()
        {
            if (!Global.IsConnectionAvailable())
                return;

            FbCommand cmd = GetCommand();
            cmd.CommandText = "DELETE from comenzi_detalii where id_comanda = @id_comanda";
            cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"].ToString().Trim();
            Functions.OpenConnection(cmd);
            cmd.ExecuteNonQuery();
            cmd.CommandText = "DELETE from comenzi_detalii where id_comanda = @id_comanda";
            cmd.Parameters["@id_comanda"].Value = transferaArticol_ComandaSelectata.ToString().Trim();
            cmd.ExecuteNonQuery();
            Functions.CloseConnection(cmd);

            foreach (Grid grid in stacklayoutTPComandaCurenta.Children)
            {
                DataRow drArticolComanda = grid.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                // A line moved whole leaves a zero-quantity placeholder, which is not written back.
                if (drArticolComanda != null && Convert.ToDecimal(drArticolComanda["cantitate"], System.Globalization.CultureInfo.InvariantCulture) != 0)
                {
                    DataRow drArticol = DatabaseCache.DtArticole.Select("cod = '" + drArticolComanda["cod_articol"].ToString().Trim() + "'").FirstOrDefault();
                    if (drArticol != null)
                    {
                        DataRow dr = CreeazaRowArticol(drArticol, drArticolComanda, Convert.ToDecimal(drArticolComanda["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture), IndexComandaSelectata, false);
                        IncarcaArticolInBazaDeDate(dr);
                    }
                    else
                    {
                        // A line outside the catalogue (a discount, a tip) is written back on this
                        // order with a new id, as the catalogue lines are, which may have taken its
                        // old one. One made on this screen has no preparat yet, which the column needs.
                        drArticolComanda["id"] = Global.GetNextID("id", "comenzi_detalii");
                        drArticolComanda["id_comanda"] = DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["id"];
                        if (drArticolComanda["preparat"] == DBNull.Value) drArticolComanda["preparat"] = 0;
                        IncarcaArticolInBazaDeDate(drArticolComanda);
                    }
                }
            }

            foreach (Grid grid in stacklayoutTPComandaNoua.Children)
            {
                DataRow drArticolComanda = grid.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                if (drArticolComanda != null && Convert.ToDecimal(drArticolComanda["cantitate"], System.Globalization.CultureInfo.InvariantCulture) != 0)
                {
                    DataRow drArticol = DatabaseCache.DtArticole.Select("cod = '" + drArticolComanda["cod_articol"].ToString().Trim() + "'").FirstOrDefault();
                    if (drArticol != null)
                    {
                        int index = 0;
                        for (int i = 0; i < DatabaseCacheMasa.DtComenziMasa.Rows.Count; i++)
                        {
                            if (Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[i]["id"]) == transferaArticol_ComandaSelectata)
                            {
                                index = i;
                            }
                        }
                        DataRow dr = CreeazaRowArticol(drArticol, drArticolComanda, Convert.ToDecimal(drArticolComanda["cantitate"], System.Globalization.CultureInfo.InvariantCulture), index, false);
                        IncarcaArticolInBazaDeDate(dr);
                    }
                    else
                    {
                        drArticolComanda["id"] = Global.GetNextID("id", "comenzi_detalii");
                        drArticolComanda["id_comanda"] = transferaArticol_ComandaSelectata;
                        if (drArticolComanda["preparat"] == DBNull.Value) drArticolComanda["preparat"] = 0;
                        IncarcaArticolInBazaDeDate(drArticolComanda);
                    }
                }
            }
            // The totals are summed from the table's lines, so the lines just written are read first;
            // the callers show the order from this reload.
            IncarcaArticoleMasa();
            ActualizeazaValoareComanda(IndexComandaSelectata);
            ActualizeazaValoareComanda(DatabaseCacheMasa.DtComenziMasa.Rows.IndexOf(DatabaseCacheMasa.DtComenziMasa.Select("id = " + transferaArticol_ComandaSelectata).First()));
        }
        #endregion

        #region Transfera Comanda
        private async void buttonTransferaComanda_Clicked(object sender, EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;

            if (stacklayoutArticoleComanda.Children.Count == 0)
            {
                await this.ShowPopupAsyncEx("Nu exista articole active pe masa curenta!", EDialogButtons.Accept);
                EnableOrDisableMainUI(true);
                return;
            }

            HideOrShowMainUI(false);
            gridTransferaComanda.IsVisible = true;

            _customPopupOperatiiSpeciale.Close();
            _customPopupOperatiiSpeciale = null;
            await OperatiiSpeciale_TransferaComanda();
        }

        private async void buttonTCPickerSpatiuServire_Clicked(object sender, EventArgs e)
        {
            _customPopupTransferaComanda_PickerSpatiiServire = new CustomPopupTransferaComanda_PickerSpatiiServire();
            foreach (DataRow dr in DatabaseCache.DtSpatiiServire.Rows)
            {      
                Button newButton = new Button() { Text = dr["nume"].ToString() };
                newButton.Background = Colors.LightGray;
                newButton.TextColor = Colors.Black;
                newButton.ClassId = dr["cod"].ToString();
                newButton.Margin = new Thickness(2 * Global.UIMultiplierWidth, 2 * Global.UIMultiplierHeight);
                newButton.Padding = new Thickness(1 * Global.UIMultiplierWidth, 1 * Global.UIMultiplierHeight);
                newButton.WidthRequest = 200 * Global.UIMultiplierWidth * Global.SizeMultiplier;
                newButton.HeightRequest = 110 * Global.UIMultiplierHeight;
                newButton.FontSize = 25 * Global.UIMultiplierWidth;
                newButton.CornerRadius = 0;
                newButton.Clicked += (s, ex) => buttonModTransfer_SchimbaSpatiuServire_Clicked(s, ex);

                if (Convert.ToInt32(dr["cod"]) == transferComanda_SpatiuServireSelectat)
                {
                    newButton.Background = Global.TryGetColor("Saga");
                    newButton.TextColor = Colors.White;
                    transferComanda_selectedButoaneSpatiuServire = newButton;
                }
            
                newButton.HeightRequest = 60;
                _customPopupTransferaComanda_PickerSpatiiServire.StacklayoutTCPSS.Add(newButton);
            }

            int counter = 1;
            Button button = new Button() { Text = "" };
            button.Background = Colors.LightGray;
            button.ClassId = "0";
            button.Margin = new Thickness(3 * Global.UIMultiplierWidth, 3 * Global.UIMultiplierHeight);
            button.Padding = new Thickness(1 * Global.UIMultiplierWidth, 1 * Global.UIMultiplierHeight);
            button.WidthRequest = 200 * Global.UIMultiplierWidth;
            button.HeightRequest = 110 * Global.UIMultiplierHeight;
            button.FontSize = 25 * Global.SizeMultiplier * Global.UIMultiplierWidth;
            button.CornerRadius = 0;
            button.Clicked += (s, ex) => buttonModTransfer_SchimbaSpatiuServire_Clicked(s, ex);
            if (DatabaseCache.DtSpatiiServire.Rows.Count == 0)
            {
                transferComanda_selectedButoaneSpatiuServire = button;
                counter = 0;
            }

            await this.ShowPopupAsync(_customPopupTransferaComanda_PickerSpatiiServire);
        }

        private async Task OperatiiSpeciale_TransferaComanda()
        {
            if (!mod_TransferaArticol)
            {
                if (!mod_TransferaComanda)
                {
                    if (gridBaraEditare != null)
                    {
                        stacklayoutArticoleComanda.Children.Remove(gridBaraEditare);
                    }
                    if (selectedArticoleComanda != null)
                    {
                        selectedArticoleComanda.Background = Colors.LightGray;
                    }

                    mod_TransferaComanda = true;
                    selectedArticoleComanda = null;

                    int counter = 1;
                    if (DatabaseCache.DtSpatiiServire.Rows.Count == 0)
                    {
                        counter = 0;
                    }
                    foreach (DataRow dr in DatabaseCache.DtSpatiiServire.Rows)
                    {     
                        if (Convert.ToInt32(dr["cod"]) == transferComanda_SpatiuServireSelectat)
                        {
                            buttonTCPickerSpatiuServire.Text = dr["nume"].ToString();
                        }
                    }

                    TransferComanda_IncarcaMese(counter);
                }
                else
                {
                    mod_TransferaComanda = false;
                    gridTransferaComanda.IsVisible = false;
                }
            }
        }

        private async void buttonModTransfer_SchimbaSpatiuServire_Clicked(object sender, EventArgs e)
        {
            if (!Global.IsConnectionAvailable())
                return;

            int newSpatiuServireSelectat = Convert.ToInt32(((Button)sender).ClassId);
            transferComanda_SpatiuServireSelectat = newSpatiuServireSelectat;

            transferComanda_selectedButoaneSpatiuServire.Background = Colors.LightGray;
            transferComanda_selectedButoaneSpatiuServire = (Button)sender;
            transferComanda_selectedButoaneSpatiuServire.Background = Colors.DarkGray;

            buttonTCPickerSpatiuServire.Text = ((Button)sender).Text;
            _customPopupTransferaComanda_PickerSpatiiServire.Close();
            await TransferComanda_IncarcaMeseAsync(transferComanda_SpatiuServireSelectat);
        }
        #endregion
    }
}
