using act.web.api.Services;
using act.web.api.models.Teams;
using act.web.api.models.Users;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.AspNet.OData.Query;

namespace act.web.api.Controllers
{

    /// <summary>
    /// PRIVATE API: This controller enables access to the teams info like roster, etc.
    /// </summary>
    public class TeamsController : BaseActAPIController
    {

        /// <summary>
        /// Gets or sets the team service.
        /// </summary>
        /// <value>The service.</value>
        protected ITeamsService Service { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TeamsController" /> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="logger">The logger.</param>
        public TeamsController(ITeamsService service, log4net.ILog logger) : base(logger)
        {
            // Every action delegates to this service and passes the caller's User.Framework, and
            // usually User.Instance.Mappers, from the authenticated request. The controller holds
            // no team state of its own.
            Service = service;
        }

        /// <summary>
        /// Gets the specified team roster.
        /// </summary>
        /// <param name="teamNameOrId">The team composite name or Id.</param>
        /// <returns>A Collection of users associated with the given team.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<UserInfo>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/teams/{teamNameOrId}/roster")]
        [ResponseType(typeof(IEnumerable<UserInfo>))]
        public IHttpActionResult GetTeamRoster(string teamNameOrId)
        {
            // The route segment may be a team name or a Guid, so it stays a string. Only null,
            // empty or whitespace-only values are rejected here; matching the value to a team is
            // left to the service.
            if (string.IsNullOrWhiteSpace(teamNameOrId))
            {
                return BadRequest();
            }

            IEnumerable<UserInfo> result = Service.GetTeamRoster(teamNameOrId, User.Framework, User.Instance.Mappers);

            // Only a null result maps to 404. An empty collection passes this check and is
            // returned as 200 with an empty array.
            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        /// <summary>
        /// Gets a team based on the id.
        /// </summary>
        /// <param name="id">the Id of the team.</param>
        /// <returns>The team.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Team))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Team))]
        [Route("api/teams/{id}")]
        public IHttpActionResult Get(Guid id)
        {
            // Guid.Empty counts as a missing id and gets 400 without a lookup.
            if (id == Guid.Empty)
            {
                return BadRequest();
            }

            Team result = Service.Get(id, User.Framework, User.Instance.Mappers);

            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        /// <summary>
        /// Gets all the team.
        /// </summary>
        /// <returns>A collection of team.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IQueryable<Team>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/teams")]
        [ResponseType(typeof(IQueryable<Team>))]
        public IHttpActionResult Get(ODataQueryOptions<Team> options)
        {
            // The OData options go to the service as they are; the controller does not apply them
            // itself. This action always answers 200, so a query matching nothing yields an empty
            // result, never 404.
            IQueryable result = Service.Get(options, User.Framework, User.Instance.Mappers);

            return Ok(result);
        }

        /// <summary>
        /// Creates a new team.
        /// </summary>
        /// <param name="team">The team to create.</param>
        /// <returns>The team with the generated Id.</returns>
        /// <remarks>
        /// We only allow the following values in the new Team: Name and RecipientPerspectiveFilter. 
        /// The sent values in the other properties will be ignored.
        /// </remarks>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(Team))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Team))]
        [Route("api/teams")]
        public IHttpActionResult Post(Team team)
        {
            //Non updateable fields will be ignored.
            if (team == null ||
                team.Id != Guid.Empty)
            {
                // A client-supplied Id is rejected, since the Id is generated on create. Any other
                // fields outside Name and RecipientPerspectiveFilter are not checked here; they
                // are left for the service to ignore.
                return BadRequest();
            }

            Team result = Service.Create(team, User.Framework, User.Instance.Mappers);

            // A null result from Create is reported as 404, the same status the other actions use
            // for a missing resource.
            if (result == null)
            {
                return NotFound();
            }

            // This builds the 201 response with a Location link from the "DefaultApi" route,
            // filling id from the created team. result.Id must therefore be set by Create, or the
            // link points at an empty Guid.
            return CreatedContent("DefaultApi",
                new { controller = "teams", action="Get", id=result.Id }, result);
        }
        
        /// <summary>
        /// Deletes a team.
        /// </summary>
        /// <param name="id">The team id to delete.</param>
        /// <returns>No Content.</returns>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/teams/{id}")]
        public IHttpActionResult Delete(Guid id)
        {
            // Guid.Empty is rejected with 400 before the service is called.
            if (id == Guid.Empty)
            {
                return BadRequest();
            }

            // Delete passes no Mappers and returns only a flag. false is the sole failure signal
            // and maps to 404.
            bool result = Service.Delete(id, User.Framework);

            if (result == false)
            {
                return NotFound();
            }

            return NoContent();
        }
        
        /// <summary>
        /// Updates a team.
        /// </summary>
        /// <param name="id">The team id to update.</param>
        /// <param name="team">The team to update.</param>
        /// <returns>The updated team.</returns>
        /// <remarks>
        /// We only allow the following values in the new Team: Name and RecipientPerspectiveFilter. 
        /// The sent values in the other properties will be ignored.
        /// </remarks>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Team))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/teams/{id}")]
        [ResponseType(typeof(Team))]
        public IHttpActionResult Put(Guid id, Team team)
        {
            // The body Id must be present and equal the route id. A body naming one team therefore
            // cannot update another through a different URL.
            if (team == null ||
                team.Id == Guid.Empty || 
                team.Id != id)
            {
                return BadRequest();
            }

            // The last argument is false here and true in Patch. It is the only difference between
            // the two update paths, because their validation and result handling are identical.
            Team result = Service.Update(team, User.Framework, User.Instance.Mappers, false);

            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }
        
        /// <summary>
        /// Updates a team.
        /// </summary>
        /// <param name="id">The team id to update.</param>
        /// <param name="team">The team to update.</param>
        /// <returns>The updated team.</returns>
        /// <remarks>
        /// We only allow the following values in the new Team: Name and RecipientPerspectiveFilter. 
        /// The sent values in the other properties will be ignored.
        /// </remarks>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Team))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [HttpPatch]
        [Route("api/teams/{id}")]
        [ResponseType(typeof(Team))]
        public IHttpActionResult Patch(Guid id, Team team)
        {
            if (team == null ||
                team.Id == Guid.Empty ||
                team.Id != id)
            {
                return BadRequest();
            }

            // This is the same call as Put with the last argument set to true. Because the checks
            // above match Put's, a PATCH body must still carry the team Id equal to the route id.
            Team result = Service.Update(team, User.Framework, User.Instance.Mappers, true);

            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        /// <summary>
        /// Adds users to the roster of a team.
        /// </summary>
        /// <param name="id">The team id.</param>
        /// <param name="teamRoster">The users to add to the roster.</param>
        /// <returns>An IHttpActionResult</returns>
        /// <remarks>
        /// This endpoint will add the specified users to the roster of a team.
        /// If some of the user Ids are already in the roster, they will be ignored.
        /// </remarks>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/teams/{id}/roster")]
        public IHttpActionResult PutToRoster(Guid id, TeamRoster teamRoster)
        {
            // A route id, a body and at least one user are all required. An empty Users list is
            // answered with 400 rather than being passed to the service as a no-op.
            if (teamRoster == null ||
                id == Guid.Empty ||
                teamRoster.Users.Any() == false)
            {
                return BadRequest();
            }

            // The service returns only a flag. false is answered with 404, so the client cannot
            // tell a missing team apart from any other failure the service reports this way.
            bool result = Service.AddUsersToTeamRoster(id, teamRoster.Users, User.Framework, User.Instance.Mappers);

            if (result == false)
            {
                return NotFound();
            }

            // Success here is 200 with no body, while DeleteFromRoster answers the same outcome
            // with 204.
            return Ok();
        }
        
        /// <summary>
        /// Removes users from the roster of a team.
        /// </summary>
        /// <param name="id">The team id.</param>
        /// <param name="teamRoster">The users to remove from the roster.</param>
        /// <returns>An IHttpActionResult</returns>
        /// <remarks>
        /// This endpoint will remove the specified users from the roster of a team.
        /// </remarks>
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/teams/{id}/roster")]
        public IHttpActionResult DeleteFromRoster(Guid id, TeamRoster teamRoster)
        {
            // The rules match PutToRoster: a route id, a body and a non-empty Users list are all
            // required before the service is called.
            if (teamRoster == null ||
                id == Guid.Empty ||
                teamRoster.Users.Any() == false)
            {
                return BadRequest();
            }

            // false from the service becomes 404. No other failure status is produced by this
            // action.
            bool result = Service.RemoveUsersFromTeamRoster(id, teamRoster.Users, User.Framework, User.Instance.Mappers);

            if (result == false)
            {
                return NotFound();
            }

            return NoContent();
        }
    }
}
