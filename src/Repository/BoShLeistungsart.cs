/*
 * Answers questions about a benefit type ("Leistungsart") id. Some answers come from the database,
 * others from fixed enum lists. Two lookups, inactive sections and filter id, load a whole table
 * into a static dictionary on first use and answer later calls from memory, for as long as the
 * process runs. The Leistungsklasse methods query the database on every call and trace errors
 * instead of throwing. The Is… predicates need no database: each checks whether a nullable id,
 * cast to eLeistungsart, is in a small list built at call time. A null id gives false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Concevis.Data.Common;
using Concevis.Diagnostics;

namespace SOSTAT.Services.Repository
{
    public class BoShLeistungsart
    {
        #region --- Members ---

        /// <summary>
        /// dictionary to handle the inactive sections of each shleistungsart
        /// stores also all shleistungsarten that contain no inactive section (with empty string)
        /// </summary>
        private static Dictionary<int, string> m_inactiveSectionsList;
        /// <summary>
        /// Caches benefit type id to filter id, filled on the first call of GetLeistungsfilterId.
        /// It is null before that call and after a failed load.
        /// </summary>
        private static Dictionary<int, int> m_leistungsfilterList;

        #endregion --- Members ---

        /// <summary>
        /// Returns the inactive sections string stored for the id. It returns an empty string when
        /// the id is not in the cache or the cache could not be loaded.
        /// </summary>
        public static string GetInactiveSections(int shLeistungsartId, CDbObjectFactory dbObjectFactory)
        {
            string sApplicableSections = "";

            // The cache is created before loading. If the query fails, the dictionary is
            // discarded and loaded again on the next call. The static field is not synchronized.
            if (m_inactiveSectionsList == null)
            {
                m_inactiveSectionsList = new Dictionary<int, string>();

                DbCommand dbCommand = null;

                try
                {
                    string sSelect = SqlStatements.GetInactiveSectionsSelectCommand();
                    dbCommand = dbObjectFactory.CreateCommand(sSelect);
                    dbCommand.Connection.Open();
                    DbDataReader dbDataReader = dbCommand.ExecuteReader();

                    while (dbDataReader.Read())
                    {
                        int nShleistungsartId = dbDataReader.GetInt32(0);
                        // The second column must be non-null, because GetString throws on DBNull.
                        string sInactiveSections = dbDataReader.GetString(1);

                        // A duplicate id throws, which is traced, and the cache is discarded.
                        m_inactiveSectionsList.Add(nShleistungsartId, sInactiveSections);
                    }
                }

                catch (DbException ex)
                {
                    m_inactiveSectionsList = null;
                    CTrace.TraceException(ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
                }
                catch (Exception ex)
                {
                    m_inactiveSectionsList = null;
                    CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
                }

                finally
                {
                    // close the connection
                    if (dbCommand != null && dbCommand.Connection != null)
                    {
                        dbCommand.Connection.Close();
                    }
                }
            }

            // The null check covers a load that failed on this call, since the catch blocks reset
            // the field.
            if (m_inactiveSectionsList != null && m_inactiveSectionsList.ContainsKey(shLeistungsartId))
            {
                sApplicableSections = m_inactiveSectionsList[shLeistungsartId];
            }
            return sApplicableSections;
        }


        public static int? GetLeistungsfilterId(int shLeistungsartId, CDbObjectFactory dbObjectFactory)
        {
            int? nLeistungsfilterId = null;

            if (m_leistungsfilterList == null)
            {
                m_leistungsfilterList = new Dictionary<int, int>();

                DbCommand dbCommand = null;

                try
                {
                    string sSelect = SqlStatements.GetLeistungsfilterSelectCommand();
                    dbCommand = dbObjectFactory.CreateCommand(sSelect);
                    dbCommand.Connection.Open();
                    DbDataReader dbDataReader = dbCommand.ExecuteReader();

                    while (dbDataReader.Read())
                    {
                        // The filter id comes from column 1 and the benefit type id from column 0:
                        // the order of reading differs from the column order.
                        int nFilterId = dbDataReader.GetInt32(1);
                        int nshLeistungsartId = dbDataReader.GetInt32(0);

                        // A duplicate benefit type id throws here and discards the whole cache,
                        // the same as in GetInactiveSections.
                        m_leistungsfilterList.Add(nshLeistungsartId, nFilterId);
                    }
                }

                catch (DbException ex)
                {
                    m_leistungsfilterList = null;
                    CTrace.TraceException(ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
                }
                catch (Exception ex)
                {
                    m_leistungsfilterList = null;
                    CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
                }

                finally
                {
                    // close the connection
                    if (dbCommand != null && dbCommand.Connection != null)
                    {
                        dbCommand.Connection.Close();
                    }
                }
            }

            // Returns null for unknown ids or when loading failed. Like the other cache, it is
            // loaded again on the next call after a failed load.
            if (m_leistungsfilterList != null && m_leistungsfilterList.ContainsKey(shLeistungsartId))
            {
                nLeistungsfilterId = m_leistungsfilterList[shLeistungsartId];
            }
            return nLeistungsfilterId;
        }


        /// <summary>
        /// Compares the classes of two benefit types with two separate queries. Nullable Equals
        /// treats two nulls as equal. So if both ids are unknown, or both lookups fail, the result
        /// is true, while one null and one value gives false.
        /// </summary>
        public static bool IsLeistungsklasseEqual(int nShLeistungsartId1, int nShLeistungsartId2, CDbObjectFactory dbObjectFactory)
        {
            int? nLeistungsklasse1 = null;
            int? nLeistungsklasse2 = null;

            nLeistungsklasse1 = GetLeistungsklasseId(nShLeistungsartId1, dbObjectFactory);
            nLeistungsklasse2 = GetLeistungsklasseId(nShLeistungsartId2, dbObjectFactory);

            return nLeistungsklasse1.Equals(nLeistungsklasse2);
        }


        /// <summary>
        /// Queries the class id on every call, with no cache. It returns null for no row, DBNull or
        /// any traced error.
        /// </summary>
        public static int? GetLeistungsklasseId(int nShLeistungsartId, CDbObjectFactory dbObjectFactory)
        {
            int? nLeistungsklasseId = null;

            DbCommand dbCommand = null;

            try
            {
                string sSelect = SqlStatements.GetLeistungsklasseSelectCommand(nShLeistungsartId);
                dbCommand = dbObjectFactory.CreateCommand(sSelect);
                dbCommand.Connection.Open();
                object result = dbCommand.ExecuteScalar();

                if ((result != null) && (result != DBNull.Value))
                {
                    // The unboxing cast only accepts an int. A scalar of another type, such as a
                    // long, throws InvalidCastException, which is traced, and null is returned.
                    nLeistungsklasseId = (int?)result;
                }
            }

            catch (DbException ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            finally
            {
                // close the connection
                if (dbCommand != null && dbCommand.Connection != null)
                {
                    dbCommand.Connection.Close();
                }
            }

            return nLeistungsklasseId;
        }


        /// <summary>
        /// Returns the class abbreviation for the given language as a string, or an empty string
        /// when there is none.
        /// </summary>
        public static string GetLeistungsklasseAbkuerzung(int? nShLeistungsartId, int nSpracheId, CDbObjectFactory dbObjectFactory)
        {
            string sLeistungsklasseAbkuerzung = string.Empty;

            DbCommand dbCommand = null;

            try
            {
                // A null id returns at once, without creating a command. The `finally` block then
                // has no command to close.
                if (!nShLeistungsartId.HasValue)
                    return sLeistungsklasseAbkuerzung;

                string sSelect = SqlStatements.GetLeistungsklasseAbkuerzungSelectCommand(nShLeistungsartId.Value, nSpracheId);
                dbCommand = dbObjectFactory.CreateCommand(sSelect);
                dbCommand.Connection.Open();
                object result = dbCommand.ExecuteScalar();

                if ((result != null) && (result != DBNull.Value))
                {
                    sLeistungsklasseAbkuerzung = result.ToString();
                }
            }

            catch (DbException ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            finally
            {
                // close the connection
                if (dbCommand != null && dbCommand.Connection != null)
                {
                    dbCommand.Connection.Close();
                }
            }
            return sLeistungsklasseAbkuerzung;
        }


        /// <summary>
        /// Lists compatible benefit types as display strings for the given language. On failure the
        /// list holds what was read before the error.
        /// </summary>
        public static List<string> GetCompatibleLeistungsarten(int nShLeistungsartId, CDbValueInt32 dbSpracheId, CDbObjectFactory dbObjectFactory)
        {
            DbCommand dbCommand = null;
            List<string> lstKompatibleShLeistungsarten = new List<string>();

            try
            {
                string sSelect = SqlStatements.GetCompatibleLeistungsartenSelectCommand(nShLeistungsartId, dbSpracheId);
                dbCommand = dbObjectFactory.CreateCommand(sSelect);
                dbCommand.Connection.Open();
                DbDataReader dbDataReader = dbCommand.ExecuteReader();

                while (dbDataReader.Read())
                {
                    int nKompatibleShLeistungsartId = dbDataReader.GetInt32(0);
                    string sBezeichnung = dbDataReader.GetString(1);
                    // Each entry is the id, a space and the label. For example, id 12 with label
                    // "Abc" becomes "12 Abc", so callers must parse the id back from the text.
                    lstKompatibleShLeistungsarten.Add(nKompatibleShLeistungsartId + " " + sBezeichnung);
                }
            }

            catch (DbException ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }

            finally
            {
                // close the connection
                if (dbCommand != null && dbCommand.Connection != null)
                {
                    dbCommand.Connection.Close();
                }
            }
            return lstKompatibleShLeistungsarten;
        }

        /// <summary>
        /// The cast to eLeistungsart accepts any int, so an id with no enum member just isn't in
        /// the list and returns false.
        /// </summary>
        public static bool IsWSH(int? nShLeistungsartId)
        {
            var wshs = new List<eLeistungsart>() 
            { 
                  eLeistungsart.RegulärerFallOhneZielvereinbarung
                , eLeistungsart.RegulärerFallMitZielvereinbarung
                , eLeistungsart.EinmaligeZahlungMitBudget
                , eLeistungsart.EinmaligeZahlungOhneBudget
                , eLeistungsart.BevorschussungALV
            };

            return nShLeistungsartId.HasValue && wshs.Contains((eLeistungsart)nShLeistungsartId.Value);
        }

        public static bool IsWbsl(int? nShLeistungsartId)
        {
            // The Kbh and Zlzh members listed here are the same sets that IsKbh and IsZlzh test.
            // So any id for which IsKbh_Zlzh is true also makes IsWbsl true.
            var wbsls = new List<eLeistungsart>() 
            { 
                 eLeistungsart.ElternMutterschaftsbeihilfen
                , eLeistungsart.Alimentenbevorschussung
                , eLeistungsart.ZusatzleistungenZurAltersrenteImKantonZürich
                , eLeistungsart.ZusatzleistungenZurInvalidenrenteImKantonZürich
                , eLeistungsart.ZusatzleistungenZurHinterlassenenrenteImKantonZürich
                , eLeistungsart.KantonaleBeihilfenZurAltersrente
                , eLeistungsart.KantonaleBeihilfenZurInvalidenrente
                , eLeistungsart.KantonaleBeihilfenZurHinterlassenenrente
            };

            return nShLeistungsartId.HasValue && wbsls.Contains((eLeistungsart)nShLeistungsartId.Value);
        }

        public static bool IsALBV(int? nShLeistungsartId)
        {
            // Matches only the literal id 25. Unlike the list-based checks, it does not go through
            // eLeistungsart.
            return nShLeistungsartId.HasValue && nShLeistungsartId.Value == 25;
        }

        public static bool IsMuBe(int? nShLeistungsartId)
        {
            // Matches only the literal id 23.
            return nShLeistungsartId.HasValue && nShLeistungsartId.Value == 23;
        }

        public static bool IsALBV_MuBe(int? nShLeistungsartId)
        {
            // True for the ids 25 and 23, and false for null.
            return IsALBV(nShLeistungsartId) || IsMuBe(nShLeistungsartId);
        }

        public static bool IsKbh(int? nShLeistungsartId)
        {
            var kbhs = new List<eLeistungsart>() 
            { 
                  eLeistungsart.KantonaleBeihilfenZurAltersrente
                , eLeistungsart.KantonaleBeihilfenZurInvalidenrente
                , eLeistungsart.KantonaleBeihilfenZurHinterlassenenrente                
            };

            return nShLeistungsartId.HasValue && kbhs.Contains((eLeistungsart)nShLeistungsartId.Value);
        }

        public static bool IsZlzh(int? nShLeistungsartId)
        {
            var zlzhs = new List<eLeistungsart>() 
            { 
                  eLeistungsart.ZusatzleistungenZurAltersrenteImKantonZürich
                , eLeistungsart.ZusatzleistungenZurInvalidenrenteImKantonZürich
                , eLeistungsart.ZusatzleistungenZurHinterlassenenrenteImKantonZürich               
            };

            return nShLeistungsartId.HasValue && zlzhs.Contains((eLeistungsart)nShLeistungsartId.Value);
        }

        /// <summary>
        /// Equal to testing membership in the combined three plus three Kbh and Zlzh members.
        /// </summary>
        public static bool IsKbh_Zlzh(int? nShLeistungsartId)
        {
            return IsKbh(nShLeistungsartId) || IsZlzh(nShLeistungsartId);
        }

        public static bool IsFluestat(int? nShLeistungsartId)
        {
            var fluestats = new List<eLeistungsart>() 
            { 
                  eLeistungsart.WirtschaftlicheSozialhilfeAnFlüchtlinge              
            };

            return nShLeistungsartId.HasValue && fluestats.Contains((eLeistungsart)nShLeistungsartId.Value);
        }

        public static bool IsAsylstat(int? nShLeistungsartId)
        {
            var asylstats = new List<eLeistungsart>() 
            { 
                  eLeistungsart.WirtschaftlicheSozialhilfeAnAsylsuchende           
            };

            return nShLeistungsartId.HasValue && asylstats.Contains((eLeistungsart)nShLeistungsartId.Value);
        }
        /// <summary>
        /// Gibt true zurück wenn shleistungsartid Fluestat oder Asylstat ist.
        /// </summary>
        /// <param name="nShLeistungsartId"></param>
        /// <returns></returns>
        public static bool IsFluestat_Asylstat(int? nShLeistungsartId)
        {
            // Gives the same result as IsFluestat(id) || IsAsylstat(id).
            var stats = new List<eLeistungsart>() 
            { 
                  eLeistungsart.WirtschaftlicheSozialhilfeAnFlüchtlinge,
                  eLeistungsart.WirtschaftlicheSozialhilfeAnAsylsuchende
            };

            return nShLeistungsartId.HasValue && stats.Contains((eLeistungsart)nShLeistungsartId.Value);
        }
    }
}
