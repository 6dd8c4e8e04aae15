using System.Collections.Generic;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// The lookup part of a briefcase: code tables, taxa, institutions, collections, maps,
    /// countries, user roles and system settings.
    /// </summary>
    public class BriefcaseCoreData
    {
        public CodeTables CodeTablesData { get; set; } = new CodeTables();
        public List<Taxon> Taxa { get; set; } = new List<Taxon>();
        public List<TaxonExt> TaxaEx { get; set; } = new List<TaxonExt>();
        public List<Institution> Institutions { get; set; } = new List<Institution>();
        public List<Collection> Collections { get; set; } = new List<Collection>();
        public List<CollMap> CollMaps { get; set; } = new List<CollMap>();
        public List<Country> Countries { get; set; } = new List<Country>();
        public List<UserRoleAuth> UserRoleAuths { get; set; } = new List<UserRoleAuth>();
        public List<SysConfig> SysConfigs { get; set; } = new List<SysConfig>();
    }
}
