using act.web.api.Attributes;
using act.web.api.models;
using act.web.api.Services;
using Act.Framework;
using Act.Framework.Authorization.Security;
using Act.SDK.Mapping;
using log4net;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger.Annotations;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Web API controller for records of custom entity types, addressed by entity name and record
    /// ID. Every service call runs under the caller's User.Framework.
    /// </summary>
    public class CustomEntitiesController : BaseActAPIController
    {
        private ICustomEntityService Service { get; set; }

        /// <summary>
        /// The service and logger come from the caller; the logger goes to the base controller.
        /// </summary>
        public CustomEntitiesController(ICustomEntityService service, ILog logger)
            : base(logger)
        {
            Service = service;
        }

        /// <summary>
        /// SwaggerResponseRemoveDefaults drops the default 200 from the docs, so only the listed
        /// responses appear.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/custom/entities/{entityName}/{id}", Name = "delete:customEntity")]
        public IHttpActionResult Delete(string entityName, Guid id)
        {
            // Guid.Empty is rejected before the service is called. The entity name is not checked
            // here.
            if (id == Guid.Empty)
            {
                return BadRequest();
            }
            else if (!Service.Delete(entityName, id, User.Framework))
            {
                // A false result from Delete is treated as "not found", whatever the service's
                // reason.
                return NotFound();
            }
            return NoContent();
        }

        /// <summary>
        /// The Paginated attribute repeats this action's route name "get:customEntities", so the
        /// two strings must stay equal.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<CustomEntity>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/custom/entities/{entityName}", Name = "get:customEntities")]
        [Paginated("get:customEntities")]
        [ResponseType(typeof(IEnumerable<CustomEntity>))]
        public IHttpActionResult Get(string entityName, ODataQueryOptions<object> options)
        {
            // A blank or whitespace-only entity name gets 400 with a message. Paging and querying
            // are passed to the service through the OData options.
            return string.IsNullOrWhiteSpace(entityName)
                ? (IHttpActionResult)BadRequest("Must supply the name of the custom entity")
                : Ok(Service.Get(entityName, User.Framework, (IDictionary<Type, Mapper>)User.Instance.Mappers, options));
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(CustomEntity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(CustomEntity))]
        [Route("api/custom/entities/{entityName}/{id}", Name = "get:customEntity")]
        public IHttpActionResult Get(string entityName, Guid id)
        {
            // An empty GUID gets 400 without a service lookup.
            if (id == Guid.Empty)
            {
                return BadRequest();
            }

            var customEntity = Service.Get(entityName, id, User.Framework, (IDictionary<Type, Mapper>)User.Instance.Mappers);
            // An empty ID in the result counts as missing, the same as null.
            if (customEntity == null || customEntity.ID == Guid.Empty)
            {
                return NotFound();
            }

            return Ok(customEntity);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(CustomEntity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/custom/entities/{entityName}", Name = "post:customEntity")]
        [ResponseType(typeof(CustomEntity))]
        public IHttpActionResult Post(string entityName, [FromBody]ExpandoObject customEntity)
        {
            if (string.IsNullOrWhiteSpace(entityName) || customEntity == null)
            {
                return BadRequest();
            }

            var createdEntity = Service.Create(entityName, customEntity, User.Framework, User.Instance.Mappers);
            // Create returning null or a record with an empty ID is reported as 404, not as a
            // server error.
            if (createdEntity == null || createdEntity.ID == Guid.Empty)
            {
                return NotFound();
            }
            else
            {
                // The Location header is built from the "get:customEntity" route name, so renaming
                // that route breaks this link. Only the new ID is passed as a route value.
                return Created(new Uri(Url.Link("get:customEntity", new { id = createdEntity.ID })), createdEntity);
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(CustomEntity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(CustomEntity))]
        [Route("api/custom/entities/{entityName}/{id}", Name = "put:customEntity")]
        public IHttpActionResult Put(string entityName, Guid id, [FromBody]ExpandoObject customEntity)
        {
            // The body's id member must equal the route id. Because || short-circuits, the
            // read of id happens only after the name and null checks pass, so a null body never
            // reaches it.
            Guid bodyId;
            if (!(string.IsNullOrWhiteSpace(entityName) || customEntity == null || !TryGetBodyId(customEntity, out bodyId) || id != bodyId))
            { 
                var entity = Service.Update(entityName, id, customEntity, User.Framework, User.Instance.Mappers, false);
                // Update returning null or a record with an empty ID is reported as 404, not 400.
                return entity == null || entity.ID == Guid.Empty
                    ? (IHttpActionResult)NotFound()
                    : Ok(entity);
            }

            return BadRequest();
        }

        private static bool TryGetBodyId(ExpandoObject customEntity, out Guid bodyId)
        {
            bodyId = Guid.Empty;
            object value;
            return ((IDictionary<string, object>)customEntity).TryGetValue("id", out value)
                && value != null
                && Guid.TryParse(value.ToString(), out bodyId);
        }

    }
}
