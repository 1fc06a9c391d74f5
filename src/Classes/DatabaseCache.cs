/*
 * Keeps lazily loaded, process-wide copies of four tables: configuration, clients, articles and
 * serving areas. Each property returns its cached DataTable and queries the database only when the
 * field is null or has no rows, so a table that comes back empty is fetched again on every access.
 * DtArticole depends on DtConfig: it reads the first config row for stock, warehouse and sort
 * options, and filters articles for the waiter in User.Cod. ClearCache drops all four tables so
 * the next access reloads them.
 */
using System.Data;

namespace RentaRia.Classes
{
    public static class DatabaseCache
    {
        //DataTables to be cached
        private static DataTable _dtConfig;
        /// <summary>
        /// The backing fields start null. The getters below treat a null table and a table with no
        /// rows alike as not yet loaded.
        /// </summary>
        private static DataTable _dtClienti;
        private static DataTable _dtArticole;
        private static DataTable _dtSpatiiServire;

        //configuratie
        public static DataTable DtConfig
        {
            // DtArticole reads Rows[0] of this table, so the config table needs at least one row.
            get
            {
                if(_dtConfig == null || _dtConfig.Rows.Count == 0){
                    _dtConfig = Global.GetDataTable("config");
                }

                return _dtConfig;
            }
        }

        //clienti
        public static DataTable DtClienti
        {
            get
            {
                // Same load rule as DtConfig, written with the test inverted.
                if(_dtClienti != null && _dtClienti.Rows.Count > 0)
                    return _dtClienti;

                _dtClienti = Global.GetDataTable("clienti");

                return _dtClienti;
            }
        }

