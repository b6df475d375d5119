using log4net;
using System.Collections.Generic;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger.Annotations;
using act.web.api.models.Database;
using act.web.api.models.Utilities;
using act.web.api.Services;
using System;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Currency, licence and version lookups. Every action except GetVersion passes the signed-in
    /// user's Framework to the service.
    /// </summary>
    public class SystemController : BaseActAPIController
    {
        private ISystemService Service { get; set; }

        public SystemController(ISystemService service, ILog logger) : base(logger)
        {
            Service = service;
        }

        /// <summary>
        /// Let's you retieve all configured currencies.
        /// </summary>
        /// <returns>List of currencies.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Currency>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/multilanguage/currencies", Name = "get:multilanguage:currencies"), ResponseType(typeof(IEnumerable<Currency>))]
        public IHttpActionResult GetMultilanguageCurrencies()
        {
            // Unlike the single-currency route, the result is returned as is, with no null check.
            var result = Service.GetMultilanguageCurrencies(User.Framework);

            return Ok(result);
        }

        /// <summary>
        /// Let's you retieve the configured currencies for the source, such as English/USD.
        /// </summary>
        /// <returns>Currency information.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Currency))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/multilanguage/currencies/current", Name = "get:multilanguage:currency"), ResponseType(typeof(Currency))]
        public IHttpActionResult GetMultilanguageCurrency()
        {
            var currency = Service.GetMultilanguageCurrency(User.Framework);

            // A null currency maps to 404 rather than a 200 with an empty body.
            if (currency == null) return NotFound();

            return Ok(currency);
        }

        /// <summary>
        /// DEPRECATED; please use api/multilanguage/currencies/current".  Let's you retieve the configured currencies for the source, such as English/USD. 
        /// </summary>
        /// <returns>Currency information.</returns>
        /// <filterpriority>0</filterpriority>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Currency))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Obsolete("This endpoint has been deprecated.  Please use 'api/multilanguage/currencies/current' instead")]
        [Route("api/multilanguage/currency", Name = "get:multilanguage:currency:dep"), ResponseType(typeof(Currency))]
        public IHttpActionResult GetMultilanguageCurrencyDeprecated()
        {
            // Delegates to the current route so both URLs behave the same, including the 404.
            // Obsolete also makes the compiler warn any code that calls this method directly.
            return this.GetMultilanguageCurrency();
        }

        /// <summary>
        /// Retrieves the serial number associated with an account.
        /// </summary>
        /// <returns>License information.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(LicenseInfo))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/registration", Name = "get:registration"), ResponseType(typeof(LicenseInfo))]
        public IHttpActionResult GetSerialNumber()
        {
            var license = Service.GetSerialNumber(User.Framework);

            // A null licence maps to 404 rather than a 200 with an empty body.
            if (license == null) return NotFound();

            return Ok(license);
        }

        /// <summary>
        /// Obtains the version of the Web API Service.
        /// </summary>
        /// <remarks>
        /// Obtains the version of the Web API Service.
        /// </remarks>
        [OverrideAuthentication]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/system", Name = "get:version"), ResponseType(typeof(SystemInfo))]
        public IHttpActionResult GetVersion()
        {
            // Clearing Accept drops the caller's format preference, so content negotiation falls
            // back to the configured formatter order and the version always comes back in the
            // server's default format.
            Request.Headers.Accept.Clear();

            // OverrideAuthentication removes the authentication filters for this action, so
            // anonymous callers get an answer; nothing here reads User, which would not hold a
            // signed-in identity.
            var version = Service.GetVersionInfo();

            return Ok(version);
        }
    }
}
