/*
 * Builds SQL text for user, group and right administration as plain strings that callers run
 * elsewhere. Most builders put integer ids straight into the text with string.Format. The two name
 * lookups first pass the name through CDbHelper.ToSqlString for the given factory. Users link to
 * groups through benutzer_benutzergruppe, and groups link to rights through recht_benutzergruppe.
 */
using Concevis.Data.Common;

namespace SOSTAT.Services.Repository
{
    public static class SqlStatementsAdmin
    {
        public static string GetGroups()
        {
            return "SELECT gruppen_nr, gruppen_bez FROM benutzergruppe";
         }

        public static string GetUser()
        {
            return "SELECT benutzer_nr, benutzer_bez, pwd, nachname, vorname, tel, email FROM benutzer";
        }

        /// <summary>
        /// With ISNULL the empty table still gives a first key of 1; if the highest gruppen_nr is 7
        /// the result is 8.
        /// </summary>
        public static string GetGroupNextKeySelectCommand(int nShDossierId, int nVersion)
        {
            return "SELECT ISNULL(MAX(gruppen_nr) + 1, 1) FROM benutzergruppe";
        }
        /// <summary>
        /// Same rule as the group key: 1 for an empty benutzer table, otherwise the highest
        /// benutzer_nr plus one.
        /// </summary>
        public static string GetUserNextKeySelectCommand(int nShDossierId, int nVersion)
        {
            return "SELECT ISNULL(MAX(benutzer_nr) + 1, 1) FROM benutzer";
        }

        /// <summary>
        /// Counts the user's rows in group number 1, so the result is 0 when the user is not in
        /// that group.
        /// </summary>
        public static string IsAdmin(int nUserId)
        {
            return string.Format("SELECT COUNT(*) FROM benutzer_benutzergruppe WHERE gruppen_nr = 1 AND benutzer_nr = {0}", nUserId);
        }

        /// <summary>
        /// The inner join drops users with no membership row, and only rows for the given group
        /// number are kept.
        /// </summary>
        public static string GetUsersByGroup(int gruppe_id)
        {
            return string.Format("SELECT benutzer.benutzer_nr, benutzer_bez, pwd, nachname, vorname, tel, email FROM benutzer INNER JOIN benutzer_benutzergruppe ON ( benutzer_benutzergruppe.benutzer_nr = benutzer.benutzer_nr) WHERE benutzer_benutzergruppe.gruppen_nr = {0}", gruppe_id);
        }


        /// <summary>
        /// Findet alle Benutzer, die in den angegebenen Gruppen sind.
        /// </summary>
        /// <param name="sInPhrase">In Phrase für alle Gruppennummern</param>
        /// <param name="dbObjectFactory">DbObjectFactory für Verbindungsaufbau</param>
        /// <returns>SQL-Anweisung zum ausführen</returns>
        public static string GetUserInGroups(string sInPhrase, CDbObjectFactory dbObjectFactory)
        {
            // sInPhrase goes in verbatim between the IN parentheses, so the caller must pass a
            // ready comma list such as "1,3". DISTINCT keeps a user in both groups to a single
            // row.
            return string.Format("SELECT DISTINCT benutzer.benutzer_nr, benutzer_bez, pwd, nachname, vorname, tel, email FROM benutzer INNER JOIN benutzer_benutzergruppe ON ( benutzer_benutzergruppe.benutzer_nr = benutzer.benutzer_nr) WHERE benutzer_benutzergruppe.gruppen_nr IN ({0})", sInPhrase);
        }

        public static string GetGroupsByUser(int user_id)
        {
            return string.Format("SELECT benutzergruppe.gruppen_nr, gruppen_bez FROM benutzergruppe INNER JOIN benutzer_benutzergruppe ON ( benutzer_benutzergruppe.gruppen_nr = benutzergruppe.gruppen_nr) WHERE benutzer_benutzergruppe.benutzer_nr = {0}", user_id);
        }

        public static string GetRightsByGroup(int gruppe_id, int sprache_id)
        {
            // Returns only the labels in the given sprache_id, so a right with no label in that
            // language is missing from the result.
            return string.Format("SELECT v_recht.recht_id, bezeichnung FROM v_recht INNER JOIN recht_benutzergruppe ON ( recht_benutzergruppe.recht_id = v_recht.recht_id) WHERE recht_benutzergruppe.gruppen_nr = {0} AND v_recht.sprache_id = {1}", gruppe_id, sprache_id);
        }

        public static string GetRights(int sprache_id, bool bIsJuraVersion)
        {
            // When bIsJuraVersion is false the query adds " AND b_nurjura = 0"; when it is true
            // the second placeholder is empty and every right in the language is listed.
            return string.Format("SELECT v_recht.recht_id, bezeichnung FROM v_recht WHERE v_recht.sprache_id = {0} {1} ", sprache_id, (!bIsJuraVersion ? " AND b_nurjura = 0" : string.Empty));
        }

        public static string GetGroupCount(string sGruppenname, CDbObjectFactory dbObjectFactory)
        {
            // The name is converted for the factory's database before it is embedded, unlike the
            // integer ids in the other builders.
            sGruppenname = CDbHelper.ToSqlString(dbObjectFactory, sGruppenname);
            return string.Format("SELECT COUNT(*) FROM benutzergruppe WHERE gruppen_bez = {0}", sGruppenname);
        }

        public static string GetUserCount(string sUsername, CDbObjectFactory dbObjectFactory)
        {
            sUsername = CDbHelper.ToSqlString(dbObjectFactory, sUsername);
            return string.Format("SELECT COUNT(*) FROM benutzer WHERE benutzer_bez = {0}", sUsername);
        }

        public static string GetUserRights(int user_id)
        {
            // Walks user to group membership to group rights to labels. DISTINCT keeps a right
            // granted through two groups to one row, and the language is fixed at sprache_id = 1.
            return string.Format("SELECT DISTINCT r.recht_id, r.bezeichnung FROM v_recht r " +
                                 "INNER JOIN recht_benutzergruppe rb " +
                                 "ON rb.recht_id = r.recht_id " +
                                 "INNER JOIN benutzer_benutzergruppe bbg " +
                                 "ON bbg.gruppen_nr = rb.gruppen_nr " +
                                 "INNER JOIN benutzer b " +
                                 "ON b.benutzer_nr = bbg.benutzer_nr " +
                                 "WHERE b.benutzer_nr = {0} and r.sprache_id = 1 ", user_id);
        }
    }
}
