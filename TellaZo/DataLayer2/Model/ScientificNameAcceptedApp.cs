/*
 * Accepted scientific name for one taxon, with short and sortable forms, its taxonomic group and
 * that group's parent.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("{scientificName}")]
    public class ScientificNameAcceptedApp
    {
		public Guid taxonUuid { get; set; }
		public string scientificName { get; set; }
		public string scientificNameShort { get; set; }
		public Guid taxonomicGroupUuid { get; set; }
		public Guid parentTaxonomicGroupUuid { get; set; }
		public string scientificNameSortable { get; set; }
	}
}
