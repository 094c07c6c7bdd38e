using System;
using System.Linq;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// The applicant's incomes of one dossier version: one entry per income type (einkommensart_id; COD_EINKOMMENSART.HAUPTEINKOMMEN is the main income, the codes above it additional incomes), in the order of the id table.
	/// </summary>
	public class AntragstellerEinkommenList : DossierIdList<AntragstellerEinkommen>
	{
		public AntragstellerEinkommenList()
			: base(new int[] { 1, 2, 3, 4, 5 }, AntragstellerEinkommenRepository.GetSQLStatementAllAntragstellerEinkommen,
				(e, id) => e.EinkommensartId = id, (e, id) => e.ShDossierId = id, (e, v) => e.Version = v, e => e.InsDat = null)
		{
		}

		public AntragstellerEinkommen[] AntragstellerEinkommen
		{
			get { return (AntragstellerEinkommen[])m_entries; }
		}

		/// <summary>
		/// Builds one fresh entry per id; a null dossier id or version becomes 0. Always true. The entity
		/// layer raises no change events, so einkommenBetragChanged has nothing to be attached to.
		/// </summary>
		internal bool Init(CDbObjectFactory dbObjectFactory, EventHandler einkommenBetragChanged, int? shDossierId, int? version)
		{
			return Init(dbObjectFactory, shDossierId, version);
		}

		/// <summary>
		/// The main income, when it is positive and counted (InAbklaerung 1); else 0.
		/// </summary>
		internal double GetErwerbseinkommenBetrag()
		{
			return m_entries.Where(e => e.EinkommensartId == (int)COD_EINKOMMENSART.HAUPTEINKOMMEN && e.Betrag > 0.0 && e.InAbklaerung == 1).Sum(e => e.Betrag).Value;
		}

		/// <summary>
		/// Sum of the additional incomes (codes above the main income) that are positive and counted.
		/// </summary>
		internal double GetZusatzEinkommenBetrag()
		{
			return m_entries.Where(e => e.EinkommensartId > (int)COD_EINKOMMENSART.HAUPTEINKOMMEN && e.Betrag > 0.0 && e.InAbklaerung == 1).Sum(e => e.Betrag).Value;
		}
	}
}
