/*
 * Plain data classes that ServiceStack OrmLite maps to database tables for collection objects,
 * items, places, events, event entries, inspections, images and lookup lists. Several classes
 * carry the Alias attribute, so a narrow or differently shaped class reads and writes the same
 * table as a fuller one: CollObject, CollObjectApp, CollObjectSimple and CollObjectTaxonId all
 * address the CollObject table. The Export classes either derive from a table class or mirror one,
 * and add control fields such as Action, Repeat, UpdateKind and ChangeUuId. The Ex-prefixed
 * classes hold rows tied to an ExJob through JobID. No class here holds logic or shared state;
 * each only carries values between queries and callers.
 */
using System;
using TellaZo.DataLayer;
using ServiceStack.DataAnnotations;

namespace LorreLio.BusinessLayer.Post
{
  namespace Pocos
  {
    #region Poco definition

    #region Tables

    /// <summary>
    /// Full column set of the CollObject table. Without an Alias, OrmLite takes the class name as
    /// the table name, and that is the name the other CollObject projections alias to.
    /// </summary>
    public class CollObject
    {
      /// <summary>
      /// Other classes here carry an ObjectID or ObjectId field of the same int type, for example
      /// CollItem, Image, CollInsp and CollEventEntry.
      /// </summary>
      public int ObjectID { get; set; }
      /// <summary>
      /// Nullable, unlike ObjectID, so a row can leave this reference empty.
      /// </summary>
      public int? ObjectIDRef { get; set; }
      public int CollID { get; set; }
      public int TaxonID { get; set; }
      public int? DetTypeID { get; set; }
      /// <summary>
      /// Accession year is text while AccNo is an int. The same pair appears in ExCollObject and
      /// ExportCollObject, and AccNoFull holds a separate text form.
      /// </summary>
      public string AccYear { get; set; }
      public int AccNo { get; set; }
      public int? AccTypeID { get; set; }
      public string AccNoFull { get; set; }
      public int? PlotID { get; set; }
      public int? LocID { get; set; }
      public string Habitat { get; set; }
      public string Aspect { get; set; }
      public string Slope { get; set; }
      public int? ContactID { get; set; }
      public string OriginName { get; set; }
      public string OriginRef { get; set; }
      public int? ProjectID { get; set; }
      public int? DonorTypeID { get; set; }
      public int? ProvenanceID { get; set; }
      public int? PropHistID { get; set; }
      public string PopNo { get; set; }
      public string PopSpecNo { get; set; }
      public string Collector { get; set; }
      /// <summary>
      /// Date-like fields such as CollDate, ReceivedDate, DetDate and CollDateEnd are strings, so
      /// nothing here parses or checks them. Only RegDate and ModDate are DateTime.
      /// </summary>
      public string CollDate { get; set; }
      public string CollNo { get; set; }
      public string SpecCount { get; set; }
      public int? MatTypeID { get; set; }
      public int? LifeStageID { get; set; }
      public int? SexTypeID { get; set; }
      public string ReceivedDate { get; set; }
      public string ReceivedRef { get; set; }
      public string RefPersInit { get; set; }
      public string IpenNumber { get; set; }
      public string LabelText { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      /// <summary>
      /// A non-nullable DateTime holds DateTime.MinValue on a new instance until it is set, so a
      /// freshly built object written as is stores that value, not null.
      /// </summary>
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public string DetPerson { get; set; }
      public string DetDate { get; set; }
      public int? DetLevelID { get; set; }
      public string DetRefPubl { get; set; }
      public string DetComment { get; set; }
      public int? DetNameID { get; set; }
      public string AccNoCons { get; set; }
      public string CollDescr { get; set; }
      public string Purpose { get; set; }
      public string IndividualId { get; set; }
      public int? RestrictID { get; set; }
      public string AccUuid { get; set; }
      public string ExternalDupl { get; set; }
      public int? AgeID { get; set; }
      /// <summary>
      /// CollObjectApp has no such property. CollObjectApp21 adds it to that projection.
      /// </summary>
      public string CollDateEnd { get; set; }
      public int? CollMethodID { get; set; }
      public string IncomingNo { get; set; }
    }

    /// <summary>
    /// Reads the same CollObject table as its base class and adds CollDateEnd. A query through this
    /// type maps that column as well, while one through CollObjectApp does not.
    /// </summary>
    [Alias("CollObject")]
    public class CollObjectApp21 : CollObjectApp
    {
      public string CollDateEnd { get; set; }
    }

    /// <summary>
    /// A subset of the CollObject columns under the same table name. It also declares UpdateKind,
    /// which has no counterpart in CollObject.
    /// </summary>
    [Alias("CollObject")]
    public class CollObjectApp
    {
      public int ObjectID { get; set; }
      public int CollID { get; set; }
      public int TaxonID { get; set; }
      public int? DetTypeID { get; set; }
      public string AccYear { get; set; }
      public int AccNo { get; set; }
      public int? AccTypeID { get; set; }
      public string AccNoFull { get; set; }
      public int? LocID { get; set; }
      public string Habitat { get; set; }
      public string Aspect { get; set; }
      public string Slope { get; set; }
      public string OriginName { get; set; }
      public string OriginRef { get; set; }
      public int? ProvenanceID { get; set; }
      public int? PropHistID { get; set; }
      public string Collector { get; set; }
      public string CollDate { get; set; }
      public string CollNo { get; set; }
      public string SpecCount { get; set; }
      public int? MatTypeID { get; set; }
      public int? SexTypeID { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public string DetPerson { get; set; }
      public string DetDate { get; set; }
      public int? DetLevelID { get; set; }
      public string DetComment { get; set; }
      public string CollDescr { get; set; }
      public int? RestrictID { get; set; }
      /// <summary>
      /// Nullable int here, plain int in the other App classes and short in the Export classes.
      /// Copying into an Export class needs an explicit cast and a choice for null, because C# does
      /// not narrow int to short implicitly.
      /// </summary>
      public int? UpdateKind { get; set; }
      public string AccUuId { get; set; }
    }

