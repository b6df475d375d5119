using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using log4net;
using act.web.api.Attributes;
using act.web.api.Services;
using Act.SDK.Mapping.Converters;
using Microsoft.AspNet.OData.Query;
using act.web.api.models.Utilities;
using model = act.web.api.models.Histories;
using Swashbuckle.Swagger.Annotations;

namespace act.web.api.Controllers
{
    /// <summary> Manage data for documents.</summary>
    public class DocumentsController : BaseActAPIController
    {
        /// <summary>
        /// Every action delegates to this history service. Documents are handled as history
        /// records, so request and response bodies use the History model.
        /// </summary>
        private IHistoryService Service { get; set; }

        /// <summary> Constructor. </summary>
        public DocumentsController(IHistoryService service, ILog logger)
            : base(logger)
        {
            // Assigned once from the injected instance. No action checks it for null before
            // calling it.
            Service = service;
        }

        #region Delete

        /// <summary> Delete a data for a defined document. </summary>
        /// <param name="id" example="da324e1d-e18f-4172-b4fa-66414241297d" type="System.Guid">Document ID formed in a GUID</param>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult Delete(Guid id)
        {
            // Validate the parameters
            if (id == Guid.Empty)
            {
                // An empty GUID can never name a stored document. It is rejected before any
                // service call, so it yields 400 rather than 404.
                return this.BadRequest();
            }

            // The service reports only true or false. Any false result, whatever its cause,
            // reaches the client as 404 with no further detail.
            var result = Service.DeleteHistoryDocument(id, User.Framework, User.Instance.Mappers);
            if (result == false)
            {
                return this.NotFound();
            }

            // Success returns 204 with no body. This matches the only success response declared
            // for Swagger, since the default responses are removed.
            return this.NoContent();
        }

        #endregion

        #region Get

