// Stand-in for the Iris desktop program's assembly Corema.Data.Common: the inbox data set of one
// import job (the Iris inbox tables Ex*) and the static data sets that the rules are given.
using System;
using System.Data;

namespace Corema.Data.Common
{
    /// <summary>
    /// One import job of the Iris inbox: the job row (ExJob) and the rows staged under it. The
    /// columns are those of the Iris inbox tables.
    /// </summary>
    public class ExJobDataSet : DataSet
    {
        public ExJobDataSet() : base("ExJobDataSet")
        {
            Tables.Add(ExJobTable);
            Tables.Add(ExCollObjectTable);
            Tables.Add(ExCollItemTable);
            Tables.Add(new ExImageTable());
            Tables.Add(ExCollEventTable);
            Tables.Add(ExCollInspTable);
            Tables.Add(ExCollEventEntryTable);
        }

        public ExJobTable ExJobTable { get; } = new ExJobTable();
        public ExCollObjectTable ExCollObjectTable { get; } = new ExCollObjectTable();
        public ExCollItemTable ExCollItemTable { get; } = new ExCollItemTable();
        public ExCollEventTable ExCollEventTable { get; } = new ExCollEventTable();
        public ExCollInspTable ExCollInspTable { get; } = new ExCollInspTable();
        public ExCollEventEntryTable ExCollEventEntryTable { get; } = new ExCollEventEntryTable();
    }

    /// <summary>A table of the inbox; every column may be empty until the job is stored.</summary>
    public abstract class ExTable : DataTable
    {
        protected ExTable(string name) : base(name)
        {
        }

        protected void AddColumns(Type type, params string[] names)
        {
            foreach (var name in names)
            {
                Columns.Add(name, type);
            }
        }
    }

    /// <summary>
    /// A table of rows staged under a job: the job control columns first, ExItemID numbered as
    /// the database numbers it (next number).
    /// </summary>
    public abstract class ExItemTable : ExTable
    {
        protected ExItemTable(string name) : base(name)
        {
            var id = Columns.Add("ExItemID", typeof(int));
            id.AutoIncrement = true;
            id.AutoIncrementSeed = 1;
            id.AutoIncrementStep = 1;
            AddColumns(typeof(int), "JobID", "ExItemStatus", "ExUpdKind", "ExSourceRow");
        }
    }

    public class ExJobTable : ExTable
    {
        public ExJobTable() : base("ExJob")
        {
            // JobID stays the first column: the callers read the new job id as column 0.
            AddColumns(typeof(int), "JobID", "CollID", "ExJobStatus", "ExJobKind", "SourceType");
            AddColumns(typeof(string), "SourceName", "SourceVersion", "StatusInfo", "ModInit", "RegInit");
            AddColumns(typeof(DateTime), "ModDate", "RegDate");
        }

        public ExJobTableRow this[int index] => (ExJobTableRow)Rows[index];

        protected override Type GetRowType() => typeof(ExJobTableRow);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ExJobTableRow(builder);
    }

    public class ExJobTableRow : DataRow
    {
        internal ExJobTableRow(DataRowBuilder builder) : base(builder)
        {
        }

        public string ValSourceName
        {
            get => this["SourceName"] as string;
            set => this["SourceName"] = value;
        }

        public string ValStatusInfo
        {
            get => this["StatusInfo"] as string;
            set => this["StatusInfo"] = value;
        }

        public int ValCollID
        {
            get => this["CollID"] is DBNull ? 0 : (int)this["CollID"];
            set => this["CollID"] = value;
        }
    }

    public class ExCollObjectTable : ExItemTable
    {
        public ExCollObjectTable() : base("ExCollObject")
        {
            AddColumns(typeof(int), "ObjectID", "ObjectIDRef", "CollID", "TaxonID", "DetTypeID", "AccNo", "AccTypeID", "PlotID",
                "LocID", "ContactID", "ProjectID", "DonorTypeID", "ProvenanceID", "PropHistID", "CollMethodID", "MatTypeID",
                "LifeStageID", "AgeID", "SexTypeID", "DetLevelID", "DetNameID", "RestrictID");
            AddColumns(typeof(string), "DetTypeText", "AccYear", "AccNoFull", "AccNoCons", "AccUuid", "Habitat", "Aspect", "Slope",
                "ContactCode", "OriginName", "OriginRef", "DonorTypeCode", "ProvenanceCode", "PropHistCode", "PopNo", "PopSpecNo",
                "Collector", "CollDate", "CollDateEnd", "CollNo", "CollDescr", "SpecCount", "MatTypeCode", "SexTypeCode",
                "ReceivedDate", "ReceivedRef", "RefPersInit", "IncomingNo", "IpenNumber", "ExternalDupl", "LabelText", "Purpose",
                "IndividualId", "DetPerson", "DetDate", "DetLevelCode", "DetRefPubl", "DetComment", "RestrictCode", "Comment",
                "RegInit", "ModInit");
            AddColumns(typeof(DateTime), "RegDate", "ModDate");
        }

