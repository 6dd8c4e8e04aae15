/*
 * Declares submitting pending changes: exporting a selected upload into CSV processing units,
 * starting the processing task, and waiting for external processing to end. The wait takes a
 * cancellable and a message callback. IsCancelled is a settable flag beside the CancellationToken
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SolbeTo.Internal;
using SolbeTo.ViewModels;
using TellaZo.DataLayer.Model;

namespace SolbeTo.Services
{
    public interface IPendingChangesService
    {
        bool IsCancelled { get; set; }
        /// <summary>
        /// Returns a bool synchronously. It takes credentials, a task id, a commit flag, a
        /// partial-submission flag and the isVersion441OrLater flag.
        /// </summary>
        bool StartTaskDirectly(string user, string password, IList<CsvFileToSubmit> processingUnit,
            string workingFolder, bool commitInIris, Guid taskIdentifier, Action<string> updateWaitMessage,
            CancellationToken cancellationToken, bool partialSubmission, bool isVersion441OrLater);

        Task<bool> WaitForExternalProcessingToEnd(Guid processId, List<CsvFileToSubmit> processingUnits, ISCancellable cancellable,
            string workingFolder, Action<string> updateWaitMessage);
        Task<bool> ExportToCsv(string folder, UploadRecord selection, System.Text.StringBuilder summary,
            List<CsvFileToSubmit> processingUnits, Action<string> updateWaitMessage, string convertedFilePath,
            int fileCollectionId, CancellationToken cancellationToken);

    }
}
