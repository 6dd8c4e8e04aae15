using System.Collections.Generic;
using System.Configuration;

using TellaZo.DataLayer;

namespace LorreLio.Repositories
{

    /// <summary>
    /// Caches connection strings by domain name. Entries stay cached until ReloadConnectionStrings
    /// runs.
    /// </summary>
    static public class ConfigurationSettings
    {
        #region Private members

        static private Dictionary<string, string> _connectionStrings = new Dictionary<string, string>();

        #endregion Private members

        static public string GetConnectionString(string _domain)
        {
            string _connectionString;
            _connectionStrings.TryGetValue(_domain, out _connectionString);
           
            // A missing or empty cached entry triggers a fresh read from the config file. An
            // unknown domain throws instead of returning null.
            if (string.IsNullOrEmpty(_connectionString))
            {
                ConnectionStringSettings _settings = ConfigurationManager.ConnectionStrings[_domain];
                _connectionString = _settings == null ? null : _settings.ConnectionString;
                
                if (string.IsNullOrEmpty(_connectionString))
                    throw new System.Exception("Connection details for given domain cannot be found [" + _domain + "]");

                // Add throws if another thread cached the same key first, because the dictionary
                // is shared without locking.
                _connectionStrings.Add(_domain, _connectionString);
            }
            return _connectionString;
        }

        #region Public members
        static private void ReloadConnectionStrings()
        {
            _connectionStrings.Clear();
            foreach (ConnectionStringSettings item in ConfigurationManager.ConnectionStrings)
            { 
                _connectionStrings.Add(item.Name, item.ConnectionString);
            }
        }

        static public Dictionary<string, string> ConnectionStrings
        {
            get
            {
                // An empty cache triggers a reload of every configured string. That reload
                // replaces entries added one by one through GetConnectionString.
                if (_connectionStrings.Count == 0)
                    ReloadConnectionStrings();
                
                return _connectionStrings;
            }
        }
        #endregion Public members
    }
}
