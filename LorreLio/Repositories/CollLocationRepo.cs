/*
 * Reads collection locations through Dapper, and picks one of two SQL shapes by the repository's
 * connection type. On SQL Server the query joins the location type table and trims the stored
 * place name. Otherwise a local query reads the kind type straight from CollLocation. FetchAll,
 * SearchFor and GetAll each build their statement from the same constants, and results are ordered
 * by PlaceCodeTree. Only the insert statement is handed to the base class; other update types fall
 * through to RepositoryBase.
 */
namespace LorreLio.Repositories
{
    using TellaZo.DataLayer;
    using TellaZo.DataLayer.Model;
    using Dapper;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public class CollLocationRepo : RepositoryBase
    {
        #region SQL Statements
        /// <summary>
        /// PlaceName keeps only the text before the first char(30) separator. For 'North' +
        /// char(30) + 'Wing', CHARINDEX gives 6, SUBSTRING takes 'North' plus the separator, and
        /// REPLACE drops the separator. With no separator, NULLIF turns 0 into NULL, so COALESCE
        /// falls back to the full name.
        /// </summary>
        private const string sqlSelectService =
            "SELECT t0.PlaceID, t0.PlaceIDParent, t0.PlaceCode, " +
            "REPLACE(COALESCE(SUBSTRING(t0.PlaceName,1,NULLIF(CHARINDEX(char(30),t0.PlaceName),0)), " +
            "t0.PlaceName), char(30), '') AS PlaceName , " +
            "t0.PlaceCodeTree, t0.MapCoordX, t0.MapCoordY, t0.CoordLatDD, t0.CoordLongDD, t0.ItemTypeID, t0.PlaceTypeID, " +
            "t0.Publish, t0.Active, t1.PlaceKindType " +
            " FROM CollLocation t0 LEFT JOIN CollLocationType t1 ON t0.PlaceTypeID = t1.PlaceTypeID WHERE t0.CollID = @CollID ";

        private const string sqlSelectLocal =
            "SELECT t0.PlaceID, t0.PlaceIDParent, t0.PlaceCode, t0.PlaceName, t0.PlaceCodeTree, t0.MapCoordX, t0.MapCoordY, t0.CoordLatDD, t0.CoordLongDD, " +
            "t0.ItemTypeID, t0.PlaceTypeID, t0.PlaceKindType, t0.Publish, t0.Active " +
            " FROM CollLocation t0 ";

        /// <summary>
        /// Keeps rows whose ItemTypeID is null or equals the parameter, and whose place type is
        /// missing or has a kind below 2. It is appended after the CollID filter, so it starts with
        /// AND.
        /// </summary>
        private const string itemIDSQL = " AND COALESCE(t0.ItemTypeID,@ItemTypeID) = @ItemTypeID AND (t0.PlaceTypeID IS NULL OR t1.PlaceKindType < 2) ";
        /// <summary>
        /// Local counterpart: it opens the WHERE clause itself and reads PlaceKindType from
        /// CollLocation, because the local select has no type join.
        /// </summary>
        private const string itemIDSQLLocal = " WHERE COALESCE(t0.ItemTypeID,@ItemTypeID) = @ItemTypeID AND (t0.PlaceTypeID IS NULL OR t0.PlaceKindType < 2) ";
        private const string OrderBySQL = " ORDER BY PlaceCodeTree ";

        private const string sqlInsert =
            "INSERT INTO CollLocation(" +
            "PlaceId,PlaceIdParent,PlaceCode,PlaceName,PlaceCodeTree,MapCoordX,MapCoordY,CoordLatDD,CoordLongDD,ItemTypeID,PlaceTypeID, PlaceKindType, Publish, Active, CosLat, SinLat, CosLong, SinLong ) " +
            "VALUES(@PlaceId, @PlaceIdParent, @PlaceCode, @PlaceName, @PlaceCodeTree, @MapCoordX, @MapCoordY, @CoordLatDD, @CoordLongDD,@ItemTypeID,@PlaceTypeID, @PlaceKindType, @Publish, @Active, @CosLat, @SinLat, @CosLong, @SinLong) ";

        private const string sqlUpdate =
            "UPDATE CollLocation SET " +
            "PlaceIdParent = @PlaceIdParent,PlaceCode = @PlaceCode,PlaceName = @PlaceName,PlaceCodeTree = @PlaceCodeTree,MapCoordX = @MapCoordX,MapCoordY = @MapCoordY,CoordLatDD = @CoordLatDD,CoordLongDD = @CoordLongDD, " +
            "ItemTypeID=@ItemTypeID,PlaceTypeID=@PlaceTypeID, PlaceKindType = @PlaceKindType, Publish = @Publish, Active = @Active " +
            " WHERE PlaceId = @PlaceId ";
        #endregion

        #region Abstract Overrides

        public override string SQLStatement(SQLUpdateType _updateType)
        {
            switch (_updateType)
            {
                case SQLUpdateType.Insert:
                    return sqlInsert;
                default:
                    { return base.SQLStatement(_updateType); }
            }
        }

        #endregion

        #region Constructors
        public CollLocationRepo(string _domainID)
            : base(_domainID)
        {
        }

        #endregion
        
        internal static List<CollLocation> FetchAll(RepositoryBase sender, IDbConnection conn, int collID)
        {
            // The static form takes the caller's repository and connection, so the statement
            // matches that caller's connection type.
            string sql = sender.ConnectionType == ConnectionType.SqlServer ? sqlSelectService + OrderBySQL : sqlSelectLocal + OrderBySQL;
            return conn.Query<CollLocation>(sql, new { CollID = collID }).ToList();
        }

        public List<CollLocation> FetchAll(int collID)
        {
            return FetchAll(this, Db, collID);
        }

        public List<CollLocation> SearchFor(CollLocationsParams p)
        {
            string sql = ConnectionType == ConnectionType.SqlServer ?
                sqlSelectService + itemIDSQL + OrderBySQL :
                sqlSelectLocal + itemIDSQLLocal + OrderBySQL;

            return Db.Query<CollLocation>(
                sql,
                new { CollID = p.CollID, ItemTypeID = p.ItemTypeID} ) .ToList();
        }

        public List<CollLocation> GetAll()
        {
            // Removes the CollID filter by exact text match so that every location is returned. If
            // that fragment's wording or spacing changes in the constants, Replace leaves it in
            // place and the query still expects @CollID.
            var result = ConnectionType == ConnectionType.SqlServer
                ? Db.Query<CollLocation>(sqlSelectService.Replace("WHERE t0.CollID = @CollID ", string.Empty)).ToList()
                : Db.Query<CollLocation>(sqlSelectLocal.Replace("WHERE t0.CollID = @CollID ", string.Empty)).ToList();

            return result;
        }
    }
}