        public static DataTable DtArticole
        {
            get
            {
                // Each reload fills a fresh DataTable, so no columns or keys from an earlier load
                // carry over.
                if(_dtArticole == null || _dtArticole.Rows.Count == 0)
                {
                    _dtArticole = new DataTable();
                    // Needs at least one config row, because Rows[0] throws on an empty table.
                    var dr_config = DtConfig.Rows[0];

                    // A NULL show_negative_stock counts as false, which switches the stock filter
                    // below on.
                    bool afiseaza_stoc_negative = dr_config["show_negative_stock"] != DBNull.Value ? Global.ParseBoolObject(dr_config["show_negative_stock"]) : false;

                    string sqlWhereCondition = string.Empty;

                    // Together with the LEFT JOINs on ospatari_gestiuni and ospatari_grupe, these
                    // is null tests keep only articles whose warehouse and group have no entry for
                    // the current waiter. Any matching entry removes the article.
                    sqlWhereCondition += " AND (og.cod_gestiune is null)";
                    sqlWhereCondition += " AND (ogr.cod_grupa is null)";

                    // Unless negative stock is shown, an article must be non-stocked (nestocat=1)
                    // or have stoc minus stoc_tmp above zero, with a NULL stoc_tmp counted as 0.
                    // For example, stoc 5 and stoc_tmp 5 give 0, so that article is hidden.
                    sqlWhereCondition += afiseaza_stoc_negative ? string.Empty : " AND (a.nestocat=1 OR (a.stoc-coalesce(a.stoc_tmp,0))>0)";
                    if (sqlWhereCondition != string.Empty)
                    {
                        // Every condition begins with " AND", so Substring(4) strips the first
                        // one. " AND (og.cod_gestiune is null) AND ..." becomes " (og.cod_gestiune
                        // is null) AND ..." and is then prefixed with WHERE. The check above
                        // always passes, because two conditions are always appended.
                        sqlWhereCondition = sqlWhereCondition.Substring(4);
                        sqlWhereCondition = " WHERE " + sqlWhereCondition + " ";
                    }

                    FirebirdSql.Data.FirebirdClient.FbCommand command = Global.GetFirebirdConnection().CreateCommand();
                    // Every row gets a constant cantitate of 1 and stock computed as stoc minus
                    // stoc_tmp. The group's three colour columns return empty strings instead of
                    // NULL.
                    command.CommandText = "SELECT a.cod,TRIM(a.denumire) as denumire,a.um,a.tva,a.pret,a.pret_tva,a.tip,a.den_tip,a.cont_ven,a.cont_che\r\n " +
                
                        ", a.cod_gestiune\r\n " +
                        ", a.denumire_gestiune\r\n " +
                        ", (a.stoc-coalesce(a.stoc_tmp,0)) as stoc\r\n " +
                        ", 0000000001.000 as cantitate\r\n " +
                        ", a.cod_grupa as cod_grupa\r\n "+
                        ", a.cod_bare as cod_bare\r\n " +
                        ", a.aprovizionabil as aprovizionabil\r\n " +
                        ", a.produs as produs\r\n " +
                        ", a.nestocat as nestocat\r\n " +
                        ", a.brut as brut\r\n " +
                        ", a.cod_plu\r\n " +
                        ", a.categorie\r\n " +
                        ", coalesce(ag.buttoncolor,'') as buttoncolor\r\n " +
                        ", coalesce(ag.bordercolor,'') as bordercolor\r\n " +
                        ", coalesce(ag.forecolor,'') as forecolor\r\n " +
                        ", a.stoc_tmp\r\n "+
                        ", art_set.imagine\r\n " +
                        ", a.prioritate\r\n "+
                        "FROM\r\n " +
                        "articole a LEFT JOIN ospatari_gestiuni og on a.cod_gestiune = og.cod_gestiune AND og.cod_ospatar=@cod_ospatar "+
                        "LEFT JOIN ospatari_grupe ogr on a.cod_grupa = ogr.cod_grupa AND ogr.cod_ospatar=@cod_ospatar "+
                        "LEFT JOIN articole_grupe ag on ag.cod=a.cod_grupa "+
                        "LEFT JOIN articole_setari art_set on art_set.cod_articol=a.cod";

                    // When this option is on, an extra derived table a1 groups articles by cod and
                    // current stock. It numbers those groups per cod by absolute current stock,
                    // largest first, and only group 1 is joined. Each cod then keeps rows from
                    // that group whose data_last equals the group's latest date or is null.
                    var bAfiseazaDoarUltimaGestiune = dr_config["afiseaza_doar_ultima_gestiune"] != DBNull.Value ? Global.ParseBoolObject(dr_config["afiseaza_doar_ultima_gestiune"]) : false;
                    if (bAfiseazaDoarUltimaGestiune)
                    {
                        command.CommandText += " JOIN (SELECT cod " +
                                                ", MAX(data_last) AS data_last\r\n "+
                                                ", (stoc-stoc_tmp) AS stoc_curent\r\n " +
                                                ", ROW_NUMBER() OVER(PARTITION BY cod ORDER BY abs(stoc-stoc_tmp) DESC) AS group_number\r\n " +
                                                "FROM articole a "+
                                                "LEFT JOIN ospatari_gestiuni og1 on a.cod_gestiune = og1.cod_gestiune AND og1.cod_ospatar=@cod_ospatar WHERE (og1.cod_gestiune is null)\r\n" +
                                                "GROUP BY cod,(stoc-stoc_tmp)) a1\r\n"+
                                                "ON a.cod=a1.cod AND (a.DATA_LAST=a1.data_last or a.DATA_LAST is null) AND a1.group_number=1";
                    }
                    // The WHERE clause is appended after the optional JOIN and before ORDER BY,
                    // the order SQL requires.
                    command.CommandText += sqlWhereCondition;

                    // A mod_sortare_articole of 0 sorts by name only. Any other value sorts by
                    // prioritate descending, then by name.
                    command.CommandText += Convert.ToInt32(dr_config["mod_sortare_articole"]) == 0? " ORDER BY a.denumire" : " ORDER BY prioritate desc, a.denumire";
                    // One named parameter serves every @cod_ospatar occurrence: the outer joins
                    // and the a1 subquery.
                    command.Parameters.Add("@cod_ospatar", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = Classes.User.Cod;
                    FirebirdSql.Data.FirebirdClient.FbDataAdapter adapter = new FirebirdSql.Data.FirebirdClient.FbDataAdapter(command);
                    adapter.Fill(_dtArticole);

                    Functions.CloseConnection(command);

                    // The composite key of cod plus cod_gestiune allows one row per article and
                    // warehouse, and lets Rows.Find locate a row by both values. Setting the key
                    // throws if the query returned a duplicate pair.
                    _dtArticole.PrimaryKey = new DataColumn[] { 
                        _dtArticole.Columns["COD"],
                        _dtArticole.Columns["COD_GESTIUNE"]
                    };
                }

                return _dtArticole;
            }
        }

        public static DataTable DtSpatiiServire
        {
            get
            {
                // Lists each location code used by at least one row in mese. A location with no
                // matching locatii row shows as '---' with tip 0, and only tip 0 locations are
                // kept.
                if (_dtSpatiiServire == null || _dtSpatiiServire.Rows.Count == 0)
                {
                    _dtSpatiiServire = new DataTable();
                    FirebirdSql.Data.FirebirdClient.FbCommand command = Global.GetFirebirdConnection().CreateCommand();

                    command.CommandText = "SELECT DISTINCT m.COD_LOCATIE as cod,coalesce(l.NUME, '---') as nume,coalesce(l.TIP, 0) as tip\r\n" +
                                            "FROM mese m\r\nLEFT JOIN locatii l on m.cod_locatie = l.COD\r\n" +
                                            "WHERE coalesce(l.TIP,0)= 0";

                    // FillWithDataAdapter leaves the loaded rows in the Unchanged state.
                    command.FillWithDataAdapter(_dtSpatiiServire);
                }

                return _dtSpatiiServire;
            }
        }

        /// <summary>
        /// Resets all four fields so each getter reloads on its next access. DatabaseCacheMasa has
        /// its own cache and is not cleared here.
        /// </summary>
        public static void ClearCache()
        {
            _dtConfig = null;
            _dtClienti = null;
           _dtArticole = null;
            _dtSpatiiServire = null;
        }
    }
}
