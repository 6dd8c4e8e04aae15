/*
 * Label record for one material, typed by materialLabelTypeUuid and carrying a required status
 * reference. It tracks when and by whom a label was ordered and discarded, with coordinates and
 * altitude held as strings rather than numbers. The label and discard dates are nullable, while
 * the insert and change stamps are non-nullable.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class MaterialLabel
    {
	    public Guid labelUuid { get; set; }
		public Guid materialUuid { get; set; }
		public Guid materialLabelTypeUuid { get; set; }
		public DateTime? labelDate { get; set; }
		public DateTime? labelDateTo { get; set; }
		public string labelQuantity { get; set; }
		public DateTime? orderedDate { get; set; }
		public string orderedBy { get; set; }
		public Guid labelStatusUuid { get; set; }
		public string decimalLatitude { get; set; }
		public string decimalLongitude { get; set; }
		public string altitude { get; set; }
		public DateTime? discardedDate { get; set; }
		public string discardedBy { get; set; }
		public string labelNotes { get; set; }
		public string insertedBy { get; set; }
		public DateTime insertedUTC { get; set; }
		public string changedBy { get; set; }
		public DateTime changedUTC { get; set; }
    }
}
