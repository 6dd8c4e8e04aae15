using SolbeTo.Internal;
using SolbeTo.Services;

namespace SolbeTo.Batch
{
    /// <summary>
    /// The batch processing credentials are the Iris login that queued work is imported with (the
    /// tokens the pending changes credentials dialog also remembers), so they are tested as a
    /// submit of pending changes tests them.
    /// </summary>
    public static class BatchLogin
    {
        public static bool TestCredentials(string user, string password)
        {
            var loggingService = new LoggingService();
            var globalsService = new GlobalsService(loggingService) { IrisDbVersion = DatasetServices.GetServerSchemaVersion() };
            return PendingChangesHelper.TestCredentials(user, password, FileHelpers.CreateWorkingTempFolder(), globalsService, loggingService);
        }
    }
}
