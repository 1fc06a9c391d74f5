/*
 * Builds a modal message box on top of the toolkit's Popup: a title, a message, an icon and one,
 * two or three composite buttons chosen by an EDialogButtons value. Each composite button is a
 * small two-column Grid (0.3 and 0.7 star weights). A plain Button spans both columns as the
 * clickable background, an Image sits over its first column and a Label sits over its second.
 * These grids are placed into the XAML-declared gridDialogButtons. Sizes and margins are scaled by
 * the Global multipliers, with separate values when Global.IsPhone is set. Each click handler
 * closes the popup and passes an EDialogResult back to whoever awaits it.
 */
using CommunityToolkit.Maui.Views;
using RentaRia.Classes;

namespace RentaRia.Pages.CustomViews;

public partial class CustomPopup : Popup
{
    /// <summary>
    /// Exposes the XAML root layout so callers can adjust it after construction. The constructor
    /// only sets its width on phones.
    /// </summary>
    public VerticalStackLayout StacklayoutPopup => stacklayoutPopup;

    /// <summary>
    /// All layout is done here, so the popup is fully built before it is shown. The defaults (a
    /// single Accept button, empty title) describe a simple informational message.
    /// </summary>
    public CustomPopup(string message, EDialogButtons eDialogButtons = EDialogButtons.Accept, string title = "")
    {
        // Must run before any named XAML element (labelTitle, imageAlerta, gridDialogButtons,
        // stacklayoutTitlu) is touched, since those fields are only assigned by it.
        InitializeComponent();

        labelTitle.Text = title;
        labelMessage.Text = message;

        // Initializing buttons
        Button buttonConfirma = new()
        {
            BackgroundColor = Colors.LightGray,
            CornerRadius = 0,
        };
        // The buttons carry no text of their own; their caption comes from the label laid over
        // them in the same grid.
        buttonConfirma.Clicked += (s, e) => buttonConfirma_Clicked(s, e);

        Button buttonAnuleaza = new()
        {
            BackgroundColor = Colors.LightGray,
            CornerRadius = 0
        };
        // The No button closes with EDialogResult.NU.
        buttonAnuleaza.Clicked += (s, e) => buttonAnuleaza_Clicked(s, e);

        Button buttonRenunta = new()
        {
            BackgroundColor = Colors.LightGray,
            CornerRadius = 0
        };
        // The third, cancel-style button closes with EDialogResult.Renunt. It is only placed on
        // screen in the three-button case.
        buttonRenunta.Clicked += (s, e) => buttonRenunta_Clicked(s, e);

        // All three labels are built up front even though a case may use only one. Captions are
        // adjusted per case below; for example, the Accept case replaces "Da" with "Accept".
        Label labelDa = new()
        {
            Text = "Da",
            TextColor = Colors.Black,
            FontSize = 16,
            VerticalOptions = LayoutOptions.Center
        };

        Label labelNu = new()
        {
            Text = "Nu",
            TextColor = Colors.Black,
            FontSize = 16,
            VerticalOptions = LayoutOptions.Center
        };

        Label labelRenunt = new()
        {
            Text = "Renunt",
            TextColor = Colors.Black,
            FontSize = 16,
            VerticalOptions = LayoutOptions.Center
        };

        // Every icon shares the same 17.5 margin on all sides, which shrinks the image inside its
        // 0.3-star cell. Several cases override this margin per platform.
        Image imageCheck = new()
        {
            Source = "check",
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(17.5)
        };

        Image imageX = new()
        {
            Source = "xmark",
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(17.5)
        };

        Image imageRotate = new()
        {
            Source = "rotate_left",
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(17.5)
        };

        // Assigned in every handled case. An EDialogButtons value that matches no case falls
        // through the switch. Then no button grid and no columns are added to gridDialogButtons.
        Grid gridButtonAccept;

        switch (eDialogButtons)
        {
            case EDialogButtons.Accept:
                {
                    // The header icon differs per mode: an info image here, a question image for
                    // the DaNu and DaNuRenunt modes.
                    imageAlerta.Source = "info_messagebox";

                    // Only the single-button mode changes the confirm caption. The two- and
                    // three-button modes keep "Da".
                    labelDa.Text = "Accept";
                    labelDa.TextColor = Colors.Black;

                    // Initializing grids
                    gridButtonAccept = new Grid
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        HeightRequest = 60,
                        ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition{ Width = new GridLength (0.3f, GridUnitType.Star) }
                        }
                    };
                    // Star weights split the grid's width proportionally. At a width of 180
                    // (multiplier 1), column 0 gets 54 and column 1 gets 126.
                    gridButtonAccept.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });      //buttonConfirma si label-ul

                    // Only this mode reacts to an empty title, by hiding the title row and pulling
                    // the button row closer. The other modes leave stacklayoutTitlu visibility as
                    // the XAML sets it.
                    if (title == "")
                    {
                        stacklayoutTitlu.IsVisible = false;
                        // The negative bottom margin lets the buttons sit 10 units into the space
                        // below them when no title occupies the top.
                        gridDialogButtons.Margin = new Thickness(0, 20, 0, -10);
                    }
                    else
                    {
                        stacklayoutTitlu.IsVisible = true;
                        gridDialogButtons.Margin = new Thickness(0, 25, 0, 0);
                    }

                    // On non-phone devices the grid is 60x180 before scaling. On phones it is
                    // 100x300, so a phone grid with multiplier 1 splits into 90 and 210.
                    if (!Global.IsPhone)
                    {
                        gridButtonAccept.HeightRequest = 60 * Global.UIMultiplierHeight;
                        gridButtonAccept.WidthRequest = 180 * Global.UIMultiplierWidth;
                        BoxView bx = new()
                        {
                            Color = Colors.Transparent
                        };
                        BoxView by = new()
                        {
                            Color = Colors.Transparent
                        };
                        // These transparent BoxViews fill both columns before the button is added.
                        // They draw underneath everything added later in the same cells.
                        gridButtonAccept.Add(bx, 0, 0);
                        gridButtonAccept.Add(by, 1, 0);
                        labelDa.HorizontalOptions = LayoutOptions.Start;
                        // Only a left margin is set, so the caption starts 10 scaled units right
                        // of the column boundary and stays vertically centred.
                        labelDa.Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0);
                    }
                    else
                    {
                        gridButtonAccept.HeightRequest = 100 * Global.UIMultiplierHeight;
                        gridButtonAccept.WidthRequest = 300 * Global.UIMultiplierWidth;
                        labelDa.HorizontalOptions = LayoutOptions.Start;
                        labelDa.Margin = new Thickness(10 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0, 0, 0);
                        imageCheck.Margin = new Thickness(15);
                    }

                    // Adding order matters. The button goes in first so the image and label added
                    // afterwards are drawn on top of it. The column span of 2 makes the whole
                    // grid's area clickable.
                    gridButtonAccept.Add(buttonConfirma, 0, 0);
                    gridButtonAccept.SetColumnSpan(buttonConfirma, 2);
                    gridButtonAccept.Add(imageCheck, 0, 0);
                    gridButtonAccept.Add(labelDa, 1, 0);

                    // Four equal 0.25-star columns give each quarter of the row the same width.
                    // Spanning the single button across columns 1 and 2 leaves one empty quarter
                    // on each side, which centres it.
                    gridDialogButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                    gridDialogButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });      //grid accepta
                    gridDialogButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                    gridDialogButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

                    gridDialogButtons.Add(gridButtonAccept, 1, 0);
                    // With a span of 2 on four equal columns, the button grid gets half the row's
                    // width to be centred in, because of its HorizontalOptions.
                    gridDialogButtons.SetColumnSpan(gridButtonAccept, 2);

                    break;
                }
            case EDialogButtons.DaNu:
                {
                    imageAlerta.Source = "question";

                    // Labels were already black when created. These assignments just keep the
                    // colour fixed for this mode.
                    labelDa.TextColor = Colors.Black;
                    labelNu.TextColor = Colors.Black;

                    // Initializing grids
                    gridButtonAccept = new Grid
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        HeightRequest = 60,
                        ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition{ Width = new GridLength (0.3f, GridUnitType.Star) }
                        }
                    };
                    // Same 0.3/0.7 split as the single-button mode. The button spans both columns,
                    // the check image covers column 0, and the caption fills column 1.
                    gridButtonAccept.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });      //buttonConfirma si label-ul

                    gridButtonAccept.Add(buttonConfirma, 0, 0);
                    gridButtonAccept.SetColumnSpan(buttonConfirma, 2);
                    gridButtonAccept.Add(imageCheck, 0, 0);
                    gridButtonAccept.Add(labelDa, 1, 0);

                    // Despite its name, this grid holds the No button (buttonAnuleaza), the x
                    // image and the "Nu" label.
                    Grid gridButtonRenunt = new()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        HeightRequest = 60,
                        ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition{ Width = new GridLength (0.3f, GridUnitType.Star) }
                            //buttonAnuleaza si imagine
                        }
                    };
                    gridButtonRenunt.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });

                    gridButtonRenunt.Add(buttonAnuleaza, 0, 0);
                    gridButtonRenunt.SetColumnSpan(buttonAnuleaza, 2);
                    gridButtonRenunt.Add(imageX, 0, 0);
                    gridButtonRenunt.Add(labelNu, 1, 0);

                    // With two buttons, each grid is 180 scaled units wide off phone and 250 on
                    // phones. On phones the label margins are also scaled by
                    // Global.SizeMultiplier.
                    if (!Global.IsPhone)
                    {
                        gridButtonAccept.HeightRequest = 60 * Global.UIMultiplierHeight;
                        gridButtonAccept.WidthRequest = 180 * Global.UIMultiplierWidth;    //pentru 2 butoane
                        gridButtonRenunt.HeightRequest = 60 * Global.UIMultiplierHeight;
                        gridButtonRenunt.WidthRequest = 180 * Global.UIMultiplierWidth;

                        // A single Thickness value applies the margin on all four sides. This
                        // differs from the left-only margins used in the other modes.
                        labelDa.Margin = new Thickness(20 * Global.UIMultiplierWidth);
                        labelNu.HorizontalOptions = LayoutOptions.Start;
                        labelNu.Margin = new Thickness(20 * Global.UIMultiplierWidth);
                    }
                    else
                    {
                        gridButtonAccept.HeightRequest = 100 * Global.UIMultiplierHeight;
                        gridButtonAccept.WidthRequest = 250 * Global.UIMultiplierWidth;    //pentru 2 butoane
                        gridButtonRenunt.HeightRequest = 100 * Global.UIMultiplierHeight;
                        gridButtonRenunt.WidthRequest = 250 * Global.UIMultiplierWidth;

                        // Example: SizeMultiplier 1.2 and UIMultiplierWidth 1 give a uniform
                        // margin of 18.
                        labelDa.Margin = new Thickness(15 * Global.SizeMultiplier * Global.UIMultiplierWidth);
                        labelNu.HorizontalOptions = LayoutOptions.Start;
                        labelNu.Margin = new Thickness(15 * Global.SizeMultiplier * Global.UIMultiplierWidth);
                        imageCheck.Margin = new Thickness(12.5);
                        imageX.Margin = new Thickness(12.5);
                    }

                    // Only the No label gets centred text; the Da label keeps the default
                    // alignment.
                    labelNu.HorizontalTextAlignment = TextAlignment.Center;

                    // ColumnDef pentru gridDialogButtons
                    gridDialogButtons.Margin = new Thickness(0, 25, 0, 0);
                    // Again four equal quarters. Here each button grid spans two of them, so the
                    // row splits into two equal halves.
                    gridDialogButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                    gridDialogButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });      //grid accepta
                    gridDialogButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                    gridDialogButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });      //grid renunt

                    //Add la gridDialoButtons
                    gridDialogButtons.Add(gridButtonAccept, 0, 0);
                    gridDialogButtons.SetColumnSpan(gridButtonAccept, 2);
                    // The No grid takes columns 2 and 3, the right half of the row, so Da is on
                    // the left and Nu on the right.
                    gridDialogButtons.Add(gridButtonRenunt, 2, 0);
                    gridDialogButtons.SetColumnSpan(gridButtonRenunt, 2);

                    break;
                }
            // The three-button mode adds a third choice that closes with EDialogResult.Renunt.
            case EDialogButtons.DaNuRenunt:
                {
                    // The title row's visibility is not touched in this mode.
                    imageAlerta.Source = "question";

                    // Initializing grids
                    gridButtonAccept = new Grid
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        HeightRequest = 60,
                        ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition{ Width = new GridLength (0.3f, GridUnitType.Star) }
                        }
                    };
                    gridButtonAccept.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });      //buttonConfirma si label-ul

                    gridButtonAccept.Add(buttonConfirma, 0, 0);
                    gridButtonAccept.SetColumnSpan(buttonConfirma, 2);
                    gridButtonAccept.Add(imageCheck, 0, 0);
                    gridButtonAccept.Add(labelDa, 1, 0);

                    // Like the two-button mode, this grid carries the No button despite its name.
                    Grid gridButtonRenunt = new()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        HeightRequest = 60,
                        ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition{ Width = new GridLength (0.3f, GridUnitType.Star) }
                            //buttonAnuleaza si imagine
                        }
                    };
                    gridButtonRenunt.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });

                    gridButtonRenunt.Add(buttonAnuleaza, 0, 0);
                    gridButtonRenunt.SetColumnSpan(buttonAnuleaza, 2);
                    gridButtonRenunt.Add(imageX, 0, 0);
                    gridButtonRenunt.Add(labelNu, 1, 0);

                    // This grid holds the Renunt button, the rotate image and the "Renunt" label.
                    // Its children are added only after the sizing block below.
                    Grid gridButtonReint = new()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        HeightRequest = 60,
                        ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition{ Width = new GridLength (0.3f, GridUnitType.Star) }
                        }
                    };
                    gridButtonReint.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7f, GridUnitType.Star) });

                    // Three buttons need narrower grids: 165 scaled units off phone and 195 on
                    // phones, against 180 or 250 in the two-button mode.
                    if (!Global.IsPhone)
                    {
                        gridButtonAccept.HeightRequest = 60 * Global.UIMultiplierHeight;
                        gridButtonAccept.WidthRequest = 165 * Global.UIMultiplierWidth;    //pentru 3 butoane
                        gridButtonRenunt.HeightRequest = 60 * Global.UIMultiplierHeight;
                        gridButtonRenunt.WidthRequest = 165 * Global.UIMultiplierWidth;
                        gridButtonReint.HeightRequest = 60 * Global.UIMultiplierHeight;
                        gridButtonReint.WidthRequest = 165 * Global.UIMultiplierWidth;

                        // Left-only margins shift each caption right without changing its vertical
                        // centring. The Renunt label gets half the offset of the others.
                        labelDa.Margin = new Thickness(20 * Global.UIMultiplierWidth, 0, 0, 0);
                        labelNu.Margin = new Thickness(20 * Global.UIMultiplierWidth, 0, 0, 0);
                        labelRenunt.Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0);
                        imageCheck.Margin = new Thickness(13);
                        imageX.Margin = new Thickness(15);
                        imageRotate.Margin = new Thickness(13);
                    }
                    else
                    {
                        // On phones the icon margins below are also scaled by UIMultiplierWidth,
                        // unlike the fixed margins used off phone.
                        gridButtonAccept.HeightRequest = 100 * Global.UIMultiplierHeight;
                        gridButtonAccept.WidthRequest = 195 * Global.UIMultiplierWidth;    //pentru 3 butoane
                        gridButtonRenunt.HeightRequest = 100 * Global.UIMultiplierHeight;
                        gridButtonRenunt.WidthRequest = 195 * Global.UIMultiplierWidth;
                        gridButtonReint.HeightRequest = 100 * Global.UIMultiplierHeight;
                        gridButtonReint.WidthRequest = 195 * Global.UIMultiplierWidth;

                        // Example: SizeMultiplier 1.0 and UIMultiplierWidth 1.1 give left margins
                        // of 16.5 for Da and Nu and 5.5 for Renunt.
                        labelDa.Margin = new Thickness(15 * Global.SizeMultiplier * Global.UIMultiplierWidth, 0, 0, 0);
                        labelNu.Margin = new Thickness(15 * Global.SizeMultiplier * Global.UIMultiplierWidth, 0, 0, 0);
                        labelRenunt.Margin = new Thickness(5 * Global.SizeMultiplier * Global.UIMultiplierWidth, 0, 0, 0);
                        imageCheck.Margin = new Thickness(13 * Global.UIMultiplierWidth);
                        imageX.Margin = new Thickness(15 * Global.UIMultiplierWidth);
                        imageRotate.Margin = new Thickness(13 * Global.UIMultiplierWidth);
                    }

                    // As in the other grids, the button is added before the image and label so
                    // they are drawn above it.
                    gridButtonReint.Add(buttonRenunta, 0, 0);
                    gridButtonReint.SetColumnSpan(buttonRenunta, 2);
                    gridButtonReint.Add(imageRotate, 0, 0);
                    gridButtonReint.Add(labelRenunt, 1, 0);

                    gridDialogButtons.Margin = new Thickness(0, 25, 0, 0);
                    // Three equal 0.33-star weights give each button grid one third of the row.
                    // Each grid is then centred in its third.
                    gridDialogButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.33f, GridUnitType.Star) });
                    gridDialogButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.33f, GridUnitType.Star) });
                    gridDialogButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.33f, GridUnitType.Star) });

                    // Columns decide placement, not adding order: Da ends up left (0), Nu centre
                    // (1) and Renunt right (2).
                    gridDialogButtons.Add(gridButtonReint, 2, 0);
                    gridDialogButtons.Add(gridButtonRenunt, 1, 0);
                    gridDialogButtons.Add(gridButtonAccept, 0, 0);

                    break;
                }
        }

        // Runs after the switch for every mode, so the phone width override applies whatever
        // buttons were built.
        if (Global.IsPhone)
        {
            // Example: UIMultiplierWidth 1.1 and SizeMultiplier 1.0 request a width of 385.
            stacklayoutPopup.WidthRequest = 350 * Global.UIMultiplierWidth * Global.SizeMultiplier;

            //Modificare font size buton
            buttonConfirma.FontSize = 14;
            // The font size is set on all three buttons, including ones the current mode did not
            // place.
            buttonAnuleaza.FontSize = 14;
            buttonRenunta.FontSize = 14;
        }
    }

    /// <summary>
    /// Closing with a result completes the task that the caller awaits when it shows the popup, so
    /// the caller receives NU.
    /// </summary>
    private void buttonAnuleaza_Clicked(object sender, EventArgs e) => Close(EDialogResult.NU);

    /// <summary>
    /// The confirm button returns DA, whether its caption reads "Da" or "Accept".
    /// </summary>
    private void buttonConfirma_Clicked(object sender, EventArgs e) => Close(EDialogResult.DA);

    /// <summary>
    /// Only reachable in the three-button mode, because buttonRenunta is placed only there.
    /// </summary>
    private void buttonRenunta_Clicked(object sender, EventArgs e) => Close(EDialogResult.Renunt);
}
