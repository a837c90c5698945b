using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Communication.Rpc.Fetcher.Factory;
using Shared.Debug;
using Shared.Http;
using Shared.Http.Header;
using Shared.Openssl;
using Shared.Utility.Json;
using Shared.Utility.Url;

namespace Shared.Communication.Rpc.Fetcher
{
    /// <summary>
    /// Makes REST fetchers for a controller: JSON over HTTPS through the native TLS socket.
    /// </summary>
    public class MultiFetcherEndpoint
    {
        private readonly int _connectionTimeout;

        /// <param name="connectionTimeout">Seconds to connect and to wait for an answer.</param>
        public MultiFetcherEndpoint(int connectionTimeout)
        {
            _connectionTimeout = connectionTimeout;
        }

        public RestFetcher GetFetcher(ControllerUrl controllerUrl, string caCertificate, HttpAcceptHeader acceptHeader)
        {
            return new RestFetcher(controllerUrl, caCertificate, acceptHeader, _connectionTimeout);
        }
    }

    /// <summary>
    /// One kept-alive connection to the controller, tried on each address its name resolves to.
    /// A location is "METHOD:/path"; the body goes out and comes back as JSON; each header
    /// object's properties are sent as headers of the same name. An HTTP error status throws its
    /// exception (Shared.Http.Exceptions).
    /// </summary>
    public class RestFetcher : IRestFetcher
    {
        private readonly ControllerUrl _controllerUrl;
        private readonly string _caCertificate;
        private readonly HttpAcceptHeader _acceptHeader;
        private readonly int _timeout;
        private readonly object _lock = new object();
        private HttpConnection _connection;

        public RestFetcher(ControllerUrl controllerUrl, string caCertificate, HttpAcceptHeader acceptHeader, int timeout)
        {
            _controllerUrl = controllerUrl;
            _caCertificate = caCertificate;
            _acceptHeader = acceptHeader;
            _timeout = timeout;
        }

        public void Connect()
        {
            lock (_lock)
            {
                _connection?.Dispose();
                _connection = null;
                var url = _controllerUrl.Url;
                UrlLookup.Lookup(url, out var addresses);
                Exception failure = new IOException($"'{url.Host}' could not be resolved.");
                foreach (var address in addresses ?? new IPAddress[0])
                {
                    var socket = new OpenSslSocket(url, _caCertificate, _controllerUrl.Spa, _timeout, "controller");
                    try
                    {
                        socket.Connect(address.ToString());
                        _connection = new HttpConnection(socket, new HttpHostname(url.Host));
                        return;
                    }
                    catch (Exception e) when (e is IOException || e is InvalidOperationException)
                    {
                        Log.Warn($"Connecting to the controller at {address} failed: {e.Message}");
                        socket.Dispose();
                        failure = e;
                    }
                }
                throw failure;
            }
        }

        public TReturnType Fetch<TReturnType, TParameterType>(string location, TParameterType inData, object[] headers, int extraTimeout = 0) where TReturnType : new()
        {
            var separator = location.IndexOf(':');
            var method = (HttpMethod)Enum.Parse(typeof(HttpMethod), location.Substring(0, separator), true);
            var uri = new HttpUri(location.Substring(separator + 1));
            var body = inData == null ? new byte[0] : Encoding.UTF8.GetBytes(Serializer.ToJson(inData));

            var headerDictionary = new HttpHeaderDictionary();
            foreach (var header in new object[] { _acceptHeader }.Concat(headers ?? new object[0]).Where(header => header != null))
            {
                foreach (var property in header.GetType().GetProperties())
                {
                    var value = property.GetValue(header);
                    if (value != null)
                    {
                        headerDictionary.Add(property.Name, value.ToString());
                    }
                }
            }

            HttpResponse response;
            lock (_lock)
            {
                try
                {
                    response = Connection().Request(method, uri, new HttpMimeType("application/json"), body, headerDictionary, extraTimeout);
                }
                catch (IOException e)
                {
                    // A kept-alive connection the controller has closed is opened again once.
                    Log.Debug($"Controller connection lost ({e.Message}); reconnecting.");
                    Connect();
                    response = _connection.Request(method, uri, new HttpMimeType("application/json"), body, headerDictionary, extraTimeout);
                }
            }
            return string.IsNullOrEmpty(response.Body) ? default : Serializer.ToObject<TReturnType>(response.Body);
        }

        private HttpConnection Connection()
        {
            if (_connection == null)
            {
                Connect();
            }
            return _connection;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _connection?.Dispose();
                _connection = null;
            }
        }
    }
}
