using System.Linq;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The values of the additional fields of one dossier version: one entry per field defined in table
	/// zusatzfeld.
	/// </summary>
	public class ShDossierZusatzfeldList : DossierIdList<ShDossierZusatzfeld>
	{
		public ShDossierZusatzfeldList()
			: base(new int[0], ZusatzfeldRepository.GetSQLStatementAllShDossierZusatzfelder,
				(e, id) => e.ZusatzfeldId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
		}

		/// <summary>
		/// Init builds one entry per defined field (none without a factory).
		/// </summary>
		protected override int[] GetIds(CDbObjectFactory dbObjectFactory)
		{
			return dbObjectFactory == null ? new int[0] : new ZusatzfeldRepository(dbObjectFactory).GetAll().Select(z => z.ZusatzfeldId).ToArray();
		}
	}
}
