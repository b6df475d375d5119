/*
 * Gives an outside sync process three POST endpoints: one matches contacts by business email, one
 * reports which external IDs are already synced, and one creates history entries on behalf of a
 * named user. Each action passes the request body and the caller's User.Framework to an injected
 * service, and the history action also passes User.Instance.Mappers. The action then wraps
 * whatever the service returns in an HTTP result. The controller keeps no per-request state; it
 * holds only the two service references set in the constructor. The history route is hidden from
 * the generated API description by ApiExplorerSettings(IgnoreApi = true).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger.Annotations;
using Newtonsoft.Json;
using Act.SDK;
using Act.SDK.Mapping.Converters;
using act.web.http;
using act.web.api.Services;
using act.web.api.Attributes;
using act.web.api.models.Contacts;
using act.web.api.models.Histories;

namespace act.web.api.Controllers
{
    /// <summary>
    /// The <c>SyncDataController</c> is an <see cref="BaseActAPIController" /> that defines an ACT! new GD REST API
    /// <c> /api/sync-data</c> resources that are exposed for search unsynced contacts from external API.
    /// </summary>
    public class SyncDataController : BaseActAPIController
    {
        /// <summary>
        /// Used by both search actions. It is assigned once in the constructor and never
        /// reassigned.
        /// </summary>
        private readonly ISyncDataService _syncDataService;
        /// <summary>
        /// Used only by PostSync to create the history entry.
        /// </summary>
        private readonly IHistoryService _historyService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncDataController" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="syncDataService">The sync data service.</param>
        /// <param name="historyService">The history service.</param>
        public SyncDataController(log4net.ILog logger, ISyncDataService syncDataService,
            IHistoryService historyService) : base(logger)
        {
            // The services are stored as given, with no null check. A missing registration would
            // only show up when an action first calls the service.
            _syncDataService = syncDataService;
            _historyService = historyService;
        }


        /// <summary>
        /// Searches the <see cref="Contact"/> by business email.
        /// </summary>
        /// <param name="emails">The business emails.</param>
        /// <returns>
        /// An <see cref="IHttpActionResult"/> containing the <see cref="Contact"/> search results.
        /// </returns>
        [ResponseType(typeof(Dictionary<Guid, string>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Dictionary<Guid, string>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/sync-data/search-contacts-by-business-email")]
        public IHttpActionResult PostSearchContactsByBusinessEmail([FromBody]IEnumerable<String> emails)
        {
            // The email list goes to the service unchanged, with no null or empty check here, so a
            // missing or empty body is handled entirely by the service. Whatever comes back,
            // including an empty result, is returned with 200.
            var result = _syncDataService.GetContactsByBusinessEmail(emails, User.Framework);
            return Ok(result);
        }

        /// <summary>
        /// Searches the synced ExternalId of  <see cref="Contact"/> .
        /// </summary>
        /// <param name="externalIds">The external identifiers.</param>
        /// <returns>
        /// An <see cref="IHttpActionResult"/> containing the <see cref="Contact"/> search results.
        /// </returns>
        [ResponseType(typeof(String[]))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(String[]))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/sync-data/search-synced-external-ids")]
        public IHttpActionResult PostSearchSyncedExternalId([FromBody]IEnumerable<String> externalIds)
        {
            // Follows the same pass-through pattern. The service works out which of the supplied
            // external IDs already exist, and that subset is returned with 200.
            var result = _syncDataService.GetExistingExternalIds(externalIds, User.Framework);
            return Ok(result);
        }

        /// <summary>
        /// Creates a new <see cref="History" /> using the specified <see cref="History" /> data.
        /// </summary>
        /// <param name="history">The history.</param>
        /// <param name="format">The format.</param>
        /// <returns>An <see cref="IHttpActionResult" /> containing the <see cref="History" /> data.</returns>
        [SwaggerResponseRemoveDefaults]
        [ResponseType(typeof(History))]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(History))]
        [SwaggerResponse(HttpStatusCode.NoContent, "Created indicates that the request resulted in a new resource created for non-authenticated user before the response was sent.", typeof(void))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("api/history-sync")]
        public IHttpActionResult PostSync(History history, DetailFormats format = default(DetailFormats))
        {
            // A create must not target an existing record, so a body that already carries a
            // non-empty ID is rejected. A null body and a HistoryTypeID of -1 are also rejected
            // with a plain 400.
            if (history == null || history.ID != Guid.Empty || history.HistoryTypeID == -1)
            {
                return BadRequest();
            }

            // The entry is created for the user in CreateUserID, so an empty Guid there gets its
            // own message telling the caller which field is missing.
            if (history.CreateUserID == Guid.Empty)
            {
                return BadRequest("Property CreateUserId is required.");
            }

            // If the query omits format, it arrives as default(DetailFormats). The caller's
            // mappers go along so the service can convert between the API model and the
            // framework's objects.
            var result = _historyService.CreateHistoryItemForUser(history, format, User.Framework, User.Instance.Mappers);

            // A null result, or a result that still has an empty ID, counts as not created and is
            // reported as 404 rather than as a server error.
            if (result == null || result.ID == Guid.Empty)
            {
                return NotFound();
            }

            // On success the created entry is returned in the body with 200.
            return Ok(result);
        }     
    }
}
