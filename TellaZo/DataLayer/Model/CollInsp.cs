/*
 * Stores one inspection entry as a change-notifying entity, with its persisted scalar columns held
 * beside display-side Codelist and EnumNameValuePair objects. Each EnumNameValuePair setter also
 * writes the nullable enum property paired with it. The three risk setters then recompute
 * RiskScore as the sum of their enum numbers. Stem diameter and girth are linked by a factor of
 * 3.14, and each setter rewrites the other under a guard flag. SyncDbProperties copies each
 * Codelist reference's CodeID into its ID property, and Apply runs that sync before copying every
 * writable public property from another instance.
 */
using TellaZo.DataLayer2;
using TellaZo.DataLayer.Helpers;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;

#nullable enable

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// Properties with a backing field write it through SetProperty from NotifiedEntityBase. The
    /// auto-properties (the Codelist IDs, the plain enum columns and TrackingInfo) assign directly
    /// and do not call SetProperty.
    /// </summary>
    public class CollInsp : NotifiedEntityBase, IBriefcaseData, IRecordedByInfo, IModifiedByInfo
    {
        private int _inspID;
        private int _eventID;

        private EventEntryKind _entryKind;
        private string? _entryName;
        private int _objectID;
        private int _itemID;
        private EventEntryStatus _entryStatus;
        private string? _entryStatusDate;
        private string? _entryInfo1;
        private string? _entryInfo2;
        
        private string? _inspDate;
        /// <summary>
        /// The ForeignKey attributes on these fields name the ID property that holds the key for
        /// the reference. AgeClass carries its attribute on the property instead.
        /// </summary>
        [ForeignKey("OverallCondID")]
        private Codelist? _overallCond;
        [ForeignKey("OverallValueID")]
        private Codelist? _overallValue;
        private Codelist? _ageClass;
        [ForeignKey("LifeTimeID")]
        private Codelist? _lifeTime;
        private EnumNameValuePair? _physCondObj;
        private EnumNameValuePair? _structCondObj;
        private string? _workTypeIDs;
        private EnumNameValuePair? _workPriorityObj;
        private EnumNameValuePair? _safetyRiskObj;
        private EnumNameValuePair? _riskOfDamageObj;
        private EnumNameValuePair? _riskTargetOccupancyObj;
        private string? _management;
        private EnumNameValuePair? _rootDamageObj;
        private EnumNameValuePair? _stemDamageObj;
        private EnumNameValuePair? _branchDamageObj;
        private EnumNameValuePair? _decayDamageObj;
        private EnumNameValuePair? _diseaseDamageObj;
        private EnumNameValuePair? _pestDamageObj;
        private decimal? _height;
        private int? _trunks;
        private decimal? _stemDiam;
        private decimal? _stemGirth;
        /// <summary>
        /// Reentrancy guard shared by StemDiam and StemGirth. While it is true, writes to either
        /// property are ignored, so the derived value written by one setter is not fed back into
        /// the other.
        /// </summary>
        private bool _calculatingGirthOrDiam = false;
        private decimal? _crownN;
        private decimal? _crownS;
        private decimal? _crownE;
        private decimal? _crownW;
        /// <summary>
        /// Written by UpdateRiskScore whenever a risk pair changes, but RiskScore is also publicly
        /// settable, so it can hold a value that is not the sum.
        /// </summary>
        private int? _riskScore;
        private string? _riskComment;
        private string? _comment;
        private string? _regInit;
        private DateTime _regDate;
        private string? _modInit;
        private DateTime _modDate;

        private short? _sortseq;
        private UpdateKind? _updateKind;
        private int? _breifcaseID;

        private bool _isEnabled;

        [Key]
        public int InspID 
        {
            get => _inspID;
            set => SetProperty(ref _inspID, value);
        }

        public int EventID
        {
            get => _eventID;
            set => SetProperty(ref _eventID, value);
        }

        public EventEntryKind EntryKind
        {
            get => _entryKind;
            set => SetProperty(ref _entryKind, value);
        }
        public string? EntryName
        {
            get => _entryName;
            set => SetProperty(ref _entryName, value);
        }
        public int ObjectID 
        {
            get => _objectID;
            set => SetProperty(ref _objectID, value);
        }
        public int ItemID 
        {
            get => _itemID;
            set => SetProperty(ref _itemID, value);
        }
        public EventEntryStatus EntryStatus
        {
            get => _entryStatus;
            set => SetProperty(ref _entryStatus, value);
        }
        public string? EntryStatusDate
        {
            get => _entryStatusDate;
            set => SetProperty(ref _entryStatusDate, value);
        }
        public string? EntryInfo1
        {
            get => _entryInfo1;
            set => SetProperty(ref _entryInfo1, value);
        }
        public string? EntryInfo2
        {
            get => _entryInfo2;
            set => SetProperty(ref _entryInfo2, value);
        }

        /// <summary>
        /// Kept as text; nothing in this class parses or validates the date.
        /// </summary>
        public string? InspDate 
        {
            get => _inspDate;
            set => SetProperty(ref _inspDate, value);
        }

        /// <summary>
        /// Setting OverallCond does not update this ID. It only follows the reference when
        /// SyncDbProperties runs, which copies OverallCond's CodeID here, or null when OverallCond
        /// is null. The same applies to the other three ID properties.
        /// </summary>
        public int? OverallCondID { get; set; }

        public Codelist? OverallCond
        {
            get => _overallCond;
            set => SetProperty(ref _overallCond, value);
        }

        public int? OverallValueID { get; set; }

        public Codelist? OverallValue
        {
            get => _overallValue;
            set => SetProperty(ref _overallValue, value);
        }

        public int? AgeClassID { get; set; }

        [ForeignKey("AgeClassID")]
        public Codelist? AgeClass
        {
            get => _ageClass;
            set => SetProperty(ref _ageClass, value);
        }

        public int? LifeTimeID { get; set; }

        public Codelist? LifeTime
        {
            get => _lifeTime;
            set => SetProperty(ref _lifeTime, value);
        }

        /// <summary>
        /// Holds the enum value kept with the record, while PhysCondObj is NotMapped. Assigning
        /// this directly does not change PhysCondObj, so the two stay consistent only when writes
        /// go through the Obj setter.
        /// </summary>
        public InspConditionType? PhysCond { get; set; }

        [Automation(CustomName = "PhysCond")]
        [NotMapped]
        public EnumNameValuePair? PhysCondObj
        {
            get => _physCondObj;
            set
            {
                SetProperty(ref _physCondObj, value);
                // A null pair clears the enum. Otherwise the pair's number is cast to the enum,
                // and that cast does not check whether the number is a defined member. The other
                // Obj setters below follow the same rule.
                if (value is null)
                    PhysCond = null;
                else
                    PhysCond = (InspConditionType)value.Value;
            }
        }

        public InspConditionType? StructCond { get; set; }

        [Automation(CustomName = "StructCond")]
        [NotMapped]
        public EnumNameValuePair? StructCondObj
        {
            get => _structCondObj;
            set
            {
                SetProperty(ref _structCondObj, value);
                if (value is null)
                    StructCond = null;
                else
                    StructCond = (InspConditionType)value.Value;
            }
        }

        public string? WorkTypeIDs 
        {
            get => _workTypeIDs;
            set => SetProperty(ref _workTypeIDs, value);
        }

        /// <summary>
        /// Filled only through WorkPriorityObj's setter in this class.
        /// </summary>
        public EventPriority? WorkPriority { get; set; }

        [Automation(CustomName = "WorkPriority")]
        [NotMapped]
        public EnumNameValuePair? WorkPriorityObj
        {
            get => _workPriorityObj;
            set
            {
                SetProperty(ref _workPriorityObj, value);
                if (value is null)
                    WorkPriority = null;
                else
                    WorkPriority = (EventPriority)value.Value;
            }
        }

        /// <summary>
        /// Assigning SafetyRisk, RiskOfDamage or RiskTargetOccupancy directly leaves RiskScore
        /// unchanged. Only their Obj setters call UpdateRiskScore.
        /// </summary>
        public InspRiskType? SafetyRisk { get; set; }
        
        [Automation(CustomName = "SafetyRisk")]
        [NotMapped]        
        public EnumNameValuePair? SafetyRiskObj
        {
            get => _safetyRiskObj;
            set
            {
                SetProperty(ref _safetyRiskObj, value);
                if (value is null)
                    SafetyRisk = null;
                else
                    SafetyRisk = (InspRiskType)value.Value;

                // Runs after the enum is written, so the sum already includes the new value.
                UpdateRiskScore();
            }
        }

        public RiskOfDamage? RiskOfDamage { get; set; }

        [Automation(CustomName = "RiskOfDamage")]
        [NotMapped]        
        public EnumNameValuePair? RiskOfDamageObj
        {
            get => _riskOfDamageObj;
            set
            {
                SetProperty(ref _riskOfDamageObj, value);
                if (value is null)
                    RiskOfDamage = null;
                else
                    RiskOfDamage = (RiskOfDamage)value.Value;

                // Same recompute as in SafetyRiskObj, so a change to any of the three risk inputs
                // refreshes the total.
                UpdateRiskScore();
            }
        }

        public RiskTargetOccupancy? RiskTargetOccupancy { get; set; }
        
        [Automation(CustomName = "RiskTargetOccupancy")]
        [NotMapped]        
        public EnumNameValuePair? RiskTargetOccupancyObj
        {
            get => _riskTargetOccupancyObj;
            set
            {
                SetProperty(ref _riskTargetOccupancyObj, value);
                if (value is null)
                    RiskTargetOccupancy = null;
                else
                    RiskTargetOccupancy = (RiskTargetOccupancy)value.Value;

                UpdateRiskScore();
            }
        }

        /// <summary>
        /// Adds the integer values of the three risk enums, counting a null as 0. For example,
        /// SafetyRisk 2, RiskOfDamage 3 and RiskTargetOccupancy null give 2 + 3 + 0 = 5. If all
        /// three are null the score is 0, not null.
        /// </summary>
        private void UpdateRiskScore()
        {
            var safetyRiskValue = (SafetyRisk.HasValue ? (int)SafetyRisk.Value : 0);
            var roDValue = (RiskOfDamage.HasValue ? (int)RiskOfDamage.Value : 0);
            var rtoValue = (RiskTargetOccupancy.HasValue ? (int)RiskTargetOccupancy.Value : 0);

            // Goes through the RiskScore property, so the change is passed to SetProperty like any
            // other edit.
            RiskScore = safetyRiskValue + roDValue + rtoValue;
        }

        public string? Management
        {
            get => _management;
            set => SetProperty(ref _management, value);
        }

        /// <summary>
        /// The six damage pairs (root, stem, branch, decay, disease and pest) all follow the
        /// PhysCond pattern. Each plain enum is mapped, and it is set only from its Obj setter
        /// here.
        /// </summary>
        public InspDamageType? RootDamage {get; set;}

        [Automation(CustomName = "RootDamage")]
        [NotMapped]
        public EnumNameValuePair? RootDamageObj
        {
            get => _rootDamageObj;
            set
            {
                SetProperty(ref _rootDamageObj, value);
                if (value is null)
                    RootDamage = null;
                else
                    RootDamage = (InspDamageType)value.Value;
            }
        }

        public InspDamageType? StemDamage {get; set;}

        [Automation(CustomName = "StemDamageObj")]
        [NotMapped]
        public EnumNameValuePair? StemDamageObj
        {
            get => _stemDamageObj;
            set
            {
                SetProperty(ref _stemDamageObj, value);
                if (value is null)
                    StemDamage = null;
                else
                    StemDamage = (InspDamageType)value.Value;
            }
        }

        public InspDamageType? BranchDamage {get; set;}

        [Automation(CustomName = "BranchDamageObj")]
        [NotMapped]
        public EnumNameValuePair? BranchDamageObj
        {
            get => _branchDamageObj;
            set
            {
                SetProperty(ref _branchDamageObj, value);
                if (value is null)
                    BranchDamage = null;
                else
                    BranchDamage = (InspDamageType)value.Value;
            }
        }

        public InspDamageType? DecayDamage {get; set;}

        [Automation(CustomName = "DecayDamageObj")]
        [NotMapped]
        public EnumNameValuePair? DecayDamageObj
        {
            get => _decayDamageObj;
            set
            {
                SetProperty(ref _decayDamageObj, value);
                if (value is null)
                    DecayDamage = null;
                else
                    DecayDamage = (InspDamageType)value.Value;
            }
        }

        public InspDamageType? DiseaseDamage {get; set;}

        [Automation(CustomName = "DiseaseDamageObj")]
        [NotMapped]
        public EnumNameValuePair? DiseaseDamageObj
        {
            get => _diseaseDamageObj;
            set
            {
                SetProperty(ref _diseaseDamageObj, value);
                if (value is null)
                    DiseaseDamage = null;
                else
                    DiseaseDamage = (InspDamageType)value.Value;
            }
        }

        public InspDamageType? PestDamage {get; set;}

        [Automation(CustomName = "PestDamageObj")]
        [NotMapped]
        public EnumNameValuePair? PestDamageObj
        {
            get => _pestDamageObj;
            set
            {
                SetProperty(ref _pestDamageObj, value);
                if (value is null)
                    PestDamage = null;
                else
                    PestDamage = (InspDamageType)value.Value;
            }
        }

        /// <summary>
        /// Setting the diameter also derives the girth as diameter × 3.14, rounded to two decimals.
        /// A null diameter clears the girth.
        /// </summary>
        public decimal? StemDiam
        {
            get => _stemDiam;
            set
            {
                // Returns without storing anything when StemGirth is already mid-update, so the
                // girth-derived diameter is the only write that takes effect.
                if (_calculatingGirthOrDiam)
                    return;

                SetProperty(ref _stemDiam, value);

                // The derived girth is written to the backing field through SetProperty rather
                // than through StemGirth, and the flag stays set until that write completes.
                _calculatingGirthOrDiam = true;
                if (value is null)
                    SetProperty(ref _stemGirth, null);
                else
                {
                    // For example, a diameter of 10 gives 10 × 3.14 = 31.40. Math.Round on decimal
                    // rounds halves to even by default.
                    var girth = Math.Round(value.Value * (decimal)3.14, 2);
                    SetProperty(ref _stemGirth, girth);
                }
                _calculatingGirthOrDiam = false;
            }
        }

        /// <summary>
        /// Mirror of StemDiam: setting the girth derives the diameter as girth ÷ 3.14, rounded to
        /// two decimals, and null clears the diameter.
        /// </summary>
        public decimal? StemGirth
        {
            get => _stemGirth;
            set
            {
                if (_calculatingGirthOrDiam)
                    return;
                
                SetProperty(ref _stemGirth, value);

                _calculatingGirthOrDiam = true;                
                if (value is null)
                    SetProperty(ref _stemDiam, null);
                else
                {
                    // For example, a girth of 10 gives 10 ÷ 3.14 = 3.1847…, rounded to 3.18.
                    // Setting StemDiam to 3.18 would then give a girth of 9.99, so a round trip
                    // need not return the starting value.
                    var calcDiam = Math.Round(value.Value / (decimal)3.14, 2);
                    SetProperty(ref _stemDiam, calcDiam);
                }
                _calculatingGirthOrDiam = false;
            }
        }

        public decimal? Height 
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }

        public int? Trunks 
        {
            get => _trunks;
            set => SetProperty(ref _trunks, value);
        }

        public decimal? CrownN 
        {
            get => _crownN;
            set => SetProperty(ref _crownN, value);
        }
        
        public decimal? CrownS 
        {
            get => _crownS;
            set => SetProperty(ref _crownS, value);
        }
        
        public decimal? CrownE 
        {
            get => _crownE;
            set => SetProperty(ref _crownE, value);
        }
        
        public decimal? CrownW 
        {
            get => _crownW;
            set => SetProperty(ref _crownW, value);
        }

        public string? Comment 
        {
            get => _comment;
            set  => SetProperty(ref _comment, value);
        }
        
        public string? RegInit 
        {
            get => _regInit;
            set => SetProperty(ref _regInit, value);
        }
        
        public DateTime RegDate 
        {
            get => _regDate; 
            set => SetProperty(ref _regDate, value);
        }

        public string? ModInit 
        {
            get => _modInit;
             set => SetProperty(ref _modInit, value);
        }
        
        public DateTime ModDate 
        {
            get => _modDate;
            set => SetProperty(ref _modDate, value);
        }

        public short? Sortseq 
        {
            get => _sortseq;
            set => SetProperty(ref _sortseq, value);
        }

        /// <summary>
        /// Derived by UpdateRiskScore but also copied as-is by Apply, so its final value depends on
        /// whether it is written before or after the risk Obj properties.
        /// </summary>
        public int? RiskScore 
        { 
            get => _riskScore;
            set => SetProperty(ref _riskScore, value);
        }
        
        public string? RiskComment 
        {
            get => _riskComment;
            set => SetProperty(ref _riskComment, value);
        }

        public UpdateKind? UpdateKind
        {
            get => _updateKind;
            set => SetProperty(ref _updateKind, value);
        }

        /// <summary>
        /// Backed by _breifcaseID; the field name differs in spelling from the property.
        /// </summary>
        public int? BriefcaseID
        {
            get => _breifcaseID;
            set => SetProperty(ref _breifcaseID, value);
        }

        /// <summary>
        /// Second name for InspID: both read and write the same _inspID field, so setting either
        /// changes both.
        /// </summary>
        [NotMapped]
        public int PrimaryID
        {
            get => _inspID;
            set => SetProperty(ref _inspID, value);
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy whose reference members still point at this
        /// instance's objects. The copy and the source are then passed to CloneAssignHelper, and
        /// the copy is returned.
        /// </summary>
        public CollInsp Clone()
        {
            var clonedObj = (CollInsp)this.MemberwiseClone();
            CloneAssignHelper<CollInsp>.CloneObjectProperties(this, clonedObj);
            return clonedObj;
        }

        //Corrects EnumeratedValuePair-typed automation property with its corresponding 
        //actual value property to avoid different values issue 
        //previously formed by objects referencing each other: when one has changed, it also updated
        //the other, so this method syncs both.
        public void SyncDbProperties()
        {
            // Reflection over the public properties of CollInsp. For each Codelist-typed property,
            // it looks up the property with the same name plus "ID".
            var myInspTypeProps = typeof(CollInsp).GetProperties();
            foreach (var codeListType in myInspTypeProps.Where(p => p.PropertyType == typeof(Codelist)))
            {
                // Matches OverallCond→OverallCondID, OverallValue→OverallValueID,
                // AgeClass→AgeClassID and LifeTime→LifeTimeID. A Codelist property without such a
                // partner is skipped.
                var codeListIdProp = myInspTypeProps.FirstOrDefault(p => p.Name == codeListType.Name + "ID");
                if(codeListIdProp == null) continue;

                var codeListValue = (Codelist?)codeListType.GetValue(this);
                // For example, if AgeClass holds a Codelist with CodeID 4, AgeClassID becomes 4.
                // If AgeClass is null, AgeClassID becomes null.
                codeListIdProp.SetValue(this, codeListValue?.CodeID);
            }

            foreach (var enumVpType in myInspTypeProps.Where(p => p.PropertyType == typeof(EnumNameValuePair)))
            {
                var enumNonObjProp = myInspTypeProps.FirstOrDefault(p => p.Name == enumVpType.Name.Substring(enumVpType.Name.Length-3));
                if(enumNonObjProp == null) continue;

                var enumNonObjvalue = (EnumNameValuePair?)enumVpType.GetValue(this);
                enumNonObjProp.SetValue(this, enumNonObjvalue?.Value);
            }
        }

        /// <summary>
        /// Overwrites this instance with the values of item. A null item makes the reflective
        /// GetValue throw, because the properties are instance properties.
        /// </summary>
        public void Apply(CollInsp item)
        {
            // Sync runs on this instance, not on item, and before the copy. Any ID it sets is then
            // replaced by item's own ID value in the loop below.
            SyncDbProperties();

            // GetProperties does not promise declaration order, so setters with side effects fire
            // in an unspecified order. Between StemDiam and StemGirth, the one written last
            // decides both values. Between an Obj pair and its plain enum, or between the risk
            // pairs and RiskScore, the later write wins.
            var myInspTypeProps = typeof(CollInsp).GetProperties();
            foreach (var iProp in myInspTypeProps)
            {
                // Skips getter-only properties. Every property declared here has a setter,
                // including PrimaryID, TrackingInfo and IsEnabled.
                if (!iProp.CanWrite) continue;
                iProp.SetValue(this, iProp.GetValue(item, null), null);
            }
        }

        /// <summary>
        /// Not mapped and separate from the nullable UpdateKind property; it is a plain
        /// auto-property that does not call SetProperty.
        /// </summary>
        [NotMapped]
        public UpdateKind TrackingInfo { get; set; }

        [NotMapped]
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }        
        
        /// <summary>
        /// Compares InspID only, so two records that both still have InspID 0 count as equal even
        /// if every other field differs. A null argument returns false.
        /// </summary>
        public bool Equals(CollInsp? other)
        {
            if (other is null)
                return false;

            return other.InspID == this.InspID;
        }        
    }
}
