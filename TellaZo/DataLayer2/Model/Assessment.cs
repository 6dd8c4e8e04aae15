/*
 * Header record for an assessment, tied to one collection site by a required Guid, while its type
 * and external contact are optional Guids. Status, priority, number and sort are nullable ints, so
 * an unset value reads as null rather than 0. The insert and change stamps are non-nullable, so an
 * unset one holds DateTime.MinValue.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class Assessment
    {
	    public Guid assessmentUuid { get; set; }
		public Guid collectionSiteUuid { get; set; }
		public Guid? assessmentTypeUuid { get; set; }
		public int assessmentEntryType { get; set; }
		public int? number { get; set; }
		public string title { get; set; }
		public int? status { get; set; }
		public DateTime? statusChangedDate { get; set; }
		public int? priority { get; set; }
		public string description { get; set; }
		public string notes { get; set; }
		public string requestedBy { get; set; }
		public string assignedTo { get; set; }
		public Guid? externalResourceContactUuid { get; set; }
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
