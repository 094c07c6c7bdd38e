using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
	/// <summary>
	/// A supported person with its incomes, needs (Jura needs in the Jura variant), work situations and ALBV
	/// row, all keyed by (ShDossierId, Version, UePersonId). Each child table is read and written only when
	/// TableToLeistungsart allows it for ShLeistungsartId.
	/// </summary>
	public class UePersonEx : UePerson
	{
		private static int[] m_einkommensart_ids = new int[] { 1, 2, 3, 4, 5 };
		private static int[] m_bedarfsart_ids = new int[] { 1, 2, 3 };
		private static int[] m_erwerbsit_indx = new int[] { 1, 2, 3 };

		private static TableToLeistungsart m_TableToLeistungsart = new TableToLeistungsart();

		private UePersonEinkommen[] m_uePersonEinkommen = new UePersonEinkommen[0];
		private UePersonBedarf[] m_uePersonBedarf = new UePersonBedarf[0];
		private UePersonBedarfJura[] m_uePersonBedarfJura = new UePersonBedarfJura[0];
		private UePersonErwerbsit[] m_uePersonErwerbsit = new UePersonErwerbsit[0];
		private UePersonAlbv m_uePersonAlbv = new UePersonAlbv();

		public UePersonEx()
		{
		}

		public UePersonEx(bool bIsJura)
		{
			IsJuraVersion = bIsJura;
		}

		public bool IsJuraVersion { get; set; }

		public int? ShLeistungsartId { get; set; }

		public UePersonEinkommen[] UePersonEinkommen { get { return m_uePersonEinkommen; } }
		public UePersonBedarf[] UePersonBedarf { get { return m_uePersonBedarf; } }
		public UePersonBedarfJura[] UePersonBedarfJura { get { return m_uePersonBedarfJura; } }
		public UePersonErwerbsit[] UePersonErwerbsite { get { return m_uePersonErwerbsit; } }
		public UePersonAlbv UePersonAlbv { get { return m_uePersonAlbv; } }

		/// <summary>
		/// The rows of the needs and incomes keyed by type id; each is the same object as the entry's DbRow.
		/// </summary>
		public Dictionary<int, CDbRow> UeBedarfDbRow { get; } = new Dictionary<int, CDbRow>();
		public Dictionary<int, CDbRow> UeEinkommenDbRow { get; } = new Dictionary<int, CDbRow>();

		/// <summary>
		/// Builds fresh children under the person's current key (the Jura needs too, so the Jura sums see
		/// entries in either variant). Always true.
		/// </summary>
		public bool InitDependentEntities()
		{
			InitUePersonEinkommen(ShDossierId, Version, UePersonId);
			InitUePersonBedarf(ShDossierId, Version, UePersonId);

			m_uePersonBedarfJura = new UePersonBedarfJura[m_bedarfsart_ids.Length];
			for (int i = 0; i < m_bedarfsart_ids.Length; i++)
			{
				m_uePersonBedarfJura[i] = new UePersonBedarfJura { ShDossierId = ShDossierId, Version = Version, UePersonId = UePersonId, BedarfsartId = m_bedarfsart_ids[i] };
			}

			m_uePersonErwerbsit = new UePersonErwerbsit[m_erwerbsit_indx.Length];
			for (int i = 0; i < m_erwerbsit_indx.Length; i++)
			{
				m_uePersonErwerbsit[i] = new UePersonErwerbsit { ShDossierId = ShDossierId, Version = Version, UePersonId = UePersonId, Indx = m_erwerbsit_indx[i] };
			}

			m_uePersonAlbv = new UePersonAlbv { ShDossierId = ShDossierId, Version = Version, UePersonId = UePersonId };
			return true;
		}

		public void InitUePersonEinkommen(int shDossierId, int version, int uePersonId)
		{
			m_uePersonEinkommen = new UePersonEinkommen[m_einkommensart_ids.Length];
			for (int i = 0; i < m_einkommensart_ids.Length; i++)
			{
				m_uePersonEinkommen[i] = new UePersonEinkommen { ShDossierId = shDossierId, Version = version, UePersonId = uePersonId, EinkommensartId = m_einkommensart_ids[i] };
				UeEinkommenDbRow[m_einkommensart_ids[i]] = m_uePersonEinkommen[i].DbRow;
			}
		}

		public void InitUePersonBedarf(int shDossierId, int version, int uePersonId)
		{
			m_uePersonBedarf = new UePersonBedarf[m_bedarfsart_ids.Length];
			for (int i = 0; i < m_bedarfsart_ids.Length; i++)
			{
				m_uePersonBedarf[i] = new UePersonBedarf { ShDossierId = shDossierId, Version = version, UePersonId = uePersonId, BedarfsartId = m_bedarfsart_ids[i] };
				UeBedarfDbRow[m_bedarfsart_ids[i]] = m_uePersonBedarf[i].DbRow;
			}
		}

		/// <summary>
		/// Copies the stored rows of the allowed child tables into the children; children without a row
		/// stay new. Uses the person's factory. Always true.
		/// </summary>
		public bool LoadDependentEntities()
		{
			CDbObjectFactory dbObjectFactory = DbRow.DbObjectFactory;

			if (IsAllowed(SOSTAT.Entities.Model.UePersonEinkommen.StaticTableName))
				m_uePersonEinkommen = EntityHelper.CopyValues(m_uePersonEinkommen, dbObjectFactory.ReadTypedEntityList<UePersonEinkommen>(
					UePersonEinkommenRepository.GetSQLStatementAllUePersonEinkommen(ShDossierId, Version, UePersonId, m_einkommensart_ids)));

			if (IsAllowed(SOSTAT.Entities.Model.UePersonBedarf.StaticTableName))
				m_uePersonBedarf = EntityHelper.CopyValues(m_uePersonBedarf, dbObjectFactory.ReadTypedEntityList<UePersonBedarf>(
					UePersonBedarfRepository.GetSQLStatementAllUePersonBedarf(ShDossierId, Version, UePersonId, m_bedarfsart_ids)));

			if (IsJuraVersion && IsAllowed(SOSTAT.Entities.Model.UePersonBedarfJura.StaticTableName))
				m_uePersonBedarfJura = EntityHelper.CopyValues(m_uePersonBedarfJura, dbObjectFactory.ReadTypedEntityList<UePersonBedarfJura>(
					UePersonBedarfJuraRepository.GetSQLStatementAllUePersonBedarfJura(ShDossierId, Version, UePersonId, m_bedarfsart_ids)));

			if (IsAllowed(SOSTAT.Entities.Model.UePersonErwerbsit.StaticTableName))
				m_uePersonErwerbsit = EntityHelper.CopyValues(m_uePersonErwerbsit, dbObjectFactory.ReadTypedEntityList<UePersonErwerbsit>(
					UePersonErwerbsituationRepository.GetSQLStatementAllUePersonErwerbsituationen(ShDossierId, Version, UePersonId, m_erwerbsit_indx)));

			if (IsAllowed(SOSTAT.Entities.Model.UePersonAlbv.StaticTableName))
			{
				m_uePersonAlbv.DbRow.DbObjectFactory = dbObjectFactory;
				m_uePersonAlbv.DbRow.SelectDb();
			}
			return true;
		}

		/// <summary>
		/// Keys the children to the person and saves those of the allowed tables (insert or update);
		/// false if any save failed.
		/// </summary>
		public bool InsertDependentEntities(DbTransaction dbTransaction)
		{
			bool bOK = true;
			foreach (CEntityBase entity in Children())
			{
				SetKey(entity, ShDossierId, Version, UePersonId);
				if (IsAllowed(entity.TableName) && (IsJuraVersion || !(entity is UePersonBedarfJura)))
				{
					bOK &= entity.Save(DbRow.DbObjectFactory, dbTransaction, false);
				}
			}
			return bOK;
		}

		/// <summary>
		/// Deletes the children's rows and then the person's row; false if a delete failed.
		/// </summary>
		public new bool Delete(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
		{
			bool bOK = true;
			foreach (CEntityBase entity in Children())
			{
				if (IsJuraVersion || !(entity is UePersonBedarfJura))
				{
					bOK &= entity.Delete(dbObjectFactory, dbTransaction);
				}
			}
			return bOK && base.Delete(dbObjectFactory, dbTransaction);
		}

		public void SetNew()
		{
			InsDat = null;
			foreach (CEntityBase entity in Children())
			{
				Set(entity, "ins_dat", null);
			}
		}

		public void SetUePersonId(int nUePersonId)
		{
			UePersonId = nUePersonId;
			foreach (CEntityBase entity in Children())
			{
				SetKey(entity, ShDossierId, Version, nUePersonId);
			}
		}

		public void ChangeVersion(int nVersion)
		{
			Version = nVersion;
			foreach (CEntityBase entity in Children())
			{
				SetKey(entity, ShDossierId, nVersion, UePersonId);
			}
		}

		private bool IsAllowed(string sTableName)
		{
			return m_TableToLeistungsart.IsAllowedInContext(sTableName, ShLeistungsartId);
		}

		private IEnumerable<CEntityBase> Children()
		{
			return m_uePersonEinkommen.Concat<CEntityBase>(m_uePersonBedarf).Concat(m_uePersonBedarfJura).Concat(m_uePersonErwerbsit).Concat(new CEntityBase[] { m_uePersonAlbv });
		}

		private static void SetKey(CEntityBase entity, int shDossierId, int version, int uePersonId)
		{
			Set(entity, "sh_dossier_id", shDossierId);
			Set(entity, "version", version);
			Set(entity, "ue_person_id", uePersonId);
		}

		/// <summary>
		/// Sets a column a child already holds: its key columns from the start, ins_dat once it is stored
		/// (without it the child is new anyway).
		/// </summary>
		private static void Set(CEntityBase entity, string sColumn, object value)
		{
			CDbValueBase dbValue = entity.DbRow.GetDbValue(sColumn);
			if (dbValue != null)
			{
				dbValue.Value = value;
			}
		}
	}
}
