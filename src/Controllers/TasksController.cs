/*
 * Exposes HTTP endpoints that read and change task occurrences, recurring series, contact links
 * and task assignment by calling one IActivityService method per request. Each handler follows the
 * same path: it rejects missing or empty route and body values with 400, calls the service with
 * the caller's User.Framework (and usually User.Instance.Mappers), then turns the result into 200,
 * 201 or 204, or into 404 when the result is null, false or has an empty ID. Routes marked
 * Obsolete only forward to the current handlers, sometimes reordering arguments or wrapping one id
 * in a list request. Handlers that change data pass a TaskEventNotification delegate to the
 * service; that delegate builds an ActNotificationEvent from the caller's claims and publishes it
 * through the notification service. List handlers create a new Pagination per request, give it to
 * the service, and build the paged response from it.
 */
using Swashbuckle.Swagger.Annotations;
using act.web.api.Attributes;
using act.web.api.Models;
using act.web.api.models.Activities;
using act.web.api.models.Tasks;
using act.web.api.Services;
using Act.SDK.Mapping.ModelBinders;
using Microsoft.AspNet.OData.Query;
using Act.SDK.Mapping.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.ModelBinding;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Public actions here call each other directly as ordinary methods, not through HTTP. A change
    /// to a current handler's checks or status codes therefore also changes every forwarding route
    /// that calls it. Several actions share a name (GetTasks, DeleteClearTask, PutClearTask,
    /// PutDuplicateTasks, GetRecurringTasks). Their Route attributes and parameter types tell them
    /// apart, and C# overload resolution decides which one a forwarding call reaches.
    /// </summary>
    public class TasksController : BaseActAPIController
    {
        /// <summary>
        /// Assigned once in the constructor and never changed afterwards because of the private
        /// setter. Every read and write of tasks and series in this controller goes through it, and
        /// the mutating calls also receive the TaskEventNotification delegates.
        /// </summary>
        protected IActivityService Service { get; private set; }
        /// <summary>
        /// Used only inside the TaskEventNotification overloads. No handler calls it directly, so
        /// an event is published only when a service method invokes the delegate it was given.
        /// </summary>
        protected INotificationService NotificationService { get; private set; }

        /// <summary>
        /// The logger goes to BaseActAPIController. Neither service is checked for null here, so a
        /// missing dependency shows up as a NullReferenceException in the first handler that uses
        /// it.
        /// </summary>
        public TasksController(IActivityService service, INotificationService notificationService, log4net.ILog logger) :
            base(logger)
        {
            Service = service;
            NotificationService = notificationService;
        }

        #region Routes

        #region Api/Taks
        /// <summary>
        /// Obsolete list route on api/activities. ApiExplorerSettings(IgnoreApi = true) keeps it
        /// out of generated API descriptions, but it still routes. Its Paginated attribute repeats
        /// the route's own Name, as every paginated action in this controller does, so renaming a
        /// route means updating both strings.
        /// </summary>
        [Paginated("get:Activities")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/activities", Name = "get:Activities")]

        public IHttpActionResult GetDeprecateActivities(
          DetailFormats format = DetailFormats.Basic,
            ODataQueryOptions<ActivityOccurrence> options = null)
        {
            // Resolves to the GetTasks overload that takes DetailFormats and ODataQueryOptions,
            // not the string-id one, so this route returns the same paged list as api/tasks.
            return GetTasks(format, options);
        }

        /// <summary>
        /// Obsolete form of the restriction-filtered occurrence list. The route segment is named
        /// type here and typename on the current route.
        /// </summary>
        [Paginated("get:TaskListActivities")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/tasklist/{type}/activities", Name = "get:TaskListActivities")]
        public IHttpActionResult GetDeprecateRecurring(
            InstanceRestrictions type = InstanceRestrictions.Basic,
            DetailFormats format = DetailFormats.Basic,
            ODataQueryOptions<ActivityOccurrence> options = null)
        {
            // Arguments are passed by position, so the bound type value lands in typename without
            // any renaming.
            return GetRecurringTaskByRestrictions(type, format, options);
        }

        /// <summary>
        /// Obsolete single fetch by string id. A string id fits ActivityOccurrence, whose ID the
        /// current handler tests with IsNullOrEmpty rather than against Guid.Empty.
        /// </summary>
        [ResponseType(typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/activities/{activityId}", Name = "get:DeprecatedActivities")]
        public IHttpActionResult GetDeprecatedActivities(
          string activityId,
          DetailFormats format = DetailFormats.Basic)
        {
            // Binds to GetTasks(string, DetailFormats). An empty activityId therefore gets 400
            // from that handler, and a missing task gets 404.
            return GetTasks(activityId, format);
        }

        /// <summary>
        /// Obsolete company list that always narrows to CompanyFilter.Company. The current company
        /// route uses CompanyFilter.All when showFor is not supplied.
        /// </summary>
        [Paginated("get:DeprecatedActivitiesByCompany")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/companies/{companyId}/activities", Name = "get:DeprecatedActivitiesByCompany")]
        public IHttpActionResult GetDeprecatedActivitiesByCompany(
          Guid companyId,
          DetailFormats format = DetailFormats.Basic,
          ODataQueryOptions<ActivityOccurrence> options = null)
        {
            // A Guid.Empty companyId is rejected with 400 inside GetAssociatedTasksFromCompany,
            // not here.
            return this.GetAssociatedTasksFromCompany(companyId, CompanyFilter.Company, format, options);
        }

        /// <summary>
        /// The same company list with CompanyFilter.All fixed, which matches what the current route
        /// returns when showFor is absent.
        /// </summary>
        [Paginated("get:DeprecatedAllAssociatedActivitiesByCompany")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/companies/{companyId}/associated-activities", Name = "get:DeprecatedAllAssociatedActivitiesByCompany")]
        public IHttpActionResult GetDeprecatedAllAssociatedActivitiesByCompany(
          Guid companyId,
          DetailFormats format = DetailFormats.Basic,
          ODataQueryOptions<ActivityOccurrence> options = null)
        {
            return this.GetAssociatedTasksFromCompany(companyId, CompanyFilter.All, format, options);
        }

        /// <summary>
        /// Obsolete contact list. The empty-id check, paging and OData options are all handled by
        /// GetAssociatedTasksFromContact.
        /// </summary>
        [Paginated("get:DeprecatedActivitiesByContact")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/contacts/{contactId}/activities", Name = "get:DeprecatedActivitiesByContact")]
        public IHttpActionResult GetDeprecatedActivitiesByContact(
          Guid contactId,
          DetailFormats format = DetailFormats.Basic,
          ODataQueryOptions<ActivityOccurrence> options = null)
        {
            return this.GetAssociatedTasksFromContact(contactId, format, options);
        }

        /// <summary>
        /// Obsolete opportunity list. It forwards unchanged to GetAssociatedTasksFromOpportunity,
        /// which performs the Guid.Empty check.
        /// </summary>
        [Paginated("get:DeprecatedActivitiesByOpportunity")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/opportunities/{opportunityId}/activities", Name = "get:DeprecatedActivitiesByOpportunity")]
        public IHttpActionResult GetDeprecatedActivitiesByOpportunity(
          Guid opportunityId,
          DetailFormats format = DetailFormats.Basic,
          ODataQueryOptions<ActivityOccurrence> options = null)
        {
            return this.GetAssociatedTasksFromOpportunity(opportunityId, format, options);
        }

        /// <summary>
        /// Obsolete create on api/activities. The body must not carry an ID, because PostTasks
        /// returns 400 for any occurrence whose ID is non-empty.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/activities", Name = "post:DeprecatedActivities")]
        public IHttpActionResult PostDeprecatedActivities(
          ActivityOccurrence occurrence,
          DetailFormats format = DetailFormats.Basic)
        {
            return this.PostTasks(occurrence, format);
        }

        /// <summary>
        /// Obsolete create-for-organizer route. The {userId:guid} constraint keeps a non-GUID
        /// segment from matching this route at all, and PostScheduledForActivity still rejects
        /// Guid.Empty with 400.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/organizers/{userId:guid}/activities", Name = "DeprecatedByOrganizerActivities")]
        public IHttpActionResult PostDeprecatedByOrganizerActivities(
          Guid userId,
          ActivityOccurrence occurrence,
          DetailFormats format = DetailFormats.Basic)
        {
            return this.PostScheduledForActivity(userId, occurrence, format);
        }

        /// <summary>
        /// Lists recurring series. One new Pagination is created per request, and that same
        /// instance goes to GetSeries and then to PaginationContent, so the response is built from
        /// whatever paging state the query left on it.
        /// </summary>
        [Paginated("get:RecurringTasks")]
        [ResponseType(typeof(IEnumerable<ActivitySeries>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivitySeries>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/recurring-tasks", Name = "get:RecurringTasks")]
        public IHttpActionResult GetRecurringTasks(
            DetailFormats format = DetailFormats.Basic,
            ODataQueryOptions<ActivitySeries> options = null)
        {
            var pagination = new models.Utilities.Pagination();
            // Unlike the occurrence lists, the series result is passed through AsQueryable before
            // paging. If GetSeries already returns an IQueryable, AsQueryable returns it
            // unchanged; otherwise it wraps the in-memory sequence.
            var result = Service.GetSeries(
                format,
                User.Framework,
                User.Instance.Mappers,
                options,
                pagination).AsQueryable();
            return PaginationContent<ActivitySeries>(result, pagination);
        }

        /// <summary>
        /// Fetches one series by id. Series IDs are Guids, so both the route value and the returned
        /// ID are tested against Guid.Empty, not for null or empty strings.
        /// </summary>
        [ResponseType(typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/recurring-tasks/{recurringId:guid}", Name = "get:RecurringTask")]
        public IHttpActionResult GetRecurringTasks(
            Guid recurringId,
            DetailFormats format = DetailFormats.Basic)
        {
            // Checked before any lookup: a route value that binds to Guid.Empty yields 400, never
            // 404.
            if (recurringId == Guid.Empty)
                return BadRequest();

            var result = Service.GetSeries(
                recurringId,
                format,
                User.Framework,
                User.Instance.Mappers);

            // A null result and a result whose ID is Guid.Empty are both reported as not found.
            if (result == null || result.ID == Guid.Empty)
                return NotFound();

            return Ok(result);
        }

        /// <summary>
        /// Lists occurrences filtered by the InstanceRestrictions value taken from the route
        /// segment, with Basic as the default. The per-request Pagination is handed to
        /// GetTaskListActivities and then to PaginationContent, as in the other list actions.
        /// </summary>
        [Paginated("get:RecurringTaskByRestrictions")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/recurring-tasks/{typename}", Name = "get:RecurringTaskByRestrictions")]
        public IHttpActionResult GetRecurringTaskByRestrictions(
            InstanceRestrictions typename = InstanceRestrictions.Basic,
            DetailFormats format = DetailFormats.Basic,
            ODataQueryOptions<ActivityOccurrence> options = null)
        {
            var pagination = new models.Utilities.Pagination();
            var result = Service.GetTaskListActivities(
                typename,
                format,
                User.Framework,
                User.Instance.Mappers,
                options,
                pagination);
            return PaginationContent<ActivityOccurrence>(result, pagination);
        }

        /// <summary>
        /// Deletes a whole series by id. Guid.Empty gives 400, a false return from the service
        /// gives 404, and true gives 204.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/recurring-tasks/{recurringId}", Name = "delete:RecurringTasks")]
        public IHttpActionResult DeleteRecurringTasks(
            Guid recurringId)
        {
            if (recurringId == Guid.Empty)
                return BadRequest();

            // TaskEventNotification<ActivitySeries> is a method group with T fixed. C# picks among
            // the three overloads by the delegate type that DeleteRecurringTasks declares for this
            // parameter.
            if (!Service.DeleteRecurringTasks(recurringId, User.Framework, User.Instance.Mappers, TaskEventNotification<ActivitySeries>))
                return NotFound();

            return NoContent();
        }

        /// <summary>
        /// Obsolete single delete. It reuses DeleteTask, including that handler's whitespace check
        /// and its conversion into a one-item DeleteTasks call.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activities/{activityId}", Name = "delete:DeprecatedActivity")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        public IHttpActionResult DeleteDeprecatedActivity(
            string activityId)
        {
            return DeleteTask(activityId);
        }

        /// <summary>
        /// HTTP DELETE on the clearactivity path undoes a clear. It goes to the list form of
        /// DeleteClearTask, which calls UnclearTasks.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activities/{activityId}/clearactivity", Name = "delete:DeprecatedActivityUnclear")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        public IHttpActionResult DeleteDeprecatedActivityUnclear(
            string activityId)
        {
            // The id is wrapped in a one-element array. The list check in the called overload
            // looks only at the array, never at its elements, so the id itself is not validated on
            // this path.
            return DeleteClearTask(new TaskListRequest { Tasks = new[] { activityId } });
        }

        /// <summary>
        /// Obsolete unlink route. The route names the activity first, but the current handler takes
        /// contactId first, so the call below swaps the arguments.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activities/{activityId}/contacts/{contactId}", Name = "delete:DeprecatedDisassociateContactFromActivity")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        public IHttpActionResult DeleteDeprecatedDisassociateContactFromActivity(
            string activityId,
            Guid contactId)
        {
            // Argument order is (contactId, taskId). Passing activityId first would bind a string
            // to a Guid parameter and would not compile.
            return DeleteAssociatedTasksFromContact(contactId, activityId);
        }

        /// <summary>
        /// Removes the link between a contact and a task. A null or empty taskId, or a Guid.Empty
        /// contactId, gives 400 before the service is called. RemoveContact returning false gives
        /// 404, and true gives 204. A whitespace-only taskId passes IsNullOrEmpty and reaches the
        /// service.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/contacts/{contactId}/associated-tasks/{taskId}", Name = "delete:AssociatedTasksFromContact")]
        public IHttpActionResult DeleteAssociatedTasksFromContact(
            Guid contactId,
            string taskId)
        {
            if (string.IsNullOrEmpty(taskId) || contactId == Guid.Empty)
                return BadRequest();

            // The delegate is fixed to ActivityOccurrence, so events from this unlink are typed as
            // occurrence events.
            if (!Service.RemoveContact(taskId, contactId, User.Framework, User.Instance.Mappers, TaskEventNotification<ActivityOccurrence>))
                return NotFound();

            return NoContent();
        }

        /// <summary>
        /// Single-task unclear on api/tasks/{taskId}/clear. It is expressed as a one-item list so
        /// that it shares the list handler's service call, status mapping and notification.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/{taskId}/clear", Name = "delete:ClearTask")]
        public IHttpActionResult DeleteClearTask(string taskId)
        {
            return DeleteClearTask(new TaskListRequest { Tasks = new[] { taskId } });
        }

        /// <summary>
        /// Unclears every task id in the request body with a single UnclearTasks call. A null body,
        /// null Tasks or an empty array gives 400. The service returns one boolean for the whole
        /// list, so a 404 cannot say which id was not handled.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/clear", Name = "delete:ClearTasks")]
        public IHttpActionResult DeleteClearTask(
            TaskListRequest unclearTaskListRequest)
        {
            // The null-conditional operator covers both a missing body and a missing Tasks
            // property. The Any() call runs only after the null check has passed, so it never sees
            // null.
            if (unclearTaskListRequest?.Tasks == null || !unclearTaskListRequest.Tasks.Any())
                return BadRequest();

            // TaskEventNotification<ActivityOccurrence> fixes T, and the UnclearTasks parameter's
            // delegate type decides which overload is bound.
            if (!Service.UnclearTasks(
                unclearTaskListRequest,
                User.Framework,
                User.Instance.Mappers,
                TaskEventNotification<ActivityOccurrence>))
                return NotFound();

            return NoContent();
        }

        /// <summary>
        /// Bulk delete of occurrences by string id, with the same guards and boolean-to-status
        /// mapping as the list unclear. DeleteTask and the obsolete activity delete both end up in
        /// this handler.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks", Name = "delete:Tasks")]
        public IHttpActionResult DeleteTasks(
            TaskListRequest taskListRequest)
        {
            if (taskListRequest?.Tasks == null || !taskListRequest.Tasks.Any())
                return BadRequest();

            // TaskEventNotification is passed with no type arguments. C# infers T and chooses the
            // overload from the delegate type that DeleteTasks declares, so changing that
            // delegate's signature can change which overload binds, or stop the call compiling.
            var result = Service.DeleteTasks(
                taskListRequest,
               User.Framework, User.Instance.Mappers, TaskEventNotification);

            if (!result)
                return NotFound();

            return NoContent();
        }

        /// <summary>
        /// Single delete. It uses IsNullOrWhiteSpace, so a blank id such as three spaces gets 400
        /// here. Without this check the blank id would become the only element of a
        /// TaskListRequest, and the array check alone would let it through.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/{taskId}", Name = "delete:Task")]
        public IHttpActionResult DeleteTask(string taskId)
        {
            if (string.IsNullOrWhiteSpace(taskId))
                return BadRequest();

            return DeleteTasks(new TaskListRequest { Tasks = new[] { taskId } });
        }

        /// <summary>
        /// Obsolete PATCH route. Because it forwards to PatchTasks, its partial-update flag and
        /// status codes are the current route's.
        /// </summary>
        [ResponseType(typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [HttpPatch]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/activities/{activityId}", Name = "patch:DeprecatedActivities")]
        public IHttpActionResult PatchDeprecatedActivities(
          string activityId,
          ActivityOccurrence occurrence,
          DetailFormats format = DetailFormats.Basic)
        {
            return this.PatchTasks(activityId, occurrence, format);
        }

        /// <summary>
        /// Partial update of one occurrence. It calls the same Service.Update overload as PutTasks
        /// with identical arguments except the fifth, which is true here and false in PutTasks;
        /// that flag is the only thing separating PATCH from PUT in this controller. Both handlers
        /// pass null as the third argument.
        /// </summary>
        [HttpPatch]
        [ResponseType(typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/{taskId}", Name = "patch:Tasks")]
        public IHttpActionResult PatchTasks(
          string taskId,
          ActivityOccurrence task,
          DetailFormats format = DetailFormats.Basic)
        {
            // The route id is required, but unlike the recurring handlers it is not compared with
            // task.ID. The id that Update receives always comes from the route.
            if (task == null || string.IsNullOrEmpty(taskId))
                return BadRequest();
            var result = this.Service.Update(
                taskId, 
                task,
                null,
                format, true,
                User.Framework,
                User.Instance.Mappers,
                TaskEventNotification<ActivityOccurrence>);
            // Occurrence IDs are strings, so a null result or a null or empty ID marks a miss and
            // becomes 404.
            if (result == null || string.IsNullOrEmpty(result.ID))
                return NotFound();
            return Ok(result);
        }

        /// <summary>
        /// Partial update of a series; like PatchTasks it passes true as the Update flag. The body
        /// must name the same series as the route. A route id A with a body id B gives 400. A body
        /// with no ID carries Guid.Empty, which cannot equal the non-empty route id that has
        /// already passed the check, so it also gives 400.
        /// </summary>
        [HttpPatch]
        [ResponseType(typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/recurring-tasks/{recurringId}", Name = "patch:RecurringTask")]
        public IHttpActionResult PatchRecurringTasks(
            Guid recurringId,
            ActivitySeries series,
            DetailFormats format = DetailFormats.Basic)
        {
            if (series == null || recurringId == Guid.Empty || recurringId != series.ID)
                return BadRequest();

            // The series Update takes no separate id argument. The id travels inside series, which
            // is why it must match the route before this call.
            var result = Service.Update(
                series,
                format,
                true,
                User.Framework,
                User.Instance.Mappers, TaskEventNotification);

            if (result == null || result.ID == Guid.Empty)
                return NotFound();

            return Ok(result);
        }

        /// <summary>
        /// Creates a series. A body that already has a non-empty ID is refused with 400, so this
        /// route only creates; changing an existing series goes through the PUT or PATCH routes
        /// with matching ids.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [ResponseType(typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/recurring-tasks", Name = "post:RecurringTask")]
        public IHttpActionResult PostRecurringTask(
            ActivitySeries series,
            DetailFormats format = DetailFormats.Basic)
        {
            if (series == null || series.ID != Guid.Empty)
                return BadRequest();

            // The second argument to Create is null here, just as in PostTasks.
            // PostScheduledForActivity is the handler that passes a user id in that position.
            var result = Service.Create(
                series,
                null,
                format,
                User.Framework,
                User.Instance.Mappers, TaskEventNotification);

            // A null or Guid.Empty result after Create is reported as 404, not as a server error.
            if (result == null || result.ID == Guid.Empty)
                return NotFound();

            // The 201 response is built from the route named get:RecurringTask. Its recurringId
            // value comes from the new series' ID and fills that route's {recurringId} segment.
            return CreatedContent(
                "get:RecurringTask",
                new { recurringId = result.ID },
                result);
        }

        /// <summary>
        /// Creates an occurrence for the user named in the route. A Guid.Empty userId gives 400
        /// first; the {userId:guid} constraint already keeps non-GUID segments away from this
        /// action. A body with a non-empty ID also gives 400, because this route only creates.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [ResponseType(typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/organizers/{userId:guid}/tasks", Name = "post:ScheduledForActivity")]
        public IHttpActionResult PostScheduledForActivity(
            Guid userId,
            ActivityOccurrence task,
            DetailFormats format = DetailFormats.Basic)
        {
            if (userId == Guid.Empty)
                return BadRequest();
            if (task == null || !string.IsNullOrEmpty(task.ID))
                return BadRequest();
            // userId goes in as Create's second argument. PostTasks passes null in the same
            // position, and that is the only difference between the two create paths.
            var result = this.Service.Create(
                task,
                userId,
                format,
                User.Framework,
                User.Instance.Mappers,
                TaskEventNotification<ActivityOccurrence>);

            // A result with a null or empty string ID after Create gives 404.
            if (result == null || string.IsNullOrEmpty(result.ID)) 
                return NotFound();

            // The 201 response names the get:Task route with the new taskId, as PostTasks does.
            return CreatedContent(
                "get:Task",
                new
                {
                    taskId = result.ID
                },
                result);
        }


        /// <summary>
        /// Creates an occurrence with no user argument. It follows the same ID rule as the other
        /// creates: the body's ID must be null or empty, and a result with an empty ID maps to 404.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [ResponseType(typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks", Name = "post:Tasks")]
        public IHttpActionResult PostTasks(
          ActivityOccurrence task,
          DetailFormats format = DetailFormats.Basic)
        {
            if (task == null || !string.IsNullOrEmpty(task.ID))
                return BadRequest();
            var result = this.Service.Create(
                task,
                null,
                format,
                User.Framework,
                User.Instance.Mappers,
                TaskEventNotification<ActivityOccurrence>);

            if (result == null || string.IsNullOrEmpty(result.ID))
                return NotFound();

            return CreatedContent(
                "get:Task", 
                new
                {
                    taskId = result.ID
                },
                result);
        }

        /// <summary>
        /// Obsolete PUT route. It forwards to PutTasks, so it performs a full update with the
        /// Update flag set to false.
        /// </summary>
        [ResponseType(typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activities/{activityId}", Name = "put:DeprecatedActivities")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        public IHttpActionResult PutDeprecatedActivities(
          string activityId,
          ActivityOccurrence occurrence,
          DetailFormats format = DetailFormats.Basic)
        {
            return this.PutTasks(activityId, occurrence, format);
        }

        /// <summary>
        /// Lists occurrences linked to a contact. A Guid.Empty contactId gives 400 before any
        /// Pagination is created. On success the per-request Pagination goes to
        /// GetActivitiesByContact and then to PaginationContent.
        /// </summary>
        [Paginated("get:AssociatedTasksFromContact")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/contacts/{contactId}/associated-tasks", Name = "get:AssociatedTasksFromContact")]
        public IHttpActionResult GetAssociatedTasksFromContact(
            Guid contactId,
            DetailFormats format = DetailFormats.Basic,
            ODataQueryOptions<ActivityOccurrence> options = null)
        {
            if (contactId == Guid.Empty) return BadRequest();

            var pagination = new models.Utilities.Pagination();
            var result = Service.GetActivitiesByContact(contactId, format , User.Framework, User.Instance.Mappers, options, pagination);
            return PaginationContent<ActivityOccurrence>(result, pagination);
        }

        /// <summary>
        /// Lists occurrences linked to an opportunity, with the same Guid.Empty check and the same
        /// per-request Pagination flow as the contact list.
        /// </summary>
        [Paginated("get:AssociatedTasksFromOpportunity")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}/associated-tasks", Name = "get:AssociatedTasksFromOpportunity")]
        public IHttpActionResult GetAssociatedTasksFromOpportunity(
            Guid opportunityId,
            DetailFormats format = DetailFormats.Basic,
            ODataQueryOptions<ActivityOccurrence> options = null)
        {
            if (opportunityId == Guid.Empty) return BadRequest();

            var pagination = new models.Utilities.Pagination();
            var items = this.Service.GetActivitiesByOpportunities(opportunityId, format, User.Framework, User.Instance.Mappers, options, pagination);
            return this.PaginationContent<ActivityOccurrence>(items, pagination);
        }

        /// <summary>
        /// Lists occurrences for a company. showFor defaults to CompanyFilter.All; the obsolete
        /// company routes pass Company or All explicitly.
        /// </summary>
        [Paginated("get:AssociatedTasksFromCompany")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/companies/{companyId}/associated-tasks", Name = "get:AssociatedTasksFromCompany")]
        public IHttpActionResult GetAssociatedTasksFromCompany(
          Guid companyId,
          CompanyFilter showFor = CompanyFilter.All,
          DetailFormats format = DetailFormats.Basic,
          ODataQueryOptions<ActivityOccurrence> options = null)
        {
            // The empty-id check runs before Pagination is created, so a 400 response carries no
            // paging data.
            if (companyId == Guid.Empty)
                return BadRequest();
            var pagination = new models.Utilities.Pagination();
            var items = this.Service.GetActivitiesByCompany(companyId, showFor, format,User.Framework, User.Instance.Mappers, options, pagination);
            return this.PaginationContent<ActivityOccurrence>(items, pagination);
        }

        /// <summary>
        /// Lists all occurrences the caller's User.Framework can reach, applying any OData options
        /// and paging. The obsolete api/activities list also resolves here.
        /// </summary>
        [Paginated("get:Tasks")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks", Name = "get:Tasks")]
        public IHttpActionResult GetTasks(
            DetailFormats format = DetailFormats.Basic,
            ODataQueryOptions<ActivityOccurrence> options = null)
        {
            var pagination = new models.Utilities.Pagination();
            var items = this.Service.GetAll(
                format,
                User.Framework,
                User.Instance.Mappers,
                options,
                pagination);

            return PaginationContent<ActivityOccurrence>(items, pagination);
        }

        /// <summary>
        /// Fetches a set of occurrences by id. The array is produced by CommaDelimitedModelBinder
        /// rather than default binding. No null or empty check is made and the result is not paged:
        /// whatever GetTaskList returns goes back with 200, including an empty result.
        /// </summary>
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks-lists", Name = "get:TasksRange")]
        public IHttpActionResult GetTasks(
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] taskIds,
            DetailFormats format = DetailFormats.Basic,
            ODataQueryOptions<ActivityOccurrence> options = null)
        {
            return Ok(Service.GetTaskList(taskIds, format, User.Framework, User.Instance.Mappers, options));
        }

        /// <summary>
        /// Fetches one occurrence by string id. A null or empty id gives 400, and a result that is
        /// null or has a null or empty ID gives 404.
        /// </summary>
        [ResponseType(typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/{taskId}", Name = "get:Task")]
        public IHttpActionResult GetTasks(
          string taskId,
          DetailFormats format = DetailFormats.Basic)
        {
            if (string.IsNullOrEmpty(taskId))
                return BadRequest();
            var result = this.Service.Get(taskId, format, User.Framework, User.Instance.Mappers);
            if (result == null || string.IsNullOrEmpty(result.ID))
                return NotFound();
            return Ok(result);
        }


        /// <summary>
        /// Returns task priorities through User.Framework with OData options applied; no Mappers
        /// are passed. Only a null result gives 404, so any non-null result, even an empty one, is
        /// returned with 200.
        /// </summary>
        [ResponseType(typeof(ActivityPriority))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityPriority))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/priorities")]
        public IHttpActionResult GetTaskPriorities(ODataQueryOptions<ActivityPriority> options)
        {
            var priorities = Service.GetTaskPriorities(User.Framework, options);
            if(priorities == null)
                return NotFound();
            return Ok(priorities);
        }

        /// <summary>
        /// Obsolete clear route. It calls Deprecated_Clear, which receives no TaskEventNotification
        /// delegate, so nothing on this path gives the service a way to publish an event. A blank
        /// activityId or a null body gives 400, a false return gives 404, and success gives 204.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ClearActivity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activities/{activityId}/clearactivity", Name = "put:DeprecateActivityClear")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [ResponseType(typeof(ClearActivity))]
        public IHttpActionResult PutDeprecateActivityClear(
          string activityId,
          ClearActivity history)
        {
            if (string.IsNullOrWhiteSpace(activityId) || history == null)
                return BadRequest();
            if (!this.Service.Deprecated_Clear(
                activityId,
                history,
                User.Framework,
                User.Instance.Mappers))
                return NotFound();
            return NoContent();
        }

        /// <summary>
        /// Single-task clear, expressed as a one-item TaskListClearRequest. Result and History are
        /// copied with ?., so a missing body produces a request with null Result and History
        /// instead of a 400; the list handler checks only the Tasks array.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ClearActivity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/{taskId}/clear", Name = "put:ClearTask")]
        [ResponseType(typeof(ClearActivity))]
        public IHttpActionResult PutClearTask(string taskId, TaskClearRequest clear)
        {
            return PutClearTask(new TaskListClearRequest { Tasks = new[] { taskId }, Result = clear?.Result, History = clear?.History });
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ClearActivity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/clear", Name = "put:ClearTasks")]
        [ResponseType(typeof(ClearActivity))]
        public IHttpActionResult PutClearTask(
          TaskListClearRequest clearTaskListRequest)
        {
            // Clears every listed task with one ClearTasks call that returns a single boolean for
            // the whole list. Missing or empty Tasks gives 400, false gives 404, and success gives
            // 204.
            if (clearTaskListRequest?.Tasks == null || !clearTaskListRequest.Tasks.Any())
                return BadRequest();
            // TaskEventNotification is passed with no type arguments, so the ClearTasks
            // parameter's delegate type determines T and the overload that binds.
            if (!this.Service.ClearTasks(
                clearTaskListRequest,
                User.Framework, 
                User.Instance.Mappers, 
                TaskEventNotification))
                return NotFound();
            return NoContent();
        }

        /// <summary>
        /// Obsolete alarm-clear route. It forwards to PutClearTaskAlarms, so an empty id gives 400
        /// and a false return gives 404.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ClearActivity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/clear/activities/{activityId}/alarms", Name = "put:DeprecatedActivityClearAlarm")]
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [ResponseType(typeof(ClearActivity))]
        public IHttpActionResult PutDeprecatedActivityClearAlarm(
          string activityId)
        {
            return this.PutClearTaskAlarms(activityId);
        }

        /// <summary>
        /// Clears the alarms of one task. ClearAlarm receives only the id and User.Framework, with
        /// no Mappers and no notification delegate.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ClearActivity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/{taskId}/clear-alarms", Name = "put:ClearTaskAlarms")]
        [ResponseType(typeof(ClearActivity))]
        public IHttpActionResult PutClearTaskAlarms(
          string taskId)
        {
            if (string.IsNullOrEmpty(taskId))
                return BadRequest();
            if (!this.Service.ClearAlarm(taskId, User.Framework))
                return NotFound();
            return NoContent();
        }

        /// <summary>
        /// Links a contact to a task and returns the service's result with 200. Unlike the unlink
        /// route, taskId is checked with IsNullOrWhiteSpace.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/contacts/{contactId}/associated-tasks/{taskId}", Name = "put:AssociatedTasksFromContact")]
        public IHttpActionResult PutAssociatedTasksFromContact(
            Guid contactId,
            string taskId)
        {
            if (string.IsNullOrWhiteSpace(taskId) || contactId == Guid.Empty)
                return BadRequest();

            var result = Service.AddContact(taskId, contactId, User.Framework, User.Instance.Mappers, TaskEventNotification);
            // The returned object's ID is compared with Guid.Empty. AddContact's result therefore
            // has a Guid ID, unlike the string ID of an occurrence.
            if (result == null || result.ID == Guid.Empty) return NotFound();
            return Ok(result);
        }

        /// <summary>
        /// The template spells the segment contactID while the parameter is contactId. Web API
        /// matches route values to parameter names without regard to case, so the value still
        /// binds.
        /// </summary>
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activities/{activityId}/contacts/{contactID}")]
        public IHttpActionResult PutDeprecatedAssociateContactToActivity(
            string activityId,
            Guid contactId)
        {
            // The call swaps to the current handler's (contactId, taskId) order.
            return this.PutAssociatedTasksFromContact(contactId, activityId);
        }

        /// <summary>
        /// Obsolete assignment route. It forwards to PutScheduledForActivity with the same (taskId,
        /// userId) order that handler declares.
        /// </summary>
        [Obsolete]
        [ApiExplorerSettings(IgnoreApi = true)]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/organizers/{userId:guid}/activities/{activityId}")]
        public IHttpActionResult PutDeprecateScheduleFor(
            string activityId,
            Guid userId)
        {
            return PutScheduledForActivity(activityId, userId);
        }

        /// <summary>
        /// Full update of one occurrence. It is the same call as PatchTasks except that the fifth
        /// Update argument is false. The route id, not task.ID, identifies the task.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [Route("api/tasks/{taskId}", Name = "put:Tasks")]
        public IHttpActionResult PutTasks(
            string taskId,
            ActivityOccurrence task,
            DetailFormats format = DetailFormats.Basic)
        {
            // Either a missing body or a missing route id gives 400 before the service is called.
            if (task == null || string.IsNullOrEmpty(taskId))
                return BadRequest();
            var result = this.Service.Update(
                taskId, 
                task,
                null,
                format, 
                false,
                User.Framework,
                User.Instance.Mappers,
                TaskEventNotification<ActivityOccurrence>);

            if (result == null || string.IsNullOrEmpty(result.ID))
                return NotFound();
            return Ok(result);
        }


        /// <summary>
        /// One-item form of the duplicate list route. The id is not checked here; the list handler
        /// checks only that the array is non-empty, which it always is.
        /// </summary>
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/{taskId}/duplicate", Name = "put:DuplicateTask")]
        public IHttpActionResult PutDuplicateTasks(string taskId)
        {
            return PutDuplicateTasks(new TaskListRequest { Tasks = new[] { taskId } });
        }

        /// <summary>
        /// Duplicates each listed task and returns whatever DuplicateTasks produces with 200.
        /// [FromBody] makes the list come from the request body even though this is a PUT.
        /// </summary>
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/duplicate", Name = "put:DuplicateTasks")]
        public IHttpActionResult PutDuplicateTasks(
            [FromBody]
            TaskListRequest taskListRequest)
        {
            if (taskListRequest?.Tasks == null
                || !taskListRequest.Tasks.Any())
                return BadRequest();

            var result = Service.DuplicateTasks(
                taskListRequest,
                User.Framework,
                User.Instance.Mappers,
                TaskEventNotification<ActivityOccurrence>);

            // Only a null result gives 404, so an empty collection is still returned with 200.
            if (result == null)
                return NotFound();

            return Ok(result);
        }

        /// <summary>
        /// Full replacement of a series; it passes false as the Update flag, unlike
        /// PatchRecurringTasks. The same route/body rule applies: route id A with body id B, or a
        /// body without an ID, gives 400.
        /// </summary>
        [ResponseType(typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/recurring-tasks/{recurringId}", Name = "put:RecurringTask")]
        public IHttpActionResult PutRecurringTask(
            Guid recurringId,
            ActivitySeries series,
            DetailFormats format = DetailFormats.Basic)
        {
            if (series == null || recurringId == Guid.Empty || recurringId != series.ID)
                return BadRequest();

            var result = Service.Update(
                series,
                format,
                false,
                User.Framework,
                User.Instance.Mappers, TaskEventNotification);

            if (result == null || result.ID == Guid.Empty)
                return NotFound();

            return Ok(result);
        }


        /// <summary>
        /// Assigns an existing task to the user in the route. A blank taskId, a Guid.Empty userId,
        /// or a false return from ScheduleFor all give 400, so this handler never answers 404;
        /// success gives 204. No Mappers are passed.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/organizers/{userId:guid}/tasks/{taskId}", Name = "put:ScheduledForActivity")]
        public IHttpActionResult PutScheduledForActivity(
            string taskId,
            Guid userId)
        {
            if (string.IsNullOrWhiteSpace(taskId) || userId == Guid.Empty)
                return BadRequest();
            // TaskEventNotification is passed with no type arguments. The delegate type that
            // ScheduleFor declares decides which of the three overloads is bound.
            if (!Service.ScheduleFor(taskId, userId, User.Framework, TaskEventNotification))
                return BadRequest();
            return NoContent();
        }
        #endregion
        #endregion Routes

        #region Utility Methods

        /// <summary>
        /// Publishes one change event carrying both the new and the previous object. Claims are
        /// read from GetClaims on every call, so the event carries the current caller's identity.
        /// GetSourceHeader supplies the second PublishToSNS argument. The third argument is
        /// AccountId and Database joined by an underscore: account 42 with database sales gives
        /// "42_sales", so every event for the same account and database shares that string.
        /// </summary>
        protected void TaskEventNotification<T>(T eventObj, T eventOldObj, string eventName)
        {
            act.web.api.Security.Claims claims = this.GetClaims();
            // The casts to object only choose string.Format's object overload; the result is the
            // same text either way.
            this.NotificationService.PublishToSNS<T>(new ActNotificationEvent<T>()
            {
                Event = eventName,
                Claims = claims,
                Object = eventObj,
                OldObject = eventOldObj
            }, GetSourceHeader(), string.Format("{0}_{1}", claims.AccountId, claims.Database));
        }

        /// <summary>
        /// Publishes an event with no previous state. OldObject becomes default(T), which is null
        /// for reference types.
        /// </summary>
        protected void TaskEventNotification<T>(T eventObj, string eventName)
        {
            this.TaskEventNotification<T>(eventObj, default(T), eventName);
            return;
        }

        /// <summary>
        /// Publishes an event under a chosen user's identity. If forUserId is null, empty, or equal
        /// to the caller's id as text, the caller's claims are used. Otherwise new Claims are built
        /// from Guid.Parse(forUserId), keeping the caller's Database and AccountId and filling the
        /// other fields with empty strings, DateTime.MinValue and false. Guid.Parse throws
        /// FormatException for text that is not a GUID, and that exception propagates to whoever
        /// invoked the delegate. OldObject is never set here.
        /// </summary>
        protected void TaskEventNotification<T>(T eventObj, string eventName, string forUserId)
        {
            act.web.api.Security.Claims claims = this.GetClaims();
            // !(forUserId != claims.ID.ToString()) is plain equality, compared ordinally.
            // Guid.ToString() produces lowercase hyphenated digits, so the caller's own id written
            // in uppercase does not match and takes the rebuilt-claims branch. The key string
            // still uses the caller's claims, which share AccountId and Database with any rebuilt
            // claims.
            NotificationService.PublishToSNS<T>(new ActNotificationEvent<T>()
            {
                Event = eventName,
                Claims = (string.IsNullOrEmpty(forUserId) || !(forUserId != claims.ID.ToString())) ? claims : new act.web.api.Security.Claims(Guid.Parse(forUserId), string.Empty, string.Empty, claims.Database, string.Empty, string.Empty, DateTime.MinValue, string.Empty, claims.AccountId, false),
                Object = eventObj
            }, GetSourceHeader(), string.Format("{0}_{1}", claims.AccountId, claims.Database));
        }

        #endregion
    }
}
