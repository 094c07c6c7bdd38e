// Stands in for the Concevis entity list reader (Concevis.Data.Common.Entities.CEntityHelpers).
using System.Collections.Generic;
using System.Data.Common;

namespace Concevis.Data.Common.Entities
{
	public static class CEntityHelpers
	{
		/// <summary>
		/// Runs the SELECT and makes one T per row, its values by column name (a column aliased 'table.column'
		/// and a plain key column of T are keyed table.column), with the factory set.
		/// </summary>
		public static List<T> ReadTypedEntityList<T>(this CDbObjectFactory dbObjectFactory, string sql) where T : CEntityBase, new()
		{
			List<T> list = new List<T>();
			using (DbCommand cmd = dbObjectFactory.CreateCommand(sql))
			{
				cmd.Connection.Open();
				try
				{
					using (DbDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							T entity = new T();
							entity.DbRow.DbObjectFactory = dbObjectFactory;
							entity.DbRow.Load(reader, entity.KeyColumns);
							list.Add(entity);
						}
					}
				}
				finally
				{
					cmd.Connection.Close();
				}
			}
			return list;
		}
	}
}
