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
	/// The needs of the budget of one dossier version: one entry per need type (bedarfsart_id; BEDARFSART_SANKTIONEN holds the sanctions), in the order of the id table.
	/// </summary>
	public class ShBedarfList
	{
		private const int BEDARFSART_SANKTIONEN = 13;

		private static int[] m_ids = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, BEDARFSART_SANKTIONEN };

		private ShBedarf[] m_entries = new ShBedarf[m_ids.Length];

		private Dictionary<int, CDbRow> m_dbRow = new Dictionary<int, CDbRow>();

		/// <summary>
		/// The entries' rows keyed by need type (bedarfsart_id; BEDARFSART_SANKTIONEN holds the sanctions); each is the same object as the entry's DbRow.
		/// </summary>
		public Dictionary<int, CDbRow> DbRow
		{
			get { return m_dbRow; }
		}

		public ShBedarf[] ShBedarf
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
				m_entries[i] = new ShBedarf();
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
			foreach (ShBedarf entry in m_entries)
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
				dbObjectFactory.ReadTypedEntityList<ShBedarf>(ShBedarfRepository.GetSQLStatementAllShBedarf(shDossierId, version, m_ids)));
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (ShBedarf entry in m_entries)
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
			foreach (ShBedarf entry in m_entries)
			{
				b_OK &= entry.Save(dbObjectFactory, dbTransaction, false);
			}
			return b_OK;
		}

		internal void ChangeVersion(int nVersion)
		{
			foreach (ShBedarf entry in m_entries)
			{
				entry.Version = nVersion;
			}
		}

		/// <summary>
		/// Gross need: sum of the positive amounts of every need type except the sanctions.
		/// </summary>
		internal double GetBedarf()
		{
			return m_entries.Where(e => e.BedarfsartId != BEDARFSART_SANKTIONEN && e.Betrag > 0.0).Sum(e => e.Betrag).Value;
		}

		/// <summary>
		/// The sanctions (reductions), when positive; else 0.
		/// </summary>
		internal double GetSanktionen()
		{
			return m_entries.Where(e => e.BedarfsartId == BEDARFSART_SANKTIONEN && e.Betrag > 0.0).Sum(e => e.Betrag).Value;
		}
	}
}
