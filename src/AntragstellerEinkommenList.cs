using System;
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
	/// The applicant's incomes of one dossier version: one entry per income type (einkommensart_id; COD_EINKOMMENSART.HAUPTEINKOMMEN is the main income, the codes above it additional incomes), in the order of the id table.
	/// </summary>
	public class AntragstellerEinkommenList
	{
		private static int[] m_ids = new int[] { 1, 2, 3, 4, 5 };

		private AntragstellerEinkommen[] m_entries = new AntragstellerEinkommen[m_ids.Length];

		private Dictionary<int, CDbRow> m_dbRow = new Dictionary<int, CDbRow>();

		/// <summary>
		/// The entries' rows keyed by income type (einkommensart_id; COD_EINKOMMENSART.HAUPTEINKOMMEN is the main income, the codes above it additional incomes); each is the same object as the entry's DbRow.
		/// </summary>
		public Dictionary<int, CDbRow> DbRow
		{
			get { return m_dbRow; }
			set { m_dbRow = value; }
		}

		public AntragstellerEinkommen[] AntragstellerEinkommen
		{
			get { return m_entries; }
		}

		/// <summary>
		/// Builds one fresh entry per id; a null dossier id or version becomes 0. Always true. The entity
		/// layer raises no change events, so einkommenBetragChanged has nothing to be attached to.
		/// </summary>
		internal bool Init(CDbObjectFactory dbObjectFactory, EventHandler einkommenBetragChanged, int? shDossierId, int? version)
		{
			m_dbRow.Clear();
			for (int i = 0; i < m_ids.Length; i++)
			{
				m_entries[i] = new AntragstellerEinkommen();
				m_entries[i].EinkommensartId = m_ids[i];
				m_entries[i].ShDossierId = shDossierId.GetValueOrDefault();
				m_entries[i].Version = version.GetValueOrDefault();
				m_entries[i].DbRow.DbObjectFactory = dbObjectFactory;
				m_dbRow.Add(m_ids[i], m_entries[i].DbRow);
			}
			return true;
		}

		internal void SetNew()
		{
			foreach (AntragstellerEinkommen entry in m_entries)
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
				dbObjectFactory.ReadTypedEntityList<AntragstellerEinkommen>(AntragstellerEinkommenRepository.GetSQLStatementAllAntragstellerEinkommen(shDossierId, version, m_ids)));
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (AntragstellerEinkommen entry in m_entries)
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
			foreach (AntragstellerEinkommen entry in m_entries)
			{
				b_OK &= entry.Save(dbObjectFactory, dbTransaction, false);
			}
			return b_OK;
		}

		internal void ChangeVersion(int nVersion)
		{
			foreach (AntragstellerEinkommen entry in m_entries)
			{
				entry.Version = nVersion;
			}
		}

		/// <summary>
		/// The main income, when it is positive and counted (InAbklaerung 1); else 0.
		/// </summary>
		internal double GetErwerbseinkommenBetrag()
		{
			return m_entries.Where(e => e.EinkommensartId == (int)COD_EINKOMMENSART.HAUPTEINKOMMEN && e.Betrag > 0.0 && e.InAbklaerung == 1).Sum(e => e.Betrag).Value;
		}

		/// <summary>
		/// Sum of the additional incomes (codes above the main income) that are positive and counted.
		/// </summary>
		internal double GetZusatzEinkommenBetrag()
		{
			return m_entries.Where(e => e.EinkommensartId > (int)COD_EINKOMMENSART.HAUPTEINKOMMEN && e.Betrag > 0.0 && e.InAbklaerung == 1).Sum(e => e.Betrag).Value;
		}
	}
}
