/*
 * A popup for editing an article that hands its XAML-defined label, entries and button to outside
 * code through read-only properties. Outside code reads or fills them. The click handler here only
 * closes the popup.
 */
namespace RentaRia.Pages.CustomViews
{
    public partial class CustomPopupEditareArticol : CommunityToolkit.Maui.Views.Popup
    {

        public Label LabelDenumireArticol
        {
            get => labelDenumireArticol;
        }

        public Entry EntryPretTVA
        {
            get => entryPretTVA;
        }

        public Entry EntryCantitate
        {
            get => entryCantitate;
        }

        public Button ButtonEditareArticolAccepta
        {
            get => buttonEditareArticolAccepta;
        }

        public Label LabelTotalArticol
        {
            get => labelTotal;
        }
        public CustomPopupEditareArticol()
        {
            // Creates the named controls, so the properties return null before this runs.
            InitializeComponent();
        }

        void buttonDiscountRenunta_Clicked(System.Object sender, System.EventArgs e)
        {
            // Closes without passing a result.
            Close();
        }
    }
}
