/*
 * Three possible dialog outcomes, numbered implicitly 0, 1 and 2 in declaration order.
 */
namespace RentaRia.Classes
{
    public enum EDialogResult
    {
        DA,
        NU,
        Renunt
    }
}
