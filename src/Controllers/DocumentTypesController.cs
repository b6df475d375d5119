using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
using AutoMapper;
using log4net;
using Act.SDK.Mapping;
using act.web.api.Attributes;
using act.web.api.Services;
using act.web.api.models.MetaData.TypeCodes;
using act.web.api.models.Utilities;
using Microsoft.AspNet.OData.Query;
using Swashbuckle.Swagger.Annotations;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Serves the history types that apply to documents. Each deprecated route delegates to its
    /// current counterpart, so both routes always answer the same way.
    /// </summary>
    public class DocumentTypesController : BaseActAPIController
    {
        public DocumentTypesController(IDocumentTypesService service, ILog logger) : base(logger)
        {
            Service = service;
        }

        private IDocumentTypesService Service { get; }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [Route("api/documents/history-types")]
        public IHttpActionResult GetHistoryTypesByDocumentTypes(ODataQueryOptions<HistoryType> options)
        {
            var types = Service.GetHistoryTypesForDocuments(User.Framework, User.Instance.Mappers, options);
            // A null result from the service becomes an empty queryable, so callers get 200 with
            // an empty list rather than an empty body.
            return Ok(types ?? new List<HistoryType>().AsQueryable());
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [Route("api/documents/historytypes")]
        [Obsolete("This endpoint has been deprecated.  Please use ListTypes Controller methods instead")]
        public IHttpActionResult GetLibraryDocumentHistoryTypes(ODataQueryOptions<HistoryType> options)
        {
            // This only delegates, so any change to the current method also changes this
            // deprecated route.
            return GetHistoryTypesByDocumentTypes(options);
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(HistoryType))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(HistoryType))]
        [Route("api/documents/history-types/{name}")]
        public IHttpActionResult GetHistoryTypesByDocumentType(string name)
        {
            // A blank or whitespace-only name is rejected with 400 before the service is called.
            if (string.IsNullOrWhiteSpace(name)) return BadRequest();

            var types = Service.GetHistoryTypesForDocuments(name, User.Framework, User.Instance.Mappers);

            // Null from the service means no history type matched the name, which is reported as
            // 404.
            return types == null ? NotFound() : (IHttpActionResult)Ok(types);
        }

        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityType>))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityType>))]
        [Route("api/documents/historytypes/{name}")]
        [Obsolete("This endpoint has been deprecated.  Please use ListTypes Controller methods instead")]
        public IHttpActionResult GetLibraryDocumentHistoryTypeByName(string name)
        {
            // This delegates, so a blank name still gives 400 and an unknown name still gives 404.
            return GetHistoryTypesByDocumentType(name);
        }
    }
}
