/*
 * Popup whose constructor scales layout and text sizes by global multipliers once the markup is
 * loaded, which also exposes its stack layout and cancel button to outside code.
 */
namespace RentaRia.Pages.CustomViews;

using RentaRia.Classes;

public partial class CustomPopupSpatiiServirePhone : CommunityToolkit.Maui.Views.Popup
{
	public StackLayout StacklayoutSpatiiServire { get { return stacklayoutSpatiiServire; } }
	public Button ButtonSpatiiServireRenunta {  get { return buttonSpatiiServireRenunta; } }
	public CustomPopupSpatiiServirePhone()
	{
		InitializeComponent();

		// Must follow InitializeComponent, since the named elements exist only after it runs.
		this.stacklayoutPSSWindow.Padding = new Thickness(25f * Global.UIMultiplierWidth, 25f * Global.UIMultiplierHeight);
        this.stacklayoutPSSWindow.WidthRequest = 300f * Global.UIMultiplierWidth * Global.SizeMultiplier;

		// Multiplies the markup font size, so 20 with multipliers 1.5 and 1 becomes 30.
		this.labelPSSInfo01.FontSize *= Global.SizeMultiplier * Global.UIMultiplierHeight;
		this.gridAnuleaza.HeightRequest = 100f * Global.UIMultiplierHeight;
		this.gridAnuleaza.WidthRequest = 300f * Global.UIMultiplierWidth;
        // Unlike the info label, this size is set outright and ignores the markup value.
        this.labelAnuleaza.FontSize = 30f * Global.UIMultiplierWidth;
		this.labelAnuleaza.Margin = new Thickness(10f * Global.UIMultiplierWidth,0,0,0);
    }
    private void buttonSpatiiServireRenunta_Clicked(object sender, EventArgs e)
    {
        this.Close();
    }
}
