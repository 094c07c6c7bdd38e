/*
 * Checks names for the built-in administrator account, admin right, admin group and reserved
 * groups, comparing without regard to case by upper-casing both sides. The reserved list belongs
 * to each instance and is filled by the constructor. The two static helpers need no instance and
 * read the registry or the database instead.
 */
using Concevis.Data.Common;
using System;
using System.Collections;
using System.Linq;
using SOSTAT.Entities.Administration;
using SOSTAT.Services.Infrastructure;
using Concevis.Windows;
using SOSTAT.Services.Repository;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.Utils;

namespace SOSTAT.Services.Administration
{
    public class AdministrationService : IAdministration
    {
        #region General IAdministration methods

        // ----------------------------------------------------------------
		// Name: IsAdminName
		// ----------------------------------------------------------------
		public bool IsAdminName(string sName)
		{
			// Check admin name
			if(sName.ToUpper().Equals(m_sAdminName.ToUpper()))
			{
				return true;
			}
			return false;
		}

        // ----------------------------------------------------------------
		// Name: IsAdminGroupName
		// ----------------------------------------------------------------
        public bool IsAdminGroupName(string sGroupName)
        {
			// Check Admin group name
			if(sGroupName.ToUpper().Equals(m_sAdminGroupName.ToUpper()))
			{
				return true;
			}
			return false;
        }

        /// <summary>
        /// Checks against each entry the constructor put in the reserved list, ignoring case:
        /// "users" and "ADMINS" both give true. A null group name throws when upper-cased.
        /// </summary>
        public bool IsReservedGroupName(string sGroupName)
        {
			// Check reserved group names
			if(m_reservedGroupnames.OfType<string>().Where(name => name.ToUpper() == sGroupName.ToUpper()).Count() > 0)
			{
				return true;
			}
			return false;
        }

        // ------------------------------------------------------------------
		// Name: IsAdminRightName
		// ------------------------------------------------------------------
		public bool IsAdminRightName(string sName)
		{
			// Check admin right name
			if(sName.ToUpper().Equals(m_sAdminRightName.ToUpper()))
			{
				return true;
			}
			return false;
		}

		public static bool IsJuraVersion()
		{
			// The value is read as text and only exactly "1" gives true. An absent value (empty
			// default), "01" or " 1" give false.
			string sJuraVersion = SOSTATRegistryService.ReadJuraVersion();

			if (sJuraVersion == String.Empty)
				return false;

			if (sJuraVersion == "1")
				return true;

			return false;
		}

		public static SOSTATDatabaseType GetSostatDatabaseType(CDbObjectFactory dbObjectFactory)
		{
			int? nDbType = 0;
			// Standard is kept unless the scalar query succeeds and returns a positive number. A
			// null result is not greater than zero, so it also stays Standard. For example, 2
			// gives Jura, while 0 or a failed query gives Standard.
			SOSTATDatabaseType result = SOSTATDatabaseType.Standard;
			if (CDbHelper.ExecuteScalar(dbObjectFactory, SqlStatements.GetDbType(dbObjectFactory), ref nDbType))
			{
				if (nDbType > 0)
				{
					result = SOSTATDatabaseType.Jura;
				}
			}

			return result;
		}

		#endregion  General IAdministration methods

		#region Constructor and Destructor

		public AdministrationService(CDbObjectFactory dbObjectFactory)
		{
			// Fill ArrayList with reserved Group names.
			m_reservedGroupnames.Add(m_sAdminGroupName);
			// The field initializer has already created the list, so these adds fill an empty list
			// with exactly the admin group name and "Users".
			m_reservedGroupnames.Add("Users");

			m_dbObjectFactory = dbObjectFactory;
		}

		#endregion Constructor and Destructor

		#region Private Variables

		private CDbObjectFactory m_dbObjectFactory;
		private ArrayList m_reservedGroupnames = new ArrayList();

		private string m_sAdminName = "Administrator";
		private string m_sAdminRightName = "Admin";
		private string m_sAdminGroupName = "Admins";

		#endregion Private Variables

	}
}
