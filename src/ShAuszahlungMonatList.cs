using System.Collections;
using System.Collections.Generic;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The monthly payments of one dossier version: one entry per month (monat_id 1 to 12), in the order of the id table.
	/// </summary>
	public class ShAuszahlungMonatList : DossierIdList<ShAuszahlungMonat>, IEnumerable<ShAuszahlungMonat>
	{
		public ShAuszahlungMonatList()
			: base(new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }, ShAuszahlungMonatRepository.GetSQLStatementAllShAuszahlungenMonat,
				(e, id) => e.MonatId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
		}

		public ShAuszahlungMonat[] ShAuszahlungMonat
		{
			get { return (ShAuszahlungMonat[])m_entries; }
		}

		/// <summary>
		/// Clears the amount of every month; the rows are written on the next save.
		/// </summary>
		internal void Delete()
		{
			foreach (ShAuszahlungMonat entry in m_entries)
			{
				entry.Betrag = null;
			}
		}

		public IEnumerator<ShAuszahlungMonat> GetEnumerator()
		{
			return m_entries.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