    /// <summary>
    /// Two-column projection of CollObject that pairs the id with the full accession number.
    /// </summary>
    [Alias("CollObject")]
    public class CollObjectSimple
    {
      public int ObjectId { get; set; }
      public string AccNoFull { get; set; }
    }

    /// <summary>
    /// Two-column projection of CollObject that pairs each object id with its taxon id.
    /// </summary>
    [Alias("CollObject")]
    public class CollObjectTaxonId
    {
      public int ObjectId { get; set; }
      public int TaxonId { get; set; }
    }

    /// <summary>
    /// CollObject for export with additional control fields.
    /// </summary>
    public class ExportCollObject
    {
      /// <summary>
      /// Free text with no fixed set of values enforced in this class.
      /// </summary>
      public string Action { get; set; }
      public int ObjectId { get; set; }
      public string AccYear { get; set; }
      public int AccNo { get; set; }
      public int TaxonID { get; set; }
      /// <summary>
      /// The initializer runs on construction, so an instance whose Repeat is never set carries 1,
      /// not 0. That includes one built by a deserializer that uses the parameterless constructor
      /// and finds no Repeat value.
      /// </summary>
      public int Repeat { get; set; } = 1;
      public int? AccTypeId { get; set; }
      public int? SexTypeId { get; set; }
      public int? DetTypeId { get; set; }
      public string DetPerson { get; set; }
      public string DetDate { get; set; }
      public int? DetLevelId { get; set; }
      public string DetComment { get; set; }
      public string Habitat { get; set; }
      public string Aspect { get; set; }
      public string Slope { get; set; }
      public string SpecCount { get; set; }
      public string Collector { get; set; }
      public string CollDate { get; set; }
      public string CollNo { get; set; }
      public string CollDescr { get; set; }
      public string OriginName { get; set; }
      public string OriginRef { get; set; }
      public int? ProvenanceId { get; set; }
      public int? PropHistId { get; set; }
      public int? MatTypeId { get; set; }
      public int? RestrictId { get; set; }
      public string Comment { get; set; }
      /// <summary>
      /// A short here, while CollObjectApp.UpdateKind is int?. Assigning from it needs a cast and a
      /// value for null.
      /// </summary>
      public short UpdateKind { get; set; }
      /// <summary>
      /// Together with ChangeUuId and AppEntityUuid this is plain text. Nothing here generates or
      /// checks the format.
      /// </summary>
      public string AccUuId { get; set; }
      public string ChangeUuId { get; set; }
      public string AppEntityUuid { get; set; }
    }

    /// <summary>
    /// Mirrors CollItem's fields but does not derive from it. Several types differ, such as RegDate
    /// as string rather than DateTime and Altitude as double? rather than decimal?, so values
    /// copied between the two need explicit conversion.
    /// </summary>
    public class ExportCollItem
    {
      public string Action { get; set; }
      public int ItemId { get; set; }
      public int ItemNo { get; set; }
      public int ObjectId { get; set; }
      public int? ItemTypeId { get; set; }
      public int? StatusId { get; set; }
      public string StatusDate { get; set; }
      public string StatusPerson { get; set; }
      public string Container { get; set; }
      public int? PlaceId { get; set; }
      public string PlaceRef { get; set; }
      public string PlaceSubRef { get; set; }
      /// <summary>
      /// Coordinates are double? here as in CollItem. The size fields further down are decimal?, so
      /// the two groups don't mix without casts.
      /// </summary>
      public double? MapCoordX { get; set; }
      public double? MapCoordY { get; set; }
      /// <summary>
      /// CollItem.Altitude is decimal?. Moving a value between the two needs an explicit cast in
      /// either direction, and going from double to decimal throws OverflowException for values
      /// outside the decimal range.
      /// </summary>
      public double? Altitude { get; set; } // Elevation
      public int? Condition { get; set; }
      public string SpecimenCount { get; set; }
      public int? LabelTypeId { get; set; }
      public int? LabelStatusId { get; set; }
      public int? LabelCount { get; set; }
      /// <summary>
      /// Second label slot, kept alongside the first in the same way as in CollItem and
      /// CollItemApp.
      /// </summary>
      public int? LabelTypeId2 { get; set; }
      public int? LabelStatusId2 { get; set; }
      public int? LabelCount2 { get; set; }
      public int? RestrictId { get; set; }
      public string ItemConsNo { get; set; }
      public string ExternalRef { get; set; }
      public decimal? Height { get; set; }
      public int? Trunks { get; set; }
      public decimal? StemDiam { get; set; } // Diameter
      public decimal? StemGirth { get; set; }
      public decimal? CrownN { get; set; }
      public decimal? CrownS { get; set; }
      public decimal? CrownW { get; set; } // West
      public decimal? CrownE { get; set; } // East
      public string Comment { get; set; }
      /// <summary>
      /// The Prop fields match CollItem's by name. CollItem's PropMedium and PropDuration have no
      /// counterpart here.
      /// </summary>
      public string PropMaterial { get; set; }
      public string PropQuantity { get; set; }
      public string PropTreatment { get; set; }
      public string PropEnvironment { get; set; }
      public string PropContainer { get; set; }
      public string PropFailure { get; set; }
      public string PropComment { get; set; }
      public string Content { get; set; } // Bezeichnung
      /// <summary>
      /// Text, unlike CollItem.RegDate, which is a DateTime. A DateTime is formatted when it is
      /// copied in.
      /// </summary>
      public string RegDate { get; set; }
      public string RegInit { get; set; }
      public short UpdateKind { get; set; }
      public string ChangeUuId { get; set; }
    }

