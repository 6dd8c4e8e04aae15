/*
 * Tests the pending-changes pipeline. A handheld SQLite upload is exported to one CSV file per
 * record type, and the cleanup service's steps read those files back against the Iris database.
 * Further tests record a run's end and its failures, and check the command lines built for
 * external tasks. Each instance owns a temp folder and a SQLite Iris database, seeded in the
 * constructor and removed in Dispose. UseIris must run before any export or step that opens
 * "SERVER". MakeUpload builds the upload, and Export runs PendingChangesService over it into the
 * folder. Private static cleanup steps are reached by reflection through Step, and Split applies
 * Windows argument splitting to the generated command lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using CsvHelper;
using Dapper;
using LorreLio.Repositories;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Sqlite;
using SolbeTo.Internal;
using SolbeTo.Services;
using Xunit;

namespace AppManager.Tests
{
    /// <summary>
    /// A handheld upload submitted to Iris: exported to the CSV files, the command lines of the
    /// steps, and the steps this program runs under its command words. There is no SQL Server here:
    /// the Iris database the steps read ("SERVER") is a SQLite file made by the test.
    /// </summary>
    [Collection("LOCAL connection")]
    public class PendingChangesExportTests : IDisposable
    {
        /// <summary>
        /// Made at construction under a GUID name, so instances never share files; Dispose deletes
        /// it recursively.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "appman-csv-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly SQLiteConnection _iris = IrisTestDatabase.Open();
        private readonly RecordingLog _log = new RecordingLog();

        public PendingChangesExportTests()
        {
            // Collection 7, the one the upload's rows use, gets a format whose last part writes
            // item numbers as letters, so item 1 appears as "A".
            _iris.Execute("CREATE TABLE Collection (CollID, AccNoFormat)");
            _iris.Execute("INSERT INTO Collection VALUES (7, '{0}{1}.{2}*{5:A}')");
            // Every Iris item gets number 1 and the full accession number that the upload's task
            // and inspection entries name, so the analysis steps can match those entries.
            _iris.Execute("UPDATE CollItem SET ItemNo = 1, ItemAccNoFull = 'LIV1998.12*A'");
        }

        public void Dispose()
        {
            // The path is read before the connection is disposed, and the file is deleted only
            // after closing, since an open SQLite file can block deletion on Windows.
            var irisPath = _iris.FileName;
            _iris.Dispose();
            File.Delete(irisPath);
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The Iris database as GlobalsService registers it ("SERVER"), here the test's SQLite file.
        /// </summary>
        private void UseIris()
        {
            var factory = new OrmLiteConnectionFactory();
            factory.RegisterConnection("SERVER", "Data Source=" + _iris.FileName, new SqliteOrmLiteDialectProvider());
            // The registration goes through a static entry point, so each test calls this itself
            // before any code that opens "SERVER".
            ConnectionFactory.RegisterFactory(factory);
        }

        /// <summary>
        /// The sample V4 file with a changed accession and image, a new accession, and a new task and
        /// inspection with one new entry each.
        /// </summary>
        private static string MakeUpload()
        {
            // Starts from a fresh copy of the sample V4 briefcase; rows set to UpdateKind 2 become
            // changes, and rows added with negative ids and UpdateKind 1 become new.
            var path = SampleBriefcase.NewV4File();
            using (var db = DbUtils.GetSqliteConnection(path))
            {
                // Every existing accession becomes a change; the sample holds one, object 201.
                db.Execute("UPDATE CollObject SET UpdateKind = 2");
                // The new accession takes id -1 in collection 7, and its AccUuId is read back from
                // the NEWACCESSION file.
                db.Execute("INSERT INTO CollObject (ObjectId, CollID, TaxonId, AccYear, AccNo, AccUuId, UpdateKind) VALUES (-1, 7, 81, '2024', 3, 'acc-new', 1)");
                db.Execute("UPDATE Image SET ItemID = 301, UpdateKind = 2");
                // Event kind 1 gives the new task (-1, Water) and kind 4 gives the new inspection
                // (-2), as the NEWTASK and NEWINSPECTION files show.
                db.Execute("INSERT INTO CollEvent (EventID, EventKind, EventName, UpdateKind) VALUES (-1, 1, 'Water', 1), (-2, 4, 'Survey', 1)");
                // The entry names the full accession number seeded in Iris, which the task-entry
                // analysis later matches.
                db.Execute("INSERT INTO CollEventEntry (EventEntryID, EventID, EntryKind, EntryName, UpdateKind) VALUES (-1, -1, 3, 'LIV1998.12*A', 1)");
                db.Execute("INSERT INTO CollInsp (InspID, EventID, EntryName, UpdateKind) VALUES (-1, -2, 'LIV1998.12*A', 1)");
            }

            return path;
        }

        private List<CsvFileToSubmit> Export(string upload)
        {
            var globals = new GlobalsService(_log) { IrisDbVersion = "1.3.5" };
            // The upload and dialog services take no part in the export.
            var service = new PendingChangesService(null, _log, null, new ExportToCsvService(_log, globals), globals, new ExternalTaskService());
            // A local file is submitted under a stand-in record of collection 1; the file's collection is 7.
            var selection = new UploadRecord { RecordUuid = "rec-1", CollectionId = 1, UploadedDateTime = new DateTime(2024, 3, 5, 10, 0, 0) };
            var units = new List<CsvFileToSubmit>();
            // ExportToCsv adds one unit per written file; its task must end true, and .Result
            // blocks until it does.
            Assert.True(service.ExportToCsv(_folder, selection, new StringBuilder(), units, m => { }, upload, 7, CancellationToken.None).Result);
            return units;
        }

        private static List<T> Read<T>(string path)
        {
            using (var reader = new StreamReader(path))
            using (var csv = new CsvReader(reader))
            {
                // ToList reads every record before the reader and file are disposed; a lazy
                // sequence would be enumerated after the stream had closed.
                return csv.GetRecords<T>().ToList();
            }
        }

        /// <summary>
        /// Single throws unless exactly one unit matches; the trailing underscore keeps "NEWTASK_"
        /// from also matching "NEWTASKENTRY_".
        /// </summary>
        private string PathOf(List<CsvFileToSubmit> units, string prefix) => Path.Combine(_folder, units.Single(u => u.FileName.StartsWith(prefix)).FileName);

        private static object Step(string name, params object[] args)
        {
            // GetMethod returns null for an unknown name, and the invoke then fails; an exception
            // thrown by the step arrives wrapped in TargetInvocationException.
            return typeof(PendingChangesCleanupService).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void UploadIsExportedAndTheNewFilesAreReadBack()
        {
            var upload = MakeUpload();
            UseIris();

            var units = Export(upload);

            // A unit's ErrorReport becomes the failure message when IsValid is false.
            Assert.All(units, u => Assert.True(u.IsValid, u.ErrorReport));
            // The expected types are alphabetical to match OrderBy, so the export's own file order
            // is not checked.
            Assert.Equal(new[] { "ACCESSION", "IMAGE", "NEWACCESSION", "NEWINSPECTION", "NEWINSPECTIONENTRY", "NEWTASK", "NEWTASKENTRY" },
                units.Select(u => SignalRecord.ToRecordType(u.FileName)).OrderBy(t => t));
            // For every unit, IsNew must agree with whether the file name starts with NEW.
            Assert.All(units, u => Assert.Equal(u.FileName.StartsWith("NEW"), u.IsNew));

            var accession = PendingChangesHelper.ExtractSingleAccessionDetails(PathOf(units, "NEWACCESSION_"));
            // The new accession's year, number, uuid and negative id come back from its CSV
            // exactly as MakeUpload inserted them.
            Assert.Equal(new object[] { 2024, 3, "acc-new", -1 }, new object[] { accession.AccYear, accession.AccNo, accession.AccUuId, accession.ObjectId });
            var task = PendingChangesHelper.ExtractSingleEventDetails(PathOf(units, "NEWTASK_"));
            Assert.Equal((-1, "Water"), (task.EventID, task.EventName));
            Assert.Equal(-2, PendingChangesHelper.ExtractSingleEventDetails(PathOf(units, "NEWINSPECTION_")).EventID);
            // The entries of a new event are found by "_eventid<id>." in their file name.
            Assert.Contains("_eventid-1.", units.Single(u => u.IsTaskEntry).FileName);
            // ExtractInspectionEntryDetails also reads task entry files, since both carry EventID.
            Assert.Equal(-1, PendingChangesHelper.ExtractInspectionEntryDetails(PathOf(units, "NEWTASKENTRY_")).Single().EventID);
            Assert.Contains("_eventid-2.", units.Single(u => u.IsInspectionEntry).FileName);
            Assert.Equal(-2, PendingChangesHelper.ExtractInspectionEntryDetails(PathOf(units, "NEWINSPECTIONENTRY_")).Single().EventID);

            var changed = Read<PendingChangesCleanupService.CsvReaderAccessions>(PathOf(units, "ACCESSION_")).Single();
            // The changed accession carries its object id 201 and the record's uuid as ChangeUuId.
            Assert.Equal((201, "rec-1"), (changed.ObjectId, changed.ChangeUuId));
            // The item number is written in the format of the file's collection (letters here).
            var image = Read<PendingChangesCleanupService.CsvReaderImages>(PathOf(units, "IMAGE_")).Single();
            // MakeUpload moved the image to item 301 of object 201.
            Assert.Equal((201, "A"), (image.ObjectID, image.ItemNo));

            File.Delete(upload);
        }

        [Fact]
        public void AnalysisFindsWhatTheImportsWroteInIris()
        {
            var upload = MakeUpload();
            UseIris();
            var units = Export(upload);
            // These rows act as what the imports wrote into Iris: two entries of task -1, only 602
            // naming the seeded accession number, and one inspection entry of event -2.
            _iris.Execute("INSERT INTO CollEventEntry (EventEntryID, EventID, EntryName) VALUES (602, -1, 'LIV1998.12*A'), (603, -1, 'other')");
            _iris.Execute("INSERT INTO CollInsp (InspID, EventID, EntryName) VALUES (702, -2, 'LIV1998.12*A')");
            // The file name carries objectid201 and itemno1, and its one row adds item A for
            // record rec-1.
            var itemFile = Path.Combine(_folder, "NEWITEM_x_objectid201_itemno1.csv");
            File.WriteAllText(itemFile, "Action,ItemNo,ObjectId,ChangeUuId,ExtItemId\r\nAdd,A,201,rec-1,-1\r\n");
            var records = new List<SignalRecord>();

            // The tuple's first value, 40, comes back as the record's JobId; the other steps get
            // 41 to 44 so each record's source is clear.
            Step("AppendItemLines", _iris, 7, itemFile, Path.GetFileName(itemFile), (40, 1), records, "NEWITEM");
            // Entry 603 names another accession, so only 602 yields a record.
            Step("AppendTaskEntryLines", _iris, PathOf(units, "NEWTASKENTRY_"), "t.csv", (41, 1), records);
            Step("AppendInspectionEntryLines", _iris, PathOf(units, "NEWINSPECTIONENTRY_"), "i.csv", (42, 1), records);
            // A task or an inspection whose event Iris does not hold gets no record.
            var eventFile = Path.Combine(_folder, "TASK_x.csv");
            File.WriteAllText(eventFile, "EventID,ChangeUuId\r\n999,rec-1\r\n");
            // Event 999 is not in Iris, so neither call appends a record.
            Step("AppendTaskLines", _iris, eventFile, "TASK_x.csv", (43, 1), records, 7);
            Step("AppendInspectionLines", _iris, eventFile, "TASK_x.csv", (44, 1), records, 7);

            Assert.Equal(new object[] { "NEWITEM", 40, "LIV1998.12*A", "A", "rec-1" },
                new object[] { records[0].Type, records[0].JobId, records[0].ItemAccNoFull, records[0].ItemNo, records[0].ChangeUuid });
            Assert.Equal(("NEWTASKENTRY", 602, -1), (records[1].Type, records[1].EventEntryID, records[1].EventId));
            Assert.Equal(("NEWINSPECTIONENTRY", 702, -2), (records[2].Type, records[2].InspId, records[2].EventId));
            // The three records come from items, task entries and inspection entries; entry 603
            // and both event steps add none.
            Assert.Equal(3, records.Count);
            File.Delete(upload);
        }

        [Fact]
        public void FixOfNewTaskEntriesRewritesTheirFileWithTheEventIdOfIris()
        {
            var upload = MakeUpload();
            UseIris();
            // The export runs first to write the NEWTASKENTRY file whose entries still point at
            // event -1.
            var entryFile = Path.GetFileName(PathOf(Export(upload), "NEWTASKENTRY_"));
            // The file named by the event-id argument holds the id Iris gave the new task, 550
            // here.
            File.WriteAllText(Path.Combine(_folder, "NEWTASK_x.csv.eventid"), "550");

            // The step moves the entries to the new id in the file, then stops where it opens SQL Server.
            Assert.ThrowsAny<Exception>(() => PendingChangesCleanupService.FixNewTaskItems(_folder, "rec-1", entryFile, "-1", "NEWTASK_x.csv.eventid", "7", upload));
            // "SERVER" is registered again before the export service reads Iris.
            UseIris();
            // Rewrites the same entry file for record rec-1 in collection 7 with event id 550; the
            // returned list holds that one path.
            var written = new ExportToCsvService(_log, new GlobalsService(_log)).WriteTasksEntriesForSubmitChanges(upload, _folder, entryFile, "rec-1", true, 7, 550);

            Assert.Equal(new[] { Path.Combine(_folder, entryFile) }, written);
            // The rewritten entry points at event 550 instead of -1.
            Assert.Equal(550, PendingChangesHelper.ExtractInspectionEntryDetails(written.Single()).Single().EventID);
            File.Delete(upload);
        }

        [Fact]
        public void ImagesOfNewItemsHaveTheirOwnFilesNamedForTheItemMatch()
        {
            var upload = MakeUpload();
            using (var db = DbUtils.GetSqliteConnection(upload))
            {
                // New item -1 of object 201 with item number 3, and a new two-byte PNG image
                // attached to it.
                db.Execute("INSERT INTO CollItem (ItemId, ObjectId, ItemNo, UpdateKind) VALUES (-1, 201, 3, 1)");
                db.Execute("INSERT INTO Image (ImageID, ObjectID, ItemID, ImageType, ImageFull, UpdateKind) VALUES (-1, 201, -1, '.png', X'0102', 1)");
            }

            UseIris();
            var images = new ExportToCsvService(_log, new GlobalsService(_log)).WriteImagesToCsvForPendingChanges(upload, _folder, "IMAGE_x", 7, "rec-1");

            // Two images: the changed one from MakeUpload and this new one.
            Assert.Equal(2, images.Count);
            // A unit built from the file name alone parses objectid and itemno back out of it.
            var unit = new CsvFileToSubmit { FileName = Path.GetFileName(images.Single(i => i.isNew).ImagePath) };
            Assert.Equal(("201", "3"), (unit.GetObjectId(), unit.GetItemNo()));
            Assert.Contains("_imageid-1_", unit.FileName);
            // The bytes are written to their own file, named from the prefix, the image, object
            // and item numbers and a trailing -1, with ImageType as the extension.
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(_folder, "IMAGE_x_imageid-1_objectid201_itemno3_-1.png")));
            // The image id goes out both as ImageID and as ExImageId.
            var header = File.ReadLines(images.Single(i => i.isNew).ImagePath).First().Split(',');
            // Only these two header columns end in ImageID or ImageId; a third such column would
            // fail the equality.
            Assert.Equal(new[] { "ImageID", "ExImageId" }, header.Where(h => h.EndsWith("ImageID") || h.EndsWith("ImageId")));
            File.Delete(upload);
        }

        [Fact]
        public void FailedExportStepBecomesAnErrorUnitOnce()
        {
            // An empty SQLite file has no tables, so every export step's query fails with "no such
            // table".
            var notAnUpload = Path.Combine(_folder, "empty.db3");
            SQLiteConnection.CreateFile(notAnUpload);
            UseIris();
            var export = new ExportToCsvService(_log, new GlobalsService(_log));

            var units = new List<CsvFileToSubmit>();
            var service = new PendingChangesService(null, _log, null, export, new GlobalsService(_log), new ExternalTaskService());
            service.ExportToCsv(_folder, new UploadRecord { RecordUuid = "rec-1" }, new StringBuilder(), units, m => { }, notAnUpload, 7, CancellationToken.None).Wait();

            // Each step reports its own error, and no step repeats the one before.
            Assert.Equal(13, units.Count);
            // Every unit carries SQLite's missing-table message.
            Assert.All(units, u => Assert.Contains("no such table", u.Error));
            // LastError is empty after the run, so one step's error is not carried into the next
            // step's report.
            Assert.True(string.IsNullOrEmpty(export.LastError));
            // A direct call returns -1 and leaves the message in LastError.
            Assert.Equal(-1, export.WriteAccessionsToCsv(notAnUpload, Path.Combine(_folder, "a.csv"), WhatToExport.All, 7));
            Assert.Contains("no such table", export.LastError);
        }

        [Fact]
        public void CleanupMarksTheRunFinishedAndRemovesItsFiles()
        {
            var identifier = Guid.NewGuid().ToString();
            // The signal file lives in the lock folder under the run identifier and starts as an
            // empty JSON array.
            var signalFile = Path.Combine(FileHelpers.GetLockFolder(), identifier);
            File.WriteAllText(signalFile, "[]");
            var temp = Directory.CreateDirectory(Path.Combine(_folder, "run")).FullName;
            File.WriteAllText(Path.Combine(temp, "ACCESSION_x.csv"), "a");
            // One cache file for each uuid in the bar-separated list passed to Cleanup, which ends
            // with a bar; both must be gone afterwards.
            var cached = new[] { "rec-a", "rec-b" }.Select(FileHelpers.GetCacheFilePath).ToList();
            cached.ForEach(c => File.WriteAllText(c, "upload"));

            PendingChangesCleanupService.Cleanup(temp, identifier, "rec-a|rec-b|");

            // Cleanup leaves a .finished file beside the signal file, copies the CSVs into the
            // last-upload folder and deletes the working folder.
            Assert.True(File.Exists(signalFile + ".finished"));
            Assert.True(File.Exists(Path.Combine(FileHelpers.GetLastUploadFolder(), "ACCESSION_x.csv")));
            Assert.False(Directory.Exists(temp));
            Assert.DoesNotContain(cached, File.Exists);
            // Both signal files sit in the shared lock folder, so the test removes them itself.
            File.Delete(signalFile);
            File.Delete(signalFile + ".finished");
        }

        [Fact]
        public void FailedImportIsRecordedForItsFile()
        {
            var identifier = Guid.NewGuid().ToString();
            // A header-only import file and its log, which reports an error for -1 and then a
            // stop.
            File.WriteAllText(Path.Combine(_folder, "TASK_x.csv"), "Action,EventID\r\n");
            File.WriteAllText(Path.Combine(_folder, "TASK_x.log"), "Task Information: -1 : Task error.\r\nTask Stop: now\r\n");

            PendingChangesCleanupService.AnalyzeTaskResult(_folder, identifier, "7", "rec-1", "TASK_x.log", "0");

            var signalFile = Path.Combine(FileHelpers.GetLockFolder(), identifier);
            // The step writes a JSON list of SignalRecord to the identifier's signal file, tying
            // the failure to TASK_x.csv, the log name with a .csv extension.
            var record = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SignalRecord>>(File.ReadAllText(signalFile)).Single();
            Assert.Equal(("TASK", "TASK_x.csv", false), (record.Type, record.FileName, record.Succeeded));
            File.Delete(signalFile);
        }

        /// <summary>
        /// Each command line is split as a Windows program splits it, and its arguments land where
        /// App.OnStartup reads them; paths with spaces and a password with a quote stay whole.
        /// </summary>
        [Fact]
        public void CommandLinesCarryTheArgumentsInTheOrderAppReadsThem()
        {
            // Both paths contain spaces, and the folder ends in a backslash, which must survive
            // quoting without escaping the closing quote.
            const string wf = @"C:\Users\Ann Lee\tmp\r 1\";
            const string db = @"C:\Users\Ann Lee\conv.db3";
            var tasks = new ExternalTaskService();
            var lines = new List<string[]>();
            // Each task method hands its ProcessArgs to this callback, and the test keeps the Args
            // line split into arguments.
            void Add(ProcessArgs pa) => lines.Add(Split(pa.Args));

            // PartialSubmission true appears as "1".
            tasks.Analyze(new AnalyzeArgs { WorkingFolder = wf, Identifier = "id", CollectionId = "7", RecordUuId = "rec", LogPath = "a.log", PartialSubmission = true }, Add);
            tasks.FixNewItems(new FixNewItemsArgs { WorkingFolder = wf, Identifier = "id", FileName = "f.csv", ItemNo = "3", OldObjectId = "-1", ObjectIdFileName = "o", CollectionId = "7", SqliteDbPath = db }, Add);
            tasks.FixNewImages(new FixNewImagesArgs { WorkingFolder = wf, Identifier = "id", FileName = "f.csv", CollectionId = "7", ItemNo = "3", OldObjectId = "-1", ObjectIdFileName = "o", ItemIdFileName = "i", SqliteDbPath = db }, Add);
            tasks.FixNewEventEntries(new FixNewEventsEntriesArgs { WorkingFolder = wf, Identifier = "id", FileName = "f.csv", ItemNo = "3", OldObjectId = "-1", ObjectIdFileName = "o", ItemIdFileName = "i", SqliteDbPath = db }, Add);
            tasks.GetNewObjectId(new GetNewObjectIdArgs { WorkingFolder = wf, Identifier = "id", AccUuId = "acc", FileName = "f.csv" }, Add);
            tasks.GetNewItemId(new GetNewIdArgs { WorkingFolder = wf, Identifier = "id", FileName = "f.csv", Collection = "7" }, Add);
            tasks.GetNewEventId(new GetNewIdArgs { WorkingFolder = wf, Identifier = "id", FileName = "f.csv", Collection = "7" }, Add);
            tasks.FixNewInspectionItems(new FixNewInspectionItemArgs { WorkingFolder = wf, Identifier = "id", FileName = "f.csv", OldEventId = "-2", EventIdFileName = "e", CollectionId = "7", SqliteDbPath = db }, Add);
            tasks.FixNewTaskItems(new FixNewTaskItemArgs { WorkingFolder = wf, Identifier = "id", FileName = "f.csv", OldEventId = "-2", EventIdFileName = "e", CollectionId = "7", SqliteDbPath = db }, Add);
            // The scheduler quotes the record uuids itself, because of the "|" between them.
            tasks.Cleanup(new CleanupArgs { WorkingFolder = wf, Identifier = "id", RecordUuIds = "\"a|b\"" }, Add);
            // The password holds a quote and a space; splitting must return it as one argument, so
            // the quote has to be escaped inside a quoted argument.
            tasks.EncryptPassword(new TaskArgs { User = "ann", Password = "p\"w d", LogPath = "e.log" }, Add);
            // ImportTask uses option flags, and AutoCommit true adds "-a" at the end.
            tasks.ImportTask(new TaskArgs { User = "ann", Password = "p\"w d", CollectionId = "7", File = "f.csv", LogPath = "f.log", AutoCommit = true }, Add);

            var expected = new[]
            {
                new[] { "PENDINGCHANGESANALYZE", wf, "id", "7", "rec", "a.log", "1" },
                new[] { "PENDINGCHANGESFIXNEWITEMS", wf, "id", "f.csv", "3", "-1", "o", "7", db },
                new[] { "PENDINGCHANGESFIXNEWIMAGES", wf, "id", "f.csv", "7", "3", "-1", "o", "i", db },
                new[] { "PENDINGCHANGESFIXNEWEVENTENTRIES", wf, "id", "f.csv", "3", "-1", "o", "i", db },
                new[] { "PENDINGCHANGESNEWOBJECTID", wf, "id", "acc", "f.csv" },
                new[] { "PENDINGCHANGESNEWITEMID", wf, "id", "f.csv", "7" },
                new[] { "PENDINGCHANGESNEWEVENTID", wf, "id", "f.csv", "7" },
                new[] { "PENDINGCHANGESFIXNEWINSPECTIONITEMS", wf, "id", "f.csv", "-2", "e", "7", db },
                new[] { "PENDINGCHANGESFIXNEWTASKITEMS", wf, "id", "f.csv", "-2", "e", "7", db },
                new[] { "PENDINGCHANGESCLEANUP", wf, "id", "a|b" },
                new[] { "ENCRYPT", "ann", "p\"w d", "e.log" },
                new[] { "import", "-u", "ann", "-p", "p\"w d", "-c", "7", "-f", "f.csv", "-l", "f.log", "-a" },
            };
            // Lines and their arguments are compared in order, element by element.
            Assert.Equal(expected, lines);
        }

        /// <summary>
        /// The splitting rules of Windows programs: whitespace outside quotes separates, 2n
        /// backslashes before a quote give n and the quote toggles, 2n+1 give n and a literal quote.
        /// </summary>
        private static string[] Split(string commandLine)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            // quoted flips at each unescaped quote; inArg records that an argument has begun, so a
            // bare "" still yields an empty argument.
            bool quoted = false, inArg = false;
            for (var i = 0; i < commandLine.Length; i++)
            {
                var c = commandLine[i];
                // A run of backslashes is counted whole, because its meaning depends on whether a
                // quote follows it.
                if (c == '\\')
                {
                    var n = 0;
                    while (i < commandLine.Length && commandLine[i] == '\\') { n++; i++; }
                    var quote = i < commandLine.Length && commandLine[i] == '"';
                    // Three backslashes then a quote give one backslash and a literal quote; two
                    // then a quote give one backslash, and the quote toggles on the next loop
                    // turn; backslashes not before a quote are all kept.
                    current.Append('\\', quote ? n / 2 : n);
                    // Stepping back lets the for loop's increment land on the character after the
                    // backslashes, including a quote that must still toggle.
                    if (quote && n % 2 == 1) current.Append('"'); else i--;
                    inArg = true;
                }
                else if (c == '"') { quoted = !quoted; inArg = true; }
                else if (c == ' ' && !quoted)
                {
                    // Consecutive spaces add nothing, because inArg is already false after the
                    // first one.
                    if (inArg) args.Add(current.ToString());
                    current.Clear();
                    inArg = false;
                }
                else { current.Append(c); inArg = true; }
            }

            // The last argument has no trailing space to close it.
            if (inArg) args.Add(current.ToString());
            return args.ToArray();
        }
    }
}
