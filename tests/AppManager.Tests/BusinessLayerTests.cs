/*
 * Tests for posting a handheld upload into an Iris database, for the field-matching rules on item
 * condition and inspection risk, and for turning handheld V5 records back into Iris rows.
 * IrisTestDatabase builds the server side: a SQLite file whose tables come from row-class
 * properties, seeded with linked sample rows and with inbox id counters at 40. MakeUpload edits a
 * V4 briefcase the way a handheld would. PostSession then loads that file and posts it against the
 * seeded server. RecordingLog stands in for the logging service and gives tests a hook at the
 * moment an error is logged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dapper;
using LorreLio.BusinessLayer.Post;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using LorreLio.Repositories.SolrivoV2;
using ServiceStack.OrmLite;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using TellaZo.DataLayer2.Model;
using TellaZo.DataLayer2.Utils;
using Xunit;
using Pocos = LorreLio.BusinessLayer.Post.Pocos;

namespace AppManager.Tests
{
    /// <summary>
    /// Logging service that keeps every message in memory; errors are stored as "message: exception
    /// message" and then passed to OnError.
    /// </summary>
    internal class RecordingLog : ILoggingService
    {
        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// Optional hook run after an error is recorded; the posting test uses it to read the
        /// server tables while the failed post's rows can still be counted.
        /// </summary>
        public Action<Exception> OnError { get; set; }

        public void Info(string message) => Messages.Add(message);

        public void Error(Exception exception, string message)
        {
            Messages.Add(message + ": " + exception.Message);
            OnError?.Invoke(exception);
        }
    }

    /// <summary>
    /// A SQLite file holding the Iris tables that posting reads and writes, one column per property
    /// of the row classes, with the rows of the sample briefcase.
    /// </summary>
    internal static class IrisTestDatabase
    {
        /// <summary>
        /// Each type becomes one table named after the type, so the class names must match the
        /// table names the posting code queries.
        /// </summary>
        private static readonly Type[] Tables =
        {
            typeof(Pocos.CodeList), typeof(ExtContact), typeof(TableNextId), typeof(Pocos.CollObject), typeof(Pocos.CollItem),
            typeof(Pocos.CollEvent), typeof(Pocos.CollEventEntry), typeof(Pocos.CollInsp), typeof(Pocos.Image), typeof(Pocos.Restriction),
            typeof(Pocos.ItemType), typeof(Pocos.CollLocation), typeof(Pocos.ItemStatus), typeof(Pocos.LabelType), typeof(ExJob),
            typeof(ExCollObject), typeof(ExCollItem), typeof(ExImage), typeof(ExCollEvent), typeof(Pocos.ExCollEventEntry), typeof(Pocos.ExCollInsp)
        };

        /// <summary>
        /// TabKey values of the TableNextId rows, one per inbox table; each is seeded with 40, so
        /// the first id handed out is 40 and the counter then reads 41.
        /// </summary>
        public static readonly string[] Counters = { "ExJob", "ExCollObject", "ExCollItem", "ExImage", "ExCollEvent", "ExCollEventEntry", "ExCollInsp" };

        public static SQLiteConnection Open()
        {
            var db = new SQLiteConnection("Data Source=" + SampleBriefcase.NewFilePath());
            db.Open();
            foreach (var type in Tables)
            {
                // Columns are the public instance properties with a setter; Distinct keeps a
                // property declared again with "new" in a derived class from giving a duplicate
                // column.
                var columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetSetMethod() != null).Select(p => p.Name).Distinct();
                // Columns get no declared type, which SQLite accepts, so each value is stored as
                // the row class supplies it.
                db.Execute($"CREATE TABLE {type.Name} ({string.Join(", ", columns)})");
            }

            // A fixed date keeps RegDate and ModDate the same on every run.
            var now = new DateTime(2024, 3, 1);
            foreach (var counter in Counters)
            {
                db.Insert(new TableNextId { TabKey = counter, NextId = 40 });
            }

            // The seeded ids link up: object 201 in collection 7 with taxon 81 and contact 3, item
            // 301 and image 401 on that object, and inspection 701 on event 502; code 9 "cf." is
            // the determination type the upload sets.
            db.Insert(new Pocos.CodeList { CodeID = 1, CodeListTypeID = (int) CodeListType.Sex, CodeValue = "M" });
            db.Insert(new Pocos.CodeList { CodeID = 9, CodeListTypeID = (int) CodeListType.DetType, CodeValue = "cf." });
            db.Insert(new ExtContact { ContactID = 3, ContactCode = "RIV" });
            db.Insert(new Pocos.CollObject { ObjectID = 201, CollID = 7, TaxonID = 81, AccNoFull = "LIV1998.12", AccUuid = "acc-201", ContactID = 3, PopNo = "P7", RegDate = now, ModDate = now });
            db.Insert(new Pocos.CollItem { ItemID = 301, ObjectID = 201, IsCurrent = true, ItemUuid = "item-301", PrepQuality = "good", RegDate = now, ModDate = now });
            db.Insert(new Pocos.CollEvent { EventID = 501, CollID = 7, EventKind = (int) EventKind.Task, Note = "server note", EventIDRel = 0, RegDate = now, ModDate = now });
            db.Insert(new Pocos.CollEvent { EventID = 502, CollID = 7, EventKind = (int) EventKind.Inspection, RegDate = now, ModDate = now });
            db.Insert(new Pocos.CollInsp { InspID = 701, EventID = 502, DamageRisk = 2, OccupancyRisk = 4, RegDate = now, ModDate = now });
            db.Insert(new Pocos.Image { ImageID = 401, ObjectID = 201, TaxonID = 81, ImageUuid = "img-401", OrigFilename = "rose.png", RegDate = now, ModDate = now });
            // Lookup rows for the ids that MakeUpload gives its new item: item type 31, place 11
            // (code B1) and status 21.
            db.Insert(new Pocos.ItemType { ItemTypeID = 31, ItemTypeCode = "P" });
            db.Insert(new Pocos.CollLocation { PlaceID = 11, PlaceCode = "B1", PlaceCodeTree = "B1" });
            db.Insert(new Pocos.ItemStatus { StatusID = 21, StatusCode = "A", StatusText = "Alive" });
            // The connection is returned open and the caller disposes it; the file itself stays on
            // disk.
            return db;
        }
    }

    /// <summary>
    /// Membership in the "LOCAL connection" xUnit collection keeps these tests from running in
    /// parallel with other tests in that collection; the test reads the version through the "LOCAL"
    /// repository.
    /// </summary>
    [Collection("LOCAL connection")]
    public class PostSessionTests
    {
        /// <summary>
        /// A V4 handheld file of the sample briefcase with the edits a handheld makes: changed
        /// rows get an UpdateKind, a new item has a negative id.
        /// </summary>
        internal static string MakeUpload(string schemaVersion)
        {
            // Each call works on a new copy of the V4 sample file, which the caller deletes.
            var path = SampleBriefcase.NewV4File();
            using (var db = DbUtils.GetSqliteConnection(path))
            using (var picture = new Bitmap(4, 3))
            using (var png = new MemoryStream())
            {
                // A 4 x 3 PNG, so the posted image props can be checked against these pixel sizes.
                picture.Save(png, ImageFormat.Png);
                // The schema version decides how a missing item condition text is handled; the
                // posting test passes "1.1".
                db.Execute("INSERT INTO DatabaseVersion (AppManagerVersion, SchemaVersion, IrisDbVersion) VALUES ('5.1', @schemaVersion, '1.3.5')", new { schemaVersion });
                // No WHERE clause: every accession row is marked as changed, with determination
                // type 9, which the seed maps to "cf.".
                db.Execute("UPDATE CollObject SET UpdateKind = 2, Comment = 'Seen again', DetTypeID = 9");
                db.Execute("UPDATE CollItem SET UpdateKind = 2, ItemConditionText = 'Good' WHERE ItemID = 301");
                // Negative id and UpdateKind 1 mark a row added on the handheld; it carries no
                // ItemConditionText.
                db.Execute("INSERT INTO CollItem (ItemID, ObjectID, ItemNo, ItemTypeID, PlaceID, StatusID, Condition, UpdateKind, RegDate, ModDate) VALUES (-1, 201, 3, 31, 11, 21, 3, 1, @now, @now)", new { now = DateTime.Now });
                // The type is stored with a leading dot; after posting the test expects "png".
                db.Execute("UPDATE Image SET UpdateKind = 2, ImageType = '.png', ImageFull = @full", new { full = png.ToArray() });
                db.Execute("UPDATE CollEvent SET UpdateKind = 2");
                db.Execute("UPDATE CollEventEntry SET UpdateKind = 2, EntryStatus = 1");
                // The handheld's RiskOfDamage 3 is expected to arrive as DamageRisk 3 after
                // loading.
                db.Execute("UPDATE CollInsp SET UpdateKind = 2, RiskOfDamage = 3, RiskComment = NULL");
            }

            return path;
        }

        [Fact]
        public void UploadIsLoadedAndPostedAsOneInboxJob()
        {
            var path = MakeUpload("1.1");
            var log = new RecordingLog();
            var progress = new List<string>();
            var inbox = new Dictionary<string, long>();
            using (var server = IrisTestDatabase.Open())
            {
                var session = new PostSession(server, log);
                DatabaseVersion version;
                using (var versionRepo = new DatabaseVersionRepo("LOCAL"))
                {
                    version = versionRepo.Get();
                }

                // Load reads the upload against the server rows; the asserts that follow check the
                // merged rows before anything is posted.
                Assert.True(session.Load(path, progress.Add, version, CancellationToken.None));
                Assert.Equal(7, session.CollectionId);
                Assert.Equal(2, session.Items.Count);
                // Item 301 sent the text "Good", which becomes condition 5 on the six-level scale.
                Assert.Equal(5, session.Items.Single(i => i.ItemID == 301).Condition);
                Assert.Equal((int) ExUpdKindType.Add, session.Items.Single(i => i.ItemID == -1).ExUpdKind);
                Assert.Equal(3, session.Inspections.Single().DamageRisk);

                // The update of the image taxa at the end is T-SQL ("UPDATE ... FROM" naming
                // ExImage twice), which SQLite refuses: the post fails there and rolls back. What
                // the job wrote up to that point is read when the failure is logged.
                log.OnError = e =>
                {
                    // Runs inside the failing post, so these counts are the rows the job had
                    // written before the rollback.
                    foreach (var table in IrisTestDatabase.Counters)
                    {
                        inbox[table] = SampleBriefcase.Count(server, table);
                    }

                    inbox["NextExJob"] = server.ExecuteScalar<long>("SELECT NextId FROM TableNextId WHERE TabKey = 'ExJob'");
                };
                // Post reports failure because the final image update is refused by SQLite.
                Assert.False(session.Post("JD", progress.Add, CancellationToken.None));

                Assert.Contains("Posting to the inbox...", progress);
                // In Counters order: one job, one accession, two items (301 and the new one), one
                // image, two events, one entry and one inspection.
                Assert.Equal(new long[] { 1, 1, 2, 1, 2, 1, 1 }, IrisTestDatabase.Counters.Select(t => inbox[t]));
                // The job took id 40 from the counter seeded at 40, leaving 41.
                Assert.Equal(41, inbox["NextExJob"]);
                Assert.Equal(40, session.Job.JobID);
                var accession = session.Accessions.Single();
                // ExItemID is 40 as well, from the ExCollObject counter; ContactCode and
                // DetTypeText come from the seeded contact 3 and code 9.
                Assert.Equal(new object[] { 40, 40, "acc-201", "RIV", "P7", "cf." }, new object[] { accession.JobID, accession.ExItemID, accession.AccUuid, accession.ContactCode, accession.PopNo, accession.DetTypeText });
                // Ordering by id puts the new item (-1) first and item 301 second.
                var items = session.Items.OrderBy(i => i.ItemID).ToList();
                // The new item sent no condition text, which on schema 1.1 clears its condition.
                Assert.Equal(new[] { null, "Good" }, items.Select(i => i.ConditionText));
                Assert.Equal(new[] { "B1", "B1" }, items.Select(i => i.PlaceCode));
                // The new item is current.
                Assert.True(items[0].IsCurrent);
                // Item 301 keeps the preparation quality of its server row, which the upload did
                // not send.
                Assert.Equal("good", items[1].PrepQuality);
                // Event 501 keeps the note of its server row.
                Assert.Equal("server note", session.Events.Single(e => e.EventID == 501).Note);
                Assert.StartsWith("Image props: 4 x 3 pixels", session.Images.Single().ImageProps);
                Assert.Equal("png", session.Images.Single().ImageType);

                // Nothing of the failed job stays, the id counters included.
                Assert.Equal(0, SampleBriefcase.Count(server, "ExJob"));
                // The next id after the last job is 40 again, so the counter increment was undone
                // too.
                Assert.Equal(40, session.GetLastJobId() + 1);
            }

            File.Delete(path);
        }
    }

    public class FieldMatchingTests
    {
        /// <summary>
        /// One-row table with the two columns the condition rule reads; a null argument becomes
        /// DBNull so the cell reads as empty.
        /// </summary>
        private static DataRow Row(string conditionText, object condition)
        {
            var table = new DataTable();
            table.Columns.Add("ItemConditionText", typeof(string));
            table.Columns.Add("Condition", typeof(long));
            // The cast to object lets ?? mix a string with DBNull.Value.
            return table.Rows.Add((object) conditionText ?? DBNull.Value, condition ?? DBNull.Value);
        }

        /// <summary>
        /// Cases: schema 1.1 maps text "Normal" to 4, and missing text clears the condition; schema
        /// 1.0 maps text "Critical" to 2, and with no text it maps the numeric condition 3 to 5.
        /// </summary>
        [Theory]
        [InlineData("1.1", "Normal", 1L, 4)]
        [InlineData("1.1", null, 1L, null)]
        [InlineData("1.0", "Critical", 1L, 2)]
        [InlineData("1.0", null, 3L, 5)]
        public void ItemConditionEndsOnTheSixLevelScale(string schema, string text, long condition, int? expected)
        {
            // Single requires the item table to hold exactly one entry.
            var entry = FieldMatching.Items.Single();
            var item = new ExCollItem();

            entry.SetValueInServer(item, Row(text, condition), entry.ClientFieldName, true, new DatabaseVersion { SchemaVersion = schema });

            Assert.Equal(expected, item.Condition);
        }

        [Fact]
        public void OldSynchReadsTheTextWhenTheColumnExists()
        {
            var entry = FieldMatching.Items.Single();
            var server = Row(null, null);

            // With the flag true the text column is read: "Excellent" gives 6.
            entry.SetValueInServerOldSynch(Row("Excellent", 1L), server, true);
            Assert.Equal(6, Convert.ToInt32(server["Condition"]));
            // With the flag false the numeric value is used: condition 1 gives 2.
            entry.SetValueInServerOldSynch(Row(null, 1L), server, false);
            Assert.Equal(2, Convert.ToInt32(server["Condition"]));
        }

        [Fact]
        public void RiskFieldsMissingOnTheHandheldKeepTheServerValues()
        {
            var inspection = new Pocos.ExCollInsp();
            var server = new Pocos.CollInsp { DamageRisk = 2, OccupancyRisk = 4, RiskComment = "Leaning" };
            foreach (var entry in FieldMatching.Inspections)
            {
                // Each risk field is first set to FieldMatching.Unmatched, meaning the handheld
                // never had it.
                entry.MarkClientDoesNotHaveField(inspection);
            }

            Assert.Equal(FieldMatching.Unmatched, inspection.DamageRisk);
            foreach (var entry in FieldMatching.Inspections)
            {
                // Only fields still holding Unmatched take the server value, so DamageRisk 2,
                // OccupancyRisk 4 and the comment come back.
                entry.SolveClientDoesNotHaveField(inspection, server);
            }

            Assert.Equal(new object[] { 2, 4, "Leaning" }, new object[] { inspection.DamageRisk, inspection.OccupancyRisk, inspection.RiskComment });

            // A null the handheld did send is not the Unmatched marker and stays null.
            var sent = new Pocos.ExCollInsp { DamageRisk = null };
            FieldMatching.Inspections[0].SolveClientDoesNotHaveField(sent, server);
            Assert.Null(sent.DamageRisk);
        }
    }

    public class ConvertToIrisObjectsTests
    {
        /// <summary>
        /// The V5 records of a handheld upload are converted back to Iris rows, as the App Manager
        /// does before it exports or posts the changes: the round trip gives the Iris values again.
        /// </summary>
        [Fact]
        public void HandheldRecordsBecomeTheirIrisRows()
        {
            // A fresh V5 file is created and filled from the sample briefcase, then read back as
            // the upload.
            var path = SampleBriefcase.NewFilePath();
            DbUtils.CreateLocalDatabase(path, DataSetModelEnum.V5);
            using (var repo = new BriefcaseDataRepoV2(path, SampleBriefcase.Create()))
            {
                repo.CreateBriefcaseDatabase("1.3.5", false, s => { });
            }

            var log = new RecordingLog();
            using (var upload = DbUtils.GetSqliteConnection(path))
            using (var server = IrisTestDatabase.Open())
            {
                // Schema 2.0 and Iris 1.3.5 select the V5 conversion rules.
                var convert = new ConvertToIrisObjects(server, log, new DatabaseVersion { SchemaVersion = "2.0", IrisDbVersion = "1.3.5" });

                var accession = new Pocos.CollObjectApp21 { AccNoFull = "LIV1998.12" };
                var source = upload.Select<AccessionApp>().Single();
                // Marked as an update so the converter fills the existing accession rather than
                // treating the record as new.
                source.updateKind = (int) UpdateKind.Update;
                // Each converter returns (success, message); success with no message means the
                // record was accepted.
                Assert.Equal((true, null), convert.ConvertAccession(source, accession));
                Assert.Equal(new object[] { 7, 81, "1998", "19980512", "2001", 1, "N" },
                    new object[] { accession.CollID, accession.TaxonID, accession.AccYear, accession.CollDate, accession.DetDate, accession.SexTypeID, accession.Aspect });

                var item = new Pocos.CollItemApp21();
                var material = upload.Select<AccessionMaterialApp>(m => m.materialQualifier == "1").Single();
                Assert.Equal((true, null), convert.ConvertMaterial(material, item));
                // The expected ItemAccNoFull joins the accession number and the item number with
                // "*": "LIV1998.12" and 1 give "LIV1998.12*1".
                Assert.Equal(new object[] { 1, "LIV1998.12*1", 11, 21, "202403", 1, "Critical" },
                    new object[] { item.ItemNo, item.ItemAccNoFull, item.PlaceID, item.StatusID, item.StatusDate, item.Condition, item.ItemConditionText });

                var (imageOk, _, image) = convert.ConvertMultimedia(upload.Select<Multimedia>().Single(), 201, null);
                Assert.True(imageOk);
                Assert.Equal(new object[] { 81, 201, "20240305", "Jane Doe" }, new object[] { image.TaxonID, image.ObjectID, image.ImageDate.DateString, image.Provider });

                var task = new Pocos.CollEventApp { EventID = 501 };
                var ticket = upload.Select<Ticket>().Single();
                // With no status on the ticket, the resulting event status is expected to be 1.
                ticket.status = null;
                Assert.Equal((true, null), convert.ConvertChecklist(ticket, task));
                Assert.Equal(new object[] { "Prune", "20240301", 1 }, new object[] { task.EventName, task.StartDate, task.EventStatus });

                var entry = new Pocos.CollEventEntryApp { EventEntryID = 601 };
                // The event, object and item ids are passed in, and the entry is expected to take
                // event 501 and object 201.
                Assert.Equal((true, null), convert.ConvertChecklistEntry(upload.Select<TicketEntry>().Single(), entry, 501, 201, 301));
                Assert.Equal(new object[] { 501, 201, "20240302" }, new object[] { entry.EventID, entry.ObjectId, entry.EntryStatusDate });

                var assessment = new Pocos.CollEventApp { EventID = 502 };
                Assert.Equal((true, null), convert.ConvertAssessment(upload.Select<Assessment>().Single(), assessment));
                Assert.Equal(new object[] { "Tree check", "20240303" }, new object[] { assessment.EventName, assessment.EventStatusDate });

                var inspection = new Pocos.CollInspApp { InspID = 701 };
                Assert.Equal((true, null), convert.ConvertAssessmentEntry(upload.Select<AssessmentEntry>().Single(), inspection, 502, 201, 301));
                Assert.Equal(new object[] { 502, 301, "20240304" }, new object[] { inspection.EventID, inspection.ItemID, inspection.InspDate });

                // An event id that does not match the ticket's id makes the conversion fail with a
                // message instead of throwing.
                var wrongTask = new Pocos.CollEventApp { EventID = 999 };
                var (ok, message) = convert.ConvertChecklist(upload.Select<Ticket>().Single(), wrongTask);
                Assert.False(ok);
                Assert.Equal("The checklist ids do not match.", message);
            }

            File.Delete(path);
        }
    }
}
