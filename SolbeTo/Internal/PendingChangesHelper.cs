/*
 * Reads ids from submitted CSV files and looks up the ids the server database gave to rows that a
 * job imported. It rewrites a converted SQLite file so its objects, items, images, events and
 * entries point at those server ids. It also scans a task log for success or error lines and
 * checks credentials through TaskSchedulerService. Each server query opens and disposes its own
 * SqlConnection after passing it to GlobalsService.RegisterServiceStack, and each SQLite method
 * opens its own connection to the file. Some rewrites look up rows by ids that an earlier rewrite
 * set, so the order of calls matters.
 */
using CsvHelper;
using CsvHelper.Configuration;
using LorreLio.BusinessLayer.Post.Pocos;
using LorreLio.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using LorreLio.BusinessLayer.Services;
using CsvHelper.Configuration.Attributes;
using ServiceStack.OrmLite;
using SolbeTo.Services;

namespace SolbeTo.Internal
{
    public static class PendingChangesHelper
    {
        /// <summary>
        /// Binds CSV columns by position rather than header name: AccYear is column 0, AccNo 1,
        /// AccUuId 2 and ObjectId 10, and other columns are ignored.
        /// </summary>
        public class AccessionCsvDetails
        {
            [Index(10)]
            public int ObjectId { get; set; }
            [Index(1)]
            public int AccNo { get; set; }
            [Index(0)]
            public int AccYear { get; set; }
            [Index(2)]
            public string AccUuId { get; set; }
        }

        /// <summary>
        /// Uses CsvHelper's default configuration, so the first row is read as a header and not
        /// returned; the whole file is read into a list before the reader is disposed.
        /// </summary>
        public static List<AccessionCsvDetails> ExtractAccessionDetailsFromCsvFile(string path)
        {
            using (var reader = new StreamReader(path))
            using (var csv = new CsvReader(reader))
                return csv.GetRecords<AccessionCsvDetails>().ToList();
        }


        /// <summary>
        /// Exactly one record is accepted: two or more throw NotSupportedException, and an empty
        /// file makes First throw InvalidOperationException.
        /// </summary>
        public static AccessionCsvDetails ExtractSingleAccessionDetails(string path)
        {
            var records = ExtractAccessionDetailsFromCsvFile(path);

            if (records.Count > 1)
                throw new NotSupportedException("Can only process one new accession per csv file");

            return records.First();
        }

        public class EventCsvDetails
        {
            [Index(0)]
            public int EventID { get; set; }
            [Index(1)]
            public string EventName { get; set; }
        }


        /// <summary>
        /// Applies the same one-record rule as for accessions, mapping only EventID from column 0
        /// and EventName from column 1.
        /// </summary>
        public static EventCsvDetails ExtractSingleEventDetails(string path)
        {
            using (var reader = new StreamReader(path))
            using (var csv = new CsvReader(reader))
            {
                var records = csv.GetRecords<EventCsvDetails>().ToList();
                if (records.Count > 1)
                    throw new NotSupportedException("Can only process one new task per csv file");
                return records.First();
            }
        }

        public class InspectionCsvDetails
        {
            [Index(0)]
            public int EventID { get; set; }
        }

        /// <summary>
        /// Returns the EventID from column 0 of every row, with no limit on the row count.
        /// </summary>
        public static List<InspectionCsvDetails> ExtractInspectionEntryDetails(string path)
        {
            using (var reader = new StreamReader(path))
            using (var csv = new CsvReader(reader))
                return csv.GetRecords<InspectionCsvDetails>().ToList();
        }

        /// <summary>
        /// Returns the CollObject row whose AccUuId matches, mapped to ObjectIdFromJob; the uuid is
        /// bound as a parameter.
        /// </summary>
        public static ObjectIdFromJob GetObjectIdFromAccUuId(string accUuid, string connectionString)
        {
            using (var connection =
                new SqlConnection(connectionString))
            {
                GlobalsService.RegisterServiceStack(connection, connectionString);
                connection.Open();
                var record = connection.Single<ObjectIdFromJob>("SELECT ObjectID FROM CollObject WHERE AccUuId = @accUuid",
                    new { accUuid });
                return record;
            }
        }

