/*
 * Contract for writing dossiers out: each Init variant returns an XML node list through an out
 * parameter, Export and Backup take an XML file, an XSL file and an SQL statement, and
 * ZipAndEncryptFiles packs a folder using an RSA key file.
 */
using System.Collections.Generic;
using System.Xml;
using Ionic.Zip;
using SOSTAT.Services.Impex;

namespace SOSTAT.Services.Interfaces
{
	/// <summary>
	/// Annual export and backup of dossiers (implemented by Impex.ExportService).
	/// </summary>
	public interface IExport
	{
		string ExportPath { get; }
		string BackupPath { get; }
		string GeneratedExportFileName { get; }
		string SpecificationPath { get; }
		List<Extension> Extensions { get; }
		int SpracheId { get; set; }
		bool Init(out XmlNodeList domNodeList, string sFilePath = null);
		bool InitExport(out XmlNodeList domNodeList, string sExportFilePath = null);
		bool InitBackup(out XmlNodeList domNodeList, string sBackupFilePath = null);
		bool Export(string sXMLFile, string sXSLFile, string sSQL);
		bool Backup(string sXMLFile, string sXSLFile, string sSQL);
		bool ZipAndEncryptFiles(string sRSAKeyFile, string sXmlDir, string sTargetFile);
		string GetValidFileName(string sName);
		bool AddToZip(string sXMLFile);
		/// <summary>
		/// Unlike the single-argument overload, this one works on a zip the caller already holds,
		/// together with a temporary zip path.
		/// </summary>
		bool AddToZip(ZipFile zip, string sXMLFile, string sTempZipFile);
		void DoFinish();
		bool CountExpectedDossiers();
	}
}
