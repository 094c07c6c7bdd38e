using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The household's persons of one dossier version; enumeration includes persons marked deleted, and Save
	/// deletes their stored rows.
	/// </summary>
	public class HhPersonList : DossierRowList<HhPerson>, IEnumerable<HhPerson>
	{
		public HhPersonList()
			: base(new List<HhPerson>(), null, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
			m_deletesMarked = true;
		}

		public IEnumerator<HhPerson> GetEnumerator()
		{
			return m_entries.GetEnumerator();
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
			m_entries.Clear();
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
				m_entries = dbObjectFactory.ReadTypedEntityList<HhPerson>(BoHhPerson.GetSQLStatementAllHHPersonen(shDossierId, version, hhPersonenIds));
			}
			return true;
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
			hhPerson.HhPersonId = m_entries.Select(p => p.HhPersonId).DefaultIfEmpty(0).Max() + 1;
			hhPerson.DbRow.DbObjectFactory = dbObjectFactory;
			m_entries.Add(hhPerson);
			return hhPerson;
		}
	}
}
