using System.Linq;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The applicant's needs of one dossier version: one entry per need type (bedarfsart_id, the COD_BEDARFSART codes), in the order of the id table.
	/// </summary>
	public class AntragstellerBedarfList : DossierIdList<AntragstellerBedarf>
	{
		public AntragstellerBedarfList()
			: base(new int[] { 1, 2, 3 }, AntragstellerBedarfRepository.GetSQLStatementAllAntragstellerBedarf,
				(e, id) => e.BedarfsartId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
		}

		public AntragstellerBedarf[] AntragstellerBedarf
		{
			get { return (AntragstellerBedarf[])m_entries; }
		}

		/// <summary>
		/// Sum of the positive subsistence needs (EFB); 0 when there is none.
		/// </summary>
		internal double GetEFB()
		{
			return m_entries.Where(e => e.BedarfsartId == (int)COD_BEDARFSART.EXISTENZBEDARF && e.Betrag > 0.0).Sum(e => e.Betrag).Value;
		}
	}
}