    /// <summary>
    /// Inherits every Image property, including the ImageFull and ImageThumb byte arrays, and adds
    /// export control fields. ItemNoString is a text field beside the inherited nullable int
    /// ItemNo.
    /// </summary>
    public class ExportImage : Image
    {
      public string Action { get; set; } 
      public int Repeat { get; set; } = 1;
      public string ItemNoString { get; set; }
      /// <summary>
      /// ImageFile and ImageFileName are plain strings. No file is read or written by this class.
      /// </summary>
      public string ImageFile { get; set; }
      public string ImageFileName { get; set; }
      public short UpdateKind { get; set; }
      public string ChangeUuId { get; set; }
    }

    /// <summary>
    /// All CollEvent columns plus the export control fields. Repeat starts at 1 as in the other
    /// Export classes.
    /// </summary>
    public class ExportCollEvent : CollEvent
    {
      public string Action { get; set; }
      public int Repeat { get; set; } = 1;
      public short UpdateKind { get; set; }
      public string ChangeUuId { get; set; }
    }

    /// <summary>
    /// Adds EventName beside the inherited EventID, so an entry can carry its event's name without
    /// a separate lookup object.
    /// </summary>
    public class ExportCollEventEntry : CollEventEntry
    {
      public string Action { get; set; }
      public int Repeat { get; set; } = 1;
      public short UpdateKind { get; set; }
      public string EventName { get; set; }
      public string ChangeUuId { get; set; }
    }


    /// <summary>
    /// Derives from CollInsp, which already has DamageRisk and OccupancyRisk, and adds RiskOfDamage
    /// and RiskTargetOccupancy. An instance therefore holds both pairs, and nothing here copies
    /// values between them.
    /// </summary>
    public class ExportCollInsp : CollInsp
    {
      public int Repeat { get; set; } = 1;
      /// <summary>
      /// Text defaulting to "Inspection", whereas CollEvent.EventKind and CollEventApp.EventKind
      /// are ints.
      /// </summary>
      public string EventKind { get; set; } = "Inspection";
      public string Action { get; set; }
      public short UpdateKind { get; set; }
      public string EventName { get; set; }
      /// <summary>
      /// These Event fields flatten the owning event's data onto each inspection row. EventStatus
      /// is text here and an int in CollEvent.
      /// </summary>
      public string EventStatusDate { get; set; }
      public string EventStatus { get; set; }
      public string EventOwnerInit { get; set; }
      /// <summary>
      /// Non-nullable int, while CollEvent.Priority is int?. Copying from an event with no priority
      /// needs a fallback value, and otherwise 0 remains.
      /// </summary>
      public int EventPriority { get; set; }
      public string EventStartDate { get; set; }
      public string EventEndDate { get; set; }
      public string EventComment { get; set; }
      public int? RiskOfDamage { get; set; } 
      public int? RiskTargetOccupancy { get; set; }
      public string ChangeUuId { get; set; }
    }

    /// <summary>
    /// Same added fields as ExportCollInsp but built on CollInsp364, which has no DamageRisk,
    /// OccupancyRisk or RiskComment. Only RiskOfDamage and RiskTargetOccupancy carry risk here.
    /// </summary>
    public class ExportCollInsp364 : CollInsp364
    {
      public int Repeat { get; set; } = 1;
      public string EventKind { get; set; } = "Inspection";
      public string Action { get; set; }
      public short UpdateKind { get; set; } 
      public string EventName { get; set; }
      public string EventStatusDate { get; set; }
      public string EventStatus { get; set; }
      public string EventOwnerInit { get; set; }
      public int EventPriority { get; set; }
      public string EventStartDate { get; set; }
      public string EventEndDate { get; set; }
      public string EventComment { get; set; }
      public int? RiskOfDamage { get; set; }
      public int? RiskTargetOccupancy { get; set; }
      public string ChangeUuId { get; set; }
    }

    /// <summary>
    /// Lookup row whose RestrictID matches the nullable RestrictID fields on CollObject, CollItem
    /// and their variants.
    /// </summary>
    public class Restriction
    {
      public int RestrictID { get; set; }
      public string RestrictCode { get; set; }
      public string RestrictName { get; set; }
      public int BlockType { get; set; }
      /// <summary>
      /// Nullable bool, so a row can be marked default, marked not default, or leave the flag
      /// unset.
      /// </summary>
      public bool? IsDefault { get; set; }
      public string Comment { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public int? Publish { get; set; }
      public int? Usage { get; set; }
    }

    /// <summary>
    /// Two-column view of the Collection table. CollectionApp reads more columns of the same table.
    /// </summary>
    public class Collection
    {
      public int CollID { get; set; }
      public string AccNoFormat { get; set; }
    }

    /// <summary>
    /// Wider Collection projection with code, name, UUID and the three number format strings.
    /// Nothing here applies those formats.
    /// </summary>
    [Alias("Collection")]
    public class CollectionApp
    {
      public int CollID { get; set; }
      public string CollCode { get; set; }
      public string CollUuid { get; set; }
      public string CollName { get; set; }
      /// <summary>
      /// Non-nullable int, so a missing value reads as 0 on a new instance.
      /// </summary>
      public int AccNoType { get; set; }
      public string AccNoFormat { get; set; }
      public string ObjectNoFormat { get; set; }
      public string ItemNoFormat { get; set; }
    }

    /// <summary>
    /// Lookup of item types. ItemImage is a byte array loaded with every row selected through this
    /// type.
    /// </summary>
    public class ItemType
    {
      public int ItemTypeID { get; set; }
      public string ItemTypeCode { get; set; }
      public string ItemTypeName { get; set; }
      public int ItemKindType { get; set; }
      public byte[] ItemImage { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
    }