        /// <summary>
        /// Returns the full item accession number of the server item with this id, or null when no
        /// row matches, which the ?. guards.
        /// </summary>
        static string GetItemAccNoFull(int itemId, string connectionString)
        {
            using (var connection =
                new SqlConnection(connectionString))
            {
                GlobalsService.RegisterServiceStack(connection, connectionString);
                connection.Open();
                var record = connection.Single<CollItem>(i => i.ItemID == itemId);
                return record?.ItemAccNoFull;
            }
        }

        /// <summary>
        /// Reads the DBVER value from SysConfig on each call; the result is always the inverse of
        /// UseOldItemConditionTypeEnum.
        /// </summary>
        public static bool UseNewItemConditionTypeEnum(IDbConnection db)
        {
            var version = db.Single<SysConfig>(c => c.SysKey == "DBVER");
            return !IrisDatabaseVersions.UseOldItemCondition(version.SysValue);
        }

        public static bool UseOldItemConditionTypeEnum(IDbConnection db)
        {
            var version = db.Single<SysConfig>(c => c.SysKey == "DBVER");
            return IrisDatabaseVersions.UseOldItemCondition(version.SysValue);
        }

        public static bool UseNewRiskFieldsInAssmEntry(IDbConnection db)
        {
            var version = db.Single<SysConfig>(c => c.SysKey == "DBVER");
            return IrisDatabaseVersions.UseNewRiskFieldsInAssmEntry(version.SysValue);
        }

        public static bool Is364Version(IDbConnection db)
        {
            var version = db.Single<SysConfig>(c => c.SysKey == "DBVER");
            return IrisDatabaseVersions.IsVersion3(version.SysValue);
        }

        /// <summary>
        /// Matches imported objects to CollObject by accession year and number. Ordering by JobID
        /// and then ItemID, both descending, picks the highest item id from the newest job imported
        /// from this file name in this collection.
        /// </summary>
        public static int GetLastItemIdFromJob(string collectionId, string fileName, string connectionString)
        {
            using (var connection =
                new SqlConnection(connectionString))
            {
                GlobalsService.RegisterServiceStack(connection, connectionString);
                connection.Open();

                var itemId = connection.Single<int>("SELECT TOP 1 ci.ItemID FROM ExJob ej INNER JOIN ExCollObject eco ON ej.JobID = eco.JobID AND ej.CollID = @collectionId " +
                                    "AND ej.SourceName = @fileName INNER JOIN CollObject co ON co.AccYear = eco.AccYear AND co.AccNo = eco.AccNo INNER JOIN CollItem ci ON co.ObjectID = ci.ObjectID ORDER BY eco.JobID DESC, ci.ItemID DESC",
                                    new { collectionId, fileName });
                return itemId;
            }
        }

        /// <summary>
        /// Matches the newest job's imported events to CollEvent by collection, full event name and
        /// status date; the order is given only by job, not by event.
        /// </summary>
        public static int GetLastEventIdFromJob(string collectionId, string fileName, string connectionString)
        {
            using (var connection =
                new SqlConnection(connectionString))
            {
                GlobalsService.RegisterServiceStack(connection, connectionString);
                connection.Open();

                var eventId = connection.Single<int>("SELECT TOP 1 CollEvent.EventID FROM ExJob ej INNER JOIN ExCollEvent ece ON ej.JobID = ece.JobID AND ej.CollID = @collectionId " +
                                    "AND ej.SourceName = @fileName INNER JOIN CollEvent ON ej.CollID = CollEvent.CollID AND ece.EventNameFull = CollEvent.EventNameFull AND ece.EventStatusDate = CollEvent.EventStatusDate ORDER BY ece.JobID DESC",
                                    new { collectionId, fileName });
                return eventId;
            }
        }

        /// <summary>
        /// Moves the item with this number from the old object id to the new one. For example,
        /// oldObjectId 5, objectId 1203 and itemNo 2 change rows with ObjectID 5 and ItemNo 2 to
        /// ObjectID 1203. The ints are formatted straight into the SQL, and the count of changed
        /// rows is returned.
        /// </summary>
        public static int ReplaceObjectIdInCollItemInConvertedSqliteFile(string workingFolder, int oldObjectId,
            int objectId, int itemNo, string convertedSqliteFileName)
        {
            using (var sqliteConnection = DbUtils.GetSqliteConnection(workingFolder.CombineExt(convertedSqliteFileName)))
            {
                var numRows = sqliteConnection.ExecuteSql(string.Format("UPDATE CollItem SET ObjectID = {0} WHERE ObjectID = {1} AND ItemNo={2}",
                    objectId, oldObjectId, itemNo));
                return numRows;
            }
        }

