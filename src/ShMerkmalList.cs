using Concevis.Data.Common;
using SOSTAT.Entities.Model;

namespace SOSTAT.Services
{
	/// <summary>
	/// The characteristics (WBSL) of one dossier version: one entry per characteristic (merkmal_id), in the
	/// order of the id table. A characteristic applies when its row exists; an entry marked Deleted stands
	/// for one that does not apply. Load keys the entries to the dossier version and reads each entry's row.
	/// </summary>
	public class ShMerkmalList : DossierIdList<ShMerkmal>
	{
		public ShMerkmalList()
			: base(new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, null, (e, id) => e.MerkmalId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
			m_deletesMarked = m_renewsDeleted = true;
		}

		/// <summary>
		/// Builds one fresh entry per id, none applying (Deleted). The dossier key is set by Load or Insert.
		/// Always true.
		/// </summary>
		internal bool Init(CDbObjectFactory dbObjectFactory)
		{
			return Create(dbObjectFactory, false, 0, 0);
		}
	}
}
