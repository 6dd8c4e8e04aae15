/*
 * Defines a collection event with two child lists: event entries and inspection entries. Each
 * one-to-one field is stored through SetProperty. Children are added and removed through AddEntry,
 * RemoveEntry and ToggleEntry. A removed child that was not a pending insert is kept in a deleted
 * list so the removal can still be acted on later. IsChanged and AcceptChanges look through both
 * child lists before the event's own state, and Clone copies the event together with cloned
 * children.
 */
using TellaZo.DataLayer2;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TellaZo.DataLayer.Helpers;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// Parent entity whose children are exposed to generic code both as typed lists and through
    /// DetailCount and Details.
    /// </summary>
    public class CollEvent : NotifiedEntityBase, IBriefcaseData, IRecordedByInfo, IModifiedByInfo
    {
        /// <summary>
        /// Holds removed event entries whose TrackingInfo was not Insert; AddEntry takes an entry
        /// out again if it is re-added.
        /// </summary>
        [NotMapped]
        public List<CollEventEntry> DeletedEventEntries { get; private set; } = new List<CollEventEntry>();

        /// <summary>
        /// Inspection counterpart of DeletedEventEntries, filled by RemoveEntry(CollInsp) and
        /// emptied by AddEntry(CollInsp).
        /// </summary>
        [NotMapped]
        public List<CollInsp> DeletedInspectionEntries { get; private set; } = new List<CollInsp>();

        /// <summary>
        /// Matches the two indexes that Details answers.
        /// </summary>
        public override int DetailCount { get => 2; }

        /// <summary>
        /// Both child lists start non-null, so IsChanged, AcceptChanges and the entry methods can
        /// enumerate them without null checks.
        /// </summary>
        public CollEvent()
        {
            _eventEntries = new List<CollEventEntry>();
            _inspEntries = new List<CollInsp>();
        }

        /// <summary>
        /// Returns the live child lists rather than copies: index 0 gives event entries, 1 gives
        /// inspection entries, and any other index, such as 2 or -1, gives null.
        /// </summary>
        public override IReadOnlyList<EntityBase> Details(int i)
        {
            switch (i)
            {
                case 0: return _eventEntries;
                case 1: return _inspEntries;
            }
            return null;
        }

        private int _eventID;
        [Key]
        public int EventID
        {
            get { return _eventID; }
            set { SetProperty(ref _eventID, value); }
        }
        private EventKind _eventKind;
        public EventKind EventKind
        {
            get { return _eventKind; }
            set { SetProperty(ref _eventKind, value); }
        }
        private int _eventNo;
        public int EventNo
        {
            get { return _eventNo; }
            set { SetProperty(ref _eventNo, value); }
        }
        private string _eventName;
        public string EventName
        {
            get { return _eventName; }
            set { SetProperty(ref _eventName, value); }
        }
        private string _eventNameFull;
        public string EventNameFull
        {
            get { return _eventNameFull; }
            set { SetProperty(ref _eventNameFull, value); }
        }
        private int? _eventTypeID;
        public int? EventTypeID
        {
            get { return _eventTypeID; }
            set { SetProperty(ref _eventTypeID, value); }
        }
        private Codelist _eventTypeCl;
        /// <summary>
        /// Not stored itself; setting it also writes the stored EventTypeID.
        /// </summary>
        [NotMapped]
        public Codelist EventTypeCl
        {
            get { return _eventTypeCl; }
            // A null code list also clears EventTypeID to null, so the two stay in step.
            set { SetProperty(ref _eventTypeCl, value); EventTypeID = value?.CodeID; }
        }
        private EventStatus _eventStatus;
        public EventStatus EventStatus
        {
            get { return _eventStatus; }
            set { SetProperty(ref _eventStatus, value); }
        }
        private string _eventStatusDate;
        public string EventStatusDate
        {
            get { return _eventStatusDate; }
            set { SetProperty(ref _eventStatusDate, value); }
        }
        private EventEntryKind _eventEntryKind;
        public EventEntryKind EventEntryKind
        {
            get { return _eventEntryKind; }
            set { SetProperty(ref _eventEntryKind, value); }
        }
        private string _descr;
        public string Descr
        {
            get { return _descr; }
            set { SetProperty(ref _descr, value); }
        }
        /// <summary>
        /// Auto-property without SetProperty; PriorityObj is the notifying way to set it.
        /// </summary>
        public EventPriority? Priority { get; set; }
        private EnumNameValuePair _priorityObj;
        [Automation(CustomName = "PriorityObj")]
        [NotMapped]
        public EnumNameValuePair PriorityObj
        {
            get { return _priorityObj; }
            // Casts the pair's integer Value straight to EventPriority, so a pair with Value 2
            // sets Priority to the enum member numbered 2; a null pair clears Priority.
            set { SetProperty(ref _priorityObj, value); if (value == null) Priority = null; else Priority = (EventPriority)value.Value; }
        }
        private string _ownerInit;
        public string OwnerInit
        {
            get { return _ownerInit; }
            set { SetProperty(ref _ownerInit, value); }
        }
        private decimal _expCost;
        public decimal ExpCost
        {
            get { return _expCost; }
            set { SetProperty(ref _expCost, value); }
        }
        private decimal _actCost;
        public decimal ActCost
        {
            get { return _actCost; }
            set { SetProperty(ref _actCost, value); }
        }
        private string _startDate;
        public string StartDate
        {
            get { return _startDate; }
            set { SetProperty(ref _startDate, value); }
        }
        private string _endDate;
        public string EndDate
        {
            get { return _endDate; }
            set { SetProperty(ref _endDate, value); }
        }
        private string _comment;
        public string Comment
        {
            get { return _comment; }
            set { SetProperty(ref _comment, value); }
        }
        private string _regInit;
        public string RegInit
        {
            get { return _regInit; }
            set { SetProperty(ref _regInit, value); }
        }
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
        /// <summary>
        /// Alias of EventID over the same _eventID field, so setting either changes both.
        /// </summary>
        [NotMapped]
        public int PrimaryID
        {
            get { return _eventID; }
            set { SetProperty(ref _eventID, value); }
        }

        private List<CollEventEntry> _eventEntries;
        public List<CollEventEntry> EventEntries
        {
            get => _eventEntries;
            // Assigning the same list does nothing, and assigning null installs an empty list,
            // which keeps the non-null rule set up by the constructor.
            set { if (_eventEntries == value) return; if (value == null) _eventEntries = new List<CollEventEntry>(); else _eventEntries = value; OnPropertyChanged(); }
        }

        private List<CollInsp> _inspEntries;

        public List<CollInsp> InspEntries
        {
            get => _inspEntries;
            // Same rule as EventEntries: the same reference does nothing, and null becomes an
            // empty list.
            set { if (_inspEntries == value) return; if (value == null) _inspEntries = new List<CollInsp>(); else _inspEntries = value; OnPropertyChanged(); }
        }

        public override string ToString()
        {
            return EventName;
        }

        [NotMapped]
        public string EventNameFullWithOwner { get { return EventNameFull + " (" + OwnerInit + ")"; } }

        /// <summary>
        /// An edit to any child counts as a change to the event, even if the event's own fields are
        /// untouched.
        /// </summary>
        public override bool IsChanged
        {
            get
            {
                if (EventEntries.Any(e => e.IsChanged))
                    return true;
                if (InspEntries.Any(e => e.IsChanged))
                    return true;
                return base.IsChanged;
            }
        }

        /// <summary>
        /// Children are accepted first, then the event itself, so afterwards IsChanged reads false
        /// for every part covered by base.IsChanged.
        /// </summary>
        public override void AcceptChanges()
        {
            foreach (var entry in EventEntries)
            {
                entry.AcceptChanges();
            }
            foreach (var entry in InspEntries)
            {
                entry.AcceptChanges();
            }
            base.AcceptChanges();
        }

        /// <summary>
        /// An entry whose TrackingInfo is Insert is only dropped from the list, so it does not
        /// enter DeletedEventEntries; any other entry is kept there. EntityChanged is called in
        /// both cases.
        /// </summary>
        public void RemoveEntry(CollEventEntry entry)
        {
            EventEntries.Remove(entry);
            if (entry.TrackingInfo != DataLayer.UpdateKind.Insert)
                DeletedEventEntries.Add(entry);
            EntityChanged();
        }

        /// <summary>
        /// Re-adding an entry takes it out of DeletedEventEntries, so the same entry is not in both
        /// the live and the deleted list.
        /// </summary>
        public void AddEntry(CollEventEntry entry)
        {
            EventEntries.Add(entry);
            if (DeletedEventEntries.Contains(entry))
                DeletedEventEntries.Remove(entry);
            EntityChanged();
        }

        /// <summary>
        /// Inspection counterpart of RemoveEntry: a pending insert is simply dropped, anything else
        /// goes to DeletedInspectionEntries.
        /// </summary>
        public void RemoveEntry(CollInsp entry)
        {
            InspEntries.Remove(entry);
            if (entry.TrackingInfo != DataLayer.UpdateKind.Insert)
                DeletedInspectionEntries.Add(entry);
            EntityChanged();
        }

        /// <summary>
        /// Inspection counterpart of AddEntry, undoing an earlier removal of the same entry.
        /// </summary>
        public void AddEntry(CollInsp entry)
        {
            InspEntries.Add(entry);
            if (DeletedInspectionEntries.Contains(entry))
                DeletedInspectionEntries.Remove(entry);
            EntityChanged();
        }

        public enum ToggleResultEnum { None, Removed, Added, Error }

        /// <summary>
        /// Matches on ItemID, ObjectId and EventID together, where two null IDs count as equal.
        /// </summary>
        public ToggleResultEnum ToggleEntry(CollEventEntry entry)
        {
            if (EventEntries.Any(e => e.ItemID == entry.ItemID && e.ObjectId == entry.ObjectId && e.EventID == entry.EventID))
            {
                var thisEntry = EventEntries.FirstOrDefault(e => e.ItemID == entry.ItemID && e.ObjectId == entry.ObjectId && e.EventID == entry.EventID);
                if (thisEntry != null)
                {
                    // Removes the entry already in the list, which may be a different instance
                    // from the argument.
                    RemoveEntry(thisEntry);
                    return ToggleResultEnum.Removed;
                }
            }
            else
            {
                // No match, so the argument itself is added. For example, toggling an entry with
                // ItemID 5, ObjectId null and EventID 9 adds it; toggling it a second time removes
                // it.
                AddEntry(entry);
                return ToggleResultEnum.Added; ;
            }
            return ToggleResultEnum.None;
        }

        /// <summary>
        /// Uses the same three-field key as ToggleEntry, so it answers whether a toggle would
        /// remove (true) or add (false).
        /// </summary>
        public bool ExistsEntry(CollEventEntry entry)
        {
            if (EventEntries.Any(e => e.ItemID == entry.ItemID && e.ObjectId == entry.ObjectId && e.EventID == entry.EventID))
            {
                var thisEntry = EventEntries.FirstOrDefault(e => e.ItemID == entry.ItemID && e.ObjectId == entry.ObjectId && e.EventID == entry.EventID);
                if (thisEntry != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The key for inspection entries is only ItemID and EventID, so two inspections that
        /// differ only in other fields count as the same entry.
        /// </summary>
        public ToggleResultEnum ToggleEntry(CollInsp entry)
        {
            if (InspEntries.Any(e => e.ItemID == entry.ItemID && e.EventID == entry.EventID))
            {
                var thisEntry = InspEntries.FirstOrDefault(e => e.ItemID == entry.ItemID && e.EventID == entry.EventID);
                if (thisEntry != null)
                {
                    RemoveEntry(thisEntry);
                    return ToggleResultEnum.Removed;
                }
            }
            else
            {
                AddEntry(entry);
                return ToggleResultEnum.Added; ;
            }
            return ToggleResultEnum.None;
        }

        /// <summary>
        /// Uses the same ItemID and EventID key as ToggleEntry(CollInsp).
        /// </summary>
        public bool ExistsEntry(CollInsp entry)
        {
            if (InspEntries.Any(e => e.ItemID == entry.ItemID && e.EventID == entry.EventID))
            {
                var thisEntry = InspEntries.FirstOrDefault(e => e.ItemID == entry.ItemID && e.EventID == entry.EventID);
                if (thisEntry != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// In-memory state that RemoveEntry reads on children; it is not the stored UpdateKind
        /// column.
        /// </summary>
        [NotMapped]
        public UpdateKind TrackingInfo { get; set; }

        /// <summary>
        /// Writes only the backing field: EventTypeID stays as it is and SetProperty is not called,
        /// unlike the EventTypeCl setter.
        /// </summary>
        public void SetEventTypeCl(Codelist eventType)
        {
            _eventTypeCl = eventType;
        }

        public CollEvent Clone()
        {
            // MemberwiseClone leaves the clone sharing this event's list objects, so each list is
            // replaced below.
            var cc = (CollEvent)MemberwiseClone();

            // A new list of child clones, so edits to the copy's inspections leave the original's
            // inspections unchanged.
            cc.InspEntries = new List<CollInsp>();
            foreach (var c in InspEntries)
            {
                cc.InspEntries.Add(c.Clone());
            }
            cc.EventEntries = new List<CollEventEntry>();
            foreach (var c in EventEntries)
            {
                cc.EventEntries.Add(c.Clone());
            }

            CloneAssignHelper<CollEvent>.CloneObjectProperties(this, cc);

            // The copy gets its own deleted lists holding the same entry references, so later
            // removals on either event stay separate.
            cc.DeletedEventEntries = new List<CollEventEntry>(DeletedEventEntries);
            cc.DeletedInspectionEntries = new List<CollInsp>(DeletedInspectionEntries);

            return cc;
        }

        [NotMapped]
        public bool Locked => EventID < 0 && UpdateKind == DataLayer.UpdateKind.Locked;

        [NotMapped]
        public bool IsNew => RegInit == null;

    }


    /// <summary>
    /// Child row of CollEvent, identified by EventEntryID, pointing back to its event through
    /// EventID.
    /// </summary>
    public class CollEventEntry : NotifiedEntityBase, IBriefcaseData, IRecordedByInfo, IModifiedByInfo
    {
        private int _eventEntryID;
        [Key]
        public int EventEntryID
        {
            get { return _eventEntryID; }
            set { SetProperty(ref _eventEntryID, value); }
        }
        private int _eventID;
        public int EventID
        {
            get { return _eventID; }
            set { SetProperty(ref _eventID, value); }
        }
        private EventEntryKind _entryKind;
        public EventEntryKind EntryKind
        {
            get { return _entryKind; }
            set { SetProperty(ref _entryKind, value); }
        }
        private string _entryName;
        public string EntryName
        {
            get { return _entryName; }
            set { SetProperty(ref _entryName, value); }
        }
        private int? _objectId;
        public int? ObjectId
        {
            get { return _objectId; }
            set { SetProperty(ref _objectId, value); }
        }
        private int? _itemID;
        public int? ItemID
        {
            get { return _itemID; }
            set { SetProperty(ref _itemID, value); }
        }
        private int? _taxonID;
        public int? TaxonID
        {
            get { return _taxonID; }
            set { SetProperty(ref _taxonID, value); }
        }
        private int? _placeID;
        public int? PlaceID
        {
            get { return _placeID; }
            set { SetProperty(ref _placeID, value); }
        }
        private EventEntryStatus? _entryStatus;
        public EventEntryStatus? EntryStatus
        {
            get { return _entryStatus; }
            set { SetProperty(ref _entryStatus, value); }
        }
        private string _entryStatusDate;
        public string EntryStatusDate
        {
            get { return _entryStatusDate; }
            set { SetProperty(ref _entryStatusDate, value); }
        }
        private string _entryInfo1;
        public string EntryInfo1
        {
            get { return _entryInfo1; }
            set { SetProperty(ref _entryInfo1, value); }
        }
        private string _entryInfo2;
        public string EntryInfo2
        {
            get { return _entryInfo2; }
            set { SetProperty(ref _entryInfo2, value); }
        }
        private string _comment;
        public string Comment
        {
            get { return _comment; }
            set { SetProperty(ref _comment, value); }
        }
        private byte[] _imageFull;
        public byte[] ImageFull
        {
            get { return _imageFull; }
            set { SetProperty(ref _imageFull, value); }
        }
        private short? _sortSeq;
        public short? SortSeq
        {
            get { return _sortSeq; }
            set { SetProperty(ref _sortSeq, value); }
        }
        private string _regInit;
        public string RegInit
        {
            get { return _regInit; }
            set { SetProperty(ref _regInit, value); }
        }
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
        /// <summary>
        /// Alias of EventEntryID over the same _eventEntryID field.
        /// </summary>
        [NotMapped]
        public int PrimaryID
        {
            get { return _eventEntryID; }
            set { SetProperty(ref _eventEntryID, value); }
        }

        /// <summary>
        /// MemberwiseClone first makes a shallow copy, then CloneObjectProperties is run on it.
        /// </summary>
        public CollEventEntry Clone()
        {
            var cc = (CollEventEntry)MemberwiseClone();
            CloneAssignHelper<CollEventEntry>.CloneObjectProperties(this, cc);
            return cc;
        }

        /// <summary>
        /// In-memory flag that CollEvent.RemoveEntry checks for Insert before keeping an entry as
        /// deleted.
        /// </summary>
        [NotMapped]
        public UpdateKind TrackingInfo { get; set; }

        /// <summary>
        /// Compares only EventEntryID, so two entries that both still have ID 0 count as equal
        /// whatever their other fields hold.
        /// </summary>
        public bool Equals(CollEventEntry other)
        {
            if (other == null) return false;
            return other.EventEntryID == EventEntryID;
        }
    }

}
