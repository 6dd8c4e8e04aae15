/*
 * Exposes the connection string held in the roaming settings through two accessors.
 */
using SolbeTo.Internal;
using Polly;

namespace SolbeTo.Services
{
    using SolbeTo.WebClients;
    using ServiceStack;

    public static class ServerConnectionStringService
    {
        public static string Get()
        {
            var cs = RoamingSettings.Default.ConnectionString;

            return cs;
        }

        /// <summary>
        /// Delegates to Get, so both accessors return the same value.
        /// </summary>
        public static string GetForChanges()
        {
            return Get();
        }
    }
}
