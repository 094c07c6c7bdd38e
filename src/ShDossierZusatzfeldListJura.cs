using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The values of the Jura additional fields of one dossier version: one entry per field that
	/// ZusatzfeldRepository.GetAllJuraZusatzfelder returns.
	/// </summary>
	public class ShDossierZusatzfeldListJura
	{
		private ShDossierZusatzfeldJura[] m_entries = new ShDossierZusatzfeldJura[0];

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
		/// Builds one fresh entry per Jura field (none without a factory); a null dossier id or version
		/// becomes 0. Always true.
		/// </summary>
		internal bool Init(CDbObjectFactory dbObjectFactory, int? shDossierId, int? version)
		{
			m_dbRow.Clear();
			int[] ids = dbObjectFactory == null ? new int[0] : new ZusatzfeldRepository(dbObjectFactory).GetAllJuraZusatzfelder().Select(z => z.ZusatzfeldId).ToArray();
			m_entries = new ShDossierZusatzfeldJura[ids.Length];
			for (int i = 0; i < ids.Length; i++)
			{
				m_entries[i] = new ShDossierZusatzfeldJura();
				m_entries[i].ZusatzfeldId = ids[i];
				m_entries[i].ShDossierId = shDossierId.GetValueOrDefault();
				m_entries[i].Version = version.GetValueOrDefault();
				m_entries[i].DbRow.DbObjectFactory = dbObjectFactory;
				m_dbRow.Add(ids[i], m_entries[i].DbRow);
			}
			return true;
		}

		internal void SetNew()
		{
			foreach (ShDossierZusatzfeldJura entry in m_entries)
			{
				entry.InsDat = null;
			}
		}

		/// <summary>
		/// Reads each entry's row by its key; entries without a row stay new.
		/// </summary>
		internal void Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version)
		{
			foreach (ShDossierZusatzfeldJura entry in m_entries)
			{
				entry.ShDossierId = shDossierId;
				entry.Version = version;
				entry.DbRow.DbObjectFactory = dbObjectFactory;
				entry.DbRow.SelectDb();
			}
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (ShDossierZusatzfeldJura entry in m_entries)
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
			foreach (ShDossierZusatzfeldJura entry in m_entries)
			{
				b_OK &= entry.Save(dbObjectFactory, dbTransaction, false);
			}
			return b_OK;
		}

		internal void ChangeVersion(int nVersion)
		{
			foreach (ShDossierZusatzfeldJura entry in m_entries)
			{
				entry.Version = nVersion;
			}
		}
	}
}
