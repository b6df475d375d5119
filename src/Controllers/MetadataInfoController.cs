using Act.SDK.Mapping;
using act.web.api.models;
using act.web.api.models.MetaData.Picklists;
using act.web.api.models.MetaData.Schema;
using act.web.api.models.MetaData.TypeCodes;
using act.web.api.Services;
using log4net;
using Microsoft.AspNet.OData.Query;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Web API matches each action here to its HTTP verb only by the Delete, Get, Post or Put
    /// prefix on the method name, because no verb attributes are used. Renaming an action without
    /// keeping its prefix changes which verb reaches it. Every call passes the current user's
    /// Framework, and most also pass its Mappers, so the service always works against that caller's
    /// database.
    /// </summary>
    public class MetadataInfoController : BaseActAPIController
    {
        #region Properties

        /// <summary>
        /// Assigned only in the constructor. Every action depends on it being non-null.
        /// </summary>
        private IMetadataService Service { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Both dependencies are supplied by the container. The logger is handed to the base
        /// controller.
        /// </summary>
        public MetadataInfoController(IMetadataService service,
            ILog logger) : base(logger)
        {
            Service = service;
        }

        #endregion
        #region Methods

        #region HttpVerb

        #region Delete

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/metadata/{recordType}/fields/{id:guid}", Name = "delete:fields")]
        public IHttpActionResult DeleteField(string recordType, Guid id)
        {
            // The guid route constraint still accepts the all-zero value, so Guid.Empty is
            // rejected here with 400 before any service call is made.
            if (id == Guid.Empty)
                return BadRequest();

            // The service reports failure only as false. Any failure to delete, not just an
            // unknown id, therefore reaches the client as 404.
            if (!Service.DeleteField(recordType, id, User.Framework))
                return NotFound();

            // 204 carries no body, so clients must not expect the deleted field back.
            return NoContent();
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/metadata/drop-down/lists/{id:guid}", Name = "delete:drop-down-list")]
        public IHttpActionResult DeleteDropDownList(Guid id)
        {
            // Guid.Empty passes the route constraint, so it is refused here with 400 instead of
            // being sent to the service.
            if (id == Guid.Empty)
                return BadRequest();

            // A false result from the service is mapped to 404. No other failure status is
            // returned from this action.
            if (!Service.DeleteDropDownList(id, User.Framework))
                return NotFound();

            // 204 with an intentionally empty body.
            return NoContent();
        }

        #endregion

        #region Get

        /// <summary>
        /// Get info for data type codes
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<EnumTypes>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<EnumTypes>))]
        [Route("api/metadata/datatypes")]
        public IHttpActionResult GetAllowedDataTypes(string recordType = null)
        {
            // recordType is optional and reaches the service as null when it is omitted. Only a
            // null result is treated as 404, so an empty collection is still returned as 200.
            var types = Service.GetAllowedDataTypes(recordType);

            return types == null
                ? NotFound()
                : (IHttpActionResult)Ok(types);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(DropDownList))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(DropDownList))]
        [Route("api/metadata/drop-down/lists/{id:guid}", Name = "get:drop-down-list")]
        public IHttpActionResult GetDropDownList(Guid id)
        {
            // The all-zero id is refused before lookup. A real list id is never Guid.Empty,
            // because results with that Id are treated as not found below.
            if (id == Guid.Empty)
                return BadRequest();

            var list = Service.GetDropDownList(id, User.Framework, User.Instance.Mappers);

            // A result whose Id is Guid.Empty is handled exactly like null. This way an
            // unpopulated object is never returned to the client with 200.
            return list == null || list.Id == Guid.Empty
                ? NotFound()
                : (IHttpActionResult)Ok(list);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<DropDownList>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<DropDownList>))]
        [Route("api/metadata/drop-down/lists")]
        public IHttpActionResult GetDropDownLists(ODataQueryOptions<DropDownList> options)
        {
            var results = Service.GetDropDownLists(User.Framework,
                                                  User.Instance.Mappers,
                                                  options);

            // When the service returns null, an empty queryable is substituted. Clients then
            // always receive an empty collection instead of a null body.
            return Ok(results ?? new List<DropDownList>().AsQueryable());
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(DropDownPickListItem))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(PickList))]
        [Route("api/metadata/drop-down/lists/{list:Guid}/items/{item:Guid}")]
        [ResponseType(typeof(DropDownPickListItem))]
        public IHttpActionResult GetDropDownPickListItem(Guid list, Guid item)
        {
            // Both ids are required. If either is the all-zero value, the request is rejected with
            // 400 before the service is called.
            if (list == Guid.Empty || item == Guid.Empty)
                return BadRequest();

            var detail = Service.GetDropDownPickListItem(list, item, User.Framework, User.Instance.Mappers);

            // Either a null item or one with an empty Id means the item was not found in that
            // list.
            return detail == null || detail.Id == Guid.Empty
                ? NotFound()
                : (IHttpActionResult)Ok(detail);
        }

        /// <summary>
        /// Legacy route kept for older clients. It is hidden from Swagger by IgnoreApi and
        /// delegates to the current action, so validation and status codes stay identical on both
        /// paths. Changes belong in the current action, not here.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(DropDownPickListItem))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(PickList))]
        [Route("api/metadata/picklists/{list:Guid}/items/{item:Guid}")]
        [ResponseType(typeof(DropDownPickListItem))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetObsoleteDropDownPickListItem(Guid list, Guid item)
            => GetDropDownPickListItem(list, item);

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<DropDownPickListItem>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<PickList>))]
        [Route("api/metadata/drop-down/lists/{list:Guid}/items")]
        [ResponseType(typeof(DropDownPickListItem))]
        public IHttpActionResult GetDropDownPickListItems(Guid list, ODataQueryOptions<DropDownPickListItem> options)
        {
            // Only the list id is validated here. Filtering, paging and ordering are left to the
            // OData options passed to the service.
            if (list == Guid.Empty)
                return BadRequest();

            var results = Service.GetDropDownPickListItem(list, User.Framework, User.Instance.Mappers, options);

            return Ok(results);
        }

        /// <summary>
        /// Legacy route kept for older clients and hidden from Swagger. It forwards to
        /// GetDropDownPickListItems, so the empty-list check and the OData options are applied the
        /// same way on both routes.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<DropDownPickListItem>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<PickList>))]      
        [Route("api/metadata/picklists/{list:Guid}/items")]
        [ResponseType(typeof(DropDownPickListItem))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetObsoleteDropDownPickListItems(Guid list, ODataQueryOptions<DropDownPickListItem> options)
            => GetDropDownPickListItems(list, options);

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Column>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Entity>))]
        [Route("api/metadata/entities")]
        public IHttpActionResult GetEntities(ODataQueryOptions<Entity> options)
        {
            // The result is returned as given. OData options are applied by the service, not by
            // this action.
            var result = Service.GetEntities(User.Framework,
                                                User.Instance.Mappers,
                                                options);

            return Ok(result);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Column))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Column))]
        [Route("api/metadata/fields/{id:guid}")]
        public IHttpActionResult GetField(Guid id)
        {
            // Guid.Empty is refused with 400, since the lookup below can never match it to a real
            // field.
            if (id == Guid.Empty)
                return BadRequest();

            var detail = Service.GetFields(id,
                                                  User.Framework,
                                                  User.Instance.Mappers);

            // This is the same not-found rule as the other single-item reads: null, or an Id of
            // Guid.Empty, yields 404.
            return detail == null || detail.Id == Guid.Empty
                ? NotFound()
                : (IHttpActionResult)Ok(detail);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Column))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Column))]
        [Route("api/metadata/fields")]
        public IHttpActionResult GetField(bool showAll = false, ODataQueryOptions<Column> options = null)
        {
            // showAll defaults to false when the query string omits it, and options may be null
            // when no OData query is given.
            var result = Service.GetFields(showAll,
                                                  User.Framework,
                                                  User.Instance.Mappers,
                                                  options);

            return Ok(result);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Column))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Column))]
        [Route("api/metadata/{recordType}/fields/{id:guid}", Name = "get:field")]
        public IHttpActionResult GetField(string recordType, Guid id)
        {
            // The all-zero id is rejected before the recordType-scoped lookup runs.
            if (id == Guid.Empty)
                return BadRequest();

            var detail = Service.GetFields(id,
                                                  recordType,
                                                  true,
                                                  User.Framework,
                                                  User.Instance.Mappers);

            // A missing field, or one returned with an empty Id, is reported as 404.
            return detail == null || detail.Id == Guid.Empty
                ? NotFound()
                : (IHttpActionResult)Ok(detail);
        }

        /// <summary>
        /// Legacy route kept for older clients and hidden from Swagger. It forwards to the
        /// recordType-aware GetField, so the same Guid.Empty check and not-found handling apply.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Column))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Column))]
        [Route("api/metadata/fields/{id:guid}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetObsoleteField(string recordType, Guid id)
        => GetField(recordType, id);

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Column>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Column>))]
        [Route("api/metadata/{recordType}/fields", Name = "get:fields")]
        public IHttpActionResult GetFields(string recordType, bool showAll = false, ODataQueryOptions<Column> options = null)
        {
            // recordType comes from the route segment. showAll and options are passed through as
            // received.
            var result = Service.GetFields(recordType,
                                                  showAll,
                                                  User.Framework,
                                                  User.Instance.Mappers,
                                                  options);

            return Ok(result);
        }

        /// <summary>
        /// Legacy route kept for older clients and hidden from Swagger. It forwards to GetFields
        /// with the same recordType, showAll and OData options.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Column>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Column>))]
        [Route("api/metadata/fields")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetObsoleteFields(string recordType, bool showAll = false, ODataQueryOptions<Column> options = null)
        => GetFields(recordType, showAll, options);

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(PickList))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(PickList))]
        [Route("api/metadata/{recordType}/picklists/{id:guid}")]
        public IHttpActionResult GetPicklist(Guid id, string recordType, bool showAll = false)
        {
            // An empty id is rejected with 400. showAll is passed through to the service
            // unchanged.
            if (id == Guid.Empty)
                return BadRequest();

            var detail = Service.GetPicklists(id,
                                                  recordType,
                                                  showAll,
                                                  User.Framework,
                                                  User.Instance.Mappers);

            // This is the same not-found rule as the other single-item reads: null, or an empty
            // Id, yields 404.
            return detail == null || detail.Id == Guid.Empty
                ? NotFound()
                : (IHttpActionResult)Ok(detail);
        }

        /// <summary>
        /// Legacy route kept for older clients and hidden from Swagger. It forwards to GetPicklist,
        /// so an empty id still yields 400 and a missing list still yields 404.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(PickList))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(PickList))]
        [Route("api/metadata/picklists/{id:guid}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetObsoletePicklist(Guid id, string recordType, bool showAll = false)
        => GetPicklist(id, recordType, showAll);

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<PickList>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<PickList>))]
        [Route("api/metadata/{recordType}/picklists")]
        public IHttpActionResult GetPicklists(string recordType, bool showAll = false, ODataQueryOptions<PickList> options = null)
        {
            var results = Service.GetPicklists(recordType,
                                                  showAll,
                                                  User.Framework,
                                                  User.Instance.Mappers,
                                                  options);

            // A null result becomes an empty queryable. This keeps the 200 response shape the same
            // whether or not any picklists exist.
            return Ok(results ?? new List<PickList>().AsQueryable());
        }

        /// <summary>
        /// Legacy route kept for older clients and hidden from Swagger. It forwards to
        /// GetPicklists, which also covers the empty-result fallback.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<PickList>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<PickList>))]
        [Route("api/metadata/picklists")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetObsoletePicklists(string recordType, bool showAll = false, ODataQueryOptions<PickList> options = null)
        => GetPicklists(recordType, showAll, options);

        #endregion

        #region Post

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(DropDownList))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(DropDownList))]
        [Route("api/metadata/drop-down/lists", Name = "post:drop-down-list")]
        public IHttpActionResult PostDropDownList(CreateDropDownList dropDownList)
        {
            var list = Service.CreateDropDownList(dropDownList,
                                                  User.Framework,
                                                  User.Instance.Mappers);

            // The route name and the anonymous id value are handed to CreatedContent. They must
            // stay in step with the Name on GetDropDownList's route and with its {id} parameter,
            // or the created response no longer points at the new list. A null list, or one with
            // an empty Id, is reported as 404 rather than 201.
            return list == null || list.Id == Guid.Empty
                ? NotFound()
                : (IHttpActionResult)CreatedContent("get:drop-down-list",
                                                    new { id = list.Id },
                                                    list);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(NewColumn))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Column))]
        [Route("api/metadata/{recordType}/fields", Name = "post:fields")]
        public IHttpActionResult PostField(string recordType, NewColumn column)
        {
            // A missing or unreadable body binds to null and is rejected with 400 before the
            // switch reads column.Type.
            if (column == null)
                return BadRequest();

            // Only one of these two is assigned, depending on the branch taken below. The checks
            // after the switch rely on the other one staying null.
            Column newField = null;
            List<Column> newFields = null;

            // Phone and Address are the only types that create a group of fields from one request.
            // Every other FieldDataTypes value goes to CreateField and yields at most one column.
            // A new multi-field type needs its own case here, or it is created through the
            // single-field path.
            switch (column.Type)
            {
                case FieldDataTypes.Phone:
                    newFields = Service.CreatePhoneFields(recordType,
                                                      column,
                                                      User.Framework,
                                                      User.Instance.Mappers);
                    break;

                case FieldDataTypes.Address:
                    newFields = Service.CreateAddressFields(recordType,
                                                            column,
                                                            User.Framework,
                                                            User.Instance.Mappers);
                    break;

                default:
                    newField = Service.CreateField(recordType,
                                                       column,
                                                       User.Framework,
                                                       User.Instance.Mappers);
                    break;
            }

            // Phone and Address types come back as several columns, so there is no single id to
            // point at. The 201 response is tied to the "get:fields" route and carries only
            // recordType. An empty list is not treated as success. It falls through to the next
            // check, and because newField is still null there, the request ends as 404.
            if (newFields != null && newFields.Count > 0)
            {
                return CreatedContent("get:fields",
                                new { recordType },
                                newFields);
            }

            // For a single field, the route values must supply both recordType and id. "get:field"
            // needs both to fill its template.
            return newField == null || newField.Id == Guid.Empty
            ? NotFound()
            : (IHttpActionResult)CreatedContent("get:field",
                                new
                                {
                                    recordType,
                                    id = newField.Id
                                },
                                newField);
        }

        #endregion

        #region Put

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(DropDownList))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(DropDownList))]
        [Route("api/metadata/drop-down/lists/{id:Guid}", Name = "put:drop-down-list")]
        public IHttpActionResult PutDropDownList(Guid id, DropDownList list)
        {
            // The id in the route and the id in the body must be equal, and neither may be
            // Guid.Empty. This stops one list's URL from being used to overwrite a different list.
            if (list == null ||
                id == Guid.Empty ||
                id != list.Id)
                return BadRequest();

            var result = Service.UpdateDropDownList(list,
                                                  User.Framework,
                                                  User.Instance.Mappers,
                                                  false);

            // A null result, or one with an empty Id, from the update is reported as 404 rather
            // than 200.
            return result == null || result.Id == Guid.Empty
                ? NotFound()
                : (IHttpActionResult)Ok(result);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Column))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Column))]
        [Route("api/metadata/{recordType}/fields/{id:Guid}", Name = "put:field")]
        public IHttpActionResult PutField(Guid id, Column field)
        {
            // The field's own Id must match the route id. A body naming another field is rejected
            // with 400 before any update is attempted.
            if (field == null ||
                id == Guid.Empty ||
                id != field.Id)
                return BadRequest();

            var result = Service.UpdateField(field,
                                                User.Framework,
                                                User.Instance.Mappers);

            // An update that yields no field, or a field with an empty Id, is reported as 404.
            return result == null || result.Id == Guid.Empty
                ? NotFound()
                : (IHttpActionResult)Ok(result);
        }

        #endregion

        #endregion

        #endregion
    }
}
