/*
 * Reads collection events together with their child rows and supplies the SQL that writes
 * CollEvent rows. The constructor registers the entry and inspection repositories as details,
 * lists the three table names and builds three SELECT texts once: event columns only, events LEFT
 * JOINed to CollEventEntry, and events LEFT JOINed to CollInsp. GetByID, GetInspectionByID and
 * FetchForBriefcase run the joined texts through Dapper multi-mapping, folding the flat rows into
 * one CollEvent per EventID with a dictionary that the map callback fills. SearchFor filters the
 * event-only text. Every read except SearchFor runs inside SuspendChangeTracking.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LorreLio.Repositories
{
    public class CollEventRepo : RepositoryBase
    {
        /// <summary>
        /// Event columns only, with no join, for reads that skip children. Like the other two texts
        /// it ends in a space, so a WHERE clause can be appended to it directly.
        /// </summary>
        private readonly string colleventSQL;
        /// <summary>
        /// Event columns followed by the CollEventEntry columns, which start at i.EventEntryID.
        /// </summary>
        private readonly string baseSQL;
        /// <summary>
        /// Event columns followed by the CollInsp columns, which start at i.InspID; the constructor
        /// picks which risk columns it reads, by domain and schema.
        /// </summary>
        private readonly string baseInspectionSQL;

        private const string collEventInsert = "INSERT INTO CollEvent" +
                "(EventID,EventKind,EventNo,EventName,EventNameFull, EventTypeID,EventStatus,EventStatusDate, EventEntryKind,Descr,Priority,OwnerInit,ExpCost,ActCost,StartDate,EndDate, Comment, RegInit,RegDate,ModInit,ModDate) " +
                " VALUES (@EventID, @EventKind, @EventNo, @EventName, @EventNameFull, @EventTypeID, @EventStatus, @EventStatusDate, @EventEntryKind, @Descr, @Priority, @OwnerInit, @ExpCost, @ActCost, @StartDate, @EndDate, @Comment, @RegInit, @RegDate, @ModInit, @ModDate)";

    	/// <summary>
    	/// Rewrites every column except EventID, RegInit and RegDate included.
    	/// </summary>
    	private const string collEventUpdate = "UPDATE CollEvent SET " +
            "EventKind = @EventKind,EventNo = @EventNo,EventName = @EventName,EventNameFull = @EventNameFull, EventTypeID = @EventTypeID,EventStatus = @EventStatus, EventStatusDate = @EventStatusDate, EventEntryKind = @EventEntryKind, Descr = @Descr, Priority = @Priority, OwnerInit = @OwnerInit, ExpCost = @ExpCost,ActCost = @ActCost,StartDate = @StartDate,EndDate = @EndDate,Comment = @Comment,  RegInit = @RegInit,RegDate = @RegDate,ModInit = @ModInit,ModDate = @ModDate " +
            "WHERE EventID = @EventID ";

        /// <summary>
        /// Removes the event row only; nothing here deletes its entries or inspections.
        /// </summary>
        private const string collEventDelete = "DELETE FROM CollEvent WHERE EventID = @EventID";
       
        public CollEventRepo(string _domainID) : base(_domainID)
        {
			// Both child repositories share this repository's domain.
			this.DetailRepositories.Add(new CollEventEntryRepo(_domainID));
			this.DetailRepositories.Add(new CollInspRepo(_domainID));

            if (this.ConnectionType == ConnectionType.SQLCompact)
            {
                // The texts below refer to these tables as {0}, {1} and {2} in the order added
                // here, so this order must not change.
                this.TableName.Add("CollEvent");
                this.TableName.Add("CollEventEntry");
                this.TableName.Add("CollInsp");

                colleventSQL = this.FormatWithTableNames("SELECT e.EventID, e.EventKind, e.EventNo, e.EventName, e.EventNameFull, e.EventTypeID, e.EventStatus, e.EventStatusDate, e.EventEntryKind, e.Descr, e.Priority, e.OwnerInit, e.ExpCost, e.ActCost, e.StartDate, e.EndDate, e.Comment, e.RegInit, e.RegDate, e.ModInit, e.ModDate FROM {0} e ");
                
                baseSQL = this.FormatWithTableNames("SELECT e.EventID, e.EventKind, e.EventNo, e.EventName, e.EventNameFull, e.EventTypeID, e.EventStatus, e.EventStatusDate, e.EventEntryKind, e.Descr, e.Priority, e.OwnerInit, e.ExpCost, e.ActCost, e.StartDate, e.EndDate, e.Comment, e.RegInit, e.RegDate, e.ModInit, e.ModDate, i.EventEntryID, i.EventID, i.EntryKind, i.EntryName, i.ObjectId, i.ItemID, i.TaxonID, i.PlaceID, i.EntryStatus, i.EntryStatusDate, i.EntryInfo1, i.EntryInfo2, i.Comment, i.SortSeq,  i.RegInit, i.RegDate, i.ModInit, i.ModDate FROM {0} e LEFT JOIN {1} i ON e.EventID = i.EventID ");
            }
            else
            {
                this.TableName.Add("CollEvent");
                this.TableName.Add("CollEventEntry");
                this.TableName.Add("CollInsp");

                colleventSQL = this.FormatWithTableNames("SELECT e.EventID, e.EventKind, e.EventNo, e.EventName, e.EventNameFull, e.EventTypeID, e.EventStatus, e.EventStatusDate, e.EventEntryKind, e.Descr, e.Priority, e.OwnerInit, e.ExpCost, e.ActCost, e.StartDate, e.EndDate, e.Comment, e.RegInit, e.RegDate, e.ModInit, e.ModDate FROM {0} e ");
                
                baseSQL = this.FormatWithTableNames("SELECT e.EventID, e.EventKind, e.EventNo, e.EventName, e.EventNameFull, e.EventTypeID, e.EventStatus, e.EventStatusDate, e.EventEntryKind, e.Descr, e.Priority, e.OwnerInit, e.ExpCost, e.ActCost, e.StartDate, e.EndDate, e.Comment, e.RegInit, e.RegDate, e.ModInit, e.ModDate, i.EventEntryID, i.EventID, i.EntryKind, i.EntryName, i.ObjectId, i.ItemID, i.TaxonID, i.PlaceID, i.EntryStatus, i.EntryStatusDate, i.EntryInfo1, i.EntryInfo2, i.Comment, i.SortSeq,  i.RegInit, i.RegDate, i.ModInit, i.ModDate FROM {0} e LEFT JOIN {1} i ON e.EventID = i.EventID ");
            }

            // Only the SERVER domain probes its CollInsp for the risk columns; a local file names
            // them as the properties do.
            if (_domainID == "SERVER")
            {
                // A count of 0 means dbo.CollInsp has no DamageRisk column, so the risk columns
                // are left out of the query. Otherwise they exist as DamageRisk and OccupancyRisk
                // and are aliased to the property names. The check runs while the repository is
                // being constructed, so the connection must be usable by then.
                var columnCount = Convert.ToInt32(this.Db.ExecuteScalar("SELECT COUNT(*) FROM sys.columns WHERE Name = N'DamageRisk' AND Object_ID = Object_ID(N'dbo.CollInsp')"));
                if (columnCount == 0)
                {
                    // Inspections read through this text get no values for the risk properties
                    // from the query.
                    baseInspectionSQL = this.FormatWithTableNames("SELECT e.EventID, e.EventKind, e.EventNo, e.EventName, e.EventNameFull, e.EventTypeID, e.EventStatus, e.EventStatusDate, e.EventEntryKind, e.Descr, e.Priority, e.OwnerInit, e.ExpCost, e.ActCost, e.StartDate, e.EndDate, e.Comment, e.RegInit, e.RegDate, e.ModInit, e.ModDate, i.InspID, i.EventID, i.EntryKind, i.EntryName, i.ObjectID, i.ItemID, i.EntryStatus, i.EntryStatusDate , i.EntryInfo1, i.EntryInfo2, i.InspDate, i.OverallCondID, i.OverallValueID, i.AgeClassID, i.LifeTimeID , i.PhysCond, i.StructCond, i.WorkTypeIDs, i.WorkPriority, i.SafetyRisk, i.Management, i.RootDamage, i.StemDamage , i.BranchDamage, i.DecayDamage, i.DiseaseDamage, i.PestDamage, i.Height, i.Trunks, i.StemDiam, i.StemGirth , i.CrownN, i.CrownS, i.CrownE, i.CrownW, i.Comment, i.RegInit, i.RegDate, i.ModInit, i.ModDate, i.Sortseq FROM {0} e LEFT JOIN {2} i ON e.EventID = i.EventID ");
                }
                else
                {
                    // The AS aliases let Dapper fill RiskOfDamage and RiskTargetOccupancy from the
                    // differently named server columns.
                    baseInspectionSQL = this.FormatWithTableNames("SELECT e.EventID, e.EventKind, e.EventNo, e.EventName, e.EventNameFull, e.EventTypeID, e.EventStatus, e.EventStatusDate, e.EventEntryKind, e.Descr, e.Priority, e.OwnerInit, e.ExpCost, e.ActCost, e.StartDate, e.EndDate, e.Comment, e.RegInit, e.RegDate, e.ModInit, e.ModDate, i.InspID, i.EventID, i.EntryKind, i.EntryName, i.ObjectID, i.ItemID, i.EntryStatus, i.EntryStatusDate , i.EntryInfo1, i.EntryInfo2, i.InspDate, i.OverallCondID, i.OverallValueID, i.AgeClassID, i.LifeTimeID , i.PhysCond, i.StructCond, i.WorkTypeIDs, i.WorkPriority, i.SafetyRisk, i.Management, i.RootDamage, i.StemDamage , i.BranchDamage, i.DecayDamage, i.DiseaseDamage, i.PestDamage, i.Height, i.Trunks, i.StemDiam, i.StemGirth , i.CrownN, i.CrownS, i.CrownE, i.CrownW, i.Comment, i.RegInit, i.RegDate, i.ModInit, i.ModDate, i.Sortseq, i.DamageRisk AS RiskOfDamage, i.OccupancyRisk AS RiskTargetOccupancy, i.RiskScore, i.RiskComment FROM {0} e LEFT JOIN {2} i ON e.EventID = i.EventID ");
                }
            }
            else
            {
                baseInspectionSQL = this.FormatWithTableNames("SELECT e.EventID, e.EventKind, e.EventNo, e.EventName, e.EventNameFull, e.EventTypeID, e.EventStatus, e.EventStatusDate, e.EventEntryKind, e.Descr, e.Priority, e.OwnerInit, e.ExpCost, e.ActCost, e.StartDate, e.EndDate, e.Comment, e.RegInit, e.RegDate, e.ModInit, e.ModDate, i.InspID, i.EventID, i.EntryKind, i.EntryName, i.ObjectID, i.ItemID, i.EntryStatus, i.EntryStatusDate , i.EntryInfo1, i.EntryInfo2, i.InspDate, i.OverallCondID, i.OverallValueID, i.AgeClassID, i.LifeTimeID , i.PhysCond, i.StructCond, i.WorkTypeIDs, i.WorkPriority, i.SafetyRisk, i.Management, i.RootDamage, i.StemDamage , i.BranchDamage, i.DecayDamage, i.DiseaseDamage, i.PestDamage, i.Height, i.Trunks, i.StemDiam, i.StemGirth , i.CrownN, i.CrownS, i.CrownE, i.CrownW, i.Comment, i.RegInit, i.RegDate, i.ModInit, i.ModDate, i.Sortseq, i.RiskOfDamage, i.RiskTargetOccupancy, i.RiskScore, i.RiskComment FROM {0} e LEFT JOIN {2} i ON e.EventID = i.EventID ");
            }
        }
        /// <summary>
        /// Maps the three write types to the CollEvent statements; any other type goes to
        /// RepositoryBase.
        /// </summary>
        public override string SQLStatement(SQLUpdateType _updateType)
        {
            switch (_updateType)
            {
                case SQLUpdateType.Insert: return collEventInsert;
                case SQLUpdateType.Update: return collEventUpdate;
                case SQLUpdateType.Delete: return collEventDelete;
                default: return base.SQLStatement(_updateType);
            }
        }
        /// <summary>
        /// Loads one event, with its entries unless fetchItems is false, and returns null when no
        /// event has that ID.
        /// </summary>
        public CollEvent GetByID(int eventID, bool fetchItems = true)
        {
            using (new SuspendChangeTracking())
            {
                if (!fetchItems)
                {
                    // FirstOrDefault gives null for an unknown ID.
                    return Db.Query<CollEvent>(colleventSQL + "WHERE e.EventID = @EventID ", new { EventID = eventID }).FirstOrDefault();
                }

                // The join gives one row per entry, and each row carries a new copy of the event
                // columns. The dictionary keeps the first CollEvent built for the ID, and each row
                // adds its entry to that object. For example, an event with 3 entries yields 3
                // rows and one CollEvent holding 3 entries, while an event with none yields 1 row
                // with a null entry and an empty list.
                var lookup = new Dictionary<int, CollEvent>();
                // Dapper buffers by default, so the query runs in full here even though its return
                // value is dropped; the answer is in lookup. Because rows are added in the order
                // read, ORDER BY i.SortSeq puts EventEntries in SortSeq order.
                Db.Query<CollEvent, CollEventEntry, CollEvent>(baseSQL + "WHERE e.EventID = @EventID ORDER BY i.SortSeq",
                    (e, i) =>
                    {
                        CollEvent c;
                        if (!lookup.TryGetValue(e.EventID, out c)) { lookup.Add(e.EventID, c = e); }
                        if (c.EventEntries == null) { c.EventEntries = new List<CollEventEntry>(); }
                        if (i != null) { c.EventEntries.Add(i); }
                        return c;
                    }, new { EventID = eventID }, splitOn: "EventID,EventEntryID").AsQueryable();

                // Every row matched the requested ID, so a non-empty lookup holds exactly that
                // key.
                return lookup.Count > 0 ? lookup[eventID] : null;
            }
        }

        /// <summary>
        /// Works like GetByID but joins CollInsp and fills InspEntries; with fetchItems false it
        /// runs the same event-only query.
        /// </summary>
        public CollEvent GetInspectionByID(int eventID, bool fetchItems = true)
        {
            using (new SuspendChangeTracking())
            {
                if (!fetchItems)
                {
                    return Db.Query<CollEvent>(colleventSQL + "WHERE e.EventID = @EventID ", new { EventID = eventID }).FirstOrDefault();
                }

                var lookup = new Dictionary<int, CollEvent>();
                // Ordering by i.SortSeq puts InspEntries in SortSeq order, and splitOn lets the
                // inspection part start at InspID.
                Db.Query<CollEvent, CollInsp, CollEvent>(baseInspectionSQL + "WHERE e.EventID = @EventID ORDER BY i.SortSeq",
                    (e, i) =>
                    {
                        CollEvent c;
                        if (!lookup.TryGetValue(e.EventID, out c)) { lookup.Add(e.EventID, c = e); }
                        if (c.InspEntries == null) { c.InspEntries = new List<CollInsp>(); }
                        // A null inspection comes from the LEFT JOIN on an event without
                        // inspections; skipping it leaves an empty list, as for the entries.
                        if (i != null) { c.InspEntries.Add(i); }
                        return c;
                    }, new { EventID = eventID }, splitOn: "EventID,InspID").AsQueryable();

                return lookup.Count > 0 ? lookup[eventID] : null;
            }
        }



        /// <summary>
        /// Returns matching events without their children. eventStatus defaults to 1, so a caller
        /// must pass null to get every status. A blank ownerInit is ignored. A null eventKind
        /// limits the result to kinds 1 and 4 instead of dropping the filter. For example,
        /// SearchFor(null, "AB") filters on OwnerInit = 'AB' and EventKind IN (1,4).
        /// </summary>
        public List<CollEvent> SearchFor(int? eventStatus = 1, string ownerInit = null, int? eventKind = default(int?))
        {
            StringBuilder sb = new StringBuilder();
            DynamicParameters param = new DynamicParameters();
            if (eventStatus.HasValue)
            {
                // The conditions carry no alias, which still resolves because colleventSQL reads a
                // single table, aliased e.
                StringBuilderHelper.AddWhereStmt(sb, "EventStatus = @EventStatus");
                param.Add("EventStatus", eventStatus);
            }
            if (!string.IsNullOrWhiteSpace(ownerInit))
            {
                StringBuilderHelper.AddWhereStmt(sb, "OwnerInit = @OwnerInit");
                param.Add("OwnerInit", ownerInit);
            }
            if(eventKind.HasValue)
            {
                StringBuilderHelper.AddWhereStmt(sb, "EventKind = @EventKind");
                param.Add("EventKind", eventKind);
            }
            else
            {
                StringBuilderHelper.AddWhereStmt(sb, "EventKind IN (1,4)");
            }
            // sb always holds at least one condition, because both eventKind branches add one.
            return Db.Query<CollEvent>(colleventSQL + sb, param).ToList();
        }

        /// <summary>
        /// Gathers one collection's events in two passes. The first reads inspection events (kind
        /// 4) with their CollInsp rows, the second general events (kind 1, entry kinds 1 to 4) with
        /// their CollEventEntry rows, and the two lists are joined with inspection events first.
        /// filter must not be null.
        /// </summary>
        public List<CollEvent> FetchForBriefcase(BriefcaseFilter filter)
        {

            using (new SuspendChangeTracking())
            {
                var sb = new StringBuilder();
                DynamicParameters param = new DynamicParameters();

                StringBuilderHelper.AddWhereStmt(sb, "e.CollID = @CollID");
                // Both queries share param; only @CollID is bound, while the date cutoff is
                // written into the SQL text.
                param.Add("CollID", filter.CollID);

                // OpenEventsOnly drops events whose status is 0.
                if (filter.OpenEventsOnly)
                {
                    StringBuilderHelper.AddAndStmt(sb, "e.EventStatus <> 0 AND e.EventKind = 4 "); //InspectionEvent
                }
                else {
                    StringBuilderHelper.AddAndStmt(sb, "e.EventKind = 4 "); // InspectionEvent
                }

                // A YearsEvents of 0 or less means no date limit. Otherwise the cutoff is today
                // moved back that many years and written as eight digits, year then month then
                // day, each padded by D4 or D2 (month 3 becomes 03). EventStatusDate is compared
                // against that literal.
                if (filter.YearsEvents > 0)
                {
                    var date = DateTime.Now.Date;
                    var startDate = date.AddYears(-1 * filter.YearsEvents);
                    StringBuilderHelper.AddAndStmt(sb, String.Format("e.EventStatusDate >= '{0:D4}{1:D2}{2:D2}'", startDate.Year, startDate.Month, startDate.Day));
                }

                // Works like the fold in GetInspectionByID, but rows arrive for many events, so
                // lookup ends with one CollEvent per EventID. With no ORDER BY, child order
                // follows the order the database returns.
                var lookup = new Dictionary<int, CollEvent>();
                Db.Query<CollEvent, CollInsp, CollEvent>(baseInspectionSQL + sb,
                    (e, i) =>
                    {
                        CollEvent c;
                        if (!lookup.TryGetValue(e.EventID, out c)) { lookup.Add(e.EventID, c = e); }
                        if (c.InspEntries == null) { c.InspEntries = new List<CollInsp>(); }
                        // A null inspection is skipped here too, as in GetInspectionByID.
                        if (i != null) { c.InspEntries.Add(i); }
                        return c;
                    }, param, splitOn: "EventID,InspID").AsQueryable();

                // Copies the inspection events out before lookup is replaced for the second pass.
                var inspEvents = lookup.Values.ToList();

                // A new dictionary and a cleared builder let the second query start empty; its
                // WHERE is rebuilt on the same @CollID, which param still holds.
                lookup = new Dictionary<int, CollEvent>();
                sb.Clear();
                StringBuilderHelper.AddWhereStmt(sb, "e.CollID = @CollID");

                if (filter.OpenEventsOnly)
                {
                    StringBuilderHelper.AddAndStmt(sb, "e.EventStatus <> 0 AND e.EventKind = 1 AND e.EventEntryKind IN (1,2,3,4)"); // GeneralEvent
                }
                else {
                    StringBuilderHelper.AddAndStmt(sb, "e.EventKind = 1 AND e.EventEntryKind IN (1,2,3,4)"); // GeneralEvent
                }
                
                if (filter.YearsEvents > 0)
                {
                    var date = DateTime.Now.Date;
                    var startDate = date.AddYears(-1 * filter.YearsEvents);
                    StringBuilderHelper.AddAndStmt(sb, String.Format("e.EventStatusDate >= '{0:D4}{1:D2}{2:D2}'", startDate.Year, startDate.Month, startDate.Day));
                }

                // Joins CollEventEntry instead of CollInsp and fills EventEntries; an event with
                // no entries gets an empty list.
                Db.Query<CollEvent, CollEventEntry, CollEvent>(baseSQL + sb,
                    (e, i) =>
                    {
                        CollEvent c;
                        if (!lookup.TryGetValue(e.EventID, out c)) { lookup.Add(e.EventID, c = e); }
                        if (c.EventEntries == null) { c.EventEntries = new List<CollEventEntry>(); }
                        if (i != null) { c.EventEntries.Add(i); }
                        return c;
                    }, param, splitOn: "EventID,EventEntryID").AsQueryable();

                var events = lookup.Values.ToList();
                // Kinds 4 and 1 never overlap, so no EventID appears in both lists.
                return inspEvents.Concat(events).ToList();
            }

        }

    }
}
