/*
 * Builds and sizes a CommunityToolkit popup that shows an article's details as pairs of labels
 * inside gridIAInfo, with a close button. The constructor first creates the XAML controls, then
 * branches once on Global.IsPhone. On larger screens it scales the font sizes from XAML and the
 * fixed window sizes by the global multipliers. On phones it replaces the grid's rows and columns
 * with a 13-row, two-column table, places every label pair explicitly and sets absolute font
 * sizes. The public getters let calling code fill the labels and reach the close button after
 * construction.
 */
using System;

using CommunityToolkit.Maui.Views;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using RentaRia.Classes;

namespace RentaRia.Pages.CustomViews
{
    public partial class CustomPopupInformatiiArticol : Popup
    {
        #region Pagina Informatii Articol

        /// <summary>
        /// Read-only pass-throughs to the XAML-named elements. Each getter returns the same
        /// instance that InitializeComponent created, so callers can set texts or hook events
        /// without touching the generated fields.
        /// </summary>
        public StackLayout StacklayoutInformatiiArticol => stacklayoutIAWindow;
        public Button ButtonInformatiiArticolInchide => buttonInformatiiArticolInchide;

		/// <summary>
		/// Labels come in pairs: a labelIA… label and its labelInformatiiArticol_… partner. On
		/// phones the constructor puts the first in column 0 and the second in column 1 of the same
		/// gridIAInfo row.
		/// </summary>
		public Label LabelIACod => labelIACod;
		public Label LabelInformatiiArticol_Cod => labelInformatiiArticol_Cod;

		public Label LabelIACodGestiune => labelIACodGestiune;
		public Label LabelInformatiiArticol_CodGestiune => labelInformatiiArticol_CodGestiune;

		public Label LabelIADenumireGestiune => labelIADenumireGestiune;
		public Label LabelInformatiiArticol_DenumireGestiune => labelInformatiiArticol_DenumireGestiune;

		public Label LabelIACodGrupa => labelIACodGrupa;
		public Label LabelInformatiiArticol_CodGrupa => labelInformatiiArticol_CodGrupa;

        public Label LabelIADenumireGrupa => labelIADenumireGrupa;
		public Label LabelInformatiiArticol_DenumireGrupa =>labelInformatiiArticol_DenumireGrupa;

		public Label LabelIATipArticol => labelIATipArticol;
		public Label LabelInformatiiArticol_TipArticol => labelInformatiiArticol_TipArticol;


		public Label LabelIAPret => labelIAPret;
		public Label LabelInformatiiArticol_Pret => labelInformatiiArticol_Pret;

		public Label LabelIAPretTVA => labelIAPretTVA;
		public Label LabelInformatiiArticol_PretTVA => labelInformatiiArticol_PretTVA;

		public Label LabelIATVA => labelIATVA;
		public Label LabelInformatiiArticol_TVA => labelInformatiiArticol_TVA;

		public Label LabelIAStocSAGA => labelIAStocSAGA;
		public Label LabelInformatiiArticol_StocSAGA => labelInformatiiArticol_StocSAGA;

		public Label LabelIAStocNetransferat => labelIAStocNetransferat;
		public Label LabelInformatiiArticol_StocNetransferat => labelInformatiiArticol_StocNetransferat;

		public Label LabelIAStoc => labelIAStoc;
		public Label LabelInformatiiArticol_Stoc => labelInformatiiArticol_Stoc;

        /// <summary>
        /// The title is only resized by the constructor; unlike the pairs, it is never given a grid
        /// cell here.
        /// </summary>
        public Label LabelInformatiiArticol_Title => labelInformatiiArticol_Title;

