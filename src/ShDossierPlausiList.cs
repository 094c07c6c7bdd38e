using System.Collections.Generic;
using System.Data.Common;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The plausibility messages of one dossier version (sh_dossier_plausi), one entry per stored row.
	/// </summary>
	public class ShDossierPlausiList
	{
		private List<ShDossierPlausi> m_entries = new List<ShDossierPlausi>();

		/// <summary>
		/// Only empties the list: a new dossier has no plausibility messages yet, and a stored one gets them from Load.
		/// Always true.
		/// </summary>
		internal bool Init(CDbObjectFactory dbObjectFactory, bool bIsNew)
		{
			m_entries.Clear();
			return true;
		}

		/// <summary>
		/// Reads every stored row of the dossier version; false if a row could not be read.
		/// </summary>
		internal bool Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version)
		{
			bool bOK = true;
			m_entries.Clear();
			foreach (int nId in BoPlausi.GetPlausiIds(shDossierId, version, dbObjectFactory))
			{
				ShDossierPlausi entry = new ShDossierPlausi();
				entry.ShDossierId = shDossierId;
				entry.Version = version;
				entry.PlausimeldungId = nId;
				entry.DbRow.DbObjectFactory = dbObjectFactory;
				bOK &= entry.DbRow.SelectDb();
				m_entries.Add(entry);
			}
			return bOK;
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (ShDossierPlausi entry in m_entries)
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
			bool bOK = true;
			foreach (ShDossierPlausi entry in m_entries)
			{
				bOK &= entry.Save(dbObjectFactory, dbTransaction, false);
			}
			return bOK;
		}

		internal void SetNew()
		{
			foreach (ShDossierPlausi entry in m_entries)
			{
				entry.InsDat = null;
			}
		}

		internal void ChangeVersion(int nVersion)
		{
			foreach (ShDossierPlausi entry in m_entries)
			{
				entry.Version = nVersion;
			}
		}
	}
}
