using act.web.api.models.Tasks;
using act.web.api.Results.Tasks;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping.ModelBinders;
using act.web.api.Services;
using act.web.api.models.Activities;
using act.web.api.Attributes;
using act.web.api.Attributes.Cache;
using act.web.api.Edm;
using AutoMapper;
using log4net;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using Microsoft.OData.Edm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using act.web.api.models.Utilities;
using Act.SDK.Mapping;
using Swashbuckle.Swagger.Annotations;
using System.Net;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Task and recurring-task endpoints over IActivityService. Every service call is given
    /// this.User.Framework, and most also get User.Instance.Mappers. The controller itself only
    /// validates input and turns service results into status codes: null, false or an empty ID all
    /// become NotFound.
    /// </summary>
    public class TasksController : BaseActAPIController
    {
        protected IActivityService Service { get; private set; }

        public TasksController(IActivityService service, ILog logger) : base(logger)
        {
            this.Service = service;
        }

        /// <summary>
        /// Any false from RemoveContact, whatever the cause, is reported as NotFound. The
        /// deprecated disassociate route forwards here after reordering its arguments.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/contacts/{contactId}/associated-tasks/{taskId}", Name = "delete:AssociatedTasksFromContact")]
        public IHttpActionResult DeleteAssociatedTasksFromContact(Guid contactId, string taskId)
        {
            if (string.IsNullOrEmpty(taskId) || contactId == Guid.Empty)
            {
                return BadRequest();
            }

            var result = this.Service.RemoveContact(taskId, contactId, this.User.Framework, this.User.Instance.Mappers);

            if (!result)
            {
                return NotFound();
            }

            return NoContent();
        }

        /// <summary>
        /// Reuses the batch overload with a one-element list, so validation and the NotFound
        /// mapping live in one place.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/{taskId}/clear", Name = "delete:ClearTask")]
        public IHttpActionResult DeleteClearTask(string taskId)
        {
            var unclearTaskListRequest = new TaskListRequest();
            unclearTaskListRequest.Tasks = new string[] { taskId };

            return DeleteClearTask(unclearTaskListRequest);
        }

        /// <summary>
        /// The literal api/tasks/clear outranks api/tasks/{taskId}, so a DELETE here reaches this
        /// batch overload instead of DeleteTask. There is no verb attribute, so the Delete prefix
        /// of the method name is what makes this a DELETE, and renaming the method changes the verb
        /// it answers. Only the Tasks array is checked: null or zero entries give BadRequest.
        /// UnclearTasks returns one bool for the whole batch, and false gives NotFound.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/clear", Name = "delete:ClearTasks")]
        public IHttpActionResult DeleteClearTask(TaskListRequest unclearTaskListRequest)
        {
            if (unclearTaskListRequest?.Tasks == null || !unclearTaskListRequest.Tasks.Any())
            {
                return BadRequest();
            }

            var result = this.Service.UnclearTasks(unclearTaskListRequest, this.User.Framework, this.User.Instance.Mappers);

            if (!result)
            {
                return NotFound();
            }

            return NoContent();
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/recurring-tasks/{recurringId}", Name = "delete:RecurringTasks")]
        public IHttpActionResult DeleteRecurringTasks(Guid recurringId)
        {
            if (recurringId == Guid.Empty)
            {
                return BadRequest();
            }

            var result = this.Service.DeleteRecurringTasks(recurringId, this.User.Framework, this.User.Instance.Mappers);

            if (!result)
            {
                return NotFound();
            }

            return NoContent();
        }

        /// <summary>
        /// Blank and whitespace IDs are rejected before the ID is wrapped into a one-element
        /// TaskListRequest. Single and batch deletes then share DeleteTasks and its NotFound
        /// mapping.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/{taskId}", Name = "delete:Task")]
        public IHttpActionResult DeleteTask(string taskId)
        {
            if (string.IsNullOrWhiteSpace(taskId))
            {
                return BadRequest();
            }

            var taskListRequest = new TaskListRequest();
            taskListRequest.Tasks = new string[] { taskId };
            return DeleteTasks(taskListRequest);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks", Name = "delete:Tasks")]
        public IHttpActionResult DeleteTasks(TaskListRequest taskListRequest)
        {
            if (taskListRequest?.Tasks == null || !taskListRequest.Tasks.Any())
            {
                return BadRequest();
            }

            var result = this.Service.DeleteTasks(taskListRequest, this.User.Framework, this.User.Instance.Mappers);

            if (!result)
            {
                return NotFound();
            }

            return NoContent();
        }

        /// <summary>
        /// The Pagination instance starts empty and goes to the service together with the OData
        /// options. It is then handed with the result to PaginationContent, the same pattern used
        /// by every paged list here. showFor defaults to All, so the company's own and associated
        /// tasks are not narrowed unless asked.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Paginated("get:AssociatedTasksFromCompany")]
        [Route("api/companies/{companyId}/associated-tasks", Name = "get:AssociatedTasksFromCompany")]
        public IHttpActionResult GetAssociatedTasksFromCompany(Guid companyId, CompanyFilter showFor = CompanyFilter.All, DetailFormats format = DetailFormats.Full, ODataQueryOptions<act.web.api.models.Activities.ActivityOccurrence> options = null)
        {
            if (companyId == Guid.Empty)
            {
                return BadRequest();
            }

            var pagination = new Pagination();

            var tasks = this.Service.GetActivitiesByCompany(companyId, showFor, format, this.User.Framework, this.User.Instance.Mappers, options, pagination);

            return PaginationContent<ActivityOccurrence>(tasks, pagination);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Paginated("get:AssociatedTasksFromContact")]
        [Route("api/contacts/{contactId}/associated-tasks", Name = "get:AssociatedTasksFromContact")]
        public IHttpActionResult GetAssociatedTasksFromContact(Guid contactId, DetailFormats format = DetailFormats.Full, ODataQueryOptions<act.web.api.models.Activities.ActivityOccurrence> options = null)
        {
            if (contactId == Guid.Empty)
            {
                return BadRequest();
            }

            var pagination = new Pagination();
            var tasks = this.Service.GetActivitiesByContact(contactId, format, this.User.Framework, this.User.Instance.Mappers, options, pagination);

            return PaginationContent<ActivityOccurrence>(tasks, pagination);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Paginated("get:AssociatedTasksFromOpportunity")]
        [Route("api/opportunities/{opportunityId}/associated-tasks", Name = "get:AssociatedTasksFromOpportunity")]
        public IHttpActionResult GetAssociatedTasksFromOpportunity(Guid opportunityId, DetailFormats format = DetailFormats.Full, ODataQueryOptions<act.web.api.models.Activities.ActivityOccurrence> options = null)
        {
            if (opportunityId == Guid.Empty)
            {
                return BadRequest();
            }

            var pagination = new Pagination();
            var tasks = this.Service.GetActivitiesByOpportunities(opportunityId, format, this.User.Framework, this.User.Instance.Mappers, options, pagination);

            return PaginationContent<ActivityOccurrence>(tasks, pagination);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Paginated("get:RecurringTaskByRestrictions")]
        [Route("api/recurring-tasks/{typename}", Name = "get:RecurringTaskByRestrictions")]
        public IHttpActionResult GetRecurringTaskByRestrictions(InstanceRestrictions typename = InstanceRestrictions.OngoingPendingTasks, DetailFormats format = DetailFormats.Full, ODataQueryOptions<ActivityOccurrence> options = null)
        {
            var pagination = new Pagination();
            var tasks = this.Service.GetTaskListActivities(typename, format, this.User.Framework, this.User.Instance.Mappers, options, pagination);

            return PaginationContent<ActivityOccurrence>(tasks, pagination);
        }

        /// <summary>
        /// AsQueryable types the series as IQueryable for PaginationContent. A source that already
        /// implements IQueryable is returned unchanged; any other sequence is wrapped in memory.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivitySeries>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Paginated("get:RecurringTasks")]
        [Route("api/recurring-tasks", Name = "get:RecurringTasks")]
        [ResponseType(typeof(IEnumerable<ActivitySeries>))]
        public IHttpActionResult GetRecurringTasks(DetailFormats format = DetailFormats.Full, ODataQueryOptions<ActivitySeries> options = null)
        {
            var pagination = new Pagination();
            var series = this.Service.GetSeries(format, this.User.Framework, this.User.Instance.Mappers, options, pagination).AsQueryable();

            return PaginationContent<ActivitySeries>(series, pagination);
        }

        /// <summary>
        /// A null series or one with an empty ID is reported as NotFound.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivitySeries))]
        [Route("api/recurring-tasks/{recurringId}", Name = "get:RecurringTask")]
        public IHttpActionResult GetRecurringTasks(Guid recurringId, DetailFormats format = DetailFormats.Full)
        {
            if (recurringId == Guid.Empty)
            {
                return BadRequest();
            }

            var series = this.Service.GetSeries(recurringId, format, this.User.Framework, this.User.Instance.Mappers);

            if (series == null || series.ID == Guid.Empty)
            {
                return NotFound();
            }

            return Ok(series);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Paginated("get:Tasks")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Route("api/tasks", Name = "get:Tasks")]
        public IHttpActionResult GetTasks(DetailFormats format = DetailFormats.Full, ODataQueryOptions<ActivityOccurrence> options = null)
        {
            var pagination = new Pagination();
            var tasks = this.Service.GetAll(format, this.User.Framework, this.User.Instance.Mappers, options, pagination);

            return PaginationContent<ActivityOccurrence>(tasks, pagination);
        }

        /// <summary>
        /// Neither Paginated nor Pagination is used here, so the whole GetTaskList result goes out
        /// as OK, including null or an empty list. taskIds is split by CommaDelimitedModelBinder
        /// rather than by default array binding, and it is not checked before the call.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Route("api/tasks-lists", Name = "get:TasksRange")]
        public IHttpActionResult GetTasks([ModelBinder(typeof(CommaDelimitedModelBinder))] string[] taskIds, DetailFormats format = DetailFormats.Full, ODataQueryOptions<ActivityOccurrence> options = null)
        {
            return Ok(this.Service.GetTaskList(taskIds, format, this.User.Framework, this.User.Instance.Mappers, options));
        }

        /// <summary>
        /// A result with an empty ID counts as not found, the same as null. The check is
        /// IsNullOrEmpty, so a whitespace-only ID reaches the service here, while DeleteTask
        /// rejects it.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [Route("api/tasks/{taskId}", Name = "get:Task")]
        public IHttpActionResult GetTasks(string taskId, DetailFormats format = DetailFormats.Full)
        {
            if (string.IsNullOrEmpty(taskId))
            {
                return BadRequest();
            }

            var task = this.Service.Get(taskId, format, this.User.Framework, this.User.Instance.Mappers);

            if (task == null || string.IsNullOrEmpty(task.ID))
            {
                return NotFound();
            }

            return Ok(task);
        }

        /// <summary>
        /// Attribute routing ranks literal segments ahead of parameters, so api/tasks/priorities is
        /// matched here and never bound as a task with the ID "priorities" on api/tasks/{taskId}. A
        /// null from the service becomes NotFound, while an empty collection is still OK. Unlike
        /// the list endpoints, options has no default and there is no paging.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityPriority))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityPriority))]
        [Route("api/tasks/priorities")]
        public IHttpActionResult GetTaskPriorities(ODataQueryOptions<ActivityPriority> options)
        {
            var priorities = this.Service.GetTaskPriorities(this.User.Framework, options);

            if (priorities == null)
            {
                return NotFound();
            }

            return Ok(priorities);
        }

        /// <summary>
        /// Differs from PutRecurringTask only in the true passed to Update. The route ID must equal
        /// series.ID, so a body for another series is rejected with BadRequest before any update
        /// runs. A null or empty-ID result counts as NotFound.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivitySeries))]
        [HttpPatch]
        [Route("api/recurring-tasks/{recurringId}", Name = "patch:RecurringTask")]
        public IHttpActionResult PatchRecurringTasks(Guid recurringId, ActivitySeries series, DetailFormats format = DetailFormats.Full)
        {
            if (series == null || recurringId == Guid.Empty || recurringId != series.ID)
            {
                return BadRequest();
            }

            var newSeries = this.Service.Update(series, format, true, this.User.Framework, this.User.Instance.Mappers);

            if (newSeries == null || newSeries.ID == Guid.Empty)
            {
                return NotFound();
            }

            return Ok(newSeries);
        }

        /// <summary>
        /// taskId is passed to Update as its own argument and is not compared with task.ID, unlike
        /// the series endpoints, which require the two IDs to match. Differs from PutTasks only in
        /// the true passed to Update.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [Route("api/tasks/{taskId}", Name = "patch:Tasks")]
        [HttpPatch]
        public IHttpActionResult PatchTasks(string taskId, ActivityOccurrence task, DetailFormats format = DetailFormats.Full)
        {
            if (task == null || string.IsNullOrEmpty(taskId))
            {
                return BadRequest();
            }

            var patch = this.Service.Update(taskId, task, null, format, true, this.User.Framework, this.User.Instance.Mappers);

            if (patch == null || string.IsNullOrEmpty(patch.ID))
            {
                return NotFound();
            }

            return Ok(patch);
        }

        /// <summary>
        /// A series that already carries an ID is rejected, because the ID is taken from the result
        /// of Create. The anonymous object's recurringId must keep the name of the {recurringId}
        /// parameter in the get:RecurringTask template, or link generation finds no value for it.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivitySeries))]
        [Route("api/recurring-tasks", Name = "post:RecurringTask")]
        public IHttpActionResult PostRecurringTask(ActivitySeries series, DetailFormats format = DetailFormats.Full)
        {
            if (series == null || series.ID != Guid.Empty)
            {
                return BadRequest();
            }

            var newSeries = this.Service.Create(series, null, format, this.User.Framework, this.User.Instance.Mappers);

            if (newSeries == null || newSeries.ID == Guid.Empty)
            {
                return NotFound();
            }

            return this.CreatedContent("get:RecurringTask", new
            {
                recurringId = newSeries.ID
            }, newSeries);
        }

        /// <summary>
        /// The :guid constraint means non-Guid segments never reach this action, so the Guid.Empty
        /// check only rejects an explicit empty Guid. A body with an ID is rejected, as in
        /// PostTasks. userId fills the Create argument that PostTasks passes as null.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [Route("api/organizers/{userId:guid}/tasks", Name = "post:ScheduledForActivity")]
        public IHttpActionResult PostScheduledForActivity(Guid userId, ActivityOccurrence task, DetailFormats format = DetailFormats.Full)
        {
            if (userId == Guid.Empty)
            {
                return BadRequest();
            }

            if (task == null || !string.IsNullOrEmpty(task.ID))
            {
                return BadRequest();
            }

            var newTask = this.Service.Create(task, userId, format, this.User.Framework, this.User.Instance.Mappers);

            if (newTask == null || string.IsNullOrEmpty(newTask.ID))
            {
                return NotFound();
            }

            return this.CreatedContent("get:Task", new
            {
                taskId = newTask.ID
            }, newTask);
        }

        /// <summary>
        /// The body must not carry an ID. A null result from Create, or one with an empty ID, is
        /// reported as NotFound rather than as a server error. Create receives null for the
        /// argument that PostScheduledForActivity fills with userId.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [Route("api/tasks", Name = "post:Tasks")]
        public IHttpActionResult PostTasks(ActivityOccurrence task, DetailFormats format = DetailFormats.Full)
        {
            if (task == null || !string.IsNullOrEmpty(task.ID))
            {
                return BadRequest();
            }

            var newTask = this.Service.Create(task, null, format, this.User.Framework, this.User.Instance.Mappers);

            if (newTask == null || string.IsNullOrEmpty(newTask.ID))
            {
                return NotFound();
            }

            return this.CreatedContent("get:Task", new
            {
                taskId = newTask.ID
            }, newTask);
        }


        /// <summary>
        /// AddContact returns an item keyed by Guid, and an empty Guid is treated as not found.
        /// Success is OK with the item, not Created.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/contacts/{contactId}/associated-tasks/{taskId}", Name = "put:AssociatedTasksFromContact")]
        public IHttpActionResult PutAssociatedTasksFromContact(Guid contactId, string taskId)
        {
            if (string.IsNullOrWhiteSpace(taskId) || contactId == Guid.Empty)
            {
                return BadRequest();
            }

            var newItem = this.Service.AddContact(taskId, contactId, this.User.Framework, this.User.Instance.Mappers);

            if (newItem == null || newItem.ID == Guid.Empty)
            {
                return NotFound();
            }

            return Ok(newItem);
        }

        /// <summary>
        /// Wraps the single ID into a TaskListClearRequest so that single and batch clears share
        /// one validation and one service call. The ?. operators let a request with no body through
        /// with null Result and History instead of throwing.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ClearActivity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/{taskId}/clear", Name = "put:ClearTask")]
        [ResponseType(typeof(ClearActivity))]
        public IHttpActionResult PutClearTask(string taskId, TaskClearRequest clear)
        {

            var taskListRquest = new TaskListClearRequest();
            taskListRquest.Tasks = new string[] { taskId };
            taskListRquest.Result = clear?.Result;
            taskListRquest.History = clear?.History;

            return PutClearTask(taskListRquest);
        }

        /// <summary>
        /// Only Tasks is validated here. Result and History may be null and are passed to
        /// ClearTasks as they are. Success returns NoContent with no ClearActivity body.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ClearActivity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/clear", Name = "put:ClearTasks")]
        [ResponseType(typeof(ClearActivity))]
        public IHttpActionResult PutClearTask(TaskListClearRequest clearTaskListRequest)
        {
            if (clearTaskListRequest?.Tasks == null || !clearTaskListRequest.Tasks.Any())
            {
                return BadRequest();
            }

            var clear = this.Service.ClearTasks(clearTaskListRequest, this.User.Framework, this.User.Instance.Mappers);

            if (!clear)
            {
                return NotFound();
            }

            return NoContent();
        }

        /// <summary>
        /// ClearAlarm is the one service call here that takes no mappers. A false result becomes
        /// NotFound, and success is NoContent.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ClearActivity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasks/{taskId}/clear-alarms", Name = "put:ClearTaskAlarms")]
        [ResponseType(typeof(ClearActivity))]
        public IHttpActionResult PutClearTaskAlarms(string taskId)
        {
            if (string.IsNullOrEmpty(taskId))
            {
                return BadRequest();
            }

            var clear = this.Service.ClearAlarm(taskId, this.User.Framework);

            if (!clear)
            {
                return NotFound();
            }

            return NoContent();
        }


        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Route("api/tasks/{taskId}/duplicate", Name = "put:DuplicateTask")]
        public IHttpActionResult PutDuplicateTasks(string taskId)
        {
            var taskListRequest = new TaskListRequest();
            taskListRequest.Tasks = new string[] { taskId };

            return PutDuplicateTasks(taskListRequest);
        }

        /// <summary>
        /// The literal api/tasks/duplicate outranks api/tasks/{taskId} for PUT. A null from
        /// DuplicateTasks is NotFound. An empty collection still goes out as OK.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Route("api/tasks/duplicate", Name = "put:DuplicateTasks")]
        public IHttpActionResult PutDuplicateTasks([FromBody]TaskListRequest taskListRequest)
        {
            if(taskListRequest?.Tasks == null || !taskListRequest.Tasks.Any())
            {
                return BadRequest();
            };

            var duplicates = this.Service.DuplicateTasks(taskListRequest, this.User.Framework, this.User.Instance.Mappers);

            if (duplicates == null)
            {
                return NotFound();
            }

            return Ok(duplicates);
        }

        /// <summary>
        /// Same checks as PatchRecurringTasks, but passes false to Update.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivitySeries))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivitySeries))]
        [Route("api/recurring-tasks/{recurringId}", Name = "put:RecurringTask")]
        public IHttpActionResult PutRecurringTask(Guid recurringId, ActivitySeries series, DetailFormats format = DetailFormats.Full)
        {
            if (series == null || recurringId == Guid.Empty || recurringId != series.ID)
            {
                return BadRequest();
            }

            var newSeries = this.Service.Update(series, format, false, this.User.Framework, this.User.Instance.Mappers);

            if (newSeries == null || newSeries.ID == Guid.Empty)
            {
                return NotFound();
            }

            return Ok(newSeries);
        }

        /// <summary>
        /// A false from ScheduleFor is reported as BadRequest, not NotFound as elsewhere in this
        /// controller, so an unknown task and a refused assignment share one status code. The :guid
        /// constraint stops non-Guid segments from matching this route at all, so the Guid.Empty
        /// test only catches an explicit empty Guid.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/organizers/{userId:guid}/tasks/{taskId}", Name = "put:ScheduledForActivity")]
        public IHttpActionResult PutScheduledForActivity(string taskId, Guid userId)
        {
            if (string.IsNullOrWhiteSpace(taskId) || userId == Guid.Empty)
            {
                return BadRequest();
            }

            if (!this.Service.ScheduleFor(taskId, userId, this.User.Framework))
            {
                return BadRequest();
            }

            return NoContent();
        }

        /// <summary>
        /// Same checks as PatchTasks, but passes false to Update. A null result or one with an
        /// empty ID is NotFound.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [Route("api/tasks/{taskId}", Name = "put:Tasks")]
        public IHttpActionResult PutTasks(string taskId, ActivityOccurrence task, DetailFormats format = DetailFormats.Full)
        {
            if (task == null || string.IsNullOrEmpty(taskId))
            {
                return BadRequest();
            }

            var update = this.Service.Update(taskId, task, null, format, false, this.User.Framework, this.User.Instance.Mappers);

            if (update == null || string.IsNullOrEmpty(update.ID))
            {
                return NotFound();
            }

            return Ok(update);
        }

        #region Deprecated

        /// <summary>
        /// The routes below keep older activity URLs working. ApiExplorerSettings with IgnoreApi
        /// leaves them out of the generated Swagger document, and Obsolete flags any direct use at
        /// compile time. Most of them forward straight to a current action. Calling another action
        /// method directly runs none of that method's attributes, which is why each paged forwarder
        /// carries its own Paginated with its own route name.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activities/{activityId}", Name = "delete:DeprecatedActivity")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult DeleteDeprecatedActivity(string activityId) { return DeleteTask(activityId); }

        /// <summary>
        /// Builds the one-element list itself instead of going through DeleteClearTask(string).
        /// Both paths end in the same batch overload.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activities/{activityId}/clearactivity", Name = "delete:DeprecatedActivityUnclear")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult DeleteDeprecatedActivityUnclear(string activityId)
        {
            var unclearTaskListRequest = new TaskListRequest();
            unclearTaskListRequest.Tasks = new string[] { activityId };

            return DeleteClearTask(unclearTaskListRequest);
        }

        /// <summary>
        /// The target takes contactId first, so the two arguments are swapped on the way through.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activities/{activityId}/contacts/{contactId}", Name = "delete:DeprecatedDisassociateContactFromActivity")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult DeleteDeprecatedDisassociateContactFromActivity(string activityId, Guid contactId) { return DeleteAssociatedTasksFromContact(contactId, activityId); }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Paginated("get:Activities")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Route("api/activities", Name = "get:Activities")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecateActivities(DetailFormats format = DetailFormats.Full, ODataQueryOptions<ActivityOccurrence> options = null) { return GetTasks(format, options); }

        /// <summary>
        /// The old {type} segment becomes the typename argument of the current recurring-tasks
        /// route.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/tasklist/{type}/activities", Name = "get:TaskListActivities")]
        [Paginated("get:TaskListActivities")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecateRecurring(InstanceRestrictions type = InstanceRestrictions.OngoingPendingTasks, DetailFormats format = DetailFormats.Full, ODataQueryOptions<ActivityOccurrence> options = null) { return GetRecurringTaskByRestrictions(type, format, options); }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [Route("api/activities/{activityId}", Name = "get:DeprecatedActivities")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecatedActivities(string activityId, DetailFormats format = DetailFormats.Full) { return GetTasks(activityId, format); }

        /// <summary>
        /// Maps to CompanyFilter.Company, while the associated-activities route below maps to
        /// CompanyFilter.All, which is also the target's own default.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Paginated("get:DeprecatedActivitiesByCompany")]
        [Route("api/companies/{companyId}/activities", Name = "get:DeprecatedActivitiesByCompany")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecatedActivitiesByCompany(Guid companyId, DetailFormats format = DetailFormats.Full, ODataQueryOptions<ActivityOccurrence> options = null) { return GetAssociatedTasksFromCompany(companyId, CompanyFilter.Company, format, options); }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Paginated("get:DeprecatedAllAssociatedActivitiesByCompany")]
        [Route("api/companies/{companyId}/associated-activities", Name = "get:DeprecatedAllAssociatedActivitiesByCompany")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecatedAllAssociatedActivitiesByCompany(Guid companyId, DetailFormats format = DetailFormats.Full, ODataQueryOptions<ActivityOccurrence> options = null) { return GetAssociatedTasksFromCompany(companyId, CompanyFilter.All, format, options); }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Paginated("get:DeprecatedActivitiesByContact")]
        [Route("api/contacts/{contactId}/activities", Name = "get:DeprecatedActivitiesByContact")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecatedActivitiesByContact(Guid contactId, DetailFormats format = DetailFormats.Full, ODataQueryOptions<ActivityOccurrence> options = null) { return GetAssociatedTasksFromContact(contactId, format, options); }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        [Paginated("get:DeprecatedActivitiesByOpportunity")]
        [Route("api/opportunities/{opportunityId}/activities", Name = "get:DeprecatedActivitiesByOpportunity")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecatedActivitiesByOpportunity(Guid opportunityId, DetailFormats format = DetailFormats.Full, ODataQueryOptions<ActivityOccurrence> options = null) { return GetAssociatedTasksFromOpportunity(opportunityId, format, options); }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [HttpPatch]
        [Route("api/activities/{activityId}", Name = "patch:DeprecatedActivities")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PatchDeprecatedActivities(string activityId, ActivityOccurrence occurrence, DetailFormats format = DetailFormats.Full) { return PatchTasks(activityId, occurrence, format); }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [Route("api/activities", Name = "post:DeprecatedActivities")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PostDeprecatedActivities(ActivityOccurrence occurrence, DetailFormats format = DetailFormats.Full) { return PostTasks(occurrence, format); }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [Route("api/organizers/{userId:guid}/activities", Name = "DeprecatedByOrganizerActivities")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PostDeprecatedByOrganizerActivities(Guid userId, ActivityOccurrence occurrence, DetailFormats format = DetailFormats.Full) { return PostScheduledForActivity(userId, occurrence, format); }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(ActivityOccurrence))]
        [Route("api/activities/{activityId}", Name = "put:DeprecatedActivities")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PutDeprecatedActivities(string activityId, ActivityOccurrence occurrence, DetailFormats format = DetailFormats.Full) { return PutTasks(activityId, occurrence, format); }

        /// <summary>
        /// Does not forward to PutClearTask. It takes the older ClearActivity body, requires it,
        /// and calls Deprecated_Clear, whereas the current clear routes accept a request without a
        /// body.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ClearActivity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activities/{activityId}/clearactivity", Name = "put:DeprecateActivityClear")]
        [ResponseType(typeof(ClearActivity))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PutDeprecateActivityClear(string activityId, ClearActivity history)
        {
            if (string.IsNullOrWhiteSpace(activityId) || history == null)
            {
                return BadRequest();
            }

            var clear = this.Service.Deprecated_Clear(activityId, history, this.User.Framework, this.User.Instance.Mappers);

            if (!clear)
            {
                return NotFound();
            }

            return NoContent();
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ClearActivity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/clear/activities/{activityId}/alarms", Name = "put:DeprecatedActivityClearAlarm")]
        [ResponseType(typeof(ClearActivity))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PutDeprecatedActivityClearAlarm(string activityId) { return PutClearTaskAlarms(activityId); }

        /// <summary>
        /// This route has no Name, so it cannot be targeted by name for link generation. The target
        /// takes contactId first, so the arguments are reordered.
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/activities/{activityId}/contacts/{contactID}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PutDeprecatedAssociateContactToActivity(string activityId, Guid contactId) { return PutAssociatedTasksFromContact(contactId, activityId); }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/organizers/{userId:guid}/activities/{activityId}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PutDeprecateScheduleFor(string activityId, Guid userId) { return PutScheduledForActivity(activityId, userId); }

        #endregion Deprecated
    }
}
