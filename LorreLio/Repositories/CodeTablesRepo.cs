/*
 * Gathers or stores all the code tables of a collection at once. GetByID fills a CodeTables object
 * by calling each table repository's static FetchAll, and BulkInsert hands each list of a
 * CodeTables object to a new repository of the matching type and adds up their results.
 */
using TellaZo.DataLayer.Model;
using Dapper;

namespace LorreLio.Repositories
{
    public class CodeTablesRepo : RepositoryBase
    {
        public CodeTablesRepo(string _domainID) : base(_domainID) { }

        /// <summary>
        /// Passing this lets each static FetchAll read the caller's ConnectionType, as CodelistRepo
        /// does to pick its query, and passing Db runs all nine reads on this repository's
        /// connection.
        /// </summary>
        public CodeTables GetByID(int collID)
        {
            return new CodeTables()
            {
                CollID = collID,
                CodeLists = CodelistRepo.FetchAll(this, Db, collID),
                CollLocations = CollLocationRepo.FetchAll(this, Db, collID),
                ItemStatuses = ItemStatusRepo.FetchAll(this, Db, collID),
                ItemTypes = ItemTypeRepo.FetchAll(this, Db, collID),
                LabelTypes = LabelTypeRepo.FetchAll(this, Db, collID),
                MapProviders = MapProviderRepo.FetchAll(this, Db, collID),
                Personnels = PersonnelRepo.FetchAll(this, Db, collID),
                TaxGroups = TaxGroupRepo.FetchAll(this, Db, collID),
                Restrictions = RestrictionRepo.FetchAll(this, Db, collID)
            };
        }

        /// <summary>
        /// Each table goes through its own repository built from this DomainID rather than through
        /// Db; an exception from one table stops the later ones from being inserted, and the tables
        /// written before it are not undone here.
        /// </summary>
        public int BulkInsert(CodeTables source)
        {
            var codelistRepo = new CodelistRepo(this.DomainID);
            int result = codelistRepo.BulkInsert(source.CodeLists);
            var collLocationRepo = new CollLocationRepo(this.DomainID);
            result += collLocationRepo.BulkInsert(source.CollLocations);
            var itemStatusRepo = new ItemStatusRepo(this.DomainID);
            result += itemStatusRepo.BulkInsert(source.ItemStatuses);
            var itemTypeRepo = new ItemTypeRepo(this.DomainID);
            result += itemTypeRepo.BulkInsert(source.ItemTypes);
            var labelTypeRepo = new LabelTypeRepo(this.DomainID);
            result += labelTypeRepo.BulkInsert(source.LabelTypes);
            var mapProviderRepo = new MapProviderRepo(this.DomainID);
            result += mapProviderRepo.BulkInsert(source.MapProviders);
            var personnelRepo = new PersonnelRepo(this.DomainID);
            result += personnelRepo.BulkInsert(source.Personnels);
            var taxGroupRepo = new TaxGroupRepo(this.DomainID);
            result += taxGroupRepo.BulkInsert(source.TaxGroups);
            var restrictionRepo = new RestrictionRepo(this.DomainID);
            result += restrictionRepo.BulkInsert(source.Restrictions);

            return result;
        }
    }
}
