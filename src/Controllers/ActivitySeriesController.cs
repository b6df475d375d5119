/*
 * Exposes HTTP endpoints that check route and body IDs, pass ActivitySeries work to
 * IActivityService along with the caller's framework user and mappers, and turn the result into a
 * 400, 404, 200, 201 or 204 reply. Create, update and delete also pass TaskEventNotification as a
 * callback, so the service decides when a change is announced. That method then reads the
 * request's claims and source header and publishes the event. The list endpoint shares one
 * Pagination object between the service and the base class, so page and total counts can be
 * written as response headers.
 */
using Act.SDK.Mapping.Converters;
using act.web.api.Attributes;
using act.web.api.models.Activities;
using act.web.api.models.Utilities;
using act.web.api.Models;
using act.web.api.Services;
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
    public class ActivitySeriesController : BaseActAPIController
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards; every endpoint sends its work
        /// through this service.
        /// </summary>
        protected IActivityService Service { get; private set; }
        /// <summary>
        /// Used only by TaskEventNotification, which runs when the service invokes the callback it
        /// was given.
        /// </summary>
        protected INotificationService NotificationService { get; private set; }

        /// <summary>
        /// Both services and the logger come from the caller. The logger goes to the base class,
        /// which uses it when paging headers cannot be written.
        /// </summary>
        public ActivitySeriesController(IActivityService service, INotificationService notificationService, ILog logger) : base(logger)
        {
            Service = service;
            NotificationService = notificationService;
        }

        /// <summary>
        /// Deletes the recurring tasks attached to the task.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Obsolete("This endpoint has been deprecated.  Please use Tasks Controller methods instead")]
        public IHttpActionResult DeleteDeprecated(Guid id)
        {
            // An empty Guid is rejected before the service is called, so the service never sees an
            // all-zero ID from this endpoint.
            if (id.Equals(Guid.Empty)) { return BadRequest(); }
           
            // A false result from the service becomes 404 and true becomes 204 with no body. The
            // delegate type of notificationCallback decides which TaskEventNotification overload
            // the method group binds to.
            if (!Service.DeleteRecurringTasks(
                    id: id, 
                    user: User.Framework, 
                    mappers: User.Instance.Mappers, notificationCallback: this.TaskEventNotification<ActivitySeries>))
            { return NotFound(); }
            else
            { return NoContent(); }
        }

        /// <summary>
        /// Returns details associated with the recurring tasks attached to the task.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(global::act.web.api.models.Activities.ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(act.web.api.models.Activities.ActivitySeries))]
        [Obsolete("This endpoint has been deprecated.  Please use Tasks Controller methods instead")]
        public IHttpActionResult GetDeprecated(Guid id, DetailFormats format = default(DetailFormats))
        {
            // Same empty-ID guard as delete: it returns 400 without touching the service.
            if (id.Equals(Guid.Empty)) { return BadRequest(); }

            // The format value is passed straight through, so the amount of detail in the reply is
            // decided by the service.
            ActivitySeries series = Service.GetSeries(
                id,
                format: format,
                user: User.Framework,
                mappers: User.Instance.Mappers);

            // Both a null result and a series whose ID is empty count as missing, so either one
            // yields 404.
            if (series == null || series.ID.Equals(Guid.Empty))
            { return NotFound(); }

            return Ok(series);
        }

        /// <summary>
        /// Returns details associated with the recurring tasks attached to the task.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(System.Collections.Generic.IEnumerable<global::act.web.api.models.Activities.ActivitySeries>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Paginated("DefaultApi")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<act.web.api.models.Activities.ActivitySeries>))]
        [Obsolete("This endpoint has been deprecated.  Please use Tasks Controller methods instead")]
        public IHttpActionResult GetDeprecated(
            DetailFormats format = default(DetailFormats), 
            ODataQueryOptions<ActivitySeries> options = null)
        {
            // This one instance is handed to the service and then read by PaginationContent for
            // the page and total headers. A separate instance would put default values in those
            // headers.
            Pagination pagination = new Pagination();

            // options is null when the request carries no OData query, and it is passed on
            // unchanged. AsQueryable wraps the result because PaginationContent takes an
            // IQueryable.
            var series = Service.GetSeries(
             format: format,
             user: User.Framework,
             mappers: User.Instance.Mappers,
             options,
             pagination).AsQueryable();

            // The base class adds Act-Resource-Pages and Act-Resource-Totals from the pagination,
            // then returns 200 with the list.
            return PaginationContent<ActivitySeries>(series, pagination);
        }

        /// <summary>
        /// Rule based updates.
        /// Updates an existing set of recurring tasks for an existing task.  The parent task ID is part of the URI.
        /// (Please see the Tasks endpoints for getting the entire task set (including triggers).  If using this endpoint for PATCH,
        /// must provide all required information, as if it were a PUT or POST.  
        /// If using this endpoint as a PUT (i.e. replacing) the entire thing is updated as per
        /// the change set provided.  You are updating any part you include, and removing any child object not
        /// included in the object graph for the object you are updating,as well as adding what you provided that did not
        /// previously exist.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [HttpPatch]
        [ResponseType(typeof(act.web.api.models.Activities.ActivitySeries))]
        [Obsolete("This endpoint has been deprecated.  Please use Tasks Controller methods instead")]
        public IHttpActionResult PatchDeprecated(Guid id, ActivitySeries series, DetailFormats format = default(DetailFormats))
        {
            // The route ID must be non-empty and equal the body's ID. For example, PATCH on route
            // id A with a body ID of B gives 400, and so does a missing body.
            if (series == null || id == Guid.Empty || id != series.ID)
            { return BadRequest(); }

            // patch: true is the only difference from PutDeprecated; both share the same
            // validation and reply mapping.
            ActivitySeries updateSeries = Service.Update(
                              series,
                              format: format,
                              patch: true,
                              user: User.Framework,
                              mappers: User.Instance.Mappers, notificationCallback: this.TaskEventNotification<ActivitySeries>);

            // A null result or one with an empty ID becomes 404; otherwise the updated series is
            // returned with 200.
            if (updateSeries == null || updateSeries.ID.Equals(Guid.Empty))
            { return NotFound(); }

            return Ok(updateSeries);
        }

        /// <summary>
        /// Given an, intentionally empty, activity series object in your POST body, a new activity series
        /// will be attached and a shell will be returned in the response.  The id of the payload should be the ID of the
        /// activity or blank.  The other values should empty.  For future proofing, we are starting to require that the incoming payload 
        /// contain only the information defined for POST and NOT for patch.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(act.web.api.models.Activities.ActivitySeries))]
        [Obsolete("This endpoint has been deprecated.  Please use Tasks Controller methods instead")]
        public IHttpActionResult PostDeprecated(ActivitySeries series, DetailFormats format = default(DetailFormats))
        {
            // Only a body with an empty ID is accepted here. Any non-empty ID, including a parent
            // task's ID, gets 400, as does a missing body.
            if (series == null || series.ID != Guid.Empty)
            { return BadRequest(); }

            // The second argument is passed as a null Guid?, so no parent ID is supplied from this
            // endpoint.
            ActivitySeries createSeries = Service.Create(series, default(Guid?), format: format, user: User.Framework, mappers: User.Instance.Mappers, notificationCallback: this.TaskEventNotification<ActivitySeries>);

            // A null result or an empty ID after creation is reported as 404, not as a server
            // error.
            if (createSeries == null || createSeries.ID.Equals(Guid.Empty))
            { return NotFound(); }

            // The base class builds a 201 reply whose Location points at the DefaultApi route for
            // the new ID.
            return CreatedContent("DefaultApi", new { id = createSeries.ID }, createSeries);
        }

        /// <summary>
        /// Given a recurring task that must have an ID and a task parent ID, we will update the information associated
        /// with the recurring task.  This takes a complete resource object graph.  What you provide will stand as is.
        /// There is no merge in that case.  Take what is here or replace within the object.  That means the use of
        /// and empty list will clear out the children objects.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(global::act.web.api.models.Activities.ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(act.web.api.models.Activities.ActivitySeries))]
        [Obsolete("This endpoint has been deprecated.  Please use Tasks Controller methods instead")]
        public IHttpActionResult PutDeprecated(Guid id, ActivitySeries series, DetailFormats format = default(DetailFormats))
        {
            // Same ID-match rule as PATCH: the route ID must be non-empty and equal to series.ID.
            if (series == null || id == Guid.Empty || id != series.ID)
            { return BadRequest(); }

            // patch: false asks the service for a full replacement rather than a partial update.
            ActivitySeries updateSeries = Service.Update(
                series,
                format: format,
                patch: false,
                user: User.Framework,
                mappers: User.Instance.Mappers, notificationCallback: this.TaskEventNotification<ActivitySeries>);

            if (updateSeries == null || updateSeries.ID.Equals(Guid.Empty))
            { return NotFound(); }

            return Ok(updateSeries);
        }

        /// <summary>
        /// The callback handed to the service. It must run while the request is still available,
        /// because it reads both claims and the source header from the current request.
        /// </summary>
        protected void TaskEventNotification<T>(T task, T oldTask, string eventName)
        {
            // The claims are read from the Authorization header each time the callback runs, and
            // they supply both the event's Claims and the routing key.
            var claims = GetClaims();

            // The third argument joins account and database with an underscore. For example,
            // account 42 with database Sales gives "42_Sales". Source is null when the request has
            // no Act-Event-Source header.
            NotificationService.PublishToSNS<T>(new ActNotificationEvent<T>
            {
                Event = eventName,
                Claims = claims,
                Object = task,
                OldObject = oldTask
            },
            GetSourceHeader(),
            $"{claims.AccountId}_{claims.Database}");
        }

        /// <summary>
        /// The overload for events with no previous state. It passes default(T), which is null for
        /// reference types such as ActivitySeries, as the old object.
        /// </summary>
        protected void TaskEventNotification<T>(T task, string eventName)
        {
            TaskEventNotification<T>(task, default(T), eventName);
        }
    }
}
