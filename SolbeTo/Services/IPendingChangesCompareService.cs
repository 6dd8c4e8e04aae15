/*
 * Declares comparison of a pending data change with current data. It covers loading indexes,
 * downloading a change, reading its records, fetching current and new values for a selected change
 * by DatabaseVersion, deleting records, exporting or reverting one change, and checking changes
 * against the records system database.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TellaZo.DataLayer2.Model;
using SolbeTo.Comparison;
using TellaZo.DataLayer.Model;

namespace SolbeTo.Services
{
    public interface IPendingChangesCompareService
    {
        void LoadIndexes();
        Task<string> DownloadDataChange(string folder, UploadRecord selection, IProgress<long> progress,
            CancellationToken cancellationToken);
        Task<List<PendingChangeType>> GetRecords(string sourceDbFilePath, UploadRecord record);
        Task<List<PendingChangeValue>> GetCurrentValues(PendingChangeType selectedChange, DatabaseVersion databaseVersion);
        Task<List<PendingChangeValue>> GetNewValues(PendingChangeType selectedChange, DatabaseVersion databaseVersion);
        Task DeleteRecords(string databasePath, string recordType, string id);
        void ExportChangeToCsv(PendingChangeType pct);
        /// <summary>
        /// The revert takes the change together with both its current value and its new value.
        /// </summary>
        Task RevertChangeToCurrent(PendingChangeType pct, PendingChangeValue currentValue, PendingChangeValue newValue);
        List<string> GetAccessionsForItems(List<string> itemAccNoFulls);
        void CheckChangesWithRecordsSystemDatabase(List<PendingChangeType> allChanges);
    }
}
