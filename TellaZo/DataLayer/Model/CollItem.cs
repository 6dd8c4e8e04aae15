/*
 * Holds one collection item as a change-notifying entity: most mapped scalars live in backing
 * fields written through SetProperty, and navigation objects (place, status, personnel,
 * restriction) sit beside their foreign-key ids. Several setters keep pairs of values in step. The
 * coordinate text properties parse into the decimal-degree doubles, whose setters raise a sticky
 * CoordsChanged flag, and stem diameter and girth recompute each other. The trigonometric
 * coordinate terms are recomputed from latitude and longitude on every read, and
 * AssignDerivedCoordinates pushes them through their setters. Change state merges the base flag
 * with the status date's own flag, and UpdateKind decides whether an item counts as new.
 */
using TellaZo.DataLayer2;
using TellaZo.DataLayer2.Utils;
using TellaZo.DataLayer.Helpers;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;

namespace TellaZo.DataLayer.Model
{
    public class CollItem : NotifiedEntityBase, IBriefcaseData, IRecordedByInfo, IModifiedByInfo, ITrakingInfo, IDeepCloneable<CollItem>
    {
        private int _itemID;
        private int _itemIDMain;
        private int _itemTypeID; //FK
        private int _objectID;
        private int _itemNo;
        private string _itemAccNoFull;
        private int _placeID; //FK
        private string _placeRef;
        private string _placeSubRef;
        private string _itemConsNo;
        private string _externalRef;
        private string _storageNo;
        private StringDate _statusDate;
        private string _specimenCount;

        /// <summary>
        /// ItemID is the key, and PrimaryID further down reads and writes the same _itemID field,
        /// so the two always hold the same value.
        /// </summary>
        [Key]
        public int ItemID
        {
            get { return _itemID; }
            set { SetProperty(ref _itemID, value); }
        }

        public int ItemIDMain
        {
            get { return _itemIDMain; }
            set { SetProperty(ref _itemIDMain, value); }
        }

        [Automation(CustomName = "ItemType")]
        public int ItemTypeID
        {
            get { return _itemTypeID; }
            set { SetProperty(ref _itemTypeID, value); }
        }

        /// <summary>
        /// ItemType is a plain auto-property, so assigning it does not go through SetProperty as
        /// the id does; it is joined on ItemTypeID by the attribute.
        /// </summary>
        [ForeignKey(nameof(ItemTypeID))]
        public ItemType ItemType { get; set; }

        public int ObjectID
        {
            get { return _objectID; }
            set { SetProperty(ref _objectID, value); }
        }

        public int ItemNo
        {
            get { return _itemNo; }
            set { SetProperty(ref _itemNo, value); }
        }

        public string ItemAccNoFull
        {
            get { return _itemAccNoFull; }
            set { SetProperty(ref _itemAccNoFull, value); }
        }

        /// <summary>
        /// The handheld's material uuid of an item in a converted upload file; null for an item
        /// read from the Iris database.
        /// </summary>
        public string ItemUuid { get; set; }

        public int PlaceID
        {
            get { return _placeID; }
            set { SetProperty(ref _placeID, value); }
        }

        /// <summary>
        /// Place is joined on PlaceID, and its backing field _place is declared near the end of the
        /// class.
        /// </summary>
        [Automation(CustomName = "ItemLocationCode")]
        [ForeignKey(nameof(PlaceID))]
        public CollLocation Place
        {
            get { return _place; }
            set { SetProperty(ref _place, value); }
        }

        /// <summary>
        /// Each Spl property is left out of the mapping, and its backing field is created with a
        /// new SelfPopulatedProperty at construction, so it starts non-null unless something
        /// assigns null.
        /// </summary>
        [NotMapped]
        public SelfPopulatedProperty PlaceRefSpl
        {
            get { return _placeRefSpl; }
            set { SetProperty(ref _placeRefSpl, value); }
        }

        [Automation(CustomName = "ItemLocationSubRef")]
        public string PlaceSubRef
        {
            get { return _placeSubRef; }
            set { SetProperty(ref _placeSubRef, value); }
        }

        [NotMapped]
        public SelfPopulatedProperty PlaceSubRefSpl
        {
            get { return _placeSubRefSpl; }
            set { SetProperty(ref _placeSubRefSpl, value); }
        }

        public string ItemConsNo
        {
            get { return _itemConsNo; }
            set { SetProperty(ref _itemConsNo, value); }
        }

