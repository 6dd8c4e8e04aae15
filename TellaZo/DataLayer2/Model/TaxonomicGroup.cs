/*
 * Taxonomic group arranged as a tree through parentTaxonomicGroupUuid, with a rank code, name
 * forms and a path; the two constants are string rank codes, named for genus and family.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class TaxonomicGroup
    {
	    public const string Genus = "2500";
	    public const string Family = "3500";

		public Guid taxonomicGroupUuid { get; set; }
		public string taxonomicRankCode { get; set; }
		public string name { get; set; }
		public string nameShort { get; set; }
		public string nameAuthorship { get; set; }
		public string namePath { get; set; }
		public string nameSortable { get; set; }
		public Guid parentTaxonomicGroupUuid { get; set; }
	}
}
