/*
 * Reads hh_person data for one dossier version. GetHhPersonenIds runs the ids select on its own
 * connection and returns the ids found in column 0. GetSQLStatementAllHHPersonen only builds the
 * select text for a chosen subset of those ids and does not run it.
 */
using Concevis.Data.Common;
using SOSTAT.Services.Extensions;
using Concevis.Diagnostics;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace SOSTAT.Services.Repository
{
    public static class BoHhPerson
    {
        /// <summary>
        /// Column 0 must be a non-null int for GetInt32. On any error the exception is traced and
        /// the ids read so far are returned, possibly none. The connection is closed in finally.
        /// </summary>
        public static List<int> GetHhPersonenIds(int nShDossierId, int nVersion, CDbObjectFactory dbObjectFactory)
        {
            DbCommand cmd = null;
            List<int> lHhPersonenIds = new List<int>();
            try
            {
                string sCmd = SqlStatements.GetHhPersonenIdsSelectCommand(nShDossierId, nVersion);
                cmd = dbObjectFactory.CreateCommand(sCmd);
                cmd.Connection.Open();
                DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    int nHhPersonenId = dr.GetInt32(0);
                    lHhPersonenIds.Add(nHhPersonenId);
                }
            }
            catch (DbException ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, cmd == null ? "" : cmd.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                if (cmd != null)
                {
                    if (cmd.Connection != null)
                    {
                        cmd.Connection.Close();
                    }
                }
            }
            return lHhPersonenIds;
        }

        /// <summary>
        /// The first three columns are aliased with their table-qualified names, while the rest
        /// keep their plain column names. The ids are joined into the IN clause by GetIdList, and
        /// the numbers are inserted as text. For example, dossier 5 and version 0 give WHERE
        /// sh_dossier_id = 5 AND version = 0 AND hh_person_id IN (the formatted id list).
        /// </summary>
        public static string GetSQLStatementAllHHPersonen(int shDossierId, int version, IEnumerable<int> listHHPersonIds)
        {
            return string.Format("SELECT " +
                        "hh_person.hh_person_id as 'hh_person.hh_person_id', " +
                        "hh_person.sh_dossier_id as 'hh_person.sh_dossier_id'," +
                        "hh_person.version as 'hh_person.version', " +
                        "b_plausiproblem, " +
                        "ins_dat," +
                        "nachname," +
                        "vorname," +
                        "frueherer_name," +
                        "verwandtschaftsgrad_id," +
                        "b_separate_unterstuetzung," +
                        "ahv_nr8," +
                        "ahv_nr3," +
                        "versichertennummer," +
                        "geschlecht_id," +
                        "dat_geburt," +
                        "nationalitaet_land_id," +
                        "geburtsort," +
                        "geburtsort_land_id " +
                        " FROM hh_person " +
                        " WHERE sh_dossier_id = {0} " +
                        " AND version = {1} " +
                        " AND hh_person_id IN ({2})", shDossierId, version, listHHPersonIds.GetIdList());
        }
    }
}
