/*
 * Collection site belonging to one owner through ownerUuid and to one dataset. It holds site-wide
 * settings such as the default unit of measurement, the accession number format, a map position
 * and a zoom level. Latitude and longitude are nullable, so a site may have no position.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class CollectionSite
    {
	    public Guid collectionSiteUuid { get; set; }
		public string collectionId { get; set; }
		public Guid ownerUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
		public string DefaultUnitOfMeasurement { get; set; }
		public string accessionNumberFormat { get; set; }
		public string materialGroupNames { get; set; }
		public double? decimalLatitude { get; set; }
		public double? decimalLongitude { get; set; }
		public string geodeticDatum { get; set; }
		public string coordinatesFormat { get; set; }
		public double? defaultZoomLevel { get; set; }
		public Guid datasetUuid { get; set; }
	}
}
