/*
 * Asks the AppServer for this customer's Solrivo schema version and App Manager version. Each call
 * builds a client from the globals, sends one request and disposes the client. CheckForUpdate also
 * compares the running program's file version with the newest one the server lists.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using SolbeTo.Properties;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Services;
using ServiceStack;

namespace SolbeTo.Services
{
    public class SolrivoVersionService : ISolrivoVersionService
    {
        /// <summary>
        /// The schema version of the V5 (Solrivo) model.
        /// </summary>
        private const string Version2 = "2.0";

        private readonly IGlobalsService _globalsService;
        private readonly ILoggingService _loggingService;

        public SolrivoVersionService(IGlobalsService globalsService, ILoggingService loggingService)
        {
            _globalsService = globalsService;
            _loggingService = loggingService;
        }

        /// <summary>
        /// Reads the file version of the executing assembly's file. It is null when that file has
        /// no version resource.
        /// </summary>
        private static string AppManagerVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Sends the fixed "2.0" and returns only the server's Success flag. The logged Version is
        /// the one the server answers with.
        /// </summary>
        public async Task<bool> SetToVersion2Async()
        {
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                var response = await client.SendAsync(new SetSolrivoVersion
                {
                    CustomerUuid = _globalsService.InstitutionGuid.ToString(),
                    Version = Version2
                });

                _loggingService.Info($"SetToVersion2Async: {response.Success}, {response.Version}");
                return response.Success;
            }
        }

        /// <summary>
        /// Both flags must be true, so a call the server reports as failed also reads as not
        /// version 2.
        /// </summary>
        public async Task<bool> IsVersion2Async()
        {
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                var response = await client.SendAsync(new SolrivoVersion
                {
                    CustomerUuid = _globalsService.InstitutionGuid.ToString()
                });

                return response.Success && response.IsVersion2;
            }
        }

        /// <summary>
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        public async Task<VersionCheckResponse> CanRunThisVersion()
        {
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                return await client.SendAsync(new VersionCheck
                {
                    CustomerUuid = _globalsService.InstitutionGuid.ToString(),
                    AppManVersion = AppManagerVersion()
                });
            }
        }

        /// <summary>
        /// Compares this program's file version with the latest App Manager version the server
        /// holds; a server row outside its validity period counts as no newer version. A failed
        /// call is logged and counts as no newer version, so it never stops the start.
        /// </summary>
        public async Task<(bool IsBehindTheServer, string VersionStatusMessage)> CheckForUpdate()
        {
            // The local version is read before the call, so it is also available for the log and
            // the message below.
            var thisVersion = AppManagerVersion();
            AppInfo appInfo;
            try
            {
                using (var client = ServicesProcedures.CreateClient(_globalsService))
                {
                    // A null response leaves appInfo null, and the version check below treats that
                    // as no newer version.
                    appInfo = (await client.SendAsync(new GetAppInfo { AppId = AppInfo.IrisBGAppMan }))?.AppInfo;
                }
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // Only WebServiceException and WebException are caught; any other exception
                // propagates.
                _loggingService.Error(ex, "CheckForUpdate failed");
                return (false, string.Empty);
            }

            // The validity bounds are inclusive: a time equal to ValidFromUtc or ValidToUtc still
            // counts as valid.
            var now = DateTime.UtcNow;
            if (appInfo == null || now < appInfo.ValidFromUtc || now > appInfo.ValidToUtc
                || !Version.TryParse(thisVersion, out var current)
                || !Version.TryParse(appInfo.AppVersionCur, out var latest)
                || current >= latest)
            {
                return (false, string.Empty);
            }

            _loggingService.Info($"CheckForUpdate: {thisVersion} is behind {appInfo.AppVersionCur}");
            // The format receives the local version first and the server's version second.
            return (true, string.Format(Resources.VersionBehindServerFormat, thisVersion, appInfo.AppVersionCur));
        }
    }
}
