/*
 * Same editing popup laid out for phones, exposing the item name, price with VAT, quantity, total
 * and accept button to the caller through read-only properties.
 */
using CommunityToolkit.Maui.Views;
using RentaRia.CustomControls;

namespace RentaRia.Pages.CustomViews;

public partial class CustomPopupEditareArticolPhone : Popup
{
    public Label LabelDenumireArticol { get => labelDenumireArticol; }
    public Entry EntryPretTVA { get => entryPretTVA; }
    public Entry EntryCantitate { get => entryCantitate; }
    /// <summary>
    /// Only the cancel click is handled here, so the caller must attach its own accept handler.
    /// </summary>
    public Button ButtonEditareArticolAccepta { get => buttonEditareArticolAccepta; }
    public Label LabelTotalArticol { get => labelTotal; }

    public CustomPopupEditareArticolPhone()
    {
        InitializeComponent();
    }

    private void buttonDiscountRenunta_Clicked(object sender, EventArgs e)
    {
        // Closes with no result, so an awaiting caller receives null.
        Close();
    }
}
