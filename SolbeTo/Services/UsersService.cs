/*
 * Decides what the session user, or a person found by logon initials, may do, and lists personnel
 * for other callers. The permission checks share one role list, _roles. LoadRoles fills it from
 * the database for a person and collection, and IsInRole tests it on collection, module, exact
 * access level and a validity window around the current time. The data import check clears that
 * list around its own test and remembers a positive result.
 */
using SolbeTo.Internal;
using SolbeTo.Properties;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.BusinessLayer.Post.Pocos;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Personnel = TellaZo.DataLayer.Model.Personnel;

namespace SolbeTo.Services
{
    public class UsersService : IUsersService
    {
        private readonly IGlobalsService _globalsService;
        private readonly ILoggingService _loggingService;
        /// <summary>
        /// Once true, it stays true for the life of the service, and IsUserAllowedDataImport then
        /// returns true for any logon and collection without querying.
        /// </summary>
        private bool _isUserAllowedToImport;
        /// <summary>
        /// LoadRoles appends to this list, and only IsUserAllowedDataImport clears it.
        /// </summary>
        private readonly List<UserRole01> _roles = new List<UserRole01>();

        public UsersService(IGlobalsService globalsService, ILoggingService loggingService)
        {
            _globalsService = globalsService;
            _loggingService = loggingService;
        }


        /// <summary>
        /// Gets All Users
        /// </summary>
        /// <returns>List of Personnel</returns>
        public async Task<List<Personnel>> GetAllUsersAsync()
        {
            // Each call opens its own connection, and the using block disposes it with the
            // repository.
            using (var repoSource = new PersonnelRepo("SERVER", SqlServerOrmLiteDialectProviderEx.Instance.GetConnection()))
            {
                var result = await repoSource.FetchAllAsync();
                return result.ToList();
            }
        }

        public async Task<Personnel> GetUserByPerInitAsync(string persInit)
        {
            using (var repoSource = new PersonnelRepo("SERVER", SqlServerOrmLiteDialectProviderEx.Instance.GetConnection()))
            {
                // All personnel are fetched and filtered in memory with an exact, case-sensitive
                // comparison. The result is null when no row matches.
                var result = await repoSource.FetchAllAsync();
                var person = result.FirstOrDefault(p => p.PersInit == persInit);
                return person;
            }
        }

        /// <summary>
        /// Gets the users for the handheld
        /// </summary>
        /// <returns>List of CustomerUser</returns>
        public List<CustomerUser> GetHandheldUserList(int customerId)
        {
            using (var repoSource = new PersonnelRepoReadOnly("SERVER", SqlServerOrmLiteDialectProviderEx.Instance.GetConnection()))
            {
                var result = repoSource.FetchAll();
                var users = new List<CustomerUser>();

                // Only personnel with all five fields filled are returned, each tagged with the
                // given customerId.
                foreach (var personnel in result.Where(IsValid))
                {
                    users.Add(new CustomerUser()
                    {
                        CustomerId = customerId,
                        Email = personnel.EMail,
                        LogonInit = personnel.LogonInit,
                        UserInit = personnel.PersInit,
                        FirstName = personnel.FirstName,
                        LastName = personnel.LastName
                    });
                }

                return users;
            }
        }

        public bool IsUserAllowed()
        {
            // Collection 0 is replaced by 1 before roles are read for the selected collection.
            if (_globalsService.LastSelectedCollectionId == 0) _globalsService.LastSelectedCollectionId = 1;

            LoadRoles();

            // Write access means AccLevel exactly 3 on module 05. Because levels are compared for
            // equality, a level-15 role passes only through the admin check.
            return IsUserAdmin() ||
                IsInRole(_globalsService.LastSelectedCollectionId, _roles, SysModule.Module05AppManager, AccessLevel.Level03Write);
        }

