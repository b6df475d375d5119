/*
 * Exposes read-only HTTP GET endpoints for activity types, history types, the regarding pick lists
 * of activity types, and library document history types. Each action hands its work to the
 * injected ITypeInfoService, passing the current User's Framework and Instance.Mappers, plus the
 * incoming OData query options where the endpoint accepts them. Collection endpoints turn a null
 * service result into an empty queryable, so they always answer 200 OK. Single-item lookups check
 * their route value first, answer 400 BadRequest for bad input, and answer 404 NotFound when the
 * service returns null. History-type lookups by activity type give the service an ActivityType
 * that holds only the id or only the name. The regarding endpoints return the service result
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.OData;
using System.Web.OData.Query;
using Swashbuckle.Swagger.Annotations;
using act.web.api.models.Metadata.TypeCodes;
using act.web.api.models.MetaData.Picklists;
using act.web.api.Services;

namespace act.web.api.Controllers
{
    /// <summary>
    /// A controller with operations for working with Act! type codes.
    /// </summary>
    public class TypeInfoController : BaseActAPIController
    {
        /// <summary>
        /// Gets or sets the service used to process data for the controller.
        /// </summary>
        /// <value>
        /// The service.
        /// </value>
        private ITypeInfoService Service { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeInfoController" /> class.
        /// </summary>
        public TypeInfoController(ITypeInfoService service)
        {
            // Every action calls through this one service instance and never checks it for null,
            // so whoever constructs the controller must supply a usable ITypeInfoService.
            Service = service;
        }

        #region Get Activity Types

        /// <summary>
        /// Retrieves all activity types.
        /// </summary>
        /// <remarks>
        /// You may add OData syntax to control the query outcome:
        /// <code>
        /// {server}/activitytypes?$select=id,name&amp;$orderby=name&amp;$filter=contains(name,'call')
        /// </code>
        /// </remarks>
        [Route(@"api/activitytypes")]
        [ResponseType(typeof(IEnumerable<ActivityType>))]
        [SwaggerResponse(HttpStatusCode.OK,
            "OK indicates that the request succeeded and that the requested information is in the response.",
            typeof(IEnumerable<ActivityType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetActivityTypes(ODataQueryOptions<ActivityType> options)
        {
            // The OData options are passed through to the service rather than applied here, so any
            // $select, $orderby or $filter handling happens inside the service call.
            var results = Service.GetActivityTypes(User.Framework, User.Instance.Mappers, options);

            // A null result is replaced with an empty queryable of the same element type, so the
            // client gets 200 OK with an empty collection rather than a null body, for example
            // when nothing matches.
            return Ok(results ?? new List<ActivityType>().AsQueryable());
        }

        /// <summary>
        /// Retrieves an activity type by id.
        /// </summary>
        /// <param name="id">
        /// The activity type unique id.
        /// </param>
        /// <returns>
        /// An instance of the activity type.
        /// </returns>
        /// <remarks>
        /// You may add OData syntax to control the query outcome:
        /// <code>
        /// {server}/activitytypes/4?$select=id,name
        /// </code>
        /// </remarks>
        [Route(@"api/activitytypes/{id:int}")]
        [ResponseType(typeof(IEnumerable<ActivityType>))]
        [SwaggerResponse(HttpStatusCode.OK,
            "OK indicates that the request succeeded and that the requested information is in the response.",
            typeof(IEnumerable<ActivityType>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetActivityTypeById(int id)
        {
            // The {id:int} route constraint still accepts negative values such as -1, so they are
            // rejected here with 400. Zero is not rejected and goes on to the service.
            if (id < 0) return BadRequest();

            // The overload taking an int is chosen here. GetActivityTypeByName below calls the
            // string overload of the same service method.
            var results = Service.GetActivityType(User.Framework, User.Instance.Mappers, id);

            // The cast is needed because NotFound() and Ok(results) return different result types
            // that the conditional operator cannot otherwise unify. A null result means no match
            // and becomes 404.
            return results == null ? (IHttpActionResult) NotFound() : Ok(results);
        }

        /// <summary>
        /// Retrieves an activity type by name.
        /// </summary>
        /// <param name="name">
        /// The activity type name.
        /// </param>
        /// <returns>
        /// An instance of the activity type.
        /// </returns>
        /// <remarks>
        /// You may add OData syntax to control the query outcome:
        /// <code>
        /// {server}/activitytypes/name=call?$select=id,name
        /// </code>
        /// </remarks>
        [Route(@"api/activitytypes/name={name}")]
        [ResponseType(typeof(IEnumerable<ActivityType>))]
        [SwaggerResponse(HttpStatusCode.OK,
            "OK indicates that the request succeeded and that the requested information is in the response.",
            typeof(IEnumerable<ActivityType>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetActivityTypeByName(string name)
        {
            // A name made only of whitespace, such as an encoded space in the name={name} segment,
            // is rejected with 400 before any service call.
            if (string.IsNullOrWhiteSpace(name)) return BadRequest();

            var results = Service.GetActivityType(User.Framework, User.Instance.Mappers, name);

            // As in the by-id lookup, a null service result becomes 404 and any other result is
            // returned with 200.
            return results == null ? (IHttpActionResult) NotFound() : Ok(results);
        }

        #endregion

        #region Get History Types

        /// <summary>
        /// Retrieves all history types.
        /// </summary>
        /// <remarks>
        /// You may add OData syntax to control the query outcome:
        /// <code>
        /// {server}/historytypes?$select=id,name,category,clearDate,activityTypeId&amp;$orderby=name&amp;$filter=contains(name,'call')
        /// </code>
        /// </remarks>
        [Route(@"api/historytypes")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.OK,
            "OK indicates that the request succeeded and that the requested information is in the response.",
            typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetHistoryTypes(ODataQueryOptions<HistoryType> options)
        {
            // Null is passed as the activity-type argument, where the two by-activity-type actions
            // below pass a partly filled ActivityType instead.
            var results = Service.GetHistoryTypes(null, User.Framework, User.Instance.Mappers, options);

            // A null service result becomes an empty queryable, so the response is always 200 with
            // a collection.
            return Ok(results ?? new List<HistoryType>().AsQueryable());
        }

        /// <summary>
        /// Retrieves a history type by name.
        /// </summary>
        /// <param name="name">
        /// The history type name.
        /// </param>
        /// <returns>
        /// An instance of the history type.
        /// </returns>
        /// <remarks>
        /// You may add OData syntax to control the query outcome:
        /// <code>
        /// {server}/historytypes/appointment?$select=id,name
        /// </code>
        /// </remarks>
        [Route(@"api/historytypes/{name}")]
        [ResponseType(typeof(IEnumerable<ActivityType>))]
        [SwaggerResponse(HttpStatusCode.OK,
            "OK indicates that the request succeeded and that the requested information is in the response.",
            typeof(IEnumerable<ActivityType>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetHistoryTypeByName(string name)
        {
            // A blank or whitespace name is rejected with 400 before the service is called.
            if (string.IsNullOrWhiteSpace(name)) return BadRequest();

            // The name comes from the {name} route segment. The route for a single library
            // document history type is separate, under api/documents/historytypes/{name}.
            var results = Service.GetHistoryType(User.Framework, User.Instance.Mappers, name);

            return results == null ? (IHttpActionResult) NotFound() : Ok(results);
        }

        /// <summary>
        /// Retrieves the history types for a specific activity type.
        /// </summary>
        /// <remarks>
        /// You may add OData syntax to control the query outcome:
        /// <code>
        /// {server}/activitytypes/4/historytypes?$select=id,name,category,clearDate,activityTypeId&amp;$orderby=name&amp;$filter=contains(name,'call')
        /// </code>
        /// </remarks>
        /// <param name="id">
        /// The activity type id.
        /// </param>
        [Route(@"api/activitytypes/{id:int}/historytypes")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.OK,
            "OK indicates that the request succeeded and that the requested information is in the response.",
            typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetHistoryTypesByActivityTypeId(int id, ODataQueryOptions<HistoryType> options)
        {
            // The ActivityType built here carries only Id; Name and any other members keep their
            // defaults. The id is not range-checked here, unlike GetActivityTypeById, so a
            // negative id reaches the service.
            var results = Service.GetHistoryTypes(
                new ActivityType {Id = id},
                User.Framework,
                User.Instance.Mappers,
                options);

            // A null result becomes an empty queryable, so an unmatched id still answers 200 with
            // an empty collection rather than 404.
            return Ok(results ?? new List<HistoryType>().AsQueryable());
        }

        /// <summary>
        /// Retrieves the history types for a specific activity type.
        /// </summary>
        /// <param name="name">
        /// The activity type name.
        /// </param>
        /// <remarks>
        /// You may add OData syntax to control the query outcome:
        /// <code>
        /// {server}/activitytypes/name=call/historytypes?$select=id,name,category,clearDate,activityTypeId&amp;$orderby=name&amp;$filter=contains(name,'foo')
        /// </code>
        /// </remarks>
        [Route(@"api/activitytypes/name={name}/historytypes")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.OK,
            "OK indicates that the request succeeded and that the requested information is in the response.",
            typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetHistoryTypesByActivityTypeName(string name, ODataQueryOptions<HistoryType> options)
        {
            // The ActivityType carries only Name. The name is passed as given, without the blank
            // check that GetActivityTypeByName applies.
            var results = Service.GetHistoryTypes(
                new ActivityType {Name = name},
                User.Framework,
                User.Instance.Mappers,
                options);

            // A null result becomes an empty queryable, so an unmatched name answers 200 with an
            // empty collection.
            return Ok(results ?? new List<HistoryType>().AsQueryable());
        }

        /// <summary>
        /// Retrieves the allowed regarding types for an activity type.
        /// </summary>
        /// <param name="id">
        /// The activity type id.
        /// </param>
        [Route(@"api/activitytypes/{id:int}/regarding")]
        [ResponseType(typeof(IEnumerable<PickListItem>))]
        [SwaggerResponse(HttpStatusCode.OK,
            "OK indicates that the request succeeded and that the requested information is in the response.",
            typeof(IEnumerable<PickListItem>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetRegarding(int id)
        {
            // This endpoint takes no OData options, and the id goes to the service without a range
            // check.
            var results = Service.GetActivityTypeRegardingPicklist(id, User.Framework, User.Instance.Mappers);

            // The service result is returned as is, with no null replacement and no NotFound
            // branch, so the body is whatever the service produced.
            return Ok(results);
        }

        /// <summary>
        /// Retrieves the allowed regarding types for an activity type.
        /// </summary>
        /// <param name="name">
        /// The activity type name.
        /// </param>
        [Route(@"api/activitytypes/name={name}/regarding")]
        [ResponseType(typeof(IEnumerable<PickListItem>))]
        [SwaggerResponse(HttpStatusCode.OK,
            "OK indicates that the request succeeded and that the requested information is in the response.",
            typeof(IEnumerable<PickListItem>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetRegarding(string name)
        {
            // This overload shares its method name with the int version. The route templates,
            // {id:int} against name={name}, decide which one a request reaches.
            var results = Service.GetActivityTypeRegardingPicklistByName(name, User.Framework, User.Instance.Mappers);

            // As with the id overload, the service result is returned unchanged with 200.
            return Ok(results);
        }

        #endregion

        #region Library

        /// <summary>
        /// Retrieves library document history (attachment) types.
        /// </summary>
        /// <remarks>
        /// You may add OData syntax to control the query outcome:
        /// <code>
        /// {server}/documents/historytypes?$select=id,name,category,activityTypeId&amp;$orderby=name&amp;$filter=contains(name,'call')
        /// </code>
        /// </remarks>
        [Route(@"api/documents/historytypes")]
        [ResponseType(typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.OK,
            "OK indicates that the request succeeded and that the requested information is in the response.",
            typeof(IEnumerable<HistoryType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetLibraryDocumentHistoryTypes(ODataQueryOptions<HistoryType> options)
        {
            // No activity-type argument is passed; the OData options go to the service as in the
            // other collection endpoints.
            var results = Service.GetLibraryDocumentHistoryTypes(User.Framework, User.Instance.Mappers, options);

            // A null result becomes an empty queryable so the response is always a collection.
            return Ok(results ?? new List<HistoryType>().AsQueryable());
        }

        /// <summary>
        /// Retrieves a library document history type by name.
        /// </summary>
        /// <remarks>
        /// You may add OData syntax to control the query outcome:
        /// <code>
        /// {server}/documents/historytypes/word?$select=id,name
        /// </code>
        /// </remarks>
        [Route(@"api/documents/historytypes/{name}")]
        [ResponseType(typeof(IEnumerable<ActivityType>))]
        [SwaggerResponse(HttpStatusCode.OK,
            "OK indicates that the request succeeded and that the requested information is in the response.",
            typeof(IEnumerable<ActivityType>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetLibraryDocumentHistoryTypeByName(string name)
        {
            // Whitespace-only names are rejected with 400 before any lookup.
            if (string.IsNullOrWhiteSpace(name)) return BadRequest();

            var results = Service.GetLibraryDocumentHistoryType(User.Framework, User.Instance.Mappers, name);

            // A null result from the library document lookup becomes 404, and anything else is
            // returned with 200.
            return results == null ? (IHttpActionResult) NotFound() : Ok(results);
        }

        #endregion
    }
}
