/*
 * Builds local SQLite dataset files from the server database and manages their copies in the
 * cloud. Create reads the server schema version, fills a new SQLite file from server briefcase
 * data using either the V4 or the V5 model, then writes a version row into that file. SQL, SQLite,
 * IO and data exceptions are logged, and their message is kept in LastErrorMessage. Each cloud
 * method opens a PolicyServiceClient, sets up proxy and credentials, and sends one request: list,
 * register an upload, delete, clean up, update users, notes or groups. GetDatabaseVersion reads
 * the stored version row and falls back to a default row when the read fails.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SolbeTo.Internal;
using SolbeTo.WebClients;
using TellaZo.DataLayer.Model;
using TellaZo.DataLayer2.Model;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Post.Pocos;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using LorreLio.Repositories.SolrivoV2;
using Microsoft.Data.Sqlite;
using Microsoft.WindowsAzure.Storage.Core.Util;
using ServiceStack;
using ServiceStack.OrmLite;
using SysConfig = TellaZo.DataLayer.Model.SysConfig;

namespace SolbeTo.Services
{
    public class JobInfo
    {
        public int JobId { get; set; }
    }

    /// <summary>
    /// Shared state is limited to the injected services and LastErrorMessage, which successive
    /// calls overwrite.
    /// </summary>
    public class DatasetServices : IDatasetServices
    {
        /// <summary>
        /// Supplies the web server address, institution GUID, initials and credentials used by most
        /// cloud calls, and the version handed to the V5 build.
        /// </summary>
        private readonly IGlobalsService _globalsService;
        private readonly ICloudService _cloudService;
        private readonly LorreLio.BusinessLayer.Services.ILoggingService _loggingService;

        public DatasetServices(IGlobalsService globalsService, ICloudService cloudService, LorreLio.BusinessLayer.Services.ILoggingService loggingService)
        {
            _globalsService = globalsService;
            _cloudService = cloudService;
            _loggingService = loggingService;
        }

        /// <summary>
        /// Returns true only when both the build and the version write succeed. It returns false on
        /// cancellation, on a failed build, or on a caught exception. Exception types outside the
        /// catch filter reach the caller.
        /// </summary>
        public bool Create(string sqliteDbPath, int collectionId, bool isPublicData, int maxImageRank,
            bool openEventsOnly, int eventsNumberOfYears, PublishRestriction restrictionFilter,
            CancellationToken token, DataSetModelEnum model)
        {
            try
            {
                var serverVersion = GetServerSchemaVersion();

                //create schema v4
                if (model == DataSetModelEnum.V4)
                {
                    //Update legacy notation to match the server to be able to update system_version
                    string targetSchema;
                    // The server version picks the schema label. Version 3 servers map to "0.0",
                    // which makes SetDatabaseVersion drop the version table instead of writing it.
                    // Servers using the old item condition map to "1.0", and all others map to
                    // "1.1".
                    if (IrisDatabaseVersions.IsVersion3(serverVersion))
                    {
                        targetSchema = "0.0";
                    }
                    else if (IrisDatabaseVersions.UseOldItemCondition(serverVersion))
                    {
                        targetSchema = "1.0";
                    }
                    else
                    {
                        targetSchema = "1.1";
                    }

                    _loggingService.Info(
                        $"CreateDataset, V4, schema: {targetSchema}, Server version: {serverVersion}");

                    if (CreateFromIrisModel(sqliteDbPath, collectionId, isPublicData, maxImageRank, openEventsOnly,
                        eventsNumberOfYears, restrictionFilter, token))
                    {
                        // Only the V4 path asks SetDatabaseVersion to rewrite item-condition text
                        // according to the stored version.
                        return SetDatabaseVersion(sqliteDbPath, token, targetSchema, serverVersion, true);
                    }

                    return false;
                }

                // Reached for V5 only: a failed or cancelled V4 build has returned above.
                _loggingService.Info($"CreateDataset, V5, Server version: {serverVersion}");

                //create schema v5
                if (CreateFromSolrivoModel(sqliteDbPath, collectionId, isPublicData, maxImageRank, openEventsOnly,
                    eventsNumberOfYears, restrictionFilter, token))
                {
                    // V5 files are always labelled schema "2.0", whatever the server version, and
                    // skip the item-condition correction.
                    return SetDatabaseVersion(sqliteDbPath, token, "2.0", serverVersion);
                }
            }
            catch (Exception ex) when (ex is SqlException || ex is SqliteException || ex is IOException || ex is DataException )
            {
                // The message is also stored so the caller can show it after a false result.
                _loggingService.Error(ex, "DatasetServices:Create failed");
                LastErrorMessage = ex.Message;
                return false;
            }
            return false;
        }
        /// <summary>
        /// Requires the server database to hold a SysConfig row whose key is DBVER; its SysValue is
        /// returned as-is. The connection string is fetched twice, once for the connection and once
        /// for ServiceStack registration.
        /// </summary>
        public static string GetServerSchemaVersion()
        {
            using (var db = new SqlConnection(ServerConnectionStringService.Get()))
            {
                // Registration happens before Open, so OrmLite is set up for this connection when
                // Single runs.
                GlobalsService.RegisterServiceStack(db, ServerConnectionStringService.Get());
                db.Open();
                var serverVersion = db.Single<SysConfig>(s => s.SysKey == "DBVER").SysValue;
                return serverVersion;
            }
        }

        /// <summary>
        /// Loads all briefcase data from the server before touching the local file. It then creates
        /// a V5-schema file and lets the V2 repository write the data into it. A cancelled or
        /// failed build has still created the file at sqliteDbPath.
        /// </summary>
        private bool CreateFromSolrivoModel(string sqliteDbPath, int collectionId, bool isPublicData, int maxImageRank, 
            bool openEventsOnly, int eventsNumberOfYears, PublishRestriction restrictionFilter, CancellationToken token)
        {
            _loggingService.Info("CreateFromSolrivoModel, CollectionId: " + collectionId);
            using (var repoSolrivo = new BriefcaseDataRepo("SERVER"))
            {
                var data = repoSolrivo.LoadBriefcaseData(
                    new BriefcaseFilter { CollID = collectionId, MaxImageRank = maxImageRank, RestrictionFilter = restrictionFilter, OpenEventsOnly = openEventsOnly, YearsEvents = eventsNumberOfYears }, isPublicData);

                DbUtils.CreateLocalDatabase(sqliteDbPath, DataSetModelEnum.V5);
                using (var repoLocal = new BriefcaseDataRepoV2(sqliteDbPath, data))
                {
                    // Checked after the file is created, so cancelling here leaves a file with
                    // schema but no data.
                    if (token.IsCancellationRequested)
                        return false;
                    // The logging lambda forwards the repository's progress messages to the info
                    // log.
                    repoLocal.CreateBriefcaseDatabase(_globalsService.IrisDbVersion, isPublicData, s=>_loggingService.Info(s));
                    // This repository reports failures through LastException instead of throwing,
                    // so this check is the only way a write failure becomes a false result.
                    if (repoLocal.LastException != null)
                    {
                        _loggingService.Error(repoLocal.LastException, "CreateFromSolrivoModel error");
                        return false;
                    }

                    // A cancellation during the write returns false even though the data may
                    // already be complete.
                    if (token.IsCancellationRequested)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The "LOCAL" repository writes through the shared SqliteOrmLiteDialectProviderEx
        /// instance, not through a connection of its own. That is why the provider is pointed at
        /// the file right before the write and closed right after it.
        /// </summary>
        private static bool CreateFromIrisModel(string sqliteDbPath, int collectionId, bool isPublicData, int maxImageRank,
            bool openEventsOnly, int eventsNumberOfYears, PublishRestriction restrictionFilter, CancellationToken token)
        {
            using (var serverRepo = new BriefcaseDataRepo("SERVER"))
            {
                var data = serverRepo.LoadBriefcaseData(
                    new BriefcaseFilter { CollID = collectionId, MaxImageRank = maxImageRank, RestrictionFilter = restrictionFilter, OpenEventsOnly = openEventsOnly, YearsEvents = eventsNumberOfYears }, isPublicData);

                using (var localRepo = new BriefcaseDataRepo("LOCAL"))
                {
                    // Creates the V4 schema file before the cancellation check, as in the V5 path.
                    DbUtils.CreateLocalDatabase(sqliteDbPath, DataSetModelEnum.V4);

                    if (token.IsCancellationRequested)
                        return false;
                    
                    // Must precede CreateBriefcaseDatabase; otherwise the data would go to
                    // whatever file the shared provider last pointed at.
                    SqliteOrmLiteDialectProviderEx.Instance.SetNewConnection(sqliteDbPath);
                    localRepo.CreateBriefcaseDatabase(data);
                    SqliteOrmLiteDialectProviderEx.Instance.CloseConnection();
                    
                    if (token.IsCancellationRequested)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The "0.0" case returns true right after the drop, before any cancellation check or row
        /// write. Otherwise it writes a single row that combines the server version, the given
        /// schema label and the running assembly's file version.
        /// </summary>
        private static bool SetDatabaseVersion(string sqliteDbPath, CancellationToken token, 
            string schemaVersion, string irisDbVersion, bool correctItemConditionText = false)
        {
            //update database version number according to server
            using (var db = DbUtils.GetSqliteConnection(sqliteDbPath))
            {
                // Dropping happens after the V4 build has created the table, so version 3 datasets
                // end up with no version table at all.
                if (schemaVersion == "0.0") //version 3 support no databaseVersion table so we want to delete it
                {
                    db.ExecuteSql("DROP TABLE DatabaseVersion;");
                    return true;
                }

                var fv = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // The always-true predicate takes whatever row exists, or null when the table is
                // empty.
                var dbVer = db.Single<DatabaseVersion>(c => true);
                var version = new DatabaseVersion { IrisDbVersion = irisDbVersion };
                // Both branches set the same two fields; a missing row fixes VersionId at 1, an
                // existing row keeps its own, so Save updates it.
                if (dbVer == null)
                {
                    version.VersionId = 1;
                    version.AppManagerVersion = fv.FileVersion;
                    version.SchemaVersion = schemaVersion;
                }
                else
                {
                    version.VersionId = dbVer.VersionId;
                    version.AppManagerVersion = fv.FileVersion;
                    version.SchemaVersion = schemaVersion;
                }

                // A cancellation at this point leaves the table untouched and returns false.
                if (token.IsCancellationRequested)
                    return false;

                // Save inserts or updates by VersionId, so an existing row is overwritten rather
                // than duplicated.
                db.Save(version);

                if (correctItemConditionText)
                    DatabaseVersionRepo.FillItemConditionTextAccordingToVersion(db, version);
            }
            return true;
        }

        /// <summary>
        /// Asks for both V4 and V5 datasets in one request and maps each entry to a view model. The
        /// cloud DatasetUuid becomes FileName, which is the same value DeleteDatasetAsync later
        /// sends back. Service or network exceptions are not caught here.
        /// </summary>
        public async Task<List<ViewModels.CloudDataset>> GetCloudDatasetsAsync(bool isPublic)
        {
            using (var client = new PolicyServiceClient(_globalsService.WebServer.AbsoluteUri))
            {
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, _globalsService);

                var response = await client.SendAsync(new CloudDatasetListV2
                {
                    CustomerUuid = _globalsService.InstitutionGuid.ToString(),
                    Initials = _globalsService.PersInit,
                    IsPublic = isPublic,
                    Version4 = true,
                    Version5 = true
                });

                var datasets = new List<ViewModels.CloudDataset>();
                foreach (var dataset in response.Datasets)
                {
                    datasets.Add(new ViewModels.CloudDataset
                    {
                        UploadedBy = dataset.UploadedBy,
                        DatasetDescription = dataset.DatasetDescription,
                        FileName = dataset.DatasetUuid,
                        UploadedDate = dataset.UploadedUtc,
                        CollectionId = dataset.CollId,
                        ValidUntilUtc = dataset.ValidUntilUtc,
                        IsPublicData = dataset.IsPublic,
                        GardenUrl = dataset.GardenUrl,
                        Notes = dataset.Notes,
                        Group = dataset.Groups,
                        Version = dataset.AppVersion
                    });
                }

                return datasets;
            }
        }

        /// <summary>
        /// Reports the file length first so progress consumers know the total before bytes move.
        /// Metadata is registered only after the upload returns a non-empty name and no
        /// cancellation was requested. A false result after a successful transfer means the blob
        /// exists but the server has no record of it.
        /// </summary>
        public async Task<bool> SendFileToCloudAsync(string path, string description, bool isPublicData, string persInit, DateTime validUntilUtc, string customerUuId, int collectionId, IProgress<StorageProgress> progress, CancellationToken token, string gardenUrl, string appVersion)
        {
            progress.Report(new StorageProgress(new FileInfo(path).Length));
            var fileName = await _cloudService.SendFileToCloud(path, isPublicData, progress, token);
            if (token.IsCancellationRequested || string.IsNullOrEmpty(fileName))
                return false;

            // The file length is read again from disk here, so a file changed during upload would
            // be recorded with its new size.
            bool result = await ProcessFileInTheCloud(fileName, description, isPublicData, persInit, validUntilUtc, customerUuId, collectionId, new FileInfo(path).Length, gardenUrl, appVersion);

            return result;
        }

        /// <summary>
        /// Registers an uploaded blob with the policy service. UploadedUtc is the time of this
        /// call, not of the transfer. AppDbVersion is always sent as "1.0.1", whatever the dataset
        /// model. Only WebServiceException is caught; other exceptions reach SendFileToCloudAsync's
        /// caller.
        /// </summary>
        private async Task<bool> ProcessFileInTheCloud(string fileName, string description, bool isPublic, string persInit, DateTime validUntilUtc, string customerUuId, int collectionId, long fileSize, string gardenUrl, string appVersion)
        {
            try
            {
                PolicyServiceClient client = new PolicyServiceClient(_globalsService.WebServer.AbsoluteUri);

                using (client)
                {
                    ServicesProcedures.SetupProxy(client);
                    ServicesProcedures.SetupCredentials(client, _globalsService);

                    var response = await client.PutAsync(new CloudDatasetUploadV2
                    {
                        CustomerUuId = customerUuId,
                        Initials = _globalsService.PersInit,
                        Metadata = new CloudDataset
                        {
                            DatasetUuid = fileName,
                            UploadedUtc = DateTime.UtcNow,
                            UploadedBy = persInit,
                            DatasetDescription = description,
                            ValidUntilUtc = validUntilUtc,
                            CollId = collectionId,
                            FileSize = fileSize,
                            IsPublic = isPublic,
                            GardenUrl = gardenUrl,
                            LastChangedBy = _globalsService.PersInit,
                            AppDbVersion = "1.0.1",
                            AppVersion = appVersion
                        }
                    });

                    // The server's Result flag is passed through unchanged as the method's
                    // outcome.
                    return response.Result;
                }
            }
            catch (WebServiceException wex)
            {
                _loggingService.Error(wex, "ProcessFileInTheCloud failed");
                LastErrorMessage = wex.Message;
                return false;
            }
        }

        /// <summary>
        /// Every exception is logged and swallowed, so callers cannot tell whether the delete
        /// succeeded. The request identifies the customer by the institution GUID from the globals
        /// service.
        /// </summary>
        public async Task DeleteDatasetAsync(int customerId, int collectionId, string fileName, string initials)
        {
            try
            {
                using (var client = new PolicyServiceClient(_globalsService.WebServer.AbsoluteUri))
                {
                    ServicesProcedures.SetupProxy(client);
                    ServicesProcedures.SetupCredentials(client, _globalsService);

                    var r = await client.SendAsync(new CloudDatasetDeleteV2
                    {
                        CollectionId = collectionId,
                        CustomerUuid = _globalsService.InstitutionGuid.ToString(),
                        FileName = fileName,
                        Initials = initials
                    });
                }
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex, $"Error deleting a dataset: {collectionId}, {fileName}");
            }
        }

        /// <summary>
        /// Sends the full user list for the institution in one request; the response is discarded
        /// and exceptions reach the caller.
        /// </summary>
        public async Task SendUsersToCloudDatabase(List<CustomerUser> users)
        {
            using (var client = new PolicyServiceClient(_globalsService.WebServer.AbsoluteUri))
            {
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, _globalsService);
                var r = await client.SendAsync(new UpdateCustomerUsers
                {
                    InstitutionUuId = _globalsService.InstitutionGuid.ToString(),
                    Users = users
                });
            }
        }

        /// <summary>
        /// Holds the last caught error from Create or ProcessFileInTheCloud. Nothing in this class
        /// clears it, so after a later success it may still hold an older message.
        /// </summary>
        public string LastErrorMessage { get; set; }

        /// <summary>
        /// Asks the service to clean up the institution's cloud datasets; which ones are removed is
        /// decided server-side, and the response is discarded.
        /// </summary>
        public async Task CleanupCloudDataSets()
        {
            using (var client = new PolicyServiceClient(_globalsService.WebServer.AbsoluteUri))
            {
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, _globalsService);
                var res = await client.SendAsync(new Cleanup { CustomerUuId = _globalsService.InstitutionGuid.ToString() });
            }
        }

        /// <summary>
        /// Unlike GetDatabaseVersion, this has no fallback, so a missing table or file surfaces as
        /// an exception. It also leaves the shared provider pointed at this file.
        /// </summary>
        public async Task<DatabaseVersion> GetDatabaseVersionAsync(string sqliteDbPath)
        {
            using (var repoVersion = new DatabaseVersionRepo("LOCAL"))
            {
                SqliteOrmLiteDialectProviderEx.Instance.SetNewConnection(sqliteDbPath);
                return await repoVersion.GetAsync();
            }
        }

        /// <summary>
        /// Any failure, such as a missing file or table, yields a default row with VersionId 1,
        /// schema "1.1" and the running assembly's file version, so callers treat unreadable
        /// datasets as schema "1.1".
        /// </summary>
        public DatabaseVersion GetDatabaseVersion(string sqliteDbPath)
        {
            try
            {
                using (var repoVersion = new DatabaseVersionRepo("LOCAL"))
                {
                    {
                        SqliteOrmLiteDialectProviderEx.Instance.SetNewConnection(sqliteDbPath);
                        return repoVersion.Get();
                    }
                }
            }
            catch
            {
                var fv = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return new DatabaseVersion{VersionId = 1, AppManagerVersion = fv.FileVersion, SchemaVersion = "1.1"};
            }
        }

        /// <summary>
        /// Reads from a connection the caller already opened. An empty table makes First throw,
        /// which also lands in the "1.1" fallback.
        /// </summary>
        public DatabaseVersion GetDatabaseVersion(IDbConnection db)
        {
            try
            {
                return db.Select<DatabaseVersion>().First();
            }
            catch
            {
                var fv = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return new DatabaseVersion { VersionId = 1, AppManagerVersion = fv.FileVersion, SchemaVersion = "1.1" };
            }
        }

        /// <summary>
        /// Combines the temp path with a random name and creates that directory. The caller owns it
        /// and is responsible for deleting it.
        /// </summary>
        public static string GetTemporaryDirectory()
        {
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        /// <summary>
        /// Unlike the other cloud calls, this one uses a caller-supplied base URL and API key
        /// instead of the globals service, so it works for a server other than the configured one.
        /// </summary>
        public async Task SaveNote(string institutionUuid, int collectionId, string note, string baseUrl, string apiKey)
        {
            using (var client = new PolicyServiceClient(baseUrl))
            {
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, apiKey);
                await client.SendAsync(new EditCloudDatasetNotes {InstitutionUuid = institutionUuid, CollId = collectionId, Notes = note});
            }
        }

        /// <summary>
        /// Sends one group label for all given collection IDs and the app version in a single
        /// request, using the same caller-supplied URL and key as SaveNote.
        /// </summary>
        public async Task SaveGroup(string institutionUuid, List<int> collectionIds, string version, string grp, string baseUrl, string apiKey)
        {
            using (var client = new PolicyServiceClient(baseUrl))
            {
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, apiKey);
                await client.SendAsync(new EditCloudDatasetGroup { InstitutionUuid = institutionUuid, CollIds = collectionIds, AppVersion = version, Group = grp});
            }
        }
    }
}
