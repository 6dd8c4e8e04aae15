/*
 * Builds SELECT statements that join CollObject to its current CollItem rows, optionally adding
 * Restriction, Taxon and CollLocation joins and publish filters chosen by a PublishRestriction
 * mode. Dapper multi-mapping splits each joined row at ItemID into an object part and an item
 * part. A dictionary keyed by ObjectID then collapses the repeated object rows into one CollObject
 * holding all its items. The briefcase fetch also blanks item coordinates in memory when publish
 * flags restrict them. The class supplies insert, update and delete SQL for CollObject, and its
 * constructor registers a CollItemRepo as a detail repository.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using ServiceStack.OrmLite;

using Dapper;

namespace LorreLio.Repositories
{
    public class CollObjectRepo : RepositoryBase
    {


        #region SQL statement

        /// <summary>
        /// Placeholders are {0} for the extra publish columns, {1} for joins and {2} for a WHERE
        /// clause, all filled by SqlSelectObj. Callers then append their own condition, which must
        /// start with WHERE when {2} is empty.
        /// </summary>
        private const string SqlSelectObjectFmt = "SELECT o.ObjectID, o.CollID, o.AccYear, o.AccNo, o.AccTypeID, o.AccNoFull, o.TaxonID, o.DetTypeID, o.DetLevelID, o.DetDate, o.DetPerson, o.DetComment, o.LocID, o.Habitat, o.Aspect, o.Slope, o.OriginName, o.OriginRef, o.Collector, o.CollDate, o.CollNo, o.CollDescr, o.ProvenanceID, o.PropHistID, o.SpecCount, o.MatTypeID, o.SexTypeID, o.RestrictID, o.Comment, o.RegInit, o.RegDate, o.ModInit, o.ModDate {0} FROM CollObject o {1} {2} ";
        /// <summary>
        /// Placeholders are {0} for object publish columns, {1} for item publish columns, {2} for
        /// object joins, {3} for item joins and {4} for the WHERE filter. Only items with IsCurrent
        /// &lt;&gt; 0 join. Because the join is LEFT, an object with no current item still yields
        /// one row with NULL item columns. The mapping splits at i.ItemID, so every column from
        /// there on, including {1}, belongs to the CollItem, while {0} lands on the CollObject.
        /// </summary>
        private const string SqlSelectObjectWithItemFmt = "SELECT o.ObjectID, o.CollID, o.AccYear, o.AccNo, o.AccTypeID, o.AccNoFull, o.TaxonID, o.DetTypeID, o.DetLevelID, o.DetDate, o.DetPerson, o.DetComment, o.LocID, o.Habitat, o.Aspect, o.Slope, o.OriginName, o.OriginRef, o.Collector, o.CollDate, o.CollNo, o.CollDescr, o.ProvenanceID, o.PropHistID, o.SpecCount, o.MatTypeID, o.SexTypeID, o.RestrictID, o.Comment, o.RegInit, o.RegDate, o.ModInit, o.ModDate {0}, i.ItemID, i.ItemIDMain, i.ItemTypeID, i.ObjectID, i.ItemNo, i.ItemAccNoFull, i.PlaceID, i.PlaceRef, i.PlaceSubRef, i.ItemConsNo, i.ExternalRef, i.StorageNo, i.StatusID, i.StatusDate, i.StatusPerson, i.SpecimenCount, i.LabelTypeID, i.LabelCount, i.LabelStatusID, i.LabelTypeID2, i.LabelCount2, i.LabelStatusID2, i.MapCoordX, i.MapCoordY, i.CoordLatDD, i.CoordLongDD, i.Altitude, i.CoordPrecision, i.RestrictID,  i.Comment, i.Height, i.Trunks, i.StemDiam, i.StemGirth, i.CrownN, i.CrownS, i.CrownE, i.CrownW, i.Condition, i.PropEnvironment, i.PropTreatment, i.PropMedium, i.PropQuantity, i.PropFailure, i.PropComment, i.PropContainer, i.PropMaterial, i.RegInit, i.RegDate, i.ModInit, i.ModDate {1} FROM CollObject o LEFT JOIN CollItem i ON o.ObjectID = i.ObjectID AND i.IsCurrent <> 0 {2} {3} {4}";

        #region Restrictions

        /// <summary>
        /// Taxon is inner-joined, so an object whose TaxonID matches no Taxon row drops out of any
        /// query using this join. The two Restriction joins are LEFT, so a missing restriction
        /// leaves Publish NULL.
        /// </summary>
        const string SqlObjectRestrictionJoin = " LEFT JOIN Restriction resO ON o.RestrictID = resO.RestrictID " +
                           "JOIN Taxon tax ON o.TaxonID = tax.TaxonID " +
                           "LEFT JOIN Restriction resT ON tax.RestrictID = resT.RestrictID ";
        const string SqlObjectRestrictionFields = " ,resO.Publish AS AccPublish, resT.Publish as TaxPublish ";
        /// <summary>
        /// COALESCE turns a missing restriction into 0, so a row passes when Publish is NULL, 0 or
        /// 1 and is dropped at 2 or above. For example, resO.Publish = 2 removes the object even
        /// when the taxon allows publishing. The text begins with WHERE, so it must be the first
        /// condition.
        /// </summary>
        const string SqlObjectRestrictionFilter = " WHERE COALESCE(resO.Publish,0) < 2 AND COALESCE(resT.Publish,0) < 2 ";

        /// <summary>
        /// Produces the same AccPublish and TaxPublish column names as the restricted form, filled
        /// with NULL, so the object maps the same way whether or not restrictions apply.
        /// </summary>
        const string SqlObjectNoRestrictionFields = " ,NULL AS AccPublish, NULL as TaxPublish ";

        /// <summary>
        /// CollLocation is inner-joined on i.PlaceID. When this join is used, a row whose item part
        /// is NULL, or whose item has no matching place, is dropped rather than kept with an empty
        /// item list.
        /// </summary>
        const string SqlItemRestrictionJoin = " LEFT JOIN Restriction resI ON i.RestrictID = resI.RestrictID " +
                                              "JOIN CollLocation loc ON i.PlaceID = loc.PlaceID ";
        const string SqlItemRestrictionFields = " ,resI.Publish AS ItemPublish, loc.Publish AS LocationPublish ";
        /// <summary>
        /// Neither this filter nor the next one carries a WHERE keyword. SqlSelectAll places them
        /// after WHERE or AND as each mode needs.
        /// </summary>
        const string SqlItemRestrictionFilter = " COALESCE(resI.Publish,0) < 2 ";
        const string SqlItemLocationFilter = " COALESCE(loc.Publish,0) < 2 ";
        const string SqlItemNoRestrictionFields = " ,NULL AS ItemPublish, NULL AS LocationPublish ";
        #endregion Restrictions

        /// <summary>
        /// LocationOnly adds only the item joins and filters on location publish.
        /// SpeciesAndCoordinates adds object and item joins and checks object, taxon and item
        /// publish, but not location. SpeciesAndLocation applies all four checks. Any other value,
        /// None included, gets no joins and no WHERE, so only the three restricted results already
        /// end in a WHERE clause.
        /// </summary>
        private string SqlSelectAll(PublishRestriction restriction)
        {
            switch (restriction)
            {
                case PublishRestriction.LocationOnly:
                    return string.Format(SqlSelectObjectWithItemFmt,
                                        SqlObjectNoRestrictionFields,
                                        SqlItemRestrictionFields,
                                        string.Empty,
                                        SqlItemRestrictionJoin,
                                        " WHERE " + SqlItemLocationFilter);

                case PublishRestriction.SpeciesAndCoordinates:
                    return string.Format(SqlSelectObjectWithItemFmt,
                                        SqlObjectRestrictionFields,
                                        SqlItemRestrictionFields,
                                        SqlObjectRestrictionJoin,
                                        SqlItemRestrictionJoin,
                                        SqlObjectRestrictionFilter + " AND " + SqlItemRestrictionFilter);
                case PublishRestriction.SpeciesAndLocation:
                    return string.Format(SqlSelectObjectWithItemFmt,
                                        SqlObjectRestrictionFields,
                                        SqlItemRestrictionFields,
                                        SqlObjectRestrictionJoin,
                                        SqlItemRestrictionJoin,
                                        SqlObjectRestrictionFilter + " AND " + SqlItemRestrictionFilter + " AND " + SqlItemLocationFilter);
                default:
                    return string.Format(SqlSelectObjectWithItemFmt,
                                        SqlObjectNoRestrictionFields,
                                        SqlItemNoRestrictionFields,
                                        string.Empty,
                                        string.Empty,
                                        string.Empty);
            }
        }

        /// <summary>
        /// Only the two species modes add the object joins and filter. LocationOnly, None and any
        /// other value get the plain object SELECT with NULL publish columns and no WHERE clause.
        /// </summary>
        private string SqlSelectObj(PublishRestriction restriction)
        {
            if (restriction == PublishRestriction.SpeciesAndLocation || restriction == PublishRestriction.SpeciesAndCoordinates)
            {
                return string.Format(SqlSelectObjectFmt, SqlObjectRestrictionFields, SqlObjectRestrictionJoin, SqlObjectRestrictionFilter);
            }
            else
            {
                return string.Format(SqlSelectObjectFmt, SqlObjectNoRestrictionFields, string.Empty, string.Empty);
            }
        }
        #endregion SQL statemen

        /// <summary>
        /// Supplies the CollObject statements for Insert, Update and Delete and defers other update
        /// types to the base class. These statements touch CollObject only, not its items.
        /// </summary>
        public override string SQLStatement(SQLUpdateType _updateType)
        {
            switch (_updateType)
            {
                case SQLUpdateType.Insert:
                    return SqlInsert;

                case SQLUpdateType.Update:
                    return SqlUpdate;

                case SQLUpdateType.Delete:
                    return SqlDelete;

                default:
                    return base.SQLStatement(_updateType);
            }
        }

        #region Constructor and fetch methods

        /// <summary>
        /// Adds a CollItemRepo for the same domain to DetailRepositories and registers both table
        /// names in TableName.
        /// </summary>
        public CollObjectRepo(string _domainID)
            : base(_domainID)
        {
            DetailRepositories.Add(new CollItemRepo(_domainID));
            TableName.Add("CollObject");
            TableName.Add("CollItem");
        }

        /// <summary>
        /// Converts the SELECT statement down to one object of type CollObject, returns null if no results.
        /// </summary>
        /// <param name="objectID">Primary key to get the collobject for</param>
        /// <param name="fetchItems">Should items be returned in the object? This is always true if you want to save changes</param>
        /// <returns></returns>
        public CollObject GetByID(int objectID, bool fetchItems = true)
        {
            using (new SuspendChangeTracking())
            {
                // Without items, the plain object query runs and the first row is returned, or
                // null when no row matches.
                if (!fetchItems)
                {
                    foreach (var objItem in Db.Query<CollObject>(SqlSelectObj(PublishRestriction.None) + WhereObjectIDparam,
                           new ObjectIdParameter<int>(objectID)))
                    {
                        return objItem;
                    }
                    return null;
                }

                // Each joined row repeats the object columns next to one item. The first row for
                // an ObjectID supplies the CollObject, and later rows only add their item to its
                // CollItems. For example, an object with three current items yields three rows and
                // one CollObject holding three items.
                Dictionary<int, CollObject> lookup = new Dictionary<int, CollObject>();
                // The value Query returns is discarded, and the result is read from lookup, which
                // the mapping function fills. The parameter object binds @ObjectID in
                // WhereObjectIDparam.
                Db.Query<CollObject, CollItem, CollObject>(SqlSelectAll(PublishRestriction.None) + WhereObjectIDparam,
                                            (o, i) =>
                                            {
                                                CollObject curO;

                                                if (!lookup.TryGetValue(o.ObjectID, out curO))
                                                {
                                                    lookup.Add(o.ObjectID, curO = o);
                                                }

                                                // CollItems is set even when the row carries no
                                                // item, so a fetched object never has a null item
                                                // list.
                                                if (curO.CollItems == null)
                                                {
                                                    curO.CollItems = new ObservableCollection<CollItem>();
                                                }

                                                // i is null for the row of an object with no current
                                                // item, and that row still registers the object with
                                                // an empty list.
                                                if (i != null)  //Slight poco bug means this can be null
                                                {
                                                    curO.CollItems.Add(i);
                                                }

                                                return curO;

                                            }, new ObjectIdParameter<int>(objectID), null, true, "ObjectID,ItemID");

                // The query is filtered on objectID, so lookup holds either nothing or that one
                // key. An empty lookup means no such object exists, and null is returned.
                if (lookup.Count > 0)
                {
                    return lookup[objectID];
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// An empty array returns null rather than an empty list. IDs with no matching object are
        /// simply absent, and each object appears once however many item rows it has.
        /// </summary>
        public List<CollObject> SearchFor(int[] ObjectIDs, bool fetchItems = true)
        {
            if (ObjectIDs.Length == 0)
            {
                return null;
            }

            using (new SuspendChangeTracking())
            {
                if (!fetchItems)
                {
                    // The ID list is written into the SQL text by SqlInExpression after " WHERE
                    // o.ObjectID IN ", so no parameter object is passed.
                    return Db.Query<CollObject>(SqlSelectObj(PublishRestriction.None) + WhereObjectIDIN + SqlInExpression(ObjectIDs)).ToList();
                }

                // Merges rows into one CollObject per ObjectID, exactly as GetByID does.
                Dictionary<int, CollObject> lookup = new Dictionary<int, CollObject>();
                Db.Query<CollObject, CollItem, CollObject>(SqlSelectAll(PublishRestriction.None) + WhereObjectIDIN + SqlInExpression(ObjectIDs),
                                            (o, i) =>
                                            {
                                                CollObject curO;

                                                if (!lookup.TryGetValue(o.ObjectID, out curO))
                                                {
                                                    lookup.Add(o.ObjectID, curO = o);
                                                }

                                                if (curO.CollItems == null)
                                                {
                                                    curO.CollItems = new ObservableCollection<CollItem>();
                                                }

                                                if (i != null)  //Slight poco bug means this can be null
                                                {
                                                    curO.CollItems.Add(i);
                                                }

                                                return curO;


                                            }, null, null, true, "ObjectID,ItemID");

                // The list has one entry per distinct ObjectID found. Its order follows the
                // dictionary, not the order of ObjectIDs.
                return lookup.Values.ToList();
            }
        }

        /// <summary>
        /// Gets all collItems.
        /// </summary>
        /// <returns></returns>
        public List<CollItem> GetAllItems()
        {
            // Reads every CollItem row with all columns, current or not, and runs outside a
            // SuspendChangeTracking scope, unlike the other fetches.
            return Db.Query<CollItem>("SELECT * FROM CollItem").ToList();
        }


        /// <summary>
        /// Returns true as soon as any supplied flag differs from its show-everything value, and a
        /// null argument imposes no restriction. For example, (null, ShowAll, ShowAll, null)
        /// returns false, while any one flag with another value returns true.
        /// </summary>
        private bool CoordinatesAreRestricted(RestrictType? taxPublish, RestrictType? accPublish, RestrictType? itemPublish, LocationPublishType? locationPublish)
        {
            if (taxPublish != null && taxPublish != RestrictType.ShowAll)
            {
                return true;
            }

            if (accPublish != null && accPublish != RestrictType.ShowAll)
            {
                return true;
            }

            if (itemPublish != null && itemPublish != RestrictType.ShowAll)
            {
                return true;
            }

            if (locationPublish != null && locationPublish != LocationPublishType.Show)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// SpeciesAndCoordinates ignores the location flag, LocationOnly looks only at it,
        /// SpeciesAndLocation checks all four flags, and other modes never clear. When clearing
        /// applies, the decimal and map coordinates are nulled on the in-memory item only; the
        /// database row is unchanged.
        /// </summary>
        private void ClearItemCoordinates(CollObject o, CollItem i, PublishRestriction restriction)
        {
            bool clearcoordinates;
            switch (restriction)
            {
                case PublishRestriction.SpeciesAndCoordinates:
                    // AccPublish and TaxPublish come from the object part of the row, and
                    // ItemPublish and LocationPublish from the item part. In the unrestricted
                    // SELECT they are NULL, which counts as unrestricted.
                    clearcoordinates = CoordinatesAreRestricted(o.TaxPublish, o.AccPublish, i.ItemPublish, null);
                    break;
                case PublishRestriction.LocationOnly:
                    clearcoordinates = CoordinatesAreRestricted(null, null, null, i.LocationPublish);
                    break;
                case PublishRestriction.SpeciesAndLocation:
                    clearcoordinates = CoordinatesAreRestricted(o.TaxPublish, o.AccPublish, i.ItemPublish, i.LocationPublish);
                    break;
                default:
                    clearcoordinates = false;
                    break;
            }

            if (clearcoordinates)
            {
                i.CoordLatDD = null;
                i.CoordLongDD = null;
                i.MapCoordX = null;
                i.MapCoordY = null;
            }
        }

        /// <summary>
        /// Reads every Locality row with no filter or restriction.
        /// </summary>
        public List<Locality> FetchLocalitiesForBriefcase()
        {
            return this.Db.Query<Locality>("SELECT * FROM Locality").ToList();
        }

        /// <summary>
        /// Loads every object of filter.CollID with its current items and applies
        /// filter.RestrictionFilter twice. In SQL, restricted rows are dropped. In memory, kept
        /// items may have their coordinates blanked.
        /// </summary>
        public List<CollObject> FetchForBreifcase(BriefcaseFilter filter)
        {
            using (new SuspendChangeTracking())
            {
                StringBuilder sb = new StringBuilder();
                DynamicParameters param = new DynamicParameters();

                // With None, the SELECT has no WHERE yet, so the collection condition opens one.
                // In the restricted modes SqlSelectAll already ends with a WHERE clause, so the
                // condition is joined with AND.
                if (filter.RestrictionFilter == PublishRestriction.None)
                {
                    //We can filter by collectionID before we do the inner join in sql, if there are no restrictions
                    StringBuilderHelper.AddWhereStmt(sb, "o.CollID = @CollID");
                    param.Add("CollID", filter.CollID);
                }
                else
                {
                    StringBuilderHelper.AddAndStmt(sb, "o.CollID = @CollID");
                    param.Add("CollID", filter.CollID);
                }

                var lookup = new Dictionary<int, CollObject>();
                // The collection filter is part of the SQL, so only objects of filter.CollID come
                // back. Their rows are merged by ObjectID as in GetByID.
                this.Db.Query<CollObject, CollItem, CollObject>(this.SqlSelectAll(filter.RestrictionFilter) + sb.ToString(),
                    (o, i) =>
                    {
                        CollObject curO;


                        if (!lookup.TryGetValue(o.ObjectID, out curO))
                        {
                            lookup.Add(o.ObjectID, curO = o);
                        }

                        if (curO.CollItems == null)
                        {
                            curO.CollItems = new ObservableCollection<CollItem>();
                        }

                        if (i != null) 
                        {
                            
                            // Coordinates are cleared before the item joins the collection. Under
                            // None, the item is added unchanged.
                            if (filter.RestrictionFilter != PublishRestriction.None) //The item isnt null, and we need to clear the coordinates
                            {
                                ClearItemCoordinates(o, i, filter.RestrictionFilter);
                                curO.CollItems.Add(i);
                            }
                            else //If we arent restricting anything, just add the item
                            {
                                curO.CollItems.Add(i);
                            }
                        }

                        return curO;
                    }, param, null, true, "ObjectID,ItemID");

                return lookup.Values.ToList();
            }
        }

        /// <summary>
        /// Returns the object's TaxonID, or 0 when no row has that ObjectID; if several rows match,
        /// the first is taken. The int is formatted into the SQL text rather than bound as a
        /// parameter.
        /// </summary>
        public int FetchTaxonIdByObjectId(int objectId)
        {
            var result = this.Db.Query<int>(string.Format(sqlSelectByObjectId, objectId)).ToList();
            if (!result.Any())
            {
                return 0;
            }

            return result.First();
        }
        #endregion Constructor and fetch methods

        #region Modifying statements

        #region Update - Insert - Delete
        /// <summary>
        /// Sets every object column except ObjectId and CollID, so this statement cannot move an
        /// object to another collection. The row is found by ObjectId.
        /// </summary>
        private const string SqlUpdate = "UPDATE CollObject SET TaxonId = @TaxonId, AccNoFull = @AccNoFull," +
                                         "AccYear = @AccYear,AccNo = @AccNo,AccTypeID = @AccTypeID ," +
                                         "DetTypeID = @DetTypeID,DetLevelID = @DetLevelID, DetDate = @DetDate," +
                                         "DetPerson = @DetPerson,DetComment = @DetComment,LocID = @LocID,Habitat = @Habitat,Aspect = @Aspect, Slope = @Slope," +
                                         "OriginName = @OriginName,OriginRef = @OriginRef,Collector = @Collector,CollDate = @CollDate,CollNo = @CollNo, CollDescr = @CollDescr," +
                                         "ProvenanceID = @ProvenanceID,PropHistID = @PropHistID,SpecCount = @SpecCount,MatTypeID = @MatTypeID, SexTypeID = @SexTypeID, " +
                                         "RestrictID = @RestrictID , Comment = @Comment, RegInit = @RegInit,RegDate = @RegDate," +
                                         "ModInit = @ModInit,ModDate = @ModDate" +
                                         " WHERE ObjectId = @ObjectId";

        /// <summary>
        /// ObjectId is written explicitly, so the caller must assign the key before inserting.
        /// Items are not inserted by this statement.
        /// </summary>
        private const string SqlInsert = "INSERT INTO CollObject(ObjectId, CollID, TaxonId, AccNoFull, AccYear, AccNo, AccTypeID, DetTypeID, DetLevelID, DetDate, DetPerson, DetComment, LocID, Habitat, Aspect, Slope, OriginName, OriginRef, Collector, CollDate, CollNo, CollDescr, ProvenanceID, PropHistID, SpecCount, MatTypeID, SexTypeID, RestrictID, Comment, RegInit, RegDate, ModInit, ModDate)" +
                                             " VALUES(@ObjectId, @CollID, @TaxonId, @AccNoFull, @AccYear, @AccNo, @AccTypeID, @DetTypeID, @DetLevelID, @DetDate, @DetPerson, @DetComment, @LocID, @Habitat, @Aspect, @Slope, @OriginName, @OriginRef, @Collector, @CollDate, @CollNo, @CollDescr, @ProvenanceID, @PropHistID, @SpecCount, @MatTypeID, @SexTypeID, @RestrictID, @Comment, @RegInit, @RegDate, @ModInit, @ModDate)";

        /// <summary>
        /// Removes only the CollObject row; CollItem rows pointing at it are not deleted by this
        /// statement.
        /// </summary>
        private const string SqlDelete = "DELETE FROM CollObject WHERE ObjectId = @ObjectId";
        #endregion Update - Insert - Delete


        #endregion Modifying statements

        /// <summary>
        /// Appended after the unrestricted SELECT, which has no WHERE of its own.
        /// </summary>
        private const string WhereObjectIDparam = " WHERE o.ObjectID = @ObjectID ";
        private const string WhereObjectIDparamPoco = " WHERE o.ObjectID = @0 ";
        private const string WhereObjectIDStack = " WHERE o.ObjectID = {0} ";
        /// <summary>
        /// Must be followed by a parenthesised list, which SearchFor supplies through
        /// SqlInExpression.
        /// </summary>
        private const string WhereObjectIDIN = " WHERE o.ObjectID IN ";

        /// <summary>
        /// {0} receives the object ID through string.Format in FetchTaxonIdByObjectId.
        /// </summary>
        private const string sqlSelectByObjectId = "SELECT TaxonID FROM CollObject WHERE ObjectID = {0}";
    }
}
