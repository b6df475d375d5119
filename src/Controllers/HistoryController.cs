using act.web.api.Attributes;
using act.web.api.models.Histories;
using act.web.api.models.Utilities;
using act.web.api.Services;
using log4net;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Swashbuckle.Swagger.Annotations;
using System.Net;
using Microsoft.AspNet.OData;
using Act.SDK.Mapping.Converters;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Exposes history records over HTTP. Every action passes the current user's User.Framework and
    /// User.Instance.Mappers to the service along with the request data.
    /// </summary>
    public class HistoryController : BaseActAPIController
    {
        /// <summary>
        /// Instance of the history service
        /// </summary>
        private IHistoryService Service { get; set; }

        /// <summary>
        /// The logger goes to the base controller; this class keeps only the history service.
        /// </summary>
        public HistoryController(IHistoryService service, ILog logger)
            : base(logger)
        {
            Service = service;
        }

        /// <summary>
        /// Deletes a history item for a specified history object.
        /// </summary>
        /// <param name="id">Unique identifier for the history item resource being deleted.</param>
        /// <returns>HTTP status indicator.</returns>
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        public IHttpActionResult Delete(Guid id)
        {
            // An empty Guid is rejected with 400 before the service is called, so the service
            // never sees Guid.Empty as the item to delete.
            if (id == Guid.Empty) { return BadRequest(); }
            // A false result from the service is reported as 404.
            if (!Service.DeleteHistoryItem(id, User.Framework, User.Instance.Mappers)) { return NotFound(); }
            return NoContent();
        }

        /// <summary>
        /// Deletes a contactID from a specific historyID.
        /// </summary>
        /// <param name="id">Unique identifier for the history item resource.</param>
        /// <param name="contactId">Unique identifier for the contactID resource.</param>
        /// <returns>HTTP status indicator.</returns>
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        [System.Web.Http.Route("api/history/{id}/contacts/{contactID}")]
        public IHttpActionResult DeleteContact(Guid id, Guid contactId)
        {
            // This route template is shared with PutContactInHistory. Web API tells them apart by
            // the Delete and Put name prefixes, that is, by HTTP verb. The {contactID} segment
            // binds to contactId because parameter names are matched without regard to case.
            // Either ID being empty gives 400 before the service is called.
            if (id == Guid.Empty || contactId == Guid.Empty) { return BadRequest(); }
            // A false result from the service becomes 404. Any failed removal therefore looks to
            // the caller like a missing history item or contact.
            if (!Service.RemoveContact(id, contactId, User.Framework, User.Instance.Mappers)) { return NotFound(); }
            return NoContent();
        }

        /// <summary>
        /// Get all history items within the system.
        /// </summary>
        /// <param name="format">Allows caller to request a specific format for the resource(s) being returned from the call.</param>
        /// <param name="options">This parameter provides optional instructions to the operation to include $filter and $search instructions for the resource(s) being returned</param>
        /// <returns>HTTP status indicator, with the collection of requested resources, otherwise HTTP status indicator with error/failure information.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<History>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Paginated("DefaultApi")]
        [System.Web.Http.Description.ResponseType(typeof(IEnumerable<History>))]
        public IHttpActionResult Get(DetailFormats format = default(DetailFormats), ODataQueryOptions<History> options = null)
        {
            // A new Pagination is made for each request and the same instance goes to the service
            // and then to PaginationContent. Whatever the service records in it is what the paged
            // response is built from, so both calls must keep sharing one instance.
            Pagination pageInfo = new Pagination();

            // options defaults to null and is handed to the service unchanged. Any filtering the
            // caller asked for is applied there, not in this action.
            var history = Service.GetHistoryItems(format, User.Framework, User.Instance.Mappers, options, pageInfo);
            return PaginationContent<History>(history, pageInfo);
        }

        /// <summary>
        /// Get a history item by its unique identifier.
        /// </summary>
        /// <param name="id">Unique identifier of the requested resource.</param>
        /// <param name="format">Allows caller to request a specific format for the resource(s) being returned from the call.</param>
        /// <returns>HTTP status indicator, with the requested resource, otherwise HTTP status indicator with error/failure information.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(History))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [System.Web.Http.Description.ResponseType(typeof(History))]
        public IHttpActionResult Get(Guid id, DetailFormats format = default(DetailFormats))
        {
            // An empty ID gives 400 without a lookup.
            if (id == Guid.Empty) { return BadRequest(); }
            var hstry = Service.GetHistoryItemById(id, format, User.Framework, User.Instance.Mappers);
            // The service can signal absence either by returning null or by returning an item
            // whose ID is empty. Both become 404.
            if (hstry == null || hstry.ID == Guid.Empty) { return NotFound(); }
            return Ok(hstry);
        }

        /// <summary>
        /// Get all history items within the system associated with a specified activity.
        /// </summary>
		/// <param name="id">Unique identifier of the activity associated with the requested history resources.</param>
        /// <param name="format">Allows caller to request a specific format for the resource(s) being returned from the call.</param>
        /// <param name="options">This parameter provides optional instructions to the operation to include $filter and $search instructions for the resource(s) being returned</param>
        /// <returns>HTTP status indicator, with the collection of requested resources, otherwise HTTP status indicator with error/failure information.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<History>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [System.Web.Http.Route("api/activities/{id}/history", Name = "get:ActivityHistory")]
        [Paginated("get:ActivityHistory")]
        [System.Web.Http.Description.ResponseType(typeof(IEnumerable<History>))]
        public IHttpActionResult GetByActivity(string id, DetailFormats format = default(DetailFormats), ODataQueryOptions<History> options = null)
        {
            // Unlike the other related-record lists, the activity ID arrives as a string and is
            // not checked here before reaching the service. The name given to Paginated must stay
            // equal to this route's Name "get:ActivityHistory", since both refer to the same
            // route.
            Pagination pageInfo = new Pagination();

            var entities = Service.GetByActivity(id, format, User.Framework, User.Instance.Mappers, options, pageInfo);
            
            return PaginationContent<History>(entities, pageInfo);
        }

        /// <summary>
        /// Get all history items within the system associated with a specified company.
        /// </summary>
		/// <param name="id">Unique identifier of the company associated with the requested history resources.</param>
        /// <param name="format">Allows caller to request a specific format for the resource(s) being returned from the call.</param>
        /// <param name="options">This parameter provides optional instructions to the operation to include $filter and $search instructions for the resource(s) being returned</param>
        /// <returns>HTTP status indicator, with the collection of requested resources, otherwise HTTP status indicator with error/failure information.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<History>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [System.Web.Http.Route("api/companies/{id}/history", Name = "get:CompanyHistories")]
        [Paginated("get:CompanyHistories")]
        [System.Web.Http.Description.ResponseType(typeof(IEnumerable<History>))]
        public IHttpActionResult GetByCompany(Guid id, DetailFormats format = default(DetailFormats), ODataQueryOptions<History> options = null)
        {
            // Only the empty Guid is rejected here. This action never returns 404, so whether the
            // company exists is left entirely to the service.
            if (id == Guid.Empty) { return BadRequest(); }

            // Keep the name passed to Paginated equal to the Name on this action's Route,
            // "get:CompanyHistories". Both refer to the same route by that name.
            Pagination pageInfo = new Pagination();
            var history = Service.GetHistoryItemsByCompany(id, format, User.Framework, User.Instance.Mappers, options, pageInfo);
            return PaginationContent<History>(history, pageInfo);
        }

        /// <summary>
        /// Get all history items within the system associated with a specified contact.
        /// </summary>
        /// <param name="id">Unique identifier of the contact associated with the requested history resources.</param>
        /// <param name="format">Allows caller to request a specific format for the resource(s) being returned from the call.</param>
        /// <param name="options">This parameter provides optional instructions to the operation to include $filter and $search instructions for the resource(s) being returned</param>
        /// <returns>HTTP status indicator, with the collection of requested resources, otherwise HTTP status indicator with error/failure information.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<History>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [System.Web.Http.Route("api/contacts/{id}/history", Name = "get:ContactHistories")]
        [Paginated("get:ContactHistories")]
        [System.Web.Http.Description.ResponseType(typeof(IEnumerable<History>))]
        public IHttpActionResult GetByContact(Guid id, DetailFormats format = default(DetailFormats), ODataQueryOptions<History> options = null)
        {
            // Only the empty Guid is rejected here. An unknown contact is never turned into 404 by
            // this action.
            if (id == Guid.Empty) { return BadRequest(); }

            // The Paginated name and the Route Name must stay "get:ContactHistories" together.
            Pagination pageInfo = new Pagination();
            var history = Service.GetHistoryItemsByContact(id, format, User.Framework, User.Instance.Mappers, options, pageInfo);
            return PaginationContent<History>(history, pageInfo);
        }

        /// <summary>
        /// Get all history items within the system associated with a specified group.
        /// </summary>
		/// <param name="id">Unique identifier of the group associated with the requested history resources.</param>
        /// <param name="format">Allows caller to request a specific format for the resource(s) being returned from the call.</param>
        /// <param name="options">This parameter provides optional instructions to the operation to include $filter and $search instructions for the resource(s) being returned</param>
        /// <returns>HTTP status indicator, with the collection of requested resources, otherwise HTTP status indicator with error/failure information.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<History>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [System.Web.Http.Route("api/groups/{id}/history", Name = "get:GroupHistories")]
        [Paginated("get:GroupHistories")]
        [System.Web.Http.Description.ResponseType(typeof(IEnumerable<History>))]
        public IHttpActionResult GetByGroup(Guid id, DetailFormats format = default(DetailFormats), ODataQueryOptions<History> options = null)
        {
            // Only the empty Guid is rejected here. An unknown group is never turned into 404 by
            // this action.
            if (id == Guid.Empty) { return BadRequest(); }

            // The Paginated name and the Route Name must stay "get:GroupHistories" together.
            Pagination pageInfo = new Pagination();
            var history = Service.GetHistoryItemsByGroup(id, format, User.Framework, User.Instance.Mappers, options, pageInfo);
            return PaginationContent<History>(history, pageInfo);
        }

        /// <summary>
        /// Get all history items within the system associated with a specified opportunity.
        /// </summary>
        /// <param name="id">Unique identifier of the opportunity associated with the requested history resources.</param>
        /// <param name="format">Allows caller to request a specific format for the resource(s) being returned from the call.</param>
        /// <param name="options">This parameter provides optional instructions to the operation to include $filter and $search instructions for the resource(s) being returned</param>
        /// <returns>HTTP status indicator, with the collection of requested resources, otherwise HTTP status indicator with error/failure information.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<History>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [System.Web.Http.Route("api/opportunities/{id}/history", Name = "get:OpportunityHistories")]
        [Paginated("get:OpportunityHistories")]
        [System.Web.Http.Description.ResponseType(typeof(IEnumerable<History>))]
        public IHttpActionResult GetByOpportunity(Guid id, DetailFormats format = default(DetailFormats), ODataQueryOptions<History> options = null)
        {
            // Only the empty Guid is rejected here. An unknown opportunity is never turned into
            // 404 by this action.
            if (id == Guid.Empty) { return BadRequest(); }

            // The Paginated name and the Route Name must stay "get:OpportunityHistories" together.
            Pagination pageInfo = new Pagination();
            var history = Service.GetHistoryItemsByOpportunity(id, format, User.Framework, User.Instance.Mappers, options, pageInfo);
            return PaginationContent<History>(history, pageInfo);
        }

        /// <summary>
        /// Patch an existing history item.
        /// </summary>
        /// <param name="id">Unique identifier of the history resource to apply the patch to.</param>
        /// <param name="history">Data to use in the patch operation.</param>
        /// <param name="format">Allows caller to request a specific format for the resource(s) being returned from the call.</param>
        /// <returns>HTTP status indicator, with the patched resource, otherwise HTTP status indicator with error/failure information.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(History))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [HttpPatch]
        [System.Web.Http.Description.ResponseType(typeof(History))]
        public IHttpActionResult Patch(Guid id, History history, DetailFormats format = default(DetailFormats))
        {
            // The route ID and the body ID must both be non-empty and equal. A body with no ID, or
            // with a different one, gets 400 rather than changing another record.
            if (history == null || id == Guid.Empty || id != history.ID) { return BadRequest(); }
            // This is the same service call as Put except for the last argument, which is true
            // here and false in Put. That flag is the only thing separating a patch from a full
            // update in this controller.
            var hstry = Service.UpdateHistoryItem(history, format, User.Framework, User.Instance.Mappers, true);
            // A null result or an empty ID from the update means the item was not found.
            if (hstry == null || hstry.ID == Guid.Empty) { return NotFound(); }
            return Ok(hstry);
        }

        /// <summary>
        /// Creates a new history item.
        /// </summary>
        /// <param name="history">Data to use in creating a new history resource.</param>
        /// <param name="format">Allows caller to request a specific format for the resource(s) being returned from the call.</param>
        /// <returns>HTTP status indicator, with the new history resource.</returns>
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(History))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        [System.Web.Http.Description.ResponseType(typeof(History))]
        public IHttpActionResult Post(History history, DetailFormats format = default(DetailFormats))
        {
            // A new item must arrive without an ID; any non-empty ID is rejected with 400. A
            // HistoryTypeID of -1 is refused the same way.
            if (history == null || history.ID != Guid.Empty || history.HistoryTypeID == -1) { return BadRequest(); }
            var hstry = Service.CreateHistoryItem(history, format, User.Framework, User.Instance.Mappers);
            // A failed create is reported as 404, the same way every other action here maps a null
            // or empty-ID result.
            if (hstry == null || hstry.ID == Guid.Empty) { return NotFound(); }
            // The Location of the 201 is built from the "DefaultApi" route using the ID returned
            // by the service, not anything sent in the request.
            return CreatedContent("DefaultApi", new { id = hstry.ID }, hstry);
        }

        /// <summary>
        /// Update an existing history item.
        /// </summary>
        /// <param name="id">Unique identifier of the history resource to update.</param>
        /// <param name="history">Data to use in the update operation.</param>
        /// <param name="format">Allows caller to request a specific format for the resource(s) being returned from the call.</param>
        /// <returns>HTTP status indicator, with the updated resource, otherwise HTTP status indicator with error/failure information.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(History))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [System.Web.Http.Description.ResponseType(typeof(History))]
        public IHttpActionResult Put(Guid id, History history, DetailFormats format = default(DetailFormats))
        {
            // The same ID rules as Patch apply: both IDs must be non-empty and equal, or the
            // request gets 400.
            if (history == null || id == Guid.Empty || id != history.ID) { return BadRequest(); }
            // The final false marks this as the full update, in contrast to Patch, which passes
            // true.
            var hstry = Service.UpdateHistoryItem(history, format, User.Framework, User.Instance.Mappers, false);
            if (hstry == null || hstry.ID == Guid.Empty) { return NotFound(); }
            return Ok(hstry);
        }

        /// <summary>
        /// Adds a contactID to a specified HistoryID.
        /// </summary>
        /// <param name="id">Unique identifier for the history item resource.</param>
        /// <param name="contactId">Unique identifier for the contactID resource.</param>
        /// <returns>HTTP status indicator, with updated history resource.</returns>        
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(History))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        [System.Web.Http.Route("api/history/{id}/contacts/{contactID}")]
        public IHttpActionResult PutContactInHistory(Guid id, Guid contactId)
        {
            // Either ID being empty gives 400 without calling the service.
            if (id == Guid.Empty || contactId == Guid.Empty) { return BadRequest(); }
            // Unlike RemoveContact, which reports only success or failure, AddContact returns the
            // updated history item. That item becomes the 200 body.
            var hstry = Service.AddContact(id, contactId, User.Framework, User.Instance.Mappers);
            // A null result or an empty ID is treated as a missing history item or contact.
            if (hstry == null || hstry.ID == Guid.Empty) { return NotFound(); }
            return Ok(hstry);
        }
  }
}
