/*
 * Shows an update popup with the current version that tapping outside cannot close. For a critical
 * update it hides the close button and widens the download button, leaving download as the only
 * choice.
 */
using CommunityToolkit.Maui.Views;
namespace RentaRia.Pages.CustomViews;
public partial class CustomPopupActualizari : Popup
{
	public Button ButtonActualizariDescarca =>buttonActualizariDescarca;
	public Button ButtonActualizariInchide =>buttonActualizariInchide;
    public StackLayout StacklayoutUpdateuri => stacklayoutUpdateuri;
    public CustomPopupActualizari(bool isCriticalUpdate)
	{
		InitializeComponent();
		labelUVersiuneaCurenta.Text = "Versiunea curenta: " + Classes.Global.CurrentVersion;
		CanBeDismissedByTappingOutsideOfPopup = false;

		if (isCriticalUpdate)
		{
			labelCriticalUpdate.IsVisible = true;
			buttonActualizariInchide.IsVisible = false;
			// The close button is hidden, so the download button spans both grid columns.
			gridButoane.SetColumnSpan(buttonActualizariDescarca, 2);
			buttonActualizariDescarca.WidthRequest = 350;
		}
    }
}
