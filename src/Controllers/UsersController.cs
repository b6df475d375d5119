using act.web.api.Attributes;
using act.web.api.models.Configuration;
using act.web.api.models.Users;
using act.web.api.Services;
using Act.SDK.Mapping;
using log4net;
using Microsoft.AspNet.OData.Query;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Web API endpoints for users, accessors, permissions and the deprecated per-user analytics
    /// view settings. Every service call receives the caller's Framework so the work runs in the
    /// caller's session.
    /// </summary>
    public class UsersController : BaseActAPIController
    {
        /// <summary>
        /// These are constants because attribute arguments must be compile-time values. The Swagger
        /// annotations below share them.
        /// </summary>
        private const string OkDescription = "OK indicates that the request succeeded and that the requested information is in the response.";
        private const string CreatedDescription = "Created indicates that the request resulted in a new resource created before the response was sent.";
        private const string NoContentDescription = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.";
        private const string BadRequestDescription = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.";
        private const string UnauthorizedDescription = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.";
        private const string NotFoundDescription = "NotFound indicates that the requested resource does not exist on the server.";
        private const string InternalServerErrorDescription = "Unexpected error.";

        protected IUserService Service { get; set; }
        protected IAnalyticService AnalyticConfigurationService { get; set; }

        /// <summary>
        /// Hides the base User with the Security.Principal type so actions can read Framework and
        /// Instance directly. Each action reads it again per request, and nothing is stored on the
        /// controller.
        /// </summary>
        public new Security.Principal User
        {
            get { return base.User; }
        }

        /// <summary>
        /// Both services and the logger arrive through the constructor. The logger is passed on to
        /// the base controller.
        /// </summary>
        public UsersController(IUserService service, IAnalyticService analyticConfigurationService, ILog logger)
            : base(logger)
        {
            this.Service = service;
            this.AnalyticConfigurationService = analyticConfigurationService;
        }

        #region Users
        /// <summary>
        /// RemoveDefaults drops Swashbuckle's implicit 200 response, so the documentation lists 204
        /// as the success result.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.NotFound, NotFoundDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/users/{id}", Name = "delete:user")]
        public IHttpActionResult Delete(Guid id, Guid? reassignTo = null, [FromUri] bool removeContact = false)
        {
            // An empty Guid never reaches the service and is answered with 400.
            if (id == Guid.Empty)
            {
                return BadRequest();
            }

            // A null reassignTo goes to the service unchanged. removeContact is read from the
            // query string and defaults to false. A false result from the service is reported as
            // 404, whatever the cause.
            if (!Service.Delete(id, reassignTo, removeContact, User.Framework))
            {
                return NotFound();
            }

            return NoContent();
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.NotFound, NotFoundDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/users/{id}/contact-info", Name ="delete:user-contact-info")]
        [Obsolete]
        public IHttpActionResult DeleteAndContact(Guid id)
        {
            if (id == Guid.Empty)
            {
                return BadRequest();
            }

            // Same outcome as Delete with reassignTo null and removeContact true. Keep the two in
            // step if the delete rules change.
            if (!Service.Delete(id, null, true, User.Framework))
            {
                return NotFound();
            }

            return NoContent();
        }

        /// <summary>
        /// Get a user by user ID.
        /// </summary>
        /// <param name="id">(required) The user id.</param>
        /// <returns>A <see cref="UserInfo"/> object.</returns>
        [SwaggerResponse(HttpStatusCode.OK, OkDescription, typeof(UserInfo))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.NotFound, NotFoundDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/users/{id}", Name = "get:user")]
        [ResponseType(typeof(UserInfo))]
        public IHttpActionResult Get(Guid id)
        {
            if (id == Guid.Empty)
            {
                return BadRequest();
            }

            // Field mapping uses the caller's instance mappers. A null result means the user was
            // not found.
            var result = Service.Get(id, User.Framework, User.Instance.Mappers);

            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        [SwaggerResponse(HttpStatusCode.OK, OkDescription, typeof(System.Collections.Generic.IEnumerable<UserInfo>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.NotFound, NotFoundDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/users", Name = "get:users")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<UserInfo>))]
        public IHttpActionResult Get(ODataQueryOptions<UserInfo> options)
        {
            // A null result becomes 404. The permission lists below return an empty collection in
            // the same case.
            var result = Service.Get(User.Framework, User.Instance.Mappers, options);

            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        #region Accessors

        /// <summary>
        /// Gets all <see cref="Accessor"/> accessors.
        /// </summary>
        /// <param name="options">(optional) OData query string parameters <see cref="Microsoft.AspNet.OData.Query.ODataQueryOptions"/>.</param>
        /// <returns>A (paginated) collection of <see cref="Accessor"/> accessors.</returns>
        [SwaggerResponse(HttpStatusCode.OK, OkDescription, typeof(System.Collections.Generic.IEnumerable<Accessor>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/accessors", Name = "get:accessors")]
        [Paginated("get:accessors")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Accessor>))]
        public IHttpActionResult GetAccessors(ODataQueryOptions<Accessor> options)
        {
            // The route name given to Paginated must match this action's route name
            // "get:accessors". A fresh Pagination is passed on to PaginationContent for each
            // request.
            var pagination = new models.Utilities.Pagination();
            var entityData = Service.GetAccessors(User.Framework, options);
            return PaginationContent<Accessor>(entityData, pagination);
        }
        #endregion Accessors

        /// <summary>
        /// Creates a new <see cref="models.Users.UserInfo"/> for a given contact id.
        /// </summary>
        /// <param name="id">(required) The contact id.</param>
        /// <param name="contact">(required) The <see cref="models.Users.ConvertContact"/> object containing the email and new user password for the user.</param>
        /// <returns>A new <see cref="models.Users.UserInfo"/> object.</returns>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, CreatedDescription, typeof(UserInfo))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.NotFound, NotFoundDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [ResponseType(typeof(UserInfo))]
        [Route("api/contacts/{id}/users")]
        public IHttpActionResult Post(Guid id, ConvertContact contact)
        {
            if (contact == null || id == Guid.Empty)

            {
                return BadRequest();
            }

            // The contact id from the route identifies the record to convert. The body supplies
            // the rest.
            var entityData = Service.Create(id, contact, User.Framework, User.Instance.Mappers);

            // A null result or an empty ID both count as failure and give 404, so Created is only
            // sent with a usable ID.
            if (entityData == null || entityData.ID == Guid.Empty)
            {
                return NotFound();
            }

            // "get:user" routes to Get(Guid id). The anonymous property must be named id to fill
            // that route parameter and build the Location header.
            return CreatedContent("get:user", new { id = entityData.ID }, entityData);
        }

        /// <summary>
        /// Creates a new <see cref="Act.User"/> for a given <see cref="models.Users.NewUser"/>.
        /// </summary>
        /// <param name="newUser">(required) The <see cref="models.Users.NewUser"/> object containing the new user data.</param>
        /// <returns>A new <see cref="models.Users.UserInfo"/> object.</returns>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, CreatedDescription, typeof(UserInfo))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.NotFound, NotFoundDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [ResponseType(typeof(UserInfo))]
        [Route("api/users", Name = "post:user")]
        public IHttpActionResult Post(NewUser newUser)
        {
            if (newUser == null)
            {
                return BadRequest();
            }

            // The first argument is always the calling user's ID. No creator is taken from the
            // body.
            var entityData = Service.Create(User.Instance.ID, newUser, User.Framework, User.Instance.Mappers);

            if (entityData == null || entityData.ID == Guid.Empty)
            {
                return NotFound();
            }

            return CreatedContent("get:user", new { id = entityData.ID }, entityData);
        }
        #endregion Users

        #region Permissions
        [SwaggerResponse(HttpStatusCode.OK, OkDescription, typeof(Permission))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/users/permissions")]
        [ResponseType(typeof(Permission))]
        public IHttpActionResult GetAvailablePermissions(ODataQueryOptions<Permission> options)
        {
            // Lists the permissions available to the calling user, not to a user named in the
            // request.
            var result = Service.GetAvailablePermissions(User.Instance.ID, User.Framework, options);

            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        [SwaggerResponse(HttpStatusCode.OK, OkDescription, typeof(Feature))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/permissions/{id}")]
        [ResponseType(typeof(Feature))]
        public IHttpActionResult GetPermissions(Guid id)
        {
            // Looks up one permission for the calling user. id is passed to the service as
            // received.
            var result = Service.GetPermissions(User.Instance.ID, id, User.Framework, User.Instance.Mappers);

            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        [SwaggerResponse(HttpStatusCode.OK, OkDescription, typeof(System.Collections.Generic.IEnumerable<Feature>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/permissions")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Feature>))]
        public IHttpActionResult GetPermissions(ODataQueryOptions<Feature> options)
        {
            var result = Service.GetPermissions(User.Instance.ID, User.Framework, User.Instance.Mappers, options);

            // A null result is sent as an empty queryable, so this endpoint answers 200 and never
            // 404.
            return Ok(result ?? new System.Collections.Generic.List<Feature>().AsQueryable());
        }

        [SwaggerResponse(HttpStatusCode.OK, OkDescription, typeof(Feature))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/users/{userId}/permissions/{id}")]
        [ResponseType(typeof(Feature))]
        public IHttpActionResult GetPermissions(Guid userId, Guid id)
        {
            // Both ids are required. Either one empty gives 400 before the service is called.
            if (userId == Guid.Empty || id == Guid.Empty)
            {
                return BadRequest();
            }

            var result = Service.GetPermissions(userId, id, User.Framework, User.Instance.Mappers);

            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        [SwaggerResponse(HttpStatusCode.OK, OkDescription, typeof(System.Collections.Generic.IEnumerable<Feature>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/users/{userId}/permissions")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Feature>))]
        public IHttpActionResult GetPermissions(Guid userId, ODataQueryOptions<Feature> options)
        {
            if (userId == Guid.Empty)
            {
                return BadRequest();
            }

            var result = Service.GetPermissions(userId, User.Framework, User.Instance.Mappers, options);

            // A null result is sent as an empty collection, as in the parameterless list.
            return Ok(result ?? new System.Collections.Generic.List<Feature>().AsQueryable());
        }
        #endregion Permissions

        #region Analytics

        #region Opportunity Pipeline View Configuration [DEPRECATED!]
        /// <summary>
        /// Get the opportunity pipeline settings for the current user.
        /// </summary>
        /// <returns>The <see cref="OpportunityPipelineViewSettings"/> object.</returns>
        [SwaggerResponse(HttpStatusCode.OK, OkDescription, typeof(OpportunityPipelineViewSettings))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.NotFound, NotFoundDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/users/analytics/configurations/opportunity-pipeline")]
        [ResponseType(typeof(OpportunityPipelineViewSettings))]
        [Obsolete]
        public IHttpActionResult GetOpportunityPipelineViewSettings()
        {
            // No user id is passed. The service works from the caller's Framework.
            var result = AnalyticConfigurationService.GetOpportunityPipelineViewSettings(User.Framework);

            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        /// <summary>
        /// Allows for updating the opportunity pipeline view.
        /// </summary>
        /// <param name="userId">(required) The user ID object.</param>
        /// <param name="pipeline">(required) The opportunity pipeline to update settings for.</param>
        [SwaggerResponse(HttpStatusCode.NoContent, NoContentDescription, typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/users/analytics/configurations/opportunity-pipeline/{userId}")]
        [Obsolete]
        public IHttpActionResult PutOpportunityPipelineViewSettings(Guid userId, ConfigurationSettings pipeline)
        {
            // Only the caller may change their own pipeline settings. Both sides are Guid strings
            // compared without regard to case. A mismatch gives 400 with a message, not 401, and
            // this check runs before the body is validated.
            if (!User.Instance.ID.ToString().Equals(userId.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return BadRequest("You do not have permission to modify this opportunity pipeline.");
            }

            // The route userId must equal the UserId in the body. A missing body or an empty id
            // gives a plain 400.
            if (pipeline == null || userId == Guid.Empty || userId != pipeline.UserId)
            {
                return BadRequest();
            }

            // Empty or whitespace-only settings are refused before the service is called.
            if (string.IsNullOrWhiteSpace(pipeline.SettingsDefinition))
            {
                return BadRequest("Must supply the pipeline settings definitions.");
            }

            // Only the settings text and the route userId go to the service. A false result
            // becomes 400, not 404 or 500.
            if (AnalyticConfigurationService.UpdateOpportunityPipelineViewSettings(userId, pipeline.SettingsDefinition, User.Framework))
            {
                return NoContent();
            }

            return BadRequest();
        }
        #endregion Opportunity Pipeline View Configuration [DEPRECATED!]

        #region Analytic View Configurations [DEPRECATED!]

        /// <summary>
        /// Get the analytic configurations view definitions settings for the current user.
        /// </summary>
        /// <returns>A <see cref="ConfigurationDefinition"/> object.</returns>
        [SwaggerResponse(HttpStatusCode.OK, OkDescription, typeof(ConfigurationDefinition))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.NotFound, NotFoundDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/users/analytics/configurations/view-definitions")]
        [ResponseType(typeof(ConfigurationDefinition))]
        [Obsolete]
        public IHttpActionResult GetAnalyticConfigurationViewDefinitions()
        {
            // The current user comes from the Framework. A null result means no definitions are
            // stored and gives 404.
            var result = AnalyticConfigurationService.GetInsightViewDefinitions(User.Framework);

            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        /// <summary>
        /// Delete the analytic configuration view definition settings.
        /// </summary>
        /// <param name="id">(required) The user id.</param>
        [SwaggerResponse(HttpStatusCode.NoContent, NoContentDescription, typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/users/analytics/configurations/view-definitions/{id}")]
        [Obsolete]
        public IHttpActionResult DeleteAnalyticConfigurationViewDefinitions(Guid id)
        {
            if (id == Guid.Empty)
            {
                return BadRequest();
            }

            // A false result from the service is reported as 400.
            if (AnalyticConfigurationService.DeleteInsightViewDefinitions(id, User.Framework))
            {
                return NoContent();
            }

            return BadRequest();
        }

        /// <summary>
        /// Allows for updating the analytic insight and opportunity pipeline view.
        /// </summary>
        /// <param name="id">(required) The user ID object.</param>
        /// <param name="definition">(required) The analytic configuration view definition object.</param>
        [SwaggerResponse(HttpStatusCode.NoContent, NoContentDescription, typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, BadRequestDescription, null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, UnauthorizedDescription, null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, InternalServerErrorDescription, null)]
        [Route("api/users/analytics/configurations/view-definitions/{id}")]
        [Obsolete]
        public IHttpActionResult PutAnalyticConfigurationViewDefinitions(Guid id, ConfigurationDefinition definition)
        {
            // The route id must equal definition.UserId when both are written as text. This
            // comparison is case-sensitive and runs before the ownership check, so a missing or
            // mismatched body gives 400 first.
            if (definition == null || !id.ToString().Equals(definition.UserId.ToString()))
            {
                return BadRequest();
            }

            // Only the caller's own definitions may be replaced. A mismatch gives 401 here, while
            // the pipeline update above answers the same case with 400.
            if (!definition.UserId.ToString().Equals(User.Instance.ID.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Unauthorized();
            }

            // Empty or whitespace-only definitions are refused before the service is called.
            if (string.IsNullOrWhiteSpace(definition.Definition))
            {
                return BadRequest("Must supply the analytic view configuration definitions.");
            }

            // The whole definition object goes to the service. A false result becomes 400.
            if (AnalyticConfigurationService.UpdateInsightViewDefinitions(definition, User.Framework))
            {
                return NoContent();
            }

            return BadRequest();
        }
        #endregion Analytic View Configurations [DEPRECATED!]
        #endregion Analytics
    }
}