        protected override Type GetRowType() => typeof(ExCollObjectTableRow);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ExCollObjectTableRow(builder);
    }

    public class ExCollObjectTableRow : DataRow
    {
        internal ExCollObjectTableRow(DataRowBuilder builder) : base(builder)
        {
        }
    }

    public class ExCollItemTable : ExItemTable
    {
        public ExCollItemTable() : base("ExCollItem")
        {
            AddColumns(typeof(int), "ItemID", "ItemIDMain", "ItemIDRef", "ObjectID", "ItemNo", "ItemTypeID", "PlaceID", "StatusID",
                "Condition", "RestrictID", "PrepTypeID", "PrepTreatmentID", "TypeSpecID", "TypeNameID", "SexTypeID",
                "StoreContainerID", "StoreMediumID", "LabelTypeID", "LabelCount", "LabelStatusID", "LabelTypeID2", "LabelCount2",
                "LabelStatusID2", "Trunks");
            AddColumns(typeof(string), "ItemUuid", "ItemAccNoFull", "ItemTypeCode", "PlaceCode", "PlaceCodeTree", "PlaceRef",
                "PlaceSubRef", "StatusCode", "StatusText", "StatusDate", "StatusPerson", "ConditionText", "RestrictCode",
                "PrepQuality", "StorageNo", "SpecimenCount", "LabelTypeCode", "LabelStatusCode", "LabelTypeCode2",
                "LabelStatusCode2", "ExternalRef", "ItemConsNo", "ItemConsNo2", "Content", "CreatedDate", "CreatedPerson",
                "PropEnvironment", "PropTreatment", "PropMedium", "PropContainer", "PropDuration", "PropMaterial", "PropQuantity",
                "PropFailure", "PropComment", "Comment", "RegInit", "ModInit");
            AddColumns(typeof(bool), "IsCurrent");
            AddColumns(typeof(double), "MapCoordX", "MapCoordY", "CoordLatDD", "CoordLongDD");
            AddColumns(typeof(decimal), "CoordPrecision", "Altitude", "Height", "StemDiam", "StemGirth", "CrownN", "CrownS",
                "CrownE", "CrownW");
            AddColumns(typeof(DateTime), "RegDate", "ModDate");
        }

        protected override Type GetRowType() => typeof(ExCollItemTableRow);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ExCollItemTableRow(builder);
    }

    public class ExCollItemTableRow : DataRow
    {
        internal ExCollItemTableRow(DataRowBuilder builder) : base(builder)
        {
        }
    }

    public class ExImageTable : ExItemTable
    {
        public ExImageTable() : base("ExImage")
        {
            AddColumns(typeof(int), "ImageID", "ObjectID", "ItemID", "TaxonID", "StatusType", "ImageSizePix", "ImageSizeByte",
                "LicenseID");
            AddColumns(typeof(string), "ImageType", "ImageProps", "Origin", "Provider", "ImageDate", "ImageLibId", "ImageURL",
                "ImageUuid", "OrigFilename", "Comment", "RegInit", "ModInit");
            AddColumns(typeof(byte[]), "ImageFull", "ImageThumb");
            AddColumns(typeof(DateTime), "RegDate", "ModDate");
        }

        protected override Type GetRowType() => typeof(ExImageTableRow);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ExImageTableRow(builder);
    }

    public class ExImageTableRow : DataRow
    {
        internal ExImageTableRow(DataRowBuilder builder) : base(builder)
        {
        }
    }

