namespace act.web.api.Controllers
{
    using System.Web.Http;
    using Swashbuckle.Swagger.Annotations;
    using System.Net;
    using Attributes;
    using Security;
    using Services;
    using System.Web.Http.Description;
    using log4net;

    /// <summary>
    /// Resource for analytic configurations.
    /// </summary>
    public class ConfigurationsController : BaseActAPIController
    {
        #region Properties

        /// <summary>
        /// Injected through the constructor. Every action passes User.Framework to it, and the
        /// deletes and the pipeline save also pass User.Instance.ID.
        /// </summary>
        private IAnalyticService Service { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationsController" /> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="logger">The logger.</param>
        public ConfigurationsController(IAnalyticService service, ILog logger) : base(logger) { Service = service; }
        #endregion

        #region Http Methods

        /// <summary>
        /// Deletes the insight view definitions.
        /// </summary>
        /// <returns>The resulting http action.</returns>
        [SwaggerResponse(HttpStatusCode.NoContent,
          "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", 
          typeof(IHttpActionResult)
        )]
        [SwaggerResponse(HttpStatusCode.BadRequest,
          "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other " +
          "error is applicable, or if the exact error is unknown or does not have its own error code."
        )]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
          "Unauthorized indicates that the requested resource requires authentication. " +
          "The WWW-Authenticate header contains the details of how to perform the authentication."
        )]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
          "Unexpected error."
        )]
        [Route("api/analytics/definitions/insight-views")]
        public IHttpActionResult DeleteAnalyticConfigurationInsightViewDefinitions()
        {
            // The user ID comes from User.Instance rather than from the request, so only the
            // signed-in user's insight view definitions are deleted. A false result from the
            // service becomes 400; this action has no 404 path.
            if (Service.DeleteInsightViewDefinitions(User.Instance.ID, User.Framework) == true)
            {
                // The 204 body is empty, so clients should not expect the deleted definitions
                // back.
                return NoContent();
            }
            return BadRequest();
        }
        /// <summary>
        /// Deletes MyAct view configuration.
        /// </summary>
        /// <returns>The resulting http action.</returns>
        [SwaggerResponse(HttpStatusCode.NoContent,
          "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.",
          typeof(IHttpActionResult)
        )]
        [SwaggerResponse(HttpStatusCode.BadRequest,
          "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other " +
          "error is applicable, or if the exact error is unknown or does not have its own error code."
        )]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
          "Unauthorized indicates that the requested resource requires authentication. " +
          "The WWW-Authenticate header contains the details of how to perform the authentication."
        )]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
          "Unexpected error."
        )]
        [Route("api/analytics/definitions/myact-views")]
        public IHttpActionResult DeleteAnalyticConfigurationMyActViewDefinitions()
        {
            // Same contract as the insight delete: it is scoped to User.Instance.ID, and a false
            // result from the service becomes 400.
            if (Service.DeleteMyActViewDefinitions(User.Instance.ID, User.Framework) == true)
            {
                return NoContent();
            }
            return BadRequest();
        }
        /// <summary>
        /// Gets insight views configuration.
        /// </summary>
        /// <returns>An kpi view analytic views configurations.</returns>
        [SwaggerResponse(HttpStatusCode.OK,
          "OK indicates that the request succeeded and that the requested information is in the response.",
          typeof(act.web.api.models.Configuration.ConfigurationDefinition)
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
        [Route("api/analytics/definitions/insight-views")]
        [ResponseType(typeof(act.web.api.models.Configuration.ConfigurationDefinition))]
        public IHttpActionResult GetAnalyticConfigurationInsightViewDefinitions()
        {
            // Only User.Framework is passed, so the service decides from that context whose
            // definitions come back. Only a null result becomes 404; an empty container is still
            // returned as 200.
            var container = Service.GetInsightViewDefinitions(User.Framework);

            if (container == null)
                return NotFound();

            return Ok(container);
        }
        /// <summary>
        /// Gets kpi view configuration.
        /// </summary>
        /// <param name="name">The Name of the KPI cube eg; OpportunityCube.</param>
        /// <returns>An kpi view analytic views configurations.</returns>
        [SwaggerResponse(HttpStatusCode.OK,
          "OK indicates that the request succeeded and that the requested information is in the response.",
          typeof(act.web.api.models.Configuration.ConfigurationDefinition)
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
        [Route("api/analytics/definitions/kpi-views/{name}")]
        [ResponseType(typeof(act.web.api.models.Configuration.ConfigurationDefinition))]
        public IHttpActionResult GetAnalyticConfigurationKpiViewDefinitions(string name)
        {
            // A whitespace-only segment such as "%20" can still bind here, so it is rejected with
            // 400 before the service is called.
            if (string.IsNullOrWhiteSpace(name))
                return BadRequest("Invalid kpi view.");

            // The cube name is forwarded unchanged (the documented example is OpportunityCube).
            // Whatever name the service answers with null becomes 404.
            var container = Service.GetKpiViewDefinitions(name, User.Framework);

            if (container == null)
                return NotFound();

            return Ok(container);
        }
        /// <summary>
        /// Gets MyAct view configuration.
        /// </summary>
        /// <returns>An kpi view analytic views configurations.</returns>
        [SwaggerResponse(HttpStatusCode.OK,
          "OK indicates that the request succeeded and that the requested information is in the response.",
          typeof(act.web.api.models.Configuration.ConfigurationDefinition)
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
        [Route("api/analytics/definitions/myact-views")]
        [ResponseType(typeof(act.web.api.models.Configuration.ConfigurationDefinition))]
        public IHttpActionResult GetAnalyticConfigurationMyActViewDefinitions()
        {
            // Same shape as the insight read: scoped by User.Framework only. Null becomes 404, and
            // anything else is returned as 200.
            var container = Service.GetMyActViewDefinitions(User.Framework);

            if (container == null)
                return NotFound();

            return Ok(container);
        }
        /// <summary>
        /// Gets opportunity pipeline view profile settings.
        /// </summary>
        /// <returns>An pipeline profile view analytic views configurations.</returns>
        [SwaggerResponse(HttpStatusCode.OK,
          "OK indicates that the request succeeded and that the requested information is in the response.",
          typeof(act.web.api.models.Users.OpportunityPipelineViewSettings)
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
        [Route("api/analytics/settings/opportunity-pipeline")]
        [ResponseType(typeof(act.web.api.models.Users.OpportunityPipelineViewSettings))]
        public IHttpActionResult GetAnalyticConfigurationOpportunityPipelineViewSettings()
        {
            // Only a null result becomes 404. The payload type is OpportunityPipelineViewSettings,
            // not ConfigurationDefinition.
            var settings = Service.GetOpportunityPipelineViewSettings(User.Framework);

            if (settings == null)
                return NotFound();


            return Ok(settings);
        }

        /// <summary>
        /// Saves the insight view definitions.
        /// </summary>
        /// <param name="definition">The definition.</param>
        /// <returns>The resulting http action.</returns>
        /// <exception cref="act.web.api.Security.ForbiddenException">
        /// ExceptionCode.ForbiddenUserAccessNotAllowed
        /// or
        /// Permission denied.
        /// </exception>
        [SwaggerResponse(HttpStatusCode.NoContent,
          "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", 
          typeof(IHttpActionResult)
        )]
        [SwaggerResponse(HttpStatusCode.BadRequest,
          "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other " +
          "error is applicable, or if the exact error is unknown or does not have its own error code."
        )]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
          "Unauthorized indicates that the requested resource requires authentication. " +
          "The WWW-Authenticate header contains the details of how to perform the authentication."
        )]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
          "Unexpected error."
        )]
        [Route("api/analytics/definitions/insight-views")]
        public IHttpActionResult PutAnalyticConfigurationInsightViewDefinitions(act.web.api.models.Configuration.ConfigurationDefinition definition)
        {
            // This null check must stay first, because the UserId comparison below dereferences
            // definition.
            if (definition == null)
                return BadRequest();

            // The body carries its own UserId, and it must match the signed-in user. Both IDs are
            // compared as strings ignoring case, so the check does not depend on how either value
            // formats letters. A mismatch throws ForbiddenException instead of returning a result,
            // so the status sent is whatever the exception handling maps it to.
            if(definition.UserId.ToString().Equals(User.Instance.ID.ToString(), 
                System.StringComparison.OrdinalIgnoreCase) == false)
              throw new ForbiddenException(ExceptionCode.ForbiddenUserAccessNotAllowed, "Permission denied.");

            // Ownership is checked before content. A body for another user is therefore refused
            // even when its Definition is empty.
            if (string.IsNullOrWhiteSpace(definition.Definition))
                return BadRequest("Must supply the analytic view configuration definitions.");

            // The whole definition goes to the service, including the UserId checked above. A
            // false result becomes 400.
            if(Service.UpdateInsightViewDefinitions(definition, User.Framework) == true)
              return NoContent();

            return BadRequest();
        }
        /// <summary>
        /// Saves kpi view definitions.
        /// </summary>
        /// <param name="name">The name of the cube eg; OpportunityCube.</param>
        /// <param name="container">The configuration container.</param>
        /// <returns>The resulting http action.</returns>
        /// <exception cref="act.web.api.Security.ForbiddenException">
        /// ExceptionCode.ForbiddenUserAccessNotAllowed
        /// or
        /// Permission denied.
        /// </exception>
        [SwaggerResponse(HttpStatusCode.NoContent,
          "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.",
          typeof(IHttpActionResult)
        )]
        [SwaggerResponse(HttpStatusCode.BadRequest,
          "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other " +
          "error is applicable, or if the exact error is unknown or does not have its own error code."
        )]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
          "Unauthorized indicates that the requested resource requires authentication. " +
          "The WWW-Authenticate header contains the details of how to perform the authentication."
        )]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
          "Unexpected error."
        )]
        [Route("api/analytics/definitions/kpi-views/{name}")]
        public IHttpActionResult PutAnalyticConfigurationKpiViewDefinitions(string name, act.web.api.models.Configuration.ConfigurationDefinition container)
        {
            // A blank route name and a missing body both give a bare 400 with no message, unlike
            // the empty-definition case below.
            if (string.IsNullOrWhiteSpace(name) == true || container == null)
                return BadRequest();

            // Same ownership rule as the insight save. It runs only after the null check because
            // it dereferences container.
            if(container.UserId.ToString().Equals(User.Instance.ID.ToString(), 
                System.StringComparison.OrdinalIgnoreCase) == false)
              throw new ForbiddenException(ExceptionCode.ForbiddenUserAccessNotAllowed, "Permission denied.");

            // Checked after ownership, so a foreign UserId is refused before the definition is
            // examined.
            if (string.IsNullOrWhiteSpace(container.Definition))
                return BadRequest("Must supply the analytic configuration definition for the kpi.");

            // The route name, not anything in the body, selects which KPI container is updated. A
            // false result becomes 400.
            if(Service.UpdateKpiContainerConfiguration(name, container, User.Framework) == true)
              return NoContent();

            return BadRequest();
        }
        /// <summary>
        /// Saves the MyAct view definitions.
        /// </summary>
        /// <param name="definition">The definition.</param>
        /// <returns>The resulting http action.</returns>
        /// <exception cref="act.web.api.Security.ForbiddenException">
        /// ExceptionCode.ForbiddenUserAccessNotAllowed
        /// or
        /// Permission denied.
        /// </exception>
        [SwaggerResponse(HttpStatusCode.NoContent,
          "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.",
          typeof(IHttpActionResult)
        )]
        [SwaggerResponse(HttpStatusCode.BadRequest,
          "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other " +
          "error is applicable, or if the exact error is unknown or does not have its own error code."
        )]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
          "Unauthorized indicates that the requested resource requires authentication. " +
          "The WWW-Authenticate header contains the details of how to perform the authentication."
        )]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
          "Unexpected error."
        )]
        [Route("api/analytics/definitions/myact-views")]
        public IHttpActionResult PutAnalyticConfigurationMyActViewDefinitions(act.web.api.models.Configuration.ConfigurationDefinition definition)
        {
            if (definition == null)
                return BadRequest();

            // Same ownership rule as the other saves. It must follow the null check because it
            // dereferences definition.
            if (definition.UserId.ToString().Equals(User.Instance.ID.ToString(),
                System.StringComparison.OrdinalIgnoreCase) == false)
                throw new ForbiddenException(ExceptionCode.ForbiddenUserAccessNotAllowed, "Permission denied.");

            if (string.IsNullOrWhiteSpace(definition.Definition))
                return BadRequest("Must supply the analytic view configuration definitions.");

            // The whole definition, with its checked UserId, is passed on. A false result becomes
            // 400.
            if (Service.UpdateMyActViewDefinitions(definition, User.Framework) == true)
                return NoContent();

            return BadRequest();
        }
        /// <summary>
        /// Saves opportunity pipeline view profile settings.
        /// </summary>
        /// <param name="settings">The settings definition.</param>
        /// <returns>The resulting http action.</returns>
        /// <exception cref="act.web.api.Security.ForbiddenException">
        /// ExceptionCode.ForbiddenUserAccessNotAllowed
        /// or
        /// Permission denied.
        /// </exception>
        [SwaggerResponse(HttpStatusCode.NoContent,
          "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.",
          typeof(IHttpActionResult)
        )]
        [SwaggerResponse(HttpStatusCode.BadRequest,
          "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other " +
          "error is applicable, or if the exact error is unknown or does not have its own error code."
        )]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
          "Unauthorized indicates that the requested resource requires authentication. " +
          "The WWW-Authenticate header contains the details of how to perform the authentication."
        )]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
          "Unexpected error."
        )]
        [Route("api/analytics/settings/opportunity-pipeline")]
        public IHttpActionResult PutAnalyticConfigurationOpportunityPipelineViewSettings(act.web.api.models.Configuration.ConfigurationSettings settings)
        {
            if (settings == null)
                return BadRequest();

            // The body's UserId must match the signed-in user, compared as case-insensitive
            // strings. Otherwise ForbiddenException is thrown before SettingsDefinition is looked
            // at.
            if(settings.UserId.ToString().Equals(User.Instance.ID.ToString(), 
                System.StringComparison.OrdinalIgnoreCase) == false)
            {
                throw new ForbiddenException(ExceptionCode.ForbiddenUserAccessNotAllowed, "Permission denied.");
            }

            if (string.IsNullOrWhiteSpace(settings.SettingsDefinition))
                return BadRequest("Must supply the pipeline settings definitions.");

            // Only SettingsDefinition is forwarded, together with User.Instance.ID rather than
            // settings.UserId. The two are known to be equal here only because of the check above.
            if (Service.UpdateOpportunityPipelineViewSettings(User.Instance.ID, 
                settings.SettingsDefinition, User.Framework) == true)
              return NoContent();

            return BadRequest();
        }
        #endregion
    }
}