        public string ExternalRef
        {
            get { return _externalRef; }
            set { SetProperty(ref _externalRef, value); }
        }

        public string StorageNo
        {
            get { return _storageNo; }
            set { SetProperty(ref _storageNo, value); }
        }


        /// <summary>
        /// StatusID is an auto-property and does not go through SetProperty, unlike the Status
        /// object joined on it just below.
        /// </summary>
        public int StatusID { get; set; }

        [Automation(CustomName = "ItemStatus")]
        [ForeignKey(nameof(StatusID))]
        public ItemStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        [Automation(CustomName = "ItemStatusDate")]
        public StringDate StatusDate
        {
            get { return _statusDate; }
            set
            {
                if (value == null)
                    StatusDate = new StringDate();

                SetProperty(ref _statusDate, value);
            }
        }

        [Automation(CustomName = "ItemStatusPerson")]
        public string StatusPerson { get; set; } //personnel

        /// <summary>
        /// StatusPersonnel is joined on the string StatusPerson rather than on an integer id.
        /// </summary>
        [ForeignKey(nameof(StatusPerson))]
        public Personnel StatusPersonnel
        {
            get { return _statusPersonnel; }
            set { SetProperty(ref _statusPersonnel, value); }
        }

        [Automation(CustomName = "ItemSpecCount")]
        public string SpecimenCount
        {
            get { return _specimenCount; }
            set { SetProperty(ref _specimenCount, value); }
        }

        [NotMapped]
        public SelfPopulatedProperty SpecimenCountSpl
        {
            get { return _specimenCountSpl; }
            set { SetProperty(ref _specimenCountSpl, value); }
        }


        /// <summary>
        /// Only the id is mapped; the LabelType object below is NotMapped and no foreign-key
        /// attribute ties it to this id, so setting one does not update the other.
        /// </summary>
        public int? LabelTypeID { get; set; }
        [Automation(CustomName = "ItemLabelType-1")]
        [NotMapped]
        public LabelType LabelType
        {
            get { return _labelType; }
            set { SetProperty(ref _labelType, value); }
        }

        private LabelType _labelType;

        private short? _labelCount;

        public short? LabelCount
        {
            get { return _labelCount; }
            set { SetProperty(ref _labelCount, value); }
        }


        public int? LabelStatusID { get; set; }
        /// <summary>
        /// This public field is the backing store of LabelStatus, so code can bypass SetProperty by
        /// writing it directly.
        /// </summary>
        public Codelist _LabelStatus;

        [Automation(CustomName = "ItemLabelStatus-1")]
        [NotMapped]
        public Codelist LabelStatus
        {
            get { return _LabelStatus; }
            set { SetProperty(ref _LabelStatus, value); }
        }

        /// <summary>
        /// The second label set (type, count, status) mirrors the first, field for field, with a 2
        /// suffix.
        /// </summary>
        public int? LabelTypeID2 { get; set; }

        [Automation(CustomName = "ItemLabelType-2")]
        [NotMapped]
        public LabelType LabelType2
        {
            get { return _labelType2; }
            set { SetProperty(ref _labelType2, value); }
        }

        private LabelType _labelType2;

        private short? _labelCount2;

        public short? LabelCount2
        {
            get { return _labelCount2; }
            set { SetProperty(ref _labelCount2, value); }
        }


        public int? LabelStatusID2 { get; set; }
        public Codelist _LabelStatus2;

        [NotMapped]
        [Automation(CustomName = "ItemLabelStatus-2")]
        public Codelist LabelStatus2
        {
            get { return _LabelStatus2; }
            set { SetProperty(ref _LabelStatus2, value); }
        }

        private double? _mapCoordX;

        public double? MapCoordX
        {
            get { return _mapCoordX; }
            set { SetProperty(ref _mapCoordX, value); }
        }

        private double? _mapCoordY;

        public double? MapCoordY
        {
            get { return _mapCoordY; }
            set { SetProperty(ref _mapCoordY, value); }
        }

        private double? _coordLatDD;

        /// <summary>
        /// RegisterCoordsChanged runs before SetProperty so it still sees the old field value; run
        /// afterwards it would compare the new value with itself.
        /// </summary>
        public double? CoordLatDD
        {
            get { return _coordLatDD; }
            set
            {
                RegisterCoordsChanged(_coordLatDD, value);
                SetProperty(ref _coordLatDD, value);
            }
        }

