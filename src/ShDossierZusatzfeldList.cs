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
	/// The values of the additional fields of one dossier version: one entry per field defined in table
	/// zusatzfeld.
	/// </summary>
	public class ShDossierZusatzfeldList
	{
		private int[] m_ids = new int[0];

		private ShDossierZusatzfeld[] m_entries = new ShDossierZusatzfeld[0];

		private Dictionary<int, CDbRow> m_dbRow = new Dictionary<int, CDbRow>();

		/// <summary>
		/// The entries' rows keyed by zusatzfeld_id; each is the same object as the entry's DbRow.
		/// </summary>
		public Dictionary<int, CDbRow> DbRow
		{
			get { return m_dbRow; }
			set { m_dbRow = value; }
		}

		/// <summary>
		/// Builds one fresh entry per defined field (none without a factory); a null dossier id or version
		/// becomes 0. Always true.
		/// </summary>
		internal bool Init(CDbObjectFactory dbObjectFactory, int? shDossierId, int? version)
		{
			m_dbRow.Clear();
			m_ids = dbObjectFactory == null ? new int[0] : new ZusatzfeldRepository(dbObjectFactory).GetAll().Select(z => z.ZusatzfeldId).ToArray();
			m_entries = new ShDossierZusatzfeld[m_ids.Length];
			for (int i = 0; i < m_ids.Length; i++)
			{
				m_entries[i] = new ShDossierZusatzfeld();
				m_entries[i].ZusatzfeldId = m_ids[i];
				m_entries[i].ShDossierId = shDossierId.GetValueOrDefault();
				m_entries[i].Version = version.GetValueOrDefault();
				m_entries[i].DbRow.DbObjectFactory = dbObjectFactory;
				m_dbRow.Add(m_ids[i], m_entries[i].DbRow);
			}
			return true;
		}

		internal void SetNew()
		{
			foreach (ShDossierZusatzfeld entry in m_entries)
			{
				entry.InsDat = null;
			}
		}

		/// <summary>
		/// Copies the stored rows into the entries with the same field id; entries without a row stay new.
		/// </summary>
		internal void Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version)
		{
			// With no field defined the IN list would be empty, which is no valid SQL.
			if (m_ids.Length > 0)
			{
				m_entries = EntityHelper.CopyValues(m_entries,
					dbObjectFactory.ReadTypedEntityList<ShDossierZusatzfeld>(ZusatzfeldRepository.GetSQLStatementAllShDossierZusatzfelder(shDossierId, version, m_ids)));
			}
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (ShDossierZusatzfeld entry in m_entries)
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
			foreach (ShDossierZusatzfeld entry in m_entries)
			{
				b_OK &= entry.Save(dbObjectFactory, dbTransaction, false);
			}
			return b_OK;
		}

		internal void ChangeVersion(int nVersion)
		{
			foreach (ShDossierZusatzfeld entry in m_entries)
			{
				entry.Version = nVersion;
			}
		}
	}
}