        /// <summary>
        /// Moves every CollInsp row from the old event id to the new one and returns the row count;
        /// the two methods that follow do the same on CollEvent and CollEventEntry.
        /// </summary>
        public static int ReplaceEventIdInInspectionEntriesInConvertedSqliteFile(string workingFolder, int oldEventId,
            int eventId, string convertedSqliteFileName)
        {
            using (var sqliteConnection = DbUtils.GetSqliteConnection(workingFolder.CombineExt(convertedSqliteFileName)))
            {
                var numRows = sqliteConnection.ExecuteSql(string.Format("UPDATE CollInsp SET EventID = {0} WHERE EventID = {1}",
                    eventId, oldEventId));
                return numRows;
            }
        }

        public static int ReplaceEventIdInCollEventInConvertedSqliteFile(string workingFolder, int oldEventId,
            int eventId, string convertedSqliteFileName)
        {
            using (var sqliteConnection = DbUtils.GetSqliteConnection(workingFolder.CombineExt(convertedSqliteFileName)))
            {
                var numRows = sqliteConnection.ExecuteSql(string.Format("UPDATE CollEvent SET EventID = {0} WHERE EventID = {1}",
                    eventId, oldEventId));
                return numRows;
            }
        }

        public static int ReplaceEventIdInTaskEntriesInConvertedSqliteFile(string workingFolder, int oldEventId,
            int eventId, string convertedSqliteFileName)
        {
            using (var sqliteConnection = DbUtils.GetSqliteConnection(workingFolder.CombineExt(convertedSqliteFileName)))
            {
                var numRows = sqliteConnection.ExecuteSql(string.Format("UPDATE CollEventEntry SET EventID = {0} WHERE EventID = {1}",
                    eventId, oldEventId));
                return numRows;
            }
        }

        /// <summary>
        /// Must run after ReplaceObjectIdInCollItemInConvertedSqliteFile, because the item is
        /// looked up under the new object id, and 0 is returned if none is found. That step changed
        /// only ObjectID, so item.ItemID is still the local id the Image rows carry. Each match
        /// moves the image with imageId from the old ids to objectId and itemId.
        /// </summary>
        public static int ReplaceItemIdInImagesInConvertedSqliteFile(string workingFolder, int oldObjectId,
            int objectId, int itemNo, int itemId, int imageId, string convertedSqliteFileName)
        {
            using (var sqliteConnection = DbUtils.GetSqliteConnection(workingFolder.CombineExt(convertedSqliteFileName)))
            {
                var items = sqliteConnection.Select<CollItem>(p => p.ObjectID == objectId && p.ItemNo == itemNo);
                if (items.Count == 0)
                    return 0;

                var numRows = 0;
                foreach (var item in items)
                    numRows = numRows + sqliteConnection.ExecuteSql(string.Format("UPDATE Image SET ObjectID = {0}, ItemId={1} WHERE ObjectID = {2} AND ItemId={3} AND imageId={4}",
                        objectId, itemId, oldObjectId, item.ItemID, imageId));
                return numRows;
            }
        }

        /// <summary>
        /// For each CollInspApp entry already on newEventId, finds the local item whose ItemUuid
        /// equals the entry's MaterialUuid and fetches the full accession number for that item id
        /// from the server. It writes that number as EntryName on every CollInsp row with that
        /// MaterialUuId, whatever its event. Entries with no matching item are skipped, and the sum
        /// of changed rows is returned.
        /// </summary>
        public static int ReplaceItemIdObjectIdInInspEntriesInConvertedSqliteFile(string workingFolder,
            string convertedSqliteFileName, int newEventId)
        {
            int numRows = 0;
            using (var sqliteConnection = DbUtils.GetSqliteConnection(workingFolder.CombineExt(convertedSqliteFileName)))
            {
                foreach (var entry in sqliteConnection.Select<CollInspApp>(p => p.EventID == newEventId))
                {
                    var newItemId = sqliteConnection.Single<CollItem>(p => p.ItemUuid == entry.MaterialUuid);
                    if (newItemId != null)
                    {
                        // Opens a separate server connection for each entry that has a matching
                        // item.
                        var newItemNo = GetItemAccNoFull(newItemId.ItemID, ServerConnectionStringService.Get());
                        numRows = numRows + sqliteConnection.ExecuteSql("UPDATE CollInsp SET EntryName = @entryName WHERE MaterialUuId = @materialUuid",
                                                                          new { entryName = newItemNo, materialUuid = newItemId.ItemUuid });
                    }
                }
                return numRows;
            }
        }

