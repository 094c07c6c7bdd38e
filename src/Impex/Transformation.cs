/*
 * Exports one database result set to an XML file in batches and answers a set of statistics and
 * cleanup queries on the same database. DoExportTrans fills a DataSet from the given statement and
 * cuts it into batches of SchrittWeite rows. For each batch, Transform either filters the rows
 * against the Stichtag and Anfangszustand templates and runs the rule chain in DoRules (export
 * mode), or only counts them through RuleExtension (backup mode); Revise then turns the batch into
 * row text that is appended to the file. Which rules act is decided by a substring of XMLFile, so
 * DbObjectFactory, XMLFile, ExportType and ExportYear must be set before the export runs. The
 * counters and dictionaries that RuleExtension fills live on the instance, keep growing with every
 * call, and feed RuleExtEndphase, which appends summary Extension entries for sh_dossier.xml
 * exports.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Concevis.Data.Common;
using Concevis.Windows.Controls.Db;

using SOSTAT.Services.Infrastructure;
using SOSTAT.Services.Repository;
using SOSTAT.Services.Properties;

namespace SOSTAT.Services.Impex
{
    /// <summary>
    /// Defines the Transformation class for data mapping.
    /// </summary>
    public class Transformation
    {
        #region Enumerations
        /// <summary>
        /// Defines the environment options.
        /// </summary>
        public enum eEnvironment
        {
            /// <summary>
            /// The iSOS environment.
            /// </summary>
            eRunISOS,
            /// <summary>
            /// The sostat application.
            /// </summary>
            eRunSOSTAT,
            /// <summary>
            /// The other environment.
            /// </summary>
            eRunOther = 9999
        }
        /// <summary>
        /// Defines the export types.
        /// </summary>
        public enum eExportTyp
        {
            /// <summary>
            /// The export type.
            /// </summary>
            eExport = 3,
            /// <summary>
            /// The backup type.
            /// </summary>
            eBackup
        }

        /// <summary>
        /// Defines the impex file types.
        /// </summary>
        public enum eImpExFile
        {
            /// <summary>
            /// The impex public key.
            /// </summary>
            eImpexPubKey,
            /// <summary>
            /// The impex private key.
            /// </summary>
            eImpexPriKey,
            /// <summary>
            /// The impex pathfile.
            /// </summary>
            eImpexPathFile = 3
        }

        /// <summary>
        /// Defines the import/export mode enumeration.
        /// </summary>
        public enum eImpexModus
        {
            /// <summary>
            /// Export mode.
            /// </summary>
            eImpexExp,
            /// <summary>
            /// Backup mode.
            /// </summary>
            eImpexBkUp
        }
        #endregion
        #region struct
        /// <summary>
        /// Internal structure to manage the transformation data.
        /// </summary>
        private struct s_Transformation
        {
			/// <summary>
			/// The step width, number of rows to be transformted in one loop.
			/// </summary>
			public int nSchrittWeite;
            /// <summary>
			/// The database object factory, to access the database.
			/// </summary>
			public CDbObjectFactory dbObjectFactory;
            /// <summary>
			/// The export year, which has to be exported from the dossiers.
			/// </summary>
			public int nYear;
            /// <summary>
			/// The expected Anfangszustaende.
			/// </summary>
			public int nExpectedAnfangszustaende;
            /// <summary>
			/// The expected Stichtage.
			/// </summary>
			public int nExpectedStichtage;
            /// <summary>
			/// The export type to be used.
			/// </summary>
			public eExportTyp eExportType;
            /// <summary>
			/// The environment to be used.
			/// </summary>
			public eEnvironment eEnvironment;
            /// <summary>
			/// The SOZIALLEISTUNGSTRAEGER_ID to be exprted
			/// </summary>
			public int nSozialleistungstraegerId;
            /// <summary>
			/// The PlausEx user definition.
			/// </summary>
			public int nPlausExUser;
            /// <summary>
			/// The number of steps needed.
			/// </summary>
			public int nAnzSchritte;
            /// <summary>
			/// The XML file used for the transformation.
			/// </summary>
			public string sXMLFile;
            /// <summary>
			/// Flag that shows, if the progress dialog shall be shown/
			/// </summary>
			public bool bShowProgressDlg;
            /// <summary>
			/// The list of additional information that are required for the export file.
			/// </summary>
			public List<Extension> oExtensions;
            /// <summary>
			/// Intialize s_Transformation with the initial values.
			/// </summary>
			/// <returns>The initialized s_Transformation.</returns>
			public static s_Transformation CreateInstance()
            {
                // Only sXMLFile is given a value here. Every other field keeps its type default:
                // 0, false or null, and numeric zero for the enums. For eExportTyp, zero matches
                // neither named value. A caller of CreateInstance must therefore still set the
                // factory, the year, the export type and the extension list.
                s_Transformation oInitialized = new s_Transformation();
                oInitialized.sXMLFile = string.Empty;
                return oInitialized;
            }
        }
        #endregion
        #region private variables
        /// <summary>
		/// The instance of the s_Transformation structure.
		/// </summary>
		private s_Transformation m_Transformation;
        /// <summary>
		/// Holds the count of the total dossiers.
		/// </summary>
		private int m_nDossiersTotal;
        /// <summary>
		/// Holds the count of the dossiers.
		/// </summary>
		private int m_nDossiers;
        /// <summary>
		/// Holds the count of the Anfangszustaende.
		/// </summary>
		private int m_nAnfangszustaende;
        /// <summary>
		/// Holds the count of the Stichtag.
		/// </summary>
		private int m_nStichtagszustaende;
        /// <summary>
		/// Holds the count of the Dossierkopien.
		/// </summary>
		private int m_nDossierkopien;
        /// <summary>
		/// Holds the count of the Anfangszustaende outside the investigation period.
		/// </summary>
		private int m_nAnfangszustaendeAusserhalbErhebungsperiode;
        /// <summary>
		/// Holds the count of the Stichtag which have already been completed.
		/// </summary>
		private int m_nAbgeschlosseneStichtage;
        /// <summary>
		/// Holds the count of the Anfangszustaende without Stichtag.
		/// </summary>
		private int m_nAnfangszustaendeOhneStichtag;
        /// <summary>
		/// Holds the count of the Dossiers without a Antragsteller.
		/// </summary>
		private int m_nDossiersOhneAntragsteller;
        /// <summary>
		/// The current key of the current state.
		/// </summary>
		private string m_sKey = string.Empty;
        /// <summary>
		/// The current date in the appropriate format.
		/// </summary>
		private string m_sDatum = string.Empty;
        /// <summary>
		/// Holds the count of the different municipalies.
		/// </summary>
		private Dictionary<int, int> m_oGemDic;
        /// <summary>
		/// Holds the count of the different institutions.
		/// </summary>
		private Dictionary<int, int> m_oSozDic;
        /// <summary>
		/// Holds the count of the different combinations.
		/// </summary>
		private Dictionary<string, int> m_oKombDic;
        #endregion
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Transformation"/> class.
        /// </summary>
        public Transformation()
        {
            // The step width of 5000 rows is both the batch size handed to CopyRecordset and the
            // divisor of the batch count. nAnzSchritte gets the same number here, but
            // DoExportTrans overwrites it before the export loop reads it.
            this.m_Transformation.nSchrittWeite = 5000;
            // The factory stays null until DbObjectFactory is set. Every query reads its
            // ConnectionString, so calling a query method first ends in a NullReferenceException,
            // which that method's own catch turns into a message box.
            this.m_Transformation.dbObjectFactory = null;
            // A fresh list is created for each instance. RuleExtEndphase appends to it on every
            // sh_dossier.xml export and nothing here clears it, so a second export on the same
            // instance adds a second set of summary entries after the first.
            this.m_Transformation.oExtensions = new List<Extension>();
            // ExportYear defaults to the current clock year. It feeds the placeholder replacement
            // in DoExportTrans, the version filters in Transform, the jahr rule for sh_dossier.xml
            // and the year conditions of the count and list queries.
            this.m_Transformation.nYear = DateTime.Now.Year;
            // Backup is the default mode, so Transform skips the template filtering and the rule
            // chain unless ExportType is set to eExport first.
            this.m_Transformation.eExportType = eExportTyp.eBackup;
            this.m_Transformation.eEnvironment = eEnvironment.eRunSOSTAT;
            // -1 means "no institution filter". The query builders in this class append the
            // sozialleistungstraeger_id condition only when the value differs from -1.
            this.m_Transformation.nSozialleistungstraegerId = -1;
            this.m_Transformation.nAnzSchritte = 5000;
            this.m_Transformation.sXMLFile = "";
            this.m_Transformation.bShowProgressDlg = false;
            this.m_Transformation.nPlausExUser = 0;
            // The dossier and version counters start at zero and RuleExtension adds to them batch
            // by batch. The counters for Ausserhalb, Abgeschlossen, OhneStichtag and
            // OhneAntragsteller are not summed; RuleExtEndphase overwrites them with the results
            // of database queries.
            this.m_nDossiersTotal = 0;
            this.m_nDossiers = 0;
            this.m_nAnfangszustaende = 0;
            this.m_nStichtagszustaende = 0;
            this.m_nDossierkopien = 0;
            this.m_nAnfangszustaendeAusserhalbErhebungsperiode = 0;
            this.m_nAbgeschlosseneStichtage = 0;
            this.m_nAnfangszustaendeOhneStichtag = 0;
            this.m_nDossiersOhneAntragsteller = 0;
            // The three dictionaries map a gemeinde id, a sozialleistungstraeger id, and a
            // "gemeinde/institution" text key to the number of sh_dossier rows seen with that
            // value. RuleExtEndphase turns them into the Gemeinden, Institutionen and Kombination
            // texts.
            this.m_oGemDic = new Dictionary<int, int>();
            this.m_oKombDic = new Dictionary<string, int>();
            this.m_oSozDic = new Dictionary<int, int>();
            // These two strings are what the Datum and Chiffrierungsschlüssel extensions carry
            // unless RuleExtPhase1 has run first. RuleExtPhase1 runs only when XMLFile contains
            // sh_dossier.xml.
            this.m_sDatum = "Datum";
            this.m_sKey = "Key";
        }
        #endregion
        #region public properties
        /// <summary>
		/// Gets or sets the Database object
		/// </summary>
		public CDbObjectFactory DbObjectFactory
        {
            // The factory is read for its ConnectionString each time a query runs. Replacing it
            // between calls therefore points later queries at another database without touching
            // data already loaded.
            set
            {
                m_Transformation.dbObjectFactory = value;
            }
            get
            {
                return m_Transformation.dbObjectFactory;
            }
        }

        /// <summary>
		/// Gets or sets the XMLFile that contains the table definition
		/// </summary>
		public string XMLFile
        {
            // The path does two jobs. It is the file that DoExportTrans overwrites, and its text
            // selects the rules: each rule method looks for a file name such as sh_dossier.xml or
            // antragsteller.xml as a case-sensitive substring of the whole path. Renaming the
            // output file, or a folder name that contains one of these names, therefore changes
            // which rules run.
            set
            {
                m_Transformation.sXMLFile = value;
            }
            get
            {
                return m_Transformation.sXMLFile;
            }
        }

        /// <summary>
		/// Gets or sets the flag to toogle the raising of the progressbar dialog per step
		/// </summary>
		public bool ShowProgressDlg
        {
            set
            {
                m_Transformation.bShowProgressDlg = value;
            }
            get
            {
                return m_Transformation.bShowProgressDlg;
            }
        }

        /// <summary>
		/// Gets or sets the additional Extensions list
		/// </summary>
		public List<Extension> Extensions
        {
            // Setting a list replaces the one that RuleExtEndphase appends to. DoExportTrans
            // returns this same list object, so entries a caller put in beforehand come first,
            // followed by the summary entries. A null list makes the first Add in RuleExtEndphase
            // throw, which ends in the error message of DoExportTrans.
            set
            {
                m_Transformation.oExtensions = value;
            }
            get
            {
                return m_Transformation.oExtensions;
            }
        }

        /// <summary>
		/// Gets or sets the exporttype as flag
		/// </summary>
		public eExportTyp ExportType
        {
            // eExport runs the template filtering, the rule chain and the extra count queries.
            // eBackup writes the batch rows as loaded and only counts them. With a value outside
            // both names, Transform builds no export table, and the document is handed back as it
            // came in.
            set
            {
                m_Transformation.eExportType = value;
            }
            get
            {
                return m_Transformation.eExportType;
            }
        }

        /// <summary>
		/// Gets or sets the PlausEx user definition
		/// </summary>
		public int PlausExUser
        {
            set
            {
                m_Transformation.nPlausExUser = value;
            }
            get
            {
                return m_Transformation.nPlausExUser;
            }
        }

        /// <summary>
		/// Gets or sets the desired dossiers whith the version set to  this year
		/// </summary>
		public int ExportYear
        {
            // Set this before DoExportTrans or any query. The year is spliced as a number into SQL
            // text and into row filters such as version equal to 13 followed by the year.
            set
            {
                m_Transformation.nYear = value;
            }
            get
            {
                return m_Transformation.nYear;
            }
        }

        /// <summary>
		/// Gets or sets the amount of expected Anfangszustaende
		/// </summary>
		public int ExpectedAnfangszustaende
        {
            // The value is used only in the export summary, and only when ExportType is eExport
            // and the value is zero or more. It is 0 unless set, so by default the
            // ErwarteteAnfangszustaende entry appears with (0); a negative value leaves it out.
            set
            {
                m_Transformation.nExpectedAnfangszustaende = value;
            }
            get
            {
                return m_Transformation.nExpectedAnfangszustaende;
            }
        }

        /// <summary>
		/// Gets or sets the amount of expected Stichtage
		/// </summary>
		public int ExpectedStichtage
        {
            // Same handling as the expected Anfangszustaende: written to the summary as
            // ErwarteteStichtage in export mode when zero or more, which includes the default 0.
            set
            {
                m_Transformation.nExpectedStichtage = value;
            }
            get
            {
                return m_Transformation.nExpectedStichtage;
            }
        }

        /// <summary>
		/// Gets or sets the execution environment
		/// </summary>
		public eEnvironment Environment
        {
            set
            {
                m_Transformation.eEnvironment = value;
            }
            get
            {
                return m_Transformation.eEnvironment;
            }
        }

        /// <summary>
		/// Gets or sets the expected Sozialleistungstraeger ID
		/// </summary>
		public int SozialleistungstraegerId
        {
            // Besides the -1 convention for "no filter", the id is passed to the two SqlStatements
            // template builders used by Transform in export mode.
            set
            {
                m_Transformation.nSozialleistungstraegerId = value;
            }
            get
            {
                return m_Transformation.nSozialleistungstraegerId;
            }
        }

        /// <summary>
		/// Gets or sets the step width
		/// </summary>
		public int SchrittWeite
        {
            // The value is the divisor of the batch count in DoExportTrans. Zero gives an infinite
            // quotient, which Convert.ToInt32 rejects with an OverflowException, so the export
            // ends in its error message. A negative value gives a batch count of zero or less, so
            // the loop writes no rows.
            set
            {
                m_Transformation.nSchrittWeite = value;
            }
            get
            {
                return m_Transformation.nSchrittWeite;
            }
        }

        /// <summary>
		/// Gets the number of needed steps
		/// </summary>
		public int AnzSchritte
        {
            // Holds the constructor's 5000 until DoExportTrans computes the real batch count from
            // the row total and the step width. Read it only after an export.
            get
            {
                return m_Transformation.nAnzSchritte;
            }
        }

        /// <summary>
		/// Gets the number of all Dossiers exported
		/// </summary>
		public int Dossiers
        {
            // Counts only version-0 rows that RuleExtension saw in sh_dossier.xml exports, summed
            // over every batch and every export run on this instance.
            get
            {
                return m_nDossiers;
            }
        }

        /// <summary>
		/// Gets the number of all Anfangszustaende exported
		/// </summary>
		public int Anfangszustaende
        {
            // Counts sh_dossier rows with a version from 1 to 9999. A version equal to a
            // four-digit year falls in this range.
            get
            {
                return m_nAnfangszustaende;
            }
        }

        /// <summary>
		/// Gets the number of all Dossierkopien exported
		/// </summary>
		public int Dossierkopien
        {
            // Counts sh_dossier rows with versions from 10000 up to 129999.
            get
            {
                return m_nDossierkopien;
            }
        }

        /// <summary>
		/// Gets the number of all Stichtagszustaende exported
		/// </summary>
		public int Stichtagszustaende
        {
            // Counts versions of 130000 and above. The digits 13 followed by a four-digit year
            // form a six-digit number of at least 130000, so those Stichtag versions land here.
            get
            {
                return m_nStichtagszustaende;
            }
        }

        /// <summary>
		/// Gets the number of all Anfangszustaende ausserhalb Erhebungsperiode exported
		/// </summary>
		public int AnfangszustaendeAusserhalbErhebungsperiode
        {
            // Filled only by RuleExtEndphase in export mode, from a database count rather than
            // from the rows written to the file.
            get
            {
                return m_nAnfangszustaendeAusserhalbErhebungsperiode;
            }
        }

        /// <summary>
		/// Gets the number of all Stichtage which have already been completed
		/// </summary>
		public int AbgeschlosseneStichtage
        {
            // Filled only in export mode by RuleExtEndphase, from the CountAbgeschlosseneStichtage
            // query.
            get
            {
                return m_nAbgeschlosseneStichtage;
            }
        }

        /// <summary>
		/// Gets the count of the Dossiers without a Antragsteller exported
		/// </summary>
		public int DossiersOhneAntragsteller
        {
            // Filled only in export mode by RuleExtEndphase, from the
            // CountDossiersOhneAntragsteller query.
            get
            {
                return m_nDossiersOhneAntragsteller;
            }
        }
        #endregion
        #region public methods
        /// <summary>
        /// This method performs the export transformation using the current database factory.
        /// </summary>
        /// <param name="sSQL">The stored procedure to be executed.</param>
        /// <returns>The list of extensions for the different actions.</returns>
        public List<Extension> DoExportTrans(string sSQL)
        {
            // The result is the Extensions list only for sh_dossier.xml exports. For any other
            // file it is null both on success and on failure, so callers of those files cannot
            // tell the two apart from the result.
            List<Extension> oExtensions = null;
            try
            {
                // nStart is the zero-based index of the first row of the next batch. It moves
                // forward by the step width after each batch.
                int nStart = 0;
                // The file is opened with overwrite (append = false) and code page 1252, which
                // matches the Windows-1252 declaration written further down.
                StreamWriter oWriter = new StreamWriter(this.m_Transformation.sXMLFile
                                                       , false, System.Text.Encoding.GetEncoding(1252));
                DataSet rsSrcTable = null;
                rsSrcTable = new DataSet();
                DataSet rsDestTable = null;
                rsDestTable = new DataSet();
                // One XmlDocument serves every batch: Transform reloads it with the current
                // batch's XML, and Revise reads it back out as text.
                XmlDocument domRecordset = null;
                domRecordset = new XmlDocument();
                
                Cursor.Current = Cursors.WaitCursor;
                // Placeholders are replaced as plain text. For export year Y, dMinus becomes Y-1,
                // dPlus becomes Y+1, and 13Normal becomes 13 followed by Y, the same version
                // number Transform filters Stichtag rows by. Replace changes every occurrence,
                // including any inside longer words.
                sSQL = sSQL.Replace("dMinus", (this.m_Transformation.nYear - 1).ToString());
                sSQL = sSQL.Replace("dPlus", (this.m_Transformation.nYear + 1).ToString());
                sSQL = sSQL.Replace("13Normal", "13" + Convert.ToString(this.m_Transformation.nYear));

                // The whole result is loaded into memory at once; only the filtering and writing
                // are split into batches. Fill opens the closed connection for the query and
                // closes it again afterwards.
                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);
                // Naming the data set dsl sets the root element that GetXml later produces, and
                // Fill names its first table Table. Transform replaces both names when it builds
                // row XML, and every Clone made from this data set keeps them.
                rsSrcTable = new DataSet("dsl");
                adoSelect.Fill(rsSrcTable);

                // Batch count = ceiling(rows / step). For 12000 rows and step 5000 this is 3 batches,
                // covering rows 0-4999, 5000-9999 and 10000-11999; exactly 10000 rows give 2, zero rows none.
                this.m_Transformation.nAnzSchritte = Convert.ToInt32(Math.Ceiling(rsSrcTable.Tables[0].Rows.Count
                                                                     / Convert.ToDouble(this.m_Transformation.nSchrittWeite)));
                // For sh_dossier.xml, the export date and key texts are captured once, before any
                // batch runs, so every summary entry of this run shares them.
                if (this.XMLFile.IndexOf("sh_dossier.xml") >= 0)
                {
                    this.RuleExtPhase1();
                }
                
                // The declaration and the wrapper elements are written by hand. Each batch's text
                // from Revise is appended between the opening and closing rs_data tags, so the
                // finished file is well-formed only if every batch string is.
                oWriter.Write("<?xml version=\"1.0\" encoding=\"Windows-1252\" ?>" + System.Environment.NewLine);
                oWriter.Write("<xml>" + System.Environment.NewLine);
                oWriter.Write("\t<rs_data>" + System.Environment.NewLine);

                // Clone copies tables, columns and names but no rows. rsOrigDstTable is therefore
                // an empty template with the query's columns.
                rsDestTable = rsSrcTable.Clone();
                DataSet rsOrigDstTable = rsDestTable.Clone();

                for (int i = 1; i <= this.m_Transformation.nAnzSchritte; i++)
                {
                    // Each batch starts from a fresh empty clone, so rows from the previous batch
                    // are not carried over. CopyRecordset then adds at most SchrittWeite rows
                    // starting at nStart. Example: 12000 rows with step 5000 give batches starting
                    // at 0, 5000 and 10000, the last one holding 2000 rows.
                    rsDestTable = rsOrigDstTable.Clone();
                    rsDestTable = this.CopyRecordset(rsSrcTable, rsDestTable, this.m_Transformation.nSchrittWeite, nStart);

                    // sSQL is passed on only so that Transform can show it in its error message.
                    domRecordset = this.Transform(sSQL, domRecordset, rsDestTable);

                    // Revise returns an empty string when it fails, so a failed batch adds nothing
                    // to the file and the loop goes on with the next one.
                    oWriter.Write(this.Revise(domRecordset));

                    nStart += this.m_Transformation.nSchrittWeite;
                }

                oWriter.Write("\t</rs_data>" + System.Environment.NewLine);
                oWriter.Write("</xml>" + System.Environment.NewLine);

                // RuleExtEndphase reads the counters and dictionaries that RuleExtension filled
                // during the batches, so it must run after the loop. Its entries are appended to
                // Extensions, which is the list handed back.
                if (this.XMLFile.IndexOf("sh_dossier.xml") >= 0)
                {
                    this.RuleExtEndphase();
                    oExtensions = this.Extensions;
                }

                rsDestTable = null;
                domRecordset = null;
                
                // Close flushes the buffered writer, so the file is complete on disk only once
                // this has run.
                oWriter.Close();
                oWriter = null;

                rsSrcTable = null;
                Cursor.Current = Cursors.Default;

                return oExtensions;
            }
            catch (Exception oException)
            {
                // Errors are shown, not rethrown. The message includes the inner exception's text
                // when there is one, and the statement after placeholder replacement, labelled
                // SQL.
                MessageBox.Show("Classname: Transformation \r" + 
                                "Function: DoExportTrans\r" + 
                                 "Source : " + oException.Source + "\r" + 
                                 "Description: " + oException.Message + "\r" + 
                                 "Inner Exception: " + (oException.InnerException != null ? oException.InnerException.Message : string.Empty) + "\r" + 
                                 "SQL: " + sSQL
                                , Application.ProductName);
            }
            // Reached only after an exception. The null here looks the same as the successful
            // result for files other than sh_dossier.xml.
            return null;
        }

        /// <summary>
        /// This method copies selected rows from the source DataSet to the destination DataSet.
        /// </summary>
        /// <param name="rsSrcTable">The source DataSet.</param>
        /// <param name="rsDestTable">The destination DataSet.</param>
        /// <param name="nRange">The number of rows to be copied.</param>
        /// <param name="nStartPos">The start position in the source DataSet.</param>
        /// <returns>The filled destination DataSet.</returns>
        private DataSet CopyRecordset(DataSet rsSrcTable, DataSet rsDestTable
                             , int nRange, int nStartPos = 1)
        {
            DataSet rsFilledTable = null;
            try
            {
                // i walks the source rows from nStartPos, and the loop stops at whichever comes
                // first, the range end or the table end. Example: 12000 rows, start 10000 and
                // range 5000 copy indices 10000 to 11999, because the row count ends the loop
                // before 15000.
                int i = nStartPos;
                // A start equal to the row count still passes this check. It returns the empty
                // destination table, not null.
                if (nStartPos <= rsSrcTable.Tables[0].Rows.Count)
                {
                    while(rsSrcTable.Tables[0].Rows.Count != 0
                       && i < (nStartPos + nRange) 
                       && i < rsSrcTable.Tables[0].Rows.Count)
                    {
                        // ItemArray copies the field values into a new row of the destination
                        // table. This works because the destination has the same column layout, as
                        // a Clone of the source does.
                        rsDestTable.Tables[0].Rows.Add(rsSrcTable.Tables[0].Rows[i].ItemArray);
                        i++;
                    }
                }
                else
                {
                    // A start past the last row gives null instead of an empty table. Transform
                    // treats a null batch as having nothing to export.
                    rsDestTable = null;
                }
                return rsDestTable;

            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" +
                                 "Function: CopyRecordset\r" +
                                  "Source : " + oException.Source + "\r" +
                                  "Description: " + oException.Message
                                 , Application.ProductName);
            }
            // After an exception the method returns null.
            return rsFilledTable;
        }
        
        /// <summary>
        /// This method performs the transformation of the specific DataSet to the XML file
        /// using the appropriate method.
        /// </summary>
        /// <param name="sSQL">The stored procedure to be executed.</param>
        /// <param name="domRecordset">The XmlDocument root element.</param>
        /// <param name="rsPartialTable">The DataSet to be transformed to XML.</param>
        /// <returns>The filled XmlDocument.</returns>
        private XmlDocument Transform(string sSQL, XmlDocument domRecordset
                             , DataSet rsPartialTable)
        {
            XmlDocument xmlTransform = null;
            try
            {
                // i is the row index for both template loops and is reset before each of them.
                int i = 0;
                DataSet rsExportTable = null;
                DataSet rsAnfangszustandTable = null;
                DataSet rsStichtagTable = null;

                Cursor.Current = Cursors.WaitCursor;
                
                // rsStichtagTable is the same object as the batch passed in, not a copy. The row
                // filters below are set on its DefaultView and cleared again after each use.
                rsStichtagTable = rsPartialTable;
                if (rsStichtagTable != null)
                {
                    if (rsStichtagTable.Tables[0].Rows.Count != 0)
                    {
                        // Export mode keeps only rows of dossiers listed by the two template
                        // queries, and only in the version each template asks for. Any other batch
                        // row is left out of the output.
                        if (this.m_Transformation.eExportType == eExportTyp.eExport)
                        {
                            // The export table starts as an empty clone of the batch, so it has
                            // the same columns and the table name Table that the later renaming
                            // expects.
                            rsExportTable = rsStichtagTable.Clone();
                            i = 0;
                            // The template is read from the database again for every batch, so an
                            // export with n batches runs this template query n times.
                            rsAnfangszustandTable = this.ReadStichtagTemplate();
                            while (i < rsAnfangszustandTable.Tables[0].Rows.Count)
                            {
                                // For each Stichtag template dossier, the view is narrowed to that
                                // dossier id and to version 13 followed by the export year.
                                // AddRecords appends the matching rows and sets
                                // b_neubezuegerrecord to 1 on them.
                                rsStichtagTable.Tables[0].DefaultView.RowFilter = "sh_dossier_id = " +
                                                    Convert.ToString(rsAnfangszustandTable.Tables[0].Rows[i]["sh_dossier_id"]) + 
                                                    " AND version = 13" + Convert.ToString(this.m_Transformation.nYear);
                                if (rsStichtagTable.Tables[0].DefaultView.Count != 0)
                                {
                                    rsExportTable = this.AddRecords(rsStichtagTable, rsExportTable, 1);
                                }
                                // Clearing the filter restores the full view before the next
                                // dossier id. AddRecords reads the view, so a filter left over
                                // would limit what later matches can see.
                                rsStichtagTable.Tables[0].DefaultView.RowFilter = String.Empty;
                                i++;
                            }
                            rsAnfangszustandTable = null;

                            i = 0;
                            // The second pass looks for the plain export year as version, for the
                            // dossiers of the Anfangszustand template, and sets
                            // b_neubezuegerrecord to 0. Its rows come after all Stichtag rows in
                            // the export table.
                            rsAnfangszustandTable = this.ReadAnfangszustandTemplate();
                            while (i < rsAnfangszustandTable.Tables[0].Rows.Count)
                            {
                                rsStichtagTable.Tables[0].DefaultView.RowFilter = "sh_dossier_id = " +
                                                    Convert.ToString(rsAnfangszustandTable.Tables[0].Rows[i]["sh_dossier_id"]) + 
                                                    " AND version = " + Convert.ToString(this.m_Transformation.nYear);
                                if (rsStichtagTable.Tables[0].DefaultView.Count != 0)
                                {
                                    rsExportTable = this.AddRecords(rsStichtagTable, rsExportTable, 0);
                                }
                                rsStichtagTable.Tables[0].DefaultView.RowFilter = String.Empty;
                                i++;
                            }
                            rsAnfangszustandTable = null;
                            // DoEvents lets the window process pending messages, such as repaints,
                            // during a long export on the UI thread.
                            Application.DoEvents();
                            // The rule chain runs only when at least one row survived filtering.
                            // An empty table goes straight to XML.
                            if (rsExportTable.Tables[0].Rows.Count > 0)
                            {
                                rsExportTable = this.DoRules(rsExportTable);
                            }
                        }
                        else if (this.m_Transformation.eExportType == eExportTyp.eBackup)
                        {
                            // Backup mode leaves the rows unchanged. RuleExtension only counts
                            // them, and only for sh_dossier.xml.
                            if (rsStichtagTable.Tables[0].Rows.Count > 0)
                            {
                                rsExportTable = this.RuleExtension(rsStichtagTable);
                            }
                        }
                    }
                    if (rsExportTable != null)
                    {
                        try
                        {
                            if (rsExportTable != null)
                            {
                                // Mapping every column as an attribute makes GetXml write each row
                                // as one element with its values in attributes. This is the row
                                // form that Revise and the file layout work with.
                                foreach (DataColumn oColumn in rsExportTable.Tables[0].Columns)
                                {
                                    oColumn.ColumnMapping = MappingType.Attribute;
                                }

                                // GetXml writes the dsl root with one Table element per row.
                                // Renaming turns these into z_row elements under rs_data. GetXml
                                // leaves out null values, so a column a rule set to DBNull has no
                                // attribute on that row.
                                string xml = rsExportTable.GetXml();
                                xml = xml.Replace("Table", "z_row");
                                xml = xml.Replace("</Table>", "");
                                xml = xml.Replace("<dsl>", "<rs_data>");
                                xml = xml.Replace("</dsl>", "</rs_data>");

                                // LoadXml replaces the whole content of the shared document, so
                                // afterwards it holds only the current batch.
                                domRecordset.LoadXml(xml);
                            }
                        }
                        catch (XmlException oXmlException)
                        {
                            // A malformed batch is reported with line and position, and processing
                            // continues without rethrowing.
                            MessageBox.Show("Line: " + oXmlException.LineNumber.ToString() + 
                                            System.Environment.NewLine + 
                                            "linepos: " + oXmlException.LinePosition.ToString() + 
                                            System.Environment.NewLine + 
                                            "reason: " + oXmlException.Message + 
                                            System.Environment.NewLine + ".", 
                                            System.Windows.Forms.Application.ProductName);
                        }
                    }
                } 
                
                // When no export table was built, the document is returned as it came in, still
                // holding what an earlier batch loaded into it.
                xmlTransform = domRecordset;

                Cursor.Current = Cursors.Default;

                return xmlTransform;
            }
            catch (Exception oException)
            {
                // On any other exception, the cursor is reset and null is returned. DoExportTrans
                // then passes that null to Revise, whose own catch yields an empty string for the
                // batch.
                Cursor.Current = Cursors.Default;
                xmlTransform = null;
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: Transform\r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                , Application.ProductName);
            }
            return xmlTransform;
        }
        
        /// <summary>
        /// This method performs the correction of some XML tags.
        /// </summary>
        /// <param name="domRecordset">The XmlDocument to be corrected.</param>
        /// <returns>The corrected XmlDocument.</returns>
        private string Revise(XmlDocument domRecordset)
        {
            string sExportString = string.Empty;
            
            try
            {
                // Only the first s:Schema element is removed, and only when it is a direct child
                // of the root: RemoveChild throws for a deeper node, and that ends in the catch
                // below. The names handled here follow the ADO persisted-recordset layout.
                XmlNode oNode = null;
                oNode = domRecordset.GetElementsByTagName("s:Schema").Item(0);
                if (oNode != null)
                {
                    oNode = domRecordset.DocumentElement.RemoveChild(oNode);
                    oNode = null;
                }

                string sInnerXML = string.Empty;
                // Replacing text turns the prefixed rs:data and z:row into the plain rs_data and
                // z_row names that Transform already produces. The renamed text is then parsed
                // again.
                sInnerXML = domRecordset.InnerXml;
                sInnerXML = sInnerXML.Replace("rs:data", "rs_data");
                sInnerXML = sInnerXML.Replace("z:row", "z_row");

                try
                {
                    // If reparsing fails, the error is ignored and the steps below work on the
                    // document as it then stands.
                    domRecordset.LoadXml(sInnerXML);
                }
                catch
                {
                    // Do nothing
                }

                Application.DoEvents();

                XmlAttribute oAttribute = null;
                if (domRecordset.DocumentElement != null)
                {
                    // Each of the four namespace declarations is looked up on the root first, and
                    // removed only when it exists there.
                    oAttribute = domRecordset.DocumentElement.GetAttributeNode("xmlns:s");
                    if (oAttribute != null)
                    {
                        oAttribute = domRecordset.DocumentElement.RemoveAttributeNode(oAttribute);
                    }
                    oAttribute = domRecordset.DocumentElement.GetAttributeNode("xmlns:z");
                    if (oAttribute != null)
                    {
                        oAttribute = domRecordset.DocumentElement.RemoveAttributeNode(oAttribute);
                    }
                    oAttribute = domRecordset.DocumentElement.GetAttributeNode("xmlns:rs");
                    if (oAttribute != null)
                    {
                        oAttribute = domRecordset.DocumentElement.RemoveAttributeNode(oAttribute);
                    }
                    oAttribute = domRecordset.DocumentElement.GetAttributeNode("xmlns:dt");
                    if (oAttribute != null)
                    {
                        oAttribute = domRecordset.DocumentElement.RemoveAttributeNode(oAttribute);
                    }
                    oAttribute = null;
                }

                // The text taken is the document's InnerXml, which for an XmlDocument includes the
                // root element itself. The wrapper replacements remove only those exact strings
                // with a tab and the platform line break. Every <z_row gets a line break in front,
                // so each row starts its own line in the file.
                sInnerXML = domRecordset.InnerXml;
                sInnerXML = sInnerXML.Replace("<xml>" + System.Environment.NewLine, "");
                sInnerXML = sInnerXML.Replace("</xml>" + System.Environment.NewLine, "");
                sInnerXML = sInnerXML.Replace("\t<rs_data>" + System.Environment.NewLine, "");
                sInnerXML = sInnerXML.Replace("\t</rs_data>" + System.Environment.NewLine, "");
                sInnerXML = sInnerXML.Replace("<z_row", System.Environment.NewLine + "<z_row");

                sExportString = sInnerXML;
                Application.DoEvents();
            }
            catch (Exception oException)
            {
                Cursor.Current = Cursors.Default;
                // An empty string on failure means this batch contributes nothing to the file.
                sExportString = "";
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: Revise\r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message
                                , Application.ProductName);
            }
            return sExportString;
        }
        #endregion

        #region private methods
        /// <summary>
        /// This method adds the content from the copy table to the export table.
        /// </summary>
        /// <param name="rsCopyTable">The table to be copied.</param>
        /// <param name="rsExportTable">The table receiving the content of the copy table.</param>
        /// <param name="nNeubezueger">The type of Neubezüger.</param>
        /// <returns>Returns the filled export table.</returns>
        private DataSet AddRecords(DataSet rsCopyTable, DataSet rsExportTable
                          , int nNeubezueger)
        {
            try
            {
                // Iterating the DefaultView visits only the rows that pass the filter Transform
                // set, so only the current dossier in the requested version is copied.
                foreach (DataRowView oDataRow in rsCopyTable.Tables[0].DefaultView)
                {
                    rsExportTable.Tables[0].Rows.Add(oDataRow.Row.ItemArray);
                    // The copied row is always the newest one in the export table, so its index is
                    // Count - 1.
                    int nLastRow = rsExportTable.Tables[0].Rows.Count - 1;
                    // b_neubezuegerrecord is set only when a column with that caption exists. A
                    // caption equals the column name unless it was changed, so tables without this
                    // column are copied unchanged.
                    foreach (DataColumn oColumn in rsCopyTable.Tables[0].DefaultView.Table.Columns)
                    {
                        if (oColumn.Caption == "b_neubezuegerrecord")
                        {
                            rsExportTable.Tables[0].Rows[nLastRow]["b_neubezuegerrecord"] = nNeubezueger;
                        }
                    }
                }
                return rsExportTable;
            }
            catch
            {
                // Do nothing
            }
            // Any exception, such as a schema mismatch, yields null. Transform's next use of the
            // null table then ends in its outer catch.
            return null;
        }

        /// <summary>
        /// This method performs all the respective rules. For each table a rule is defined.
        /// </summary>
        /// <param name="rsTable">The table to modify.</param>
        /// <returns>The modified table.</returns>
        private DataSet DoRules(DataSet rsTable)
        {
            // Every rule takes the whole batch table and returns it. Each rule first checks
            // XMLFile for its own file name, so for a given file only the matching rules change
            // anything. Order matters where two rules touch the same file. For sh_bedarf.xml,
            // RuleExchangeBetraege replaces a negative betrag before RuleExchangeBetraegeEx clears
            // values below -1, so a betrag of -3 that gets an added amount of 40 becomes 40 and is
            // kept. For antragsteller.xml, the id lookups run before RuleExchangeAntragsteller.
            rsTable = this.RuleExchangeGemIDs(rsTable);
            rsTable = this.RuleExchangeBetraege(rsTable);
            rsTable = this.RuleExchangeYear(rsTable);
            rsTable = this.RuleExchangeKanton(rsTable);
            rsTable = this.RuleExchangeUstPlzID(rsTable);
            rsTable = this.RuleExchangeAntragsteller(rsTable);
            rsTable = this.RuleExchangeDossier(rsTable);
            rsTable = this.RuleExchangeGebJahr(rsTable);
            rsTable = this.RuleExchangeBetraegeEx(rsTable);
            rsTable = this.RuleExchangeMassnahme(rsTable);
            rsTable = this.RuleExtension(rsTable);

            return rsTable;
        }

        /// <summary>
        /// This method changes the PLZ ids to the appropriate GEM ids.
        /// </summary>
        /// <param name="rs">The table to be modified.</param>
        /// <returns>The modified table.</returns> 
        private DataSet RuleExchangeGemIDs(DataSet rs)
        {
            double nDefaultDValue;
            int nNumber = 0;
            int nGemID = 0;
            if (this.XMLFile.IndexOf("antragsteller.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    nGemID = 0;
                    // The Buerger lookup runs for every row before the value is checked, so a row
                    // whose buerger_gemeinde_id is 9999 or not a number still costs one ReadGemID
                    // call.
                    nGemID = modImpex.ReadGemID(this.DbObjectFactory
                             , Convert.ToString(rs.Tables[0].Rows[i]["buerger_gemeinde_plz_id"]));
                    
                    // Buerger 
                    if (int.TryParse(rs.Tables[0].Rows[i]["buerger_gemeinde_id"].ToString(), out nNumber))
                    {
                        // 9999 is left as it is. Any other integer is replaced by the id looked up
                        // from buerger_gemeinde_plz_id, or by 0 when the lookup gives 0 or less. A
                        // null or non-numeric value fails the parse and stays unchanged.
                        if (nNumber != 9999)
                        {
                            if (nGemID > 0)
                            {
                                rs.Tables[0].Rows[i]["buerger_gemeinde_id"] = nGemID;
                            }
                            else
                            {
                                rs.Tables[0].Rows[i]["buerger_gemeinde_id"] = 0;
                            }
                        }
                    }

                    // Zuzug 
                    if (double.TryParse(rs.Tables[0].Rows[i]["zuzug_gem_gemeinde_id"].ToString(), out nDefaultDValue))
                    {
                        // The Zuzug Gemeinde id follows the same rule, but is parsed as a double
                        // and looks up its own PLZ column only when the value is not 9999.
                        if (nDefaultDValue != 9999)
                        {
                            nGemID = 0;
                            nGemID = modImpex.ReadGemID(this.DbObjectFactory
                                    , Convert.ToString(rs.Tables[0].Rows[i]["zuzug_gem_gemeinde_plz_id"]));
                            if (nGemID > 0)
                            {
                                rs.Tables[0].Rows[i]["zuzug_gem_gemeinde_id"] = nGemID;
                            }
                            else
                            {
                                rs.Tables[0].Rows[i]["zuzug_gem_gemeinde_id"] = 0;
                            }
                        }
                    }
                    if (double.TryParse(rs.Tables[0].Rows[i]["zuzug_gem_land_id"].ToString(), out nDefaultDValue))
                    {
                        // For zuzug_gem_land_id the logic is reversed: only 9999 is changed, and
                        // it becomes 0.
                        if (nDefaultDValue == 9999)
                        {
                            rs.Tables[0].Rows[i]["zuzug_gem_land_id"] = 0;
                        }
                    }

                    // Antragsteller 
                    if (double.TryParse(rs.Tables[0].Rows[i]["b_arbeit_unregelmaessig"].ToString(), out nDefaultDValue))
                    {
                        // b_arbeit_unregelmaessig is remapped in two steps: 0 becomes 2, then 99
                        // becomes 1. The second check rereads the updated cell, but 2 is not 99,
                        // so a former 0 is not changed again. Other values and nulls stay as they
                        // are.
                        if (nDefaultDValue == 0)
                        {
                           rs.Tables[0].Rows[i]["b_arbeit_unregelmaessig"] = 2; 
                        }
                    }

                    if (double.TryParse(rs.Tables[0].Rows[i]["b_arbeit_unregelmaessig"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue == 99)
                        {
                           rs.Tables[0].Rows[i]["b_arbeit_unregelmaessig"] = 1;   
                        }
                    }

                    i++;
                    Application.DoEvents();
                }
            }
            return rs;
        }

        /// <summary>
        /// This method adds the additional amounts to the amounts of the Bedarf records
        /// because they have to be exported in another table in the xml file.
        /// </summary>
        /// <param name="rs">The table to be modified.</param>
        /// <returns>The modified table.</returns>
        private DataSet RuleExchangeBetraege(DataSet rs)
        {
            double nDefaultDValue;
            if (this.XMLFile.IndexOf("sh_bedarf.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                double nNewAmount = 0;
                int nNumber = 0;
                // Only rows with bedarfsart_id 5 are visible in this pass. Writing betrag while
                // iterating the view works because the filter is on bedarfsart_id, which the loop
                // never changes, so no row drops out of the view mid-loop.
                rs.Tables[0].DefaultView.RowFilter = "bedarfsart_id = 5";
                foreach (DataRowView oRow in rs.Tables[0].DefaultView)
                {
                    // ReadAddBetrag is given the dossier id, the version and a code, 9 in this
                    // pass. Its result is added to a betrag of 0 or more and replaces a negative
                    // betrag. Example: betrag 100 with an added amount of 20 gives 120; betrag -1
                    // with the same amount gives 20. A null betrag fails the parse and stays null.
                    nNewAmount = modImpex.ReadAddBetrag(this.DbObjectFactory
                                                       , Convert.ToInt32(oRow["sh_dossier_id"])
                                                       , Convert.ToInt32(oRow["Version"]), 9);
                    if (double.TryParse(oRow["betrag"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue >= 0)
                        {
                            oRow["betrag"] = Convert.ToDouble(oRow["betrag"]) + nNewAmount;
                        }
                        else
                        {
                            oRow["betrag"] = nNewAmount;
                        }
                    }
                    nNumber++;
                    Application.DoEvents();
                }
                rs.Tables[0].DefaultView.RowFilter = String.Empty;

                // For bedarfsart_id 12, two added amounts are applied in turn, code 10 and then
                // code 11, each with the same add-or-replace rule. Example: betrag 100 with
                // amounts 20 and 5 ends at 125; betrag -1 becomes 20 after the first step and 25
                // after the second. A null betrag skips both steps.
                rs.Tables[0].DefaultView.RowFilter = "bedarfsart_id = 12";
                nNumber = 0;
                foreach (DataRowView oRow in rs.Tables[0].DefaultView)
                {
                    nNewAmount = modImpex.ReadAddBetrag(this.DbObjectFactory
                                                       , Convert.ToInt32(oRow["sh_dossier_id"])
                                                       , Convert.ToInt32(oRow["Version"]), 10);
                    if (double.TryParse(oRow["betrag"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue >= 0)
                        {
                            oRow["betrag"] = Convert.ToDouble(oRow["betrag"]) + nNewAmount;
                        }
                        else
                        {
                            oRow["betrag"] = nNewAmount;
                        }

                        nNewAmount = modImpex.ReadAddBetrag(this.DbObjectFactory
                                                           , Convert.ToInt32(oRow["sh_dossier_id"])
                                                           , Convert.ToInt32(oRow["Version"]), 11);
                        // This check reads the betrag just written, not the original one, so a
                        // negative value replaced in the first step is added to here.
                        if (Convert.ToDouble(oRow["betrag"]) >= 0)
                        {
                            oRow["betrag"] = Convert.ToDouble(oRow["betrag"]) + nNewAmount;
                        }
                        else
                        {
                            oRow["betrag"] = nNewAmount;
                        }
                    }
                    nNumber++;
                    Application.DoEvents();
                }
                // The filter is cleared so that later rules which use the default view start from
                // the full table.
                rs.Tables[0].DefaultView.RowFilter = String.Empty;
            }
            return rs;
        }

        /// <summary>
        /// This method changes the year to the specific year set by the user.
        /// </summary>
        /// <param name="rs">The table to be modified.</param>
        /// <returns>The modified table.</returns>
        private DataSet RuleExchangeYear(DataSet rs)
        {
            if (this.XMLFile.IndexOf("sh_dossier.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    // Every row of sh_dossier.xml gets jahr set to ExportYear, whatever it held
                    // before. Rows picked by their version number therefore still carry the export
                    // year in the file.
                    rs.Tables[0].Rows[i]["jahr"] = this.ExportYear;
                    i++;
                    Application.DoEvents();
                }
            }
            return rs;
        }

        /// <summary>
        /// This method changes all the Kanton ids to the specific Land ids.
        /// </summary>
        /// <param name="rs">The table to be modified.</param>
        /// <returns>The modified table.</returns>
        private DataSet RuleExchangeKanton(DataSet rs)
        {
            if (this.XMLFile.IndexOf("antragsteller.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int nDefault;
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    nDefault = 0;
                    // A null or non-numeric land id leaves nDefault at 0, and 0 is then the value
                    // IsKanton is asked about.
                    int.TryParse(rs.Tables[0].Rows[i]["zuzug_kant_land_id"].ToString(), out nDefault);
                    // When IsKanton accepts the value, the id mapped by GetKantLandID goes into
                    // zuzug_kant_kanton_id and the land column is cleared.
                    if (modImpex.IsKanton(this.DbObjectFactory, nDefault))
                    {
                        nDefault = 0;
                        int.TryParse(rs.Tables[0].Rows[i]["zuzug_kant_land_id"].ToString(), out nDefault);
                        rs.Tables[0].Rows[i]["zuzug_kant_kanton_id"] = modImpex.GetKantLandID(this.DbObjectFactory, nDefault);
                        rs.Tables[0].Rows[i]["zuzug_kant_land_id"] = DBNull.Value;
                    }
                    else
                    {
                        nDefault = 0;
                        // When IsKanton rejects the value, a negative id clears both columns. A
                        // non-negative id is replaced by its mapped value in the land column, and
                        // the kanton column is cleared. An unparsable value leaves the row
                        // unchanged.
                        if (int.TryParse(rs.Tables[0].Rows[i]["zuzug_kant_land_id"].ToString(), out nDefault))
                        {
                            if (nDefault <= -1)
                            {
                                rs.Tables[0].Rows[i]["zuzug_kant_land_id"] = DBNull.Value;
                                rs.Tables[0].Rows[i]["zuzug_kant_kanton_id"] = DBNull.Value;
                            }
                            else
                            {
                                rs.Tables[0].Rows[i]["zuzug_kant_land_id"] = modImpex.GetKantLandID(this.DbObjectFactory, nDefault);
                                rs.Tables[0].Rows[i]["zuzug_kant_kanton_id"] = DBNull.Value;
                            }
                        }
                    }
                    i++;
                    Application.DoEvents();
                }
            }
            return rs;
        }

        /// <summary>
        /// This method performs several exchanges in several PLZ ids.
        /// </summary>
        /// <param name="rs">The table to be modified.</param>
        /// <returns>The modified table.</returns>
        private DataSet RuleExchangeUstPlzID(DataSet rs)
        {
            int nDefaultValue = 0;
            double nDefaultDValue = 0;
            int nGem = 0;
            if (this.XMLFile.IndexOf("antragsteller.xml") >= 0)
            {
                if (rs.Tables[0].Rows.Count > 0)
                {
                    int i = 0;
                    while (i < rs.Tables[0].Rows.Count)
                    {
                        // The three place columns zvr_ort, ust_ort and auf_ort are each cleared to
                        // an empty string when they contain either of the two invalid-value marker
                        // texts, or when they hold a number of 0 or less. So "0" or "-1" is
                        // cleared, while an ordinary place name or a null is kept.
                        if (Convert.ToString(rs.Tables[0].Rows[i]["zvr_ort"]).IndexOf("[ungültiger Wert]") >= 0
                        || Convert.ToString(rs.Tables[0].Rows[i]["zvr_ort"]).IndexOf("[valeur non valable]") >= 0)
                        {
                            rs.Tables[0].Rows[i]["zvr_ort"] = "";
                        }
                        else
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["zvr_ort"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue <= 0)
                                {
                                    rs.Tables[0].Rows[i]["zvr_ort"] = "";
                                }
                            }
                        }

                        if (Convert.ToString(rs.Tables[0].Rows[i]["ust_ort"]).IndexOf("[ungültiger Wert]") >= 0
                        || Convert.ToString(rs.Tables[0].Rows[i]["ust_ort"]).IndexOf("[valeur non valable]") >= 0)
                        {
                            rs.Tables[0].Rows[i]["ust_ort"] = "";
                        }
                        else
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["ust_ort"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue <= 0)
                                {
                                    rs.Tables[0].Rows[i]["ust_ort"] = "";
                                }
                            }
                        }

                        if (Convert.ToString(rs.Tables[0].Rows[i]["auf_ort"]).IndexOf("[ungültiger Wert]") >= 0
                        || Convert.ToString(rs.Tables[0].Rows[i]["auf_ort"]).IndexOf("[valeur non valable]") >= 0)
                        {
                            rs.Tables[0].Rows[i]["auf_ort"] = "";
                        }
                        else
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["auf_ort"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue <= 0)
                                {
                                    rs.Tables[0].Rows[i]["auf_ort"] = "";
                                }
                            }
                        }

                        // The three Gemeinde id columns are passed to ReadGemID with their own
                        // current value as the lookup argument. A result above 0 is stored,
                        // otherwise 0. Only values that parse as integers are looked up, so a null
                        // stays null.
                        if (int.TryParse(Convert.ToString(rs.Tables[0].Rows[i]["zvr_gemeinde_id"]), out nDefaultValue))
                        {
                            nGem = 0;

                            nGem = modImpex.ReadGemID(this.DbObjectFactory, Convert.ToString(rs.Tables[0].Rows[i]["zvr_gemeinde_id"]));
                            if (nGem > 0)
                            {
                                rs.Tables[0].Rows[i]["zvr_gemeinde_id"] = nGem;
                            }
                            else
                            {
                                rs.Tables[0].Rows[i]["zvr_gemeinde_id"] = 0;
                            }
                        }

                        if (int.TryParse(Convert.ToString(rs.Tables[0].Rows[i]["ust_gemeinde_id"]), out nDefaultValue))
                        {
                            nGem = 0;

                            nGem = modImpex.ReadGemID(this.DbObjectFactory, Convert.ToString(rs.Tables[0].Rows[i]["ust_gemeinde_id"]));
                            if (nGem > 0)
                            {
                                rs.Tables[0].Rows[i]["ust_gemeinde_id"] = nGem;
                            }
                            else
                            {
                                rs.Tables[0].Rows[i]["ust_gemeinde_id"] = 0;
                            }
                        }
                        if (int.TryParse(Convert.ToString(rs.Tables[0].Rows[i]["auf_gemeinde_id"]), out nDefaultValue))
                        {
                            nGem = 0;

                            nGem = modImpex.ReadGemID(this.DbObjectFactory, Convert.ToString(rs.Tables[0].Rows[i]["auf_gemeinde_id"]));
                            if (nGem > 0)
                            {
                                rs.Tables[0].Rows[i]["auf_gemeinde_id"] = nGem;
                            }
                            else
                            {
                                rs.Tables[0].Rows[i]["auf_gemeinde_id"] = 0;
                            }
                        }
                        
                        i++;
                        Application.DoEvents();
                    }
                }
            }
            return rs;
        }

        /// <summary>
        /// This method changes the negative values to the appropriate default value according to the order of the pdf-file
        /// </summary>
        /// <param name="rs">The table to be modified.</param>
        /// <returns>The modified table.</returns>
        private DataSet RuleExchangeAntragsteller(DataSet rs)
        {
            double nDefaultDValue = 0;
            if (this.XMLFile.IndexOf("antragsteller.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    // kk_name is cleared when its text is a number of 0 or less. Normal text fails
                    // the parse and stays.
                    if (double.TryParse(rs.Tables[0].Rows[i]["kk_name"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue <= 0)
                        {
                            rs.Tables[0].Rows[i]["kk_name"] = "";
                        }
                    }
                    // For zvr_strasse, zvr_haus_nr and arbeitszeit_woche, a numeric value below -1
                    // becomes null unless it is -6. So -1, -6, 0 and positive values pass through,
                    // while -2 or -9 are removed.
                    if (double.TryParse(rs.Tables[0].Rows[i]["zvr_strasse"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue < -1)
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["zvr_strasse"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue != -6)
                                {
                                    rs.Tables[0].Rows[i]["zvr_strasse"] = DBNull.Value;
                                }
                            }
                        }
                    }
                    if (double.TryParse(rs.Tables[0].Rows[i]["zvr_haus_nr"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue < -1)
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["zvr_haus_nr"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue != -6)
                                {
                                    rs.Tables[0].Rows[i]["zvr_haus_nr"] = DBNull.Value;
                                }
                            }
                        }
                    }
                    if (double.TryParse(rs.Tables[0].Rows[i]["arbeitszeit_woche"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue < -1)
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["arbeitszeit_woche"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue != -6)
                                {
                                    rs.Tables[0].Rows[i]["arbeitszeit_woche"] = DBNull.Value;
                                }
                            }
                        }
                    }
                    if (double.TryParse(rs.Tables[0].Rows[i]["in_ch_seit_jahr"].ToString(), out nDefaultDValue))
                    {
                        // -11 in in_ch_seit_jahr is turned into 1; every other value stays.
                        if (nDefaultDValue == -11)
                        {
                            rs.Tables[0].Rows[i]["in_ch_seit_jahr"] = 1;
                        }
                    }

                    i++;
                    Application.DoEvents();
                }
            }

            return rs;
        }

        /// <summary>
        /// This Method changes the negative values to the appropriate default value according to the order of the pdf-file
        /// </summary>
        /// <param name="rs">The table to be modified.</param>
        /// <returns>The modified table.</returns>
        private DataSet RuleExchangeDossier(DataSet rs)
        {
            double nDefaultDValue;
            if (this.XMLFile.IndexOf("sh_dossier.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    // Household and supported-person counts that are null, or 0 or less, are set
                    // to 1, so every exported dossier has at least one person in both counts.
                    if (rs.Tables[0].Rows[i]["anz_personen_hh"] == DBNull.Value
                    || (double.TryParse(rs.Tables[0].Rows[i]["anz_personen_hh"].ToString(), out nDefaultDValue)
                    && nDefaultDValue <= 0))
                    {
                        rs.Tables[0].Rows[i]["anz_personen_hh"] = 1;
                    }
                    if (rs.Tables[0].Rows[i]["anz_personen_ue"] == DBNull.Value
                    || (double.TryParse(rs.Tables[0].Rows[i]["anz_personen_ue"].ToString(), out nDefaultDValue)
                    && nDefaultDValue <= 0))
                    {
                        rs.Tables[0].Rows[i]["anz_personen_ue"] = 1;
                    }


                    // From here on, the amount and duration fields share one rule: a value below
                    // -1 other than -6 becomes null. Null cells are skipped up front, and -1, -6,
                    // 0 and positive values are kept.
                    if (rs.Tables[0].Rows[i]["anz_pflegefaelle_hh"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["anz_pflegefaelle_hh"].ToString(), out nDefaultDValue)
                    && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["anz_pflegefaelle_hh"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["anz_pflegefaelle_hh"] = DBNull.Value;
                            }
                        }
                    }
                    if (rs.Tables[0].Rows[i]["dauer_unterstuetzung_mt"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["dauer_unterstuetzung_mt"].ToString(), out nDefaultDValue)
                        && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["dauer_unterstuetzung_mt"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["dauer_unterstuetzung_mt"] = DBNull.Value;
                            }
                        }
                    }
                    if (rs.Tables[0].Rows[i]["wohnkosten_inkl_nk"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["wohnkosten_inkl_nk"].ToString(), out nDefaultDValue)
                        && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["wohnkosten_inkl_nk"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["wohnkosten_inkl_nk"] = DBNull.Value;
                            }
                        }
                    }
                    if (rs.Tables[0].Rows[i]["betrag_bruttobedarf"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["betrag_bruttobedarf"].ToString(), out nDefaultDValue)
                        && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["betrag_bruttobedarf"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["betrag_bruttobedarf"] = DBNull.Value;
                            }
                        }
                    }
                    if (rs.Tables[0].Rows[i]["betrag_zugesprochen"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["betrag_zugesprochen"].ToString(), out nDefaultDValue)
                        && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["betrag_zugesprochen"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["betrag_zugesprochen"] = DBNull.Value;
                            }
                        }
                    }
                    if (rs.Tables[0].Rows[i]["betrag_tot_einmalzahlungen"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["betrag_tot_einmalzahlungen"].ToString(), out nDefaultDValue)
                        && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["betrag_tot_einmalzahlungen"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["betrag_tot_einmalzahlungen"] = DBNull.Value;
                            }
                        }
                    }
                    if (rs.Tables[0].Rows[i]["betrag_tot_auszahlungen"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["betrag_tot_auszahlungen"].ToString(), out nDefaultDValue)
                        && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["betrag_tot_auszahlungen"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["betrag_tot_auszahlungen"] = DBNull.Value;
                            }
                        }
                    }
                    if (rs.Tables[0].Rows[i]["ue_monatseinkommen"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["ue_monatseinkommen"].ToString(), out nDefaultDValue)
                        && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["ue_monatseinkommen"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["ue_monatseinkommen"] = DBNull.Value;
                            }
                        }
                    }
                    if (rs.Tables[0].Rows[i]["ue_monatserwerbseinkommen"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["ue_monatserwerbseinkommen"].ToString(), out nDefaultDValue)
                        && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["ue_monatserwerbseinkommen"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["ue_monatserwerbseinkommen"] = DBNull.Value;
                            }
                        }
                    }
                    if (rs.Tables[0].Rows[i]["ue_monatssozialversleistungen"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["ue_monatssozialversleistungen"].ToString(), out nDefaultDValue)
                        && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["ue_monatssozialversleistungen"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["ue_monatssozialversleistungen"] = DBNull.Value;
                            }
                        }
                    }
                    if (rs.Tables[0].Rows[i]["ue_monatsleistungen_bedarf"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["ue_monatsleistungen_bedarf"].ToString(), out nDefaultDValue)
                        && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["ue_monatsleistungen_bedarf"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["ue_monatsleistungen_bedarf"] = DBNull.Value;
                            }
                        }
                    }
                    if (rs.Tables[0].Rows[i]["ue_jahresnettoeinkommen"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["ue_jahresnettoeinkommen"].ToString(), out nDefaultDValue)
                        && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["ue_jahresnettoeinkommen"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["ue_jahresnettoeinkommen"] = DBNull.Value;
                            }
                        }
                    }
                    if (rs.Tables[0].Rows[i]["ue_jahressteuereinkommen"] != DBNull.Value
                    && double.TryParse(rs.Tables[0].Rows[i]["ue_jahressteuereinkommen"].ToString(), out nDefaultDValue)
                        && nDefaultDValue < -1)
                    {
                        if (double.TryParse(rs.Tables[0].Rows[i]["ue_jahressteuereinkommen"].ToString(), out nDefaultDValue))
                        {
                            if (nDefaultDValue != -6)
                            {
                                rs.Tables[0].Rows[i]["ue_jahressteuereinkommen"] = DBNull.Value;
                            }
                        }
                    }

                    // xsd changed
                    rs.Tables[0].Rows[i]["sh_leistungstyp_id"] = rs.Tables[0].Rows[i]["sh_leistungsart_id"];

                    // rule id 50 
                    int nValue;
                    // For sh_leistungsart_id 50, b_ber_skos_2005 is cleared. This happens after
                    // the copy into sh_leistungstyp_id, which is made for every row, nulls
                    // included.
                    if (rs.Tables[0].Rows[i]["sh_leistungsart_id"] != DBNull.Value
                    && int.TryParse(rs.Tables[0].Rows[i]["sh_leistungsart_id"].ToString(), out nValue)
                    && nValue == 50)
                    {
                        rs.Tables[0].Rows[i]["b_ber_skos_2005"] = DBNull.Value;
                    }
                    i++;
                    Application.DoEvents();
                }
            }
            return rs;
        }

        /// <summary>
        /// This method changes the negative values in Geburtsjahr to the appropriate default value according to the order of the pdf-file
        /// </summary>
        /// <param name="rs">The table to be modified.</param>
        /// <returns>The modified table.</returns>
        private DataSet RuleExchangeGebJahr(DataSet rs)
        {
            double nDefaultDValue = 0;
            // The test matches ue_person.xml but not ue_person_bedarf.xml or
            // ue_person_einkommen.xml, because the name must be followed directly by .xml.
            if (this.XMLFile.IndexOf("ue_person.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    if (double.TryParse(rs.Tables[0].Rows[i]["geburtsjahr"].ToString(), out nDefaultDValue))
                    {
                        // Any negative birth year is cleared here, not only values below -1 as in
                        // the other rules.
                        if (nDefaultDValue < 0)
                        {
                            rs.Tables[0].Rows[i]["geburtsjahr"] = DBNull.Value;
                        }
                    }
                    if (double.TryParse(rs.Tables[0].Rows[i]["in_ch_seit_jahr"].ToString(), out nDefaultDValue))
                    {
                        // Same rule as for the Antragsteller: -11 becomes 1.
                        if (nDefaultDValue == -11)
                        {
                            rs.Tables[0].Rows[i]["in_ch_seit_jahr"] = 1;
                        }
                    }
                    i++;
                    Application.DoEvents();
                }
            }
            return rs;
        }

        /// <summary>
        /// This method changes the negative values to the appropriate default value according to the order of the pdf-file
        /// </summary>
        /// <param name="rs">The table to be modified.</param>
        /// <returns>The modified table.</returns>
        private DataSet RuleExchangeBetraegeEx(DataSet rs)
        {
            double nDefaultDValue;
            // Each block tests for one file name and applies the rule that a betrag below -1 other
            // than -6 becomes null. sh_ausgabe.xml is tested twice: in the clearing block, and in
            // a deletion block at the end.
            if (this.XMLFile.IndexOf("antragsteller_bedarf.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue < -1)
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue != -6)
                                {
                                    rs.Tables[0].Rows[i]["betrag"] = DBNull.Value;
                                }
                            }
                        }
                    }
                    i++;
                    Application.DoEvents();
                }
            }
            if (this.XMLFile.IndexOf("antragsteller_einkommen.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue < -1)
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue != -6)
                                {
                                    rs.Tables[0].Rows[i]["betrag"] = DBNull.Value;
                                }
                            }
                        }
                    }
                    int nDefaultValue;
                    // For antragsteller_einkommen.xml, b_in_abklaerung 0 becomes null; other
                    // values stay.
                    if (int.TryParse(rs.Tables[0].Rows[i]["b_in_abklaerung"].ToString(), out nDefaultValue))
                    {
                        if (nDefaultValue == 0)
                        {
                            rs.Tables[0].Rows[i]["b_in_abklaerung"] = DBNull.Value;
                        }
                    }

                    i++;
                    Application.DoEvents();
                }
            }
            if (this.XMLFile.IndexOf("auszahlung_monat.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue < -1)
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue != -6)
                                {
                                    rs.Tables[0].Rows[i]["betrag"] = DBNull.Value;
                                }
                            }
                        }
                    }
                    i++;
                    Application.DoEvents();
                }
            }
            if (this.XMLFile.IndexOf("sh_ausgabe.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue < -1)
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue != -6)
                                {
                                    rs.Tables[0].Rows[i]["betrag"] = DBNull.Value;
                                }
                            }
                        }
                    }
                    i++;
                    Application.DoEvents();
                }
            }
            if (this.XMLFile.IndexOf("sh_bedarf.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue < -1)
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue != -6)
                                {
                                    rs.Tables[0].Rows[i]["betrag"] = DBNull.Value;
                                }
                            }
                        }
                    }
                    i++;
                    Application.DoEvents();
                }
            }
            if (this.XMLFile.IndexOf("sh_zusatzeinkommen.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue < -1)
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue != -6)
                                {
                                    rs.Tables[0].Rows[i]["betrag"] = DBNull.Value;
                                }
                            }
                        }
                    }
                    i++;
                    Application.DoEvents();
                }
            }
            if (this.XMLFile.IndexOf("ue_person_bedarf.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue < -1)
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue != -6)
                                {
                                    rs.Tables[0].Rows[i]["betrag"] = DBNull.Value;
                                }
                            }
                        }
                    }
                    i++;
                    Application.DoEvents();
                }
            }
            if (this.XMLFile.IndexOf("ue_person_einkommen.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                    {
                        if (nDefaultDValue < -1)
                        {
                            if (double.TryParse(rs.Tables[0].Rows[i]["betrag"].ToString(), out nDefaultDValue))
                            {
                                if (nDefaultDValue != -6)
                                {
                                    rs.Tables[0].Rows[i]["betrag"] = DBNull.Value;
                                }
                            }
                        }
                    }
                    i++;
                    Application.DoEvents();
                }
            }
            // This runs after the clearing block for the same file. The rows still holding a
            // negative betrag are therefore -1, -6 and values between -1 and 0 such as -0.5, and
            // those rows are deleted. A null betrag does not match the filter, so cleared rows
            // stay.
            if (this.XMLFile.IndexOf("sh_ausgabe.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                int i = 0;
                // The RowFilter affects only the DefaultView, so the rows matching it are taken
                // with Select and only those are deleted. The array keeps its length, so the
                // index moves forward by one each time.
                rs.Tables[0].DefaultView.RowFilter = "betrag < 0";
                DataRow[] oNegativeRows = rs.Tables[0].Select(rs.Tables[0].DefaultView.RowFilter);
                while (i < oNegativeRows.Length)
                {
                    // Rows in this table were added by AddRecords and are still in the Added
                    // state. Delete therefore removes them from the table at once, and they do not
                    // appear in the GetXml output.
                    oNegativeRows[i].Delete();
                    i++;
                    Application.DoEvents();
                }
                rs.Tables[0].DefaultView.RowFilter = String.Empty;
            }

            return rs;
        }

        /// <summary>
        /// This method changes the negative values to the appropriate default value according to the order of the pdf-file
        /// </summary>
        /// <param name="rs">The table to be modified.</param>
        /// <returns>The modified table.</returns>
        private DataSet RuleExchangeMassnahme(DataSet rs)
        {
            if (this.XMLFile.IndexOf("sh_massnahme.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {
                double nDefaultDValue;
                int i = 0;
                while (i < rs.Tables[0].Rows.Count)
                {
                    // A null kommentar, or one holding a negative number, becomes an empty string.
                    // Ordinary text fails the parse and stays.
                    if (rs.Tables[0].Rows[i]["kommentar"] == DBNull.Value
                    || (double.TryParse(rs.Tables[0].Rows[i]["kommentar"].ToString(), out nDefaultDValue)
                    && nDefaultDValue < 0))
                    {
                        rs.Tables[0].Rows[i]["kommentar"] = "";
                    }

                    int nMassnahme = 0;
                    int.TryParse(rs.Tables[0].Rows[i]["massnahme_id"].ToString(), out nMassnahme);
                    // The remapping is a single switch per row, so an id moves at most once: 99
                    // becomes 27 and does not go on to 29, while an original 27 becomes 29. Ids
                    // not listed, and unparsable ones read as 0, are left unchanged.
                    switch (nMassnahme)
                    {
                        case 99:
                            rs.Tables[0].Rows[i]["massnahme_id"] = 27;
                            break;
                        case 100:
                            rs.Tables[0].Rows[i]["massnahme_id"] = 28;
                            break;
                        case 27:
                            rs.Tables[0].Rows[i]["massnahme_id"] = 29;
                            break;
                        case 28:
                            rs.Tables[0].Rows[i]["massnahme_id"] = 30;
                            break;
                        case 29:
                            rs.Tables[0].Rows[i]["massnahme_id"] = 31;
                            break;
                    }

                    i++;
                    Application.DoEvents();
                }
            }
            return rs;
        }

        /// <summary>
        /// This method changes to the actual date and the encryption key value according
        /// to the selected export type in phase 1 of the data extension process.
        /// </summary>
        private void RuleExtPhase1()
        {
            if (this.XMLFile.IndexOf("sh_dossier.xml") >= 0)
            {
                // The date uses DateTime.Now in the current culture's default format and is
                // wrapped in parentheses, like every other summary value.
                this.m_sDatum = "(" + DateTime.Now.ToString() + ")";
                // Backup exports take the backup public key from the registry, and every other
                // export type takes the export key. Only the key text is kept, wrapped in
                // parentheses.
                if (this.ExportType == eExportTyp.eBackup)
                {
                    this.m_sKey = "(" + SOSTATRegistryService.ReadBkUpPubKey() + ")";
                }
                else
                {
                    this.m_sKey = "(" + SOSTATRegistryService.ReadExpPubKey() + ")";
                }
            }
        }

        /// <summary>
        /// This method adds all the statistic data for the data extensions of the xml export file.
        /// </summary>
        /// <param name="rs">The table to be modified.</param>
        /// <returns>The modified table.</returns>
        private DataSet RuleExtension(DataSet rs)
        {
            int nDefaultValue = 0;

            if (this.XMLFile.IndexOf("sh_dossier.xml") >= 0
            && rs.Tables[0].Rows.Count != 0
            && rs.Tables[0].Rows.Count > 0)
            {

                // Every row of the batch counts toward the total, whatever its version.
                this.m_nDossiersTotal = Convert.ToInt32(this.m_nDossiersTotal + rs.Tables[0].Rows.Count);
                // The Gemeinde count includes only rows with gemeinde_id above 0. Each id found
                // raises its dictionary entry by one, and a new id starts at 1. Example: three
                // rows with id 261 in one batch and one in the next leave 261 mapped to 4.
                rs.Tables[0].DefaultView.RowFilter = "gemeinde_id > 0";
                if (rs.Tables[0].DefaultView.Count != 0)
                {
                    int i = 0;
                    foreach (DataRowView oRow in rs.Tables[0].DefaultView)
                    {
                        int nGemId = Convert.ToInt32(oRow["gemeinde_id"]);
                        if (this.m_oGemDic.ContainsKey(nGemId))
                        {
                            nDefaultValue = this.m_oGemDic[nGemId];
                            nDefaultValue = nDefaultValue + 1;
                            this.m_oGemDic[nGemId] = nDefaultValue;
                        }
                        else
                        {
                            this.m_oGemDic.Add(nGemId, 1);
                        }

                        i++;
                        Application.DoEvents();
                    }
                }
                rs.Tables[0].DefaultView.RowFilter = String.Empty;

                rs.Tables[0].DefaultView.RowFilter = "sozialleistungstraeger_id > 0";
                if (rs.Tables[0].Rows.Count != 0)
                {
                    int i = 0;
                    foreach (DataRowView oRow in rs.Tables[0].DefaultView)
                    {
                        // Institutions are counted the same way, over rows with
                        // sozialleistungstraeger_id above 0.
                        int nSozialleistungstraegerId = Convert.ToInt32(oRow["sozialleistungstraeger_id"]);

                        if (this.m_oSozDic.ContainsKey(nSozialleistungstraegerId))
                        {
                            nDefaultValue = this.m_oSozDic[nSozialleistungstraegerId];
                            nDefaultValue = nDefaultValue + 1;
                            this.m_oSozDic[nSozialleistungstraegerId] = nDefaultValue;
                        }
                        else
                        {
                            this.m_oSozDic.Add(nSozialleistungstraegerId, 1);
                        }
                        i++;
                        Application.DoEvents();
                    }
                }
                rs.Tables[0].DefaultView.RowFilter = String.Empty;


                rs.Tables[0].DefaultView.RowFilter = "gemeinde_id > 0 AND sozialleistungstraeger_id > 0";
                if (rs.Tables[0].Rows.Count != 0)
                {
                    int i = 0;
                    foreach (DataRowView oRow in rs.Tables[0].DefaultView)
                    {
                        // The combination key joins both ids with a slash, such as "261/5". Only
                        // rows where both ids are above 0 are counted.
                        string sGemId = Convert.ToString(oRow["gemeinde_id"]) + "/" 
                                        + Convert.ToString(oRow["sozialleistungstraeger_id"]);
                        if (this.m_oKombDic.ContainsKey(sGemId))
                        {
                            nDefaultValue = Convert.ToInt32(this.m_oKombDic[sGemId]);
                            nDefaultValue = nDefaultValue + 1;
                            this.m_oKombDic[sGemId] = nDefaultValue;
                        }
                        else
                        {
                            this.m_oKombDic.Add(sGemId, 1);
                        }
                        i++;
                        Application.DoEvents();
                    }
                }
                rs.Tables[0].DefaultView.RowFilter = String.Empty;

                // The version ranges split rows into four disjoint groups: 0 for Dossiers, 1 to
                // 9999 for Anfangszustaende, 10000 to 129999 for Dossierkopien, and 130000 upward
                // for Stichtagszustaende. A version equal to a year falls in the second group, and
                // 13 followed by a year in the fourth. Negative or null versions fall in none of
                // them but are still in the total.
                rs.Tables[0].DefaultView.RowFilter = "version = 0";
                this.m_nDossiers = Convert.ToInt32(this.m_nDossiers + rs.Tables[0].DefaultView.Count);
                rs.Tables[0].DefaultView.RowFilter = String.Empty;

                rs.Tables[0].DefaultView.RowFilter = "version > 0 AND version <= 9999";
                this.m_nAnfangszustaende = Convert.ToInt32(this.m_nAnfangszustaende + rs.Tables[0].DefaultView.Count);
                rs.Tables[0].DefaultView.RowFilter = String.Empty;

                rs.Tables[0].DefaultView.RowFilter = "version >= 10000 AND version < 130000";
                this.m_nDossierkopien = Convert.ToInt32(this.m_nDossierkopien + rs.Tables[0].DefaultView.Count);
                rs.Tables[0].DefaultView.RowFilter = String.Empty;

                rs.Tables[0].DefaultView.RowFilter = "version >= 130000";
                this.m_nStichtagszustaende = Convert.ToInt32(this.m_nStichtagszustaende + rs.Tables[0].DefaultView.Count);
                rs.Tables[0].DefaultView.RowFilter = String.Empty;
            }
            // The table is returned unchanged; only the instance counters and dictionaries are
            // updated.
            return rs;
        }

        /// <summary>
        /// This method fills the output table with the respective data for the final data extension phase.
        /// </summary>
        /// <returns>The head data for the statistic part of the xml file.</returns>
        private object RuleExtEndphase()
        {
            // Entries are appended to Extensions in a fixed order. First come Datum and the key.
            // Then exports add TotalDossiers, Gemeinden, Institutionen and Kombination, while
            // backups add Dossiers. Then Anfangszustand and Stichtagszustand follow. After that
            // come the export-only query counts, or for backups Dossierkopien and TotalDatensätze,
            // and finally the expected values for exports. The return value is always null;
            // DoExportTrans reads the result through Extensions.
            Extension oAnfangOhneStichtag = null;
            Extension oDatum = null;
            Extension oKey = null;
            Extension oTotal = null;
            Extension oGemeinden = null;
            Extension oInstitutionen = null;
            Extension oKombination = null;
            Extension oDossiers = null;
            Extension oAnfang = null;
            Extension oStichtage = null;
            Extension oDossierkopien = null;
            Extension oAnfangAusserhalb = null;
            Extension oStichtageAbgeschl = null;
            Extension oErwAnfang = null;
            Extension oErwStichtage = null;
            Extension oDossiersOhneAntragsteller = null;
            Extension oEx = null;

            StringBuilder oSb = new StringBuilder();
            List<int> oGemKeys = null;
            List<int> oGemValues = null;

            StringBuilder oSosb = new StringBuilder();
            List<int> oSozKeys = null;
            List<int> oSozValues = null;

            StringBuilder oKombsb = new StringBuilder();
            List<int> oKombInt = null;
            List<string> oKombString = null;

            List<Extension> oCountValues = null;

            oAnfangOhneStichtag = new Extension();
            oDatum = new Extension();
            oKey = new Extension();
            oTotal = new Extension();
            oGemeinden = new Extension();
            oInstitutionen = new Extension();
            oKombination = new Extension();
            oDossiers = new Extension();
            oAnfang = new Extension();
            oStichtage = new Extension();
            oDossierkopien = new Extension();
            oAnfangAusserhalb = new Extension();
            oStichtageAbgeschl = new Extension();
            oErwAnfang = new Extension();
            oErwStichtage = new Extension();
            oDossiersOhneAntragsteller = new Extension();

            // The date and key texts come from the fields that RuleExtPhase1 set at the start of
            // the export.
            oDatum.Item = this.m_sDatum;
            oDatum.Name = "Datum";
            oDatum.DisplayName = Resources.IDS_EXPORT_DATUM;
            this.Extensions.Add(oDatum);
            
            // The key text was chosen by export type in RuleExtPhase1, so it is taken over as it
            // stands.
            if (this.ExportType == eExportTyp.eBackup)
            {
                oKey.Item = this.m_sKey;
            }
            else
            {
                oKey.Item = this.m_sKey;
            }

            oKey.Name = "Chiffrierungsschlüssel";
            oKey.DisplayName = Resources.IDS_EXPORT_CHIFFRIERUNGSSCLUESSEL;
            this.Extensions.Add(oKey);
            if (this.ExportType == eExportTyp.eExport)
            {
                // In export mode, the total covers every sh_dossier row that passed template
                // filtering during all batches on this instance.
                oTotal.Item = "(" + this.m_nDossiersTotal + ")";
                oTotal.Name = "TotalDossiers";
                oTotal.DisplayName = Resources.IDS_EXPORT_TOTAL_DOSSIERS;
                this.Extensions.Add(oTotal);

                // A Dictionary's Keys and Values enumerate in matching order, so index i pairs
                // each gemeinde id with its count. The text takes the form "(261) 4, (262) 1, "
                // with a trailing comma and space, and an empty dictionary gives an empty string.
                // The first entry creates the builder; later ones append to it.
                oGemKeys = new List<int>(this.m_oGemDic.Keys);
                oGemValues = new List<int>(this.m_oGemDic.Values);
                for (int i = 0; i <= this.m_oGemDic.Count - 1; i++)
                {
                    if (i > 0)
                    {
                        try
                        {
                            oSb.Append("(" + oGemKeys[i] + ") " + oGemValues[i] + ", ");
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }
                    else
                    {
                        try
                        {
                            oSb = new StringBuilder("(" + oGemKeys[i] + ") " + oGemValues[i] + ", ");
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }
                }
                oGemeinden.Item = oSb.ToString();
                oGemeinden.Name = "Gemeinden";
                oGemeinden.DisplayName = Resources.IDS_EXPORT_GEMEINDEN;
                this.Extensions.Add(oGemeinden);

                // Institutionen is built the same way from the institution dictionary: "(id)
                // count, " for each institution seen.
                oSozKeys = new List<int>(this.m_oSozDic.Keys);
                oSozValues = new List<int>(this.m_oSozDic.Values);
                for (int i = 0; i <= this.m_oSozDic.Count - 1; i++)
                {
                    if (i > 0)
                    {
                        try
                        {
                            oSosb.Append("(" + oSozKeys[i] + ") " + oSozValues[i] + ", ");
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }
                    else
                    {
                        try
                        {
                            oSosb = new StringBuilder("(" + oSozKeys[i] + ") " + oSozValues[i] + ", ");
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }
                }
                oInstitutionen.Item = oSosb.ToString();
                oInstitutionen.Name = "Institutionen";
                oInstitutionen.DisplayName = Resources.IDS_EXPORT_INSTITUTIONEN;
                this.Extensions.Add(oInstitutionen);

                // Kombination uses the "gemeinde/institution" text keys, so an entry reads like
                // "(261/5) 2, ".
                oKombString = new List<string>(this.m_oKombDic.Keys);
                oKombInt = new List<int>(this.m_oKombDic.Values);
                for (int i = 0; i <= this.m_oKombDic.Count - 1; i++)
                {
                    if (i > 0)
                    {
                        try
                        {
                            oKombsb.Append("(" + oKombString[i] + ") " + oKombInt[i] + ", ");
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }
                    else
                    {
                        try
                        {
                            oKombsb = new StringBuilder("(" + oKombString[i] + ") " + oKombInt[i] + ", ");
                        }
                        catch
                        {
                            // Do nothing
                        }
                    }
                }
                oKombination.Item = oKombsb.ToString();
                oKombination.Name = "Kombination";
                oKombination.DisplayName = Resources.IDS_EXPORT_KOMBINATIONEN;
                this.Extensions.Add(oKombination);
            }
            else
            {
                // Backups report the count of version-0 rows instead of the total and the per-id
                // breakdowns.
                oDossiers.Item = "(" + this.m_nDossiers + ")";
                oDossiers.Name = "Dossiers";
                oDossiers.DisplayName = Resources.IDS_EXPORT_DOSSIERS;
                this.Extensions.Add(oDossiers);
            }

            // Both modes report the Anfangszustand and Stichtag counts gathered by RuleExtension
            // from the rows passed to it.
            oAnfang.Item = "(" + this.m_nAnfangszustaende + ")";
            oAnfang.Name = "Anfangszustand";
            oAnfang.DisplayName = Resources.IDS_EXPORT_ANFANGSZUSTAENDE;
            this.Extensions.Add(oAnfang);

            oStichtage.Item = "(" + this.m_nStichtagszustaende + ")";
            oStichtage.Name = "Stichtagszustand";
            oStichtage.DisplayName = Resources.IDS_EXPORT_STICHTAGE;
            this.Extensions.Add(oStichtage);

            if (this.ExportType == eExportTyp.eExport)
            {
                // In export mode, the remaining counts come from separate database queries over
                // the export year and the institution filter, not from the rows written. Each
                // result is also stored in its counter field for the public properties.
                this.m_nAnfangszustaendeAusserhalbErhebungsperiode = this.CountAnfangszustaendeAusserhalbErhebungsperiode();
                oAnfangAusserhalb.Item = "(" + this.m_nAnfangszustaendeAusserhalbErhebungsperiode + ")";
                oAnfangAusserhalb.Name = "AnfangszustandAusserhalbErhebungsperiode";
                oAnfangAusserhalb.DisplayName = Resources.IDS_EXPORT_ANFANGSZUSTAENDE_AUSSERHALB;
                // Per-institution counts become sub-entries, with the institution id as Name and
                // the count as Item. A null list after a failed query leaves SubExtensions unset,
                // while an empty list gives an empty sub-list.
                oCountValues = this.CountAnfangszustaendeAusserhalbErhebungsperiodePerInstitution();
                if (oCountValues != null)
                {
                    int nCount = 0;
                    oAnfangAusserhalb.SubExtensions = new List<Extension>();
                    nCount = oCountValues.Count;
                    for (int i = 0; i < nCount; i++)
                    {
                        string sValue = string.Empty;
                        oEx = oCountValues[i];
                        sValue = oEx.Name;
                        oAnfangAusserhalb.SubExtensions.Add(oEx);
                    }
                }
                this.Extensions.Add(oAnfangAusserhalb);

                this.m_nAbgeschlosseneStichtage = this.CountAbgeschlosseneStichtage();
                oStichtageAbgeschl.Item = "(" + this.m_nAbgeschlosseneStichtage + ")";
                oStichtageAbgeschl.Name = "StichtagszustandAbgeschlossen";
                oStichtageAbgeschl.DisplayName = Resources.IDS_EXPORT_STICHTAGE_ABGESCHLOSSEN;
                // The same sub-entry pattern is applied to the completed Stichtage per
                // institution.
                oCountValues = this.CountAbgeschlosseneStichtagePerInstitution();
                if (oCountValues != null)
                {
                    int nCount = 0;
                    oStichtageAbgeschl.SubExtensions = new List<Extension>();
                    nCount = oCountValues.Count;
                    for (int i = 0; i < nCount; i++)
                    {
                        string sValue = string.Empty;
                        oEx = oCountValues[i];
                        sValue = oEx.Name;
                        oStichtageAbgeschl.SubExtensions.Add(oEx);
                    }
                }
                this.Extensions.Add(oStichtageAbgeschl);

                this.m_nAnfangszustaendeOhneStichtag = this.CountAnfangszustaendeOhneStichtag();
                oAnfangOhneStichtag.Item = "(" + this.m_nAnfangszustaendeOhneStichtag + ")";
                oAnfangOhneStichtag.Name = "AnfangszustandOhneStichtag";
                oAnfangOhneStichtag.DisplayName = Resources.IDS_EXPORT_ANFANGSZUSTAENDE_OHNE_STICHTAG;
                this.Extensions.Add(oAnfangOhneStichtag);

                // The count of dossiers without an Antragsteller also comes from a query and is
                // stored for the DossiersOhneAntragsteller property.
                this.m_nDossiersOhneAntragsteller = this.CountDossiersOhneAntragsteller();
                oDossiersOhneAntragsteller.Item = "(" + this.m_nDossiersOhneAntragsteller + ")";
                oDossiersOhneAntragsteller.Name = "DossiersOhneAntragsteller";
                oDossiersOhneAntragsteller.DisplayName = Resources.IDS_EXPORT_DOSSIERS_OHNE_ANTRAGSTELLER;
                this.Extensions.Add(oDossiersOhneAntragsteller);
            }
            else
            {
                // Backups close the list with the copy count and with the total of all sh_dossier
                // rows seen during the batches.
                oDossierkopien.Item = "(" + this.m_nDossierkopien + ")";
                oDossierkopien.Name = "Dossierkopien ";
                oDossierkopien.DisplayName = Resources.IDS_EXPORT_DOSSIERKOPIEN;
                this.Extensions.Add(oDossierkopien);

                oTotal.Item = "(" + this.m_nDossiersTotal + ")";
                oTotal.Name = "TotalDatensätze";
                oTotal.DisplayName = Resources.IDS_EXPORT_TOTAL_DATENSAETZE;
                this.Extensions.Add(oTotal);
            }
            if (this.ExportType == eExportTyp.eExport)
            {
                if (this.m_Transformation.nExpectedAnfangszustaende >= 0)
                {
                    oErwAnfang.Item = "(" + Convert.ToString(this.m_Transformation.nExpectedAnfangszustaende) + ")";
                    oErwAnfang.Name = "ErwarteteAnfangszustaende";
                    oErwAnfang.DisplayName = Resources.IDS_EXPORT_ERWARTETE_ANFANGSZUSTAENDE;
                    this.Extensions.Add(oErwAnfang);
                }

                if (this.m_Transformation.nExpectedStichtage >= 0)
                {
                    oErwStichtage.Item = "(" + Convert.ToString(this.m_Transformation.nExpectedStichtage) + ")";
                    oErwStichtage.Name = "ErwarteteStichtage";
                    oErwStichtage.DisplayName = Resources.IDS_EXPORT_ERWARTETE_STICHTAGE;
                    this.Extensions.Add(oErwStichtage);
                }
            }

            return null;
        }
        /// <summary>
		/// This method counts all the Stichtage which are completed and returns the count
		/// </summary>
		/// <returns></returns>
		public int CountAbgeschlosseneStichtage()
        {
            int nCount = 0;
            string sSQL = string.Empty;
            try
            {
                DataSet rsTable = null;
                rsTable = new DataSet();

                // The count joins each dossier version to an address of adressgruppe 1 and to an
                // Antragsteller row of the same version, so dossiers missing either are not
                // counted. It keeps rows with b_bezug_stichtag 2 and a last payment before 1 July
                // of the year before the export year. Of those, only the Stichtag version (13
                // followed by the year) and the version-0 row whose jahr is the export year count.
                // Style 104 makes SQL Server read the text as day.month.year.
                sSQL = "SELECT count(*) AS number FROM sh_dossier d " 
                     + "INNER JOIN sh_dossier_adresse da ON da.sh_dossier_id = d.sh_dossier_id " 
                     + "AND da.version = d.version " 
                     + "INNER JOIN adresse a ON a.adresse_id = da.adresse_id " 
                     + "AND a.adressgruppe_id = 1" 
                     + " INNER JOIN antragsteller an ON an.sh_dossier_id = d.sh_dossier_id AND an.version = d.version " 
                     + "WHERE (d.b_bezug_stichtag = 2" 
                     + " AND d.dat_letzte_zahlung < convert(datetime,'01.07." 
                     + (this.m_Transformation.nYear - 1).ToString() 
                     + "',104)) " 
                     + "AND ((d.version = 13" + Convert.ToString(this.m_Transformation.nYear) 
                     + ") OR (d.version = 0 AND d.jahr = " + Convert.ToString(this.m_Transformation.nYear)
                     + ")) ";

                // The institution condition is appended as literal text only when the id is not
                // -1.
                if (this.m_Transformation.nSozialleistungstraegerId != -1)
                {
                    sSQL = sSQL + "AND (d.sozialleistungstraeger_id = " 
                         + Convert.ToString(this.m_Transformation.nSozialleistungstraegerId) + ") ";
                }

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                // Fill opens the closed connection for this one query and closes it again
                // afterwards.
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);
                rsTable = new DataSet("dsl");
                adoSelect.Fill(rsTable);

                if (rsTable.Tables[0].Rows.Count > 0)
                {
                    // The alias is number. The lookup with Number still finds it, because
                    // DataTable column names fall back to a match that ignores case when there is
                    // no exact one.
                    nCount = Convert.ToInt32(rsTable.Tables[0].Rows[0]["Number"]);
                }
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: CountAbgeschlosseneStichtage\r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
            }
            // 0 is returned both for a real count of 0 and after a failed query.
            return nCount;
        }

        /// <summary>
		/// This method counts all the Stichtage which are completed per SLT and returns the count
		/// </summary>
		/// <returns></returns>
		public List<Extension> CountAbgeschlosseneStichtagePerInstitution()
        {
            List<Extension> oCountValues = null;
            string sSQL = string.Empty;
            List<Extension> oExtValues = null;
            Extension oExtValue = null;
            DataSet rsTable = null;
            try
            {
                rsTable = new DataSet();

                // The conditions are the same as in CountAbgeschlosseneStichtage, grouped by
                // sozialleistungstraeger_id. Each institution with at least one match gives one
                // row, and institutions without matches do not appear.
                sSQL = "SELECT count(*) AS number, d.sozialleistungstraeger_id FROM sh_dossier d " 
                     + "INNER JOIN sh_dossier_adresse da ON da.sh_dossier_id = d.sh_dossier_id AND da.version = d.version " 
                     + "INNER JOIN adresse a ON a.adresse_id = da.adresse_id " 
                     + "AND a.adressgruppe_id = 1" 
                     + " INNER JOIN antragsteller an ON an.sh_dossier_id = d.sh_dossier_id AND an.version = d.version " 
                     + "WHERE (d.b_bezug_stichtag = 2" 
                     + " AND d.dat_letzte_zahlung < convert(datetime,'01.07." 
                     + (this.m_Transformation.nYear - 1).ToString() 
                     + "',104)) " 
                     + "AND ((d.version = 13" + Convert.ToString(this.m_Transformation.nYear) 
                     + ") OR (d.version = 0" 
                     + " AND d.jahr = " + Convert.ToString(this.m_Transformation.nYear) + ")) ";

                if (this.m_Transformation.nSozialleistungstraegerId != -1)
                {
                    sSQL = sSQL + "AND (d.sozialleistungstraeger_id = " 
                         + Convert.ToString(this.m_Transformation.nSozialleistungstraegerId) + ") ";
                }
                // GROUP BY is appended after the optional institution condition, which keeps that
                // condition inside the WHERE clause.
                sSQL = sSQL + " GROUP BY d.sozialleistungstraeger_id";

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);
                rsTable = new DataSet("dsl");
                adoSelect.Fill(rsTable);

                oExtValues = new List<Extension>();

                // Each result row becomes an Extension with the institution id as Name and the
                // count as Item, both as text.
                foreach (DataRow oRow in rsTable.Tables[0].Rows)
                {
                    oExtValue = new Extension();
                    oExtValue.Name = Convert.ToString(oRow["sozialleistungstraeger_id"]);
                    oExtValue.Item = Convert.ToString(oRow["number"]);
                    string sValue = oExtValue.Name;
                    oExtValues.Add(oExtValue);
                }
                oCountValues = oExtValues;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: CountAbgeschlosseneStichtagePerInstitution\r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                  , Application.ProductName);
            }
            // null after a failure, an empty list when nothing matched. RuleExtEndphase tells
            // these apart with its null check.
            return oCountValues;
        }

        /// <summary>
		/// This method counts all the Anfangszustaende outside the investigation period and returns the count
		/// </summary>
		/// <returns></returns>
		public int CountAnfangszustaendeAusserhalbErhebungsperiode()
        {
            int nCount = 0;
            string sSQL = string.Empty;

            try
            {
                DataSet rsTable = null;
                rsTable = new DataSet();

                // Rows whose version equals their jahr are counted when the first payment date is
                // missing or falls in a calendar year other than jahr, with jahr equal to the
                // export year. The address and Antragsteller joins are the same as in the Stichtag
                // counts, so dossiers missing either are not counted.
                sSQL = "SELECT count(*) AS number FROM sh_dossier d " 
                     + "INNER JOIN sh_dossier_adresse da ON da.sh_dossier_id = d.sh_dossier_id " 
                     + "AND da.version = d.version " 
                     + "INNER JOIN adresse a ON a.adresse_id = da.adresse_id " 
                     + "AND a.adressgruppe_id = 1" 
                     + " INNER JOIN antragsteller an ON an.sh_dossier_id = d.sh_dossier_id " + "AND an.version = d.version " 
                     + "WHERE (d.version = d.jahr) " 
                     + "AND (d.dat_erste_auszahlung IS NULL OR datepart(yyyy, d.dat_erste_auszahlung) <> d.jahr) " 
                     + "AND (d.jahr = " + Convert.ToString(this.m_Transformation.nYear) + ") ";

                if (this.m_Transformation.nSozialleistungstraegerId != -1)
                {
                    sSQL = sSQL + "AND (d.sozialleistungstraeger_id = " 
                        + Convert.ToString(this.m_Transformation.nSozialleistungstraegerId) + ") ";
                }

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);
                rsTable = new DataSet("dsl");
                adoSelect.Fill(rsTable);

                if (rsTable.Tables[0].Rows.Count > 0)
                {
                    nCount = Convert.ToInt32(rsTable.Tables[0].Rows[0]["Number"]);
                }
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: CountAnfangszustaendeAusserhalbErhebungsperiode\r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
            }
            // As with the other counts, a failed query and an empty match both give 0.
            return nCount;
        }

        /// <summary>
		/// This method counts all the Anfangszustaende outside the investigation period per SLT and returns the count
		/// </summary>
		/// <returns></returns>
        public List<Extension> CountAnfangszustaendeAusserhalbErhebungsperiodePerInstitution()
        {
            List<Extension> oCountValues = null;
            List<Extension> oExtCounts = null;
            string sSQL = string.Empty;
            DataSet rsTable = null;
            Extension oExtValue = null;

            try
            {
                rsTable = new DataSet();

                // Same conditions, grouped per institution like the Stichtag breakdown. Each
                // institution with matches gives one Extension, with its id as Name and the count
                // as Item.
                sSQL = "SELECT count(*) AS number, d.sozialleistungstraeger_id FROM sh_dossier d " 
                     + "INNER JOIN sh_dossier_adresse da ON da.sh_dossier_id = d.sh_dossier_id " 
                     + "AND da.version = d.version " 
                     + "INNER JOIN adresse a ON a.adresse_id = da.adresse_id " 
                     + "AND a.adressgruppe_id = 1" 
                     + " INNER JOIN antragsteller an ON an.sh_dossier_id = d.sh_dossier_id " 
                     + "AND an.version = d.version " 
                     + "WHERE (d.version = d.jahr) " 
                     + "AND (d.dat_erste_auszahlung IS NULL OR datepart(yyyy, d.dat_erste_auszahlung) <> d.jahr) " 
                     + "AND (d.jahr = " + Convert.ToString(this.m_Transformation.nYear) + ") ";

                if (this.m_Transformation.nSozialleistungstraegerId != -1)
                {
                    sSQL = sSQL + "AND (d.sozialleistungstraeger_id = " 
                         + Convert.ToString(this.m_Transformation.nSozialleistungstraegerId) + ") ";
                }
                sSQL = sSQL + " GROUP BY d.sozialleistungstraeger_id ";

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);
                rsTable = new DataSet("dsl");
                adoSelect.Fill(rsTable);

                oExtCounts = new List<Extension>();

                foreach (DataRow oRow in rsTable.Tables[0].Rows)
                {
                    oExtValue = new Extension();
                    oExtValue.Name = Convert.ToString(oRow["sozialleistungstraeger_id"]);
                    oExtValue.Item = Convert.ToString(oRow["number"]);
                    string sValue = oExtValue.Name;
                    oExtCounts.Add(oExtValue);
                }
                oCountValues = oExtCounts;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: CountAnfangszustaendeAusserhalbErhebungsperiodePerInstitution\r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
            }
            return oCountValues;
        }

        /// <summary>
		/// This method is the basis for statistics in the SOSTAT client application
		/// It returns a DataSet with all sh_dossier entries, that are not exported annually.
		/// </summary>
		public DataSet GetNichtExportierteDossiers()
        {
            DataSet rsTable = null;
            string sSQL = String.Empty;
            
            try
            {
                DataSet rsSrcTable = null;

                int nLangID = 0;
                // The language id from the registry selects which translated labels are joined in.
                nLangID = (int)SOSTATRegistryService.ReadLanguage();


                // sh_leistungsart_id is returned under the alias sh_leistungstyp_id, the same
                // column name the dossier export fills after RuleExchangeDossier copies it over.
                sSQL = "SELECT ned.dossiernummer, ned.sh_fremd_id, " 
                        + "ned.b_neubezuegerrecord, nb_bez.bezeichnung as neubezuegerrecord, " 
                        + "ned.grund_id, gn_bez.bezeichnung as grund, ned.dat_erste_auszahlung, " 
                        + "ned.b_bezug_stichtag, a_bez.bezeichnung AS bezug_stichtag, " 
                        + "ned.dat_letzte_zahlung, ned.dat_abgeschlossen, " 
                        + "ned.gemeinde_id, ned.sozialleistungstraeger_id, ned.sh_leistungsart_id AS sh_leistungstyp_id, la_bez.bezeichnung as sh_leistungstyp, ned.jahr ";
                // The label views are left-joined and the language test sits in WHERE together
                // with IS NULL. A dossier without any label row is therefore kept with null
                // labels, and where labels exist in several languages only the one for nLangID
                // remains.
                sSQL = sSQL + "FROM " + "vw_NichtExportierteDossiers ned " 
                        + "LEFT OUTER JOIN v_neubezuegerrecord_bez nb_bez " 
                        + "ON ned.b_neubezuegerrecord = nb_bez.neubezuegerrecord_id " 
                        + "LEFT OUTER JOIN v_sh_leistungsart_bez la_bez " 
                        + "ON ned.sh_leistungsart_id = la_bez.sh_leistungsart_id " 
                        + "LEFT OUTER JOIN v_grund_nichtexportiert_bez gn_bez " 
                        + "ON ned.grund_id = gn_bez.grund_nichtexportiert_id " 
                        + "LEFT OUTER JOIN v_antwort_bez a_bez " 
                        + "ON ned.b_bezug_stichtag = a_bez.antwort_id " 
                        + "WHERE (nb_bez.sprache_id IS NULL OR nb_bez.sprache_id = " + nLangID + ") " 
                        + "AND (la_bez.sprache_id IS NULL OR la_bez.sprache_id = " + nLangID + ") " 
                        + "AND (gn_bez.sprache_id IS NULL OR gn_bez.sprache_id = " + nLangID + ") " 
                        + "AND (a_bez.sprache_id IS NULL OR a_bez.sprache_id = " + nLangID + ") " 
                        + "AND jahr = " + Convert.ToString(this.m_Transformation.nYear) + " ";

                if (this.m_Transformation.nSozialleistungstraegerId != -1)
                {
                    sSQL = sSQL + "AND (sozialleistungstraeger_id = " 
                        + Convert.ToString(this.m_Transformation.nSozialleistungstraegerId) + ") ";
                }
                // Rows are ordered by dossiernummer. The result is null if the query fails.
                sSQL = sSQL + "ORDER BY dossiernummer ";

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);

                rsSrcTable = new DataSet("dsl");
                adoSelect.Fill(rsSrcTable);

                rsTable = rsSrcTable;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: NichtExportierteDossiers \r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
            }
            return rsTable;
        }

        /// <summary>
		/// This method is the basis for statistics in the SOSTAT client application
		/// It returns a DataSet with all incorrectly filled fields of the sh_dossier entries.
		/// </summary>
		public DataSet GetFehlerhaftBefuellteFelder()
        {
            DataSet rsTable = null;
            string sSQL = String.Empty;
            try
            {
                DataSet rsSrcTable = null;
                rsSrcTable = new DataSet();

                // Each row of the view names a table, a field and a value for one dossier version.
                // This method only filters by jahr and institution and sorts; the view decides
                // which fields appear.
                sSQL = "SELECT [sh_fremd_id] " 
                    + ", [b_neubezuegerrecord]" 
                    + ", [sh_dossier_id]" 
                    + ", [version]" 
                    + ", [jahr]" 
                    + ", [gemeinde_id]" 
                    + ", [sozialleistungstraeger_id]" 
                    + ", [dossiernummer]" 
                    + ", [sh_leistungstyp_id]" 
                    + ", [sh_leistungsart_id]" 
                    + ", [tabelle]" 
                    + ", [feld]" 
                    + ", [wert] " 
                    + "FROM vw_FehlerhaftBefuellteFelder " 
                    + "WHERE jahr = " + Convert.ToString(this.m_Transformation.nYear) + " ";
                if (this.m_Transformation.nSozialleistungstraegerId != -1)
                {
                    sSQL = sSQL + "AND (sozialleistungstraeger_id = " 
                        + Convert.ToString(this.m_Transformation.nSozialleistungstraegerId) + ") ";
                }
                sSQL = sSQL + "ORDER BY dossiernummer ";

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);

                rsSrcTable = new DataSet("dsl");
                // Fill creates the first table of the data set, which callers read. On failure the
                // method returns null.
                adoSelect.Fill(rsSrcTable);

                rsTable = rsSrcTable;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: GetFehlerhaftBefuellteFelder \r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                , Application.ProductName);
            }
            return rsTable;
        }

        /// <summary>
        /// This method is the basis for statistics in the SOSTAT client application
        /// It returns a DataSet with all sh_dossier entries that have an invalid case number.
        /// </summary>
        public DataSet GetUngueltigeFallbearbeitungsnummern()
        {
            DataSet rsTable = null;
            string sSQL = String.Empty;

            try
            {
                DataSet rsSrcTable = null;
                rsSrcTable = new DataSet();

                // Reads the view for the export year, with the same optional institution filter
                // and ordering. Unlike GetNichtExportierteDossiers, the rows carry no translated
                // labels.
                sSQL = "SELECT dossiernummer, sh_fremd_id, " 
                    + "b_neubezuegerrecord, dat_erste_auszahlung, b_bezug_stichtag, " 
                    + "dat_letzte_zahlung, dat_abgeschlossen, gemeinde_id, sozialleistungstraeger_id, sh_leistungsart_id AS sh_leistungstyp_id, jahr " 
                    + "FROM vw_UngueltigeFallbearbeitungsnummern " + "WHERE jahr = " + Convert.ToString(this.m_Transformation.nYear) + " ";

                if (this.m_Transformation.nSozialleistungstraegerId != -1)
                {
                    sSQL = sSQL + "AND (sozialleistungstraeger_id = " 
                        + Convert.ToString(this.m_Transformation.nSozialleistungstraegerId) + ") ";
                }
                sSQL = sSQL + "ORDER BY dossiernummer ";

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);

                rsSrcTable = new DataSet("dsl");
                adoSelect.Fill(rsSrcTable);

                rsTable = rsSrcTable;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: GetUngueltigeFallbearbeitungsnummern \r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
            }
            return rsTable;
        }

        /// <summary>
		/// This method is the basis for statistics in the SOSTAT client application
		/// It returns the SQL statement selecting all sh_dossier entries that are not exported annually,
		/// with column headers in the given language.
		/// </summary>
		public string GetNichtExportierteDossiersSqlForExcel(int nLanguage)
        {
            string sExportString = string.Empty;
            string sSQL = string.Empty;
            string sDossiernummerHeader = string.Empty;
            string sFFSIdHeader = string.Empty;
            string sStatusHeader = string.Empty;
            string sReasonHeader = string.Empty;
            string sStartDateHeader = string.Empty;
            string sStopDateHeader = string.Empty;
            string sLastDateHeader = string.Empty;
            string sCloseDateHeader = string.Empty;
            string sCommunityHeader = string.Empty;
            string sInstitutionHeader = string.Empty;
            string sBenefitHeader = string.Empty;
            string sYearHeader = string.Empty;

            try
            {
                sExportString = "";

                // Language 2 gives French column headers; any other value gives German ones. The
                // same number is also used as sprache_id for the label joins, so headers and
                // labels follow one setting.
                if (nLanguage == 2)
                {
                    sDossiernummerHeader = "No Dossier";
                    sFFSIdHeader = "Identification externe";
                    sStatusHeader = "Etat";
                    sReasonHeader = "Raison";
                    sStartDateHeader = "Date premier versement";
                    sStopDateHeader = "Versement en décembre";
                    sLastDateHeader = "Date dernier versement";
                    sCloseDateHeader = "Date de clôture";
                    sCommunityHeader = "Commune";
                    sInstitutionHeader = "Institution";
                    sBenefitHeader = "Typ de Prestation";
                    sYearHeader = "Année d'enquête";
                }
                else
                {
                    sDossiernummerHeader = "Dossiernummer";
                    sFFSIdHeader = "FFS-Identifikation";
                    sStatusHeader = "Stichtag / Anfangszustand";
                    sReasonHeader = "Grund";
                    sStartDateHeader = "Datum erste Auszahlung";
                    sStopDateHeader = "Zahlung im Dezember";
                    sLastDateHeader = "Datum letzte Zahlung";
                    sCloseDateHeader = "Abschlussdatum";
                    sCommunityHeader = "Gemeinde";
                    sInstitutionHeader = "Institution";
                    sBenefitHeader = "Leistungsart";
                    sYearHeader = "Erhebungsjahr";
                }
                // The headers become bracketed column aliases, so each result column is named by
                // its header text. The benefit column joins the id cast to text, a space and the
                // label, such as "3" plus a space plus the label. Under default SQL Server
                // settings, a missing label makes the whole value null.
                sSQL = "SELECT ned.dossiernummer AS [" + sDossiernummerHeader + "], ned.gemeinde_id AS [" 
                    + sCommunityHeader + "], ned.sozialleistungstraeger_id AS [" + sInstitutionHeader + "], " 
                    + "CAST (ned.sh_leistungsart_id AS VARCHAR(2)) + ' ' + la_bez.bezeichnung AS [" + sBenefitHeader + "], ned.jahr AS [" 
                    + sYearHeader + "], ned.sh_fremd_id AS [" + sFFSIdHeader + "], nb_bez.bezeichnung AS [" 
                    + sStatusHeader + "], gn_bez.bezeichnung AS [" + sReasonHeader + "], ned.dat_erste_auszahlung AS [" 
                    + sStartDateHeader + "], a_bez.bezeichnung AS [" + sStopDateHeader + "], ned.dat_letzte_zahlung AS [" 
                    + sLastDateHeader + "], ned.dat_abgeschlossen AS [" + sCloseDateHeader + "] FROM vw_NichtExportierteDossiers ned " 
                    + "LEFT OUTER JOIN v_neubezuegerrecord_bez nb_bez ON ned.b_neubezuegerrecord = nb_bez.neubezuegerrecord_id " 
                    + "LEFT OUTER JOIN v_sh_leistungsart_bez la_bez ON ned.sh_leistungsart_id = la_bez.sh_leistungsart_id " 
                    + "LEFT OUTER JOIN v_grund_nichtexportiert_bez gn_bez ON ned.grund_id = gn_bez.grund_nichtexportiert_id " 
                    + "LEFT OUTER JOIN v_antwort_bez a_bez ON ned.b_bezug_stichtag = a_bez.antwort_id " 
                    + "WHERE (nb_bez.sprache_id IS NULL OR nb_bez.sprache_id = " + nLanguage + ") " 
                    + "AND (la_bez.sprache_id IS NULL OR la_bez.sprache_id = " + nLanguage + ") " 
                    + "AND (gn_bez.sprache_id IS NULL OR gn_bez.sprache_id = " + nLanguage + ") " 
                    + "AND (a_bez.sprache_id IS NULL OR a_bez.sprache_id = " + nLanguage + ") " 
                    + "AND (ned.jahr = " + Convert.ToString(this.m_Transformation.nYear) + ") ";

                if (this.m_Transformation.nSozialleistungstraegerId != -1)
                {
                    sSQL = sSQL + "AND (ned.sozialleistungstraeger_id = " 
                        + Convert.ToString(this.m_Transformation.nSozialleistungstraegerId) + ") ";
                }
                sSQL = sSQL + "ORDER BY ned.dossiernummer ";

                // The statement is only returned, not run; the caller executes it. On failure the
                // result is an empty string.
                sExportString = sSQL;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: GetNichtExportierteDossiersSqlForExcel\r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
            }
            return sExportString;
        }

        /// <summary>
		/// This method is the basis for statistics in the SOSTAT client application
		/// It returns a DataSet with all anmeldung entries of the past year.
		/// </summary>
		public DataSet GetAnmeldungen()
        {
            DataSet rsTable = null;
            string sSQL = string.Empty;

            try
            {
                DataSet rsSrcTable = null;
                rsSrcTable = new DataSet();


                // Rows from the export year onward are returned, with columns renamed to the
                // aliases shown. No institution filter is applied here.
                sSQL = "SELECT login_dat AS TimeStamp" 
                     + ", user_id AS SostatUser" 
                     + ", computer AS Computername" 
                     + ", windows_user AS WindowsUser" 
                     + ", sqlserver_name AS SQLServerName" 
                     + ", client_os AS OSClient" 
                     + ", server_os AS OSServer" 
                     + ", sqlserver_version AS SQLServerVersion" 
                     + ", ffs_version AS FFSVersion" 
                     + ", db_version AS Datenbankversion" 
                     + ", sozialleistungstraeger_id AS SozialleistungstraegerId" 
                     + " FROM login " 
                     + "WHERE YEAR(login_dat) >= " + Convert.ToString(this.m_Transformation.nYear) + " ";

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);

                rsSrcTable = new DataSet("dsl");
                adoSelect.Fill(rsSrcTable);

                rsTable = rsSrcTable;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: GetAnmeldungen \r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
            }
            return rsTable;
        }

        /// <summary>
		/// This method deletes all anmeldung entries which are older than 2 years.
		/// It returns a boolean true if successful.
		/// </summary>
		public bool DeleteLoginEntries()
        {
            bool bMyReturn = false;
            string sSQL = string.Empty;

            try
            {
                // The cutoff uses the current clock year, not ExportYear. With current year Y,
                // login rows from years before Y-2 are removed, and rows from Y-2 onward are kept.
                sSQL = "DELETE FROM [login] WHERE YEAR(login_dat) < " + (DateTime.Now.Year - 2).ToString() + " ";
                this.ExecuteDeleteCommand(sSQL);
                // true means only that the statement ran without an exception; it says nothing
                // about how many rows were deleted.
                bMyReturn = true;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: DeleteLoginEntries \r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
                bMyReturn = false;
            }
            return bMyReturn;
        }

        /// <summary>
		/// This method is the basis for statistics in the SOSTAT client application
		/// It returns a DataSet with all autoupdate entries of the past year.
		/// </summary>
		public DataSet GetAutoupdateLog()
        {
            DataSet rsTable = null;
            string sSQL = string.Empty;
            try
            {
                DataSet rsSrcTable = null;
                rsSrcTable = new DataSet();

                // timestamp keeps its name, while several other columns get new aliases. The year
                // filter uses ExportYear.
                sSQL = "SELECT timestamp" 
                    + ", sltr_id AS Sozialleistungstraeger_id" 
                    + ", identifikation" 
                    + ", kommunikation" 
                    + ", download" 
                    + ", applikation" 
                    + ", updateart" 
                    + ", version_alt AS bisherigeVersion" 
                    + ", version_neu AS neueVersion" 
                    + ", status_id AS status" 
                    + ", fehlermeldung" 
                    + ", installation" 
                    + ", sendfeedback" 
                    + " FROM autoupdate_log " + "WHERE YEAR(timestamp) >= " + Convert.ToString(this.m_Transformation.nYear) + " ";

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);

                rsSrcTable = new DataSet("dsl");
                adoSelect.Fill(rsSrcTable);

                rsTable = rsSrcTable;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: GetAutoupdateLog \r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
            }
            return rsTable;
        }

        /// <summary>
		/// This method deletes all autoupdate entries which are older than 2 years.
		/// It returns a boolean true if successful.
		/// </summary>
		public bool DeleteOldAutoupdateLogEntries()
        {
            bool bMyReturn = false;
            string sSQL = string.Empty;

            try
            {
                // Same cutoff as DeleteLoginEntries, applied to the timestamp column of the update
                // log.
                sSQL = "DELETE FROM autoupdate_log WHERE YEAR(timestamp) < " + (DateTime.Now.Year - 2).ToString() + " ";
                this.ExecuteDeleteCommand(sSQL);
                bMyReturn = true;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: DeleteOldAutoupdateLogEntries \r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
                bMyReturn = false;
            }
            return bMyReturn;
        }

        /// <summary>
		/// This method is the basis for statistics in the SOSTAT client application
		/// It returns a DataSet with all plausex_aufruf entries of the past year.
		/// </summary>
		public DataSet GetPlausexAufrufe()
        {
            DataSet rsTable = null;
            string sSQL = string.Empty;

            try
            {
                DataSet rsSrcTable = null;
                rsSrcTable = new DataSet();

                // ISNULL(mut_dat, ins_dat) takes the change date when there is one and the insert
                // date otherwise. A row inserted long ago but changed within the range is
                // therefore listed.
                sSQL = "SELECT [ffs_version], [routine], [parameter], [anzahl], [ins_dat], [mut_dat] " 
                     + "FROM [plausex_aufruf] WHERE YEAR(ISNULL(mut_dat,ins_dat)) >= " 
                     + Convert.ToString(this.m_Transformation.nYear) + " ";

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);

                rsSrcTable = new DataSet("dsl");
                adoSelect.Fill(rsSrcTable);

                rsTable = rsSrcTable;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: GetPlausexAufrufe \r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
            }
            return rsTable;
        }
        /// <summary>
        /// This method deletes all plausex_aufruf entries which are older than 2 years.
        /// It returns a boolean true if successful.
        /// </summary>
        public bool DeletePlausexAufrufEntries()
        {
            bool bMyReturn = false;
            string sSQL = string.Empty;

            try
            {
                // Uses the same effective date as GetPlausexAufrufe, so listing and deletion agree
                // on how old a row is.
                sSQL = "DELETE FROM [plausex_aufruf] WHERE YEAR(ISNULL(mut_dat,ins_dat)) < " + (DateTime.Now.Year - 2).ToString() + " ";
                this.ExecuteDeleteCommand(sSQL);
                bMyReturn = true;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" +
                                 "Function: DeletePlausexAufrufEntries \r" +
                                  "Source : " + oException.Source + "\r" +
                                  "Description: " + oException.Message + "\r" +
                                  "SQL: " + sSQL
                                 , Application.ProductName);
                bMyReturn = false;
            }
            return bMyReturn;
        }

        /// <summary>
		/// This method counts all the Anfangszustaende which do not have a Stichtag/"Nachmessung" and returns the count
		/// </summary>
		/// <returns></returns>
		public int CountAnfangszustaendeOhneStichtag()
        {
            return 0;
        }

        /// <summary>
        /// Executes the given DELETE statement against the database.
        /// </summary>
        /// <param name="sSQL">The DELETE statement.</param>
        private void ExecuteDeleteCommand(string sSQL)
        {
            // The using blocks close and dispose the connection and the command even when
            // ExecuteNonQuery throws. The exception itself passes on to the calling Delete method,
            // which reports it and returns false.
            using (SqlConnection oConnection = new SqlConnection(this.DbObjectFactory.ConnectionString))
            using (SqlCommand cmdDelete = new SqlCommand(sSQL, oConnection))
            {
                oConnection.Open();
                cmdDelete.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// This method reads the Stichtag template for the transformation from the database.
        /// </summary>
        /// <returns>The DataSet containing the transformation data.</returns>
        private DataSet ReadStichtagTemplate()
        {
            DataSet rsTable = null;
            string sSQL = string.Empty;

            DataSet rsSrcTable = null;

            try
            {
                rsSrcTable = new DataSet();

                int nExportYear = this.ExportYear;
                int PlausExUser = this.PlausExUser;

                // The statement comes from SqlStatements, built with the export year and the
                // institution id. Transform reads only the sh_dossier_id column of the result.
                sSQL = SqlStatements.GetDossiersStichtagForExportSelectCommand(nExportYear, this.SozialleistungstraegerId);

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);

                rsSrcTable = new DataSet("dsl");
                adoSelect.Fill(rsSrcTable);

                // On failure null is returned. Transform's access to its Tables then ends in
                // Transform's own catch.
                rsTable = rsSrcTable;

            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: ReadStichtagTemplate\r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
            }
            return rsTable;
        }

        /// <summary>
        /// This method reads the Anfangszustand template for the transformation from the database.
        /// </summary>
        /// <returns>The DataSet containing the transformation data.</returns>
        private DataSet ReadAnfangszustandTemplate()
        {
            DataSet rsTable = null;
            string sSQL = String.Empty;
            DataSet rsSrcTable = null;

            try
            {
                rsSrcTable = new DataSet();

                int nExportYear = this.ExportYear;
                int PlausExUser = this.PlausExUser;

                // The year is read from the structure field directly, which holds the same value
                // as ExportYear.
                sSQL = SqlStatements.GetDossiersAnfangszustandForExportSelectCommand(this.m_Transformation.nYear, this.SozialleistungstraegerId);

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);

                rsSrcTable = new DataSet("dsl");
                adoSelect.Fill(rsSrcTable);

                rsTable = rsSrcTable;
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: ReadAnfangszustandTemplate\r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
            }
            return rsTable;
        }
        
        /// <summary>
        /// This method counts all the Dossiers that do not have an Antragsteller
        /// </summary>
        /// <returns></returns>
        public int CountDossiersOhneAntragsteller()
        {
            int nCount = 0;
            string sSQL = string.Empty;
            try
            {
                DataSet rsTable = null;
                rsTable = new DataSet();

                // The left join with the null test keeps only dossier versions that have an
                // address of adressgruppe 1 but no Antragsteller row of the same version. Versions
                // 0, and versions equal to jahr, are considered, for jahr equal to the export
                // year.
                sSQL = "SELECT count(*) AS number FROM sh_dossier d INNER JOIN sh_dossier_adresse da"
                    + " ON da.sh_dossier_id = d.sh_dossier_id AND da.version = d.version INNER JOIN"
                    + " adresse a ON a.adresse_id = da.adresse_id AND a.adressgruppe_id = 1"
                     + " LEFT OUTER JOIN antragsteller a2 ON a2.sh_dossier_id = d.sh_dossier_id" + " AND a2.version = d.version" 
                    + " WHERE a2.sh_dossier_id IS NULL AND a2.version IS NULL AND ((d.version = 0) OR (d.version = d.jahr)) "
                    + "AND (d.jahr = " + Convert.ToString(this.m_Transformation.nYear) + ") ";

                if (this.m_Transformation.nSozialleistungstraegerId != -1)
                {
                    sSQL = sSQL + "AND (d.sozialleistungstraeger_id = " 
                        + Convert.ToString(this.m_Transformation.nSozialleistungstraegerId) + ") ";
                }

                SqlCommand cmdSelect = new SqlCommand();
                cmdSelect.Connection = new SqlConnection(this.DbObjectFactory.ConnectionString);
                cmdSelect.CommandText = sSQL;
                SqlDataAdapter adoSelect = new SqlDataAdapter(cmdSelect.CommandText, cmdSelect.Connection);
                rsTable = new DataSet("dsl");
                adoSelect.Fill(rsTable);

                if (rsTable.Tables[0].Rows.Count > 0)
                {
                    nCount = Convert.ToInt32(rsTable.Tables[0].Rows[0]["Number"]);
                }
            }
            catch (Exception oException)
            {
                MessageBox.Show("Classname: Transformation \r" + 
                                 "Function: CountDossiersOhneAntragsteller\r" + 
                                  "Source : " + oException.Source + "\r" + 
                                  "Description: " + oException.Message + "\r" + 
                                  "SQL: " + sSQL
                                 , Application.ProductName);
            }
            // 0 is returned both when nothing matches and after a failed query.
            return nCount;
        }
        #endregion
    }
}
