using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The plausibility messages of one dossier version (sh_dossier_plausi), one entry per stored row.
	/// </summary>
	public class ShDossierPlausiList : DossierStoredList<ShDossierPlausi>
	{
		public ShDossierPlausiList()
			: base(BoPlausi.GetPlausiIds, (e, id) => e.PlausimeldungId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
		}
	}
}
