/*
 * Tests the pending-changes comparison service against two SQLite databases that the constructor
 * and Dispose rebuild for each test. One is an upload file written from the sample briefcase and
 * then edited as a handheld would edit it. The other is a server database holding only the tables
 * and columns that the private server steps query. Public methods take the upload path, or a
 * change read from it with GetRecords. Private server steps are reached through Server, which
 * finds each one by reflection and passes the open server connection as its first argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dapper;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.Repositories;
using SolbeTo.Comparison;
using SolbeTo.Properties;
using SolbeTo.Services;
using TellaZo.DataLayer2.Model;
using Xunit;

namespace AppManager.Tests
{
    /// <summary>
    /// Tests in this xUnit collection run one at a time. The sample upload is written through the
    /// process-wide "LOCAL" connection registration, which each constructor sets up again for its
    /// own file.
    /// </summary>
    [Collection("LOCAL connection")]
    public class PendingChangesCompareTests : IDisposable
    {
        private readonly string _upload;
        private readonly SQLiteConnection _server;
        private readonly PendingChangesCompareService _service;
        /// <summary>
        /// GetRecords copies this record's collection ID and full name onto every change it
        /// returns, as the first test checks. Tests add to its Processed list to mark a change as
        /// already handled.
        /// </summary>
        private readonly UploadRecord _record = new UploadRecord { RecordUuid = "up-1", CollectionId = 7, ModInit = "JD", ModInitFullName = "Jane Doe" };

        /// <summary>
        /// A V4 upload of the sample briefcase with a handheld's edits, and a SQLite file standing in
        /// for the records database (SQL Server): the service's server steps are called through
        /// their private overloads that take the open connection.
        /// </summary>
        public PendingChangesCompareTests()
        {
            _upload = SampleBriefcase.NewV4File();
            using (var db = DbUtils.GetSqliteConnection(_upload))
            {
                db.Execute("INSERT INTO DatabaseVersion (AppManagerVersion, SchemaVersion, IrisDbVersion) VALUES ('5.1', '1.1', '1.3.5')");
                db.Execute("UPDATE CollObject SET UpdateKind = 2, Comment = 'Seen again'");
                // Item 301 gets new condition text and moves to place 12, which the server lookups
                // below name P1.
                db.Execute("UPDATE CollItem SET UpdateKind = 2, ItemConditionText = 'Good', PlaceID = 12 WHERE ItemID = 301");
                // This item was made on the handheld: it has a negative ID, UpdateKind 1 and no
                // item number string. The first test expects it listed as New under the
                // accession's number, and DeleteRecords removes it by the ID string "-1".
                db.Execute("INSERT INTO CollItem (ItemID, ObjectID, ItemNo, ItemTypeID, PlaceID, StatusID, UpdateKind) VALUES (-1, 201, 3, 31, 11, 21, 1)");
                // The server's Image table stays empty, so this image change is one of the two
                // that get marked missing.
                db.Execute("UPDATE Image SET UpdateKind = 2, Comment = 'Flowering'");
            }

            _server = new SQLiteConnection("Data Source=" + SampleBriefcase.NewFilePath());
            _server.Open();
            // The columns are untyped, and CollItem has no PropMaterial column, which the
            // condition test relies on to get an error value. The server holds item 302 but
            // neither item 301 nor any image, so tests that need item 301 insert it themselves.
            _server.Execute(@"CREATE TABLE SysConfig (SysKey, SysValue);
                CREATE TABLE Taxon (TaxonID, TaxonName); CREATE TABLE CollLocation (PlaceID, PlaceCodeTree);
                CREATE TABLE ItemType (ItemTypeID, ItemTypeCode); CREATE TABLE ItemStatus (StatusID, StatusCode);
                CREATE TABLE LabelType (LabelTypeID, LabelCode); CREATE TABLE Restriction (RestrictID, RestrictCode); CREATE TABLE Codelist (CodeID, Codevalue);
                CREATE TABLE CollObject (ObjectID, AccNoFull, Comment); CREATE TABLE CollItem (ItemID, ObjectID, ItemAccNoFull, PlaceID, Condition, Comment); CREATE TABLE Image (ImageID);
                INSERT INTO SysConfig VALUES ('DBVER', '1.3.5');
                INSERT INTO Taxon VALUES (81, 'Rosa canina'); INSERT INTO CollLocation VALUES (11, 'B1'); INSERT INTO CollLocation VALUES (12, 'P1');
                INSERT INTO ItemType VALUES (31, 'P'); INSERT INTO ItemStatus VALUES (21, 'A');
                INSERT INTO CollObject VALUES (201, 'LIV1998.12', 'Wild origin');
                INSERT INTO CollItem VALUES (302, 201, 'LIV1998.12*2', 11, 5, 'In the shade');");

            var log = new RecordingLog();
            _service = new PendingChangesCompareService(log, null, new DataChangesConversionService(log, null), null, null);
            // The private overload that takes only the connection runs after the lookup rows above
            // exist on that same connection.
            Server("LoadIndexes");
        }

        /// <summary>
        /// xUnit builds a new instance for each test and calls this after it. The connection is
        /// closed before the upload file is deleted.
        /// </summary>
        public void Dispose()
        {
            _server.Dispose();
            File.Delete(_upload);
        }

        /// <summary>
        /// Calls the private overload of a server step with the stand-in database as its connection.
        /// </summary>
        private object Server(string method, params object[] arguments)
        {
            // The parameter types are the connection followed by each argument's runtime type.
            // Arguments must therefore be non-null, and with no arguments only the connection-only
            // overload is looked up.
            var types = new[] { typeof(IDbConnection) }.Concat(arguments.Select(a => a.GetType())).ToArray();
            // This is null when no non-public instance overload fits, and the next line then
            // throws a NullReferenceException. An exception thrown by the step itself arrives
            // wrapped in a TargetInvocationException.
            var target = typeof(PendingChangesCompareService).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, types, null);
            return target.Invoke(_service, new object[] { _server }.Concat(arguments).ToArray());
        }

        private static DatabaseVersion Schema(string version) => new DatabaseVersion { SchemaVersion = version };

        /// <summary>
        /// The page lists the upload's changed records, one per row, and shows a record's handheld
        /// values with the names of the records database's lookups.
        /// </summary>
        [Fact]
        public async Task UploadChangesAreListedWithTheirNewValues()
        {
            // Marking the accession as processed makes it show Processed, while the other changes
            // show Ready.
            _record.Processed.Add(new ProcessedRecord { Type = "COLLOBJECT", Id = 201 });

            var changes = await _service.GetRecords(_upload, _record);

            // The four changes come from the upload edits: the accession, the image, item 301
            // under its own number, and the new item under the accession number. Sorting removes
            // any dependence on the service's order.
            Assert.Equal(new[] { "Accession LIV1998.12 Update", "Image LIV1998.12 Update", "Material LIV1998.12 New", "Material LIV1998.12*1 Update" },
                changes.Select(c => $"{c.RecordType} {c.Identifier} {c.Update}").OrderBy(c => c));
            Assert.All(changes, c => Assert.Equal((7, _upload, "Jane Doe"), (c.CollectionId, c.FilePath, c.SentBy)));
            Assert.Equal(Resources.Processed, changes.Single(c => c.RecordType == Resources.Accession).Status);
            Assert.Equal(Resources.Ready, changes.Single(c => c.RecordType == Resources.Image).Status);
            Assert.True(changes.Single(c => c.RecordType == Resources.Image).IsImage);

            var item = changes.Single(c => c.Id == 301);
            var values = await _service.GetNewValues(item, Schema("1.1"));
            Assert.Equal("Good", values.Single(v => v.Name == "Condition").Value);
            // The value is the server's code for place 12, while FieldName keeps the model
            // property name.
            Assert.Equal(("P1", "PlaceId"), (values.Single(v => v.Name == "PlaceId").Value, values.Single(v => v.Name == "PlaceId").FieldName));
            // PropMaterial is unchanged from the sample, so fields the handheld did not edit are
            // listed too.
            Assert.Equal("Seed", values.Single(v => v.Name == "PropMaterial").Value);
            Assert.DoesNotContain(values, v => v.Name == "ItemID" || v.Name == "UpdateKind" || v.Name == "ItemConditionText");
        }

        [Fact]
        public async Task DeleteRecordsRemovesOnlyThatRecordFromTheUpload()
        {
            await _service.DeleteRecords(_upload, Resources.Material, "-1");

            using (var db = DbUtils.GetSqliteConnection(_upload))
            {
                // Both sample items remain and the accession is untouched, so only the row with ID
                // -1 was deleted.
                Assert.Equal(new long[] { 301, 302 }, db.Query<long>("SELECT ItemID FROM CollItem ORDER BY ItemID"));
                Assert.Equal(1, SampleBriefcase.Count(db, "CollObject"));
            }

            Assert.DoesNotContain(await _service.GetRecords(_upload, _record), c => c.Id == -1);
        }

        [Fact]
        public async Task ChangesOfRecordsGoneFromTheDatabaseAreMarkedMissing()
        {
            var changes = await _service.GetRecords(_upload, _record);

            // The step sets IsMissing, Status and MissingMessage on the change objects in place,
            // so the list read below is the same one passed in.
            Server("CheckChangesWithRecordsSystemDatabase", changes);

            var missing = changes.Where(c => c.IsMissing).ToList();
            // Item 301 and image 401 are not in the database; the accession is, and the new item has no counterpart yet.
            Assert.Equal(new[] { 301, 401 }, missing.Select(c => c.Id).OrderBy(i => i));
            Assert.Equal("Material LIV1998.12*1 no longer exists in the database.", missing.Single(c => c.Id == 301).MissingMessage);
            Assert.All(missing, c => Assert.Equal(Resources.Missing, c.Status));
        }

        /// <summary>
        /// A schema 1.0 handheld keeps the condition on the old four-level scale in Condition (its
        /// text column is not read); the database holds the six-level scale. Both show as names.
        /// </summary>
        [Fact]
        public async Task CurrentAndNewConditionMeetOnTheirNamesWhateverTheScale()
        {
            _server.Execute("INSERT INTO CollItem VALUES (301, 201, 'LIV1998.12*1', 11, 5, NULL)");
            using (var db = DbUtils.GetSqliteConnection(_upload))
            {
                // Under schema 1.0 the expected new value follows Condition 3 on the older scale,
                // not this differing text.
                db.Execute("UPDATE CollItem SET Condition = 3, ItemConditionText = 'Critical' WHERE ItemID = 301");
            }

            var item = (await _service.GetRecords(_upload, _record)).Single(c => c.Id == 301);
            var current = (List<PendingChangeValue>) Server("GetCurrentValues", item, Schema("1.0"));
            var fresh = await _service.GetNewValues(item, Schema("1.0"));

            // Condition 5 on the server scale and 3 on the older scale are expected to show the
            // same name.
            Assert.Equal(("Good", "Condition"), (current.Single(v => v.Name == "Condition").Value, current.Single(v => v.Name == "Condition").FieldName));
            Assert.Equal("Good", fresh.Single(v => v.Name == "Condition").Value);
            Assert.Equal(("B1", "P1"), (current.Single(v => v.Name == "PlaceId").Value, fresh.Single(v => v.Name == "PlaceId").Value));
            // The database stand-in has no PropMaterial column: unreadable, not empty.
            Assert.Equal(Resources.ErrorValue, current.Single(v => v.Name == "PropMaterial").Value);
        }

        [Fact]
        public async Task RevertWritesTheDatabaseValueNotItsDisplayIntoTheUpload()
        {
            _server.Execute("INSERT INTO CollItem VALUES (301, 201, 'LIV1998.12*1', 11, 5, NULL)");
            var item = (await _service.GetRecords(_upload, _record)).Single(c => c.Id == 301);
            var current = ((List<PendingChangeValue>) Server("GetCurrentValues", item, Schema("1.1"))).Single(v => v.Name == "PlaceId");
            var fresh = (await _service.GetNewValues(item, Schema("1.1"))).Single(v => v.Name == "PlaceId");

            await _service.RevertChangeToCurrent(item, current, fresh);

            using (var db = DbUtils.GetSqliteConnection(_upload))
            {
                // The upload holds the raw place ID 11, not the display code B1 shown as the
                // current value.
                Assert.Equal(11, db.ExecuteScalar<long>("SELECT PlaceID FROM CollItem WHERE ItemID = 301"));
            }

            // The new value object passed in is updated in place to the reverted place code.
            Assert.Equal("B1", fresh.Value);
        }
    }
}
