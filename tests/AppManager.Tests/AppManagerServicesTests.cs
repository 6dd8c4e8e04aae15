/*
 * Tests three App Manager services on local SQLite files. DatasetServicesTests writes a V4 and a
 * V5 briefcase and stamps them through the private SetDatabaseVersion by reflection. It then
 * checks the version rows, the item condition conversion and V5 detection.
 * DataChangesConversionTests edits a V5 upload into a set of changes, adds rows to an Iris
 * database, and replays Convert's private steps in order inside one transaction on a target file.
 * UsersServiceTests fills the private role list of UsersService by reflection and checks IsInRole
 * and the admin and allowed checks against it.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dapper;
using LorreLio.BusinessLayer.Post.Pocos;
using LorreLio.Repositories;
using LorreLio.Repositories.SolrivoV2;
using ServiceStack.OrmLite;
using SolbeTo.Internal;
using SolbeTo.Properties;
using SolbeTo.Services;
using TellaZo.DataLayer;
using TellaZo.DataLayer2.Model;
using TellaZo.DataLayer2.Utils;
using Xunit;

namespace AppManager.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel. The first test registers a static
    /// connection factory and drives the process-wide SqliteOrmLiteDialectProviderEx.Instance, so
    /// these tests must not overlap.
    /// </summary>
    [Collection("LOCAL connection")]
    public class DatasetServicesTests
    {
        /// <summary>
        /// Calls a private static method of DatasetServices by name, so the target is null. A
        /// misspelled name makes GetMethod return null. Exceptions from the method arrive wrapped
        /// in TargetInvocationException, and the boxed result is cast by the caller.
        /// </summary>
        private static object Step(string name, params object[] arguments)
        {
            return typeof(DatasetServices).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);
        }

        /// <summary>
        /// The sample briefcase written as CreateFromSolrivoModel writes it, stamped by SetDatabaseVersion.
        /// </summary>
        internal static string NewV5Dataset()
        {
            var path = SampleBriefcase.NewFilePath();
            // The file gets its V5 schema before the repository writes the sample briefcase into
            // it.
            DbUtils.CreateLocalDatabase(path, DataSetModelEnum.V5);
            using (var repo = new BriefcaseDataRepoV2(path, SampleBriefcase.Create()))
            {
                // The callback takes each string the repository reports and ignores it.
                repo.CreateBriefcaseDatabase("1.3.5", false, s => { });
            }

            // Stamps schema "2.0" and Iris version "1.3.5" with the flag false. A false result
            // would fail here, before any test relies on the row.
            Assert.True((bool) Step("SetDatabaseVersion", path, CancellationToken.None, "2.0", "1.3.5", false));
            return path;
        }

        /// <summary>
        /// SingleOrDefault gives null for an empty table and throws on a second row, so a stamp
        /// that added rows instead of replacing them fails in this call.
        /// </summary>
        private static DatabaseVersion VersionRow(string path)
        {
            using (var db = DbUtils.GetSqliteConnection(path))
            {
                return db.Query<DatabaseVersion>("SELECT * FROM DatabaseVersion").SingleOrDefault();
            }
        }

        /// <summary>
        /// A dataset is built into a V4 and a V5 file, each stamped with the version row the App
        /// Manager reads back to tell the two apart.
        /// </summary>
        [Fact]
        public void DatasetFilesHoldTheBriefcaseAndTheVersionRowTheAppManagerWrites()
        {
            // No SQL Server: Create reads the server version over SqlConnection, and the Iris load
            // below it (BriefcaseDataRepo("SERVER")) is T-SQL that SQLite refuses (CHARINDEX, the
            // N'' literal of CollEventRepo's column probe). The test starts from the loaded
            // briefcase, writes it as CreateFromIrisModel / CreateFromSolrivoModel do, and stamps
            // it through the private SetDatabaseVersion.
            var factory = new OrmLiteConnectionFactory();
            // The connection string is empty because SetNewConnection points the provider at a
            // file later.
            factory.RegisterConnection("LOCAL", string.Empty, SqliteOrmLiteDialectProviderEx.Instance);
            // Registered globally so that BriefcaseDataRepo("LOCAL") and DatasetServices can
            // resolve the "LOCAL" name.
            ConnectionFactory.RegisterFactory(factory);
            var v4 = SampleBriefcase.NewFilePath();
            using (var localRepo = new BriefcaseDataRepo("LOCAL"))
            {
                // Order matters: create the V4 file, point the shared provider at it, write the
                // briefcase, then close the shared connection before other connections open the
                // file.
                DbUtils.CreateLocalDatabase(v4, DataSetModelEnum.V4);
                SqliteOrmLiteDialectProviderEx.Instance.SetNewConnection(v4);
                localRepo.CreateBriefcaseDatabase(SampleBriefcase.Create());
                SqliteOrmLiteDialectProviderEx.Instance.CloseConnection();
            }

            // The V4 file is stamped with schema "1.1" and the flag true.
            Assert.True((bool) Step("SetDatabaseVersion", v4, CancellationToken.None, "1.1", "1.3.5", true));
            var v5 = NewV5Dataset();

            // The expected AppManagerVersion is the file version of the assembly that holds
            // DatasetServices; both version rows must carry this value.
            var appManagerVersion = FileVersionInfo.GetVersionInfo(typeof(DatasetServices).Assembly.Location).FileVersion;
            Assert.NotNull(appManagerVersion);
            using (var db = DbUtils.GetSqliteConnection(v4))
            {
                // The sample holds one object with two items and two events.
                Assert.Equal(new long[] { 1, 2, 2 }, new[] { "CollObject", "CollItem", "CollEvent" }.Select(t => SampleBriefcase.Count(db, t)));
                // The condition text of the six-level scale that schema 1.1 reads.
                Assert.Equal(new[] { "Critical", "Poor" }, db.Query<string>("SELECT ItemConditionText FROM CollItem ORDER BY ItemID"));
            }

            // The file names its Iris version, so its schema 1.1 picks the six-level scale, not the
            // server's older version.
            new DataChangesConversionService(new RecordingLog(), new GlobalsService(new RecordingLog()) { IrisDbVersion = "1.2.4" }).ConvertItemConditionValues(v4);
            using (var db = DbUtils.GetSqliteConnection(v4))
            {
                // After the conversion the texts "Critical" and "Poor" have become conditions 1
                // and 2, in ItemID order.
                Assert.Equal(new long[] { 1, 2 }, db.Query<long>("SELECT Condition FROM CollItem ORDER BY ItemID"));
            }

            using (var db = DbUtils.GetSqliteConnection(v5))
            {
                // The V5 file holds one accession with two materials and one ticket.
                Assert.Equal(new long[] { 1, 2, 1 }, new[] { "AccessionApp", "AccessionMaterialApp", "Ticket" }.Select(t => SampleBriefcase.Count(db, t)));
            }

            var v4Row = VersionRow(v4);
            var v5Row = VersionRow(v5);
            // Each file has exactly one version row with id 1, the stamped schema and Iris
            // versions, and the running assembly's version.
            Assert.Equal(new object[] { 1, "1.1", "1.3.5", appManagerVersion }, new object[] { v4Row.VersionId, v4Row.SchemaVersion, v4Row.IrisDbVersion, v4Row.AppManagerVersion });
            Assert.Equal(new object[] { 1, "2.0", "1.3.5", appManagerVersion }, new object[] { v5Row.VersionId, v5Row.SchemaVersion, v5Row.IrisDbVersion, v5Row.AppManagerVersion });

            var log = new RecordingLog();
            // No globals service is passed; detecting a V5 file needs only the file.
            var conversion = new DataChangesConversionService(log, null);
            Assert.False(conversion.IsVersion5DataChange(v4));
            Assert.True(conversion.IsVersion5DataChange(v5));
            // The App Manager's reader of a dataset's version, through the shared "LOCAL" connection.
            Assert.Equal("1.3.5", new DatasetServices(null, null, log).GetDatabaseVersion(v4).IrisDbVersion);
            // GetDatabaseVersion went through the shared "LOCAL" connection, which is closed
            // before the files are deleted.
            SqliteOrmLiteDialectProviderEx.Instance.CloseConnection();

            // The files come from SampleBriefcase paths and are removed by hand, since this class
            // has no Dispose.
            File.Delete(v4);
            File.Delete(v5);
        }

        [Fact]
        public void CancelledBuildGetsNoStampARestampKeepsOneRowAndVersionThreeFilesNoVersionTable()
        {
            // This test works on a fresh V4 file.
            var path = SampleBriefcase.NewV4File();

            // With a token already cancelled, the stamp returns false and writes no row.
            Assert.False((bool) Step("SetDatabaseVersion", path, new CancellationToken(true), "1.1", "1.3.5", true));
            Assert.Null(VersionRow(path));

            // Two stamps in a row: the second one's values must be the only row left, which
            // VersionRow's SingleOrDefault proves.
            Step("SetDatabaseVersion", path, CancellationToken.None, "1.0", "1.2.4", false);
            Step("SetDatabaseVersion", path, CancellationToken.None, "1.1", "1.3.5", false);
            var restamped = VersionRow(path);
            Assert.Equal(("1.1", "1.3.5"), (restamped.SchemaVersion, restamped.IrisDbVersion));

            // Schema "0.0" with the flag true still returns true, but the file ends with no
            // DatabaseVersion table at all.
            Assert.True((bool) Step("SetDatabaseVersion", path, CancellationToken.None, "0.0", "1.2.4", true));
            using (var db = DbUtils.GetSqliteConnection(path))
            {
                // sqlite_master lists every table of the file, so a count of 0 means the table is
                // absent.
                Assert.Equal(0, db.ExecuteScalar<long>("SELECT COUNT(*) FROM sqlite_master WHERE name = 'DatabaseVersion'"));
            }

            File.Delete(path);
        }
    }

    /// <summary>
    /// A handheld's V5 upload of the sample dataset, converted into a V1 file of Iris rows as the
    /// App Manager does before it exports or posts the changes.
    /// </summary>
    public class DataChangesConversionTests : IDisposable
    {
        /// <summary>
        /// The globals service gives the conversion Iris version "1.3.5".
        /// </summary>
        private readonly DataChangesConversionService _service =
            new DataChangesConversionService(new RecordingLog(), new GlobalsService(new RecordingLog()) { IrisDbVersion = "1.3.5" });
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own upload, target
        /// path and Iris database.
        /// </summary>
        private readonly string _upload = DatasetServicesTests.NewV5Dataset();
        private readonly string _target = SampleBriefcase.NewFilePath();
        private readonly SQLiteConnection _server = IrisTestDatabase.Open();
        /// <summary>
        /// Kept so the test can check that the added material keeps its handheld uuid in the
        /// target.
        /// </summary>
        private readonly AccessionMaterialApp _added;

        public DataChangesConversionTests()
        {
            using (var db = DbUtils.GetSqliteConnection(_upload))
            {
                // Every accession is marked with update kind 2 and a note. The target expects it
                // as CollObject 201 with Comment "Seen again" and UpdateKind 2.
                db.Execute("UPDATE AccessionApp SET updateKind = 2, notes = 'Seen again'");
                // Material "1" maps to item 301, whose Comment must become "Pruned".
                db.Execute("UPDATE AccessionMaterialApp SET updateKind = 2, notes = 'Pruned' WHERE materialQualifier = '1'");
                // Copies material "2" as a new material "3" with a fresh uuid, no number and the
                // added kind. The target must show it as item -1, ItemNo 3, UpdateKind 1.
                _added = db.Select<AccessionMaterialApp>(m => m.materialQualifier == "2").Single();
                _added.materialUuid = Guid.NewGuid();
                _added.materialQualifier = "3";
                _added.materialNumber = null;
                _added.updateKind = (int) TellaZo.DataLayer2.UpdateKind.ObjectAdded;
                db.Insert(_added);
                // The photo was taken of the first material.
                db.Execute("UPDATE Multimedia SET updateKind = 2, materialUuid = (SELECT materialUuid FROM AccessionMaterialApp WHERE materialQualifier = '1')");
                // Tickets and assessment entries are marked changed so that the checklist and
                // assessment steps have rows to carry over.
                db.Execute("UPDATE Ticket SET updateKind = 2");
                db.Execute("UPDATE AssessmentEntry SET updateKind = 2");
                // AddUploadInfo reads this table; its initials "JD" must appear as LogonInit in
                // the target.
                db.Execute("CREATE TABLE UploadInfo (uploaderInitials TEXT, summary TEXT); INSERT INTO UploadInfo VALUES ('JD', 'One accession')");
            }

            // AddCollectionRecord reads collection 7 from this table into the target's Collection
            // row.
            _server.Execute("CREATE TABLE Collection (CollID, CollCode, CollUuid, CollName, AccNoType, AccNoFormat, ObjectNoFormat, ItemNoFormat)");
            _server.Execute("INSERT INTO Collection VALUES (7, 'LIV', 'coll-7', 'Living collection', 1, '{0}{1}.{2}', NULL, NULL)");
            // Existing items get the full accession number with suffix "*1".
            _server.Execute("UPDATE CollItem SET ItemAccNoFull = 'LIV1998.12*1'");
            // Item 302 exists only in Iris, as a second item of object 201. It appears in the
            // target with UpdateKind 0.
            _server.Insert(new CollItem { ItemID = 302, ObjectID = 201, ItemAccNoFull = "LIV1998.12*2", IsCurrent = true, ItemUuid = "item-302", RegDate = DateTime.Now, ModDate = DateTime.Now });
            // Links event 501 to item 301. The target must hold the same entry 601.
            _server.Insert(new CollEventEntry { EventEntryID = 601, EventID = 501, EntryKind = (int) EventEntryKind.Item, ObjectId = 201, ItemID = 301 });
        }

        public void Dispose()
        {
            // The file name is read before the connection is disposed, and the file is deleted
            // after.
            var serverPath = _server.FileName;
            _server.Dispose();
            File.Delete(serverPath);
            File.Delete(_upload);
            File.Delete(_target);
        }

        private object Step(string name, params object[] arguments)
        {
            // Searches both instance and static private methods; static ones are invoked with a
            // null target.
            var method = typeof(DataChangesConversionService).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            return method.Invoke(method.IsStatic ? null : _service, arguments);
        }

        /// <summary>
        /// No SQL Server: Convert opens it through SqlServerDialect.Provider for its lookups. This
        /// runs Convert's private steps in its order, with the Iris stand-in file as dbServer.
        /// </summary>
        private void Convert()
        {
            // CreateTemporaryV1Database must return the path it was given.
            Assert.Equal(_target, Step("CreateTemporaryV1Database", _target));
            var collectionId = _service.GetCollectionId(_upload);
            using (var dbSource = DbUtils.GetSqliteConnection(_upload))
            using (var dbTarget = DbUtils.GetSqliteConnection(_target))
            using (var transaction = dbTarget.BeginTransaction())
            {
                // The version read from the upload is handed to each step that needs it.
                var version = Step("AddDatabaseVersion", dbSource, dbTarget);
                Step("AddCollectionRecord", _server, collectionId, dbTarget);
                Step("AddAccessions", dbSource, dbTarget, _server, version, false);
                Step("AddImages", dbSource, dbTarget);
                Step("AddChecklists", dbSource, dbTarget, _server, version);
                Step("AddChecklistEntries", dbSource, dbTarget, _server, version);
                // The events AddAssessments returns are what AddAssessmentEntries attaches its
                // entries to, so it must run first.
                var events = Step("AddAssessments", dbSource, dbTarget, _server, version);
                Step("AddAssessmentEntries", dbSource, dbTarget, _server, events, version);
                Step("AddUploadInfo", dbSource, dbTarget);
                transaction.Commit();
            }
        }

        [Fact]
        public void V5UploadBecomesAV1FileOfIrisRows()
        {
            Convert();

            using (var db = DbUtils.GetSqliteConnection(_target))
            {
                // The target takes schema "2.0" from the upload and collection 7 from Iris.
                Assert.Equal(("2.0", 7L), (db.ExecuteScalar<string>("SELECT SchemaVersion FROM DatabaseVersion"), db.ExecuteScalar<long>("SELECT CollId FROM Collection")));
                Assert.Equal((201L, "Seen again", 2L), db.Query<(long, string, long)>("SELECT ObjectId, Comment, UpdateKind FROM CollObject").Single());
                // The new material gets the first negative id and keeps its handheld uuid.
                Assert.Equal(new[] { (-1L, 3L, 1L, _added.materialUuid.ToString()), (301L, 1L, 2L, IntUuIdConverter.ToUuId(301).ToString()), (302L, 2L, 0L, IntUuIdConverter.ToUuId(302).ToString()) },
                    db.Query<(long, long, long, string)>("SELECT ItemId, ItemNo, UpdateKind, ItemUuid FROM CollItem ORDER BY ItemId"));
                // The material's note lands on the item of the same qualifier.
                Assert.Equal("Pruned", db.ExecuteScalar<string>("SELECT Comment FROM CollItem WHERE ItemId = 301"));
                // The photo gets the first negative image id and links to object 201 and to item
                // 301, whose material it was taken of.
                Assert.Equal((-1L, 201L, 301L), db.Query<(long, long, long)>("SELECT ImageID, ObjectID, ItemID FROM Image").Single());
                // Event 501 arrives changed and event 502 unchanged, each with the kind shown.
                Assert.Equal(new[] { (501L, 1L, 2L), (502L, 4L, 0L) }, db.Query<(long, long, long)>("SELECT EventID, EventKind, UpdateKind FROM CollEvent ORDER BY EventID"));
                Assert.Equal((601L, 501L, 301L), db.Query<(long, long, long)>("SELECT EventEntryID, EventID, ItemID FROM CollEventEntry").Single());
                // The inspection row links to event 502.
                Assert.Equal((701L, 502L, 2L), db.Query<(long, long, long)>("SELECT InspID, EventID, UpdateKind FROM CollInsp").Single());
                Assert.Equal("JD", db.ExecuteScalar<string>("SELECT LogonInit FROM UploadInfo"));
            }
        }

        [Fact]
        public void PhotoOfTheAccessionAloneBecomesAnImageWithoutItem()
        {
            using (var db = DbUtils.GetSqliteConnection(_upload))
            {
                // With no material, the photo belongs to the accession only.
                db.Execute("UPDATE Multimedia SET materialUuid = NULL");
            }

            Convert();

            using (var db = DbUtils.GetSqliteConnection(_target))
            {
                // The image still links to object 201, and ItemID stays null.
                Assert.Equal((-1L, 201L, (long?) null), db.Query<(long, long, long?)>("SELECT ImageID, ObjectID, ItemID FROM Image").Single());
            }
        }

        /// <summary>
        /// The split before new accessions are submitted: the rest file loses only the media of the
        /// new accessions.
        /// </summary>
        [Fact]
        public void RestFileKeepsTheMediaOfAccessionsThatAreNotNew()
        {
            // The photo is of an accession that the upload has no row of.
            using (var db = DbUtils.GetSqliteConnection(_upload))
            {
                // A random accession uuid matches no accession row in the upload.
                db.Execute("UPDATE Multimedia SET accessionUuid = @accession", new { accession = Guid.NewGuid() });
            }

            // Splits the upload into a file of new accessions and a rest file.
            var split = _service.SplitNewAcessionsOut(_upload);

            using (var db = DbUtils.GetSqliteConnection(split.restPath))
            {
                // The rest file still holds the one media row, since its accession is not a new
                // one.
                Assert.Equal(1, SampleBriefcase.Count(db, "Multimedia"));
            }

            // The split files are not tracked by Dispose, so the test deletes them.
            File.Delete(split.newAccessionsPath);
            File.Delete(split.restPath);
        }

        [Fact]
        public void AccessionDeletedInIrisStopsTheConversion()
        {
            // With no objects in Iris, the upload's accession counts as deleted there.
            _server.Execute("DELETE FROM CollObject");

            // Convert runs the steps through reflection, so the step's exception arrives as the
            // InnerException of TargetInvocationException.
            var error = Assert.Throws<TargetInvocationException>(Convert).InnerException;

            // The message is the resource format filled with accession number "LIV1998.12".
            Assert.Equal(Resources.DeletedAccessionFormat.FormatExt("LIV1998.12"), error.Message);
        }
    }

    /// <summary>
    /// The access rules of the App Manager on a user's roles (UserRole01).
    /// </summary>
    public class UsersServiceTests
    {
        // No SQL Server: LoadRoles reads the roles through a factory it makes with
        // SqlServerDialect.Provider. The rules run on role lists: the private IsInRole, and the
        // public checks on a role cache LoadRoles counts as fresh (a role on the selected collection).
        private readonly GlobalsService _globals = new GlobalsService(new RecordingLog()) { LastSelectedCollectionId = 7 };

        /// <summary>
        /// By default a role is valid from a day ago to a day ahead, so it holds now.
        /// </summary>
        private static UserRole01 Role(int collectionId, SysModule module, AccessLevel level, int fromDays = -1, int toDays = 1)
        {
            return new UserRole01
            {
                PersInit = "JD", CollID = collectionId, SysUnitID = (int) module, AccLevel = (int) level,
                ValidFrom = DateTime.Now.AddDays(fromDays), ValidTo = DateTime.Now.AddDays(toDays)
            };
        }

        /// <summary>
        /// Appends to the private _roles list, the cache the public checks read, instead of loading
        /// roles.
        /// </summary>
        private UsersService WithRoles(params UserRole01[] roles)
        {
            var service = new UsersService(_globals, new RecordingLog());
            ((List<UserRole01>) typeof(UsersService).GetField("_roles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service)).AddRange(roles);
            return service;
        }

        private bool IsInRole(UserRole01 role)
        {
            var method = typeof(UsersService).GetMethod("IsInRole", BindingFlags.NonPublic | BindingFlags.Instance);
            // Checks whether the role list gives collection 7 write access to the App Manager.
            return (bool) method.Invoke(WithRoles(), new object[] { 7, new List<UserRole01> { role }, SysModule.Module05AppManager, AccessLevel.Level03Write });
        }

        [Fact]
        public void CollectionAndModuleZeroMatchAnyButTheLevelMustBeExact()
        {
            Assert.True(IsInRole(Role(7, SysModule.Module05AppManager, AccessLevel.Level03Write)));
            Assert.True(IsInRole(Role(0, SysModule.Module05AppManager, AccessLevel.Level03Write)));
            Assert.True(IsInRole(Role(7, SysModule.All, AccessLevel.Level03Write)));
            Assert.False(IsInRole(Role(8, SysModule.Module05AppManager, AccessLevel.Level03Write)));
            Assert.False(IsInRole(Role(7, SysModule.Module82ExcelAndCsv, AccessLevel.Level03Write)));
            // A higher level does not hold a lower one.
            Assert.False(IsInRole(Role(7, SysModule.Module05AppManager, AccessLevel.Level15System)));
        }

        [Fact]
        public void RolesHoldOnlyInsideTheirValidityWindow()
        {
            // A window that starts tomorrow does not hold yet.
            Assert.False(IsInRole(Role(7, SysModule.Module05AppManager, AccessLevel.Level03Write, 1, 2)));
            // A window that ended yesterday no longer holds.
            Assert.False(IsInRole(Role(7, SysModule.Module05AppManager, AccessLevel.Level03Write, -2, -1)));
        }

        [Fact]
        public void AppManagerIsForWritersOnItAndAdminsOfGeneralOrAppManager()
        {
            // A system-level role on module General on collection 7 makes the user admin and
            // allowed.
            var general = WithRoles(Role(7, SysModule.Module00General, AccessLevel.Level15System));
            Assert.True(general.IsUserAdmin());
            Assert.True(general.IsUserAllowed());
            Assert.True(WithRoles(Role(7, SysModule.Module05AppManager, AccessLevel.Level15System)).IsUserAdmin());

            // Write access on the App Manager allows use but not admin rights.
            var writer = WithRoles(Role(7, SysModule.Module05AppManager, AccessLevel.Level03Write));
            Assert.False(writer.IsUserAdmin());
            Assert.True(writer.IsUserAllowed());

            // A system-level role on another module gives neither admin rights nor access.
            var otherModule = WithRoles(Role(7, SysModule.Module82ExcelAndCsv, AccessLevel.Level15System));
            Assert.False(otherModule.IsUserAdmin());
            Assert.False(otherModule.IsUserAllowed());
        }
    }
}
