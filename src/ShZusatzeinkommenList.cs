/*
 * Holds one additional-income entry for each of a fixed list of income type ids for a dossier and
 * version. Init creates the entries and records their database rows by id, Load replaces the array
 * from a query over the same ids, and Insert, ChangeVersion and Save apply dossier, version and
 * persistence to every entry. Two sums split the entries by id: ids 3 to 11 feed
 * GetBedarfsabhaengigeLeistung, the rest feed GetAnderesEinkommen. No method checks entries for
 * null, so Init has to run before any of them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Concevis.Data;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;
using Concevis.Data.Common.Entities;


namespace SOSTAT.Services 
{
    //**************************************************************************

   
	
    public class ShZusatzeinkommenList
	
	{

//----------

     public Dictionary<int, CDbRow> DbRow{
		get {
		    return m_shZusatzeinkommenDbRow;
		}
		set { 
			m_shZusatzeinkommenDbRow = value;
			}
		}


                      public ShZusatzeinkommen[] ShZusatzeinkommen        
                       {
                           get
                           {
                               return m_shZusatzeinkommen;
                           }
                       }



          /// <summary>
          /// Sized from the static id list, initialised before instance fields; slot i holds the
          /// entry for position i of that list once Init has run.
          /// </summary>
          private ShZusatzeinkommen[] m_shZusatzeinkommen = new ShZusatzeinkommen[m_sh_einkommensart_ids.Length];


                      private Dictionary<int, CDbRow> m_shZusatzeinkommenDbRow = new Dictionary<int, CDbRow>();

          /// <summary>
          /// Loops use this order by index, and the two sums below split these values into 3 to 11
          /// versus below 3 and above 11.
          /// </summary>
          private static int[] m_sh_einkommensart_ids = new int[] { 1, 2, 3, 4, 5, 6, 7, 9, 10, 11, 12, 13 };
                      
	internal bool Init(CDbObjectFactory dbObjectFactory, 
               int? shDossierId, 
               int? version)
        {
           bool b_OK = true;

            // Cleared so that running Init again does not hit a duplicate key in Dictionary.Add.
            m_shZusatzeinkommenDbRow.Clear();
            for (int i = 0; i < m_sh_einkommensart_ids.Length; i++)
            {
              m_shZusatzeinkommen[i] = new ShZusatzeinkommen();
              
              m_shZusatzeinkommen[i].ShEinkommensartId = m_sh_einkommensart_ids[i];
              // A null dossier id or version becomes 0 here.
              m_shZusatzeinkommen[i].ShDossierId = shDossierId.GetValueOrDefault();
              m_shZusatzeinkommen[i].Version = version.GetValueOrDefault();

              m_shZusatzeinkommen[i].DbRow.DbObjectFactory = dbObjectFactory;
              m_shZusatzeinkommenDbRow.Add(m_sh_einkommensart_ids[i],
                                                      m_shZusatzeinkommen[i].DbRow);           
                  
            }                        
                     
          return b_OK;                     
         }//Init     

        internal void SetNew()
        {
              for (int i = 0; i < m_sh_einkommensart_ids.Length; i++)
            {
                // Clears InsDat on every entry; throws if Init has not filled the array.
                m_shZusatzeinkommen[i].InsDat = null;
            }
        }


	internal void Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version)
        {
             // The query is limited to this class's id list for the given dossier and version.
             m_shZusatzeinkommen = EntityHelper.CopyValues(m_shZusatzeinkommen,
                    dbObjectFactory.ReadTypedEntityList<ShZusatzeinkommen>(
                            ShZusatzEinkommenRepository.GetSQLStatementAllShZusatzeinkommen(shDossierId,
                                                                                         version,
                                                                                         m_sh_einkommensart_ids)));
        }

        internal void Insert(int shDossierId, int version)
        {
             
            for (int i = 0; i < m_sh_einkommensart_ids.Length; i++)
            {
                m_shZusatzeinkommen[i].ShDossierId = shDossierId;
                m_shZusatzeinkommen[i].Version = version;
            }
           
        }

        internal bool Save(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
        {
            bool b_OK = true;

            for (int i = 0; i < m_sh_einkommensart_ids.Length; i++)
            {
                // The &= operator does not short-circuit, so every entry is saved even if an
                // earlier one fails, and any failure makes the result false.
                b_OK &= m_shZusatzeinkommen[i].Save(dbObjectFactory, dbTransaction, false);
            }

            return b_OK;
        }

        internal void ChangeVersion(int nVersion)
        {
            for (int i = 0; i < m_sh_einkommensart_ids.Length; i++)
            {
                m_shZusatzeinkommen[i].Version = nVersion;
            }
        }
        //InAbklaerung == 1 == Summe der BedarfsabhängigenLeistungen
        internal double GetBedarfsabhaengigeLeistung()
        {
            // Entries with a null or non-positive Betrag or a flag other than 1 are skipped; Sum
            // over nullable doubles ignores nulls and yields 0 when nothing matches, so Value
            // succeeds on an empty result. Example: id 4 with Betrag 200 and flag 1 plus id 9 with
            // Betrag 50 and flag 2 give 200.
            return (from e in m_shZusatzeinkommen
                    where e.ShEinkommensartId >= 3 &&
                        e.ShEinkommensartId <= 11 &&
                        e.Betrag > 0 && e.InAbklaerung == 1
                    select e.Betrag).Sum().Value;
        }

        internal double GetAnderesEinkommen()
        {
            // By operator precedence, ids 1 and 2 count whatever their Betrag or flag, while ids
            // 12 and 13 need a positive Betrag and flag 1. Example: id 1 with Betrag 100 and flag
            // 2, id 12 with 50 and flag 1, id 13 with 30 and flag 2 give 150.
            return (from e in m_shZusatzeinkommen
                    where e.ShEinkommensartId < 3 ||
                        (e.ShEinkommensartId > 11 &&
                        e.Betrag > 0  && e.InAbklaerung == 1)
                    select e.Betrag).Sum().Value;
        }

    }
    
    
}
