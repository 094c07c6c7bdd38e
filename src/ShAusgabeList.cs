using System.Collections.Generic;
using System.Data.Common;
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The expenses of one dossier version: one entry per expense type (ausgabeart_id), in the order of the id table.
	/// </summary>
	public class ShAusgabeList
	{
		private static int[] m_ids = new int[] { 1, 2, 3, 4, 5 };

		private ShAusgabe[] m_entries = new ShAusgabe[m_ids.Length];

		private Dictionary<int, CDbRow> m_dbRow = new Dictionary<int, CDbRow>();

		/// <summary>
		/// The entries' rows keyed by expense type (ausgabeart_id); each is the same object as the entry's DbRow.
		/// </summary>
		public Dictionary<int, CDbRow> DbRow
		{
			get { return m_dbRow; }
			set { m_dbRow = value; }
		}

		public ShAusgabe[] ShAusgabe
		{
			get { return m_entries; }
		}

		/// <summary>
		/// Builds one fresh entry per id; a null dossier id or version becomes 0. Always true.
		/// </summary>
		internal bool Init(CDbObjectFactory dbObjectFactory, int? shDossierId, int? version)
		{
			m_dbRow.Clear();
			for (int i = 0; i < m_ids.Length; i++)
			{
				m_entries[i] = new ShAusgabe();
				m_entries[i].AusgabeartId = m_ids[i];
				m_entries[i].ShDossierId = shDossierId.GetValueOrDefault();
				m_entries[i].Version = version.GetValueOrDefault();
				m_entries[i].DbRow.DbObjectFactory = dbObjectFactory;
				m_dbRow.Add(m_ids[i], m_entries[i].DbRow);
			}
			return true;
		}

		internal void SetNew()
		{
			foreach (ShAusgabe entry in m_entries)
			{
				entry.InsDat = null;
			}
		}

		/// <summary>
		/// Copies the stored rows into the entries with the same id; entries without a row stay new.
		/// </summary>
		internal void Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version)
		{
			m_entries = EntityHelper.CopyValues(m_entries,
				dbObjectFactory.ReadTypedEntityList<ShAusgabe>(ShAusgabeRepository.GetSQLStatementAllShAusgaben(shDossierId, version, m_ids)));
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (ShAusgabe entry in m_entries)
			{
				entry.ShDossierId = shDossierId;
				entry.Version = version;
			}
		}

		/// <summary>
		/// Saves every entry (insert or update); false if any save failed.
		/// </summary>
		internal bool Save(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
		{
			bool b_OK = true;
			foreach (ShAusgabe entry in m_entries)
			{
				b_OK &= entry.Save(dbObjectFactory, dbTransaction, false);
			}
			return b_OK;
		}

		internal void ChangeVersion(int nVersion)
		{
			foreach (ShAusgabe entry in m_entries)
			{
				entry.Version = nVersion;
			}
		}
	}
}