        /// <summary>
        /// The same update as the inspection variant, on the task entries (CollEventEntry).
        /// </summary>
        public static int ReplaceItemIdObjectIdInTaskEntriesInConvertedSqliteFile(string workingFolder,
            string convertedSqliteFileName, int newEventId)
        {
            int numRows = 0;
            using (var sqliteConnection = DbUtils.GetSqliteConnection(workingFolder.CombineExt(convertedSqliteFileName)))
            {
                // As in the inspection variant, entries must already carry the new event id, so
                // this runs after the event id rewrite.
                foreach (var entry in sqliteConnection.Select<CollEventEntryApp>(p => p.EventID == newEventId))
                {
                    var newItemId = sqliteConnection.Single<CollItem>(p => p.ItemUuid == entry.MaterialUuid);
                    if (newItemId != null)
                    {
                        var newItemNo = GetItemAccNoFull(newItemId.ItemID, ServerConnectionStringService.Get());
                        numRows = numRows + sqliteConnection.ExecuteSql("UPDATE CollEventEntry SET EntryName = @entryName WHERE MaterialUuId = @materialUuid",
                                                                          new { entryName = newItemNo, materialUuid = newItemId.ItemUuid });
                    }
                }
                return numRows;
            }
        }

        /// <summary>
        /// Moves the entries (table CollEventEntry or CollInsp) of one item of a new accession to the
        /// ids Iris gave the accession and the item, with the item's accession number in Iris as their
        /// name. The item is looked up under the new object id, so FixNewItems must have run.
        /// </summary>
        public static int ReplaceItemIdObjectIdInEventEntriesInConvertedSqliteFile(string workingFolder, string entryTable, int oldObjectId,
            int objectId, int itemNo, int itemId, string convertedSqliteFileName)
        {
            using (var sqliteConnection = DbUtils.GetSqliteConnection(workingFolder.CombineExt(convertedSqliteFileName)))
            {
                // Only ObjectID was changed when the item moved, so item.ItemID is still the local
                // id the entries carry, and it serves as oldItemId.
                var item = sqliteConnection.Single<CollItem>(p => p.ObjectID == objectId && p.ItemNo == itemNo);
                if (item == null)
                    return 0;
                // entryTable is inserted into the SQL text while the values are bound as
                // parameters; the full accession number is fetched from the server for itemId.
                return sqliteConnection.ExecuteSql($"UPDATE {entryTable} SET ObjectID = @objectId, ItemID = @itemId, EntryName = @entryName WHERE ObjectID = @oldObjectId AND ItemID = @oldItemId",
                    new { objectId, itemId, entryName = GetItemAccNoFull(itemId, ServerConnectionStringService.Get()), oldObjectId, oldItemId = item.ItemID });
            }
        }

        /// <summary>
        /// Handles two log shapes. When a line says "Task Information: -1 : Task error.", it
        /// returns lines from the first "Task Warning: 1 :" line up to a line starting "Task
        /// Stop:"; if there is no such warning, the second check runs. That check returns lines,
        /// gathered the same way, from the first "Task Error:" line not containing "Task Error: 0".
        /// Both drop unmatched-field warnings and ChangeUuId table header lines, and when neither
        /// shape matches the result is empty.
        /// </summary>
        public static string[] ExtractLogErrors(string logPath)
        {
            var logText = File.ReadAllText(logPath);
            // Splitting on CR and LF separately with empty entries removed drops blank lines, so a
            // CRLF log gives one entry per line.
            var lines = logText.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            if (lines.Any(l => l.Contains("Task Information: -1 : Task error.")))
            {
                var indexOfStartOfError = lines.Select((l, i) => new { l, i })
                    .FirstOrDefault(l => l.l.Contains("Task Warning: 1 :"))?.i;
                if (indexOfStartOfError != null)
                    return lines.Skip(indexOfStartOfError.Value).TakeWhile(t => !t.StartsWith("Task Stop:"))
                        .Where(t => !t.StartsWith("Task Warning: 1 : Unmatched fields:") &&
                                    !t.StartsWith("ChangeUuId | AppEntityUuid |.") && !t.StartsWith("ChangeUuId |.") &&
                                    t != Environment.NewLine && !string.IsNullOrEmpty(t)).ToArray();
            }

            if (lines.Any(l => l.Contains("Task Error:")))
            {
                var indexOfStartOfError = lines.Select((l, i) => new { l, i })
                    .FirstOrDefault(l => l.l.Contains("Task Error:") && !l.l.Contains("Task Error: 0"))?.i;

                if (indexOfStartOfError != null)
                    return lines.Skip(indexOfStartOfError.Value).TakeWhile(t => !t.StartsWith("Task Stop:"))
                        .Where(t => !t.StartsWith("Task Warning: 1 : Unmatched fields:") &&
                                    !t.StartsWith("ChangeUuId | AppEntityUuid |.") && !t.StartsWith("ChangeUuId |.") &&
                                    t != Environment.NewLine && !string.IsNullOrEmpty(t)).ToArray();
            }

            return new string[] { };
        }