        private double? _coordLongDD;

        public double? CoordLongDD
        {
            get { return _coordLongDD; }
            set
            {
                RegisterCoordsChanged(_coordLongDD, value);
                SetProperty(ref _coordLongDD, value);
            }
        }

        private string _coordLatDDString;

        /// <summary>
        /// Text form of the latitude: the getter returns the last text assigned and falls back to
        /// CoordLatDD.ToString() only while no text has been set, so typed text is shown even when
        /// it did not parse.
        /// </summary>
        [NotMapped]
        public string CoordLatDDString
        {
            get { return _coordLatDDString ?? _coordLatDD.ToString(); }
            set
            {
                // The text is stored before parsing, so a failed parse keeps what was typed while
                // CoordLatDD keeps its previous value.
                SetProperty(ref _coordLatDDString, value, false);
                // Null or empty text clears the latitude and stops before any parsing.
                if (String.IsNullOrEmpty(value))
                {
                    CoordLatDD = null;
                    return;
                }

                // A new NumberFormatInfo uses "." as decimal separator and "-" as sign whatever
                // the machine culture is; with only AllowDecimalPoint and AllowLeadingSign,
                // "-33.85" parses to -33.85 while "33,85", "1e3" and " 5" all fail.
                NumberFormatInfo provider = new NumberFormatInfo();
                double valueDD;
                if (double.TryParse(value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, provider, out valueDD))
                {
                    // The setter runs only when the parsed number differs, so re-entering the same
                    // value does not go through the setter or its change registration.
                    if (!Object.Equals(CoordLatDD, valueDD))
                        CoordLatDD = valueDD;
                }
            }
        }
        private string _coordLongDDString;

        /// <summary>
        /// Same handling as CoordLatDDString, applied to the longitude.
        /// </summary>
        [NotMapped]
        public string CoordLongDDString
        {
            get { return _coordLongDDString ?? _coordLongDD.ToString(); }
            set
            {
                SetProperty(ref _coordLongDDString, value, false);
                if (String.IsNullOrEmpty(value))
                {
                    CoordLongDD = null;
                    return;
                }
                NumberFormatInfo provider = new NumberFormatInfo();
                double valueDD;
                if (double.TryParse(value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, provider, out valueDD))
                {
                    if (!Object.Equals(CoordLongDD, valueDD))
                        CoordLongDD = valueDD;
                }
            }
        }

        /// <summary>
        /// RegisterCoordsChanged can set this to true but never turns it back once true; only a
        /// direct write to this property clears it.
        /// </summary>
        [NotMapped]
        public bool CoordsChanged { get; set; }


        /// <summary>
        /// Called by both decimal-degree setters: it does nothing once the flag is set or when both
        /// values are null, and it marks a change when only one side has a value.
        /// </summary>
        private void RegisterCoordsChanged(double? oldValue, double? newValue)
        {
            if (CoordsChanged)
                return;

            if (!oldValue.HasValue && !newValue.HasValue)
                return;

            if (!oldValue.HasValue)
            {
                CoordsChanged = true;
                return;
            }
            if (!newValue.HasValue)
            {
                CoordsChanged = true;
                return;
            }
            // Both sides have values here: 51.5 to 51.50001 gives true, and 51.5 to 51.5 gives
            // false, which leaves the flag as it was since it must already be false to reach this
            // line.
            CoordsChanged = Math.Abs(oldValue.Value - newValue.Value) > 0;
        }



        private decimal? _altitude;

        public decimal? Altitude
        {
            get { return _altitude; }
            set
            {
                SetProperty(ref _altitude, value);
            }
        }

        private decimal? _coordPrecision;

        public decimal? CoordPrecision
        {
            get { return _coordPrecision; }
            set
            {
                SetProperty(ref _coordPrecision, value);
            }
        }


        public int? RestrictID { get; set; }

        /// <summary>
        /// Restriction is joined on the nullable RestrictID, so an item may have no restriction.
        /// </summary>
        [ForeignKey(nameof(RestrictID))]
        public Restriction Restriction
        {
            get { return _restriction; }
            set { SetProperty(ref _restriction, value); }
        }

        /// <summary>
        /// ItemPublish and LocationPublish are not mapped and have no change notification.
        /// </summary>
        [NotMapped]
        public RestrictType? ItemPublish { get; set; }

