/*
 * Brings local master-data tables up to date from a web service. It fetches the list of remote
 * collections and compares each one's last-update stamp with the local MdsSynchronisation records.
 * For every outdated or new collection it downloads the data, turns it into SQL scripts in the
 * temp folder and runs all of them in one database transaction. SynchronizeStammdaten only starts
 * the BackgroundWorker, and M_BackgroundWorker_DoWork drives the download, database and cleanup
 * phases. m_CreatedFiles and m_bDownloadComplete carry state between runs, so a run that fails
 * after a complete download keeps its scripts for the next attempt.
 * StammdatenWebServiceSostatQueryBuilder maps collection codes to table names and picks the
 * mapping strategy that writes the scripts.
 */
using Concevis.Data.Common;
using Ionic.Zip;
using Newtonsoft.Json;
using Concevis.Windows.Forms.Db;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Stammdaten.WebService.Strategies;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace SOSTAT.Services.Stammdaten.WebService
{
    /// <summary>
    /// Runs the synchronisation asynchronously on a caller-supplied BackgroundWorker and reports
    /// progress and outcome only through that worker's ReportProgress messages and exceptions.
    /// </summary>
    public class StammdatenSyncServiceWebService : StammdatenSyncServiceBase
    {
        #region Fields

        /// <summary>
        /// Command timeout in seconds (DbCommand.CommandTimeout uses seconds), so each script may
        /// run for up to 15 minutes.
        /// </summary>
        private const int DEFAULT_UPDATE_SCRIPT_SQL_TIME_OUT = 900;
        /// <summary>
        /// Maps a collection code to the script file paths written for it. CreateTemporaryFiles
        /// fills it, TransferStammdatenToDb reads it and DeleteTemporaryFiles empties it.
        /// </summary>
        private Dictionary<string, List<string>> m_CreatedFiles = new Dictionary<string, List<string>>();
        private IWebProxy m_Proxy;
        private BackgroundWorker m_BackgroundWorker;
        /// <summary>
        /// Set once every download finished without cancellation. It stays true after a later
        /// failure, so the next run skips downloading and reuses the files still listed in
        /// m_CreatedFiles.
        /// </summary>
        private bool m_bDownloadComplete;
        private string m_sUrl;
        /// <summary>
        /// Total number of script files written. TransferStammdatenToDb commits only when it
        /// executed exactly this many.
        /// </summary>
        private int m_nCreatedFiles;
        /// <summary>
        /// Percentage added per collection in the download and database loops. DoWork resets it to
        /// zero at the start of every run.
        /// </summary>
        private int m_nPercentagePerStep;
        /// <summary>
        /// Table names (values of the builder's TableMap) that are updated in exactly this order,
        /// after all other mapped tables. Every name here must appear as a value in TableMap.
        /// </summary>
        private readonly string[] m_sTableUpdateOrder = new string[] { "v_sh_wohnsituation",
                                                                        "v_massnahme_grund",
                                                                        "v_geschlecht",
                                                                        "v_beruf",
                                                                        "v_sh_leistungsart",
                                                                        "v_kanton",
                                                                        "v_bezirk",
                                                                        "v_gemeinde",
                                                                        "sozialleistungstraeger",
                                                                        "v_sh_zustaendigkeit",
                                                                        "v_plz_neu"};

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Attaches DoWork to the given worker, so the worker must not be null. Each new instance
        /// adds another handler to the same worker.
        /// </summary>
        public StammdatenSyncServiceWebService(CDbObjectFactory cDbObjectFactory, int nUserId, IWebProxy proxy, BackgroundWorker backGroundWorker, string sUrl)
        {
            m_cdbObjectFactory = cDbObjectFactory;
            m_nUserId = nUserId;
            m_Proxy = proxy;
            m_BackgroundWorker = backGroundWorker;
            m_BackgroundWorker.DoWork += new DoWorkEventHandler(M_BackgroundWorker_DoWork);
            m_sUrl = sUrl;
        }

        #endregion Constructors

        #region Methods

        #region Public

        /// <summary>
        /// Returns true only when the background run was started; the actual result arrives later
        /// through the worker. Besides the empty-URL message, sErrorText may also be filled by the
        /// lock check.
        /// </summary>
        public override bool SynchronizeStammdaten(ref string sErrorText)
        {
            bool bRet = false;
            if (string.IsNullOrWhiteSpace(m_sUrl))
            {
                sErrorText = Properties.Resources.IDS_STAMMDATENUPDATE_EMPTY_URL;
                return bRet;
            }
            if (m_BackgroundWorker != null && !m_BackgroundWorker.CancellationPending)
            {
                eStammdatenSyncServiceCanUpdateResult canUpdateResult = GetSynchronizationLock(ref sErrorText);
                // Any lock result other than eUpdateInProgress lets the run start.
                if (canUpdateResult != eStammdatenSyncServiceCanUpdateResult.eUpdateInProgress)
                {
                    // RunWorkerAsync throws InvalidOperationException if the worker is already
                    // busy.
                    m_BackgroundWorker.RunWorkerAsync();
                    bRet = true;
                }
            }
            return bRet;
        }

        #endregion Public

        #region Private

        /// <summary>
        /// BackgroundWorker.ReportProgress throws when WorkerReportsProgress is false, so calls are
        /// skipped in that case instead of failing.
        /// </summary>
        private void ReportProgress(int nPercentage, string sMessage)
        {
            if (m_BackgroundWorker.WorkerReportsProgress)
            {
                m_BackgroundWorker.ReportProgress(nPercentage, sMessage);
            }
        }

        /// <summary>
        /// Progress budget: 5 at start, plus 15 once the list has arrived, then the download and
        /// database loops, and finally 100 in the finally block. Cancellation is checked between
        /// the main steps.
        /// </summary>
        private void M_BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            m_nCreatedFiles = 0;
            m_nPercentagePerStep = 0;
            bool bErrorOccured = false;
            List<MdsSynchronisation> obsoleteEntries = null;
            ListResponseRootObject allTables = null;
            string sColCode = string.Empty;
            int nPercentageComplete = 5;

            ReportProgress(nPercentageComplete, Properties.Resources.IDS_STAMMDATENUPDATE_GETING_TABLES);
            try
            {
                if (!m_BackgroundWorker.CancellationPending)
                {
                    //request the list with all tables from the stammdaten webservice
                    allTables = GetList();
                    if (!m_BackgroundWorker.CancellationPending)
                    {
                        // The list counts as usable only with a result, a response, a collection
                        // list and status exactly "OK". Anything else falls to the error branch
                        // below.
                        if (allTables.result != null && allTables.response != null && allTables.response.collections != null && allTables.result.status == "OK")
                        {
                            nPercentageComplete = nPercentageComplete + 15;
                            ReportProgress(nPercentageComplete, Properties.Resources.IDS_STAMMDATENUPDATE_COMPARING_DATA);
                            //get the tables that have to be updated
                            obsoleteEntries = GetObsoleteMdsSynchronisationEntries(allTables);

                            if (obsoleteEntries.Count > 0)
                            {
                                // Compares free space on the drive holding the temp folder with
                                // the summed EstimatedSize values reported for the outdated
                                // collections.
                                DriveInfo d = new DriveInfo(Path.GetPathRoot(Path.GetTempPath()));
                                if(d.AvailableFreeSpace < obsoleteEntries.Sum(x => x.EstimatedSize))
                                {
                                    throw new Exception(string.Format(Properties.Resources.IDS_STAMMDATENUPDATE_NOT_ENOUGH_SPACE_FMT, obsoleteEntries.Sum(x => x.EstimatedSize)));
                                }
                                var nStepsLeft = obsoleteEntries.Count;
                                //Calculate the percentage of 70 Percent that is getting used by the update loop
                                //The loop has to do twice as much steps (data transfer + db update)
                                var numberStepsPerEntry = 70 / nStepsLeft / 2;
                                StammdatenWebServiceSostatQueryBuilder queryBuilder = new StammdatenWebServiceSostatQueryBuilder(allTables);
                                // After a failed run with complete downloads, the scripts are
                                // still on disk. Only the progress is advanced and the file count
                                // is rebuilt from m_CreatedFiles.
                                if (!m_bDownloadComplete)
                                {
                                    CreateTemporaryFiles(allTables, obsoleteEntries, ref queryBuilder, ref nPercentageComplete);
                                    if (!m_BackgroundWorker.CancellationPending)
                                    {
                                        // Left false when cancelled, so partly downloaded files
                                        // are deleted in finally.
                                        m_bDownloadComplete = true;
                                    }
                                }
                                else
                                {
                                    nPercentageComplete += numberStepsPerEntry * nStepsLeft;
                                    m_nCreatedFiles = m_CreatedFiles.Values.Sum(x => x.Count);
                                }

                                if (!m_BackgroundWorker.CancellationPending)
                                {
                                    // sColCode receives the name of the script currently
                                    // executing, so the generic catch below can name the file that
                                    // failed.
                                    TransferStammdatenToDb(obsoleteEntries, ref queryBuilder, ref nPercentageComplete, ref sColCode);
                                }
                            }
                        }
                        else
                        {
                            // Separates a response that carries an error status from one with no
                            // result at all.
                            if (allTables.result != null)
                            {
                                throw new Exception(string.Format(Properties.Resources.IDS_STAMMDATENUPDATE_ERROR_STATE_FMT, allTables.result.status, allTables.result.message));
                            }
                            else
                            {
                                throw new Exception(Properties.Resources.IDS_STAMMDATENUPDATE_EMPTY_SERVER_RESPONSE);
                            }
                        }
                    }
                }
            }
            catch (WebException)
            {
                m_bDownloadComplete = false;
                bErrorOccured = true;
                MessageBox.Show(Properties.Resources.IDS_STAMMDATEN_UPDATE_NO_INTERNET, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex) when (ex is DirectoryNotFoundException || ex is FileNotFoundException)
            {
                m_bDownloadComplete = false;
                bErrorOccured = true;
                throw;
            }
            catch (Exception ex)
            {
                bErrorOccured = true;
                if (!string.IsNullOrWhiteSpace(sColCode))
                {
                    throw new Exception(string.Format(Properties.Resources.IDS_STAMMDATENUPDATE_FILE_ERROR_FMT, sColCode), ex);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                string sError = string.Empty;
                base.CleanUp(ref sError);
                if (!m_bDownloadComplete || !bErrorOccured)
                {
                    ReportProgress(nPercentageComplete, string.Format(Properties.Resources.IDS_STAMMDATENUPDATE_CLEANUP));
                    DeleteTemporaryFiles();
                    m_bDownloadComplete = false;
                }
                if (bErrorOccured)
                {
                    ReportProgress(100, Properties.Resources.IDS_STAMMDATENUPDATE_ERROR);
                }
                else if (m_BackgroundWorker.CancellationPending)
                {
                    ReportProgress(100, Properties.Resources.IDS_STAMMDATENUPDATE_CANCELED);
                }
                else if (obsoleteEntries.Count == 0)
                {
                    ReportProgress(100, Properties.Resources.IDS_STAMMDATENUPDATE_UP_TO_DATE);
                }
                else
                {
                    ReportProgress(100, Properties.Resources.IDS_STAMMDATENUPDATE_SUCCESS);
                }
            }
        }

        /// <summary>
        /// Appends "/" to the base URL if it is missing, then "list/". A base ending in ".../ws"
        /// becomes ".../ws/list/". Network failures surface as WebException in DoWork.
        /// </summary>
        private ListResponseRootObject GetList()
        {
            ListResponseRootObject allTables = null;
            using (WebClient client = new WebClient())
            {
                client.Proxy = m_Proxy;
                client.Encoding = Encoding.UTF8;
                //Url format -> host/stammdatenwebservice/v3/data/assessment/ws
                allTables = JsonConvert.DeserializeObject<ListResponseRootObject>(client.DownloadString(m_sUrl + (!m_sUrl.EndsWith("/") ? "/" : string.Empty) + "list/"));
            }
            return allTables;
        }

        /// <summary>
        /// Same URL building as GetList, with "get/" followed by the collection code.
        /// </summary>
        private GetTableRootObject GetTableData(string sCode)
        {
            GetTableRootObject requestddata = null;
            using (WebClient client = new WebClient())
            {
                client.Proxy = m_Proxy;
                client.Encoding = Encoding.UTF8;
                //Url format -> host/stammdatenwebservice/v3/data/assessment/ws
                requestddata = JsonConvert.DeserializeObject<GetTableRootObject>(client.DownloadString(m_sUrl + (!m_sUrl.EndsWith("/") ? "/" : string.Empty) + $"get/{sCode}"));
            }
            return requestddata;
        }

        /// <summary>
        /// For each remote collection: if a local record with that code exists, it is returned only
        /// when both dates parse and the local date is older. A record with an unparseable date is
        /// never returned. If no local record exists, a new one is built from the remote code,
        /// name, date and size. Example: local 01.01 and remote 03.01 gives the record; equal dates
        /// give nothing. With several local records for one code, only the first outdated one is
        /// used.
        /// </summary>
        private List<MdsSynchronisation> GetObsoleteMdsSynchronisationEntries(ListResponseRootObject allTables)
        {
            List<MdsSynchronisation> returnEntries = new List<MdsSynchronisation>();
            List<MdsSynchronisation> allMdsSync = GetAllMdsSynchronisationList();

            foreach (var wsTbl in allTables.response.collections)
            {
                if (allMdsSync.Any(x => x.CollectionCode == wsTbl.code))
                {
                    var outdatedSync = allMdsSync.Where(x => x.CollectionCode == wsTbl.code && ValueConverter.GetDateTime(x.LastUpdate).HasValue && ValueConverter.GetDateTime(wsTbl.lastupdate).HasValue && ValueConverter.GetDateTime(x.LastUpdate).Value < ValueConverter.GetDateTime(wsTbl.lastupdate).Value).FirstOrDefault();
                    if (outdatedSync != null)
                    {
                        returnEntries.Add(outdatedSync);
                    }
                }
                else
                {
                    returnEntries.Add(new MdsSynchronisation()
                    {
                        CollectionCode = wsTbl.code,
                        CollectionName = wsTbl.name,
                        LastUpdate = wsTbl.lastupdate,
                        EstimatedSize = wsTbl.estimatedsize
                    });
                }
            }
            return returnEntries;
        }

        /// <summary>
        /// Files that cannot be deleted make the result false but are still dropped from
        /// m_CreatedFiles. The map is always cleared.
        /// </summary>
        private bool DeleteTemporaryFiles()
        {
            bool bRetVal = true;
            foreach (var item in m_CreatedFiles.Values)
            {
                foreach (var fileName in item)
                {
                    if (File.Exists(fileName))
                    {
                        try
                        {
                            File.Delete(fileName);
                        }
                        catch (Exception)
                        {
                            bRetVal = false;
                        }
                    }
                }
            }
            m_CreatedFiles.Clear();
            return bRetVal;
        }

        /// <summary>
        /// Writes scripts under the temp folder's SOSTAT directory and sets each entry's LastUpdate
        /// to the remote stamp. m_CreatedFiles must be empty for the codes written here, because
        /// Dictionary.Add throws on a duplicate code. Returns whether any script file exists.
        /// Cancellation stops before the next collection.
        /// </summary>
        private bool CreateTemporaryFiles(ListResponseRootObject allWsTables, List<MdsSynchronisation> obsoleteEntries, ref StammdatenWebServiceSostatQueryBuilder queryBuilder, ref int nPercentageComplete)
        {
            DirectoryInfo outputDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SOSTAT"));
            foreach (var entry in obsoleteEntries)
            {
                if (m_BackgroundWorker.CancellationPending)
                {
                    break;
                }
                // Used only to show the estimated size in the progress message; 0 when the
                // collection is not in the list.
                var tblInfo = allWsTables.response.collections.Where(x => x.code == entry.CollectionCode).FirstOrDefault();
                nPercentageComplete += m_nPercentagePerStep;
                ReportProgress(nPercentageComplete, string.Format(Properties.Resources.IDS_STAMMDATENUPDATE_DOWNLOAD_PROGRESS_FMT, entry.CollectionName, tblInfo?.estimatedsize ?? 0));
                //GetCollection the StammdatenDaten
                GetTableRootObject data = GetTableData(entry.CollectionCode);
                if (data == null)
                {
                    throw new Exception(string.Format(Properties.Resources.IDS_STAMMDATENUPDATE_TABLE_DATA_EMPTY_ERROR_FMT, entry.CollectionCode));
                }
                // A non-OK status aborts the whole download with the server's status and message.
                if (data.result != null && data.result.status == "OK")
                {
                    List<string> paths = queryBuilder.GetTableUpdateInsertScript(entry.CollectionCode, data.response);
                    // A collection that yields no scripts gets no entry in m_CreatedFiles, so no
                    // SQL runs for it, but its LastUpdate is still set below.
                    if (paths.Count > 0)
                    {
                        List<string> finalPaths = new List<string>();
                        int nCount = 0;
                        foreach (var item in paths)
                        {
                            // Files are named code_index.sql, for example gender_0.sql and
                            // gender_1.sql. Because the code comes from the server, the path is
                            // checked to stay inside the output directory.
                            string sFilePath = GetTemporaryFilePath(outputDir, $"{entry.CollectionCode}_{nCount}.sql");
                            File.WriteAllText(sFilePath, item);
                            finalPaths.Add(sFilePath);
                            nCount++;
                        }
                        m_CreatedFiles.Add(entry.CollectionCode, finalPaths);
                        m_nCreatedFiles += nCount;
                    }
                }
                else
                {
                    throw new Exception(string.Format(Properties.Resources.IDS_STAMMDATENUPDATE_ERROR_STATE_FMT, data.result.status, data.result.message));
                }
                // Falls back to the local time in dd.MM.yyyyTHH:mm:ss form when the response has
                // no metadata. The stamp is saved only if the transaction commits.
                string lastUpdate = DateTime.Now.ToString("dd.MM.yyyyTHH:mm:ss");
                if (data.response != null && data.response.metadata != null)
                {
                    lastUpdate = data.response.metadata.lastupdate;
                }
                entry.LastUpdate = lastUpdate;
            }
            return (m_nCreatedFiles > 0);
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath. The base gets exactly one trailing separator
        /// so that a sibling such as "SOSTATX" cannot pass the prefix check. Example: "zip_0.sql"
        /// stays inside, while a name containing ".." that resolves to the parent folder throws
        /// InvalidDataException. The check ignores case.
        /// </summary>
        private static string GetTemporaryFilePath(DirectoryInfo outputDir, string sFileName)
        {
            string sBaseDir = Path.GetFullPath(outputDir.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string sFilePath = Path.GetFullPath(Path.Combine(outputDir.FullName, sFileName));
            if (!sFilePath.StartsWith(sBaseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(string.Format("Invalid collection file name: {0}", sFileName));
            }
            return sFilePath;
        }

        /// <summary>
        /// Runs every script in one transaction. First come the mapped tables that are not in
        /// m_sTableUpdateOrder, then the ordered ones, then the MdsSynchronisation entries are
        /// saved. If cancelled, the transaction is never committed and is disposed uncommitted.
        /// bDebug always rolls back. Always returns true; failures are reported as exceptions.
        /// </summary>
        private bool TransferStammdatenToDb(List<MdsSynchronisation> obsoleteEntries,  ref StammdatenWebServiceSostatQueryBuilder queryBuilder, ref int nPercentageComplete, ref string sExecutedFile, bool bDebug = false)
        {

            //updating: table by table
            using (DbConnection dbc = m_cdbObjectFactory.CreateConnection())
            {
                dbc.Open();
                using (DbTransaction dbt = dbc.BeginTransaction())
                {
                    int nSqlExecuted = 0;
                    // Collects, for each code whose table is not in the update order and which has
                    // written files, its list of script paths. They are taken in TableMap
                    // enumeration order.
                    var manuellHandledTables = queryBuilder.TableMap.Where(x => !m_sTableUpdateOrder.Contains(x.Value)).Select(x => x.Key).ToList().Where(x => m_CreatedFiles.ContainsKey(x)).Select(x => m_CreatedFiles[x]).ToList();
                    foreach (var tbl in manuellHandledTables)
                    {
                        // Spreads one step over the table's files. Example: step 5 and 4 files
                        // give 1.25 per file, so the progress offsets are 1, 2, 3 and 5.
                        var stepSize = (double)m_nPercentagePerStep / tbl.Count;
                        int nCount = 0;
                        foreach (var sUpdateFilePath in tbl)
                        {
                            nCount++;
                            // The table name for the message is found by searching m_CreatedFiles
                            // for the code whose list contains this path.
                            ReportProgress(nPercentageComplete + (int)(nCount * stepSize), string.Format(Properties.Resources.IDS_UPDATE_MESSAGE_FMT, queryBuilder.TableMap[m_CreatedFiles.Where(x => x.Value.Contains(sUpdateFilePath)).FirstOrDefault().Key], Path.GetFileName(sUpdateFilePath)));
                            // Cancellation skips the remaining scripts, so nSqlExecuted ends below
                            // m_nCreatedFiles and nothing is committed.
                            if (!m_BackgroundWorker.CancellationPending)
                            {
                                using (DbCommand sqlCommand = dbc.CreateCommand())
                                {
                                    sExecutedFile = Path.GetFileName(sUpdateFilePath);
                                    sqlCommand.CommandTimeout = DEFAULT_UPDATE_SCRIPT_SQL_TIME_OUT;
                                    sqlCommand.Transaction = dbt;
                                    sqlCommand.CommandText = File.ReadAllText(sUpdateFilePath);
                                    sqlCommand.ExecuteNonQuery();
                                    nSqlExecuted++;
                                }
                            }
                        }
                        nPercentageComplete = nPercentageComplete + m_nPercentagePerStep;
                    }

                    foreach (var sTablename in m_sTableUpdateOrder)
                    {
                        if (!m_BackgroundWorker.CancellationPending)
                        {
                            // Finds the code for this table. A table name without a TableMap entry
                            // would give a default pair with a null key, which ContainsKey rejects
                            // with ArgumentNullException.
                            var tmpPair = queryBuilder.TableMap.Where(x => x.Value == sTablename).FirstOrDefault();
                            if (m_CreatedFiles.ContainsKey(tmpPair.Key))
                            {
                                var stepSize = (double)m_nPercentagePerStep / m_CreatedFiles[tmpPair.Key].Count;
                                int nCount = 0;
                                foreach (var sUpdateFilePath in m_CreatedFiles[tmpPair.Key])
                                {
                                    nCount++;
                                    // Here cancellation only suppresses the progress message. The
                                    // scripts still run, but the commit below is skipped.
                                    if (!m_BackgroundWorker.CancellationPending)
                                    {
                                        ReportProgress(nPercentageComplete + (int)(nCount * stepSize), string.Format(Properties.Resources.IDS_UPDATE_MESSAGE_FMT, tmpPair.Value, Path.GetFileName(sUpdateFilePath)));
                                    }
                                    sExecutedFile = Path.GetFileName(sUpdateFilePath);
                                    using (DbCommand sqlCommand = dbc.CreateCommand())
                                    {
                                        sqlCommand.CommandTimeout = DEFAULT_UPDATE_SCRIPT_SQL_TIME_OUT;
                                        sqlCommand.Transaction = dbt;
                                        sqlCommand.CommandText = File.ReadAllText(sUpdateFilePath);
                                        sqlCommand.ExecuteNonQuery();
                                        nSqlExecuted++;
                                    }
                                }
                                nPercentageComplete = nPercentageComplete + m_nPercentagePerStep;
                            }
                        }
                    }
                    // When cancelled, neither the saves nor the commit happen.
                    if (!m_BackgroundWorker.CancellationPending)
                    {
                        bool bStatus = true;
                        foreach (var entry in obsoleteEntries)
                        {
                            // The non-short-circuit &= calls Save for every entry even after one
                            // has failed.
                            bStatus &= entry.Save(m_cdbObjectFactory, dbt, false, false);
                        }

                        // Commits only when every save succeeded and every written script ran.
                        // Example: 12 files written and 12 executed commits; 11 executed rolls
                        // back.
                        if (!bDebug && bStatus && nSqlExecuted == m_nCreatedFiles)
                        {
                            dbt.Commit();
                        }
                        else if (bDebug)
                        {
                            dbt.Rollback();
                        }
                        else
                        {
                            dbt.Rollback();
                            // A rollback with all saves successful means the script count did not
                            // match; otherwise a save failed.
                            if (bStatus)
                            {
                                throw new Exception(string.Format(Properties.Resources.IDS_STAMMDATENUPDATE_SCRIPT_EXECUTION_ERROR_FMT, sExecutedFile));
                            }
                            else
                            {
                                throw new Exception(Properties.Resources.IDS_STAMMDATENUPDATE_ERROR_UPDATE_MDS_SYNCHRONISATION);
                            }
                        }
                    }
                }
            }

            return true;
        }

        #endregion Private
        #endregion Methods
    }

    /// <summary>
    /// Maps remote collection codes to local table names and chooses how each collection's data
    /// becomes SQL: a code-specific strategy first, then the generic strategy for "str_" tables,
    /// then the default.
    /// </summary>
    class StammdatenWebServiceSostatQueryBuilder
    {
        /// <summary>
        /// Collection code to local table name. The same dictionary instance is handed to every
        /// strategy.
        /// </summary>
        private Dictionary<string, string> m_ResponseCode_Table = new Dictionary<string, string>();
        private Dictionary<string, IStammdatenSyncServiceMappingStrategy> m_spezialStrategies = new Dictionary<string, IStammdatenSyncServiceMappingStrategy>();
        private IStammdatenSyncServiceMappingStrategy m_DefaultStrategy;
        private ListResponseRootObject m_listResponseRootObject;

        /// <summary>
        /// Each read returns a new copy, so changes to it do not affect the builder. The setter
        /// ignores its value.
        /// </summary>
        public Dictionary<string, string> TableMap
        {
            get { return new Dictionary<string, string>(m_ResponseCode_Table); }
            private set { }
        }

        /// <summary>
        /// The mapping is filled before the strategies are created, so every strategy receives a
        /// complete dictionary.
        /// </summary>
        public StammdatenWebServiceSostatQueryBuilder(ListResponseRootObject listResponseRootObject)
        {
            m_listResponseRootObject = listResponseRootObject;
            InitCodeTableMapping();
            InitMappingStrategies();
        }

        /// <summary>
        /// Keys must be unique because Dictionary.Add throws on a duplicate. Codes not listed here
        /// have no table name.
        /// </summary>
        private void InitCodeTableMapping()
        {
            m_ResponseCode_Table.Add("activityrate", "v_beschaeftigungsgrad");
            m_ResponseCode_Table.Add("activitysituation", "v_erwerbsituation");
            m_ResponseCode_Table.Add("branche", "v_branche");
            m_ResponseCode_Table.Add("canton", "v_kanton");
            m_ResponseCode_Table.Add("cantoncountry", "v_kanton_land");
            m_ResponseCode_Table.Add("caretaker", "v_pfleger");
            m_ResponseCode_Table.Add("cessationreason", "v_beendigungsgrund");
            m_ResponseCode_Table.Add("competency", "v_sh_zustaendigkeit");
            m_ResponseCode_Table.Add("country", "v_land");
            m_ResponseCode_Table.Add("disabilitydegree", "v_invaliditaetsgrad");
            m_ResponseCode_Table.Add("district", "v_bezirk");
            m_ResponseCode_Table.Add("municipality", "v_gemeinde");
            m_ResponseCode_Table.Add("dwellingsize", "v_wohnungsgroesse");
            m_ResponseCode_Table.Add("dwellsituation", "v_sh_wohnsituation");
            m_ResponseCode_Table.Add("formation", "v_ausbildung");
            m_ResponseCode_Table.Add("gender", "v_geschlecht");
            m_ResponseCode_Table.Add("helplessnessrate", "v_hilflosigkeitsgrad");
            m_ResponseCode_Table.Add("institution", "sozialleistungstraeger");
            m_ResponseCode_Table.Add("maritalstatus", "v_zivilstand");
            m_ResponseCode_Table.Add("measurereason", "v_massnahme_grund");
            m_ResponseCode_Table.Add("parttimereason", "v_teilzeit_grund");
            m_ResponseCode_Table.Add("profession", "v_beruf");
            m_ResponseCode_Table.Add("relationshipdegree", "v_verwandtschaftsgrad");
            m_ResponseCode_Table.Add("requestkind", "v_antragsart");
            m_ResponseCode_Table.Add("residencestatus", "v_aufenthaltsstatus");
            m_ResponseCode_Table.Add("servicekind", "v_sh_leistungsart");
            m_ResponseCode_Table.Add("zip", "v_plz_neu");
            m_ResponseCode_Table.Add("aktivregel", "str_aktivregel");
            m_ResponseCode_Table.Add("aktivregel_param", "str_aktivregel_param");
            m_ResponseCode_Table.Add("datenkatalog", "str_datenkatalog");
            m_ResponseCode_Table.Add("filterfarbe", "str_filterfarbe");
            m_ResponseCode_Table.Add("filterregel", "str_filterregel");
            m_ResponseCode_Table.Add("filterregel_param", "str_filterregel_param");
            m_ResponseCode_Table.Add("help_text", "str_help_text");
            m_ResponseCode_Table.Add("label", "str_label");
            m_ResponseCode_Table.Add("sektion", "str_sektion");
            m_ResponseCode_Table.Add("tabsprung", "str_tabsprung");
            m_ResponseCode_Table.Add("variable", "str_variable");
        }
        /// <summary>
        /// Registers 15 code-specific strategies. All other codes use the default strategy, except
        /// the "str_" tables handled in GetTableUpdateInsertScript.
        /// </summary>
        private void InitMappingStrategies()
        {
            m_DefaultStrategy = new DefaultMapping(m_ResponseCode_Table, true);
            m_spezialStrategies.Add("canton", new KantonMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("institution", new NoBezNoSortMapping(m_ResponseCode_Table, true));
            m_spezialStrategies.Add("zip", new PlzMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("municipality", new GemeindeMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("district", new BezirkMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("activitysituation", new ErwerbsituationMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("competency", new ShZustaendigkeitMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("dwellsituation", new WohnsituationMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("profession", new BerufMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("residencestatus", new AufenthaltsstatusMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("activityrate", new BeschaeftigungsgradMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("requestkind", new AntragsartMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("country", new LandMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("cantoncountry", new KantonLandMapping(m_ResponseCode_Table));
            m_spezialStrategies.Add("sektion", new SektionMapping(m_ResponseCode_Table));
        }

        /// <summary>
        /// Examples: "canton" uses KantonMapping; "label" maps to str_label and gets a new
        /// StrTableMapping on each call; "gender" and any unmapped code use the default strategy.
        /// </summary>
        public List<string> GetTableUpdateInsertScript(string sCollectionCode, GetTableResponse data)
        {

            if (m_spezialStrategies.ContainsKey(sCollectionCode))
            {
                return m_spezialStrategies[sCollectionCode].BuildInsertUpdateQuery(data);
            }
            string sTable = string.Empty;
            if (m_ResponseCode_Table.TryGetValue(sCollectionCode, out sTable) && sTable.Contains("str_"))
            {
                return (new StrTableMapping(m_ResponseCode_Table)).BuildInsertUpdateQuery(data);
            }
            return m_DefaultStrategy.BuildInsertUpdateQuery(data);
        }
    }

    /// <summary>
    /// Holds a validity range as from and through strings plus a scope list, with lower-case
    /// property names as in the JSON data.
    /// </summary>
    class Validity
    {
        public string from { get; set; }
        public string through { get; set; }
        public List<object> scope { get; set; }
        public Validity() { }
    }
}
