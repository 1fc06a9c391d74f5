/*
 * Caches the table orders from Global.GetComenziMasa, reloading when the cache is null or empty.
 * ClearCacheMasa forces the next access to reload.
 */
using System.Data;

namespace RentaRia.Classes
{
    public static class DatabaseCacheMasa
    {
        private static DataTable _dtComenziMasa;

        public static DataTable DtComenziMasa
        {
            get
            {
                if (_dtComenziMasa != null && _dtComenziMasa.Rows.Count > 0)
                    return _dtComenziMasa;

                _dtComenziMasa = Global.GetComenziMasa();

                return _dtComenziMasa;
            }
        }

        public static void ClearCacheMasa()
        {
            _dtComenziMasa = null;
        }
    }
}
