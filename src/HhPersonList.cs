using System.Collections;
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
	/// The household's persons of one dossier version; enumeration includes persons marked deleted.
	/// </summary>
	public class HhPersonList : IEnumerable<HhPerson>
	{
		private List<HhPerson> m_hhPersonen = new List<HhPerson>();

		public IEnumerator<HhPerson> GetEnumerator()
		{
			return m_hhPersonen.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Only empties the list. Always true.
		/// </summary>
		internal bool Init(CDbObjectFactory dbObjectFactory)
		{
			m_hhPersonen.Clear();
			return true;
		}

		/// <summary>
		/// Reads the stored persons; with none, the list stays as it is. Always true.
		/// </summary>
		internal bool Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version)
		{
			List<int> hhPersonenIds = BoHhPerson.GetHhPersonenIds(shDossierId, version, dbObjectFactory);
			if (hhPersonenIds.Count > 0)
			{
				m_hhPersonen = dbObjectFactory.ReadTypedEntityList<HhPerson>(BoHhPerson.GetSQLStatementAllHHPersonen(shDossierId, version, hhPersonenIds));
			}
			return true;
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (HhPerson hhPerson in m_hhPersonen)
			{
				hhPerson.ShDossierId = shDossierId;
				hhPerson.Version = version;
			}
		}

		/// <summary>
		/// Saves every person (insert or update) and deletes the stored rows of persons marked deleted;
		/// false if any statement failed.
		/// </summary>
		internal bool Save(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
		{
			bool bOK = true;
			foreach (HhPerson hhPerson in m_hhPersonen)
			{
				if (!hhPerson.Deleted)
				{
					bOK &= hhPerson.Save(dbObjectFactory, dbTransaction, false);
				}
				else if (!hhPerson.IsNew)
				{
					bOK &= hhPerson.Delete(dbObjectFactory, dbTransaction);
				}
			}
			return bOK;
		}

		internal void SetNew()
		{
			foreach (HhPerson hhPerson in m_hhPersonen)
			{
				hhPerson.InsDat = null;
			}
		}

		internal void ChangeVersion(int nVersion)
		{
			foreach (HhPerson hhPerson in m_hhPersonen)
			{
				hhPerson.Version = nVersion;
			}
		}

		/// <summary>
		/// Adds a new person with the next free id (one above the highest in the list, deleted persons
		/// included); for a new dossier the dossier key is left to Insert.
		/// </summary>
		internal HhPerson AddHhPerson(CDbObjectFactory dbObjectFactory, bool bIsNew, int? shDossierId, int version)
		{
			HhPerson hhPerson = new HhPerson();
			if (!bIsNew)
			{
				hhPerson.ShDossierId = shDossierId.Value;
				hhPerson.Version = version;
			}
			hhPerson.HhPersonId = m_hhPersonen.Select(p => p.HhPersonId).DefaultIfEmpty(0).Max() + 1;
			hhPerson.DbRow.DbObjectFactory = dbObjectFactory;
			m_hhPersonen.Add(hhPerson);
			return hhPerson;
		}
	}
}
