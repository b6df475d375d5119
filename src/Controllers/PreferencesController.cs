using act.web.api.Services;
using Act.SDK.Mapping.ModelBinders;
using act.web.api.Services.Preferences;
using log4net;
using Microsoft.AspNet.OData.Query;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.ModelBinding;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Exposes the api/preferences routes. Every service call is given the signed-in user's context
    /// (User.Framework or User.Instance), so a request can only act as that user, never on behalf
    /// of another.
    /// </summary>
    public class PreferencesController : BaseActAPIController
    {
        private readonly IUserService userPreferenceServices;

        private readonly ISalutationPreferenceService salutationPreferenceService;

        private readonly ITaskPreferencesService taskPreferenceService;

        /// <summary>
        /// All three services and the logger come in through the constructor; the logger goes to
        /// the base controller.
        /// </summary>
        public PreferencesController(IUserService userServices, ISalutationPreferenceService preferenceService, ITaskPreferencesService taskService, ILog logger) : base(logger)
        {
            this.userPreferenceServices = userServices;
            this.salutationPreferenceService = preferenceService;
            this.taskPreferenceService = taskService;
        }

        /// <summary>
        /// Deletes specific preferences of current user
        /// Returns blank or error
        /// </summary>
        /// <param name="id">Id of the preference to delete</param>
        /// <returns>Returns blank or error</returns>
        [Route("api/preferences/{id}", Name = "delete:preference")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(System.Net.HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult DeletePreferences(string id)
        {
            // A blank or whitespace id is rejected with 400 before the service is called. This
            // keeps "not found" separate from "no id given".
            if (string.IsNullOrWhiteSpace(id))
            {
                return BadRequest();
            }

            // The service returns false when nothing was deleted for this user, which is reported
            // as 404.
            if (!this.userPreferenceServices.DeletePreference(id, User.Framework))
            {
                return NotFound();
            }
            else
            {
                return NoContent();
            }
        }

        /// <summary>
        /// Gets all the saved preferences of current user and default ones
        /// </summary>
        /// <param name="search">Array of names of preference to get, not required</param>
        /// <param name="options">Optional ODATA options</param>
        /// <returns>The actual preferences in form of specific QueryProjectionOptions or General Preferences</returns>
        [Route("api/preferences", Name = "get:preferences")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(act.web.api.models.Users.Preference))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(act.web.api.models.Users.Preference))]
        public IHttpActionResult GetPreferences([ModelBinder(typeof(CommaDelimitedModelBinder))]string[] search = null, ODataQueryOptions<act.web.api.models.Users.Preference> options = null)
        {
            // Without a search list, all preferences are returned and the OData options apply.
            // With one, only the named preferences are fetched and the options are not passed on.
            // The comma-delimited binder turns "search=a,b" into ["a", "b"].
            var result = search == null ? (object)this.userPreferenceServices.GetAllPreferences(User.Instance.ID, User.Framework, options) : this.userPreferenceServices.GetPreferences(User.Instance.ID, search, User.Framework);
            // A null result from either service call becomes 404. The cast is needed because the
            // two branches of the conditional have different result types.
            return result == null ? NotFound() : (IHttpActionResult)Ok(result);
        }

        /// <summary>
        /// Inserts or modifies a preference for current user
        /// </summary>
        /// <param name="preference">The specific preference to insert or update</param>
        /// <returns>Returns the updated/inserted preference</returns>
        [Route("api/preferences", Name = "post:preference")]
        [SwaggerResponse(System.Net.HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(act.web.api.models.Users.Preference))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(act.web.api.models.Users.Preference))]
        public IHttpActionResult PostPreferences([FromBody] act.web.api.models.Users.Preference preference)
        {
            // A missing or unparseable body binds as null and is rejected before the name is read,
            // which would otherwise throw.
            if (preference is null)
            {
                return BadRequest("No preference was provided to be inserted or modified.");
            }
            // POST does not require an Id, but it does require a name. A body with only an Id is
            // rejected here.
            if (string.IsNullOrWhiteSpace(preference.Name))
            {
                return BadRequest("The preference is missing the name.");
            }

            // The body's Id, if any, is passed to the service unchecked; the service decides
            // whether to insert or modify.
            var modified = this.userPreferenceServices.CreateOrModifyPreference(preference, true, User.Framework);
            // A result that is null or has a blank Id is reported as 404. Any 200 response
            // therefore includes an Id the caller can use for PUT or DELETE.
            if ((modified is null) || string.IsNullOrWhiteSpace(modified.Id))
            {
                return NotFound();
            }

            return Ok(modified);
        }

        /// <summary>
        /// Modifies the values of a preference for current user
        /// </summary>
        /// <param name="preference">The specific preference to update</param>
        /// <returns>Returns the updated preference</returns>
        [Route("api/preferences/{id}", Name = "put:preference")]
        [SwaggerResponse(System.Net.HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(act.web.api.models.Users.Preference))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(act.web.api.models.Users.Preference))]
        public IHttpActionResult PutPreferences(string id, [FromBody] act.web.api.models.Users.Preference preference)
        {
            if (preference is null)
            {
                return BadRequest("No preference was provided to be inserted or modified.");
            }
            // The URL id and the body Id must match exactly, using case-sensitive ordinal
            // comparison. "abc" against "ABC" is rejected, and so is a body with no Id at all.
            if (id != preference.Id)
            {
                return BadRequest("The preference id does not match the id in the url.");
            }
            // After the check above, both ids are equal, so this only rejects a blank id when
            // there is also no name to identify the preference by.
            if (string.IsNullOrWhiteSpace(preference.Id) && string.IsNullOrWhiteSpace(preference.Name))
            {
                return BadRequest("The preference is missing the key (id or name).");
            }

            // This is the same call and flag as in PostPreferences. PUT differs from POST only in
            // the checks above.
            var modified = this.userPreferenceServices.CreateOrModifyPreference(preference, true, User.Framework);
            // A service result without an Id counts as a failure. A successful response therefore
            // always carries the preference's Id.
            if ((modified is null) || string.IsNullOrWhiteSpace(modified.Id))
            {
                return NotFound();
            }

            return Ok(modified);
        }

        #region Contact  

        /// <summary>
        /// Gets the global affix and salutations preference for contacts
        /// </summary>
        /// <returns>Result of query or not found</returns>
        [Route("api/preferences/contact/salutation-and-names", Name = "get:salutation-and-names")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(act.web.api.models.Preferences.SalutationNamePreferences))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(act.web.api.models.Preferences.SalutationNamePreferences))]
        public IHttpActionResult GetContactSalutationPreferences()
            => Ok(this.salutationPreferenceService.GetPreferences(User.Instance.ID, User.Framework));

        /// <summary>
        /// Updates the global affix and salutations preference for contacts
        /// </summary>
        /// <param name="model">The specific IdentityFormatter to set</param>
        /// <returns>The updated preference</returns>
        [Route("api/preferences/contact/salutation-and-names")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(act.web.api.models.Preferences.SalutationNamePreferences))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server or item not found. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(act.web.api.models.Preferences.SalutationNamePreferences))]
        public IHttpActionResult PutContactSalutationPreferences([FromBody] act.web.api.models.Preferences.SalutationNamePreferences model)
        {
            // Both setting groups must be present. The null-conditional makes a missing body fail
            // the same check, because model?.NameAffixSettings is null when model is null. A body
            // that has salutation settings but no affix settings is also rejected.
            if (model?.NameAffixSettings is null || model.SalutationSettings is null)
            {
                return BadRequest("No valid data provided");
            }

            // Unlike the matching GET, the update also gets the user's mappers.
            return Ok(this.salutationPreferenceService.UpdateNamesPreferences(model, User.Instance.ID, User.Framework, User.Instance.Mappers));
        }

        #endregion

        #region Tasks

        /// <summary>
        /// Gets the global task preferences
        /// </summary>        
        /// <returns>Result of query or not found</returns>
        [Route("api/preferences/tasks")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(act.web.api.models.Preferences.TaskPreferences))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(act.web.api.models.Preferences.TaskPreferences))]
        public IHttpActionResult GetTasksPreferences()
            => Ok(this.taskPreferenceService.GetPreferences(User.Instance.ID, User.Instance.Framework, User.Instance.Mappers));

        /// <summary>
        /// Updates the global task preferences
        /// </summary>
        /// <param name="model">The task preferences to set</param>
        /// <returns>The updated preference</returns>
        [Route("api/preferences/tasks")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(act.web.api.models.Preferences.TaskPreferences))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(act.web.api.models.Preferences.TaskPreferences))]
        public IHttpActionResult PutTasksPreferences([FromBody] act.web.api.models.Preferences.TaskPreferences model)
        {
            // Only a missing body is rejected here. The field values go to the service as sent.
            if (model is null)
            {
                return BadRequest("Not valid input data.");
            }

            // The task endpoints take the framework from User.Instance, while the other endpoints
            // use User.Framework.
            return Ok(this.taskPreferenceService.UpdateGeneralPreferences(model, User.Instance.ID, User.Instance.Framework, User.Instance.Mappers));
        }

        #endregion

        #region Shared

        /// <summary>
        /// Gets the calendar color palette render result
        /// </summary>        
        /// <param name="options">The OData options</param>
        /// <returns>Result of query</returns>
        [Route("api/preferences/tasks/color-palette")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(System.Collections.Generic.IEnumerable<act.web.api.models.Preferences.CalendarColorPalette>))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<act.web.api.models.Preferences.CalendarColorPalette>))]
        public IHttpActionResult GetColorPalette(ODataQueryOptions<act.web.api.models.Preferences.CalendarColorPalette> options)
            => Ok(taskPreferenceService.GetCalendarColors(options));

        #endregion
    }
}
