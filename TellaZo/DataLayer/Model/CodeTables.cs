using System.Collections.Generic;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// The lookup tables a briefcase carries for collection CollID: code lists, locations, item
    /// statuses and types, label types, map providers, personnel, taxonomic groups and
    /// restrictions.
    /// </summary>
    public class CodeTables
    {
        public int CollID { get; set; }
        public List<Codelist> CodeLists { get; set; } = new List<Codelist>();
        public List<CollLocation> CollLocations { get; set; } = new List<CollLocation>();
        public List<ItemStatus> ItemStatuses { get; set; } = new List<ItemStatus>();
        public List<ItemType> ItemTypes { get; set; } = new List<ItemType>();
        public List<LabelType> LabelTypes { get; set; } = new List<LabelType>();
        public List<MapProvider> MapProviders { get; set; } = new List<MapProvider>();
        public List<Personnel> Personnels { get; set; } = new List<Personnel>();
        public List<TaxGroup> TaxGroups { get; set; } = new List<TaxGroup>();
        public List<Restriction> Restrictions { get; set; } = new List<Restriction>();
    }
}
