/*
 * Carries one staged task or inspection event as a plain row: every property is a settable auto
 * property with no change tracking, no key attribute and no base class, so it takes no part in the
 * IsChanged and Details walk of EntityBase.
 */
using System;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// A task or inspection event staged in the Iris inbox (table ExCollEvent): the job control
    /// columns, the CollEvent columns, and the codes of its type and contacts.
    /// </summary>
    public class ExCollEvent
    {
        /// <summary>
        /// The job control columns are plain ints, not the UpdateKind enum that CollObject uses, so
        /// any value is accepted here.
        /// </summary>
        public int ExItemID { get; set; }
        public int JobID { get; set; }
        public int ExItemStatus { get; set; }
        public int ExUpdKind { get; set; }
        public int ExSourceRow { get; set; }
        public int EventID { get; set; }
        public int? EventIDRel { get; set; }
        public int CollID { get; set; }
        public int EventKind { get; set; }
        public int EventNo { get; set; }
        public string EventName { get; set; }
        public string EventNameFull { get; set; }
        /// <summary>
        /// Type and contacts come both as ids and as codes; nothing here keeps an id and its code
        /// in step.
        /// </summary>
        public int? EventType { get; set; }
        public int? EventTypeID { get; set; }
        public string EventTypeCode { get; set; }
        public int EventStatus { get; set; }
        public string EventStatusDate { get; set; }
        public int EventEntryKind { get; set; }
        public string Descr { get; set; }
        public int? ConditionID { get; set; }
        public int? ContactID { get; set; }
        public string ContactCode { get; set; }
        public int? Contact2ID { get; set; }
        public string Contact2Code { get; set; }
        public string ContactPerson { get; set; }
        public int? Priority { get; set; }
        public string OwnerInit { get; set; }
        public string Reference { get; set; }
        public decimal? ExpCost { get; set; }
        public decimal? ActCost { get; set; }
        /// <summary>
        /// Dates are kept as strings and are not parsed here; only RegDate and ModDate are
        /// DateTime, holding DateTime.MinValue until set.
        /// </summary>
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string CorrStartDate { get; set; }
        public string CorrEndDate { get; set; }
        public string OutAction1Date { get; set; }
        public string OutAction2Date { get; set; }
        public string InAction1Date { get; set; }
        public string InAction2Date { get; set; }
        public string Note { get; set; }
        public string Comment { get; set; }
        public string RegInit { get; set; }
        public DateTime RegDate { get; set; }
        public string ModInit { get; set; }
        public DateTime ModDate { get; set; }
    }
}
