/*
 * Provides REST endpoints for task types: regarding-dropdown lookups by ID or name, listing with
 * OData options, reading one type, create, full update, patch, batch patch and delete. Every
 * action delegates to ITaskTypesService and passes the caller's context from User.Instance.ID,
 * User.Framework and User.Instance.Mappers. The service's return values are translated into status
 * codes here. Single-item writes check the body against the route ID first. The batch patch
 * updates items one at a time and stops at the first failure. Delete first reads the type to
 * confirm it exists and is custom. Throughout, a null result or an empty TaskTypeGuid from the
 * service is reported as 404.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger.Annotations;
using Microsoft.AspNet.OData.Query;
using Act.SDK;
using Act.SDK.Mapping;
using act.web.http;
using act.web.api.Services;
using act.web.api.models.MetaData.Picklists;
using act.web.api.models.TaskTypes;
using act.web.api.models.Activities;
using TaskType = act.web.api.models.TaskTypes.TaskType;

namespace act.web.api.Controllers
{
    /// <summary>
    /// The <c>TaskTypesController</c> is an <see cref="BaseActAPIController" /> that defines ACT!
    /// REST API <c>/api/task-types</c> resources that are exposed for task types CRUD operations.
    /// </summary>


    public class TaskTypesController : BaseActAPIController
    {

        #region Properties

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <value>The service.</value>
        private ITaskTypesService Service { get; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskTypesController"/> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="logger">The logger.</param>
        public TaskTypesController(ITaskTypesService service, log4net.ILog logger) : base(logger)
        {
            // The service is get-only and set only here, so all actions share this one instance
            // for the controller's lifetime.
            Service = service;
        }

        /// <summary>
        /// Gets the regarding dropdown list.
        /// </summary>
        /// <param name="taskTypeId">The task type identifier.</param>
        /// <returns>An <see cref="IHttpActionResult" /> containing the regarding dropdown list of the <see cref="DropDownPickListItem" />
        /// data.</returns>
        [ResponseType(typeof(IEnumerable<DropDownPickListItem>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<DropDownPickListItem>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/task-types/{taskTypeId:int}/regarding-dropdown", Name = "get: RegardingDropdownListById")]
        public IHttpActionResult GetRegardingDropdownList(int taskTypeId)
        {
            // The int constraint sends numeric segments here. For example,
            // /api/task-types/5/regarding-dropdown reaches this overload, while
            // /api/task-types/Meeting/regarding-dropdown reaches the string overload. The result
            // is returned with 200 without any null check.
            var result = Service.GetRegardingDropdownList(taskTypeId, User.Framework, User.Instance.Mappers);
            return Ok(result);
        }

        /// <summary>
        /// Gets the regarding dropdown list.
        /// </summary>
        /// <param name="name">The task type identity name.</param>
        /// <returns>An <see cref="IHttpActionResult" /> containing the regarding dropdown list of the <see cref="DropDownPickListItem" />
        /// data.</returns>
        [ResponseType(typeof(IEnumerable<DropDownPickListItem>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<DropDownPickListItem>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/task-types/{name}/regarding-dropdown", Name = "get: RegardingDropdownListByName")]
        public IHttpActionResult GetRegardingDropdownList(string name)
        {
            // Because a constrained route takes precedence over an unconstrained one, a name made
            // only of digits never reaches this overload; it is routed to the int version. An
            // unknown name is not checked here, and whatever the service returns goes out with
            // 200.
            var result = Service.GetRegardingDropdownList(name, User.Framework, User.Instance.Mappers);
            return Ok(result);
        }

        /// <summary>
        /// Gets the task types.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>An <see cref="IHttpActionResult" /> containing all of the <see cref="TaskType" />
        /// data.</returns>
        [ResponseType(typeof(IEnumerable<TaskType>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<TaskType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/task-types")]
        public IHttpActionResult Get(ODataQueryOptions<TaskType> options)
        {
            // The OData options are not applied in this action. They are handed to the service
            // along with the caller's ID, so any filtering, ordering or paging depends on the
            // service. The result is always returned with 200.
            var result = Service.Get(User.Instance.ID, User.Framework, User.Instance.Mappers, options);
            return Ok(result);
        }
        
        /// <summary>
        /// Gets the task type by <paramref name="id" />.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>An <see cref="IHttpActionResult" /> containing the <see cref="TaskType" />
        /// data.</returns>
        [ResponseType(typeof(TaskType))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(TaskType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/task-types/{id:int}", Name = "get: TaskTypeById")]
        public IHttpActionResult GetById(int id)
        {
            // Negative IDs are rejected before any service call; zero and positive values go
            // through. For example, /api/task-types/-1 returns 400. However, the int route
            // constraint must accept the negative value for the request to reach this check at
            // all.
            if (id < 0)
            {
                return BadRequest();
            }

            // The lookup is scoped by the caller's ID as well as the task type ID, so the same ID
            // can come back null for one user and not for another only if the service makes that
            // distinction.
            var result = Service.GetById(id, User.Instance.ID, User.Framework, User.Instance.Mappers);

            // A null result means no task type was found for this ID, and is reported as 404.
            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        /// <summary>
        /// Creates a new <see cref="TaskType" /> using the specified <see cref="TaskType" /> data.
        /// </summary>
        /// <param name="taskType">Type of the task.</param>
        /// <returns>An <see cref="IHttpActionResult" /> containing the <see cref="TaskType" /> data.</returns>
        [ResponseType(typeof(TaskType))]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(TaskType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/task-types")]
        public IHttpActionResult Post(TaskType taskType)
        {
            // A new task type must arrive without a TaskTypeGuid, because a result with an empty
            // Guid is treated as a failed create. A body that already has a Guid, or a null body,
            // returns 400 before the service is called.
            if (taskType == null || taskType.TaskTypeGuid != Guid.Empty)
            {
                return BadRequest();
            }

            var result = Service.CreateCustomTaskType(taskType, User.Instance.ID, User.Framework, User.Instance.Mappers);

            // Any one of three signs counts as a failed create and maps to 404: a null result, an
            // empty TaskTypeGuid, or an Id of -1.
            if (result == null || result.TaskTypeGuid == Guid.Empty || result.Id == -1)
            {
                return NotFound();
            }

            // Passes the route name "get: TaskTypeById", the new Id as the route value, and the
            // created task type as the body, to CreatedContent.
            return CreatedContent("get: TaskTypeById",
                new { id = result.Id }, result);
        }
        
        /// <summary>
        /// Updates an <see cref="TaskType" /> using the specified <see cref="TaskType" /> data.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="taskType">Type of the task.</param>
        /// <returns>
        /// An <see cref="IHttpActionResult" />.
        /// </returns>
        [ResponseType(typeof(TaskType))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(TaskType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/task-types/{id:int}")]
        public IHttpActionResult Put(int id, TaskType taskType)
        {
            // The route ID and the body's Id must agree. For example, PUT /api/task-types/7 with a
            // body Id of 8 returns 400, as does a null body.
            if (taskType == null || id != taskType.Id)
            {
                return BadRequest();
            }

            // The final argument false is the only difference from Patch, which passes true. Put
            // and Patch otherwise share the same validation and result handling, so a change to
            // one usually belongs in both.
            var result = Service.UpdateCustomTaskType(taskType, User.Instance.ID, User.Framework,
                User.Instance.Mappers, false);

            // A null result or an empty TaskTypeGuid is reported as 404. The updated task type is
            // returned with 200.
            if (result == null || result.TaskTypeGuid == Guid.Empty)
            {
                return NotFound();
            }

            return Ok(result);
        }

        /// <summary>
        /// Patches task type by the specified id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="taskType">Type of the task.</param>
        /// <returns>An <see cref="IHttpActionResult" /> containing the updated
        /// <see cref="TaskType" /> data.</returns>
        [ResponseType(typeof(TaskType))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(TaskType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [HttpPatch]
        [Route("api/task-types/{id:int}")]
        public IHttpActionResult Patch(int id, TaskType taskType)
        {
            // Uses the same rule as Put: a null body, or a body Id that differs from the route ID,
            // returns 400 before any update is attempted.
            if (taskType == null || id != taskType.Id)
            {
                return BadRequest();
            }

            // Passes true as the last argument, which is what sets this action apart from Put.
            var result = Service.UpdateCustomTaskType(taskType, User.Instance.ID, User.Framework,
                User.Instance.Mappers, true);

            // A null result or an empty TaskTypeGuid is reported as 404.
            if (result == null || result.TaskTypeGuid == Guid.Empty)
            {
                return NotFound();
            }

            return Ok(result);
        }

        /// <summary>
        /// Patches a batch of task types.
        /// </summary>
        /// <param name="customTaskTypes">The task types to update.</param>
        /// <returns>An <see cref="IHttpActionResult" /> containing the status of the
        /// operation.</returns>
        [ResponseType(typeof(IEnumerable<TaskType>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<TaskType>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [HttpPatch]
        [Route("api/task-types/batch")]
        public IHttpActionResult PatchUpdateBatchOfActivityTasks([FromBody] List<TaskType> customTaskTypes)
        {
            // A null or empty list returns 400 with a message before any service call.
            if (customTaskTypes == null || !customTaskTypes.Any())
            {
                return BadRequest("No task types for update.");
            }

            // Every item's Id is checked before the loop starts, so one item without an Id rejects
            // the whole batch and nothing is written.
            if (customTaskTypes.Any(x => x.Id == -1))
            {
                return BadRequest("Some task types without unique identifier.");
            }

            // Collects the service results in the same order as the request list.
            var updatedTaskTypes = new List<TaskType>();

            // Each item is patched on its own, with the flag set to true as in Patch. There is no
            // route ID here; each item's own Id picks the record to update.
            foreach (TaskType taskType in customTaskTypes)
            {
                var result = Service.UpdateCustomTaskType(taskType, User.Instance.ID, User.Framework,
                    User.Instance.Mappers, true);

                // The result is added before it is checked. If the check fails, the list is
                // discarded and only the 404 is returned.
                updatedTaskTypes.Add(result);

                // The first failure ends the loop with 404, and this action does not undo earlier
                // updates. For example, with three items where the second fails, the first stays
                // updated, 404 is returned, and the third is never attempted.
                if (result == null || result.TaskTypeGuid == Guid.Empty)
                {
                    return NotFound();
                }
            }
            
            // When every item succeeds, all results are returned with 200 in request order.
            return Ok(updatedTaskTypes);
        }

        /// <summary>
        /// Deletes the task type by the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>An <see cref="IHttpActionResult" /> containing the status of the
        /// operation.</returns>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/task-types/{id:int}")]
        public IHttpActionResult Delete(int id)
        {
            // Reads the type with the same call as GetById before deleting it. That read decides
            // the 404 and supplies the IsCustom flag. There is no negative-ID check here, so such
            // an ID goes straight to the service.
            var taskType = Service.GetById(id, User.Instance.ID, User.Framework, User.Instance.Mappers);

            // A missing task type returns 404 before any delete is attempted.
            if (taskType == null)
            {
                return NotFound();
            }

            // Only custom task types can be deleted. For any other type, 400 is returned with a
            // message and the service's delete is never called.
            if (!taskType.IsCustom)
            {
                return BadRequest("Tou couldn`t delete system activity task.");
            }

            // Deletes using the Id from the record just read, not the route value, together with
            // the caller's ID.
            var result = Service.DeleteCustomTaskType(taskType.Id, User.Instance.ID, User.Framework);

            // A false result from the service is reported as 404, just as a missing record is.
            if (!result)
            {
                return NotFound();
            }

            // Success returns 204 with an empty body.
            return NoContent();
        }

    }
}
