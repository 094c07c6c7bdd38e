using System.Linq;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The applicant's needs in the Jura variant of one dossier version: one entry per need type (bedarfsart_id, the COD_BEDARFSART codes), in the order of the id table.
	/// </summary>
	public class AntragstellerBedarfListJura : DossierIdList<AntragstellerBedarfJura>
	{
		public AntragstellerBedarfListJura()
			: base(new int[] { 1, 2, 3 }, AntragstellerBedarfJuraRepository.GetSQLStatementAllAntragstellerBedarfJura,
				(e, id) => e.BedarfsartId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
		}

		/// <summary>
		/// Sum of the positive amounts of one need type; 0 when there is none.
		/// </summary>
		private double GetBetrag(COD_BEDARFSART bedarfsart)
		{
			return m_entries.Where(e => e.BedarfsartId == (int)bedarfsart && e.Betrag > 0.0).Sum(e => e.Betrag).Value;
		}

		/// <summary>
		/// Subsistence needs (EFB).
		/// </summary>
		internal double GetEFB()
		{
			return GetBetrag(COD_BEDARFSART.EXISTENZBEDARF);
		}

		/// <summary>
		/// Rent (MIZ).
		/// </summary>
		internal double GetMIZ()
		{
			return GetBetrag(COD_BEDARFSART.MIETZINS);
		}

		/// <summary>
		/// IZU.
		/// </summary>
		internal double GetIZU()
		{
			return GetBetrag(COD_BEDARFSART.IZU);
		}
	}
}