    public class ExCollEventTable : ExItemTable
    {
        public ExCollEventTable() : base("ExCollEvent")
        {
            AddColumns(typeof(int), "EventID", "EventIDRel", "CollID", "EventKind", "EventNo", "EventType", "EventTypeID",
                "EventStatus", "EventEntryKind", "ConditionID", "ContactID", "Contact2ID", "Priority");
            AddColumns(typeof(string), "EventName", "EventNameFull", "EventTypeCode", "EventStatusDate", "Descr", "ContactCode",
                "Contact2Code", "ContactPerson", "OwnerInit", "Reference", "StartDate", "EndDate", "CorrStartDate",
                "CorrEndDate", "OutAction1Date", "OutAction2Date", "InAction1Date", "InAction2Date", "Note", "Comment", "RegInit",
                "ModInit");
            AddColumns(typeof(decimal), "ExpCost", "ActCost");
            AddColumns(typeof(DateTime), "RegDate", "ModDate");
        }

        protected override Type GetRowType() => typeof(ExCollEventTableRow);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ExCollEventTableRow(builder);
    }

    public class ExCollEventTableRow : DataRow
    {
        internal ExCollEventTableRow(DataRowBuilder builder) : base(builder)
        {
        }
    }

    public class ExCollInspTable : ExItemTable
    {
        public ExCollInspTable() : base("ExCollInsp")
        {
            AddColumns(typeof(int), "InspID", "EventID", "EntryKind", "ObjectID", "ItemID", "EntryStatus", "OverallCondID",
                "OverallValueID", "AgeClassID", "LifeTimeID", "PhysCond", "StructCond", "WorkPriority", "SafetyRisk",
                "RootDamage", "StemDamage", "BranchDamage", "DecayDamage", "DiseaseDamage", "PestDamage", "Trunks", "DamageRisk",
                "OccupancyRisk");
            AddColumns(typeof(string), "EntryName", "EntryStatusDate", "EntryInfo1", "EntryInfo2", "InspDate", "WorkTypeIDs",
                "Management", "Comment", "RegInit", "ModInit", "OverallCondCode", "OverallValueCode", "AgeClassCode",
                "LifeTimeCode", "WorkTypeCodes", "RiskComment");
            AddColumns(typeof(decimal), "Height", "StemDiam", "StemGirth", "CrownN", "CrownS", "CrownE", "CrownW");
            AddColumns(typeof(DateTime), "RegDate", "ModDate");
            AddColumns(typeof(byte[]), "ImageFull");
        }

        protected override Type GetRowType() => typeof(ExCollInspTableRow);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ExCollInspTableRow(builder);
    }

    public class ExCollInspTableRow : DataRow
    {
        internal ExCollInspTableRow(DataRowBuilder builder) : base(builder)
        {
        }
    }

    public class ExCollEventEntryTable : ExItemTable
    {
        public ExCollEventEntryTable() : base("ExCollEventEntry")
        {
            AddColumns(typeof(int), "EventEntryID", "EventID", "EntryKind", "ObjectID", "ItemID", "TaxonID", "PlaceID",
                "EntryStatus", "EntryNumber");
            AddColumns(typeof(string), "EntryName", "EntryStatusDate", "EntryInfo1", "EntryInfo2", "Comment", "RegInit",
                "ModInit", "EntryDescr");
            AddColumns(typeof(DateTime), "RegDate", "ModDate");
            AddColumns(typeof(byte[]), "ImageFull");
        }

        protected override Type GetRowType() => typeof(ExCollEventEntryTableRow);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ExCollEventEntryTableRow(builder);
    }

    public class ExCollEventEntryTableRow : DataRow
    {
        internal ExCollEventEntryTableRow(DataRowBuilder builder) : base(builder)
        {
        }
    }

    /// <summary>The data sets that the desktop program loads once per session.</summary>
    public static class StaticDataSet
    {
        public static LookupDataSet LookupData { get; } = new LookupDataSet();
        public static UserCredDataSet UserCred { get; } = new UserCredDataSet();
        public static CodeDataSet Code { get; } = new CodeDataSet();
    }

    public class LookupDataSet : DataSet
    {
    }

    /// <summary>The signed-on user's credentials; CollID is the collection the user works in.</summary>
    public class UserCredDataSet : DataSet
    {
        public int CollID { get; set; }
    }

    public class CodeDataSet : DataSet
    {
    }
}
