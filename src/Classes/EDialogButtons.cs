/*
 * Three named button sets a dialog can show, with implicit values 0 to 2.
 */
namespace RentaRia.Classes
{
    public enum EDialogButtons
    {
        Accept,
        DaNu,
        DaNuRenunt
    }
}