    /// <summary>
    /// Place row that links to its parent through PlaceIDParent and belongs to a collection through
    /// CollID.
    /// </summary>
    public class CollLocation
    {
      public int PlaceID { get; set; }
      /// <summary>
      /// Non-nullable, so a place without a parent cannot hold null here and must use some int
      /// value.
      /// </summary>
      public int PlaceIDParent { get; set; }
      public int CollID { get; set; }
      public string PlaceCode { get; set; }
      public string PlaceName { get; set; }
      /// <summary>
      /// Path-like text stored on the row. Nothing in this class builds or updates it when parents
      /// change.
      /// </summary>
      public string PlaceCodeTree { get; set; }
      public string MapRef { get; set; }
      public int? ItemTypeID { get; set; }
      public string Comment { get; set; }
      public double? MapCoordX { get; set; }
      public double? MapCoordY { get; set; }
      /// <summary>
      /// Decimal-degree latitude and longitude kept beside the MapCoordX/MapCoordY pair. No
      /// conversion between the two systems happens here.
      /// </summary>
      public double? CoordLatDD { get; set; }
      public double? CoordLongDD { get; set; }
      public int? Publish { get; set; }
      public bool Active { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public int? PlaceTypeID { get; set; }
      public int Category { get; set; }
      public string CoordCalc { get; set; }
      public string Descr { get; set; }
      /// <summary>
      /// As mapped properties, both image byte arrays are read whenever rows are selected through
      /// this type.
      /// </summary>
      public byte[] ImageThumb { get; set; }
      public byte[] ImageFull { get; set; }
    }

    /// <summary>
    /// Status values keyed by StatusID and grouped per ItemTypeID, so the same status text can
    /// recur for different item types.
    /// </summary>
    public class ItemStatus
    {
      public int StatusID { get; set; }
      public int ItemTypeID { get; set; }
      public string StatusText { get; set; }
      public int StatusType { get; set; }
      public bool? IsDefault { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public string StatusCode { get; set; }
      /// <summary>
      /// StatusContext is nullable while StatusType is not.
      /// </summary>
      public int? StatusContext { get; set; }
    }

    /// <summary>
    /// Full column set of the CollItem table, which CollItem364, CollItem2 and the App projections
    /// alias to.
    /// </summary>
    public class CollItem
    {
      public int ItemID { get; set; }
      /// <summary>
      /// Non-nullable int link to another item row, next to ItemIDRef, which is nullable.
      /// </summary>
      public int ItemIDMain { get; set; }
      public int ItemTypeID { get; set; }
      public int ObjectID { get; set; }
      /// <summary>
      /// A bool here. CollItemObjectId reads the same column as an int.
      /// </summary>
      public bool IsCurrent { get; set; }
      public int ItemNo { get; set; }
      public string ItemAccNoFull { get; set; }
      /// <summary>
      /// Non-nullable, so every item holds a place id. CollLocation.PlaceID carries the same int
      /// type.
      /// </summary>
      public int PlaceID { get; set; }
      public string PlaceRef { get; set; }
      public int StatusID { get; set; }
      public string StatusDate { get; set; }
      public string StatusPerson { get; set; }
      public int? RestrictID { get; set; }
      public int? PrepTypeID { get; set; }
      public string SpecimenCount { get; set; }
      public int? LabelTypeID { get; set; }
      public int? LabelTypeID2 { get; set; }
      public int? LabelStatusID { get; set; }
      public int? LabelStatusID2 { get; set; }
      public int? LabelCount { get; set; }
      public int? LabelCount2 { get; set; }
      public double? MapCoordX { get; set; }
      public double? MapCoordY { get; set; }
      public double? CoordLatDD { get; set; }
      public double? CoordLongDD { get; set; }
      public int? TypeSpecID { get; set; }
      public int? TypeNameID { get; set; }
      public string ExternalRef { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public string CoordCalc { get; set; }
      public decimal? Height { get; set; }
      public int? Trunks { get; set; }
      public decimal? StemDiam { get; set; }
      public decimal? StemGirth { get; set; }
      public decimal? CrownN { get; set; }
      public decimal? CrownS { get; set; }
      public decimal? CrownE { get; set; }
      public decimal? CrownW { get; set; }
      /// <summary>
      /// CoordPrecision and Altitude are decimal? here, while the coordinates above are double?.
      /// </summary>
      public decimal? CoordPrecision { get; set; }
      public decimal? Altitude { get; set; }
      public string ItemConsNo { get; set; }
      public int? Condition { get; set; }
      public string PropEnvironment { get; set; }
      public string PropTreatment { get; set; }
      public string PropMedium { get; set; }
      public string PropContainer { get; set; }
      public string PropDuration { get; set; }
      public string PropMaterial { get; set; }
      public int? ItemIDRef { get; set; }
      public int? SexTypeID { get; set; }
      public int? StoreContainerID { get; set; }
      public int? StoreMediumID { get; set; }
      public string PrepQuality { get; set; }
      public string CreatedDate { get; set; }
      public string CreatedPerson { get; set; }
      public string StorageNo { get; set; }
      public string PlaceSubRef { get; set; }
      public string ItemUuid { get; set; }
      public int? PrepTreatmentID { get; set; }
      public string PropQuantity { get; set; }
      public string PropFailure { get; set; }
      public string PropComment { get; set; }
      /// <summary>
      /// Both are redeclared in subclasses: Content by CollItem2 and ItemConsNo2 by CollItem364.
      /// </summary>
      public string Content { get; set; }
      public string ItemConsNo2 { get; set; }
    }

    /// <summary>
    /// Same CollItem table, with ItemConsNo2 redeclared under the Ignore attribute.
    /// </summary>
    [Alias("CollItem")]
    public class CollItem364 : CollItem
    {
      /// <summary>
      /// Ignore is the ServiceStack attribute that leaves a property out of the OrmLite column
      /// mapping. Here it sits on a property that hides the inherited ItemConsNo2 of the same name.
      /// </summary>
      [Ignore]
      public string ItemConsNo2 { get; set; }
    }

    /// <summary>
    /// Same CollItem table. It redeclares Content, which CollItem already has, so a CollItem2
    /// instance holds two Content properties and a CollItem reference to it sees the base one.
    /// </summary>
    [Alias("CollItem")]
    public class CollItem2 : CollItem
    {
      public string Content { get; set; }
    }

