/*
 * Reads and writes Briefcase rows for one domain through the RepositoryBase connection. FetchAll
 * runs the DomainID-filtered select with Dapper, and SQLStatement hands the base class the insert
 * or update text, leaving any other update type to the base implementation.
 */
using TellaZo.DataLayer.Model;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace LorreLio.Repositories
{
    internal class BriefcaseRepo : RepositoryBase
    {
        private const string sql = "SELECT BriefcaseUuid, BriefcaseID, CollID, Status, ModInit, ModDate, RegInit, RegDate FROM Briefcase WHERE DomainID = @DomainID";

        private const string sqlInsert = "INSERT INTO Briefcase(BriefcaseUuid, BriefcaseID, CollID, Status, ModInit, ModDate, RegInit, RegDate) " +
                                                 "VALUES(@BriefcaseUuid,@BriefcaseID,@CollID,@Status,@ModInit,@ModDate,@RegInit,@RegDate) ";
        /// <summary>
        /// Rows are matched on BriefcaseUuid alone, so every listed column, including RegInit and
        /// RegDate, is overwritten from the supplied object.
        /// </summary>
        private const string sqlUpdate = "UPDATE Briefcase " +
                                                 "SET BriefcaseID = @BriefcaseID,CollID = @CollID,Status = @Status,ModInit = @ModInit,ModDate = @ModDate,RegInit = @RegInit,RegDate = @RegDate " +
                                                 "WHERE BriefcaseUuid = @BriefcaseUuid ";
        private const string sqlDelete = "DELETE Briefcase WHERE BriefcaseUuid = @BriefcaseUuid ";

        public override string SQLStatement(SQLUpdateType _updateType)
        {
            switch (_updateType)
            {
                case SQLUpdateType.Insert:
                    return sqlInsert;
                case SQLUpdateType.Update:
                    return sqlUpdate;
                default:
                    return base.SQLStatement(_updateType);
            }
        }


        public BriefcaseRepo(string _domainID) : base(_domainID) { }


        public List<global::TellaZo.DataLayer.Model.Briefcase> FetchAll()
        {
            return Db.Query<global::TellaZo.DataLayer.Model.Briefcase>(sql, new { DomainID }).ToList();
        }
    }

}
