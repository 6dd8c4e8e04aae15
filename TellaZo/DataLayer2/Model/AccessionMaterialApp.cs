/*
 * Carries one material of an accession in the handheld store as bare auto-properties with no
 * logic. Required links are plain Guids, and optional ones are nullable.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
	/// <summary>
	/// Material (Iris collection item) of an accession as the handheld holds it. materialQualifier
	/// is the item number as text.
	/// </summary>
	public class AccessionMaterialApp
	{
		public Guid materialUuid { get; set; }
		public Guid accessionUuid { get; set; }
		public Guid materialGroupUuid { get; set; }
		/// <summary>
		/// This is text here, but AccessionAppSearchView01 types materialQualifier as int?.
		/// </summary>
		public string materialQualifier { get; set; }
		public string materialNumber { get; set; }
		public Guid collectionLocationUuid { get; set; }
		public string locationReference { get; set; }
		public string locationSecondaryReference { get; set; }
		public Guid statusUuid { get; set; }
		/// <summary>
		/// statusDate and statusDateTo hold one Iris date string as a DateRange span. For example,
		/// a "yyyyMM" string gives the first and last day of that month.
		/// </summary>
		public DateTime? statusDate { get; set; }
		public DateTime? statusDateTo { get; set; }
		public string statusRecordedBy { get; set; }
		public Guid? permitUuid { get; set; }
		public string quantityAvailable { get; set; }
		public string quantityReceived { get; set; }
		/// <summary>
		/// originalCoordX and originalCoordY sit beside the decimal latitude and longitude as their
		/// own columns. No setter derives one pair from the other.
		/// </summary>
		public double? originalCoordX { get; set; }
		public double? originalCoordY { get; set; }
		public double? decimalLatitude { get; set; }
		public double? decimalLongitude { get; set; }
		/// <summary>
		/// These four match the sin and cos columns of the search view. They are plain setters, so
		/// the caller must compute them, for example Math.Sin of the latitude in radians, and keep
		/// them in step with decimalLatitude and decimalLongitude.
		/// </summary>
		public double? sinDecimalLatitude { get; set; }
		public double? cosDecimalLatitude { get; set; }
		public double? sinDecimalLongitude { get; set; }
		public double? cosDecimalLongitude { get; set; }
		public string externalReferenceNumber { get; set; }
		public string alternativeMaterialNumber { get; set; }
		public string conditionCode { get; set; }
		public string notes { get; set; }
		public decimal? height { get; set; }
		public int? numberOfTrunks { get; set; }
		public decimal? diameter { get; set; }
		public decimal? girth { get; set; }
		public decimal? altitude { get; set; }
		public decimal? crownSizeNorth { get; set; }
		public decimal? crownSizeSouth { get; set; }
		public decimal? crownSizeEast { get; set; }
		public decimal? crownSizeWest { get; set; }
		public string environment { get; set; }
		public string treatment { get; set; }
		public string medium { get; set; }
		public string containerType { get; set; }
		public string treatmentDuration { get; set; }
		public string propagule { get; set; }
		public string treatmentNote { get; set; }
		/// <summary>
		/// There are two label sets, each with a type, a status and a quantity. The second set
		/// carries the suffix 2.
		/// </summary>
		public Guid? labelTypeUuid { get; set; }
		public Guid? labelStatusUuid { get; set; }
		public int? labelQuantity { get; set; }
		public Guid? labelTypeUuid2 { get; set; }
		public Guid? labelStatusUuid2 { get; set; }
		public int? labelQuantity2 { get; set; }
		public string materialContent { get; set; }
		public string insertedBy { get; set; }
		public DateTime insertedUTC { get; set; }
		public string changedBy { get; set; }
		public DateTime changedUTC { get; set; }
		/// <summary>
		/// An updateKind of 0 is CollectionUpdateKind.Create, which means the row has not been
		/// changed on the handheld.
		/// </summary>
		public int updateKind { get; set; }
	}
}
