/*
 * Holds one staged accession as a flat row of plain auto properties with no base class, key
 * attribute or change tracking. It carries more columns than CollObject, such as PlotID, ProjectID
 * and the donor and received fields, and for several lookup ids a code column beside the id.
 */
using System;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// An accession staged in the Iris inbox (table ExCollObject): the job control columns
    /// (ExItemID, JobID, ExItemStatus, ExUpdKind, ExSourceRow), the CollObject columns, and the codes
    /// of its lookup ids.
    /// </summary>
    public class ExCollObject
    {
        public int ExItemID { get; set; }
        public int JobID { get; set; }
        public int ExItemStatus { get; set; }
        public int ExUpdKind { get; set; }
        public int ExSourceRow { get; set; }
        /// <summary>
        /// ObjectID is a plain int and ObjectIDRef nullable, so only the reference can be absent.
        /// </summary>
        public int ObjectID { get; set; }
        public int? ObjectIDRef { get; set; }
        public int CollID { get; set; }
        public int TaxonID { get; set; }
        /// <summary>
        /// DetTypeID is paired with a text, DetTypeText, rather than with a code.
        /// </summary>
        public int? DetTypeID { get; set; }
        public string DetTypeText { get; set; }
        public string AccYear { get; set; }
        public int AccNo { get; set; }
        public int? AccTypeID { get; set; }
        /// <summary>
        /// AccNoFull and AccNoCons are taken as given; nothing here builds them from AccYear and
        /// AccNo.
        /// </summary>
        public string AccNoFull { get; set; }
        public string AccNoCons { get; set; }
        public string AccUuid { get; set; }
        public int? PlotID { get; set; }
        public int? LocID { get; set; }
        public string Habitat { get; set; }
        public string Aspect { get; set; }
        public string Slope { get; set; }
        public int? ContactID { get; set; }
        public string ContactCode { get; set; }
        public string OriginName { get; set; }
        public string OriginRef { get; set; }
        public int? ProjectID { get; set; }
        public int? DonorTypeID { get; set; }
        public string DonorTypeCode { get; set; }
        public int? ProvenanceID { get; set; }
        public string ProvenanceCode { get; set; }
        public int? PropHistID { get; set; }
        public string PropHistCode { get; set; }
        public string PopNo { get; set; }
        public string PopSpecNo { get; set; }
        public string Collector { get; set; }
        /// <summary>
        /// CollDate, CollDateEnd, ReceivedDate and DetDate are strings here, while
        /// CollObject.DetDate is a StringDate, so the two DetDate properties differ in type.
        /// </summary>
        public string CollDate { get; set; }
        public string CollDateEnd { get; set; }
        public int? CollMethodID { get; set; }
        public string CollNo { get; set; }
        public string CollDescr { get; set; }
        public string SpecCount { get; set; }
        public int? MatTypeID { get; set; }
        public string MatTypeCode { get; set; }
        public int? LifeStageID { get; set; }
        public int? AgeID { get; set; }
        public int? SexTypeID { get; set; }
        public string SexTypeCode { get; set; }
        public string ReceivedDate { get; set; }
        public string ReceivedRef { get; set; }
        public string RefPersInit { get; set; }
        public string IncomingNo { get; set; }
        public string IpenNumber { get; set; }
        public string ExternalDupl { get; set; }
        public string LabelText { get; set; }
        public string Purpose { get; set; }
        public string IndividualId { get; set; }
        public string DetPerson { get; set; }
        public string DetDate { get; set; }
        public int? DetLevelID { get; set; }
        public string DetLevelCode { get; set; }
        public int? DetNameID { get; set; }
        public string DetRefPubl { get; set; }
        public string DetComment { get; set; }
        /// <summary>
        /// Each id with a code column beside it, as RestrictID with RestrictCode, can hold values
        /// that disagree; nothing here checks them.
        /// </summary>
        public int? RestrictID { get; set; }
        public string RestrictCode { get; set; }
        public string Comment { get; set; }
        public string RegInit { get; set; }
        /// <summary>
        /// RegDate and ModDate are non-nullable and hold DateTime.MinValue until set.
        /// </summary>
        public DateTime RegDate { get; set; }
        public string ModInit { get; set; }
        public DateTime ModDate { get; set; }
    }
}