        /// <summary>
        /// Servers at schema 441 or later use EncryptPasswordDirect, and older ones use
        /// EncryptPassword when the task scheduler is available. Without the scheduler an older
        /// schema passes unchecked, and only a newer one calls EncryptPasswordDirect. A non-empty
        /// result counts as success.
        /// </summary>
        public static bool TestCredentials(string user, string password, string workingFolder, IGlobalsService globalsService,
            ILoggingService loggingService)
        {
            var useNetwork = IrisDatabaseVersions.IsVersion441OrLater(DatasetServices.GetServerSchemaVersion());

            if (Properties.Settings.Default.TaskSchedulerAvailable)
            {
                var rc = useNetwork ? TaskSchedulerService.EncryptPasswordDirect(
                        user, password, workingFolder,
                        IrisDatabaseVersions.RemoveTrailingDotInEncryptPassword(globalsService.IrisDbVersion),
                        loggingService)
                    : TaskSchedulerService.EncryptPassword(user, password, workingFolder,
                        IrisDatabaseVersions.RemoveTrailingDotInEncryptPassword(globalsService.IrisDbVersion), loggingService);

                return !string.IsNullOrEmpty(rc);
            }
            else
            {
                return !useNetwork ||
                    !string.IsNullOrEmpty(TaskSchedulerService.EncryptPasswordDirect(
                        user, password, workingFolder,
                        IrisDatabaseVersions.RemoveTrailingDotInEncryptPassword(globalsService.IrisDbVersion),
                        loggingService));
            }
        }

        /// <summary>
        /// Returns the collection's AccNoFormat, or null when no collection has that id.
        /// </summary>
        public static string GetAccNoFormat(int collectionId, string connectionString)
        {
            using (var connection =
                new SqlConnection(connectionString))
            {
                GlobalsService.RegisterServiceStack(connection, connectionString);
                connection.Open();
                var record = connection.Single<Collection>(i => i.CollID == collectionId);
                return record?.AccNoFormat;
            }
        }


        /// <summary>
        /// If the log is missing, waits three seconds once, then makes up to four read attempts,
        /// retrying any read that throws, such as on a still missing file. A successful read
        /// returns at once: true if any line holds one of the three success markers, otherwise
        /// false with no retry. After four failed reads the result is false.
        /// </summary>
        public static bool ExtractLogResult(string logPath)
        {
            if (!File.Exists(logPath))
                System.Threading.Thread.Sleep(3000);


            var tries = 1;
            var canTry = true;
            while (canTry)
            {
                try
                {
                    var logText = File.ReadAllText(logPath);
                    var lines = logText.Split(Environment.NewLine.ToCharArray());
                    return lines.Any(l => l.Contains("Task Information: 0 : Task success.")) || lines.Any(l => l.Contains("Task Information: 0 : Task successful.")) ||
                           lines.Any(l => l.Contains("Task Information: 1 : Error rows = 0."));
                }
                catch
                {
                    System.Threading.Thread.Sleep(1000);
                    tries++;
                    // tries goes from 1 to 5 over four failures, so the fourth failure ends the
                    // loop after one last one-second sleep.
                    canTry = tries < 5;
                }
            }
            return false;
        }
    }
}
