using System.Linq;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The values of the Jura additional fields of one dossier version: one entry per field that
	/// ZusatzfeldRepository.GetAllJuraZusatzfelder returns; Load reads each entry's row by its key.
	/// </summary>
	public class ShDossierZusatzfeldListJura : DossierIdList<ShDossierZusatzfeldJura>
	{
		public ShDossierZusatzfeldListJura()
			: base(new int[0], null, (e, id) => e.ZusatzfeldId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
		}

		/// <summary>
		/// Init builds one entry per Jura field (none without a factory).
		/// </summary>
		protected override int[] GetIds(CDbObjectFactory dbObjectFactory)
		{
			return dbObjectFactory == null ? new int[0] : new ZusatzfeldRepository(dbObjectFactory).GetAllJuraZusatzfelder().Select(z => z.ZusatzfeldId).ToArray();
		}
	}
}
