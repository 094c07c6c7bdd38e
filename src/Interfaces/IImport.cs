/*
 * Contract for reading an encrypted backup back in: DecryptAndUnzipFiles uses an RSA private key
 * file, ImportFile loads one table from an XML file with its schema file, and Commit or Rollback
 * ends the import.
 */
using System.Xml;

namespace SOSTAT.Services.Interfaces
{
	/// <summary>
	/// Import (restore or merge) of a backup (implemented by Impex.ImportService).
	/// </summary>
	public interface IImport
	{
		int DossierImportCount { get; }
		ImportStatus ImportStatus { get; }
		string ImportVersion { get; set; }
		string MinImportVersion { get; }
		string ImportType { get; set; }
		string BackUpFilePath { get; }
		string ImportFileName { get; }
		bool Init(out XmlNodeList domNodeList, string sBackupFilePath = null);
		bool DecryptAndUnzipFiles(string sRSAPrivateKeyFile, string sImportFile, string sImportPath);
		bool CleanFiles(string sPath);
		bool ImportFile(string sTableName, string sXmlFile, string sXmlSchemaFile);
		bool Finish();
		void Commit();
		void Rollback();
	}
}
