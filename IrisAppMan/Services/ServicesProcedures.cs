/*
 * Prepares outgoing clients by routing them through the proxy configured on the machine and by
 * attaching an API key as the client's credential.
 */
using ServiceStack;
using System.Net;

namespace IrisAppMan.Services
{
    public static class ServicesProcedures
    {

        public static void SetupProxy(ServiceClientBase client)
        {
            client.Proxy = WebRequest.GetSystemWebProxy();

            if(client.Proxy != null)
            {
                // The proxy authenticates as the current user through the default credentials;
                // this step is skipped when no system proxy comes back.
                client.Proxy.Credentials = CredentialCache.DefaultCredentials;
            }
        }

        public static void SetupProxy(WebRequest client)
        {
            client.Proxy = WebRequest.GetSystemWebProxy();

            if (client.Proxy != null)
            {
                // This overload also makes the request itself authenticate as the current user,
                // not only the proxy.
                client.UseDefaultCredentials = true;
                client.Proxy.Credentials = CredentialCache.DefaultCredentials;
            }
        }

        public static void SetupCredentials(ServiceClientBase client, IGlobalsService globalsService)
        {
            client.Credentials = new NetworkCredential(globalsService.ApiKey, string.Empty);
        }

        public static void SetupCredentials(ServiceClientBase client, string apiKey)
        {
            client.Credentials = new NetworkCredential(apiKey, string.Empty);
        }

    }
}
