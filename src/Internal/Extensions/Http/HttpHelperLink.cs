using System;
using System.Web.Http.Routing;

namespace act.web.api.Internal.Extensions.Http
{
    public static class HttpHelperLink
    {
        /// <summary>
        /// The absolute link to a named route on another base address, such as the gateway that
        /// fronts this service: the route's path (with the site's virtual folder) put after the
        /// base. A base given without a scheme is taken as https, so "gateway.example" and
        /// "https://gateway.example" give the same link.
        /// </summary>
        public static string Link(UrlHelper urlHelper, string baseAddress, string routeName, object routeValues)
        {
            var root = baseAddress.Contains("://") ? baseAddress : string.Format("https://{0}", baseAddress);
            var path = urlHelper.Route(routeName, routeValues) ?? string.Empty;
            return string.Format("{0}/{1}", root.TrimEnd('/'), path.TrimStart('/'));
        }
    }
}
