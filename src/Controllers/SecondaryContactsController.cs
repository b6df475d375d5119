using act.web.api.Attributes;
using act.web.api.Services;
using act.web.api.models.Contacts;
using act.web.api.models.Utilities;
using log4net;
using Microsoft.AspNet.OData.Query;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;


namespace act.web.api.Controllers
{
    /// <summary>
    /// PRIVATE API:  secondary email controller contacts
    /// This controller allows adding, updating and removing secondary contacts to the system.
    /// </summary>
    public class SecondaryContactsController : BaseActAPIController
    {
        /// <summary>
        ///     Gets or sets the Contact service.
        /// </summary>
        /// <value>The Contact service.</value>
        private IContactsService Service { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecondaryContactsController" /> class.
        /// </summary>
        /// <param name="service">The Contact service.</param>
        /// <param name="logger">The logger.</param>
        public SecondaryContactsController(IContactsService service, ILog logger)
            : base(logger)
        {
            Service = service;
        }

        // GET api/contacts/{contactId}/secondary-contacts/{id}

        /// <summary>
        /// Gets the secondary contact.
        /// </summary>
        /// <param name="contactId">The contact Id (or email of Type ContactEmailPrimary).</param>
        /// <param name="id">The Id of the secondary contact.</param>
        /// <returns>A Contact object with the specified Id.</returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Contact))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Contact))]
        [Route("api/contacts/{contactId}/secondary-contacts/{id}")]
        public IHttpActionResult Get(Guid contactId, Guid id)
        {
            // Both the parent and the secondary id are required. If either is Guid.Empty, the
            // action answers 400 before any lookup.
            if (id == Guid.Empty ||
                contactId == Guid.Empty)
            {
                return BadRequest();
            }

            Contact result = Service.GetSecondary(contactId, id, User.Framework, User.Instance.Mappers);

            // A null result and a contact whose ID is Guid.Empty are both answered with 404. Only
            // a contact with a real ID is returned to the client.
            if (result == null ||
                result.ID == Guid.Empty)
            {
                return NotFound();
            }

            return Ok(result);
        }

        // GET api/contacts/{contactId}/secondary-contacts

        /// <summary>
        /// Gets the secondary contacts of the specified contact.
        /// </summary>
        /// <param name="contactId">The contact Id (or email of Type ContactEmailPrimary).</param>
        /// <param name="options">$filter allows to specify our search criteria, $select allows to limit our property set, and $expand allows to grab nested set in one shot, etc. </param>
        /// <returns>The collection of secondary contacts assigned to the retreived contact. </returns>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Paginated("DefaultApi")]
        [ResponseType(typeof(IEnumerable<Contact>))]
        [Route("api/contacts/{contactId}/secondary-contacts")]
        public IHttpActionResult Get(Guid contactId, ODataQueryOptions<Contact> options)
        {
            // A new Pagination is created for each request, so page details from one call never
            // carry over to another.
            Pagination pagination = new Pagination();
            // The service receives the OData options and the Pagination instance created above.
            // The same instance is then handed to PaginationContent, so the response reports
            // whatever the service left in it.
            var result = Service.GetSecondary(contactId, User.Framework, User.Instance.Mappers, options, pagination);
            return PaginationContent<Contact>(result, pagination);
        }

        // POST api/contacts/{contactId}/secondary-contacts
        /// <summary>
        /// Creates a new secondary contact.
        /// </summary>
        /// <param name="contactId">The contact Id (or email of Type ContactEmailPrimary).</param>
        /// <param name="contact">The new secondary contact.</param>
        /// <returns>The new secondary contact with all its relevant information.</returns>
        /// <remarks>
        /// Please notice, that along the new contact, the API will receive.
        /// 1, The contact parent (the owner) should be mandatory provided in the format: 
        /// <code>{contactId}</code>
        /// It could be either the contact Id, or the contact primary email.
        /// 2, The secondary contact information. 
        /// We only allow the following values in the new Contact: LocalName, FirstName, MiddleName, LastName, Email, and the list of phones and addresses. 
        /// An error will be returned if no local name is provided in the Contact. Any other values sent in the new Contact will be ignored.
        /// </remarks>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(Contact))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/contacts/{contactId}/secondary-contacts")]
        [ResponseType(typeof(Contact))]
        public IHttpActionResult Post(Guid contactId, Contact contact)
        {
            // The new secondary contact must not carry an ID, and the parent contactId must be
            // set. The ID comes from the created contact and feeds the Location link.
            if (contact == null || 
                contact.ID != Guid.Empty ||
                contactId == Guid.Empty)
            {
                return BadRequest();
            }

            // exceededLimit starts false and is passed by ref. The header below reports the value
            // left in it after CreateSecondary returns, whatever the service set.
            var exceededLimit = false;
            Contact result = Service.CreateSecondary(contactId, ref exceededLimit, contact, User.Framework, User.Instance.Mappers);

            // The empty-ID check mirrors the read path. A result without an ID gets no Location
            // link and no limit header.
            if (result == null || 
                result.ID == Guid.Empty)
            {
                return NotFound();
            }

            // The header is added on every successful create. bool.ToString() gives "True" or
            // "False", so clients reading it must expect that casing. No header is sent when the
            // action returns 400 or 404.
            AddHeader("Act-Exceeded-Contact-Limits", exceededLimit.ToString());
            // The Location link is built from the route named "get:Contact" with controller
            // "contacts" and the new secondary contact's ID. The link therefore depends on that
            // route name existing in the route table.
            return CreatedContent("get:Contact", new { controller = "contacts", action = "Get", contactId = result.ID }, result);
        }
        
        /// <summary>
        /// Updates a secondary contact.
        /// </summary>
        /// <param name="contactId">The contact Id (or email of Type ContactEmailPrimary).</param>
        /// <param name="id">The Id of the secondary contact.</param>
        /// <param name="contact">The contact to update.</param>
        /// <returns>The updated secondary contact.</returns>
        /// <remarks>
        /// We only allow the following fields to be sent in the Contact: LocalName, FirstName, MiddleName, LastName, Email, and the list of phones and addresses. 
        /// Any other values sent in the Contact will be ignored.
        /// If addresses and phones are sent, the sent values will be used to replace the existing ones, so all the addresses or phones must be send back.
        /// <br/><br/>
        /// Please notice, that along with the user data, the API will receive the contact record ID as a parameter. 
        /// Hence, in this example we understand that an update over a virtual URI will be triggered here:
        /// <code>PUT api/contacts/{id}/secondary-contacts/{id}</code>
        /// </remarks>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Contact))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/contacts/{contactId}/secondary-contacts/{id}")]
        [ResponseType(typeof(Contact))]
        public IHttpActionResult Put(Guid contactId, Guid id, Contact contact)
        {
            // contact.ID must equal the route id, so the URL and the body name the same secondary
            // contact. The parent is taken only from the route contactId.
            if (contact == null || 
                contactId == Guid.Empty ||
                id == Guid.Empty ||
                id != contact.ID)
            {
                return BadRequest();
            }

            // The last argument is false here and true in Patch; everything else in the two
            // actions is identical. Per the remarks, phones and addresses that are sent replace
            // the existing lists in both modes.
            Contact result = Service.UpdateSecondary(contactId, contact, User.Framework, User.Instance.Mappers, false);

            // Null or an empty ID both mean no updated contact came back, and either is answered
            // with 404.
            if (result == null ||
                result.ID == Guid.Empty)
            {
                return NotFound();
            }

            return Ok(result);
        }

        /// <summary>
        /// Updates a secondary contact.
        /// </summary>
        /// <param name="contactId">The contact Id (or email of Type ContactEmailPrimary).</param>
        /// <param name="id">The Id of the secondary contact.</param>
        /// <param name="contact">The secondary contact to update.</param>
        /// <returns>The updated secondary contact.</returns>
        /// <remarks>
        /// This is a partial method, and will only attempt to update the properties sent in the contact
        /// We only allow the following fields to be sent in the Contact: LocalName, FirstName, MiddleName, LastName, Email, and the list of phones and addresses. 
        /// Any other values sent in the Contact will be ignored.
        /// <br/><br/>
        /// If addresses and phones are sent, the sent values will be used to replace the existing ones, so all the addresses or phones must be send back.
        /// <br/><br/>
        /// Please notice, that along with the user data, the API will receive the contact record ID as a parameter. 
        /// Hence, in this example we understand that an update over a virtual URI will be triggered here:
        /// <code>PATCH api/contacts/{id}/secondary-contacts/{id}</code>
        /// </remarks>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Contact))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/contacts/{contactId}/secondary-contacts/{id}")]
        [ResponseType(typeof(Contact))]
        public IHttpActionResult Patch(Guid contactId, Guid id, Contact contact)
        {
            if (contact == null || 
                contactId == Guid.Empty ||
                id == Guid.Empty ||
                id != contact.ID)
            {
                return BadRequest();
            }

            // This is the same call as Put with the last argument set to true. A PATCH body must
            // still carry the secondary contact's ID equal to the route id.
            Contact result = Service.UpdateSecondary(contactId, contact, User.Framework, User.Instance.Mappers, true);

            if (result == null ||
                result.ID == Guid.Empty)
            {
                return NotFound();
            }

            return Ok(result);
        }

        // DELETE api/contacts/{contactId}/secondary-contacts/{id}

        /// <summary>
        /// Deletes a secondary contact.
        /// </summary>
        /// <param name="contactId">The contact Id (or email of Type ContactEmailPrimary).</param>
        /// <param name="id">The Id of the secondary contact.</param>
        /// <returns>IHttpActionResult.</returns>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/contacts/{contactId}/secondary-contacts/{id}")]
        public IHttpActionResult Delete(Guid contactId, Guid id)
        {
            // Both ids are required. An empty parent or secondary id is answered with 400 before
            // the service is called.
            if (id == Guid.Empty ||
                contactId == Guid.Empty)
            {
                return BadRequest();
            }

            // The service returns only a flag. false becomes 404, and no contact is returned, so
            // no Mappers are passed.
            bool result = Service.DeleteSecondary(contactId, id, User.Framework);

            if (result == false)
            {
                return NotFound();
            }

            return NoContent();
        }

        /// <summary>
        /// Promotes the secondary contact to a primary contact, and then the previous primary contact is added to the list of secondary contacts.
        /// </summary>
        /// <param name="contactId">The contact Id (or email of Type ContactEmailPrimary).</param>
        /// <param name="id">The Id of the secondary contact.</param>
        /// <returns>IHttpActionResult.</returns>
        /// <remarks>
        /// This endpoint will promote the secondary contact to a primary contact.
        /// The previous primary contact will be created as a new secondary contact.
        /// If the maximum number of secondary contacts is already reached, then
        /// the oldest (by creation date in ACT!) contact will get "deleted"
        /// (it won't be deleted from the database, but from the secondary contact list of the contact).
        /// </remarks>
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [Route("api/contacts/{contactId}/secondary-contacts/{id}/promote")]
        [ResponseType(typeof(IHttpActionResult))]
        public IHttpActionResult PutPromote(Guid contactId, Guid id)
        {
            // Both ids are required for the promote. If either is empty, the action returns 400
            // and the service is never asked to swap anything.
            if (id == Guid.Empty ||
                contactId == Guid.Empty)
            {
                return BadRequest();
            }

            // The whole swap happens inside this one call, including dropping the oldest secondary
            // when the list is full. The controller sees only success or failure, and every
            // failure maps to 404.
            bool result = Service.PromoteSecondary(contactId, id, User.Framework);

            if (result == false)
            {
                return NotFound();
            }

            // A successful promote answers 204 with no body. The client must re-read the contact
            // to see the new primary.
            return NoContent();
        }
    }
}
