/*
 * Tests the handheld datasets: the sample V4 briefcase file and the repositories opened on the
 * "LOCAL" connection, a V5 file built in the Solrivo model from the in-memory sample, the
 * anonymizer, and the rules chosen by the Iris server version. Each file test makes a fresh file
 * and deletes it at the end. The V4 test runs its steps in order: the version row is inserted
 * before condition texts are filled, and RiskOfDamage is set before the event repository reads it.
 * The version rules need no database and run outside the shared collection.
 */
using System;
using System.IO;
using System.Linq;
using Dapper;
using LorreLio.Repositories;
using LorreLio.Repositories.SolrivoV2;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using TellaZo.DataLayer2.Model;
using TellaZo.DataLayer2.Utils;
using Xunit;

namespace AppManager.Tests
{
    [Collection("LOCAL connection")]
    public class HandheldDatasetTests
    {
        [Fact]
        public void V4DatasetHoldsTheBriefcaseAndItsVersion()
        {
            // A fresh copy of the sample V4 file, deleted at the end of the test.
            var path = SampleBriefcase.NewV4File();

            using (var db = DbUtils.GetSqliteConnection(path))
            {
                Assert.Equal(1, SampleBriefcase.Count(db, "CollObject"));
                Assert.Equal(2, SampleBriefcase.Count(db, "CollItem"));
                Assert.Equal(1, SampleBriefcase.Count(db, "Image"));
                Assert.Equal(2, SampleBriefcase.Count(db, "CollEvent"));
                Assert.Equal(1, SampleBriefcase.Count(db, "CollEventEntry"));
                Assert.Equal(1, SampleBriefcase.Count(db, "CollInsp"));
                Assert.Equal(1, SampleBriefcase.Count(db, "Country2Div"));
                Assert.Equal(2, SampleBriefcase.Count(db, "Personnel"));
                Assert.Equal(2, SampleBriefcase.Count(db, "CodeList"));
                // Dates are stored as text of differing lengths: a bare year for DetDate, and year
                // with month for StatusDate.
                Assert.Equal("2001", db.ExecuteScalar<string>("SELECT DetDate FROM CollObject"));
                Assert.Equal("202403", db.ExecuteScalar<string>("SELECT StatusDate FROM CollItem WHERE ItemID = 301"));
            }

            using (var versionRepo = new DatabaseVersionRepo("LOCAL"))
            {
                // Get returns null while no version row exists, so the insert comes first.
                Assert.Null(versionRepo.Get());
                Assert.True(versionRepo.Insert(new DatabaseVersion { VersionId = 1, AppManagerVersion = "5.1", SchemaVersion = "1.1", IrisDbVersion = "1.3.5" }));
                var version = versionRepo.Get();
                Assert.Equal("1.1", version.SchemaVersion);
                Assert.Equal("1.3.5", version.IrisDbVersion);

                // Condition 1 and 2 read on the six-level scale from schema 1.1 on, else on the
                // four-level one.
                versionRepo.FillItemConditionTextAccordingToVersion(version);
                // Each call rewrites ItemConditionText for both items, so the second call replaces
                // the text the first call wrote.
                Assert.Equal(new[] { "Critical", "Poor" }, versionRepo.Db.Query<string>("SELECT ItemConditionText FROM CollItem ORDER BY ItemID"));
                versionRepo.FillItemConditionTextAccordingToVersion(new DatabaseVersion { SchemaVersion = "1.0" });
                Assert.Equal(new[] { "Poor", "Fair" }, versionRepo.Db.Query<string>("SELECT ItemConditionText FROM CollItem ORDER BY ItemID"));
                // Sets the risk on the inspection rows so the event repository below reads back 2.
                versionRepo.Db.Execute("UPDATE CollInsp SET RiskOfDamage = 2");
            }

            // A local file's inspections, with the risk columns it names as the properties do.
            using (var eventRepo = new CollEventRepo("LOCAL"))
            {
                // Inspection event 502 has a single entry, 701.
                var inspection = eventRepo.GetInspectionByID(502).InspEntries.Single();
                Assert.Equal((701, (int?) 2), (inspection.InspID, (int?) inspection.RiskOfDamage));
            }

            File.Delete(path);
        }

