namespace act.web.api.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Web.Http;
    using System.Web.Http.Description;
    using Swashbuckle.Swagger.Annotations;
    using Microsoft.AspNet.OData.Query;
    using models.Geographics;
    using log4net;
    using Services;

    /// <summary>
    /// Phone-number country and mask endpoints, plus contact counts by location. No action carries
    /// an explicit verb attribute, so Web API takes the HTTP verb from the method name prefix.
    /// Renaming a method changes which verb it answers.
    /// </summary>
    public class GeographicsController : BaseActAPIController
    {
        #region Fields
        private readonly IGeographicService service;
        private readonly IAnalyticService analyticService;
        #endregion Fields
        #region Ctor
        public GeographicsController(IGeographicService geographicService, IAnalyticService analyticService, ILog logger) : base(logger) 
        {
            this.service = geographicService;
            this.analyticService = analyticService;
        }
        #endregion Ctor
        #region Methods
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Country>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Country>))]
        [Route("api/geographics/phonenumber/countries")]
        public IHttpActionResult GetCountries(ODataQueryOptions<Country> options)
        {
            // Results are scoped by the caller's framework and mappers. The OData options are
            // handed to the service rather than applied here.
            var results = service.GetCountries(User.Framework, User.Instance.Mappers, options);
            return Ok(results);
        }


        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Mask))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Mask))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/geographics/phonenumber/masks/{country}")]
        public IHttpActionResult GetDefaultMask(string country)
        {
            var mask = service.GetDefaultMask(country, User.Framework, User.Instance.Mappers);
            if (mask == null)
                return NotFound();
            return Ok(mask);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Mask>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Mask>))]
        [Route("api/geographics/phonenumber/masks")]
        public IHttpActionResult GetPhoneFormats(ODataQueryOptions<Mask> options, bool refresh = false)
        {
            // refresh is false when the query string omits it, and it is passed straight through
            // to the service.
            var results = service.GetMasks(User.Framework, User.Instance.Mappers, options, refresh);
            return Ok(results);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/geographics/phonenumber/masks/{id}")]
        public IHttpActionResult DeletePhoneMask(Guid id)
        {
            // An empty Guid is answered 400 and never reaches the service.
            if (id == Guid.Empty)
                return BadRequest();

            // The service gives three outcomes. Null means no mask has this id. False means the
            // mask exists but is the default and is kept. True means it was deleted.
            var isSuccessful = service.DeleteMask(id, User.Framework);
            if (isSuccessful == null)
                return NotFound();

            if (!isSuccessful.Value)
                return BadRequest("Can't delete the default mask.");

            // A successful delete answers 204 with no body.
            return NoContent();
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Mask))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Mask))]
        [Route("api/geographics/phonenumber/default-masks/{id}")]
        public IHttpActionResult PutDefaultPhoneMask(Guid id)
        {
            if (id == Guid.Empty)
                return BadRequest();

            var mask = service.SetDefaultMask(id, User.Framework, User.Instance.Mappers);
            // A returned mask with a different id is treated like no mask. The caller only gets
            // 200 when the requested mask is the one that came back as the default.
            if ((mask == null) || (mask.ID != id))
                return NotFound();

            return Ok(mask);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ContactCountByLocation>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<ContactCountByLocation>))]
        [Route("api/geographics/contact-geolocation")]
        public IHttpActionResult GetContactGeolocations()
        {
            // There are no OData options on this route, so everything the analytic service returns
            // is sent.
            return Ok(analyticService.GetContactGeoLocations(User.Framework));
        }
        #endregion
    }
}
