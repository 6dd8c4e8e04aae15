/*
 * Carries the optional filters for a material search; nullable members mark a criterion as unset,
 * so a null Guid, flag or coordinate means that filter is left out rather than matched against a
 * default value.
 */
using TellaZo.DataLayer2.Model;
using System;

namespace TellaZo.DataLayer2.Context {
	public class SearchParams {
		public Guid? CollectionUuid { get; set; }
		public Guid? MaterialUuid { get; set; }
		public Guid? AccessionUuid { get; set; }
		public int? MaterialQualifier { get; set; }
		public string MaterialNumber { get; set; }
		public Guid? MaterialGroupUuid { get; set; }
		public Guid? LocationUuid { get; set; }
		public string LocationShortCodePath { get; set; }
		public string TaxonName { get; set; }
		public Guid? TaxonUuid { get; set; }
		public Guid? TaxonomicGroupUuid { get; set; }
		public Guid? ParentTaxonomicGroupUuid { get; set; }
		public StatusTypeGroup StatusGroup { get; set; }
		public bool? HasMapCoordinates { get; set; }
		public bool? HasImages { get; set; }
		/// <summary>
		/// Set independently of the current latitude and longitude below, so nothing here ties a
		/// radius to a position.
		/// </summary>
		public double? SearchWithinRadius { get; set; }
		public double? CurrentDecimalLatitude { get; set; }
		public double? CurrentDecimalLongitude { get; set; }
		public string LocationReference { get; set; }
		public Ticket Ticket { get; set; }
		public Assessment Assessment { get; set; }
		public bool HasPendingChanges { get; set; }
	}
}
