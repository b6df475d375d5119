/*
 * Supplies the shared base for API controllers: status-code helpers for 202, 204, 403 and 424, and
 * a 201 helper that can build Location from a configured gateway address. It also provides access
 * to the thread principal, the bearer token, the claims and the Act-Event-Source header. Paging
 * counts are written as response headers under IIS, or through OWIN when self-hosted, before the
 * list is returned with 200.
 */
using act.web.api.Internal.Extensions.Http;
using act.web.api.Internal.Extensions.Types;
using act.web.api.Internal.Extensions.Types.x509;
using act.web.api.models.Utilities;
using act.web.api.Security;
using AutoMapper;
using log4net;
using Microsoft.Owin;
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Threading;
using System.Web;
using System.Web.Http;

namespace act.web.api.Controllers
{
    public abstract class BaseActAPIController : ApiController
    {

        /// <summary>
        /// Logging...
        /// </summary>
        protected readonly ILog log;

        /// <summary>
        /// Derived controllers must pass a logger; it is stored here for the base helpers to use.
        /// </summary>
        public BaseActAPIController(ILog logger)
        {
            this.log = logger;
        }

        protected internal virtual IHttpActionResult Accepted()
        {
            return StatusCode(HttpStatusCode.Accepted);
        }

        /// <summary>
        /// Works only when HttpContext.Current exists, as under IIS. Elsewhere the header is
        /// silently dropped.
        /// </summary>
        protected void AddHeader(string name, string value)
        {
            if (HttpContext.Current != null)
            { HttpContext.Current.Response.Headers.Add(name, value); }
        }

        protected IHttpActionResult PaginationContent<T>(System.Linq.IQueryable list, Pagination pagination)
        {
            // Under IIS, values are written through HttpContext as strings. For example, Pages 3
            // and Count 57 become headers "3" and "57".
            if (HttpContext.Current != null)
            {
                HttpContext.Current.Response.Headers.Add("Act-Resource-Pages", string.Format("{0}", pagination.Pages));
                HttpContext.Current.Response.Headers.Add("Act-Resource-Totals", string.Format("{0}", pagination.Count));
            }
            else
            { //not using IIS/HttpContext 
                // When self-hosted, the OWIN response is used instead. Any failure is only logged,
                // and the list is still returned.
                try
                {
                    var context = this.Request?.GetOwinContext();
                    if (context != null)
                    {
                        context.Response.Headers.Add("Act-Resource-Pages", new[] { pagination.Pages.ToString() });
                        context.Response.Headers.Add("Act-Resource-Totals", new[] { pagination.Count.ToString() });
                    }
                }
                catch
                { log.Error("Unable to write custom headers.  Either missing the HttpContext or unable to get OwinContext in a self-hosted environment."); }
            }

            // The list is returned with 200 in every branch, whether or not the headers could be
            // written.
            return Ok(list);
        }

        /// <summary>
        /// This is null when the thread principal is not a Principal, so callers that read
        /// User.Framework need the authenticated principal to be set.
        /// </summary>
        public Principal User { get { return Thread.CurrentPrincipal as Principal; } }

        protected internal virtual IHttpActionResult NoContent()
        {
            return StatusCode(HttpStatusCode.NoContent);
        }

        protected internal virtual IHttpActionResult Forbidden()
        {
            return StatusCode(HttpStatusCode.Forbidden);
        }

        protected SecureString GetToken()
        {
            // This reads the first Authorization value. A blank value gives a null token.
            string values = Request.GetHeader("Authorization");
            if (!string.IsNullOrWhiteSpace(values))
            {
                // The token starts after the last space. For "Bearer abc", the last space is at
                // index 6, so the start is 7 and the token is "abc". With no space, the index is
                // -1, the start is 0, and the whole value is used.
                int lastWs = values.LastIndexOf(" ", StringComparison.OrdinalIgnoreCase) + 1;
                
                return values.Substring(lastWs).Secure();
            }

            return null;
        }

        protected internal virtual IHttpActionResult CreatedContent<T>(string routeName, object routeValues, T content)
        {
            if (this.Request != null)
            {
                // When GatewayDomainURL is set, Location is built against that base address
                // instead of the incoming request's address.
                string baseAddress = ConfigurationManager.AppSettings["GatewayDomainURL"];

                if (!string.IsNullOrWhiteSpace(baseAddress))
                {
                    var createdResponse = this.Request.CreateResponse(HttpStatusCode.Created, content);

                    createdResponse.Headers.Add("Location", HttpHelperLink.Link(this.Request.GetUrlHelper(), baseAddress, routeName, routeValues));

                    return this.ResponseMessage(createdResponse);
                }
            }

            // This is the fallback when there is no request or no gateway setting; the standard
            // CreatedAtRoute result is used.
            return this.CreatedAtRoute(routeName: routeName, routeValues: routeValues, content: content);
        }

        protected internal virtual IHttpActionResult FailedDependency()
        {
            // Sends status 424, Failed Dependency, with an empty body.
            return StatusCode(((HttpStatusCode)424));
        }

        protected Claims GetClaims()
        {
            // Claims are taken from the Authorization header of the current request, so this needs
            // an active request.
            return Request.Headers.Authorization.Claims();
        }

        /// <summary>
        /// Gets the requesting system from the request header
        /// </summary>
        /// <returns></returns>
        protected string GetSourceHeader()
        {
            System.Collections.Generic.IEnumerable<string> values;
            // Returns the first header value with surrounding whitespace trimmed, or null when the
            // header is absent.
            if(Request.Headers.TryGetValues("Act-Event-Source", out values))
            {
                return values.Select(value => value.Trim()).FirstOrDefault();
            }

            return null;
        }
    }
}