    /// <summary>
    /// Adds Content to CollItemApp, which lacks it. Queries through this type map that column as
    /// well.
    /// </summary>
    [Alias("CollItem")]
    public class CollItemApp21 : CollItemApp
    {
      public string Content { get; set; }
    }

    /// <summary>
    /// A subset of CollItem's columns plus ItemConditionText, UpdateKind and AppEntityUuid, which
    /// CollItem does not declare.
    /// </summary>
    [Alias("CollItem")]
    public class CollItemApp
    {
      public int ItemID { get; set; }
      public int ItemIDMain { get; set; }
      public int ItemTypeID { get; set; }
      public int ObjectID { get; set; }
      public int ItemNo { get; set; }
      public string ItemAccNoFull { get; set; }
      public int PlaceID { get; set; }
      public string PlaceRef { get; set; }
      public int StatusID { get; set; }
      public string StatusDate { get; set; }
      public string StatusPerson { get; set; }
      public int? RestrictID { get; set; }
      public string SpecimenCount { get; set; }
      public int? LabelTypeID { get; set; }
      public int? LabelTypeID2 { get; set; }
      public int? LabelStatusID { get; set; }
      public int? LabelStatusID2 { get; set; }
      public int? LabelCount { get; set; }
      public int? LabelCount2 { get; set; }
      public double? MapCoordX { get; set; }
      public double? MapCoordY { get; set; }
      public double? CoordLatDD { get; set; }
      public double? CoordLongDD { get; set; }
      public string ExternalRef { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public decimal? Height { get; set; }
      public int? Trunks { get; set; }
      public decimal? StemDiam { get; set; }
      public decimal? StemGirth { get; set; }
      public decimal? CrownN { get; set; }
      public decimal? CrownS { get; set; }
      public decimal? CrownE { get; set; }
      public decimal? CrownW { get; set; }
      public decimal? CoordPrecision { get; set; }
      public decimal? Altitude { get; set; }
      public string ItemConsNo { get; set; }
      public int? Condition { get; set; }
      /// <summary>
      /// Text beside the int? Condition. Nothing here derives one from the other.
      /// </summary>
      public string ItemConditionText { get; set; }
      public string PropEnvironment { get; set; }
      public string PropTreatment { get; set; }
      public string PropMedium { get; set; }
      public string PropContainer { get; set; }
      public string PropDuration { get; set; }
      public string PropMaterial { get; set; }
      public string StorageNo { get; set; }
      public string PlaceSubRef { get; set; }
      public string PropQuantity { get; set; }
      public string PropFailure { get; set; }
      public string PropComment { get; set; }
      /// <summary>
      /// Non-nullable int here, int? in CollObjectApp.
      /// </summary>
      public int UpdateKind { get; set; }
      public string ItemUuid { get; set; }
      public string AppEntityUuid { get; set; }
    }

    /// <summary>
    /// Two-column CollItem projection pairing the id with the item's full accession number.
    /// </summary>
    [Alias("CollItem")]
    public class CollItemSimple
    {
      public int ItemID { get; set; }
      public string ItemAccNoFull { get; set; }
    }

    /// <summary>
    /// CollItem projection keyed by ObjectId rather than ItemID, so one object can yield several
    /// rows, one per item.
    /// </summary>
    [Alias("CollItem")]
    public class CollItemObjectId
    {
      public int ObjectId { get; set; }
      /// <summary>
      /// An int, while CollItem.IsCurrent is a bool, so callers compare against a number here.
      /// </summary>
      public int IsCurrent { get; set; }
      public string ItemAccNoFull { get; set; }
    }

    /// <summary>
    /// Name-only projection of CollEvent: id, number, full name and short name.
    /// </summary>
    [Alias("CollEvent")]
    public class CollEventName
    {
      public int EventID { get; set; }
      public int EventNo { get; set; }
      public string EventNameFull { get; set; }
      public string EventName { get; set; }
    }

    /// <summary>
    /// App projection of CollEvent with a subset of its columns plus UpdateKind and AppEntityUuid.
    /// </summary>
    [Alias("CollEvent")]
    public class CollEventApp
    {
      public int EventID { get; set; }
      public int EventKind { get; set; }
      public int EventNo { get; set; }
      public string EventNameFull { get; set; }
      public string EventName { get; set; }
      public int? EventTypeID { get; set; }
      public int EventStatus { get; set; }
      public string EventStatusDate { get; set; }
      public string Descr { get; set; }
      public int? Priority { get; set; }
      public string OwnerInit { get; set; }
      public decimal? ExpCost { get; set; }
      public decimal? ActCost { get; set; }
      public string StartDate { get; set; }
      public string EndDate { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public int EventEntryKind { get; set; }
      public int UpdateKind { get; set; }
      public string AppEntityUuid { get; set; }
    }

    /// <summary>
    /// CollEventEntry columns without ImageFull, plus UpdateKind and the AccessionUuid and
    /// MaterialUuid text fields.
    /// </summary>
    [Alias("CollEventEntry")]
    public class CollEventEntryApp
    {
      public int EventEntryID { get; set; }
      public int EventID { get; set; }
      public int EntryKind { get; set; }
      public string EntryName { get; set; }
      public int? ObjectId { get; set; }
      public int? ItemID { get; set; }
      public int? TaxonID { get; set; }
      public int? PlaceID { get; set; }
      public int? EntryStatus { get; set; }
      public string EntryStatusDate { get; set; }
      public string EntryInfo1 { get; set; }
      public string EntryInfo2 { get; set; }
      public string Comment { get; set; }
      public short? SortSeq { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public int UpdateKind { get; set; }
      public string AccessionUuid { get; set; }
      public string MaterialUuid { get; set; }
    }

