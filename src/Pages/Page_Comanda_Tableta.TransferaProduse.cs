/*
 * Builds and drives the transfer screens of a tablet order page. One is a grid of the other
 * tables, used to pick where an order goes. The other is a two-list view for moving single
 * articles between the current order and another order from the table's order cache.
 * TransferComanda_IncarcaMese fills the table grid and pre-selects a target.
 * buttonModTransfer_SchimbaComanda_Clicked switches which order is shown on the transfer side, and
 * if moves are pending it first offers to save or discard them. buttonTransferaStanga_Clicked
 * moves the selected article into the current order, one unit or the whole line, and shifts its
 * value between the two orders; these handlers share selectedArticoleComanda, the fields below and
 * the accept button, whose enabled state each one updates.
 */
using RentaRia.Classes;
using RentaRia.Pages.Comanda;
using System.Data;
using System.Data.Common;
using Microsoft.Maui.Graphics.Converters;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    /// <summary>
    /// Order button currently highlighted in the article transfer view. The order-switch handler
    /// repaints it gray before highlighting the clicked one, so it must already hold a button when
    /// that handler first runs.
    /// </summary>
    Button transferaArticol_selectedButoaneComanda;
    /// <summary>
    /// Set by buttonTransferaStanga_Clicked after any move and cleared whenever another order is
    /// loaded. While it is set, switching orders first asks whether to keep the moves.
    /// </summary>
    bool transferaArticol_EfectuatModificari;

    /// <summary>
    /// Transfer-side view with the article list and the two arrow buttons. Each arrow's enabled
    /// state is always changed together with its image, gray when disabled.
    /// </summary>
    StackLayoutTransferaProduse _viewTransferaProduse;

    /// <summary>
    /// Fills the target grid with one button per table row of the given serving area, except the
    /// current table. Each button is colored by access and occupancy, the first accessible one is
    /// pre-selected, and the accept button is enabled only when a target is selected.
    /// </summary>
    private void TransferComanda_IncarcaMese(int idSpatiuServire)
    {
        DataTable dtMeseFinal = new DataTable();

        // The empty table created above is replaced at once. Each returned row is treated as one
        // table, keyed by cod, with order, waiter and access columns.
        dtMeseFinal = Global.IncarcaDateMese(idSpatiuServire);

        // The grid and the selected target are reset together, so the auto-selection further down
        // always starts from nothing.
        _viewTransferaComanda.GridTransferComandaComenzi.Children.Clear();
        transferComanda_selectedButoaneMasa = null;

        int Rand = 0;
        int Coloana = 0;

        foreach (DataRow dr in dtMeseFinal.Rows)
        {
            // The table the order already sits on is never offered as a target.
            if (dr["cod"].ToString() != Global.CodMasaCurenta)
            {
                Button b = new Button();

                b.HeightRequest = 70 * Global.SizeMultiplier * Global.UIMultiplierHeight;
                b.Margin = new Thickness(5 * Global.SizeMultiplier * Global.UIMultiplierWidth, 5 * Global.SizeMultiplier * Global.UIMultiplierHeight);
                b.CornerRadius = 0;
                // The table code travels on the button, so the click handler can tell which table
                // was chosen.
                b.ClassId = dr["cod"].ToString();

                Button buttonSchimbaComandaSelectata = b;
                buttonSchimbaComandaSelectata.Clicked += (s, e) => buttonModTransfer_SchimbaMasaSelectata_Clicked(s, e);

                // A color stored for the table that cannot be parsed falls back to PaleGreen, the
                // same as when no color is stored.
                if (dr["buttoncolor_masalibera"] != DBNull.Value)
                {
                    try
                    {
                        ColorTypeConverter converter = new ColorTypeConverter();
                        buttonSchimbaComandaSelectata.BackgroundColor = (Color)converter.ConvertFromInvariantString(dr["buttoncolor_masalibera"].ToString().Trim());
                    }
                    catch
                    {
                        buttonSchimbaComandaSelectata.BackgroundColor = Colors.PaleGreen;
                    }
                }
                else
                {
                    buttonSchimbaComandaSelectata.BackgroundColor = Colors.PaleGreen;
                }

                // The whole source row is attached to the button, so it stays reachable after this
                // loop ends.
                buttonSchimbaComandaSelectata.SetValue(AttachedProperties.DataRowProperty, dr);

                string idcomandaPickerFinal = string.Empty;
                string numarcomandaPickerFinal = string.Empty;
                string codOspatarPickerFinal = string.Empty;
                string usernameOspatarPickerFinal = string.Empty;
                string nameOspatarPickerFinal = string.Empty;
                int idcomandaFinal = 0;
                int numarcomandaFinal = 0;
                int codOspatarFinal = 0;
                string usernameOspatarFinal = string.Empty;
                string nameOspatarFinal = string.Empty;

                // id_comanda holds a comma-separated list. A value of 99 or more characters loses
                // its last entry. Only the first entry is then parsed, e.g. "12,15" gives 12.
                string readableIdComanda = dr["id_comanda"].ToString();
                if (readableIdComanda.Length >= 99)
                {
                    readableIdComanda = String.Join(",", readableIdComanda.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), 0, readableIdComanda.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length - 1);
                }
                idcomandaPickerFinal = readableIdComanda;
                idcomandaFinal = int.Parse(idcomandaPickerFinal.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0]);

                // nr_comanda gets the same trimming and first-entry parsing as id_comanda.
                readableIdComanda = dr["nr_comanda"].ToString();
                if (readableIdComanda.Length >= 99)
                {
                    readableIdComanda = String.Join(",", readableIdComanda.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), 0, readableIdComanda.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length - 1);
                }
                numarcomandaPickerFinal = readableIdComanda;
                numarcomandaFinal = int.Parse(numarcomandaPickerFinal.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0]);

                // Waiter code, username and name are also comma lists, and only their first
                // entries are used.
                codOspatarPickerFinal = dr["cod_ospatar"].ToString();
                codOspatarFinal = int.Parse(codOspatarPickerFinal.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0]);

                usernameOspatarPickerFinal = dr["username_ospatar"].ToString();
                usernameOspatarFinal = usernameOspatarPickerFinal.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0];

                nameOspatarPickerFinal = dr["nume_ospatar"].ToString();
                nameOspatarFinal = nameOspatarPickerFinal.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0];


                // An order id of -1 marks a table with no open order; any other value makes it
                // occupied.
                bool masaLibera = true;
                bool accesPermis = Convert.ToBoolean(dr["has_acces"]);

                if (idcomandaFinal != -1)
                {
                    masaLibera = false;
                }

                //if user is admin -> give total access. If user is not admin, but has acces permission for "free" table, give acces

                if (accesPermis || User.IsAdmin || User.AccesTotalMese)
                {
                    // Initial and selected colors are stored as attached properties, so selecting
                    // or deselecting a button can swap between them. Free tables use the stored
                    // color (or PaleGreen) with LimeGreen when selected.
                    if (masaLibera)
                    {
                        //set the lighter color
                        if (dr["buttoncolor_masalibera"] != DBNull.Value)
                        {
                            try
                            {
                                ColorTypeConverter converter = new ColorTypeConverter();
                                buttonSchimbaComandaSelectata.SetValue(AttachedProperties.InitialColorProperty, (Color)converter.ConvertFromInvariantString(dr["buttoncolor_masalibera"].ToString().Trim()));
                            }
                            catch
                            {
                                buttonSchimbaComandaSelectata.SetValue(AttachedProperties.InitialColorProperty, Colors.PaleGreen);
                            }
                            buttonSchimbaComandaSelectata.SetValue(AttachedProperties.SelectedColorProperty, Colors.LimeGreen);
                            buttonSchimbaComandaSelectata.BackgroundColor = (Color)buttonSchimbaComandaSelectata.GetValue(AttachedProperties.InitialColorProperty);
                        }
                        else
                        {
                            buttonSchimbaComandaSelectata.SetValue(AttachedProperties.InitialColorProperty, Colors.PaleGreen);
                            buttonSchimbaComandaSelectata.SetValue(AttachedProperties.SelectedColorProperty, Colors.LimeGreen);
                            buttonSchimbaComandaSelectata.BackgroundColor = (Color)buttonSchimbaComandaSelectata.GetValue(AttachedProperties.InitialColorProperty);
                        }
                    }
                    else
                    {
                        // Occupied tables always use this fixed pair of colors, whatever color is
                        // stored for the table.
                        buttonSchimbaComandaSelectata.SetValue(AttachedProperties.InitialColorProperty, Color.FromArgb("FDEB8B"));
                        buttonSchimbaComandaSelectata.SetValue(AttachedProperties.SelectedColorProperty, Color.FromArgb("FFE247"));
                        buttonSchimbaComandaSelectata.BackgroundColor = (Color)buttonSchimbaComandaSelectata.GetValue(AttachedProperties.InitialColorProperty);
                    }
                }
                else
                {
                    // Tables without access turn gray and get the NoAccess marker. No initial or
                    // selected colors are stored for them.
                    buttonSchimbaComandaSelectata.BackgroundColor = Colors.Gray;
                    buttonSchimbaComandaSelectata.StyleId = "NoAccess";
                }


                // Only a table whose own has_acces flag is true can be pre-selected. An admin
                // lacking that flag on every row gets no pre-selection. The narrow margin and the
                // selected color mark the chosen button.
                if (transferComanda_selectedButoaneMasa == null & accesPermis)
                {
                    transferComanda_selectedButoaneMasa = buttonSchimbaComandaSelectata;
                    transferComanda_selectedButoaneMasa.Margin = new Thickness(1 * Global.UIMultiplierWidth, 1 * Global.UIMultiplierHeight);
                    transferComanda_selectedButoaneMasa.BackgroundColor = (Color)transferComanda_selectedButoaneMasa.GetValue(AttachedProperties.SelectedColorProperty);

                }

                // The caption sits on top of the button but ignores input, so taps on the text
                // still reach the button below.
                StackLayout layout = new StackLayout { Margin = new Thickness(16 * Global.SizeMultiplier * Global.UIMultiplierWidth, 12 * Global.SizeMultiplier * Global.UIMultiplierHeight), InputTransparent = true };
                Label mPrincipalLabel = new Label { Text = dr["denumire"].ToString(), FontSize = 25 * Global.SizeMultiplier * Global.UIMultiplierWidth, FontAttributes = FontAttributes.Bold };
                layout.Children.Add(mPrincipalLabel);
                Label mSecundarLabel = new Label { Text = "Libera", FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth };
                layout.Children.Add(mSecundarLabel);

                // Free tables show the fixed free caption. Occupied ones show the first waiter
                // username from the row.
                if (masaLibera)
                {
                    mSecundarLabel.Text = "Libera";
                }
                else
                {
                    mSecundarLabel.Text = usernameOspatarFinal;
                }



                // Button and caption share cell 0,0, so the caption is drawn over the button.
                Grid g = new Grid();
                g.Add(buttonSchimbaComandaSelectata, 0, 0);
                g.Add(layout, 0, 0);

                _viewTransferaComanda.GridTransferComandaComenzi.Add(g, Coloana, Rand);
                // Buttons fill five columns, 0 to 4, and then wrap. For example, the sixth table
                // lands in column 0 of row 1, and a new star-height row is added each time a row
                // fills.
                Coloana += 1;

                if (Coloana > 4)
                {
                    Coloana = 0;
                    Rand += 1;
                    _viewTransferaComanda.GridTransferComandaComenzi.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                }
            }
        }

        // Accept stays disabled when no table was listed or none could be pre-selected.
        if (_viewTransferaComanda.GridTransferComandaComenzi.Children.Count > 0 & transferComanda_selectedButoaneMasa != null)
        {
            buttonTransferAcceptare.IsEnabled = true;
        }
        else
        {
            buttonTransferAcceptare.IsEnabled = false;
        }
    }

    /// <summary>
    /// Shows the articles of the clicked order on the transfer side. If articles were moved since
    /// the last load, the user is first asked to keep or drop them. Nothing happens without a
    /// connection.
    /// </summary>
    private async void buttonModTransfer_SchimbaComanda_Clicked(object sender, EventArgs e)
    {

        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        // Pending moves exist. Both branches below end by reloading the lists, and only then is
        // the new order shown.
        if (transferaArticol_EfectuatModificari)
        {
            var response = await Classes.Extensions.ShowPopupAsyncEx(this, "Articolul nu mai poate fi anulat.", EDialogButtons.Accept, "Articol preparat!");
            // Confirming saves the moves and reloads the table's articles. Otherwise the arrows
            // are disabled and the current order is redrawn, which drops the unsaved moves on that
            // side.
            if (response == EDialogResult.DA)
            {
                TransferaProduse_SalveazaModificari();
                IncarcaArticoleMasa();
            }
            else
            {
                _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";
                AfiseazaArticoleComanda(IndexComandaSelectata);
            }
            // Old order button goes back to gray with black text, and the clicked one gets the
            // highlight color with white text.
            transferaArticol_selectedButoaneComanda.BackgroundColor = Colors.LightGray;
            transferaArticol_selectedButoaneComanda.TextColor = Colors.Black;
            transferaArticol_selectedButoaneComanda = (Button)sender;
            transferaArticol_selectedButoaneComanda.BackgroundColor = Global.TryGetColor("Saga");
            transferaArticol_selectedButoaneComanda.TextColor = Colors.White;

            // A selection inside the transfer list is cleared because that list is about to be
            // emptied. A selection in the current order list is kept.
            if (selectedArticoleComanda != null && (string)selectedArticoleComanda.GetValue(AttachedProperties.OriginProperty) == "ModTransferProdus")
            {
                selectedArticoleComanda = null;
                _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";
            }
            _viewTransferaProduse.StacklayoutTransferProduseArticole.Children.Clear();

            // A ComandaNoua button leaves the transfer list empty and carries the marker onto the
            // selected button.
            if (((Button)sender).StyleId == "ComandaNoua")
            {
                transferaArticol_selectedButoaneComanda.StyleId = "ComandaNoua";
            }
            else
            {
                // ClassId holds the order id. First() throws if the cache has no order with that
                // id.
                int transferaArticol_ButtonData = Convert.ToInt32(((Button)sender).ClassId);
                transferaArticol_ComandaSelectata = transferaArticol_ButtonData;
                DataRow drComanda = DatabaseCacheMasa.DtComenziMasa.Select("id = " + transferaArticol_ComandaSelectata.ToString()).First();
                DataRow[] drArticoleComandaData = _dtArticoleMasa.Select("id_comanda = " + drComanda["id"].ToString());

                foreach (DataRow row in drArticoleComandaData)
                {
                    // Each article is shown through a new detached row with copied values, so
                    // edits in the transfer view do not touch the cached rows.
                    DataRow drArticolNou = _dtArticoleMasa.NewRow();
                    drArticolNou.ItemArray = row.ItemArray.Clone() as object[];
                    // Quantity text is parsed with commas read as decimal points, e.g. "2,5" gives
                    // 2.5.
                    _viewTransferaProduse.StacklayoutTransferProduseArticole.Add(GetGridArticolComanda(drArticolNou, Convert.ToDecimal(drArticolNou["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture), "ModTransferProdus"));
                }
            }
            // A freshly loaded order has no pending moves, so accept is disabled until a move is
            // made.
            transferaArticol_EfectuatModificari = false;
            buttonTransferAcceptare.IsEnabled = false;
        }
        else
        {



            // No pending moves: the same highlight swap, cleanup and reload steps run, without the
            // prompt.
            transferaArticol_selectedButoaneComanda.BackgroundColor = Colors.LightGray;
            transferaArticol_selectedButoaneComanda.TextColor = Colors.Black;
            transferaArticol_selectedButoaneComanda = (Button)sender;
            transferaArticol_selectedButoaneComanda.BackgroundColor = Global.TryGetColor("Saga");
            transferaArticol_selectedButoaneComanda.TextColor = Colors.White;

            if (selectedArticoleComanda != null && (string)selectedArticoleComanda.GetValue(AttachedProperties.OriginProperty) == "ModTransferProdus")
            {
                selectedArticoleComanda = null;
                _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = false;
                _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright_gray.png";
                _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";
            }
            _viewTransferaProduse.StacklayoutTransferProduseArticole.Children.Clear();

            if (((Button)sender).StyleId == "ComandaNoua")
            {
                transferaArticol_selectedButoaneComanda.StyleId = "ComandaNoua";
            }
            else
            {
                int transferaArticol_ButtonData = Convert.ToInt32(((Button)sender).ClassId);
                transferaArticol_ComandaSelectata = transferaArticol_ButtonData;
                DataRow drComanda = DatabaseCacheMasa.DtComenziMasa.Select("id = " + transferaArticol_ComandaSelectata.ToString()).First();
                DataRow[] drArticoleComandaData = _dtArticoleMasa.Select("id_comanda = " + drComanda["id"].ToString());

                foreach (DataRow row in drArticoleComandaData)
                {
                    DataRow drArticolNou = _dtArticoleMasa.NewRow();
                    drArticolNou.ItemArray = row.ItemArray.Clone() as object[];
                    _viewTransferaProduse.StacklayoutTransferProduseArticole.Add(GetGridArticolComanda(drArticolNou, Convert.ToDecimal(drArticolNou["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture), "ModTransferProdus"));
                }
            }
            transferaArticol_EfectuatModificari = false;
            buttonTransferAcceptare.IsEnabled = false;
        }
    }

    /// <summary>
    /// Moves the selected transfer-side article into the current order and shifts its value between
    /// the two orders. Nothing happens without a connection or a selected article.
    /// </summary>
    private async void buttonTransferaStanga_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }

        // The update timer is reset before any change is made.
        ResetTimer_UpdateComanda();

        if (selectedArticoleComanda != null)
        {
            // The selected button's parent grid carries the article's row.
            Grid gridDaTransferat = (Grid)selectedArticoleComanda.Parent;
            DataRow dr = gridDaTransferat.GetValue(AttachedProperties.DataRowProperty) as DataRow;
            // Source order is the one currently shown on the transfer side.
            DataRow drComanda = DatabaseCacheMasa.DtComenziMasa.Select("id = " + transferaArticol_ComandaSelectata.ToString()).First();

            // Totals are converted to integers. If the source order total is 50 and the article
            // total is 60, the result is -10, so the move is refused with a message and nothing
            // changes.
            if (Convert.ToInt32(drComanda["total"]) - Convert.ToInt32(dr["total"]) < 0)
            {
                var result = await Classes.Extensions.ShowPopupAsyncEx(this, "Nu puteti transfera acest articol deoarece totalul comenzii va deveni negativ!", EDialogButtons.Accept);
            }
            else
            {
                transferaArticol_EfectuatModificari = true;
                buttonTransferAcceptare.IsEnabled = true;
                DataRow drArticolExistent = null;
                Grid gArticolExistent = null;
                // Default insertion point is the end of the current order list. A zero-quantity
                // placeholder found below replaces it.
                int position = stacklayoutArticoleComanda.Children.Count;

                // Looks for a line of the same article in the current order. Each loop either
                // breaks on the first usable match or keeps scanning.
                foreach (View g in stacklayoutArticoleComanda.Children)
                {
                    DataRow drNow = (g as Grid).GetValue(AttachedProperties.DataRowProperty) as DataRow;
                    string stateNow = (g as Grid).GetValue(AttachedProperties.StateProperty) as string;

                    if (drNow["cod_articol"].ToString() == dr["cod_articol"].ToString())
                    {
                        // A zero-quantity line is a placeholder. It is removed, and its list
                        // position is reused for inserting, so no merge happens. The break right
                        // after the removal stops the enumeration of the changed collection.
                        if (drNow["cantitate"].ToString() == "0")
                        {
                            stacklayoutArticoleComanda.Children.Remove(g);
                            position = (int)(g as Grid).GetValue(AttachedProperties.ListPositionProperty);
                            break;
                        }
                        // Lines are merged only when their state matches, in this order: Servit
                        // for served, Preparat for ordered and prepared, Comandat for ordered
                        // only, otherwise Normal.
                        if (dr["servit"].ToString() == "1")
                        {
                            if (stateNow != "Servit")
                                continue;

                            drArticolExistent = drNow;
                            gArticolExistent = (Grid)g;
                            break;
                        }
                        else if (dr["comandat"].ToString() == "1")
                        {
                            if (dr["preparat"].ToString() == "1")
                            {
                                if (stateNow != "Preparat")
                                    continue;

                                drArticolExistent = drNow;
                                gArticolExistent = (Grid)g;
                                break;
                            }
                            else
                            {
                                if (stateNow != "Comandat")
                                    continue;

                                drArticolExistent = drNow;
                                gArticolExistent = (Grid)g;
                                break;
                            }
                        }
                        else
                        {
                            if (stateNow != "Normal")
                                continue;

                            drArticolExistent = drNow;
                            gArticolExistent = (Grid)g;
                            break;
                        }
                    }
                }

                // Quantity actually moved. It is used below to shift the order values.
                decimal cantitateExacta;

                if (drArticolExistent != null)
                {
                    // Matching line found and at most one unit left. The whole remainder, possibly
                    // fractional, joins the existing line, and a cleared zero-quantity placeholder
                    // takes the moved grid's place in the transfer list.
                    if (Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) <= 1)
                    {
                        DataRow drArticol = _dtArticoleMasa.NewRow();
                        drArticol.ItemArray = dr.ItemArray.Clone() as object[];
                        drArticol["cantitate"] = 0;
                        drArticol["servit"] = drArticol["comandat"] = drArticol["preparat"] = 0;
                        drArticol["data_inlucru"] = DBNull.Value;
                        cantitateExacta = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);

                        Grid gArticol = GetGridArticolComanda(drArticol, 0, "ModTransferProdus");
                        _viewTransferaProduse.StacklayoutTransferProduseArticole.Children.Add(gArticol);
                        _viewTransferaProduse.StacklayoutTransferProduseArticole.Children.Remove(gridDaTransferat);

                        selectedArticoleComanda = null;
                        // Selection moves to the button of the merged line in the current order.
                        // Only the right arrow is enabled, so the article can be sent back.
                        foreach (View v in gArticolExistent.Children)
                        {
                            if (v is Button)
                            {
                                selectedArticoleComanda = (Button)v;
                                selectedArticoleComanda.BackgroundColor = Colors.DarkGray;
                                _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = true;
                                _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                                _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright.png";
                                _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";
                            }
                        }



                        // Existing quantity grows by the moved amount, e.g. 2 + 0.5 gives 2.5, and
                        // its button is redrawn.
                        drArticolExistent["cantitate"] = Convert.ToDecimal(drArticolExistent["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) + Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        await ActualizeazaButonArticolComanda(drArticolExistent, stacklayoutArticoleComanda, false, false, false);
                    }
                    else
                    {
                        // More than one unit: exactly one unit moves. The source line is
                        // decremented and the matching line incremented, and both buttons are
                        // redrawn.
                        cantitateExacta = 1;
                        dr["cantitate"] = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) - 1;
                        await ActualizeazaButonArticolComanda(dr, _viewTransferaProduse.StacklayoutTransferProduseArticole, false, false, false);

                        drArticolExistent["cantitate"] = Convert.ToDecimal(drArticolExistent["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) + 1;
                        await ActualizeazaButonArticolComanda(drArticolExistent, stacklayoutArticoleComanda, false, false, false);
                    }
                }
                else
                {
                    // No matching line and more than one unit: a new one-unit line is inserted
                    // into the current order, and the source keeps the rest.
                    if (Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) > 1)
                    {
                        DataRow newDrArticolUnit = _dtArticoleMasa.NewRow();
                        newDrArticolUnit.ItemArray = dr.ItemArray.Clone() as object[];
                        newDrArticolUnit["cantitate"] = 1;

                        Grid gridArticolUnit = GetGridArticolComanda(newDrArticolUnit, Convert.ToDecimal(newDrArticolUnit["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture), "ArticoleComanda");
                        gridArticolUnit.SetValue(AttachedProperties.ListPositionProperty, position - 1);

                        cantitateExacta = 1;
                        stacklayoutArticoleComanda.Children.Insert(position, gridArticolUnit);
                        dr["cantitate"] = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) - 1;
                        await ActualizeazaButonArticolComanda(dr, _viewTransferaProduse.StacklayoutTransferProduseArticole, false, false, false);

                    }
                    else
                    {
                        // No matching line and at most one unit: a cleared zero-quantity
                        // placeholder is added to the transfer list, and the selected grid itself
                        // moves to the current order.
                        DataRow dr2 = _dtArticoleMasa.NewRow();
                        dr2.ItemArray = dr.ItemArray.Clone() as object[];
                        dr2["cantitate"] = 0;
                        dr2["servit"] = dr2["comandat"] = dr2["preparat"] = 0;
                        dr2["data_inlucru"] = DBNull.Value;
                        Grid g = GetGridArticolComanda(dr2, 0, "ModTransferProdus");

                        _viewTransferaProduse.StacklayoutTransferProduseArticole.Children.Add(g);
                        cantitateExacta = Convert.ToDecimal(dr["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                        _viewTransferaProduse.StacklayoutTransferProduseArticole.Children.Remove(gridDaTransferat);

                        // Moved grid takes the chosen position. Its origin becomes the current
                        // order, and its button stays selected, so only the right arrow is
                        // enabled.
                        gridDaTransferat.SetValue(AttachedProperties.ListPositionProperty, position);

                        // The grid is inserted at the chosen list position.
                        stacklayoutArticoleComanda.Children.Insert(position, gridDaTransferat);

                        gridDaTransferat.SetValue(AttachedProperties.OriginProperty, "ArticoleComanda");

                        _viewTransferaProduse.ButtonTransferaDreapta.IsEnabled = true;
                        _viewTransferaProduse.ButtonTransferaStanga.IsEnabled = false;
                        _viewTransferaProduse.ImageTransferaDreapta.Source = "arrowright.png";
                        _viewTransferaProduse.ImageTransferaStanga.Source = "arrowleft_gray.png";
                    }

                }
                // Value moved is pret_tva times the moved quantity. For example, 12.50 times 1
                // adds 12.50 to the current order and takes 12.50 from the source order.
                ModificaValoareComandaLocal(IndexComandaSelectata, Convert.ToDecimal(dr["pret_tva"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) * cantitateExacta);
                ModificaValoareComandaLocal(drComanda, -Convert.ToDecimal(dr["pret_tva"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) * cantitateExacta);
            }

            // Current order picker is refreshed after every handled selection, including a refused
            // move.
            PickerComanda_UpdateComanda(IndexComandaSelectata, false, true);
        }
    }
}
