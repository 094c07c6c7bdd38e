/*
 * Collects facts about the client machine and the SQL Server and stores them once as a login
 * record. FindLoginData fills the Infrastructure object: SQL Server name, version and OS from
 * GGetSqlServerInfo; computer name and Windows user from Environment; and a caption for the client
 * OS built from Environment.OSVersion and a WMI query. It then looks the record up by the object's
 * hash code. InsertLoginData relies on that fill, because it only builds its INSERT after
 * FindLoginData has run. Unlike the query methods, which trace their errors, these two throw a
 * plain Exception when the CDbHelper call reports failure.
 */
using Concevis.Diagnostics;
using System;
using System.Data.Common;
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using System.Management;
using System.Linq;

namespace SOSTAT.Services.Repository
{
    using Infrastructure = SOSTAT.Entities.Model.Infrastructure;
    public class BoSystemInfo
    {
        /// <summary>
        /// Get the current computer name
        /// </summary>
        /// <returns>The Name of the Computer</returns>
        public static string ComputerName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Get the current user name
        /// </summary>
        /// <returns>The user's name</returns>
        public static string GetWindowsUser()
        {
            return (Environment.UserDomainName != string.Empty ? Environment.UserDomainName + "\\" : "") + Environment.UserName;
        }

        /// <summary>
        /// Current Windows OS
        /// </summary>
        /// <returns></returns>
        private static string GetWinVer()
        {
            // This reports the bitness of the OS, not of the running process.
            string Architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";

            OperatingSystem OSInfo = Environment.OSVersion;

            // Caption starts as the platform enum name, such as "Win32NT". It keeps that value for
            // any version the switches below do not match, such as 5.3 or 6.4.
            string Caption = OSInfo.Platform.ToString(), Version, CSDVersion;

            // The WMI query runs once per call and before the switch, even for platforms that
            // never use its result.
            bool IsServerVersion = BoSystemInfo.IsServerVersion();

            switch (OSInfo.Platform)
            {
                case PlatformID.Win32S:
                    {

                        Caption = "Windows 3.1"; break;

                    }

                case PlatformID.Win32Windows:
                    {
                        switch (OSInfo.Version.Minor)
                        {

                            case 0:
                                {

                                    Caption = "Windows 95"; break;

                                }

                            case 10:
                                {

                                    Caption = "Windows 98"; break;

                                }

                            case 90:
                                {

                                    Caption = "Windows ME"; break;

                                }

                            default:
                                {

                                    Caption = "Unknown"; break;

                                }

                        }
                        break;
                    }

                case PlatformID.Win32NT:
                    {
                        switch (OSInfo.Version.Major)
                        {
                            case 3:
                                {

                                    Caption = "Windows NT 3.51"; break;

                                }

                            case 4:
                                {

                                    Caption = IsServerVersion ? "Windows NT 4.0 Server" : "Windows NT 4.0"; break;

                                }

                            case 5:
                                {
                                    switch (OSInfo.Version.Minor)
                                    {
                                        case 0:
                                            Caption = "Windows 2000"; break;
                                        case 1:
                                            Caption = "Windows XP"; break;
                                        case 2:
                                            Caption = IsServerVersion ? "Windows Server 2003" : "Windows XP"; break;
                                    }
                                    break;
                                }

                            case 6:
                                {
                                    switch (OSInfo.Version.Minor)
                                    {
                                        case 0:
                                            Caption = IsServerVersion ? "Windows Server 2008" : "Windows Vista"; break;
                                        case 1:
                                            Caption = IsServerVersion ? "Windows Server 2008 R2" : "Windows 7"; break;
                                        case 2:
                                            Caption = IsServerVersion ? "Windows Server 2012" : "Windows 8"; break;
                                        case 3:
                                            Caption = IsServerVersion ? "Windows Server 2012 R2" : "Windows 8.1"; break;
                                    }
                                    break;
                                }

                            case 10:
                                {
                                    // Major version 10 always gives the same caption, whatever the
                                    // minor version, so Windows 11, which also reports 10.x, is
                                    // labelled "Windows 10".
                                    Caption = IsServerVersion ? "Windows Server Technical Preview" : "Windows 10";
                                    if (OSInfo.Version.Minor == 0)
                                        Caption = IsServerVersion ? "Windows Server Technical Preview" : "Windows 10";
                                    break;
                                }

                        }

                        break;
                    }

            }

            Version = "Version " + OSInfo.Version.Major.ToString() + "." + OSInfo.Version.Minor.ToString();

            CSDVersion = OSInfo.ServicePack;

            string VersionString = "Build " + OSInfo.Version.Build.ToString() + ": " + CSDVersion;

            // For example, version 6.1 build 7601, service pack "Service Pack 1", on a 64-bit
            // non-server gives "Windows 7 x64 (Version 6.1, Build 7601: Service Pack 1)". With no
            // service pack, the text ends in "Build 7601: )".
            return Caption + " " + Architecture + " (" + Version + ", " + VersionString + ")";
        }