        [NotMapped]
        public LocationPublishType? LocationPublish { get; set; }


        [Automation(CustomName = "ItemComment")]
        public string Comment
        {
            get { return _comment; }
            set { SetProperty(ref _comment, value); }
        }

        private decimal? _height;

        public decimal? Height
        {
            get { return _height; }
            set { SetProperty(ref _height, value); }
        }

        private int? _trunks;

        public int? Trunks
        {
            get { return _trunks; }
            set { SetProperty(ref _trunks, value); }
        }

        private decimal? _stemDiam;

        public decimal? StemDiam
        {
            get { return _stemDiam; }
            // Setting the diameter also recomputes the girth: both fields are written directly, so
            // the StemGirth setter is not called for the paired value.
            set
            {
                // While the flag is set, any call into either stem setter returns at once, so a
                // change raised during the paired update cannot start a second conversion.
                if (_calculatingGirthOrDiam) return;
                SetProperty(ref _stemDiam, value);
                _calculatingGirthOrDiam = true;
                if (!value.HasValue)
                    SetProperty(ref _stemGirth, null);
                else
                    SetProperty(ref _stemGirth, Math.Round(value.Value * (decimal)3.14, 2));
                _calculatingGirthOrDiam = false;
            }
        }

        /// <summary>
        /// True only between the two SetProperty calls of a stem setter.
        /// </summary>
        private bool _calculatingGirthOrDiam;
        private decimal? _stemGirth;

        public decimal? StemGirth
        {
            get { return _stemGirth; }
            // Mirror of StemDiam: setting the girth recomputes the diameter, and a null girth
            // clears it.
            set
            {
                if (_calculatingGirthOrDiam) return;
                SetProperty(ref _stemGirth, value);
                _calculatingGirthOrDiam = true;
                if (!value.HasValue)
                    SetProperty(ref _stemDiam, null);
                else
                {
                    // Diameter is girth divided by 3.14 rounded to two places: 31.4 gives 10.00,
                    // but 10 gives 3.18, and 3.18 times 3.14 rounds to 9.99, so a value converted
                    // one way and back need not return exactly.
                    decimal diam = Math.Round(value.Value / (decimal)3.14, 2);
                    SetProperty(ref _stemDiam, diam);
                }
                _calculatingGirthOrDiam = false;
            }
        }

        private decimal? _crownN;

        public decimal? CrownN
        {
            get { return _crownN; }
            set { SetProperty(ref _crownN, value); }
        }

        private decimal? _crownS;

        public decimal? CrownS
        {
            get { return _crownS; }
            set { SetProperty(ref _crownS, value); }
        }

        private decimal? _crownE;

        public decimal? CrownE
        {
            get { return _crownE; }
            set { SetProperty(ref _crownE, value); }
        }

        private decimal? _crownW;

        public decimal? CrownW
        {
            get { return _crownW; }
            set { SetProperty(ref _crownW, value); }
        }
        public string ItemConditionText { get; set; }
        /// <summary>
        /// Condition is set by the ConditionObj setter, while ItemConditionText is independent of
        /// both.
        /// </summary>
        public ItemConditionType? Condition { get; set; }

        [Automation(CustomName = "ItemCondition")]
        [NotMapped]
        public EnumNameValuePair ConditionObj
        {
            get { return _conditionObj; }
            set
            {
                // The pair's Value is cast straight to ItemConditionType, and a null pair clears
                // Condition.
                SetProperty(ref _conditionObj, value);
                if (value == null)
                    Condition = null;
                else
                    Condition = (ItemConditionType)value.Value;
            }
        }

        private EnumNameValuePair _conditionObj;



        private string _propEnvironment;

        [Automation()]
        public string PropEnvironment
        {
            get { return _propEnvironment; }
            set { SetProperty(ref _propEnvironment, value); }
        }

        [NotMapped]
        public SelfPopulatedProperty PropEnvironmentSpl
        {
            get { return _propEnvironmentSpl; }
            set { SetProperty(ref _propEnvironmentSpl, value); }
        }

        private string _propTreatment;

        [Automation()]
        public string PropTreatment
        {
            get { return _propTreatment; }
            set { SetProperty(ref _propTreatment, value); }
        }
        [NotMapped]
        public SelfPopulatedProperty PropTreatmentSpl
        {
            get { return _PropTreatmentSpl; }
            set { SetProperty(ref _PropTreatmentSpl, value); }
        }

