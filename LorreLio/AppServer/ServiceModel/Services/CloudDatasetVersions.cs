/*
 * Names the two dataset version strings, 4.0 and 5.0, as constants.
 */
namespace LorreLio.AppServer.ServiceModel.Services
{
    public static class CloudDatasetVersions
    {
        public const string Version4 = "4.0";
        public const string Version5 = "5.0";
    }
}
