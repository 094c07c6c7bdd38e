using System.Collections.Generic;
using System.Data.Common;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The notes of one dossier version (notiz), one entry per stored row.
	/// </summary>
	public class NotizList
	{
		private List<Notiz> m_entries = new List<Notiz>();

		/// <summary>
		/// Only empties the list: a new dossier has no notes yet, and a stored one gets them from Load.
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
			foreach (int nId in BoNotiz.GetNotizenIds(shDossierId, version, dbObjectFactory))
			{
				Notiz entry = new Notiz();
				entry.ShDossierId = shDossierId;
				entry.Version = version;
				entry.NotizId = nId;
				entry.DbRow.DbObjectFactory = dbObjectFactory;
				bOK &= entry.DbRow.SelectDb();
				m_entries.Add(entry);
			}
			return bOK;
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (Notiz entry in m_entries)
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
			foreach (Notiz entry in m_entries)
			{
				bOK &= entry.Save(dbObjectFactory, dbTransaction, false);
			}
			return bOK;
		}

		internal void SetNew()
		{
			foreach (Notiz entry in m_entries)
			{
				entry.InsDat = null;
			}
		}

		internal void ChangeVersion(int nVersion)
		{
			foreach (Notiz entry in m_entries)
			{
				entry.Version = nVersion;
			}
		}
	}
}
