using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace act.web.api.Internal.Extensions.Http
{
    public static class RequestExtensions
    {
        public static Dictionary<string, object> UriParameter(this HttpRequestMessage request)
        {
            // Keys are compared ignoring case, so a repeated key such as "top" and "TOP" makes
            // ToDictionary throw.
            return request.GetQueryNameValuePairs()
                    .ToDictionary(kv => kv.Key, kv => (object)kv.Value, StringComparer.OrdinalIgnoreCase);
        }

        public static object UriParameter(this HttpRequestMessage request, string key)
        {
            var q = request.GetQueryNameValuePairs()
                    .FirstOrDefault(kv => String.Compare(kv.Key, key, StringComparison.OrdinalIgnoreCase) == 0);
            // A missing key yields the default pair, whose Value is null, and an empty value is
            // also returned as null.
            if (!string.IsNullOrEmpty(q.Value))
                return q.Value;
            return null;
        }

        public static string GetHeader(this HttpRequestMessage request, string key)
        {
            IEnumerable<string> keys = null;
            // When the header repeats, only its first value is returned.
            if (request.Headers.TryGetValues(key, out keys))
                return keys.First();
            return null;
        }

        public static string GetCookie(this HttpRequestMessage request, string cookieName)
        {
            CookieHeaderValue cookie = request.Headers.GetCookies(cookieName).FirstOrDefault();
            if (cookie == null)
            {
                return null;
            }
            return cookie[cookieName].Value;
        }
    }
}
