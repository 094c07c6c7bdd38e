using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The appointments of one dossier version (sh_dossier_termin), one entry per stored row.
	/// </summary>
	public class ShDossierTerminList : DossierStoredList<ShDossierTermin>
	{
		public ShDossierTerminList()
			: base(BoTermin.GetTerminIds, (e, id) => e.TerminId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
		}
	}
}
