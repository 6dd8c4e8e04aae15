/*
 * Builds one fixed in-memory briefcase for collection 7 and writes it into a new SQLite file.
 * NewV4File first creates the file's schema, then registers the "LOCAL" name to that file through
 * a provider that hands every caller one shared connection. Only after that does it write the
 * briefcase through a repository opened on "LOCAL". That registration goes through a static call,
 * so it is shared across the test process. The IDs used here (places 11 and 12, item type 31,
 * status 21, taxon 81, accession 201, items 301 and 302, image 401) are the ones
 * PendingChangesCompareTests edits and mirrors in its server database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Dapper;
using LorreLio.Repositories;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Sqlite;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using TellaZo.DataLayer2.Utils;

namespace AppManager.Tests
{
    /// <summary>
    /// What the repositories read from Iris for one small collection: one accession with two
    /// items, an image, a task with an entry, an inspection event, and the lookup data around them.
    /// </summary>
    internal static class SampleBriefcase
    {
        public static BriefcaseData Create()
        {
            // One fixed time is used for every registration and modification stamp and as the
            // start of the role's validity period.
            var now = new DateTime(2024, 3, 5, 10, 0, 0);
            // The filter's collection ID matches the code tables, the collection, and the upload
            // record used in the compare tests.
            var data = new BriefcaseData(new BriefcaseFilter { CollID = 7 });
            var core = data.CoreData;
            // These lookup IDs are the ones the items below use and the compare tests' server rows
            // repeat.
            core.CodeTablesData = new CodeTables
            {
                CollID = 7,
                CodeLists = new List<Codelist>
                {
                    new Codelist { CodeID = 1, CodeListTypeID = (int) CodeListType.Sex, Codevalue = "M", CodeName = "Male" },
                    new Codelist { CodeID = 2, CodeListTypeID = (int) CodeListType.Sex, Codevalue = "F", CodeName = "Female" },
                },
                CollLocations = new List<CollLocation>
                {
                    new CollLocation { PlaceID = 11, PlaceCode = "B1", PlaceName = "Bed 1", PlaceCodeTree = "B1", CoordLatDD = 55.6, CoordLongDD = 12.5, Active = true },
                    new CollLocation { PlaceID = 12, PlaceCode = "P1", PlaceName = "Photo point", PlaceKindType = LocationKindType.cTypePhotoLocation, Active = true },
                },
                ItemStatuses = new List<ItemStatus> { new ItemStatus { StatusID = 21, StatusCode = "A", StatusText = "Alive", StatusType = ItemStatusType.Existing, ItemTypeID = 31 } },
                ItemTypes = new List<ItemType> { new ItemType { ItemTypeID = 31, ItemTypeCode = "P", ItemTypeName = "Plant" } },
                LabelTypes = new List<LabelType> { new LabelType { LabelTypeID = 41, LabelCode = "S", LabelName = "Stake", ItemTypeID = 31 } },
                MapProviders = new List<MapProvider> { new MapProvider { DbID = 51, ProviderName = "Tiles", Active = true } },
                Personnels = new List<Personnel>
                {
                    new Personnel { PersInit = "JD", LogonInit = "JD", FullName = "Jane Doe", EMail = "jane@example.org" },
                    new Personnel { PersInit = "RR", LogonInit = "RR", FullName = "Rob Roe" },
                },
                TaxGroups = new List<TaxGroup> { new TaxGroup { GroupID = 61, GroupName = "Rosaceae", RankID = 3500 } },
                Restrictions = new List<Restriction> { new Restriction { RestrictID = 71, RestrictCode = "N", RestrictName = "None" } },
            };
            core.Taxa = new List<Taxon> { new Taxon { TaxonID = 81, TaxonName = "Rosa canina", GroupID = 61, SortName = "ROSA CANINA" } };
            core.TaxaEx = new List<TaxonExt> { new TaxonExt { TaxonID = 81, TaxonName = "Rosa canina", GroupID = 61, Genus = "Rosa", Species = "canina" } };
            // Institution and collection UUIDs are new on every call, so two briefcases from
            // Create differ in them.
            core.Institutions = new List<Institution> { new Institution { InstID = 1, InstUuid = Guid.NewGuid().ToString(), InstCode = "BG", Instname = "Botanic Garden" } };
            // With code LIV, year 1998 and number 12, the format "{0}{1}.{2}" yields LIV1998.12,
            // the same value AccNoFull is set to on the accession below.
            core.Collections = new List<Collection>
            {
                new Collection { CollID = 7, CollCode = "LIV", CollUuid = Guid.NewGuid().ToString(), CollName = "Living collection", AccNoFormat = "{0}{1}.{2}", ItemTypes = "31", MeasureUnit = MeasureUnitType.Meter, CollMapID = 91 }
            };
            core.CollMaps = new List<CollMap> { new CollMap { CollMapID = 91, CenterLatDD = 55.6, CenterLongDD = 12.5, DefaultZoom = 15 } };
            var country = new Country { CountryCode = "DNK", CountryCode2 = "DK", CountryName = "Denmark" };
            var region = new Country1Div { Div1ID = 101, CountryCode = "DNK", Div1Name = "Hovedstaden" };
            region.Country2Divs.Add(new Country2Div { Div2ID = 102, Div1ID = 101, Div2Name = "Copenhagen" });
            country.Country1Divs.Add(region);
            core.Countries = new List<Country> { country };
            // Grants one user update rights on accessions in collection 7 for one year from the
            // fixed time.
            core.UserRoleAuths = new List<UserRoleAuth>
            {
                new UserRoleAuth { PersInit = "JD", CollID = 7, Module = SysModule.Accessions, AccLevel = AccessLevel.Update, ValidFrom = now, ValidTo = now.AddYears(1) }
            };
            // This is the same database version as the version row and the server SysConfig row in
            // the compare tests.
            core.SysConfigs = new List<SysConfig> { new SysConfig { SysKey = "DBVER", SysValue = "1.3.5" } };

            var accession = new CollObject
            {
                ObjectID = 201, CollID = 7, TaxonID = 81, AccYear = "1998", AccNo = 12, AccNoFull = "LIV1998.12",
                CollDate = "19980512", DetDate = new StringDate("2001"), DetPerson = "Jane Doe", Comment = "Wild origin",
                OriginName = "Old Mill Nursery", Aspect = "N", SexTypeID = 1, RegInit = "JD", RegDate = now, ModInit = "JD", ModDate = now
            };
            // Item 301 is the one the compare tests edit. Its place 11 is the current place, and
            // its PropMaterial "Seed" is expected among the new values.
            accession.CollItems.Add(new CollItem
            {
                ItemID = 301, ObjectID = 201, ItemNo = 1, ItemTypeID = 31, ItemAccNoFull = "LIV1998.12*1", PlaceID = 11, StatusID = 21,
                StatusDate = new StringDate("202403"), StatusPerson = "JD", Condition = ItemConditionType.Poor, CoordLatDD = 55.6, CoordLongDD = 12.5,
                PlaceRef = "row 2", PropMaterial = "Seed", Comment = "Near the path", RegInit = "JD", RegDate = now, ModInit = "JD", ModDate = now
            });
            // The handheld edits leave item 302 alone, and it is the only item in the compare
            // tests' server database.
            accession.CollItems.Add(new CollItem
            {
                ItemID = 302, ObjectID = 201, ItemNo = 2, ItemTypeID = 31, ItemAccNoFull = "LIV1998.12*2", PlaceID = 11, StatusID = 21,
                Condition = ItemConditionType.Fair, PlaceRef = "Row 3", PropMaterial = "seed", RegInit = "JD", RegDate = now, ModInit = "JD", ModDate = now
            });
            data.CollectionData.CollObjects = new List<CollObject> { accession };
            data.CollectionData.CollImages = new List<Image>
            {
                new Image { ImageID = 401, ObjectID = 201, TaxonID = 81, ImageType = "jpg", ImageFull = new byte[] { 1, 2, 3 }, ImageThumb = new byte[] { 1 }, ImageDate = new StringDate("20240305"), Provider = "Jane Doe", RegInit = "JD", RegDate = now, ModInit = "JD", ModDate = now }
            };

            // The task has one entry, pointing at accession 201 and item 301.
            var task = new CollEvent { EventID = 501, EventKind = EventKind.Task, EventNo = 1, EventName = "Prune", EventStatusDate = "20240301", StartDate = "20240301", OwnerInit = "JD", Comment = "Spring", RegInit = "JD", RegDate = now, ModInit = "JD", ModDate = now };
            task.EventEntries.Add(new CollEventEntry { EventEntryID = 601, EventID = 501, EntryKind = EventEntryKind.Item, ObjectId = 201, ItemID = 301, EntryStatusDate = "20240302", RegInit = "JD", RegDate = now, ModInit = "JD", ModDate = now });
            // The inspection is owned by the second person and also targets item 301, so both
            // event kinds reference the same item.
            var inspection = new CollEvent { EventID = 502, EventKind = EventKind.Inspection, EventNo = 2, EventName = "Tree check", EventStatusDate = "20240303", OwnerInit = "RR", RegInit = "RR", RegDate = now, ModInit = "RR", ModDate = now };
            inspection.InspEntries.Add(new CollInsp { InspID = 701, EventID = 502, ObjectID = 201, ItemID = 301, InspDate = "20240304", RegInit = "RR", RegDate = now, ModInit = "RR", ModDate = now });
            data.CollectionData.CollEvents = new List<CollEvent> { task, inspection };
            return data;
        }

        public static string NewFilePath()
        {
            // The "N" GUID format gives 32 hex digits without hyphens, so each call names a
            // different file in the temp folder.
            return Path.Combine(Path.GetTempPath(), "appman-test-" + Guid.NewGuid().ToString("N") + ".db3");
        }

        /// <summary>
        /// Registers the "LOCAL" domain as the App Manager does: one SQLite connection to the file,
        /// shared by every repository.
        /// </summary>
        public static void UseLocalFile(string path)
        {
            var factory = new OrmLiteConnectionFactory();
            // The connection string is empty because the provider ignores it and returns its
            // single connection.
            factory.RegisterConnection("LOCAL", string.Empty, new SingleFileProvider(path));
            ConnectionFactory.RegisterFactory(factory);
        }

        /// <summary>
        /// The table name is placed into the SQL text rather than bound as a parameter, so only
        /// fixed table names belong here.
        /// </summary>
        public static long Count(IDbConnection db, string table) => db.ExecuteScalar<long>($"SELECT COUNT(*) FROM {table}");

        /// <summary>
        /// A V4 handheld file of the sample, written as the App Manager writes it: the file is
        /// created, "LOCAL" pointed at it, and the briefcase written by a "LOCAL" repository.
        /// </summary>
        public static string NewV4File()
        {
            var path = NewFilePath();
            // Creates the empty local schema that the repository below writes into.
            DbUtils.CreateLocalDatabase(path, LorreLio.Repositories.SolrivoV2.DataSetModelEnum.Default);
            // This must come before the repository is opened, because the repository is opened by
            // the name "LOCAL".
            UseLocalFile(path);
            using (var localRepo = new BriefcaseDataRepo("LOCAL"))
            {
                localRepo.CreateBriefcaseDatabase(Create());
            }

            return path;
        }

        /// <summary>
        /// Every OrmLite connection requested for "LOCAL" is this one SQLiteConnection on one file,
        /// whatever connection string or options are passed.
        /// </summary>
        private class SingleFileProvider : SqliteOrmLiteDialectProvider
        {
            private readonly IDbConnection _connection;

            public SingleFileProvider(string path)
            {
                // The connection is created unopened and lives as long as the provider stays
                // registered.
                _connection = new SQLiteConnection("Data Source=" + path);
            }

            public override IDbConnection CreateConnection(string connectionString, Dictionary<string, string> options) => _connection;
        }
    }
}