    /// <summary>
    /// Full column set of CollEvent. Its EventID is the value that CollEventEntry, CollInsp and the
    /// Ex classes carry as EventID.
    /// </summary>
    public class CollEvent
    {
      public int EventID { get; set; }
      public int CollID { get; set; }
      public int EventKind { get; set; }
      public int EventNo { get; set; }
      /// <summary>
      /// Non-nullable int reference to another event, so an event with no relation still holds a
      /// value.
      /// </summary>
      public int EventIDRel { get; set; }
      public string EventNameFull { get; set; }
      public string EventName { get; set; }
      /// <summary>
      /// Both EventType and EventTypeID are nullable ints on the same row. They are kept apart
      /// here.
      /// </summary>
      public int? EventType { get; set; }
      public int? EventTypeID { get; set; }
      public int EventStatus { get; set; }
      public string EventStatusDate { get; set; }
      public string Descr { get; set; }
      public int? ContactID { get; set; }
      public string ContactPerson { get; set; }
      public int? Priority { get; set; }
      public string OwnerInit { get; set; }
      public string Reference { get; set; }
      public decimal? ExpCost { get; set; }
      public decimal? ActCost { get; set; }
      public string StartDate { get; set; }
      public string EndDate { get; set; }
      public string CorrStartDate { get; set; }
      public string CorrEndDate { get; set; }
      /// <summary>
      /// Action dates are strings like the other dates on this class. Only RegDate and ModDate are
      /// DateTime.
      /// </summary>
      public string OutAction1Date { get; set; }
      public string OutAction2Date { get; set; }
      public string InAction1Date { get; set; }
      public string InAction2Date { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public int EventEntryKind { get; set; }
      /// <summary>
      /// Image bytes are read whenever rows are selected through this type. CollEventApp and
      /// CollEventName leave them out.
      /// </summary>
      public byte[] ImageFull { get; set; }
      public int? UseRoute { get; set; }
      public int? ConditionID { get; set; }
      public int? Contact2ID { get; set; }
      public string Note { get; set; }
    }

    /// <summary>
    /// Entry rows under an event. Each entry links through EventID, and SortSeq gives an optional
    /// order.
    /// </summary>
    public class CollEventEntry
    {
      public int EventEntryID { get; set; }
      public int EventID { get; set; }
      public int EntryKind { get; set; }
      public string EntryName { get; set; }
      /// <summary>
      /// All four links are nullable, so an entry can point at an object, an item, a taxon, a place
      /// or any mix of them.
      /// </summary>
      public int? ObjectId { get; set; }
      public int? ItemID { get; set; }
      public int? TaxonID { get; set; }
      public int? PlaceID { get; set; }
      public int? EntryStatus { get; set; }
      public string EntryStatusDate { get; set; }
      public string EntryInfo1 { get; set; }
      public string EntryInfo2 { get; set; }
      public string Comment { get; set; }
      public byte[] ImageFull { get; set; }
      public short? SortSeq { get; set; }
    }

    /// <summary>
    /// Code value rows grouped by CodeListTypeID. CodeListEx reads the same table with CodeName
    /// added.
    /// </summary>
    public class CodeList
    {
      public int CodeID { get; set; }
      public int CodeListTypeID { get; set; }
      public string CodeValue { get; set; }
    }

    /// <summary>
    /// Same CodeList table with CodeName as an extra column.
    /// </summary>
    [Alias("CodeList")]
    public class CodeListEx
    {
      public int CodeID { get; set; }
      public int CodeListTypeID { get; set; }
      public string CodeValue { get; set; }
      public string CodeName { get; set; }
    }

    /// <summary>
    /// Image row that can belong to an object or an item, as both links are nullable. TaxonID is
    /// required.
    /// </summary>
    public class Image
    {
      public int ImageID { get; set; }
      public int? ObjectID { get; set; }
      public int? ItemID { get; set; }
      /// <summary>
      /// Nullable ItemNo beside ItemID. ExportImage adds a text ItemNoString.
      /// </summary>
      public int? ItemNo { get; set; }
      public int TaxonID { get; set; }
      public string ImageType { get; set; }
      public int? StatusType { get; set; }
      public byte[] ImageFull { get; set; }
      public byte[] ImageThumb { get; set; }
      public string Origin { get; set; }
      public string Provider { get; set; }
      /// <summary>
      /// Sizes are int, so a byte count above int.MaxValue cannot be held.
      /// </summary>
      public int ImageSizePix { get; set; }
      public int ImageSizeByte { get; set; }
      public string ImageDate { get; set; }
      public string OrigFilename { get; set; }
      public string ImageProps { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public string ImageLibId { get; set; }
      public string ImageURL { get; set; }
      public string ImageUuid { get; set; }
      public int? LicenseID { get; set; }
    }

    /// <summary>
    /// Image projection without OrigFilename, ImageProps, ImageUuid and the library fields, and
    /// with UpdateKind added.
    /// </summary>
    [Alias("Image")]
    public class ImageApp
    {
      public int ImageID { get; set; }
      public int? ObjectID { get; set; }
      public int? ItemID { get; set; }
      public int TaxonID { get; set; }
      public string ImageType { get; set; }
      public int? StatusType { get; set; }
      public byte[] ImageFull { get; set; }
      public byte[] ImageThumb { get; set; }
      public string Origin { get; set; }
      public string Provider { get; set; }
      public int ImageSizePix { get; set; }
      public int ImageSizeByte { get; set; }
      public string ImageDate { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public int UpdateKind { get; set; }
    }

