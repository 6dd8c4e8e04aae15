/*
 * Every public export takes the same path: Export opens the handheld SQLite file and the "SERVER"
 * database and runs a lambda with both. The lambda reads rows from the handheld file and turns
 * each into an export record carrying its Action text and the change uuid. It filters them through
 * IsSelected and passes them to WriteCsv with a factory for the class map. Static code lists are
 * loaded on the map types before that factory runs. The single-file methods return a row count, or
 * -1 on failure; the per-record methods return the written paths, or an empty list on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using SolbeTo.Services.ExportMaps;
using TellaZo.DataLayer;
using TellaZo.DataLayer2.Helpers;
using LorreLio.BusinessLayer.Post;
using LorreLio.BusinessLayer.Post.Pocos;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using UpdateKindEnum = TellaZo.DataLayer2.UpdateKind;
using ServiceStack;
using ServiceStack.OrmLite;

namespace SolbeTo.Services
{
    /// <summary>
    /// Writes the records of a handheld file (V4, or V1 converted from V5) to the CSV files the Iris
    /// task program imports, through the maps in ExportMaps. The code lists and collection formats
    /// the maps turn ids into come from the Iris database ("SERVER"). Action holds what the handheld
    /// did to the row (Add, Update, Delete, None when untouched).
    /// </summary>
    public class ExportToCsvService : IExportToCsvService
    {
        /// <summary>
        /// Receives every failure caught in Export, with the handheld file path in the message.
        /// </summary>
        private readonly ILoggingService _loggingService;
        /// <summary>
        /// Only its IrisDbVersion is read here, to pick the inspection layout in InspectionMap.
        /// </summary>
        private readonly IGlobalsService _globalsService;

        public ExportToCsvService(ILoggingService loggingService, IGlobalsService globalsService)
        {
            _loggingService = loggingService;
            _globalsService = globalsService;
        }

        /// <summary>
        /// Set to the exception message whenever an export fails; a later successful export does
        /// not clear it.
        /// </summary>
        public string LastError { get; set; }

        public int WriteAccessionsToCsv(string dbPath, string csvFilePath, WhatToExport what, int collectionId,
            string changeUuId = null, bool ignoreUpdateKindNone = false, int objectId = 0)
        {
            // -1 marks failure, while a selection with no rows gives 0 from WriteCsv, so callers
            // can tell an empty export from a failed one.
            return Export(dbPath, -1, (db, server) =>
            {
                // An objectId of 0 keeps every accession; 12 keeps only accession 12.
                var accessions = Accessions(db, changeUuId).Where(a => IsSelected(a.UpdateKind, what, ignoreUpdateKindNone) && (objectId == 0 || a.ObjectId == objectId));
                // The code lists are loaded before the map is created inside WriteCsv, and they
                // load even when no accession is selected.
                CollObjectMap.LoadCodeLists(server);
                return WriteCsv(csvFilePath, accessions.ToList(), () => new CollObjectMap());
            });
        }

        /// <summary>
        /// One file per new accession, "&lt;prefix&gt;_objectid&lt;id&gt;.csv".
        /// </summary>
        public List<string> WriteNewAccessionsToCsv(string dbPath, string workFolder, string filePrefix, string changeUuId, int collectionId)
        {
            return Export(dbPath, new List<string>(), (db, server) =>
            {
                CollObjectMap.LoadCodeLists(server);
                // Example: prefix "C:\in\acc.csv", work folder "W" and object 7 give
                // "W\acc_objectid7.csv", because FileName keeps only the prefix's bare name.
                return Accessions(db, changeUuId).Where(a => IsSelected(a.UpdateKind, WhatToExport.New, true))
                    .Select(a => WriteFile(FileName(workFolder, filePrefix, $"_objectid{a.ObjectId}"), new List<ExportCollObject> { a }, NewRecordMap.Accession))
                    .ToList();
            });
        }

        public int WriteItemsToCsv(string dbPath, string csvFilePath, WhatToExport what, int collectionId,
            string changeUuId = null, bool ignoreUpdateKindNone = false, int objectId = 0, int itemNo = 0)
        {
            return Export(dbPath, -1, (db, server) =>
            {
                // Each of objectId and itemNo narrows the selection only when it is non-zero.
                var items = Items(db, changeUuId).Where(i => IsSelected(i.UpdateKind, what, ignoreUpdateKindNone) && (objectId == 0 || i.ObjectId == objectId) && (itemNo == 0 || i.ItemNo == itemNo));
                // The map is built inside the factory, so the collection id and the server lists
                // are only loaded when there is at least one item.
                return WriteCsv(csvFilePath, items.ToList(), () => ItemMap(server, collectionId));
            });
        }

        /// <summary>
        /// One file per new item, "&lt;prefix&gt;_objectid&lt;object id&gt;_itemno&lt;item no&gt;.csv": the
        /// submission finds the items of an accession and the item of an image by these names.
        /// </summary>
        public List<string> WriteNewItemsToCsv(string dbPath, string workFolder, string filePrefix, string changeUuId, int collectionId)
        {
            return Export(dbPath, new List<string>(), (db, server) =>
            {
                // The selection is materialized once, before any file is written, while the
                // connections are still open.
                var items = Items(db, changeUuId).Where(i => IsSelected(i.UpdateKind, WhatToExport.New, true)).ToList();
                // Each file gets its own ItemMap call, so the collection id is set and the server
                // lists are reloaded once per new item.
                return items.Select(i => WriteFile(FileName(workFolder, filePrefix, $"_objectid{i.ObjectId}_itemno{i.ItemNo}"), new List<ExportCollItem> { i }, () => ItemMap(server, collectionId)))
                    .ToList();
            });
        }

        public int WriteImagesToCsv(string dbPath, string csvFilePath, int collectionId, string changeUuId = null,
            int objectId = 0, int itemId = 0, int imageId = 0)
        {
            return Export(dbPath, -1, (db, server) =>
            {
                // Images are not filtered by what the handheld did: every image matching the
                // non-zero ids is written, untouched ones included.
                var images = db.Select<ImageApp>().Where(i => (objectId == 0 || i.ObjectID == objectId) && (itemId == 0 || i.ItemID == itemId) && (imageId == 0 || i.ImageID == imageId));
                // ToExport runs for each image before WriteCsv counts them, and it writes each
                // picture next to this one CSV, told apart by image id.
                return WriteCsv(csvFilePath, images.Select(i => ToExport(i, db, server, collectionId, changeUuId, csvFilePath)).ToList(), () => new ExportMaps.CollImageMap());
            });
        }

        /// <summary>
        /// One file per changed image, "&lt;prefix&gt;_imageid&lt;id&gt;_objectid&lt;object id&gt;_itemno&lt;item
        /// no&gt;.csv", flagged new when its item is new: those wait for the ids of their item.
        /// </summary>
        public List<(string ImagePath, bool isNew)> WriteImagesToCsvForPendingChanges(string dbPath, string workFolder,
            string filePrefix, int collectionId, string changeUuId, int objectId = 0, int itemId = 0)
        {
            return Export(dbPath, new List<(string, bool)>(), (db, server) =>
            {
                // These ids flag the images whose item only exists on the handheld so far.
                var newItems = db.Select<CollItemApp21>().Where(i => KindOf(i.UpdateKind) == ExUpdKindType.Add).Select(i => i.ItemID).ToList();
                // All with ignoreUpdateKindNone set keeps added, updated and deleted images and
                // drops untouched ones.
                var images = db.Select<ImageApp>().Where(i => IsSelected(i.UpdateKind, WhatToExport.All, true) && (objectId == 0 || i.ObjectID == objectId) && (itemId == 0 || i.ItemID == itemId)).ToList();
                return images.Select(i =>
                {
                    // With no item the number is null and the suffix ends in "_itemno"; for
                    // example, image 5 of object 3 gives "..._imageid5_objectid3_itemno.csv".
                    var path = FileName(workFolder, filePrefix, $"_imageid{i.ImageID}_objectid{i.ObjectID}_itemno{ItemNoOf(i, db, server)}");
                    // The picture is named after this per-image CSV path, so it sits beside its
                    // own file.
                    return (WriteFile(path, new List<ExportImage> { ToExport(i, db, server, collectionId, changeUuId, path) }, () => new ExportMaps.CollImageMap()),
                        i.ItemID.HasValue && newItems.Contains(i.ItemID.Value));
                }).ToList();
            });
        }

        public int WriteEventsToCsv(string dbPath, string csvFilePath, int collectionId, EventKind eventKind,
            string changeUuId = null, bool ignoreUpdateKindNone = false, bool newInspectionsOnly = false)
        {
            // Without newInspectionsOnly, All writes added, changed and, unless
            // ignoreUpdateKindNone is set, untouched events alike.
            return WriteEvents(dbPath, csvFilePath, eventKind, changeUuId, newInspectionsOnly ? WhatToExport.New : WhatToExport.All, ignoreUpdateKindNone);
        }

        public int WriteTasksToCsv(string dbPath, string csvFilePath, int collectionId)
        {
            // Every task event is written, untouched ones included, with no change uuid.
            return WriteEvents(dbPath, csvFilePath, EventKind.Task, null, WhatToExport.All, false);
        }

        public int WriteEventsToCsvForPendingChanges(string dbPath, string csvFilePath, int collectionId, EventKind eventKind,
            string changeUuId)
        {
            // Changes with ignoreUpdateKindNone set keeps only updated and deleted events:
            // IsSelected rejects Add for Changes and None is dropped.
            return WriteEvents(dbPath, csvFilePath, eventKind, changeUuId, WhatToExport.Changes, true);
        }

        /// <summary>
        /// One file per new event, the prefix (a name or a path) followed by "_eventid&lt;id&gt;.csv".
        /// </summary>
        public List<string> WriteNewEventsToCsvForPendingChanges(string dbPath, string workFolder, string filePrefix, EventKind eventKind,
            string changeUuId, int collectionId)
        {
            return Export(dbPath, new List<string>(), (db, server) =>
            {
                CollObjectMap.LoadCodeLists(server);
                // Only events the handheld added (Insert or InsertSaved) get a file.
                return Events(db, eventKind, changeUuId, WhatToExport.New, true)
                    .Select(e => WriteFile(FileName(workFolder, filePrefix, $"_eventid{e.EventID}"), new List<ExportCollEvent> { e }, NewRecordMap.Event))
                    .ToList();
            });
        }

        public int WriteTasksEntriesToCsv(string dbPath, string csvPath, string csvFileName, int collectionId)
        {
            return Export(dbPath, -1, (db, server) =>
                WriteCsv(Path.Combine(csvPath, csvFileName), TaskEntries(db, null, WhatToExport.All, false), () => new ExportMaps.CollEventEntryMap()));
        }

        public int WriteInspectionEntriesToCsv(string dbPath, string csvPath, string csvFileName, int collectionId)
        {
            // Unlike the task entries, the inspection map is chosen and its code lists are read
            // here, before WriteCsv sees whether there are entries.
            return Export(dbPath, -1, (db, server) =>
                WriteCsv(Path.Combine(csvPath, csvFileName), InspectionEntries(db, null, WhatToExport.All, false), InspectionMap(server)));
        }

        public List<string> WriteTasksEntriesForSubmitChanges(string dbPath, string csvPath, string csvFileNameTemplate,
            string changeUuId, bool newEntries, int collectionId, int newEventId)
        {
            // newEntries chooses between added entries and updated or deleted ones; untouched
            // entries are never written here.
            return Export(dbPath, new List<string>(), (db, server) =>
                WriteEntries(TaskEntries(db, changeUuId, newEntries ? WhatToExport.New : WhatToExport.Changes, true), e => e.EventID,
                    csvPath, csvFileNameTemplate, newEntries, newEventId, () => new ExportMaps.CollEventEntryMap()));
        }

        public List<string> WriteTasksEntriesForSubmitChanges(string dbPath, string csvPath, string csvFileNameTemplate,
            string changeUuId, bool newEntries, int collectionId)
        {
            // A newEventId of 0 keeps the entries of every event.
            return WriteTasksEntriesForSubmitChanges(dbPath, csvPath, csvFileNameTemplate, changeUuId, newEntries, collectionId, 0);
        }

        public List<string> WriteInspectionEntriesForSubmitChanges(string dbPath, string csvPath, string csvFileNameTemplate,
            string changeUuId, bool newEntries, int collectionId, int newEventId)
        {
            return Export(dbPath, new List<string>(), (db, server) =>
                WriteEntries(InspectionEntries(db, changeUuId, newEntries ? WhatToExport.New : WhatToExport.Changes, true), e => e.EventID,
                    csvPath, csvFileNameTemplate, newEntries, newEventId, InspectionMap(server)));
        }

        public List<string> WriteInspectionEntriesForSubmitChanges(string dbPath, string csvPath, string csvFileNameTemplate,
            string changeUuId, bool newEntries, int collectionId)
        {
            return WriteInspectionEntriesForSubmitChanges(dbPath, csvPath, csvFileNameTemplate, changeUuId, newEntries, collectionId, 0);
        }

        /// <summary>
        /// Opens the handheld file and the Iris database for one export. A failure is logged, kept in
        /// LastError and gives the failed value (-1 or an empty list).
        /// </summary>
        private T Export<T>(string dbPath, T failed, Func<IDbConnection, IDbConnection, T> export)
        {
            try
            {
                // Both connections are disposed when the lambda returns, which is why every lambda
                // materializes its records with ToList before returning.
                using (var db = DbUtils.GetSqliteConnection(dbPath))
                using (var server = ConnectionFactory.Open("SERVER"))
                {
                    // Exceptions from the lambda, including file writes, are caught below.
                    return export(db, server);
                }
            }
            catch (Exception e)
            {
                _loggingService.Error(e, $"Export to CSV of {dbPath} failed");
                LastError = e.Message;
                // Files written before the failure stay on disk.
                return failed;
            }
        }

        /// <summary>
        /// A row the handheld added (InsertSaved too, a new child saved on its own) is new, one it
        /// updated or deleted is a change. The other kinds (None, ParentNone, Locked) mark rows it did
        /// not touch, which ignoreUpdateKindNone leaves out.
        /// </summary>
        private static bool IsSelected(int? updateKind, WhatToExport what, bool ignoreUpdateKindNone)
        {
            // Example: New with an Update row gives false, because (true) == (false) fails.
            // Changes with a Delete row gives true. Changes with a None row is also true unless
            // ignoreUpdateKindNone is set.
            var action = KindOf(updateKind);
            if (ignoreUpdateKindNone && action == ExUpdKindType.None)
                return false;
            return what == WhatToExport.All || (what == WhatToExport.New) == (action == ExUpdKindType.Add);
        }

        private static ExUpdKindType KindOf(int? updateKind)
        {
            // A null kind is treated as the value 0 and goes through the same switch.
            switch ((UpdateKindEnum) (updateKind ?? 0))
            {
                case UpdateKindEnum.Insert:
                case UpdateKindEnum.InsertSaved:
                    return ExUpdKindType.Add;
                case UpdateKindEnum.Update:
                    return ExUpdKindType.Update;
                case UpdateKindEnum.Delete:
                    return ExUpdKindType.Delete;
                // Any other value, including one outside the enum, counts as untouched.
                default:
                    return ExUpdKindType.None;
            }
        }

        /// <summary>
        /// The Action column holds the enum name: "Add", "Update", "Delete" or "None".
        /// </summary>
        private static string ActionOf(int? updateKind) => KindOf(updateKind).ToString();

        private static string FileName(string workFolder, string filePrefix, string suffix)
        {
            // Any folder and extension in the prefix are dropped, so the file always lands in
            // workFolder with ".csv".
            return Path.Combine(workFolder, Path.GetFileNameWithoutExtension(filePrefix) + suffix + ".csv");
        }

        /// <summary>
        /// Nothing is written when there are no records, so the map (which may read Iris) is not built.
        /// </summary>
        private static int WriteCsv<T>(string csvFilePath, List<T> records, Func<ClassMap> map)
        {
            if (records.Count == 0)
                return 0;

            // An existing file at the path is overwritten.
            using (var writer = new StreamWriter(csvFilePath))
            using (var csv = new CsvWriter(writer))
            {
                // The map factory only runs here, after the empty check, so code lists it reads
                // are not loaded for an empty export.
                csv.Configuration.RegisterClassMap(map());
                csv.WriteRecords(records);
            }

            return records.Count;
        }

        private static string WriteFile<T>(string csvFilePath, List<T> records, Func<ClassMap> map)
        {
            WriteCsv(csvFilePath, records, map);
            return csvFilePath;
        }

        /// <summary>
        /// One file per event, the "#GUID#" of the template replaced by a new guid and
        /// "_eventid&lt;id&gt;"; new entries are laid out for reading back. With a newEventId only the
        /// entries of that event are written, to the template name itself when it has no "#GUID#".
        /// </summary>
        private static List<string> WriteEntries<T>(List<T> entries, Func<T, int> eventIdOf, string csvPath, string template, bool newEntries,
            int newEventId, Func<ClassMap> map)
        {
            // Example: template "ent_#GUID#.csv" with entries of events 4, 4 and 9 gives
            // "ent_<guid>_eventid4.csv" with two rows and "ent_<guid>_eventid9.csv" with one.
            // Without "#GUID#" every entry falls under key 0 and goes to one file with the
            // template name. Each group draws a fresh guid, so names differ from call to call.
            return entries.Where(e => newEventId == 0 || eventIdOf(e) == newEventId)
                .GroupBy(e => template.Contains("#GUID#") ? eventIdOf(e) : 0)
                .Select(g => WriteFile(Path.Combine(csvPath, template.Replace("#GUID#", $"{Guid.NewGuid()}_eventid{g.Key}")), g.ToList(),
                    newEntries ? () => NewRecordMap.Entry(map()) : map))
                .ToList();
        }

        private static IEnumerable<ExportCollObject> Accessions(IDbConnection db, string changeUuId)
        {
            // Action and ChangeUuId are not on the row, so they are set per record, and changeUuId
            // is the same for each. PopulateWith copies the row's properties onto the record.
            return db.Select<CollObjectApp>().Select(a => new ExportCollObject
            {
                ObjectId = a.ObjectID, AccTypeId = a.AccTypeID, SexTypeId = a.SexTypeID, DetTypeId = a.DetTypeID, DetLevelId = a.DetLevelID,
                ProvenanceId = a.ProvenanceID, PropHistId = a.PropHistID, MatTypeId = a.MatTypeID, RestrictId = a.RestrictID,
                Action = ActionOf(a.UpdateKind), ChangeUuId = changeUuId
            }.PopulateWith(a));
        }

        private static IEnumerable<ExportCollItem> Items(IDbConnection db, string changeUuId)
        {
            return db.Select<CollItemApp21>().Select(i => new ExportCollItem
            {
                ItemId = i.ItemID, ObjectId = i.ObjectID, ItemTypeId = i.ItemTypeID, StatusId = i.StatusID, PlaceId = i.PlaceID,
                LabelTypeId = i.LabelTypeID, LabelStatusId = i.LabelStatusID, LabelTypeId2 = i.LabelTypeID2, LabelStatusId2 = i.LabelStatusID2,
                RestrictId = i.RestrictID, Action = ActionOf(i.UpdateKind), ChangeUuId = changeUuId
            }.PopulateWith(i));
        }

        private static ClassMap ItemMap(IDbConnection server, int collectionId)
        {
            // The collection id is static state on CollItemMap, so it must be set before the lists
            // load and the map is created.
            CollItemMap.SetCollectionId(collectionId);
            CollItemMap.LoadLists(server, server.Select<CodeList>());
            return new CollItemMap();
        }

        private int WriteEvents(string dbPath, string csvFilePath, EventKind eventKind, string changeUuId, WhatToExport what, bool ignoreUpdateKindNone)
        {
            return Export(dbPath, -1, (db, server) =>
            {
                CollObjectMap.LoadCodeLists(server);
                return WriteCsv(csvFilePath, Events(db, eventKind, changeUuId, what, ignoreUpdateKindNone), () => new ExportMaps.CollEventMap());
            });
        }

        private static List<ExportCollEvent> Events(IDbConnection db, EventKind eventKind, string changeUuId, WhatToExport what, bool ignoreUpdateKindNone)
        {
            // The event kind is stored as an int on the handheld row, so the enum is cast for the
            // comparison.
            return db.Select<CollEventApp>().Where(e => e.EventKind == (int) eventKind && IsSelected(e.UpdateKind, what, ignoreUpdateKindNone))
                .Select(e => new ExportCollEvent { Action = ActionOf(e.UpdateKind), ChangeUuId = changeUuId }.PopulateWith(e))
                .ToList();
        }

        private static List<ExportCollEventEntry> TaskEntries(IDbConnection db, string changeUuId, WhatToExport what, bool ignoreUpdateKindNone)
        {
            return db.Select<CollEventEntryApp>().Where(e => IsSelected(e.UpdateKind, what, ignoreUpdateKindNone))
                .Select(e => new ExportCollEventEntry { Action = ActionOf(e.UpdateKind), ChangeUuId = changeUuId }.PopulateWith(e))
                .ToList();
        }

        private static List<ExportCollInsp> InspectionEntries(IDbConnection db, string changeUuId, WhatToExport what, bool ignoreUpdateKindNone)
        {
            return db.Select<CollInspApp>().Where(e => IsSelected(e.UpdateKind, what, ignoreUpdateKindNone))
                .Select(e => new ExportCollInsp { Action = ActionOf(e.UpdateKind), ChangeUuId = changeUuId }.PopulateWith(e))
                .ToList();
        }

        /// <summary>
        /// Iris 3.64 databases (DBVER 1.2.4) take the inspection layout without the risk fields.
        /// </summary>
        private Func<ClassMap> InspectionMap(IDbConnection server)
        {
            var codeLists = server.Select<CodeList>();
            // Any other version falls through to the full inspection layout below.
            if (IrisDatabaseVersions.IsVersion3(_globalsService.IrisDbVersion))
            {
                CollInspMap364.LoadCodeLists(codeLists);
                return () => new CollInspMap364();
            }

            CollInspMap.LoadCodeLists(codeLists);
            return () => new CollInspMap();
        }

        /// <summary>
        /// Writes the picture next to the CSV (named after it and the image id) and fills the columns
        /// the image map writes.
        /// </summary>
        private static ExportImage ToExport(ImageApp image, IDbConnection db, IDbConnection server, int collectionId, string changeUuId, string csvFilePath)
        {
            var export = new ExportImage { Action = ActionOf(image.UpdateKind), ChangeUuId = changeUuId }.PopulateWith(image);
            // The handheld file is tried before Iris, as ItemNoOf does.
            var itemNo = ItemNoOf(image, db, server);
            if (itemNo != null)
            {
                // When the collection is not found, a null format is passed to ConvertItemNo.
                var accNoFormat = server.Single<Collection>(c => c.CollID == collectionId)?.AccNoFormat;
                export.ItemNoString = AccNoFormatHelper.ConvertItemNo(accNoFormat, itemNo.ToString());
            }

            if (image.ImageFull != null)
            {
                // Example: CSV "W\pre_imageid5.csv", image 5 and type ".png" give
                // "W\pre_imageid5_5.png". An empty type gives ".jpg".
                export.ImageFile = Path.Combine(Path.GetDirectoryName(csvFilePath) ?? string.Empty,
                    $"{Path.GetFileNameWithoutExtension(csvFilePath)}_{image.ImageID}.{(string.IsNullOrEmpty(image.ImageType) ? "jpg" : image.ImageType.TrimStart('.'))}");
                export.ImageFileName = Path.GetFileName(export.ImageFile);
                // An existing picture at this path is overwritten.
                File.WriteAllBytes(export.ImageFile, image.ImageFull);
            }

            return export;
        }

        /// <summary>
        /// The number of the image's item: from the handheld file, or from Iris once the image points
        /// at the item Iris created.
        /// </summary>
        private static int? ItemNoOf(ImageApp image, IDbConnection db, IDbConnection server)
        {
            // An image without an item gets no item number, so ItemNoString stays unset.
            if (!image.ItemID.HasValue)
                return null;
            // A row in the handheld file wins; Iris is only queried when the handheld file has no
            // item with that id.
            return db.Single<CollItemApp21>(i => i.ItemID == image.ItemID.Value)?.ItemNo
                   ?? server.Single<CollItem>(i => i.ItemID == image.ItemID.Value)?.ItemNo;
        }
    }
}
