/*
 * Reads changed rows from a handheld SQLite file and writes them into the server's import ("Ex")
 * tables under one new job. Load opens the client file once per table, keeps only rows whose
 * UpdateKind is set, turns them into DTO lists, and runs the FieldMatching rules that copy client
 * columns or mark them as missing. Post then loads the code lists and contacts, opens a
 * transaction on the server connection and creates the job. Inside it, Post inserts tasks with
 * their entries, then inspections, accessions, items and images; each row gets an ExItemID from
 * the TableNextId counter and a 1-based ExSourceRow. Post works on the lists and CollectionId that
 * Load fills; without Load they stay empty and zero.
 */
namespace LorreLio.BusinessLayer.Post
{
    using LorreLio.BusinessLayer.Helpers;
    using LorreLio.BusinessLayer.Properties;
    using LorreLio.BusinessLayer.Services;
    using TellaZo.DataLayer;
    using TellaZo.DataLayer2.Utils;
    using DatabaseVersion = TellaZo.DataLayer2.Model.DatabaseVersion;
    using ExCollEvent = TellaZo.DataLayer.Model.ExCollEvent;
    using ExCollItem = TellaZo.DataLayer.Model.ExCollItem;
    using ExCollObject = TellaZo.DataLayer.Model.ExCollObject;
    using ExImage = TellaZo.DataLayer.Model.ExImage;
    using ExJob = TellaZo.DataLayer.Model.ExJob;
    using ExtContact = TellaZo.DataLayer.Model.ExtContact;
    using TableNextId = TellaZo.DataLayer.Model.TableNextId;
    using Pocos;
    using ServiceStack.OrmLite;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using ExCollEventEntry = LorreLio.BusinessLayer.Post.Pocos.ExCollEventEntry;

    /// <summary>
    /// One instance carries state across calls: Load replaces the public lists, Post reads and
    /// changes them, and the code list and contact caches are filled on the first Post and reused
    /// after that.
    /// </summary>
    public class PostSession
    {
        private readonly IDbConnection _dbConnection;
        private readonly ILoggingService _loggingService;

        /// <summary>
        /// Cache filled by LoadCodeLists only while empty, so it is read from the server at most
        /// once per instance; GetCodeListCode and InsertEvents turn code IDs into CodeValue strings
        /// from it.
        /// </summary>
        private List<CodeList> _codeLists = new List<CodeList>();
        /// <summary>
        /// Cache filled by LoadContacts only while empty; accessions and events turn ContactID
        /// values into ContactCode strings from it.
        /// </summary>
        private List<ExtContact> _contacts = new List<ExtContact>();

        public PostSession(IDbConnection dbConnection, ILoggingService loggingService)
        {
            _dbConnection = dbConnection;
            _loggingService = loggingService;
            // Runs in the constructor, so it has run before Load or Post touch any data.
            RegisterLicenseHelper.Register();
        }

        /// <summary>
        /// Set only by Load, from the client file's COLLECTION table, and stamped onto the job,
        /// every accession and every event.
        /// </summary>
        public int CollectionId { get; private set; }

        /// <summary>
        /// Assigned by CreateJob; every insert step reads Job.JobID, so the job must be created
        /// before any rows are inserted.
        /// </summary>
        public ExJob Job { get; set; }

        public List<ExCollObject> Accessions { get; set; } = new List<ExCollObject>();

        public List<ExCollItem> Items { get; set; } = new List<ExCollItem>();

        public List<ExImage> Images { get; set; } = new List<ExImage>();

        public List<ExCollEvent> Events { get; set; } = new List<ExCollEvent>();

        public List<ExCollEvent> InvalidTasks { get; set; } = new List<ExCollEvent>();

        public List<ExCollEventEntry> EventEntries { get; set; } = new List<ExCollEventEntry>();

        public List<ExCollInsp> Inspections { get; set; } = new List<ExCollInsp>();

        /// <summary>
        /// Builds the job row, takes its ID from the "ExJob" counter, inserts it and advances the
        /// counter. Any exception is logged and returned as false instead of being thrown. Job is
        /// assigned before the insert, so after a failure it still holds the unsaved object.
        /// </summary>
        public bool CreateJob(string modInit)
        {
            try
            {
                // The ID is read here and the counter is advanced only after the insert succeeds.
                // Inside Post both calls run on the connection that holds the open OrmLite
                // transaction, so a rollback undoes the job row and the counter step together.
                Job = new ExJob
                {
                    JobID = GetNextId(_dbConnection, "ExJob"),
                    CollID = CollectionId,
                    ExJobKind = 1,
                    SourceType = 2,
                    ExJobStatus = 0,
                    ModDate = DateTime.Now,
                    RegDate = DateTime.Now,
                    SourceName = $"IrisBG Handheld [{DateTime.Now}]",
                    SourceVersion = null,
                    ModInit = modInit,
                    RegInit = modInit,
                    StatusInfo = "Upload",
                };

                _loggingService.Info($"Insert job {Job.JobID}...");
                _dbConnection.Insert(Job);
                IncrementNextId(_dbConnection, Job.JobID, "ExJob");
                _loggingService.Info($"Created job: {Job.JobID}, {Job.SourceName}");

                return true;
            }
            catch (Exception e)
            {
                _loggingService.Error(e, "Failed to create a job.");
                return false;
            }
        }

        /// <summary>
        /// CreateJob leaves NextId at JobID + 1, so subtracting one gives the newest job's ID: with
        /// NextId 42 the result is 41. This only holds while every use of the "ExJob" counter
        /// advances it by exactly one.
        /// </summary>
        public int GetLastJobId()
        {
            return _dbConnection.Single<TableNextId>(t => t.TabKey == "ExJob").NextId - 1;
        }

