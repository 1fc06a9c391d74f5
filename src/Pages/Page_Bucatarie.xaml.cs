/*
 * Sets up a page whose constructor scales its layout by Global's width and height multipliers and
 * picks the starting view through ChangeMod from Global.DefaultModMonitorizare. It then builds a
 * row of filter buttons: a fixed "TOATE" button, plus one button for each dtGestiuni row whose
 * code is not in User.BlockedGestiuni. Three DataTables are loaded lazily through Global loader
 * methods and cached in nullable backing fields. The constructor runs in a set order: mode, filter
 * buttons with the selected code in gestiuneSelectata, then the edit bar from GetGridBaraEditare,
 * and StartMonitorizare last, once the selection state is filled in.
 */
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui.Controls;
using RentaRia.Classes;
using RentaRia.Pages.CustomViews;
using System.Data;
using System.Diagnostics;

namespace RentaRia.Pages;

public partial class Page_Bucatarie : ContentPage
{
    /// <summary>
    /// Both selection trackers start at -1, one stored as a string and one as an int.
    /// </summary>
    private string masterLastSelected = "-1";
    private int articolLastSelected = -1;
    private EMods eCurrentMod;
    private string gestiuneSelectata = string.Empty;

    private FbRemoteEvent? fbEvent;
    private DataTable dtArticole;
    private Grid gridSelectedMaster;
    private Grid gridSelectedArticol;
    private Button buttonSelectedGestiune;
    private Label labelAvertizare;

    private ToolbarItem toolbaritemOptiuni, toolbaritemUserName, toolbaritemSeparator;
    private PopupOptiuniMese popupOptiuniMese;

    private Grid gridBaraEditare;

    private readonly Stopwatch swEvent;

    #region culori
    /// <summary>
    /// Each of the three colour groups has a normal background, a darker background for the
    /// selected state and a label text colour.
    /// </summary>
    private Color preparatButtonColor = Color.FromArgb("56d854");
    private Color preparatButtonSelectedColor = Color.FromArgb("34a832");
    private Color preparatLabelColor = Colors.Black;

    private Color nepreparatButtonColor = Color.FromArgb("c64d4d");
    private Color nepreparatButtonSelectedColor = Color.FromArgb("aa2c2c");
    private Color nepreparatLabelColor = Colors.White;


    private Color inlucruButtonColor = Color.FromArgb("#edd850");
    private Color inlucruButtonSelectedColor = Color.FromArgb("#d6c348");
    private Color inlucruLabelColor = Colors.Black;
    #endregion

    /// <summary>
    /// Returns the cached table when it holds rows; otherwise it calls Global.IncarcaDateOspatari
    /// again. So an empty result is never cached and triggers a reload on every access.
    /// </summary>
    public DataTable dtOspatari
    {
        get
        {
            if ((dataOspatari is not null) && (dataOspatari.Rows.Count > 0))
                return dataOspatari;

            dataOspatari = Global.IncarcaDateOspatari();
            return dataOspatari;
        }
    }

    private List<CardComanda> Bonuri;

    private DataTable? dataConfig, dataGestiuni, dataOspatari;
    /// <summary>
    /// Same lazy rule as dtOspatari: a null or zero-row cache causes Global.IncarcaDateConfig to be
    /// called again.
    /// </summary>
    private DataTable dtConfig
    {
        get
        {
            if ((dataConfig is not null) && (dataConfig.Rows.Count > 0))
                return dataConfig;

            dataConfig = Global.IncarcaDateConfig();
            return dataConfig;
        }
    }
    /// <summary>
    /// The constructor reads this once to build the filter buttons, so a zero-row result here
    /// yields only the "TOATE" button.
    /// </summary>
    private DataTable dtGestiuni
    {
        get
        {
            if ((dataGestiuni is not null) && (dataGestiuni.Rows.Count > 0))
                return dataGestiuni;

            dataGestiuni = Global.IncarcaDateGestiuni();
            return dataGestiuni;
        }
    }

