using System.Configuration;
using ServiceStack;

namespace LorreLio.BusinessLayer.Helpers
{
    public static class RegisterLicenseHelper
    {
        /// <summary>
        /// Registers the ServiceStack licence key that the app's configuration holds under
        /// "servicestack:license". Without one, nothing is registered and ServiceStack keeps its free
        /// limits.
        /// </summary>
        public static void Register()
        {
            var licenseKey = ConfigurationManager.AppSettings["servicestack:license"];
            if (!string.IsNullOrWhiteSpace(licenseKey))
            {
                Licensing.RegisterLicense(licenseKey);
            }
        }
    }
}
