/*
 * Holds one income entry for each of a fixed list of income type ids, all tied to one dossier and
 * version. Init builds a new entry per id and records each entry's database row in a dictionary
 * keyed by that id. Load replaces the array with what EntityHelper.CopyValues returns for the
 * current entries and a query over the same id list. Insert, ChangeVersion and Save then apply
 * dossier, version and persistence to every entry. The public methods change only the InAbklaerung
 * flag: they reset it, clear it for chosen ids, or fill empty ones with 2.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Concevis.Data;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;
using Concevis.Data.Common.Entities;


namespace SOSTAT.Services 
{
    //**************************************************************************

    public class ShWbslEinkommenList{

//----------   




     public Dictionary<int, CDbRow> DbRow{
		get {
		    return m_shWbslEinkommenDbRow;
		}
		set { 
			m_shWbslEinkommenDbRow = value;
			}
		}

      public ShWbslEinkommen[] ShWbslEinkommen        
        {
            get
            {
                return m_shWbslEinkommen;
            }
        }


      /// <summary>
      /// Sized from the static id list, which is initialised before any instance field, so slot i
      /// belongs to position i of that list; the slots stay null until Init runs.
      /// </summary>
      private ShWbslEinkommen[] m_shWbslEinkommen = new ShWbslEinkommen[m_sh_wbsl_einkommensart_ids.Length];


                      /// <summary>
                      /// Maps each income type id to the database row of its entry; filled only by
                      /// Init.
                      /// </summary>
                      private Dictionary<int, CDbRow> m_shWbslEinkommenDbRow = new Dictionary<int, CDbRow>();

      /// <summary>
      /// Every loop in the class walks this list by index, so changing it changes the array size,
      /// the dictionary keys and the ids Load queries.
      /// </summary>
      private static int[] m_sh_wbsl_einkommensart_ids = new int[] { 1, 2, 3, 4, 5, 6, 7, 9, 11, 15, 19, 20, 101, 102, 103, 104, 105, 106, 107, 108, 112, 113, 114, 115 };
                      
	internal bool Init(CDbObjectFactory dbObjectFactory, 
               int? shDossierId, 
               int? version)
        {
           bool b_OK = true;

            // Cleared first so a second Init call does not throw on Dictionary.Add with an id that
            // is already present.
            m_shWbslEinkommenDbRow.Clear();
            for (int i = 0; i < m_sh_wbsl_einkommensart_ids.Length; i++)
            {
              m_shWbslEinkommen[i] = new ShWbslEinkommen();
              
              m_shWbslEinkommen[i].ShEinkommensartId = m_sh_wbsl_einkommensart_ids[i];
              // A null dossier id or version becomes 0 here.
              m_shWbslEinkommen[i].ShDossierId = shDossierId.GetValueOrDefault();
              m_shWbslEinkommen[i].Version = version.GetValueOrDefault();
              // Only the entry with id 101 gets its flag set explicitly to null at creation.
              if (m_shWbslEinkommen[i].ShEinkommensartId == 101)
              {
                    m_shWbslEinkommen[i].InAbklaerung = null;
              }

              m_shWbslEinkommen[i].DbRow.DbObjectFactory = dbObjectFactory;
              m_shWbslEinkommenDbRow.Add(m_sh_wbsl_einkommensart_ids[i],
                                                      m_shWbslEinkommen[i].DbRow);           
                  
            }                        
                     
          return b_OK;                     
         }//Init     

        /// <summary>
        /// Clears InsDat on every entry; like Insert, Save and ChangeVersion it dereferences each
        /// slot without a null check, so Init must have run first.
        /// </summary>
        internal void SetNew()
        {
              for (int i = 0; i < m_sh_wbsl_einkommensart_ids.Length; i++)
            {
                m_shWbslEinkommen[i].InsDat = null;
            }
        }


	/// <summary>
	/// The same id list bounds the query, so only the income types this class manages are read for
	/// the given dossier and version.
	/// </summary>
	internal void Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version)
        {
             m_shWbslEinkommen = EntityHelper.CopyValues(m_shWbslEinkommen,
                    dbObjectFactory.ReadTypedEntityList<ShWbslEinkommen>(
                            ShWbslEinkommenRepository.GetSQLStatementAllShWbslEinkommen(shDossierId,
                                                                                         version,
                                                                                         m_sh_wbsl_einkommensart_ids)));
        }

        internal void Insert(int shDossierId, int version)
        {
             
            for (int i = 0; i < m_sh_wbsl_einkommensart_ids.Length; i++)
            {
                m_shWbslEinkommen[i].ShDossierId = shDossierId;
                m_shWbslEinkommen[i].Version = version;
            }
           
        }

        internal bool Save(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
        {
            bool b_OK = true;

            for (int i = 0; i < m_sh_wbsl_einkommensart_ids.Length; i++)
            {
                // The &= operator does not short-circuit, so every entry is saved even after one
                // fails, and the result is false if any single save returned false.
                b_OK &= m_shWbslEinkommen[i].Save(dbObjectFactory, dbTransaction, false);
            }

            return b_OK;
        }

        internal void ChangeVersion(int nVersion)
        {
            for (int i = 0; i < m_sh_wbsl_einkommensart_ids.Length; i++)
            {
                m_shWbslEinkommen[i].Version = nVersion;
            }
        }

        /// <summary>
        /// Sets the flag to null on every non-null entry; calling SetDefaultForEmptyEinkommen
        /// afterwards turns all of them to 2.
        /// </summary>
        public void ResetEinkommen()
        {
            for (int i = 0; i < m_sh_wbsl_einkommensart_ids.Length; i++)
            {
                if (m_shWbslEinkommen[i] != null)
                {
                    m_shWbslEinkommen[i].InAbklaerung = null;
                }
            }
        }

        /// <param name="zuDeaktivierendeEinkommensarten">Die ShEinkommensartId der Abklaerung</param>
        /// <returns>Indikator ob etwas im Startzustand war</returns>
        public bool ChangeEinkommen(int[] zuDeaktivierendeEinkommensarten)
        {
            // Returns true only if at least one entry had flag 1. Every non-null entry whose type
            // id is in the given list ends up with the flag cleared.
            bool retVal = false;
            for (int i = 0; i < m_sh_wbsl_einkommensart_ids.Length; i++)
            {
                if (m_shWbslEinkommen[i] != null
                    && Array.IndexOf(zuDeaktivierendeEinkommensarten, m_shWbslEinkommen[i].ShEinkommensartId) >= 0)
                {
                    // Example: for ids {101, 102}, where 101 has flag 1 and 102 has flag 2, the
                    // method returns true and leaves both null; entries whose id is not in the
                    // list keep their flag.
                    if (m_shWbslEinkommen[i].InAbklaerung == 1)
                    {
                        retVal = true;
                    }
                    m_shWbslEinkommen[i].InAbklaerung = null;
                }
            }
            return retVal;
        }

        public void SetDefaultForEmptyEinkommen()
        {
            for (int i = 0; i < m_sh_wbsl_einkommensart_ids.Length; i++)
            {
                if (m_shWbslEinkommen[i] != null)
                {
                    // Only a missing flag is replaced; a 1 or any other value set earlier is kept.
                    if (!m_shWbslEinkommen[i].InAbklaerung.HasValue)
                    {
                        m_shWbslEinkommen[i].InAbklaerung = 2;
                    }
                    
                }
            }
        }
	}
        //*************************************
}