        public bool IsUserAllowedDataImport(string logonInit, int collectionId)
        {
            // Only a true result is cached, so a refused user is checked against the database
            // again on the next call.
            if (_isUserAllowedToImport) return true;

            // Also called before user log in so collId not set
            // so must find persInit from logOnInit
            var connectionString = ServerConnectionStringService.Get();
            var factory = new OrmLiteConnectionFactory(connectionString, SqlServerDialect.Provider);
            using (var dbConnection = factory.Open())
            {
                // Single gives null when no person has this logon, and that denies access.
                var pers = dbConnection.Single<LorreLio.BusinessLayer.Post.Pocos.Personnel>(p => p.LogonInit == logonInit);
                if (pers == null) return false;

                // Clearing lets LoadRoles get past its early return, so the list holds only this
                // person's roles.
                _roles.Clear();
                LoadRoles(pers.PersInit, collectionId);
                // The admin rule of IsUserAdmin, on this person's roles alone: IsUserAdmin would
                // add the session user's roles when this person has none on the selected collection.
                var result = IsInRole(_globalsService.LastSelectedCollectionId, _roles, SysModule.Module00General, AccessLevel.Level15System) ||
                    IsInRole(_globalsService.LastSelectedCollectionId, _roles, SysModule.Module05AppManager, AccessLevel.Level15System) ||
                    IsInRole(collectionId, _roles, SysModule.Module82ExcelAndCsv, AccessLevel.Level03Write);

                // Clearing again keeps this person's roles from being read as the session user's
                // by later checks.
                _roles.Clear();

                // The IsUserAdmin call here loads the session user's roles into _roles. Its logged
                // value therefore concerns that user, not the person just checked.
                _loggingService.Info($"IsUserAllowedDataImport - hasAccess: {result}, Admin {IsUserAdmin()}, Collection {collectionId}");

                // Avoid so many database calls
                _isUserAllowedToImport = result;
                return result;
            }
        }

        public bool IsUserAdmin()
        {
            _loggingService.Info($"{nameof(IsUserAdmin)} Collection: {_globalsService.LastSelectedCollectionId}");

            if (_globalsService.LastSelectedCollectionId == 0)
            {
                _globalsService.LastSelectedCollectionId = 1;
                _loggingService.Info($"{nameof(IsUserAdmin)} Collection defaulted to 1");
            }

            LoadRoles();

            // A row with SysUnitID 0 counts for either module, and a row with CollID 0 counts for
            // every collection.
            var result = IsInRole(_globalsService.LastSelectedCollectionId, _roles, SysModule.Module00General, AccessLevel.Level15System) ||
                IsInRole(_globalsService.LastSelectedCollectionId, _roles, SysModule.Module05AppManager, AccessLevel.Level15System);

            _loggingService.Info($"{nameof(IsUserAdmin)} {result}");

            return result;
        }

        public bool HasAccountsRole()
        {
            LoadRoles();

            if (IsUserAdmin()) return true;

            // Unlike IsInRole, this ignores the collection. It looks only for SysUnitID 0 or 600
            // with AccLevel exactly 3 in a current validity window.
            return _roles.Any(r => (r.SysUnitID == 0 || r.SysUnitID == 600) &&
                                    (r.AccLevel == 3 && r.ValidFrom < DateTime.Now && r.ValidTo > DateTime.Now));
        }

        public string GetPersInitFromLogonInit(string logonInit)
        {
            var connectionString = ServerConnectionStringService.Get();
            var factory = new OrmLiteConnectionFactory(connectionString, SqlServerDialect.Provider);
            using (var dbConnection = factory.Open())
            {
                // Both sides are upper-cased, so the match ignores case. The first match is used,
                // and an empty string means none.
                var persList = dbConnection.Select<LorreLio.BusinessLayer.Post.Pocos.Personnel>(p => p.LogonInit.ToUpper() == logonInit.ToUpper());
                if (persList.Any())
                {
                    return persList.First().PersInit;
                }
            }

            return string.Empty;
        }

