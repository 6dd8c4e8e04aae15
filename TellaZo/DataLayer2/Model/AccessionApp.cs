/*
 * Carries one accession of the handheld store as bare auto-properties with no logic, so every
 * value is kept exactly as set.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
	/// <summary>
	/// Accession as the handheld holds it. Uuids that convert to an int name the Iris record
	/// (see IntUuIdConverter); collectionProperties holds AccessionCollectionProperties as JSON.
	/// </summary>
	public class AccessionApp
	{
		public Guid accessionUuid { get; set; }
		public Guid collectionUuid { get; set; }
		public Guid collectionSiteUuid { get; set; }
		public Guid taxonUuid { get; set; }
		public string identificationQualifierCode { get; set; }
		public string accessionNumber { get; set; }
		/// <summary>
		/// This is a plain int, so an unset number reads as 0.
		/// </summary>
		public int alternativeAccessionNumber { get; set; }
		/// <summary>
		/// Each From/To pair holds the span of one Iris date string as DateRange reads it. A year
		/// string gives that year's first and last day, and DateRange.ToString turns such a pair
		/// back into the year string.
		/// </summary>
		public DateTime? accessionDate { get; set; }
		public DateTime? accessionDateTo { get; set; }
		/// <summary>
		/// ToNullableInt gives null for an absent link, but ToInt on a null one throws
		/// InvalidOperationException.
		/// </summary>
		public Guid? geographicLocationUuid { get; set; }
		public string collectionHabitat { get; set; }
		public string collectionProperties { get; set; }
		public string otherCatalogNumbers { get; set; }
		public string donorDetails { get; set; }
		public string provenanceCategoryCode { get; set; }
		public Guid? propagationHistoryUuid { get; set; }
		public string collectionRecordedBy { get; set; }
		public DateTime? collectionDate { get; set; }
		public DateTime? collectionDateTo { get; set; }
		public string collectionRecordNumber { get; set; }
		public string individualCount { get; set; }
		public Guid? accessionMaterialTypeUuid { get; set; }
		public string sexCode { get; set; }
		public string notes { get; set; }
		public Guid? staffTeamUuid { get; set; }
		public string localityDigest { get; set; }
		public string identifiedBy { get; set; }
		public DateTime? identifiedDate { get; set; }
		public DateTime? identifiedDateTo { get; set; }
		public string identificationRemarks { get; set; }
		public string identificationVerificationStatusCode { get; set; }
		public Guid? significanceRankUuid { get; set; }
		public string insertedBy { get; set; }
		public DateTime insertedUTC { get; set; }
		public string changedBy { get; set; }
		public DateTime changedUTC { get; set; }
		/// <summary>
		/// CollectionUpdateKind.Create is 0, which is also the default of an unset int, so a row
		/// that was never given a kind reads as not changed on the handheld.
		/// </summary>
		public int updateKind { get; set; }
	}
}
