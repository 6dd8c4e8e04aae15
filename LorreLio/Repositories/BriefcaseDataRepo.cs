/*
 * Builds a briefcase snapshot for one domain by pulling code tables, reference lists and
 * collection records through per-table repositories. It then derives distinct drop-down lists from
 * the loaded items and can optionally anonymize the result. CreateBriefcaseDatabase writes such a
 * snapshot back through the same repositories' BulkInsert, core data before user data.
 * GetBarcodeActionData reuses the distinct-value helper to assemble barcode lists from all items,
 * lookup tables and one collection's code lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;

namespace LorreLio.Repositories
{
    public class BriefcaseDataRepo : RepositoryBase
    {
        public BriefcaseDataRepo(string _domainID) : base(_domainID)
        {
        }

        #region Core Methods

        private void LoadCoreData(BriefcaseData dest)
        {
            // Code tables are looked up by the filter's CollID; taxa, institutions, maps,
            // countries and configs are fetched whole, and only collections use the filter here.
            var codeRepo = new CodeTablesRepo(DomainID);
            dest.CoreData.CodeTablesData = codeRepo.GetByID(dest.Filter.CollID);

            var taxonRepo = new TaxonRepo(DomainID);
            dest.CoreData.Taxa = taxonRepo.FetchAll();

            var taxonExtRepo = new TaxonExtRepo(DomainID);
            dest.CoreData.TaxaEx = taxonExtRepo.FetchAll();

            var institutionRepo = new InstitutionRepo(DomainID);
            dest.CoreData.Institutions = institutionRepo.FetchAll();

            var collectionRepo = new CollectionRepo(DomainID);
            dest.CoreData.Collections = collectionRepo.FetchForBreifcase(dest.Filter);

            var collMapRepo = new CollMapRepo(DomainID);
            dest.CoreData.CollMaps = collMapRepo.FetchAll();

            var countryRepo = new CountryRepo(DomainID);
            dest.CoreData.Countries = countryRepo.FetchAll();

            var userRoles = new UserRoleAuthRepo(DomainID);
            dest.CoreData.UserRoleAuths = userRoles.FetchAllActive();

            var sysConfigRepo = new SysConfigRepo(DomainID);
            dest.CoreData.SysConfigs = sysConfigRepo.FetchAll();
        }

        private void LoadUserData(BriefcaseData dest)
        {
            var collObjectRepo = new CollObjectRepo(DomainID);
            // Objects must be loaded before ProcessSelfPopLists, which derives its lists from
            // their items.
            dest.CollectionData.CollObjects = collObjectRepo.FetchForBreifcase(dest.Filter);

            dest.CollectionData.Localities = collObjectRepo.FetchLocalitiesForBriefcase();

            var imgRepo = new ImageRepo(DomainID);
            dest.CollectionData.CollImages = imgRepo.FetchForBreifcase(dest.Filter);

            var collEventRepo = new CollEventRepo(DomainID);
            dest.CollectionData.CollEvents = collEventRepo.FetchForBriefcase(dest.Filter);

            ProcessSelfPopLists(dest);
        }

        /// <summary>
        /// Runs before any anonymization; the anonymizer leaves these place and propagation fields
        /// untouched, so the lists still match the items.
        /// </summary>
        private static void ProcessSelfPopLists(BriefcaseData dest)
        {
            var items = dest.CollectionData.CollObjects.SelectMany(o => o.CollItems).ToList();

            dest.CollectionData.LocationRefs = GetRecords(items, i => !string.IsNullOrEmpty(i.PlaceRef), i => i.PlaceRef, "PlaceRef").ToList();

            dest.CollectionData.LocationSubRefs = GetRecords(items, i => !string.IsNullOrEmpty(i.PlaceSubRef), i => i.PlaceSubRef, "PlaceSubRef").ToList();

            dest.CollectionData.Propagules = GetRecords(items, i => !string.IsNullOrEmpty(i.PropMaterial), i => i.PropMaterial, "PropMaterial").ToList();

            dest.CollectionData.Treatments = GetRecords(items, i => !string.IsNullOrEmpty(i.PropTreatment), i => i.PropTreatment, "PropTreatment").ToList();

            dest.CollectionData.Environments = GetRecords(items, i => !string.IsNullOrEmpty(i.PropEnvironment), i => i.PropEnvironment, "PropEnvironment").ToList();

            dest.CollectionData.Mediums = GetRecords(items, i => !string.IsNullOrEmpty(i.PropMedium), i => i.PropMedium, "PropMedium").ToList();

            dest.CollectionData.Containers = GetRecords(items, i => !string.IsNullOrEmpty(i.PropContainer), i => i.PropContainer, "PropContainer").ToList();
        }

        /// <summary>
        /// Keeps non-empty values, upper-cases them, keeps one per distinct value, sorts and tags
        /// each with the column name; "bed a", "Bed A" and "pot" yield BED A and POT.
        /// Whitespace-only values pass, and the query is deferred until ToList.
        /// </summary>
        private static IEnumerable<SelfPopList> GetRecords(IEnumerable<CollItem> collItems, Func<CollItem, bool> predicate, Func<CollItem, string> selector, string columnName)
        {
            return collItems.Where(predicate).Select(selector).Select(i => i.ToUpper()).GroupBy(g => g).Select(g => g.First()).OrderBy(i => i)
                .Select(i => new SelfPopList {ColumnName = columnName, DropDownValue = i});
        }

        /// <summary>
        /// Writes the core tables in a fixed order; CreateBriefcaseDatabase runs this before the
        /// user data.
        /// </summary>
        private void CreateCoreBriefcasedata(BriefcaseData source)
        {
            CodeTablesRepo codeRepo = new CodeTablesRepo(DomainID);
            codeRepo.BulkInsert(source.CoreData.CodeTablesData);

            TaxonRepo taxarepo = new TaxonRepo(DomainID);
            taxarepo.BulkInsert(source.CoreData.Taxa, false);

            InstitutionRepo instRepo = new InstitutionRepo(DomainID);
            instRepo.BulkInsert(source.CoreData.Institutions, false);

            CollectionRepo collrepo = new CollectionRepo(DomainID);
            collrepo.BulkInsert(source.CoreData.Collections, false);

            CollMapRepo cmRepo = new CollMapRepo(DomainID);
            cmRepo.BulkInsert(source.CoreData.CollMaps, false);

            CountryRepo countryrepo = new CountryRepo(DomainID);
            countryrepo.BulkInsert(source.CoreData.Countries, true);

            var rolesRepo = new UserRoleAuthRepo(DomainID);
            rolesRepo.BulkInsert(source.CoreData.UserRoleAuths, false);

            SysConfigRepo syscrepo = new SysConfigRepo(DomainID);
            syscrepo.BulkInsert(source.CoreData.SysConfigs, false);
        }

        private void CreateUserBriefcasedata(BriefcaseData source)
        {
            CollObjectRepo corepo = new CollObjectRepo(DomainID);
            corepo.BulkInsert(source.CollectionData.CollObjects, true);

            ImageRepo imgRepo = new ImageRepo(DomainID);
            imgRepo.BulkInsert(source.CollectionData.CollImages, false);

            CollEventRepo cevt = new CollEventRepo(DomainID);
            cevt.BulkInsert(source.CollectionData.CollEvents, true);

            // One repository writes all seven lists, with each row's ColumnName telling them
            // apart.
            var selfPopRepo = new SelfPopListRepo(DomainID);
            selfPopRepo.BulkInsert(source.CollectionData.LocationRefs, true);
            selfPopRepo.BulkInsert(source.CollectionData.LocationSubRefs, true);
            selfPopRepo.BulkInsert(source.CollectionData.Propagules, true);
            selfPopRepo.BulkInsert(source.CollectionData.Treatments, true);
            selfPopRepo.BulkInsert(source.CollectionData.Environments, true);
            selfPopRepo.BulkInsert(source.CollectionData.Mediums, true);
            selfPopRepo.BulkInsert(source.CollectionData.Containers, true);
        }
        #endregion

        #region Public Methods

        public BriefcaseData LoadBriefcaseData(BriefcaseFilter filter)
        {
            return LoadBriefcaseData(filter, false);
        }

        /// <summary>
        /// Each call builds a new Anonymizer, which rereads the mock resources and reshuffles, so
        /// repeated anonymized loads may pair personnel differently.
        /// </summary>
        public BriefcaseData LoadBriefcaseData(BriefcaseFilter filter, bool anonymize)
        {
            var data = new BriefcaseData(filter);
            LoadCoreData(data);
            LoadUserData(data);

            if (anonymize)
            {
                var anonymizer = new Anonymizer();
                anonymizer.Anonymize(data);
            }

            return data;
        }

        public void CreateBriefcaseDatabase(BriefcaseData data)
        {
            this.CreateCoreBriefcasedata(data);
            this.CreateUserBriefcasedata(data);
        }
        #endregion

        public BarcodeLists GetBarcodeActionData(int collectionId)
        {
            // Non-positive IDs fall back to collection 1; the ID is used only for the code-table
            // lookup, while item-derived lists cover every item GetAllItems returns.
            if (collectionId <= 0) collectionId = 1;

            List<CollItem> items;
            using (var collObjRepo = new CollObjectRepo(DomainID))
            {
                items = collObjRepo.GetAllItems();
            }

            var barcodes = new BarcodeLists();

            barcodes.Propagule = GetRecords(items, i => !string.IsNullOrEmpty(i.PropMaterial), i => i.PropMaterial, "PropMaterial").ToList();
            barcodes.PropTreatment = GetRecords(items, i => !string.IsNullOrEmpty(i.PropTreatment), i => i.PropTreatment, "PropTreatment").ToList();
            barcodes.PropEnvironment = GetRecords(items, i => !string.IsNullOrEmpty(i.PropEnvironment), i => i.PropEnvironment, "PropEnvironment").ToList();
            barcodes.PropMedium = GetRecords(items, i => !string.IsNullOrEmpty(i.PropMedium), i => i.PropMedium, "PropMedium").ToList();
            barcodes.PropContainer = GetRecords(items, i => !string.IsNullOrEmpty(i.PropContainer), i => i.PropContainer, "PropContainer").ToList();

            using (var repo = new ItemStatusRepo(DomainID))
            {
                barcodes.ItemStatus = repo.GetAll().Select(s => s.StatusText).ToList();
            }

            // Four fixed condition names, taken from the enum members' names.
            barcodes.ItemCondition = new List<string>
            {
                ItemConditionType.ProperName.ToString(),
                ItemConditionType.ConditionCheckNeeded.ToString(),
                ItemConditionType.ConditionCheckUnderway.ToString(),
                ItemConditionType.Deceased.ToString()
            };

            using (var repo = new CollLocationRepo(DomainID))
            {
                // Two separate GetAll calls, each keeping only active locations, supply the names
                // and the codes.
                barcodes.ItemLocationName = repo.GetAll().Where(l => l.Active).Select(l => l.PlaceName).ToList();
                barcodes.ItemLocation = repo.GetAll().Where(l => l.Active).Select(l => l.PlaceCode).ToList();
            }

            barcodes.ItemLocationRef = GetRecords(items, i => !string.IsNullOrEmpty(i.PlaceRef), i => i.PlaceRef, "PlaceRef").ToList();

            barcodes.ItemLocationSubRef = GetRecords(items, i => !string.IsNullOrEmpty(i.PlaceSubRef), i => i.PlaceSubRef, "PlaceSubRef").ToList();

            using (var repo = new LabelTypeRepo(DomainID))
            {
                barcodes.ItemLabelType1 = repo.GetAll().Select(l => l.LabelName).ToList();
                // Both label-type fields refer to the same list instance, so changing one changes
                // the other; the two label-status fields below share a list the same way.
                barcodes.ItemLabelType2 = barcodes.ItemLabelType1;
            }

            using (var repo = new CodeTablesRepo(DomainID))
            {
                var col = repo.GetByID(collectionId);
                // Keeps only the code lists of type 35 from that collection's code tables.
                var codelist = col.CodeLists.Where(v => v.CodeListTypeID == 35);

                barcodes.ItemLabelStatus1 = codelist.Select(l => l.CodeName).ToList();
                barcodes.ItemLabelStatus2 = barcodes.ItemLabelStatus1;
            }

            return barcodes;
        }
    }
}
