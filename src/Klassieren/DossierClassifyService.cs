/*
 * Copies, deletes and restores dossier versions inside a database transaction. Each public method
 * either joins the transaction passed to the constructor or, when m_dbTransaction is null, opens
 * its own connection and transaction. It then commits or rolls back at the end and sets the field
 * back to null, so the next call starts fresh. Classify reloads the stored dossier, renumbers it
 * to the requested version, replaces any existing row set of that version and saves it as new rows
 * together with its section mutations. Declassify moves a version back to 0, and Delete removes
 * one stored version. Exceptions are traced through CTrace and reported as false rather than
 * rethrown.
 */
using Concevis.Data.Common;
using Concevis.Diagnostics;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.Repository;
using System;
using System.Linq;
using System.Windows.Forms;
using SOSTAT.Services.Properties;

namespace SOSTAT.Services.Klassieren
{
	/// <summary>
	/// Service class to Classify and declassify dossier
	/// </summary>
	public class DossierClassifyService : IDossierClassify
	{
		private CDbObjectFactory m_dbObjectFactory = null;
		/// <summary>
		/// Shared by all three methods. A transaction supplied by the caller is used but never
		/// committed, rolled back or cleared here. A transaction opened by a method lives in this
		/// field only until that method returns.
		/// </summary>
		private System.Data.Common.DbTransaction m_dbTransaction = null;

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="dbObjectFactory"></param>
		public DossierClassifyService(CDbObjectFactory dbObjectFactory)
		{
			m_dbObjectFactory = dbObjectFactory;
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="dbObjectFactory"></param>
		/// <param name="dbTransaction"></param>
		public DossierClassifyService(CDbObjectFactory dbObjectFactory, System.Data.Common.DbTransaction dbTransaction)
		{
			m_dbObjectFactory = dbObjectFactory;
			m_dbTransaction = dbTransaction;
		}

		/// <summary>
		/// Klassieren eines Dossier
		/// </summary>
		/// <param name="source">ShDossier</param>
		/// <param name="nVersion">Gewünschte Version</param>
		/// <param name="bAskForOverwrite"> Prompt if dossier already exists</param>
		public bool Classify(ShDossierEx source, int nVersion,bool bAskForOverwrite = true)
		{
			bool bRetVal = true;
			bool bImDbTransaktion = false;
			System.Data.Common.DbConnection dbConnection = null;

			try
			{
				// Only IsJuraVersion, the id and the version of source are carried over before
				// LoadAll fills target, so the copy is built from what LoadAll loads and not from
				// the other in-memory fields of source.
				ShDossierEx target = new ShDossierEx(source.IsJuraVersion);
				target.ShDossierId = source.ShDossierId;
				target.Version = source.Version;

				// load complete dossier
				if (!target.LoadAll(m_dbObjectFactory, true))
                {
					return false;
                }

				// The own transaction is started only after the load succeeded, so a failed load
				// returns false without opening a connection.
				if (m_dbTransaction == null)
				{
					dbConnection = m_dbObjectFactory.CreateConnection();
					dbConnection.Open();
					m_dbTransaction = dbConnection.BeginTransaction();
					bImDbTransaktion = true;
				}

				target.ChangeVersion(nVersion);                             // Version anpassen

				// ------------------------------------------------------------
				// DossierKlassieren - ersetzen
				// ------------------------------------------------------------
				if (BoDossier.DossierVersionExists(target.ShDossierId, nVersion, m_dbObjectFactory))
				{
					// With bAskForOverwrite false, an existing version is replaced without a
					// prompt. Answering No rolls back an own transaction and returns false, while
					// a joined transaction is left untouched for its owner.
					if(bAskForOverwrite)
					{ 
					if (MessageBox.Show(Properties.Resources.IDS_DOSSIER_KLASSIERUNG_ERSETZEN, Resources.IDS_KLASSIEREN,
												MessageBoxButtons.YesNo) == DialogResult.No)
					{
						if (bImDbTransaktion)
						{
							m_dbTransaction.Rollback();
							dbConnection.Close();
							m_dbTransaction = null;
						}
						return false;
					}
					}

					// vorhandene Version löschen, mitsamt Kinder
					bRetVal = target.Delete(m_dbObjectFactory, m_dbTransaction);
				}

				// ------------------------------------------------------------
				// DossierKlassieren
				if (bRetVal)
				{
					// Reset the datawise cloned dossier, having new primary keys and with the target version number
					target.SetNew();
					// save whole dossier, including children, without checking versions
					bRetVal = target.SaveAll(m_dbObjectFactory, m_dbTransaction, false, false);

					// save sektionMutationen
					SektionMutationRepository mutationRepository = new SektionMutationRepository(m_dbObjectFactory);
					// The &= keeps a failed SaveAll as false even when the copy succeeds; the copy
					// still runs in that case. Mutations are copied from the source version to the
					// renumbered target version.
					bRetVal &= mutationRepository.CopySektionMutations(source.ShDossierId, source.Version, target.Version, m_dbTransaction);
				}

				// DossierKlassieren
				// ------------------------------------------------------------

				// ------------------------------------------------------------
				// NeubezügerRecord
				// Wird eine Version ohne Kantonscode gespeichert so muss das Neubezügerkennzeichen von allen Dossier des KlientIn
				// gelöscht werden
				if (bRetVal && (nVersion.ToString().Count() == 4 || nVersion.ToString().StartsWith("13")))
				{
					// Taken when the decimal text of nVersion has four characters or begins with
					// "13". For example, 2021 matches by length, 1305 matches on both tests and
					// 20210 matches neither. The flag is also written to the in-memory source so
					// the caller sees the change.
					BoDossier.SetNeubezueger(source.ShDossierId, 0, 1, m_dbObjectFactory, m_dbTransaction);
					source.Neubezuegerrecord = 1;
				}
				// NeubezügerRecord
				// ------------------------------------------------------------

				if (bRetVal)
				{
					// Only an own transaction is committed here. With a joined transaction the
					// method returns true and leaves committing to the owner.
					if (bImDbTransaktion)
					{
						m_dbTransaction.Commit();
						dbConnection.Close();
						m_dbTransaction = null;
					}
					else
						return true;
				}
				else
				{
					// With a joined transaction nothing is rolled back here and false is returned;
					// undoing the partial work is left to the owner of the transaction.
					if (bImDbTransaktion)
					{
						m_dbTransaction.Rollback();
						dbConnection.Close();
						m_dbTransaction = null;
					}
				}
			}
			catch (Exception exc)
			{
				// dbConnection is non-null only if this call opened it, so an exception never
				// rolls back a joined transaction.
				if (dbConnection != null && bImDbTransaktion == true)
				{
					m_dbTransaction.Rollback();
					dbConnection.Close();
					m_dbTransaction = null;
				}
				bRetVal = false;
				CTrace.TraceException(exc.StackTrace, exc.Message, "");
			}
			return bRetVal;
		}

		/// <summary>
		/// Dossier Declassify
		/// </summary>
		/// <param name="shDossierEx"></param>
		public bool Declassify(ShDossierEx shDossierEx)
		{
			bool imDbTransaktion = false;
			int nVersion = 0;
			System.Data.Common.DbConnection dbConnection = null;
			// Version 0 is what declassification produces, so a dossier already at 0 returns false
			// without touching the database.
			if (shDossierEx.Version == 0)
			{
				return false;
			}

			try
			{
				if (m_dbTransaction == null)
				{
					dbConnection = m_dbObjectFactory.CreateConnection();
					dbConnection.Open();
					m_dbTransaction = dbConnection.BeginTransaction();
					imDbTransaktion = true;
				}

				// The old number is kept because after ChangeVersion(0) the dossier reports 0,
				// while DeclassifySektionMutations needs the version the mutations were stored
				// under.
				nVersion = shDossierEx.Version;
				shDossierEx.ChangeVersion(0);                      // Version anpassen
				shDossierEx.SetNew();

				// save whole dossier, including children, without checking versions
				bool saveSuccessful = shDossierEx.Delete(m_dbObjectFactory, m_dbTransaction) &&
									  shDossierEx.SaveAll(m_dbObjectFactory, m_dbTransaction, false, false);

				// declassify Sektionmutations
				SektionMutationRepository m_Repository = new SektionMutationRepository(m_dbObjectFactory);

				// This call runs even when Delete or SaveAll failed, and both results must be true
				// to commit. Without an own transaction a failure returns false with no rollback
				// here.
				bool cascadedSektionMutationSuccessfull = m_Repository.DeclassifySektionMutations(shDossierEx.ShDossierId, nVersion, m_dbTransaction);

				if (saveSuccessful && cascadedSektionMutationSuccessfull)
				{

					if (imDbTransaktion)
					{
						m_dbTransaction.Commit();
						dbConnection.Close();
						m_dbTransaction = null;
					}
				}
				else
				{
					if (imDbTransaktion)
					{
						m_dbTransaction.Rollback();
						dbConnection.Close();
						m_dbTransaction = null;
					}
					return false;
				}
			}
			catch (Exception exc)
			{
				if (dbConnection != null && imDbTransaktion == true)
				{
					m_dbTransaction.Rollback();
					dbConnection.Close();
					m_dbTransaction = null;
				}
				CTrace.TraceException(exc.StackTrace, exc.Message, "");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Delete Dossier
		/// </summary>
		/// <param name="shDossierEx"></param>
		public bool Delete(ShDossierEx shDossierEx)
		{
			bool bRetVal = true;
			bool bImDbTransaktion = false;
			System.Data.Common.DbConnection dbConnection = null;

			try
			{
				if (m_dbTransaction == null)
				{
					dbConnection = m_dbObjectFactory.CreateConnection();
					dbConnection.Open();
					m_dbTransaction = dbConnection.BeginTransaction();
					bImDbTransaktion = true;
				}

				// A version that does not exist counts as success. bRetVal stays true, and an own
				// transaction is committed with no changes.
				if (BoDossier.DossierVersionExists(shDossierEx.ShDossierId, shDossierEx.Version, m_dbObjectFactory))
				{
					// vorhandene Version löschen, mitsamt Kinder
					bRetVal = shDossierEx.Delete(m_dbObjectFactory, m_dbTransaction);
				}

				if (bRetVal)
				{
					if (bImDbTransaktion)
					{
						m_dbTransaction.Commit();
						dbConnection.Close();
						m_dbTransaction = null;
					}
					else
						return true;
				}
				else
				{
					if (bImDbTransaktion)
					{
						m_dbTransaction.Rollback();
						dbConnection.Close();
						m_dbTransaction = null;
					}
				}
			}
			catch (Exception exc)
			{
				if (dbConnection != null && bImDbTransaktion == true)
				{
					m_dbTransaction.Rollback();
					dbConnection.Close();
					m_dbTransaction = null;
				}
				bRetVal = false;
				CTrace.TraceException(exc.StackTrace, exc.Message, "");
			}

			return bRetVal;
		}
	}
}
