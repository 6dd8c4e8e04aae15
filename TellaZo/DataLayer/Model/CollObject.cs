/*
 * Holds one accession and its current items as an editable model whose change state follows
 * SetProperty: a setter given a value equal to the stored one does nothing, otherwise it stores
 * the value, sets IsChanged unless SuspendChangeTracking.IsActive, and raises PropertyChanged with
 * the property's name. AccPublish, TaxPublish and CollItems are plain properties, so assigning
 * them, or adding to or removing from CollItems, neither raises PropertyChanged on the accession
 * nor marks it changed. AcceptChanges, inherited unchanged, clears only the accession's own flag
 * and leaves CollItems untouched. Repositories reach the items through DetailCount and Details.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TellaZo.DataLayer2.Utils;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// An accession (table CollObject) with its current items in CollItems. Setters go through
    /// SetProperty, so edits raise PropertyChanged and mark the accession changed. Its one detail
    /// list is CollItems, so repositories write the items together with the accession.
    /// </summary>
    public class CollObject : NotifiedEntityBase
    {
        /// <summary>
        /// Backing fields of the columns; assigning one directly skips SetProperty, so no
        /// PropertyChanged is raised and IsChanged stays as it was.
        /// </summary>
        private int _objectID;
        private int _collID;
        private string _accYear;
        private int _accNo;
        private int? _accTypeID;
        private string _accNoFull;
        private int _taxonID;
        private int? _detTypeID;
        private int? _detLevelID;
        /// <summary>
        /// SetProperty compares StringDate values with EqualityComparer&lt;StringDate&gt;.Default,
        /// so whether an equal but separate instance counts as a change rests on that type's
        /// equality.
        /// </summary>
        private StringDate _detDate;
        private string _detPerson;
        private string _detComment;
        private int? _locID;
        private string _habitat;
        private string _aspect;
        private string _slope;
        private string _originName;
        private string _originRef;
        private string _collector;
        private string _collDate;
        private string _collDateEnd;
        private string _collNo;
        private string _collDescr;
        private int? _provenanceID;
        private int? _propHistID;
        private string _specCount;
        private int? _matTypeID;
        private int? _sexTypeID;
        private int? _restrictID;
        private string _comment;
        private string _accUuId;
        private string _regInit;
        /// <summary>
        /// Until set, RegDate and ModDate hold DateTime.MinValue, and the nullable fields hold
        /// null.
        /// </summary>
        private DateTime _regDate;
        private string _modInit;
        private DateTime _modDate;
        private UpdateKind? _updateKind;
        private int? _briefcaseID;

        /// <summary>
        /// [Key] marks ObjectID as the primary key for the data annotations mapping; assigning it
        /// the value it already has does nothing.
        /// </summary>
        [Key]
        public int ObjectID { get => _objectID; set => SetProperty(ref _objectID, value); }

        public int CollID { get => _collID; set => SetProperty(ref _collID, value); }
        public string AccYear { get => _accYear; set => SetProperty(ref _accYear, value); }
        public int AccNo { get => _accNo; set => SetProperty(ref _accNo, value); }
        public int? AccTypeID { get => _accTypeID; set => SetProperty(ref _accTypeID, value); }
        /// <summary>
        /// AccNoFull is stored on its own: setting AccYear or AccNo leaves it unchanged, and
        /// setting it changes neither.
        /// </summary>
        public string AccNoFull { get => _accNoFull; set => SetProperty(ref _accNoFull, value); }
        public int TaxonID { get => _taxonID; set => SetProperty(ref _taxonID, value); }
        public int? DetTypeID { get => _detTypeID; set => SetProperty(ref _detTypeID, value); }
        public int? DetLevelID { get => _detLevelID; set => SetProperty(ref _detLevelID, value); }
        public StringDate DetDate { get => _detDate; set => SetProperty(ref _detDate, value); }
        public string DetPerson { get => _detPerson; set => SetProperty(ref _detPerson, value); }
        public string DetComment { get => _detComment; set => SetProperty(ref _detComment, value); }
        public int? LocID { get => _locID; set => SetProperty(ref _locID, value); }
        public string Habitat { get => _habitat; set => SetProperty(ref _habitat, value); }
        public string Aspect { get => _aspect; set => SetProperty(ref _aspect, value); }
        public string Slope { get => _slope; set => SetProperty(ref _slope, value); }
        public string OriginName { get => _originName; set => SetProperty(ref _originName, value); }
        public string OriginRef { get => _originRef; set => SetProperty(ref _originRef, value); }
        public string Collector { get => _collector; set => SetProperty(ref _collector, value); }

        /// <summary>
        /// Collection date as an Iris date string; with CollDateEnd it spans a period.
        /// </summary>
        public string CollDate { get => _collDate; set => SetProperty(ref _collDate, value); }
        /// <summary>
        /// Nothing here checks CollDateEnd against CollDate; both are kept as given.
        /// </summary>
        public string CollDateEnd { get => _collDateEnd; set => SetProperty(ref _collDateEnd, value); }

        public string CollNo { get => _collNo; set => SetProperty(ref _collNo, value); }
        public string CollDescr { get => _collDescr; set => SetProperty(ref _collDescr, value); }
        public int? ProvenanceID { get => _provenanceID; set => SetProperty(ref _provenanceID, value); }
        public int? PropHistID { get => _propHistID; set => SetProperty(ref _propHistID, value); }
        public string SpecCount { get => _specCount; set => SetProperty(ref _specCount, value); }
        public int? MatTypeID { get => _matTypeID; set => SetProperty(ref _matTypeID, value); }
        public int? SexTypeID { get => _sexTypeID; set => SetProperty(ref _sexTypeID, value); }
        public int? RestrictID { get => _restrictID; set => SetProperty(ref _restrictID, value); }
        public string Comment { get => _comment; set => SetProperty(ref _comment, value); }
        public string AccUuId { get => _accUuId; set => SetProperty(ref _accUuId, value); }
        public string RegInit { get => _regInit; set => SetProperty(ref _regInit, value); }
        public DateTime RegDate { get => _regDate; set => SetProperty(ref _regDate, value); }
        public string ModInit { get => _modInit; set => SetProperty(ref _modInit, value); }
        /// <summary>
        /// Setting ModDate marks the accession changed like any other column; no setter here
        /// updates ModDate or ModInit by itself.
        /// </summary>
        public DateTime ModDate { get => _modDate; set => SetProperty(ref _modDate, value); }

        /// <summary>
        /// UpdateKind and BriefcaseID exist in handheld files only; both stay null when unset.
        /// </summary>
        public UpdateKind? UpdateKind { get => _updateKind; set => SetProperty(ref _updateKind, value); }
        /// <summary>
        /// Nullable here, while Briefcase.BriefcaseID is a plain int.
        /// </summary>
        public int? BriefcaseID { get => _briefcaseID; set => SetProperty(ref _briefcaseID, value); }

        /// <summary>
        /// Publish restriction of the accession and of its taxon, as read with a briefcase; null
        /// when the query did not read them.
        /// </summary>
        [NotMapped]
        public RestrictType? AccPublish { get; set; }

        /// <summary>
        /// [NotMapped] keeps both publish values out of the mapped columns.
        /// </summary>
        [NotMapped]
        public RestrictType? TaxPublish { get; set; }

        /// <summary>
        /// Starts empty rather than null, so Details(0) and loops over the items never see null
        /// unless a caller assigns null.
        /// </summary>
        public ObservableCollection<CollItem> CollItems { get; set; } = new ObservableCollection<CollItem>();

        /// <summary>
        /// Details(0) is CollItems.
        /// </summary>
        public override int DetailCount { get => 1; }

        /// <summary>
        /// Returns the CollItems instance itself for index 0 and null for every other index,
        /// negative ones included, so callers loop only while i is below DetailCount.
        /// </summary>
        public override IReadOnlyList<EntityBase> Details(int i)
        {
            return i == 0 ? CollItems : null;
        }
    }
}
