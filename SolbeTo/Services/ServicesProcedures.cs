/*
 * Sets up web service clients with the system proxy and an API-key credential, and builds a retry
 * policy for their calls. ServiceStack clients and WebRequest objects get the proxy and
 * credentials assigned directly. PolicyServiceClient instead gets flags, so that the client
 * applies these settings to its internal client. CreateClient combines both steps for the web
 * server named by the globals service. The retry policy covers network, web service,
 * network-readiness and serialization failures.
 */
using System.Net;
using Polly;
using Polly.Retry;
using SolbeTo.Internal;

namespace SolbeTo.Services
{
    using SolbeTo.WebClients;
    using ServiceStack;
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    public static class ServicesProcedures
    {
        public static void SetupProxy(ServiceClientBase client)
        {
            client.Proxy = WebRequest.GetSystemWebProxy();
            // The null check guards the credential assignment; default credentials let the proxy
            // authenticate as the current user.
            if (client.Proxy != null) client.Proxy.Credentials = CredentialCache.DefaultCredentials;
        }

        public static void SetupProxy(WebRequest client)
        {
            client.Proxy = WebRequest.GetSystemWebProxy();
            if (client.Proxy != null)
            {
                client.UseDefaultCredentials = true;
                client.Proxy.Credentials = CredentialCache.DefaultCredentials;
            }
        }

        public static void SetupCredentials(ServiceClientBase client, IGlobalsService globalsService)
        {
            // The API key from the roaming settings is sent as the user name, with an empty
            // password.
            client.Credentials = new NetworkCredential(RoamingSettings.Default.ApiKey, string.Empty);
        }

        public static void SetupCredentials(ServiceClientBase client)
        {
            client.Credentials = new NetworkCredential(RoamingSettings.Default.ApiKey, string.Empty);
        }

        public static void SetupCredentials(ServiceClientBase client, string apiKey)
        {
            client.Credentials = new NetworkCredential(apiKey, string.Empty);
        }

        public static void SetupProxy(PolicyServiceClient client)
        {
            // Only a flag is set here; no proxy object is assigned on this client itself.
            client.SetProxyOnInternalClient = true;
        }

        public static void SetupCredentials(PolicyServiceClient client, IGlobalsService globalsService)
        {
            client.SetCredentialsOnInternalClient = true;
        }

        public static void SetupCredentials(PolicyServiceClient client, string apiKey)
        {
            client.Credentials = new NetworkCredential(apiKey, string.Empty);
            // The credential is stored first, and the flag then marks it for use on the internal
            // client.
            client.SetCredentialsOnInternalClient = true;
        }

        /// <summary>
        /// A client for the web server of the globals, with the system proxy and the API key.
        /// </summary>
        public static PolicyServiceClient CreateClient(IGlobalsService globalsService)
        {
            var client = new PolicyServiceClient(globalsService.WebServer.AbsoluteUri);
            SetupProxy(client);
            SetupCredentials(client, globalsService);
            return client;
        }

        public static AsyncRetryPolicy GetAsyncRetryPolicy()
        {
            // Ten retries with a fixed two-second pause, so a call that keeps failing runs 11
            // times before the last exception propagates.
            var policy = Policy.Handle<WebException>().Or<WebServiceException>().Or<NetworkNotReadyException>().Or<SerializationException>().WaitAndRetryAsync(
                10,
                i => TimeSpan.FromSeconds(2));

            return policy;
        }
    }
}
