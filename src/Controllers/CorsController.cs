using act.web.api.Attributes;
using act.web.api.Models;
using act.web.api.models;
using act.web.api.models.Utilities;
using act.web.api.Services;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using AutoMapper;
using log4net;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web;
using Swashbuckle.Swagger.Annotations;
using System.Linq.Expressions;
using System.Net;

namespace act.web.api.Controllers
{
  /// <summary>
  /// Manages the allowed-origins setting stored under the "EnabledCorsOrigins" key. All four
  /// actions read that key as one comma-separated string, and the two that change it write it back
  /// the same way.
  /// </summary>
  public class CorsController : BaseActAPIController
  {
    private IConfigurationService Service { get; set; }

    public CorsController(IConfigurationService service, ILog logger)
      : base(logger)
    {
      Service = service;
    }

    /// <summary>
    /// The GetAllowedCors method is used to retrieve the origins which are allowed for CORS requests.
    /// </summary>
    /// <returns>A list of domains which are supported in the CORS appsetting.</returns>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(string))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [System.Web.Http.Description.ResponseType(typeof(String))]
    public IHttpActionResult GetAllowedCors()
    {
      // The origins come back as one comma-separated string, not as an array.
      return Ok(Service.GetValue("EnabledCorsOrigins", ConfigOperations.SplitUnique, ","));
    }

    /// <summary>
    /// The GetAllowedCors method is used to check if a specific host is a CORS allowed origin.
    /// </summary>
    /// <param name="id">The host to check.</param>
    /// <returns>HTTP status indicator and the host when it is an allowed origin.</returns>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(string))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [System.Web.Http.Description.ResponseType(typeof(String))]
    public IHttpActionResult GetAllowedCors(string id)
    {
      // This is the same case-insensitive test that add and remove use, so all three endpoints
      // agree on what counts as present.
      if (Service.GetValue("EnabledCorsOrigins", ConfigOperations.SplitUnique, ",").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Any(o => o.ToLower() == id.ToLower()))
      {
        return Ok(id);
      }

      return NotFound();
    }

    /// <summary>
    /// This method adds a host to the CORS allowed origins.
    /// </summary>
    /// <returns>The updated list of allowed origins</returns>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(string))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [RestrictedOnCloudDeployment]
    [System.Web.Http.Description.ResponseType(typeof(String))]
    public IHttpActionResult PutAllowedCorsOrigin(string id)
    {
      var value = Service.GetValue("EnabledCorsOrigins", ConfigOperations.SplitUnique, ",");
      // Empty entries are dropped, so a stored "a.com,,b.com" yields two origins. Any later write
      // joins the list without the empty slot.
      var item = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

      // Origins are compared without regard to case. Adding "Example.com" when "example.com" is
      // already stored writes nothing and returns 200 with the current list. Only an origin not
      // already present is written and answered with 201.
      if (item.All(o => o.ToLower() != id.ToLower()))
      {
        item.Add(id);
        // The origin is appended exactly as the caller spelled it. The 201 body is whatever
        // SetValue returns.
        return CreatedContent("DefaultApi", new { id }, Service.SetValue("EnabledCorsOrigins", string.Join(",", item), ConfigOperations.SplitUnique, ","));
      }

      return Ok(value);
    }

    [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [SwaggerResponseRemoveDefaults]
    [RestrictedOnCloudDeployment]
    public IHttpActionResult DeleteAllowedCorsOrigin(string id)
    {
      var list = Service.GetValue("EnabledCorsOrigins", ConfigOperations.SplitUnique, ",").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
      // The lookup ignores case, but the stored spelling is what gets removed. Deleting
      // "EXAMPLE.com" therefore removes a stored "example.com".
      var item = list.FirstOrDefault(o => o.ToLower() == id.ToLower());
      if (!string.IsNullOrEmpty(item))
      {
        list.Remove(item);
        Service.SetValue("EnabledCorsOrigins", string.Join(",", list), ConfigOperations.SplitUnique, ",");

        return NoContent();
      }

      return NotFound();
    }
  }
}
