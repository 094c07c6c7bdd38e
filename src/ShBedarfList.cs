using System.Linq;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The needs of the budget of one dossier version: one entry per need type (bedarfsart_id; BEDARFSART_SANKTIONEN holds the sanctions), in the order of the id table.
	/// </summary>
	public class ShBedarfList : DossierIdList<ShBedarf>
	{
		private const int BEDARFSART_SANKTIONEN = 13;

		public ShBedarfList()
			: base(new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, BEDARFSART_SANKTIONEN }, ShBedarfRepository.GetSQLStatementAllShBedarf,
				(e, id) => e.BedarfsartId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
		}

		public ShBedarf[] ShBedarf
		{
			get { return (ShBedarf[])m_entries; }
		}

		/// <summary>
		/// Gross need: sum of the positive amounts of every need type except the sanctions.
		/// </summary>
		internal double GetBedarf()
		{
			return m_entries.Where(e => e.BedarfsartId != BEDARFSART_SANKTIONEN && e.Betrag > 0.0).Sum(e => e.Betrag).Value;
		}

		/// <summary>
		/// The sanctions (reductions), when positive; else 0.
		/// </summary>
		internal double GetSanktionen()
		{
			return m_entries.Where(e => e.BedarfsartId == BEDARFSART_SANKTIONEN && e.Betrag > 0.0).Sum(e => e.Betrag).Value;
		}
	}
}
