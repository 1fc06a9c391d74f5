using CommunityToolkit.Maui.Views;

namespace RentaRia.Pages.CustomViews;

public partial class CustomPopupOperatiiSpeciale : Popup
{
    public Button ButtonOSComandaNoua { get { return buttonOSComandaNoua; } }
    public Button ButtonOSDiscount { get { return buttonOSDiscount; } }
    public Button ButtonOSBacsis { get { return buttonOSBacsis; } }
    public Button ButtonOSTransferaProduse { get { return buttonOSTransferaProduse; } }
    public Button ButtonOSTransferaComanda { get { return buttonOSTransferaComanda; } }
    public Button ButtonOSSchimbaOspatar { get { return buttonOSSchimbaOspatar; } }
    public Button ButtonOSAnuleazaComanda { get { return buttonOSAnuleazaComanda; } }

    public Button ButtonOperatiiSpecialeAnuleaza { get { return buttonOperatiiSpecialaAnuleaza; } }

    public StackLayout StacklayoutOperatiiSpeciale { get { return stacklayoutOSWindow; } }
    //https://learn.microsoft.com/en-us/answers/questions/1191399/how-to-make-popup-close-when-user-clicks-on-item-o
    //https://github.com/CommunityToolkit/Maui/discussions/1144
    public CustomPopupOperatiiSpeciale()
    {
        this.InitializeComponent();

#if ANDROID
        if (!RentaRia.Classes.Global.IsPhone)
        {
            stacklayoutOSWindow.Padding = new Thickness(20 * Classes.Global.UIMultiplierWidth, 20 * Classes.Global.UIMultiplierHeight);
            stacklayoutOSWindow.Spacing = 2 * Classes.Global.UIMultiplierWidth;
            stacklayoutOSWindow.WidthRequest = Classes.Global.UIMultiplierWidth * 500;

            stacklayoutOperatiiSpeciale.Spacing = 2 * Classes.Global.UIMultiplierWidth;

            labelOSSeparator06.FontSize *= Classes.Global.UIMultiplierWidth;

            gridComandaNoua.HeightRequest = 60 * Classes.Global.UIMultiplierHeight;
            gridDiscount.HeightRequest = 60 * Classes.Global.UIMultiplierHeight;
            gridBacsis.HeightRequest = 60 * Classes.Global.UIMultiplierHeight;
            gridTransferaProduse.HeightRequest = 60 * Classes.Global.UIMultiplierHeight;
            gridTransferaComanda.HeightRequest = 60 * Classes.Global.UIMultiplierHeight;
            gridSchimbaOspatar.HeightRequest = 60 * Classes.Global.UIMultiplierHeight;
            gridAnuleazaComanda.HeightRequest = 60 * Classes.Global.UIMultiplierHeight;

            gridComandaNoua.WidthRequest = 310 * Classes.Global.UIMultiplierWidth;
            gridDiscount.WidthRequest = 310 * Classes.Global.UIMultiplierWidth;
            gridBacsis.WidthRequest = 310 * Classes.Global.UIMultiplierWidth;
            gridTransferaComanda.WidthRequest = 310 * Classes.Global.UIMultiplierWidth;
            gridTransferaProduse.WidthRequest = 310 * Classes.Global.UIMultiplierWidth;
            gridSchimbaOspatar.WidthRequest = 310 * Classes.Global.UIMultiplierWidth;
            gridAnuleazaComanda.WidthRequest = 310 * Classes.Global.UIMultiplierWidth;

            labelComandaNoua.FontSize *= Classes.Global.UIMultiplierWidth;
            labelDiscount.FontSize *= Classes.Global.UIMultiplierWidth;
            labelBacsis.FontSize *= Classes.Global.UIMultiplierWidth;
            labelTransferaProduse.FontSize *= Classes.Global.UIMultiplierWidth;
            labelTransferaComanda.FontSize *= Classes.Global.UIMultiplierWidth;
            labelSchimbaOspatar.FontSize *= Classes.Global.UIMultiplierWidth;
            labelAnuleazaComanda.FontSize *= Classes.Global.UIMultiplierWidth;

            gridAnuleaza.HeightRequest = 60 * Classes.Global.UIMultiplierHeight;
            gridAnuleaza.WidthRequest = 180 * Classes.Global.UIMultiplierWidth;

            labelOSAnuleaza.FontSize *= Classes.Global.UIMultiplierWidth;
            labelOSAnuleaza.HorizontalOptions = LayoutOptions.Start;
            labelOSAnuleaza.Margin = new Thickness(10 * Classes.Global.UIMultiplierWidth, 0, 0, 0);
        }
        else
        {
            stacklayoutOSWindow.Padding = new Thickness(30 * Classes.Global.UIMultiplierWidth, 30 * Classes.Global.UIMultiplierHeight);
            stacklayoutOSWindow.Spacing = 10 * Classes.Global.UIMultiplierWidth;
            stacklayoutOSWindow.WidthRequest = Classes.Global.UIMultiplierWidth * 600;

            labelOSSeparator06.FontSize *= Classes.Global.UIMultiplierWidth;

            labelComandaNoua.FontSize = 30 * Classes.Global.UIMultiplierWidth;
            labelDiscount.FontSize = 30 * Classes.Global.UIMultiplierWidth;
            labelBacsis.FontSize = 30 * Classes.Global.UIMultiplierWidth;
            labelTransferaProduse.FontSize = 30 * Classes.Global.UIMultiplierWidth;
            labelTransferaComanda.FontSize = 30 * Classes.Global.UIMultiplierWidth;
            labelSchimbaOspatar.FontSize = 30 * Classes.Global.UIMultiplierWidth;
            labelAnuleazaComanda.FontSize = 30 * Classes.Global.UIMultiplierWidth;

            labelOSAnuleaza.FontSize = 30 * Classes.Global.UIMultiplierWidth;

            gridComandaNoua.HeightRequest = 100 * Classes.Global.UIMultiplierHeight;
            gridComandaNoua.WidthRequest = 500 * Classes.Global.UIMultiplierWidth;
            gridDiscount.HeightRequest = 100 * Classes.Global.UIMultiplierHeight;
            gridDiscount.WidthRequest = 500 * Classes.Global.UIMultiplierWidth;
            gridBacsis.HeightRequest = 100 * Classes.Global.UIMultiplierHeight;
            gridBacsis.WidthRequest = 500 * Classes.Global.UIMultiplierWidth;
            gridTransferaProduse.HeightRequest = 100 * Classes.Global.UIMultiplierHeight;
            gridTransferaProduse.WidthRequest = 500 * Classes.Global.UIMultiplierWidth;
            gridTransferaComanda.HeightRequest = 100 * Classes.Global.UIMultiplierHeight;
            gridTransferaComanda.WidthRequest = 500 * Classes.Global.UIMultiplierWidth;
            gridSchimbaOspatar.HeightRequest = 100 * Classes.Global.UIMultiplierHeight;
            gridSchimbaOspatar.WidthRequest = 500 * Classes.Global.UIMultiplierWidth;
            gridAnuleazaComanda.HeightRequest = 100 * Classes.Global.UIMultiplierHeight;
            gridAnuleazaComanda.WidthRequest = 500 * Classes.Global.UIMultiplierWidth;

            gridAnuleaza.HeightRequest = 100 * Classes.Global.UIMultiplierHeight; ;
            gridAnuleaza.WidthRequest = 300 * Classes.Global.UIMultiplierWidth; ;

            labelOSAnuleaza.Margin = new Thickness(10, 0, 0, 0);
        }
#endif
    }

    private void buttonOperatiiSpecialaAnuleaza_Clicked(object sender, EventArgs e)
    {
        Close();
    }
}
