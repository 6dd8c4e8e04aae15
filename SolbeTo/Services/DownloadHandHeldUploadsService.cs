/*
 * Talks to the application server about handheld uploads: it lists them, downloads an upload's
 * database file from blob storage, deletes uploads, marks them processing or synced, and reads or
 * updates their summaries. Each call opens a fresh service client from the globals and disposes it
 * once the reply is in. Downloads first ask the server for storage credentials, using the V5
 * request type when the Solrivo version service reports version 2, then fetch the blob through
 * CloudService.GetBlob. A local cache keyed by the upload uuid can stand in for storage, and a
 * confirmed delete also removes the cached copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolbeTo.Internal;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.AppServer.ServiceModel.Transfer;
using LorreLio.BusinessLayer.Services;
using Microsoft.WindowsAzure.Storage.Core.Util;
using Newtonsoft.Json;
using ServiceStack;

namespace SolbeTo.Services
{
    public class DownloadHandHeldUploadsService : IDownloadHandHeldUploadsService
    {
        private readonly IGlobalsService _globalsService;
        private readonly ISolrivoVersionService _solrivoVersionService;
        private readonly ILoggingService _loggingService;

        public DownloadHandHeldUploadsService(IGlobalsService globalsService, ISolrivoVersionService solrivoVersionService, ILoggingService loggingService)
        {
            _globalsService = globalsService;
            _solrivoVersionService = solrivoVersionService;
            _loggingService = loggingService;
        }

        /// <summary>
        /// A null or empty user lists the uploads of all users.
        /// </summary>
        public async Task<List<UploadRecord>> GetAvailableFileList(string user, bool processedFiles = false, bool partial = false, bool processing = false)
        {
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                // ReadyRecords is set only when none of the other three kinds is asked for. For
                // example, processedFiles true gives ProcessedRecords only, while all false gives
                // the ready uploads.
                var response = await client.SendAsync(new DataChangesListV4
                {
                    AllUsers = string.IsNullOrEmpty(user),
                    UploadedBy = user,
                    InstitutionUuid = _globalsService.InstitutionGuid.ToString(),
                    ReadyRecords = !processedFiles && !partial && !processing,
                    ProcessedRecords = processedFiles,
                    PartialRecords = partial,
                    ProcessingRecords = processing,
                    Culture = CultureInfo.CurrentUICulture.Name
                });

                // A server error is only logged; the call still returns what Result holds, or an
                // empty list when Result is null.
                if (!string.IsNullOrEmpty(response.Error))
                {
                    _loggingService.Info("GetAvailableFileList error: " + response.Error);
                }

                return (response.Result ?? new List<DataChanges>()).Select(ToUploadRecord).ToList();
            }
        }

        private UploadRecord ToUploadRecord(DataChanges change)
        {
            // Maps the server row to the UploadRecord the pages use. The upload time is turned
            // from UTC into local time, while SyncedUtc is copied unchanged.
            return new UploadRecord
            {
                RecordUuid = change.UploadUuid,
                CollectionId = change.CollId,
                UploadedDateTime = change.UploadedUtc.ToLocalTime(),
                SyncedUtc = change.SyncedUtc,
                SyncedBy = change.SyncedBy,
                ModInit = change.UploadedBy,
                Changes = change.ChangeCount,
                Processed = ReadProcessed(change)
            };
        }

        /// <summary>
        /// Processed holds the JSON list of the records already processed from the upload.
        /// </summary>
        private List<ProcessedRecord> ReadProcessed(DataChanges change)
        {
            // No JSON at all means nothing of the upload has been processed yet.
            if (string.IsNullOrEmpty(change.Processed))
            {
                return new List<ProcessedRecord>();
            }

            try
            {
                // A JSON null literal deserialises to null, so it becomes an empty list too.
                return JsonConvert.DeserializeObject<List<ProcessedRecord>>(change.Processed) ?? new List<ProcessedRecord>();
            }
            catch (JsonException ex)
            {
                // Malformed JSON is logged and read as an empty list rather than failing the whole
                // file list.
                _loggingService.Error(ex, "Processed records of upload " + change.UploadUuid);
                return new List<ProcessedRecord>();
            }
        }

        public async Task<string> Download(UploadRecord record, IProgress<long> progress, CancellationToken token, bool cacheFile = false)
        {
            // Each call without a folder gets a new working temp folder from FileHelpers.
            return await Download(FileHelpers.CreateWorkingTempFolder(), record, progress, token, cacheFile);
        }

        /// <summary>
        /// The file is saved as {RecordUuid}.db3 in workFolder. Returns an empty string when storage
        /// refuses the download.
        /// </summary>
        public async Task<string> Download(string workFolder, UploadRecord record, IProgress<long> progress, CancellationToken token, bool cacheFile = false)
        {
            var fileName = record.RecordUuid + ".db3";
            var path = Path.Combine(workFolder, fileName);

            // The cache is used only when the caller asks for it. A cached copy overwrites any
            // file of the same name in workFolder, and storage is not contacted.
            if (cacheFile && FileHelpers.IsFileCached(fileName))
            {
                _loggingService.Info("Download from cache " + fileName);
                File.Copy(FileHelpers.GetCacheFilePath(fileName), path, true);
                return path;
            }

            // Version 2 of Solrivo selects the V5 storage; any other version selects V4.
            var requestType = await _solrivoVersionService.IsVersion2Async()
                ? FileStorageCredentialsTypeEnum.DownloadV5
                : FileStorageCredentialsTypeEnum.Download;

            FileStorageCredentialsResponse credentials;
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                // The storage file name is the bare uuid, without the .db3 extension used locally.
                credentials = await client.SendAsync(new FileStorageCredentials
                {
                    CustomerUuId = _globalsService.InstitutionGuid.ToString(),
                    FileName = record.RecordUuid,
                    RequestType = requestType
                });
            }

            if (credentials == null || !credentials.Allowed)
            {
                _loggingService.Info($"Download {record.RecordUuid}: storage credentials not allowed");
                return string.Empty;
            }

            var blob = CloudService.GetBlob(credentials);
            // Only the bytes transferred are passed on; with a null progress the reports do
            // nothing.
            var storageProgress = new Progress<StorageProgress>(p => progress?.Report(p.BytesTransferred));
            // FileMode.Create overwrites an earlier file at path. A cancelled token makes the
            // download throw to the caller, since nothing here catches it.
            await blob.DownloadToFileAsync(path, FileMode.Create, null, null, null, storageProgress, token);

            if (cacheFile)
            {
                // The file is cached only after a complete download, so a cancelled or failed one
                // leaves no cache entry.
                FileHelpers.CacheFile(path);
            }

            return path;
        }

        public async Task<bool> DeleteFile(int collectionId, string uploadUuId)
        {
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                var response = await client.SendAsync(new DeleteDataChange
                {
                    CustomerUuId = _globalsService.InstitutionGuid.ToString(),
                    UploadUuid = uploadUuId
                });

                // The cached copy is dropped only when the server confirms the delete, so a failed
                // delete keeps it.
                if (response.Result)
                {
                    FileHelpers.DeleteCachedFile(uploadUuId + ".db3");
                }

                return response.Result;
            }
        }

        public async Task<bool> SendProcessingResult(UploadRecord selection, int collectionId, string jobDetails, bool changeStatusToSynced)
        {
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                // PersInit from the globals goes out as Initials with the job details;
                // changeStatusToSynced decides whether the server also marks the upload synced.
                var response = await client.SendAsync(new InboxProcessedV2
                {
                    CustomerUuId = _globalsService.InstitutionGuid.ToString(),
                    CollectionId = collectionId,
                    Initials = _globalsService.PersInit,
                    UploadUuId = selection.RecordUuid,
                    Job = jobDetails,
                    SetStatusToSynced = changeStatusToSynced
                });

                return response.Result;
            }
        }

        public Task<bool> SetStatusToSynced(UploadRecord record, int collectionId)
        {
            // Sends no job details, only the status change.
            return SendProcessingResult(record, collectionId, string.Empty, true);
        }

        public async Task SetUploadsStatusToProcessing(List<UploadRecord> uploadRecords)
        {
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                // All uuids go in one request; uploads the server does not find are logged, not
                // reported to the caller.
                var response = await client.SendAsync(new DataChangeProcessing
                {
                    CustomerUuId = _globalsService.InstitutionGuid.ToString(),
                    UploadUuIds = uploadRecords.Select(r => r.RecordUuid).ToArray(),
                    Processing = true
                });

                if (response.UploadsNotFound != null && response.UploadsNotFound.Any())
                {
                    _loggingService.Info("SetUploadsStatusToProcessing, not found: " + string.Join(", ", response.UploadsNotFound));
                }
            }
        }

        public async Task<UploadSummary> GetSummary(string recordUuid)
        {
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                var response = await client.SendAsync(new GetDataChangeSummary
                {
                    CustomerUuId = _globalsService.InstitutionGuid.ToString(),
                    UploadUuId = recordUuid
                });

                // GetSummary and UpdateSummary both parse the reply through ReadSummary, so a
                // missing or bad summary gives an empty one.
                return ReadSummary(recordUuid, response.Summary);
            }
        }

        public async Task<UploadSummary> UpdateSummary(string recordUuid, string job)
        {
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                var response = await client.SendAsync(new UpdateDataChangeSummary
                {
                    CustomerUuId = _globalsService.InstitutionGuid.ToString(),
                    UploadUuId = recordUuid,
                    Job = job
                });

                return ReadSummary(recordUuid, response.Summary);
            }
        }

        /// <summary>
        /// The summary text is the upload's UploadSummary as JSON. No summary, or a null list in it,
        /// gives empty lists.
        /// </summary>
        private UploadSummary ReadSummary(string recordUuid, string summary)
        {
            if (string.IsNullOrEmpty(summary))
            {
                return new UploadSummary();
            }

            try
            {
                // Ignoring nulls keeps the list values of a fresh UploadSummary wherever the JSON
                // has null, and a JSON null literal falls back to a new summary.
                return JsonConvert.DeserializeObject<UploadSummary>(summary,
                           new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }) ?? new UploadSummary();
            }
            catch (JsonException ex)
            {
                // Unreadable JSON is logged and an empty summary is returned, so this method never
                // returns null.
                _loggingService.Error(ex, "Summary of upload " + recordUuid);
                return new UploadSummary();
            }
        }
    }
}
