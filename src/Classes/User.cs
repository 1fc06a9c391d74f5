/*
 * Holds the logged-in user's identity, permission flags and visible article table as process-wide
 * static state. LoadUser copies the identity and flags from one database row, then reads the group
 * and gestiune block tables through Global. It keeps only the codes tied to this user's Cod and
 * derives dtArticoleUser from DatabaseCache.DtArticole by dropping blocked articles. Finally it
 * passes that table to Global.CalculeazaNumarPagini and sets IsAdmin from Tip. Because everything
 * is static, one load serves the whole application until the next LoadUser call overwrites it.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace RentaRia.Classes
{
    /// <summary>
    /// Every member is static, so only one user is loaded at a time, and each LoadUser call
    /// overwrites the previous one.
    /// </summary>
    public static class User
    {
        /// <summary>
        /// Stays 0 before any LoadUser; its string form is the key matched against cod_ospatar in
        /// the block tables.
        /// </summary>
        public static int Cod { get; set; } = 0;
        public static string Nume { get; set; }
        public static string Username { get; set; }
        public static string CNP { get; set; }
        public static string Buletin { get; set; }
        public static string Politie { get; set; }
        public static string Tip { get; set; }

        /// <summary>
        /// Each flag from here to CheckinAltaZi is read in LoadUser from the matching snake_case
        /// column through Global.ParseBoolObject.
        /// </summary>
        public static bool StartRestaurant { get; set; }
        public static bool EndRestaurant { get; set; }
        public static bool EndProgram { get; set; }
        public static bool AccesMese { get; set; }
        public static bool VindeArticol { get; set; }
        public static bool AnuleazaArticol { get; set; }
        public static bool AnuleazaComanda { get; set; }
        public static bool AnuleazaComandaIncasata {  get; set; }
        public static bool TransferaProduse { get; set; }
        public static bool TransferaComanda { get; set; }
        public static bool DiscountAdaos { get; set; }
        public static bool BonFiscal { get; set; }
        public static bool BonFiscal2 { get; set; }
        public static bool GenereazaFactura { get; set; }
        public static bool IstoricFull { get; set; }
        public static bool StartLivrari { get; set; }
        public static bool ModificaPret { get; set; }
        public static bool CashIn { get; set; }
        public static bool CashOut { get; set; }
        public static bool RaportZ { get; set; }
        public static bool PrintComandaFerma2 { get; set; }
        public static bool PrintNotaPlata {  get; set; }
        public static bool PoateIncasaComanda {  get; set; }
        public static bool PoateIncasaPeProtocol {  get; set; }
        public static bool AccesTotalMese {  get; set; }
        public static bool IstoricMasa {  get; set; }
        public static bool PrintRaportIncasari {  get; set; }
        public static bool DepasirePlafonBf {  get; set; }
        public static bool AlteModalitatiPlata {  get; set; }
        public static bool CheckinAltaZi {  get; set; }

        /// <summary>
        /// Trimmed group codes hidden from this user; rebuilt as a new list on each LoadUser and
        /// null before the first.
        /// </summary>
        public static List<string> BlockedGrupe;
        /// <summary>
        /// Trimmed gestiune codes hidden from this user, built the same way as BlockedGrupe.
        /// </summary>
        public static List<string> BlockedGestiuni;
        /// <summary>
        /// Either the shared DatabaseCache.DtArticole itself, when nothing is blocked, or a
        /// filtered copy; in the first case any change to it also changes the cache table.
        /// </summary>
        public static DataTable dtArticoleUser;

        /// <summary>
        /// True only when Tip, after trimming, equals exactly "Administrator"; the comparison is
        /// case-sensitive.
        /// </summary>
        public static bool IsAdmin { get; set; }

        /// <summary>
        /// The row must contain every column read below; a missing column or a non-numeric 'cod'
        /// throws. The order matters, because Cod must be set before the block tables are filtered
        /// against it.
        /// </summary>
        public static void LoadUser(DataRow dr)
        {
            try
            {
                // Set first because both block lists below are matched against it.
                Cod = Convert.ToInt32(dr["cod"]);
                Nume = dr[ "nume" ].ToString();
                Username = dr["username"].ToString();
                CNP = dr["cnp"].ToString();
                Buletin = dr["buletin"].ToString();
                Politie = dr["politie"].ToString();
                Tip = dr["tip"].ToString();
                Username = dr["username"].ToString();
                StartRestaurant = Global.ParseBoolObject(dr["start_restaurant"]);
                EndRestaurant = Global.ParseBoolObject(dr["end_restaurant"]);
                EndProgram = Global.ParseBoolObject(dr["end_program"]);
                AccesMese = Global.ParseBoolObject(dr["acces_mese"]);
                VindeArticol = Global.ParseBoolObject(dr["vinde_articol"]);
                AnuleazaArticol = Global.ParseBoolObject(dr["anuleaza_articol"]);
                AnuleazaComanda = Global.ParseBoolObject(dr["anuleaza_comanda"]);
                DiscountAdaos = Global.ParseBoolObject(dr["discount_adaos"]);
                BonFiscal = Global.ParseBoolObject(dr["bon_fiscal"]);
                BonFiscal2 = Global.ParseBoolObject(dr["bon_fiscal2"]);
                GenereazaFactura = Global.ParseBoolObject(dr["genereaza_factura"]);
                IstoricFull = Global.ParseBoolObject(dr["istoric_full"]);
                StartLivrari = Global.ParseBoolObject(dr["start_livrari"]);
                ModificaPret = Global.ParseBoolObject(dr["modifica_pret"]);
                CashIn = Global.ParseBoolObject(dr["cash_in"]);
                CashOut = Global.ParseBoolObject(dr["cash_out"]);
                RaportZ = Global.ParseBoolObject(dr["raport_z"]);
                AnuleazaComandaIncasata = Global.ParseBoolObject(dr["anuleaza_comanda_incasata"]);
                TransferaProduse = Global.ParseBoolObject(dr["transfera_produse"]);
                TransferaComanda = Global.ParseBoolObject(dr["transfera_comanda"]);
                PrintComandaFerma2 = Global.ParseBoolObject(dr["print_comanda_ferma2"]);
                PrintNotaPlata = Global.ParseBoolObject(dr["print_nota_plata"]);
                PoateIncasaComanda = Global.ParseBoolObject(dr["poate_incasa_comanda"]);
                PoateIncasaPeProtocol = Global.ParseBoolObject(dr["poate_incasa_pe_protocol"]);
                AccesTotalMese = Global.ParseBoolObject(dr["acces_total_mese"]);
                IstoricMasa = Global.ParseBoolObject(dr["istoric_masa"]);
                PrintRaportIncasari = Global.ParseBoolObject(dr["print_raport_incasari"]);
                DepasirePlafonBf = Global.ParseBoolObject(dr["depasire_plafon_bf"]);
                AlteModalitatiPlata = Global.ParseBoolObject(dr["alte_modalitati_plata"]);
                CheckinAltaZi = Global.ParseBoolObject(dr["checkin_alta_zi"]);

                // Both tables hold blocks for all users; only rows whose trimmed cod_ospatar
                // equals Cod.ToString() are kept. Example: Cod 7 matches ' 7 ' but not '07'.
                DataTable dtBlocGrupe = Global.IncarcaDateOspatariGrupe();
                DataTable dtBlocGestiuni = Global.IncarcaDateOspatariGestiuni();
                // A reference to the shared cache table, not a copy.
                DataTable dtArticole = DatabaseCache.DtArticole;

                BlockedGrupe = new List<string>();
                foreach (DataRow row in dtBlocGrupe.Rows)
                    if (row["cod_ospatar"].ToString().Trim() == Cod.ToString())
                    {
                        BlockedGrupe.Add(row["cod_grupa"].ToString().Trim());
                    }
                BlockedGestiuni = new List<string>();

                foreach (DataRow row in dtBlocGestiuni.Rows)
                    if (row["cod_ospatar"].ToString().Trim() == Cod.ToString())
                    {
                        BlockedGestiuni.Add(row["cod_gestiune"].ToString().Trim());
                    }

                // With nothing blocked, the user sees the full cache table and no copy is made.
                if (BlockedGrupe.Count == 0 && BlockedGestiuni.Count == 0)
                {
                    dtArticoleUser = dtArticole;
                }
                else
                {
                    // Clone copies only the schema, so allowed rows are added one by one with
                    // ImportRow, keeping their order.
                    dtArticoleUser = dtArticole.Clone();
                    foreach (DataRow row in dtArticole.Rows)
                    {
                        // A row is dropped if either its group or its gestiune is blocked.
                        // Example: with blocked groups {'3'} and gestiuni {'12'}, a row with grupa
                        // 3 and gestiune 5 is dropped, while one with grupa 4 and gestiune 5 is
                        // kept.
                        bool okToImport = true;
                        foreach (string codGrupa in BlockedGrupe)
                        {
                            // Both the article codes and the blocked codes are trimmed, so padding
                            // does not prevent a match.
                            if (row["cod_grupa"].ToString().Trim() == codGrupa)
                                okToImport = false;
                        }
                        foreach (string codGest in BlockedGestiuni)
                        {
                            if (row["cod_gestiune"].ToString().Trim() == codGest)
                                okToImport = false;
                        }
                        if (okToImport)
                            dtArticoleUser.ImportRow(row);
                    }
                }

                // Runs after filtering, so Global.CalculeazaNumarPagini receives the user's own
                // article table rather than the full cache.
                Global.CalculeazaNumarPagini(dtArticoleUser);

                // Tip comes from ToString, so a DBNull column gives an empty string and IsAdmin
                // false rather than an exception.
                if (Tip.Trim() == "Administrator")
                {
                    IsAdmin = true;
                }
                else
                    IsAdmin = false;
            }
            catch (Exception ex)
            {
                // Errors are passed on to the caller, since the fields are set up to the failing
                // column and the rest are from the previous user.
                var msg = ex.Message;
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }              
        }
    }
}
