using System.Collections.Generic;
using System.Data.Common;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The appointments of one dossier version (sh_dossier_termin), one entry per stored row.
	/// </summary>
	public class ShDossierTerminList
	{
		private List<ShDossierTermin> m_entries = new List<ShDossierTermin>();

		/// <summary>
		/// Only empties the list: a new dossier has no appointments yet, and a stored one gets them from Load.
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
			foreach (int nId in BoTermin.GetTerminIds(shDossierId, version, dbObjectFactory))
			{
				ShDossierTermin entry = new ShDossierTermin();
				entry.ShDossierId = shDossierId;
				entry.Version = version;
				entry.TerminId = nId;
				entry.DbRow.DbObjectFactory = dbObjectFactory;
				bOK &= entry.DbRow.SelectDb();
				m_entries.Add(entry);
			}
			return bOK;
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (ShDossierTermin entry in m_entries)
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
			foreach (ShDossierTermin entry in m_entries)
			{
				bOK &= entry.Save(dbObjectFactory, dbTransaction, false);
			}
			return bOK;
		}

		internal void SetNew()
		{
			foreach (ShDossierTermin entry in m_entries)
			{
				entry.InsDat = null;
			}
		}

		internal void ChangeVersion(int nVersion)
		{
			foreach (ShDossierTermin entry in m_entries)
			{
				entry.Version = nVersion;
			}
		}
	}
}
