/*
 * Decrypts a backup file, unpacks its XML table files and loads them into a SQL Server database
 * inside one transaction. Init reads key and path settings, then decrypts and unzips the backup.
 * It checks the header in version.xml, returns the "import" nodes of the specification and opens
 * the connection and transaction. The caller then runs ImportFile once per table, in specification
 * order, and ends with Commit or Rollback and then Finish. The first ImportFile call decides which
 * dossiers and versions to import and fills the ID maps. Later calls and the address, note and
 * link tables use those maps to filter rows and renumber their IDs.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Linq;
using System.Xml;
using System.Collections;
using SOSTAT.AESCodec;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Data.Common;
using System.Globalization;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.Properties;
using SOSTAT.Services.Infrastructure;
using Concevis.Diagnostics;
using Concevis.Data.Common;
using Concevis.Windows;

namespace SOSTAT.Services.Impex
{
  /// <summary>
  /// Holds the state of one import run. Keys, paths, ID maps, the file counter and the open
  /// transaction all live in fields, so Init must run before ImportFile and Commit or Rollback
  /// before Finish.
  /// </summary>
  public class ImportService : IImport
  {
    #region private membvers
    /// <summary>
    /// Supplies the connection used for the transaction, the connection string used by OpenTable,
    /// and the factory passed to every Lookup call.
    /// </summary>
    private CDbObjectFactory m_dbObjectFactory;

    /// <summary>
    /// Opened in Init and shared by every bulk copy. Commit and Rollback close it and set it to
    /// null.
    /// </summary>
    private DbConnection m_dbConnection;
    private DbTransaction m_dbTransaction;

    //minimum version to be compatible with this application, will raise import error (only type 'all' is supported for now)
    private const string m_csMinImportVersion = "2.72";

    //import specification file
    private const string m_csImportSpecFile = "ImportBkUpSpecification.xml";
    private const string m_csImportSpecSchemaFile = "ImportBkUpSpecificationSchema.xml";

    //map of dossier ids used in db
    private Dictionary<int, int> m_mapDossierIds = new Dictionary<int, int>();
    //map of address ids used in db
    private Dictionary<int, int> m_mapAdresseIds = new Dictionary<int, int>();
    //allow import of adresses
    private Dictionary<int, int> m_mapAllowAdrImport = new Dictionary<int, int>();
    //map of version ids used in db
    private Dictionary<int, ArrayList> m_mapVersionIds = new Dictionary<int, ArrayList>();

    //import version
    private string m_sImportVersion = string.Empty;
    //import type
    private string m_sImportType = string.Empty;
    /// <summary>
    /// Reset to NONE by Init. Set to WRONG_VERSION or WRONG_EXPORTTYPE by the header check, and to
    /// FAILED, ALL_DOSSIERS_EQUAL or SUCCEEDED by ImportFile.
    /// </summary>
    private ImportStatus m_eImportStatus = ImportStatus.NONE;

    //configuration
    private static string m_sUserConfigKeyName;

    //backup file paths
    private string m_sImportPath;
    private string m_sSpecificationPath;
    private string m_sKeyPath;
    private string m_sKeyPrivateKey;
    private string m_sKeyPublicKey;
    private string m_sXmlSchemePath;

    //backup file with sotware version export
    private string m_sBkUpFilePath;

    //content xml file and keys xml file retrieved from zip file
    private string m_sTempZipFile;
    //import filename and path
    private string m_sImportFileName;
    /// <summary>
    /// Folder the backup is unpacked into. ImportFile, ReadHeader and CleanFiles all work on it.
    /// </summary>
    private string m_sDataPath;
    /// <summary>
    /// Number of ImportFile calls that reached the end. Zero selects the dossier-detection branch
    /// in ImportFile, so the first table imported sets the dossier and version maps for every later
    /// table.
    /// </summary>
    private int m_nImportFileCount;
    /// <summary>
    /// Counts rows of version 0 that Lookup.FindFnbr reported as different in the first file. If it
    /// is still zero when a later file runs, that file stops with ALL_DOSSIERS_EQUAL.
    /// </summary>
    private int m_nDossierCount;

    //files, archive
    private Ionic.Zip.ZipFile m_objZip;

    //XML nodelist elements with file names
    private XmlDocument m_xmlSpecification;
    #endregion private membvers

    public int DossierImportCount { get { return m_nDossierCount; } }
    /// <summary>
    /// Readable by callers but set only inside the assembly, mostly through the field.
    /// </summary>
    public ImportStatus ImportStatus { get { return m_eImportStatus; } internal set { m_eImportStatus = value; } }
    public string ImportVersion { get { return m_sImportVersion; } set { m_sImportVersion = value; } }
    public string MinImportVersion { get { return m_csMinImportVersion; } }
    public string ImportType { get { return m_sImportType; } set { m_sImportType = value; } }
    public string BackUpFilePath { get { return m_sBkUpFilePath; } }
    public string ImportFileName { get { return m_sImportFileName; } }

    /// <summary>
    /// Empty temporary file created by Path.GetTempFileName in Init. Its file name is reused to
    /// build m_sTempZipFile, and CleanFiles deletes it.
    /// </summary>
    private string m_sTempZipFileName;


    // Constructors
    public ImportService()
    {
    }

    /// <summary>
    /// The key name goes into a static field, so every instance and the static Read*Path methods
    /// share the last value set here.
    /// </summary>
    public ImportService(CDbObjectFactory dbObjectFactory, string sUserConfigKeyName)
    {
      m_dbObjectFactory = dbObjectFactory;
      m_sUserConfigKeyName = sUserConfigKeyName;
    }

    /// <summary>
    /// Returns false without throwing when a key file or the backup file is missing, or when the
    /// specification is rejected. Errors during decryption or specification loading surface as
    /// exceptions. On success the connection and transaction stay open until Commit or Rollback.
    /// </summary>
    public bool Init(out XmlNodeList domNodeList, string sBackupFilePath = null)
    {
      bool bRet = false;
      domNodeList = null;

      this.ImportStatus = ImportStatus.NONE;

      // With no explicit path, the backup file path comes from the user registry key
      // "BkUpFilePath".
      m_sBkUpFilePath = (sBackupFilePath == null) ? SOSTATRegistryService.GetValue(m_sUserConfigKeyName + "\\user", "BkUpFilePath") : sBackupFilePath;
      m_sKeyPrivateKey = SOSTATRegistryService.GetValue(m_sUserConfigKeyName + "\\user", "BkUpPriKey");
      m_sKeyPublicKey = SOSTATRegistryService.GetValue(m_sUserConfigKeyName + "\\user", "BkUpPubKey");
      // Both key files must exist before anything is unpacked. Each missing key is reported in a
      // message box, and ImportStatus stays NONE.
      if (!File.Exists(m_sKeyPrivateKey))
      {
        System.Windows.Forms.MessageBox.Show(string.Format(Resources.IDS_KEY_NOT_FOUND_FMT, "Backup Private Key", m_sKeyPrivateKey));
        return false;
      }
      if (!File.Exists(m_sKeyPublicKey))
      {
        System.Windows.Forms.MessageBox.Show(string.Format(Resources.IDS_KEY_NOT_FOUND_FMT, "Backup Public Key", m_sKeyPublicKey));
        return false;
      }

      // With an explicit backup path, the import folder is that file's directory plus a trailing
      // backslash. For example, "C:\B\x.bak" gives "C:\B\".
      m_sImportPath = sBackupFilePath == null ? ReadImportPath() : Path.GetDirectoryName(sBackupFilePath) + @"\";
      
      m_sSpecificationPath = ReadSpezPath();
      m_sKeyPath = ReadKeyPath();

      // GetDirectoryName drops only the trailing separator, so a folder ending in a backslash maps
      // to itself. For example, "C:\B\" becomes "C:\B" plus "\", which is "C:\B\" again.
      m_sDataPath = Path.GetDirectoryName(m_sImportPath) + @"\";

      if (!Directory.Exists(m_sDataPath))
      {
        Directory.CreateDirectory(m_sDataPath);
      }

      m_objZip = new Ionic.Zip.ZipFile();
      // Path.GetTempFileName creates an empty file on disk. Its bare file name plus ".zip" is
      // appended directly to the backup path, and Finish deletes that path.
      m_sTempZipFileName = Path.GetTempFileName();
      m_sTempZipFile = m_sBkUpFilePath + Path.GetFileName(m_sTempZipFileName) + ".zip";

      //m_sBkUpFilePath is full name of backup file
      m_sImportFileName = m_sBkUpFilePath;

      if (!File.Exists(m_sImportFileName))
      {
        return false;
      }

      // Unpacking must come first, because LoadImportSpecification reads version.xml from the
      // unpacked data folder.
      if (DecryptAndUnzipFiles(m_sKeyPrivateKey, m_sImportFileName, m_sDataPath))
      {
        domNodeList = LoadImportSpecification();

        if (domNodeList == null)
        {
          return false;
        }

        // Every bulk copy in ImportFile joins this transaction, so nothing becomes permanent until
        // Commit.
        m_dbConnection = m_dbObjectFactory.CreateConnection();
        m_dbConnection.Open();
        m_dbTransaction = m_dbConnection.BeginTransaction();

        // Resets the counter so the next ImportFile call runs the first-file dossier detection.
        m_nImportFileCount = 0;

        bRet = true;
      }

      return bRet;
    }

    /// <summary>
    /// The backup layout is 256 bytes of RSA-encrypted AES key followed by the AES-encrypted zip.
    /// The method either returns true or throws, because every failure is rethrown wrapped with the
    /// method name.
    /// </summary>
    public bool DecryptAndUnzipFiles(string sRSAPrivateKeyFile, string sImportFile, string sImportPath)
    {
      bool bRet = false;

      Ionic.Zip.ZipFile lFile = null;

      try
      {
        // Removes leftover .xml, .tmp and .log files from an earlier run, so old split parts are
        // not picked up by ImportFile's "Part_" file search.
        if (Directory.Exists(sImportPath))
        {
          CleanFiles(sImportPath);
        }

        // GetTempFileName creates both files empty. They are deleted again after decryption and
        // extraction.
        string sTempSymmetricKeyFile = System.IO.Path.GetTempFileName();
        string sTempEncryptedFile = System.IO.Path.GetTempFileName();

        if (!File.Exists(sImportFile))
        {
          throw new Exception("Import file not found. (" + sImportFile + ")");
        }

        if (!File.Exists(sRSAPrivateKeyFile))
        {
          throw new Exception("RSA Private Key not found. (" + sRSAPrivateKeyFile + ")");
        }

        if (!Directory.Exists(sImportPath))
        {
          System.IO.Directory.CreateDirectory(sImportPath);
        }

        // A trailing backslash is needed for the entry-path prefix check below. Without it, a
        // sibling folder such as "C:\Import2" would pass as a match for "C:\Import".
        if (sImportPath.Right(1) != @"\")
        {
          sImportPath = sImportPath + @"\";
        }

        //Define RSA key length in import file, we need to decrypt it later with the private key (used while export)
        byte[] objEntryBytes = System.IO.File.ReadAllBytes(sImportFile);
        // A 2048-bit RSA ciphertext is 2048 / 8 = 256 bytes, matching the key size passed to
        // PrivateDecryptFile.
        byte[] tmpByte = new byte[256];
        System.Buffer.BlockCopy(objEntryBytes, 0, tmpByte, 0, tmpByte.Length);

        //Write first RSA key lengtha (256 bytes) into temporary file
        System.IO.File.WriteAllBytes(sTempSymmetricKeyFile, tmpByte);

        // The rest of the file, from byte 256 to the end, is the AES payload. A file shorter than
        // 256 bytes makes the first BlockCopy throw, which ends in the wrapping catch.
        tmpByte = new byte[new System.IO.FileInfo(sImportFile).Length - tmpByte.Length];
        System.Buffer.BlockCopy(objEntryBytes, 256, tmpByte, 0, tmpByte.Length);

        //Write remaining bytes into temporary file
        System.IO.File.WriteAllBytes(sTempEncryptedFile, tmpByte);

        //Decrypt shared key (AES)
        Shared.RSACrypto.RSACrypto objCrypto = new Shared.RSACrypto.RSACrypto();
        string sCryptoMessage = string.Empty;
        // Decrypts the key file in place, so the same temporary file afterwards holds the plain
        // AES key. A false result throws with the crypto message.
        if (!objCrypto.PrivateDecryptFile(sTempSymmetricKeyFile, sTempSymmetricKeyFile, ref sCryptoMessage, sRSAPrivateKeyFile, 2048))
        {
          throw new Exception(sCryptoMessage);
        }

        //NOTE: first param ENRYPTED input file, second DECRYPTED output file, third param is AES KEY (text all must be documented!)
        AESCodec.AESCodec objCodec = new AESCodec.AESCodec() { TargetOverwrite = true };
        // Decrypts the payload in place using the key file. TargetOverwrite lets output replace
        // the input file.
        objCodec.DecryptFile(sTempEncryptedFile, sTempEncryptedFile, sTempSymmetricKeyFile);

        //Delete Shared key file if exists
        if (System.IO.File.Exists(sTempSymmetricKeyFile))
        {
          // Failure to delete the key file is ignored and does not stop the import.
          try
          {
            System.IO.File.Delete(sTempSymmetricKeyFile);
          }
          catch { }
        }

        // Each entry is resolved against the import folder and must stay inside it. For example,
        // "..\x.xml" resolves outside and aborts the run. Entries extracted before that one remain
        // on disk.
        string sImportFullPath = Path.GetFullPath(sImportPath);

        using (lFile = Ionic.Zip.ZipFile.Read(sTempEncryptedFile))
        {
          foreach (Ionic.Zip.ZipEntry ZipEntry in lFile)
          {
            string sEntryFullPath = Path.GetFullPath(Path.Combine(sImportPath, ZipEntry.FileName));
            if (!sEntryFullPath.StartsWith(sImportFullPath, StringComparison.OrdinalIgnoreCase))
            {
              throw new Exception("Invalid entry in import file. (" + ZipEntry.FileName + ")");
            }

            // Existing files with the same name are overwritten without prompting.
            ZipEntry.Extract(sImportPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
          }
        }

        if (System.IO.File.Exists(sTempEncryptedFile))
        {
          try
          {
            System.IO.File.Delete(sTempEncryptedFile);
          }
          catch { }
        }

        // Lets the Windows Forms message loop process pending messages after the long blocking
        // work.
        Application.DoEvents();
        bRet = true;
      }
      catch (Exception exc)
      {
        // The wrapped exception keeps only the message text of the inner exception, not its type
        // or stack.
        throw new Exception("DecryptAndUnzipFiles: " + Environment.NewLine + exc.Message);
      }

      return bRet;
    }

    /// <summary>
    /// Deletes only .xml, .tmp and .log files at the top level of the folder, plus the temporary
    /// file from Init. An error stops at the failing file, shows a message box and returns false
    /// instead of throwing.
    /// </summary>
    public bool CleanFiles(string sPath)
    {
      bool bRet = false;

      try
      {
        foreach (System.IO.FileInfo file in new System.IO.DirectoryInfo(sPath).GetFiles("*.xml"))
        {
          file.Delete();
        }

        foreach (System.IO.FileInfo file in new System.IO.DirectoryInfo(sPath).GetFiles("*.tmp"))
        {
          file.Delete();
        }

        foreach (System.IO.FileInfo file in new System.IO.DirectoryInfo(sPath).GetFiles("*.log"))
        {
          file.Delete();
        }

        // Before Init has run this field is null, and File.Exists returns false for null, so the
        // delete is skipped.
        if (System.IO.File.Exists(m_sTempZipFileName))
        {
          try
          {
            System.IO.File.Delete(m_sTempZipFileName);
          }
          catch { }
        }
          
        bRet = true;
      }
      catch (Exception exc)
      {
        System.Windows.Forms.MessageBox.Show("CleanFiles: Error when deleting files from '" + sPath + "'. Err.Description: " + exc.Message,
                                             System.Windows.Forms.Application.ProductName);
      }

      return bRet;
    }

    /// <summary>
    /// Imports one table file named in the specification. The file is split into parts of up to
    /// 100000 rows. Each part is rebuilt with the table's schema text, its rows are filtered and
    /// renumbered, and they are bulk-copied. On any row failure the transaction is rolled back and
    /// false is returned.
    /// </summary>
    public bool ImportFile(string sTableName, string sXmlFile, string sXmlSchemaFile)
    {
      bool bRet = true;

      string sColDossierName = string.Empty;
      string sColAddressName = string.Empty;

      // File names in the specification are relative to the unpacked data folder.
      sXmlFile = m_sDataPath + sXmlFile;

      //why without "_"
      sXmlSchemaFile = sXmlSchemaFile.Replace(".xsl", ".txt");
      // Schema text files live under the program folder with ".xsl" swapped for ".txt". For
      // example, "adresse.xsl" becomes "...\Impex\Data\Extract\Schemata\adresse.txt".
      sXmlSchemaFile = SOSTATRegistryService.ReadProgramPath() + @"\Impex\Data\Extract\Schemata\" + sXmlSchemaFile;

      // This schema text replaces the "<xml>" start tag of every part, so each part carries its
      // own inline schema for ReadXmlSchema.
      string str1 = System.IO.File.ReadAllText(sXmlSchemaFile);

      // Writes parts named "<name>Part_1.xml", "<name>Part_2.xml" and so on next to the source.
      // For example, 250000 rows give three files of 100000, 100000 and 50000 rows.
      SplitXmlFile(sXmlFile, "xml", "rs_data", "z_row", 100000, System.IO.Path.GetFileNameWithoutExtension(sXmlFile) + "Part", System.IO.Path.GetDirectoryName(sXmlFile) + @"\");
      // Picks every file in the folder whose path contains "<name>Part_". The order is the one
      // Directory.GetFiles returns.
      List<string> fFileList = (System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(sXmlFile)).Where(file => file.Contains(System.IO.Path.GetFileNameWithoutExtension(sXmlFile) + "Part_"))).ToList();

      foreach (var file in fFileList)
      {
        string str2 = System.IO.File.ReadAllText(file, Encoding.GetEncoding(1252));

        // An empty part returns true at once. The remaining parts, the bulk copy, the file counter
        // and the status update are all skipped.
        if (str2.Length == 0)
        {
          return true;
        }

        // Turns the placeholder names used by the splitter back into the prefixed element names
        // the schema text declares.
        str2 = str2.Replace("<xml>", str1);
        str2 = str2.Replace("rs_data", "rs:data");
        str2 = str2.Replace("z_row", "z:row");

        //Special case: wrong spelled name of child element in parent element
        if (sTableName == "sh_dossier_plausi")
        {
          str2 = str2.Replace("plausiregel_id", "plausimeldung_id");
        }

        // Writes the rewritten part back as UTF-8. It is removed later by CleanFiles as an .xml
        // file.
        System.IO.File.WriteAllText(file, str2.ToString(), System.Text.Encoding.UTF8);

        // The schema is read before the data so that ReadXmlSchema fixes the column types. The
        // rows then arrive in a table named by the local name "row".
        DataSet dsSource = new DataSet();
        dsSource.ReadXmlSchema(new StringReader(str2));
        dsSource.ReadXml(new StringReader(str2), XmlReadMode.ReadSchema);

        DataTable dtXml = dsSource.Tables["row"];

        // A part without a "row" table returns true, with the same skipped steps as an empty part.
        if (dtXml == null)
        {
          return true;
        }

        // Gets an empty table with the target's column schema. Each part gets a fresh table, so
        // each part's rows are bulk-copied on their own.
        DataTable dtDb = OpenTable(sTableName);

        // OpenTable returns null when the table name fails its character check, which aborts the
        // whole import.
        if (dtDb == null)
        {
          Rollback();
          m_eImportStatus = ImportStatus.FAILED;
          return false;
        }

        // Tables with their own rules go to dedicated importers. Each importer adds to dtDb only
        // the rows that pass its lookup, and a false result rolls the transaction back.
        if (sTableName == "adresse")
        {
          if (!ImportAdresse(dtXml, dtDb))
          {
            m_eImportStatus = ImportStatus.FAILED;
            Rollback();
            return false;
          }
        }
        else if (sTableName == "zzz_korr_nettobedarf")
        {
          if (!ImportTable(dtXml, dtDb))
          {
            m_eImportStatus = ImportStatus.FAILED;
            Rollback();
            return false;
          }
        }
        else if (sTableName == "benutzer")
        {
          if (!ImportBenutzer(dtXml, dtDb))
          {
            m_eImportStatus = ImportStatus.FAILED;
            Rollback();
            return false;
          }
        }
        else if (sTableName == "benutzergruppe")
        {
          if (!ImportBenutzergruppe(dtXml, dtDb))
          {
            Rollback();
            return false;
          }
        }
        else if (sTableName == "benutzer_benutzergruppe")
        {
          if (!ImportBenutzerBenutzergruppe(dtXml, dtDb))
          {
            m_eImportStatus = ImportStatus.FAILED;
            Rollback();
            return false;
          }
        }
        else if (sTableName == "recht_benutzergruppe")
        {
          if (!ImportRechtBenutzergruppe(dtXml, dtDb))
          {
            m_eImportStatus = ImportStatus.FAILED;
            Rollback();
            return false;
          }
        }
        else if (sTableName == "notiz")
        {
          if (!ImportNotiz(dtXml, dtDb))
          {
            m_eImportStatus = ImportStatus.FAILED;
            Rollback();
            return false;
          }
        }
        else if (sTableName == "termin")
        {
          if (!ImportTermin(dtXml, dtDb))
          {
            m_eImportStatus = ImportStatus.FAILED;
            Rollback();
            return false;
          }
        }
        else if (sTableName == "sh_zustaendigkeit")
        {
          if (!ImportShZustaendigkeit(dtXml, dtDb))
          {
            m_eImportStatus = ImportStatus.FAILED;
            Rollback();
            return false;
          }
        }
        else
        {
          // Every other table is treated as dossier-linked through sh_dossier_id. For
          // sh_dossier_adresse, adresse_id is also renumbered through the address map that
          // ImportAdresse filled.
          if (sTableName == "sh_dossier_adresse")
          {
            sColDossierName = "sh_dossier_id";
            sColAddressName = "adresse_id";
          }
          else
          {
            sColDossierName = "sh_dossier_id";
          }

          foreach (DataRow dataRow in dtXml.Rows)
          {
            bool bImport = false;

            // Runs only for the first imported file. Each row is checked against the database with
            // its key values and version, and the dossier and version maps are built from the
            // result.
            if (m_nImportFileCount == 0)
            {
              int? nParam1 = null;
              int? nParam3 = null;
              int? nParam2 = null;
              int? nParam5 = null;
              int nParam4;
              int? nDossierNr = null;
              int? nIsNeuzugang = null;

              // The loop body runs exactly once, because it ends with an unconditional break.
              do
              {
                if (dataRow.Table.Columns.Contains("gemeinde_id"))
                {
                  if (dataRow["gemeinde_id"] != DBNull.Value)
                  {
                    nParam1 = Convert.ToInt32(dataRow["gemeinde_id"]);
                  }
                }

                if (dataRow.Table.Columns.Contains("jahr"))
                {
                  if (dataRow["jahr"] != DBNull.Value)
                  {
                    nParam3 = Convert.ToInt32(dataRow["jahr"]);
                  }
                }

                if (dataRow.Table.Columns.Contains("sozialleistungstraeger_id"))
                {
                  if (dataRow["sozialleistungstraeger_id"] != DBNull.Value)
                  {
                    nParam2 = Convert.ToInt32(dataRow["sozialleistungstraeger_id"]);
                  }
                }

                if (dataRow.Table.Columns.Contains("sh_leistungsart_id"))
                {
                  if (dataRow["sh_leistungsart_id"] != DBNull.Value)
                  {
                    nParam5 = Convert.ToInt32(dataRow["sh_leistungsart_id"]);
                  }
                }

                // Every row must have a non-null "version" column; otherwise Convert throws and
                // the exception escapes ImportFile.
                nParam4 = Convert.ToInt32(dataRow["version"]);

                if (dataRow.Table.Columns.Contains("dossiernummer"))
                {
                  if (dataRow["dossiernummer"] != DBNull.Value)
                  {
                    nDossierNr = Convert.ToInt32(dataRow["dossiernummer"]);
                  }
                }

                if (dataRow.Table.Columns.Contains("b_neubezuegerrecord"))
                {
                  if (dataRow["b_neubezuegerrecord"] != DBNull.Value)
                  {
                    nIsNeuzugang = Convert.ToInt32(dataRow["b_neubezuegerrecord"]);
                  }
                }

                // FindFnbr compares the row's key values with the database. nID carries the
                // existing dossier ID and is used only for eVerDiff.
                Lookup.eDBDossierStatus Status = Lookup.FindFnbr(m_dbObjectFactory, nParam1, nParam3,
                                                                                    nParam2, nParam5,
                                                                                    nParam4, nDossierNr,
                                                                                    nIsNeuzugang, out int nID);
                switch (Status)
                {
                  // Only rows reported as eDiff or eVerDiff are imported. Those with version 0
                  // also increase the dossier count that later files depend on.
                  case Lookup.eDBDossierStatus.eDiff:
                  case Lookup.eDBDossierStatus.eVerDiff:
                    if (nParam4 == 0)
                    {
                      m_nDossierCount++;
                    }

                    bImport = true;
                    break;

                  default:
                    break;
                }

                if (bImport)
                {
                  // sColDossierName is set to "sh_dossier_id" in both branches above, so this test
                  // always passes here.
                  if (sColDossierName != string.Empty)
                  {
                    int nDossierID = Convert.ToInt32(dataRow[sColDossierName]);

                    nParam4 = Convert.ToInt32(dataRow["version"]);

                    // The first row of a dossier starts a new version list, and later rows append
                    // to it. For example, dossier 7 with versions 0 and 1 both marked eDiff ends
                    // with the list [0, 1].
                    if (!m_mapDossierIds.ContainsKey(nDossierID))
                    {
                      ArrayList objVersions = new ArrayList();
                      objVersions.Add(nParam4);
                      m_mapVersionIds[nDossierID] = objVersions;
                    }
                    else
                    {
                      ArrayList objVersions = m_mapVersionIds[nDossierID];
                      if (objVersions != null)
                      {
                        objVersions.Add(nParam4);
                      }
                    }

                    // eVerDiff maps the exported ID to the existing database ID. eDiff takes a new
                    // ID only for the dossier's first row, so all its versions share one new ID.
                    if (Status == Lookup.eDBDossierStatus.eVerDiff)
                    {
                      m_mapDossierIds[nDossierID] = nID;
                    }
                    else if (!m_mapDossierIds.ContainsKey(nDossierID))
                    {
                      nID = Lookup.GetNextDossierID(m_dbObjectFactory);
                      m_mapDossierIds[nDossierID] = nID;
                    }
                  }
                }

                break;
              }
              while (true);
            }
            else
            {
              // For later files, if the first file found no differing version-0 dossier, the
              // import stops with ALL_DOSSIERS_EQUAL. The transaction stays open here.
              if (m_nDossierCount == 0)
              {
                m_eImportStatus = ImportStatus.ALL_DOSSIERS_EQUAL;
                return false;
              }

              // A row is kept only if its dossier was selected and its exact version is in that
              // dossier's version list from the first file.
              if (sColDossierName == "sh_dossier_id")
              {
                int nDossierID = Convert.ToInt32(dataRow[sColDossierName]);
                int nParam4 = Convert.ToInt32(dataRow["version"]);

                if (m_mapDossierIds.ContainsKey(nDossierID) && IsVersionImported(nDossierID, nParam4))
                {
                  bImport = true;
                }
                else
                {
                  bImport = false;
                }
              }
              else if (sColDossierName == string.Empty)
              {
                bImport = false;
              }
            }

            // Replaces the exported dossier and address IDs with the mapped target IDs before the
            // row is copied.
            if (bImport)
            {
              if (sColDossierName == "sh_dossier_id")
              {
                int nDossierID = Convert.ToInt32(dataRow[sColDossierName]);

                int nID = m_mapDossierIds[nDossierID];
                dataRow[sColDossierName] = nID;
              }

              if (sColAddressName != string.Empty)
              {
                int nAdresseID = Convert.ToInt32(dataRow[sColAddressName]);

                int nID = m_mapAdresseIds[nAdresseID];
                dataRow[sColAddressName] = nID;
              }

              // A conversion or constraint error while adding the row is traced, and the import is
              // marked FAILED and rolled back.
              try
              {
                AddRow(dtDb, dataRow);
              }
              catch (Exception exc)
              {
                CTrace.TraceException(exc.StackTrace, exc.Message, string.Empty);
                m_eImportStatus = ImportStatus.FAILED;
                Rollback();
                return false;
              }
            }
          }
        }

        // Copies inside the open transaction. KeepIdentity writes the mapped IDs as they are,
        // columns are mapped by identical names, and a timeout of 0 means no time limit.
        using (SqlBulkCopy bc = new SqlBulkCopy((SqlConnection)m_dbConnection, SqlBulkCopyOptions.KeepIdentity, (SqlTransaction)m_dbTransaction))
        {
          foreach (DataColumn dataColumn in dtDb.Columns)
          {
            bc.ColumnMappings.Add(dataColumn.ColumnName, dataColumn.ColumnName);
          }

          bc.BulkCopyTimeout = 0;
          bc.DestinationTableName = dtDb.TableName;
          bc.WriteToServer(dtDb);
        }
      }

      // Increments once per call, not once per part, so every part of the first file runs the
      // detection branch.
      m_nImportFileCount++;
      m_eImportStatus = ImportStatus.SUCCEEDED;

      return bRet;
    }

    /// <summary>
    /// Deletes the temporary zip path built in Init and cleans the import folder. It does not touch
    /// the database, so Commit or Rollback must come first.
    /// </summary>
    public bool Finish()
    {
      bool bRet = true;

      System.IO.File.Delete(m_sTempZipFile);
      CleanFiles(m_sImportPath);

      return bRet;
    }

    /// <summary>
    /// Setting both fields to null makes a second Commit, or a later Rollback, do nothing.
    /// </summary>
    public void Commit()
    {
      if (m_dbTransaction != null)
      {
        m_dbTransaction.Commit();
        m_dbTransaction = null;
      }

      if (m_dbConnection != null)
      {
        m_dbConnection.Close();
        m_dbConnection = null;
      }
    }

    /// <summary>
    /// Discards every bulk copy made since Init and closes the connection. It is called by
    /// ImportFile on each failure.
    /// </summary>
    public void Rollback()
    {
      if (m_dbTransaction != null)
      {
        m_dbTransaction.Rollback();
        m_dbTransaction = null;
      }

      if (m_dbConnection != null)
      {
        m_dbConnection.Close();
        m_dbConnection = null;
      }
    }

    /// <summary>
    /// Accepts only the eAnonymous export type at a version not below the minimum. Otherwise it
    /// sets a status and returns null. Read or parse errors are rethrown with the method name, and
    /// the loaded specification is cleared.
    /// </summary>
    private XmlNodeList LoadImportSpecification()
    {
      XmlNodeList objNodeList = null;

      string sImportSpecificationFile = string.Empty;

      try
      {
        ReadHeader(out m_sImportVersion, out m_sImportType);

        // Convert.ToInt32 throws when the Type text is not a whole number, and that ends in the
        // outer catch.
        if (Convert.ToInt32(m_sImportType) == (int)SOSTAT.Services.Common.eExportType.eAnonymous)
        {
          // Versions are compared as text. For example, "2.71" sorts before "2.72" and is
          // rejected, while "2.72" itself passes.
          if (String.Compare(m_sImportVersion, m_csMinImportVersion) < 0)
          {
            this.ImportStatus = ImportStatus.WRONG_VERSION;
            return null;
          }
        }
        else
        {
          this.ImportStatus = ImportStatus.WRONG_EXPORTTYPE;
          return null;
        }

        m_xmlSpecification = new XmlDocument();
        sImportSpecificationFile = m_sSpecificationPath + m_csImportSpecFile;
        string sImportSpecificationSchemaFile = m_sSpecificationPath + m_csImportSpecSchemaFile;

        //read xml input data to xml
        try
        {
          // The schema file path built above is not loaded, so only well-formedness errors raise
          // XmlException here.
          m_xmlSpecification.Load(sImportSpecificationFile);

          //select import nodes
          objNodeList = m_xmlSpecification.GetElementsByTagName("import");
        }
        catch (XmlException exc)
        {
          throw new Exception("Import Specification file is invalid according to XML Schema or not found. " + Environment.NewLine + "(" + sImportSpecificationFile + "): " + exc.Message);
        }
      }
      catch (Exception exc)
      {
        m_xmlSpecification = null;
        throw new Exception("LoadImportSpecification: " + Environment.NewLine + exc.Message);
      }

      return objNodeList;
    }

    /// <summary>
    /// Reads version.xml from the unpacked data. Only the text before the first comma of Version is
    /// kept; for example, "2.80,1" gives "2.80". A missing Version or Type node throws
    /// NullReferenceException.
    /// </summary>
    private void ReadHeader(out string sVersion, out string sType)
    {
      //read header and check compatible version and message type
      XmlDocument doc = new XmlDocument();
      doc.Load(m_sDataPath + @"version.xml");
      string[] sVersions = doc.SelectSingleNode("//Version").InnerText.Split(',');
      sVersion = sVersions[0];
      sType = doc.SelectSingleNode("//Type").InnerText;
    }

    //read configuration prameter 'ImportPath'
    internal static string ReadImportPath()
    {
      // Falls back to an Import folder under the local application data folder when the setting is
      // absent.
      return CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.AUTO, string.Concat(m_sUserConfigKeyName, "\\user"), @"ImportPath", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SOSTAT3\Import\");
    }

    //read configuration prameter 'SpezPath'
    internal static string ReadSpezPath()
    {
      // When the setting is missing, the not-found resource text is returned as the path.
      return CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.AUTO, string.Concat(m_sUserConfigKeyName, "\\allgemein"), @"SpezPath", Resources.IDS_NOT_FOUND);
    }

    //read configuration prameter 'KeyPath'
    internal static string ReadKeyPath()
    {
      return CConfigurationManager.ReadConfigString(CConfigurationManager.Scope.AUTO, string.Concat(m_sUserConfigKeyName, "\\allgemein"), @"KeyPath", Resources.IDS_NOT_FOUND);
    }

    #region table operations

    /// <summary>
    /// Builds a target row from the source by matching column names. Target columns missing from
    /// the source keep their defaults, except ins_dat, which gets the current time. The new row is
    /// added to dtDb but not written until the bulk copy.
    /// </summary>
    private void AddRow(DataTable dtDb, DataRow dataRow)
    {
      DataRow dataRowNew = dtDb.NewRow();

      foreach (DataColumn column in dtDb.Columns)
      {
        if (dataRow.Table.Columns.Contains(column.ColumnName))
        {
          // Special values from IsSpezialWert become 0 for b_plausiproblem and null in nullable
          // columns. In non-nullable columns they are copied unchanged.
          if (IsSpezialWert(dataRow[column.ColumnName]))
          {
            if (column.ColumnName == "b_plausiproblem")
            {
              dataRowNew[column.ColumnName] = 0;
            }
            else if (column.AllowDBNull)
            {
              dataRowNew[column.ColumnName] = DBNull.Value;
            }
            else
            {
              dataRowNew[column.ColumnName] = dataRow[column.ColumnName];
            }
          }
          else if (column.DataType == typeof(decimal) && dataRow[column.ColumnName].GetType() != typeof(System.DBNull))
          {
            // Decimals are re-parsed with the invariant culture, so "1234.50" always becomes
            // 1234.50m whatever the machine locale. NumberStyles.Any also accepts signs, group
            // separators and currency symbols.
            decimal dcm = decimal.Parse(dataRow[column.ColumnName].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture);
            dataRowNew[column.ColumnName] = dcm;
          }
          else
          {
            dataRowNew[column.ColumnName] = dataRow[column.ColumnName];
          }
        }
        else if (column.ColumnName == "ins_dat")
        {
          dataRowNew[column.ColumnName] = DateTime.Now;
        }
      }

      dtDb.Rows.Add(dataRowNew);
    }
    #endregion

    //DIVERSE
    private bool IsSpezialWert(object p)
    {
      string[] spezialWerte1 = { "-2", "-3", "-5", "-8", "-9", "-51", "-52", "-53", "-81" };
      string[] spezialWerte2 = { "02.01.9999", "03.01.9999", "05.01.9999", "08.01.9999", "09.01.9999", "05.01.9998", "05.02.9998", "05.03.9998", "08.01.9998", "09.01.9998" };

      DateTime dtm;
      string sVal = p.ToString();
      if (DateTime.TryParse(p.ToString(), out dtm))
      {
        sVal = dtm.ToString("dd.MM.yyyy");
      }

      return spezialWerte1.Contains(sVal)
             || spezialWerte2.Contains(sVal);

    }

    /// <summary>
    /// Returns null unless the name contains only letters, digits, underscores and dots, so
    /// "sh_dossier" passes and a name with a space does not. FillSchema opens and closes its own
    /// connection from the connection string, apart from the transaction connection, and returns
    /// column types, nullability and keys without rows.
    /// </summary>
    private DataTable OpenTable(string sTableName)
    {
      if (!Regex.IsMatch(sTableName ?? string.Empty, @"^[A-Za-z0-9_\.]+$"))
      {
        return null;
      }

      SqlCommand objDbCommand = new SqlCommand();
      objDbCommand.Connection = new SqlConnection(m_dbObjectFactory.ConnectionString);
      objDbCommand.CommandText = "SELECT * FROM " + sTableName;

      SqlDataAdapter objDbAdapter;

      objDbAdapter = new SqlDataAdapter(objDbCommand.CommandText, objDbCommand.Connection);
      DataTable dtDb = new DataTable(sTableName);
      objDbAdapter.FillSchema(dtDb, SchemaType.Source);

      return dtDb;
    }

    /// <summary>
    /// Copies every row with no lookup.
    /// </summary>
    private bool ImportTable(DataTable dtXml, DataTable dtDb)
    {
      try
      {
        foreach (DataRow dataRow in dtXml.Rows)
        {
          AddRow(dtDb, dataRow);
        }
      }
      catch (Exception exc)
      {
        CTrace.TraceException(exc.StackTrace, exc.Message, string.Empty);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Skips rows whose municipality and provider pair already exists in the database.
    /// </summary>
    private bool ImportShZustaendigkeit(DataTable dtXml, DataTable dtDb)
    {
      try
      {
        int nGemeindeId, nStraegerId;

        foreach (DataRow dataRow in dtXml.Rows)
        {
          nGemeindeId = Convert.ToInt32(dataRow["gemeinde_id"]);
          nStraegerId = Convert.ToInt32(dataRow["sozialleistungstraeger_id"]);

          if (!Lookup.LookupShZustaendigkeitEx(m_dbObjectFactory, nGemeindeId, nStraegerId))
          {
            AddRow(dtDb, dataRow);
          }
        }
      }
      catch (Exception exc)
      {
        CTrace.TraceException(exc.StackTrace, exc.Message, string.Empty);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Keeps a note only when that note ID and dossier pair is not yet in the database and the
    /// dossier was selected by the first file. Because the map is used here, dossier tables must be
    /// imported before notiz.
    /// </summary>
    private bool ImportNotiz(DataTable dtXml, DataTable dtDb)
    {
      try
      {
        int nNotizId, nDossierId;

        foreach (DataRow dataRow in dtXml.Rows)
        {
          nNotizId = Convert.ToInt32(dataRow["notiz_id"]);
          nDossierId = Convert.ToInt32(dataRow["sh_dossier_id"]);

          if (!Lookup.LookupTableRecord2(m_dbObjectFactory, "notiz", "notiz_id", nNotizId, "sh_dossier_id", nDossierId) && m_mapDossierIds.ContainsKey(nDossierId))
          {
            // in Abhaengigkeit der aktuellen Dossier ID.
            dataRow["sh_dossier_id"] = m_mapDossierIds[nDossierId];
            AddRow(dtDb, dataRow);
          }
        }
      }
      catch (Exception exc)
      {
        CTrace.TraceException(exc.StackTrace, exc.Message, string.Empty);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Adds appointments whose ID is not yet in the database, each under a new ID from
    /// Lookup.GetNextID.
    /// </summary>
    private bool ImportTermin(DataTable dtXml, DataTable dtDb)
    {
      try
      {
        int nTerminId;

        foreach (DataRow dataRow in dtXml.Rows)
        {
          nTerminId = Convert.ToInt32(dataRow["termin_id"]);

          if (!Lookup.LookupTermin(m_dbObjectFactory, nTerminId))
          {
            dataRow["termin_id"] = Lookup.GetNextID(m_dbObjectFactory, "termin");
            AddRow(dtDb, dataRow);
          }
        }
      }
      catch (Exception exc)
      {
        CTrace.TraceException(exc.StackTrace, exc.Message, string.Empty);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Adds users whose benutzer_nr is not yet in the database. Existing users are left as they
    /// are.
    /// </summary>
    private bool ImportBenutzer(DataTable dtXml, DataTable dtDb)
    {
      try
      {
        int nBenutzerNr;

        foreach (DataRow dataRow in dtXml.Rows)
        {
          nBenutzerNr = Convert.ToInt32(dataRow["benutzer_nr"]);

          if (!Lookup.LookupTableRecord(m_dbObjectFactory, "benutzer", "benutzer_nr", nBenutzerNr))
          {
            AddRow(dtDb, dataRow);
          }
        }
      }
      catch (Exception exc)
      {
        CTrace.TraceException(exc.StackTrace, exc.Message, string.Empty);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Adds groups whose gruppen_nr is not yet in the database.
    /// </summary>
    private bool ImportBenutzergruppe(DataTable dtXml, DataTable dtDb)
    {
      try
      {
        int nBenutzergruppeId;

        foreach (DataRow dataRow in dtXml.Rows)
        {
          nBenutzergruppeId = Convert.ToInt32(dataRow["gruppen_nr"]);

          if (!Lookup.LookupTableRecord(m_dbObjectFactory, "benutzergruppe", "gruppen_nr", nBenutzergruppeId))
          {
            AddRow(dtDb, dataRow);
          }
        }
      }
      catch (Exception exc)
      {
        CTrace.TraceException(exc.StackTrace, exc.Message, string.Empty);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Adds user-to-group links whose pair is not yet in the database.
    /// </summary>
    private bool ImportBenutzerBenutzergruppe(DataTable dtXml, DataTable dtDb)
    {
      try
      {
        int nBenutzerNr, nBenutzergruppeId;

        foreach (DataRow dataRow in dtXml.Rows)
        {
          nBenutzerNr = Convert.ToInt32(dataRow["benutzer_nr"]);
          nBenutzergruppeId = Convert.ToInt32(dataRow["gruppen_nr"]);

          if (!Lookup.LookupTableRecord2(m_dbObjectFactory, "benutzer_benutzergruppe", "benutzer_nr", nBenutzerNr, "gruppen_nr", nBenutzergruppeId))
          {
            AddRow(dtDb, dataRow);
          }
        }
      }
      catch (Exception exc)
      {
        CTrace.TraceException(exc.StackTrace, exc.Message, string.Empty);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Adds right-to-group links whose pair is not yet in the database.
    /// </summary>
    private bool ImportRechtBenutzergruppe(DataTable dtXml, DataTable dtDb)
    {
      try
      {
        int nRechtId, nBenutzergruppeId;

        foreach (DataRow dataRow in dtXml.Rows)
        {
          nRechtId = Convert.ToInt32(dataRow["recht_id"]);
          nBenutzergruppeId = Convert.ToInt32(dataRow["gruppen_nr"]);

          if (!Lookup.LookupTableRecord2(m_dbObjectFactory, "recht_benutzergruppe", "recht_id", nRechtId, "gruppen_nr", nBenutzergruppeId))
          {
            AddRow(dtDb, dataRow);
          }
        }
      }
      catch (Exception exc)
      {
        CTrace.TraceException(exc.StackTrace, exc.Message, string.Empty);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Adds only addresses linked to a selected dossier, each under a new ID. It records old-to-new
    /// IDs, which the sh_dossier_adresse rows need later, so this table must be imported before
    /// that one.
    /// </summary>
    private bool ImportAdresse(DataTable dtXml, DataTable dtDb)
    {
      try
      {
        int nAdresseId;
        int nNewId = 0;

        CheckAdrToImport();

        foreach (DataRow dataRow in dtXml.Rows)
        {
          nAdresseId = Convert.ToInt32(dataRow["adresse_id"]);

          if (m_mapAllowAdrImport.ContainsKey(nAdresseId))
          {
            nNewId = Lookup.GetNextAdressID(m_dbObjectFactory);

            m_mapAdresseIds[nAdresseId] = nNewId;

            dataRow["adresse_id"] = nNewId;

            AddRow(dtDb, dataRow);
          }
        }
      }
      catch (Exception exc)
      {
        CTrace.TraceException(exc.StackTrace, exc.Message, string.Empty);
        return false;
      }

      return true;
    }

    //prueft ob eine Adresse importiert werden soll oder nicht
    //prüft anhand # sh_dossier_id und adresse_id, 
    private void CheckAdrToImport()
    {
      int nDossierId;
      // Reads the whole link file from the import folder in one go, without splitting it, and
      // takes the second table that ReadXml infers.
      string sFileName = m_sImportPath + @"sh_dossier_adresse.xml";

      DataSet ds = new DataSet();
      ds.ReadXml(sFileName);

      DataTable dt = ds.Tables[1];

      m_mapAllowAdrImport.Clear();

      foreach (DataRow row in dt.Rows)
      {
        nDossierId = Convert.ToInt32(row["sh_dossier_id"]);

        // Every address linked to a selected dossier is recorded. Key and value are both the
        // address ID, so the map is used as a set.
        if (m_mapDossierIds.ContainsKey(nDossierId))
        {
          nDossierId = Convert.ToInt32(row["adresse_id"]);
          m_mapAllowAdrImport[nDossierId] = nDossierId;
        }
      }
    }

    /// <summary>
    /// True only when the dossier has a version list and that list contains the version.
    /// </summary>
    private bool IsVersionImported(int nID, int nVersion)
    {
      ArrayList objVersions;

      bool bRet = false;

      if (m_mapVersionIds.ContainsKey(nID))
      {
        objVersions = m_mapVersionIds[nID];
        if (objVersions != null)
        {
          bRet = objVersions.Contains(nVersion);
        }
      }

      return bRet;
    }

    //Split large xml file into various xml files by definining take elements, root and parent element
    //Element structure
    //<xml>
    //  <rs_data>
    //    <z_row></z_row>
    //    <z_row></z_row>
    //    ....
    //  </rs_data>
    //</xml>
    private static void SplitXmlFile(string sourceFile, string rootElement, string parentElement, string descendantElement, int takeElements, string destFilePrefix, string destPath)
    {
      // One pass over the file counts the elements. Each chunk then re-reads the file from the
      // start and skips earlier elements, so chunk k reads k times takeElements elements.
      int descendantsQty = StreamXML(sourceFile, descendantElement).Count(); int skipElements = 0, takeCount = takeElements, fileCounter = 0;

      while (skipElements < descendantsQty)
      {
        IEnumerable<XElement> xmlResults = StreamXML(sourceFile, descendantElement).Skip(skipElements).Take(takeCount);

        skipElements = skipElements + takeCount;
        fileCounter++;

        // The counter starts at 1, giving "<prefix>_1.xml", "<prefix>_2.xml" and so on. Saving
        // overwrites existing files with those names.
        var xmlFileName = string.Format(destFilePrefix + "_{0}.xml", fileCounter);
        var root = new XElement(rootElement, new XElement(parentElement, new XElement(parentElement, xmlResults)));

        XDocument xDoc = new XDocument(new[] { root });
        xDoc.Save(destPath + xmlFileName);
      }
    }

    /// <summary>
    /// Lazy iterator: the reader opens when enumeration starts and is disposed when it ends or
    /// stops early, as with Take. Elements are matched by qualified name, and each match is read
    /// whole through ReadSubtree.
    /// </summary>
    private static IEnumerable<XElement> StreamXML(string uri, string elementName)
    {
      using (XmlReader reader = XmlReader.Create(uri))
      {
        reader.MoveToContent();
        while (reader.Read())
        {
          if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == elementName))
          {
            using (XmlReader subReader = reader.ReadSubtree())
            {
              if (subReader.Read())
              {
                XElement el = XNode.ReadFrom(subReader) as XElement;
                if (el != null)
                {
                  yield return el;
                }
              }
            }
          }
        }
      }
    }
  }
}