    /// <summary>
    /// CollInsp projection that keeps RiskComment and names its risk pair RiskOfDamage and
    /// RiskTargetOccupancy. It adds UpdateKind and two UUID text fields.
    /// </summary>
    [Alias("CollInsp")]
    public class CollInspApp
    {
      public int InspID { get; set; }
      public int EventID { get; set; }
      public int EntryKind { get; set; }
      public string EntryName { get; set; }
      public int ObjectID { get; set; }
      public int ItemID { get; set; }
      public int? EntryStatus { get; set; }
      public string EntryStatusDate { get; set; }
      public string EntryInfo1 { get; set; }
      public string EntryInfo2 { get; set; }
      public string InspDate { get; set; }
      public int? OverallCondID { get; set; }
      public int? OverallValueID { get; set; }
      public int? AgeClassID { get; set; }
      public int? LifeTimeID { get; set; }
      public int? PhysCond { get; set; }
      public int? StructCond { get; set; }
      /// <summary>
      /// IDs held as one text value. No splitting or parsing happens in this class.
      /// </summary>
      public string WorkTypeIDs { get; set; }
      public int? WorkPriority { get; set; }
      public int? SafetyRisk { get; set; }
      public string Management { get; set; }
      public int? RootDamage { get; set; }
      public int? StemDamage { get; set; }
      public int? BranchDamage { get; set; }
      public int? DecayDamage { get; set; }
      public int? DiseaseDamage { get; set; }
      public int? PestDamage { get; set; }
      public decimal? Height { get; set; }
      public int? Trunks { get; set; }
      public decimal? StemDiam { get; set; }
      public decimal? StemGirth { get; set; }
      public decimal? CrownN { get; set; }
      public decimal? CrownS { get; set; }
      public decimal? CrownE { get; set; }
      public decimal? CrownW { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public string RiskComment { get; set; }
      public int? RiskTargetOccupancy { get; set; }
      public int? RiskOfDamage { get; set; }
      public int UpdateKind { get; set; }
      public string AccessionUuid { get; set; }
      public string MaterialUuid { get; set; }
    }

    /// <summary>
    /// Staging row for an event entry within a job. The Ex fields come first, followed by the
    /// entry's own columns and the extra EntryNumber and EntryDescr.
    /// </summary>
    public class ExCollEventEntry
    {
      /// <summary>
      /// JobID matches ExJob.JobID. ExItemStatus, ExUpdKind and ExSourceRow are plain ints with no
      /// values defined here.
      /// </summary>
      public int ExItemID { get; set; }
      public int JobID { get; set; }
      public int ExItemStatus { get; set; }
      public int ExUpdKind { get; set; }
      public int ExSourceRow { get; set; }
      public int EventEntryID { get; set; }
      public int EventID { get; set; }
      public int EntryKind { get; set; }
      public string EntryName { get; set; }
      public int? ObjectID { get; set; }
      public int? ItemID { get; set; }
      public int? TaxonID { get; set; }
      public int? PlaceID { get; set; }
      public int? EntryStatus { get; set; }
      public string EntryStatusDate { get; set; }
      public string EntryInfo1 { get; set; }
      public string EntryInfo2 { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public byte[] ImageFull { get; set; }
      public int? EntryNumber { get; set; }
      public string EntryDescr { get; set; }
    }

    /// <summary>
    /// Staging row for an inspection within a job. It carries both numeric IDs and code strings for
    /// the same lookups, such as OverallCondID and OverallCondCode.
    /// </summary>
    public class ExCollInsp
    {
      public int ExItemID { get; set; }
      public int JobID { get; set; }
      public int ExItemStatus { get; set; }
      public int ExUpdKind { get; set; }
      public int ExSourceRow { get; set; }
      public int InspID { get; set; }
      public int EventID { get; set; }
      public int EntryKind { get; set; }
      public string EntryName { get; set; }
      public int ObjectID { get; set; }
      public int ItemID { get; set; }
      public int? EntryStatus { get; set; }
      public string EntryStatusDate { get; set; }
      public string EntryInfo1 { get; set; }
      public string EntryInfo2 { get; set; }
      public string InspDate { get; set; }
      public int? OverallCondID { get; set; }
      public int? OverallValueID { get; set; }
      public int? AgeClassID { get; set; }
      public int? LifeTimeID { get; set; }
      public int? PhysCond { get; set; }
      public int? StructCond { get; set; }
      public string WorkTypeIDs { get; set; }
      public int? WorkPriority { get; set; }
      public int? SafetyRisk { get; set; }
      public string Management { get; set; }
      public int? RootDamage { get; set; }
      public int? StemDamage { get; set; }
      public int? BranchDamage { get; set; }
      public int? DecayDamage { get; set; }
      public int? DiseaseDamage { get; set; }
      public int? PestDamage { get; set; }
      public decimal? Height { get; set; }
      public int? Trunks { get; set; }
      public decimal? StemDiam { get; set; }
      public decimal? StemGirth { get; set; }
      public decimal? CrownN { get; set; }
      public decimal? CrownS { get; set; }
      public decimal? CrownE { get; set; }
      public decimal? CrownW { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      /// <summary>
      /// Code text beside the matching ID fields above. Nothing here resolves a code to an ID or
      /// the reverse.
      /// </summary>
      public string OverallCondCode { get; set; }
      public string OverallValueCode { get; set; }
      public string AgeClassCode { get; set; }
      public string LifeTimeCode { get; set; }
      public string WorkTypeCodes { get; set; }
      public byte[] ImageFull { get; set; }
      /// <summary>
      /// Uses the DamageRisk and OccupancyRisk names of CollInsp, not the RiskOfDamage and
      /// RiskTargetOccupancy names of CollInspApp.
      /// </summary>
      public int? DamageRisk { get; set; }
      public int? OccupancyRisk { get; set; }
      public string RiskComment { get; set; }
    }

