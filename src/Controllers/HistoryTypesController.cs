namespace act.web.api.Controllers
{
    using log4net;
    using Microsoft.AspNet.OData.Query;
    using models.MetaData.TypeCodes;
    using Services;
    using Swashbuckle.Swagger.Annotations;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Web.Http;
    using System.Web.Http.Description;

    /// <summary>
    /// History type lookups by id, by name and by task type. Older route spellings are kept as thin
    /// forwards, so their validation and results stay identical to the current routes. Every method
    /// starts with Get, which makes every action answer GET.
    /// </summary>
    public class HistoryTypesController : BaseActAPIController
    {
        public HistoryTypesController(IHistoryTypesService service, ILog logger)
            : base(logger)
        {
            Service = service;
        }

        /// <summary>
        /// Set once in the constructor and never reassigned.
        /// </summary>
        IHistoryTypesService Service { get; }

        #region Public Methods
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(HistoryType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(HistoryType))]
        [Route("api/history-types/{id:int}")]
        public IHttpActionResult GetHistoryTypeById(int id)
        {
            // Negative ids still satisfy the int constraint and are answered 400 here. Zero is
            // passed on to the service.
            if (id < 0)
                return BadRequest();

            var nameType = Service.GetHistoryTypes(id, User.Framework, User.Instance.Mappers);

            if (nameType == null)
                return NotFound();

            return Ok(nameType);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(HistoryType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(HistoryType))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/history-types/{name}")]
        public IHttpActionResult GetHistoryTypeByName(string name)
        {
            // A route segment cannot be empty, but it can decode to whitespace only, for example
            // an encoded space. That case is answered 400 instead of being looked up.
            if (string.IsNullOrWhiteSpace(name))
                return BadRequest();

            var nameType = Service.GetHistoryTypes(name, User.Framework, User.Instance.Mappers);

            if (nameType == null)
                return NotFound();

            return Ok(nameType);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityType>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityType>))]
        [Route("api/historytypes/{name}")]
        [Obsolete("This endpoint has been deprecated.  Please use ListTypes Controller methods instead")]
        public IHttpActionResult GetDeprecatedHistoryTypeByName(string name)
        {
            // Forwards to the current action, so the deprecated spelling keeps the same 400 and
            // 404 handling.
            return GetHistoryTypeByName(name);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [Route("api/history-types")]
        public IHttpActionResult GetHistoryTypes(ODataQueryOptions<HistoryType> options)
        {
            var query = Service.GetHistoryTypes(User.Framework, User.Instance.Mappers, options);
            // A null result from the service is replaced by an empty queryable. The client then
            // receives an empty collection instead of a null body.
            return Ok(query ?? new System.Collections.Generic.List<HistoryType>().AsQueryable());
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [Route("api/historytypes")]
        [Obsolete("This endpoint has been deprecated.  Please use ListTypes Controller methods instead")]
        public IHttpActionResult GetDeprecatedHistoryTypes(ODataQueryOptions<HistoryType> options)
        {
            // The options are bound against HistoryType on both routes, so they pass through
            // unchanged.
            return GetHistoryTypes(options);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [Route("api/task-types/{id:int}/history-types")]
        public IHttpActionResult GetHistoryTypesByTaskTypeId(int id, ODataQueryOptions<HistoryType> options)
        {
            // Only Id is set on the ActivityType sent to the service, and Name stays null. Unlike
            // the by-id history type lookup, a negative id is not rejected here and goes to the
            // service as is.
            var query = Service.GetHistoryTypesByActivityType(new ActivityType { Id = id }, User.Framework, User.Instance.Mappers, options);
            // The same empty-collection fallback as GetHistoryTypes applies when the service
            // returns null.
            return Ok(query ?? new System.Collections.Generic.List<HistoryType>().AsQueryable());
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [Route("api/activity-types/{id:int}/history-types")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete("This endpoint has been deprecated.")]
        public IHttpActionResult GetDeprecated2HistoryTypesByActivityTypeId(int id, ODataQueryOptions<HistoryType> options)
        {
            // Both older id spellings forward here. Hiding them from Swagger does not stop them
            // from being routed.
            return GetHistoryTypesByTaskTypeId(id, options);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/activitytypes/{id:int}/historytypes")]
        [Obsolete("This endpoint has been deprecated.")]
        public IHttpActionResult GetDeprecatedHistoryTypesByActivityTypeId(int id, ODataQueryOptions<HistoryType> options)
        {
            return GetHistoryTypesByTaskTypeId(id, options);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [Route("api/task-types/{name}/history-types")]
        public IHttpActionResult GetHistoryTypesByTaskType(string name, ODataQueryOptions<HistoryType> options)
        {
            // Only Name is set on the ActivityType sent to the service, and Id keeps its default
            // of 0. A null or whitespace name is not checked here.
            var query = Service.GetHistoryTypesByActivityType(new ActivityType { Name = name }, User.Framework, User.Instance.Mappers, options);
            return Ok(query ?? new System.Collections.Generic.List<HistoryType>().AsQueryable());
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/activity-types/{name}/history-types")]
        [Obsolete("This endpoint has been deprecated.")]
        public IHttpActionResult GetDeprecated2HistoryTypesByActivityType(string name, ODataQueryOptions<HistoryType> options)
        {
            // Both older name spellings forward here, so they share its null fallback and lack of
            // name validation.
            return GetHistoryTypesByTaskType(name, options);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/activitytypes/{name}/historytypes")]
        [Obsolete("This endpoint has been deprecated.")]
        public IHttpActionResult GetDeprecatedHistoryTypesByActivityTypeName(string name, ODataQueryOptions<HistoryType> options)
        {
            return GetHistoryTypesByTaskType(name, options);
        }        
        #endregion Methods
    }
}
