using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using log4net;
using act.web.api.Attributes;
using act.web.api.Services;
using Act.Server.Contracts.Search;
using Microsoft.AspNet.OData.Query;
using Swashbuckle.Swagger.Annotations;

namespace act.web.api.Controllers
{
    /// <summary> Perform search requests.</summary>
    public class SearchController : BaseActAPIController
    {
        /// <summary>
        /// The search service is injected through the constructor. It is the only dependency of
        /// this controller apart from the logger.
        /// </summary>
        private ISearchService Service { get; set; }

        /// <summary> Constructor. </summary>
        public SearchController(ISearchService service, ILog logger)
            : base(logger)
        {
            Service = service;
        }

        #region Get

        /// <summary> Perform a search request. </summary>
        /// <param name="q" example="bey" type="System.String">The search query string</param>
        /// <param name="options" example="?$expand=AddressSelectAll&amp;$filter=Selected%20eq%20true&amp;$select=ID,Name&amp;$orderby=Name%20asc" type="Microsoft.AspNet.OData.Query.ODataQueryOptions`1[[Act.Server.Contracts.Search.SearchResult]]">An OData object containing filter information for use in paginating and sorting the requested list of results</param>
        [ApiExplorerSettings(IgnoreApi = true)]
        [ResponseType(typeof(IEnumerable<SearchResult>))]
        [Paginated("DefaultApi")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<SearchResult>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ApiKeyVerification]
        public IHttpActionResult Get(string q, ODataQueryOptions<SearchResult> options)
        {
            // The search runs for the calling user's instance ID. A null result is replaced with
            // an empty list below, so the client always gets 200 with a list. The endpoint is
            // hidden from the API explorer and guarded by ApiKeyVerification.
            var query = Service.Search(User.Instance.ID, q, User.Framework, options);

            // Send back the content
            return this.Ok(query ?? new List<SearchResult>().AsQueryable());
        }

        #endregion
    }
}
