/*
 * Owner of collection sites within a consortium, with postal and contact details kept as plain
 * strings and a link to a dataset owner. cityAndPostalCode is stored separately and is not built
 * from city and postalcode by this class.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class CollectionOwner
    {
	    public Guid ownerUuid { get; set; }
		public Guid consortiumUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
		public string addressLine1 { get; set; }
		public string addressLine2 { get; set; }
		public string addressLine3 { get; set; }
		public string city { get; set; }
		public string postalcode { get; set; }
		public string cityAndPostalCode { get; set; }
		public string countryCode { get; set; }
		public string website { get; set; }
		public string telephone { get; set; }
		public string email { get; set; }
		public string notes { get; set; }
		public Guid datasetOwnerUuid { get; set; }
	}
}
