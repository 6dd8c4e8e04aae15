/*
 * Loads collection map settings through Dapper, by map ID, all at once, or through the map linked
 * to a collection. The ID and fetch-all queries come from a format string with a {0} placeholder,
 * passed through FormatWithTableNames after the constructor has registered the table name. The
 * collection lookup uses a fixed join instead. Only the insert statement is overridden for the
 * base class.
 */
namespace LorreLio.Repositories
{
    using TellaZo.DataLayer;
    using TellaZo.DataLayer.Model;
    using Dapper;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public class CollMapRepo : RepositoryBase
    {
        #region SQL Statements

        private const string sqlSelectFmt =
            "SELECT CollMapID, MapType, CenterX, CenterY, CenterLatDD, CenterLongDD, DefaultZoom, MarkerTypeItem, MarkerTypeLoc, GeoDatum, CoordFormat, CoordPrefix, UseAzimDist " +
            "FROM {0} ";

        /// <summary>
        /// Has no leading space; it relies on sqlSelectFmt ending with a space after the table
        /// placeholder.
        /// </summary>
        private const string WhereCollMapID = "WHERE CollMapID = @CollMapID";

        /// <summary>
        /// The inner join means a collection whose CollMapID matches no map row yields no result,
        /// which GetByCollID turns into the default value.
        /// </summary>
        private const string baseByCollIdSQL =
            "SELECT t0.CollMapID, t0.MapType, t0.CenterX, t0.CenterY, t0.CenterLatDD, t0.CenterLongDD, t0.DefaultZoom, t0.MarkerTypeItem, t0.MarkerTypeLoc, t0.GeoDatum, " +
            "t0.CoordFormat, t0.CoordPrefix, t0.UseAzimDist " +
            "FROM CollMap t0 INNER JOIN Collection t1 ON t0.CollMapID = t1.CollMapID " +
            "WHERE t1.CollID = @CollID ";
	
        private const string sqlInsert =
            "INSERT INTO CollMap(" +
            "CollMapID,MapType,CenterX,CenterY,CenterLatDD,CenterLongDD,DefaultZoom,MarkerTypeItem,MarkerTypeLoc,GeoDatum,CoordFormat,CoordPrefix,UseAzimDist) " +
            "VALUES(@CollMapID,@MapType,@CenterX,@CenterY,@CenterLatDD,@CenterLongDD,@DefaultZoom,@MarkerTypeItem,@MarkerTypeLoc,@GeoDatum,@CoordFormat,@CoordPrefix,@UseAzimDist) ";
        private const string sqlUpdate =
            "UPDATE CollMap SET " +
            "MapType = @MapType,CenterX = @CenterX,CenterY = @CenterY,CenterLatDD = @CenterLatDD,CenterLongDD = @CenterLongDD,DefaultZoom = @DefaultZoom,MarkerTypeItem = @MarkerTypeItem,MarkerTypeLoc = @MarkerTypeLoc,GeoDatum = @GeoDatum,CoordFormat = @CoordFormat,CoordPrefix = @CoordPrefix,UseAzimDist = @UseAzimDist " +
            "WHERE CollMapID = @CollMapID ";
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

        public CollMapRepo(string _domainID)
            : base(_domainID)
        {
            // Both connection types register the same table name, so the formatted queries read
            // CollMap either way.
            if (ConnectionType == ConnectionType.SqlServer)
            {
                TableName.Add("CollMap");
            }
            else
            {
                TableName.Add("CollMap");
            }
        }

        #endregion


        /// <summary>
        /// Static variant for callers that already hold a connection and have no repository
        /// instance; it runs the same query as the instance overload.
        /// </summary>
        internal static CollMap GetByCollID(IDbConnection conn, int collID)
        {
            return conn.Query<CollMap>(baseByCollIdSQL, new { CollID = collID }).FirstOrDefault();
        }

        public CollMap GetByCollID(int collID)
        {
            return Db.Query<CollMap>(baseByCollIdSQL, new { CollID = collID }).FirstOrDefault();
        }

        public CollMap GetByID(int collMapID)
        {
            // FirstOrDefault yields the default value when no map has that ID.
            return Db.Query<CollMap>(FormatWithTableNames(sqlSelectFmt) + WhereCollMapID, new { CollMapID = collMapID }).FirstOrDefault();
        }

        public List<CollMap> FetchAll()
        {
            var retVal = Db.Query<CollMap>(FormatWithTableNames(sqlSelectFmt)).ToList();
            return retVal;
        }

    }
}
