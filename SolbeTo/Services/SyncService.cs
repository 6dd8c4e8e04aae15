/*
 * Copies rows from a handheld SQLite file into a server inbox dataset and stores them as one
 * upload job, and also defines CsvHelper column maps for export records. SendToInbox runs the
 * whole import on a worker thread. CreateNewJob prepares the job row, then one Process method per
 * client table copies rows with a non-null UpdateKind into server rows. Each copy matches column
 * names ignoring case, applies the FieldMatching entries for differently named fields, and
 * converts UpdateKind into ExUpdKind. Every step shares one rules object and dataset, which
 * StoreData writes in a single call at the end.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Corema.Data.Common;
using Corema.Data.Rules;
using CsvHelper;
using CsvHelper.Configuration;
using LorreLio;
using LorreLio.BusinessLayer.Post;
using LorreLio.BusinessLayer.Post.Pocos;
using LorreLio.BusinessLayer.Services;
using TellaZo.DataLayer;
using LorreLio.Repositories;

namespace SolbeTo.Services
{
    /// <summary>
    /// CSV map for collection items with propagation data: the shared item map supplies the base
    /// columns, and seven propagation columns follow.
    /// </summary>
    public class CollPropagationItemMap : ClassMap<ExportCollItem>
    {
        public CollPropagationItemMap()
        {
            ExportMaps.CollItemMap.BuildMap(this);

            // PropMaterial is read and written under the header ItemPropagule rather than under
            // its property name.
            Map(m => m.PropMaterial).Name("ItemPropagule");
            Map(m => m.PropQuantity).Name("PropQuantity");
            Map(m => m.PropTreatment).Name("PropTreatment");
            Map(m => m.PropEnvironment).Name("PropEnvironment");
            Map(m => m.PropContainer).Name("PropContainer");
            Map(m => m.PropFailure).Name("PropFailure");
            Map(m => m.PropComment).Name("PropComment");
        }
    }
    /// <summary>
    /// CSV map for image records. Action and Repeat are addressed by position 0 and 1, and the rest
    /// by header name, several of which differ from the property (ItemNo, ImageOrigin,
    /// ImageProvider, ImageComment, ImageRank).
    /// </summary>
    public class CollImageMap : ClassMap<ExportImage>
    {
        public CollImageMap()
        {
            Map(m => m.Action).Index(0);
            Map(m => m.Repeat).Index(1);

            Map(m => m.ImageID).Name(nameof(ExportImage.ImageID));
            Map(m => m.ObjectID).Name(nameof(ExportImage.ObjectID));
            Map(m => m.ItemNoString).Name("ItemNo");
            Map(m => m.ImageFile).Name(nameof(ExportImage.ImageFile));
            Map(m => m.Origin).Name("ImageOrigin");
            Map(m => m.Provider).Name("ImageProvider");
            Map(m => m.ImageDate).Name(nameof(ExportImage.ImageDate));
            Map(m => m.Comment).Name("ImageComment");
            Map(m => m.StatusType).Name("ImageRank");
        }
    }
    /// <summary>
    /// CSV map for collection events: Action and Repeat take the first two positions, and every
    /// other property uses a header equal to its own name.
    /// </summary>
    public class CollEventMap : ClassMap<ExportCollEvent>
    {
        public CollEventMap()
        {
            Map(m => m.Action).Index(0);
            Map(m => m.Repeat).Index(1);

            Map(m => m.EventID).Name(nameof(ExportCollEvent.EventID));
            Map(m => m.EventKind).Name(nameof(ExportCollEvent.EventKind));
            Map(m => m.EventNo).Name(nameof(ExportCollEvent.EventNo));
            Map(m => m.EventName).Name(nameof(ExportCollEvent.EventName));
            Map(m => m.EventName).Name(nameof(ExportCollEvent.EventName));
            Map(m => m.EventNameFull).Name(nameof(ExportCollEvent.EventNameFull));
            Map(m => m.EventTypeID).Name(nameof(ExportCollEvent.EventTypeID));
            Map(m => m.EventStatus).Name(nameof(ExportCollEvent.EventStatus));
            Map(m => m.EventStatusDate).Name(nameof(ExportCollEvent.EventStatusDate));
            Map(m => m.EventEntryKind).Name(nameof(ExportCollEvent.EventEntryKind));
            Map(m => m.Descr).Name(nameof(ExportCollEvent.Descr));
            Map(m => m.Priority).Name(nameof(ExportCollEvent.Priority));
            Map(m => m.OwnerInit).Name(nameof(ExportCollEvent.OwnerInit));
            Map(m => m.StartDate).Name(nameof(ExportCollEvent.StartDate));
            Map(m => m.EndDate).Name(nameof(ExportCollEvent.EndDate));
            Map(m => m.Comment).Name(nameof(ExportCollEvent.Comment));
        }
    }
    /// <summary>
    /// CSV map for event entries, laid out like the event map: two positional columns followed by
    /// headers named after the properties.
    /// </summary>
    public class CollEventEntryMap : ClassMap<ExportCollEventEntry>
    {
        public CollEventEntryMap()
        {
            Map(m => m.Action).Index(0);
            Map(m => m.Repeat).Index(1);

            Map(m => m.EventEntryID).Name(nameof(ExportCollEventEntry.EventEntryID));
            Map(m => m.EventID).Name(nameof(ExportCollEventEntry.EventID));
            Map(m => m.EntryKind).Name(nameof(ExportCollEventEntry.EntryKind));
            Map(m => m.EntryName).Name(nameof(ExportCollEventEntry.EntryName));
            Map(m => m.ObjectId).Name(nameof(ExportCollEventEntry.ObjectId));
            Map(m => m.ItemID).Name(nameof(ExportCollEventEntry.ItemID));
            Map(m => m.TaxonID).Name(nameof(ExportCollEventEntry.TaxonID));
            Map(m => m.PlaceID).Name(nameof(ExportCollEventEntry.PlaceID));
            Map(m => m.EntryStatus).Name(nameof(ExportCollEventEntry.EntryStatus));
            Map(m => m.EntryStatusDate).Name(nameof(ExportCollEventEntry.EntryStatusDate));
            Map(m => m.EntryInfo1).Name(nameof(ExportCollEventEntry.EntryInfo1));
            Map(m => m.EntryInfo2).Name(nameof(ExportCollEventEntry.EntryInfo2));
            Map(m => m.Comment).Name(nameof(ExportCollEventEntry.Comment));
            Map(m => m.SortSeq).Name(nameof(ExportCollEventEntry.SortSeq));
        }
    }

    public class SyncService : ISyncService
    {
        /// <summary>
        /// Receives the errors from SendToInbox and ProcessImages and the informational messages
        /// written while renamed fields are matched.
        /// </summary>
        private readonly ILoggingService _loggingService;
        /// <summary>
        /// Id of the job stored by the last successful SendToInbox. StoreData returning false
        /// resets it to 0, while an exception leaves it unchanged.
        /// </summary>
        public int JobId { get; set; }

        public SyncService(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        /// <summary>
        /// Reads the collection id from the handheld database file at path and is called by
        /// CreateNewJob.
        /// </summary>
        public int GetCollectionId(string path)
        {
            using (var cn = new SQLiteConnection("Data Source=" + path))
            {
                cn.Open();
                // Ordering by CollId makes ExecuteScalar return the smallest id when COLLECTION
                // holds several rows. With no rows the scalar is null, and Convert.ToInt32 then
                // yields 0.
                using (var cmd = new SQLiteCommand("SELECT CollId FROM COLLECTION ORDER BY CollId", cn))
                {
                    // CloseConnection closes the connection once the internal reader finishes, and
                    // the using block disposes it afterwards.
                    return Convert.ToInt32(cmd.ExecuteScalar(CommandBehavior.CloseConnection));
                }
            }
        }

        /// <summary>
        /// Returns the handheld's collection id on success. It returns 0 when StoreData fails or
        /// any exception is raised.
        /// </summary>
        public async Task<int> SendToInbox(string path, IProgress<string> progress, CancellationToken cancellationToken = default)
        {
            try
            {
                int collectionId = 0;
                // The import runs on a thread-pool thread; collectionId is assigned inside the
                // lambda and read after the await. The token only reaches Task.Run, so it stops
                // the work only if it is cancelled before the task starts; the await then throws
                // and the catch returns 0.
                await Task.Run(() => {

                    var inboxRules = new PdaInDataSetRules(DbConfig.DbSettings, StaticDataSet.LookupData);
                    var inboxData = new ExJobDataSet();

                    // Runs before any Process method, so the job row exists and carries the
                    // collection id before data rows are added.
                    collectionId = CreateNewJob(inboxRules, inboxData, path);

                    // Each call loads its table afresh over a new connection and holds only rows
                    // whose UpdateKind is not null.
                    ProcessAccessions(inboxRules, inboxData, CreateClientDataTable(path, "CollObject"), progress);
                    ProcessItems(inboxRules, inboxData, CreateClientDataTable(path, "CollItem"), progress);
                    ProcessImages(inboxRules, inboxData, CreateClientDataTable(path, "Image"), progress);
                    ProcessEvents(inboxRules, inboxData, CreateClientDataTable(path, "CollEvent"), progress);
                    ProcessInspections(inboxRules, inboxData, CreateClientDataTable(path, "CollInsp"), progress);
                    ProcessEventEntries(inboxRules, inboxData, CreateClientDataTable(path, "CollEventEntry"), progress);

                    // All rows gathered in inboxData go to StoreData together; a false result
                    // clears both collectionId and JobId below.
                    var result = inboxRules.StoreData(inboxData);
                    if (result == true)
                    {
                        // The job id is the first column of the first ExJobTable row, which is the
                        // row filled by CreateNewJob.
                        JobId = Convert.ToInt32(inboxData.ExJobTable[0][0]);
                        return;
                    }

                    collectionId = 0;
                    JobId = 0;

                }, cancellationToken);
                
                return collectionId;               
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as 0. These include an unknown UpdateKind from
                // GetKind, an unreadable file or a cancelled start.
                _loggingService.Error(ex,"SendToInbox");
                return 0;
            }
        }

        /// <summary>
        /// Copies each handheld CollObject row into an ExCollObject row keyed by ObjectId and
        /// reports progress as counter and total through SyncingAccessionFormat.
        /// </summary>
        private void ProcessAccessions(PdaInDataSetRules inboxRules, ExJobDataSet inboxData, DataTable collObjectHandheld, IProgress<string> progress)
        {
            DataTable collObjectServerTable = inboxData.Tables["ExCollObject"];

            var progressCounter = 1;
            var totalAccessionsCount = collObjectHandheld.Rows.Count;

            foreach (DataRow collObjectRowHandheld in collObjectHandheld.Rows)
            {
                if(progress != null)
                {
                    progress.Report(String.Format(Properties.Resources.SyncingAccessionFormat, progressCounter, totalAccessionsCount));
                }

                var objectId = Convert.ToInt32(collObjectRowHandheld["ObjectId"]);
                // GetExItemData supplies the server row for this ObjectId, and the client's values
                // are then written over it.
                ExCollObjectTableRow collObjectRowServer = inboxRules.GetExItemData(inboxData.ExCollObjectTable, objectId);

                // Step 1. Perform dynamic matching

                foreach (DataColumn columnInServerTable in collObjectServerTable.Columns)
                {
                    // Only columns present in both tables are copied. The comparison ignores case,
                    // and the returned name is the server column's spelling.
                    var clientFieldName = GetColumn(collObjectHandheld, columnInServerTable.ColumnName);
                    if (clientFieldName != null)
                    {
                        collObjectRowServer[clientFieldName] = collObjectRowHandheld[clientFieldName];
                    }
                }

                // Step 2. Match fields manually

                foreach (var entry in FieldMatching.Accessions)
                {
                    // These entries run after the dynamic pass, so they win wherever both write
                    // the same server field.
                    MatchFieldsWithDifferentNames(collObjectHandheld.Columns, entry, collObjectRowServer, collObjectRowHandheld, "CollObject");
                }

                inboxRules.SetExItemData(collObjectRowServer);
                // An UpdateKind value that GetKind does not know throws and aborts the whole
                // upload.
                collObjectRowServer["ExUpdKind"] = GetKind(Convert.ToInt16(collObjectRowHandheld["UpdateKind"]));

                progressCounter++;
            }
        }

        /// <summary>
        /// Follows the same pattern as ProcessAccessions for CollItem rows keyed by ItemId, except
        /// that the row is marked current and ExUpdKind is set before SetExItemData.
        /// </summary>
        private void ProcessItems(PdaInDataSetRules inboxRules, ExJobDataSet inboxData, DataTable collItemHandheld, IProgress<string> progress)
        {
            DataTable collItemServerTable = inboxData.Tables["ExCollItem"];

            var progressCounter = 1;
            var totalItemsCount = collItemHandheld.Rows.Count;

            foreach (DataRow collItemRowHandheld in collItemHandheld.Rows)
            {
                if (progress != null)
                {
                    progress.Report(String.Format(Properties.Resources.SyncingItemFormat, progressCounter, totalItemsCount));
                }

                var itemId = Convert.ToInt32(collItemRowHandheld["ItemId"]);
                ExCollItemTableRow newCollItemEntry = inboxRules.GetExItemData(inboxData.ExCollItemTable, itemId);
                // This is set before the column copy, so a client column named IsCurrent would
                // replace the 1.
                newCollItemEntry["IsCurrent"] = 1;

                foreach (DataColumn columnInServerTable in collItemServerTable.Columns)
                {
                    var clientFieldName = GetColumn(collItemHandheld, columnInServerTable.ColumnName);
                    if(clientFieldName != null)
                    {
                        newCollItemEntry[clientFieldName] = collItemRowHandheld[clientFieldName];
                    }
                }

                foreach (var entry in FieldMatching.Items)
                {
                    MatchFieldsWithDifferentNames(collItemHandheld.Columns, entry, newCollItemEntry, collItemRowHandheld, "CollItem");
                }

                newCollItemEntry["ExUpdKind"] = GetKind(Convert.ToInt16(collItemRowHandheld["UpdateKind"]));

                inboxRules.SetExItemData(newCollItemEntry);

                progressCounter++;
            }
        }

        /// <summary>
        /// Translates the handheld's UpdateKind code into the server's ExUpdKindType.
        /// </summary>
        private ExUpdKindType GetKind(short objUpdateKind)
        {
            switch ((UpdateKind)objUpdateKind)
            {
                case UpdateKind.New: return ExUpdKindType.New;
                case UpdateKind.Update:
                // NoEdits rows are sent with the Update kind, the same as edited rows.
                case UpdateKind.NoEdits: return ExUpdKindType.Update;
                case UpdateKind.Delete: return ExUpdKindType.Delete;
                case UpdateKind.Imported: return ExUpdKindType.Import;
                // Any other code, such as a number outside the enum, throws; SendToInbox catches
                // the exception and returns 0.
                default: throw new ArgumentOutOfRangeException(nameof(objUpdateKind));
            }
        }

        /// <summary>
        /// Copies handheld Image rows into ExImage rows keyed by ImageID. It also converts the
        /// stored picture bytes and looks up the taxon of the linked object.
        /// </summary>
        private void ProcessImages(PdaInDataSetRules inboxRules, ExJobDataSet inboxData, DataTable imagesHandheld, IProgress<string> progress)
        {
            if (imagesHandheld.Rows.Count == 0)
            {
                return;
            }

            var progressCounter = 1;
            var totalImagesCount = imagesHandheld.Rows.Count;

            // The dataset's ExImage table must be the typed ExImageTable. Otherwise the cast
            // throws, and SendToInbox returns 0.
            var imageTable = (ExImageTable)inboxData.Tables["ExImage"];
            foreach (DataRow imghndRow in imagesHandheld.Rows)
            {
                if (progress != null)
                {
                    progress.Report(String.Format(Properties.Resources.SyncingImagesFormat, progressCounter, totalImagesCount));
                }

                int imageId = Convert.ToInt32(imghndRow["ImageID"]);
                ExImageTableRow newImageTableRow = inboxRules.GetExItemData(imageTable, imageId);

                foreach (DataColumn currentColumnServer in imageTable.Columns)
                {
                    var clientFieldName = GetColumn(imagesHandheld, currentColumnServer.ColumnName);
                    if (clientFieldName != null)
                    {
                        // ImageFull holds raw bytes, which are not copied directly. They go as a
                        // stream to OpenAndPrepImageData, together with the row's ImageDate as
                        // text.
                        if (clientFieldName == "ImageFull")
                        {
                            using (var fileStream = new MemoryStream((byte[])imghndRow["ImageFull"]))
                            {
                                ExImageTableRules.OpenAndPrepImageData(newImageTableRow, fileStream, 0,
                                    Convert.ToString(imghndRow["ImageDate"]));
                            }
                        }
                        else
                        {
                            newImageTableRow[clientFieldName] = imghndRow[clientFieldName];
                        }
                        // This is assigned once for each matched column, so ExUpdKind is set only
                        // when at least one server column exists in the client table.
                        newImageTableRow["ExUpdKind"] = GetKind(Convert.ToInt16(imghndRow["UpdateKind"]));
                    }
                }

                foreach (var entry in FieldMatching.Images)
                {
                    MatchFieldsWithDifferentNames(imagesHandheld.Columns, entry, newImageTableRow, imghndRow, "Image");
                }

                try
                {
                    // The taxon is looked up only for a positive ObjectID. A lookup or conversion
                    // failure, such as a DBNull ObjectID, is logged below, and the image row is
                    // still stored with whatever TaxonID it already has.
                    if (newImageTableRow["ObjectID"] != null && Convert.ToInt32(newImageTableRow["ObjectID"]) > 0)
                    {
                        // A CollObjectRepo is created and disposed for every image row that has an
                        // object.
                        using (var repo = new CollObjectRepo("SERVER"))
                        {
                            newImageTableRow["TaxonID"] = repo.FetchTaxonIdByObjectId(Convert.ToInt32(newImageTableRow["ObjectID"]));
                        }
                    }
                }
                catch (Exception ex)
                {
                    _loggingService.Error(ex, $"ProcessImages, failed assigning Taxon to objectid {newImageTableRow["ObjectID"]}");
                }

                inboxRules.SetExItemData(newImageTableRow);
                progressCounter++;
            }
        }

        /// <summary>
        /// Builds the single job row for this upload and returns the handheld's collection id for
        /// SendToInbox to report.
        /// </summary>
        private int CreateNewJob(PdaInDataSetRules inboxRules, ExJobDataSet inboxData, string path)
        {
            var collId = GetCollectionId(path);

            // Replaces the shared credential rules in GlobalsService, sets their collection id and
            // reloads StaticDataSet.Code, all before any data row is processed.
            GlobalsService.CredRules = new UserCredDataSetRules(DbConfig.DbSettings, StaticDataSet.LookupData);
            GlobalsService.CredRules.SetCollID(StaticDataSet.UserCred, collId);

            new CodeDataSetRules(DbConfig.DbSettings, StaticDataSet.LookupData).FillData(StaticDataSet.Code);
            var exJobRow = inboxRules.GetExJobData(inboxData);
            // The source name embeds the current local time, formatted with DateTime's default
            // ToString.
            exJobRow.ValSourceName = $"IrisBG Handheld [{DateTime.Now}]";
            exJobRow.ValStatusInfo = "Upload";
            exJobRow.ValCollID = collId;

            inboxRules.SetExJobData(exJobRow);
            // CollID is also written straight into the first ExJobTable row after SetExJobData.
            inboxData.ExJobTable.Rows[0]["CollID"] = collId;

            return collId;
        }

        /// <summary>
        /// Copies handheld CollInsp rows into ExCollInsp rows keyed by InspID, using the same two
        /// passes as the other Process methods.
        /// </summary>
        private void ProcessInspections(PdaInDataSetRules inboxRules, ExJobDataSet inboxData, DataTable collInspectionsHandheld, IProgress<string> progress)
        {
            DataTable collInspServerTable = inboxData.Tables["ExCollInsp"];

            var progressCounter = 1;
            var totalInspectionCount = collInspectionsHandheld.Rows.Count;

            foreach (DataRow collInspectionHandheld in collInspectionsHandheld.Rows)
            {
                if (progress != null)
                {
                    progress.Report(String.Format(Properties.Resources.SyncingInspectionFormat, progressCounter, totalInspectionCount));
                }

                int inspId = Convert.ToInt32(collInspectionHandheld["InspID"]);
                // Inspections obtain their server row through GetExCollInspData rather than
                // GetExItemData.
                ExCollInspTableRow collInspectionServer = inboxRules.GetExCollInspData(inboxData.ExCollInspTable, inspId);

                // Step 1. Perform dynamic matching

                foreach (DataColumn col in collInspServerTable.Columns)
                {
                    var clientFieldName = GetColumn(collInspectionsHandheld, col.ColumnName);
                    if (clientFieldName != null)
                    {
                        collInspectionServer[clientFieldName] = collInspectionHandheld[clientFieldName];
                    }
                }

                // Step 2. Match fields manually

                foreach (var entry in FieldMatching.Inspections)
                {
                    MatchFieldsWithDifferentNames(collInspectionsHandheld.Columns, entry, collInspectionServer, collInspectionHandheld, "CollInsp");
                }

                collInspectionServer["ExUpdKind"] = GetKind(Convert.ToInt16(collInspectionHandheld["UpdateKind"]));

                inboxRules.SetExItemData(collInspectionServer);

                progressCounter++;
            }
        }

        /// <summary>
        /// Applies one FieldMatching entry for a pair of differently named fields. T and T1 are
        /// only passed through to the entry.
        /// </summary>
        private void MatchFieldsWithDifferentNames<T, T1>(DataColumnCollection columns, FieldMatchingEntry<T, T1> kv, DataRow serverRow, DataRow clientRow, string tableName)
        {
            // This check compares names exactly, with case, unlike GetColumn.
            if (columns.Cast<DataColumn>().Any(dc => dc.ColumnName == kv.ClientFieldName))
            {
                _loggingService.Info($"Matching {kv.ServerFieldName} to {kv.ClientFieldName}");

                // The boolean tells the entry whether the client column exists. Both branches log
                // and delegate, so a missing column never raises an error here.
                kv.SetValueInServerOldSynch(clientRow, serverRow, true);
                    
            }
            else
            {
                _loggingService.Info($"The field {kv.ClientFieldName} not found in the table {tableName} in the client DataChange file");
                
                kv.SetValueInServerOldSynch(clientRow, serverRow, false);
            }
        }

        /// <summary>
        /// Copies handheld CollEvent rows into ExCollEvent rows keyed by EventID and reports
        /// progress through SyncingTaskFormat.
        /// </summary>
        private void ProcessEvents(PdaInDataSetRules inboxRules, ExJobDataSet inboxData, DataTable collEventHandheld, IProgress<string> progress)
        {
            DataTable collEventServerTable = inboxData.Tables["ExCollEvent"];

            var progressCounter = 1;
            var totalEventsCount = collEventHandheld.Rows.Count;

            foreach (DataRow collEventRowHandheld in collEventHandheld.Rows)
            {
                if (progress != null)
                {
                    progress.Report(String.Format(Properties.Resources.SyncingTaskFormat, progressCounter, totalEventsCount));
                }
                int eventId = Convert.ToInt32(collEventRowHandheld["EventID"]);

                ExCollEventTableRow collEventServer = inboxRules.GetExCollEventData(inboxData.ExCollEventTable, eventId);
                // The handheld EventID is kept in EventIDRel before the column copy, so a client
                // column of that name would overwrite it.
                collEventServer["EventIDRel"] = eventId;

                // Step 1. Perform dynamic matching

                foreach (DataColumn colSrv in collEventServerTable.Columns)
                {
                    var clientFieldName = GetColumn(collEventHandheld, colSrv.ColumnName);
                    if (clientFieldName != null)
                    {
                        collEventServer[clientFieldName] = collEventRowHandheld[clientFieldName];
                    }
                }

                // Step 2. Match fields manually
                foreach (var entry in FieldMatching.Events)
                {
                    MatchFieldsWithDifferentNames(collEventHandheld.Columns, entry, collEventServer, collEventRowHandheld, "CollEvent");
                }

                collEventServer["ExUpdKind"] = GetKind(Convert.ToInt16(collEventRowHandheld["UpdateKind"]));
                inboxRules.SetExItemData(collEventServer);
                progressCounter++;
            }
        }

        /// <summary>
        /// Copies handheld CollEventEntry rows into ExCollEventEntry rows keyed by EventEntryID.
        /// SendToInbox calls it last, after events and inspections.
        /// </summary>
        private void ProcessEventEntries(PdaInDataSetRules inboxRules, ExJobDataSet inboxData, DataTable collEventEntriesHandheld, IProgress<string> progress)
        {
            DataTable collEventEntryTable = inboxData.Tables["ExCollEventEntry"];

            var progressCounter = 1;
            var totalEventEntriesCount = collEventEntriesHandheld.Rows.Count;

            foreach (DataRow collEventEntryRowHandheld in collEventEntriesHandheld.Rows)
            {
                if (progress != null)
                {
                    progress.Report(String.Format(Properties.Resources.SyncingTaskEntryFormat, progressCounter, totalEventEntriesCount));
                }

                var eventEntryId = Convert.ToInt32(collEventEntryRowHandheld["EventEntryID"]);
                ExCollEventEntryTableRow collEventEntryServer = inboxRules.GetExCollEventEntryData(inboxData.ExCollEventEntryTable, eventEntryId);

                // Step 1. Perform dynamic matching

                foreach (DataColumn col in collEventEntryTable.Columns)
                {
                    var clientFieldName = GetColumn(collEventEntriesHandheld, col.ColumnName);
                    if (clientFieldName != null)
                    {
                        collEventEntryServer[clientFieldName] = collEventEntryRowHandheld[clientFieldName];
                    }
                }

                // Step 2. Match fields manually

                foreach (var entry in FieldMatching.EventEntries)
                {
                    MatchFieldsWithDifferentNames(collEventEntriesHandheld.Columns, entry, collEventEntryServer, collEventEntryRowHandheld, "CollEventEntry");
                }

                collEventEntryServer["ExUpdKind"] = GetKind(Convert.ToInt16(collEventEntryRowHandheld["UpdateKind"]));
                inboxRules.SetExItemData(collEventEntryServer);

                progressCounter++;
            }
        }

        /// <summary>
        /// Loads the named table from the handheld file into a new DataTable of the same name,
        /// opening a separate connection for each call.
        /// </summary>
        private DataTable CreateClientDataTable(string path, string tableName)
        {
            using (var cn = new SQLiteConnection("Data Source=" + path))
            {
                cn.Open();

                // Only rows with a non-null UpdateKind are read, so Convert.ToInt16 in each
                // Process method never receives DBNull.
                using (var cmd = new SQLiteCommand($"SELECT * FROM {tableName} WHERE NOT UpdateKind IS NULL", cn))
                {
                    var adap = new SQLiteDataAdapter(cmd);
                    var dt = new DataTable(tableName);
                    adap.Fill(dt);

                    return dt;
                }
            }
        }

        /// <summary>
        /// Returns the given server column name when the client table has a column equal to it
        /// ignoring case, and null otherwise. Callers index the client row by that returned name.
        /// </summary>
        private string GetColumn(DataTable table, string name)
        {
            foreach (DataColumn col in table.Columns)
            {
                // Both sides are uppercased with the current culture, so "objectid" and "ObjectID"
                // match.
                if (col.ColumnName.ToUpper() == name.ToUpper()) return name;
            }
            return null;
        }

    }
}
