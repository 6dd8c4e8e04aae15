// Stand-in for ServiceStack.Client, which no registry here serves: the XML service client that the
// code calls, over real HTTP (HttpWebRequest) with DataContractSerializer bodies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using ServiceStack.Web;

namespace ServiceStack
{
    /// <summary>
    /// Sends request classes to a service. SendAsync posts the request to /{Format}/reply/{TypeName};
    /// the other verbs use the [Route] of the request class, filling its {Name} placeholders from the
    /// request's properties (GET and DELETE put the other properties in the query string, PUT sends
    /// the request as the body). A failure status is thrown as WebServiceException.
    /// </summary>
    public abstract class ServiceClientBase : IDisposable
    {
        private readonly string _baseUri;

        protected ServiceClientBase()
        {
        }

        protected ServiceClientBase(string baseUri)
        {
            _baseUri = baseUri?.TrimEnd('/');
        }

        public IWebProxy Proxy { get; set; }

        /// <summary>Sent as HTTP Basic with every request, without waiting for a challenge.</summary>
        public ICredentials Credentials { get; set; }

        public abstract string Format { get; }

        public abstract string ContentType { get; }

        public abstract StreamDeserializerDelegate StreamDeserializer { get; }

        public abstract void SerializeToStream(IRequest requestContext, object request, Stream stream);

        public virtual T DeserializeFromStream<T>(Stream stream)
        {
            return (T)StreamDeserializer(typeof(T), stream);
        }

        public virtual Task<TResponse> GetAsync<TResponse>(IReturn<TResponse> requestDto)
        {
            return GetAsync<TResponse>((object)requestDto);
        }

        public virtual Task<TResponse> GetAsync<TResponse>(object requestDto)
        {
            return SendRequestAsync("GET", RouteUrl("GET", requestDto, true), null, DeserializeFromStream<TResponse>, CancellationToken.None);
        }

        public virtual Task<TResponse> GetAsync<TResponse>(string relativeOrAbsoluteUrl)
        {
            var url = Uri.IsWellFormedUriString(relativeOrAbsoluteUrl, UriKind.Absolute)
                ? relativeOrAbsoluteUrl
                : _baseUri + "/" + relativeOrAbsoluteUrl.TrimStart('/');
            return SendRequestAsync("GET", url, null, DeserializeFromStream<TResponse>, CancellationToken.None);
        }

        public virtual Task GetAsync(IReturnVoid requestDto)
        {
            return SendRequestAsync<object>("GET", RouteUrl("GET", requestDto, true), null, stream => null, CancellationToken.None);
        }

        public Task<TResponse> SendAsync<TResponse>(IReturn<TResponse> requestDto)
        {
            return SendAsync<TResponse>((object)requestDto);
        }

        public virtual Task<TResponse> SendAsync<TResponse>(object request)
        {
            return SendAsync<TResponse>(request, CancellationToken.None);
        }

        public virtual Task<TResponse> SendAsync<TResponse>(object request, CancellationToken token)
        {
            var url = _baseUri + "/" + Format + "/reply/" + request.GetType().Name;
            return SendRequestAsync("POST", url, request, DeserializeFromStream<TResponse>, token);
        }

        public virtual Task<TResponse> PutAsync<TResponse>(IReturn<TResponse> requestDto)
        {
            return SendRequestAsync("PUT", RouteUrl("PUT", requestDto, false), requestDto, DeserializeFromStream<TResponse>, CancellationToken.None);
        }

        public virtual Task<TResponse> DeleteAsync<TResponse>(IReturn<TResponse> requestDto)
        {
            return SendRequestAsync("DELETE", RouteUrl("DELETE", requestDto, true), null, DeserializeFromStream<TResponse>, CancellationToken.None);
        }

        /// <summary>Nothing is held between calls: each call opens and closes its own request.</summary>
        public void Dispose()
        {
        }

        private async Task<TResponse> SendRequestAsync<TResponse>(string method, string url, object body, Func<Stream, TResponse> read, CancellationToken token)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Accept = ContentType;
            if (Proxy != null)
            {
                request.Proxy = Proxy;
            }

            // Real ServiceStack sends Basic credentials up front only when its
            // AlwaysSendBasicAuthHeader is set and otherwise waits for a 401 challenge. This stub
            // writes the Authorization header whenever Credentials yields a credential for the
            // request URI.
            var credential = Credentials?.GetCredential(request.RequestUri, "Basic");
            if (credential != null)
            {
                request.Credentials = Credentials;
                request.Headers[HttpRequestHeader.Authorization] = "Basic " +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
            }

            using (token.Register(request.Abort))
            {
                if (body != null)
                {
                    request.ContentType = ContentType;
                    using (var stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                    {
                        SerializeToStream(null, body, stream);
                    }
                }

                try
                {
                    using (var response = await request.GetResponseAsync().ConfigureAwait(false))
                    using (var stream = response.GetResponseStream())
                    {
                        return read(stream);
                    }
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse response)
                {
                    using (response)
                    {
                        throw WebServiceException.FromResponse(response, ex);
                    }
                }
            }
        }