        /// <summary>
        /// Loads six client tables in a fixed order and calls progress before each one. A
        /// cancellation seen between tables returns false and leaves the lists loaded so far in
        /// place. Any exception, including one from the matching helpers, is logged and returned as
        /// false.
        /// </summary>
        public bool Load(string path, Action<string> progress, DatabaseVersion dbVersion, CancellationToken cancellationToken)
        {
            try
            {
                progress.Invoke(Resources.VerboseLoading);
                // The collection ID is read first, so it is set even when a later table fails.
                CollectionId = GetCollectionId(path);

                progress.Invoke(Resources.LoadingAccessions);
                _loggingService.Info(Resources.LoadingAccessions);
                var accDataTable = CreateClientDataTable(path, "CollObject");
                // The same DataTable goes to the matching step, so matching reads the raw row
                // values by column name and not only what the DTO conversion filled.
                Accessions = DataTableToDto.GetList<ExCollObject>(accDataTable, true);
                MatchAccessions(accDataTable, Accessions, dbVersion, _loggingService);
                _loggingService.Info("Loaded " + Accessions.Count);

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                progress.Invoke(Resources.LoadingItems);
                _loggingService.Info(Resources.LoadingItems);
                var itemDataTable = CreateClientDataTable(path, "CollItem");
                Items = DataTableToDto.GetList<ExCollItem>(itemDataTable, true);
                MatchItems(itemDataTable, Items, dbVersion, _loggingService);
                _loggingService.Info("Loaded " + Items.Count);

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                progress.Invoke(Resources.LoadingImages);
                _loggingService.Info(Resources.LoadingImages);
                var imagesDt = CreateClientDataTable(path, "Image");
                Images = DataTableToDto.GetList<ExImage>(imagesDt, true);
                MatchImages(imagesDt, Images, dbVersion, _loggingService);
                _loggingService.Info("Loaded " + Images.Count);

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                progress.Invoke(Resources.LoadingTasks);
                _loggingService.Info(Resources.LoadingTasks);
                var eventDt = CreateClientDataTable(path, "CollEvent");
                Events = DataTableToDto.GetList<ExCollEvent>(eventDt, true);
                MatchEvents(eventDt, Events, dbVersion, _loggingService);
                _loggingService.Info("Loaded " + Events.Count);

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                progress.Invoke(Resources.LoadingInspections);
                _loggingService.Info(Resources.LoadingInspections);
                var inspDataTable = CreateClientDataTable(path, "CollInsp");
                Inspections = DataTableToDto.GetList<ExCollInsp>(inspDataTable, true);
                MatchInspections(inspDataTable, Inspections, dbVersion, _loggingService);
                _loggingService.Info("Loaded " + Inspections.Count);

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                progress.Invoke(Resources.LoadingEntries);
                _loggingService.Info(Resources.LoadingEntries);
                var evtEntryDt = CreateClientDataTable(path, "CollEventEntry");
                EventEntries = DataTableToDto.GetList<ExCollEventEntry>(evtEntryDt, true);
                MatchEventEntries(evtEntryDt, EventEntries, dbVersion, _loggingService);
                _loggingService.Info("Loaded " + EventEntries.Count);

                // Cancellation during the last table still returns false, even though every list
                // is loaded by then.
                return !cancellationToken.IsCancellationRequested;
            }
            catch (Exception e)
            {
                _loggingService.Error(e, "Failed to load the app database.");
                return false;
            }
        }

