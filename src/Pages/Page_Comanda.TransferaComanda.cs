/*
 * Builds the transfer-target list of this page from the rows that Global.IncarcaDateMese returns
 * for a serving-area id. Every row except the one whose cod equals Global.CodMasaCurenta becomes a
 * tile: a button carrying its DataRow and two colours (normal and selected), with labels drawn on
 * top. The field transferComanda_selectedButoaneMasa holds the one highlighted tile; each loader
 * resets it and preselects the first tile with access, and the click handler moves the highlight
 * but refuses tiles marked NoAccess. The async and sync loaders build the same tiles, but only the
 * async one fetches on a worker thread and updates buttonTransferComandaAccepta.
 */
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;
using System.Data;
using CommunityToolkit.Maui.Views;
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Converters;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui;
using static Microsoft.Maui.Controls.PlatformConfiguration.TizenSpecific.Application;
using Microsoft.Maui.Controls.PlatformConfiguration;
using static Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.Application;

namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
    /// <summary>
    /// The single tile currently highlighted in the transfer list, or null. Both loaders null it
    /// before rebuilding, so it never points at a button removed by Children.Clear.
    /// </summary>
    Button transferComanda_selectedButoaneMasa;

    /// <summary>
    /// Clears the list first, then awaits the row fetch on a thread-pool thread. The tiles are
    /// built after the await, on the context that called the method. At the end it enables
    /// buttonTransferComandaAccepta only if at least one tile was added.
    /// </summary>
    private async Task TransferComanda_IncarcaMeseAsync(int idSpatiuServire)
    {
        stacklayoutTransferComanda.Children.Clear();
        DataTable dt_mese = new DataTable();
        // Only the query runs inside Task.Run. No control is created or touched until the await
        // returns.
        dt_mese = await Task.Run(() => Global.IncarcaDateMese(idSpatiuServire));
        // Reset before the loop so that the check further down can preselect the first accessible
        // tile of the new list.
        transferComanda_selectedButoaneMasa = null;
        foreach (DataRow dr in dt_mese.Rows)
        {
            // The row matching Global.CodMasaCurenta is skipped, so the current entry is never
            // offered as a target.
            if (dr["cod"].ToString() != Global.CodMasaCurenta)
            {
                Button button_masa = new Button()
                {
                    Margin = new Thickness(3 * Global.SizeMultiplier * Global.UIMultiplierWidth, 3 * Global.SizeMultiplier * Global.UIMultiplierHeight),
                    ClassId = dr["cod"].ToString(),
                    CornerRadius = 0
                };
                // All tiles share one handler; the sender tells it which tile was clicked.
                button_masa.Clicked += (s, e) => { buttonModTransfer_SchimbaMasaSelectata_Clicked(s, e); };
                // This first background comes from buttoncolor_masalibera, parsed by the invariant
                // colour converter, or is PaleGreen if the value is DBNull or fails to parse. It
                // is overwritten further down once the free or occupied state is known.
                if (dr["buttoncolor_masalibera"] != DBNull.Value)
                {
                    try
                    {
                        ColorTypeConverter converter = new ColorTypeConverter();
                        button_masa.Background = (Color)converter.ConvertFromInvariantString((dr["buttoncolor_masalibera"].ToString().Trim()));
                    }
                    catch
                    {
                        button_masa.Background = Colors.PaleGreen;
                    }
                }
                else
                {
                    button_masa.Background = Colors.PaleGreen;
                }
                button_masa.SetValue(AttachedProperties.DataRowProperty, dr);

                // Each of these arrays is replaced by a Split result before use, so the size 99
                // does not limit how many entries a column may hold.
                string[] arrayidcom = new string[99];
                string[] arraynrcom = new string[99];
                string[] arraycodospatar = new string[99];
                string[] arrayusernameospatar = new string[99];
                string[] arraynumeospatar = new string[99];
                int id_comanda = 0;
                int nr_comanda = 0;
                int cod_ospatar = 0;
                string username_ospatar = string.Empty;
                string nume_ospatar = string.Empty;
                string idx = string.Empty;
                // id_comanda holds a comma-separated list, and only its first entry is used. Once
                // the text reaches 99 characters, its last entry is dropped before the split. The
                // column must still yield at least one entry that int.Parse accepts, otherwise [0]
                // or the parse throws and the whole load stops. Example: "-1" gives -1, so the
                // entry is free; "17,18" gives 17, so it is occupied.
                idx = dr["id_comanda"].ToString();
                if (idx.Length >= 99)
                {
                    idx = string.Join(",", idx.Split(',', StringSplitOptions.RemoveEmptyEntries), 0, idx.Split(',', StringSplitOptions.RemoveEmptyEntries).Length - 1);
                }
                arrayidcom = idx.Split(',', StringSplitOptions.RemoveEmptyEntries);
                id_comanda = int.Parse(arrayidcom[0]);

                // nr_comanda follows the same rules: trimmed at 99 characters, and the first entry
                // must parse as int.
                idx = dr["nr_comanda"].ToString();
                if (idx.Length >= 99)
                {
                    idx = string.Join(",", idx.Split(',', StringSplitOptions.RemoveEmptyEntries), 0, idx.Split(',', StringSplitOptions.RemoveEmptyEntries).Length - 1);
                }

                arraynrcom = idx.Split(',', StringSplitOptions.RemoveEmptyEntries);
                nr_comanda = int.Parse(arraynrcom[0]);

                // The three waiter columns take their first comma entry without the 99-character
                // trimming, and each must contain at least one non-empty entry.
                idx = dr["cod_ospatar"].ToString();
                arraycodospatar = idx.Split(',', StringSplitOptions.RemoveEmptyEntries);
                cod_ospatar = int.Parse(arraycodospatar[0]);

                idx = dr["username_ospatar"].ToString();
                arrayusernameospatar = idx.Split(',', StringSplitOptions.RemoveEmptyEntries);
                username_ospatar = arrayusernameospatar[0];

                idx = dr["nume_ospatar"].ToString();
                arraynumeospatar = idx.Split(',', StringSplitOptions.RemoveEmptyEntries);
                nume_ospatar = arraynumeospatar[0];

                bool isFree = true;

                // Convert.ToBoolean accepts a bool or the text True/False; a DBNull here throws.
                bool hasAcces = Convert.ToBoolean(dr["has_acces"]);
                // "NoAccess" is the marker the click handler tests. Such tiles are still shown and
                // coloured, but they can't be selected.
                if (!hasAcces) button_masa.StyleId = "NoAccess";

                // A first id_comanda entry of -1 marks the entry as free; any other number marks
                // it occupied.
                if (id_comanda != -1)
                {
                    isFree = false;
                }

                // Every tile gets InitialColorProperty (normal look) and SelectedColorProperty
                // (highlight). The click handler swaps Background between these two, so both must
                // be set before the tile is shown.
                if (isFree)
                {
                    // Free tiles use the configured buttoncolor_masalibera, or PaleGreen, as their
                    // normal colour, and always LimeGreen as their selected colour.
                    if (dr["buttoncolor_masalibera"] != DBNull.Value)
                    {
                        try
                        {
                            ColorTypeConverter converter = new ColorTypeConverter();
                            button_masa.SetValue(AttachedProperties.InitialColorProperty, (Color)converter.ConvertFromInvariantString((dr["buttoncolor_masalibera"].ToString().Trim())));
                        }
                        catch
                        {
                            button_masa.SetValue(AttachedProperties.InitialColorProperty, Colors.PaleGreen);
                        }
                        button_masa.SetValue(AttachedProperties.SelectedColorProperty, Colors.LimeGreen);
                        button_masa.Background = (Color)button_masa.GetValue(AttachedProperties.InitialColorProperty);
                    }
                    else
                    {

                        button_masa.SetValue(AttachedProperties.InitialColorProperty, Colors.PaleGreen);
                        button_masa.SetValue(AttachedProperties.SelectedColorProperty, Colors.LimeGreen);
                        button_masa.Background = (Color)button_masa.GetValue(AttachedProperties.InitialColorProperty);
                    }
                }
                else
                {              
                    // Occupied tiles ignore buttoncolor_masalibera and use a fixed pair of hex
                    // colours.
                    button_masa.SetValue(AttachedProperties.InitialColorProperty, Color.FromArgb("FDEB8B"));
                    button_masa.SetValue(AttachedProperties.SelectedColorProperty, Color.FromArgb("FFE247")); 
                    button_masa.Background = (Color)button_masa.GetValue(AttachedProperties.InitialColorProperty);
                }
                // The first tile with access, in row order, becomes the preselected target, with a
                // 1-unit margin and its selected colour. If no tile has access, nothing is
                // preselected.
                if (transferComanda_selectedButoaneMasa == null && hasAcces)
                {
                    transferComanda_selectedButoaneMasa = button_masa;
                    transferComanda_selectedButoaneMasa.Margin = new Thickness(1, 1); transferComanda_selectedButoaneMasa.Background = (Color)transferComanda_selectedButoaneMasa.GetValue(AttachedProperties.SelectedColorProperty);
                }
                // Both labels are added to the grid after the button, so they are drawn over it.
                // The status text is "Libera" for every tile, whether the entry is free or
                // occupied.
                Label label_denumireMasa = new Label()
                {
                    Text = dr["denumire"].ToString(),
                    FontSize = 22 * Global.SizeMultiplier * Global.UIMultiplierWidth,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(15, 15)
                };

                Label label_oraCerere = new Label()
                {
                    Text = "Libera",
                    FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth,
                    Margin = new Thickness(15, 15)
                };

                // The grid has four equal star columns and two equal star rows. The button spans
                // all eight cells, the name fills the top row, and the status takes the left half
                // of the bottom row. Its height scales linearly: UIMultiplierHeight 1.2 gives 300.
                Grid grid1 = new Grid()
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin =  new Thickness(2,2,2,2),
                    HeightRequest = 250 * Global.UIMultiplierHeight,

                    Background = Color.FromRgba(0, 255, 0, 1)
                };
                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0 / 4, GridUnitType.Star) });
                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0 / 4, GridUnitType.Star) });
                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0 / 4, GridUnitType.Star) });
                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0 / 4, GridUnitType.Star) });
                grid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0 / 2, GridUnitType.Star) });
                grid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0 / 2, GridUnitType.Star) });
                grid1.Add(button_masa, 0, 0);
                grid1.SetColumnSpan(button_masa, 4);
                grid1.SetRowSpan(button_masa, 2);

                grid1.Add(label_denumireMasa, 0, 0);
                grid1.SetColumnSpan(label_denumireMasa,4);

                grid1.Add(label_oraCerere, 0, 1);
                grid1.SetColumnSpan(label_oraCerere, 2);

                stacklayoutTransferComanda.Children.Add(grid1);
            }

        }
        // The accept button is enabled whenever any tile exists, even if none is accessible. If
        // the area holds only the current entry, the list is empty and the button is disabled.
        if (stacklayoutTransferComanda.Children.Count > 0)
        {
            buttonTransferComandaAccepta.IsEnabled = true;
        }
        else
        {
            buttonTransferComandaAccepta.IsEnabled = false;
        }
    }
    /// <summary>
    /// Builds the same tiles as the async loader, with the same rules, but runs the query on the
    /// calling thread. It fetches before clearing and never changes buttonTransferComandaAccepta.
    /// </summary>
    private void TransferComanda_IncarcaMese(int idSpatiuServire)
    {
        DataTable dt_mese = new DataTable();
        // Blocks the calling thread until the rows arrive. If this throws, the old tiles stay
        // because the clear comes after it.
        dt_mese = Global.IncarcaDateMese(idSpatiuServire);
        stacklayoutTransferComanda.Children.Clear();
        // Reset so that the first accessible tile of the new list can be preselected below.
        transferComanda_selectedButoaneMasa = null;
        foreach (DataRow dr in dt_mese.Rows)
        {
            if (dr["cod"].ToString() != Global.CodMasaCurenta)
            {
                Button button_masa = new Button()
                {
                    Margin = new Thickness(3 * Global.SizeMultiplier * Global.UIMultiplierWidth, 3 * Global.SizeMultiplier * Global.UIMultiplierHeight),
                    ClassId = dr["cod"].ToString(),
                    CornerRadius = 0
                };
                button_masa.Clicked += (s, e) => { buttonModTransfer_SchimbaMasaSelectata_Clicked(s, e); };
                if (dr["buttoncolor_masalibera"] != DBNull.Value)
                {
                    try
                    {
                        ColorTypeConverter converter = new ColorTypeConverter();
                        button_masa.Background = (Color)converter.ConvertFromInvariantString((dr["buttoncolor_masalibera"].ToString().Trim()));
                    }
                    catch
                    {
                        button_masa.Background = Colors.PaleGreen;
                    }
                }
                else
                {
                    button_masa.Background = Colors.PaleGreen;
                }
                button_masa.SetValue(AttachedProperties.DataRowProperty, dr);
                string[] arrayidcom = new string[99];
                string[] arraynrcom = new string[99];
                string[] arraycodospatar = new string[99];
                string[] arrayusernameospatar = new string[99];
                string[] arraynumeospatar = new string[99];
                int id_comanda = 0;
                int nr_comanda = 0;
                int cod_ospatar = 0;
                string username_ospatar = string.Empty;
                string nume_ospatar = string.Empty;
                string idx = string.Empty;
                // Same parsing as the async loader: first entry only, last entry dropped at 99
                // characters, and at least one parsable entry required.
                idx = dr["id_comanda"].ToString();
                if (idx.Length >= 99)
                {
                    idx = string.Join(",", idx.Split(',', StringSplitOptions.RemoveEmptyEntries), 0, idx.Split(',', StringSplitOptions.RemoveEmptyEntries).Length - 1);
                }
                arrayidcom = idx.Split(',', StringSplitOptions.RemoveEmptyEntries);
                id_comanda = int.Parse(arrayidcom[0]);

                idx = dr["nr_comanda"].ToString();
                if (idx.Length >= 99)
                {
                    idx = string.Join(",", idx.Split(',', StringSplitOptions.RemoveEmptyEntries), 0, idx.Split(',', StringSplitOptions.RemoveEmptyEntries).Length - 1);
                }

                arraynrcom = idx.Split(',', StringSplitOptions.RemoveEmptyEntries);
                nr_comanda = int.Parse(arraynrcom[0]);

                idx = dr["cod_ospatar"].ToString();
                arraycodospatar = idx.Split(',', StringSplitOptions.RemoveEmptyEntries);
                cod_ospatar = int.Parse(arraycodospatar[0]);

                idx = dr["username_ospatar"].ToString();
                arrayusernameospatar = idx.Split(',', StringSplitOptions.RemoveEmptyEntries);
                username_ospatar = arrayusernameospatar[0];

                idx = dr["nume_ospatar"].ToString();
                arraynumeospatar = idx.Split(',', StringSplitOptions.RemoveEmptyEntries);
                nume_ospatar = arraynumeospatar[0];

                bool isFree = true;

                bool hasAcces = Convert.ToBoolean(dr["has_acces"]);
                if (!hasAcces) button_masa.StyleId = "NoAccess";

                // A first entry of -1 means free. This decides which colour pair the tile gets
                // below.
                if (id_comanda != -1)
                {
                    isFree = false;
                }

                if (isFree)
                {
                    if (dr["buttoncolor_masalibera"] != DBNull.Value)
                    {
                        try
                        {
                            ColorTypeConverter converter = new ColorTypeConverter();
                            button_masa.SetValue(AttachedProperties.InitialColorProperty, (Color)converter.ConvertFromInvariantString((dr["buttoncolor_masalibera"].ToString().Trim())));
                        }
                        catch
                        {
                            button_masa.SetValue(AttachedProperties.InitialColorProperty, Colors.PaleGreen);
                        }
                        button_masa.SetValue(AttachedProperties.SelectedColorProperty, Colors.LimeGreen);
                        button_masa.Background = (Color)button_masa.GetValue(AttachedProperties.InitialColorProperty);
                    }
                    else
                    {

                        button_masa.SetValue(AttachedProperties.InitialColorProperty, Colors.PaleGreen);
                        button_masa.SetValue(AttachedProperties.SelectedColorProperty, Colors.LimeGreen);
                        button_masa.Background = (Color)button_masa.GetValue(AttachedProperties.InitialColorProperty);
                    }
                }
                else
                {
                    button_masa.SetValue(AttachedProperties.InitialColorProperty, Color.FromArgb("FDEB8B"));
                    button_masa.SetValue(AttachedProperties.SelectedColorProperty, Color.FromArgb("FFE247"));
                    button_masa.Background = (Color)button_masa.GetValue(AttachedProperties.InitialColorProperty);
                }
                // Preselects the first accessible tile, as in the async loader.
                if (transferComanda_selectedButoaneMasa == null && hasAcces)
                {
                    transferComanda_selectedButoaneMasa = button_masa;
                    transferComanda_selectedButoaneMasa.Margin = new Thickness(1, 1); transferComanda_selectedButoaneMasa.Background = (Color)transferComanda_selectedButoaneMasa.GetValue(AttachedProperties.SelectedColorProperty);
                }
                Label label_denumireMasa = new Label()
                {
                    Text = dr["denumire"].ToString(),
                    FontSize = 22 * Global.SizeMultiplier * Global.UIMultiplierWidth,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(15, 15)
                };

                Label label_oraCerere = new Label()
                {
                    Text = "Libera",
                    FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth,
                    Margin = new Thickness(15, 15)
                };

                Grid grid1 = new Grid()
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin =  new Thickness(2,2,2,2),
                    HeightRequest = 250 * Global.UIMultiplierHeight,
                    Background = Color.FromRgba(0, 255, 0, 1)
                };
                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0 / 4, GridUnitType.Star) });
                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0 / 4, GridUnitType.Star) });
                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0 / 4, GridUnitType.Star) });
                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0 / 4, GridUnitType.Star) });
                grid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0 / 2, GridUnitType.Star) });
                grid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0 / 2, GridUnitType.Star) });
                grid1.Add(button_masa, 0, 0);
                grid1.SetColumnSpan(button_masa, 4);
                grid1.SetRowSpan(button_masa, 2);

                grid1.Add(label_denumireMasa, 0, 0);
                grid1.SetColumnSpan(label_denumireMasa,4);

                grid1.Add(label_oraCerere, 0, 1);
                grid1.SetColumnSpan(label_oraCerere, 2);

                stacklayoutTransferComanda.Children.Add(grid1);
            }
        }
    }

    /// <summary>
    /// Does nothing without a connection. For an accessible tile it restores the previous highlight
    /// (normal colour, 5-unit scaled margin), then highlights the sender (selected colour, 1-unit
    /// scaled margin). Clicking the already selected tile restores it and selects it again, so it
    /// stays highlighted. Example: with SizeMultiplier 1 and UIMultiplierWidth 2, the restored
    /// horizontal margin is 10 and the selected one is 2.
    /// </summary>
    private void buttonModTransfer_SchimbaMasaSelectata_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }
        if (((Button)sender).StyleId != "NoAccess")
        {
            if (transferComanda_selectedButoaneMasa != null)
            {
                transferComanda_selectedButoaneMasa.Margin = new Thickness(5 * Global.SizeMultiplier * Global.UIMultiplierWidth, 5 * Global.SizeMultiplier * Global.UIMultiplierHeight);
                // Relies on InitialColorProperty having been set by a loader for every tile it
                // built.
                transferComanda_selectedButoaneMasa.Background = (Color)transferComanda_selectedButoaneMasa.GetValue(AttachedProperties.InitialColorProperty);
            }

            transferComanda_selectedButoaneMasa = (Button)sender;
            transferComanda_selectedButoaneMasa.Margin = new Thickness(1 * Global.UIMultiplierWidth, 1 * Global.UIMultiplierHeight);
            transferComanda_selectedButoaneMasa.Background = (Color)transferComanda_selectedButoaneMasa.GetValue(AttachedProperties.SelectedColorProperty);

            // A valid click always enables accept, including after the sync loader, which leaves
            // the button as it was.
            buttonTransferComandaAccepta.IsEnabled = true;
        }
        else
        {
            // A NoAccess tile only shows this alert; the current highlight is kept.
            DisplayAlert("", "Nu aveti acces la aceasta masa!", "OK");
        }
    }

    /// <summary>
    /// Does nothing without a connection. Otherwise it closes and drops
    /// _customPopupOperatiiSpeciale, which must be non-null here. It then builds a fresh
    /// CustomPopupSchimbaOspatar that a tap outside cannot close and wires its accept and cancel
    /// buttons to the page handlers. ShowPopupAsync completes only when that popup is closed.
    /// </summary>
    private async void buttonSchimbaOspatar_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }
        _customPopupOperatiiSpeciale.Close();
        _customPopupOperatiiSpeciale = null;
        _customPopupSchimbaOspatar = new CustomPopupSchimbaOspatar();
        _customPopupSchimbaOspatar.CanBeDismissedByTappingOutsideOfPopup = false;
        _customPopupSchimbaOspatar.ButtonSchimbaOspatarAccepta.Clicked += (s, a) => { buttonSchimbaOspatarAccepta_Clicked(s, a); };
        _customPopupSchimbaOspatar.ButtonSchimbaOspatarRenunta.Clicked += (s, b) => { buttonSchimbaOspatarRenunta_Clicked(s, b); };
        await this.ShowPopupAsync(_customPopupSchimbaOspatar);
    }
}
