using SolbeTo.Services;

namespace SolbeTo.Batch
{
    /// <summary>
    /// Checks the Iris user that batch mode stores, with the same sign-on that the console helper
    /// makes with it when it posts an upload to the inbox.
    /// </summary>
    public static class BatchLogin
    {
        public static bool TestCredentials(string user, string password)
        {
            Corema.Data.Rules.DbConfig.InitDbConn();
            return GlobalsService.CredRules.Logon(user, password);
        }
    }
}