        /// <summary>
        /// For each event entry mapping and each client row, the DTO with the same EventEntryID is
        /// found and the mapping either copies the column value or marks the field as missing. The
        /// work grows with mappings × rows × list length, because FirstOrDefault scans the list.
        /// Rows with no matching DTO are skipped. A null key cell makes Convert.ToInt32 throw, and
        /// Load catches that.
        /// </summary>
        private static void MatchEventEntries(DataTable evtEntryDt, List<ExCollEventEntry> eventEntries, DatabaseVersion dbVersion, ILoggingService loggingService)
        {
            foreach (var fm in FieldMatching.EventEntries)
            {
                foreach (DataRow row in evtEntryDt.Rows)
                {
                    var dtoEventEntry = eventEntries.FirstOrDefault(i => i.EventEntryID == Convert.ToInt32(row["EventEntryID"]));
                    if (dtoEventEntry != null)
                    {
                        // The column check depends only on the mapping, not on the row, so a
                        // missing column is logged once for every row that has a DTO.
                        if (evtEntryDt.Columns.Cast<DataColumn>().Any(dc => dc.ColumnName == fm.ClientFieldName))
                        {
                            fm.SetValueInServer(dtoEventEntry, row, fm.ClientFieldName, true, dbVersion);
                        }
                        else
                        {
                            loggingService.Info("Could not match " + fm.ClientFieldName + " in events");
                            fm.MarkClientDoesNotHaveField.Invoke(dtoEventEntry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the event entries, keyed by EventID: if the column is present its value
        /// is copied, otherwise the field is marked as missing on the DTO.
        /// </summary>
        private static void MatchEvents(DataTable eventDt, List<ExCollEvent> events, DatabaseVersion dbVersion, ILoggingService loggingService)
        {
            foreach (var fm in FieldMatching.Events)
            {
                foreach (DataRow row in eventDt.Rows)
                {
                    var collEvent = events.FirstOrDefault(i => i.EventID == Convert.ToInt32(row["EventID"]));
                    if (collEvent != null)
                    {
                        if (eventDt.Columns.Cast<DataColumn>().Any(dc => dc.ColumnName == fm.ClientFieldName))
                        {
                            fm.SetValueInServer(collEvent, row, fm.ClientFieldName, true, dbVersion);
                        }
                        else
                        {
                            loggingService.Info("Could not match " + fm.ClientFieldName + " in events");
                            fm.MarkClientDoesNotHaveField.Invoke(collEvent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, keyed by ImageID; a missing column is logged and marked for each matched
        /// image.
        /// </summary>
        private static void MatchImages(DataTable imagesDt, List<ExImage> images, DatabaseVersion dbVersion, ILoggingService loggingService)
        {
            foreach (var fm in FieldMatching.Images)
            {
                foreach (DataRow row in imagesDt.Rows)
                {
                    var imageDto = images.FirstOrDefault(i => i.ImageID == Convert.ToInt32(row["ImageID"]));
                    if (imageDto != null)
                    {
                        if (imagesDt.Columns.Cast<DataColumn>().Any(dc => dc.ColumnName == fm.ClientFieldName))
                        {
                            fm.SetValueInServer(imageDto, row, fm.ClientFieldName, true, dbVersion);
                        }
                        else
                        {
                            loggingService.Info("Could not match " + fm.ClientFieldName + " in images");
                            fm.MarkClientDoesNotHaveField.Invoke(imageDto);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other matchers, SetValueInServer is always called and receives whether the
        /// column exists. MarkClientDoesNotHaveField is never invoked here, so each item mapping
        /// handles the missing-column case itself.
        /// </summary>
        private static void MatchItems(DataTable itemDt, List<ExCollItem> items, DatabaseVersion dbVersion, ILoggingService loggingService)
        {
            foreach (var fm in FieldMatching.Items)
            {
                foreach (DataRow row in itemDt.Rows)
                {
                    var collItemDto = items.FirstOrDefault(i => i.ItemID == Convert.ToInt32(row["ItemID"]));
                    if (collItemDto != null)
                    {
                        bool isClientFiledExisting = itemDt.Columns.Cast<DataColumn>().Any(dc => dc.ColumnName == fm.ClientFieldName);
                        if (!isClientFiledExisting)
                        {
                            loggingService.Info("Could not match " + fm.ClientFieldName + " in items");
                        }

                        fm.SetValueInServer(collItemDto, row, fm.ClientFieldName, isClientFiledExisting, dbVersion);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, keyed by ObjectID; marks made here are later resolved in InsertAccession
        /// against the server row.
        /// </summary>
        private static void MatchAccessions(DataTable accessionDt, List<ExCollObject> accessions, DatabaseVersion dbVersion, ILoggingService loggingService)
        {
            foreach (var fm in FieldMatching.Accessions)
            {
                foreach (DataRow row in accessionDt.Rows)
                {
                    var accDto = accessions.FirstOrDefault(i => i.ObjectID == Convert.ToInt32(row["ObjectID"]));
                    if (accDto != null)
                    {
                        if (accessionDt.Columns.Cast<DataColumn>().Any(dc => dc.ColumnName == fm.ClientFieldName))
                        {
                            fm.SetValueInServer(accDto, row, fm.ClientFieldName, true, dbVersion);
                        }
                        else
                        {
                            loggingService.Info("Could not match " + fm.ClientFieldName + " in accessions");
                            fm.MarkClientDoesNotHaveField.Invoke(accDto);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, keyed by InspID; marks are resolved in AddInspectionEntries.
        /// </summary>
        private static void MatchInspections(DataTable inspDataTable, List<ExCollInsp> inspections, DatabaseVersion dbVersion, ILoggingService loggingService)
        {
            foreach (var fm in FieldMatching.Inspections)
            {
                foreach (DataRow row in inspDataTable.Rows)
                {
                    var insp = inspections.FirstOrDefault(i => i.InspID == Convert.ToInt32(row["InspID"]));
                    if (insp != null)
                    {
                        if (inspDataTable.Columns.Cast<DataColumn>().Any(dc => dc.ColumnName == fm.ClientFieldName))
                        {
                            fm.SetValueInServer(insp, row, fm.ClientFieldName, true, dbVersion);
                        }
                        else
                        {
                            loggingService.Info("Could not match " + fm.ClientFieldName + " in inspections");
                            fm.MarkClientDoesNotHaveField.Invoke(insp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when the lists cannot be loaded, when the job cannot be created, or
        /// when an insert throws. A cancellation is rolled back and still returns true, so callers
        /// must check their own token to tell it apart from success.
        /// </summary>
        public bool Post(string modInit, Action<string> progress, CancellationToken cancellationToken)
        {
            progress.Invoke(Resources.VerbosePosting);
            try
            {
                // Both caches are filled before the transaction opens, so a failure here stops the
                // post before anything is written.
                LoadCodeLists();
                LoadContacts();
            }
            catch (Exception e)
            {
                _loggingService.Error(e, "Failed to load the lists. Cannot post.");
                return false;
            }

            _loggingService.Info("Start transaction");
            using (var trans = _dbConnection.OpenTransaction())
            {
                // CreateJob catches its own exceptions, so its failure only shows in the return
                // value; the job insert is the first write in the transaction.
                if (!CreateJob(modInit))
                {
                    trans.Rollback();
                    return false;
                }

                try
                {
                    // erst alle tasks und inspections, dann die objects
                    if (Events.Any())
                    {
                        // Shared by ref between both InsertEvents calls, so tasks and inspections
                        // get one running ExSourceRow sequence: with 3 tasks they get 1–3 and the
                        // first inspection gets 4.
                        var eventsRow = 1;

                        _loggingService.Info($"Inserting {Events.Count(e => e.EventKind == (int)EventKind.Task)} tasks");
                        InsertEvents(EventKind.Task, ref eventsRow);
                        if (cancellationToken.IsCancellationRequested)
                        {
                            trans.Rollback();
                            return true;
                        }

                        _loggingService.Info($"Inserting {Events.Count(e => e.EventKind == (int)EventKind.Inspection)} inspections");
                        InsertEvents(EventKind.Inspection, ref eventsRow);
                        if (cancellationToken.IsCancellationRequested)
                        {
                            _loggingService.Info("Post to inbox cancelled");
                            trans.Rollback();
                            return true;
                        }
                    }

                    // Accessions count their own ExSourceRow from 1, independent of the events.
                    var accessionRow = 1;
                    _loggingService.Info($"Inserting {Accessions.Count} accessions");
                    foreach (var accession in Accessions)
                    {
                        InsertAccession(accession, accessionRow);
                        accessionRow++;

                        if (cancellationToken.IsCancellationRequested)
                        {
                            _loggingService.Info("Post to inbox cancelled");
                            trans.Rollback();
                            return true;
                        }
                    }

                    // InsertItems and InsertImages do not check the token inside their loops, so a
                    // cancellation is only noticed after both have finished.
                    InsertItems();
                    InsertImages();

                    // A late cancellation neither commits nor calls Rollback; the using block
                    // disposes the uncommitted transaction and the method still returns true.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _loggingService.Info("Post to inbox cancelled");
                    }
                    else
                    {
                        // Commit is the only path that keeps the job and all its rows.
                        trans.Commit();
                        _loggingService.Info("Post to inbox ended successfully");
                    }
                }
                catch (Exception e)
                {
                    // The transaction is disposed without a commit when the using block is left,
                    // so none of this job's rows are kept.
                    _loggingService.Error(e, "Failed to send all data to the inbox.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Stamps the collection, job and source row on the accession, merges in the existing
        /// server record when ObjectID is positive, turns code IDs into code strings, then assigns
        /// an ExItemID and inserts the row. Accessions with ObjectID 0 or below skip the server
        /// merge.
        /// </summary>
        private void InsertAccession(ExCollObject accession, int accessionRow)
        {
            accession.CollID = CollectionId;
            accession.JobID = Job.JobID;
            accession.ExSourceRow = accessionRow;

            _loggingService.Info($"Insert accession {accession.ObjectID} for job {Job.JobID}");
            if (accession.ObjectID > 0)
            {
                // Single yields null when the server no longer has the object; the insert still
                // goes ahead, using client values only.
                var currentAccession = _dbConnection.Single<CollObject>(o => o.ObjectID == accession.ObjectID);
                if (currentAccession == null)
                {
                    _loggingService.Info($"The accession {accession.ObjectID} does not exist in the database anymore");
                }
                else
                {
                    _loggingService.Info("Load existing accession " + currentAccession.AccNoFull);
                    // Copies server-only columns over whatever the client DTO held, including null
                    // values.
                    FillCollObjectFieldsOnlyExistingOnServer(accession, currentAccession);

                    if (currentAccession.ContactID.HasValue)
                    {
                        // The code comes from the contact cache using the server's ContactID; it
                        // is null when that contact is not cached.
                        accession.ContactCode = _contacts.FirstOrDefault(c => c.ContactID == currentAccession.ContactID.Value)?.ContactCode;
                        _loggingService.Info($"Added contact {accession.ContactID} to accession.");
                    }

                    if (!accession.DonorTypeID.HasValue)
                    {
                        accession.DonorTypeID = currentAccession.DonorTypeID;
                    }

                    if (!accession.DetNameID.HasValue)
                    {
                        accession.DetNameID = currentAccession.DetNameID;
                    }
                    if (accession.AccNoCons == null)
                    {
                       accession.AccNoCons = currentAccession.AccNoCons;
                    }

                    accession.AccUuid = currentAccession.AccUuid;
                }

                // Resolvers run after the server copy, so they have the last word on fields the
                // client lacked. They also run when currentAccession is null, and then each
                // resolver receives null.
                foreach (var fm in FieldMatching.Accessions)
                {
                    fm.SolveClientDoesNotHaveField.Invoke(accession, currentAccession);
                }
            }

            // GetCodeListCode gives null for an unknown ID, while GetRestrictionCode gives an
            // empty string.
            if (accession.DetTypeID.HasValue)
            {
                accession.DetTypeText = GetCodeListCode(accession.DetTypeID.Value);
            }

            if (accession.SexTypeID.HasValue)
            {
                accession.SexTypeCode = GetCodeListCode(accession.SexTypeID.Value);
            }

            if (accession.RestrictID.HasValue)
            {
                accession.RestrictCode = GetRestrictionCode(accession.RestrictID.Value);
            }

            if (accession.DonorTypeID.HasValue)
            {
                accession.DonorTypeCode = GetCodeListCode(accession.DonorTypeID.Value);
            }

            if (accession.PropHistID.HasValue)
            {
                accession.PropHistCode = GetCodeListCode(accession.PropHistID.Value);
            }

            if (accession.DetLevelID.HasValue)
            {
                accession.DetLevelCode = GetCodeListCode(accession.DetLevelID.Value);
            }

            if (accession.ProvenanceID.HasValue)
            {
                accession.ProvenanceCode = GetCodeListCode(accession.ProvenanceID.Value);
            }

            if (accession.MatTypeID.HasValue)
            {
                accession.MatTypeCode = GetCodeListCode(accession.MatTypeID.Value);
            }

            // This second lookup overwrites the RestrictCode set above; for an unknown RestrictID
            // the final value is null rather than empty.
            if (accession.RestrictID.HasValue)
            {
                var restriction = _dbConnection.Single<Restriction>(r => r.RestrictID == accession.RestrictID.Value);
                accession.RestrictCode = restriction?.RestrictCode;
            }

            // Read the counter, advance it, then insert: the same three steps, in the same order,
            // as every other Ex table uses here.
            accession.ExItemID = GetNextId(_dbConnection, "ExCollObject");
            IncrementNextId(_dbConnection, accession.ExItemID, "ExCollObject");
            _dbConnection.Insert(accession);
        }

        /// <summary>
        /// Gives an empty string, not null, when no restriction has the ID.
        /// </summary>
        private string GetRestrictionCode(int restrictId)
        {
            var restriction = _dbConnection.Single<Restriction>(o => o.RestrictID == restrictId);
            if (restriction == null)
            {
                return string.Empty;
            }

            return restriction.RestrictCode;
        }

        /// <summary>
        /// Copies unconditionally: a null server value replaces any client value for these columns.
        /// </summary>
        private static void FillCollObjectFieldsOnlyExistingOnServer(ExCollObject accession, CollObject currentAccession)
        {
            accession.AccNoCons = currentAccession.AccNoCons;
            accession.AccUuid = currentAccession.AccUuid;
            accession.ContactID = currentAccession.ContactID;
            accession.DetPerson = currentAccession.DetPerson;
            accession.DetRefPubl = currentAccession.DetRefPubl;
            accession.DonorTypeID = currentAccession.DonorTypeID;
            accession.ExternalDupl = currentAccession.ExternalDupl;
            accession.IndividualId = currentAccession.IndividualId;
            accession.IpenNumber = currentAccession.IpenNumber;
            accession.LabelText = currentAccession.LabelText;
            accession.LifeStageID = currentAccession.LifeStageID;
            accession.ObjectIDRef = currentAccession.ObjectIDRef;
            accession.PlotID = currentAccession.PlotID;
            accession.PopNo = currentAccession.PopNo;
            accession.PopSpecNo = currentAccession.PopSpecNo;
            accession.ProjectID = currentAccession.ProjectID;
            accession.Purpose = currentAccession.Purpose;
            accession.ReceivedDate = currentAccession.ReceivedDate;
            accession.ReceivedRef = currentAccession.ReceivedRef;
            accession.RefPersInit = currentAccession.RefPersInit;
            accession.AgeID = currentAccession.AgeID;
            accession.CollDateEnd = currentAccession.CollDateEnd;
            accession.CollMethodID = currentAccession.CollMethodID;
            accession.IncomingNo = currentAccession.IncomingNo;
        }

        /// <summary>
        /// Resolves code and text columns for each item, merges server-only fields for existing
        /// items, then inserts the item with its own 1-based ExSourceRow and an ExItemID from the
        /// "ExCollItem" counter.
        /// </summary>
        private void InsertItems()
        {
            var itemRow = 1;
            _loggingService.Info($"Adding items for job {Job.JobID}.");

            foreach (var item in Items)
            {
                item.JobID = Job.JobID;
                item.ExSourceRow = itemRow;
                itemRow++;

                // Lookups run only for positive IDs. The place and status results are used without
                // a null check, so a missing server row raises NullReferenceException, which Post
                // catches and reports as false.
                if (item.ItemTypeID > 0)
                {
                    _loggingService.Info($"Setting ItemTypeCode for item {item.ItemNo}, accession {item.ObjectID}, job {Job.JobID}.");
                    var type = _dbConnection.Single<ItemType>(t => t.ItemTypeID == item.ItemTypeID);
                    item.ItemTypeCode = type?.ItemTypeCode;
                }

                if (item.PlaceID > 0)
                {
                    _loggingService.Info($"Setting PlaceCode and PlaceCodeTree for item {item.ItemNo}, accession {item.ObjectID}, job {Job.JobID}.");
                    var location = _dbConnection.Single<CollLocation>(l => l.PlaceID == item.PlaceID);
                    item.PlaceCode = location.PlaceCode;
                    item.PlaceCodeTree = location.PlaceCodeTree;
                }

                if (item.StatusID > 0)
                {
                    _loggingService.Info($"Setting StatusText and StatusCode for item {item.ItemNo}, accession {item.ObjectID}, job {Job.JobID}.");
                    var status = _dbConnection.Single<ItemStatus>(i => i.StatusID == item.StatusID);
                    item.StatusText = status.StatusText;
                    item.StatusCode = status.StatusCode;
                }

                if (item.Condition.HasValue)
                {
                    // Condition is on the six-level scale here (see FieldMatching.Items). Stores
                    // the enum name; a value with no enum member is stored as its number.
                    item.ConditionText = ((ItemConditionTypeNew)item.Condition).ToString();
                }

                if (item.RestrictID.HasValue)
                {
                    item.RestrictCode = GetRestrictionCode(item.RestrictID.Value);
                }

                if (item.LabelTypeID.HasValue)
                {
                    item.LabelTypeCode = GetLabelCode(item.LabelTypeID.Value);
                }

                if (item.LabelTypeID2.HasValue)
                {
                    item.LabelTypeCode2 = GetLabelCode(item.LabelTypeID2.Value);
                }

                if (item.LabelStatusID.HasValue)
                {
                    item.LabelStatusCode = GetCodeListCode(item.LabelStatusID.Value);
                }

                if (item.LabelStatusID2.HasValue)
                {
                    item.LabelStatusCode2 = GetCodeListCode(item.LabelStatusID2.Value);
                }

                // Existing items (positive ItemID) take their server-only fields. A row that is
                // gone is only logged, and the resolvers then receive a null server item.
                if (item.ItemID > 0)
                {
                    _loggingService.Info($"Setting server only current values for item {item.ItemNo}, accession {item.ObjectID}, job {Job.JobID}.");
                    var current = _dbConnection.Single<CollItem>(c => c.ItemID == item.ItemID);
                    if (current == null)
                    {
                        _loggingService.Info($"The item {item.ItemNo}, accession {item.ObjectID}, does not exist in the database anymore, job {Job.JobID}.");
                    }
                    else
                    {
                        FillItemFieldsOnlyExistingOnServer(item, current);
                    }

                    foreach (var fm in FieldMatching.Items)
                    {
                        fm.SolveClientDoesNotHaveField.Invoke(item, current);
                    }
                }
                else
                {
                    // New items have no server row to copy IsCurrent from, so they are always
                    // flagged as current.
                    item.IsCurrent = true;
                }

                item.ExItemID = GetNextId(_dbConnection, "ExCollItem");
                IncrementNextId(_dbConnection, item.ExItemID, "ExCollItem");
                _dbConnection.Insert(item);
            }
        }

        /// <summary>
        /// Gives an empty string for an unknown label type; LabelCode is taken from the first
        /// match.
        /// </summary>
        private string GetLabelCode(int typeId)
        {
            var label = _dbConnection.Single<LabelType>(o => o.LabelTypeID == typeId);
            if (label == null)
            {
                return string.Empty;
            }

            return label.LabelCode;
        }

        /// <summary>
        /// Unconditional copy, so null server values overwrite client values for these columns.
        /// </summary>
        private static void FillItemFieldsOnlyExistingOnServer(ExCollItem item, CollItem current)
        {
            item.Content = current.Content;
            item.CreatedDate = current.CreatedDate;
            item.CreatedPerson = current.CreatedPerson;
            item.IsCurrent = current.IsCurrent;
            item.ItemIDRef = current.ItemIDRef;
            item.ItemUuid = current.ItemUuid;
            item.PrepQuality = current.PrepQuality;
            item.PrepTreatmentID = current.PrepTreatmentID;
            item.PrepTypeID = current.PrepTypeID;
            item.StoreContainerID = current.StoreContainerID;
            item.StoreMediumID = current.StoreMediumID;
            item.TypeNameID = current.TypeNameID;
            item.TypeSpecID = current.TypeSpecID;
            item.SexTypeID = current.SexTypeID;
            item.ItemConsNo2 = current.ItemConsNo2;
        }

        /// <summary>
        /// Strips dots from the image type, reads the picture bytes to build ImageProps, merges
        /// server-only fields for existing images, and inserts each image with its own ExSourceRow.
        /// After the loop, one UPDATE fills TaxonID for every image of this job.
        /// </summary>
        private void InsertImages()
        {
            var imageRow = 1;
            _loggingService.Info($"Adding images for job {Job.JobID}.");

            foreach (var image in Images)
            {
                image.JobID = Job.JobID;
                image.ExSourceRow = imageRow;
                imageRow++;
                // Turns an extension such as ".jpg" into "jpg"; every dot is removed, not only a
                // leading one.
                if (image.ImageType.Contains("."))
                {
                    image.ImageType = image.ImageType.Replace(".", string.Empty);
                }

                _loggingService.Info($"Loading the image to fill ImageProps, {image.ImageID}, job {Job.JobID}.");
                // ImageConverter builds an image from the byte array in ImageFull; undecodable
                // bytes throw, and Post turns that into false.
                var bitmap = (Bitmap)new ImageConverter().ConvertFrom(image.ImageFull);
                if (bitmap != null)
                {
                    // Turns the PixelFormat name into text: "Format24bppRgb" becomes "24bppRgb"
                    // and then "24 bpp Rgb".
                    var pixelFormatValue = bitmap.PixelFormat.ToString().Replace("Format", string.Empty).Replace("bpp", " bpp ");
                    // The format string receives width, height, horizontal and vertical DPI, the
                    // pixel format text and the line break as arguments 0 to 5.
                    image.ImageProps = string.Format(Resources.ImagePropsFormat, bitmap.Width, bitmap.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution, pixelFormatValue, Environment.NewLine);
                }

                if (image.ImageID > 0)
                {
                    // There is no null check here: if the server image is gone, the field copy
                    // throws and the whole post returns false.
                    var current = _dbConnection.Single<Pocos.Image>(c => c.ImageID == image.ImageID);
                    FillImageFieldsOnlyExistingOnServer(image, current);

                    foreach (var fm in FieldMatching.Images)
                    {
                        fm.SolveClientDoesNotHaveField.Invoke(image, current);
                    }
                }

                image.ExItemID = GetNextId(_dbConnection, "ExImage");
                IncrementNextId(_dbConnection, image.ExItemID, "ExImage");
                _dbConnection.Insert(image);
            }

            // Runs after all images are inserted: it joins this job's ExImage rows to CollObject
            // on ObjectID and copies the object's TaxonID. Scalar is used only to run the
            // statement.
            _dbConnection.Scalar<int>($"UPDATE ExImage set TaxonID = t1.TaxonID from ExImage t0, CollObject t1 WHERE t0.ObjectID = t1.ObjectID and JobId = {Job.JobID}");
        }

        /// <summary>
        /// Unconditional copy of the server-only image columns.
        /// </summary>
        private static void FillImageFieldsOnlyExistingOnServer(ExImage item, Pocos.Image current)
        {
            item.ImageLibId = current.ImageLibId;
            item.ImageURL = current.ImageURL;
            item.ImageUuid = current.ImageUuid;
            item.LicenseID = current.LicenseID;
            item.OrigFilename = current.OrigFilename;
        }

        /// <summary>
        /// Reads only the cache, so LoadCodeLists must have run first (Post does this); the result
        /// is null for an unknown ID.
        /// </summary>
        private string GetCodeListCode(int codeId)
        {
            var code = _codeLists.FirstOrDefault(c => c.CodeID == codeId);
            return code?.CodeValue;
        }

        /// <summary>
        /// Inserts every loaded event of one kind. A task's entries and an inspection's rows are
        /// inserted before the event row itself, so child rows precede their parent in each table.
        /// </summary>
        private void InsertEvents(EventKind eventKind, ref int eventsRow)
        {
            foreach (var task in Events.Where(t => t.EventKind == (int)eventKind))
            {
                _loggingService.Info($"Inserting event {task.EventNameFull} of type {task.EventTypeCode} into job {Job.JobID}");
                task.JobID = Job.JobID;
                task.ExSourceRow = eventsRow;
                eventsRow++;

                switch (eventKind)
                {
                    case EventKind.Task:
                        AddTaskEntries(task);
                        break;
                    case EventKind.Inspection:
                        AddInspectionEntries(Job.JobID, task.EventID);
                        break;
                    default:
                        // Only Task and Inspection have child rows; any other kind throws, and
                        // Post catches that as a failure.
                        throw new ArgumentOutOfRangeException("eventKind", eventKind, null);
                }

                task.CollID = CollectionId;
                // New events keep EventIDRel equal to their own EventID; for existing events the
                // server copy below replaces both this value and CollID.
                task.EventIDRel = task.EventID;

                if (task.EventTypeID.HasValue)
                {
                    task.EventTypeCode = this._codeLists.FirstOrDefault(c => c.CodeID == task.EventTypeID.Value)?.CodeValue;
                }

                if (task.EventID > 0)
                {
                    // No null check: a server event that no longer exists makes the field copy
                    // throw.
                    var current = _dbConnection.Single<CollEvent>(e => e.EventID == task.EventID);
                    FillCollEventFieldsOnlyExistingOnServer(task, current);

                    // These IDs are the server's values after the copy. New events (EventID 0 or
                    // below) get no contact codes here.
                    if (task.ContactID.HasValue)
                    {
                        task.ContactCode = _contacts.FirstOrDefault(c => c.ContactID == task.ContactID.Value)?.ContactCode;
                    }

                    if (task.Contact2ID.HasValue)
                    {
                        task.Contact2Code = _contacts.FirstOrDefault(c => c.ContactID == task.Contact2ID.Value)?.ContactCode;
                    }

                    foreach (var fm in FieldMatching.Events)
                    {
                        fm.SolveClientDoesNotHaveField.Invoke(task, current);
                    }
                }

                // The counter is read and advanced just before the insert, after the child rows
                // have taken their own IDs from other counters.
                task.ExItemID = GetNextId(_dbConnection, "ExCollEvent");
                IncrementNextId(_dbConnection, task.ExItemID, "ExCollEvent");
                _dbConnection.Insert(task);
            }
        }

        /// <summary>
        /// Unconditional copy, so server nulls replace the client's values, including CollID and
        /// EventIDRel.
        /// </summary>
        private static void FillCollEventFieldsOnlyExistingOnServer(ExCollEvent item, CollEvent current)
        {
            item.CollID = current.CollID;
            item.ConditionID = current.ConditionID;
            item.Contact2ID = current.Contact2ID;
            item.ContactID = current.ContactID;
            item.ContactPerson = current.ContactPerson;
            item.CorrEndDate = current.CorrEndDate;
            item.CorrStartDate = current.CorrStartDate;
            item.EventIDRel = current.EventIDRel;
            item.EventType = current.EventType;
            item.InAction1Date = current.InAction1Date;
            item.InAction2Date = current.InAction2Date;
            item.Note = current.Note;
            item.OutAction1Date = current.OutAction1Date;
            item.OutAction2Date = current.OutAction2Date;
            item.Reference = current.Reference;
        }

        /// <summary>
        /// Numbers a task's entries from 1 for each task, so ExSourceRow is unique only within one
        /// event. ExItemStatus is reset to 0 for every entry.
        /// </summary>
        private void AddTaskEntries(ExCollEvent ev)
        {
            var row = 1;
            var eventEntries = EventEntries.Where(e => e.EventID == ev.EventID);

            foreach (var eventEntry in eventEntries)
            {
                _loggingService.Info($"Inserting task entry {eventEntry.EntryName} into job {Job.JobID}");
                eventEntry.JobID = Job.JobID;
                eventEntry.ExSourceRow = row;
                row++;
                eventEntry.ExItemStatus = 0;

                // Existing entries take their description and number from the server. The
                // resolvers read a CollEventEntry row, which is fetched only when some mapping
                // exists.
                if (eventEntry.EventEntryID > 0)
                {
                    var current = _dbConnection.Single<Pocos.ExCollEventEntry>(c => c.EventEntryID == eventEntry.EventEntryID);
                    if (current != null)
                    {
                        eventEntry.EntryDescr = current.EntryDescr;
                        eventEntry.EntryNumber = current.EntryNumber;
                    }

                    if (FieldMatching.EventEntries.Any())
                    {
                        var serverDataEntry = _dbConnection.Single<CollEventEntry>(c => c.EventEntryID == eventEntry.EventEntryID);
                        foreach (var fm in FieldMatching.EventEntries)
                        {
                            fm.SolveClientDoesNotHaveField.Invoke(eventEntry, serverDataEntry);
                        }
                    }
                }

                eventEntry.ExItemID = GetNextId(_dbConnection, "ExCollEventEntry");
                IncrementNextId(_dbConnection, eventEntry.ExItemID, "ExCollEventEntry");
                _dbConnection.Insert(eventEntry);
            }
        }

        /// <summary>
        /// Numbers an event's inspections from 1. Resolvers run before the job fields are set, and
        /// the server row is looked up even for new inspections, in which case the resolvers
        /// receive null.
        /// </summary>
        private void AddInspectionEntries(int jobId, int eventId)
        {
            var row = 1;
            var inspections = Inspections.Where(e => e.EventID == eventId);

            foreach (var inspection in inspections)
            {
                var current = _dbConnection.Single<CollInsp>(o => o.InspID == inspection.InspID);
                foreach (var fm in FieldMatching.Inspections)
                {
                    fm.SolveClientDoesNotHaveField.Invoke(inspection, current);
                }

                _loggingService.Info($"Inserting inspection {inspection.EntryName} into job {jobId}");
                // jobId is used only for logging; the caller passes Job.JobID, so both values
                // agree.
                inspection.JobID = Job.JobID;
                inspection.ExSourceRow = row;
                row++;
                inspection.ExItemID = GetNextId(_dbConnection, "ExCollInsp");
                IncrementNextId(_dbConnection, inspection.ExItemID, "ExCollInsp");
                _dbConnection.Insert(inspection);
            }
        }

        /// <summary>
        /// Only reads the counter and does not reserve it; every caller must follow with
        /// IncrementNextId before the next read of the same key.
        /// </summary>
        private static int GetNextId(IDbConnection db, string table)
        {
            return db.Single<TableNextId>(t => t.TabKey == table).NextId;
        }

        /// <summary>
        /// Sets the counter from the ID just used rather than adding to the stored value: with
        /// oldId 100, NextId becomes 101.
        /// </summary>
        private static void IncrementNextId(IDbConnection db, int oldId, string table)
        {
            db.Scalar<int>($"UPDATE TableNextId SET NextId = {oldId + 1} WHERE TabKey = '{table}'");
        }

        /// <summary>
        /// Validity comes from StringDate alone. When a logger is given, an invalid date is logged
        /// as prefix, name and value separated by spaces; a null prefix or name becomes empty text
        /// in the message.
        /// </summary>
        internal static bool IsValidDate(string date, string name = null, string prefix = null, ILoggingService loggingService = null)
        {
            var stringDate = new StringDate(date);
            if (stringDate.IsValid)
            {
                return true;
            }

            if (loggingService != null)
            {
                loggingService.Info(prefix + " " + name + " is invalid: " + date);
            }

            return false;
        }

        /// <summary>
        /// The log line is written on every call, even when the cache is already filled and nothing
        /// is read.
        /// </summary>
        private void LoadCodeLists()
        {
            _loggingService.Info("Loading code lists");

            if (_codeLists.Any())
            {
                return;
            }

            _codeLists = _dbConnection.Select<CodeList>().ToList();
        }

        private void LoadContacts()
        {
            _loggingService.Info("Loading contacts");

            if (_contacts.Any())
            {
                return;
            }

            _contacts = _dbConnection.Select<ExtContact>().ToList();
        }

        /// <summary>
        /// Opens a new SQLite connection per table and returns all columns of the rows whose
        /// UpdateKind is set; the column set is whatever the client file has. The connection and
        /// command are disposed once the data is filled.
        /// </summary>
        private static DataTable CreateClientDataTable(string pPath, string tableName)
        {
            using (var cn = new SQLiteConnection("Data Source=" + pPath))
            {
                cn.Open();

                using (var cmd = new SQLiteCommand("SELECT * FROM " + tableName + " WHERE NOT UpdateKind IS NULL", cn))
                {
                    var da = new SQLiteDataAdapter(cmd);
                    var dt = new DataTable(tableName);
                    da.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// Checks that an update kind fits its key: Update and Delete need a key that is present
        /// and 0 or above, and Add needs a missing or negative key; any other kind passes. For
        /// example, Add with key -1 gives true, Add with 5 gives false, and Update with DBNull
        /// gives false. updateKind must be a boxed int, because the unboxing cast fails for any
        /// other boxed type.
        /// </summary>
        public static bool IsUpdateKindValid(object updateKind, object pk)
        {
            var updKind = (ExUpdKindType)(int)updateKind;
            var isPkEmpty = Convert.IsDBNull(pk) || Convert.ToInt32(pk) < 0;
            if (updKind == ExUpdKindType.Update && isPkEmpty)
            {
                return false;
            }

            if (updKind == ExUpdKindType.Delete && isPkEmpty)
            {
                return false;
            }

            if (updKind == ExUpdKindType.Add && !isPkEmpty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the first column of the first COLLECTION row. With no rows the scalar is null and
        /// the ID becomes 0; a DBNull value would throw.
        /// </summary>
        private static int GetCollectionId(string path)
        {
            using (var cn = new SQLiteConnection("Data Source=" + path))
            {
                cn.Open();
                using (var cmd = new SQLiteCommand("SELECT CollId FROM COLLECTION", cn))
                {
                    return Convert.ToInt32(cmd.ExecuteScalar(CommandBehavior.CloseConnection));
                }
            }
        }
    }
}
