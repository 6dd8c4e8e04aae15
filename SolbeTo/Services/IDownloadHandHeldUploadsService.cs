/*
 * Declares work on uploaded handheld records: listing them for a user with three optional filter
 * flags, downloading one with long-valued progress and cancellation, deleting, posting processing
 * results, changing status, and reading or updating summaries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LorreLio.AppServer.ServiceModel.Transfer;

namespace SolbeTo.Services
{
    public interface IDownloadHandHeldUploadsService
    {
        Task<List<UploadRecord>> GetAvailableFileList(string user, bool processedFiles = false, bool partial = false, bool processing = false);
        /// <summary>
        /// One Download overload names a work folder and the other does not. Both return a string
        /// and default cacheFile to false.
        /// </summary>
        Task<string> Download(UploadRecord record, IProgress<long> progress, CancellationToken token, bool cacheFile = false);
        Task<string> Download(string workFolder, UploadRecord record, IProgress<long> progress, CancellationToken token, bool cacheFile = false);
        Task<bool> DeleteFile(int collectionId, string uploadUuId);
        Task<bool> SendProcessingResult(UploadRecord selection, int collectionId, string jobDetails, bool changeStatusToSynced);
        /// <summary>
        /// Marks the upload Synced once it has been posted to the inbox of the given collection.
        /// </summary>
        Task<bool> SetStatusToSynced(UploadRecord record, int collectionId);

        Task SetUploadsStatusToProcessing(List<UploadRecord> uploadRecords);
        Task<UploadSummary> GetSummary(string recordUuid);
        Task<UploadSummary> UpdateSummary(string recordUuid, string job);
    }
}
