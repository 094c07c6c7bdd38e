/*
 * Builds an encrypted archive file from exported or backed-up XML data. A constructor fixes the
 * mode, and Init sends it to InitExport or InitBackup. These resolve the file paths, check that a
 * public key exists, open a shared ZipFile with a temporary archive path, load the specification's
 * "export" nodes and clear the collected extensions. Export or Backup then writes XML per query
 * and gathers Extension records, and AddToZip adds files to the archive. DoFinish must come last:
 * it writes the summary XML files, checks the archive's entry count, AES-encrypts the archive and
 * RSA-encrypts the AES key. It then writes the key bytes followed by the archive bytes to
 * m_sGeneratedExportFileName.
 */
using Concevis.Data.Common;
using Concevis.Diagnostics;
using Concevis.Windows;
using Ionic.Zip;
using Newtonsoft.Json;
using SOSTAT.AESCodec;
using SOSTAT.Entities.Export;
using SOSTAT.Office;
using SOSTAT.Services.Impex;
using SOSTAT.Services.Infrastructure;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.Properties;
using SOSTAT.Services.Repository;
using Shared.RSACrypto;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace SOSTAT.Services.Impex
{
	/// <summary>
	/// Holds per-run state (paths, open archive, file counter, collected extensions), so one
	/// instance serves one Init-to-DoFinish run at a time; calling Init again resets the archive,
	/// counter and extensions.
	/// </summary>
	public class ExportService : IExport
	{
		// File and Folders
		private const string m_csBackupSpecFile = "ExportBkUpSpecification.xml";

		private const string m_csBackupSpecSchemaFile = "ExportBkUpSpecificationSchema.xml";

		private const string m_csExportSpecFile = "ExportSpecification.xml";

		private const string m_csExportSpecSchemaFile = "ExportSpecificationSchema.xml";

		private const string m_csExportVersion = "3.00";

		/// <summary>
		/// Appended to m_csExportVersion to form the Version element in version.xml.
		/// </summary>
		private const string m_csExpVerExt = ", 01.2016";

		/// <summary>
		/// Filled by WriteHeader from a database scalar query just before it is written.
		/// </summary>
		private string m_sDBVer;

		/// <summary>
		/// Working folder with a trailing backslash; the temporary archive, temporary key file and
		/// intermediate XML files are created here.
		/// </summary>
		private string m_sExportPath; // Exportverzeichnis

		/// <summary>
		/// Folder of the target file, always ending in a backslash so file names can be appended
		/// directly.
		/// </summary>
		private string m_sExportDirectory; // Exportverzeichnis

		/// <summary>
		/// First taken from the registry or the Init argument, then replaced by the specification's
		/// "exportfile" attribute; DoFinish deletes the file with this name before writing the
		/// result.
		/// </summary>
		private string m_sExportFileName; // Name der Exportdatei

		/// <summary>
		/// Backup counterpart of m_sExportPath; set by InitBackup only.
		/// </summary>
		private string m_sBackupPath;

		private string m_sBackupDirectory;

		private string m_sBackupFileName;

		private string m_sSpecificationPath;

		private string m_sKeyPath;

		/// <summary>
		/// Path to the public key file used in backup mode; InitBackup fails if the file does not
		/// exist.
		/// </summary>
		private string m_sBkUpPubKey; // public key for backup

		private string m_sExpPubKey; // public key for export

		/// <summary>
		/// Static, so every constructor that sets it changes the registry key for all instances and
		/// for the static ReadSpezPath and ReadKeyPath.
		/// </summary>
		private static string m_sUserConfigKeyName;

		private CDbObjectFactory m_dbObjectFactory = null;

		private DbTransaction m_dbTransaction = null;

		/// <summary>
		/// Filled by CountExpectedDossiers during InitExport and handed to each Transformation run
		/// by Export.
		/// </summary>
		private int m_nExpectedAnfangszustaende;

		private int m_nExpectedStichtage;

		private int m_nExportjahr;

		/// <summary>
		/// Created by InitExport or InitBackup and disposed in DoFinish; AddToZip(string) needs it,
		/// so Init must run first.
		/// </summary>
		private ZipFile m_objZip = null;

		/// <summary>
		/// Temporary archive that every AddToZip call saves to and that DoFinish later encrypts in
		/// place.
		/// </summary>
		private string m_sTempZipFile;

		/// <summary>
		/// Number of files added through AddToZip(string); compared with the archive's entry count
		/// after each add and after reading the archive back in DoFinish.
		/// </summary>
		private int m_nZipFileCount = 0;

		/// <summary>
		/// Defaults to the running executable's file version; the full constructor replaces it with
		/// its argument.
		/// </summary>
		private string m_sFFSVersion = $"[SOSTAT] {FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion}";

		private string m_sPlausiVer = "3.00.00";

		private Transformation.eExportTyp m_eExportTyp = Transformation.eExportTyp.eExport;

		/// <summary>
		/// -1 means no institution restriction; WriteHeader then writes an empty Einschraenkung
		/// element.
		/// </summary>
		private int m_nInstitutionId = -1;

		/// <summary>
		/// Extension records gathered from every Export or Backup call; cleared by Init and written
		/// out by WriteExtension.
		/// </summary>
		private List<Extension> m_oExtensions = new List<Extension>();

		/// <summary>
		/// Full path of the final encrypted file; built by GenerateExportFileName in export mode,
		/// and from directory plus file name in backup mode.
		/// </summary>
		private string m_sGeneratedExportFileName = string.Empty;

		/// <summary>
		/// Language id passed to the Excel report queries.
		/// </summary>
		private int m_nSpracheId = 1;


		#region Properties

		public string ExportPath
		{
			get { return m_sExportPath; }
		}

		public string BackupPath
		{
			get { return m_sBackupPath; }
		}

		public string GeneratedExportFileName
		{
			get { return m_sGeneratedExportFileName; }
		}

		public string SpecificationPath
		{
			get { return m_sSpecificationPath; }
		}

		/// <summary>
		/// Returns the live list rather than a copy, so callers see and can change the collected
		/// records.
		/// </summary>
		public List<Extension> Extensions
		{
			get { return m_oExtensions; }
		}

		public int SpracheId
		{
			get
			{
				return m_nSpracheId;
			}
			set
			{
				m_nSpracheId = value;
			}
		}

		#endregion Properties

		/// <summary>
		/// Leaves the mode at eExport with no database factory and does not touch the static key
		/// name.
		/// </summary>
		public ExportService()
		{
		}

		public ExportService(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction,
			string sUserConfigKeyName, Transformation.eExportTyp eMode, int nExportJahr, int nInstitutionId,
			string sFFSVersion, int nSpracheId)
		{
			m_dbObjectFactory = dbObjectFactory;
			m_dbTransaction = dbTransaction;
			m_eExportTyp = eMode;
			m_nExportjahr = nExportJahr;
			m_nInstitutionId = nInstitutionId;
			// Overwrites the static key name shared by all instances.
			m_sUserConfigKeyName = sUserConfigKeyName;
			m_sFFSVersion = sFFSVersion;
			m_nSpracheId = nSpracheId;
		}

		/// <summary>
		/// Leaves the year at 0, the institution at -1 (no restriction) and the version string at
		/// the executable's file version; no transaction is stored.
		/// </summary>
		public ExportService(CDbObjectFactory dbObjectFactory, string sUserConfigKeyName, Transformation.eExportTyp eMode, int nSpracheId)
		{
			m_dbObjectFactory = dbObjectFactory;
			m_eExportTyp = eMode;
			m_sUserConfigKeyName = sUserConfigKeyName;
			m_nSpracheId = nSpracheId;
		}

		/// <summary>
		/// Any mode other than eExport is handled as a backup; domNodeList is null whenever the
		/// chosen Init returns false before loading the specification.
		/// </summary>
		public bool Init(out XmlNodeList domNodeList, string sFilePath = null)
		{
			bool bReturn = false;
			if (m_eExportTyp == Transformation.eExportTyp.eExport)
			{
				bReturn = InitExport(out domNodeList, sFilePath);
			}
			else
			{
				bReturn = InitBackup(out domNodeList, sFilePath);
			}

			return bReturn;
		}

		/// <summary>
		/// Returns false when the export public key file is missing or when the expected-dossier
		/// counts cannot be read; returns the specification's "export" nodes for the caller to
		/// process.
		/// </summary>
		public bool InitExport(out XmlNodeList domNodeList, string sExportFilePath = null)
		{
			domNodeList = null;

			// With no argument, both the target file and the working folder come from the
			// registry; with an argument, the working folder is the argument's own folder.
			string m_sFilePath = sExportFilePath == null ? SOSTATRegistryService.GetValue(m_sUserConfigKeyName + "\\user", "ExpFilePath") : sExportFilePath;
			m_sExportDirectory = Path.GetDirectoryName(m_sFilePath) + "\\";
			m_sExportFileName = Path.GetFileName(m_sFilePath);

			// Sektion: User
			m_sExportPath = sExportFilePath == null ? SOSTATRegistryService.GetValue(m_sUserConfigKeyName + "\\user", "ExportPath") : Path.GetDirectoryName(Path.GetFullPath(sExportFilePath)) + "\\";
			if (!Directory.Exists(m_sExportPath))
			{
				Directory.CreateDirectory(m_sExportPath);
			}

			// The specification path is concatenated directly with file names, so the configured
			// value has to end with a path separator.
			m_sSpecificationPath = ReadSpezPath();
			m_sKeyPath = ReadKeyPath();

			// Public Key
			m_sExpPubKey = SOSTATRegistryService.GetValue(m_sUserConfigKeyName + "\\allgemein", "ExpPubKey");
			if (!File.Exists(m_sExpPubKey))
			{
				MessageBox.Show(string.Format(Resources.IDS_KEY_NOT_FOUND_FMT, "Export Public Key", m_sExpPubKey), Application.ProductName);
				return false;
			}

			m_objZip = new ZipFile();
			m_nZipFileCount = 0;
			// Only the file name of the system temp file is reused, placed in the working folder
			// with ".zip" appended; for example "tmp1A2B.tmp" gives m_sExportPath +
			// "tmp1A2B.tmp.zip".
			m_sTempZipFile = m_sExportPath + Path.GetFileName(Path.GetTempFileName()) + ".zip";
			// Loading the specification overwrites m_sExportFileName with the "exportfile"
			// attribute; GenerateExportFileName runs afterwards and uses only the directory.
			domNodeList = LoadExportSpecification();
			GenerateExportFileName();

			// Clears records left by an earlier run of the same instance, so extension.xml
			// reflects only this run.
			if (m_oExtensions.Count > 0)
			{
				m_oExtensions.RemoveRange(0, m_oExtensions.Count);
			}

			// Success now depends only on the two counting queries; a failure there has already
			// been shown to the user.
			return CountExpectedDossiers();
		}

		/// <summary>
		/// Unlike InitExport, this does not count dossiers or query the institution; the final file
		/// name is simply the configured directory plus file name.
		/// </summary>
		public bool InitBackup(out XmlNodeList domNodeList, string sBackupFilePath = null)
		{
			domNodeList = null;

			string m_sFilePath = sBackupFilePath == null ? SOSTATRegistryService.GetValue(m_sUserConfigKeyName + "\\user", "BkUpFilePath") : sBackupFilePath;
			m_sBackupDirectory = Path.GetDirectoryName(m_sFilePath) + @"\";
			m_sBackupFileName = Path.GetFileName(m_sFilePath);

			// Sektion: User
			m_sBackupPath = sBackupFilePath == null ? SOSTATRegistryService.GetValue(m_sUserConfigKeyName + @"\user", "ExportPath") : Path.GetDirectoryName(sBackupFilePath) + @"\";
			if (!Directory.Exists(m_sBackupPath))
			{
				Directory.CreateDirectory(m_sBackupPath);
			}

			m_sSpecificationPath = ReadSpezPath();
			m_sKeyPath = ReadKeyPath();

			// Public Key
			m_sBkUpPubKey = SOSTATRegistryService.GetValue(m_sUserConfigKeyName + "\\user", "BkUpPubKey");
			if (!File.Exists(m_sBkUpPubKey))
			{
				MessageBox.Show(string.Format(Resources.IDS_KEY_NOT_FOUND_FMT, "Backup Public Key", m_sBkUpPubKey), Application.ProductName);
				return false;
			}

			m_objZip = new ZipFile();
			m_nZipFileCount = 0;
			m_sTempZipFile = m_sBackupPath + Path.GetFileName(Path.GetTempFileName()) + ".zip";
			domNodeList = LoadBackupSpecification();
			// In backup mode the target is the configured file itself; DoFinish renames any
			// existing file with that name before writing.
			m_sGeneratedExportFileName = m_sBackupDirectory + m_sBackupFileName;

			if (m_oExtensions.Count > 0)
			{
				m_oExtensions.RemoveRange(0, m_oExtensions.Count);
			}

			return true;
		}

		/// <summary>
		/// Runs one export query through a Transformation that writes sXMLFile and returns
		/// Extension records, which are appended to m_oExtensions for WriteExtension; exceptions
		/// from DoExportTrans propagate to the caller.
		/// </summary>
		public bool Export(
			string sXMLFile,
			string sXSLFile,
			string sSQL)
		{
			bool bReturn = true;
			Transformation oTrans = new Transformation();
			oTrans.Environment = Transformation.eEnvironment.eRunSOSTAT;
			oTrans.ExportType = Transformation.eExportTyp.eExport;
			oTrans.ExportYear = m_nExportjahr;
			oTrans.SozialleistungstraegerId = m_nInstitutionId;
			// The expected counts come from CountExpectedDossiers, so InitExport has to run before
			// Export.
			oTrans.ExpectedAnfangszustaende = m_nExpectedAnfangszustaende;
			oTrans.ExpectedStichtage = m_nExpectedStichtage;
			oTrans.DbObjectFactory = m_dbObjectFactory;
			oTrans.SchrittWeite = 5000;
			oTrans.XMLFile = sXMLFile;
			List<Extension> myExtensions = oTrans.DoExportTrans(sSQL);
			if (myExtensions != null)
			{
				m_oExtensions.AddRange(myExtensions);
			}
			return bReturn;
		}

		/// <summary>
		/// Like Export, but in backup mode without the year, institution or expected counts.
		/// </summary>
		public bool Backup(
			string sXMLFile,
			string sXSLFile,
			string sSQL)
		{
			bool bReturn = true;
			Transformation oTrans = new Transformation();
			oTrans.Environment = Transformation.eEnvironment.eRunSOSTAT;
			oTrans.ExportType = Transformation.eExportTyp.eBackup;
			oTrans.DbObjectFactory = m_dbObjectFactory;
			oTrans.SchrittWeite = 5000;
			oTrans.XMLFile = sXMLFile;
			List<Extension> myExtensions = oTrans.DoExportTrans(sSQL);
			if (myExtensions != null)
			{
				m_oExtensions.AddRange(myExtensions);
			}
			return bReturn;
		}

		/// <summary>
		/// für den Upload
		/// </summary>
		/// <param name="sRSAKeyFile"></param>
		/// <param name="sXmlDir"></param>
		/// <param name="sTargetFile"></param>
		/// <returns></returns>
		public bool ZipAndEncryptFiles(string sRSAKeyFile, string sXmlDir, string sTargetFile)
		{
			if (!File.Exists(sRSAKeyFile))
			{
				MessageBox.Show(string.Format(Resources.IDS_KEY_NOT_FOUND_FMT, "Public Key", sRSAKeyFile), Application.ProductName);
				return false;
			}

			// Ordner anlegen falls noch nicht vorhanden
			if (!Directory.Exists(Path.GetDirectoryName(sTargetFile)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(sTargetFile));
			}
			else
				File.Delete(sTargetFile);

			ZipFile zip = new ZipFile();
			string sTempZipFile = sTargetFile + Path.GetFileName(Path.GetTempFileName()) + ".zip";

			// first add files to zip
			string[] arrFiles = Directory.GetFiles(Path.GetDirectoryName(sXmlDir), Path.GetFileName(sXmlDir));
			foreach (string sFile in arrFiles)
			{
				// Each call saves the whole archive again, so the temporary archive is rewritten
				// once per file.
				AddToZip(zip, sFile, sTempZipFile);
			}
			// Disposed before the temporary archive is encrypted in place.
			zip.Dispose();

			string sTempAESKeyFile = sTargetFile + Path.GetFileName(Path.GetTempFileName()) + ".key";
			EncryptZipFileWithAES(sTempAESKeyFile, sTempZipFile);

			RSACrypto myCrypto = new RSACrypto();
			string sError = string.Empty;
			// The AES key file is encrypted in place using the RSA public key file and a 2048-bit
			// key size; on failure the library's error text becomes the exception message.
			if (!myCrypto.PublicEncryptFile(sTempAESKeyFile, sTempAESKeyFile, ref sError, sRSAKeyFile, 2048))
			{
				throw new Exception(sError);
			}

			// merge key and daten files
			byte[] arrKey = File.ReadAllBytes(sTempAESKeyFile);
			File.Delete(sTempAESKeyFile);
			byte[] arrData = File.ReadAllBytes(sTempZipFile);
			File.Delete(sTempZipFile);
			byte[] retBytes = new byte[(arrKey.Length + arrData.Length)];
			Buffer.BlockCopy(arrKey, 0, retBytes, 0, arrKey.Length);
			Buffer.BlockCopy(arrData, 0, retBytes, arrKey.Length, arrData.Length);
			File.WriteAllBytes(sTargetFile, retBytes);

			return true;
		}

		/// <summary>
		/// Static, and reads under the static key name; returns Resources.IDS_NOT_FOUND when the
		/// value is missing.
		/// </summary>
		internal static string ReadSpezPath()
		{
			return CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, m_sUserConfigKeyName + "\\allgemein", "SpezPath", Resources.IDS_NOT_FOUND);
		}

		internal static string ReadKeyPath()
		{
			return CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.User, m_sUserConfigKeyName + "\\allgemein", "KeyPath", Resources.IDS_NOT_FOUND);
		}

		/// <summary>
		/// Loads ExportSpecification.xml from the specification path and returns every "export"
		/// element in document order. An XmlException is rethrown with the file name. A missing
		/// file or a missing "exportfile" attribute fails outside that inner catch, so the outer
		/// catch prefixes all errors with the method name.
		/// </summary>
		private XmlNodeList LoadExportSpecification()
		{
			XmlNodeList nodeList = null;
			string sErrMsg = string.Empty;
			string sFilename = string.Empty;

			try
			{
				XmlDocument exportSpecification = new XmlDocument();

				sFilename = m_sSpecificationPath + m_csExportSpecFile;
				string sFilenameSchema = m_sSpecificationPath + m_csExportSpecSchemaFile;

				try
				{
					exportSpecification.Load(sFilename);
				}
				catch (XmlException exc)
				{
					throw new Exception("Export Specification file is invalid according to XML Schema or not found. " + Environment.NewLine + "(" + sFilename + "): " + exc.Message);
				}

				// Exportdatei ersetzen
				m_sExportFileName = exportSpecification.DocumentElement.Attributes.GetNamedItem("exportfile").InnerText;

				nodeList = exportSpecification.GetElementsByTagName("export");
			}
			catch (Exception exc)
			{
				throw new Exception("LoadExportSpecification: " + Environment.NewLine + exc.Message);
			}

			return nodeList;
		}

		/// <summary>
		/// Same as LoadExportSpecification but for the backup specification, and it does not change
		/// any file name.
		/// </summary>
		private XmlNodeList LoadBackupSpecification()
		{
			XmlNodeList nodeList = null;
			string sErrMsg = string.Empty;
			string sFilename = string.Empty;

			try
			{
				XmlDocument exportSpecification = new XmlDocument();

				sFilename = m_sSpecificationPath + m_csBackupSpecFile;
				string sFilenameSchema = m_sSpecificationPath + m_csBackupSpecSchemaFile;

				try
				{
					exportSpecification.Load(sFilename);
				}
				catch (XmlException exc)
				{
					throw new Exception("Backup Specification file is invalid according to XML Schema or not found. " + Environment.NewLine + "(" + sFilename + "): " + exc.Message);
				}

				nodeList = exportSpecification.GetElementsByTagName("export");
			}
			catch (Exception exc)
			{
				throw new Exception("LoadBackupSpecification: " + Environment.NewLine + exc.Message);
			}

			return nodeList;
		}

		/// <summary>
		/// Builds "&lt;directory&gt;&lt;id&gt;_&lt;name&gt;_&lt;year&gt;.exp" from the first
		/// institution row; for example "C:\exp\", id 12, name "A/B" and year 2015 give
		/// "C:\exp\12_A B_2015.exp". With no row the result is "C:\exp\2015.exp". Errors are only
		/// traced, which leaves the name partly built.
		/// </summary>
		private void GenerateExportFileName()
		{
			DataSet ds = null;

			try
			{
				ds = new DataSet();
				Cursor.Current = Cursors.WaitCursor;

				string sSQL = SqlStatementsImpex.GetMaxSozialleistungstraegerSQL(m_nExportjahr, m_nInstitutionId);
				SqlCommand cmd = new SqlCommand();
				// A new connection from the factory's connection string, so this query does not
				// take part in m_dbTransaction; the adapter's Fill opens and closes it.
				cmd.Connection = new SqlConnection(m_dbObjectFactory.ConnectionString);
				cmd.CommandText = sSQL;
				SqlDataAdapter da = new SqlDataAdapter(cmd.CommandText, cmd.Connection);
				ds = new DataSet("dsl");
				da.Fill(ds);

				m_sGeneratedExportFileName = m_sExportDirectory;
				if (ds.Tables[0].Rows.Count > 0)
				{
					// Institutionsnummer + Institutionsname + Jahr

					string sId = Convert.ToString(ds.Tables[0].Rows[0]["sozialleistungstraeger_id"]);
					string sName = Convert.ToString(ds.Tables[0].Rows[0]["name1"]);
					m_sGeneratedExportFileName = m_sGeneratedExportFileName + sId + "_" + GetValidFileName(sName) + "_";
				}
				m_sGeneratedExportFileName = m_sGeneratedExportFileName + m_nExportjahr.ToString() + ".exp";
			}
			catch (Exception exc)
			{
				CTrace.TraceException(exc.StackTrace, exc.Message);
			}
		}

		/// <summary>
		/// Replaces each character that Windows forbids in file names with a space, so "A:B?"
		/// becomes "A B "; a null name throws.
		/// </summary>
		public string GetValidFileName(string sName)
		{
			sName = sName.Replace(@"\", " ");
			sName = sName.Replace("/", " ");
			sName = sName.Replace(":", " ");
			sName = sName.Replace("*", " ");
			sName = sName.Replace("?", " ");
			sName = sName.Replace("\"", " ");
			sName = sName.Replace("<", " ");
			sName = sName.Replace(">", " ");
			sName = sName.Replace("|", " ");
			return sName;
		}

		/// <summary>
		/// Adds the file at the archive root and counts it. If the archive's entry count then
		/// differs from the counter, a message is shown and false is returned without saving.
		/// Otherwise the whole archive is saved to the temporary path, with one retry after 500 ms;
		/// a second failure propagates.
		/// </summary>
		public bool AddToZip(string sXMLFile)
		{
			m_objZip.AddFile(sXMLFile, "");
			m_nZipFileCount++;
			if (m_objZip.Count != m_nZipFileCount)
			{
				MessageBox.Show(string.Format(Resources.IDS_ZIP_FEHLER, sXMLFile), Application.ProductName);
				return false;
			}
			try
			{
				m_objZip.Save(m_sTempZipFile);
			}
			catch (System.Exception exc)
			{
				string sMessage = exc.Message;
				Thread.Sleep(500);
				m_objZip.Save(m_sTempZipFile);
			}
			return true;
		}

		/// <summary>
		/// Same add-and-save with one retry, but on a caller-owned archive and without the
		/// entry-count check.
		/// </summary>
		public bool AddToZip(ZipFile zip, string sXMLFile, string sTempZipFile)
		{
			zip.AddFile(sXMLFile, "");
			try
			{
				zip.Save(sTempZipFile);
			}
			catch (System.Exception exc)
			{
				string sMessage = exc.Message;
				Thread.Sleep(500);
				zip.Save(sTempZipFile);
			}
			return true;
		}



		/// <summary>
		/// Completes the run; it must follow Init and all Export or Backup calls. It writes and
		/// archives the summary XML files, deletes the database entries that were archived, checks
		/// the archive, encrypts it and writes the key-plus-data file. In export mode it then
		/// writes two Excel reports and deletes approved section mutations.
		/// </summary>
		public void DoFinish()
		{
			string m_sActualPath = string.Empty;
			string m_sActualDirectory = string.Empty;
			string m_sActualFileName = string.Empty;

			if (m_eExportTyp == Transformation.eExportTyp.eExport)
			{
				m_sActualPath = m_sExportPath;
				m_sActualDirectory = m_sExportDirectory;
				m_sActualFileName = m_sExportFileName;
			}
			else
			{
				m_sActualPath = m_sBackupPath;
				m_sActualDirectory = m_sBackupDirectory;
				m_sActualFileName = m_sBackupFileName;
			}

			// Used only to delete login entries and old autoupdate log entries after their files
			// have been archived.
			Transformation myTrans = new Transformation();
			myTrans.ExportYear = m_nExportjahr;
			myTrans.SozialleistungstraegerId = m_nInstitutionId;
			myTrans.DbObjectFactory = m_dbObjectFactory;

			// version.xml
			string sFileNameVersion = m_sActualPath + "version.xml";
			// AddToZip saves the archive right away, so version.xml is already stored before it is
			// moved below.
			WriteHeader(sFileNameVersion, m_eExportTyp);
			AddToZip(sFileNameVersion);

			// The target directory ends in a backslash, so GetDirectoryName returns that folder
			// itself. For working "C:\work\" and target "C:\exp\", version.xml is copied to
			// "C:\exp\version.xml" and removed from "C:\work\"; when both folders are the same the
			// file simply stays.
			if (Path.GetDirectoryName(sFileNameVersion) != Path.GetDirectoryName(m_sActualDirectory))
			{
				File.Copy(sFileNameVersion, m_sActualDirectory + "version.xml", true);
				File.Delete(sFileNameVersion);
			}

			// extension.xml
			string sFileNameExt = m_sActualPath + "extension.xml";
			string sFileNameExtBfs = m_sActualPath + "extension_bfs.xml";
			// extension.xml is later kept beside the target, while extension_bfs.xml, which also
			// lists the non-exported dossiers, goes only into the archive and is then deleted.
			WriteExtension(sFileNameExt, sFileNameExtBfs);
			AddToZip(sFileNameExt);

			if (Path.GetDirectoryName(sFileNameExt) != Path.GetDirectoryName(m_sActualDirectory))
			{
				File.Copy(sFileNameExt, m_sActualDirectory + "extension.xml", true);
				File.Delete(sFileNameExt);
			}

			AddToZip(sFileNameExtBfs);
			File.Delete(sFileNameExtBfs);

			// ungültige Fallbearbeitungsnummern
			string sFileNameUFBN = m_sActualPath + "UngueltigeFallbearbeitungsnummern.xml";
			if (WriteUngueltigeFallbearbeitungsnummern(sFileNameUFBN))
			{
				AddToZip(sFileNameUFBN);
				File.Delete(sFileNameUFBN);
			}

			// Infrastruktur
			string sFileNameInfr = m_sActualPath + "infrastruktur.xml";
			// Login entries are deleted only after infrastruktur.xml is in the archive;
			// WriteInfrastruktur returns false when no registration data set is returned, so
			// nothing is deleted then.
			if (WriteInfrastruktur(sFileNameInfr))
			{
				AddToZip(sFileNameInfr);
				File.Delete(sFileNameInfr);

				myTrans.DeleteLoginEntries();
			}

			// Autoupdate Log
			string sFileNameAutoupdateLog = SOSTATRegistryService.GetAutoupdateLogPath();
			if (File.Exists(sFileNameAutoupdateLog))
			{
				AddToZip(sFileNameAutoupdateLog);
			}

			sFileNameAutoupdateLog = m_sActualPath + "autoupdate_log.xml";
			// WriteAutoupdateLog has no exception handling, so a write or query failure here
			// aborts DoFinish before encryption.
			if (WriteAutoupdateLog(sFileNameAutoupdateLog))
			{
				AddToZip(sFileNameAutoupdateLog);
				File.Delete(sFileNameAutoupdateLog);
				myTrans.DeleteOldAutoupdateLogEntries();
			}

			// After disposal the shared archive cannot take more files; another run needs a new
			// Init.
			m_objZip.Dispose();

			// Sicherstellen, dass kein Fehler bei m_objZip.Save geschluckt wird
			Thread.Sleep(500);
			// Reading the archive back catches a save that silently lost entries. For example, 7
			// counted files but 6 entries throws the formatted message with "6" and "7".
			ZipFile oTemp = ZipFile.Read(m_sTempZipFile);
			if (oTemp.Count != m_nZipFileCount)
			{
				string sError = string.Empty;
				if (m_eExportTyp == Transformation.eExportTyp.eExport)
				{
					sError = Resources.IDS_EXPORT_ZIP_FEHLER;
				}
				else
				{
					sError = Resources.IDS_BACKUP_ZIP_FEHLER;
				}
				sError = string.Format(sError, oTemp.Count.ToString(), m_nZipFileCount.ToString());

				throw new Exception(sError);
			}
			oTemp.Dispose();

			// Move data from temp datafile to specified file

			string sTempAESKeyFile = m_sActualPath + Path.GetFileName(Path.GetTempFileName()) + ".key";

			string sPubKey = string.Empty;
			if (m_eExportTyp == Transformation.eExportTyp.eExport)
			{
				sPubKey = m_sExpPubKey;
			}
			else
			{
				sPubKey = m_sBkUpPubKey;
			}

			// A fresh AES key is generated for every run and written to the temporary key file
			// before the archive is encrypted in place.
			AESCodec.AESCodec objCodec = new AESCodec.AESCodec();
			objCodec.GenerateKey();
			objCodec.TargetOverwrite = true;
			objCodec.WriteKey(sTempAESKeyFile);
			objCodec.EncryptFile(m_sTempZipFile, m_sTempZipFile);

			RSACrypto myCrypto = new RSACrypto();
			string sRsaError = string.Empty;
			// Encrypts the AES key file in place with the mode's public key and a 2048-bit key
			// size; on failure the error text is thrown.
			if (!myCrypto.PublicEncryptFile(sTempAESKeyFile, sTempAESKeyFile, ref sRsaError, sPubKey, 2048))
			{
				throw new Exception(sRsaError);
			}

			// Processes pending window messages so the UI stays responsive between the encryption
			// steps.
			System.Windows.Forms.Application.DoEvents();
			// merge key and daten files
			byte[] arrKey = File.ReadAllBytes(sTempAESKeyFile);
			File.Delete(sTempAESKeyFile);
			byte[] arrData = File.ReadAllBytes(m_sTempZipFile);
			File.Delete(m_sTempZipFile);

			try
			{
				// In backup mode an existing file is renamed to "<name>_yyyy-MM-dd_HH-mm-ss<ext>"
				// rather than overwritten. In export mode the file named by the specification is
				// deleted. Failures in either case are only traced, and writing continues.
				if (m_eExportTyp == Transformation.eExportTyp.eBackup)
				{
					if (File.Exists(m_sActualDirectory + m_sActualFileName))
					{
						string sOldFile = m_sActualDirectory + m_sActualFileName;
						string sExtension = Path.GetExtension(sOldFile);
						string sFileName = Path.GetFileNameWithoutExtension(sOldFile);

						sFileName = sFileName + "_" + DateTime.Now.ToString("yyyy-MM-dd") + "_" + DateTime.Now.ToString("HH-mm-ss") + sExtension;
						sFileName = m_sActualDirectory + sFileName;

						File.Move(sOldFile, sFileName);
					}
				}
				else
				{
					File.Delete(m_sActualDirectory + m_sActualFileName);
				}
			}
			catch (Exception ex)
			{
				CTrace.TraceException(ex.StackTrace, ex.Message);
			}

			// Same layout as ZipAndEncryptFiles: encrypted key bytes, then encrypted archive
			// bytes, with nothing between them.
			byte[] retBytes = new byte[(arrKey.Length + arrData.Length)];
			Buffer.BlockCopy(arrKey, 0, retBytes, 0, arrKey.Length);
			Buffer.BlockCopy(arrData, 0, retBytes, arrKey.Length, arrData.Length);

			// WriteAllBytes replaces any existing file at this path.
			File.WriteAllBytes(m_sGeneratedExportFileName, retBytes);

			if (m_eExportTyp == Transformation.eExportTyp.eExport)
			{
				// NichtExportierteDossiers und DetailliertePlausimeldungen
				WriteNichtExportierteDossiersExcelFile(m_sActualDirectory + @"NichtExportierteDossiers.xls");
				WriteDetailliertePlausimeldungenExcelFile(m_sActualDirectory + @"Plausi.xls");
			}

			// Sektionsmutationen löschen wenn Export
			if (m_eExportTyp == Transformation.eExportTyp.eExport)
			{
				// Runs only after the export file is written, so any earlier exception leaves the
				// approved section mutations in place.
				ISektionMutationRepository mutationRepository = new SektionMutationRepository(m_dbObjectFactory);
				mutationRepository.DeleteAll((int)SektionMutation.eStatus.eApprouvedForDeletion);
			}
		}

		/// <summary>
		/// Generates a new AES key, writes it to sTempAESKeyFile and encrypts the archive in place,
		/// overwriting it.
		/// </summary>
		private void EncryptZipFileWithAES(string sTempAESKeyFile, string sTempZipFile)
		{
			AESCodec.AESCodec objCodec = new AESCodec.AESCodec();
			objCodec.GenerateKey();
			objCodec.TargetOverwrite = true;
			objCodec.WriteKey(sTempAESKeyFile);
			objCodec.EncryptFile(sTempZipFile, sTempZipFile);
		}

		/// <summary>
		/// version.xml declares Windows-1252 and is written in that code page. Values
		/// are written without XML escaping. Returns false and shows a message on any error.
		/// </summary>
		private bool WriteHeader(string sFilename, Transformation.eExportTyp eExportType)
		{
			bool bReturnValue = false;

			try
			{
				// An empty name falls back to version.xml in the export working folder, even in
				// backup mode.
				if (sFilename == "")
				{
					sFilename = ExportPath + "version.xml";
				}

				StreamWriter swFile = new StreamWriter(sFilename, false, Encoding.GetEncoding(1252));

				swFile.WriteLine("<?xml version=\"1.0\" encoding=\"Windows-1252\"?>");
				swFile.WriteLine("<Export>");
				swFile.WriteLine("<Version>" + m_csExportVersion + m_csExpVerExt + "</Version>");

				// If the query fails and leaves m_sDBVer null, the Length check throws and the
				// catch reports the error.
				CDbHelper.ExecuteScalar(m_dbObjectFactory, SqlStatements.GetDbVersion(), ref m_sDBVer);
				if (m_sDBVer.Length > 0)
				{
					swFile.WriteLine("<Datenbankversion>" + m_sDBVer + "</Datenbankversion>");
				}

				if (m_sPlausiVer.Length > 0)
				{
					swFile.WriteLine("<Plausiversion>" + m_sPlausiVer + "</Plausiversion>");
				}

				if (m_sFFSVersion.Length > 0)
				{
					swFile.WriteLine("<FFSversion>" + m_sFFSVersion + "</FFSversion>");
				}
				else
				{
					swFile.WriteLine("<FFSversion>[SOSTAT] 3.00, 01.2016</FFSversion>");
				}

				if (m_nInstitutionId != -1)
				{
					swFile.WriteLine("<Einschraenkung Institutionscode=\"" + m_nInstitutionId.ToString() + "\"/>");
				}
				else
				{
					swFile.WriteLine("<Einschraenkung />");
				}

				// Writes the numeric value of the mode enum, not its name.
				swFile.WriteLine("<Type>" + ((int)eExportType).ToString() + "</Type>");
				// The date uses the current culture's default format.
				swFile.WriteLine("<Date>" + DateTime.Now.ToString() + "</Date>");

				swFile.WriteLine("</Export>");
				swFile.Close();

				bReturnValue = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show("WriteHeader: Error when writing file '" + sFilename + "'. Err.Description: " + exc.Message, Application.ProductName);
				bReturnValue = false;
			}

			return bReturnValue;
		}

		/// <summary>
		/// Writes two files line by line: extension.xml holds the extension groups, and
		/// extension_bfs.xml holds the same groups plus one dossier element per non-exported
		/// dossier row. Each column caption becomes an element name, and values are written without
		/// escaping. Any exception shows a message and returns false.
		/// </summary>
		private bool WriteExtension(string sExtensionFilename, string sExtensionBfsFilename)
		{
			try
			{
				string sKeyName = string.Empty;
				string sExtension = string.Empty;
				DataSet oDsl = null;
				StreamWriter swfExt = new StreamWriter(sExtensionFilename, false, Encoding.GetEncoding(1252));
				StreamWriter swfExtBfs = new StreamWriter(sExtensionBfsFilename, false, Encoding.GetEncoding(1252));

				swfExt.WriteLine("<?xml version=\"1.0\" encoding=\"Windows-1252\"?>");
				swfExtBfs.WriteLine("<?xml version=\"1.0\" encoding=\"Windows-1252\"?>");

				swfExt.WriteLine("<Extension>");
				swfExtBfs.WriteLine("<NichtExportierteDossiers>");
				if (m_oExtensions != null && m_oExtensions.Count >= 0)
				{
					foreach (Extension extensionGroup in m_oExtensions)
					{
						sKeyName = extensionGroup.Name;
						// Lower-case umlauts are spelled out so the name can serve as an element
						// name; for example "Stichtagszustände" becomes "Stichtagszustaende".
						// Upper-case umlauts stay unchanged.
						sKeyName = sKeyName.Replace("ü", "ue");
						sKeyName = sKeyName.Replace("ö", "oe");
						sKeyName = sKeyName.Replace("ä", "ae");
						if (extensionGroup.SubExtensions == null)
						{
							swfExt.WriteLine("<" + sKeyName + ">" + extensionGroup.Item + "</" + sKeyName + ">");
							swfExtBfs.WriteLine("<" + sKeyName + ">" + extensionGroup.Item + "</" + sKeyName + ">");
						}
						else
						{
							swfExt.WriteLine("<" + sKeyName + ">" + extensionGroup.Item);
							swfExtBfs.WriteLine("<" + sKeyName + ">" + extensionGroup.Item);

							// Only the two named groups produce child elements with Institution
							// and Anzahl attributes taken from the sub-extension's name and item.
							foreach (Extension subExtension in extensionGroup.SubExtensions)
							{
								if (extensionGroup.Name == "AnfangszustandAusserhalbErhebungsperiode")
								{
									sExtension = "  <AnfangAusserhalbEP Institution='" + subExtension.Name + "' Anzahl='" + subExtension.Item + "' />";
								}
								else if (extensionGroup.Name == "StichtagszustandAbgeschlossen")
								{
									sExtension = "  <StichtagAbgeschlossen Institution='" + subExtension.Name + "' Anzahl='" + subExtension.Item + "' />";
								}

								if (sExtension != "")
								{
									swfExt.WriteLine(sExtension);
									swfExtBfs.WriteLine(sExtension);
								}
							}
							swfExt.WriteLine("</" + sKeyName + ">");
							swfExtBfs.WriteLine("</" + sKeyName + ">");
						}
					}

					swfExtBfs.WriteLine("<dossiers>");
					// Nicht exportierte Dossiers schreiben
					oDsl = new Transformation() { ExportYear = m_nExportjahr, SozialleistungstraegerId = m_nInstitutionId, DbObjectFactory = m_dbObjectFactory }.GetNichtExportierteDossiers();
					if (oDsl != null && oDsl.Tables[0].Rows.Count > 0)
					{
						for (int nRow = 0; nRow < oDsl.Tables[0].Rows.Count; nRow++)
						{
							// Errors on a single element are traced and skipped, so one bad row or
							// column does not stop the file.
							try
							{
								swfExtBfs.WriteLine("<dossier>");
							}
							catch (Exception exc)
							{
								CTrace.TraceException(exc.StackTrace, exc.Message);
							}
							foreach (DataColumn oColumn in oDsl.Tables[0].Columns)
							{
								try
								{
									swfExtBfs.WriteLine("<" + oColumn.Caption + ">" + Convert.ToString(oDsl.Tables[0].Rows[nRow][oColumn.Caption]) + "</" + oColumn.Caption + ">");
								}
								catch (Exception exc)
								{
									CTrace.TraceException(exc.StackTrace, exc.Message);
								}
							}
							swfExtBfs.WriteLine("</dossier>");
						}
					}
					oDsl = null;
					swfExtBfs.WriteLine("</dossiers>");
				}

				swfExt.WriteLine("</Extension>");
				swfExtBfs.WriteLine("</NichtExportierteDossiers>");

				swfExt.Close();
				swfExtBfs.Close();

				return true;
			}
			catch (Exception exc)
			{
				MessageBox.Show("WriteExtension: Error writing files " + sExtensionFilename + " and " + sExtensionBfsFilename + ". Err.Description: " + exc.Message, Application.ProductName);
			}

			return false;
		}

		/// <summary>
		/// Writes one feld element per invalid case row, with each column caption as a child
		/// element name and unescaped values; write errors are shown in a message.
		/// </summary>
		private bool WriteUngueltigeFallbearbeitungsnummern(string sFilename)
		{
			try
			{
				StreamWriter swfUFBN = new StreamWriter(sFilename, false, Encoding.GetEncoding(1252));
				DataSet oDsl = null;

				swfUFBN.WriteLine("<?xml version=\"1.0\" encoding=\"Windows-1252\"?>");

				swfUFBN.WriteLine("<UngueltigeFallbearbeitungsnummern>");

				oDsl = new Transformation() { ExportYear = m_nExportjahr, SozialleistungstraegerId = m_nInstitutionId, DbObjectFactory = m_dbObjectFactory }.GetUngueltigeFallbearbeitungsnummern();
				if (oDsl != null && oDsl.Tables[0].Rows.Count > 0)
				{
					for (int nRow = 0; nRow < oDsl.Tables[0].Rows.Count; nRow++)
					{
						try
						{
							swfUFBN.WriteLine("<feld>");
						}
						catch (Exception exc)
						{
							CTrace.TraceException(exc.StackTrace, exc.Message);
						}
						foreach (DataColumn oColumn in oDsl.Tables[0].Columns)
						{
							try
							{
								swfUFBN.WriteLine("<" + oColumn.Caption + ">" + Convert.ToString(oDsl.Tables[0].Rows[nRow][oColumn.Caption]) + "</" + oColumn.Caption + ">");
							}
							catch (Exception exc)
							{
								CTrace.TraceException(exc.StackTrace, exc.Message);
							}
						}
						swfUFBN.WriteLine("</feld>");
					}
				}
				oDsl = null;
				swfUFBN.WriteLine("</UngueltigeFallbearbeitungsnummern>");

				swfUFBN.Close();
			}
			catch (Exception exc)
			{
				MessageBox.Show("WriteUngueltigeFallbearbeitungsnummern: Error writing file " + sFilename + ". Err.Description: " + exc.Message, Application.ProductName);
			}
			return true;
		}

		/// <summary>
		/// Writes one Anmeldung element per registration row, with values passed through
		/// modImpex.HTMLEncode. Returns true only when the query returned a data set; DoFinish
		/// deletes login entries based on that result.
		/// </summary>
		private bool WriteInfrastruktur(string sInfrastrukturFilename)
		{
			try
			{
				StreamWriter swfInfr = new StreamWriter(sInfrastrukturFilename, false, Encoding.GetEncoding(1252));
				DataSet oDsl = null;

				swfInfr.WriteLine("<?xml version=\"1.0\" encoding=\"Windows-1252\"?>");

				swfInfr.WriteLine("<Infrastruktur>");

				oDsl = new Transformation() { ExportYear = m_nExportjahr, SozialleistungstraegerId = m_nInstitutionId, DbObjectFactory = m_dbObjectFactory }.GetAnmeldungen();
				if (oDsl != null)
				{
					if (oDsl.Tables[0].Rows.Count > 0)
					{
						for (int nRow = 0; nRow < oDsl.Tables[0].Rows.Count; nRow++)
						{
							try
							{
								swfInfr.WriteLine("<Anmeldung>");
							}
							catch (Exception exc)
							{
								CTrace.TraceException(exc.StackTrace, exc.Message);
							}
							foreach (DataColumn oColumn in oDsl.Tables[0].Columns)
							{
								try
								{
									swfInfr.WriteLine("<" + oColumn.Caption + ">" + modImpex.HTMLEncode(Convert.ToString(oDsl.Tables[0].Rows[nRow][oColumn.Caption])) + "</" + oColumn.Caption + ">");
								}
								catch (Exception exc)
								{
									CTrace.TraceException(exc.StackTrace, exc.Message);
								}
							}
							swfInfr.WriteLine("</Anmeldung>");
						}
					}
					oDsl = null;
					swfInfr.WriteLine("</Infrastruktur>");
					swfInfr.Close();

					return true;
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("WriteInfrastruktur: Error writing file " + sInfrastrukturFilename + ". Err.Description: " + exc.Message, Application.ProductName);
			}

			return false;
		}

		/// <summary>
		/// Writes one logEreignis element per autoupdate log row, with values passed through
		/// modImpex.HTMLEncode; any exception reaches the caller.
		/// </summary>
		private bool WriteAutoupdateLog(string sAutoupdateLogFilename)
		{
			StreamWriter swfAutoupdateLog = new StreamWriter(sAutoupdateLogFilename, false, Encoding.GetEncoding(1252));
			DataSet oDsl = null;

			swfAutoupdateLog.WriteLine("<?xml version=\"1.0\" encoding=\"Windows-1252\"?>");

			swfAutoupdateLog.WriteLine("<autoUpdateLog>");

			oDsl = new Transformation() { DbObjectFactory = m_dbObjectFactory, ExportYear = m_nExportjahr, SozialleistungstraegerId = m_nInstitutionId }.GetAutoupdateLog();
			if (oDsl != null && oDsl.Tables[0].Rows.Count > 0)
			{
				for (int nRow = 0; nRow < oDsl.Tables[0].Rows.Count; nRow++)
				{
					try
					{
						swfAutoupdateLog.WriteLine("<logEreignis>");
					}
					catch (Exception exc)
					{
						CTrace.TraceException(exc.StackTrace, exc.Message);
					}
					foreach (DataColumn oColumn in oDsl.Tables[0].Columns)
					{
						try
						{
							swfAutoupdateLog.WriteLine("<" + oColumn.Caption + ">" + modImpex.HTMLEncode(Convert.ToString(oDsl.Tables[0].Rows[nRow][oColumn.Caption])) + "</" + oColumn.Caption + ">");
						}
						catch (Exception exc)
						{
							CTrace.TraceException(exc.StackTrace, exc.Message);
						}
					}
					swfAutoupdateLog.WriteLine("</logEreignis>");
				}
			}
			oDsl = null;
			swfAutoupdateLog.WriteLine("</autoUpdateLog>");
			swfAutoupdateLog.Close();

			return true;
		}

		/// <summary>
		/// Writes one plausexAufruf element per row; exceptions are only traced and make it return
		/// false.
		/// </summary>
		private bool WritePlausexAufrufe(string sFilename)
		{
			try
			{
				StreamWriter swfOut = new StreamWriter(sFilename, false, Encoding.GetEncoding(1252));
				DataSet oDsl = null;

				swfOut.WriteLine("<?xml version=\"1.0\" encoding=\"Windows-1252\"?>");

				swfOut.WriteLine("<plausexAufrufe>");

				oDsl = new Transformation() { ExportYear = m_nExportjahr, SozialleistungstraegerId = m_nInstitutionId, DbObjectFactory = m_dbObjectFactory }.GetPlausexAufrufe();
				if (oDsl != null && oDsl.Tables[0].Rows.Count > 0)
				{
					for (int nRow = 0; nRow < oDsl.Tables[0].Rows.Count; nRow++)
					{
						try
						{
							swfOut.WriteLine("<plausexAufruf>");
						}
						catch (Exception exc)
						{
							CTrace.TraceException(exc.StackTrace, exc.Message);
						}
						foreach (DataColumn oColumn in oDsl.Tables[0].Columns)
						{
							try
							{
								swfOut.WriteLine("<" + oColumn.Caption + ">" + modImpex.HTMLEncode(Convert.ToString(oDsl.Tables[0].Rows[nRow][oColumn.Caption])) + "</" + oColumn.Caption + ">");
							}
							catch (Exception exc)
							{
								CTrace.TraceException(exc.StackTrace, exc.Message);
							}
						}
						swfOut.WriteLine("</plausexAufruf>");
					}
				}
				oDsl = null;
				swfOut.WriteLine("</plausexAufrufe>");

				swfOut.Close();

				return true;
			}
			catch (Exception exc)
			{
				CTrace.TraceException(exc.StackTrace, exc.Message);
			}

			return false;
		}

		/// <summary>
		/// Builds the report SQL for the configured language and saves the result as an Excel file;
		/// any failure is rethrown with an empty message and the original exception inside.
		/// </summary>
		private bool WriteNichtExportierteDossiersExcelFile(string sExcelFilename)
		{
			bool bReturnValue = false;

			try
			{
				int nSpracheId = 0;
				string sSQL = string.Empty;
				string sTitle = string.Empty;
				nSpracheId = m_nSpracheId;
				Transformation oTran = new Transformation() { ExportYear = m_nExportjahr, SozialleistungstraegerId = m_nInstitutionId, DbObjectFactory = m_dbObjectFactory };
				sSQL = oTran.GetNichtExportierteDossiersSqlForExcel(nSpracheId);
				sTitle = Resources.IDS_NICHT_EXPORTIERTE_DOSSIERS;
				CExportToExcel.DoReportSelect(m_dbObjectFactory, sSQL, sTitle, true, sExcelFilename, true);
			}
			catch (Exception exc)
			{
				throw new Exception("", exc);
			}

			return bReturnValue;
		}

		/// <summary>
		/// Writes the plausibility errors for the run's year, institution and language as an Excel
		/// report; exceptions propagate to DoFinish.
		/// </summary>
		private bool WriteDetailliertePlausimeldungenExcelFile(string sFilename)
		{
			bool bReturnValue = true;
			string sTitle = string.Empty;

			sTitle = Resources.IDS_DETAILLIERTE_FEHLERMELDUNGEN;
			CExportToExcel.DoReportSelect(m_dbObjectFactory, SqlStatementsDossier.GetPlausiFehler(m_nExportjahr, m_nInstitutionId, m_nSpracheId), sTitle, true, sFilename, true);

			return bReturnValue;
		}

		/// <summary>
		/// Stores both expected counts for later Export calls; if either query throws, a message is
		/// shown and false makes InitExport fail.
		/// </summary>
		public bool CountExpectedDossiers()
		{
			bool bReturnValue = false;
			try
			{
				m_nExpectedAnfangszustaende = CountExpectedAnfangszustaende();
				m_nExpectedStichtage = CountExpectedStichtage();
				bReturnValue = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show("Function: CountExpectedDossiers \rSource : " + exc.Source + "\rDescription: " + exc.Message, Application.ProductName);
				bReturnValue = false;
			}
			return bReturnValue;
		}

		/// <summary>
		/// A failed scalar query gives 0. A successful query that leaves the value null makes the
		/// cast throw, which CountExpectedDossiers catches.
		/// </summary>
		private int CountExpectedAnfangszustaende()
		{
			int? nValue = 0;
			string sSQL = SqlStatementsImpex.GetExpectedAnfangszustaendeSQL(m_nExportjahr, m_nInstitutionId);
			if (!CDbHelper.ExecuteScalar(m_dbObjectFactory, sSQL, ref nValue))
			{
				nValue = 0;
			}
			return (int)nValue;
		}

		/// <summary>
		/// Same pattern as CountExpectedAnfangszustaende, using the expected-Stichtage query.
		/// </summary>
		private int CountExpectedStichtage()
		{
			int? nValue = 0;
			string sSQL = SqlStatementsImpex.GetExpectedStichtageSQL(m_nExportjahr, m_nInstitutionId);
			if (!CDbHelper.ExecuteScalar(m_dbObjectFactory, sSQL, ref nValue))
			{
				nValue = 0;
			}
			return (int)nValue;
		}
	}
}
