using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// A taxon with the parts of its accepted name and its genus group, as read for a briefcase.
    /// No query reads AbbreviatedName; it stays null unless a caller sets it.
    /// </summary>
    public class TaxonExt : EntityBase
    {
        [Key]
        public int TaxonID { get; set; }

        public string TaxonName { get; set; }
        public int GroupID { get; set; }
        public int GroupIDParent { get; set; }
        public string Genus { get; set; }
        public string Species { get; set; }
        public string InfraType1 { get; set; }
        public string InfraName1 { get; set; }
        public string Cultivar { get; set; }
        public string SortName { get; set; }
        public string AbbreviatedName { get; set; }
    }
}