    public Page_Bucatarie()
    {
        InitializeComponent();

        Title = "Monitorizare Comenzi";

        swEvent = new Stopwatch();

        // The label is created hidden in cell (1,1) of the main grid; nothing in the constructor
        // makes it visible.
        labelAvertizare = new()
        {
            Text = "Nu exista articole disponibile pe gestiunea selectata!",
            FontSize = 20,
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            IsVisible = false
        };
        gridBucatarie_MainGrid.Add(labelAvertizare, 1, 1);

        #region multipliers
        rowdefBMain_01.Height = 75 * Global.UIMultiplierHeight;
        rowdefBLeft_01.Height = 30 * Global.UIMultiplierHeight;
        rowdefBRight_01.Height = 30 * Global.UIMultiplierHeight;

        labelBLeft_Masa.FontSize = 14 * Global.UIMultiplierWidth;
        labelBLeft_Ora.FontSize = 14 * Global.UIMultiplierWidth;
        labelBLeft_Ospatar.FontSize = 14 * Global.UIMultiplierWidth;
        labelBLeft_Comanda.FontSize = 14 * Global.UIMultiplierWidth;
        labelBLeft_Masa.Margin = new Thickness(5 * Global.UIMultiplierWidth, 6 * Global.UIMultiplierHeight, 0, 0);
        labelBLeft_Ora.Margin = new Thickness(0, 6 * Global.UIMultiplierHeight, 0, 0);
        labelBLeft_Ospatar.Margin = new Thickness(0, 6 * Global.UIMultiplierHeight, 0, 0);
        labelBLeft_Comanda.Margin = new Thickness(0, 6 * Global.UIMultiplierHeight, 5 * Global.UIMultiplierWidth, 0);

        labelBRight_Ora.FontSize = 14 * Global.UIMultiplierWidth;
        labelBRight_Produs.FontSize = 14 * Global.UIMultiplierWidth;
        labelBRight_Cantitate.FontSize = 14 * Global.UIMultiplierWidth;
        labelBRight_Um.FontSize = 14 * Global.UIMultiplierWidth;
        labelBRight_Meniu.FontSize = 14 * Global.UIMultiplierWidth;
        labelBRight_InLucru.FontSize = 14 * Global.UIMultiplierWidth;
        labelBRight_Preparat.FontSize = 14 * Global.UIMultiplierWidth;
        labelBRight_Ora.Margin = new Thickness(10 * Global.UIMultiplierWidth, 6 * Global.UIMultiplierHeight, 0, 0);
        labelBRight_Produs.Margin = new Thickness(0, 6 * Global.UIMultiplierHeight, 0, 0);
        labelBRight_Cantitate.Margin = new Thickness(0, 6 * Global.UIMultiplierHeight, 0, 0);
        labelBRight_Um.Margin = new Thickness(0, 6 * Global.UIMultiplierHeight, 0, 0);
        labelBRight_Meniu.Margin = new Thickness(0, 6 * Global.UIMultiplierHeight, 0, 0);
        labelBRight_InLucru.Margin = new Thickness(0, 6 * Global.UIMultiplierHeight, 0, 0);
        labelBRight_Preparat.Margin = new Thickness(0, 6 * Global.UIMultiplierHeight, 5 * Global.UIMultiplierWidth, 0);

        popupLipsaConexiune.Padding = new Thickness(5 * Global.UIMultiplierWidth, 5 * Global.UIMultiplierHeight);
        stacklayoutLCWindow.Padding = new Thickness(25 * Global.UIMultiplierWidth, 25 * Global.UIMultiplierHeight);
        stacklayoutLCWindow.WidthRequest = 400 * Global.UIMultiplierWidth;
        // The `*=` form scales the size the control already has, not a fixed base. A size of 14
        // with a multiplier of 1.5 becomes 21.
        labelLCInfo01.FontSize *= Global.UIMultiplierWidth;
        labelSeparator01.FontSize = 8 * Global.UIMultiplierWidth;
        labelLCInfo02.FontSize *= Global.UIMultiplierWidth;

        buttonMod_Comenzi.Margin = new Thickness(5 * Global.UIMultiplierWidth, 5 * Global.UIMultiplierWidth, 0, 5 * Global.UIMultiplierHeight);
        buttonMod_Comenzi.FontSize = 16 * Global.UIMultiplierWidth;
        buttonMod_Articole.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight, 0, 5 * Global.UIMultiplierHeight);
        buttonMod_Articole.FontSize = 16 * Global.UIMultiplierHeight;
        buttonMod_ComenziCards.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight, 5 * Global.UIMultiplierWidth, 5 * Global.UIMultiplierHeight);
        buttonMod_ComenziCards.FontSize = 16 * Global.UIMultiplierWidth;

        scrollViewLower_Secondary.Padding = new Thickness(5 * Global.UIMultiplierWidth, 0);
        
        stacklayoutLower_Secondary_List.Spacing = 15 * Global.UIMultiplierWidth;

        boxviewMod.Margin = new Thickness(5 * Global.UIMultiplierWidth, 5 * Global.UIMultiplierWidth, 0, 5 * Global.UIMultiplierHeight);
        boxviewMod.CornerRadius = 0;

        labelMod_ComenziCards_Count.Margin = new Thickness(0, 40 * Global.UIMultiplierHeight, 5 * Global.UIMultiplierWidth, 0);
        labelMod_ComenziCards_Count.FontSize = 16 * Global.UIMultiplierWidth;
        #endregion

        // An empty or null default is written back into Global as "Comenzi", so later readers of
        // the setting see that value too.
        if (string.IsNullOrEmpty(Global.DefaultModMonitorizare))
            Global.DefaultModMonitorizare = "Comenzi";
        // Only these three strings select a mode; any other value skips ChangeMod and leaves
        // eCurrentMod at its default enum value.
        switch (Global.DefaultModMonitorizare)
        {
            case "Comenzi":
                ChangeMod(EMods.Comenzi);
                break;
            case "Articole":
                ChangeMod(EMods.Articole);
                break;
            case "Cards":
                ChangeMod(EMods.Bonuri);
                break;
        }

        Button button;

        button = new Button
        {
            Margin = new Thickness(5 * Global.UIMultiplierWidth, 5 * Global.UIMultiplierWidth, 0, 5 * Global.UIMultiplierHeight),
            BackgroundColor = Colors.LightGray,
            Text = "TOATE",
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            WidthRequest = 140 * Global.UIMultiplierWidth,
            HeightRequest = 65 * Global.UIMultiplierHeight,
            CornerRadius = 0,
        };
        button.FontSize *= Global.UIMultiplierWidth;
        // The all-items button passes a null row and true, which is what tells the shared handler
        // that no single row is meant.
        button.Clicked += delegate
        {
            buttonSchimbareGestiune_Clicked(button, null, true);
        };
        // With no default set, "TOATE" becomes the selection with an empty code. When a default is
        // set but matches no visible button, buttonSelectedGestiune stays null and the title keeps
        // its base text.
        if (string.IsNullOrEmpty(Global.DefaultGestiuneMonitorizare))
        {
            gestiuneSelectata = "";
            buttonSelectedGestiune = button;
            buttonSelectedGestiune.Background = Global.TryGetColor("Saga");
            buttonSelectedGestiune.TextColor = Colors.White;
            SetTitle("TOATE");
        }
        stacklayoutB_Gestiuni.Children.Add(button);

        // The lambdas below capture dr and buttonTemp. Both are fresh variables on each iteration,
        // so every button is bound to its own row.
        foreach (DataRow dr in dtGestiuni.Rows)
        {
            bool add = true;
            if (User.BlockedGestiuni is not null)
            {
                // The match is exact and case-sensitive on the trimmed code, and the loop keeps
                // scanning after a hit. A single match is enough to hide the row.
                foreach (var gestiuneName in User.BlockedGestiuni)
                {
                    if (dr["cod_gestiune"].ToString().Trim() == gestiuneName)
                        add = false;
                }
            }
            if (add)
            {
                Button buttonTemp = new()
                {
                    Margin = new Thickness(5 * Global.UIMultiplierWidth, 5 * Global.UIMultiplierWidth, 0, 5 * Global.UIMultiplierHeight),
                    BackgroundColor = Colors.LightGray,
                    Text = dr["denumire_gestiune"].ToString().Trim(),
                    TextColor = Colors.Black,
                    WidthRequest = 140 * Global.UIMultiplierWidth,
                    HeightRequest = 65 * Global.UIMultiplierHeight,
                    FontAttributes = FontAttributes.Bold,
                    CornerRadius = 0,
                };
                buttonTemp.FontSize *= Global.UIMultiplierWidth;
                buttonTemp.Clicked += delegate
                {
                    buttonSchimbareGestiune_Clicked(buttonTemp, dr, false);
                };
                stacklayoutB_Gestiuni.Children.Add(buttonTemp);

                // The default is matched by trimmed display name, but the stored selection is the
                // code. If two rows share a name, the later one wins. A blocked row can't be
                // selected because this check sits inside the add branch.
                if (Global.DefaultGestiuneMonitorizare == dr["denumire_gestiune"].ToString().Trim())
                {
                    gestiuneSelectata = dr["cod_gestiune"].ToString().Trim();
                    buttonSelectedGestiune = buttonTemp;
                    buttonSelectedGestiune.Background = Global.TryGetColor("Saga");
                    buttonSelectedGestiune.TextColor = Colors.White;
                    SetTitle(dr["denumire_gestiune"].ToString().Trim());
                }
            }
        }

        gridBaraEditare = GetGridBaraEditare();

        // This runs after gestiuneSelectata and the highlighted button are set, so it sees the
        // selection taken from the defaults.
        StartMonitorizare();
    }

    private void SetTitle(string gestiune)
    {
        // The name is upper-cased before it is appended, so "abc" gives "Monitorizare Comenzi -
        // ABC".
        Title = "Monitorizare Comenzi - " + gestiune.ToUpper();
    }
}
