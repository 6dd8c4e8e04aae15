/*
 * Two repositories of the Personnel table. PersonnelRepo reads and bulk-inserts the columns the
 * handheld files hold. PersonnelRepoReadOnly also reads FirstName and LastName and has no write
 * statement. Both sort by FullName and read through Db, which is the caller's connection when one
 * is given and otherwise the domain's, opened on first use.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace LorreLio.Repositories
{
    public class PersonnelRepo : RepositoryBase
    {
        private const string sqlSelect = "SELECT PersInit, LogonInit, FullName, Phone, EMail FROM Personnel ORDER BY FullName";
        private const string sqlInsert = "INSERT INTO Personnel(PersInit, LogonInit, FullName, Phone, EMail) " +
                                         "VALUES(@PersInit, @LogonInit, @FullName, @Phone, @EMail) ";

        public PersonnelRepo(string _domainID) : base(_domainID)
        {
            TableName.Add(nameof(Personnel));
        }

        /// <summary>
        /// Chains to the domain constructor first so the table name is registered, then makes Db
        /// the given connection; ConnectionType is then decided by that connection's kind (SQLite
        /// is Local) instead of the domain name.
        /// </summary>
        public PersonnelRepo(string _domainID, IDbConnection externalConnection) : this(_domainID)
        {
            SetExternalConnection(externalConnection);
        }

        public override string SQLStatement(SQLUpdateType _updateType)
        {
            return _updateType == SQLUpdateType.Insert ? sqlInsert : base.SQLStatement(_updateType);
        }

        internal static List<Personnel> FetchAll(RepositoryBase sender, IDbConnection conn, int collID)
        {
            return conn.Query<Personnel>(sqlSelect).ToList();
        }

        public List<Personnel> FetchAll()
        {
            return FetchAll(this, Db, 0);
        }

        public async Task<IEnumerable<Personnel>> FetchAllAsync()
        {
            // Returns Dapper's sequence as it is, not a List.
            return await Db.QueryAsync<Personnel>(sqlSelect);
        }
    }

    /// <summary>
    /// Reads the Iris personnel with their first and last names, which the handheld files do not
    /// hold; it writes nothing.
    /// </summary>
    public class PersonnelRepoReadOnly : RepositoryBase
    {
        private const string sqlSelect = "SELECT PersInit, LogonInit, FullName, FirstName, LastName, Phone, EMail FROM Personnel ORDER BY FullName";

        /// <summary>
        /// Db is the caller's connection; with no Insert statement, BulkInsert on this repository
        /// throws NotSupportedException.
        /// </summary>
        public PersonnelRepoReadOnly(string _domainID, IDbConnection externalConnection) : base(_domainID)
        {
            TableName.Add(nameof(Personnel));
            SetExternalConnection(externalConnection);
        }

        public List<Personnel> FetchAll()
        {
            return Db.Query<Personnel>(sqlSelect).ToList();
        }
    }
}
