using System.Collections.Generic;
using System.Data.Common;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;

namespace SOSTAT.Services
{
	/// <summary>
	/// The characteristics (WBSL) of one dossier version: one entry per characteristic (merkmal_id), in the
	/// order of the id table. A characteristic applies when its row exists; an entry marked Deleted stands
	/// for one that does not apply.
	/// </summary>
	public class ShMerkmalList
	{
		private static int[] m_ids = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		private ShMerkmal[] m_entries = new ShMerkmal[m_ids.Length];

		private Dictionary<int, CDbRow> m_dbRow = new Dictionary<int, CDbRow>();

		/// <summary>
		/// The entries' rows keyed by merkmal_id; each is the same object as the entry's DbRow.
		/// </summary>
		public Dictionary<int, CDbRow> DbRow
		{
			get { return m_dbRow; }
			set { m_dbRow = value; }
		}

		/// <summary>
		/// Builds one fresh entry per id, none applying (Deleted). The dossier key is set by Load or Insert.
		/// Always true.
		/// </summary>
		internal bool Init(CDbObjectFactory dbObjectFactory)
		{
			m_dbRow.Clear();
			for (int i = 0; i < m_ids.Length; i++)
			{
				m_entries[i] = new ShMerkmal();
				m_entries[i].MerkmalId = m_ids[i];
				m_entries[i].DbRow.DbObjectFactory = dbObjectFactory;
				m_entries[i].Deleted = true;
				m_dbRow.Add(m_ids[i], m_entries[i].DbRow);
			}
			return true;
		}

		internal void SetNew()
		{
			foreach (ShMerkmal entry in m_entries)
			{
				entry.InsDat = null;
			}
		}

		/// <summary>
		/// Keys the entries to the dossier version and reads each entry's row; an entry with a row applies.
		/// </summary>
		internal void Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version)
		{
			foreach (ShMerkmal entry in m_entries)
			{
				entry.ShDossierId = shDossierId;
				entry.Version = version;
				entry.DbRow.DbObjectFactory = dbObjectFactory;
				entry.Deleted = !entry.DbRow.SelectDb();
			}
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (ShMerkmal entry in m_entries)
			{
				entry.ShDossierId = shDossierId;
				entry.Version = version;
			}
		}

		/// <summary>
		/// Saves the applying entries and deletes the stored rows of entries marked Deleted, which then count
		/// as new again; false if any statement failed.
		/// </summary>
		internal bool Save(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
		{
			bool b_OK = true;
			foreach (ShMerkmal entry in m_entries)
			{
				if (!entry.Deleted)
				{
					b_OK &= entry.Save(dbObjectFactory, dbTransaction, false);
				}
				else if (!entry.IsNew)
				{
					bool bDeleted = entry.Delete(dbObjectFactory, dbTransaction);
					b_OK &= bDeleted;
					if (bDeleted)
					{
						entry.InsDat = null;
					}
				}
			}
			return b_OK;
		}

		internal void ChangeVersion(int nVersion)
		{
			foreach (ShMerkmal entry in m_entries)
			{
				entry.Version = nVersion;
			}
		}
	}
}