        /// <summary> Get data for a defined document. </summary>
        /// <param name="id" example="da324e1d-e18f-4172-b4fa-66414241297d" type="System.Guid">Document ID formed in a GUID</param>
        /// <param name="format" example="Short" type="Act.SDK.Mapping.Converters.DetailFormats">The level of detailed information provided for each item in a list of results</param>
        [ResponseType(typeof(model.History))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(model.History))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult Get(Guid id, DetailFormats format = DetailFormats.Short)
        {
            // Validate the parameters
            if (id == Guid.Empty)
            {
                // Same rule as Delete: an empty GUID yields 400 and is never looked up.
                return this.BadRequest();
            }

            // format sets how much detail the returned record carries. It is Short when the query
            // string omits it.
            var result = Service.GetHistoryDocumentById(id, format, User.Framework, User.Instance.Mappers);
            // A result with an empty ID counts as missing, just like null. This keeps a blank
            // object from being returned as 200.
            if (result == null || result.ID == Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(result);
        }

        /// <summary> Get all data for a defined document. </summary>
        /// <param name="format" example="Short" type="Act.SDK.Mapping.Converters.DetailFormats">The level of detailed information provided for each item in a list of results</param>
        /// <param name="options" example="?$expand=AddressSelectAll&amp;$filter=Selected%20eq%20true&amp;$select=ID,Name&amp;$orderby=Name%20asc" type="Microsoft.AspNet.OData.Query.ODataQueryOptions`1[[act.web.api.models.Histories.History]]">An OData object containing filter information for use in paginating and sorting the requested list of results</param>
        [ResponseType(typeof(IEnumerable<model.History>))]
        [Paginated("DefaultApi")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<model.History>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult Get(DetailFormats format = DetailFormats.Short, ODataQueryOptions<model.History> options = null)
        {
            // This object is created empty, handed to the service, and then the same instance goes
            // to PaginationContent. The service call must stay between the two so that whatever it
            // records about the page reaches the response.
            var pagination = new Pagination();
            // options is null when the client sends no OData query, and it is passed on unchanged.
            // The paging route name here is "DefaultApi".
            var query = Service.GetHistoryDocuments(format, User.Framework, User.Instance.Mappers, options, pagination);

            // Send back the content
            return this.PaginationContent<model.History>(query, pagination);
        }

        #endregion

        #region Get-by-parent-record

        /// <summary> Get data for documents associated to a company. </summary>
        /// <param name="id" example="da324e1d-e18f-4172-b4fa-66414241297d" type="System.Guid">Company ID formed in a GUID</param>
        /// <param name="format" example="Short" type="Act.SDK.Mapping.Converters.DetailFormats">The level of detailed information provided for each item in a list of results</param>
        /// <param name="options" example="?$expand=AddressSelectAll&amp;$filter=Selected%20eq%20true&amp;$select=ID,Name&amp;$orderby=Name%20asc" type="Microsoft.AspNet.OData.Query.ODataQueryOptions`1[[act.web.api.models.Histories.History]]">An OData object containing filter information for use in paginating and sorting the requested list of results</param>
        [Route("api/companies/{id}/documents", Name = "get:company-documents")]
        [ResponseType(typeof(IEnumerable<model.History>))]
        [Paginated("get:company-documents")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<model.History>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetByCompany(Guid id, DetailFormats format = DetailFormats.Short, ODataQueryOptions<model.History> options = null)
        {
            // The Paginated attribute repeats this method's route name, "get:company-documents".
            // The two strings must change together.
            var pagination = new Pagination();
            // id is the company's ID, not a document ID. The result lists documents attached to
            // that company.
            var query = Service.GetHistoryDocumentsByCompany(id, format, User.Framework, User.Instance.Mappers, options, pagination);

            // Send back the content
            return this.PaginationContent<model.History>(query, pagination);
        }

        /// <summary> Get data for documents associated to a contact. </summary>
        /// <param name="id" example="da324e1d-e18f-4172-b4fa-66414241297d" type="System.Guid">Contact ID formed in a GUID</param>
        /// <param name="format" example="Short" type="Act.SDK.Mapping.Converters.DetailFormats">The level of detailed information provided for each item in a list of results</param>
        /// <param name="options" example="?$expand=AddressSelectAll&amp;$filter=Selected%20eq%20true&amp;$select=ID,Name&amp;$orderby=Name%20asc" type="Microsoft.AspNet.OData.Query.ODataQueryOptions`1[[act.web.api.models.Histories.History]]">An OData object containing filter information for use in paginating and sorting the requested list of results</param>
        [Route("api/contacts/{id}/documents", Name = "get:contact-documents")]
        [ResponseType(typeof(IEnumerable<model.History>))]
        [Paginated("get:contact-documents")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<model.History>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetByContact(Guid id, DetailFormats format = DetailFormats.Short, ODataQueryOptions<model.History> options = null)
        {
            // As with companies, the route name and the Paginated name must stay identical.
            var pagination = new Pagination();
            // id is the contact's ID. Paging and query options work the same as for the full list.
            var query = Service.GetHistoryDocumentsByContact(id, format, User.Framework, User.Instance.Mappers, options, pagination);

            // Send back the content
            return this.PaginationContent<model.History>(query, pagination);
        }

        /// <summary> Get data for documents associated to a group. </summary>
        /// <param name="id" example="da324e1d-e18f-4172-b4fa-66414241297d" type="System.Guid">Group ID formed in a GUID</param>
        /// <param name="format" example="Short" type="Act.SDK.Mapping.Converters.DetailFormats">The level of detailed information provided for each item in a list of results</param>
        /// <param name="options" example="?$expand=AddressSelectAll&amp;$filter=Selected%20eq%20true&amp;$select=ID,Name&amp;$orderby=Name%20asc" type="Microsoft.AspNet.OData.Query.ODataQueryOptions`1[[act.web.api.models.Histories.History]]">An OData object containing filter information for use in paginating and sorting the requested list of results</param>
        [Route("api/groups/{id}/documents", Name = "get:group-documents")]
        [ResponseType(typeof(IEnumerable<model.History>))]
        [Paginated("get:group-documents")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<model.History>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetByGroup(Guid id, DetailFormats format = DetailFormats.Short, ODataQueryOptions<model.History> options = null)
        {
            // As with companies, the route name and the Paginated name must stay identical.
            var pagination = new Pagination();
            // id is the group's ID. Paging and query options work the same as for the full list.
            var query = Service.GetHistoryDocumentsByGroup(id, format, User.Framework, User.Instance.Mappers, options, pagination);

            // Send back the content
            return this.PaginationContent<model.History>(query, pagination);
        }

        /// <summary> Get data for documents associated to an opportunity. </summary>
        /// <param name="id" example="da324e1d-e18f-4172-b4fa-66414241297d" type="System.Guid">Opportunity ID formed in a GUID</param>
        /// <param name="format" example="Short" type="Act.SDK.Mapping.Converters.DetailFormats">The level of detailed information provided for each item in a list of results</param>
        /// <param name="options" example="?$expand=AddressSelectAll&amp;$filter=Selected%20eq%20true&amp;$select=ID,Name&amp;$orderby=Name%20asc" type="Microsoft.AspNet.OData.Query.ODataQueryOptions`1[[act.web.api.models.Histories.History]]">An OData object containing filter information for use in paginating and sorting the requested list of results</param>
        [Route("api/opportunities/{id}/documents", Name = "get:opportunity-documents")]
        [ResponseType(typeof(IEnumerable<model.History>))]
        [Paginated("get:opportunity-documents")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<model.History>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetByOpportunity(Guid id, DetailFormats format = DetailFormats.Short, ODataQueryOptions<model.History> options = null)
        {
            // As with companies, the route name and the Paginated name must stay identical.
            var pagination = new Pagination();
            // id is the opportunity's ID. Paging and query options work the same as for the full
            // list.
            var query = Service.GetHistoryDocumentsByOpportunity(id, format, User.Framework, User.Instance.Mappers, options, pagination);

            // Send back the content
            return this.PaginationContent<model.History>(query, pagination);
        }

        #endregion

        #region Post

        /// <summary> Create a new data for a document. </summary>
        /// <param name="history" example="06b57b5b-5fe7-4276-8ad3-c1af8921f379">The document to add to the Act database</param>
        /// <param name="format" example="Short" type="Act.SDK.Mapping.Converters.DetailFormats">The level of detailed information provided for each item in a list of results</param>
        [ResponseType(typeof(model.History))]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(model.History))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult Post(model.History history, DetailFormats format = DetailFormats.Short)
        {
            // Validate the parameters
            if (history == null || history.ID != Guid.Empty || history.HistoryTypeID != -1)
            {
                // A new document must arrive without an ID, because the service creates it. Only a
                // HistoryTypeID of -1 is accepted here, and any other value is rejected before the
                // service runs.
                return this.BadRequest();
            }

            // The returned record, not the posted one, is used from here on. Its ID is the one the
            // service produced.
            var result = Service.CreateHistoryDocument(history, format, User.Framework, User.Instance.Mappers);
            // A null or empty-ID result is the only failure signal checked. A failed create is
            // therefore reported as 404, not 500.
            if (result == null || result.ID == Guid.Empty)
            {
                return this.NotFound();
            }

            // Create the response and information regarding the newly created resource
            return this.CreatedContent("DefaultApi", new { id = result.ID }, result);
        }

        #endregion

        #region Put

        /// <summary> Update the data for a defined document. </summary>
        /// <param name="id" example="da324e1d-e18f-4172-b4fa-66414241297d" type="System.Guid">Document ID formed in a GUID</param>
        /// <param name="history" example="0e25dbfe-fda9-4823-a675-f58ce786ff66">The updated document object</param>
        /// <param name="format" example="Short" type="Act.SDK.Mapping.Converters.DetailFormats">The level of detailed information provided for each item in a list of results</param>
        [ResponseType(typeof(model.History))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(model.History))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult Put(Guid id, model.History history, DetailFormats format = DetailFormats.Short)
        {
            // Validate the parameters
            if (history == null || id == Guid.Empty || id != history.ID)
            {
                // The route id must be non-empty and equal to the body's ID. A body that names
                // another document, or omits its ID, yields 400.
                return this.BadRequest();
            }

            // Only the body is passed on. After the check above, its ID equals the route id. The
            // final false argument is fixed for this endpoint.
            var result = Service.UpdateHistoryDocument(history, format, User.Framework, User.Instance.Mappers, false);
            if (result == null || result.ID == Guid.Empty)
            {
                // As in Get, a null or empty-ID result means the document was not found.
                return this.NotFound();
            }

            // Create the response and information regarding the updated resource
            return this.Ok(result);
        }

        #endregion
    }
}
