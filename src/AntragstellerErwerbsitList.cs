using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The applicant's work situations of one dossier version: one entry per position (indx), in the order of the id table.
	/// </summary>
	public class AntragstellerErwerbsitList : DossierIdList<AntragstellerErwerbsit>
	{
		public AntragstellerErwerbsitList()
			: base(new int[] { 1, 2, 3 }, AntragstellerErwerbsituationRepository.GetSQLStatementAllAntragstellerErwerbsituationen,
				(e, id) => e.Indx = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
		}

		public AntragstellerErwerbsit[] AntragstellerErwerbsituation
		{
			get { return (AntragstellerErwerbsit[])m_entries; }
		}
	}
}