    /// <summary>
    /// Full CollInsp column set, including the image bytes and the three risk fields.
    /// </summary>
    public class CollInsp
    {
      public int InspID { get; set; }
      public int EventID { get; set; }
      public int EntryKind { get; set; }
      public string EntryName { get; set; }
      public int ObjectID { get; set; }
      public int ItemID { get; set; }
      public int? EntryStatus { get; set; }
      public string EntryStatusDate { get; set; }
      public string EntryInfo1 { get; set; }
      public string EntryInfo2 { get; set; }
      public string InspDate { get; set; }
      public int? OverallCondID { get; set; }
      public int? OverallValueID { get; set; }
      public int? AgeClassID { get; set; }
      public int? LifeTimeID { get; set; }
      public int? PhysCond { get; set; }
      public int? StructCond { get; set; }
      public string WorkTypeIDs { get; set; }
      public int? WorkPriority { get; set; }
      public int? SafetyRisk { get; set; }
      public string Management { get; set; }
      public int? RootDamage { get; set; }
      public int? StemDamage { get; set; }
      public int? BranchDamage { get; set; }
      public int? DecayDamage { get; set; }
      public int? DiseaseDamage { get; set; }
      public int? PestDamage { get; set; }
      public decimal? Height { get; set; }
      public int? Trunks { get; set; }
      public decimal? StemDiam { get; set; }
      public decimal? StemGirth { get; set; }
      public decimal? CrownN { get; set; }
      public decimal? CrownS { get; set; }
      public decimal? CrownE { get; set; }
      public decimal? CrownW { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public byte[] ImageFull { get; set; }
      /// <summary>
      /// These two names differ from CollInspApp's RiskOfDamage and RiskTargetOccupancy. Mapping
      /// between the classes has to pair them by hand.
      /// </summary>
      public int? DamageRisk { get; set; }
      public int? OccupancyRisk { get; set; }
      public string RiskComment { get; set; }
    }

    /// <summary>
    /// Same CollInsp table without DamageRisk, OccupancyRisk and RiskComment. It does not derive
    /// from CollInsp.
    /// </summary>
    [Alias("CollInsp")]
    public class CollInsp364
    {
      public int InspID { get; set; }
      public int EventID { get; set; }
      public int EntryKind { get; set; }
      public string EntryName { get; set; }
      public int ObjectID { get; set; }
      public int ItemID { get; set; }
      public int? EntryStatus { get; set; }
      public string EntryStatusDate { get; set; }
      public string EntryInfo1 { get; set; }
      public string EntryInfo2 { get; set; }
      public string InspDate { get; set; }
      public int? OverallCondID { get; set; }
      public int? OverallValueID { get; set; }
      public int? AgeClassID { get; set; }
      public int? LifeTimeID { get; set; }
      public int? PhysCond { get; set; }
      public int? StructCond { get; set; }
      public string WorkTypeIDs { get; set; }
      public int? WorkPriority { get; set; }
      public int? SafetyRisk { get; set; }
      public string Management { get; set; }
      public int? RootDamage { get; set; }
      public int? StemDamage { get; set; }
      public int? BranchDamage { get; set; }
      public int? DecayDamage { get; set; }
      public int? DiseaseDamage { get; set; }
      public int? PestDamage { get; set; }
      public decimal? Height { get; set; }
      public int? Trunks { get; set; }
      public decimal? StemDiam { get; set; }
      public decimal? StemGirth { get; set; }
      public decimal? CrownN { get; set; }
      public decimal? CrownS { get; set; }
      public decimal? CrownE { get; set; }
      public decimal? CrownW { get; set; }
      public string Comment { get; set; }
      public string RegInit { get; set; }
      public DateTime RegDate { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      public byte[] ImageFull { get; set; }
    }

    /// <summary>
    /// Label definition per ItemTypeID and ReportID. LabelFields, LabelFile and DataFile are plain
    /// text that nothing here reads.
    /// </summary>
    public class LabelType
    {
      public int LabelTypeID { get; set; }
      public int ReportID { get; set; }
      public int ItemTypeID { get; set; }
      public string LabelCode { get; set; }
      public string LabelName { get; set; }
      public string LabelDescr { get; set; }
      public string LabelFields { get; set; }
      public string LabelFile { get; set; }
      public string DataFile { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
      /// <summary>
      /// Nullable bool, unlike CollLocation.Active.
      /// </summary>
      public bool? Active { get; set; }
      public int? LabelUsage { get; set; }
    }

    /// <summary>
    /// Role assignment of a person within a collection over a date range.
    /// </summary>
    public class UserRole
    {
      public int UserRoleID { get; set; }
      public string PersInit { get; set; }
      public int CollID { get; set; }
      public int RoleID { get; set; }
      /// <summary>
      /// Both bounds are non-nullable DateTime, so an open-ended range cannot be stored as null and
      /// needs a concrete date.
      /// </summary>
      public DateTime ValidFrom { get; set; }
      public DateTime ValidTo { get; set; }
      public string ModInit { get; set; }
      public DateTime ModDate { get; set; }
    }

    /// <summary>
    /// Key and value are both strings, so callers convert any typed setting themselves.
    /// </summary>
    public class SysConfig
    {
      public string SysKey { get; set; }
      public string SysValue { get; set; }
    }

    /// <summary>
    /// PersInit and LogonInit are both strings. UserRole.PersInit carries a field of the same name.
    /// </summary>
    public class Personnel
    {
      public string PersInit { get; set; }
      public string LogonInit { get; set; }
      public string FirstName { get; set; }
      public string LastName { get; set; }
    }

    /// <summary>
    /// Job header with its collection, an int status and a source name. The Ex classes refer to it
    /// through JobID.
    /// </summary>
    public class ExJob
    {
      public int JobID { get; set; }
      public int CollID { get; set; }
      public int ExJobStatus { get; set; }
      public string SourceName { get; set; }
    }

    /// <summary>
    /// Three columns of a job staging table: the job and the accession year and number.
    /// </summary>
    public class ExCollObject
    {
      public int JobID { get; set; }
      public string AccYear { get; set; }
      public int AccNo { get; set; }
    }

    /// <summary>
    /// CollObject projection of id and AccUuid.
    /// </summary>
    [Alias("CollObject")]
    public class ObjectIdFromJob
    {
      public int ObjectID { get; set; }
      public string AccUuid { get; set; }
    }

    /// <summary>
    /// Has no Alias, so OrmLite's default table name for it is the class name. It carries only an
    /// EventID.
    /// </summary>
    public class EventIdFromJob
    {
      public int EventID { get; set; }
    }

    #endregion

    #endregion
  }
}
