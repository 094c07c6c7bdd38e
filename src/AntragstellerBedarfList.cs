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
	/// The applicant's needs of one dossier version: one entry per need type (bedarfsart_id, the COD_BEDARFSART codes), in the order of the id table.
	/// </summary>
	public class AntragstellerBedarfList
	{
		private static int[] m_ids = new int[] { 1, 2, 3 };

		private AntragstellerBedarf[] m_entries = new AntragstellerBedarf[m_ids.Length];

		private Dictionary<int, CDbRow> m_dbRow = new Dictionary<int, CDbRow>();

		/// <summary>
		/// The entries' rows keyed by need type (bedarfsart_id, the COD_BEDARFSART codes); each is the same object as the entry's DbRow.
		/// </summary>
		public Dictionary<int, CDbRow> DbRow
		{
			get { return m_dbRow; }
			set { m_dbRow = value; }
		}

		public AntragstellerBedarf[] AntragstellerBedarf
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
				m_entries[i] = new AntragstellerBedarf();
				m_entries[i].BedarfsartId = m_ids[i];
				m_entries[i].ShDossierId = shDossierId.GetValueOrDefault();
				m_entries[i].Version = version.GetValueOrDefault();
				m_entries[i].DbRow.DbObjectFactory = dbObjectFactory;
				m_dbRow.Add(m_ids[i], m_entries[i].DbRow);
			}
			return true;
		}

		internal void SetNew()
		{
			foreach (AntragstellerBedarf entry in m_entries)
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
				dbObjectFactory.ReadTypedEntityList<AntragstellerBedarf>(AntragstellerBedarfRepository.GetSQLStatementAllAntragstellerBedarf(shDossierId, version, m_ids)));
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (AntragstellerBedarf entry in m_entries)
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
			foreach (AntragstellerBedarf entry in m_entries)
			{
				b_OK &= entry.Save(dbObjectFactory, dbTransaction, false);
			}
			return b_OK;
		}

		internal void ChangeVersion(int nVersion)
		{
			foreach (AntragstellerBedarf entry in m_entries)
			{
				entry.Version = nVersion;
			}
		}

		/// <summary>
		/// Sum of the positive subsistence needs (EFB); 0 when there is none.
		/// </summary>
		internal double GetEFB()
		{
			return m_entries.Where(e => e.BedarfsartId == (int)COD_BEDARFSART.EXISTENZBEDARF && e.Betrag > 0.0).Sum(e => e.Betrag).Value;
		}
	}
}
