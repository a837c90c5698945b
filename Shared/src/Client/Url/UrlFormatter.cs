using System;
using System.Text;
using System.Web;
using Shared.Client.Logic.Provider.Contracts;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Utility.Json;

namespace Shared.Client.Url
{
    /// <summary>
    /// Controller URLs. A full profile link carries its configuration (CA fingerprint, identity
    /// provider, SPA key, profile name) as base64url JSON in the query parameter "config":
    /// https://controller.example.com/?config=eyJjYUZpbmdlcnByaW50Ijoi...
    /// </summary>
    public static class UrlFormatter
    {
        private const string ConfigParameter = "config";

        /// <summary>
        /// The configuration part of a URL, or "" when it has none.
        /// </summary>
        public static string GetUrlConfig(Uri url)
        {
            return url == null ? string.Empty : HttpUtility.ParseQueryString(url.Query)[ConfigParameter] ?? string.Empty;
        }

        /// <summary>
        /// The controller's address (https, host, port, path) without its configuration part,
        /// which goes to urlConfig. A URL without a scheme is taken as https.
        /// </summary>
        public static Uri NormalizedControllerUrl(string url, out string urlConfig)
        {
            var text = url?.Trim() ?? string.Empty;
            if (!text.Contains("://"))
            {
                text = "https://" + text;
            }
            if (!Uri.TryCreate(text, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps || string.IsNullOrEmpty(uri.Host))
            {
                throw new UrlException($"'{url}' is not a controller URL.", DisplayMessages.JsonRpcBadUriFormat);
            }
            urlConfig = GetUrlConfig(uri);
            return new Uri(uri.GetLeftPart(UriPartial.Path));
        }

        public static UrlConfigContract ParseUrlConfig(string urlConfig)
        {
            try
            {
                return Serializer.ToObject<UrlConfigContract>(Encoding.UTF8.GetString(TokenParser.Base64UrlDecode(urlConfig))) ?? new UrlConfigContract();
            }
            catch (FormatException e)
            {
                throw new UrlException($"The configuration of the URL is not valid: {e.Message}", DisplayMessages.JsonRpcBadUriFormat);
            }
        }

        /// <summary>
        /// The normalized link keeps its configuration part, so that the configurator can apply a
        /// profile's URL again (ConfigureParser) and the profile is made anew from it.
        /// </summary>
        public static Uri ValidateControllerUrl(string url, out UrlConfigContract urlConfigContract)
        {
            var uri = NormalizedControllerUrl(url, out var urlConfig);
            urlConfigContract = string.IsNullOrEmpty(urlConfig) ? new UrlConfigContract() : ParseUrlConfig(urlConfig);
            return string.IsNullOrEmpty(urlConfig) ? uri : new Uri($"{uri}?{ConfigParameter}={urlConfig}");
        }
    }
}