		#endregion
		/// <summary>
		/// InitializeComponent has to run before anything else, because every field used below is
		/// created by it and would be null until then.
		/// </summary>
		public CustomPopupInformatiiArticol()
        {
            InitializeComponent();

			// On larger screens most sizes are the XAML values scaled in place, plus fixed window
			// dimensions multiplied by the per-axis UI factors.
			if (!Global.IsPhone)
			{
				// Padding of 25 is scaled horizontally by the width factor and vertically by the
				// height factor. With UIMultiplierWidth 0.8 and UIMultiplierHeight 1.0 it becomes
				// 20 left/right and 25 top/bottom.
				stacklayoutIAWindow.Padding = new Thickness(25 * Global.UIMultiplierWidth, 25 * Global.UIMultiplierHeight);
				stacklayoutIAWindow.WidthRequest = 700 * Global.UIMultiplierWidth;
				stacklayoutIAWindow.HeightRequest = 400 * Global.UIMultiplierHeight;

				// The *= multiplies the font size set in XAML, so the result depends on the
				// markup. With a XAML size of 16, SizeMultiplier 1.2 and UIMultiplierWidth 0.8,
				// the result is 16 × 0.96 = 15.36. Each instance is built from XAML once, so this
				// scaling is applied only once.
				labelInformatiiArticol_Title.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelIASeparator01.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;


				// Both grid dimensions use the width factor, including the height. With
				// UIMultiplierWidth 0.8, the 210 height becomes 168 regardless of
				// UIMultiplierHeight.
				gridIAInfo.WidthRequest = 550 * Global.UIMultiplierWidth;
				gridIAInfo.HeightRequest = 210 * Global.UIMultiplierWidth;

				labelIACod.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_Cod.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIACodGestiune.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_CodGestiune.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIADenumireGestiune.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_DenumireGestiune.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIACodGrupa.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_CodGrupa.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIADenumireGrupa.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_DenumireGrupa.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;


				labelIAPret.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_Pret.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIAPretTVA.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_PretTVA.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIATVA.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_TVA.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIATipArticol.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_TipArticol.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIAStocSAGA.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_StocSAGA.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIAStocNetransferat.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_StocNetransferat.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIAStoc.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_Stoc.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

				

				// The button area is scaled by SizeMultiplier and by the factor for its own axis.
				// For example, 60 × 1.2 × 1.0 = 72 high.
				gridAnuleaza.HeightRequest = 60 * Global.SizeMultiplier * Global.UIMultiplierHeight;
				gridAnuleaza.WidthRequest = 180 * Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelAnuleaza.FontSize *= Global.SizeMultiplier * Global.UIMultiplierWidth;

                // Pins the button text to the left edge of its grid, inset by 10 scaled by the
                // width factor.
                labelAnuleaza.HorizontalOptions = LayoutOptions.Start;
				labelAnuleaza.Margin = new Thickness(10 * Global.UIMultiplierWidth, 0, 0, 0);
			}
			else
			{
				// The phone layout replaces the grid structure and uses absolute font sizes, so
				// XAML sizes and cell positions for these labels no longer apply.
				stacklayoutIAWindow.Padding = new Thickness(25 * Global.UIMultiplierWidth, 25 * Global.UIMultiplierHeight);
				stacklayoutIAWindow.WidthRequest = 350 * Global.UIMultiplierWidth * Global.SizeMultiplier;


				// Fresh collections discard any rows and columns declared in XAML. The layout
				// below therefore depends only on the 13 rows and 2 columns added here, and every
				// SetRow index below must stay within 0 to 12.
				gridIAInfo.RowDefinitions = new RowDefinitionCollection();
				gridIAInfo.ColumnDefinitions = new ColumnDefinitionCollection();

				gridIAInfo.HeightRequest = 400 * Global.UIMultiplierHeight * Global.SizeMultiplier;
				gridIAInfo.WidthRequest = 300 * Global.UIMultiplierWidth * Global.SizeMultiplier;

				// Thirteen equal star rows split the grid height evenly. With all multipliers at
				// 1, 400 / 13 gives about 30.8 per row.
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				gridIAInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

				// Two 0.5-star columns get equal halves of the width, for example 150 each out of
				// 300.
				gridIAInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
				gridIAInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

				int row = gridIAInfo.RowDefinitions.Count;

                // Only these two labels are centred vertically in their cells; the others keep
                // their XAML vertical options.
                labelIADenumireGestiune.VerticalOptions = LayoutOptions.Center;
                labelIADenumireGrupa.VerticalOptions = LayoutOptions.Center;

				// Plain assignment, not *=, so the XAML sizes are ignored on phones. The title and
				// separator get 14 and every pair label gets 12, both scaled. With SizeMultiplier
				// 1.2 and UIMultiplierWidth 0.8, 12 becomes 11.52.
				labelInformatiiArticol_Title.FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelIASeparator01.FontSize = 14 * Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIACod.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_Cod.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIACodGestiune.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_CodGestiune.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIADenumireGestiune.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_DenumireGestiune.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIACodGrupa.FontSize= 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_CodGrupa.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIADenumireGrupa.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_DenumireGrupa.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;


				labelIAPret.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_Pret.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIAPretTVA.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_PretTVA.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIATVA.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_TVA.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIATipArticol.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_TipArticol.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIAStocSAGA.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_StocSAGA.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIAStocNetransferat.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_StocNetransferat.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;

				labelIAStoc.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;
				labelInformatiiArticol_Stoc.FontSize = 12 * Global.SizeMultiplier * Global.UIMultiplierWidth;




				// Row map for the labelIA… labels: TipArticol 0, Cod 1, DenumireGestiune 2,
				// CodGestiune 3, CodGrupa 4, DenumireGrupa 5, Pret 7 through Stoc 12. No label is
				// placed in row 6, so it stays an empty band of the same height.
				gridIAInfo.SetRow(labelIATipArticol, 0);
				gridIAInfo.SetRow(labelIACod, 1);
				gridIAInfo.SetRow(labelIACodGestiune, 3);
				gridIAInfo.SetRow(labelIADenumireGestiune, 2);
				gridIAInfo.SetRow(labelIACodGrupa, 4);
				gridIAInfo.SetRow(labelIADenumireGrupa, 5);
				gridIAInfo.SetRow(labelIAPret, 7);
				gridIAInfo.SetRow(labelIAPretTVA, 8);
				gridIAInfo.SetRow(labelIATVA, 9);
				gridIAInfo.SetRow(labelIAStocSAGA, 10);
				gridIAInfo.SetRow(labelIAStocNetransferat, 11);
				gridIAInfo.SetRow(labelIAStoc, 12);

				// The partner labels use the identical row map. Moving one member of a pair
				// without the other would split it across rows.
				gridIAInfo.SetRow(labelInformatiiArticol_TipArticol, 0);
				gridIAInfo.SetRow(labelInformatiiArticol_Cod, 1);
				gridIAInfo.SetRow(labelInformatiiArticol_CodGestiune, 3);
				gridIAInfo.SetRow(labelInformatiiArticol_DenumireGestiune, 2);
				gridIAInfo.SetRow(labelInformatiiArticol_CodGrupa, 4);
				gridIAInfo.SetRow(labelInformatiiArticol_DenumireGrupa, 5);
				gridIAInfo.SetRow(labelInformatiiArticol_Pret, 7);
				gridIAInfo.SetRow(labelInformatiiArticol_PretTVA, 8);
				gridIAInfo.SetRow(labelInformatiiArticol_TVA, 9);
				gridIAInfo.SetRow(labelInformatiiArticol_StocSAGA, 10);
				gridIAInfo.SetRow(labelInformatiiArticol_StocNetransferat, 11);
				gridIAInfo.SetRow(labelInformatiiArticol_Stoc, 12);



				// Column 0 holds every labelIA… label; column 1 holds every
				// labelInformatiiArticol_… label.
				gridIAInfo.SetColumn(labelIATipArticol, 0);
				gridIAInfo.SetColumn(labelIACod, 0);
				gridIAInfo.SetColumn(labelIACodGestiune, 0);
				gridIAInfo.SetColumn(labelIADenumireGestiune, 0);
				gridIAInfo.SetColumn(labelIACodGrupa, 0);
				gridIAInfo.SetColumn(labelIADenumireGrupa, 0);
				gridIAInfo.SetColumn(labelIAPret, 0);
				gridIAInfo.SetColumn(labelIAPretTVA, 0);
				gridIAInfo.SetColumn(labelIATVA, 0);
				gridIAInfo.SetColumn(labelIAStocSAGA, 0);
				gridIAInfo.SetColumn(labelIAStocNetransferat, 0);
				gridIAInfo.SetColumn(labelIAStoc, 0);

				gridIAInfo.SetColumn(labelInformatiiArticol_TipArticol, 1);
				gridIAInfo.SetColumn(labelInformatiiArticol_Cod, 1);
				gridIAInfo.SetColumn(labelInformatiiArticol_CodGestiune, 1);
				gridIAInfo.SetColumn(labelInformatiiArticol_DenumireGestiune, 1);
				gridIAInfo.SetColumn(labelInformatiiArticol_CodGrupa, 1);
				gridIAInfo.SetColumn(labelInformatiiArticol_DenumireGrupa, 1);
				gridIAInfo.SetColumn(labelInformatiiArticol_Pret, 1);
				gridIAInfo.SetColumn(labelInformatiiArticol_PretTVA, 1);
				gridIAInfo.SetColumn(labelInformatiiArticol_TVA, 1);
				gridIAInfo.SetColumn(labelInformatiiArticol_StocSAGA, 1);
				gridIAInfo.SetColumn(labelInformatiiArticol_StocNetransferat, 1);
				gridIAInfo.SetColumn(labelInformatiiArticol_Stoc, 1);

				// On phones the close-button area is scaled only by UIMultiplierWidth, for both
				// width and height; SizeMultiplier is not applied to it. With UIMultiplierWidth
				// 0.8 it is 240 × 80.
				buttonInformatiiArticolInchide.Margin = new Thickness(0);
				gridAnuleaza.WidthRequest = 300 * Global.UIMultiplierWidth;
				gridAnuleaza.HeightRequest = 100 * Global.UIMultiplierWidth;

				// The font size is an absolute 30 scaled by width only. The left margin, by
				// contrast, also includes SizeMultiplier.
				labelAnuleaza.FontSize = 30 * Global.UIMultiplierWidth;
				labelAnuleaza.Margin = new Thickness(10 * Global.UIMultiplierWidth * Global.SizeMultiplier, 0, 0, 0);
            }
        }

		/// <summary>
		/// Dismisses the popup through the toolkit's Close without passing a result value.
		/// </summary>
		private void buttonInformatiiArticolInchide_Clicked(object sender, EventArgs e)
		{
			Close();
		}
    }
}