        [Fact]
        public void V5DatasetHoldsTheBriefcaseInTheSolrivoModel()
        {
            var path = SampleBriefcase.NewFilePath();
            // The file is created in the ClassSolrivo2 model, then filled from the in-memory
            // sample by CreateBriefcaseDatabase.
            DbUtils.CreateLocalDatabase(path, DataSetModelEnum.ClassSolrivo2);
            var log = new System.Collections.Generic.List<string>();

            using (var repo = new BriefcaseDataRepoV2(path, SampleBriefcase.Create()))
            {
                // Progress messages go to the log list; a failure would show in LastException,
                // which must be null.
                repo.CreateBriefcaseDatabase("1.3.5", false, log.Add);
                Assert.Null(repo.LastException);
            }

            Assert.Contains("CreateAssessmentLists done.", log);
            using (var db = DbUtils.GetSqliteConnection(path))
            {
                var accession = db.Query<AccessionApp>("SELECT * FROM AccessionApp").Single();
                // The V4 object id 201 is carried into accessionUuid and read back with ToInt.
                Assert.Equal(201, accession.accessionUuid.ToInt());
                Assert.Equal("LIV1998.12", accession.accessionNumber);
                // A year alone becomes a range from its first to its last day, for the accession
                // and for the identification alike.
                Assert.Equal(new DateTime(1998, 1, 1), accession.accessionDate);
                Assert.Equal(new DateTime(1998, 12, 31), accession.accessionDateTo);
                Assert.Equal(new DateTime(2001, 12, 31), accession.identifiedDateTo);
                // Collection properties are stored as JSON text.
                Assert.Contains("\"Aspect\":\"N\"", accession.collectionProperties);

                var materials = db.Query<AccessionMaterialApp>("SELECT * FROM AccessionMaterialApp ORDER BY materialQualifier").ToList();
                Assert.Equal(new[] { "1", "2" }, materials.Select(m => m.materialQualifier));
                // A year-and-month status date becomes a range ending on the last day of that
                // month.
                Assert.Equal(new DateTime(2024, 3, 31), materials[0].statusDateTo);
                Assert.Equal(1, SampleBriefcase.Count(db, "Multimedia"));
                Assert.Equal(1, SampleBriefcase.Count(db, "Ticket"));
                Assert.Equal(1, SampleBriefcase.Count(db, "TicketEntry"));
                Assert.Equal(1, SampleBriefcase.Count(db, "Assessment"));
                Assert.Equal(1, SampleBriefcase.Count(db, "AssessmentEntry"));
                Assert.Equal(1, SampleBriefcase.Count(db, "Feature"));
                Assert.Equal(1, SampleBriefcase.Count(db, "CollectionLocation"));
                Assert.Equal("Jane Doe", db.ExecuteScalar<string>("SELECT fullName FROM Person WHERE initials = 'JD'"));
            }

            File.Delete(path);
        }

        [Fact]
        public void AnonymizerReplacesPeopleAndTheirWords()
        {
            var data = SampleBriefcase.Create();
            new Anonymizer().Anonymize(data);

            var people = data.CoreData.CodeTablesData.Personnels;
            // Neither the sample person's initials nor the full name survive.
            Assert.DoesNotContain(people, p => p.PersInit == "JD" || p.FullName == "Jane Doe");
            var accession = data.CollectionData.CollObjects.Single();
            Assert.NotEqual("Jane Doe", accession.DetPerson);
            Assert.NotEqual("Wild origin", accession.Comment);
            Assert.NotEqual("Old Mill Nursery", accession.OriginName);
            // Event owner initials are remapped to the anonymized initials, so each still matches
            // a person.
            Assert.All(data.CollectionData.CollEvents, e => Assert.Contains(e.OwnerInit, people.Select(p => p.PersInit)));
            Assert.NotEqual("Jane Doe", data.CollectionData.CollImages.Single().Provider);
        }
    }

    public class IrisDatabaseVersionsTests
    {
        /// <summary>
        /// The cases sit on both sides of each boundary: old item condition until 1.2.62,
        /// trailing-dot removal from 1.2.62, and the 441 rule only at 1.3.0.
        /// </summary>
        [Theory]
        [InlineData("1.2.4", true, false, false)]
        [InlineData("1.2.62", true, false, true)]
        [InlineData("1.2.63", false, false, true)]
        [InlineData("1.3.0", false, true, true)]
        public void ServerVersionDecidesTheHandheldRules(string version, bool oldItemCondition, bool is441OrLater, bool removeTrailingDot)
        {
            Assert.Equal(oldItemCondition, IrisDatabaseVersions.UseOldItemCondition(version));
            // In every case the new risk fields are used exactly when the old item condition is
            // not.
            Assert.Equal(!oldItemCondition, IrisDatabaseVersions.UseNewRiskFieldsInAssmEntry(version));
            Assert.Equal(is441OrLater, IrisDatabaseVersions.IsVersion441OrLater(version));
            Assert.Equal(removeTrailingDot, IrisDatabaseVersions.RemoveTrailingDotInEncryptPassword(version));
        }
    }
}
