/*
 * Looks up user login records and checks passwords against them. The sqlSelect property picks a
 * query by connection type: service connections join Personnel for the full name, and local ones
 * read it from UserAuth. GetByID and Authenticate append a PersInit filter to that query.
 * FetchAllActive adds an active-period filter, but only for service connections.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace LorreLio.Repositories
{
    public class UserAuthRepo : RepositoryBase
    {
        private const string sqlSelectService = "SELECT t0.PersInit, t1.FullName, t0.Password FROM UserAuth t0 INNER JOIN Personnel t1 ON t0.PersInit = t1.PersInit ";
        private const string sqlSelectLocal = "SELECT t0.PersInit, t0.FullName, t0.Password FROM UserAuth t0 ";
        private const string wherePersInit = " WHERE t0.PersInit = @PersInit";
        /// <summary>
        /// Compares the database's current time with each row's ActiveFrom and ActiveTo. BETWEEN
        /// includes both ends.
        /// </summary>
        private const string whereActive = " WHERE CURRENT_TIMESTAMP BETWEEN ActiveFrom AND ActiveTo";
        private const string sqlInsert = "INSERT INTO UserAuth(PersInit,FullName,Password) VALUES(@PersInit,@FullName,@Password) ";
        private const string sqlUpdate = "UPDATE Codelist SET FullName = @FullName,Password = @Password WHERE PersInit = @PersInit ";
        #region Constructor
        public UserAuthRepo(string _domainID)
            : base(_domainID)
        {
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
        private string sqlSelect
        {
            get
            {
                if (ConnectionType == ConnectionType.Service)
                {
                    return sqlSelectService;
                }
                else
                {
                    return sqlSelectLocal;
                }
            }
        }
        #endregion
        #region Business Logic
        public UserAuth GetByID(string persInit)
        {
            // FirstOrDefault yields null when no row has this PersInit.
            return Db.Query<UserAuth>(sqlSelect + wherePersInit, new { PersInit = persInit })
                .FirstOrDefault();
        }
        #endregion
        #region Data Access
        public List<UserAuth> FetchAllActive()
        {
            // The active-period filter applies only to service connections; local connections
            // return every row.
            if (ConnectionType == ConnectionType.Service)
            {
                return Db.Query<UserAuth>(sqlSelect + whereActive)
                    .ToList();
            }
            return Db.Query<UserAuth>(sqlSelect)
                .ToList();
        }

        public bool Authenticate(string _userInit, string _userPwd, out UserAuth result)
        {
            result = Db.Query<UserAuth>(sqlSelect + wherePersInit, new { PersInit = _userInit })
                .FirstOrDefault();
            if (result == null)
            {
                return false;
            }
            // A missing or blank stored password always fails before any hashing. The fetched
            // record is still left in result.
            if (string.IsNullOrWhiteSpace(result.Password))
            {
                return false;
            }
            // Tries three hash inputs in turn and accepts the first match: the password followed
            // by the user initials, then the password alone, then the lower-cased password. For
            // example, for user "AB" and password "Pw", the hashes of "PwAB", "Pw" and "pw" are
            // compared in that order.
            if (Encryption64.CreateSHA1Hash(_userPwd + _userInit) != result.Password)
            {
                if (Encryption64.CreateSHA1Hash(_userPwd) != result.Password)
                {
                    if (Encryption64.CreateSHA1Hash(_userPwd.ToLower()) != result.Password)
                    {
                        // When all three comparisons fail, the out value is replaced with an empty
                        // UserAuth, so the fetched record with its stored hash is not handed back.
                        result = new UserAuth();
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion
    }
}
