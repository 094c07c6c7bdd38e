/*
 * Loads additional-field records as key-only Zusatzfeld objects and builds the SELECT text for a
 * dossier's values of those fields. Both load methods share the factory given to the constructor.
 * Each opens one command, reads zusatzfeld_id per row, and hands the factory to each entity's
 * DbRow.
 */
using SOSTAT.Entities.Model;
using SOSTAT.Services.Interfaces;
using System.Collections.Generic;
using System.Data.Common;
using Concevis.Data.Common;
using System.Linq;

namespace SOSTAT.Services.Repository
{
	public class ZusatzfeldRepository : IZusatzfeldRepository
	{
		public ZusatzfeldRepository(CDbObjectFactory dbObjectFactory)
		{
			this.DbObjectFactory = dbObjectFactory;
		}

		/// <summary>
		/// The same factory is used for the queries and is attached to every loaded entity.
		/// </summary>
		public CDbObjectFactory DbObjectFactory { get; private set; }

		public List<Zusatzfeld> GetAll()
		{
			List<Zusatzfeld> listZusatzfelder = new List<Zusatzfeld>();
			Zusatzfeld zusatzfeld = null;

			using (DbCommand dbCommand = this.DbObjectFactory.CreateCommand(SqlStatements.GetZusatzfelderSelectCommand()))
			{
				dbCommand.Connection.Open();
				using (DbDataReader dr = dbCommand.ExecuteReader())
				{
					while (dr.Read())
					{
						zusatzfeld = new Zusatzfeld();
						// Each entity gets the repository's factory on its DbRow so it can later
						// use the database itself.
						zusatzfeld.DbRow.DbObjectFactory = this.DbObjectFactory;
						zusatzfeld.DbKey = new CDbKey();
						// Only the id is read; the key element is named in "table.column" form,
						// matching the aliases used in the generated SELECT texts.
						zusatzfeld.DbKey.AddKeyElement(new CDbValueInt32("zusatzfeld.zusatzfeld_id", dr["zusatzfeld_id"]));

						listZusatzfelder.Add(zusatzfeld);
					}

					dr.Close();
				}
				dbCommand.Connection.Close();
			}

			return listZusatzfelder;
		}

		public List<Zusatzfeld> GetAllJuraZusatzfelder()
		{
			List<Zusatzfeld> listZusatzfelder = new List<Zusatzfeld>();
			Zusatzfeld zusatzfeld = null;

			// Identical to GetAll except that the statement comes from the Jura-specific builder.
			using (DbCommand dbCommand = this.DbObjectFactory.CreateCommand(SqlStatements.GetZusatzfelderForJuraSelectCommand()))
			{
				dbCommand.Connection.Open();
				using (DbDataReader dr = dbCommand.ExecuteReader())
				{
					while (dr.Read())
					{
						zusatzfeld = new Zusatzfeld();
						zusatzfeld.DbRow.DbObjectFactory = this.DbObjectFactory;
						zusatzfeld.DbKey = new CDbKey();
						zusatzfeld.DbKey.AddKeyElement(new CDbValueInt32("zusatzfeld.zusatzfeld_id", dr["zusatzfeld_id"]));

						listZusatzfelder.Add(zusatzfeld);
					}

					dr.Close();
				}

				dbCommand.Connection.Close();
			}

			return listZusatzfelder;
		}

		public static string GetSQLStatementAllShDossierZusatzfelder(int shDossierId, int version, IEnumerable<int> listZusatzfelderIds)
		{
			// Joins the ids with commas, for example 4, 7, 9 into "4,7,9". An empty sequence gives
			// an empty string.
			string sWhereClause = string.Join<int>(",", listZusatzfelderIds);

			return
					string.Format(@"SELECT 
						sh_dossier_zusatzfeld.sh_dossier_id as 'sh_dossier_zusatzfeld.sh_dossier_id', 
						sh_dossier_zusatzfeld.version as 'sh_dossier_zusatzfeld.version', 
						sh_dossier_zusatzfeld.zusatzfeld_id as 'sh_dossier_zusatzfeld.zusatzfeld_id', 
						wert, 
						b_plausiproblem, 
						ins_dat 
						FROM sh_dossier_zusatzfeld 
						WHERE sh_dossier_id = {0} 
						AND version = {1} 
						AND zusatzfeld_id IN ({2})", shDossierId, version, sWhereClause);
		}
	}
}
