using act.web.api.Internal;
using act.web.api.Internal.Extensions.Http;
using act.web.api.models;
using act.web.api.models.Activities;
using act.web.api.models.ActivityTypes;
using act.web.api.models.MetaData.Picklists;
using act.web.api.models.MetaData.TypeCodes;
using act.web.api.Services;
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
    /// API Controller fo ActivityTypes and Meetingtypes
    /// </summary>
    /// <seealso cref="act.web.api.Controllers.BaseActAPIController" />
    public class ActivityTypesController : BaseActAPIController
    {
        private IActivityTypesService ActivityTypeService { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityTypesController"/> class.
        /// </summary>
        /// <param name="activityTypeService">The activity type service</param>
        /// <param name="logger">The logger</param>
        public ActivityTypesController(IActivityTypesService activityTypeService, log4net.ILog logger) : base(logger)
        {
            // The service is stored without a null check, and every action calls through it, so a
            // missing service fails on the first request.
            this.ActivityTypeService = activityTypeService;
        }

        /// <summary>
        /// Gets a IEnumerable of activitypriority regarding each activity type.
        /// </summary>
        /// <param name="options">OData Query Option.</param>
        /// <returns>Returns a list of ActivityPriority Model.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityPriority))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityPriority))]
        [Route("api/activity-priorities")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetActivityPriorities(ODataQueryOptions<ActivityPriority> options)
        {
            // Only a null result gives 404; an empty list is still returned with 200.
            var activityPriorities = this.ActivityTypeService.GetActivityPriority(this.User.Framework, options);

            if (activityPriorities == null)
            {
                return this.NotFound();
            }

            return this.Ok(activityPriorities);
        }

        #region Get ActivityType

        /// <summary>
        /// Gets a ActivityType by ActivityType Id.
        /// </summary>
        /// <param name="id">Represents a int Id</param>
        /// <returns>Returns a ActivityType model.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(CustomActivityType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(CustomActivityType))]
        [Route("api/activity-types/{id:int}", Name = "dep2: GetActivityTypeById")]
        [Route("api/activitytypes/{id:int}", Name = "dep1:GetActivityTypeById")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetActivityTypeById(int id)
        {
            // The int route constraint accepts negative numbers such as -3, so they are rejected
            // here, while zero passes through to the service.
            if (id < 0)
            {
                return this.BadRequest();
            }

            var activityType = this.ActivityTypeService.GetActivityTypes(id, this.User.Framework, this.User.Instance.Mappers);

            // A null from the service is reported as 404, and any other result is returned as is.
            if (activityType == null)
            {
                return this.NotFound();
            }

            return this.Ok(activityType);
        }

        /// <summary>
        /// Gets a ActivityType model by ActivityType Name.
        /// </summary>
        /// <param name="name">ActivityTypeName</param>
        /// <returns>Returns a ActivityType Model.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(CustomActivityType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(CustomActivityType))]
        [Route("api/activity-types/{name}", Name = "dep2: GetActivityTypeByName")]
        [Route("api/activitytypes/{name}", Name = "dep1: GetActivityTypeByName")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetActivityTypeByName(string name)
        {
            // Attribute routing ranks the int-constrained route above this one. A purely numeric
            // name such as "123" therefore reaches GetActivityTypeById and cannot be looked up
            // here.
            if (string.IsNullOrWhiteSpace(name))
            {
                return this.BadRequest();
            }

            // The name is passed on as received; only null, empty or whitespace-only names are
            // rejected above.
            var activityType = this.ActivityTypeService.GetActivityTypes(name, this.User.Framework, this.User.Instance.Mappers);

            if (activityType == null)
            {
                return this.NotFound();
            }

            return this.Ok(activityType);
        }

        /// <summary>
        /// Gets a IEnumerable of ActivityType.
        /// </summary>
        /// <param name="options">OData Query Option.</param>
        /// <returns>Returns a list of ActivityType Model.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<CustomActivityType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<CustomActivityType>))]
        [Route("api/activity-types", Name = "dep2: GetActivityTypes")]
        [Route("api/activitytypes", Name = "dep1: GetActivityTypes")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetActivityTypes(ODataQueryOptions<CustomActivityType> options)
        {
            var activityTypes = this.ActivityTypeService.GetActivityTypes(this.User.Framework, this.User.Instance.Mappers, options);

            // A null result is replaced by an empty sequence, so this endpoint answers 200 with an
            // empty list and never 404.
            return this.Ok(activityTypes ?? new List<ActivityType>().AsQueryable());
        }

        #endregion Get ActivityType

        #region Get Picklists

        /// <summary>
        /// Gets a Regarding picklist for a ActivityType.
        /// </summary>
        /// <param name="id">Represents ActivityTypeId of an activity</param>
        /// <returns>Returns a list of PickList Model.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<DropDownPickListItem>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<DropDownPickListItem>))]
        [Route("api/activitytypes/{id:int}/regarding", Name = "Dep1: GetActivityTypesRegardingPicklist")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecatedActivityTypesRegardingPicklist(int id)
        {
            // The older activitytypes route is kept as its own action and delegates here, so both
            // routes return the same result.
            return GetActivityTypesRegardingPicklist(id);
        }

        /// <summary>
        /// Gets a Regarding picklist for a ActivityType.
        /// </summary>
        /// <param name="id">Represents ActivityTypeId of an activity</param>
        /// <returns>Returns a list of PickList Model.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<DropDownPickListItem>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<DropDownPickListItem>))]
        [Route("api/activity-types/{id:int}/regarding", Name = "Dep2: GetActivityTypesRegardingPicklist")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetActivityTypesRegardingPicklist(int id)
        {
            // Neither the id nor the result is checked, and whatever the service returns,
            // including null, is sent with 200.
            var regardingPicklist = this.ActivityTypeService.GetActivityTypesRegardingPicklist(id, this.User.Framework, this.User.Instance.Mappers);

            return this.Ok(regardingPicklist);
        }

        /// <summary>
        /// Return dropdown list of regarding for a specific activitytype's name.
        /// </summary>
        /// <param name="name">Represents activityTypeName</param>
        /// <returns>List of dropdown values</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<DropDownPickListItem>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<DropDownPickListItem>))]
        [Route("api/activity-types/{name}/regarding", Name = "Dep2: GetActivityTypesRegardingPicklistByName")]
        [Route("api/activitytypes/name={name}/regarding", Name = "Dep1: GetActivityTypesRegardingPicklistByName")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetActivityTypesRegardingPicklist(string name)
        {
            // The older route carries the name after a literal "name=" in the path, e.g.
            // api/activitytypes/name=Call/regarding. On the newer route, a numeric name is routed
            // to the int overload instead.
            var regardingPicklist = this.ActivityTypeService.GetActivityTypesRegardingPicklist(name, this.User.Framework, this.User.Instance.Mappers);
            return this.Ok(regardingPicklist);
        }

        #endregion Get Picklists

        #region Create ActivityType

        /// <summary>
        /// Creates a ActivityType.
        /// </summary>
        /// <param name="customActivityType">CustomActivityType</param>
        /// <returns>Returns a ActivityType Model.</returns>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(CustomActivityType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(CustomActivityType))]
        [Route("api/activity-types")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult Post(CustomActivityType customActivityType)
        {
            // Only Create new Events
            if (customActivityType == null || customActivityType.ActivityTypeGuid != Guid.Empty)
            {
                // A non-empty ActivityTypeGuid marks a type that already exists. Changes to
                // existing types go through Put or Patch, so posting one gives 400.
                return this.BadRequest();
            }

            var activityType = this.ActivityTypeService.CreateCustomActivityType(customActivityType, this.User.Framework, this.User.Instance.Mappers);

            // The service signals a failed create by null, an empty ActivityTypeGuid or an Id of
            // -1, and all three are reported as 404.
            if (activityType == null || activityType.ActivityTypeGuid == Guid.Empty || activityType.Id == -1)
            {
                return this.NotFound();
            }

            // The link values name the DefaultApi route with controller activitytypes and action
            // GetActivityTypeById, not one of the attribute route names on that action. The
            // created type is sent as the body.
            return this.CreatedContent("DefaultApi", new { controller = "activitytypes", action = "GetActivityTypeById", id = activityType.Id }, activityType);
        }

        /// <summary>
        /// Deletes a ActivityType.
        /// </summary>
        ///  <param name="id">Represents a int Id</param>
        /// <returns>Returns a IHttpActionResult with either a NotFoundResult or a OkResult.</returns>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activity-types/{id:int}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult Delete(int id)
        {
            // Any false from the service is reported as 404, and a negative id is not turned into
            // 400 as in GetActivityTypeById. Success returns 204 with no body.
            if (this.ActivityTypeService.DeleteCustomActivityType(id, this.User.Framework) == false)
            {
                return this.NotFound();
            }

            return this.NoContent();
        }

        #endregion Create ActivityType

        #region Edit ActivityType

        /// <summary>
        /// Patch a ActivityType.
        /// </summary>
        /// <param name="id">Represents ActivityType Id</param>
        /// <param name="customActivityType">CustomActivityType</param>
        /// <returns>Returns a ActivityType Model.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(CustomActivityType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [HttpPatch]
        [Route("api/activity-types/{id:int}")]
        [ResponseType(typeof(CustomActivityType))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult Patch(int id, CustomActivityType customActivityType)
        {
            // The route id must match the body Id, so a body cannot change a different type than
            // the URL names, and a mismatch gives 400.
            if (customActivityType == null || id != customActivityType.Id)
            {
                return this.BadRequest();
            }

            // The final true is the only difference from Put, which passes false.
            var activityType = this.ActivityTypeService.UpdateCustomActivityType(customActivityType, this.User.Framework, this.User.Instance.Mappers, true);

            // Unlike Post, an Id of -1 is not treated as failure here; only null or an empty
            // ActivityTypeGuid gives 404.
            if (activityType == null || activityType.ActivityTypeGuid == Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(activityType);
        }

        /// <summary>
        /// Updates a ActivityType.
        /// </summary>
        /// <param name="id">Represents ActivityType Id</param>
        /// <param name="customActivityType">CustomActivityType</param>
        /// <returns>Returns a ActivityType Model.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(CustomActivityType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activity-types/{id:int}")]
        [ResponseType(typeof(CustomActivityType))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult Put(int id, CustomActivityType customActivityType)
        {
            // As in Patch, the route id and the body Id must agree.
            if (customActivityType == null || id != customActivityType.Id)
            {
                return this.BadRequest();
            }

            // Passes false where Patch passes true; the rest of the flow matches Patch.
            var activityType = this.ActivityTypeService.UpdateCustomActivityType(customActivityType, this.User.Framework, this.User.Instance.Mappers, false);

            if (activityType == null || activityType.ActivityTypeGuid == Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(activityType);
        }

        #endregion Edit ActivityType
    }
}
