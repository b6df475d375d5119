namespace act.web.api.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Web.Http;
    using System.Web.Http.Description;
    using Act.SDK.Mapping;
    using AutoMapper;
    using log4net;
    using Microsoft.AspNet.OData.Query;
    using Services;
    using Swashbuckle.Swagger.Annotations;
    using models.MetaData.Picklists;
    using models.TaskTypes;

    /// <summary>
    /// Serves the task-type endpoints. Every service call receives the signed-in user's
    /// User.Framework and User.Instance.Mappers, and most also receive User.Instance.ID.
    /// </summary>
    public class TaskTypesController : BaseActAPIController
    {
        #region Properties

        private ITaskTypesService Service { get; }

        #endregion Properties

        #region Constructor

        public TaskTypesController(ITaskTypesService service, ILog logger) : base(logger)
        {
            Service = service;
        }

        #endregion Constructor

        /// <summary>
        /// The int constraint sends numeric segments to this overload. Any other segment falls
        /// through to the by-name overload below, which has the same path shape.
        /// </summary>
        [SwaggerResponse(
            HttpStatusCode.OK,
            "OK indicates that the request succeeded and that the requested information is in the response.",
            typeof(IEnumerable<DropDownPickListItem>))]
        [SwaggerResponse(
            HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<DropDownPickListItem>))]
        [Route("api/task-types/{taskTypeId:int}/regarding-dropdown", Name = "get: RegardingDropdownListById")]
        public IHttpActionResult GetRegardingDropdownList(int taskTypeId)
        {
            var result = Service.GetRegardingDropdownList(taskTypeId,
                                                          User.Framework,
                                                          User.Instance.Mappers);
            return Ok(result);
        }
        
        /// <summary>
        /// This route's segment is unconstrained, so it handles names that the int route above does
        /// not take.
        /// </summary>
        [SwaggerResponse(
             HttpStatusCode.OK,
             "OK indicates that the request succeeded and that the requested information is in the response.",
             typeof(IEnumerable<DropDownPickListItem>))]
        [SwaggerResponse(
            HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<DropDownPickListItem>))]
        [Route("api/task-types/{name}/regarding-dropdown", Name = "get: RegardingDropdownListByName")]
        public IHttpActionResult GetRegardingDropdownList(string name)
        {
            var result = Service.GetRegardingDropdownList(name,
                                                          User.Framework,
                                                          User.Instance.Mappers);
            return Ok(result);
        }

        [SwaggerResponse(
             HttpStatusCode.OK,
             "OK indicates that the request succeeded and that the requested information is in the response.",
             typeof(IEnumerable<TaskType>))]
        [SwaggerResponse(
            HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<TaskType>))]
        [Route("api/task-types")]
        public IHttpActionResult Get(ODataQueryOptions<TaskType> options)
        {
            // The OData query options are handed to the service unchanged.
            var result = Service.Get(User.Instance.ID,
                                     User.Framework,
                                     User.Instance.Mappers,
                                     options);
            return Ok(result);
        }

        [SwaggerResponse(
             HttpStatusCode.OK,
             "OK indicates that the request succeeded and that the requested information is in the response.",
             typeof(TaskType))]
        [SwaggerResponse(
            HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(
            HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(TaskType))]
        [Route("api/task-types/{id:int}")]
        public IHttpActionResult GetById(int id)
        {
            // Negative ids are rejected as 400 before the service is called. Zero is allowed
            // through.
            if (id < 0) { return BadRequest(); }

            var result = Service.GetById(id,
                                         User.Instance.ID,
                                         User.Framework,
                                         User.Instance.Mappers);
            // A null from the service becomes 404.
            if (result == null) { return NotFound(); }

            return Ok(result);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created,
            "Created indicates that the request resulted in a new resource created before the response was sent.",
            typeof(TaskType))]
        [SwaggerResponse(
            HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(
            HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(
            HttpStatusCode.NotFound,
            "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(TaskType))]
        [Route("api/task-types")]
        public IHttpActionResult Post(TaskType taskType)
        {
            // A create request must not carry its own GUID. Any non-empty TaskTypeGuid is rejected
            // as 400, as is a missing body.
            if (taskType == null || taskType.TaskTypeGuid != Guid.Empty) { return BadRequest(); }
            
            var result = Service.CreateCustomTaskType(taskType,
                                                      User.Instance.ID,
                                                      User.Framework,
                                                      User.Instance.Mappers);
            // The service's result counts as failed if it is null, has an empty GUID, or has Id
            // -1. All three answer 404.
            if (result == null || result.TaskTypeGuid == Guid.Empty || result.Id == -1)
            {
                return NotFound();
            }
            
            // Answers 201 with the created type as the body. The link is generated from the
            // DefaultApi route using the values given here.
            return CreatedContent("DefaultApi", new { controller = "tasktypes", action = "GetById", id = result.Id }, result);
        }

        [SwaggerResponse(
             HttpStatusCode.OK,
             "OK indicates that the request succeeded and that the requested information is in the response.",
             typeof(TaskType))]
        [SwaggerResponse(
             HttpStatusCode.BadRequest,
             "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(
            HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(
            HttpStatusCode.NotFound,
            "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/task-types/{id:int}")]
        [ResponseType(typeof(TaskType))]
        public IHttpActionResult Put(int id, TaskType taskType)
        {
            // The route id must equal the body's Id. A mismatch or a missing body answers 400
            // before any update.
            if (taskType == null || id != taskType.Id) { return BadRequest(); }

            // PUT passes false as the last argument and PATCH passes true. That flag is the only
            // difference between the two single-item actions.
            var result = Service.UpdateCustomTaskType(taskType,
                                                      User.Instance.ID,
                                                      User.Framework,
                                                      User.Instance.Mappers,
                                                      false);
            // A null result or an empty GUID is reported as 404.
            if (result == null || result.TaskTypeGuid == Guid.Empty) { return NotFound(); }

            return Ok(result);
        }
        
        [SwaggerResponse(
             HttpStatusCode.OK,
             "OK indicates that the request succeeded and that the requested information is in the response.",
             typeof(TaskType))]
        [SwaggerResponse(
             HttpStatusCode.BadRequest,
             "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(
            HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(
            HttpStatusCode.NotFound,
            "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/task-types/{id:int}")]
        [ResponseType(typeof(TaskType))]
        [HttpPatch]
        public IHttpActionResult Patch(int id, TaskType taskType)
        {
            if (taskType == null || id != taskType.Id) { return BadRequest(); }

            var result = Service.UpdateCustomTaskType(taskType,
                                                      User.Instance.ID,
                                                      User.Framework,
                                                      User.Instance.Mappers,
                                                      true);
            if (result == null || result.TaskTypeGuid == Guid.Empty) { return NotFound(); }

            return Ok(result);
        }
        
        [SwaggerResponse(
             HttpStatusCode.OK,
             "OK indicates that the request succeeded and that the requested information is in the response.",
             typeof(IEnumerable<TaskType>))]
        [SwaggerResponse(
             HttpStatusCode.BadRequest,
             "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(
            HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(
            HttpStatusCode.NotFound,
            "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/task-types/batch")]
        [ResponseType(typeof(IEnumerable<TaskType>))]
        [HttpPatch]
        public IHttpActionResult PatchUpdateBatchOfActivityTasks([FromBody]System.Collections.Generic.List<TaskType> customTaskTypes)
        {
            // A null or empty list is rejected with 400 before anything is updated.
            if (customTaskTypes == null || !customTaskTypes.Any()) { return BadRequest("No task types for update."); }

            // Id -1 counts as a missing identifier. Every entry is checked before the loop starts,
            // so one such entry blocks the whole batch.
            if (customTaskTypes.Any(x => x.Id == -1)) { return BadRequest("Some task types without unique identifier."); }

            var result = new System.Collections.Generic.List<TaskType>();
            // Items are updated one at a time, in list order, always with the partial flag true.
            foreach (var customTaskType in customTaskTypes)
            {
                var taskType = Service.UpdateCustomTaskType(customTaskType,
                                             User.Instance.ID,
                                             User.Framework,
                                             User.Instance.Mappers,
                                             true);
                // The result is added before it is checked. When the check fails, the list is
                // discarded and never returned.
                result.Add(taskType);

                // The batch stops at the first failed item and answers 404. Updates already made
                // for earlier items are not reversed here, and later items are never attempted.
                if (taskType == null || taskType.TaskTypeGuid == Guid.Empty) { return NotFound(); }
            }
            
            return Ok(result);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent,
            "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.",
            typeof(IHttpActionResult))]
        [SwaggerResponse(
            HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(
            HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(
            HttpStatusCode.NotFound,
            "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/task-types/{id:int}")]
        public IHttpActionResult Delete(int id)
        {
            // The type is looked up before deleting so that an unknown id answers 404 and a
            // non-custom type answers 400. In both cases no delete is attempted.
            var taskType = Service.GetById(id,
                               User.Instance.ID,
                               User.Framework,
                               User.Instance.Mappers);
            if (taskType == null) { return NotFound(); }
            // Only custom task types may be deleted.
            if (!taskType.IsCustom) { return BadRequest("Tou couldn`t delete system activity task."); }
            // The id comes from the looked-up type, not from the route value.
            var result = Service.DeleteCustomTaskType(taskType.Id,
                                                      User.Instance.ID,
                                                      User.Framework);
            // A false from the service is reported as 404, the same as an unknown id.
            if (!result) { return NotFound(); }

            return NoContent();
        }
    }
}
