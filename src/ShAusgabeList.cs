using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The expenses of one dossier version: one entry per expense type (ausgabeart_id), in the order of the id table.
	/// </summary>
	public class ShAusgabeList : DossierIdList<ShAusgabe>
	{
		public ShAusgabeList()
			: base(new int[] { 1, 2, 3, 4, 5 }, ShAusgabeRepository.GetSQLStatementAllShAusgaben,
				(e, id) => e.AusgabeartId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
		}

		public ShAusgabe[] ShAusgabe
		{
			get { return (ShAusgabe[])m_entries; }
		}
	}
}