        private bool IsInRole(int collectionId, List<UserRole01> roles, SysModule module, AccessLevel level)
        {
            _loggingService.Info($"{nameof(IsInRole)}, module: {module}, level: {level}");

            // A row with CollID 0, SysUnitID 0 and AccLevel 15 that is valid from yesterday to
            // next year passes for any collection and module at level 15, but not for a level-3
            // check. Both validity bounds are exclusive.
            var result = roles.Any(r =>
                                    (r.CollID == collectionId || r.CollID == 0) &&
                                    (r.SysUnitID == (int)module || r.SysUnitID == 0) &&
                                    (r.AccLevel == (int)level && r.ValidFrom < DateTime.Now && r.ValidTo > DateTime.Now));

            _loggingService.Info($"{nameof(IsInRole)}, is in role {result}");

            return result;
        }

        /// <summary>
        /// Load roles only if collId has changed or roles are empty
        /// </summary>
        /// <param name="persInit">For data import</param>
        /// <param name="collectionId">For data import: the collection imported into, else the last selected one</param>
        private void LoadRoles(string persInit = null, int collectionId = 0)
        {
            // Only rows whose CollID equals the selected collection stop a reload. A list holding
            // just collection-0 or other-collection rows is queried again and appended to.
            if (_roles.Any(r => r.CollID == _globalsService.LastSelectedCollectionId)) return;

            // Direct data import form login page so set to user just entered
            if (persInit == null) persInit = _globalsService.PersInit;

            _loggingService.Info("LoadRoles, persInit " + persInit);
            var connectionString = ServerConnectionStringService.Get();
            var factory = new OrmLiteConnectionFactory(connectionString, SqlServerDialect.Provider);
            using (var dbConnection = factory.Open())
            {
                if (_globalsService.LastSelectedCollectionId == 0) _globalsService.LastSelectedCollectionId = 1;
                // A nonzero collectionId replaces the selected collection in the query, but the
                // early return above still tests the selected one.
                var collId = collectionId == 0 ? _globalsService.LastSelectedCollectionId : collectionId;
                var userRoles = dbConnection.Select<UserRole01>(u => (u.CollID == 0 || u.CollID == collId) && u.PersInit == persInit);
                _roles.AddRange(userRoles);

                // Level-15 rows from every collection are added, so a row matching both queries
                // appears twice, which the Any-based checks are unaffected by.
                var sysAdmin = dbConnection.Select<UserRole01>(u => u.PersInit == persInit && u.AccLevel == (int)AccessLevel.Level15System);
                _roles.AddRange(sysAdmin);
            }

            // The try block keeps a logging error from failing the role load, since the roles are
            // already in the list.
            if (Settings.Default.LogRoles)
            {
                try
                {
                    foreach (var role in _roles)
                    {
                        _loggingService.Info($"{nameof(LoadRoles)}, loaded role - CollID {role.CollID}, SysUnitID {role.SysUnitID}, AccLevel {role.AccLevel}, ValidFrom {role.ValidFrom}, ValidTo {role.ValidTo}");
                    }
                }
                catch (Exception ex)
                {
                    _loggingService.Error(ex, "LoadRoles, loading roles");
                }
            }
        }

        /// <summary>
        /// Personnel with missing values may cause sync problems.
        /// </summary>
        /// <param name="personnel">The personnel to evaluate</param>
        /// <returns>True if the instance contains no missing values</returns>
        private static bool IsValid(Personnel personnel)
        {
            // Null and empty strings both count as missing.
            return !string.IsNullOrEmpty(personnel.EMail) &&
                   !string.IsNullOrEmpty(personnel.FirstName) &&
                   !string.IsNullOrEmpty(personnel.LastName) &&
                   !string.IsNullOrEmpty(personnel.PersInit) &&
                   !string.IsNullOrEmpty(personnel.LogonInit);
        }
    }

    /// <summary>
    /// A role row read in LoadRoles. CollID 0 and SysUnitID 0 act as wildcards in IsInRole, and
    /// AccLevel is compared with AccessLevel values cast to int.
    /// </summary>
    public class UserRole01
    {
        public string PersInit { get; set; }
        public int CollID { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public int AccLevel { get; set; }
        public int SysUnitID { get; set; }
    }
}
