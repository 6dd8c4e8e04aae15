using System;
using System.Data;
using ServiceStack.OrmLite;

namespace LorreLio.Repositories
{
    /// <summary>
    /// The connections of the repositories, by domain name ("SERVER", "LOCAL"). The App Manager
    /// registers one OrmLite factory that knows both names.
    /// </summary>
    public static class ConnectionFactory
    {
        private static OrmLiteConnectionFactory _factory;

        public static void RegisterFactory(OrmLiteConnectionFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// An open connection of the domain.
        /// </summary>
        public static IDbConnection Open(string domainID)
        {
            if (_factory == null)
            {
                throw new InvalidOperationException("No connection factory is registered.");
            }

            return _factory.OpenDbConnection(domainID);
        }
    }
}
