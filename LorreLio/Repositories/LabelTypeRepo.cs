/*
 * Reads the LabelType table sorted by LabelName and supplies the Insert statement that
 * RepositoryBase's BulkInsert runs for LabelType rows; any other kind of write falls to the base,
 * which throws NotSupportedException.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorreLio.Repositories
{
    public class LabelTypeRepo : RepositoryBase
    {
        private const string sqlSelect = "SELECT LabelTypeID, LabelCode, LabelName, LabelDescr, ItemTypeID, LabelUsage FROM LabelType ORDER BY LabelName";
        private const string sqlInsert = "INSERT INTO LabelType(LabelTypeID, LabelCode, LabelName, LabelDescr, ItemTypeID, LabelUsage) " +
                                         "VALUES(@LabelTypeID, @LabelCode, @LabelName, @LabelDescr, @ItemTypeID, @LabelUsage) ";

        public LabelTypeRepo(string _domainID) : base(_domainID)
        {
            // Becomes {0} in FormatWithTableNames.
            TableName.Add(nameof(LabelType));
        }

        public override string SQLStatement(SQLUpdateType _updateType)
        {
            return _updateType == SQLUpdateType.Insert ? sqlInsert : base.SQLStatement(_updateType);
        }

        /// <summary>
        /// Reads through the connection it is handed, not the repository's own.
        /// </summary>
        internal static List<LabelType> FetchAll(RepositoryBase sender, IDbConnection conn, int collID)
        {
            return conn.Query<LabelType>(sqlSelect).ToList();
        }

        public List<LabelType> GetAll()
        {
            // Db opens the domain's connection when it is first read.
            return FetchAll(this, Db, 0);
        }
    }
}
