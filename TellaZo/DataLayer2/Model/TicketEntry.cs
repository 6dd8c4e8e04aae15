/*
 * Line item of a ticket, joined to it by ticketUuid and optionally pointing at an accession, a
 * material, a taxon, a location or a label. Its entry type is nullable, unlike the int
 * ticketEntryType on Ticket, and its title, subtitle and detail are free text.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
    [DebuggerDisplay("{Entry.materialUuid}")]
    public class TicketEntry
    {
	    public Guid ticketEntryUuid { get; set; }
		public Guid ticketUuid { get; set; }
		public int? ticketEntryType { get; set; }
	    public int? status { get; set; }
	    public DateTime? statusChangedDate { get; set; }
		public string title { get; set; }
		public string subtitle { get; set; }
		public string detail { get; set; }
		public int? entryNumber { get; set; }
		public Guid? accessionUuid { get; set; }
		public Guid? materialUuid { get; set; }
		public Guid? taxonUuid { get; set; }
		public Guid? collectionLocationUuid { get; set; }
		public Guid? labelUuid { get; set; }
		public string notes { get; set; }
		public int? sort { get; set; }
		public string insertedBy { get; set; }
		public DateTime insertedUTC { get; set; }
		public string changedBy { get; set; }
		public DateTime changedUTC { get; set; }
		public int updateKind { get; set; }
	}
}
