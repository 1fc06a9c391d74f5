/*
 * Two operating modes, Restaurant and MonitorizareComenzi, pinned explicitly to the values 0 and
 * 1.
 */
namespace RentaRia.Classes
{
    public enum EModOperare
    {
        Restaurant = 0,
        MonitorizareComenzi = 1
    }
}
