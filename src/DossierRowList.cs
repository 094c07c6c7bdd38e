using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// Common part of the lists of one dossier version's rows (key sh_dossier_id, version and the list's own id).
	/// The derived class gives the setters of its entity's id, sh_dossier_id, version and ins_dat (cleared).
	/// </summary>
	public abstract class DossierRowList<T> where T : CEntityBase, new()
	{
		protected IList<T> m_entries;

		protected readonly Action<T, int> m_setId;

		private readonly Action<T, int> m_setShDossierId;

		private readonly Action<T, int> m_setVersion;

		private readonly Action<T> m_clearInsDat;

		/// <summary>
		/// Save deletes the stored rows of the entries marked Deleted instead of saving them.
		/// </summary>
		protected bool m_deletesMarked;

		/// <summary>
		/// A deleted entry's ins_dat is cleared, so that it counts as new again.
		/// </summary>
		protected bool m_renewsDeleted;

		internal DossierRowList(IList<T> entries, Action<T, int> setId, Action<T, int> setShDossierId, Action<T, int> setVersion, Action<T> clearInsDat)
		{
			m_entries = entries;
			m_setId = setId;
			m_setShDossierId = setShDossierId;
			m_setVersion = setVersion;
			m_clearInsDat = clearInsDat;
		}

		protected void SetKey(T entry, int shDossierId, int version)
		{
			m_setShDossierId(entry, shDossierId);
			m_setVersion(entry, version);
		}

		internal void Insert(int shDossierId, int version)
		{
			foreach (T entry in m_entries)
			{
				SetKey(entry, shDossierId, version);
			}
		}

		/// <summary>
		/// Saves every entry (insert or update), or deletes a marked one's stored row (see m_deletesMarked);
		/// false if any statement failed.
		/// </summary>
		internal bool Save(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
		{
			bool bOK = true;
			foreach (T entry in m_entries)
			{
				if (!m_deletesMarked || !entry.Deleted)
				{
					bOK &= entry.Save(dbObjectFactory, dbTransaction, false);
				}
				else if (!entry.IsNew)
				{
					bool bDeleted = entry.Delete(dbObjectFactory, dbTransaction);
					bOK &= bDeleted;
					if (bDeleted && m_renewsDeleted)
					{
						m_clearInsDat(entry);
					}
				}
			}
			return bOK;
		}

		internal void SetNew()
		{
			foreach (T entry in m_entries)
			{
				m_clearInsDat(entry);
			}
		}

		internal void ChangeVersion(int nVersion)
		{
			foreach (T entry in m_entries)
			{
				m_setVersion(entry, nVersion);
			}
		}
	}

	/// <summary>
	/// A list with one entry per id of a fixed id table, in its order; DbRow holds the entries' rows by id.
	/// With m_deletesMarked an entry applies only while its row exists: fresh entries are marked Deleted.
	/// </summary>
	public abstract class DossierIdList<T> : DossierRowList<T> where T : CEntityBase, new()
	{
		protected int[] m_ids;

		protected readonly Func<int, int, IEnumerable<int>, string> m_sql;

		private Dictionary<int, CDbRow> m_dbRow = new Dictionary<int, CDbRow>();

		/// <summary>
		/// sql gives the SELECT of the stored rows of the ids; without it Load reads each entry's row by its key.
		/// </summary>
		internal DossierIdList(int[] ids, Func<int, int, IEnumerable<int>, string> sql, Action<T, int> setId, Action<T, int> setShDossierId, Action<T, int> setVersion, Action<T> clearInsDat)
			: base(new T[ids.Length], setId, setShDossierId, setVersion, clearInsDat)
		{
			m_ids = ids;
			m_sql = sql;
		}

		/// <summary>
		/// The entries' rows keyed by id; each is the same object as the entry's DbRow.
		/// </summary>
		public Dictionary<int, CDbRow> DbRow
		{
			get { return m_dbRow; }
			set { m_dbRow = value; }
		}

		/// <summary>
		/// The ids of a list whose id table is read at Init; null keeps the fixed one.
		/// </summary>
		protected virtual int[] GetIds(CDbObjectFactory dbObjectFactory)
		{
			return null;
		}

		/// <summary>
		/// Builds one fresh entry per id; a null dossier id or version becomes 0. Always true.
		/// </summary>
		internal bool Init(CDbObjectFactory dbObjectFactory, int? shDossierId, int? version)
		{
			return Create(dbObjectFactory, true, shDossierId.GetValueOrDefault(), version.GetValueOrDefault());
		}

		/// <summary>
		/// Builds one fresh entry per id, keyed to the dossier version only when bKeyed. Always true.
		/// </summary>
		protected bool Create(CDbObjectFactory dbObjectFactory, bool bKeyed, int shDossierId, int version)
		{
			m_dbRow.Clear();
			int[] ids = GetIds(dbObjectFactory);
			if (ids != null)
			{
				m_ids = ids;
				m_entries = new T[ids.Length];
			}
			for (int i = 0; i < m_ids.Length; i++)
			{
				T entry = m_entries[i] = new T();
				m_setId(entry, m_ids[i]);
				if (bKeyed)
				{
					SetKey(entry, shDossierId, version);
				}
				entry.DbRow.DbObjectFactory = dbObjectFactory;
				entry.Deleted = m_deletesMarked;
				m_dbRow.Add(m_ids[i], entry.DbRow);
			}
			return true;
		}

		/// <summary>
		/// Copies the stored rows into the entries with the same id; entries without a row stay new.
		/// Without sql, keys each entry to the dossier version and reads its row (an entry with a row applies).
		/// </summary>
		internal virtual void Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version)
		{
			if (m_sql == null)
			{
				foreach (T entry in m_entries)
				{
					SetKey(entry, shDossierId, version);
					entry.DbRow.DbObjectFactory = dbObjectFactory;
					bool bFound = entry.DbRow.SelectDb();
					if (m_deletesMarked)
					{
						entry.Deleted = !bFound;
					}
				}
			}
			// With no id the IN list would be empty, which is no valid SQL.
			else if (m_ids.Length > 0)
			{
				m_entries = EntityHelper.CopyValues((T[])m_entries, dbObjectFactory.ReadTypedEntityList<T>(m_sql(shDossierId, version, m_ids)));
			}
		}
	}

	/// <summary>
	/// A list with one entry per row stored for the dossier version, the ids read by getIds.
	/// </summary>
	public abstract class DossierStoredList<T> : DossierRowList<T> where T : CEntityBase, new()
	{
		private readonly Func<int, int, CDbObjectFactory, ArrayList> m_getIds;

		internal DossierStoredList(Func<int, int, CDbObjectFactory, ArrayList> getIds, Action<T, int> setId, Action<T, int> setShDossierId, Action<T, int> setVersion, Action<T> clearInsDat)
			: base(new List<T>(), setId, setShDossierId, setVersion, clearInsDat)
		{
			m_getIds = getIds;
		}

		/// <summary>
		/// Only empties the list: a new dossier has no rows yet, and a stored one gets them from Load. Always true.
		/// </summary>
		internal bool Init(CDbObjectFactory dbObjectFactory, bool bIsNew)
		{
			m_entries.Clear();
			return true;
		}

		/// <summary>
		/// Reads every stored row of the dossier version; false if a row could not be read.
		/// </summary>
		internal bool Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version)
		{
			bool bOK = true;
			m_entries.Clear();
			foreach (int nId in m_getIds(shDossierId, version, dbObjectFactory))
			{
				T entry = new T();
				SetKey(entry, shDossierId, version);
				m_setId(entry, nId);
				entry.DbRow.DbObjectFactory = dbObjectFactory;
				bOK &= entry.DbRow.SelectDb();
				m_entries.Add(entry);
			}
			return bOK;
		}
	}
}
