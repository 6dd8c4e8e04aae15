/*
 * Summarises the code tables in a single query, one row per table with its name, row count and
 * latest ModDate, mapped by Dapper onto CodeTableInfo. The static FetchAll runs it on a connection
 * the caller supplies, and the instance FetchAll runs it on this repository's own Db connection.
 */
using TellaZo.DataLayer.Model;
using Dapper;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace LorreLio.Repositories
{
    public class CodeTableInfoRepo : RepositoryBase
    {
        /// <summary>
        /// Each branch tags its row with a literal table name, so UNION keeps every row; an empty
        /// table gives a count of 0 and a NULL last date. The TaxGroup branch counts only rows with
        /// GroupStatus 0 and RankID 1 or 2.
        /// </summary>
        private const string baseSQL = @"
                SELECT 'CodeList' as TableName, Count(*) as RecordCount, Max(ModDate) as LastModDate FROM CodeList
                UNION 
                SELECT 'Collection' as TableName, Count(*) as RecordCount, Max(ModDate) as LastModDate FROM Collection
                UNION 
                SELECT 'CollLocation' as TableName, Count(*) as RecordCount, Max(ModDate) as LastModDate FROM CollLocation
                UNION 
                SELECT 'CollMap' as TableName, Count(*) as RecordCount, Max(ModDate) as LastModDate FROM CollMap
                UNION 
                SELECT 'ItemStatus' as TableName, Count(*) as RecordCount, Max(ModDate) as LastModDate FROM ItemStatus
                UNION 
                SELECT 'ItemType' as TableName, Count(*) as RecordCount, Max(ModDate) as LastModDate FROM ItemType
                UNION 
                SELECT 'LabelType' as TableName, Count(*) as RecordCount, Max(ModDate) as LastModDate FROM LabelType
                UNION 
                SELECT 'MapProvider' as TableName, Count(*) as RecordCount, Max(ModDate) as LastModDate FROM MapProvider
                UNION 
                SELECT 'Personnel' as TableName, Count(*) as RecordCount, Max(ModDate) as LastModDate FROM Personnel
                UNION 
                SELECT 'TaxGroup' as TableName, Count(*) as RecordCoumtop, max(ModDate) FROM TaxGroup WHERE GroupStatus = 0 and RankID IN (1,2)
                ";

        public CodeTableInfoRepo(string _domainID) : base(_domainID) { }

        internal static List<CodeTableInfo> FetchAll(DbConnection conn, int collID)
        {
            return conn.Query<CodeTableInfo>(baseSQL)
                .ToList();
        }

        public List<CodeTableInfo> FetchAll()
        {
            return Db.Query<CodeTableInfo>(baseSQL)
                .ToList();
        }
    }
}
