/*
 * Named feature of a collection site with a type, optional coordinates, an altitude held as text
 * and a required active period whose unset ends hold DateTime.MinValue.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class Feature
    {
		public Guid featureUuid { get; set; }
		public Guid collectionSiteUuid { get; set; }
		public Guid featureTypeUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
		public double? decimalLatitude { get; set; }
		public double? decimalLongitude { get; set; }
		public string altitude { get; set; }
		public DateTime activeFromUTC { get; set; }
		public DateTime activeToUTC { get; set; }
		public string notes { get; set; }
    }
}
