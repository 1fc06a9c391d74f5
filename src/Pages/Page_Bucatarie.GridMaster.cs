/*
 * Builds the tappable rows for the kitchen page's master list, in two layouts: one row per order
 * and one row per article. Each row is a one-row Grid where a full-width Button sits beneath
 * input-transparent labels and a thin marker BoxView, so a tap anywhere lands on the button. The
 * row's colors come from its preparation state, and each button stores its normal and selected
 * colors as attached properties so a later click can restore them. A click swaps the shared
 * gridSelectedMaster selection, loads the row's articles through AfiseazaArticoleComandaAsync,
 * then records masterLastSelected and clears the article selection before CheckStatusBaraEditare
 * runs.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using RentaRia.Classes;
using System.Data;

namespace RentaRia.Pages;

public partial class Page_Bucatarie : ContentPage
{
    /// <summary>
    /// Returns a four-column order row showing table code, order time, waiter name and order
    /// number. The children are added in a fixed order: button at index 0, the four labels at 1 to
    /// 4, and the marker at 5. The click handler finds the button and the marker by these indexes.
    /// </summary>
    private Grid GetGridComanda(DataRow dr, string stare)
	{
        Grid grid = new Grid();
        // Row height scales with the device multiplier, for example 65 * 1.2 = 78 units. The star
        // widths add up to 1.0, so the columns take 18%, 27%, 28% and 27% of the row.
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65 * Global.UIMultiplierHeight) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.18, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.27, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.28, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.27, GridUnitType.Star) });

        // This is the selection marker, a 5-unit strip on the left edge. It stays hidden until the
        // row is selected, and then fades in.
        BoxView boxView = new BoxView
        {
            BackgroundColor = Colors.CornflowerBlue,
            WidthRequest = 5 * Global.UIMultiplierWidth,
            HorizontalOptions = LayoutOptions.Start,
            IsVisible = false,
            Margin = new Thickness(0, (4 * Global.UIMultiplierHeight)),
            CornerRadius = 0
        };

        Button button = new Button
        {
            CornerRadius = 0,
            BackgroundColor = Colors.LightGray,
            Margin = new Thickness(5 * Global.UIMultiplierWidth, 2 * Global.UIMultiplierHeight, 2 * Global.UIMultiplierWidth, 2 * Global.UIMultiplierHeight)
        };
        // Any state other than "Preparat" or "InLucru" falls through to the unprepared colors. The
        // attached properties keep the normal and selected colors on the button itself, so a
        // deselect can restore the normal color without knowing the state.
        if(stare == "Preparat")
        {
            button.BackgroundColor = preparatButtonColor;
            button.SetValue(AttachedProperties.InitialColorProperty, preparatButtonColor);
            button.SetValue(AttachedProperties.SelectedColorProperty, preparatButtonSelectedColor);
        }  
        else if(stare == "InLucru")
        {
            button.BackgroundColor = inlucruButtonColor;
            button.SetValue(AttachedProperties.InitialColorProperty, inlucruButtonColor);
            button.SetValue(AttachedProperties.SelectedColorProperty, inlucruButtonSelectedColor);
        }    
        else
        {
            button.BackgroundColor = nepreparatButtonColor;
            button.SetValue(AttachedProperties.InitialColorProperty, nepreparatButtonColor);
            button.SetValue(AttachedProperties.SelectedColorProperty, nepreparatButtonSelectedColor);
        } 
        button.Clicked += async (sender, e) =>
        {
            // With no connection the click does nothing: the previous selection and all buttons
            // stay as they were.
            if(Global.IsConnectionAvailable() == false) return;
            // Puts the previously selected row back to its normal color and hides its marker
            // before the new selection is taken.
            if (gridSelectedMaster != null)
            {
                ((Button)((Grid)gridSelectedMaster!).Children[0]).BackgroundColor = (Color?)((Button)((Grid)gridSelectedMaster!).Children[0]).GetValue(AttachedProperties.InitialColorProperty);
                ((BoxView)((Grid)gridSelectedMaster!).Children[5]).IsVisible = false;
            }
            // The sender's parent is the grid built by this method, so it becomes the current
            // master selection.
            gridSelectedMaster = (Grid?)((Button)sender).Parent;

            //Butoane inactive
            stacklayoutB_Gestiuni.IsEnabled = false;
            // The mode buttons stay disabled for the length of the async load, so the mode cannot
            // be switched while the articles are loading. The Comenzi button is painted as the
            // active mode and the other two as inactive.
            buttonMod_Comenzi.IsEnabled = false;
            buttonMod_Articole.IsEnabled = false;
            buttonMod_ComenziCards.IsEnabled = false;

            ////Schimba culoare buton activ
            buttonMod_Comenzi.Background = Global.TryGetColor("Saga");
            buttonMod_Comenzi.TextColor = Colors.White;

            buttonMod_Articole.Background = Colors.LightGray;
            buttonMod_Articole.TextColor = Colors.Black;

            buttonMod_ComenziCards.Background = Colors.LightGray;
            buttonMod_ComenziCards.TextColor = Colors.Black;

            DeschideBaraEditare();
           

            // The articles are loaded before the marker is shown and before the selection state is
            // updated, so those steps wait for the load to finish.
            await AfiseazaArticoleComandaAsync(dr);

            ((BoxView)((Grid)gridSelectedMaster!).Children[5]).IsVisible = true;
            ((BoxView)((Grid)gridSelectedMaster!).Children[5]).Opacity = 0;
            // The marker is set visible at opacity 0 and then faded to full over 360 ms.
            await ((BoxView)((Grid)gridSelectedMaster!).Children[5]).FadeTo(1, 360);

            // Resetting articolLastSelected to -1 and gridSelectedArticol to null drops any
            // article selected under the previous master row.
            articolLastSelected = -1;
            // For order rows the selection key is id_comanda. Article rows use cod_articol.
            masterLastSelected = dr["id_comanda"].ToString()!.Trim();
            gridSelectedArticol = null;

            ((Button)((Grid)gridSelectedMaster!).Children[0]).BackgroundColor = (Color?)((Button)((Grid)gridSelectedMaster!).Children[0]).GetValue(AttachedProperties.SelectedColorProperty);
            //Reactivare butoane
            stacklayoutB_Gestiuni.IsEnabled = true;
            buttonMod_Articole.IsEnabled = true;
            buttonMod_Comenzi.IsEnabled = true;
            buttonMod_ComenziCards.IsEnabled = true;
            // This runs only after the buttons are re-enabled and the selection state is final.
            CheckStatusBaraEditare();
        };

        // The labels are input-transparent, so taps reach the button underneath them.
        Label label = new Label
        {
            Text = dr["cod_masa"].ToString()!.Trim(),
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            InputTransparent = true,
            FontSize = 13 * Global.UIMultiplierWidth,
            Margin = new Thickness(5 * Global.UIMultiplierWidth, 0, 0, 0)
        };

        Label data = new Label
        {
            Text = Convert.ToDateTime(dr["data_comanda"]).ToString("HH:mm:ss"),
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth
        };

        // The waiter is looked up with a DataTable filter expression built from cod_ospatar, for
        // example "cod =  7". If no row matches, rezOspatari[0] throws.
        DataRow[] rezOspatari = dtOspatari.Select("cod =  " + dr["cod_ospatar"].ToString()!.Trim());
        Label label1 = new Label
        {
            Text = rezOspatari[0]["nume"].ToString()!.Trim(),
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth
        };

        Label label2 = new Label
        {
            Text = dr["nr_comanda"].ToString()!.Trim(),
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth,
            Margin = new Thickness(0, 0, 5 * Global.UIMultiplierWidth, 0)
        };

        // The labels use the same three-way state choice as the button, with the same fallback to
        // the unprepared color.
        if(stare == "Preparat")
        {
            label.TextColor = preparatLabelColor;
            data.TextColor = preparatLabelColor;
            label1.TextColor = preparatLabelColor;
            label2.TextColor = preparatLabelColor;
        }  
        else if(stare == "InLucru")
        {
            label.TextColor = inlucruLabelColor;
            data.TextColor = inlucruLabelColor;
            label1.TextColor =inlucruLabelColor;
            label2.TextColor = inlucruLabelColor;
        }
        else
        {
            label.TextColor = nepreparatLabelColor;
            data.TextColor = nepreparatLabelColor;
            label1.TextColor = nepreparatLabelColor;
            label2.TextColor = nepreparatLabelColor;
        }    

        // The button and the marker span all four columns. They are added first and last, which
        // fixes the child indexes 0 and 5 that the click handler relies on.
        grid.Add(button, 0, 0);
        grid.SetColumnSpan(button, 4);
        grid.Add(label, 0, 0);
        grid.SetColumnSpan(label, 1);
        grid.Add(data, 1, 0);
        grid.SetColumnSpan(data, 1);
        grid.Add(label1, 2, 0);
        grid.SetColumnSpan(label1, 1);
        grid.Add(label2, 3, 0);
        grid.SetColumnSpan(label2, 1);
        grid.Add(boxView, 0, 0);
        grid.SetColumnSpan(boxView, 4);
        return grid;
    }

    /// <summary>
    /// Returns a two-column article row: the article name, and a "prepared / quantity" count such
    /// as "3 / 5". Children are button at index 0, the two labels at 1 and 2, and the marker at 3,
    /// so this handler uses index 3 for the marker.
    /// </summary>
    private Grid GetGridArticol_Master(DataRow dr, string stare, int preparate, int cantitate)
    {
        Grid grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65 * Global.UIMultiplierHeight) });
        // The name takes 73% of the width and the count takes 27%.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.73, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.27, GridUnitType.Star) });
       
        BoxView boxView = new BoxView
        {
            BackgroundColor = Colors.CornflowerBlue,
            WidthRequest = 5 * Global.UIMultiplierWidth,
            HorizontalOptions = LayoutOptions.Start,
            IsVisible = false,
            Margin = new Thickness(0, (4 * Global.UIMultiplierHeight)),
            CornerRadius = 0
        };

        Button button = new Button
        {
            CornerRadius = 0,
            BackgroundColor = nepreparatButtonColor,
            Margin = new Thickness(5 * Global.UIMultiplierWidth, 2 * Global.UIMultiplierHeight, 2 * Global.UIMultiplierWidth, 2 * Global.UIMultiplierHeight)
        };
        // The button already starts with the unprepared color. The else branch sets Background
        // instead of BackgroundColor; the attached properties are stored the same way as in the
        // other branches.
        if(stare == "Preparat")
        {
            button.BackgroundColor = preparatButtonColor;
            button.SetValue(AttachedProperties.InitialColorProperty, preparatButtonColor);
            button.SetValue(AttachedProperties.SelectedColorProperty,preparatButtonSelectedColor);
        }   
        else if(stare == "InLucru")
        {
            button.BackgroundColor = inlucruButtonColor;
            button.SetValue(AttachedProperties.InitialColorProperty, inlucruButtonColor);
            button.SetValue(AttachedProperties.SelectedColorProperty, inlucruButtonSelectedColor);
        }    
        else
        {
            button.Background = nepreparatButtonColor;
            button.SetValue(AttachedProperties.InitialColorProperty, nepreparatButtonColor);
            button.SetValue(AttachedProperties.SelectedColorProperty, nepreparatButtonSelectedColor);
        }
        // This handler follows the order-row handler, but it does not disable the mode buttons or
        // change their colors. Its fade lasts 350 ms.
        button.Clicked += async (s, e) =>
        {
            if(Global.IsConnectionAvailable() == false) return;
            if (gridSelectedMaster != null)
            {
                ((Button)((Grid)gridSelectedMaster!).Children[0]).BackgroundColor = (Color?)((Button)((Grid)gridSelectedMaster!).Children[0]).GetValue(AttachedProperties.InitialColorProperty);
                ((BoxView)((Grid)gridSelectedMaster!).Children[3]).IsVisible = false;
            }

            gridSelectedMaster = (Grid?)((Button)s!).Parent;
            DeschideBaraEditare();
          
            await AfiseazaArticoleComandaAsync(dr);

            ((BoxView)((Grid)gridSelectedMaster!).Children[3]).IsVisible = true;
            ((BoxView)((Grid)gridSelectedMaster!).Children[3]).Opacity = 0;
            await ((BoxView)((Grid)gridSelectedMaster!).Children[3]).FadeTo(1, 350);

            articolLastSelected = -1;
            // For article rows the selection key is the trimmed cod_articol.
            masterLastSelected = dr["cod_articol"].ToString()!.Trim();
            gridSelectedArticol = null;

            ((Button)((Grid)gridSelectedMaster!).Children[0]).BackgroundColor = (Color?)((Button)((Grid)gridSelectedMaster!).Children[0]).GetValue(AttachedProperties.SelectedColorProperty);
            CheckStatusBaraEditare();
        };

        Label label = new Label
        {
            Text = dr["denumire_articol"].ToString()!.Trim(),
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = 14 * Global.UIMultiplierWidth,
            InputTransparent = true,
            Margin = new Thickness(18 * Global.UIMultiplierWidth, 0, 0, 0)
        };

        // The counts come from the caller and are shown as given, with no check that preparate is
        // at most cantitate.
        Label label1 = new Label
        {
            Text = preparate.ToString() + " / " + cantitate.ToString(),
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            InputTransparent = true,
            FontSize = 14 * Global.UIMultiplierWidth
        };

        if(stare == "Preparat")
        {
            label.TextColor = preparatLabelColor;
            label1.TextColor= preparatLabelColor;
        }    
        else if(stare == "InLucru")
        {
            label.TextColor = inlucruLabelColor;
            label1.TextColor = inlucruLabelColor;
        }
        else
        {
            label.TextColor = nepreparatLabelColor;
            label1.TextColor = nepreparatLabelColor;
        }    

        // The button and the marker span both columns. Adding them first and last fixes the child
        // indexes 0 and 3 used by the click handler.
        grid.Add(button, 0, 0);
        grid.SetColumnSpan(button, 2);
        grid.Add(label, 0, 0);
        grid.SetColumnSpan(label, 1);
        grid.Add(label1, 1, 0);
        grid.SetColumnSpan(label1, 1);
        grid.Add(boxView, 0, 0);
        grid.SetColumnSpan(boxView, 2);
        return grid;
    }
}
