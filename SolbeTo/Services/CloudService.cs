using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolbeTo.WebClients;
using TellaZo.DataLayer2.Model;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Core.Util;
using ServiceStack;
using ServiceStack.OrmLite;

namespace SolbeTo.Services
{
    public class CloudService : ICloudService
    {
        private readonly IGlobalsService _globalsService;
        private readonly ILoggingService _loggingService;

        public CloudService(IGlobalsService globalsService, ILoggingService loggingService)
        {
            _globalsService = globalsService;
            _loggingService = loggingService;
        }

        /// <summary>
        /// A dataset file whose version row says schema 2.x is a V5 (Solrivo) dataset and goes to the
        /// V5 storage; every other file is a V4 dataset. An empty result means storage refused it or
        /// the upload was cancelled.
        /// </summary>
        public async Task<string> SendFileToCloud(string path, bool isPublic, IProgress<StorageProgress> progress, CancellationToken token)
        {
            var requestType = IsVersion5Dataset(path) ? FileStorageCredentialsTypeEnum.UploadV5 : FileStorageCredentialsTypeEnum.Upload;
            _loggingService.Info($"SendFileToCloud {Path.GetFileName(path)}, {requestType}");

            var name = await UploadFile(_globalsService, path, requestType, isPublic, progress, token);
            if (string.IsNullOrEmpty(name))
            {
                _loggingService.Info("SendFileToCloud: not uploaded (not allowed or cancelled)");
            }

            return name;
        }

        private static bool IsVersion5Dataset(string path)
        {
            using (var db = DbUtils.GetSqliteConnection(path))
            {
                if (!db.TableExists<DatabaseVersion>()) return false;
                var version = db.Select<DatabaseVersion>().FirstOrDefault();
                return version != null && version.IsVersion2();
            }
        }

        /// <summary>
        /// Asks the server for the blob name and its SAS credentials, then uploads the file to that
        /// blob. Returns the blob name, or an empty string when the server does not allow it or the
        /// upload is cancelled.
        /// </summary>
        internal static async Task<string> UploadFile(IGlobalsService globalsService, string path,
            FileStorageCredentialsTypeEnum requestType, bool isPublic, IProgress<StorageProgress> progress, CancellationToken token)
        {
            FileStorageCredentialsResponse credentials;
            using (var client = new PolicyServiceClient(globalsService.WebServer.AbsoluteUri))
            {
                ServicesProcedures.SetupProxy(client);
                ServicesProcedures.SetupCredentials(client, globalsService);

                credentials = await client.SendAsync(new FileStorageCredentials
                {
                    CustomerUuId = globalsService.InstitutionGuid.ToString(),
                    FileName = Path.GetFileName(path),
                    RequestType = requestType,
                    IsPublic = isPublic
                });
            }

            if (credentials == null || !credentials.Allowed || token.IsCancellationRequested)
            {
                return string.Empty;
            }

            try
            {
                await GetBlob(credentials).UploadFromFileAsync(path, null, null, null, progress, token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return string.Empty;
            }

            return credentials.Name;
        }

        /// <summary>
        /// The response's Uri is the storage container, Name the blob in it and Credentials the SAS
        /// token that grants the requested access.
        /// </summary>
        internal static CloudBlockBlob GetBlob(FileStorageCredentialsResponse credentials)
        {
            var container = new CloudBlobContainer(credentials.Uri, new StorageCredentials(credentials.Credentials));
            return container.GetBlockBlobReference(credentials.Name);
        }
    }
}
