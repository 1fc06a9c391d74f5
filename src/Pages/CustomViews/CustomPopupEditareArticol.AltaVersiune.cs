/*
 * Wraps the popup's editing controls in read-only properties so calling code can fill and read the
 * item name, price with VAT, quantity and total, and attach the accept behaviour.
 */
using CommunityToolkit.Maui.Views;
using RentaRia.CustomControls;

namespace RentaRia.Pages.CustomViews;

public partial class CustomPopupEditareArticol : Popup
{
    public Label LabelDenumireArticol { get => labelDenumireArticol; }
    public Entry EntryPretTVA { get => entryPretTVA; }
    public Entry EntryCantitate { get => entryCantitate; }
    public Button ButtonEditareArticolAccepta { get => buttonEditareArticolAccepta; }

    public CustomPopupEditareArticol()
	{
		InitializeComponent();
	}

    private void buttonDiscountRenunta_Clicked(object sender, EventArgs e)
    {
        // Closing without a result means a caller awaiting the popup gets null, so no edit is
        // applied.
        Close();
    }

    public Label LabelTotalArticol { get => labelTotal; }
}
