/*
 * Ranks an update's urgency, from CriticalUpdate (1) through OptionalUpdate (2) to NoUpdate (3).
 */
using System.Net.Security;

namespace RentaRia.Classes
{
    public enum UpdateChoice
    {
        CriticalUpdate = 1,
        OptionalUpdate = 2,
        NoUpdate = 3
    }
}
