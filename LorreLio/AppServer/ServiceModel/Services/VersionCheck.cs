/*
 * Defines the /versioncheck request, which sends a customer uuid with Android, iOS and app-manager
 * version strings. The reply holds three flags: an upgrade warning, a limited-function warning and
 * a critical stop.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
    [Route("/versioncheck")]
    public class VersionCheck : IReturn<VersionCheckResponse> 
    {
        /// <summary>
        /// Customer IrisUuId Guid
        /// </summary>
        public string CustomerUuid { get; set; }
        public string AndroidVersion { get; set; }
        public string IosVersion { get; set; }
        public string AppManVersion { get; set; }
    }

    public class VersionCheckResponse
    {
        public bool ShowUpgradeWarning { get; set; }
        public bool ShowUpgradeLimitFuncWarning { get; set; }
        public bool StopAppWithCriticalError { get; set; }
    }
}