        private string _propMedium;

        [Automation()]
        public string PropMedium
        {
            get { return _propMedium; }
            set { SetProperty(ref _propMedium, value); }
        }

        [NotMapped]
        public SelfPopulatedProperty PropMediumSpl
        {
            get { return _PropMediumSpl; }
            set { SetProperty(ref _PropMediumSpl, value); }
        }

        private string _propContainer;

        [Automation()]
        public string PropContainer
        {
            get { return _propContainer; }
            set { SetProperty(ref _propContainer, value); }
        }

        [NotMapped]
        public SelfPopulatedProperty PropContainerSpl
        {
            get { return _propContainerSpl; }
            set { SetProperty(ref _propContainerSpl, value); }
        }


        private string _propDuration;

        [Automation]
        public string PropDuration
        {
            get { return _propDuration; }
            set { SetProperty(ref _propDuration, value); }
        }
        private string _propMaterial;
        [NotMapped]
        public SelfPopulatedProperty PropMaterialSpl
        {
            get { return _PropMaterialSpl; }
            set { SetProperty(ref _PropMaterialSpl, value); }
        }

        [Automation(CustomName = "Propagule")]
        public string PropMaterial
        {
            get { return _propMaterial; }
            set { SetProperty(ref _propMaterial, value); }
        }


        /// <summary>
        /// PropQuantity has neither an Automation attribute nor an Spl companion, unlike the other
        /// propagation fields.
        /// </summary>
        private string _propQuantity;
        public string PropQuantity
        {
            get { return _propQuantity; }
            set { SetProperty(ref _propQuantity, value); }
        }

        private string _propFailure;

        [Automation()]
        public string PropFailure
        {
            get { return _propFailure; }
            set { SetProperty(ref _propFailure, value); }
        }
        [NotMapped]
        public SelfPopulatedProperty PropFailureSpl
        {
            get { return _PropFailureSpl; }
            set { SetProperty(ref _PropFailureSpl, value); }
        }

        private string _propComment;

        [Automation()]
        public string PropComment
        {
            get { return _propComment; }
            set { SetProperty(ref _propComment, value); }
        }


        //log  info
        private string _regInit;

        public string RegInit
        {
            get { return _regInit; }
            set { SetProperty(ref _regInit, value); }
        }

        /// <summary>
        /// RegDate and ModDate are non-nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        private DateTime _regDate;

        public DateTime RegDate
        {
            get { return _regDate; }
            set { SetProperty(ref _regDate, value); }
        }

        private string _modInit;

        public string ModInit
        {
            get { return _modInit; }
            set { SetProperty(ref _modInit, value); }
        }

        private DateTime _modDate;

        public DateTime ModDate
        {
            get { return _modDate; }
            set { SetProperty(ref _modDate, value); }
        }

        private UpdateKind? _updateKind;

        /// <summary>
        /// Nullable; IsNew and IsUploadedNewItem compare against it, and null makes both return
        /// false.
        /// </summary>
        public UpdateKind? UpdateKind
        {
            get { return _updateKind; }
            set { SetProperty(ref _updateKind, value); }
        }

        private int? _breifcaseID;

        public int? BriefcaseID
        {
            get { return _breifcaseID; }
            set { SetProperty(ref _breifcaseID, value); }
        }

        [Automation(CustomName = "ItemLocationRef")]
        public string PlaceRef
        {
            get { return _placeRef; }
            set { SetProperty(ref _placeRef, value); }
        }

        /// <summary>
        /// Not mapped, since it only aliases the ItemID column's field.
        /// </summary>
        [NotMapped]
        public int PrimaryID
        {
            get { return _itemID; }
            set { SetProperty(ref _itemID, value); }
        }

        private double? _cosLat;

        public double? CosLat
        {
            // Recomputed from CoordLatDD on every read when a latitude exists, for example 60
            // degrees gives 0.5; without one, the last stored value is returned, which may come
            // from an earlier latitude or the setter.
            get
            {
                if (CoordLatDD.HasValue)
                    _cosLat = Math.Cos(CoordLatDD.Value * Math.PI / 180.0);
                return _cosLat;
            }
            // A value written here is replaced by the next read whenever a latitude is present.
            set { SetProperty(ref _cosLat, value); }
        }

        private double? _sinLat;

