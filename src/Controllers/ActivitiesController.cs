/*
 * Turns HTTP requests about activities into calls on an injected activity service, and turns each
 * answer back into a status code. Every action works in the same order. First it rejects a blank
 * identifier, an all-zero Guid or a missing body with BadRequest before the service is touched.
 * Then it passes the signed-in user's Framework, and for most calls the user's Instance.Mappers,
 * along with the request data. Finally it maps a null result, an empty ID or a false flag to
 * NotFound. The list actions hand the OData options to the service and replace a null answer with
 * an empty queryable.
 */
using act.web.api.Attributes;
using act.web.api.Models;
using act.web.api.models.Activities;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.OData.Extensions;
using System.Web.OData.Query;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Provides actions to retrieve, create, update, delete activities.
    /// </summary>
    public class ActivitiesController : BaseActAPIController
    {
        /// <summary>
        /// The service that every action delegates to. The private setter means only the
        /// constructor assigns it, so it stays the same instance for the controller's lifetime.
        /// </summary>
        protected Services.IActivityService Service { get; private set; }

        /// <summary>
        /// Takes the service from the dependency container. No null check is made here, so every
        /// action relies on the container having supplied one.
        /// </summary>
        public ActivitiesController(Services.IActivityService service)
        {
            Service = service;
        }

        /// <summary>
        /// Gets an activity.
        /// </summary>
        /// <param name="id">The ID of the activity to retrieve.</param>
        /// <returns>An <see cref="act.web.api.models.Activities.ActivityOccurrence"/> object.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [ResponseType(typeof(ActivityOccurrence))]
        public IHttpActionResult Get(string id)
        {
            // A null or empty id is rejected before the service is called, so the service never
            // sees a blank key. A whitespace-only id still passes this test.
            if (string.IsNullOrEmpty(id))
            {
                return BadRequest();
            }

            // The user's Framework and Instance.Mappers go to the service together with the id.
            // Most calls in this controller pass this same pair.
            var activity = this.Service.Get(id, this.User.Framework, this.User.Instance.Mappers);
            // A null result and an occurrence whose ID is null or empty are both treated as not
            // found. A service that returns a blank object instead of null therefore still
            // produces NotFound.
            if (activity == null || string.IsNullOrEmpty(activity.ID))
            {
                return NotFound();
            }

            return Ok(activity);
        }

        /// <summary>
        /// Gets all activities.
        /// </summary>
        /// <param name="options">Allows clients to customize odata query. e.g. odata/ContactEmails?$filter=....Topics?$orderby=Name&$top=10.</param>
        /// <returns>An IQueryable of activities.</returns>
        [Paginated("DefaultApi")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        public IHttpActionResult Get(ODataQueryOptions<ActivityOccurrence> options)
        {
            // The OData query options go straight to the service along with the user's Framework
            // and Mappers. This method body does not filter or order the results itself.
            var activities = this.Service.GetAll(this.User.Framework, this.User.Instance.Mappers, options);

            // A null answer becomes an empty queryable, so the client gets OK with an empty list
            // rather than a null body.
            return Ok(activities ?? new List<ActivityOccurrence>().AsQueryable());
        }

        /// <summary>
        /// Gets all contact's activities.
        /// </summary>
        /// <param name="contactId">The ID of the contact.</param>
        /// <param name="options">Allows clients to customize odata query. e.g. odata/ContactEmails?$filter=....Topics?$orderby=Name&$top=10.</param>
        /// <returns>An IQueryable of activities.</returns>
        [Paginated("get:ContactActivities")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<ActivityOccurrence>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/contacts/{contactId}/activities", Name = "get:ContactActivities")]
        [ResponseType(typeof(IEnumerable<ActivityOccurrence>))]
        public IHttpActionResult GetByContact(Guid contactId, ODataQueryOptions<ActivityOccurrence> options)
        {
            // The all-zero Guid is treated as a missing contact and answered with BadRequest
            // before any service call.
            if (contactId == Guid.Empty)
            {
                return BadRequest();
            }
            // This is the same call shape as the list-all action, with the contact id added to
            // narrow it. A null answer is again replaced by an empty queryable below.
            var activities = this.Service.GetByContact(contactId, this.User.Framework, this.User.Instance.Mappers, options);

            return Ok(activities ?? new List<ActivityOccurrence>().AsQueryable());
        }

        /// <summary>
        /// Creates a new activity.
        /// </summary>
        /// <param name="occurrence">The activity to create.</param>
        /// <returns>An <see cref="act.web.api.models.Activities.ActivityOccurrence"/> object.</returns>
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [ResponseType(typeof(ActivityOccurrence))]
        [SwaggerResponseRemoveDefaults]
        public IHttpActionResult Post(ActivityOccurrence occurrence)
        {
            // Because && binds tighter than ||, this rejects a missing body, or a body that
            // carries a non-empty ID. A body with "ID": "abc" gives BadRequest, while a null or
            // empty ID is accepted. The new identifier is taken from what Create returns.
            if (occurrence == null || occurrence.ID != null && occurrence.ID.Length > 0)
            {
                return BadRequest();
            }

            // The null second argument means a create with no organizer. The organizer overload
            // below passes its route Guid in this position instead.
            var inserted = this.Service.Create(occurrence, null, this.User.Framework, this.User.Instance.Mappers);
            // A null result, or one without an ID, is answered with NotFound, the same test that
            // Get uses.
            if (inserted == null || string.IsNullOrEmpty(inserted.ID))
            {
                return NotFound();
            }

            // Returns Created with the new occurrence as the body and a Location link built from
            // the DefaultApi route and the new ID.
            return CreatedAtRoute("DefaultApi", new { ID = inserted.ID }, inserted);
        }

        /// <summary>
        /// Creates a new activity for organizer.
        /// </summary>
        /// <param name="id">The ID of the organzier.</param>
        /// <param name="occurrence">The activity to create.</param>
        /// <returns>An <see cref="act.web.api.models.Activities.ActivityOccurrence"/> object.</returns>
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/organizers/{id:guid}/activities")]
        [ResponseType(typeof(ActivityOccurrence))]
        [SwaggerResponseRemoveDefaults]
        public IHttpActionResult Post(Guid id, ActivityOccurrence occurrence)
        {
            // The {id:guid} route constraint keeps non-Guid text from reaching this action, so
            // only the all-zero Guid needs to be rejected here.
            if (id == Guid.Empty)
            {
                return BadRequest();
            }
            // This applies the same body rule as the plain Post: the occurrence is required and
            // must not carry a non-empty ID.
            if (occurrence == null || occurrence.ID != null && occurrence.ID.Length > 0)
            {
                return BadRequest();
            }

            // The organizer's Guid fills the slot that the plain Post leaves null. That is the
            // only difference between the two create actions' service calls.
            var inserted = this.Service.Create(occurrence, id, this.User.Framework, this.User.Instance.Mappers);
            if (inserted == null || string.IsNullOrEmpty(inserted.ID))
            {
                return NotFound();
            }

            // Controller and action are named explicitly, so the Location link targets the
            // activity Get action rather than relying on the organizer route this request came in
            // on.
            return CreatedAtRoute("DefaultApi", new { controller = "activities", action = "Get", id = inserted.ID }, inserted);
        }

        /// <summary>
        /// Clears an activity.
        /// </summary>
        /// <param name="id">The ID of the activity to clear.</param>
        /// <param name="activity">The activity status.</param>
        /// <returns>An <see cref="System.Web.Http.IHttpActionResult"/> object.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ClearActivity))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/activities/{id}/clearactivity", Name = "put:clearactivity")]
        [ResponseType(typeof(ClearActivity))]
        public IHttpActionResult PutActivityClear(string id, ClearActivity activity)
        {
            // Both the route id and the body are required. A missing body, such as an empty PUT,
            // gives BadRequest.
            if (activity == null || string.IsNullOrEmpty(id))
            {
                return BadRequest();
            }

            // Clear reports only a boolean, so the controller never sees the resulting activity. A
            // false answer becomes NotFound.
            var done = this.Service.Clear(id, activity, this.User.Framework, this.User.Instance.Mappers);
            if (!done)
            {
                return NotFound();
            }
            // On success the response carries no activity. A client that needs the cleared state
            // has to call Get afterwards.
            return NoContent();
        }

        /// <summary>
        /// Unclears a cleared activity.
        /// </summary>
        /// <param name="id">The ID of the activity.</param>
        /// <returns>An <see cref="System.Web.Http.IHttpActionResult"/> object.</returns>
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponseRemoveDefaults]
        [Route("api/activities/{id}/clearactivity", Name = "delete:clearactivity")]
        public IHttpActionResult DeleteActivityUnclear(string id)
        {
            // This uses the same blank-id test as Get. The body-free DELETE needs nothing else.
            if (string.IsNullOrEmpty(id))
            {
                return BadRequest();
            }

            // Unclear takes only the user's Framework, not the Mappers passed to most other calls.
            // This action shares its route template with the clear PUT, and its Delete name prefix
            // selects the DELETE verb, so PUT and DELETE on one clearactivity URL undo each other.
            if (!this.Service.Unclear(id, this.User.Framework))
            {
                return NotFound();
            }
            return NoContent();
        }

        /// <summary>
        /// Updates an existing activity.
        /// </summary>
        /// <param name="id">The ID of the activity to update.</param>
        /// <param name="occurrence">The activity to update.</param>
        /// <returns>An <see cref="act.web.api.models.Activities.ActivityOccurrence"/> object.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [ResponseType(typeof(ActivityOccurrence))]
        public IHttpActionResult Put(string id, ActivityOccurrence occurrence)
        {
            // Put and Patch share this validation: both the id and the body are required. Unlike
            // Post, the body's own ID is not checked here against the route id.
            if (occurrence == null || string.IsNullOrEmpty(id))
            {
                return BadRequest();
            }

            // The fourth argument is false here and true in Patch, and the third is null in both.
            // That flag is the only difference between the full and the partial update calls.
            var updated = this.Service.Update(id, occurrence, null, false, this.User.Framework, this.User.Instance.Mappers);
            // A null result, or one without an ID, becomes NotFound, which matches the test used
            // by Get and the create actions.
            if (updated == null || string.IsNullOrEmpty(updated.ID))
            {
                return NotFound();
            }

            return Ok(updated);
        }

        /// <summary>
        /// Partially updates an existing activity.
        /// </summary>
        /// <param name="id">The ID of the activity to update.</param>
        /// <param name="occurrence">The activity to update.</param>
        /// <returns>An <see cref="act.web.api.models.Activities.ActivityOccurrence"/> object.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [ResponseType(typeof(ActivityOccurrence))]
        [HttpPatch]
        public IHttpActionResult Patch(string id, ActivityOccurrence occurrence)
        {
            // This is the same required-id and required-body rule as Put, answered with BadRequest
            // before any service call.
            if (occurrence == null || string.IsNullOrEmpty(id))
            {
                return BadRequest();
            }

            // Passes true as the fourth argument where Put passes false. Everything else,
            // including the NotFound test below, matches Put.
            var updated = this.Service.Update(id, occurrence, null, true, this.User.Framework, this.User.Instance.Mappers);
            if (updated == null || string.IsNullOrEmpty(updated.ID))
            {
                return NotFound();
            }

            return Ok(updated);
        }


        /// <summary>
        /// Deletes an activity.
        /// </summary>
        /// <param name="id">The ID of the activity to delete.</param>
        /// <returns>An <see cref="System.Web.Http.IHttpActionResult"/> object.</returns>
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [SwaggerResponseRemoveDefaults]
        public IHttpActionResult Delete(string id)
        {
            // A blank id is rejected before the service is asked to delete anything.
            if (string.IsNullOrEmpty(id))
            {
                return BadRequest();
            }

            // Delete reports success as a boolean and receives only the Framework. Any false
            // answer becomes NotFound.
            if (!this.Service.Delete(id, this.User.Framework))
            {
                return NotFound();
            }
            return NoContent();
        }

        /// <summary>
        /// Schedules an existing activity for an organizer.
        /// </summary>
        /// <param name="activityId">The ID of the activity.</param>
        /// <param name="organizerId">The ID of the imported meeting's organizer.</param>
        /// <returns>No content</returns>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/organizers/{organizerId:guid}/activities/{activityId}")]
        public IHttpActionResult PutScheduleFor(string activityId, Guid organizerId)
        {
            // A whitespace-only activity id is rejected here, which is a stricter test than the
            // IsNullOrEmpty used by most other actions. The organizer is constrained to a Guid by
            // the route, so only the all-zero value needs checking.
            if (string.IsNullOrWhiteSpace(activityId) || organizerId == Guid.Empty)
            {
                return BadRequest();
            }

            // A false result is reported as BadRequest, not NotFound as in the other actions. In
            // this action BadRequest therefore covers both bad input and any failure the service
            // reports.
            bool result = this.Service.ScheduleFor(activityId, organizerId, this.User.Framework);
            if (!result)
            {
                return BadRequest();
            }
            // On success nothing is returned. A client must read the activity again to see the new
            // schedule.
            return NoContent();
        }

        /// <summary>
        /// Adds a new contactId to an activity.
        /// </summary>
        /// <param name="id">The activity ID to update.</param>
        /// <param name="contactId">The contact's Id to add to the activity. Must be a valid contact.</param>
        /// <returns>The <see cref="act.web.api.models.Activities.EmbededActivityContact">EmbededActivityContact</see> or NotFound.</returns> 
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(ActivityOccurrence))]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/activities/{id}/contacts/{contactID}")]
        public IHttpActionResult PutContactInActivity(string id, Guid contactId)
        {
            // The route template spells the segment {contactID}, while the parameter is contactId.
            // Web API route values are matched to parameter names without regard to case, so
            // binding still works. A whitespace-only activity id is rejected, as in
            // PutScheduleFor.
            if (string.IsNullOrWhiteSpace(id) || contactId == Guid.Empty)
            {
                return BadRequest();
            }

            // AddContact returns the embedded contact record, not the whole activity, and that
            // record becomes the OK body.
            var embedded = this.Service.AddContact(id, contactId, this.User.Framework, this.User.Instance.Mappers);

            // An embedded contact with the all-zero Guid is treated like null. Either signal from
            // the service produces NotFound.
            if (embedded == null || embedded.ID == Guid.Empty)
            {
                return NotFound();
            }
            return Ok(embedded);
        }

        /// <summary>
        /// Deletes a contact in an activity.
        /// </summary>
        /// <param name="id">The ID of the activity to update.</param>
        /// <param name="contactId">The guid of the contact to delete.</param>
        /// <returns>An <see cref="System.Web.Http.IHttpActionResult"/> object.</returns>
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [SwaggerResponseRemoveDefaults]
        [Route("api/activities/{id}/contacts/{contactId}")]
        public IHttpActionResult DeleteContact(string id, Guid contactId)
        {
            // This uses IsNullOrEmpty where PutContactInActivity uses IsNullOrWhiteSpace, so a
            // whitespace-only id reaches the service here.
            if (string.IsNullOrEmpty(id) || contactId == Guid.Empty)
            {
                return BadRequest();
            }

            // Removal passes both the Framework and the Mappers, like AddContact. A false result
            // becomes NotFound, and success returns no body.
            if (!this.Service.RemoveContact(id, contactId, this.User.Framework, this.User.Instance.Mappers))
            {
                return NotFound();
            }
            return NoContent();
        }
    }
}
