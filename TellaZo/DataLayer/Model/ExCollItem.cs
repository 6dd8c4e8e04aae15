/*
 * Holds one staged item as a flat row of plain auto properties, with no base class, key attribute
 * or change tracking, so nothing marks it changed or walks it as a detail list. Unset ints read 0
 * and unset nullable values read null.
 */
using System;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// An item staged in the Iris inbox (table ExCollItem): the job control columns, the CollItem
    /// columns, and the codes and texts of its lookup ids.
    /// </summary>
    public class ExCollItem
    {
        public int ExItemID { get; set; }
        public int JobID { get; set; }
        public int ExItemStatus { get; set; }
        public int ExUpdKind { get; set; }
        public int ExSourceRow { get; set; }
        /// <summary>
        /// ItemIDMain is a plain int and ItemIDRef nullable, so only ItemIDRef can be absent; an
        /// unset ItemIDMain reads 0.
        /// </summary>
        public int ItemID { get; set; }
        public int ItemIDMain { get; set; }
        public int? ItemIDRef { get; set; }
        public string ItemUuid { get; set; }
        public int ObjectID { get; set; }
        public bool IsCurrent { get; set; }
        public int ItemNo { get; set; }
        public string ItemAccNoFull { get; set; }
        public int ItemTypeID { get; set; }
        public string ItemTypeCode { get; set; }
        /// <summary>
        /// PlaceID and StatusID are plain ints while their codes and texts are strings; nothing
        /// here keeps the id and code of a pair in step.
        /// </summary>
        public int PlaceID { get; set; }
        public string PlaceCode { get; set; }
        public string PlaceCodeTree { get; set; }
        public string PlaceRef { get; set; }
        public string PlaceSubRef { get; set; }
        public int StatusID { get; set; }
        public string StatusCode { get; set; }
        public string StatusText { get; set; }
        public string StatusDate { get; set; }
        public string StatusPerson { get; set; }
        public int? Condition { get; set; }
        public string ConditionText { get; set; }
        public int? RestrictID { get; set; }
        public string RestrictCode { get; set; }
        public int? PrepTypeID { get; set; }
        public int? PrepTreatmentID { get; set; }
        public string PrepQuality { get; set; }
        public int? TypeSpecID { get; set; }
        public int? TypeNameID { get; set; }
        public int? SexTypeID { get; set; }
        public int? StoreContainerID { get; set; }
        public int? StoreMediumID { get; set; }
        public string StorageNo { get; set; }
        public string SpecimenCount { get; set; }
        /// <summary>
        /// Two label sets sit side by side, the second with the suffix 2 on each column; each set
        /// has its own type, count and status.
        /// </summary>
        public int? LabelTypeID { get; set; }
        public string LabelTypeCode { get; set; }
        public int? LabelCount { get; set; }
        public int? LabelStatusID { get; set; }
        public string LabelStatusCode { get; set; }
        public int? LabelTypeID2 { get; set; }
        public string LabelTypeCode2 { get; set; }
        public int? LabelCount2 { get; set; }
        public int? LabelStatusID2 { get; set; }
        public string LabelStatusCode2 { get; set; }
        /// <summary>
        /// Only the raw coordinates are stored; unlike CollLocation, no cosine or sine values are
        /// derived from CoordLatDD and CoordLongDD.
        /// </summary>
        public double? MapCoordX { get; set; }
        public double? MapCoordY { get; set; }
        public double? CoordLatDD { get; set; }
        public double? CoordLongDD { get; set; }
        public decimal? CoordPrecision { get; set; }
        public decimal? Altitude { get; set; }
        public string ExternalRef { get; set; }
        public string ItemConsNo { get; set; }
        public string ItemConsNo2 { get; set; }
        public string Content { get; set; }
        public string CreatedDate { get; set; }
        public string CreatedPerson { get; set; }
        /// <summary>
        /// Measurements are nullable decimals and Trunks a nullable int, so a missing value stays
        /// null rather than 0.
        /// </summary>
        public decimal? Height { get; set; }
        public int? Trunks { get; set; }
        public decimal? StemDiam { get; set; }
        public decimal? StemGirth { get; set; }
        public decimal? CrownN { get; set; }
        public decimal? CrownS { get; set; }
        public decimal? CrownE { get; set; }
        public decimal? CrownW { get; set; }
        /// <summary>
        /// The propagation columns are free text, while StoreMediumID and StoreContainerID above
        /// are ids.
        /// </summary>
        public string PropEnvironment { get; set; }
        public string PropTreatment { get; set; }
        public string PropMedium { get; set; }
        public string PropContainer { get; set; }
        public string PropDuration { get; set; }
        public string PropMaterial { get; set; }
        public string PropQuantity { get; set; }
        public string PropFailure { get; set; }
        public string PropComment { get; set; }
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
