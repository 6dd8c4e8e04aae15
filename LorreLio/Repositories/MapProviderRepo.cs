/*
 * Reads the map providers in SortSeq order and supplies the Insert statement that RepositoryBase's
 * BulkInsert runs for MapProvider rows. There is no instance read method, so callers read through
 * the static FetchAll with a connection of their own.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorreLio.Repositories
{
    public class MapProviderRepo : RepositoryBase
    {
        private const string sqlSelect = "SELECT DbID, Guid, ProviderType, ProviderName, ServiceUrl, Layer, Zoom, Bounds, TileFormat, Wkt, BaseDbID, SortSeq, Active " +
                                         "FROM MapProvider ORDER BY SortSeq";
        private const string sqlInsert = "INSERT INTO MapProvider(DbID, Guid, ProviderType, ProviderName, ServiceUrl, Layer, Zoom, Bounds, TileFormat, Wkt, BaseDbID, SortSeq, Active) " +
                                         "VALUES(@DbID, @Guid, @ProviderType, @ProviderName, @ServiceUrl, @Layer, @Zoom, @Bounds, @TileFormat, @Wkt, @BaseDbID, @SortSeq, @Active) ";

        public MapProviderRepo(string _domainID) : base(_domainID)
        {
            // Fills {0} of FormatWithTableNames.
            TableName.Add(nameof(MapProvider));
        }

        public override string SQLStatement(SQLUpdateType _updateType)
        {
            // Any other kind of write reaches the base, which throws NotSupportedException.
            return _updateType == SQLUpdateType.Insert ? sqlInsert : base.SQLStatement(_updateType);
        }

        internal static List<MapProvider> FetchAll(RepositoryBase sender, IDbConnection conn, int collID)
        {
            return conn.Query<MapProvider>(sqlSelect).ToList();
        }
    }
}
