namespace act.web.api.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Web.Http;
    using System.Web.Http.Description;
    using Attributes;
    using log4net;
    using Microsoft.AspNet.OData.Query;
    using models.MarketingAutomation;
    using models.Utilities;
    using Security;
    using Services;
    using Swashbuckle.Swagger.Annotations;

    /// <summary>
    /// Resource for marketing-automations.
    /// </summary>
    public class MarketingAutomationsController : BaseActAPIController
    {
        #region Properties

        /// <summary>
        /// Injected through the constructor. Both actions pass User.Framework to it.
        /// </summary>
        private IMarketingAutomation Service { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MarketingAutomationsController" /> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="logger">The logger.</param>
        public MarketingAutomationsController(IMarketingAutomation service, ILog logger) : base(logger) { Service = service; }
        #endregion

        #region Http Methods

        /// <summary>
        /// Gets the campaign results for the specified contact.
        /// </summary>
        /// <param name="id">The contact identifier.</param>
        /// <param name="options">The options parameters.</param>
        /// <returns>The succeeded actions.</returns>
        [SwaggerResponse(HttpStatusCode.OK,
          "OK indicates that the request succeeded and that the requested information is in the response.",
          typeof(IEnumerable<CampaignResult>)
        )]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
          "Unauthorized indicates that the requested resource requires authentication. " +
          "The WWW-Authenticate header contains the details of how to perform the authentication."
        )]
        [SwaggerResponse(HttpStatusCode.InternalServerError,
          "Unexpected error."
        )]
        [Paginated("get:campaign-results")]
        [Route("api/contacts/{id}/campaign-results", Name = "get:campaign-results")]
        [ResponseType(typeof(IEnumerable<CampaignResult>))]
        public IHttpActionResult Get(Guid id, ODataQueryOptions<CampaignResult> options)
        {
            Pagination pagination = new Pagination();
            // The contact id from the route goes to the service along with the OData options, and
            // the result is paged by PaginationContent.
            var ods = Service.GetCampaignResults(id, User.Framework, options, pagination);

            return PaginationContent<CampaignResult>(ods, pagination);
        }

        /// <summary>
        /// Posts an email.
        /// </summary>
        /// <param name="email">The marketing automation email.</param>
        /// <returns>The created email.</returns>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created,
          "Created indicates that the request resulted in a new resource created before the response was sent.",
          typeof(MarketingAutomationEmail)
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
        [ResponseType(typeof(MarketingAutomationEmail))]
        public IHttpActionResult PostEmail(MarketingAutomationEmail email)
        {
            // EmailId is required. Guid.Empty counts as missing because an absent Guid binds to
            // Guid.Empty, not null.
            if (email == null || email.EmailId == Guid.Empty)
                return BadRequest();

            // A recipient is needed: either ReceiverEmail or at least one contact. When
            // ReceiverEmail is non-null, Contacts is not checked at all, and an empty string still
            // passes.
            if(email.ReceiverEmail == null)
            {
                if(email.Contacts == null || email.Contacts.Length == 0)
                {
                    // Both keys get an error, so the 400 body points at each of the fields that
                    // could satisfy the rule.
                    var modelState = new System.Web.Http.ModelBinding.ModelStateDictionary();
                    modelState.AddModelError("ReceiverEmail", "Invalid property: Receiver email must be supplied or at least one contact.");
                    modelState.AddModelError("Contacts", "Invalid property: At least one contact must be provided or the receiver email.");
                    return BadRequest(modelState);
                }

            }

            // A null result from the service becomes 404.
            var mae = Service.CreateChronicleAMAEmail(email, User.Framework);

            if (mae == null)
                return NotFound();

            // The Location header is built from the "DefaultApi" route with the new email's Id,
            // because this action has no Route attribute of its own.
            return CreatedContent("DefaultApi", new { id = mae.Id }, mae);
        }
        #endregion
    }
}
