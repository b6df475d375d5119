namespace act.web.api.Controllers
{
    using System.Net;
    using System.Web.Http;
    using System.Web.Http.Description;
    using Attributes;
    using log4net;
    using models.Calendar;
    using models.Utilities;
    using Security;
    using Services;
    using Swashbuckle.Swagger.Annotations;
    using Microsoft.AspNet.OData.Query;

    /// <summary>
    /// Resource for calendar schedules.
    /// </summary>
    public class CalendarController : BaseActAPIController
    {
        #region Properties

        /// <summary>
        /// Injected through the constructor. Every action passes User.Framework to it.
        /// </summary>
        private ICalendarService Service { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarController" /> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="logger">The logger.</param>
        public CalendarController(ICalendarService service, ILog logger) : base(logger) { Service = service; }
        #endregion

        #region Http Methods

        /// <summary>
        /// Gets the schedules based on the given date parameters.
        /// </summary>
        /// <param name="options">The options parameters.</param>
        /// <returns>The succeeded actions.</returns>
        [SwaggerResponse(HttpStatusCode.OK,
          "OK indicates that the request succeeded and that the requested information is in the response.",
          typeof(Schedule)
        )]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
          "Unauthorized indicates that the requested resource requires authentication. " +
          "The WWW-Authenticate header contains the details of how to perform the authentication."
        )]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
          "Unexpected error."
        )]
        [Paginated("get:calendar")]
        [Route("api/calendar", Name = "get:calendar")]
        [ResponseType(typeof(Schedule))]
        public IHttpActionResult Get(ODataQueryOptions<Schedule> options)
        {
            // The OData query options are handed to the service untouched, together with
            // User.Instance.Mappers. There is no null check, so whatever the service returns, even
            // null, is sent as 200.
            var result = Service.GetScheduleByRange(User.Framework, User.Instance.Mappers, options);

            return Ok(result);
        }

        /// <summary>
        /// Gets a user calendar settings.
        /// </summary>
        /// <returns>The resulting http action.</returns>
        [SwaggerResponse(HttpStatusCode.OK,
          "OK indicates that the request succeeded and that the requested information is in the response.",
          typeof(CalendarPreferences)
        )]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
          "Unauthorized indicates that the requested resource requires authentication. " +
          "The WWW-Authenticate header contains the details of how to perform the authentication."
        )]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
          "Unexpected error."
        )]
        [Route("api/calendar/preferences")]
        [ResponseType(typeof(CalendarPreferences))]
        public IHttpActionResult GetPreferences()
        {
            // Preferences are read for the signed-in user's ID. A null result is still sent as
            // 200, because this action has no 404 path.
            var result = Service.GetCalendarPreferences(User.Instance.ID, User.Framework);

            return Ok(result);
        }
        /// <summary>
        /// Create or update the preference.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>The resulting http action.</returns>
        [SwaggerResponse(HttpStatusCode.OK,
          "OK indicates that the request succeeded and that the requested information is in the response.",
          typeof(CalendarPreferences)
        )]
        [SwaggerResponse(HttpStatusCode.BadRequest,
          "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other " +
          "error is applicable, or if the exact error is unknown or does not have its own error code."
        )]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
          "Unauthorized indicates that the requested resource requires authentication. " +
          "The WWW-Authenticate header contains the details of how to perform the authentication."
        )]
        [SwaggerResponse(HttpStatusCode.NotFound,
          "NotFound indicates that the requested resource does not exist on the server."
        )]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
          "Unexpected error."
        )]
        [Route("api/calendar/preferences")]
        [ResponseType(typeof(CalendarPreferences))]
        public IHttpActionResult PostPreference(CalendarPreferences settings)
        {
            // A missing or unreadable body binds to null and is rejected with 400 before the
            // service call.
            if (settings == null)
                return BadRequest("No preference was provided to be inserted or modified.");

            // POST and PUT share this call, so both of them create or modify; the HTTP verb does
            // not choose between insert and update. A null result becomes 404.
            var result = Service.CreateOrModifyCalendarPreferences(settings, User.Framework);

            if (result == null)
                return NotFound();

            return Ok(result);
        }
        /// <summary>
        /// Create or update the preference.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>The resulting http action.</returns>
        [SwaggerResponse(HttpStatusCode.OK,
          "OK indicates that the request succeeded and that the requested information is in the response.",
          typeof(CalendarPreferences)
        )]
        [SwaggerResponse(HttpStatusCode.BadRequest,
          "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other " +
          "error is applicable, or if the exact error is unknown or does not have its own error code."
        )]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
          "Unauthorized indicates that the requested resource requires authentication. " +
          "The WWW-Authenticate header contains the details of how to perform the authentication."
        )]
        [SwaggerResponse(HttpStatusCode.NotFound,
          "NotFound indicates that the requested resource does not exist on the server."
        )]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
          "Unexpected error."
        )]
        [Route("api/calendar/preferences")]
        [ResponseType(typeof(CalendarPreferences))]
        public IHttpActionResult PutPreference(CalendarPreferences settings)
        {
            if (settings == null)
                return BadRequest("No preference was provided to be inserted or modified.");

            // Same handling as PostPreference. Keep the two actions in step, since both serve the
            // same route.
            var result = Service.CreateOrModifyCalendarPreferences(settings, User.Framework);

            if (result == null)
                return NotFound();

            return Ok(result);
        }
        #endregion
    }
}
