/*
 * Shows an update popup with the current version that can't be dismissed by tapping outside;
 * callers wire up its exposed buttons and update list, and a critical update removes the close
 * option.
 */
using CommunityToolkit.Maui.Views;
using RentaRia.Classes;
namespace RentaRia.Pages.CustomViews;

public partial class CustomPopupActualizariPhone : Popup
{
    public Button ButtonActualizariDescarcaPHONE { get { return buttonActualizariDescarcaPHONE; } }
    public Button ButtonActualizariInchidePHONE { get { return buttonActualizariInchidePHONE; } }
    public StackLayout StacklayoutUpdateuriPHONE { get { return stacklayoutUpdateuriPHONE; } }

    public CustomPopupActualizariPhone(bool isCriticalUpdate)
	{
		InitializeComponent();
        labelUVersiuneaCurentaPHONE.Text = "Versiunea curenta: " + Global.CurrentVersion;
        CanBeDismissedByTappingOutsideOfPopup = false;
        if(isCriticalUpdate )
        {
            labelCriticalUpdate.IsVisible = true;
            buttonActualizariInchidePHONE.IsVisible = false;
            // Lets the download button take over the space left by the hidden close button.
            gridButoanePHONE.SetColumnSpan(buttonActualizariDescarcaPHONE, 2);
        }
    }
}
