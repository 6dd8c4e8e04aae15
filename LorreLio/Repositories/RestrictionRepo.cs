/*
 * Reads rows of the Restriction table through Dapper and supplies its insert statement. The
 * constructor registers the table name on the inherited list. SQLStatement returns the insert text
 * for inserts and defers to the base class for every other update type. Both FetchAll methods run
 * the same select with no filter, one on a connection passed in by the caller and one on the
 * inherited Db.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using System.Collections.Generic;
using Dapper;
using System.Linq;

namespace LorreLio.Repositories
{
    class RestrictionRepo : RepositoryBase
    {
        /// <summary>
        /// With no WHERE clause, each FetchAll returns every row, mapped onto Restriction by column
        /// name.
        /// </summary>
        private const string sqlSelect = "SELECT RestrictID,RestrictCode,RestrictName,BlockType,IsDefault,Comment,Publish,Usage FROM Restriction ";
        private const string sqlInsert = "INSERT INTO Restriction(RestrictID,RestrictCode,RestrictName,BlockType,IsDefault,Comment,Publish,Usage) VALUES(@RestrictID,@RestrictCode,@RestrictName,@BlockType,@IsDefault,@Comment,@Publish,@Usage) ";
        private const string sqlUpdate = "UPDATE Restriction SET RestrictCode = @RestrictCode, RestrictName = @RestrictName, BlockType = @BlockType, IsDefault = @IsDefault , Comment = @Comment, Publish = @Publish, Usage = @Usage WHERE RestrictID, = @RestrictID ";
        #region Constructor
        public RestrictionRepo(string _domainID)
            : base(_domainID)
        {
            TableName.Add("Restriction");
        }
        #endregion
        #region Sql Statement(s)
        public override string SQLStatement(SQLUpdateType _updateType)
        {
            if (_updateType == SQLUpdateType.Insert)
                return sqlInsert;
            else
                return base.SQLStatement(_updateType);
        }
        #endregion
        internal static List<Restriction> FetchAll(RepositoryBase sender, System.Data.IDbConnection conn, int collID)
        {
            return conn.Query<Restriction>(sqlSelect).ToList();
        }
        #region Data Access
        public List<Restriction> FetchAll()
        {
            return Db.Query<Restriction>(sqlSelect).ToList();
        }
        #endregion
    }
}
