using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using RentaRia.Classes;
using FirebirdSql.Data.FirebirdClient;
using Plugin.Settings;
using System.Data;
using System.Globalization;
using System.ComponentModel.Design.Serialization;
using Microsoft.Maui.Platform;
#if WINDOWS
using Microsoft.Maui.Platform;
#endif
namespace RentaRia.Pages;

public partial class Page_Comanda : ContentPage
{
    DataTable _dataComenziMasa;

    #region StackLayoutIstoric
    private async void buttonIstoricMasaDeschideComanda_Clicked(object sender, EventArgs e)
    {
        if (Global.IsConnectionAvailable() == false)
        {
            return;
        }
        DataRow drComandaIstoric = (((selectedIstoricMasaComanda.Parent as Grid).GetValue(AttachedProperties.DataRowProperty)) as DataRow);

        //Mai intai trebuie sa verific sa nu aiba comanda deschisa
        bool negasitInCache = true;
        int index = 0;
        for (int i = 0; i < DatabaseCacheMasa.DtComenziMasa.Rows.Count; i++)
        {
            if (Convert.ToInt32(DatabaseCacheMasa.DtComenziMasa.Rows[i]["id"]) == Convert.ToInt32(drComandaIstoric["id"]))
            {
                negasitInCache = false;
                index = i;
            }
        }
        if (negasitInCache == true)
        {


            //Iau articolele si le pun in datatable + datarow nou
            DataTable dtArticoleComanda = new DataTable();
            FbCommand comanda = Global.GetCommand();
            comanda.CommandText = @"SELECT * from comenzi_detalii where id_comanda = @id_comanda";
            comanda.Parameters.Add("@id_comanda", FbDbType.Integer).Value = drComandaIstoric["id"];
            FbDataAdapter adapter = new FbDataAdapter()
            {
                SelectCommand = comanda,
                MissingSchemaAction = MissingSchemaAction.Add,
                AcceptChangesDuringFill = false,
            };
            adapter.Fill(dtArticoleComanda);
            Functions.CloseConnection(comanda);

            DataRow drNou = DatabaseCacheMasa.DtComenziMasa.NewRow();
            drNou.ItemArray = drComandaIstoric.ItemArray.Clone() as object[];
            _dataComenziMasa.Rows.Add(drNou);

            for (int i = 0; i < dtArticoleComanda.Rows.Count; i++)
            {
                DataRow drArticolComandaNou = _dtArticoleMasa.NewRow();
                drArticolComandaNou.ItemArray = dtArticoleComanda.Rows[i].ItemArray.Clone() as object[];
                _dtArticoleMasa.Rows.Add(drArticolComandaNou);
            }
            await PickerComanda_UpdateComanda(DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1, true, true);
            ActualizeazaValoareComanda(DatabaseCacheMasa.DtComenziMasa.Rows.Count - 1);
            if (fbEvent_TiparireBon != null)
            {
                fbEvent_TiparireBon.CancelEvents();
            }
        }
        else
        {
            await PickerComanda_UpdateComanda(index, true, true);
        }
        mod_IstoricMasa = false;
        stacklayoutIstoricComenzi.Children.Clear();
        buttonIstoricDeschideComanda.IsEnabled = false;
        selectedArticoleComanda = null;
    }
    #endregion Stacklayout_Istoric
    #region Fct_Generatoare_Layout
    private Grid GetGridArticol(DataRow dr)
    {
        Grid grd = new Grid();
        grd.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(0.5, GridUnitType.Star)
        });
        grd.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(0.5, GridUnitType.Star)
        });
        grd.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(0.5, GridUnitType.Star)
        });
        grd.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(0.5, GridUnitType.Star)
        });
        //Button
        Button button =
           new Button
           {
               Background = Colors.LightGray,
               ClassId = "ButtonAction",
               Margin = new Thickness(0, 4, 0, 2),
               CornerRadius = 0,
           };
        grd.Add(button);
        Grid.SetColumnSpan(button, 2);
        Grid.SetRowSpan(button, 2);
        button.SetValue(AttachedProperties.DataRowProperty, dr);
        //Label
        Label lbl =
        new Label
        {
            InputTransparent = true,
            ClassId = "LabelInfo",
            FontSize = 12.5 * Global.UIMultiplierWidth * Global.SizeMultiplier,
            TextColor = Colors.Black,
            Margin = new Thickness(7 * Global.UIMultiplierWidth * Global.SizeMultiplier, 7 * Global.UIMultiplierHeight * Global.SizeMultiplier),
            VerticalOptions = LayoutOptions.Fill,
        };
        grd.Add(lbl);
        Grid.SetColumnSpan(lbl, 2);

        ImageButton imgbtnInfo = new ImageButton
        {
            Background = Colors.Transparent,
            Padding = 4.5,
            ClassId = "ButtonInfo",
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.End,
            Margin = new Thickness(5 * Global.SizeMultiplier * Global.UIMultiplierWidth,
                5 * Global.SizeMultiplier * Global.UIMultiplierHeight,
                2 * Global.SizeMultiplier * Global.UIMultiplierWidth,
                2 * Global.SizeMultiplier * Global.UIMultiplierHeight),
            Source = "info_blue.png",
        };
        grd.Add(imgbtnInfo, 1, 1);
        imgbtnInfo.SetValue(AttachedProperties.DataRowProperty, dr);
        return grd;
    }
    private Grid GetGridArticolComanda(DataRow drArticolComanda, decimal cantitate, string origin)
    {
        Grid grd = new Grid
        {
            ColumnSpacing = 0,
            RowSpacing = 2,
        };
        grd.SetValue(AttachedProperties.DataRowProperty, drArticolComanda);
        grd.SetValue(AttachedProperties.OriginProperty, origin);
        grd.SetValue(AttachedProperties.StateProperty, "Normal");
        grd.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(60, GridUnitType.Absolute)
        });
        grd.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(1, GridUnitType.Star)
        });

        grd.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(0.6f, GridUnitType.Star)
        });
        grd.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(0.2f, GridUnitType.Star)
        });
        grd.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(0.2f, GridUnitType.Star)
        });
        //BoxView
        BoxView boxviewLat =
            new BoxView()
            {
                Color = Colors.CornflowerBlue,
                WidthRequest = 5,
                HorizontalOptions = LayoutOptions.Start,
                IsVisible = false,
                CornerRadius = new CornerRadius(3, 0, 3, 0),
                Margin = new Thickness(0, 1, 0, 1),
            };
        //Buton
        Button button =
            new Button
            {
                Margin = new Thickness(5, 0, 0, 0),
                Padding = new Thickness(0),
                Background = Colors.LightGray,
                CornerRadius = 0,
            };
        button.Clicked += (s, e) =>
        {
            buttonDeschidereBaraEditare_Clicked(s, e);
        };
        //Nume articol
        Label lblNume =
            new Label
            {
                Text = drArticolComanda["denumire_articol"].ToString(),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 5, 0),
                InputTransparent = true,
                StyleId = "Nume",
                TextColor = Colors.Black,
                FontAttributes = FontAttributes.Bold,
            };
        lblNume.FontSize *= 1;
        //Cantitate
        Label lblCantitate =
            new Label
            {
                Text = Convert.ToDecimal(cantitate.ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                InputTransparent = true,
                StyleId = "Cantitate",
                TextColor = Colors.Black,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.NoWrap,
            };
        lblCantitate.FontSize *= 1;
        //Pret
        Label lblPret =
        new Label
        {
            Text = (Convert.ToDecimal(drArticolComanda["pret_tva"].ToString().Replace(",", "."), CultureInfo.InvariantCulture) * cantitate).ToString("0.00"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            InputTransparent = true,
            StyleId = "Pret",
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.NoWrap,
        };
        lblPret.FontSize *= 1;
        //Specificatii
        Label lblSpecificatii =
            new Label
            {
                Text = drArticolComanda["specificatii"].ToString(),
                Margin = new Thickness(16, 4, 16, 8),
                StyleId = "labelSpecificatii",
                TextColor = Colors.Black,
                VerticalTextAlignment = TextAlignment.Center,
            };
        lblSpecificatii.FontSize *= 1;
        Grid.SetColumnSpan(lblSpecificatii, 3);
        if ((Functions.IsNullOrEmpty(drArticolComanda["specificatii"])) || (Global.ParseBoolObject(drArticolComanda["anulat"])))
        {
            lblSpecificatii.IsVisible = false;
        }

        BoxView boxviewSpecificatii =
            new BoxView
            {
                CornerRadius = new CornerRadius(2, 2, 2, 2),
                Color = Colors.LightGray,
                IsVisible = false,
                HeightRequest = lblSpecificatii.HeightRequest,
                Margin = new Thickness(8, 0, 8, 4),
                Opacity = 0.4f
            };
        if (Functions.IsNullOrEmpty(lblSpecificatii.Text) == false)
        {
            boxviewSpecificatii.IsVisible = true;
        }

        Grid grdImagini =
            new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = true,
            };
        grdImagini.ColumnDefinitions.Add(new ColumnDefinition
        { Width = new GridLength(0.33f, GridUnitType.Star) });
        grdImagini.ColumnDefinitions.Add(new ColumnDefinition
        { Width = new GridLength(0.34f, GridUnitType.Star) });
        grdImagini.ColumnDefinitions.Add(new ColumnDefinition
        { Width = new GridLength(0.33f, GridUnitType.Star) });
        Image _imageStarea =
            new Image
            {
                Source = "lock.png",
                Margin = new Thickness(13, 13),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
                Opacity = 0.4f,
            };
        grdImagini.Add(_imageStarea, 1, 0);
        //Grid Main
        grd.SetValue(AttachedProperties.StateProperty, "Normal");
        if (drArticolComanda["cantitate"].ToString() == "0")
        {
            lblNume.TextColor = Colors.Gray;
            lblCantitate.TextColor = Colors.Gray;
            lblPret.TextColor = Colors.Gray;
            grd.SetValue(AttachedProperties.StateProperty, "Nul");
        }
        if (drArticolComanda["comandat"].ToString() == "1")
        {
            lblNume.TextColor = Color.FromArgb("255C99");
            lblCantitate.TextColor = Color.FromArgb("255C99");
            lblPret.TextColor = Color.FromArgb("255C99");
            grd.SetValue(AttachedProperties.StateProperty, "Comandat");
        }
        if (drArticolComanda["servit"].ToString() == "1")
        {
            lblNume.TextColor = Color.FromArgb("678D58");
            lblCantitate.TextColor = Color.FromArgb("678D58");
            lblPret.TextColor = Color.FromArgb("678D58");
            grd.SetValue(AttachedProperties.StateProperty, "Servit");
        }
        else
            if (drArticolComanda["preparat"].ToString() == "1")
        {
            lblNume.TextColor = Colors.Purple;
            lblCantitate.TextColor = Colors.Purple;
            lblPret.TextColor = Colors.Purple;
            grd.SetValue(AttachedProperties.StateProperty, "Preparat");
        }
        else
            if (drArticolComanda["data_inlucru"] != DBNull.Value)
        {
            lblNume.TextColor = Color.FromArgb("bf4c00");
            lblCantitate.TextColor = Color.FromArgb("bf4c00");
            lblPret.TextColor = Color.FromArgb("bf4c00");
        }
        if ((drArticolComanda["data_inlucru"] == DBNull.Value) ||
            (drArticolComanda["data_servire"] != DBNull.Value) ||
            (drArticolComanda["data_preparat"] != DBNull.Value))
        {
            _imageStarea.IsVisible = false;
        }
        grd.Add(button);
        grd.SetColumnSpan(button, 3);
        grd.Add(lblNume, 0, 0);
        grd.Add(lblCantitate, 1, 0);
        grd.Add(lblPret, 2, 0);
        grd.Add(lblSpecificatii, 0, 1);
        grd.Add(boxviewLat);

        if (Global.ParseBoolObject(drArticolComanda["anulat"]) == true)
        {
            BoxView _boxAnulat =
                new BoxView
                {
                    Color = Colors.Red,
                    Opacity = 0.8f,
                    Margin = new Thickness(4, 28, 4, 28),
                };
            grd.Add(_boxAnulat);
            grd.SetColumnSpan(_boxAnulat, 3);

            lblNume.Opacity = 0.4f;
            lblCantitate.Opacity = 0.4f;
            lblPret.Opacity = 0.4f;
            grd.SetValue(AttachedProperties.StateProperty, "Anulat");
        }
        if ((drArticolComanda["denumire_articol"].ToString().Trim().Contains("DISCOUNT") == true))
        {
            lblNume.TextColor = Colors.DarkOrange;
            lblCantitate.TextColor = Colors.DarkOrange;
            lblPret.TextColor = Colors.DarkOrange;
            grd.SetValue(AttachedProperties.StateProperty, "Discount");
        }
        else if ((drArticolComanda["denumire_articol"].ToString().Trim().Contains("BACSIS") == true))
        {
            lblNume.TextColor = Colors.DarkOrange;
            lblCantitate.TextColor = Colors.DarkOrange;
            lblPret.TextColor = Colors.DarkOrange;
            grd.SetValue(AttachedProperties.StateProperty, "Bacsis");
        }
        else
        {
            DataRow drMenuSec = DatabaseCache.DtArticole.Select("cod = '" + drArticolComanda["cod_articol"].ToString().Trim().Replace("'", "''") + "'").FirstOrDefault();
            if (drMenuSec != null)
            {
                grd.SetValue(AttachedProperties.SecondaryDataRowProperty, drMenuSec);
            }
        }
        return grd;
    }
    #endregion Fct_Generatoare_Layout
}
