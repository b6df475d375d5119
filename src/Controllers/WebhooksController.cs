using act.web.api.Attributes;
using act.web.api.models.WebHooks;
using act.web.api.Services;
using log4net;
using Microsoft.AspNet.OData.Query;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Every action carries RestrictedOnCloudDeployment; a new action without it would stay
    /// reachable on cloud deployments, where webhooks are unavailable. Each service call is given
    /// User.Instance.ID along with any subscription id.
    /// </summary>
    public class WebhooksController : BaseActAPIController
    {
        private IWebhooksService Service { get; set; }

        public WebhooksController(IWebhooksService service, ILog logger) : base(logger)
        {
            Service = service;
        }

        /// <summary>
        /// Continue a suspended webhook subscription.
        /// </summary>
        /// <param name="id"></param>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [RestrictedOnCloudDeployment]
        [HttpPut, Route("api/webhooks/{id}/continue", Name = "continue:webhook")]
        public IHttpActionResult Continue(Guid id)
        {
            // HttpPut is needed because Continue has no verb prefix; without it Web API would bind
            // the action to POST. Guid.Empty is rejected with 400 before any service call.
            if (id == Guid.Empty) return BadRequest();

            var affected = Service.Continue(id, User.Instance.ID);

            // A null result maps to 404; any value, zero included, counts as success and returns
            // 204 with no body.
            if (affected.HasValue) return NoContent();

            return NotFound();
        }

        /// <summary>
        /// Delete a webhook subscription.
        /// </summary>
        /// <param name="id"></param>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [RestrictedOnCloudDeployment]
        [Route("api/webhooks/{id}", Name = "delete:webhook")]
        public IHttpActionResult Delete(Guid id)
        {
            // Only a Route attribute is given, so the Delete name prefix binds this action to HTTP
            // DELETE; renaming the method would change the verb. Guid.Empty gets 400.
            if (id == Guid.Empty) return BadRequest();

            var affected = Service.Delete(id, User.Instance.ID);

            // Same rule as Continue: null gives 404, and any value including zero gives 204.
            if (affected.HasValue) return NoContent();

            return NotFound();
        }

        /// <summary>
        /// Get a specific webhook subscription.
        /// </summary>
        /// <param name="id"></param>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(RegistrationViewModel))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [RestrictedOnCloudDeployment]
        [Route("api/webhooks/{id}", Name = "get:webhook"), ResponseType(typeof(RegistrationViewModel))]
        public IHttpActionResult Get(Guid id)
        {
            // GET comes from the method name prefix. Guid.Empty gets 400 before the lookup.
            if (id == Guid.Empty) return BadRequest();

            var hooks = Service.Get(id, User.Instance.ID);

            // An object with an empty Id counts as missing, the same as null, so a
            // default-constructed view model never reaches the caller.
            if (hooks == null || hooks.Id == Guid.Empty) return NotFound();

            return Ok(hooks);
        }

        /// <summary>
        /// Get a list of registered webhook subscriptions.
        /// </summary>
        /// <remarks>
        ///  Supported $filter examples:
        ///    eventType eq 'Change'
        /// </remarks>
        /// <param name="options"></param>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<RegistrationViewModel>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [RestrictedOnCloudDeployment]
        [Route("api/webhooks", Name = "get:webhooks"), ResponseType(typeof(IEnumerable<RegistrationViewModel>))]
        public IHttpActionResult Get(ODataQueryOptions<RegistrationViewModel> options)
        {
            // The OData options are passed straight to the service; this action applies none of
            // them itself.
            var results = Service.Get(User.Instance.ID, options);

            // A null result becomes an empty queryable, so callers get 200 with an empty list
            // instead of a null body.
            return Ok(results ?? new List<RegistrationViewModel>().AsQueryable());
        }

        /// <summary>
        /// Create a new webhook subscription.
        /// </summary>
        /// <param name="webhook">The webhook.</param>
        /// <returns>Returns a fully qualified URL with the appropriate web callers URL.</returns>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(RegistrationViewModel))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [RestrictedOnCloudDeployment]
        [Route("api/webhooks", Name = "post:webhook"), ResponseType(typeof(RegistrationViewModel))]
        public IHttpActionResult Post([FromBody] WebhookRequest webhook)
        {
            // POST comes from the method name prefix. A missing or unparseable body binds to null
            // and gets 400.
            if (webhook == null) return BadRequest();

            // The whole request URL, query included, is lowercased before it reaches the service.
            // Authority holds only the host and any non-default port, with no scheme or path.
            var url = Request.RequestUri.AbsoluteUri.ToLower();
            var requestUri = Request.RequestUri.Authority;

            var response = Service.Create(User.Instance.ID, User.Instance.Server, User.Instance.Database, User.Identity.Name, url, requestUri, GetToken(), webhook);

            // A failed create is reported as 404. A null response and an empty Id both count as
            // failure.
            if (response == null || response.Id == Guid.Empty) return NotFound();

            // "get:webhook" must match the Name on Get(Guid id). The id in the anonymous object
            // fills that route's {id} segment to build the Location of the 201 response.
            return CreatedContent("get:webhook", new { id = response.Id }, response);
        }

        /// <summary>
        /// Modify a webhook subscription.
        /// </summary>
        /// <param name="id">The webhook ID to modify.</param>
        /// <param name="webhook">The modified webhook.</param>
        /// <returns>True if saved successfully; false otherwise.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(RegistrationViewModel))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [RestrictedOnCloudDeployment]
        [Route("api/webhooks/{id}", Name = "put:webhook"), ResponseType(typeof(RegistrationViewModel))]
        public IHttpActionResult Put(Guid id, [FromBody] WebhookRequest webhook)
        {
            // PUT comes from the method name prefix. Both the route id and a body are required,
            // and either one missing gives 400.
            if (id == Guid.Empty || webhook == null) return BadRequest();

            var url = Request.RequestUri.AbsoluteUri.ToLower();
            var requestUri = Request.RequestUri.Authority;

            // false as the last argument is the only difference from Patch, which passes true.
            var response = Service.Update(id, User.Instance.ID, User.Instance.Server, User.Instance.Database, User.Identity.Name, url, requestUri, GetToken(), webhook, false);

            if (response == null || response.Id == Guid.Empty) return NotFound();

            return Ok(response);
        }

        /// <summary>
        /// Update a webhook subscription with new values.
        /// </summary>
        /// <param name="id">The webhook ID to modify.</param>
        /// <param name="webhook">The new webhook.</param>
        /// <returns>True if saved successfully; false otherwise.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(RegistrationViewModel))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [RestrictedOnCloudDeployment]
        [HttpPatch, Route("api/webhooks/{id}", Name = "patch:webhook"), ResponseType(typeof(RegistrationViewModel))]
        public IHttpActionResult Patch(Guid id, [FromBody] WebhookRequest webhook)
        {
            // Both the route id and a body are required, and either one missing gives 400.
            if (id == Guid.Empty || webhook == null) return BadRequest();

            var url = Request.RequestUri.AbsoluteUri.ToLower();
            var requestUri = Request.RequestUri.Authority;

            // true as the last argument is the only difference from Put.
            var response = Service.Update(id, User.Instance.ID, User.Instance.Server, User.Instance.Database, User.Identity.Name, url, requestUri, GetToken(), webhook, true);

            if (response == null || response.Id == Guid.Empty) return NotFound();

            return Ok(response);
        }

        /// <summary>
        /// Reset trusted tokens on a webhook subscription.
        /// </summary>
        /// <returns>True if saved successfully; false otherwise.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(RegistrationViewModel))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [RestrictedOnCloudDeployment]
        [Route("api/webhooks/reset-token", Name = "put:reset-token"), ResponseType(typeof(RegistrationViewModel))]
        public IHttpActionResult PutTokenReset()
        {
            // PUT comes from the Put prefix of PutTokenReset. Attribute routing ranks the literal
            // reset-token segment ahead of {id}, so this request never reaches Put(Guid id). No
            // subscription id is taken, and only null counts as not found.
            var requestUri = Request.RequestUri.Authority;

            var response = Service.ResetToken(User.Instance.ID, User.Instance.Server, User.Instance.Database, User.Identity.Name, requestUri, GetToken());

            if (response == null) return NotFound();

            return Ok(response);
        }

        /// <summary>
        /// Suspend a webhook subscription.
        /// </summary>
        /// <param name="id"></param>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [RestrictedOnCloudDeployment]
        [HttpPut, Route("api/webhooks/{id}/suspend", Name = "suspend:webhook")]
        public IHttpActionResult Suspend(Guid id)
        {
            // HttpPut is needed because Suspend has no verb prefix; without it Web API would bind
            // the action to POST. Guid.Empty gets 400.
            if (id == Guid.Empty) return BadRequest();

            var affected = Service.Suspend(id, User.Instance.ID);

            // Same rule as Continue: null gives 404, and any value including zero gives 204.
            if (affected.HasValue) return NoContent();

            return NotFound();
        }
    }
}
