using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer
{
    /// <summary>
    /// Values 0 to 3 pair a year or global series with automatic or manual numbering.
    /// </summary>
    public enum AccNoType
    {
        ///<remarks>
        /// Year series | Automatic
        ///</remarks>
        Year_series_auto = 0,
        ///<remarks>
        /// Year series | Manual
        ///</remarks>
        Year_series_manual = 1,
        ///<remarks>
        /// Global series | Automatic
        ///</remarks>
        Global_series_auto = 2,
        ///<remarks>
        /// Global series | Manual
        ///</remarks>
        Global_series_manual = 3
    }

    /// <summary>
    /// Each level includes the bits of the levels below it, so Update (0x3) contains View (0x1),
    /// and a test like (level &amp; View) == View holds for every level above None.
    /// </summary>
    [Flags]
    public enum AccessLevel
    {
        None   = 0x0, //none - just for reference
        [AccessLevelPart]
        View   = 0x1, //view only
        /// <summary>
        /// 0x3 is 0x1 plus 0x2, the update bit.
        /// </summary>
        Update = 0x3, //view and update
        Delete = 0x7, //view, update and delete
        /// <summary>
        /// 0xF sets all four bits, so Admin contains every other level.
        /// </summary>
        Admin  = 0xF,  //all

        /// <summary>
        /// Second names the App Manager's role checks use.
        /// </summary>
        Level03Write = Update,
        Level15System = Admin,
    }

    public enum AttributeType
    {
        Taxon = 1,
        Accession = 2
    }

    public enum AzimuthDistanceType
    {
        //reference: https://www.maptools.com/tutorials/grid_conversion_table
        None = 0,
        InMeters = 1,
        InFeet = 2
    }

    /// <summary>
    /// Names pair two RestrictType values as first_second; the members carry no explicit numbers,
    /// so they run 0 to 8 in declared order.
    /// </summary>
    public enum BlockType
    {
        Allowed_Allowed,
        Allowed_Limited,
        Allowed_Prohibited,
        Limited_Allowed,
        Limited_Limited,
        Limited_Prohibited,
        Prohibited_Allowed,
        Prohibited_Limited,
        Prohibited_Prohibited,
    }

    public enum BriefcaseStatus
    {
        None = 0,
        Editing = 1,
        Submitted = 2
    }

    /// <summary>
    /// Members carry no explicit numbers, so stored values depend on this order.
    /// </summary>
    public enum CatalogStatusType
    {
        Closed,
        Open,
        InPrep
    }


    /// <summary>
    /// Members without a number carry on from the one before, so Sex is 1 and RegRedListType is 27;
    /// PublType is numbered 28 from there. Inserting a member in the unnumbered run shifts every value after
    /// it.
    /// </summary>
    public enum CodeListType
    {
        Undefined = 0,

        [CommonCode]
        Sex,
        [CommonCode]
        MaterialType,
        [CommonCode]
        LifeStage,
        [CommonCode]
        ExtContactType,
        [CommonCode]
        GlobRedListType,
        [CommonCode]
        TaskType,
        [CommonCode]
        SpTypeStatus,
        [CommonCode]
        BlackListType,
        [CommonCode]
        DetLevel,
        [CommonCode]
        DetType,
        [CommonCode]
        PersonnelType,
        [CommonCode]
        Continent,
        [CommonCode]
        OceanType,
        [CommonCode]
        Provenance,
        [CommonCode]
        PropHist,
        [CommonCode]
        DonorType,
        [CommonCode]
        AccessionType,
        [CommonCode]
        AltitudeUnit,
        [CommonCode]
        CommNameType,
        [CommonCode]
        LifeForm,
        [CommonCode]
        Hardiness,
        [CommonCode]
        InspCond,
        [CommonCode]
        InspValue,
        [CommonCode]
        InspAgeClass,
        [CommonCode]
        InspLifeExp,
        [CommonCode]
        InspWorkType,
        [CommonCode]
        RegRedListType,
        /// <summary>
        /// Explicit numbers from here on keep these values fixed whatever happens above.
        /// </summary>
        [CommonCode]
        PublType = 28,
        [CommonCode] CitesCat = 31,
        [CommonCode] FundingType = 32,
        [CommonCode] ExchangeType = 33,
        [CommonCode] LoanType = 34,

        [CommonCode]
        LabelType = 35,

        /// <summary>
        /// Item codes start at 80, apart from the common codes, and are tagged ItemCode instead of
        /// CommonCode.
        /// </summary>
        [ItemCode]
        PrepType = 80,
        [ItemCode]
        StorageContainer = 81,
        [ItemCode]
        StorageMedium = 82,

        /// <summary>
        /// The names the handheld conversion uses for DetType, Provenance and DetLevel.
        /// </summary>
        IdentificationQualifier = DetType,
        ProvenanceCategory = Provenance,
        IdentificationVerificationStatusLevel = DetLevel
    }

    public enum CollType
    {
        Living,
        Preserved
    }

    public enum ConnectionType
    {
        Unknown,
        Local,
        DataService,
        /// <summary>
        /// The Iris database ("SERVER"). The repositories test it under each of the names below,
        /// so they are all this one value.
        /// </summary>
        Service,
        SqlServer = Service,
        STANDARD = Service,
        OrmLite = Service,
        /// <summary>
        /// A handheld file ("LOCAL").
        /// </summary>
        SQLCompact = Local
    }

    /// <summary>
    /// Application IDs and the rank IDs of taxonomic groups.
    /// </summary>
    public static class Constants
    {
        public const string AppID_Iris4Android = "Iris4A";
        public const string AppID_Iris4IOS = "Iris4I";

        /// <summary>
        /// Matches TaxGroupRankEnum.Genus = 1.
        /// </summary>
        public const int TaxGroupGenusRankID = 1;
        /// <summary>
        /// Matches TaxGroupRankEnum.Family = 2.
        /// </summary>
        public const int TaxGroupFamilyRankID = 2;
    }

    /// <summary>
    /// The attributes record which map provider groups accept each format; DMS and DM are global
    /// only.
    /// </summary>
    public enum CoordFormatType
    {
        [GlobalMap, LocalMap] Unknown = 0,
        [GlobalMap]           DMS = 1,
        [GlobalMap]           DM = 2,
        [GlobalMap, LocalMap] D = 3,
        [GlobalMap, LocalMap] UTM = 4,
        [GlobalMap, LocalMap] MGRS = 5
    }

    public enum DataColumnType
    {
        String,
        Integer,
        Decimal,
        Date,
        Bool,
        Colour,
        List,
        /// <summary>
        /// Code is fixed at 99, apart from the implicit 0 to 6 of the other members.
        /// </summary>
        Code = 99
    }

    public enum DatePrecision
    {
        Day = 0,
        Month = 1,
        Year = 2,
        Undefined = 3,
        Invalid = 4
    }

    /// <summary>
    /// Every kind but Mixed is public; only Item, Location and Asset can be trail entries.
    /// </summary>
    public enum EventEntryKind
    {
        [PublicEntry] Note = 0,
        [PublicEntry] Taxon = 1,
        [PublicEntry] Accession = 2,
        [PublicEntry, TrailEntry] Item = 3,
        [PublicEntry, TrailEntry] Location = 4,
        [PublicEntry, TrailEntry] Asset = 5,
        Mixed = 99
    }

    public enum EventEntryStatus
    {
        Completed = 0,
        Open = 1,
        Excluded = 2
    }

    /// <summary>
    /// The attributes record which collection type, Living or Preserved, can use each event kind;
    /// None has neither.
    /// </summary>
    public enum EventKind
    {
        None = 0,
        [Living, Preserved] Task = 1,
        [Preserved] Loan = 2,
        [Living, Preserved] Exchange = 3,
        [Living] Inspection = 4,
        [Living] Funding = 5,
        [Living] Trail = 6,

        /// <summary>
        /// Names the handheld (V5) model uses: a checklist ("ticket") is a task, an assessment is
        /// an inspection.
        /// </summary>
        Ticket = Task,
        Assessment = Inspection,
        Checklist = Task,
    }

    public enum EventPriority
    {
        None,
        Low,
        Medium,
        High
    }

    public enum EventStatus
    {
        Completed = 0,
        Open = 1
    }

    public enum EventType
    {
        Outgoing = 0,
        Incoming = 1
    }

    /// <summary>
    /// Passive is 0 and Active is 1, so the declared order does not match the numbers.
    /// </summary>
    public enum ExtContactStatusType
    {
        Active = 1,
        Passive = 0,
        Protected = 2
    }


    public enum GeoDatumType
    {
        Unknown = 0,
        WGS84 = 1,
        ED50 = 10,
        ETRS89 = 20,
        NAD83 = 30,
        OSGB36 = 40
    }

    public enum GroupStatusType
    {
        Accepted = 0,
        Deprecated = 1,
        Unknown = 2
    }

    public interface IDeepCloneable<T>
    {
        T Clone();
    }

    public enum InspConditionType
    {
        Poor = 1,
        Fair = 2,
        Good = 3
    }

    public enum InspDamageType
    {
        None = 0,
        Small = 1,
        Medium = 2,
        Large = 3,
        Serious = 4
    }

    public enum InspRiskType
    {
        None = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        Serious = 4
    }

    /// <summary>
    /// Critical and Normal are negative, so ordering by number does not follow the declared order
    /// or the quality scale.
    /// </summary>
    public enum ItemConditionType
    {
        Critical = -1,
        Poor = 1,
        Fair = 2,
        Normal = -2,
        Good = 3,
        Excellent = 4,

        /// <summary>
        /// Further entries of the condition list offered for barcode entry. Their numbers lie
        /// outside both condition scales (ItemConditionTypeOld and ItemConditionTypeNew).
        /// </summary>
        ProperName = -3,
        ConditionCheckNeeded = -4,
        ConditionCheckUnderway = -5,
        Deceased = -6
    }

    /// <summary>
    /// Item condition as older Iris databases store it in CollItem.Condition (those for which
    /// IrisDatabaseVersions.UseOldItemCondition holds): four levels.
    /// </summary>
    public enum ItemConditionTypeOld
    {
        Poor = 1,
        Fair = 2,
        Good = 3,
        Excellent = 4
    }

    /// <summary>
    /// Item condition as newer Iris databases store it in CollItem.Condition: six levels, the
    /// same numbers as TellaZo.DataLayer2.ItemConditionType.
    /// </summary>
    public enum ItemConditionTypeNew
    {
        Critical = 1,
        Poor = 2,
        Fair = 3,
        Normal = 4,
        Good = 5,
        Excellent = 6
    }

    /// <summary>
    /// Tissue to Supplement are tagged for preserved collections only.
    /// </summary>
    public enum ItemKindType
    {
        [Living, Preserved] Unknown = 0,
        [Living, Preserved] Living = 1,
        [Living, Preserved] Preserved = 2,
        [Preserved] Tissue = 3,
        [Preserved] Genetic = 4,
        [Preserved] Fossil = 5,
        [Preserved] Observation = 6,
        [Preserved] Supplement = 7,
    }

    /// <summary>
    /// The enum shares its name with the ItemStatusContext DbContext in another namespace, so code
    /// that imports both must qualify the name.
    /// </summary>
    public enum ItemStatusContext
    {
        Propagation = 1,
        Dormant = 2,

        /// <summary>
        /// Second name of Propagation: a treatment status (statusContext 1 on the handheld).
        /// </summary>
        Treatment = Propagation
    }

    public enum ItemStatusType
    {
        NotExisting,
        Existing,
        Unknown,
        Procedure,

        /// <summary>
        /// Second names, after the handheld collection statuses they become: D(ispersed, absent),
        /// C(ollection, present), O(ff site, unknown) and S(tored, transitional).
        /// </summary>
        Dispersed = NotExisting,
        Collection = Existing,
        OffSite = Unknown,
        Stored = Procedure
    }

    public enum LocationCategory
    {
        Location = 0,
        Asset = 1
    }

    public enum LocationKindType
    {
        [Living, Preserved] Collection = 0,
        [Living] SurveyPoint = 1,
        [Living] InfoPoint = 2,
        [Living] Feature = 3,
        [Living, Preserved] Miscellaneous = 9,

        /// <summary>
        /// Second names the briefcase code uses: an ordinary location, and a photo location that
        /// goes to the handheld as a survey-point feature.
        /// </summary>
        cTypeLocation = Collection,
        cTypePhotoLocation = SurveyPoint
    }

    public enum LocationPublishType
    {
        Full = 0,
        Partial = 1,
        No = 2,

        /// <summary>
        /// Second name of Full.
        /// </summary>
        Show = Full
    }

    /// <summary>
    /// Ok to InvalidLicence run 0 to 6 by position; InvalidUserOrPassword is fixed at 9, leaving 7
    /// and 8 unused.
    /// </summary>
    public enum LoginStatusType
    {
        Ok,
        LoggedOut,
        TimedOut,
        ExpiredApp,
        ExpiredLicence,
        InvalidApp,
        InvalidLicence,
        InvalidUserOrPassword = 9,

        /// <summary>
        /// Second names the licence check uses: a request from another app, a request that lacks
        /// a value or names no known licence, and a valid licence.
        /// </summary>
        ClientVersionMismatch = InvalidApp,
        InvalidSubmission = InvalidLicence,
        RequestedSeedInfoOK = Ok
    }

    public enum LogonStatusType
    {
        LogoutOk = 0,
        LogonOk = 1,
        LogonError = 2,
        LogonExceeded = 3,
        LogonReset = 9
    }

    public enum MapObjectType
    {
        /// <summary>
        /// Undefined is -1 so 0 stays a real object type.
        /// </summary>
        Undefined = -1,
        AccObject = 0,
        AccItem = 1,
        AccLocation = 2,
        AccLocality = 3,
        Locality = 4,
        StockLocality = 5,
        Location = 6,
        Asset = 7
    }


    public enum MapProviderGroup
    {
        CustomMap = 0,
        GlobalMap = 1,
        LocalMap = 2
    }

    public enum MeasureUnitType
    {
        Meter = 1,
        Foot_decimal = 2,
        Foot_inch = 3
    }

    public enum MegaPixType
    {
        Original = 0,
        MegaPix_1 = 1,
        MegaPix_2 = 2,
        MegaPix_3 = 3,
        MegaPix_4 = 4,
        MegaPix_5 = 5
    }

    public enum NameStatusType
    {
        Accepted_name = 0,
        Homotypic_synonym = 1,
        Heterotypic_synonym = 2,
        Synonym = 3,
        Erroneous_or_missing = 9
    }

    public enum NomenclType
    {
        Botanical,
        Zoological
    }

    public enum OrderBasketStatusType
    {
        Incoming,
        Accepted,
        Rejected
    }

    public enum OrderItemStatusType
    {
        Empty,
        Ok
    }

    public enum OrderStatusType
    {
        Completed = 0,
        Open = 1
    }

    public enum OrderType
    {
        Manual,
        WebStore
    }

    public enum ParentSexType
    {
        Unknown,
        Female,
        Male,
        Irrelevant
    }

    public enum QRCodeType
    {
        Auto,
        Custom
    }

    public enum ReportKindType
    {
        All = 0,
        Report = 1,
        Label = 2,
        Map = 3
    }

    public enum RestrictType
    {
        Allowed = 0,
        Limited = 1,
        Prohibited = 2,

        /// <summary>
        /// Second name of Allowed.
        /// </summary>
        ShowAll = Allowed
    }

    public enum RiskOfDamage
    {
        None = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        Serious = 4
    }

    public enum RiskTargetOccupancy
    {
        None = 0,
        Intermittent = 1,
        Frequent = 2,
        Constant = 3
    }

    public enum StatusTypeGroup
    {
        All = 0,
        Active = 1,
        NotExisting = 2,
        Unknown = 3,

        /// <summary>
        /// Second names: items whose status type is NotExisting (0), or Unknown (2).
        /// </summary>
        NotActive = NotExisting,
        Missing = Unknown
    }

    /// <summary>
    /// Out is 0 and In is 1, so the declared order does not match the numbers.
    /// </summary>
    public enum StockStatusType
    {
        In = 1,
        Out = 0,
        Few = 2,
    }

    /// <summary>
    /// Module numbers are fixed values, not positions, so gaps between them are expected.
    /// </summary>
    public enum SysModule
    {
        All = 0,
        Accessions = 100,
        Localities = 101,
        AccessionDetails = 150,
        AccessionItems = 151,
        AccessionImages = 153,
        Taxa = 200,
        TaxonomicGroups = 201,
        Tasks = 508,
        Inspections = 509,

        /// <summary>
        /// Program modules, units 1000 to 1099 (module 00 is 1000); the App Manager checks a
        /// user's roles on them.
        /// </summary>
        Module00General = 1000,
        Module05AppManager = 1005,
        Module82ExcelAndCsv = 1082
    }

    public enum TaxRankType
    {
        //reference: https://en.wikipedia.org/wiki/Taxonomic_rank
        SupraOrder = 0,
        InfraSupraOrder = 1,
        Order = 2,
        InfraOrder = 3,
        Family = 4,
        InfraFamilial = 5,
        Genus = 6,
        InfraGeneric = 7,
        Species = 8,
        InfraSpecific = 9
    }

    /// <summary>
    /// Locked sits at 100, apart from the row operations 0 to 3.
    /// </summary>
    public enum UpdateKind
    {
        None = 0,
        Insert = 1,
        Update = 2,
        Delete = 3,
        Locked = 100,

        /// <summary>
        /// Names of the handheld (V4) file that the inbox synchronisation reads: a new record, a
        /// record sent without edits, and a record the handheld imported.
        /// </summary>
        New = Insert,
        NoEdits = None,
        Imported = 4
    }

    public enum UploadStatus
    {
        None = 0,
        Uploaded = 1,
        DownloadedBy = 2,
        Processed = 3
    }


    public enum UploadType
    {
        ChangesFromDevice = 1,
        BriefcaseToDevice = 2
    }

    public enum WebLinkType
    {
        TaxonLink = 1,
        ImageLink = 2,
        LSIDLink = 9
    }
}
