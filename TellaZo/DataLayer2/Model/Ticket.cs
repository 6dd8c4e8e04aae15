/*
 * Work ticket for one collection site, with an optional type, numbering, a status and its change
 * date, priority, the people involved and planned dates. Unlike Assessment,
 * externalResourceContactUuid here is a required Guid, so an unset contact holds Guid.Empty rather
 * than null.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class Ticket
    {
	    public Guid ticketUuid { get; set; }
		public Guid collectionSiteUuid { get; set; }
		public Guid? ticketTypeUuid { get; set; }
		public int ticketEntryType { get; set; }
		public int? number { get; set; }
		public string title { get; set; }
		public int? status { get; set; }
		public DateTime? statusChangedDate { get; set; }
		public int? priority { get; set; }
		public string description { get; set; }
		public string notes { get; set; }
		public string requestedBy { get; set; }
		public string assignedTo { get; set; }
		public Guid externalResourceContactUuid { get; set; }
		public string approvedBy { get; set; }
		public DateTime? startDate { get; set; }
		public DateTime? finishDate { get; set; }
		public int? sort { get; set; }
		public string insertedBy { get; set; }
		public DateTime insertedUTC { get; set; }
		public string changedBy { get; set; }
		public DateTime changedUTC { get; set; }
		public int updateKind { get; set; }
	}
}
