/*
 * Declares CSV export from a database file for one collection: accessions, items, images, events,
 * tasks, and inspection entries. Methods returning an int take a single target path. Methods
 * returning a list take a work folder or path with a file prefix or template and hand back
 * strings. LastError is a settable property beside them.
 */
using System.Collections.Generic;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Image = TellaZo.DataLayer.Model.Image;

namespace SolbeTo.Services
{
    public interface IExportToCsvService
    {
        string LastError { get; set; }
        /// <summary>
        /// The trailing parameters are optional: changeUuId defaults to null, ignoreUpdateKindNone
        /// to false and objectId to 0, so a call can pass only the first four arguments.
        /// </summary>
        int WriteAccessionsToCsv(string dbPath, string csvFilePath, WhatToExport what, int collectionId,
            string changeUuId = null, bool ignoreUpdateKindNone = false, int objectId = 0);
        List<string> WriteNewAccessionsToCsv(string dbPath, string workFolder, string filePrefix, string changeUuId, int collectionId);
        /// <summary>
        /// Takes the same optional tail as the accession export, plus itemNo, which also defaults
        /// to 0.
        /// </summary>
        int WriteItemsToCsv(string dbPath, string csvFilePath, WhatToExport what, int collectionId,
            string changeUuId = null, bool ignoreUpdateKindNone = false, int objectId = 0, int itemNo = 0);
        List<string> WriteNewItemsToCsv(string dbPath, string workFolder, string filePrefix, string changeUuId, int collectionId);

        /// <summary>
        /// The image export has no WhatToExport argument; objectId, itemId and imageId each default
        /// to 0.
        /// </summary>
        int WriteImagesToCsv(string dbPath, string csvFilePath, int collectionId, string changeUuId = null,
            int objectId = 0, int itemId = 0, int imageId = 0);

        /// <summary>
        /// Events take an EventKind, and newInspectionsOnly adds a third optional flag after the
        /// change id and ignoreUpdateKindNone.
        /// </summary>
        int WriteEventsToCsv(string dbPath, string csvFilePath, int collectionId, EventKind eventKind,
            string changeUuId = null, bool ignoreUpdateKindNone = false,  bool newInspectionsOnly = false);
        /// <summary>
        /// Unlike WriteEventsToCsv, this method requires changeUuId.
        /// </summary>
        int WriteEventsToCsvForPendingChanges(string dbPath, string csvFilePath, int collectionId, EventKind eventKind,
            string changeUuId);
        int WriteTasksToCsv(string dbPath, string csvFilePath, int collectionId);
        List<string> WriteNewEventsToCsvForPendingChanges(string dbPath, string workFolder, string filePrefix, EventKind eventKind,
            string changeUuId, int collectionId);
        /// <summary>
        /// The task and inspection entry exports take the folder and the file name as separate
        /// arguments, not one path.
        /// </summary>
        int WriteTasksEntriesToCsv(string dbPath, string csvPath, string csvFileName, int collectionId);
        int WriteInspectionEntriesToCsv(string dbPath, string csvPath, string csvFileName, int collectionId);
        /// <summary>
        /// Each ForSubmitChanges method has two overloads: one with a trailing newEventId and one
        /// without.
        /// </summary>
        List<string> WriteTasksEntriesForSubmitChanges(string dbPath, string csvPath, string csvFileNameTemplate,
            string changeUuId, bool newEntries, int collectionId, int newEventId);
        List<string> WriteInspectionEntriesForSubmitChanges(string dbPath, string csvPath, string csvFileNameTemplate,
            string changeUuId, bool newEntries, int collectionId);
        List<string> WriteInspectionEntriesForSubmitChanges(string dbPath, string csvPath, string csvFileNameTemplate,
            string changeUuId, bool newEntries, int collectionId, int newEventId);
        List<string> WriteTasksEntriesForSubmitChanges(string dbPath, string csvPath, string csvFileNameTemplate,
            string changeUuId, bool newEntries, int collectionId);

        /// <summary>
        /// Each tuple pairs an image path with a new flag: the images of new items wait for the ids
        /// of their item.
        /// </summary>
        List<(string ImagePath, bool isNew)> WriteImagesToCsvForPendingChanges(string dbPath, string workFolder,
            string filePrefix, int collectionId, string changeUuId, int objectId = 0, int itemId = 0);
    }
}