        public double? SinLat
        {
            // Same rule as CosLat: 30 degrees gives 0.5.
            get
            {

                if (CoordLatDD.HasValue)
                    _sinLat = Math.Sin(CoordLatDD.Value * Math.PI / 180.0);
                return _sinLat;
            }
            set { SetProperty(ref _sinLat, value); }
        }

        private double? _cosLong;

        public double? CosLong
        {
            // Same rule, driven by CoordLongDD instead of the latitude.
            get
            {

                if (CoordLongDD.HasValue)
                    _cosLong = Math.Cos(CoordLongDD.Value * Math.PI / 180.0);
                return _cosLong;
            }
            set { SetProperty(ref _cosLong, value); }
        }

        private double? _sinLong;

        public double? SinLong
        {
            // Same rule as CosLong, using sine.
            get
            {

                if (CoordLongDD.HasValue)
                    _sinLong = Math.Sin(CoordLongDD.Value * Math.PI / 180.0);
                return _sinLong;
            }
            set { SetProperty(ref _sinLong, value); }
        }



        private SelfPopulatedProperty _placeRefSpl = new SelfPopulatedProperty();
        private SelfPopulatedProperty _placeSubRefSpl = new SelfPopulatedProperty();
        private SelfPopulatedProperty _specimenCountSpl = new SelfPopulatedProperty();

        private SelfPopulatedProperty _propEnvironmentSpl = new SelfPopulatedProperty();
        private SelfPopulatedProperty _PropTreatmentSpl = new SelfPopulatedProperty();
        private SelfPopulatedProperty _PropMediumSpl = new SelfPopulatedProperty();
        private SelfPopulatedProperty _propContainerSpl = new SelfPopulatedProperty();
        private SelfPopulatedProperty _PropMaterialSpl = new SelfPopulatedProperty();
        private SelfPopulatedProperty _PropFailureSpl = new SelfPopulatedProperty();

        private CollLocation _place;
        private ItemStatus _status;
        private Personnel _statusPersonnel;
        private bool _selected;

        /// <summary>
        /// Both coordinates must be present; a latitude without a longitude counts as none.
        /// </summary>
        public bool HasCoordinates()
        {
            return (CoordLatDD.HasValue && CoordLongDD.HasValue);
        }

        /// <summary>
        /// Does nothing unless both coordinates exist, so one-sided coordinates leave the stored
        /// terms untouched.
        /// </summary>
        public void AssignDerivedCoordinates()
        {
            if (!HasCoordinates())
                return;

            // Writes go through the setters so each term is stored and passed to SetProperty; the
            // getters would yield the same numbers on read.
            CosLat = Math.Cos(CoordLatDD.Value * Math.PI / 180.0);
            SinLat = Math.Sin(CoordLatDD.Value * Math.PI / 180.0);
            CosLong = Math.Cos(CoordLongDD.Value * Math.PI / 180.0);
            SinLong = Math.Sin(CoordLongDD.Value * Math.PI / 180.0);
        }

        [NotMapped]
        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value, false); }
        }

        private Restriction _restriction;

        /// <summary>
        /// MemberwiseClone makes the shallow copy first, then the helper copies the properties from
        /// this instance onto it.
        /// </summary>
        public CollItem Clone()
        {
            var obj = (CollItem)this.MemberwiseClone();
            CloneAssignHelper<CollItem>.CloneObjectProperties(this, obj);
            return obj;
        }

        public void Assign(CollItem other)
        {
            // Copies from other into this instance, the reverse direction of Clone.
            CloneAssignHelper<CollItem>.Assign(other, this);
        }


        [NotMapped]
        public override bool IsChanged
        {
            get
            {
                if (this.StatusDate != null && this.StatusDate.IsChanged)
                    return true;

                return base.IsChanged;
            }
        }

        /// <summary>
        /// Not mapped, and separate from the nullable UpdateKind that IsNew reads.
        /// </summary>
        [NotMapped]
        public UpdateKind TrackingInfo { get; set; }

        public bool IsUploadedNewItem()
        {
            // A Locked update kind is what marks an item as uploaded and new.
            return (this.UpdateKind == TellaZo.DataLayer.UpdateKind.Locked);
        }

        public bool IsNew()
        {
            // True for Insert or Locked; any other kind, or null, is not new.
            return (this.UpdateKind == TellaZo.DataLayer.UpdateKind.Insert) || this.IsUploadedNewItem();
        }

        private string _comment;
    }



}
