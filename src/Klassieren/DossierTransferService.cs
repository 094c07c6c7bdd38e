using Concevis.Data.Common;
using SOSTAT.Services.Interfaces;
using System.Data.Common;
using System.Linq;

namespace SOSTAT.Services.Klassieren
{
	/// <summary>
	/// Dossier Transfer Service class
	/// </summary>
	public class DossierTransferService : IDossierTransfer
	{
		private CDbObjectFactory m_dbObjectFactory = null;
		private DbTransaction m_dbTransaction = null;

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="dbObjectFactory"></param>
		/// <param name="dbTransaction"></param>
		public DossierTransferService(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
		{
			m_dbObjectFactory = dbObjectFactory;
			m_dbTransaction = dbTransaction;
		}

		/// <summary>
		/// Transfer
		/// </summary>
		/// <param name="shDossierEx"></param>
		/// <param name="nExportjahr"></param>
		/// <param name="bDeleteAuszahlungen"></param>
		/// <param name="dbTransaction"></param>
		/// <returns></returns>
		public bool Transfer(ShDossierEx shDossierEx, int nExportjahr, bool bDeleteAuszahlungen, DbTransaction dbTransaction)
		{
			bool bRetVal = true;

			try
			{
				// 1)
				shDossierEx.Bearbeitet = 0;

				// 2) Zusätzlich zum manuellen Löschen der Auszahlungen sollten die Felder in ShDossier und uePersonalbv gelöscht werden
				if (bDeleteAuszahlungen)
				{
					this.DeleteAuszahlungenForTransfer(shDossierEx);
				}

				// 3)
				shDossierEx.Jahr = nExportjahr + 1;

				// 4)
				int? newShLeistungsartId = shDossierEx.GetNewShLeistungsartFromAufenthaltStatus(shDossierEx.Jahr);
				if (newShLeistungsartId != null)
				{
					shDossierEx.ShLeistungsartId = newShLeistungsartId;
				}

				// 5) Save all
				bRetVal = shDossierEx.SaveAll(m_dbObjectFactory, dbTransaction, false, false);
			}
			catch (System.Exception ex)
			{
				Concevis.Diagnostics.CTrace.TraceException(ex.StackTrace, ex.Message, "");
				bRetVal = false;
			}

			return bRetVal;
		}

		/// <summary>
		/// Delete fields related with Auszahlungen
		/// </summary>
		/// <param name="shDossierEx"></param>
		private void DeleteAuszahlungenForTransfer(ShDossierEx shDossierEx)
		{
			// Felder in sh_dossier werden genullt
			shDossierEx.BetragTotAuszahlungen = null;
			shDossierEx.BetragTotAuszKrankheit = null;
			shDossierEx.BetragAusbezahltElBund = null;
			shDossierEx.BetragAusbezBeihilfeKanton = null;
			shDossierEx.BetragAusbezZuschussGem = null;

			// Auszahlugen des jeweiligen Jahres werden gelöscht.
			foreach (var auszMonat in shDossierEx.AuszahlungMonatList)
			{
				auszMonat.Betrag = null;
			}

			// Felder in uePersonAlbv werden genullt
			shDossierEx.AntragstellerAlbv.BetragTotAuszahlungen = null;
			var ueList = shDossierEx.UePersonList.Select(UePersonenEx => UePersonenEx.UePersonAlbv).ToList();
			foreach (var ue in ueList)
			{
				ue.BetragTotAuszahlungen = null;
			}
		}
	}
}