        private static bool IsServerVersion()
        {
            //Overview of PlatformIDs:
            //https://msdn.microsoft.com/en-us/library/system.platformid%28v=VS.110%29.aspx

            //Overview of OS-Versions:
            //https://msdn.microsoft.com/en-us/library/windows/desktop/ms724833%28v=VS.85%29.aspx

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
            // Takes the ProductType of the first Win32_OperatingSystem instance. First throws if
            // WMI returns none, and the unboxing cast requires the value to be a uint.
            var test = searcher.Get().OfType<ManagementObject>()
                .Select(o => (uint)(o.GetPropertyValue("ProductType"))).First();

            // This reads as `(test == 1) == false`: any ProductType other than 1 counts as a
            // server.
            return test == 1 == false;
        }

        /// <summary>
        /// Get SQL server version, name and OS
        /// </summary>
        /// <returns>true if the server info was read</returns>
        public static bool GetSqlServerInfo(CDbObjectFactory dbObjectFactory, Infrastructure infrastructure)
        {
            bool bResult = false;
            DbCommand dbCommand = null;

            try
            {
                string sSelect = SqlStatements.GetSqlVersionSelectCommand();
                dbCommand = dbObjectFactory.CreateCommand(sSelect);
                dbCommand.Connection.Open();
                DbDataReader dbDataReader = dbCommand.ExecuteReader();

                if (dbDataReader.Read())
                {
                    string sVersion = dbDataReader.GetString(0);
                    // The server name is stored before the version text is split. So if the split
                    // below fails, the name is kept even though the method returns false.
                    infrastructure.SqlServerName = dbDataReader.GetString(1);

                    string[] splittedResults = sVersion.Split('\n');
                    infrastructure.SqlServerVersion = splittedResults[0];

                    infrastructure.ServerOS = splittedResults[3];
                    bResult = true;
                }

                // This is only a trace message for an empty version. The return value is not
                // changed.
                if (infrastructure.SqlServerVersion == string.Empty)
                {
                    CTrace.TraceInfo($"SqlServerInfo is missing\n");
                }
            }
            catch (DbException ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, dbCommand == null ? "" : dbCommand.CommandText);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, string.Empty);
            }
            finally
            {
                // close the connection
                if (dbCommand != null && dbCommand.Connection != null)
                {
                    dbCommand.Connection.Close();
                }
            }
            return bResult;
        }

        /// <summary>
        /// Stores the login data only when no matching record exists. It returns true only when
        /// rows were inserted, so an existing record gives false. Exceptions from FindLoginData and
        /// from a failed insert reach the caller.
        /// </summary>
        public static bool InsertLoginData(Infrastructure infrastructure, CDbObjectFactory dbObjectFactory)
        {
            int nInserts = 0;
            string sSql = string.Empty;

            if(FindLoginData(infrastructure, dbObjectFactory) == false)
            {
                // The INSERT is built from the Infrastructure object that FindLoginData has just
                // filled.
                sSql = SqlStatements.GetLoginDataInsertCommand(dbObjectFactory, infrastructure);

                if (CDbHelper.ExecuteNonQuery(dbObjectFactory, sSql, ref nInserts) == false)
                {
                    throw new Exception();
                }
            }

            return nInserts > 0;
        }

        /// <summary>
        /// This has side effects: it overwrites the server, computer, user and client OS fields of
        /// the given object before the lookup.
        /// </summary>
        public static bool FindLoginData(Infrastructure infrastructure, CDbObjectFactory dbObjectFactory)
        {
            int? nLoginDataId = 0;

            // The bool result is ignored. If reading the server info fails, the lookup still runs
            // with whatever server fields the object holds.
            GetSqlServerInfo(dbObjectFactory, infrastructure);
            infrastructure.ComputerName = ComputerName();
            infrastructure.WindowsUser = GetWindowsUser();
            infrastructure.ClientOS = GetWinVer();

            // The lookup matches only on Infrastructure.GetHashCode(), taken after all fields
            // above are set. So the fields must be filled before this line.
            string sSql = SqlStatements.FindLoginDataCommandByHashCode(infrastructure.GetHashCode());

            if (!CDbHelper.ExecuteScalar(dbObjectFactory, sSql, ref nLoginDataId))
            {
                throw new Exception();
            }

            // An id of 0, a negative id or null (null > 0 is false) means no record was found.
            return nLoginDataId > 0 ? true : false;
        }
    }
}
