/*
 * Builds the visual card for one order, given as a CardComanda whose drArticole rows each describe
 * one article. It has a header grid with table, order number and time, plus the "L" and "P" toggle
 * buttons, and below it a scrollable stack with one small grid per article row. A row's state
 * comes from two columns: preparat ("0" or not) and data_inlucru (DBNull or set). Those columns
 * choose the colour fields and the red or black text on the buttons. Header and row click handlers
 * share the captured locals inlucru, preparat, buttonTitle, buttonInLucru and buttonPreparat. The
 * header handlers find each article through the DataRow attached to its grid and the background
 * button at Children[0]. Red text marks a button as on and black as off.
 */
using System.Data;
using System.Net.NetworkInformation;
using RentaRia.Classes;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System.Net.WebSockets;
using LayoutOptions = Microsoft.Maui.Controls.LayoutOptions;

namespace RentaRia.Pages;

public partial class Page_Bucatarie : ContentPage
{
    Grid GetGridCard(CardComanda cc)
    {
        // Outer container with two rows: the header scales with UIMultiplierHeight, while the
        // article list below gets a fixed 250-unit row.
        Grid gridContainer = new Grid
        {
            RowSpacing = 2 * Global.UIMultiplierHeight,
            RowDefinitions = { new RowDefinition { Height = 70 * Global.UIMultiplierHeight }, new RowDefinition { Height = 250 } },
            ColumnDefinitions = { new ColumnDefinition { Width = 400 * Global.UIMultiplierWidth } }
        };


        // A disabled, transparent button is used only for its dark grey border. It is added to the
        // container before gridCard, so it is drawn beneath the header and frames it.
        Button btnShadow = new Button
        {
            IsEnabled = false,
            BackgroundColor = Colors.Transparent,
            BorderWidth = 3 * Global.UIMultiplierWidth,
            BorderColor = Colors.DarkGray,
            CornerRadius = 0
        };
        StackLayout stacklayoutArticole = new StackLayout
        {
            Spacing = 2 * Global.UIMultiplierHeight,
            Padding = new Thickness(5 * Global.UIMultiplierWidth, 0 * Global.UIMultiplierHeight, 5 * Global.UIMultiplierWidth, 4 * Global.UIMultiplierHeight)
        };
        ScrollView scrollview = new ScrollView
        {
            Content = stacklayoutArticole,
        };
        // The star widths 0.41 + 0.25 + 0.17 + 0.17 add up to 1, so each column takes that share
        // of the header width: labels in columns 0 and 1, the L and P buttons in 2 and 3.
        Grid gridCard = new Grid
        {
            ColumnSpacing = 0,
            Padding = new Thickness(5 * Global.UIMultiplierWidth, 5 * Global.UIMultiplierHeight, 5 * Global.UIMultiplierWidth, 5 * Global.UIMultiplierHeight),
            ColumnDefinitions =
            {
                new ColumnDefinition {Width = new GridLength(0.41, GridUnitType.Star) },
                new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star) },
                new ColumnDefinition {Width = new GridLength(0.17, GridUnitType.Star) },
                new ColumnDefinition {Width = new GridLength(0.17, GridUnitType.Star) }
            }
        };

        // Background for the whole header; its BackgroundColor is the order-level state colour
        // that the handlers below reassign. InputTransparent keeps it from taking taps.
        Button buttonTitle = new Button
        {
            BackgroundColor = Colors.LightGray,
            InputTransparent = true,
            CornerRadius = 0
        };
        // Table and order number are read from the first row only, so drArticole must hold at
        // least one row or this throws.
        Label labelMasa = new Label
        {
            Text = "Masa " + cc.drArticole[0]["cod_masa"].ToString().Trim() + Environment.NewLine +
            "Comanda " + cc.drArticole[0]["nr_comanda"].ToString(),
            FontSize = 15 * Global.UIMultiplierWidth,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0),
            FontAttributes = FontAttributes.Bold
        };
        // The leading newline puts the time on the same second line as "Comanda" in the two-line
        // labelMasa beside it.
        Label labelOra = new Label
        {
            Text = Environment.NewLine + "Ora " + Convert.ToDateTime(cc.drArticole[0]["data_comanda"]).ToString("HH:mm"),
            FontSize = 15 * Global.UIMultiplierWidth,
            VerticalOptions = LayoutOptions.Center,
            FontAttributes = FontAttributes.Bold,
        };

        #region TITLE BUTTONS
        Button buttonInLucru = new Button
        {
            Text = "L",
            BackgroundColor = Colors.DarkGray,
            TextColor = Colors.Black,
            FontSize = 18 * Global.UIMultiplierWidth,
            Margin = new Thickness(4 * Global.UIMultiplierWidth, 4 * Global.UIMultiplierHeight, 1.5 * Global.UIMultiplierWidth, 4 * Global.UIMultiplierHeight),
            FontAttributes = FontAttributes.Bold,
            CornerRadius = 0,
        };
        // The header L starts red only if every row has data_inlucru set; one DBNull row leaves it
        // black. This local is also captured and rewritten by the row L and P handlers further
        // down.
        bool inlucru = true;
        foreach (DataRow dr in cc.drArticole)
            if (dr["data_inlucru"] == DBNull.Value)
                inlucru = false;
        if (inlucru)
            buttonInLucru.TextColor = Colors.Red;

        // Without a connection the click returns with no visual change. Otherwise the current text
        // colour decides the direction of the toggle.
        buttonInLucru.Clicked += async (s, e) =>
        {
            if (Global.IsConnectionAvailable() == false)
                return;

            if (buttonInLucru.TextColor == Colors.Black)
            {
                // Walks the article grids built below; the cast to Button relies on buttonArticol
                // being the first child added to each grid. Only rows with preparat "0" and no
                // data_inlucru are passed on, and each call is awaited in turn.
                foreach (Grid card in stacklayoutArticole.Children)
                {
                    Button buttonTemp = (Button)card.Children[0];
                    DataRow drTemp = card.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                    if (drTemp["data_inlucru"] == DBNull.Value &&
                        drTemp["preparat"].ToString().Trim() == "0")
                        await MarcheazaArticolInLucru(drTemp, buttonTemp, true);
                }
                buttonTitle.BackgroundColor = inlucruButtonColor;
                buttonInLucru.TextColor = Colors.Red;
            }
            else
            {
                // Reverse direction: rows with preparat "0" that do have data_inlucru are passed
                // to the same call, then the header returns to the nepreparat colour.
                foreach (Grid card in stacklayoutArticole.Children)
                {
                    Button buttonTemp = (Button)card.Children[0];
                    DataRow drTemp = card.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                    if (drTemp["data_inlucru"] != DBNull.Value &&
                        drTemp["preparat"].ToString().Trim() == "0")
                        await MarcheazaArticolInLucru(drTemp, buttonTemp, true);
                }
                buttonTitle.BackgroundColor = nepreparatButtonColor;
                buttonInLucru.TextColor = Colors.Black;
            }
        };

        Button buttonPreparat = new Button
        {
            Text = "P",
            BackgroundColor = Colors.DarkGray,
            TextColor = Colors.Black,
            FontSize = 18 * Global.UIMultiplierWidth,
            Margin = new Thickness(1.5 * Global.UIMultiplierWidth, 4 * Global.UIMultiplierHeight, 4 * Global.UIMultiplierWidth, 4 * Global.UIMultiplierHeight),
            FontAttributes = FontAttributes.Bold,
            CornerRadius = 0,
        };
        // The header P starts red only if no row has preparat "0". In that case the header L is
        // hidden, since the whole order is past that stage.
        bool preparat = true;
        foreach (DataRow dr in cc.drArticole)
            if (dr["preparat"].ToString().Trim() == "0")
                preparat = false;
        if (preparat)
        {
            buttonPreparat.TextColor = Colors.Red;
            buttonInLucru.IsVisible = false;
        }

        buttonPreparat.Clicked += async (s, e) =>
        {
            if (Global.IsConnectionAvailable() == false)
                return;

            // Off to on: every row whose preparat is exactly "0" is passed on with its background
            // button. Then the header turns to the preparat colour and L is hidden.
            if (buttonPreparat.TextColor == Colors.Black)
            {
                foreach (Grid card in stacklayoutArticole.Children)
                {
                    Button buttonTemp = (Button)card.Children[0];
                    DataRow drTemp = card.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                    if (drTemp["preparat"].ToString() == "0")
                        await MarcheazaArticolPreparat(drTemp, buttonTemp, true);
                }
                buttonTitle.BackgroundColor = preparatButtonColor;
                buttonPreparat.TextColor = Colors.Red;
                buttonInLucru.IsVisible = false;

            }
            else
            {
                // On to off: every article grid is passed on, whatever its columns hold. Then L is
                // shown again and the header colour follows the current header L state.
                foreach (Grid card in stacklayoutArticole.Children)
                {
                    Button buttonTemp = (Button)card.Children[0];
                    DataRow drTemp = card.GetValue(AttachedProperties.DataRowProperty) as DataRow;
                    await MarcheazaArticolPreparat(drTemp, buttonTemp, true);
                }

                buttonPreparat.TextColor = Colors.Black;
                buttonInLucru.IsVisible = true;
                if (buttonInLucru.TextColor == Colors.Red)
                    buttonTitle.BackgroundColor = inlucruButtonColor;
                else
                    buttonTitle.BackgroundColor = nepreparatButtonColor;
            }
        };


        #endregion

        // The background button goes in first and spans all four columns, so the labels and
        // buttons added after it sit on top.
        gridCard.Add(buttonTitle, 0, 0);
        gridCard.SetColumnSpan(buttonTitle, 4);

        gridCard.Add(labelMasa, 0, 0);
        gridCard.Add(labelOra, 1, 0);
        gridCard.Add(buttonInLucru, 2, 0);
        gridCard.Add(buttonPreparat, 3, 0);

        #region PRODUSE
        // Fresh flags for the title colour at the end. isPreparat stays true only if no row has
        // preparat 0. isinlucru turns false only for a row with preparat 0 and no data_inlucru.
        bool isPreparat = true;
        bool isinlucru = true;
        for (int i = 0; i < cc.drArticole.Count; i++)
        {
            var dr = cc.drArticole[i];
            Grid gridArticol = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 2 * Global.UIMultiplierHeight,
            };
            // The row is attached to its grid so the header handlers can read it back with
            // GetValue while walking stacklayoutArticole.
            gridArticol.SetValue(AttachedProperties.DataRowProperty, dr);

            // Row columns share 0.575 + 0.105 + 0.16 + 0.16 = 1 of the width: name, quantity, L
            // button, P button.
            gridArticol.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.575, GridUnitType.Star) });
            gridArticol.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.105, GridUnitType.Star) });
            gridArticol.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.16, GridUnitType.Star) });
            gridArticol.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.16, GridUnitType.Star) });
            gridArticol.RowDefinitions.Add(new RowDefinition { Height = 60 * Global.UIMultiplierHeight });

            // Coloured background for the article, and the button handed to the marking calls.
            // InputTransparent lets taps fall through to nothing behind it.
            Button buttonArticol = new Button
            {
                BackgroundColor = Colors.LightGray,
                InputTransparent = true,
                CornerRadius = 0
            };

            // Invisible overlay (opacity 0, input transparent) whose Clicked handler is only
            // raised from code, to make a new article blink.
            Button btnArticolPreparat = new Button
            {
                InputTransparent = true,
                BackgroundColor = Colors.Transparent,
                BorderWidth = 5 * Global.UIMultiplierWidth,
                BorderColor = Colors.CornflowerBlue,
                Margin = new Thickness(-5 * Global.UIMultiplierWidth, -5 * Global.UIMultiplierHeight),
                Opacity = 0
            };

            Label label1 = new Label
            {
                Text = cc.drArticole[i]["denumire_articol"].ToString(),
                FontSize = 13 * Global.UIMultiplierWidth,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0),
                InputTransparent = true,
            };
            // The comma is swapped for a dot and parsed with the invariant culture, so "2,5"
            // becomes 2.5 and shows as "x 2.500".
            Label labelCantitate = new Label
            {
                Text = "x " + Convert.ToDecimal(cc.drArticole[i]["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString("0.000"),
                FontSize = 13 * Global.UIMultiplierWidth,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                InputTransparent = true,
            };
            // Same parse again. Quantities above 1, such as 2.5, are bolded, while "1,000" parses
            // to 1 and stays regular.
            if (Convert.ToDecimal(cc.drArticole[i]["cantitate"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) > 1)
                labelCantitate.FontAttributes = FontAttributes.Bold;


            Button buttonArticolInLucru = new Button
            {
                Text = "L",
                BackgroundColor = Colors.LightGray,
                TextColor = Colors.Black,
                Margin = new Thickness(3 * Global.UIMultiplierWidth, 3 * Global.UIMultiplierHeight),
                FontSize = 14 * Global.UIMultiplierWidth,
                Padding = 0,
                CornerRadius = 0,
            };
            // Row L click. The header is updated before the awaited marking call, so its colour
            // changes even while the call runs.
            buttonArticolInLucru.Clicked += async (s, e) =>
            {
                if (Global.IsConnectionAvailable() == false)
                    return;

                // A red row L means this row is being switched off, so the order can no longer be
                // fully in that state and the header drops to nepreparat.
                if (buttonArticolInLucru.TextColor == Colors.Red)
                {
                    buttonTitle.BackgroundColor = nepreparatButtonColor;
                    buttonInLucru.TextColor = Colors.Black;
                }
                else
                {
                    // The clicked row is left out of the check. The header turns red when every
                    // other row already has data_inlucru set, for example 3 rows with the other 2
                    // set.
                    inlucru = true;
                    foreach (DataRow row in cc.drArticole)
                        if (row != dr && row["data_inlucru"] == DBNull.Value)
                            inlucru = false;
                    if (inlucru)
                    {
                        buttonTitle.BackgroundColor = inlucruButtonColor;
                        buttonInLucru.TextColor = Colors.Red;
                    }
                }
                await MarcheazaArticolInLucru(dr, buttonArticol, true);
            };

            Button buttonArticolPreparat = new Button
            {
                Text = "P",
                BackgroundColor = Colors.LightGray,
                TextColor = Colors.Black,
                Margin = new Thickness(3 * Global.UIMultiplierWidth, 3 * Global.UIMultiplierHeight),
                FontSize = 14 * Global.UIMultiplierWidth,
                Padding = 0,
                CornerRadius = 0,
            };

            buttonArticolPreparat.Clicked += async (s, e) =>
            {
                if (Global.IsConnectionAvailable() == false)
                    return;
                // Turning a row P off. The header P goes black and L reappears. The header colour
                // then depends on whether every other row has data_inlucru set.
                if (buttonArticolPreparat.TextColor == Colors.Red)
                {
                    buttonPreparat.TextColor = Colors.Black;
                    buttonInLucru.IsVisible = true;
                    inlucru = true;
                    foreach (DataRow row in cc.drArticole) //verifica daca in buclatie e vrun produs inlucru
                        if (row != dr && row["data_inlucru"] == DBNull.Value)
                            inlucru = false;
                    if (!inlucru)
                    {
                        buttonTitle.BackgroundColor = nepreparatButtonColor;
                        buttonInLucru.TextColor = Colors.Black;

                    }
                    else
                        buttonTitle.BackgroundColor = inlucruButtonColor;
                }
                else
                {
                    // Turning a row P on. If every other row already has preparat other than "0",
                    // the header switches to preparat and hides L. Otherwise the header is left
                    // alone.
                    preparat = true;
                    foreach (DataRow row in cc.drArticole)
                        if (row != dr && row["preparat"].ToString().Trim() == "0")
                            preparat = false;
                    if (preparat)
                    {
                        buttonTitle.BackgroundColor = preparatButtonColor;
                        buttonPreparat.TextColor = Colors.Red;
                        buttonInLucru.IsVisible = false;
                    }
                }
                await MarcheazaArticolPreparat(dr, buttonArticol, true);
            };

            // Three display states: preparat 0 with no data_inlucru is nepreparat, preparat 0 with
            // data_inlucru is in lucru with a red L, and any other preparat is done, with L hidden
            // and a red P.
            if (Convert.ToInt32(cc.drArticole[i]["preparat"]) == 0)
            {
                if (cc.drArticole[i]["data_inlucru"] == DBNull.Value)
                {
                    buttonArticol.BackgroundColor = nepreparatButtonColor;
                    label1.TextColor = nepreparatLabelColor;
                    labelCantitate.TextColor = nepreparatLabelColor;
                    isPreparat = false;
                    isinlucru = false;
                }
                else
                {
                    buttonArticol.BackgroundColor = inlucruButtonColor;
                    label1.TextColor = inlucruLabelColor;
                    labelCantitate.TextColor = inlucruLabelColor;
                    buttonArticolInLucru.TextColor = Colors.Red;
                    isPreparat = false;
                }
            }
            else
            {
                buttonArticol.BackgroundColor = preparatButtonColor;
                label1.TextColor = preparatLabelColor;
                labelCantitate.TextColor = preparatLabelColor;
                buttonArticolInLucru.IsVisible = false;
                buttonArticolPreparat.TextColor = Colors.Red;
            }

            // Add order matters: buttonArticol must be child 0 for the header loops' cast, and the
            // overlay is added last so it is drawn above everything.
            gridArticol.Add(buttonArticol, 0, 0);
            gridArticol.SetColumnSpan(buttonArticol, 4);

            gridArticol.Add(label1, 0, 0);
            gridArticol.SetColumnSpan(label1, 1);

            gridArticol.Add(labelCantitate, 1, 0);
            gridArticol.SetColumnSpan(labelCantitate, 1);

            gridArticol.Add(buttonArticolInLucru, 2, 0);
            gridArticol.SetColumnSpan(buttonArticolInLucru, 1);

            gridArticol.Add(buttonArticolPreparat, 3, 0);
            gridArticol.SetColumnSpan(buttonArticolPreparat, 1);

            gridArticol.Add(btnArticolPreparat, 0, 0);
            gridArticol.SetColumnSpan(btnArticolPreparat, 4);

            // The handler is attached before SendClicked below, since raising Clicked earlier
            // would find no subscriber. It runs six fade-out/fade-in pairs of 750 ms each, 9
            // seconds in all.
            btnArticolPreparat.Clicked += async (s, e) =>
            {
                await buttonArticol.FadeTo(.25, 750);
                await buttonArticol.FadeTo(1, 750);
                await buttonArticol.FadeTo(.25, 750);
                await buttonArticol.FadeTo(1, 750);
                await buttonArticol.FadeTo(.25, 750);
                await buttonArticol.FadeTo(1, 750);
                await buttonArticol.FadeTo(.25, 750);
                await buttonArticol.FadeTo(1, 750);
                await buttonArticol.FadeTo(.25, 750);
                await buttonArticol.FadeTo(1, 750);
                await buttonArticol.FadeTo(.25, 750);
                await buttonArticol.FadeTo(1, 750);
            };

            // ArticoleStatus is indexed with the same i as drArticole, so the two lists must line
            // up; only the status "Nou" triggers the blink.
            if (cc.ArticoleStatus[i] == "Nou")
                ((IButtonController)btnArticolPreparat).SendClicked();

            // A non-blank specificatii adds an auto-height second row. In it, a translucent box
            // and the trimmed text span all four columns.
            if (!string.IsNullOrEmpty(dr["specificatii"].ToString().Trim()))
            {
                gridArticol.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                BoxView boxSpecs = new BoxView
                {
                    BackgroundColor = Colors.LightGray,
                    Opacity = .75,
                    Margin = new Thickness(3 * Global.UIMultiplierWidth, 0, 3 * Global.UIMultiplierWidth, 3 * Global.UIMultiplierHeight)
                };
                Label labelSpecs = new Label
                {
                    Text = dr["specificatii"].ToString().Trim(),
                    FontSize = 14 * Global.UIMultiplierWidth,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(15 * Global.UIMultiplierWidth, 5 * Global.UIMultiplierHeight, 15 * Global.UIMultiplierWidth, 10 * Global.UIMultiplierHeight),
                };

                gridArticol.Add(boxSpecs, 0, 1);
                gridArticol.SetColumnSpan(boxSpecs, 4);
                gridArticol.Add(labelSpecs, 0, 1);
                gridArticol.SetColumnSpan(labelSpecs, 4);
            }

            // The grid joins the list only after its row, state colours and handlers are set, so
            // the header loops always find a DataRow on each child.
            stacklayoutArticole.Children.Add(gridArticol);
        }
        // The title colour is chosen by precedence: all prepared wins, then all in lucru, else
        // nepreparat.
        if (isPreparat == true)
            buttonTitle.BackgroundColor = preparatButtonColor;
        else if (isinlucru == true)
            buttonTitle.BackgroundColor = inlucruButtonColor;
        else
            buttonTitle.BackgroundColor = nepreparatButtonColor;
        #endregion

        // The shadow border and the header share row 0 of the container, and the scrollable
        // article list fills row 1.
        gridContainer.Add(btnShadow, 0, 0);
        gridContainer.SetColumnSpan(btnShadow, 1);

        gridContainer.Add(gridCard, 0, 0);
        gridContainer.Add(scrollview, 0, 1);

        return gridContainer;
    }
}
