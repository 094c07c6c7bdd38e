using System.Collections.Generic;
using System.Linq;
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The measures of one dossier version: one entry per measure (massnahme_id), in the order of the id table.
	/// A measure applies when its row exists; an entry marked Deleted stands for a measure that does not apply.
	/// </summary>
	public class ShMassnahmeList : DossierIdList<ShMassnahme>
	{
		public ShMassnahmeList()
			: base(new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31 }, ShMassnahmeRepository.GetSQLStatementAllShMassnahmen,
				(e, id) => e.MassnahmeId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
			m_deletesMarked = m_renewsDeleted = true;
		}

		public ShMassnahme[] ShMassnahme
		{
			get { return (ShMassnahme[])m_entries; }
		}

		/// <summary>
		/// Copies the stored rows into the entries with the same id; entries without a row stay new and Deleted.
		/// </summary>
		internal override void Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version)
		{
			List<ShMassnahme> stored = dbObjectFactory.ReadTypedEntityList<ShMassnahme>(m_sql(shDossierId, version, m_ids));
			m_entries = EntityHelper.CopyValues(ShMassnahme, stored);
			foreach (ShMassnahme entry in m_entries)
			{
				entry.Deleted = !stored.Any(m => m.MassnahmeId == entry.MassnahmeId);
			}
		}
	}
}
