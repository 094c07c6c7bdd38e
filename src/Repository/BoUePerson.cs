/*
 * Supports loading the ue_person rows of one dossier version in two steps. GetUePersonenIds reads
 * the matching ids through a SqlStatements query, opening and closing its own connection and
 * tracing errors without rethrowing. GetSQLStatementAllUePersonen then returns the select text for
 * a chosen subset of ids. It only builds a string and does not touch the database, so running the
 * text is up to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Concevis.Data.Common;
using Concevis.Diagnostics;
using System.Collections;
using SOSTAT.Services.Extensions;

namespace SOSTAT.Services.Repository
{
    public static class BoUePerson
    {
        #region public methods

        public static List<int> GetUePersonenIds(int nShDossierId, int nVersion, CDbObjectFactory dbObjectFactory)
        {
            DbCommand command = null;
            var uePersonenIdList = new List<int>();

            try
            {
                string commandText = SqlStatements.GetUePersonenIdsSelectCommand(nShDossierId, nVersion);
                command = dbObjectFactory.CreateCommand(commandText);
                command.Connection.Open();

                DbDataReader rdr = command.ExecuteReader();

                while (rdr.Read())
                {
                    var nId = rdr.GetInt32(0);
                    // Ids keep the order the reader returns them in, and a List keeps any
                    // duplicates.
                    uePersonenIdList.Add(nId);
                }              
            }
            catch (DbException dbEx)
            {
                CTrace.TraceException(dbEx.StackTrace, dbEx.Message, command == null ? "" : command.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            }
            finally
            {
                if (command != null && command.Connection != null)
                    command.Connection.Close();
            }

            // After a caught error this is the list as it stood at that point, which may be empty.
            return uePersonenIdList;
        }

        public static string GetSQLStatementAllUePersonen(int shDossierId, int version, IEnumerable<int> listUePersonIds)
        {

            // The three key columns get qualified aliases such as 'ue_person.ue_person_id', so a
            // reader must ask for those names. The other columns keep their plain names. Dossier
            // id and version are formatted straight into the text, and the ids are inserted into
            // the IN clause through GetIdList.
            return $@"SELECT 
						ue_person.ue_person_id as 'ue_person.ue_person_id', 
						ue_person.sh_dossier_id as 'ue_person.sh_dossier_id',
                        ue_person.version as 'ue_person.version', 
					    b_plausiproblem, 
						ins_dat,
                        nachname,
                        vorname,
                        frueherer_name,
                        buergerort,
                        buergerort_name,
                        tagmonat,
                        ausbildung_id,
                        geschlecht_id,
                        zivilstand_id,
                        verwandtschaftsgrad_id,
                        nationalitaet_land_id,
                        aufenthaltsstatus_id,
                        beschaeftigungsgrad_id,
                        invaliditaetsgrad_id,
                        hilflosigkeitsgrad_id,
                        geburtsjahr,
                        in_ch_seit_jahr,
                        versichertennummer,
                        geburtsort,
                        geburtsort_land_id
                        FROM ue_person 
						WHERE sh_dossier_id = {shDossierId} 
						AND version = {version} 
						AND ue_person_id IN ({listUePersonIds.GetIdList()})";

        }


        #endregion public methods
    }
}
