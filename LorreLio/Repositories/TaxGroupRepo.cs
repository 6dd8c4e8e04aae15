/*
 * Loads group rows and picks the table by connection type: TaxGroupPda for service connections,
 * TaxGroup otherwise. The instance FetchAll fills the select template with the table registered in
 * the constructor. The static FetchAll runs on a connection the caller already holds and chooses
 * the same table from the sender's connection type. Both return rows ordered by RankID, then
 * SortName.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorreLio.Repositories
{
    public class TaxGroupRepo : RepositoryBase
    {
        private const string sqlSelectFmt = "SELECT GroupID, GroupIDParent, GroupName, SortName,RankID FROM {0} ORDER BY RankID, SortName";
        private const string sqlSelectService = "SELECT GroupID, GroupIDParent, GroupName, SortName,RankID FROM TaxGroupPda ORDER BY RankID, SortName";
        private const string sqlSelectLocal = "SELECT GroupID, GroupIDParent, GroupName, SortName,RankID FROM TaxGroup ORDER BY RankID, SortName";
        private const string sqlInsert = "INSERT INTO TaxGroup(GroupID,GroupIDParent,GroupName,SortName,RankID) VALUES(@GroupID,@GroupIDParent,@GroupName,@SortName,@RankID) ";
        private const string sqlUpdate = "UPDATE TaxGroup SET GroupIDParent = @GroupIDParent,GroupName = @GroupName,SortName = @SortName,RankID = @RankID WHERE GroupID = @GroupID ";
        #region Constructor
        public TaxGroupRepo(string _domainID)
            : base(_domainID)
        {
            if (ConnectionType == ConnectionType.Service)
            {
                TableName.Add("TaxGroupPda");
            }
            else
            {
                TableName.Add("TaxGroup");
            }
        }
        #endregion
        #region Sql Statement(s)
        public override string SQLStatement(SQLUpdateType _updateType)
        {
            // Only insert text is supplied here; every other statement kind falls through to the
            // base implementation.
            if (_updateType == SQLUpdateType.Insert)
                return sqlInsert;
            else
                return base.SQLStatement(_updateType);
        }
        #endregion
        #region Business Logic

        /// <summary>
        /// Uses the caller's connection rather than Db, so another repository can run it on its own
        /// connection. The table choice mirrors the constructor, so both overloads read the same
        /// table for a given connection type.
        /// </summary>
        internal static List<TaxGroup> FetchAll(RepositoryBase sender, IDbConnection conn, int collID)
        {
            if (sender.ConnectionType == ConnectionType.Service)
            {
                return conn.Query<TaxGroup>(sqlSelectService).ToList();
            }
            return conn.Query<TaxGroup>(sqlSelectLocal).ToList();
        }
        #endregion
        #region Data Access
        public List<TaxGroup> FetchAll()
        {
            return Db.Query<TaxGroup>(FormatWithTableNames(sqlSelectFmt)).ToList();
        }
        #endregion
    }
}
