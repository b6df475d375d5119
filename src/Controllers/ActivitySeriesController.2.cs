using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.AspNet.OData.Query;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping.Extensions.OData;
using Swashbuckle.Swagger.Annotations;
using act.web.api.Attributes;
using log4net;
using act.web.api.models.Activities;
using act.web.api.models.Utilities;
using act.web.api.Services;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Activity Series resource controller
    /// </summary>
    public class ActivitySeriesController : BaseActAPIController
    {
        /// <summary>
        /// Activity Series resource controller constructor
        /// </summary>
        /// <param name="service">Insance of the activity service</param>
        /// <param name="logger">Instance of a logger</param>
        public ActivitySeriesController(IActivityService service, ILog logger) : base(logger) => this.Service = service;

        /// <summary>
        /// Gets or sets the activity service
        /// </summary>
        protected IActivityService Service { get; private set; }

        /// <summary>
        /// deleted a requested activity
        /// </summary>
        /// <param name="id">A unique system generated identifier for the requested activity, this is the same identifier that 
        /// was returned when the activity was successfully created.</param>
        /// <returns>An HTTP status code</returns>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(IHttpActionResult), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Obsolete("This endpoint has been deprecated.  Please use Tasks Controller methods instead")]
        public IHttpActionResult DeleteDeprecated(Guid id)
        {
            // An empty identifier is rejected before the service is called, so the service never
            // receives Guid.Empty.
            if (id == Guid.Empty) return this.BadRequest();
            // The service reports success as a bool, and false is the only signal that nothing was
            // deleted.
            bool deleted = this.Service.DeleteRecurringTasks(id, this.User.Framework, this.User.Instance.Mappers);
            // A false result means no series was removed, and it is reported to the caller as 404
            // rather than as an error.
            if (!deleted) return this.NotFound();
            // A successful delete returns 204 with no body, because the series no longer exists to
            // be returned.
            return this.NoContent();
        }

        /// <summary>
        /// gets the requested activity series
        /// </summary>
        /// <param name="id">The unique identifier of the activity series record requested</param>
        /// <param name="format">An optional parameter that specifies the format of the detail to be retrived; all, basic</param>
        /// <returns>An activity recurring record for the requested identifier along with an HTTP status code.  This method can
        /// also short-circuit the response by returning the appropriate response code to the caller.</returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ActivitySeries), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [ResponseType(typeof(ActivitySeries))]
        [Obsolete("This endpoint has been deprecated.  Please use Tasks Controller methods instead")]
        public IHttpActionResult GetDeprecated(Guid id, DetailFormats format = DetailFormats.All)
        {
            // An empty identifier is treated as a malformed request, not as a lookup that found
            // nothing.
            if (id == Guid.Empty) return this.BadRequest();
            ActivitySeries resource = this.Service.GetSeries(id, format, this.User.Framework, this.User.Instance.Mappers);
            // The service can signal "not found" either by returning null or by returning a record
            // whose ID is empty, so both cases map to 404.
            if (resource == null || resource.ID == Guid.Empty) return this.NotFound();
            return this.Ok(resource);
        }

        /// <summary>
        /// gets requested activity recurring records
        /// </summary>
        /// <remarks>
        /// Responsible for returning one or more activity recurring records that match one or more filters. When complex query stirngs are used, then this service shoul be called
        /// using an HTTP post request rather than an HTTP get request.
        /// 
        /// ODATA compliant parameters for filtering, ordering, and selecting specific fields are fully supported and should be used when you wish to return a subset of fields.
        /// 
        /// When an ordering parameter is specified then the results be be sorted accordingly.
        ///
        /// Support for paging is provided when the page[] paramater is one ofthe queury string arguments.  The total number of pages as well 
        /// as resources, will be returned with the response; see act-resource-pages and act-resource-totals
        /// 
        /// security:
        /// You must have a valid token with the following claims to successfully call this endpoint: none
        /// </remarks>
        /// <param name="format">An optional query string parameter that specifies the format of the detail to be retrived; all, basic</param>
        /// <param name="options">An optional query string parameter used to return a subset of fields. When absent then all fields are returned. For a list of supported parameters and
        /// an explanation on how to form OData query parameters see Act.SDK.Mapping.Converters.SupportedQueryForms.  The results can be paged if requested.  When paging is not requested then
        /// then the defaults are applied.</param>
        /// <returns>An response containing a collection of activity recurring records that match the supplied criteria along with a standard
        /// status code set by the underlining framework.  The results will also contain any error information that was provided by the service
        /// when the service failed to process the request.</returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<ActivitySeries>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Paginated("DefaultApi")]
        [ResponseType(typeof(IEnumerable<ActivitySeries>))]
        [Obsolete("This endpoint has been deprecated.  Please use Tasks Controller methods instead")]
        public IHttpActionResult GetDeprecated(DetailFormats format = DetailFormats.All, ODataQueryOptions<ActivitySeries> options = null)
        {
            // The same Pagination instance must be handed to GetSeries before PaginationContent
            // reads its Pages and Count. Whatever the service records there is what ends up in the
            // response headers.
            var pagination = new Pagination();
            // When the caller sends no OData query, options keeps its default of null and the
            // service receives null. AsQueryable adapts the result to the IQueryable that
            // PaginationContent expects.
            var results = this.Service.GetSeries(format, this.User.Framework, this.User.Instance.Mappers, options, pagination).AsQueryable();
            // Page and total headers are written here, and the list is returned with 200.
            return this.PaginationContent<ActivitySeries>(results, pagination);
        }

        /// <summary>
        /// Responsible for updating a single activity series record and for setting the status of such activity series record.  Note
        /// that new child recurring activity (AKA Tasks) are not inserted immediately, and will instead be inserted
        /// when this service updates a single instance of one of the child recurring (AKA Task) records.  Recurring (AKA Task) updates
        /// are also silent updates so the audit logs of the child recurring (AKA Task)  record updates are not present.
        /// </summary>
        /// <remarks>
        /// By design there is no opportunity to modify any generated recurring (AKA Task)  child records when updating a 
        /// an activity recurring records.
        /// 
        /// security:
        /// You must have a valid token with the following claims to successfully call this endpoint: none
        /// </remarks>
        /// <param name="id">A unique system generated identifier for the activity series being updated.  This is the same
        /// idnetifier that was returned when the activity series record was successfully created.</param>
        /// <param name="series">An implementation of the ActivitySeries interface</param>
        /// <param name="format">When requesting the model in a specific format, such as with a custom field name, then use this parameter</param>
        /// <returns>An HTTP status code</returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ActivitySeries), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [ResponseType(typeof(ActivitySeries))]
        [HttpPatch, Obsolete("This endpoint has been deprecated.  Please use Tasks Controller methods instead")]
        public IHttpActionResult PatchDeprecated(Guid id, ActivitySeries series, DetailFormats format = DetailFormats.All)
        {
            // The route id and the body ID must both be non-empty and equal. A null body, an empty
            // id, or a mismatch such as route id A with body ID B all return 400 before anything
            // is changed.
            if (series == null || id == Guid.Empty || id != series.ID) return this.BadRequest();
            // The literal true is the only argument that differs from PutDeprecated, which passes
            // false. It is what distinguishes a patch from a full update in the service call.
            ActivitySeries resource = this.Service.Update(series, format:format, true, this.User.Framework, this.User.Instance.Mappers);
            // A null result or a result with an empty ID means the series to update was not found.
            if (resource == null || resource.ID == Guid.Empty) return this.NotFound();
            return this.Ok(resource);
        }

        /// <summary>
        /// Responsible for inserting a new actiivty series record along with any new detail and/or link records regarding the activity series along 
        /// with creating recurring child records in the legacy task repository.
        /// </summary>
        /// <remarks>
        /// security:
        /// You must have a valid token with the following claims to successfully call this endpoint: none
        /// </remarks>
        /// <param name="series">An implementation of the ActivitySeries model interface; an empty model is ignored and results in a bad
        /// request returned from this method.</param>
        ///<param name="format">When requesting the model in a specific format, such as with a custom field name, then use this parameter
        ///</param>
        /// <returns>An HTTP status code</returns>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(ActivitySeries), Description = "Created indicates that the request resulted in a new resource created before the response was sent.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [ResponseType(typeof(ActivitySeries))]
        [Obsolete("This endpoint has been deprecated.  Please use Tasks Controller methods instead")]
        public IHttpActionResult PostDeprecated(ActivitySeries series, DetailFormats format = DetailFormats.All)
        {
            // A new series must arrive without an identifier, and any non-empty ID in the body is
            // rejected. The identifier used for the Location link comes from the record Create
            // returns.
            if (series == null || series.ID != default(Guid)) return this.BadRequest();
            var resource = this.Service.Create(series, null, format, this.User.Framework, this.User.Instance.Mappers);
            // If Create returns no record, or a record without an identifier, the response is 404
            // and no Location link is built.
            if (resource == null || resource.ID == default(Guid)) return this.NotFound();
            // The Location link points at the "DefaultApi" route with the new ID. It goes through
            // the gateway address when GatewayDomainURL is configured.
            return this.CreatedContent("DefaultApi", new { id = resource.ID }, resource);
        }

        /// <summary>
        /// Responsible for updating a single activity records and the series identifier if returned is in the payload sent in the request.
        /// </summary>
        /// <remarks>
        /// security:
        /// You must have a valid token with the following claims to successfully call this endpoint: none
        /// </remarks>
        /// <param name="id">A unique system generated identifier for the activity series being updated.  This is the same
        /// idnetifier that was returned when the activity series record was successfully created.</param>
        /// <param name="format">An optional query string parameter that specifies the format of the detail to be retrived; all, basic</param>
        /// <param name="series">An implementation of the ActivitySeries interface</param>
        /// <returns>An HTTP status code</returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ActivitySeries), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [ResponseType(typeof(ActivitySeries))]
        [Obsolete("This endpoint has been deprecated.  Please use Tasks Controller methods instead")]
        public IHttpActionResult PutDeprecated(Guid id, ActivitySeries series, DetailFormats format = DetailFormats.All)
        {
            // PUT applies the same rules as PATCH: a non-null body and a non-empty route id that
            // matches the body ID.
            if (series == null || id == Guid.Empty || id != series.ID) return this.BadRequest();
            // false marks this as a full update, as opposed to the true passed by PatchDeprecated.
            ActivitySeries resource = this.Service.Update(series, format:format, false, this.User.Framework, this.User.Instance.Mappers);
            // A null result or a result with an empty ID means the series to update was not found.
            if (resource == null || resource.ID == Guid.Empty) return this.NotFound();
            return this.Ok(resource);
        }     
    }
}
