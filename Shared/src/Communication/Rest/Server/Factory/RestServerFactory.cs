using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Shared.Communication.Rest.Server.Factory.Interfaces;
using Shared.Http;
using Shared.Http.Header;
using Shared.Http.Server;
using Shared.Http.Server.Factory;
using Shared.Http.Server.Interfaces;
using Shared.Utility.Json;

namespace Shared.Communication.Rest.Server.Factory
{
    /// <summary>
    /// Local HTTP servers that hand each request's body to a REST service as a contract.
    /// </summary>
    public static class RestServerFactory
    {
        /// <summary>
        /// A server on 127.0.0.1:port that reads form posts (application/x-www-form-urlencoded).
        /// </summary>
        public static HttpServer CreateWwwFormRestServer(int port, IRestServerService service)
        {
            return HttpServerFactory.CreateServer(port, new WwwFormExecutor(service), "RestServer");
        }

        /// <summary>
        /// The form's fields become the contract of the type the service names for the path; the
        /// service's answer goes back as the page (text) or as JSON.
        /// </summary>
        private class WwwFormExecutor : IHttpExecutor
        {
            private readonly IRestServerService _service;

            public WwwFormExecutor(IRestServerService service)
            {
                _service = service;
            }

            public HttpResponse Execute(HttpRequest request)
            {
                var type = _service.PathToType(request.Path);
                if (type == null)
                {
                    return Response(404, "Not Found", "text/plain", "Not found");
                }

                var form = System.Web.HttpUtility.ParseQueryString(request.Body ?? string.Empty);
                var fields = new JObject(form.AllKeys.Where(key => key != null).Select(key => new JProperty(key, form[key])));
                var result = _service.Execute(request.Path.Uri, fields.ToObject(type), request.Headers);

                return result is string page
                    ? Response(200, "OK", "text/html; charset=utf-8", page)
                    : Response(200, "OK", "application/json", Serializer.ToJson(result));
            }

            private static HttpResponse Response(int code, string codeText, string contentType, string body)
            {
                var headers = new HttpHeaderDictionary();
                headers.Add("Content-Type", contentType);
                return new HttpResponse(headers, new HttpResponseCode(code), codeText, body);
            }
        }
    }
}
