/*
 * Supplies the SQL used to read and write CollItem rows for a domain. SearchFor loads the items of
 * one collection object, and SQLStatement hands the base repository the insert, update or delete
 * text for each update type. The SELECT leaves the table name as a {0} placeholder and is passed
 * through FormatWithTableNames before use. The write statements name CollItem directly and take
 * their values from @-named parameters matched to the item's properties. The IsCurrent filter is
 * appended only on the OrmLite connection type.
 */
using System.Collections.Generic;
using System.Linq;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using ServiceStack.OrmLite;
using Dapper;

namespace LorreLio.Repositories
{
    public class CollItemRepo : RepositoryBase
    {
        #region SQL statement
        private const string sqlSelect = "SELECT ItemID, ItemIDMain, ItemTypeID, ObjectID, ItemNo, ItemAccNoFull, PlaceID, PlaceRef, PlaceSubRef, ItemConsNo, ExternalRef, StorageNo, StatusID, StatusDate, StatusPerson, SpecimenCount, LabelTypeID, LabelCount, LabelStatusID, LabelTypeID2, LabelCount2, LabelStatusID2, MapCoordX, MapCoordY, CoordLatDD, CoordLongDD, Altitude, CoordPrecision, RestrictID, Comment, Height, Trunks, StemDiam, StemGirth, CrownN, CrownS, CrownE, CrownW, Condition, PropEnvironment, PropTreatment, PropMedium, PropContainer, PropDuration, PropMaterial, PropQuantity, PropFailure, PropComment, RegInit, RegDate, ModInit, ModDate" +
                                          " FROM {0} WHERE ObjectID = @ObjectID ";

        /// <summary>
        /// Starts with AND because it is appended after the WHERE clause of sqlSelect. Any non-zero
        /// IsCurrent value counts as current.
        /// </summary>
        private const string sqlCurrentFilter = " AND IsCurrent <> 0 ";

        #region Update - Insert - Delete
        /// <summary>
        /// Every listed column is overwritten with whatever the item object holds, so the item must
        /// carry its full state before the update. The row is found by ItemId alone, and if no row
        /// matches, nothing changes.
        /// </summary>
        private const string sqlUpdate = "UPDATE CollItem SET ItemIdMain = @ItemIdMain,ItemTypeID = @ItemTypeID,ObjectId = @ObjectId,ItemNo = @ItemNo, ItemAccNoFull = @ItemAccNoFull,PlaceId = @PlaceId," +
                                        "PlaceRef = @PlaceRef,PlaceSubRef = @PlaceSubRef,ItemConsNo = @ItemConsNo, ExternalRef = @ExternalRef,StorageNo = @StorageNo,StatusId = @StatusId,StatusDate = @StatusDate,StatusPerson = @StatusPerson, " +
                                        "SpecimenCount = @SpecimenCount,LabelTypeID = @LabelTypeID,LabelCount = @LabelCount,LabelStatusID = @LabelStatusID,LabelTypeID2 = @LabelTypeID2, LabelCount2 = @LabelCount2,LabelStatusID2 = @LabelStatusID2," +
                                        "MapCoordX = @MapCoordX,MapCoordY = @MapCoordY,CoordLatDD = @CoordLatDD,CoordLongDD = @CoordLongDD, Altitude = @Altitude,CoordPrecision = @CoordPrecision,RestrictID = @RestrictID, Comment = @Comment," +
                                        "Height = @Height,Trunks = @Trunks,StemDiam = @StemDiam, StemGirth = @StemGirth,CrownN = @CrownN,CrownS = @CrownS,CrownE = @CrownE,CrownW = @CrownW,Condition = @Condition, " +
                                        "PropEnvironment = @PropEnvironment,PropTreatment = @PropTreatment,PropMedium = @PropMedium,PropContainer = @PropContainer, PropDuration = @PropDuration,PropMaterial = @PropMaterial,PropQuantity = @PropQuantity,PropFailure = @PropFailure,PropComment = @PropComment, " +
                                        "RegInit = @RegInit,RegDate = @RegDate,ModInit = @ModInit,ModDate = @ModDate, CosLat = @CosLat, SinLat = @SinLat, CosLong = @CosLong, SinLong = @SinLong" +
                                        " WHERE ItemId = @ItemId";

