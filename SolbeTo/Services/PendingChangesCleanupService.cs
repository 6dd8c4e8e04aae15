/*
 * Runs the steps around submitting pending changes as CSV files. The GetNew* methods read the ids
 * the server assigned for a submitted CSV and store each one as a side file (".objectid",
 * ".itemid" or ".eventid") in the work folder. The Fix* methods read those side files, replace the
 * old local ids in the converted SQLite database and, when any row changed, export the affected
 * CSV again, so a GetNew* call has to have written its file before the matching Fix* call runs.
 * AnalyzeTaskResult checks a job's log and CSV, reads the CSV rows back against the server
 * database, and merges the resulting SignalRecord list as JSON into a signal file named by the
 * identifier in the lock folder. Cleanup then marks the run finished, copies the work files into
 * the last-upload folder and, outside debug mode, deletes the temp folder and the cached record
 * files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using SolbeTo.Internal;
using SolbeTo.Properties;
using TellaZo.DataLayer2.Helpers;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Post.Pocos;
using Newtonsoft.Json;
using NLog;
using Polly;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace SolbeTo.Services
{
    public static partial class PendingChangesCleanupService
    {
        /// <summary>
        /// One NLog logger shared by every static method here; AnalyzeTaskResult also hands it to
        /// UploadJobInformation.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Exporting & CSV Reading

        /// <summary>
        /// Row shape that CsvHelper fills from an accession CSV by matching header names to
        /// property names. AppendAccessionLines uses the ChangeUuId of the first row and the
        /// AccUuId of each row.
        /// </summary>
        public class CsvReaderAccessions
        {
            public int ObjectId { get; set; }
            public string ChangeUuId { get; set; }
            public string AccUuId { get; set; }
        }

        /// <summary>
        /// Row shape of an item CSV. ItemNo holds the item number as text in the collection's
        /// accession format and is turned into an int before it is compared with CollItem rows.
        /// </summary>
        public class CsvReaderItems
        {
            public int ObjectId { get; set; }
            public int ExtItemId { get; set; }
            public string ItemNo { get; set; }
            public string ChangeUuId { get; set; }
        }

        /// <summary>
        /// Row shape of an image CSV. AppendImagesLines looks up the item accession number once per
        /// ObjectID value, so rows that share an ObjectID share that accession number.
        /// </summary>
        public class CsvReaderImages
        {
            public int ExImageId { get; set; }
            public int ObjectID { get; set; }
            public string ItemNo { get; set; }
            public string ChangeUuId { get; set; }
        }

        /// <summary>
        /// Row shape for both task and inspection CSVs; only EventID and ChangeUuId are read. A
        /// negative EventID marks an event that had no server id yet when the CSV was exported.
        /// </summary>
        public class CsvReaderTasks
        {
            public int EventID { get; set; }
            public string ChangeUuId { get; set; }
        }

        /// <summary>
        /// Row shape of a task entry CSV. A negative EntryID marks a new entry, which is then found
        /// by EventID and EntryName instead of by its id.
        /// </summary>
        public class CsvReaderTaskEntries
        {
            public int EntryID { get; set; }
            public int EventID { get; set; }
            public string ChangeUuId { get; set; }
            public string EntryName { get; set; }
            public string EntryKind { get; set; }
        }

        /// <summary>
        /// Row shape of an inspection entry CSV. For a new entry, with a negative InspID,
        /// InspItemAccNo is compared with the EntryName column of CollInsp.
        /// </summary>
        public class CsvReaderInspectionEntries
        {
            public int InspID { get; set; }
            public int EventID { get; set; }
            public string ChangeUuId { get; set; }
            public string InspItemAccNo { get; set; }
        }
        #endregion

        /// <summary>
        /// Moves one new item from its local object id to the id the server assigned, then rewrites
        /// the items CSV for that object and item only. For example, oldObjectId "-1", itemNo "3"
        /// and an id file holding "1234" move item 3 from object -1 to object 1234, and
        /// WriteItemsToCsv then exports the new items filtered to object 1234 and item 3.
        /// </summary>
        public static void FixNewItems(string workFolder, string identifier, string fileName, string itemNo, string oldObjectId, string objectIdFileName, string collectionId, string sqliteDbPath)
        {
            Logger.Info($"{nameof(FixNewItems)}: {oldObjectId} to {objectIdFileName}, {identifier}");
            // The file must already hold the server object id, written by GetNewObjectId; a
            // missing file makes File.ReadAllText throw, and nothing in this method catches it.
            // Convert.ToInt32 parses the text and accepts leading or trailing white space.
            var objectIdFromServer = File.ReadAllText(StringExtensions.CombineExt(workFolder, objectIdFileName));
            
            var updateResult = PendingChangesHelper.ReplaceObjectIdInCollItemInConvertedSqliteFile(workFolder, Convert.ToInt32(oldObjectId), Convert.ToInt32(objectIdFromServer), Convert.ToInt32(itemNo), sqliteDbPath);
            // A result of zero means no row carried the old id, so the CSV on disk is kept as it
            // is and no export services are built.
            if (updateResult == 0) return;

            var logger = new LoggingService();
            var gs = new GlobalsService(logger);
            // The async initialization runs on a thread-pool thread while the caller blocks until
            // it finishes. An exception inside it comes back from Wait wrapped in an
            // AggregateException.
            Task.Run(async () => await gs.Initialize()).Wait();
            var exportToCsvService = new ExportToCsvService(logger, gs);

            // exporting db to csv files
            exportToCsvService.WriteItemsToCsv(sqliteDbPath, StringExtensions.CombineExt(workFolder, fileName), WhatToExport.New, Convert.ToInt32(collectionId), null, false, Convert.ToInt32(objectIdFromServer), Convert.ToInt32(itemNo));
        }

        /// <summary>
        /// Moves a new inspection event to the event id the server assigned. It updates the
        /// inspection entries, then the CollEvent row, then the item and object ids of the
        /// inspection entries, and then rewrites the inspection entries CSV for the new event. The
        /// third update is given only the new event id, so it runs after the two event id
        /// replacements.
        /// </summary>
        public static void FixNewInspectionItems(string workFolder, string identifier, string fileName, string oldEventId, string eventIdFileName, string collectionId, string sqliteDbPath)
        {
            Logger.Info($"{nameof(FixNewInspectionItems)}: {oldEventId} to {eventIdFileName}, {identifier}");
            var eventIdFromServer = File.ReadAllText(StringExtensions.CombineExt(workFolder, eventIdFileName));

            var updateInspectionEntriesResults = PendingChangesHelper.ReplaceEventIdInInspectionEntriesInConvertedSqliteFile(workFolder, Convert.ToInt32(oldEventId), Convert.ToInt32(eventIdFromServer), sqliteDbPath);
            var updateCollEventResults = PendingChangesHelper.ReplaceEventIdInCollEventInConvertedSqliteFile(workFolder, Convert.ToInt32(oldEventId), Convert.ToInt32(eventIdFromServer), sqliteDbPath);
            var updateItemIdObjectIdResults = PendingChangesHelper.ReplaceItemIdObjectIdInInspEntriesInConvertedSqliteFile(workFolder, sqliteDbPath, Convert.ToInt32(eventIdFromServer));
            // The CSV is exported again when at least one of the three updates changed a row; it
            // is skipped only when all three return zero.
            if (updateInspectionEntriesResults == 0 && updateCollEventResults == 0 && updateItemIdObjectIdResults == 0) return;

            var logger = new LoggingService();
            var gs = new GlobalsService(logger);
            Task.Run(async () => await gs.Initialize()).Wait();
            var exportToCsvService = new ExportToCsvService(logger, gs);
            exportToCsvService.WriteInspectionEntriesForSubmitChanges(sqliteDbPath, workFolder, fileName, identifier, true, Convert.ToInt32(collectionId), Convert.ToInt32(eventIdFromServer));
        }

        /// <summary>
        /// Same as FixNewInspectionItems for a task event, with two updates: the task entries and
        /// the CollEvent row move from the old to the new event id, and the task entries CSV is
        /// written again for the new event.
        /// </summary>
        public static void FixNewTaskItems(string workFolder, string identifier, string fileName, string oldEventId, string eventIdFileName, string collectionId, string sqliteDbPath)
        {
            Logger.Info($"{nameof(FixNewTaskItems)}: {oldEventId} to {eventIdFileName}, {identifier}");
            var eventIdFromServer = File.ReadAllText(StringExtensions.CombineExt(workFolder, eventIdFileName));

            var updateTaskEntriesResults = PendingChangesHelper.ReplaceEventIdInTaskEntriesInConvertedSqliteFile(workFolder, Convert.ToInt32(oldEventId), Convert.ToInt32(eventIdFromServer), sqliteDbPath);
            var updateCollEventResults = PendingChangesHelper.ReplaceEventIdInCollEventInConvertedSqliteFile(workFolder, Convert.ToInt32(oldEventId), Convert.ToInt32(eventIdFromServer), sqliteDbPath);
            if (updateTaskEntriesResults == 0 && updateCollEventResults == 0) return;

            var logger = new LoggingService();
            var gs = new GlobalsService(logger);
            Task.Run(async () => await gs.Initialize()).Wait();
            var exportToCsvService = new ExportToCsvService(logger, gs);
            exportToCsvService.WriteTasksEntriesForSubmitChanges(sqliteDbPath, workFolder, fileName, identifier, true, Convert.ToInt32(collectionId), Convert.ToInt32(eventIdFromServer));
        }

        /// <summary>
        /// Moves the images of a new item to the object id and item id the server assigned, each
        /// read from its own id file. It then exports only the image whose id is embedded in
        /// fileName, filtered to the new object and item ids.
        /// </summary>
        public static void FixNewImages(string workFolder, string identifier, string fileName, string collectionId, string itemNo, string oldObjectId, string newObjectIdFileName, string itemIdFileName, string sqliteDbPath)
        {
            Logger.Info($"{nameof(FixNewImages)}: {oldObjectId} to {newObjectIdFileName}, and {itemNo} to {itemIdFileName} {identifier}");
            var objectIdFromServer = File.ReadAllText(StringExtensions.CombineExt(workFolder, newObjectIdFileName));
            var itemIdFromServer = File.ReadAllText(StringExtensions.CombineExt(workFolder, itemIdFileName));
            // The image id comes from the CSV file name itself, so this method only works with
            // file names built with the "_imageid<number>_" part.
            var imageId = ExtractImageId(fileName);
            var updateResult = PendingChangesHelper.ReplaceItemIdInImagesInConvertedSqliteFile(workFolder, Convert.ToInt32(oldObjectId), Convert.ToInt32(objectIdFromServer), Convert.ToInt32(itemNo), Convert.ToInt32(itemIdFromServer), imageId, sqliteDbPath);
            if (updateResult == 0) return;

            var logger = new LoggingService();
            var gs = new GlobalsService(logger);
            Task.Run(async () => await gs.Initialize()).Wait();
            var exportToCsvService = new ExportToCsvService(logger, gs);

            // exporting db to csv files
            exportToCsvService.WriteImagesToCsv(sqliteDbPath, StringExtensions.CombineExt(workFolder, fileName), Convert.ToInt32(collectionId), null, Convert.ToInt32(objectIdFromServer), Convert.ToInt32(itemIdFromServer), imageId);
        }

        /// <summary>
        /// For new entries that refer to an item of a new accession: the entries of that item move to
        /// the object and item ids from the two id files (and to the item's accession number in Iris),
        /// and the entries of the CSV's event are written again under its name.
        /// </summary>
        public static void FixNewEventEntries(string workFolder, string identifier, string fileName, string itemNo, string oldObjectId, string objectIdFileName, string itemIdFileName, string sqliteDbPath)
        {
            Logger.Info($"{nameof(FixNewEventEntries)}: {oldObjectId} to {objectIdFileName}, and {itemNo} to {itemIdFileName} {identifier}");
            var objectIdFromServer = File.ReadAllText(StringExtensions.CombineExt(workFolder, objectIdFileName));
            var itemIdFromServer = File.ReadAllText(StringExtensions.CombineExt(workFolder, itemIdFileName));
            // The CsvFileToSubmit built here serves only to classify the file name. That choice
            // picks the table whose rows are moved (CollInsp or CollEventEntry) and, later, which
            // export method runs.
            var isInspectionEntry = new CsvFileToSubmit { FileName = fileName }.IsInspectionEntry;
            var updateResult = PendingChangesHelper.ReplaceItemIdObjectIdInEventEntriesInConvertedSqliteFile(workFolder, isInspectionEntry ? "CollInsp" : "CollEventEntry", Convert.ToInt32(oldObjectId), Convert.ToInt32(objectIdFromServer), Convert.ToInt32(itemNo), Convert.ToInt32(itemIdFromServer), sqliteDbPath);
            if (updateResult == 0) return;

            // The event id is read from the first row of the CSV in the work folder; a CSV with no
            // rows makes First() throw. The export below then runs with collection id 0 and this
            // event id.
            var eventId = PendingChangesHelper.ExtractInspectionEntryDetails(StringExtensions.CombineExt(workFolder, fileName)).First().EventID;
            var logger = new LoggingService();
            var gs = new GlobalsService(logger);
            Task.Run(async () => await gs.Initialize()).Wait();
            var exportToCsvService = new ExportToCsvService(logger, gs);
            if (isInspectionEntry)
                exportToCsvService.WriteInspectionEntriesForSubmitChanges(sqliteDbPath, workFolder, fileName, identifier, true, 0, eventId);
            else
                exportToCsvService.WriteTasksEntriesForSubmitChanges(sqliteDbPath, workFolder, fileName, identifier, true, 0, eventId);
        }

        /// <summary>
        /// Reads the number between "_imageid" and the next underscore. For example,
        /// "new_imageid42_images.csv" gives a start after "_imageid", an end at the following "_",
        /// and the result 42. Without "_imageid" the search start becomes 7 (-1 + 8), and without a
        /// later underscore Substring gets a negative length and throws.
        /// </summary>
        private static int ExtractImageId(string fileName)
        {
            const string PATTERN = "_imageid";
            var startIndex = fileName.IndexOf(PATTERN, StringComparison.Ordinal) + PATTERN.Length;
            var endIndex = fileName.IndexOf("_", startIndex, StringComparison.Ordinal);
            return Convert.ToInt32(fileName.Substring(startIndex, endIndex - startIndex));
        }

        /// <summary>
        /// Looks up the object on the server by its accession uuid and stores its ObjectID in
        /// "&lt;fileName&gt;.objectid" in the work folder, for FixNewItems, FixNewImages and
        /// FixNewEventEntries to read.
        /// </summary>
        public static void GetNewObjectId(string workFolder, string identifier, string accUuid, string fileName)
        {
            Logger.Info($"{nameof(GetNewObjectId)}: {identifier}");
            var objectFromJob = PendingChangesHelper.GetObjectIdFromAccUuId(accUuid, ServerConnectionStringService.Get());
            File.WriteAllText(StringExtensions.CombineExt(workFolder, fileName) + ".objectid", objectFromJob.ObjectID.ToString());
        }

        /// <summary>
        /// Asks the server for the last item id of the job that processed fileName in this
        /// collection and stores it in "&lt;fileName&gt;.itemid".
        /// </summary>
        public static void GetNewItemId(string workFolder, string identifier, string fileName, string collectionId)
        {
            Logger.Info($"{nameof(GetNewObjectId)}: {identifier}");
            var itemIdSubmitted = PendingChangesHelper.GetLastItemIdFromJob(collectionId, fileName, ServerConnectionStringService.Get());
            File.WriteAllText(StringExtensions.CombineExt(workFolder, fileName) + ".itemid", itemIdSubmitted.ToString());
        }

        /// <summary>
        /// Same as GetNewItemId for events; the id goes to "&lt;fileName&gt;.eventid", which
        /// FixNewTaskItems and FixNewInspectionItems read as eventIdFileName.
        /// </summary>
        public static void GetNewEventId(string workFolder, string identifier, string fileName, string collectionId)
        {
            Logger.Info($"{nameof(GetNewEventId)}: {identifier}");
            var eventIdSubmitted = PendingChangesHelper.GetLastEventIdFromJob(collectionId, fileName, ServerConnectionStringService.Get());
            File.WriteAllText(StringExtensions.CombineExt(workFolder, fileName) + ".eventid", eventIdSubmitted.ToString());
        }

        /// <summary>
        /// Ends a submission run: writes the ".finished" marker, backs up the work files, then
        /// deletes the temp folder and each cached record file unless debug mode is on. recordUuIds
        /// is a "|"-separated list of record uuids. Exceptions raised inside the try block are
        /// logged and never rethrown to the caller.
        /// </summary>
        public static void Cleanup(string tempFolder, string identifier, string recordUuIds)
        {
            Logger.Info($"{nameof(Cleanup)} {tempFolder}, {identifier}, {recordUuIds}");
            try
            {
                //Delay at beginning to make sure em has released its file locks
                Task.Delay(1000).Wait();

                // The signal file is the JSON file that AnalyzeTaskResult writes for this
                // identifier. The empty "<identifier>.finished" file beside it marks the run as
                // complete and is written before the backup starts.
                var signalFile = Path.Combine(FileHelpers.GetLockFolder(), identifier);
                File.WriteAllText($"{signalFile}.finished", string.Empty);

                // The backup copies the signal file itself, so if AnalyzeTaskResult never wrote
                // it, File.Copy throws FileNotFoundException. As an IOException that lands in the
                // first catch, and the deletes below are skipped.
                CreateBackup(tempFolder, signalFile);

                // In debug mode the temp folder and cached files stay on disk, so a run can be
                // inspected afterwards.
                if (!Settings.Default.SettingsDebugMode)
                {
                    if (Directory.Exists(tempFolder))
                        Directory.Delete(tempFolder, true);

                    // Empty segments are dropped, so "a||b|" deletes the cached files of "a" and
                    // "b" only.
                    foreach (var recordUuId in recordUuIds.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                    {
                        FileHelpers.DeleteCachedFile(recordUuId);
                    }

                }
                Logger.Info($"{nameof(Cleanup)} done {tempFolder}, {identifier}");
            }
            catch (IOException)
            {
                // Every IOException from the steps above ends here and is logged at Info level;
                // any step after the failing one does not run.
                Logger.Info($"{nameof(Cleanup)} done but empty temp folder blocked {tempFolder}, {identifier}");
            }
            catch (Exception e)
            {
                Logger.Error(e, $"{nameof(Cleanup)} FAILED {tempFolder}, {identifier}");
            }
        }

        /// <summary>
        /// Keeps only the latest run in the last-upload folder: the old folder is deleted,
        /// recreated, and filled with the signal file and the top-level files of tempFolder. A
        /// failure to delete the old folder is ignored.
        /// </summary>
        private static void CreateBackup(string tempFolder, string signalFile)
        {
            var folder = FileHelpers.GetLastUploadFolder();
            if (Directory.Exists(folder))
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch {}
            }

            Directory.CreateDirectory(folder);
            // This copy does not overwrite, so a signal file with the same name left behind by a
            // failed delete makes it throw IOException.
            File.Copy(signalFile, Path.Combine(folder, Path.GetFileName(signalFile)));
            var files = Directory.GetFiles(tempFolder, "*.*", SearchOption.TopDirectoryOnly);
            foreach (var fileName in files)
            {
                // The target path is built by replacing the tempFolder text in the full path with
                // the backup folder; existing files are overwritten. Subfolders of tempFolder are
                // not copied.
                File.Copy(fileName, fileName.Replace(tempFolder, folder), true);
            }
        }

        /// <summary>
        /// Records the outcome of one submitted CSV. When the log reports success and the CSV
        /// exists, each row is matched against the server database and becomes a successful
        /// SignalRecord that carries the job id and job status. Otherwise a single record with only
        /// the type and file name is added. The records are merged into the identifier's signal
        /// file, and the job information from the work folder is uploaded.
        /// </summary>
        public static void AnalyzeTaskResult(string workFolder, string identifier, string collectionId, string recordUuId, string logFileName, string partialSubmission)
        {
            Logger.Info($"{nameof(AnalyzeTaskResult)} {workFolder}, {identifier}");
            if (!Directory.Exists(workFolder))
            {
                Logger.Info($"Could not find workFolder {workFolder}, id: {identifier}");
                return;
            }
            // This guard only validates the text; the later code converts collectionId again with
            // Convert.ToInt32.
            if (!int.TryParse(collectionId, out var collId))
            {
                Logger.Info($"Could not parse the collection {collectionId}, id: {identifier}");
                return;
            }

            try
            {
                var signalRecords = new List<SignalRecord>();

                // The CSV shares the log's base name, so "job12.log" is paired with "job12.csv" in
                // the same folder.
                var csvFile = Path.GetFileNameWithoutExtension(logFileName) + ".csv";
                var logPath = Path.Combine(workFolder, logFileName);
                var csvPath = Path.Combine(workFolder, csvFile);
                var csvFileExists = File.Exists(csvPath);

                // Without a log nothing is written to the signal file and no job information is
                // uploaded.
                if (!File.Exists(logPath))
                {
                    Logger.Info($"Could not find log {logPath}, id: {identifier}");
                    return;
                }

                var taskResult = PendingChangesHelper.ExtractLogResult(logPath);

                // Both conditions are already computed, so the non-short-circuit & only combines
                // them. Success needs an existing CSV and a log that reports success.
                if (csvFileExists & taskResult)
                {
                    Logger.Info($"{nameof(AnalyzeTaskResult)} task succeeded for {logFileName}");
                    var collectionIdInt = Convert.ToInt32(collectionId);
                    using (var con = new SqlConnection(ServerConnectionStringService.Get()))
                    {
                        con.Open();
                        // Registers the ServiceStack setup on this connection before the OrmLite
                        // queries below use it.
                        GlobalsService.RegisterServiceStack(con, ServerConnectionStringService.Get());

                        // Finds the job by collection and by the CSV file name stored as its
                        // source name; (0, 0) stands for no job and is still copied into every
                        // record.
                        var extractJobIdResult = GetJobIdAndStatus(con, collectionIdInt, csvFile);

                        // The record type comes from the CSV file name. A type that no case
                        // matches adds no records, and the empty list is still merged into the
                        // signal file.
                        var type = SignalRecord.ToRecordType(csvFile);
                        switch (type)
                        {
                            case "ACCESSION":
                            case "NEWACCESSION":
                                AppendAccessionLines(con, csvPath, csvFile, extractJobIdResult, signalRecords, type);
                                break;
                            case "ITEM":
                            case "NEWITEM":
                                AppendItemLines(con, Convert.ToInt32(collectionId), csvPath, csvFile, extractJobIdResult, signalRecords, type);
                                break;
                            case "IMAGE":
                                AppendImagesLines(con, Convert.ToInt32(collectionId), csvPath, csvFile, extractJobIdResult, signalRecords);
                                break;
                            case "TASK":
                            case "NEWTASK":
                                AppendTaskLines(con, csvPath, csvFile, extractJobIdResult, signalRecords, collectionIdInt);
                                break;
                            case "TASKENTRY":
                            case "NEWTASKENTRY":
                                AppendTaskEntryLines(con, csvPath, csvFile, extractJobIdResult, signalRecords);
                                break;
                            case "NEWINSPECTION":
                            case "INSPECTION":
                                AppendInspectionLines(con, csvPath, csvFile, extractJobIdResult, signalRecords, collectionIdInt);
                                break;

                            case "INSPECTIONENTRY":
                            case "NEWINSPECTIONENTRY":
                                AppendInspectionEntryLines(con, csvPath, csvFile, extractJobIdResult, signalRecords);
                                break;

                        }
                    }
                }
                else
                {
                    // A failed task yields one record with only Type and FileName set, so
                    // Succeeded and the ids keep their default values.
                    signalRecords.Add(new SignalRecord {Type = SignalRecord.ToRecordType(csvFile), FileName = csvFile});
                    Logger.Info($"{nameof(AnalyzeTaskResult)} task failed for {logFileName}, taskResult: {taskResult}, csvFile exists {csvFileExists}");
                }

                // The signal file gathers the records of every CSV in the run. An empty file is
                // replaced by this call's list; otherwise the stored JSON list is read, extended
                // with the new records and written back.
                var signalFile = Path.Combine(FileHelpers.GetLockFolder(), identifier);
                if (File.Exists(signalFile))
                {
                    var s = File.ReadAllText(signalFile);
                    if (string.IsNullOrEmpty(s))
                    {
                        File.WriteAllText(signalFile, JsonConvert.SerializeObject(signalRecords));
                    }
                    else
                    {
                        var l = JsonConvert.DeserializeObject<List<SignalRecord>>(s);
                        l.AddRange(signalRecords);
                        File.Delete(signalFile);
                        File.WriteAllText(signalFile, JsonConvert.SerializeObject(l));
                    }
                }
                else
                {
                    File.WriteAllText(signalFile, JsonConvert.SerializeObject(signalRecords));
                }

                var exJobs = PendingChangesPostProcessHelper.GatherJobInformation(workFolder);
                // A partialSubmission value of exactly "1" marks the upload as partial; any other
                // value, null included, counts as a full submission.
                PendingChangesPostProcessHelper.UploadJobInformation(recordUuId, partialSubmission == "1", exJobs, Logger);

                // The whole job log is copied into the application log at Info level.
                Logger.Info(File.ReadAllText(logPath));

                Logger.Info($"{nameof(AnalyzeTaskResult)} DONE, {workFolder}, {identifier}");
            }
            catch (Exception e)
            {
                // Any failure from the signal file merge, the CSV reading or the upload is logged
                // here and not rethrown, so a later CSV of the same run can still be analyzed.
                Logger.Error(e, $"{nameof(AnalyzeTaskResult)} FAILED, {workFolder}, {identifier}");
            }
        }

        #region csv reader accessions

        /// <summary>
        /// Maps to the CollObject table through the OrmLite Alias attribute; only these three
        /// columns are read.
        /// </summary>
        [Alias("CollObject")]
        private class AccessionDetails
        {
            public int ObjectId { get; set; }
            public string AccNoFull { get; set; }
            public string AccUuId { get; set; }
        }

        /// <summary>
        /// Adds one successful record per accession row whose AccUuId exists in CollObject, with
        /// that object's id and full accession number. Rows without a match are skipped, and every
        /// record gets the ChangeUuId of the first row.
        /// </summary>
        private static void AppendAccessionLines(IDbConnection con, string csvPath, string csvFile, (int, int) jobInfo, List<SignalRecord> signalRecords, string srType)
        {
            using (var reader = new StreamReader(csvPath))
            {
                using (var csvReader = new CsvReader(reader))
                {
                    var records = csvReader.GetRecords<CsvReaderAccessions>().ToList();
                    // A CSV with no rows makes First() throw InvalidOperationException before the
                    // length check below is reached. AnalyzeTaskResult catches it, so the signal
                    // file is not updated for that CSV.
                    var changeUuId = records.First().ChangeUuId;
                    var uuIds = records.Select(c => c.AccUuId).ToArray();
                    if (uuIds.Length == 0) return;
                    foreach (var uuId in uuIds)
                    {
                        var detail = con.Single<AccessionDetails>(c => c.AccUuId == uuId);
                        if (detail != null)
                        {
                            var signalRecord = new SignalRecord
                            {
                                Type = srType,
                                FileName = csvFile,
                                JobId = jobInfo.Item1,
                                JobStatus = jobInfo.Item2,
                                ObjectId = detail.ObjectId,
                                AccNoFull = detail.AccNoFull,
                                ChangeUuid = changeUuId,
                                Succeeded = true
                            };
                            signalRecords.Add(signalRecord);
                        }
                    }
                }
            }
        }
        #endregion

        #region csv reader items

        /// <summary>
        /// Adds one record per item row with the full item accession number of the current item of
        /// that number under the object in Iris, null when there is none. Every record gets the
        /// ChangeUuId of the first row.
        /// </summary>
        private static void AppendItemLines(IDbConnection con, int collectionId, string csvPath, string csvFile, (int, int) jobInfo, List<SignalRecord> signalRecords, string srType)
        {
            using (var reader = new StreamReader(csvPath))
            {
                using (var csvReader = new CsvReader(reader))
                {
                    var records = csvReader.GetRecords<CsvReaderItems>().ToList();
                    var changeUuId = records.First().ChangeUuId;
                    // The accession format of the collection is read once for all rows; it is null
                    // when the collection is not found, and that null is passed on to the
                    // conversion.
                    var accNoFormat = con.Single<Collection>(c => c.CollID == collectionId)?.AccNoFormat;
                    foreach (var record in records)
                    {
                        // The CSV holds ItemNo in the collection's accession format.
                        var itemNo = AccNoFormatHelper.ConvertItemNoToInt(accNoFormat, record.ItemNo);
                        // Only the current version of the item row counts; with none,
                        // ItemAccNoFull in the record stays null while the record is still added.
                        var detail = con.Single<CollItemDetails>(c => c.ObjectId == record.ObjectId && c.ItemNo == itemNo && c.IsCurrent);
                        var signalRecord = new SignalRecord
                        {
                            Type = srType,
                            FileName = csvFile,
                            JobId = jobInfo.Item1,
                            JobStatus = jobInfo.Item2,
                            ObjectId = record.ObjectId,
                            ItemNo = record.ItemNo,
                            ItemAccNoFull = detail?.ItemAccNoFull,
                            ChangeUuid = changeUuId,
                            Succeeded = true
                        };
                        signalRecords.Add(signalRecord);
                    }
                }
            }
        }
        #endregion

        #region csv reader images

        /// <summary>
        /// Maps to the CollItem table; both AppendItemLines and AppendImagesLines read it, and only
        /// AppendItemLines filters on IsCurrent.
        /// </summary>
        [Alias("CollItem")]
        private class CollItemDetails
        {
            public int ObjectId { get; set; }
            public int ItemNo { get; set; }
            public string ItemAccNoFull { get; set; }
            public bool IsCurrent { get; set; }
        }
        /// <summary>
        /// Adds one IMAGE record per image row, whatever the type of the CSV. It fills
        /// ItemAccNoFull from a per-object cache, so the first row seen for an ObjectID decides the
        /// accession number for all of that object's rows.
        /// </summary>
        private static void AppendImagesLines(IDbConnection con, int collectionId, string csvPath, string csvFile, (int, int) jobInfo, List<SignalRecord> signalRecords)
        {
            using (var reader = new StreamReader(csvPath))
            {
                using (var csvReader = new CsvReader(reader))
                {
                    var records = csvReader.GetRecords<CsvReaderImages>().ToList();
                    var changeUuId = records.First().ChangeUuId;

                    //New ObjectIDs will be -1 so we just need every ObjectId once since that the accNo is the same for all changed images
                    var dictionary = new Dictionary<int, string>();
                    foreach (var record in records)
                    {
                        if (!dictionary.ContainsKey(record.ObjectID))
                        {
                            // The format is fetched through a separate server call for every
                            // distinct ObjectID, not once per CSV.
                            var accNoFormat = PendingChangesHelper.GetAccNoFormat(collectionId, ServerConnectionStringService.Get());
                            var itemNo = TellaZo.DataLayer2.Helpers.AccNoFormatHelper.ConvertItemNoToInt(accNoFormat, record.ItemNo);
                            // When no CollItem row matches, null is cached for this ObjectID, and
                            // later rows of the same object are not looked up again.
                            var detail = con.Single<CollItemDetails>(c => c.ObjectId == record.ObjectID && c.ItemNo == itemNo);
                            dictionary.Add(record.ObjectID, detail?.ItemAccNoFull);
                        }

                        var signalRecord = new SignalRecord
                        {
                            Type = "IMAGE",
                            FileName = csvFile,
                            JobId = jobInfo.Item1,
                            JobStatus = jobInfo.Item2,
                            ObjectId = record.ObjectID,
                            ItemNo = record.ItemNo,
                            ItemAccNoFull = dictionary[record.ObjectID],
                            ChangeUuid = changeUuId,
                            Succeeded = true
                        };
                        signalRecords.Add(signalRecord);
                    }
                }
            }
        }
        #endregion

        #region csv reader tasks

        /// <summary>
        /// Maps to the CollEvent table; reading only EventID is enough to confirm that an event
        /// exists.
        /// </summary>
        [Alias("CollEvent")]
        private class CollEventDetails
        {
            public int EventID { get; set; }
        }

        /// <summary>
        /// Adds one record per task row whose event exists on the server. Negative ids are resolved
        /// to the newest event that the CSV's job produced in this collection and are typed
        /// NEWTASK; positive ids are typed TASK.
        /// </summary>
        private static void AppendTaskLines(IDbConnection con, string csvPath, string csvFile, (int, int) jobInfo, List<SignalRecord> signalRecords, int collectionId)
        {
            using (var reader = new StreamReader(csvPath))
            {
                using (var csvReader = new CsvReader(reader))
                {
                    var records = csvReader.GetRecords<CsvReaderTasks>().ToList();
                    var changeUuId = records.First().ChangeUuId;
                    // New EventIDs will be -1 so we need to get the current last submitted one from the job instead
                    var eventIds = records.Select(c => c.EventID.ToString()).ToArray();
                    if (eventIds.Length == 0) return;
                    foreach (var eventId in eventIds.Select(i => Convert.ToInt32(i)))
                    {
                        var tryget = eventId < 0;
                        var newEventId = tryget ? GetLastEventIdFromDatabase(con, csvFile, collectionId) : eventId;
                        // The id is checked against CollEvent, and the record takes its EventId
                        // from the row found; an event that Iris does not hold gets no record.
                        var detail = con.Single<CollEventDetails>(c => c.EventID == newEventId);
                        if (detail == null) continue;
                        var signalRecord = new SignalRecord
                        {
                            Type = tryget ? "NEWTASK" : "TASK",
                            FileName = csvFile,
                            JobId = jobInfo.Item1,
                            JobStatus = jobInfo.Item2,
                            EventId = detail.EventID,
                            ChangeUuid = changeUuId,
                            Succeeded = true
                        };
                        signalRecords.Add(signalRecord);
                    }
                }
            }
        }
        #endregion

        #region csv reader task entries

        /// <summary>
        /// Maps to the CollEventEntry table; EntryName is read so that new entries can be matched
        /// by name.
        /// </summary>
        [Alias("CollEventEntry")]
        private class CollEventEntryDetails
        {
            public int EventEntryID { get; set; }
            public int EventID { get; set; }
            public string EntryName { get; set; }
        }

        /// <summary>
        /// Adds one record per task entry row found in Iris. A negative EntryID marks a new entry: it
        /// is the newest entry of its task with the same name, and the type then becomes
        /// NEWTASKENTRY. Rows with no match are skipped.
        /// </summary>
        private static void AppendTaskEntryLines(IDbConnection con, string csvPath, string csvFile, (int, int) jobInfo, List<SignalRecord> signalRecords)
        {
            using (var reader = new StreamReader(csvPath))
            {
                using (var csvReader = new CsvReader(reader))
                {
                    var records = csvReader.GetRecords<CsvReaderTaskEntries>().ToList();
                    var changeUuId = records.First().ChangeUuId;
                    foreach (var record in records)
                    {
                        var tryget = record.EntryID < 0;
                        // For a new entry, every entry of the event with that name is loaded and
                        // the highest EventEntryID wins; a null name in the table matches an empty
                        // EntryName in the CSV. For example, entries 40 and 52 named "Check" on
                        // event 7 give 52 for a CSV row with EntryID -1, EventID 7 and EntryName
                        // "Check".
                        var detail = tryget
                            ? con.Select<CollEventEntryDetails>(c => c.EventID == record.EventID && (c.EntryName ?? string.Empty) == record.EntryName).OrderByDescending(c => c.EventEntryID).FirstOrDefault()
                            : con.Single<CollEventEntryDetails>(c => c.EventEntryID == record.EntryID);
                        if (detail == null) continue;
                        var signalRecord = new SignalRecord
                        {
                            Type = tryget ? "NEWTASKENTRY" : "TASKENTRY",
                            FileName = csvFile,
                            JobId = jobInfo.Item1,
                            JobStatus = jobInfo.Item2,
                            EventId = detail.EventID,
                            EventEntryID = detail.EventEntryID,
                            ChangeUuid = changeUuId,
                            Succeeded = true
                        };
                        signalRecords.Add(signalRecord);
                    }
                }
            }
        }
        #endregion

        #region csv reader inspection

        /// <summary>
        /// Maps to the CollInsp table; its EntryName column is compared with InspItemAccNo from the
        /// CSV.
        /// </summary>
        [Alias("CollInsp")]
        private class CollInspDetails
        {
            public int InspID { get; set; }
            public int EventID { get; set; }
            public string EntryName { get; set; }
        }

        /// <summary>
        /// Same as the task entry case for inspection entries, a new one matched on its item
        /// accession number (InspItemAccNo); negative ids give NEWINSPECTIONENTRY.
        /// </summary>
        private static void AppendInspectionEntryLines(IDbConnection con, string csvPath, string csvFile, (int, int) jobInfo, List<SignalRecord> signalRecords)
        {
            using (var reader = new StreamReader(csvPath))
            {
                using (var csvReader = new CsvReader(reader))
                {
                    var records = csvReader.GetRecords<CsvReaderInspectionEntries>().ToList();
                    var changeUuId = records.First().ChangeUuId;
                    foreach (var record in records)
                    {
                        var tryget = record.InspID < 0;
                        var detail = tryget
                            ? con.Select<CollInspDetails>(c => c.EventID == record.EventID && (c.EntryName ?? string.Empty) == record.InspItemAccNo).OrderByDescending(c => c.InspID).FirstOrDefault()
                            : con.Single<CollInspDetails>(c => c.InspID == record.InspID);
                        if (detail == null) continue;
                        var signalRecord = new SignalRecord
                        {
                            Type = tryget ? "NEWINSPECTIONENTRY" : "INSPECTIONENTRY",
                            FileName = csvFile,
                            JobId = jobInfo.Item1,
                            JobStatus = jobInfo.Item2,
                            EventId = detail.EventID,
                            InspId = detail.InspID,
                            ChangeUuid = changeUuId,
                            Succeeded = true
                        };
                        signalRecords.Add(signalRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as AppendTaskLines for inspection events, reading the same CsvReaderTasks row
        /// shape. Negative ids become NEWINSPECTION records and positive ids INSPECTION records.
        /// </summary>
        private static void AppendInspectionLines(IDbConnection con, string csvPath, string csvFile, (int, int) jobInfo, List<SignalRecord> signalRecords, int collectionId)
        {
            using (var reader = new StreamReader(csvPath))
            {
                using (var csvReader = new CsvReader(reader))
                {
                    var records = csvReader.GetRecords<CsvReaderTasks>().ToList();
                    var changeUuId = records.First().ChangeUuId;
                    // New EventIDs will be -1 so we need to get the current last submitted one from the job instead
                    var eventIds = records.Select(c => c.EventID.ToString()).ToArray();
                    if (eventIds.Length == 0) return;
                    foreach (var eventId in eventIds.Select(i => Convert.ToInt32(i)))
                    {
                        var tryget = eventId < 0;
                        var newEventId = tryget ? GetLastEventIdFromDatabase(con, csvFile, collectionId) : eventId;
                        var detail = con.Single<CollEventDetails>(c => c.EventID == newEventId);
                        if (detail == null) continue;
                        var signalRecord = new SignalRecord
                        {
                            Type = tryget ? "NEWINSPECTION" : "INSPECTION",
                            FileName = csvFile,
                            JobId = jobInfo.Item1,
                            JobStatus = jobInfo.Item2,
                            EventId = detail.EventID,
                            ChangeUuid = changeUuId,
                            Succeeded = true
                        };
                        signalRecords.Add(signalRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the event created by the newest job that processed this CSV in this collection. It
        /// joins the job's ExCollEvent rows to CollEvent rows of the same collection by full event
        /// name and registration date, and takes the first row by descending JobID. It returns null
        /// when nothing matches, and the CollEvent lookup of the caller then finds no row, so that
        /// row is skipped.
        /// </summary>
        private static int? GetLastEventIdFromDatabase(IDbConnection con, string csvFile, int collectionId)
        {
            var line = @"SELECT TOP 1 CollEvent.EventID FROM ExJob ej INNER JOIN ExCollEvent ece ON ej.JobID = ece.JobID AND ej.CollID = @collectionId AND ej.SourceName = @csvFile
                        INNER JOIN CollEvent ON ej.CollID = CollEvent.CollID AND ece.EventNameFull = CollEvent.EventNameFull AND ece.RegDate = CollEvent.RegDate
                        ORDER BY ece.JobID DESC";
            // The anonymous object's property names supply the values of the @collectionId and
            // @csvFile parameters.
            var newEventId = con.Single<EventIdFromJob>(line, new { collectionId, csvFile })?.EventID;
            return newEventId;
        }
        #endregion

        /// <summary>
        /// Returns (JobID, ExJobStatus) of the ExJob row for this collection whose source name is
        /// the CSV file name, or (0, 0) when there is none; callers copy the pair into JobId and
        /// JobStatus of each record.
        /// </summary>
        private static (int, int) GetJobIdAndStatus(SqlConnection con, int collId, string csvFile)
        {
            var job = con.Single<ExJob>(j => j.CollID == collId && j.SourceName == csvFile);
            if (job == null) return (0, 0);
            return (job.JobID, job.ExJobStatus);
        }
    }
}
