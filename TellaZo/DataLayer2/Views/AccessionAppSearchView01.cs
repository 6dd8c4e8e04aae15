using System;

namespace TellaZo.DataLayer2.Views
{
	/// <summary>
	/// Search row of the view over accessions and their materials, keyed by accessionUuid. The
	/// sin/cos columns hold the precomputed values for the proximity search.
	/// </summary>
	public class AccessionAppSearchView01
	{
		public Guid accessionUuid { get; set; }
		public Guid? collectionUuid { get; set; }
		public Guid? materialUuid { get; set; }
		public int? materialQualifier { get; set; }
		public string materialNumber { get; set; }
		public Guid? materialGroupUuid { get; set; }
		public Guid? taxonomicGroupUuid { get; set; }
		public Guid? parentTaxonomicGroupUuid { get; set; }
		public Guid? taxonUuid { get; set; }
		public string scientificName { get; set; }
		public Guid? collectionLocationUuid { get; set; }
		public string locationShortCodePath { get; set; }
		public string locationReference { get; set; }
		public string collectionStatus { get; set; }
		public UpdateKind? materialUpdateKind { get; set; }
		public double? decimalLatitude { get; set; }
		public double? decimalLongitude { get; set; }
		public double? sinDecimalLatitude { get; set; }
		public double? cosDecimalLatitude { get; set; }
		public double? sinDecimalLongitude { get; set; }
		public double? cosDecimalLongitude { get; set; }
	}
}
