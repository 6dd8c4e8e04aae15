/*
 * Adapts ServiceStack's ServiceClientBase to an XML service by handing each overridden async GET,
 * PUT, DELETE and send call to a new XmlServiceClient for the stored URL. Every such call runs
 * inside the retry policy from ServicesProcedures, logs the request type or URL, and disposes its
 * inner client once the awaited call completes. Two properties, read each time a client is built,
 * decide whether proxy and credential setup is applied to those inner clients. Serialization done
 * by this class itself uses DataContractSerializer with an XML content type, and one specific
 * XmlException is turned into a default result.
 */
using SolbeTo.Services;
using Polly;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using NLog;
using ServiceStack;
using Serialization = ServiceStack.Serialization;
using Web = ServiceStack.Web;

namespace SolbeTo.WebClients
{
    public class PolicyServiceClient : ServiceClientBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string _url;
        /// <summary>
        /// A client is built per call and the two flags are read at that moment, so changing them
        /// affects later calls only, not clients already in use.
        /// </summary>
        private XmlServiceClient GetClient()
        {
            var client = new XmlServiceClient(_url);

            // Proxy and credential setup are delegated to ServicesProcedures and run only when the
            // matching flag is true; both flags start out false.
            if (SetProxyOnInternalClient)
                ServicesProcedures.SetupProxy(client);

            if(SetCredentialsOnInternalClient)
                ServicesProcedures.SetupCredentials(client);

            return client;
        }

        public bool SetProxyOnInternalClient { get; set; }
        public bool SetCredentialsOnInternalClient { get; set; }

        public PolicyServiceClient(string url)
        {
            _url = url;
        }

        public override async Task<TResponse> GetAsync<TResponse>(IReturn<TResponse> requestDto)
        {
            // The client is created inside the lambda, so if the policy runs the delegate more
            // than once, each attempt logs again and gets its own new client.
            return await ServicesProcedures.GetAsyncRetryPolicy().ExecuteAsync(async () =>
            {
            Logger.Info($"Calling GetAsync {requestDto.GetType().Name}");
              using (var client = GetClient())
                {
                    return await client.GetAsync(requestDto);
                }
            });
        }

        public override Task<TResponse> GetAsync<TResponse>(object requestDto)
        {
            // Unlike the async overloads, this returns the policy's task directly, so results and
            // exceptions reach the caller through that task.
            return ServicesProcedures.GetAsyncRetryPolicy().ExecuteAsync(async () =>
            {
                Logger.Info($"Calling GetAsync {requestDto.GetType().Name}");
                using (var client = GetClient())
                {
                    return await client.GetAsync<TResponse>(requestDto);
                }
            });
        }

        /// <summary>
        /// This overload and the IReturnVoid one send the request through the configured client.
        /// </summary>
        public override Task<TResponse> GetAsync<TResponse>(string relativeOrAbsoluteUrl)
        {
            return ServicesProcedures.GetAsyncRetryPolicy().ExecuteAsync(async () =>
            {
                Logger.Info($"Calling GetAsync {relativeOrAbsoluteUrl}");
                using (var client = GetClient())
                {
                    return await client.GetAsync<TResponse>(relativeOrAbsoluteUrl);
                }
            });
        }

        public override Task GetAsync(IReturnVoid requestDto)
        {
            // The lambda awaits the call, so the using block disposes the client only after that
            // task finishes.
            return ServicesProcedures.GetAsyncRetryPolicy().ExecuteAsync(async () =>
            {
                Logger.Info($"Calling GetAsync {requestDto.GetType().Name}");
                using (var client = GetClient())
                {
                    await client.GetAsync(requestDto);
                }
            });
        }

        public override async Task<TResponse> SendAsync<TResponse>(object request)
        {
            return await ServicesProcedures.GetAsyncRetryPolicy().ExecuteAsync(async () =>
            {
                Logger.Info($"Calling SendAsync(object) {request.GetType().Name}");
                using (var client = GetClient())
                {
                    return await client.SendAsync<TResponse>(request);
                }
            });
        }

        public override async Task<TResponse> SendAsync<TResponse>(object request, CancellationToken token)
        {
            // The token is passed only to the inner SendAsync call; ExecuteAsync is invoked
            // without it.
            return await ServicesProcedures.GetAsyncRetryPolicy().ExecuteAsync(async () =>
            {
                Logger.Info($"Calling SendAsync {request.GetType().Name}");
                using (var client = GetClient())
                {
                    return await client.SendAsync<TResponse>(request, token);
                }
            });
        }

        public override async Task<TResponse> PutAsync<TResponse>(IReturn<TResponse> requestDto)
        {
            return await ServicesProcedures.GetAsyncRetryPolicy().ExecuteAsync(async () =>
            {
                Logger.Info($"Calling PutAsync {requestDto.GetType().Name}");
                using (var client = GetClient())
                {
                    return await client.PutAsync(requestDto);
                }
            });
        }

        public override async Task<TResponse> DeleteAsync<TResponse>(IReturn<TResponse> requestDto)
        {
            return await ServicesProcedures.GetAsyncRetryPolicy().ExecuteAsync(async () =>
            {
                Logger.Info($"Calling DeleteAsync {requestDto.GetType().Name}");
                using (var client = GetClient())
                {
                    return await client.DeleteAsync(requestDto);
                }
            });
        }

        public override string Format => "xml";
        /// <summary>
        /// Built from Format, this yields application/xml.
        /// </summary>
        public override string ContentType => "application/" + Format;

        /// <summary>
        /// Deserializing through this delegate uses ServiceStack.Text's XmlSerializer, while
        /// DeserializeFromStream below uses DataContractSerializer.
        /// </summary>
        public override Web.StreamDeserializerDelegate StreamDeserializer => ServiceStack.Text.XmlSerializer.DeserializeFromStream;

        public override void SerializeToStream(Web.IRequest requestContext, object request, Stream stream)
        {
            // A null request leaves the stream untouched.
            if (request == null) return;
            Serialization.DataContractSerializer.Instance.SerializeToStream(request, stream);
        }

        public override T DeserializeFromStream<T>(Stream stream)
        {
            try
            {
                return Serialization.DataContractSerializer.Instance.DeserializeFromStream<T>(stream);
            }
            catch (XmlException ex)
            {
                // Only an XmlException whose message is exactly this text becomes default(T),
                // which is null for reference types; the check compares message strings, and every
                // other XmlException is rethrown with its original stack.
                if (ex.Message == "Unexpected end of file.")
                    return default(T);

                throw;
            }
        }
    }
}
