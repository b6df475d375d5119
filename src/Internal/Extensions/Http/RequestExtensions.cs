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
            // Keys are compared ignoring case; when a key repeats, such as "top" and "TOP",
            // its first value is kept.
            return request.GetQueryNameValuePairs()
                    .GroupBy(kv => kv.Key, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => (object)g.First().Value, StringComparer.OrdinalIgnoreCase);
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
