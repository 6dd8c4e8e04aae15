/*
 * Loads the access levels currently in force for users, choosing the source by connection type. A
 * service connection derives them from user roles, role authorizations, system units and
 * collections, while a local connection reads a stored UserRoleAuth table with the same columns.
 * sqlSelect picks the query text and splices an optional extra condition into its {0} slot.
 * SearchFor adds a PersInit filter, FetchAllActive adds none, and SQLStatement supplies the insert
 * for the local table.
 */
using System.Collections.Generic;
using System.Linq;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Dapper;

namespace LorreLio.Repositories
{
    public class UserRoleAuthRepo : RepositoryBase
    {
        /// <summary>
        /// A role with CollID 0 matches every collection. The second branch grants level 7 on units
        /// 1000 to 1099 to every user role. Grouping keeps the highest level per person,
        /// collection, module and validity window, so levels 3 and 5 yield 5.
        /// </summary>
        private const string sqlSelectFromService = "SELECT PersInit, CollID, Max(AccLevel) as AccLevel, SysUnitID AS Module, ValidFrom,ValidTo FROM \r\n(\r\n    SELECT t1.UserRoleID, t2.RoleAuthID, t1.PersInit, t4.CollID, t1.RoleID, t1.ValidFrom, t1.ValidTo, t2.AccLevel, t3.SysUnitID, t3.Class    \r\n    FROM UserRole t1  \r\n    INNER JOIN RoleAuth t2 ON t1.RoleID = t2.RoleID  \r\n    INNER JOIN SysUnit t3 ON t2.SysUnitID = t3.SysUnitID \r\n    INNER JOIN Collection t4 ON (t1.CollID = t4.CollID OR t1.CollID = 0)\r\n    WHERE t3.SysUnitID IN (0,100,101,150,151,153,200,201,508,509) \r\n  UNION \r\n     SELECT t1.UserRoleID, 0, t1.PersInit, t4.CollID, t1.RoleID, t1.ValidFrom, t1.ValidTo, 7, t3.SysUnitID, t3.Class    \r\n     FROM UserRole t1  INNER JOIN SysUnit t3 ON t3.SysUnitID >= 1000 AND t3.SysUnitID <= 1099  \r\n     INNER JOIN Collection t4 ON (t1.CollID = t4.CollID OR t1.CollID = 0)\r\n     ) AS Z\r\nWHERE CURRENT_TIMESTAMP BETWEEN ValidFrom AND ValidTo {0} \r\nGROUP BY PersInit, CollID, SysUnitID, ValidFrom, ValidTo";
        private const string sqlSelectLocal = "SELECT PersInit,CollID,Module,AccLevel,ValidFrom,ValidTo FROM UserRoleAuth WHERE CURRENT_TIMESTAMP BETWEEN ValidFrom AND ValidTo {0} ";
        private const string sqlInsert = "INSERT INTO UserRoleAuth(PersInit,CollID,Module,AccLevel,ValidFrom,ValidTo) VALUES(@PersInit,@CollID,@Module,@AccLevel,@ValidFrom,@ValidTo) ";
        private const string sqlUpdate = "UPDATE UserRoleAuth SET CollID = @CollID,Module = @Module,AccLevel = @AccLevel,ValidFrom = @ValidFrom,ValidTo = @ValidTo WHERE PersInit = @PersInit ";
        #region Constructor
        public UserRoleAuthRepo(string _domainID)
            : base(_domainID)
        {
        }
        #endregion
        #region SQL
        private string sqlSelect(string parameters)
        {
            // The placeholder takes raw SQL text, so both callers pass only fixed fragments, and
            // values such as PersInit are bound as Dapper parameters.
            return string.Format(ConnectionType == ConnectionType.Service ? sqlSelectFromService : sqlSelectLocal, parameters);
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
        #region Business Logic
        public List<UserRoleAuth> SearchFor(string persInit)
        {
            return Db.Query<UserRoleAuth>(sqlSelect(" AND PersInit = @PersInit "), new { PersInit = persInit }).ToList();
        }
        #endregion
        #region Data Access
        public List<UserRoleAuth> FetchAllActive()
        {
            return Db.Query<UserRoleAuth>(sqlSelect(string.Empty)).ToList();
        }
        #endregion
    }
}
