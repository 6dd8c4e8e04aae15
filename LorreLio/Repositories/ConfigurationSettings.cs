/*
 * Caches database connection strings from the application configuration, keyed by domain name,
 * behind one lock. GetConnectionString fills the cache one domain at a time and throws when a
 * domain has no usable entry. The ConnectionStrings property loads every configured string on its
 * first read and returns the shared dictionary itself.
 */
using System.Collections.Generic;
using System.Configuration;

using TellaZo.DataLayer;

namespace LorreLio.Repositories
{

    static public class ConfigurationSettings
    {
        #region Private members

        static private Dictionary<string, string> _connectionStrings = new Dictionary<string, string>();
        static private readonly object _sync = new object();
        /// <summary>
        /// Set by ReloadConnectionStrings and never cleared, so the full reload runs at most once.
        /// </summary>
        static private bool _allLoaded;

        #endregion Private members

        /// <summary>
        /// Uses the cached string for _domain, or reads it from ConfigurationManager on a miss. An
        /// absent or empty entry throws before anything is cached, so a later call consults the
        /// configuration again.
        /// </summary>
        static public string GetConnectionString(string _domain)
        {
            string _connectionString;
            lock (_sync)
            {
                _connectionStrings.TryGetValue(_domain, out _connectionString);

                if (string.IsNullOrEmpty(_connectionString))
                {
                    ConnectionStringSettings _settings = ConfigurationManager.ConnectionStrings[_domain];
                    _connectionString = _settings == null ? null : _settings.ConnectionString;

                    if (string.IsNullOrEmpty(_connectionString))
                        throw new System.Exception("Connection details for given domain cannot be found [" + _domain + "]");

                    // Access to the shared dictionary is serialized by the lock.
                    _connectionStrings[_domain] = _connectionString;
                }
            }
            return _connectionString;
        }

        #region Public members
        /// <summary>
        /// Called only while _sync is held. It clears the cache before adding every configured
        /// entry under its configured name.
        /// </summary>
        static private void ReloadConnectionStrings()
        {
            _connectionStrings.Clear();
            foreach (ConnectionStringSettings item in ConfigurationManager.ConnectionStrings)
            { 
                _connectionStrings.Add(item.Name, item.ConnectionString);
            }
            _allLoaded = true;
        }

        static public Dictionary<string, string> ConnectionStrings
        {
            get
            {
                // The first read triggers a reload of every configured string. That reload
                // replaces entries added one by one through GetConnectionString.
                lock (_sync)
                {
                    if (!_allLoaded)
                        ReloadConnectionStrings();

                    return _connectionStrings;
                }
            }
        }
        #endregion Public members
    }
}
