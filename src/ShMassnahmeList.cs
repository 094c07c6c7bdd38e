using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The measures of one dossier version: one entry per measure (massnahme_id), in the order of the id table.
	/// A measure applies when its row exists; an entry marked Deleted stands for a measure that does not apply.
	/// </summary>
	public class ShMassnahmeList
	{
		private static int[] m_ids = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31 };

		private ShMassnahme[] m_entries = new ShMassnahme[m_ids.Length];

		private Dictionary<int, CDbRow> m_dbRow = new Dictionary<int, CDbRow>();

		/// <summary>
		/// The entries' rows keyed by measure (massnahme_id); each is the same object as the entry's DbRow.
		/// </summary>
		public Dictionary<int, CDbRow> DbRow
		{
			get { return m_dbRow; }
			set { m_dbRow = value; }
		}

		public ShMassnahme[] ShMassnahme
		{
			get { return m_entries; }
		}

		/// <summary>
		/// Builds one fresh entry per id, none applying (Deleted); a null dossier id or version becomes 0. Always true.
		/// </summary>
		internal bool Init(CDbObjectFactory dbObjectFactory, int? shDossierId, int? version)
		{
			m_dbRow.Clear();
			for (int i = 0; i < m_ids.Length; i++)
			{
				m_entries[i] = new ShMassnahme();
				m_entries[i].MassnahmeId = m_ids[i];
				m_entries[i].ShDossierId = shDossierId.GetValueOrDefault();
				m_entries[i].Version = version.GetValueOrDefault();
				m_entries[i].DbRow.DbObjectFactory = dbObjectFactory;
				m_entries[i].Deleted = true;
				m_dbRow.Add(m_ids[i], m_entries[i].DbRow);
			}
			return true;
		}

		internal void SetNew()
		{
			foreach (ShMassnahme entry in m_entries)
			{
				entry.InsDat = null;
			}
		}

		/// <summary>
		/// Copies the stored rows into the entries with the same id; entries without a row stay new and Deleted.
		/// </summary>
		internal void Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version)
		{
			List<ShMassnahme> stored = dbObjectFactory.ReadTypedEntityList<ShMassnahme>(ShMassnahmeRepository.GetSQLStatementAllShMassnahmen(shDossierId, version, m_ids));
			m_entries = EntityHelper.CopyValues(m_entries, stored);
			foreach (ShMassnahme entry in m_entries)
			{
				entry.Deleted = !stored.Any(m => m.MassnahmeId == entry.MassnahmeId);
			}
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (ShMassnahme entry in m_entries)
			{
				entry.ShDossierId = shDossierId;
				entry.Version = version;
			}
		}

		/// <summary>
		/// Saves the applying entries (insert or update) and deletes the stored rows of entries marked Deleted,
		/// which then count as new again; false if any statement failed.
		/// </summary>
		internal bool Save(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
		{
			bool b_OK = true;
			foreach (ShMassnahme entry in m_entries)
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
			foreach (ShMassnahme entry in m_entries)
			{
				entry.Version = nVersion;
			}
		}
	}
}
