/*
 * Builds local SQLite dataset files from server briefcase data and manages datasets held on a
 * remote web service. Create reads briefcase data through a "SERVER" repository and writes it into
 * a new SQLite database at the given path through a "LOCAL" repository, using the shared dialect
 * provider's connection. SendFileToCloudAsync uploads a file through the cloud service and then
 * registers its metadata with a PUT request, where the container name from the upload becomes the
 * dataset uuid. Each of the other remote calls opens an XmlServiceClient to the globals web
 * server, applies proxy and credentials, and sends one request. Failures caught in Create and in
 * the metadata registration are logged and copied into LastErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IrisAppMan.Internal;
using IrisAppMan.ViewModels;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Services;
using LorreLio.DataLayer.Model;
using LorreLio.Repositories;
using Microsoft.Data.Sqlite;
using Microsoft.WindowsAzure.Storage.Core.Util;
using ServiceStack;
using CloudDataset = LorreLio.AppServer.ServiceModel.DataLayer.CloudDataset;

namespace IrisAppMan.Services {
    public class DatasetServices : IDatasetServices {
        private readonly IGlobalsService _globalsService;
        private readonly ICloudService   _cloudService;
        private readonly ILoggingService _loggingService;

        public DatasetServices(IGlobalsService globalsService, ICloudService cloudService, ILoggingService loggingService){

            _globalsService = globalsService;
            _cloudService = cloudService;
            _loggingService = loggingService;
        }

        /// <summary>
        /// Returns false on cancellation or on a caught database, IO or data error. Cancellation is
        /// checked only between stages, so an in-progress load or write runs to completion first.
        /// </summary>
        public bool Create(string sqliteDbPath, int collectionId, bool isPublicData, int maxImageRank, PublishRestriction restrictionFilter, CancellationToken token){
        
            try {
                using (var serverRepo = new BriefcaseDataRepo("SERVER")){
                    // The server data is loaded completely before any local database work starts,
                    // so a failure here happens before CreateLocalDatabase is called.
                    BriefcaseData briefcaseData = serverRepo.LoadBriefcaseData(new BriefcaseFilter {CollID = collectionId, MaxImageRank = maxImageRank, RestrictionFilter = restrictionFilter}, isPublicData);

                    using (var localRepo = new BriefcaseDataRepo("LOCAL")){
                        DbUtils.CreateLocalDatabase(localRepo, sqliteDbPath);
                        // A cancelled call returns false without removing anything already
                        // prepared at sqliteDbPath.
                        if (token.IsCancellationRequested){
                            return false;
                        }

                        // The dialect provider is a shared instance, so its connection must point
                        // at sqliteDbPath before CreateBriefcaseDatabase writes, and is closed
                        // right after.
                        SqliteOrmLiteDialectProviderEx.Instance.SetNewConnection(sqliteDbPath);
                        localRepo.CreateBriefcaseDatabase(briefcaseData);
                        SqliteOrmLiteDialectProviderEx.Instance.CloseConnection();

                        if (token.IsCancellationRequested){
                            return false;
                        }
                    }
                }
            }
            catch (Exception e) when (e is SqlException || e is SqliteException || e is IOException || e is DataException){
                // Callers read LastErrorMessage after a false return to show why Create failed.
                _loggingService.Error(e, "DatasetServices:Create failed");
                LastErrorMessage = e.Message;
                return false;
            }
            finally{
                //make sure the connection is closed
                SqliteOrmLiteDialectProviderEx.Instance.CloseConnection();
            }

            return true;
        }

        /// <summary>
        /// Exceptions from the request are not caught here. FileName is filled from DatasetUuid
        /// because ProcessFileInTheCloud stores the upload's container name as that uuid.
        /// </summary>
        public async Task<List<ViewModels.CloudDataset>> GetCloudDatasetsAsync(bool isPublic){
            using (var client = new XmlServiceClient(_globalsService.WebServer.AbsoluteUri)){
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, _globalsService);

                var response = await client.SendAsync(new CloudDatasetList {
                    CustomerUuid = _globalsService.InstitutionGuid.ToString(),
                    PersInit     = _globalsService.PersInit,
                    IsPublic     = isPublic
                });

                var list = new List<ViewModels.CloudDataset>();
                foreach (var dataset in response.Datasets){
                    list.Add(
                        new ViewModels.CloudDataset {
                            UploadedBy = dataset.UploadedBy,
                            DatasetDescription = dataset.DatasetDescription,
                            FileName = dataset.DatasetUuid,
                            UploadedDate = dataset.UploadedUtc,
                            CollectionId  =  dataset.CollId,
                            ValidUntilUtc = dataset.ValidUntilUtc,
                            IsPublicData = dataset.IsPublic,
                            GardenUrl = dataset.GardenUrl
                        });
                }
                return list;
            }
        }

        /// <summary>
        /// Before the upload starts, a StorageProgress built from the file's length is reported.
        /// Returns false if the upload is cancelled or yields a null or empty container name.
        /// Otherwise it returns the result of registering the metadata.
        /// </summary>
        public async Task<bool> SendFileToCloudAsync(string path, string description, bool isPublicData, string persInit, DateTime validUntilUtc, string customerUuId, int collectionId, IProgress<StorageProgress> progress, CancellationToken token, string gardenUrl){
            progress.Report(new StorageProgress(new FileInfo(path).Length));

            // The returned container name identifies the uploaded file and is passed on as the
            // dataset uuid.
            var containerName = await _cloudService.SendFileToCloud(path, isPublicData, progress, token);

            if (token.IsCancellationRequested || string.IsNullOrEmpty(containerName)){
                return false;
            }
            // The file length is read again here and stored as the dataset's FileSize.
            return await ProcessFileInTheCloud(containerName, description, isPublicData, persInit, validUntilUtc, customerUuId, collectionId, new FileInfo(path).Length, gardenUrl);
        }

        /// <summary>
        /// Any exception is logged and swallowed, so the caller cannot tell from this method
        /// whether the delete succeeded. CustomerId is taken from the globals service.
        /// </summary>
        public async Task DeleteDatasetAsync(int customerId, int collectionId, string fileName, string persInit){
            try{
                using (var client = new XmlServiceClient(_globalsService.WebServer.AbsoluteUri)){
                    ServicesProcedures.SetupProxy(client);
                    ServicesProcedures.SetupCredentials(client, _globalsService);

                    await client.SendAsync(new CloudDatasetDelete {
                        CollectionId = collectionId,
                        CustomerId   = _globalsService.CustomerId,
                        FileName     = fileName,
                        PersInit     = persInit
                    });
                }
            }
            catch (Exception e){
                _loggingService.Error(e, "Error deleting a dataset: " + collectionId + ", " + fileName);
            }
        }

        /// <summary>
        /// Sends only the collection id and the customer id from globals, with no file name or
        /// initials. Unlike the other overload, exceptions propagate to the caller.
        /// </summary>
        public async Task DeleteDatasetAsync(Collection collection){
            using (var client = new XmlServiceClient(_globalsService.WebServer.AbsoluteUri)){
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, _globalsService);

                await client.SendAsync(new CloudDatasetDelete {
                    CollectionId = collection.CollID,
                    CustomerId = _globalsService.CustomerId,
                });
            }
        }

        /// <summary>
        /// The whole user list is sent in one request, keyed by the institution guid from globals.
        /// </summary>
        public async Task SendUsersToCloudDatabase(List<CustomerUser> users){
            using (var client = new XmlServiceClient(_globalsService.WebServer.AbsoluteUri)){
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, _globalsService);

                await client.SendAsync(new UpdateCustomerUsers {
                    InstitutionUuId = _globalsService.InstitutionGuid.ToString(),
                    Users = users
                });
            }
        }

        /// <summary>
        /// Only the institution guid is sent; the request carries nothing that selects which
        /// datasets are cleaned up.
        /// </summary>
        public async Task CleanupCloudDataSets(){
            using (var client = new XmlServiceClient(_globalsService.WebServer.AbsoluteUri)){
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, _globalsService);

                await client.SendAsync(new Cleanup {
                    CustomerUuId = _globalsService.InstitutionGuid.ToString()
                });
            }
        }

        /// <summary>
        /// Set only when a failure is caught, and never cleared on success, so after a later
        /// successful call it can still hold an earlier message.
        /// </summary>
        public string LastErrorMessage { get; set; }

        /// <summary>
        /// The request's PersInit and LastChangedBy come from the globals service, while UploadedBy
        /// uses the persInit argument. UploadedUtc is stamped with this machine's clock. Only
        /// WebServiceException is caught; any other error propagates.
        /// </summary>
        private async Task<bool> ProcessFileInTheCloud(string fileName, string description, bool isPublic, string persInit, DateTime validUntilUtc, string customerUuId, int collectionId, long fileSize, string gardenUrl){
            try{
                using (var client = new XmlServiceClient(_globalsService.WebServer.AbsoluteUri)){
                    ServicesProcedures.SetupProxy(client);
                    ServicesProcedures.SetupCredentials(client, _globalsService);

                    var request = new CloudDatasetUpload {
                        CustomerUuId = customerUuId,
                        PersInit     = _globalsService.PersInit,
                        Metadata = new CloudDataset {
                            DatasetUuid        = fileName,
                            UploadedUtc        = DateTime.UtcNow,
                            UploadedBy         = persInit,
                            DatasetDescription = description,
                            ValidUntilUtc      = validUntilUtc,
                            CollId             = collectionId,
                            FileSize           = fileSize,
                            IsPublic           = isPublic,
                            GardenUrl          = gardenUrl,
                            LastChangedBy      = _globalsService.PersInit,
                            AppDbVersion       = "1.0.1",
                        },
                    };

                    // The service's Result flag is passed straight back as this method's outcome.
                    var response = await client.PutAsync(request);

                    return response.Result;
                }
            }
            catch (WebServiceException e){
                _loggingService.Error(e, "ProcessFileInTheCloud failed");
                LastErrorMessage = e.Message;
                return false;
            }
        }
        /// <summary>
        /// Each call creates a new directory with a random name under the system temp path. Nothing
        /// here deletes it.
        /// </summary>
        public static string GetTemporaryDirectory(){
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }
    }
}
