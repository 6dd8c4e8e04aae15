/*
 * Reads configuration key/value rows through the shared repository base. The constructor registers
 * the table name that fills the select template. SQLStatement hands back insert, update and delete
 * text and defers any other kind to the base class. FetchAll runs the select through Dapper and
 * then appends a fixed application version entry to the result.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace LorreLio.Repositories
{
    public class SysConfigRepo : RepositoryBase
    {
        /// <summary>
        /// The {0} placeholder is filled by FormatWithTableNames with the name registered in the
        /// constructor. There is no WHERE clause, so every row is returned.
        /// </summary>
        private const string sqlSelectFmt = "SELECT SysKey, SysValue, SysDescr, SysAccess FROM {0} ";

        private const string sqlUpdate = "UPDATE SysConfig SET SysValue = @SysValue, SysDescr = @SysDescr, SysAccess = @SysAccess WHERE SysKey = @SysKey";

        private const string sqlInsert = "INSERT INTO SysConfig(SysKey,SysValue,SysDescr,SysAccess) VALUES(@SysKey,@SysValue,@SysDescr,@SysAccess)";

        private const string sqlDelete = "DELETE Sysconfig WHERE SysKey = @SysKey";

        #region Sql Statement(s)
        public override string SQLStatement(SQLUpdateType _updateType)
        {
            switch (_updateType)
            {
                case SQLUpdateType.Insert:
                    return sqlInsert;
                case SQLUpdateType.Update:
                    return sqlUpdate;
                case SQLUpdateType.Delete:
                    return sqlDelete;
                default:
                    return base.SQLStatement(_updateType);
            }
        }
        #endregion
        #region Constructor
        public SysConfigRepo(string _domainID)
            : base(_domainID)
        {
            // Both branches register the same table, so service and local connections read the
            // same rows.
            if (ConnectionType == ConnectionType.Service)
            {
                TableName.Add("SysConfig");
            }
            else
            {
                TableName.Add("SysConfig");
            }
        }
        #endregion Constructor
        #region Data Access
        public List<SysConfig> FetchAll()
        {
            List<SysConfig> l = Db.Query<SysConfig>(FormatWithTableNames(sqlSelectFmt)).ToList();
            // The version entry is added in memory after the query, so it is last in the list and
            // never comes from the table. Its other fields keep their defaults.
            l.Add(new SysConfig { SysKey = "APPDBVER", SysValue = "1.0.1" });
            return l;
        }
        #endregion Data Access
    }
}
