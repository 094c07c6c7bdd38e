/*
 * Builds a new dossier in memory with an applicant name and one household person, saves it inside
 * one transaction and commits only when the save reports success. It then loads a separate
 * instance by the dossier id and version 0 and prints it. The exit code is 2 for wrong usage, 1
 * for a failed save or load, and 0 for success.
 */
using System;
using System.Data.Common;
using Concevis.Data.Common;
using SOSTAT.Services;

namespace SOSTAT.Example
{
	// Creates a dossier with an applicant and a household person, saves it, reads it back and prints it.
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: SOSTAT.Example.exe \"<SQL Server connection string>\"");
				return 2;
			}
			CDbObjectFactory factory = new CDbObjectFactory(args[0]);

			ShDossierEx dossier = new ShDossierEx();
			dossier.DbRow.DbObjectFactory = factory;
			dossier.Version = 0;
			dossier.Jahr = DateTime.Today.Year;
			dossier.ShLeistungsartId = 1;
			dossier.InitDependentEntities();
			dossier.InitExtraEntities();
			dossier.Adresse.Nachname = "Muster";
			dossier.Adresse.Vorname = "Anna";
			dossier.AddHhPerson().Vorname = "Ben";

			using (DbConnection connection = factory.CreateConnection())
			{
				connection.Open();
				DbTransaction transaction = connection.BeginTransaction();
				// On failure the method returns before Commit, so the transaction is left
				// uncommitted when the connection is disposed.
				if (!dossier.SaveAll(factory, transaction, false, true))
				{
					Console.Error.WriteLine("saving the dossier failed");
					return 1;
				}
				transaction.Commit();
			}

			// A fresh instance is used so that the printout comes from the stored rows rather than
			// from the object that was saved.
			ShDossierEx loaded = new ShDossierEx { ShDossierId = dossier.ShDossierId, Version = 0 };
			if (!loaded.LoadAll(factory))
			{
				Console.Error.WriteLine("loading the dossier failed");
				return 1;
			}
			Console.WriteLine("Dossier {0}: {1} {2}", loaded.Dossiernummer, loaded.Adresse.Vorname, loaded.Adresse.Nachname);
			return 0;
		}
	}
}
