/*
 * Builds parts of the tablet order page: one grid row per order-history record, numbered page
 * buttons for articles and clients, article page switching, and the special-operations and tip
 * popups. Each page button stores its zero-based page index in ClassId, while Global holds the
 * selected index and a field holds the highlighted button, which is drawn in the "Saga" color with
 * white text. The special-operations popup is kept in a field so the tip handler can close it
 * before it opens its own popup.
 */
using RentaRia.CustomControls;
using RentaRia.Pages.Comanda;
using Microsoft.Maui.ApplicationModel;
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Layouts;

namespace RentaRia.Pages
{
    public partial class Page_Comanda_Tableta : ContentPage
    {
        /// <summary>
        /// Set each time the special-operations popup opens, and cleared by the tip handler once it
        /// closes that popup.
        /// </summary>
        CustomPopupOperatiiSpeciale _customPopupOperatiiSpeciale;
        /// <summary>
        /// The article page button now highlighted; AdaugaButoanePagini sets it and SchimbarePagina
        /// moves it.
        /// </summary>
        Button selectedButoanePagina;

        /// <summary>
        /// Turns one history DataRow into a single-row grid: a full-width colored button with seven
        /// read-only labels laid over it. The nr_comanda, nr_factura, stare_comanda and the client
        /// columns go through ToString. data_preluare and total are converted, so a DBNull there
        /// throws instead of showing an empty cell.
        /// </summary>
        private Grid GetGridModIstoricComanda(DataRow dr)
        {
            Grid grid = new Grid();


            // The seven star weights add up to 1.0, so each one is that column's share of the row
            // width; the client name gets the widest share at 0.35.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.09, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.09, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.18, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.06, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.13, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.35, GridUnitType.Star) });

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // Spans all columns and starts hidden; it is added before the button, so the button is
            // drawn over it.
            BoxView masaEstetica = new BoxView() { CornerRadius = 3, IsVisible = false, Color = Global.TryGetColor("Saga") };
            Button buton = new Button()
            {
                BackgroundColor = Colors.LightGray,
                HeightRequest = 60 * Global.UIMultiplierHeight,
                Margin = new Thickness(3 * Global.UIMultiplierWidth, 3 * Global.UIMultiplierHeight),
                CornerRadius = 0
            };

            // Tapping anywhere on the row reaches this button, because every label is
            // InputTransparent.
            buton.Clicked += (s, e) => buttonIstoricMasaSelecteaza_Clicked(s, e);
            Label labelNr_Comanda = new Label()
            {
                Text = dr["nr_comanda"].ToString(),
                Margin = new Thickness(15f * Global.UIMultiplierWidth, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
                TextColor = Colors.Black
            };

            // Scales the label's default font size by the width multiplier; the other labels do
            // the same.
            labelNr_Comanda.FontSize *= Global.UIMultiplierWidth;
            Label labelNr_Factura = new Label()
            {
                Text = dr["nr_factura"].ToString(),
                Margin = new Thickness(0, 0, 10f, 0),
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
                TextColor = Colors.Black
            };

            labelNr_Factura.FontSize *= Global.UIMultiplierWidth;
            Label labelData_preluare = new Label()
            {
                Text = Convert.ToDateTime(dr["data_preluare"]).ToString("dd.MM.yyyy HH:mm"),
                Margin = new Thickness(0, 0, 10f, 0),
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Colors.Black
            };

            labelData_preluare.FontSize *= Global.UIMultiplierWidth;
            Label labelTotal = new Label()
            {
                Text = Convert.ToDecimal(dr["total"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.00"),
                Margin = new Thickness(0, 0, 10f, 0),
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
                TextColor = Colors.Black
            };

            labelTotal.FontSize *= Global.UIMultiplierWidth;
            Label labelStatus = new Label()
            {
                Text = dr["stare_comanda"].ToString(),
                Margin = new Thickness(0, 0, 10f, 0),
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Colors.Black
            };

            labelStatus.FontSize *= Global.UIMultiplierWidth;
            Label labelCod_Client = new Label()
            {
                Text = dr["cod_client"].ToString(),
                Margin = new Thickness(0, 0, 10f, 0),
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
                TextColor = Colors.Black
            };

            labelCod_Client.FontSize *= Global.UIMultiplierWidth;
            Label labelDenumire_Client = new Label()
            {
                Text = dr["denumire_client"].ToString(),
                Margin = new Thickness(0, 0, 10f, 0),
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
                TextColor = Colors.Black
            };

            labelDenumire_Client.FontSize *= Global.UIMultiplierWidth;
            // Every row starts with the gray initial color and the "Saga" selected color; the
            // status checks below can replace both.
            buton.SetValue(AttachedProperties.InitialColorProperty, Colors.LightGray);
            buton.SetValue(AttachedProperties.SelectedColorProperty, Global.TryGetColor("Saga"));
            buton.Background = (Color)buton.GetValue(AttachedProperties.InitialColorProperty);


            // Status tests are exact and case-sensitive; "A" keeps the default pair, and any
            // status other than "A", "D" or "I" also keeps it.
            if (labelStatus.Text == "A")
            {
                buton.SetValue(AttachedProperties.InitialColorProperty, Colors.LightGray);
                buton.SetValue(AttachedProperties.SelectedColorProperty, Global.TryGetColor("Saga"));
                buton.Background = (Color)buton.GetValue(AttachedProperties.InitialColorProperty);
            }

            if (labelStatus.Text == "D")
            {
                buton.SetValue(AttachedProperties.InitialColorProperty, Color.FromArgb("90ee90"));
                buton.SetValue(AttachedProperties.SelectedColorProperty, Color.FromArgb("75d175"));
                buton.Background = (Color)buton.GetValue(AttachedProperties.InitialColorProperty);
            }

            if (labelStatus.Text == "I")

            {
                // b_tiparit is read only for status "I". A null value there is treated as 0, so the
                // row takes the salmon branch.
                if (dr["b_tiparit"] != DBNull.Value && Convert.ToInt32(dr["b_tiparit"]) == 1)
                {
                    // A printed "I" row gets this pair; the else branch covers every other
                    // b_tiparit value, not only 0.
                    buton.SetValue(AttachedProperties.InitialColorProperty, Color.FromArgb("e5d9a5"));
                    buton.SetValue(AttachedProperties.SelectedColorProperty, Color.FromArgb("d1c490"));
                    buton.Background = (Color)buton.GetValue(AttachedProperties.InitialColorProperty);
                }
                else
                {
                    buton.SetValue(AttachedProperties.InitialColorProperty, Color.FromArgb("ffa699"));
                    buton.SetValue(AttachedProperties.SelectedColorProperty, Color.FromArgb("db8a7f"));
                    buton.Background = (Color)buton.GetValue(AttachedProperties.InitialColorProperty);
                }
            }



            // Keeps the source DataRow attached to the row grid, so code that holds only the grid
            // can reach the record.
            grid.SetValue(AttachedProperties.DataRowProperty, dr);

            grid.Children.Add(masaEstetica);
            grid.SetColumnSpan(masaEstetica, 7);

            grid.Children.Add(buton);
            grid.SetColumnSpan(buton, 7);

            grid.Add(labelNr_Comanda, 0, 0);
            grid.Add(labelNr_Factura, 1, 0);
            grid.Add(labelData_preluare, 2, 0);
            grid.Add(labelTotal, 3, 0);
            grid.Add(labelStatus, 4, 0);
            grid.Add(labelCod_Client, 5, 0);
            grid.Add(labelDenumire_Client, 6, 0);

            return grid;
        }

        /// <summary>
        /// Adds one button per article page to stacklayoutButoanePagini without clearing it first.
        /// The text is one-based and ClassId is zero-based, e.g. i = 2 gives text "3" and ClassId
        /// "2".
        /// </summary>
        private void AdaugaButoanePagini()
        {
            for (int i = 0; i < Global.NumarPagini; i++)
            {
                Button newButton = new Button()
                {
                    Text = (i + 1).ToString(),
                    ClassId = i.ToString(),
                    Background = Colors.LightGray,

                    Margin = new Thickness(Global.UIMultiplierWidth * 2, Global.UIMultiplierHeight * 3),
                    WidthRequest = 90 * Global.UIMultiplierWidth,
                    HeightRequest = 55 * Global.UIMultiplierHeight,
                    VerticalOptions = LayoutOptions.Center,
                    CornerRadius = 0,
                    TextColor = Colors.Black
                };

                newButton.FontSize *= Global.UIMultiplierWidth;
                // Only the button matching Global.PaginaArticoleSelectata is highlighted and
                // recorded. If no index matches, selectedButoanePagina is left as it was.
                if (i == Global.PaginaArticoleSelectata)
                {
                    newButton.Background = Global.TryGetColor("Saga");
                    newButton.TextColor = Colors.White;
                    selectedButoanePagina = newButton;
                }
                else
                {
                    newButton.Background = Colors.LightGray;
                }

                newButton.Clicked += (s, e) => this.buttonSchimbarePagina_Clicked(s, e);

                stacklayoutButoanePagini.Children.Add(newButton);
            }
        }
        /// <summary>
        /// Creates the client page buttons in a list first, then swaps them into the client view's
        /// stack on the main thread.
        /// </summary>
        private void AdaugaButoanePaginiClienti()
        {
            List<Button> butoaneClienti = new List<Button>();

            // Rounding up comes from the decimal ratio and the i < a test: 45 clients at 20 per
            // page gives a = 2.25, so i runs 0, 1 and 2 and makes three buttons. Zero clients
            // makes none, and a zero page size makes the division throw.
            decimal a = Convert.ToDecimal(DatabaseCache.DtClienti.Rows.Count) / Convert.ToDecimal(Global.NumarClientiPagina);
            for (int i = 0; i < a; i++)
            {
                Button newButton = new Button()
                {
                    Text = (i + 1).ToString(),
                    ClassId = i.ToString(),
                    Background = Colors.LightGray,

                    Margin = new Thickness(Global.UIMultiplierWidth * 2, Global.UIMultiplierHeight * 3, Global.UIMultiplierWidth * 2, Global.UIMultiplierHeight * 20),
                    WidthRequest = 90 * Global.UIMultiplierWidth,
                    HeightRequest = 60 * Global.UIMultiplierHeight,
                    CornerRadius = 0,
                    TextColor = Colors.Black
                };

                newButton.FontSize *= Global.UIMultiplierWidth;
                if (i == Global.PaginaClientiSelectata)
                {
                    newButton.Background = Global.TryGetColor("Saga");
                    newButton.TextColor = Colors.White;
                    // This field is not declared here but is assigned the same way as
                    // selectedButoanePagina.
                    selectedButoanePaginaClient = newButton;
                }
                else
                {
                    newButton.Background = Colors.LightGray;
                    newButton.TextColor = Colors.Black;
                }

                newButton.Clicked += (s, e) => this.buttonSchimbarePaginaClienti_Clicked(s, e);

                butoaneClienti.Add(newButton);
            }

            // The stack is cleared before being refilled, so calling this again replaces the old
            // buttons instead of adding more.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _viewClient.StacklayoutButoaneClienti.Children.Clear();
                foreach (Button newButton in butoaneClienti)
                    _viewClient.StacklayoutButoaneClienti.Children.Add(newButton);
            });
        }

        private void buttonSchimbarePaginaClienti_Clicked(object sender, EventArgs e)
        {
            // The sender is cast straight to Button, so only Button sources can raise this
            // handler.
            SchimbarePaginaClienti((Button)sender);
        }

        /// <summary>
        /// Moves the highlight from selectedButoanePagina to the tapped button and reloads that
        /// page of articles. Tapping the button already selected does nothing. A null
        /// selectedButoanePagina would throw at the first dereference.
        /// </summary>
        private void SchimbarePagina(Button buton)
        {
            if (buton != selectedButoanePagina)
            {
                selectedButoanePagina.Background = Colors.LightGray;
                selectedButoanePagina.TextColor = Colors.Black;

                // ClassId holds the zero-based index written by AdaugaButoanePagini.
                Global.PaginaArticoleSelectata = Convert.ToInt32(buton.ClassId);

                buton.Background = Global.TryGetColor("Saga");
                buton.TextColor = Colors.White;
                // Scrolls the tapped button to the middle of the strip. With a viewport 800 wide
                // and a button at X 1000 that is 90 wide, the offset is 1000 - 400 + 45 = 645. The
                // returned task is not awaited.
                scrollviewButoanePagini.ScrollToAsync(buton.X - (scrollviewButoanePagini.Width / 2) + (buton.Width / 2), 0, true);

                // With an empty search box, search results are used if any exist, otherwise the
                // user's full article table. With search text, dtArticoleCautare is used even when
                // it has no rows.
                if (string.IsNullOrWhiteSpace(entrySearchBox.Text) == true)
                {
                    if (dtArticoleCautare.Rows.Count > 0)
                        ActualizeazaPaginaArticole(Global.PaginaArticoleSelectata, dtArticoleCautare);
                    else
                        ActualizeazaPaginaArticole(Global.PaginaArticoleSelectata, User.dtArticoleUser);
                }
                else
                {
                    ActualizeazaPaginaArticole(Global.PaginaArticoleSelectata, dtArticoleCautare);
                }

                // Updated last, after the old button has been reset and the new one recolored.
                selectedButoanePagina = buton;
            }
        }
        #region Operatii Speciale

        /// <summary>
        /// A new popup and a new set of handlers are created on every tap, and the field is then
        /// pointed at this instance.
        /// </summary>
        private async void buttonOperatiiSpeciale_Clicked(object sender, EventArgs e)
        {
            _customPopupOperatiiSpeciale = new CustomPopupOperatiiSpeciale();
            // Tapping outside does not close it, so it closes only through its own buttons or
            // through code such as the tip handler.
            _customPopupOperatiiSpeciale.CanBeDismissedByTappingOutsideOfPopup = false;
            _customPopupOperatiiSpeciale.ButtonOperatiiSpecialeAnuleaza.Clicked += (s, a) => buttonOperatiiSpecialaAnuleaza_Clicked(s, a);
            _customPopupOperatiiSpeciale.ButtonOSComandaNoua.Clicked += (s, b) => buttonOSComandaNoua_Clicked(s, b);
            _customPopupOperatiiSpeciale.ButtonOSAnuleazaComanda.Clicked += (s, d) => buttonOSAnuleazaComanda_Clicked(s, d);
            _customPopupOperatiiSpeciale.ButtonOSTransferaProduse.Clicked += (s, g) => buttonOSTransferaProduse_Clicked(s, g);
            _customPopupOperatiiSpeciale.ButtonOSDiscount.Clicked += (s, h) => buttonOSDiscount_Clicked(s, h);
            _customPopupOperatiiSpeciale.ButtonOSSchimbaOspatar.Clicked += (s, i) => buttonOSSchimbaOspatar_Clicked(s, i);
            _customPopupOperatiiSpeciale.ButtonOSTransferaComanda.Clicked += (s, p) => buttonOSTransferaComanda_Clicked(s, p);
            _customPopupOperatiiSpeciale.ButtonOSBacsis.Clicked += (s, v) => buttonOSBacsis_Clicked(s, v);

            await this.ShowPopupAsync(_customPopupOperatiiSpeciale);
        }

        private async void buttonOSBacsis_Clicked(object s, EventArgs e)
        {
            // After the order is collected, the method shows a warning and returns early. The
            // special-operations popup stays open.
            if (comandaIncasata == true)
            {
                await this.ShowPopupAsyncEx("Nu puteti adauga sau modifica bacsisul dupa incasarea comenzii!", EDialogButtons.Accept, "Atentie");
                return;
            }

            if (_customPopupOperatiiSpeciale != null)
            {
                // The operations popup is closed before the tip popup opens, so only one of them
                // is shown at a time.
                _customPopupOperatiiSpeciale.Close();
                _customPopupOperatiiSpeciale = null;
            }

            _customPopupBacsis = new CustomPopupBacsis();
            _customPopupBacsis.ButtonBacsisModProcentual.Clicked += (a, b) => buttonBacsisModProcentual_Clicked(a, b);
            _customPopupBacsis.ButtonBacsisModValoric.Clicked += (d, g) => buttonBacsisModValoric_Clicked(d, g);
            _customPopupBacsis.ButtonBacsisAccepta.Clicked += (h, i) => buttonBacsisAccepta_Clicked(h, i);
            // Completing the entry runs the same handler as the Accept button, so confirming from
            // the keyboard accepts the tip.
            _customPopupBacsis.EntryBacsis.Completed += (p, v) => buttonBacsisAccepta_Clicked(p, v);
            await this.ShowPopupAsync(_customPopupBacsis);
        }

        #endregion
    }
}
