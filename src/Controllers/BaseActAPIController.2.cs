using System;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using System.Configuration;
using System.Linq;
using System.Security;
using System.Threading;
using System.Net;
using System.Net.Http;
using Microsoft.AspNet.OData.Query;
using Act.SDK.Mapping.Extensions.OData;
using Act.SDK.Mapping.Converters;
using act.web.api.Attributes;
using log4net;
using act.web.api.models.Utilities;
using act.web.api.Internal.Extensions.Http;
using act.web.api.Internal.Extensions.Types;
using act.web.api.Internal.Extensions.Types.x509;
using act.web.api.Security;

namespace act.web.api.Controllers
{
    /// <summary>
    /// A base ACT! API based controller that contains set of prototype endpoints that stubs operations found in HTTP-REST interfaces.  
    /// </summary>
    public abstract class BaseActAPIController : ApiController
    {
        /// <summary>
        /// Protected instance of the logger provided by the ASP.NET / API controller instance
        /// </summary>
        protected readonly ILog log;

        /// <summary>
        /// Instantiates the BaseActAPIController class
        /// </summary>
        /// <param name="logger">An intance of the ILog logger</param>
        public BaseActAPIController(ILog logger) => this.log = logger;

        /// <summary>
        /// Returns an HTTP 202 accepted status code
        /// </summary>
        /// <returns>An HTTP status code</returns>
        protected internal virtual IHttpActionResult Accepted() => this.StatusCode(HttpStatusCode.Accepted);

        /// <summary>
        /// Returns an HTTP 403 forbidden status code
        /// </summary>
        /// <returns>An HTTP status code</returns>
        protected internal virtual IHttpActionResult Forbidden() => this.StatusCode(HttpStatusCode.Forbidden);

        /// <summary>
        /// Returns an HTTP 201 created status code
        /// </summary>
        /// <param name="routeName">The name of the route used to build the location of the created resource</param>
        /// <param name="routeValues">The values used to build the location of the created resource</param>
        /// <param name="content">The created resource returned in the response</param>
        /// <returns>An HTTP status code</returns>
        protected internal virtual IHttpActionResult CreatedContent<T>(string routeName, Object routeValues, T content)
        {
            // Without a request message there is no URL helper for building a gateway link, so
            // this goes straight to CreatedAtRoute.
            if (this.Request != null)
            {
                // The gateway base address is read on every call. A missing or blank setting falls
                // back to the route-relative link below.
                string baseDomain = ConfigurationManager.AppSettings["GatewayDomainURL"];
                if (!String.IsNullOrWhiteSpace(baseDomain))
                {
                    HttpResponseMessage message = this.Request.CreateResponse(HttpStatusCode.Created, content);
                    // The Location header combines the configured gateway domain with the route
                    // link instead of the address this server was reached on.
                    message.Headers.Add("Location", HttpHelperLink.Link(this.Request.GetUrlHelper(), baseDomain, routeName, routeValues));
                    return this.ResponseMessage(message);
                }
            }
            // CreatedAtRoute builds the Location from this server's own route table.
            return this.CreatedAtRoute<T>(routeName, routeValues, content);
        }
        
        /// <summary>
        /// Returns an HTTP 424 failed dependency status code
        /// </summary>
        /// <returns>An HTTP status code</returns>
        protected internal virtual IHttpActionResult FailedDependency() => this.StatusCode((HttpStatusCode)424);

        /// <summary>
        /// Returns an HTTP 204 no content status code
        /// </summary>
        /// <returns>An HTTP status code</returns>
        protected internal virtual IHttpActionResult NoContent() => this.StatusCode(HttpStatusCode.NoContent);

        /// <summary>
        /// Gets the currently authenticated user
        /// </summary>
        public Principal User => Thread.CurrentPrincipal as Principal;

        /// <summary>
        /// Adds a header to the list of headers in the content message
        /// </summary>
        /// <param name="name">The name of the header to be associated with the message</param>
        /// <param name="value">The value of the header to be associated with the message</param>
        protected void AddHeader(string name, string value)
        {
            // Outside an HttpContext, for example when self-hosted, the header is silently not
            // written.
            if (HttpContext.Current != null)
            {
                HttpContext.Current.Response.Headers.Add(name, value);
            }
        }

        /// <summary>
        /// Writes the page count and total as Act-Resource-Pages and Act-Resource-Totals, then
        /// returns 200 with the list. Under IIS the headers go on the HttpContext response;
        /// otherwise they go on the OWIN response. If the headers cannot be written, the failure is
        /// logged and the list is still returned.
        /// </summary>
        protected IHttpActionResult PaginationContent<T>(IQueryable list, Pagination pagination)
        {
            if (HttpContext.Current != null)
            {
                HttpContext.Current.Response.Headers.Add("Act-Resource-Pages", String.Format("{0}", pagination.Pages));
                HttpContext.Current.Response.Headers.Add("Act-Resource-Totals", String.Format("{0}", pagination.Count));
            } else
            {
                try
                {       
                    Microsoft.Owin.IOwinContext owinContext = this.Request.GetOwinContext();
                    if (owinContext != null)
                    {
                        System.Collections.Generic.IDictionary<String, String[]> rHeaders = owinContext.Response.Headers;
                        // IDictionary.Add throws if a header with the same name is already
                        // present. That exception is caught below, so the body is still sent but
                        // without these headers.
                        rHeaders.Add("Act-Resource-Pages", new String[] { pagination.Pages.ToString() });
                        rHeaders.Add("Act-Resource-Totals", new String[] { pagination.Count.ToString() });
                    }
                }
                catch                
                {
                    // Any failure writing the headers is only logged, and the list is still
                    // returned with 200.
                    this.log.Error("Unable to write custom headers.  Either missing the HttpContext or unable to get OwinContext in a self-hosted environment.");
                }
            }
            return this.Ok<IQueryable>(list);
        }

        /// <summary>
        /// Gets the user credentials from the Authorization header
        /// </summary>
        /// <returns>The token as a secure string, or null when the header is blank</returns>       
        protected SecureString GetToken()
        {
            // Only the first Authorization value is used.
            System.Collections.Generic.IEnumerable<string> values;
            string header = this.Request.Headers.TryGetValues("Authorization", out values) ? values.FirstOrDefault() : null;
            if (!string.IsNullOrWhiteSpace(header))
            {
                // The token is taken as everything after the last space. For "Bearer abc", the
                // index is 6 + 1 = 7, giving "abc". A header with no space gives -1 + 1 = 0, so
                // the whole value is used.
                int i = header.LastIndexOf(" ", StringComparison.OrdinalIgnoreCase) + 1;
                return header.Substring(i).Secure();
            }
            return null;
        }

        /// <summary>
        /// Gets the header value from the request message based using the Act-Event-Source key
        /// </summary>
        /// <returns>A string containing the value or null</returns>       
        protected string GetSourceHeader()
        {
            System.Collections.Generic.IEnumerable<string> headers;
            if (this.Request.Headers.TryGetValues("Act-Event-Source", out headers))
            {
                // Each value is trimmed and the first is returned. A present header with no values
                // yields null.
                return headers.Select(value => value.Trim()).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Gets the claims from the encrypted token found int the Authorization header
        /// </summary>
        /// <returns>An instance of the claims</returns>
        protected Claims GetClaims() => this.Request.Headers.Authorization.Claims();
    }
}
