using Act.SDK.Mapping.Converters;
using act.web.api.Attributes;
using act.web.api.models.Notes;
using act.web.api.models.Utilities;
using act.web.api.Properties;
using act.web.api.Services;
using log4net;
using Microsoft.AspNet.OData.Query;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;

namespace act.web.api.Controllers
{
  /// <summary>
  /// Routes that interact with Note objects.
  /// </summary>
  public class NotesController : BaseActAPIController
  {
    /// <summary>
    /// The notes service.
    /// </summary>
    protected INotesService Service { get; private set; }

    /// <summary>
    /// Constructor using dependency injection to
    /// determine the setup <see cref="NotesController"/>
    /// controller.
    /// </summary>
    /// <param name="service">Notes service implemenation.</param>
    /// <param name="logger">Logging abstraction.</param>
    public NotesController(INotesService service, ILog logger) : base(logger)
    {
      Service = service;
    }

    /// <summary>
    /// Deletes a note based upon the supplied unique
    /// identifier.
    /// </summary>
    /// <param name="id">The unique identifier for the note.</param>
    /// <returns>
    /// Response message indicating success or failure of the
    /// request.
    /// </returns>
    [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [SwaggerResponseRemoveDefaults]
    [Route("api/notes/{id}")]
    public IHttpActionResult Delete(Guid id)
    {
      // An empty identifier is rejected here so the service is never asked to delete with it.
      if (id == Guid.Empty)
      {
        return BadRequest();
      }

      // Any false result from the service is answered with NotFound. This controller does not tell
      // a missing note apart from a note that was not removed.
      if (Service.Delete(id, User.Framework))
      {
        return NoContent();
      }

      return NotFound();
    }

    /// <summary>
    /// Deletes a note from a contact. Should the note no longer be associated
    /// to a contact, the note will be deleted.
    /// </summary>
    /// <param name="id">Unique idetifier for the note.</param>
    /// <param name="contactId">Unique identifier for the contact.</param>
    /// <returns>
    /// Response message indicating success or failure of the
    /// request.
    /// </returns>
    [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [SwaggerResponseRemoveDefaults]
    [Route("api/contacts/{contactId}/notes/{id}")]
    public IHttpActionResult DeleteNoteFromContact(Guid id, Guid contactId)
    {
      // Both identifiers must be non-empty. If either one is empty the request ends here and the
      // service is not reached.
      if (contactId == Guid.Empty || id == Guid.Empty)
      {
        return BadRequest();
      }

      // DeleteContactNote takes the note first and the contact second, the reverse of this
      // method's parameters. Both are Guids, so swapped arguments would still compile.
      if (!Service.DeleteContactNote(id, contactId, User.Framework))
      {
        return NotFound();
      }

      return NoContent();
    }

    /// <summary>
    /// Disassociates a note from a contact.
    /// </summary>
    /// <param name="id">Unique identifier for the note.</param>
    /// <param name="contactId">Unique identifier for the contact.</param>
    /// <returns>
    /// Response message indicating success or failure of the
    /// request.
    /// </returns>
    [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [SwaggerResponseRemoveDefaults]
    [HttpPost]
    [Route("api/notes/{id}/contacts/{contactID}")]
    public IHttpActionResult DEPRECATE_DisassociateNoteFromContact(Guid id, Guid contactId)
    {
      // This shares its route template with DisassociateNoteFromContact and PutContactInNote; only
      // the HTTP verb tells them apart. It delegates so that a POST behaves exactly like the
      // DELETE route, including its empty-identifier checks.
      return DisassociateNoteFromContact(id, contactId);
    }

    /// <summary>
    /// Disassociates a note from a contact.
    /// </summary>
    /// <param name="id">Unique identifier for the note.</param>
    /// <param name="contactId">Unique identifier for the contact.</param>
    /// <returns>
    /// Response message indicating success or failure of the
    /// request.
    /// </returns>
    [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [SwaggerResponseRemoveDefaults]
    [HttpDelete]
    [Route("api/notes/{id}/contacts/{contactID}")]
    public IHttpActionResult DisassociateNoteFromContact(Guid id, Guid contactId)
    {
      // Both identifiers must be non-empty before the link is removed. An empty one yields
      // BadRequest rather than NotFound.
      if (id == Guid.Empty || contactId == Guid.Empty)
      {
        return BadRequest();
      }

      // RemoveContact takes the note first and the contact second, as DeleteContactNote does. This
      // only unlinks the pair, whereas DeleteNoteFromContact may also delete the note.
      if (!Service.RemoveContact(id, contactId, User.Framework))
      {
        return NotFound();
      }

      return NoContent();
    }
    
    /// <summary>
    /// Gets a Note based upon the supplied unique identifier.
    /// </summary>
    /// <param name="id">Unique identifier for the note.</param>
    /// <param name="format">The level of detail for the note records.</param>
    /// <returns>
    /// The requested <see cref="Note"/> model.
    /// </returns>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Note))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [ResponseType(typeof(Note))]
    [Route("api/notes/{id}", Name="get:note")]
    public IHttpActionResult Get(Guid id, DetailFormats format = DetailFormats.Default)
    {
      // An empty identifier is answered with BadRequest rather than NotFound, and the service is
      // not called.
      if (id == Guid.Empty)
      {
        return BadRequest();
      }

      var retVal = Service.Get(id, format, User.Framework, User.Instance.Mappers);

      // A null result and a model with an empty ID are both treated as a missing note. Either way
      // the caller gets NotFound, never an empty model.
      if (null == retVal || retVal.ID == Guid.Empty)
      {
        return NotFound();
      }

      return Ok(retVal);
    }

    /// <summary>
    /// Gets a collection of notes based upon the associated company
    /// unique identifier.
    /// </summary>
    /// <param name="id">Unique identifier for the company.</param>
    /// <param name="format">The level of detail for the note records.</param>
    /// <param name="options">OData query options.</param>
    /// <returns>
    /// An enumerable collection of <see cref="Note"/> models.
    /// </returns>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Note>))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [ResponseType(typeof(IEnumerable<Note>))]
    [Route("api/companies/{id}/notes", Name = "get:CompanyNotes")]
    [Paginated("get:CompanyNotes")]
    public IHttpActionResult GetByCompanies(Guid id, DetailFormats format = DetailFormats.Default, ODataQueryOptions<Note> options = null)
    {
      // The same empty-identifier rule applies to every list route. An empty parent ID returns
      // BadRequest rather than an empty page.
      if (id == Guid.Empty)
      {
        return BadRequest();
      }

      // A fresh Pagination per request is handed to the service and then to PaginationContent with
      // the same instance. The service call must therefore come before building the response.
      var pagination = new Pagination();
      // When no options are supplied they stay null and are passed through unchanged. The service
      // receives the same arguments from every list route except the parent identifier.
      var source = Service.GetByCompany(id, format, User.Framework, User.Instance.Mappers, options, pagination);

      return PaginationContent<Note>(source, pagination);
    }

    /// <summary>
    /// Gets a collection of notes based upon the associated contact
    /// unique identifier.
    /// </summary>
    /// <param name="id">Unique identifier for the contact.</param>
    /// <param name="format">The level of detail for the note records.</param>
    /// <param name="options">OData query options.</param>
    /// <returns>
    /// An enumerable collection of <see cref="Note"/> models.
    /// </returns>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Note>))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [ResponseType(typeof(IEnumerable<Note>))]
    [Route("api/contacts/{id}/notes", Name = "get:ContactNotes")]
    [Paginated("get:ContactNotes")]
    public IHttpActionResult GetByContact(Guid id, DetailFormats format = DetailFormats.Default, ODataQueryOptions<Note> options = null)
    {
      if (id == Guid.Empty)
      {
        return BadRequest();
      }

      var pagination = new Pagination();
      var source = Service.GetByContact(id, format, User.Framework, User.Instance.Mappers, options, pagination);

      return PaginationContent<Note>(source, pagination);
    }

    /// <summary>
    /// Gets a collection of notes based upon the associated group
    /// unique identifier.
    /// </summary>
    /// <param name="id">Unique identifier for the group.</param>
    /// <param name="format">The level of detail for the note records.</param>
    /// <param name="options">OData query options.</param>
    /// <returns>
    /// An enumerable collection of <see cref="Note"/> models.
    /// </returns>
    /// <remarks>
    /// This interface should now be considered deprecated.
    /// </remarks>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Note>))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [ResponseType(typeof(IEnumerable<Note>))]
    [Route("api/group/{id}/notes", Name = "get:DeprecatedGroupNotes")]
    [Paginated("get:GroupNotes")]
    [Obsolete]
    public IHttpActionResult GetByGroupDep(Guid id, DetailFormats format = DetailFormats.Default, ODataQueryOptions<Note> options = null)
    {
      // This relies on GetByGroup for all validation. Its Paginated attribute names
      // "get:GroupNotes", the route of GetByGroup, rather than its own route name, so renaming
      // that route affects both endpoints.
      return GetByGroup(id, format, options);
    }

    /// <summary>
    /// Gets a collection of notes based upon the associated group
    /// unique identifier.
    /// </summary>
    /// <param name="id">Unique identifier for the group.</param>
    /// <param name="format">The level of detail for the note records.</param>
    /// <param name="options">OData query options.</param>
    /// <returns>
    /// An enumerable collection of <see cref="Note"/> models.
    /// </returns>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Note>))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [ResponseType(typeof(IEnumerable<Note>))]
    [Route("api/groups/{id}/notes", Name = "get:GroupNotes")]
    [Paginated("get:GroupNotes")]
    public IHttpActionResult GetByGroup(Guid id, DetailFormats format = DetailFormats.Default, ODataQueryOptions<Note> options = null)
    {
      if (id == Guid.Empty)
      {
        return BadRequest();
      }

      var pagination = new Pagination();
      var source = Service.GetByGroup(id, format, User.Framework, User.Instance.Mappers, options, pagination);

      return PaginationContent<Note>(source, pagination);
    }

    /// <summary>
    /// Gets a collection of notes based upon the associated opportunity
    /// unique identifier.
    /// </summary>
    /// <param name="id">Unique identifier for the opportunity.</param>
    /// <param name="format">The level of detail for the note records.</param>
    /// <param name="options">OData query options.</param>
    /// <returns>
    /// An enumerable collection of <see cref="Note"/> models.
    /// </returns>
    /// <remarks>
    /// This interface should now be considered deprecated.
    /// </remarks>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Note>))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [ResponseType(typeof(IEnumerable<Note>))]
    [Route("api/opportunity/{id}/notes", Name = "get:OpportunityNotesDep")]
    [Paginated("get:OpportunityNotesDep")]
    [Obsolete]
    public IHttpActionResult GetByOpportunityDeprecated(Guid id, DetailFormats format = DetailFormats.Default, ODataQueryOptions<Note> options = null)
    {
      // This delegates to GetByOpportunity for validation and paging. Unlike the deprecated group
      // route, its Paginated attribute names this route's own route name.
      return GetByOpportunity(id, format, options);
    }

    /// <summary>
    /// Gets a collection of notes based upon the associated opportunity
    /// unique identifier.
    /// </summary>
    /// <param name="id">Unique identifier for the opportunity.</param>
    /// <param name="format">The level of detail for the note records.</param>
    /// <param name="options">OData query options.</param>
    /// <returns>
    /// An enumerable collection of <see cref="Note"/> models.
    /// </returns>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Note>))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [ResponseType(typeof(IEnumerable<Note>))]
    [Route("api/opportunities/{id}/notes", Name = "get:OpportunityNotes")]
    [Paginated("get:OpportunityNotes")]
    public IHttpActionResult GetByOpportunity(Guid id, DetailFormats format = DetailFormats.Default, ODataQueryOptions<Note> options = null)
    {
      if (id == Guid.Empty)
      {
        return BadRequest();
      }

      var pagination = new Pagination();
      var source = Service.GetByOpportunity(id, format, User.Framework, User.Instance.Mappers, options, pagination);

      return PaginationContent<Note>(source, pagination);
    }

    /// <summary>
    /// Provides partial updates to the note based upon the supplied model.
    /// </summary>
    /// <param name="id">The unique identifier of the resource.</param>
    /// <param name="note">The updated resource data.</param>
    /// <param name="format">The level of detail for the returned content.</param>
    /// <returns>
    /// The updated resoource appropriately and optionally wrapped
    /// within the response message.
    /// </returns>
    /// <remarks>
    /// Patch updates skip the CRM record validation business
    /// rules. The patch update method expects that smaller amounts
    /// of changes will be peristed using this partial update route
    /// request/method.
    /// 
    /// Additionally, do not try to use the patch update routes to
    /// persist large amounts of record information. Use the
    /// regular update routes, or create new resources for large
    /// portions of resource data.
    /// </remarks>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Note))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [ResponseType(typeof(Note))]
    [HttpPatch]
    [Route("api/notes/{id}")]
    public IHttpActionResult Patch(Guid id, Note note, DetailFormats format = DetailFormats.Default)
    {
      // The ID in the URL must equal the ID in the body. Without this check a request to one
      // note's address could update a different note named in the body.
      if (null == note || id == Guid.Empty || id != note.ID)
      {
        return BadRequest();
      }

      // Passing true here, where Put passes false, is the only difference between the two update
      // routes. The remarks above describe that difference, so swapping or dropping the flag
      // changes what a PATCH skips.
      var retVal = Service.Update(note, format, User.Framework, User.Instance.Mappers, true);

      if (null == retVal || retVal.ID == Guid.Empty)
      {
        return NotFound();
      }

      return Ok(retVal);
    }

    /// <summary>
    /// Creates a new Note and associates it to the
    /// contact related to the existing note supplied.
    /// </summary>
    /// <param name="note">
    /// Partial note that should contain at least 
    /// one associated contact. The note will be appended
    /// to the resulting contact's notes.
    /// </param>
    /// <param name="format">The level of detail for the note records.</param>
    /// <returns>
    /// The created <see cref="Note"/> model.
    /// </returns>
    /// <remarks>
    /// This interface is being considered depreacted. This logic is better
    /// suited as a nested route. E.g. api/contacts/{id}/notes.
    /// </remarks>
    [SwaggerResponseRemoveDefaults]
    [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(Note))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [ResponseType(typeof(Note))]
    [Route("api/notes")]
    public IHttpActionResult Post(Note note, DetailFormats format = DetailFormats.Default)
    {
      // A new note must arrive without an ID, so the service assigns it. A body carrying any
      // non-empty ID is rejected before the service is called, even if that ID does not exist yet.
      if (null == note || note.ID != Guid.Empty)
      {
        return BadRequest();
      }

      var retVal = Service.CreateNote(note, format, User.Framework, User.Instance.Mappers);

      // Any null or ID-less result from creation is reported as NotFound, not as a server error.
      if (null == retVal || retVal.ID == Guid.Empty)
      {
        return NotFound();
      }

      // "get:note" must match the Name on the Route of Get, since the created response builds its
      // location from that route name with the new ID. Renaming either one breaks the Created
      // response for every new note.
      return CreatedContent<Note>("get:note", new { id = retVal.ID }, retVal);
    }

    /// <summary>
    /// Updates a Note based upon the supplied model.
    /// </summary>
    /// <param name="id">Unique identifier for the note.</param>
    /// <param name="note">The note to update.</param>
    /// <param name="format">The level of detail for the note records.</param>
    /// <returns>
    /// The updated <see cref="Note"/> model.
    /// </returns>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Note))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [ResponseType(typeof(Note))]
    [Route("api/notes/{id}")]
    public IHttpActionResult Put(Guid id, Note note, DetailFormats format = DetailFormats.Default)
    {
      // As with Patch, a body whose ID differs from the URL is rejected, so the URL always names
      // the note that gets replaced.
      if (null == note || id == Guid.Empty || id != note.ID)
      {
        return BadRequest();
      }

      // The false flag is what sets this full update apart from Patch, which sends the same model
      // with true.
      var retVal = Service.Update(note, format, User.Framework, User.Instance.Mappers, false);

      if (null == retVal || retVal.ID == Guid.Empty)
      {
        return NotFound();
      }

      return Ok(retVal);
    }

    /// <summary>
    /// Puts a contact in a note as a primary contact.
    /// </summary>
    /// <param name="id">Unique idetifier for the note.</param>
    /// <param name="contactId">Unique identifier for the contact.</param>
    /// <returns>
    /// Response message indicating success or failure of the
    /// request.
    /// </returns>
    [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Note))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
    [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
    [SwaggerResponseRemoveDefaults]
    [Route("api/notes/{id}/contacts/{contactID}")]
    public IHttpActionResult PutContactInNote(Guid id, Guid contactId)
    {
      // Both the note and the contact identifier must be non-empty before the contact is added.
      if (id == Guid.Empty || contactId == Guid.Empty)
      {
        return BadRequest();
      }

      // No verb attribute is set here, so Web API maps this method to PUT because its name starts
      // with "Put". Renaming it would change which verb reaches it on the template it shares with
      // the POST and DELETE routes.
      var retVal = Service.AddContact(id, contactId, User.Framework, User.Instance.Mappers);

      // A null result or one without an ID becomes NotFound. On success the response body is the
      // note returned by the service, not an empty body.
      if (null == retVal || retVal.ID == Guid.Empty)
      {
        return NotFound();
      }

      return Ok(retVal);
    }
  }
}
