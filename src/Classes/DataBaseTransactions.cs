/*
 * Writes order changes to the Firebird database and mirrors them in an in-memory DataTable of
 * orders. CreeazaComanda builds a new order row with default values, inserts it into comenzi and
 * then appends it to the table. AnuleazaComanda marks every line of an existing order as cancelled
 * in comenzi_detalii, zeroes the order's totals, sets its state, and then removes its row from the
 * table. Both methods run their SQL inside Task.Run and change the DataTable only after that work
 * has finished, so an exception during the SQL leaves the table as it was. Each statement opens
 * and closes the connection around its own execution through Functions.
 */
using System.Data;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;

namespace RentaRia.Classes
{
    public class DataBaseTransactions
    {
        //creeaza o comanda pe masa selectata
        public static async Task CreeazaComanda(DataTable dtComenzi)
        {
            // NewRow only creates a detached row with the table's schema. The row joins dtComenzi
            // at the end, after the INSERT has run, so a failed insert never leaves an unsaved
            // order in the table.
            var newDataRow = dtComenzi.NewRow();

            // The ID lookups and the INSERT are blocking ADO.NET calls, so they run on a
            // thread-pool thread. The row is filled there as well because the parameters below
            // read their values from it.
            await Task.Run(() => { 

                // id is looked up across the whole comenzi table. nr_comanda is looked up only
                // among orders whose data_comanda, cast to a date, equals today's date written as
                // a string, so order numbers are counted per day.
                newDataRow["id"] = Global.GetNextID("id", "comenzi");
                newDataRow["nr_comanda"] = Global.GetNextID("nr_comanda", "comenzi", "cast(data_comanda as date)='" + DateTime.Now.ToString("dd.MM.yyy") + "'");
                // The table, location and location name come from the current selection held in
                // Global, and the waiter code comes from User.
                newDataRow["cod_masa"] = Global.CodMasaCurenta;
                newDataRow["cod_locatie"] = Global.SpatiuServireSelectat;
                newDataRow["denumire_locatie"] = Global.SpatiuServireSelectatNume;

                newDataRow["cod_ospatar"] = Classes.User.Cod;

                newDataRow["data_comanda"] = DateTime.Now;

                // A new order starts empty: value, VAT and total at zero, state 'D', and no
                // client, invoice number or reservation.
                newDataRow["valoare"] = 0;
                newDataRow["valoare_tva"] = 0;
                newDataRow["total"] = 0;    
                newDataRow["stare_comanda"] = 'D';

                newDataRow["cod_client"] = string.Empty;
                newDataRow["denumire_client"] = string.Empty;
                newDataRow["cont_client"] = string.Empty;

                newDataRow["preluata"] = 0;
                // data_preluare gets the creation time even though preluata is 0, so that column
                // is filled as well.
                newDataRow["data_preluare"] = DateTime.Now;

                newDataRow["cprint_request"] = 0;
                newDataRow["nprint_request"] = 0;
                newDataRow["id_rezervare"] = 0;
                newDataRow["b_tiparit"] = 0;
                newDataRow["nr_factura"] = string.Empty;
                newDataRow["tvai"] = 0;

                newDataRow["tip_doc"] = "NA";

                // Every parameter below reads its value back from newDataRow, so the inserted
                // database row and the in-memory row hold the same values.
                FirebirdSql.Data.FirebirdClient.FbCommand cmd = Global.GetCommand();
                cmd.CommandText = "INSERT into comenzi(id, nr_comanda, cod_masa, cod_locatie, denumire_locatie, cod_ospatar, data_comanda, valoare, valoare_tva, total, " +
                                "stare_comanda, cod_client, denumire_client, cont_client, preluata, data_preluare, cprint_request, nprint_request, id_rezervare, b_tiparit, nr_factura, tvai, tip_doc) " +
                                "values(@id, @nr_comanda, @cod_masa, @cod_locatie, @denumire_locatie, @cod_ospatar, @data_comanda, @valoare, @valoare_tva, @total, " +
                                "@stare_comanda, @cod_client, @denumire_client, @cont_client, @preluata, @data_preluare, @cprint_request, @nprint_request, @id_rezervare, @b_tiparit, @nr_factura, @tvai, @tip_doc)";

                // Each parameter name matches one @ placeholder in the VALUES list. Integer is
                // used for codes and ids, SmallInt for the 0/1 style columns, and Numeric for the
                // money columns.
                cmd.Parameters.Add("@id", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = newDataRow["id"];
                cmd.Parameters.Add("@nr_comanda", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = newDataRow["nr_comanda"];
                cmd.Parameters.Add("@cod_masa", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = newDataRow["cod_masa"];
                cmd.Parameters.Add("@cod_locatie", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = newDataRow["cod_locatie"];
                cmd.Parameters.Add("@denumire_locatie", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = newDataRow["denumire_locatie"];
                cmd.Parameters.Add("@cod_ospatar", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = newDataRow["cod_ospatar"];
                cmd.Parameters.Add("@data_comanda", FirebirdSql.Data.FirebirdClient.FbDbType.TimeStamp).Value = newDataRow["data_comanda"];
                cmd.Parameters.Add("@valoare", FirebirdSql.Data.FirebirdClient.FbDbType.Numeric).Value = newDataRow["valoare"];
                cmd.Parameters.Add("@valoare_tva", FirebirdSql.Data.FirebirdClient.FbDbType.Numeric).Value = newDataRow["valoare_tva"];
                cmd.Parameters.Add("@total", FirebirdSql.Data.FirebirdClient.FbDbType.Numeric).Value = newDataRow["total"];
                cmd.Parameters.Add("@stare_comanda", FirebirdSql.Data.FirebirdClient.FbDbType.Char).Value = newDataRow["stare_comanda"];
                cmd.Parameters.Add("@cod_client", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = newDataRow["cod_client"];
                cmd.Parameters.Add("@denumire_client", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = newDataRow["denumire_client"];
                cmd.Parameters.Add("@cont_client", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = newDataRow["cont_client"];
                cmd.Parameters.Add("@preluata", FirebirdSql.Data.FirebirdClient.FbDbType.SmallInt).Value = newDataRow["preluata"];
                cmd.Parameters.Add("@data_preluare", FirebirdSql.Data.FirebirdClient.FbDbType.TimeStamp).Value = newDataRow["data_preluare"];
                cmd.Parameters.Add("@cprint_request", FirebirdSql.Data.FirebirdClient.FbDbType.SmallInt).Value = newDataRow["cprint_request"];
                cmd.Parameters.Add("@nprint_request", FirebirdSql.Data.FirebirdClient.FbDbType.SmallInt).Value = newDataRow["nprint_request"];
                cmd.Parameters.Add("@id_rezervare", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = newDataRow["id_rezervare"];
                cmd.Parameters.Add("@b_tiparit", FirebirdSql.Data.FirebirdClient.FbDbType.SmallInt).Value = newDataRow["b_tiparit"];
                cmd.Parameters.Add("@nr_factura", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = newDataRow["nr_factura"];
                cmd.Parameters.Add("@tvai", FirebirdSql.Data.FirebirdClient.FbDbType.SmallInt).Value = newDataRow["tvai"];

                cmd.Parameters.Add("@tip_doc", FirebirdSql.Data.FirebirdClient.FbDbType.Char).Value = newDataRow["tip_doc"];

                // The connection is opened for this single statement and closed right after it.
                Functions.OpenConnection(cmd);
                cmd.ExecuteNonQuery();
                Functions.CloseConnection(cmd);
            });

            // This runs after the awaited insert has completed. If ExecuteNonQuery throws, this
            // line is never reached and dtComenzi is unchanged.
            dtComenzi.Rows.Add(newDataRow);
        }

        //anuleaza comanda
        public static async Task AnuleazaComanda(DataTable dtComenzi, int indexComandaSelectata)
        {
            // Cancels the order at indexComandaSelectata in two steps: first its detail lines,
            // then the order header, both on a thread-pool thread.
            await Task.Run(() => { 
                FirebirdSql.Data.FirebirdClient.FbCommand cmd = Global.GetCommand();
                //anulez produsele
                cmd.CommandText = "UPDATE comenzi_detalii set anulat = @anulat, data_anulare = @data_anulare where id_comanda = @id_comanda";
                // Every detail line of the order gets anulat = 1 and the current time as
                // data_anulare. The lines are matched by the id read from the selected row.
                cmd.Parameters.Add("@anulat", FbDbType.SmallInt).Value = 1;
                cmd.Parameters.Add("@data_anulare", FbDbType.TimeStamp).Value = DateTime.Now;
                // The id is read from the DataTable while the row is still present. It is removed
                // only at the end of the method, so the index still points at the selected order
                // here.
                cmd.Parameters.Add("@id_comanda", FbDbType.Integer).Value = dtComenzi.Rows[indexComandaSelectata]["id"];

                Functions.OpenConnection(cmd);
                cmd.ExecuteNonQuery();
                Functions.CloseConnection(cmd);

                //anulez comanda
                cmd.CommandText = "UPDATE comenzi set valoare = 0, valoare_tva = 0, total = 0, stare_comanda = 'A' where id = @id";
                // The same command object is reused for the header with a new CommandText. The
                // order row stays in comenzi but gets zero value, VAT and total and state 'A'.
                cmd.Parameters.Add("id", FbDbType.Integer).Value = dtComenzi.Rows[indexComandaSelectata]["id"];
                Functions.OpenConnection(cmd);
                cmd.ExecuteNonQuery();
                Functions.CloseConnection(cmd);
            });

            // The local row is removed only after both updates have run, so a cancelled order
            // disappears from dtComenzi only once the database reflects the change.
            dtComenzi.Rows.RemoveAt(indexComandaSelectata);

        }
    }
}
