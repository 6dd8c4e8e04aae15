/*
 * Lets the user review a handheld's upload before it is applied. GetRecords opens the upload's
 * SQLite file, converting a V5 file first, and lists each changed row of seven record kinds.
 * GetCurrentValues and GetNewValues then read one record's fields from the SQL Server records
 * database and from the upload, and show ids through shared lookup indexes. Kinds() is the one
 * table of record kinds, and every other step finds its kind there by RecordType through KindOf.
 * The user can also delete a row from the upload, revert a field to the database's value, export
 * one record to CSV, and mark changes whose record the database no longer holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolbeTo.Comparison;
using SolbeTo.Internal;
using SolbeTo.Properties;
using TellaZo.DataLayer;
using TellaZo.DataLayer2.Model;
using LorreLio.BusinessLayer.Post;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using ServiceStack.OrmLite;

namespace SolbeTo.Services
{
    /// <summary>
    /// Reads the changed rows of a handheld upload (V4 file, or V1 file converted from V5) and the
    /// rows of the records database they change, field by field.
    /// </summary>
    public class PendingChangesCompareService : IPendingChangesCompareService
    {
        /// <summary>
        /// The position in each array is the stored condition number, and 0 stands for none. For
        /// example, 3 reads Fair on the new scale but Good on the old one, which has no Critical
        /// and no Normal.
        /// </summary>
        private static readonly string[] NewConditionScale = { null, "Critical", "Poor", "Fair", "Normal", "Good", "Excellent" };
        /// <summary>
        /// A number in the upload's Condition column is always read on this old scale, whichever
        /// scale the database uses.
        /// </summary>
        private static readonly string[] OldConditionScale = { null, "Poor", "Fair", "Good", "Excellent" };

        /// <summary>
        /// Columns that are bookkeeping of the handheld or the database, not fields the user edits.
        /// </summary>
        private static readonly HashSet<string> HiddenColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "UpdateKind", "BriefcaseID", "RegInit", "RegDate", "ModInit", "ModDate", "CosLat", "SinLat", "CosLong", "SinLong",
            "ImageFull", "ImageThumb", "AppEntityUuid", "ItemUuid", "AccUuId", "AccessionUuid", "MaterialUuid"
        };

        /// <summary>
        /// Id columns shown through a lookup of the records database; the code lists share one index.
        /// </summary>
        private static readonly Dictionary<string, string> LookupOfColumn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "TaxonID", "Taxon" }, { "PlaceID", "CollLocation" }, { "ItemTypeID", "ItemType" }, { "StatusID", "ItemStatus" },
            { "LabelTypeID", "LabelType" }, { "LabelTypeID2", "LabelType" }, { "RestrictID", "Restriction" },
            { "AccTypeID", "Codelist" }, { "DetTypeID", "Codelist" }, { "DetLevelID", "Codelist" }, { "ProvenanceID", "Codelist" },
            { "PropHistID", "Codelist" }, { "MatTypeID", "Codelist" }, { "SexTypeID", "Codelist" }, { "LabelStatusID", "Codelist" },
            { "LabelStatusID2", "Codelist" }, { "EventTypeID", "Codelist" }, { "OverallCondID", "Codelist" },
            { "OverallValueID", "Codelist" }, { "AgeClassID", "Codelist" }, { "LifeTimeID", "Codelist" }
        };

        private readonly ILoggingService _loggingService;
        private readonly IDownloadHandHeldUploadsService _downloadHandHeldUploadsService;
        private readonly IDataChangesConversionService _dataChangesConversionService;
        private readonly IExportToCsvService _exportToCsvService;
        private readonly IPageDialogService _pageDialogService;
        /// <summary>
        /// Lookup name to a map of id to display text. It is null until first loaded and is
        /// replaced whole on each load; both value readers load it first when it is missing.
        /// </summary>
        private Dictionary<string, Dictionary<int, string>> _indexes;

        public PendingChangesCompareService(ILoggingService loggingService, IDownloadHandHeldUploadsService downloadHandHeldUploadsService,
            IDataChangesConversionService dataChangesConversionService, IExportToCsvService exportToCsvService, IPageDialogService pageDialogService)
        {
            _loggingService = loggingService;
            _downloadHandHeldUploadsService = downloadHandHeldUploadsService;
            _dataChangesConversionService = dataChangesConversionService;
            _exportToCsvService = exportToCsvService;
            _pageDialogService = pageDialogService;
        }

        /// <summary>
        /// One kind of changed record: where it lives in the upload file and in the records database.
        /// </summary>
        private class RecordKind
        {
            /// <summary>
            /// The kind's shown text is also the key that KindOf finds it by, so it must differ
            /// between kinds. The two entry kinds add the Entry word to their parent kind's text.
            /// </summary>
            public string RecordType { get; set; }
            /// <summary>
            /// Table and Key name the same table in the upload and in the records database, and
            /// both go straight into the SQL text.
            /// </summary>
            public string Table { get; set; }
            public string Key { get; set; }
            /// <summary>
            /// Selects the changed rows as Id, Identifier, UpdateKind (and ImageFull for images).
            /// </summary>
            public string SelectChanges { get; set; }
            public EventKind EventKind { get; set; }
            /// <summary>
            /// The ProcessedRecord type of this kind without its NEW_/DELETE_ prefix.
            /// </summary>
            public string ProcessedType { get; set; }
            /// <summary>
            /// Maps an upload column to its name in the records database. It is empty except for
            /// assessment entries, where FieldMatching supplies the pairs.
            /// </summary>
            public Dictionary<string, string> ServerNames { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Writes the kind's rows of a file to a CSV file in a folder: (file, folder, csv name, collection) gives the count.
            /// </summary>
            public Func<string, string, string, int, int> Export { get; set; }
            /// <summary>
            /// A format with one placeholder, which is filled with the count that Export returns.
            /// </summary>
            public string SummaryFormat { get; set; }
        }

        /// <summary>
        /// Built anew on each call, so each KindOf call creates all seven kinds and their export
        /// lambdas, which use this service's CSV export service.
        /// </summary>
        private List<RecordKind> Kinds()
        {
            // Shared by tasks and assessments, which both live in CollEvent and differ only by
            // @eventKind.
            const string selectEvents = "SELECT EventID AS Id, COALESCE(EventNameFull, EventName) AS Identifier, UpdateKind FROM CollEvent WHERE EventKind = @eventKind AND NOT UpdateKind IS NULL";
            return new List<RecordKind>
            {
                new RecordKind
                {
                    // ProcessedType ties a kind to the upload record's processed entries, which
                    // GetRecords checks. The two entry kinds have none, so they are never marked
                    // as processed.
                    RecordType = Resources.Accession, Table = "CollObject", Key = "ObjectID", ProcessedType = "COLLOBJECT",
                    SelectChanges = "SELECT ObjectID AS Id, AccNoFull AS Identifier, UpdateKind FROM CollObject WHERE NOT UpdateKind IS NULL",
                    Export = (file, folder, csv, collectionId) => _exportToCsvService.WriteAccessionsToCsv(file, Path.Combine(folder, csv), WhatToExport.All, collectionId),
                    SummaryFormat = Resources.ExportToCsvSummaryFormat02
                },
                new RecordKind
                {
                    RecordType = Resources.Material, Table = "CollItem", Key = "ItemID", ProcessedType = "COLLITEM",
                    SelectChanges = "SELECT i.ItemID AS Id, COALESCE(i.ItemAccNoFull, o.AccNoFull) AS Identifier, i.UpdateKind FROM CollItem i LEFT JOIN CollObject o ON o.ObjectID = i.ObjectID WHERE NOT i.UpdateKind IS NULL",
                    Export = (file, folder, csv, collectionId) => _exportToCsvService.WriteItemsToCsv(file, Path.Combine(folder, csv), WhatToExport.All, collectionId),
                    SummaryFormat = Resources.ExportToCsvSummaryFormat03
                },
                new RecordKind
                {
                    RecordType = Resources.Image, Table = "Image", Key = "ImageID", ProcessedType = "OBJECTIMAGES",
                    SelectChanges = "SELECT m.ImageID AS Id, COALESCE(i.ItemAccNoFull, o.AccNoFull) AS Identifier, m.UpdateKind, m.ImageFull FROM Image m LEFT JOIN CollItem i ON i.ItemID = m.ItemID LEFT JOIN CollObject o ON o.ObjectID = m.ObjectID WHERE NOT m.UpdateKind IS NULL",
                    Export = (file, folder, csv, collectionId) => _exportToCsvService.WriteImagesToCsv(file, Path.Combine(folder, csv), collectionId),
                    SummaryFormat = Resources.ExportToCsvSummaryFormat04
                },
                new RecordKind
                {
                    RecordType = Resources.Checklist, Table = "CollEvent", Key = "EventID", ProcessedType = "TASKEVENT",
                    SelectChanges = selectEvents, EventKind = EventKind.Task,
                    Export = (file, folder, csv, collectionId) => _exportToCsvService.WriteEventsToCsv(file, Path.Combine(folder, csv), collectionId, EventKind.Task),
                    SummaryFormat = Resources.ExportToCsvSummaryFormat06
                },
                new RecordKind
                {
                    RecordType = Resources.Checklist + " " + Resources.Entry, Table = "CollEventEntry", Key = "EventEntryID",
                    SelectChanges = "SELECT EventEntryID AS Id, EntryName AS Identifier, UpdateKind FROM CollEventEntry WHERE NOT UpdateKind IS NULL",
                    Export = (file, folder, csv, collectionId) => _exportToCsvService.WriteTasksEntriesToCsv(file, folder, csv, collectionId),
                    SummaryFormat = Resources.ExportToCsvSummaryFormat07
                },
                new RecordKind
                {
                    RecordType = Resources.Assessment, Table = "CollEvent", Key = "EventID", ProcessedType = "INVENTORYEVENT",
                    SelectChanges = selectEvents, EventKind = EventKind.Inspection,
                    Export = (file, folder, csv, collectionId) => _exportToCsvService.WriteEventsToCsv(file, Path.Combine(folder, csv), collectionId, EventKind.Inspection),
                    SummaryFormat = Resources.ExportToCsvSummaryFormat08
                },
                new RecordKind
                {
                    RecordType = Resources.Assessment + " " + Resources.Entry, Table = "CollInsp", Key = "InspID",
                    SelectChanges = "SELECT InspID AS Id, EntryName AS Identifier, UpdateKind FROM CollInsp WHERE NOT UpdateKind IS NULL",
                    ServerNames = FieldMatching.Inspections.ToDictionary(f => f.ClientFieldName, f => f.ServerFieldName, StringComparer.OrdinalIgnoreCase),
                    Export = (file, folder, csv, collectionId) => _exportToCsvService.WriteInspectionEntriesToCsv(file, folder, csv, collectionId),
                    SummaryFormat = Resources.ExportToCsvSummaryFormat09
                },
            };
        }

        private RecordKind KindOf(string recordType)
        {
            // Throws when no kind, or more than one kind, has that RecordType.
            return Kinds().Single(k => k.RecordType == recordType);
        }

        public void LoadIndexes()
        {
            // Opens and closes its own connection, while the indexes stay in the service after it.
            using (var server = OpenServer())
            {
                LoadIndexes(server);
            }
        }

        private void LoadIndexes(IDbConnection server)
        {
            // All seven lookups are read in full, and each maps an id to the code or name shown in
            // its place.
            _indexes = new Dictionary<string, Dictionary<int, string>>
            {
                { "Taxon", Index(server, "SELECT TaxonID, TaxonName FROM Taxon") },
                { "CollLocation", Index(server, "SELECT PlaceID, PlaceCodeTree FROM CollLocation") },
                { "ItemType", Index(server, "SELECT ItemTypeID, ItemTypeCode FROM ItemType") },
                { "ItemStatus", Index(server, "SELECT StatusID, StatusCode FROM ItemStatus") },
                { "LabelType", Index(server, "SELECT LabelTypeID, LabelCode FROM LabelType") },
                { "Restriction", Index(server, "SELECT RestrictID, RestrictCode FROM Restriction") },
                { "Codelist", Index(server, "SELECT CodeID, Codevalue FROM Codelist") },
            };
        }

        private static Dictionary<int, string> Index(IDbConnection db, string sql)
        {
            var index = new Dictionary<int, string>();
            foreach (var row in Query(db, sql))
            {
                // The first column is the id and the last is the text. A repeated id keeps the
                // last row read, and a NULL text becomes an empty string.
                index[Convert.ToInt32(row.Values.First())] = Convert.ToString(row.Values.Last());
            }

            return index;
        }

        /// <summary>
        /// Downloads the upload into the folder; an empty path when there was nothing to download.
        /// </summary>
        public async Task<string> DownloadDataChange(string folder, UploadRecord selection, IProgress<long> progress, CancellationToken cancellationToken)
        {
            return await _downloadHandHeldUploadsService.Download(folder, selection, progress, cancellationToken);
        }

        /// <summary>
        /// The changed rows of the upload, one per record. A V5 file is converted to V1 first and
        /// the changes point at the converted file.
        /// </summary>
        public async Task<List<PendingChangeType>> GetRecords(string sourceDbFilePath, UploadRecord record)
        {
            // Runs on a pool thread, so any error, including a failed conversion, is thrown where
            // the task is awaited.
            return await Task.Run(() =>
            {
                // Read from the file as uploaded: a converted file keeps the version of its source.
                var collectionId = _dataChangesConversionService.GetCollectionId(sourceDbFilePath);
                var filePath = sourceDbFilePath;
                if (_dataChangesConversionService.IsVersion5DataChange(sourceDbFilePath))
                {
                    var conversion = _dataChangesConversionService.Convert(sourceDbFilePath, false);
                    if (!conversion.result)
                    {
                        // The conversion's error text becomes the exception message.
                        throw new InvalidOperationException(conversion.errors);
                    }

                    // From here on, rows come from the converted file, and each change stores this
                    // path. Later reads, deletions, reverts and exports therefore act on the
                    // converted file, not on the V5 file.
                    filePath = conversion.filename;
                }

                var changes = new List<PendingChangeType>();
                using (var upload = DbUtils.GetSqliteConnection(filePath))
                {
                    // Kinds whose table has no UpdateKind column in this file are skipped. Both
                    // event kinds read CollEvent and are told apart by the @eventKind parameter.
                    foreach (var kind in Kinds().Where(k => upload.ColumnExists("UpdateKind", k.Table)))
                    {
                        foreach (var row in Query(upload, kind.SelectChanges, ("@eventKind", (int) kind.EventKind)))
                        {
                            var id = Convert.ToInt32(row["Id"]);
                            // Any UpdateKind other than Insert, a deletion included, is shown as
                            // an update.
                            var isNew = Convert.ToInt32(row["UpdateKind"]) == (int) UpdateKind.Insert;
                            // A change counts as processed when the record's list holds its id
                            // with a type that equals the kind's ProcessedType once NEW_ and
                            // DELETE_ are stripped; for example, NEW_COLLITEM with the same id
                            // marks a material row. Only the image query returns ImageFull, so the
                            // column's presence marks image rows.
                            changes.Add(new PendingChangeType
                            {
                                Id = id,
                                RecordType = kind.RecordType,
                                Identifier = Convert.ToString(row["Identifier"]),
                                Update = isNew ? Resources.New : Resources.Update,
                                CollectionId = collectionId,
                                SentBy = record.ModInitFullName ?? record.ModInit,
                                SentOn = record.SyncedUtc,
                                FilePath = filePath,
                                Record = record,
                                IsProcessed = record.Processed != null && record.Processed.Any(p => p.Id == id &&
                                    p.Type != null && p.Type.Replace("NEW_", string.Empty).Replace("DELETE_", string.Empty) == kind.ProcessedType),
                                IsImage = row.ContainsKey("ImageFull"),
                                ImageBytes = row.ContainsKey("ImageFull") ? row["ImageFull"] as byte[] : null,
                            });
                        }
                    }
                }

                return changes;
            });
        }

        public async Task<List<PendingChangeValue>> GetCurrentValues(PendingChangeType selectedChange, DatabaseVersion databaseVersion)
        {
            // Runs on a pool thread with its own connection, which is closed when the values have
            // been read.
            return await Task.Run(() =>
            {
                using (var server = OpenServer())
                {
                    return GetCurrentValues(server, selectedChange, databaseVersion);
                }
            });
        }

        /// <summary>
        /// The records database's values of the fields the upload holds for the record; none when
        /// the record is gone. A field the database lacks reads as the error value.
        /// </summary>
        private List<PendingChangeValue> GetCurrentValues(IDbConnection server, PendingChangeType change, DatabaseVersion version)
        {
            // Loads the indexes on this same connection when no earlier call has loaded them.
            if (_indexes == null)
            {
                LoadIndexes(server);
            }

            var kind = KindOf(change.RecordType);
            var uploadRow = ReadRow(change.FilePath, kind, change.Id);
            // The table and key come from Kinds() and not from input, and the id is sent as a
            // parameter.
            var serverRow = Query(server, $"SELECT * FROM {kind.Table} WHERE {kind.Key} = @id", ("@id", change.Id)).FirstOrDefault();
            // Both rows must exist, so a new record, or one deleted in either place, gives an
            // empty list.
            if (uploadRow == null || serverRow == null)
            {
                return new List<PendingChangeValue>();
            }

            // Whether the database stores conditions on the old scale; asked once for each call.
            var oldCondition = PendingChangesHelper.UseOldItemConditionTypeEnum(server);
            // The fields and their order come from the upload row. Each read runs inside Value, so
            // one field that fails shows the error value while the other fields still show theirs.
            return Fields(kind, uploadRow, version).Select(field => Value(field.Name, field.FieldName, () =>
            {
                var value = serverRow[field.Name];
                if (kind.Table == "CollItem" && field.Name == "Condition")
                {
                    // The stored number becomes a name on the database's own scale; for example, 4
                    // on the new scale is Normal.
                    var name = value == null ? null : (oldCondition ? OldConditionScale : NewConditionScale)[Convert.ToInt32(value)];
                    // The upload holds the condition as text from schema 1.1 on, else on the old scale.
                    var oldNumber = Array.IndexOf(OldConditionScale, name);
                    // The raw value matches the upload's column so that a revert writes the right
                    // kind of value: the name for the text column, otherwise the old-scale number.
                    // Good gives 3, while Critical, Normal and no condition give null, since they
                    // have no number above 0 on the old scale.
                    return (name, field.FieldName == "ItemConditionText" ? name : oldNumber > 0 ? (object) oldNumber : null);
                }

                // The shown text replaces an id with its lookup text, while the raw value is kept
                // for reverting.
                return (Display(field.Name, value), value);
            })).ToList();
        }

        public async Task<List<PendingChangeValue>> GetNewValues(PendingChangeType selectedChange, DatabaseVersion databaseVersion)
        {
            // Loads the indexes on a connection of its own first when no earlier call has loaded
            // them.
            if (_indexes == null)
            {
                await Task.Run(() => LoadIndexes());
            }

            return await Task.Run(() =>
            {
                var kind = KindOf(selectedChange.RecordType);
                var row = ReadRow(selectedChange.FilePath, kind, selectedChange.Id);
                if (row == null)
                {
                    return new List<PendingChangeValue>();
                }

                return Fields(kind, row, databaseVersion).Select(field => Value(field.Name, field.FieldName, () =>
                {
                    // Read by the upload's column name, which for the condition may be the text
                    // column.
                    var value = row[field.FieldName];
                    // Text must match exactly one of the six new-scale names, ignoring case, or
                    // Single throws and the field shows the error value. A number is read on the
                    // old scale, so one outside 0 to 4 also throws.
                    if (kind.Table == "CollItem" && field.Name == "Condition")
                    {
                        // A text or number off the scale is unreadable.
                        var name = value == null ? null : field.FieldName == "ItemConditionText"
                            ? NewConditionScale.Skip(1).Single(c => string.Equals(c, (string) value, StringComparison.OrdinalIgnoreCase))
                            : OldConditionScale[Convert.ToInt32(value)];
                        // The raw value is kept exactly as stored in the upload.
                        return (name, value);
                    }

                    return (Display(field.Name, value), value);
                })).ToList();
            });
        }

        /// <summary>
        /// The fields of an upload row as (name in the records database, column of the upload). The
        /// item condition is one field, read from the text column only where the schema has it.
        /// </summary>
        private static IEnumerable<(string Name, string FieldName)> Fields(RecordKind kind, Dictionary<string, object> row, DatabaseVersion version)
        {
            // The text column is used only when the row has it and the handheld's version supports
            // the new condition; otherwise the numeric column is used.
            var conditionColumn = "Condition";
            if (kind.Table == "CollItem" && row.ContainsKey("ItemConditionText") && version.HandheldSupportsNewItemCondition())
            {
                conditionColumn = "ItemConditionText";
            }

            // Columns keep the order of the upload row. Bookkeeping columns and the record's own
            // key are left out, without regard to case.
            foreach (var column in row.Keys.Where(c => !HiddenColumns.Contains(c) && !string.Equals(c, kind.Key, StringComparison.OrdinalIgnoreCase)))
            {
                // Both condition columns are handled here, so at most one Condition field is
                // produced and the other column is dropped.
                if (kind.Table == "CollItem" && (column == "Condition" || column == "ItemConditionText"))
                {
                    if (column == conditionColumn)
                    {
                        yield return ("Condition", column);
                    }

                    continue;
                }

                // Any other column keeps its upload name unless the kind maps it to a database
                // name.
                yield return (kind.ServerNames.TryGetValue(column, out var serverName) ? serverName : column, column);
            }
        }

        /// <summary>
        /// A field value whose reading fails shows the error value.
        /// </summary>
        private static PendingChangeValue Value(string name, string fieldName, Func<(string Display, object Raw)> read)
        {
            var value = new PendingChangeValue { Name = name, FieldName = fieldName };
            try
            {
                var (display, raw) = read();
                // A null display value shows as empty text.
                value.Value = display ?? string.Empty;
                value.RawValue = raw;
            }
            catch (Exception)
            {
                // Any exception is caught, and RawValue then stays null.
                value.Value = Resources.ErrorValue;
            }

            return value;
        }

        private string Display(string column, object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Needs the indexes to be loaded, as both value readers ensure first. An id the lookup
            // does not hold falls through and shows as the number itself; for example, TaxonID 12
            // shows the taxon's name when Taxon holds 12, and 12 otherwise.
            if (LookupOfColumn.TryGetValue(column, out var lookup) && _indexes[lookup].TryGetValue(Convert.ToInt32(value), out var text))
            {
                return text;
            }

            // Other values are formatted in the current culture, so dates and decimals show in the
            // user's format.
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public async Task DeleteRecords(string databasePath, string recordType, string id)
        {
            var kind = KindOf(recordType);
            await Task.Run(() =>
            {
                using (var upload = DbUtils.GetSqliteConnection(databasePath))
                {
                    // The id is parsed as an int first, so text that is not a number throws
                    // FormatException. The row is deleted only from the upload file, not from the
                    // records database.
                    upload.ExecuteSql($"DELETE FROM {kind.Table} WHERE {kind.Key} = @id", new { id = int.Parse(id) });
                }
            });
        }

        /// <summary>
        /// Writes the one record to a CSV file in a folder the user picks, as the export of its
        /// kind writes it: from a copy of the upload that holds only this row of its table.
        /// </summary>
        public void ExportChangeToCsv(PendingChangeType pct)
        {
            // Starts from the last export folder used, or from the user's documents folder when
            // none has been saved.
            var startFolder = string.IsNullOrEmpty(Settings.Default.ExportCsvFolder) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : Settings.Default.ExportCsvFolder;
            var folder = _pageDialogService.SelectExportFolder(startFolder);
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }

            // The folder is saved before the export runs, so it is remembered even if the export
            // fails.
            Settings.Default.ExportCsvFolder = folder;
            Settings.Default.Save();

            var kind = KindOf(pct.RecordType);
            // A uniquely named temporary copy, so the upload itself keeps all its rows.
            var copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                File.Copy(pct.FilePath, copy);
                using (var upload = DbUtils.GetSqliteConnection(copy))
                {
                    // Only the kind's own table is cut down to this row; every other table in the
                    // copy keeps all its rows.
                    upload.ExecuteSql($"DELETE FROM {kind.Table} WHERE {kind.Key} <> @id", new { id = pct.Id });
                }

                // For example, an accession with id 7 gives Accession_7_ followed by the local
                // time to the second. Spaces are removed, as in the two entry kinds' names.
                var csv = $"{kind.RecordType.Replace(" ", string.Empty)}_{pct.Id}_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.csv";
                var count = kind.Export(copy, folder, csv, pct.CollectionId);
                // Export errors come back through the service's LastError. It is cleared after it
                // is shown so that it does not carry over into the next export.
                if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
                {
                    _pageDialogService.ShowError(_exportToCsvService.LastError);
                    _exportToCsvService.LastError = string.Empty;
                    return;
                }

                _pageDialogService.ShowExportToCsvSummary(string.Format(kind.SummaryFormat, count), folder);
            }
            catch (Exception e)
            {
                // Any failure, the file copy included, is logged and shown to the user as one
                // general export error.
                _loggingService.Error(e, "PendingChangesCompareService.ExportChangeToCsv");
                _pageDialogService.ShowError(Resources.ExportToCsvError);
            }
            finally
            {
                // Runs on every path; when the copy was never made, File.Delete finds nothing and
                // does not throw.
                File.Delete(copy);
            }
        }

        /// <summary>
        /// Writes the current value into the upload's column (null without a current value) and
        /// shows it as the new value.
        /// </summary>
        public async Task RevertChangeToCurrent(PendingChangeType pct, PendingChangeValue currentValue, PendingChangeValue newValue)
        {
            var kind = KindOf(pct.RecordType);
            await Task.Run(() =>
            {
                using (var upload = DbUtils.GetSqliteConnection(pct.FilePath))
                {
                    // The column name goes into the SQL text, so it must be one of the table's.
                    if (!upload.ColumnExists(newValue.FieldName, kind.Table))
                    {
                        throw new ArgumentException(newValue.FieldName);
                    }

                    // The raw value is written, not the shown text, so an id column gets its id
                    // back rather than the lookup text.
                    upload.ExecuteSql($"UPDATE {kind.Table} SET {newValue.FieldName} = @value WHERE {kind.Key} = @id", new { value = currentValue?.RawValue, id = pct.Id });
                }
            });

            // The values held in memory change only after the write has succeeded; an exception in
            // the task leaves them as they were.
            newValue.RawValue = currentValue?.RawValue;
            newValue.Value = currentValue?.Value ?? string.Empty;
            // Both sides are marked as unchanged, and the new value's error mark is cleared.
            newValue.IsChanged = false;
            newValue.IsError = false;
            if (currentValue != null)
            {
                currentValue.IsChanged = false;
            }
        }

        public List<string> GetAccessionsForItems(List<string> itemAccNoFulls)
        {
            using (var server = OpenServer())
            {
                return GetAccessionsForItems(server, itemAccNoFulls);
            }
        }

        private static List<string> GetAccessionsForItems(IDbConnection server, List<string> itemAccNoFulls)
        {
            // One query runs for each distinct item number. Items without a match add nothing, and
            // an accession shared by several items appears only once.
            return itemAccNoFulls.Distinct()
                .SelectMany(item => Query(server, "SELECT o.AccNoFull FROM CollItem i INNER JOIN CollObject o ON o.ObjectID = i.ObjectID WHERE i.ItemAccNoFull = @item", ("@item", item)))
                .Select(row => Convert.ToString(row["AccNoFull"]))
                .Distinct()
                .ToList();
        }

        public void CheckChangesWithRecordsSystemDatabase(List<PendingChangeType> allChanges)
        {
            using (var server = OpenServer())
            {
                CheckChangesWithRecordsSystemDatabase(server, allChanges);
            }
        }

        /// <summary>
        /// An update or deletion whose record the records database no longer holds is missing. A
        /// new record has no counterpart yet.
        /// </summary>
        private void CheckChangesWithRecordsSystemDatabase(IDbConnection server, List<PendingChangeType> allChanges)
        {
            // Rows shown as New are skipped, found by comparing their shown text with the New
            // resource.
            foreach (var change in allChanges.Where(c => c.Update != Resources.New))
            {
                var kind = KindOf(change.RecordType);
                // A change is missing when the kind's table in the database has no row with its
                // key.
                change.IsMissing = Query(server, $"SELECT {kind.Key} FROM {kind.Table} WHERE {kind.Key} = @id", ("@id", change.Id)).Count == 0;
                // The message is reset to null for records that are found, so a rerun clears
                // earlier marks.
                change.MissingMessage = change.IsMissing ? Resources.DeletedRecordFormat.FormatExt(change.RecordType, change.Identifier) : null;
            }
        }

        private static IDbConnection OpenServer()
        {
            // Each call opens a new SQL Server connection, which the caller must dispose.
            var connectionString = ServerConnectionStringService.Get();
            var db = new SqlConnection(connectionString);
            GlobalsService.RegisterServiceStack(db, connectionString);
            db.Open();
            return db;
        }

        private static Dictionary<string, object> ReadRow(string filePath, RecordKind kind, int id)
        {
            using (var upload = DbUtils.GetSqliteConnection(filePath))
            {
                // Null when the upload has no row with that id.
                return Query(upload, $"SELECT * FROM {kind.Table} WHERE {kind.Key} = @id", ("@id", id)).FirstOrDefault();
            }
        }

        /// <summary>
        /// The rows of a query as column name to value (null for NULL), names without regard to case.
        /// </summary>
        private static List<Dictionary<string, object>> Query(IDbConnection db, string sql, params (string Name, object Value)[] parameters)
        {
            using (var command = db.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var (name, value) in parameters)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = name;
                    // A null value is sent as DBNull, because ADO.NET treats a parameter with a
                    // plain null value as not supplied.
                    parameter.Value = value ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }

                // All rows are read into memory before the reader and the command are closed.
                var rows = new List<Dictionary<string, object>>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Names are matched without regard to case, so callers can look up Id or
                        // UpdateKind however the database spells them.
                        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }

                        rows.Add(row);
                    }
                }

                return rows;
            }
        }
    }
}
