using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;

namespace act.web.api.Attributes
{
    /// <summary>
    /// Marks an action whose list is paged with $top and $skip. After the action has written its
    /// totals (the Act-Resource-Totals header), a Link header gives the first, previous, next and
    /// last pages as links to the named route, which must be the action's own route.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class PaginatedAttribute : ActionFilterAttribute
    {
        public PaginatedAttribute(string routeName)
        {
            RouteName = routeName;
        }

        public string RouteName { get; }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            var request = actionExecutedContext.Request;
            var response = actionExecutedContext.Response;
            if (response == null || !response.IsSuccessStatusCode)
            {
                return;
            }

            var query = request.GetQueryNameValuePairs().ToList();
            int top, skip, total;
            if (!int.TryParse(Value(query, "$top"), out top) || top <= 0 || !int.TryParse(Totals(request), out total))
            {
                return;
            }
            if (!int.TryParse(Value(query, "$skip"), out skip) || skip < 0)
            {
                skip = 0;
            }

            var routeValues = actionExecutedContext.ActionContext.ControllerContext.RouteData.Values
                .Where(v => !v.Key.StartsWith("MS_", StringComparison.Ordinal) && v.Value != RouteParameter.Optional)
                .ToDictionary(v => v.Key, v => v.Value);
            var route = request.GetUrlHelper().Link(RouteName, routeValues);
            if (route == null)
            {
                return;
            }

            var pages = new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>("first", 0) };
            if (skip > 0)
            {
                pages.Add(new KeyValuePair<string, int>("prev", Math.Max(0, skip - top)));
            }
            if (skip + top < total)
            {
                pages.Add(new KeyValuePair<string, int>("next", skip + top));
            }
            pages.Add(new KeyValuePair<string, int>("last", total > 0 ? (total - 1) / top * top : 0));

            response.Headers.Add("Link", string.Join(", ", pages.Select(p => string.Format("<{0}>; rel=\"{1}\"", PageLink(route, query, top, p.Value), p.Key))));
        }

        static string Value(IEnumerable<KeyValuePair<string, string>> query, string key)
        {
            return query.FirstOrDefault(q => string.Equals(q.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
        }

        /// <summary>The route's link with the request's query, $top and $skip set for the page.</summary>
        static string PageLink(string route, IEnumerable<KeyValuePair<string, string>> query, int top, int skip)
        {
            var pairs = query.Where(q => !string.Equals(q.Key, "$top", StringComparison.OrdinalIgnoreCase) && !string.Equals(q.Key, "$skip", StringComparison.OrdinalIgnoreCase))
                .Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(q.Value ?? string.Empty))
                .Concat(new[] { "$top=" + top.ToString(CultureInfo.InvariantCulture), "$skip=" + skip.ToString(CultureInfo.InvariantCulture) });
            return route + (route.Contains("?") ? "&" : "?") + string.Join("&", pairs);
        }

        /// <summary>The total the action wrote: under IIS to the HttpContext response, self-hosted to the OWIN one.</summary>
        static string Totals(HttpRequestMessage request)
        {
            if (HttpContext.Current != null)
            {
                return HttpContext.Current.Response.Headers["Act-Resource-Totals"];
            }
            return request.GetOwinContext()?.Response.Headers.Get("Act-Resource-Totals");
        }
    }
}
