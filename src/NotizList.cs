using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The notes of one dossier version (notiz), one entry per stored row.
	/// </summary>
	public class NotizList : DossierStoredList<Notiz>
	{
		public NotizList()
			: base(BoNotiz.GetNotizenIds, (e, id) => e.NotizId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
		}
	}
}