        /// <summary>
        /// The first route of the request class that allows the verb (or the first route, or the
        /// reply path when it has none), with its placeholders filled; the properties that fill none
        /// and are not null go into the query string when withQuery is set.
        /// </summary>
        private string RouteUrl(string method, object requestDto, bool withQuery)
        {
            var type = requestDto.GetType();
            var routes = type.GetCustomAttributes<RouteAttribute>(true).ToList();
            var route = routes.FirstOrDefault(r => string.IsNullOrEmpty(r.Verbs) ||
                                                   r.Verbs.Split(',', ' ').Any(v => string.Equals(v, method, StringComparison.OrdinalIgnoreCase)))
                        ?? routes.FirstOrDefault();
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToList();

            var filled = new HashSet<PropertyInfo>();
            var path = Regex.Replace(route?.Path ?? "/" + Format + "/reply/" + type.Name, @"\{(\w+)\*?\}", match =>
            {
                var property = properties.FirstOrDefault(p => string.Equals(p.Name, match.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                {
                    return string.Empty;
                }

                filled.Add(property);
                var value = property.GetValue(requestDto);
                return value == null ? string.Empty : Uri.EscapeDataString(FormatValue(value));
            });

            var url = _baseUri + "/" + path.TrimStart('/');
            if (!withQuery)
            {
                return url;
            }

            var query = properties.Where(p => !filled.Contains(p))
                .Select(p => (p.Name, Value: p.GetValue(requestDto)))
                .Where(p => p.Value != null)
                .Select(p => p.Name + "=" + Uri.EscapeDataString(FormatValue(p.Value)))
                .ToList();
            return query.Count == 0 ? url : url + "?" + string.Join("&", query);
        }

        private static string FormatValue(object value)
        {
            switch (value)
            {
                case string text:
                    return text;
                case bool flag:
                    return flag ? "true" : "false";
                case DateTime time:
                    return time.ToString("o", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                case IEnumerable items:
                    return string.Join(",", items.Cast<object>().Select(i => i == null ? string.Empty : FormatValue(i)));
                default:
                    return value.ToString();
            }
        }
    }

    /// <summary>The client that speaks XML (DataContractSerializer) to the service at baseUrl.</summary>
    public class XmlServiceClient : ServiceClientBase
    {
        public XmlServiceClient(string baseUrl) : base(baseUrl)
        {
        }

        public override string Format => "xml";

        public override string ContentType => "application/xml";

        public override StreamDeserializerDelegate StreamDeserializer => Serialization.DataContractSerializer.Instance.DeserializeFromStream;

        public override void SerializeToStream(IRequest requestContext, object request, Stream stream)
        {
            Serialization.DataContractSerializer.Instance.SerializeToStream(request, stream);
        }
    }

    /// <summary>
    /// A service answered with a failure status. Message is the service's error message where the
    /// body holds a ResponseStatus, else the status description.
    /// </summary>
    public class WebServiceException : Exception
    {
        public WebServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public int StatusCode { get; set; }

        public string StatusDescription { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public string ResponseBody { get; set; }

        internal static WebServiceException FromResponse(HttpWebResponse response, WebException innerException)
        {
            string body;
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            XElement status = null;
            try
            {
                // Real ServiceStack reads the error body with the client's own deserializer into
                // the response type. This stub looks for an element named ResponseStatus anywhere
                // in the body, in any namespace, so a body that is not XML leaves ErrorCode and
                // ErrorMessage null.
                status = XDocument.Parse(body).Descendants().FirstOrDefault(e => e.Name.LocalName == "ResponseStatus");
            }
            catch (XmlException)
            {
                // The body is no XML: only the status and the text are kept.
            }

            string Child(string name) => status?.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            var errorMessage = Child("Message");
            return new WebServiceException(string.IsNullOrEmpty(errorMessage) ? response.StatusDescription : errorMessage, innerException)
            {
                StatusCode = (int)response.StatusCode,
                StatusDescription = response.StatusDescription,
                ErrorCode = Child("ErrorCode"),
                ErrorMessage = errorMessage,
                ResponseBody = body
            };
        }
    }
}

namespace ServiceStack.Web
{
    /// <summary>The request being served; a client passes none.</summary>
    public interface IRequest
    {
    }

    public delegate object StreamDeserializerDelegate(Type type, Stream fromStream);
}

namespace ServiceStack.Serialization
{
    /// <summary>Writes and reads objects as DataContractSerializer XML.</summary>
    public class DataContractSerializer
    {
        public static DataContractSerializer Instance { get; } = new DataContractSerializer();

        public void SerializeToStream(object obj, Stream stream)
        {
            new System.Runtime.Serialization.DataContractSerializer(obj.GetType()).WriteObject(stream, obj);
        }

        public T DeserializeFromStream<T>(Stream stream)
        {
            return (T)DeserializeFromStream(typeof(T), stream);
        }

        public object DeserializeFromStream(Type type, Stream stream)
        {
            return new System.Runtime.Serialization.DataContractSerializer(type).ReadObject(stream);
        }
    }
}