        /// <summary>
        /// The insert also writes CosLat, SinLat, CosLong and SinLong, which the update sets as well.
        /// Later updates write these values again from the current item.
        /// </summary>
        private const string sqlInsert = "INSERT INTO CollItem(ItemId,ItemIdMain,ItemTypeID,ObjectId,ItemNo,ItemAccNoFull,PlaceId, " +
                                        "PlaceRef,PlaceSubRef,ItemConsNo,ExternalRef,StorageNo,StatusId,StatusDate, " +
                                        "StatusPerson,SpecimenCount,LabelTypeID,LabelCount,LabelStatusID,LabelTypeID2, " +
                                        "LabelCount2,LabelStatusID2,MapCoordX,MapCoordY,CoordLatDD,CoordLongDD,Altitude, " +
                                        "CoordPrecision,RestrictID, Comment,Height,Trunks,StemDiam,StemGirth,CrownN,CrownS,CrownE,CrownW, " +
                                        "Condition,PropEnvironment,PropTreatment,PropMedium,PropContainer, " +
                                        "PropDuration,PropMaterial,PropQuantity,PropFailure,PropComment, " +
                                        "RegInit,RegDate,ModInit,ModDate, CosLat, SinLat, CosLong, SinLong) " +
                                        "VALUES(@ItemId,@ItemIdMain,@ItemTypeID,@ObjectId,@ItemNo,@ItemAccNoFull,@PlaceId, " +
                                        "@PlaceRef,@PlaceSubRef,@ItemConsNo,@ExternalRef,@StorageNo,@StatusId,@StatusDate, " +
                                        "@StatusPerson,@SpecimenCount,@LabelTypeID,@LabelCount,@LabelStatusID,@LabelTypeID2, " +
                                        "@LabelCount2,@LabelStatusID2,@MapCoordX,@MapCoordY,@CoordLatDD,@CoordLongDD,@Altitude, " +
                                        "@CoordPrecision,@RestrictID, @Comment,@Height,@Trunks,@StemDiam,@StemGirth,@CrownN,@CrownS,@CrownE,@CrownW, " +
                                        "@Condition,@PropEnvironment,@PropTreatment,@PropMedium,@PropContainer, " +
                                        "@PropDuration,@PropMaterial,@PropQuantity,@PropFailure,@PropComment, " +
                                        "@RegInit,@RegDate,@ModInit,@ModDate, @CosLat, @SinLat, @CosLong, @SinLong) ";
        
        /// <summary>
        /// Deletes by ItemId only. No other table is touched by this statement.
        /// </summary>
        private const string collItemDelete = "DELETE FROM CollItem WHERE ItemId = @ItemId";
        #endregion Update - Insert - Delete
        #endregion SQL statement
        #region Constructor and base override methods

        /// <summary>
        /// Registers "CollItem" in TableName. Both branches add the same name, so the connection
        /// type makes no difference here.
        /// </summary>
        public CollItemRepo(string _domainID)
            : base(_domainID)
        {
            if (ConnectionType == ConnectionType.OrmLite)
            {
                this.TableName.Add("CollItem");
            }
            else
            {
                TableName.Add("CollItem");
            }
        }

        /// <summary>
        /// Maps Insert, Update and Delete to this class's statements, and any other update type is
        /// answered by the base class. The insert writes ItemId explicitly, so the item must
        /// already hold its key before it is inserted.
        /// </summary>
        public override string SQLStatement(SQLUpdateType _updateType)
        {
            switch (_updateType)
            {
                case SQLUpdateType.Insert:
                    return sqlInsert;

                case SQLUpdateType.Update:
                    return sqlUpdate;

                case SQLUpdateType.Delete:
                    return collItemDelete;

                default:
                    return base.SQLStatement(_updateType);
            }
        }

        /// <summary>
        /// Returns every item whose ObjectID equals objectID, as a list that is empty rather than
        /// null when none match. On an OrmLite connection only rows with IsCurrent &lt;&gt; 0 come
        /// back. On any other connection type, non-current items are included as well.
        /// </summary>
        public List<CollItem> SearchFor(int objectID)
        {
            // Change tracking stays suspended for the whole query and resumes when the using block
            // disposes the scope, including when the query throws.
            using (new SuspendChangeTracking())
            {
                if (ConnectionType == ConnectionType.OrmLite)
                {
                    // The filter must come after the formatted SELECT, because sqlSelect already
                    // ends with its WHERE clause.
                    return Db.Query<CollItem>(FormatWithTableNames(sqlSelect) + sqlCurrentFilter,
                                          new ObjectIdParameter<int>(objectID)).ToList();
                }

                return Db.Query<CollItem>(FormatWithTableNames(sqlSelect), new ObjectIdParameter<int>(objectID)).ToList();
            }
        }

        

        #endregion Constructor and base override methods
    }
}
