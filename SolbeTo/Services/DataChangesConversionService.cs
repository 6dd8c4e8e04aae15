/*
 * Turns a SQLite change file into a trimmed V1-schema SQLite database, filling it from the source
 * file and from the server database, and also prepares, splits and tags such files for job
 * processing. Convert builds the target, opens source, target and server connections, then in one
 * target transaction copies the version, the collection, accessions with their materials, images,
 * checklists and their entries, assessments and their entries, and the uploader initials. Rows
 * already on the server are seeded from the server record, and new rows get descending negative
 * IDs. Later steps look up parents that earlier steps inserted into the target, so the call order
 * inside Convert matters. A second flow copies a file into Acc_ and Rest_ files, tags both with a
 * job ID, finds them again by that ID, and rewrites Rest_ ticket entries to point at the IDs of
 * given new accessions and items.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using SolbeTo.Internal;
using SolbeTo.Properties;
using TellaZo.DataLayer.Model;
using TellaZo.DataLayer2.Model;
using TellaZo.DataLayer2.Utils;
using LorreLio.BusinessLayer.Post;
using LorreLio.BusinessLayer.Post.Pocos;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using LorreLio.Repositories.SolrivoV2;
using ServiceStack;
using ServiceStack.OrmLite;
using Image = TellaZo.DataLayer.Model.Image;
using CollObject = TellaZo.DataLayer.Model.CollObject;
using CollItem = TellaZo.DataLayer.Model.CollItem;
using CollEvent = TellaZo.DataLayer.Model.CollEvent;
using CollEventEntry = TellaZo.DataLayer.Model.CollEventEntry;
using CollInsp = TellaZo.DataLayer.Model.CollInsp;
using Collection = TellaZo.DataLayer.Model.Collection;
using UploadInfo = TellaZo.DataLayer2.Model.UploadInfo;
using UpdateKindEnum = TellaZo.DataLayer2.UpdateKind;
using CollEventKindEnum = TellaZo.DataLayer.EventKind;

namespace SolbeTo.Services
{
    /// <summary>
    /// Keeps no state beyond the two injected services; each public method opens its own SQLite
    /// connections by path and disposes them before returning.
    /// </summary>
    public class DataChangesConversionService : IDataChangesConversionService
    {
        private readonly ILoggingService _loggingService;
        /// <summary>
        /// Supplies the server's IrisDbVersion, which chooses the item condition scale when the
        /// file names no version and always chooses the server type read for assessment entries.
        /// </summary>
        private readonly IGlobalsService _globalsService;
        public DataChangesConversionService(ILoggingService loggingService, IGlobalsService globalsService)
        {
            _loggingService = loggingService;
            _globalsService = globalsService;
        }

        /// <summary>
        /// Returns the smallest collection id in the file. Files with no DatabaseVersion table, an
        /// empty one, or a version other than 2 read Collection.CollID. Version-2 files read
        /// CollectionSite UUIDs converted to ints. First throws if the chosen table is empty.
        /// </summary>
        public int GetCollectionId(string path)
        {
            using (var dbSource = DbUtils.GetSqliteConnection(path))
            {
                if (dbSource.TableExists<DatabaseVersion>())
                {
                    var version = dbSource.Select<DatabaseVersion>().FirstOrDefault();
                    // An empty version table and a non-version-2 row both fall back to the older
                    // Collection table.
                    if (version == null || !version.IsVersion2())
                    {
                        return dbSource.Select<Collection>().Select(c => c.CollID).OrderBy(c => c).First();
                    }
                }
                else
                {
                    return dbSource.Select<Collection>().Select(c => c.CollID).OrderBy(c => c).First();
                }

                // Reached only when a version row exists and IsVersion2 is true.
                return dbSource.Select<CollectionSite>().Select(c => IntUuIdConverter.ToInt(c.collectionSiteUuid)).OrderBy(c => c).First();
            }
        }

        /// <summary>
        /// True only when a DatabaseVersion table exists, has a row, and that first row reports
        /// version 2; a missing or empty table gives false rather than an exception.
        /// </summary>
        public bool IsVersion5DataChange(string path)
        {
            using (var dbSource = DbUtils.GetSqliteConnection(path))
            {
                if (!dbSource.TableExists<DatabaseVersion>()) return false;
                var version = dbSource.Select<DatabaseVersion>().FirstOrDefault();
                if (version == null) return false;
                return version.IsVersion2();
            }
        }

        /// <summary>
        /// Treats the file as valid when it has at least one CollectionSite and the smallest
        /// converted site id is not zero. Any exception, such as a missing table, an empty table
        /// reaching First, or an unreadable file, is written to the console and the log and gives
        /// false.
        /// </summary>
        public bool IsValidDatabaseFile(string path)
        {
            try
            {
                using (var dbSource = DbUtils.GetSqliteConnection(path))
                {
                    var collSiteId = dbSource.Select<CollectionSite>().Select(c => IntUuIdConverter.ToInt(c.collectionSiteUuid)).OrderBy(c => c).First();

                    return collSiteId != 0;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                _loggingService.Error(e, "IsValidDatabaseFile failed");
                return false;
            }
        }

        /// <summary>
        /// Answers whether any accession with update kind ObjectAdded is already referenced by a
        /// ticket entry. UUIDs are compared as strings, every entry is checked against every added
        /// accession, and the first match returns true. Errors are logged and give false.
        /// </summary>
        public bool RequiresTwoStepProcessingForNewAccessionsAddedToChecklist(string path)
        {
            try
            {
                using (var dbSource = DbUtils.GetSqliteConnection(path))
                {
                    var accessions =
                        dbSource.Select<AccessionApp>(a => a.updateKind == (int)UpdateKindEnum.ObjectAdded)
                            .Select(a => a.accessionUuid.ToString()).ToList();

                    // With no added accessions nothing can match, so the ticket entries are never
                    // read.
                    if (accessions.None())
                    {
                        return false;
                    }

                    foreach (var entry in dbSource.Select<TicketEntry>())
                    {
                        foreach (var accession in accessions)
                        {
                            // Entries without an accession UUID cannot match and are skipped.
                            if (entry.accessionUuid.HasValue)
                            {
                                if (entry.accessionUuid.ToString() == accession) return true;
                            }
                        }
                    }

                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                _loggingService.Error(e, "RequiresTwoStepProcessingForNewAccessionsAddedToChecklist failed");
                return false;
            }
        }

        /// <summary>
        /// Gives each CollObject row whose AccUuId is null its own fresh random GUID, one UPDATE
        /// per row keyed by ObjectID. A row holding an empty string is not null and stays
        /// untouched.
        /// </summary>
        public void FixEmptyAccUuIdsInCollObject(string path)
        {
            using (var dbSource = DbUtils.GetSqliteConnection(path))
            {
                var data = dbSource.Select<CollObjectApp>(a => a.AccUuId == null);
                foreach (var datum in data)
                {
                    dbSource.ExecuteSql(
                        $"UPDATE CollObject SET AccUuId = '{Guid.NewGuid()}' WHERE ObjectID={datum.ObjectID}");
                }
            }
        }

        /// <summary>
        /// Rewrites the numeric CollItem.Condition from the ItemConditionText label, on either a
        /// six-step scale (Critical=1 up to Excellent=6) or a four-step scale (Poor=1 up to
        /// Excellent=4). It returns with no change when the file has no ItemConditionText column,
        /// no DatabaseVersion table or no version row. Rows with any other label keep their
        /// Condition.
        /// </summary>
        public void ConvertItemConditionValues(string path)
        {
            using (var dbSource = DbUtils.GetSqliteConnection(path))
            {
                if (!dbSource.ColumnExists("ItemConditionText", "CollItem")) return;
                if (!dbSource.TableExists<DatabaseVersion>()) return;

                var version = dbSource.Single<DatabaseVersion>(x => true);
                if (version == null) return;
                // A file that names its Iris version is read by its own schema; else the server's
                // version picks the scale.
                if (!string.IsNullOrEmpty(version.IrisDbVersion) &&
                    version.IrisDbVersion != "IrisDbVersion")
                {
                    // A file version below 11 gets no update at all in this branch, so its stored
                    // Condition values stay as they are.
                    if (version.IsVersion11OrHigher())
                    {
                        // Each UPDATE selects by label, not by the old number, so the statements
                        // give the same result in any order.
                        dbSource.ExecuteSql("UPDATE CollItem SET Condition = 1 WHERE ItemConditionText = 'Critical'");
                        dbSource.ExecuteSql("UPDATE CollItem SET Condition = 2 WHERE ItemConditionText = 'Poor'");
                        dbSource.ExecuteSql("UPDATE CollItem SET Condition = 3 WHERE ItemConditionText = 'Fair'");
                        dbSource.ExecuteSql("UPDATE CollItem SET Condition = 4 WHERE ItemConditionText = 'Normal'");
                        dbSource.ExecuteSql("UPDATE CollItem SET Condition = 5 WHERE ItemConditionText = 'Good'");
                        dbSource.ExecuteSql("UPDATE CollItem SET Condition = 6 WHERE ItemConditionText = 'Excellent'");
                    }
                }
                else if (IrisDatabaseVersions.UseOldItemCondition(_globalsService.IrisDbVersion))
                {
                    // For example, a row labelled Good gets 3 here but 5 on the six-step scale.
                    dbSource.ExecuteSql("UPDATE CollItem SET Condition = 1 WHERE ItemConditionText = 'Poor'");
                    dbSource.ExecuteSql("UPDATE CollItem SET Condition = 2 WHERE ItemConditionText = 'Fair'");
                    dbSource.ExecuteSql("UPDATE CollItem SET Condition = 3 WHERE ItemConditionText = 'Good'");
                    dbSource.ExecuteSql("UPDATE CollItem SET Condition = 4 WHERE ItemConditionText = 'Excellent'");
                }
                else
                {
                    dbSource.ExecuteSql("UPDATE CollItem SET Condition = 1 WHERE ItemConditionText = 'Critical'");
                    dbSource.ExecuteSql("UPDATE CollItem SET Condition = 2 WHERE ItemConditionText = 'Poor'");
                    dbSource.ExecuteSql("UPDATE CollItem SET Condition = 3 WHERE ItemConditionText = 'Fair'");
                    dbSource.ExecuteSql("UPDATE CollItem SET Condition = 4 WHERE ItemConditionText = 'Normal'");
                    dbSource.ExecuteSql("UPDATE CollItem SET Condition = 5 WHERE ItemConditionText = 'Good'");
                    dbSource.ExecuteSql("UPDATE CollItem SET Condition = 6 WHERE ItemConditionText = 'Excellent'");
                }
            }
        }

        /// <summary>
        /// Builds the target at targetPath, then copies everything inside a single transaction on
        /// the target, so any failed step rolls the whole target back and rethrows. A SqlException
        /// is logged and rethrown to the caller; any other exception is logged and turned into
        /// (false, empty path, message). On success the target path is returned. The created file
        /// is not deleted on failure.
        /// </summary>
        public (bool success, string path, string message) Convert(string sourcePath, string targetPath, bool isExport)
        {
            // This runs before the try, so a failure while creating or trimming the file reaches
            // the caller without logging or a false result.
            targetPath = CreateTemporaryV1Database(targetPath);
            try
            {
                // Queries in this file only read from the server connection, which uses the SQL
                // Server dialect and the change connection string.
                var connectionFactory =
                    new OrmLiteConnectionFactory(ServerConnectionStringService.GetForChanges(), SqlServerDialect.Provider);

                using (var dbSource = DbUtils.GetSqliteConnection(sourcePath))
                {
                    using (var dbTarget = DbUtils.GetSqliteConnection(targetPath))
                    {
                        using (var dbServer = connectionFactory.Open())
                        {
                            // The smallest CollectionSite id picks the server collection row to
                            // copy; an empty table makes First throw into the generic catch.
                            var collectionId = dbSource.Select<CollectionSite>()
                                .Select(c => IntUuIdConverter.ToInt(c.collectionSiteUuid)).OrderBy(c => c).First();

                            // The transaction covers the target only.
                            using (var transaction = dbTarget.BeginTransaction())
                            {
                                try
                                {
                                    // The order is required: the version feeds later steps,
                                    // accessions and materials must be stored before images and
                                    // entries look them up by UUID, checklists before checklist
                                    // entries find their parent, and assessments return the list
                                    // their entries need.
                                    var version = AddDatabaseVersion(dbSource, dbTarget);
                                    AddCollectionRecord(dbServer, collectionId, dbTarget);
                                    AddAccessions(dbSource, dbTarget, dbServer, version, isExport);
                                    AddImages(dbSource, dbTarget);
                                    AddChecklists(dbSource, dbTarget, dbServer, version);
                                    AddChecklistEntries(dbSource, dbTarget, dbServer, version);
                                    var collEvents = AddAssessments(dbSource, dbTarget, dbServer, version);
                                    AddAssessmentEntries(dbSource, dbTarget, dbServer, collEvents, version);
                                    AddUploadInfo(dbSource, dbTarget);
                                    transaction.Commit();
                                }
                                catch
                                {
                                    transaction.Rollback();
                                    throw;
                                }
                            }
                        }
                    }
                }

                return (true, path: targetPath, message: string.Empty);
            }
            catch (System.Data.SqlClient.SqlException sqlException)
            {
                _loggingService.Error(sqlException, "DataChangesConversionService.Convert");
                throw;
            }
            catch (Exception e)
            {
                _loggingService.Error(e, "DataChangesConversionService.Convert");
                return (false, path: string.Empty, message: e.Message);
            }
        }

        /// <summary>
        /// Copies the first source version row into the target and returns it. A file without the
        /// table gets an in-memory version with SchemaVersion 1.0 that is not written to the
        /// target. An existing but empty table makes First throw and aborts the conversion.
        /// </summary>
        private DatabaseVersion AddDatabaseVersion(System.Data.IDbConnection dbSource, System.Data.IDbConnection dbTarget)
        {
            if (dbSource.TableExists<DatabaseVersion>())
            {
                var version = dbSource.Select<DatabaseVersion>();
                dbTarget.Insert(version.First(), false);
                return version.First();
            }

            return new DatabaseVersion
            {
                SchemaVersion = "1.0"
            };
        }

        /// <summary>
        /// Names the target with a new GUID, without extension, in the company folder and delegates
        /// to the three-argument Convert. The path is passed through CreateTemporaryV1Database here
        /// and again inside that Convert.
        /// </summary>
        public (bool result, string filename, string errors) Convert(string sourcePath, bool isExport)
        {
            var companyFolder = FileHelpers.GetCompanyFolder();
            var fileName = Guid.NewGuid().ToString();
            var fullPath = Path.Combine(companyFolder, fileName);
            return Convert(sourcePath, CreateTemporaryV1Database(fullPath), isExport);
        }

        /// <summary>
        /// Creates a one-column UploadInfo table in the target and stores the uploader initials
        /// from the first source UploadInfo row. Other source rows are ignored, and an empty source
        /// table makes First throw, rolling back the whole conversion.
        /// </summary>
        private void AddUploadInfo(SQLiteConnection dbSource, SQLiteConnection dbTarget)
        {
            dbTarget.ExecuteSql(@"CREATE TABLE UploadInfo(LogonInit TEXT)");

            var uploadInfo = dbSource.Select<UploadInfo>().First();

            dbTarget.ExecuteSql("INSERT INTO UploadInfo VALUES (@initials)", new { initials = uploadInfo.uploaderInitials });
        }

        /// <summary>
        /// An accession UUID that converts to an int is the server ObjectID; its server CollObject
        /// seeds the target, and if the server has none the accession counts as deleted and the
        /// conversion aborts even for exports. Other accessions are new and get a negative
        /// ObjectID. ConvertAccession then fills the target from the source; on success the row is
        /// stored and its materials follow, on failure an export only logs and skips the accession,
        /// while any other run throws.
        /// </summary>
        private void AddAccessions(System.Data.IDbConnection dbSource, System.Data.IDbConnection dbTarget, System.Data.IDbConnection dbServer, DatabaseVersion version,
            bool isExport)
        {
            // With no negative ObjectIDs in the target the count is 0, so new accessions get -1,
            // -2, -3 and so on.
            var autoNumber = dbTarget.Count<CollObject>(c => c.ObjectID < 0) - 1;
            foreach (var source in dbSource.Select<AccessionApp>())
            {
                var target = new CollObjectApp21();

                var addNew = true;
                if (source.accessionUuid.CanConvertToInt())
                {
                    var existing = dbServer.Single<LorreLio.BusinessLayer.Post.Pocos.CollObject>(c => c.ObjectID == source.accessionUuid.ToInt());
                    if (existing != null)
                    {
                        target.PopulateWith(existing);
                        addNew = false;
                    }
                    else
                    {
                        _loggingService.Info(Resources.DeletedAccessionFormat.FormatExt(source.accessionNumber));
                        throw new Exception(Resources.DeletedAccessionFormat.FormatExt(source.accessionNumber));
                    }
                }

                if (addNew)
                {
                    target.ObjectID = System.Convert.ToInt32(autoNumber);
                    autoNumber--;
                }

                var convertToIrisObjects = new ConvertToIrisObjects(dbServer, _loggingService, version);
                var (success, message) = convertToIrisObjects.ConvertAccession(source, target);

                if (success)
                {
                    // The materials step gets the stored row, so materials attach to the ObjectID
                    // and AccUuId actually in the target.
                    var result = InsertAccessionIfMissing(dbTarget, target, source.accessionUuid);
                    if (result != null)
                    {
                        AddMaterials(dbSource, dbTarget, source, result, dbServer, version, isExport);
                    }
                }
                else if (isExport)
                {
                    _loggingService.Info(message);
                }
                else
                {
                    throw new Exception(message);
                }
            }
        }

        /// <summary>
        /// Looks for a target row with the same ObjectID. When none exists, the accession is
        /// inserted with its UUID as AccUuId and its ObjectID becomes the identity Insert returns.
        /// Otherwise only the UUID is stamped onto the stored row and updated, and the rest of
        /// target is dropped. Either way the returned row carries the AccUuId that later steps
        /// search by.
        /// </summary>
        private static CollObjectApp InsertAccessionIfMissing(System.Data.IDbConnection dbTarget, CollObjectApp target,
            Guid accessionUuid)
        {
            var alreadyInserted =
                dbTarget.Select<CollObjectApp>(c => c.ObjectID == target.ObjectID).FirstOrDefault();
            if (alreadyInserted == null)
            {
                target.AccUuId = accessionUuid.ToString();
                target.ObjectID = System.Convert.ToInt32(dbTarget.Insert(target, true));
                return target;
            }

            alreadyInserted.AccUuId = accessionUuid.ToString();
            dbTarget.Update(alreadyInserted);
            return alreadyInserted;
        }

        /// <summary>
        /// Handles the materials of one accession, matched by accessionUuid. A material UUID that
        /// converts to an int, or a material with update kind 2 whose full accession number matches
        /// a current server item, is seeded from the server. Other materials are new: they get a
        /// negative ItemID and are tied to the target accession's ObjectID and AccUuId.
        /// ConvertMaterial failures are always logged and throw only outside export.
        /// </summary>
        private void AddMaterials(System.Data.IDbConnection dbSource, System.Data.IDbConnection dbTarget, AccessionApp sourceAccession,
            CollObjectApp targetAccession, System.Data.IDbConnection dbServer, DatabaseVersion version,
            bool isExport)
        {
            // The counter is recomputed on each call from the negative ItemIDs already in the
            // target, so materials of earlier accessions count: with 3 such rows the next new
            // ItemID is 3 * -1 - 1 = -4.
            var autoNumber = dbTarget.Count<CollItem>(c => c.ItemID < 0) * -1L - 1;
            foreach (var source in dbSource.Select<AccessionMaterialApp>(c => c.accessionUuid == sourceAccession.accessionUuid))
            {
                var target = new CollItemApp21();

                var addNew = true;
                if (source.materialUuid.CanConvertToInt())
                {
                    // If the server has no such item, target stays as constructed and addNew is
                    // still false, so no negative ID or parent link is assigned.
                    FillTargetCollItemFromServerByVersion(dbServer, version, source, target);
                    addNew = false;
                }
                else
                {
                    // Only a current server item with the same full accession number counts as a
                    // match for update kind 2.
                    if (source.updateKind == 2)
                    {
                        var materialFromServer =
                            dbServer.Single<LorreLio.BusinessLayer.Post.Pocos.CollItem>(c => c.IsCurrent && c.ItemAccNoFull == source.materialNumber);
                        if (materialFromServer != null)
                        {
                            // The replaced UUID is what is stored as ItemUuid below, so later
                            // lookups by the original UUID do not find this item.
                            source.materialUuid = materialFromServer.ItemID.ToUuId(); 
                            FillTargetCollItemFromServerByVersion(dbServer, version, source, target);
                            addNew = false;
                        }
                    }
                }

                if (addNew)
                {
                    target.ItemID = System.Convert.ToInt32(autoNumber);
                    autoNumber--;
                    target.ObjectID = targetAccession.ObjectID;
                    target.AppEntityUuid = targetAccession.AccUuId;
                }

                var convertToIrisObjects = new ConvertToIrisObjects(dbServer, _loggingService, version);
                var (success, message) = convertToIrisObjects.ConvertMaterial(source, target);

                if (success)
                {
                    // A fresh CollItemApp21 is copied from target and given the possibly replaced
                    // source UUID; Insert is called without asking for the generated identity, so
                    // the ItemID set above is the one kept in target.
                    var insertItem = new CollItemApp21();
                    insertItem.PopulateWith(target);
                    insertItem.ItemUuid = source.materialUuid.ToString();
                    dbTarget.Insert(insertItem, false);
                }
                else
                {
                    _loggingService.Info($"AddMaterials Call to ConvertMaterial failed with the message {message}");
                    if (!isExport)
                    {
                        throw new Exception(message);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the server type by file version: CollItem2 for version-2 files, the Pocos CollItem
        /// otherwise, both looked up by the ItemID encoded in the material UUID. When the server
        /// has no row, target is left as it was.
        /// </summary>
        private static void FillTargetCollItemFromServerByVersion(System.Data.IDbConnection dbServer, DatabaseVersion version, AccessionMaterialApp source, CollItemApp21 target)
        {
            if (version.IsVersion2())
            {
                var materialFromServer =
                    dbServer.Single<CollItem2>(c => c.ItemID == source.materialUuid.ToInt());
                if (materialFromServer != null)
                {
                    target.PopulateWith(materialFromServer);
                }
            }
            else
            {
                var materialFromServer =
                    dbServer.Single<LorreLio.BusinessLayer.Post.Pocos.CollItem>(c => c.ItemID == source.materialUuid.ToInt());
                if (materialFromServer != null)
                {
                    target.PopulateWith(materialFromServer);
                }
            }
        }

        /// <summary>
        /// Each source multimedia row is converted with the target ObjectID and ItemID of its
        /// parent accession and material, found by UUID among rows the earlier steps stored, and
        /// then gets the next negative ImageID. ImageDate becomes the DateString of the converted
        /// date, null when either is null. Any failed conversion aborts the whole conversion, even
        /// for exports.
        /// </summary>
        private void AddImages(System.Data.IDbConnection dbSource, System.Data.IDbConnection dbTarget)
        {
            // With no negative ImageIDs yet this is 0 * -1 - 1 = -1.
            var autoNumber = dbTarget.Count<Image>(c => c.ImageID < 0) * -1L - 1;
            foreach (var source in dbSource.Select<Multimedia>())
            {
                // A missing accession or material UUID finds no parent. A parent that is missing
                // from the target is passed on as null.
                var parentAccession = dbTarget.Select<CollObjectApp>(c => c.AccUuId == source.accessionUuid.ToString()).FirstOrDefault();
                var parentAccessionMaterial = dbTarget.Select<CollItemApp>(c => c.ItemUuid == source.materialUuid.ToString()).FirstOrDefault();

                // Unlike the other converters here, this one gets neither the server connection
                // nor the file version.
                var convertToIrisObjects = new ConvertToIrisObjects(_loggingService);
                var (success, message, target) = convertToIrisObjects.ConvertMultimedia(source, parentAccession?.ObjectID, parentAccessionMaterial?.ItemID);

                if (success)
                {
                    var insertImage = new ImageApp();
                    insertImage.PopulateWith(target);
                    insertImage.ImageDate = target?.ImageDate?.DateString;
                    insertImage.ImageID = System.Convert.ToInt32(autoNumber);
                    autoNumber--;
                    dbTarget.Insert(insertImage, false);
                }
                else
                {
                    throw new Exception(message);
                }
            }
        }

        /// <summary>
        /// A ticket whose UUID converts to an int and matches a server event of kind Checklist is
        /// seeded from that event and keeps its EventID; every other ticket, including an int UUID
        /// with no server match, gets the next negative EventID. The stored row is forced to kind
        /// Checklist and carries the ticket UUID as AppEntityUuid, which AddChecklistEntries
        /// searches by.
        /// </summary>
        private void AddChecklists(System.Data.IDbConnection dbSource, System.Data.IDbConnection dbTarget, System.Data.IDbConnection dbServer, DatabaseVersion version)
        {
            // All negative CollEvents are counted, so assessments numbered later continue below
            // the checklists.
            var autoNumber = dbTarget.Count<CollEvent>(c => c.EventID < 0) * -1L - 1;
            foreach (var source in dbSource.Select<Ticket>())
            {
                var target = new CollEventApp();

                var addNew = true;
                if (source.ticketUuid.CanConvertToInt())
                {
                    var existing = dbServer.Single<LorreLio.BusinessLayer.Post.Pocos.CollEvent>(e =>
                        e.EventKind == (int) CollEventKindEnum.Checklist &&
                        e.EventID == source.ticketUuid.ToInt());
                    if (existing != null)
                    {
                        target.PopulateWith(existing);
                        addNew = false;
                    }
                }

                if (addNew)
                {
                    target = new CollEventApp
                    {
                        EventID = System.Convert.ToInt32(autoNumber)
                    };
                    autoNumber--;
                }

                var convertToIrisObjects = new ConvertToIrisObjects(dbServer, _loggingService, version);
                var (success, message) = convertToIrisObjects.ConvertChecklist(source, target);

                if (success)
                {
                    var insertChecklist = new CollEventApp();
                    insertChecklist.PopulateWith(target);
                    insertChecklist.EventKind = (int) CollEventKindEnum.Checklist;
                    insertChecklist.AppEntityUuid = source.ticketUuid.ToString();
                    dbTarget.Insert(insertChecklist, false);
                }
                else
                {
                    throw new Exception(message);
                }
            }
        }

        /// <summary>
        /// Each entry's parent EventID is the int in its ticket UUID, else the EventID of the
        /// target checklist stored under that UUID, else 0. An entry UUID that converts to an int
        /// but is missing on the server turns the entry into a new one: update kind ObjectAdded and
        /// a fresh random UUID. Accession and material ids come from GetItemIds, and the stored row
        /// keeps the source UUIDs as text.
        /// </summary>
        private void AddChecklistEntries(System.Data.IDbConnection dbSource, System.Data.IDbConnection dbTarget, System.Data.IDbConnection dbServer,
            DatabaseVersion version)
        {
            var autoNumber = dbTarget.Count<CollEventEntry>(c => c.EventEntryID < 0) * -1L - 1;
            foreach (var source in dbSource.Select<TicketEntry>())
            {
                var eventId = 0;
                if (source.ticketUuid.CanConvertToInt())
                {
                    eventId = source.ticketUuid.ToInt();
                }
                else
                {
                    // All target events are read and filtered in memory; at this point only the
                    // checklists from AddChecklists are in the target.
                    var parentEvent = dbTarget.Select<CollEventApp>().FirstOrDefault(c => c.AppEntityUuid == source.ticketUuid.ToString());
                    if (parentEvent != null)
                    {
                        eventId = parentEvent.EventID;
                    }
                }

                var target = new CollEventEntryApp();

                var addNew = true;
                if (source.ticketEntryUuid.CanConvertToInt())
                {
                    var tempTarget = dbServer.Single<LorreLio.BusinessLayer.Post.Pocos.CollEventEntry>(c => c.EventEntryID == source.ticketEntryUuid.ToInt());

                    if (tempTarget == null)
                    {
                        // The change is made on the in-memory source object only, which is what
                        // ConvertChecklistEntry then receives.
                        source.updateKind = (int)UpdateKindEnum.ObjectAdded;
                        source.ticketEntryUuid = Guid.NewGuid();
                    }
                    else
                    {
                        target.PopulateWith(tempTarget);
                        addNew = false;
                    }
                }


                if (addNew)
                {
                    target = new CollEventEntryApp
                    {
                        EventEntryID = System.Convert.ToInt32(autoNumber)
                    };
                    autoNumber--;
                }

                // A link that cannot be resolved comes back as -1.
                var (accessionId, accessionMaterialId) = GetItemIds(source.accessionUuid, source.materialUuid, dbTarget);

                var convertToIrisObjects = new ConvertToIrisObjects(dbServer, _loggingService, version);
                var (success, message) = convertToIrisObjects.ConvertChecklistEntry(source, target, eventId,
                    accessionId, accessionMaterialId);

                if (success)
                {
                    var insertEntry = new CollEventEntryApp();
                    insertEntry.PopulateWith(target);
                    insertEntry.AccessionUuid = source.accessionUuid?.ToString();
                    insertEntry.MaterialUuid = source.materialUuid?.ToString();
                    dbTarget.Insert(insertEntry, false);
                }
                else
                {
                    throw new Exception(message);
                }
            }
        }

        /// <summary>
        /// Mirrors AddChecklists for assessments with kind Assessment, and also returns the stored
        /// rows. After each insert the row is read back by its AppEntityUuid and its EventID copied
        /// onto the returned object, so the list holds the IDs as stored.
        /// </summary>
        private List<CollEventApp> AddAssessments(System.Data.IDbConnection dbSource, System.Data.IDbConnection dbTarget, System.Data.IDbConnection dbServer,
            DatabaseVersion version)
        {
            var tempList = new List<CollEventApp>();
            // After two new checklists with -1 and -2 the count is 2, so the first new assessment
            // gets 2 * -1 - 1 = -3.
            var autoNumber = dbTarget.Count<CollEvent>(c => c.EventID < 0) * -1L - 1;

            foreach (var source in dbSource.Select<Assessment>())
            {
                var target = new CollEventApp();

                var addNew = true;
                if (source.assessmentUuid.CanConvertToInt())
                {
                    var existing = dbServer.Single<LorreLio.BusinessLayer.Post.Pocos.CollEvent>(e =>
                        e.EventKind == (int) CollEventKindEnum.Assessment &&
                        e.EventID == source.assessmentUuid.ToInt());
                    if (existing != null)
                    {
                        target.PopulateWith(existing);
                        addNew = false;
                    }
                }

                if (addNew)
                {
                    target = new CollEventApp
                    {
                        EventID = System.Convert.ToInt32(autoNumber)
                    };
                    autoNumber--;
                }

                var convertToIrisObjects = new ConvertToIrisObjects(dbServer, _loggingService, version);
                var (success, message) = convertToIrisObjects.ConvertAssessment(source, target);

                if (success)
                {
                    var insertEvent = new CollEventApp();
                    insertEvent.PopulateWith(target);
                    insertEvent.EventKind = (int) CollEventKindEnum.Assessment;
                    insertEvent.AppEntityUuid = source.assessmentUuid.ToString();
                    dbTarget.Insert(insertEvent, false);
                    var inserted = dbTarget.Single<CollEventApp>(d => d.AppEntityUuid == source.assessmentUuid.ToString());
                    insertEvent.EventID = inserted.EventID;
                    tempList.Add(insertEvent);
                }
                else
                {
                    throw new Exception(message);
                }
            }

            return tempList;
        }

        /// <summary>
        /// Each entry's parent must be among the assessments just stored, matched by assessment
        /// UUID; First throws when none matches, aborting the conversion. An entry UUID that
        /// converts to an int is seeded from the server record when one exists, and an unmatched
        /// entry gets the next negative InspID. Unlike checklist entries, a missing server record
        /// leaves the source UUID and update kind unchanged.
        /// </summary>
        private void AddAssessmentEntries(System.Data.IDbConnection dbSource, System.Data.IDbConnection dbTarget, System.Data.IDbConnection dbServer,
            List<CollEventApp> collEvents, DatabaseVersion version)
        {
            var autoNumber = dbTarget.Count<CollInsp>(c => c.InspID < 0) * -1L - 1;
            foreach (var source in dbSource.Select<AssessmentEntry>())
            {
                var target = new CollInspApp();

                var addNew = true;

                var parentEvent = collEvents.First(c => c.AppEntityUuid == source.assessmentUuid.ToString());

                if (source.assessmentEntryUuid.CanConvertToInt())
                {
                    // The server's version, not the file's, picks between the Pocos CollInsp type
                    // and CollInsp364.
                    if (IrisDatabaseVersions.UseNewRiskFieldsInAssmEntry(_globalsService.IrisDbVersion))
                    {
                        var targetExisting =
                            dbServer.Single<LorreLio.BusinessLayer.Post.Pocos.CollInsp>(c => c.InspID == source.assessmentEntryUuid.ToInt());
                        if (targetExisting != null)
                            {
                            target.PopulateWith(targetExisting);
                            addNew = false;
                        }
                    }
                    else
                    {
                        var targetExisting =
                            dbServer.Single<CollInsp364>(c => c.InspID == source.assessmentEntryUuid.ToInt());
                        if (targetExisting != null)
                        {
                            target.PopulateWith(targetExisting);
                            addNew = false;
                        }
                    }
                }

                if (addNew)
                {
                    target = new CollInspApp
                    {
                        InspID = System.Convert.ToInt32(autoNumber)
                    };
                    autoNumber--;
                }

                var (accessionId, accessionMaterialId) = GetItemIds(source.accessionUuid, source.materialUuid, dbTarget);

                var convertToIrisObjects = new ConvertToIrisObjects(dbServer, _loggingService, version);
                var (success, message) = convertToIrisObjects.ConvertAssessmentEntry(source, target,
                    parentEvent.EventID,
                    accessionId, accessionMaterialId);

                if (success)
                {
                    var insertInsp = new CollInspApp();
                    insertInsp.PopulateWith(target);
                    insertInsp.AccessionUuid = source.accessionUuid?.ToString();
                    insertInsp.MaterialUuid = source.materialUuid?.ToString();
                    dbTarget.Insert(insertInsp, false);
                }
                else
                {
                    throw new Exception(message);
                }
            }
        }

        /// <summary>
        /// Resolves a nullable accession and material UUID to ids on its own for each: an
        /// int-convertible UUID decodes directly to the server id, otherwise the row stored earlier
        /// with that UUID is looked up in the target. Each id stays -1 when the UUID is null or no
        /// row is found.
        /// </summary>
        private static (int accessionId, int accessionMaterialId) GetItemIds(Guid? accessionUuid,
            Guid? materialUuid, System.Data.IDbConnection dbTarget)
        {
            var accessionId = -1;
            var accessionMaterialId = -1;

            if (accessionUuid.HasValue)
            {
                if (accessionUuid.Value.CanConvertToInt())
                {
                    accessionId = accessionUuid.Value.ToInt();
                }
                else
                {
                    var parentAccession =
                        dbTarget
                            .Single<
                                CollObjectApp>(a =>
                                a.AccUuId == accessionUuid.ToString());
                    if (parentAccession != null) accessionId = parentAccession.ObjectID;
                }
            }

            if (materialUuid.HasValue)
            {
                if (materialUuid.Value.CanConvertToInt())
                {
                    accessionMaterialId = materialUuid.Value.ToInt();
                }
                else
                {
                    var parentCollItem =
                        dbTarget.Single<CollItemApp>(a =>
                            a.ItemUuid == materialUuid.ToString());
                    if (parentCollItem != null) accessionMaterialId = parentCollItem.ItemID;
                }
            }

            return (accessionId, accessionMaterialId);
        }

        /// <summary>
        /// Copies the server collection row with the given id into the target unchanged.
        /// </summary>
        private static void AddCollectionRecord(System.Data.IDbConnection dbServer, int collectionId,
            System.Data.IDbConnection dbTarget)
        {
            var collection = dbServer.Single<CollectionApp>(c => c.CollID == collectionId);
            dbTarget.Insert(collection, false);
        }

        /// <summary>
        /// Creates a V1-model local database at fullPath and drops a fixed list of 21 tables and 2
        /// views, leaving the tables the conversion fills. The DROP statements have no IF EXISTS,
        /// so a schema missing any of them makes ExecuteSql fail, with the earlier drops already
        /// done.
        /// </summary>
        private static string CreateTemporaryV1Database(string fullPath)
        {
            DbUtils.CreateLocalDatabase(fullPath, DataSetModelEnum.V1);
            using (var connection = DbUtils.GetSqliteConnection(fullPath))
            {
                connection.ExecuteSql(@"DROP TABLE Briefcase");
                connection.ExecuteSql(@"DROP TABLE SelfPopList");
                connection.ExecuteSql(@"DROP TABLE MapProvider");
                connection.ExecuteSql(@"DROP TABLE Locality");
                connection.ExecuteSql(@"DROP TABLE LabelType");
                connection.ExecuteSql(@"DROP TABLE ItemType");
                connection.ExecuteSql(@"DROP TABLE ItemStatus");
                connection.ExecuteSql(@"DROP TABLE Country2Div");
                connection.ExecuteSql(@"DROP TABLE Country1Div");
                connection.ExecuteSql(@"DROP TABLE Country");
                connection.ExecuteSql(@"DROP TABLE CollMap");
                connection.ExecuteSql(@"DROP TABLE UserAuth");
                connection.ExecuteSql(@"DROP TABLE UserRoleAuth");
                connection.ExecuteSql(@"DROP TABLE SysConfig");
                connection.ExecuteSql(@"DROP TABLE CollLocation");
                connection.ExecuteSql(@"DROP TABLE Taxon");
                connection.ExecuteSql(@"DROP TABLE TaxGroup");
                connection.ExecuteSql(@"DROP TABLE User");
                connection.ExecuteSql(@"DROP TABLE Restriction");
                connection.ExecuteSql(@"DROP TABLE Personnel");
                connection.ExecuteSql(@"DROP TABLE Codelist");
                connection.ExecuteSql(@"DROP VIEW CollItem_HH01");
                connection.ExecuteSql(@"DROP VIEW CollObject_HH01");
            }

            return fullPath;
        }

        /// <summary>
        /// Copies the source twice into the company folder under one GUID, Acc_{guid}.db3 and
        /// Rest_{guid}.db3. The Acc_ copy keeps only added accessions with their materials and
        /// multimedia and drops all assessments and tickets; the Rest_ copy loses only the
        /// multimedia of added accessions. Success is always reported; File.Copy throws if either
        /// file already exists.
        /// </summary>
        public (bool success, string newAccessionsPath, string restPath, string message) SplitNewAcessionsOut(string sourcePath)
        {
            var companyFolder = FileHelpers.GetCompanyFolder();
            var fileNameGuid = Guid.NewGuid();
            
            var newAccessionPath = Path.Combine(companyFolder, $"Acc_{fileNameGuid}.db3");
            var restPath = Path.Combine(companyFolder, $"Rest_{fileNameGuid}.db3");
            
            File.Copy(sourcePath, newAccessionPath);
            File.Copy(sourcePath, restPath);

            SplitNewAccessions(newAccessionPath);
            SplitRest(restPath);

            return (success: true, newAccessionsPath: newAccessionPath, restPath: restPath, string.Empty);
        }
        
        private void SplitNewAccessions(string newAccessionPath)
        {
            using (var dbSource = DbUtils.GetSqliteConnection(newAccessionPath))
            {
                dbSource.ExecuteSql($"DELETE FROM AccessionApp WHERE updateKind <>{(int) UpdateKindEnum.ObjectAdded}");
                // A NULL accessionUuid makes NOT IN unknown rather than true, so materials and
                // multimedia with no accession are kept in this copy.
                dbSource.ExecuteSql($"DELETE FROM AccessionMaterialApp WHERE accessionUuid NOT IN (SELECT accessionUuid FROM AccessionApp WHERE updateKind = {(int) UpdateKindEnum.ObjectAdded})");
                dbSource.ExecuteSql($"DELETE FROM Multimedia WHERE accessionUuid NOT IN (SELECT accessionUuid FROM AccessionApp WHERE updateKind = {(int) UpdateKindEnum.ObjectAdded})");
                // Assessment and ticket data is left to the Rest_ copy alone.
                dbSource.ExecuteSql("DELETE FROM Assessment");
                dbSource.ExecuteSql("DELETE FROM AssessmentEntry");
                dbSource.ExecuteSql("DELETE FROM Ticket");
                dbSource.ExecuteSql("DELETE FROM TicketEntry");
            }
        }
        private void SplitRest(string restpath)
        {
            using (var dbSource = DbUtils.GetSqliteConnection(restpath))
            {
                // Only multimedia that belong to newly added accessions are removed.
                dbSource.ExecuteSql($"DELETE FROM Multimedia WHERE accessionUuid IN (SELECT accessionUuid FROM AccessionApp WHERE updateKind = {(int) UpdateKindEnum.ObjectAdded})");
            }
        }
        /// <summary>
        /// Reads the job's CollObjects through a repository opened with the literal SERVER and
        /// disposed after the call.
        /// </summary>
        public List<CollObject> GetJobAccessions(int jobId)
        {
            using (var jobRepo = new ExJobRepo("SERVER"))
            {
                return jobRepo.GetCollObjectsByJobID(jobId);
            }
        }

        public List<CollItem> GetJobItems(int jobId)
        {
            using (var jobRepo = new ExJobRepo("SERVER"))
            {
                return jobRepo.GetCollItemsByJobID(jobId);
            }
        }

        /// <summary>
        /// Adds a JobInfo table holding one jobId row to both split files; a second call on the
        /// same file fails at CREATE TABLE because the table already exists.
        /// </summary>
        public void UpdateSplittedFilesWithJobId(int jobId, string newAccessionsPath, string restPath)
        {
            using (var dbSource = DbUtils.GetSqliteConnection(newAccessionsPath))
            {
                dbSource.ExecuteSql("CREATE TABLE JobInfo (JobId integer);");
                dbSource.ExecuteSql($"INSERT INTO JobInfo VALUES ({jobId})");
            }
            
            using (var dbSource = DbUtils.GetSqliteConnection(restPath))
            {
                dbSource.ExecuteSql("CREATE TABLE JobInfo (JobId integer);");
                dbSource.ExecuteSql($"INSERT INTO JobInfo VALUES ({jobId})");
            }
        }
        
        /// <summary>
        /// Lists the Acc_ files first, then the Rest_ files, in the company folder whose JobInfo
        /// holds jobId. The patterns match any extension, and files without JobInfo or that cannot
        /// be opened are skipped.
        /// </summary>
        public List<string> GetProcessedFiles(int jobId)
        {
            var companyFolder = FileHelpers.GetCompanyFolder();
            var paths = Directory.GetFiles(companyFolder, "Acc_*")
                .Where(file => IsJobFile(file, jobId))
                .ToList();

            var restFiles = Directory.GetFiles(companyFolder, "Rest_*");
            paths.AddRange(restFiles.Where(file => IsJobFile(file, jobId)));
            return paths;
        }

        /// <summary>
        /// Any error, such as a missing JobInfo table or a file that is not SQLite, counts as not
        /// belonging to the job.
        /// </summary>
        private bool IsJobFile(string file, int jobId)
        {
            try
            {
                using (var dbSource = DbUtils.GetSqliteConnection(file))
                {
                    return dbSource.Count<JobInfo>(j => j.JobId == jobId) > 0;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Works on the first Rest_ file in result; First throws if there is none. For each added
        /// material, every ticket entry pointing at its UUID is repointed: the material UUID
        /// becomes the matching new ItemID as a UUID, with title set to its full accession number,
        /// and the accession UUID becomes the matching new ObjectID as a UUID. Finally all
        /// AccessionApp and AccessionMaterialApp rows are deleted, so a later Convert of this file
        /// adds no accessions or materials.
        /// </summary>
        public void FixAccessionNumbers(List<string> result, List<CollObject> newAccessions, List<CollItem> newItems)
        {
            using (var dbSource = DbUtils.GetSqliteConnection(result.First(c => Path.GetFileName(c).StartsWith("Rest_"))))
            {
                foreach (var material in dbSource.Select<AccessionMaterialApp>(a=>a.updateKind == (int)UpdateKindEnum.ObjectAdded).ToList())
                {
                    var entries = dbSource.Select<TicketEntry>(t=>t.materialUuid == material.materialUuid);
                    foreach (var entry in entries)
                    {
                        // Both lookups depend only on the material, so each entry gets the same
                        // match; newItems is matched by ItemUuid and newAccessions by AccUuId, and
                        // an unmatched one leaves that UUID as it was.
                        var newItem = newItems.FirstOrDefault(i => i.ItemUuid == material.materialUuid.ToString());
                        if (newItem != null)
                        {
                            entry.materialUuid = newItem.ItemID.ToUuId();
                            entry.title = newItem.ItemAccNoFull;
                        }
                        var newAccession = newAccessions.FirstOrDefault(a => a.AccUuId == material.accessionUuid.ToString());
                        if (newAccession != null)
                        {
                            entry.accessionUuid = newAccession.ObjectID.ToUuId();
                        }
                    }

                    dbSource.SaveAll(entries);
                }

                dbSource.ExecuteSql($"DELETE FROM AccessionApp");
                dbSource.ExecuteSql($"DELETE FROM AccessionMaterialApp");
            }
        }
    }
}
