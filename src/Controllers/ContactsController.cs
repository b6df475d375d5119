using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.ModelBinding;
using Act.SDK.Mapping.ModelBinders;
using act.web.api.Attributes;
using act.web.api.models.Contacts;
using act.web.api.models.Users;
using act.web.api.Services;
using log4net;
using Microsoft.AspNet.OData.Query;
using Swashbuckle.Swagger.Annotations;
using IAnalyticService = act.web.api.Services.IAnalyticService;
using ICompaniesService = act.web.api.Services.ICompaniesService;
using IContactsService = act.web.api.Services.IContactsService;
using IGroupService = act.web.api.Services.IGroupService;
using IOpportunitiesService = act.web.api.Services.IOpportunitiesService;

namespace act.web.api.Controllers
{
	/// <summary>
	///     Contact related apis
	/// </summary>
	public class ContactsController : BaseActAPIController
	{
		/// <summary>
		/// No action here carries an Http verb attribute, so Web API takes each action's verb from
		/// its name prefix: Get, Put, Patch, Post or Delete. Several templates are shared by
		/// actions that differ only in that prefix, such as api/contacts/{contactId} and
		/// api/companies/{companyId}/associated-contacts. Renaming an action can therefore move it
		/// to another verb, or make two actions claim the same verb and template.
		/// </summary>
		public ContactsController(IContactsService contactService, ICompaniesService companyService, IGroupService groupService, IAnalyticService analyticService, IOpportunitiesService opportunityService, ILog logger) : base(logger)
		{
			// The services are stored as given and never replaced. Actions pass User.Framework,
			// and most also User.Instance.Mappers, on each call instead of keeping per-user state
			// in the controller.
			AnalyticService = analyticService;
			CompanyService = companyService;
			ContactService = contactService;
			GroupService = groupService;
			OpportunityService = opportunityService;
		}

		private IAnalyticService AnalyticService { get; set; }
		private ICompaniesService CompanyService { get; set; }
		private IContactsService ContactService { get; set; }
		private IGroupService GroupService { get; set; }
		private IOpportunitiesService OpportunityService { get; set; }

		/// <summary>
		///     Deletes a contact from group.
		/// </summary>
		/// <param name="groupId">Id of the group.</param>
		/// <param name="contactId">Id of the contact.</param>
		/// <returns>An HTTP status code.</returns>
		/// <returns>
		/// NoContent (204)
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no contacts are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[Route("api/groups/{groupId}/contacts/{contactId}", Name = "delete:DeprecatedAssociatedContactFromGroup")]
		[ApiExplorerSettings(IgnoreApi = true)]
		[Obsolete]
		[SwaggerResponseRemoveDefaults]
		[SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult DeleteDeprecatedAssociatedContactFromGroup(Guid groupId, Guid contactId)
		{
			// Check options
			if ((groupId == Guid.Empty) || (contactId == Guid.Empty))
			{
				// Either id being Guid.Empty gives 400 before the service is called.
				return BadRequest();
			}

			// This deprecated single-contact removal passes no mappers, unlike the list-based
			// group removal. Any false from the service gives 404.
			if (!GroupService.DeleteContact(groupId, contactId, User.Framework))
			{
				return NotFound();
			}

			return NoContent();
		}

		/// <summary>
		///     Disassociates a contact from a company.
		/// </summary>
		/// <param name="companyId">Unique identifier of the company</param>
		/// <param name="contactId">Unique identifier of the contact to remove</param>
		/// <returns>An HTTP status code.</returns>
		/// <returns>
		/// NoContent (204)
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no contacts are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[Route("api/companies/{companyId}/associated-contacts/{contactId}", Name = "delete:AssociatedContactFromCompany")]
		[SwaggerResponseRemoveDefaults]
		[SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult DeleteAssociatedContactsFromCompany(Guid companyId, Guid contactId)
		{
			// The single route id is wrapped in a one-item list so the route form and the body
			// form share one validation and service path. For example, .../associated-contacts/x
			// becomes Contacts = [x]. Because the list is never empty, the only 400 from this
			// route is for an empty companyId.
			var contactList = new ContactListRequest
			{
					Contacts = new[] { contactId }
			};

			// Overload resolution picks the ContactListRequest overload because the second
			// argument is not a Guid.
			return DeleteAssociatedContactsFromCompany(companyId, contactList);
		}

		/// <summary>
		///     Disassociates a contact or a list of contacts to a company.
		/// </summary>
		/// <param name="companyId">Unique identifier of the company</param>
		/// <param name="contactList">Payload that has all the information on the contacts to remove</param>
		/// <returns>An HTTP status code.</returns>
		/// <returns>
		/// NoContent (204)
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no company is matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[Route("api/companies/{companyId}/associated-contacts", Name = "delete:AssociatedContactsFromCompany")]
		[SwaggerResponseRemoveDefaults]
		[SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult DeleteAssociatedContactsFromCompany(Guid companyId, [FromBody] ContactListRequest contactList)
		{
			// Check options
			if ((companyId == Guid.Empty) ||
					(contactList?.Contacts == null) ||
					(contactList.Contacts.Length == 0))
			{
				// The company id and a non-empty list are required. The contact ids in the list,
				// including Guid.Empty or repeats, are passed on unchecked.
				return BadRequest();
			}

			// True from DeleteContacts gives 204 and false gives 404. No other outcome is
			// distinguished.
			if (CompanyService.DeleteContacts(companyId, contactList.Contacts, User.Framework, User.Instance.Mappers))
			{
				return NoContent();
			}

			return NotFound();
		}

		/// <summary>
		///     Disassociates a contact from a group
		/// </summary>
		/// <param name="groupId">Unique identifier of the group</param>
		/// <param name="contactId">Unique identifier of the contact to remove</param>
		/// <returns>An HTTP status code.</returns>
		/// <returns>
		/// NoContent (204)
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no contacts are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[Route("api/groups/{groupId}/associated-contacts/{contactId}", Name = "delete:AssociatedContactFromGroup")]
		[SwaggerResponseRemoveDefaults]
		[SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult DeleteAssociatedContactsFromGroup(Guid groupId, Guid contactId)
		{
			// Same one-item wrapping as for companies, so the only 400 from this route is for an
			// empty groupId.
			var contactList = new ContactListRequest
					{
							Contacts = new[] { contactId }
					};

			return DeleteAssociatedContactsFromGroup(groupId, contactList);
		}

		/// <summary>
		///     Disassociates a contact or a list of contacts to a group.
		/// </summary>
		/// <param name="groupId">Unique identifier of the group</param>
		/// <param name="contactList">Payload that has all the information on the contacts to remove</param>
		/// <returns>An HTTP status code.</returns>
		/// <returns>
		/// NoContent (204)
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no contacts are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[Route("api/groups/{groupId}/associated-contacts", Name = "delete:AssociatedContactsFromGroup")]
		[SwaggerResponseRemoveDefaults]
		[SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult DeleteAssociatedContactsFromGroup(Guid groupId, [FromBody] ContactListRequest contactList)
		{
			// Check options
			if ((groupId == Guid.Empty) ||
					(contactList?.Contacts == null) ||
					(contactList.Contacts.Length == 0))
			{
				// The group id and a non-empty list are required. The contact ids in the list are
				// passed on unchecked.
				return BadRequest();
			}

			// True from DeleteContacts gives 204; any false gives 404.
			if (GroupService.DeleteContacts(groupId, contactList.Contacts, User.Framework, User.Instance.Mappers))
			{
				return NoContent();
			}

			return NotFound();
		}

		/// <summary>
		///     Disassociates a contact to an opportunity
		/// </summary>
		/// <param name="opportunityId">Unique identifier of the opportunity</param>
		/// <param name="contactId">Unique identifier of the contact to remove</param>
		/// <returns>A list of all the remaining contacts associated to the opportunity</returns>
		/// <returns>
		///     NoContent (204), if any contact is removed
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no contacts are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/opportunities/{opportunityId}/associated-contacts/{contactId}", Name = "delete:AssociatedContactFromOpportunity")]
		[SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult DeleteAssociatedContactsFromOpportunity(Guid opportunityId, Guid contactId)
		{
			// With exactly one item, the list check in the overload always passes. Any 400 from
			// this route therefore means RemoveContacts returned false.
			var contactList = new ContactListRequest
					{
							Contacts = new[] { contactId }
					};

			// Overload resolution picks the ContactListRequest overload because the second
			// argument is not a Guid.
			return DeleteAssociatedContactsFromOpportunity(opportunityId, contactList);
		}

		/// <summary>
		///     Disassociates a contact or a list of contacts to an opportunity
		/// </summary>
		/// <param name="opportunityId">Unique identifier of the opportunity</param>
		/// <param name="contactList">Payload that has all the information on the contacts to remove</param>
		/// <returns>An HTTP status code.</returns>
		/// <returns>
		///     NoContent (204), if any contact is removed
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no contacts are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/opportunities/{opportunityId}/associated-contacts", Name = "delete:AssociatedContactsFromOpportunity")]
		[SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult DeleteAssociatedContactsFromOpportunity(Guid opportunityId, ContactListRequest contactList)
		{
			// Check options
			if ((contactList?.Contacts == null) || !contactList.Contacts.Any())
			{
				// A missing body, a null list and an empty list all give 400.
				return BadRequest();
			}

			// Try to remove contacts
			if (!OpportunityService.RemoveContacts(opportunityId, contactList.Contacts.ToArray(), User.Framework, User.Instance.Mappers))
			{
				// A false from RemoveContacts gives 400. The company and group removals answer 404
				// in the same case, so callers of this route must read 400 as a failed removal
				// too.
				return BadRequest();
			}

			return NoContent();
		}

		/// <summary>
		///     Removes a contact.
		/// </summary>
		/// <param name="contactId">Unique identifier of the contact</param>
		/// <returns>A Success or Fail status</returns>
		/// <returns>
		///     NoContent (204), if remove process is success
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Forbidden (403), if the request is authenticated but not authorized
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[Route("api/contacts/{contactId}", Name = "delete:Contact")]
		[SwaggerResponseRemoveDefaults]
		[SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult DeleteContact(Guid contactId)
		{
			// Check contact id
			if (contactId == Guid.Empty)
			{
				// An empty id gives 400 without calling the service.
				return BadRequest();
			}

			// Delete contact
			if (!ContactService.Delete(contactId, User.Framework))
			{
				// Delete reports only a bool, and any false gives 404.
				return NotFound();
			}

			return NoContent();
		}

		/// <summary>
		///     Gets a paginated list of contacts for the associated company.
		/// </summary>
		/// <param name="companyId">Id of the company to retrieve contacts from.</param>
		/// <param name="options">
		///     This parameter adds support for OData queries.
		///     This API supports $expand and $select. The available fields are documented in the Contact data model.
		///     This API doesn't support $filter.
		/// </param>
		/// <returns>An IQueryable of Contact.</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[Paginated("get:AssociatedContactsFromCompany")]
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/companies/{companyId}/associated-contacts", Name = "get:AssociatedContactsFromCompany")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult GetAssociatedContactsFromCompany(Guid companyId, ODataQueryOptions<Contact> options)
		{
			// Check options
			if (companyId == Guid.Empty)
			{
				return BadRequest();
			}

			// Store total record count
			var pagination = new models.Utilities.Pagination();
			// A new Pagination is created for each request. The same instance goes to the service
			// with the OData options and then to PaginationContent. Creating it after the call, or
			// sharing it between requests, would send one request's page with another's counts.
			var results = ContactService.GetByCompany(companyId, User.Framework, User.Instance.Mappers, options, pagination);

			// The Paginated attribute's argument repeats this route's Name,
			// "get:AssociatedContactsFromCompany". Every paginated action in this controller keeps
			// the two equal, so change them together.
			return PaginationContent<Contact>(results, pagination);
		}

		/// <summary>
		///     Gets a paginated list of contacts for the associated group.
		/// </summary>
		/// <param name="groupId">Id of the group to retrieve contacts from.</param>
		/// <param name="options">
		///     This parameter adds support for OData queries.
		///     This API supports $expand and $select. The available fields are documented in the Contact data model.
		///     This API doesn't support $filter.
		/// </param>
		/// <returns>An IQueryable of Contact.</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[Paginated("get:AssociatedContactsFromGroup")]
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/groups/{groupId}/associated-contacts", Name = "get:AssociatedContactsFromGroup")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult GetAssociatedContactsFromGroup(Guid groupId, ODataQueryOptions<Contact> options)
		{
			// Check options
			if (groupId == Guid.Empty)
			{
				return BadRequest();
			}

			// Store total record count
			var pagination = new models.Utilities.Pagination();
			// Same Pagination handoff as for companies: one fresh instance passed to the service
			// and then to PaginationContent.
			var results = ContactService.GetByGroup(groupId, User.Framework, User.Instance.Mappers, options, pagination);

			return PaginationContent<Contact>(results, pagination);
		}

		/// <summary>
		///     Gets a paginated list of the contacts that are associated with the corresponding opportunity.
		/// </summary>
		/// <param name="opportunityId">Id of the opportunity</param>
		/// <param name="options">
		///     This parameter adds support for OData queries.
		///     This API supports $expand, $top, $skip, $orderby and $select. The available fields are documented in the Contact
		///     data model.
		///     This API doesn't support $filter.
		/// </param>
		/// <returns>An IQueryable of Contact data.</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[Paginated("get:AssociatedContactsFromOpportunity")]
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/opportunities/{opportunityId}/associated-contacts", Name = "get:AssociatedContactsFromOpportunity")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult GetAssociatedContactsFromOpportunity(Guid opportunityId, ODataQueryOptions<Contact> options)
		{
			// Check options
			if (opportunityId == Guid.Empty)
			{
				return BadRequest();
			}

			// Get total record count
			var pagination = new models.Utilities.Pagination();
			// Same Pagination handoff: one fresh instance passed to the service and then to
			// PaginationContent.
			var results = ContactService.GetByOpportunity(opportunityId, User.Framework, User.Instance.Mappers, options, pagination);

			return PaginationContent<Contact>(results, pagination);
		}

		/// <summary>
		///     Gets data for the specified contact.
		/// </summary>
		/// <param name="contactId">Unique identifier of the contact.</param>
		/// <returns>Contact data.</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Forbidden (403), if the request is authenticated but not authorized
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(Contact))]
		[Route("api/contacts/{contactId}", Name = "get:Contact")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Contact))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult GetContact(Guid contactId)
		{
			// Check options
			if (contactId == Guid.Empty)
			{
				return BadRequest();
			}

			// Retrieve contact
			var results = ContactService.Get(contactId, User.Framework, User.Instance.Mappers);
			// A result whose ID is Guid.Empty is treated as not found, the same as null.
			if ((results == null) || (results.ID == Guid.Empty))
			{
				return NotFound();
			}

			return Ok(results);
		}

		/// <summary>
		///     Gets a contact's accessors and editors per IReferencedCompanyAccessLevel
		/// </summary>
		/// <param name="contactId">ID of the contact</param>
		/// <returns>Access Level listing of the contact</returns>
		/// <returns>
		///     Forbidden (403), if the request is authenticated but not authorized
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[Route("api/contacts/{contactId}/access", Name = "get:contactAccessLevels")]
		[ResponseType(typeof(AccessLevel))]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(AccessLevel))]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult GetContactAccessLevel(Guid contactId)
		{
			var results = ContactService.GetContactAccessLevel(contactId, User.Framework);
			if (results != null)
			{
				return Ok(results);
			}

			// Every null result maps to 403 and this action has no 404 path. An unknown contact
			// and one the caller may not see therefore look the same to the client.
			return Forbidden();
		}

		/// <summary>
		///     Gets a paginated list of contacts. This API supports field queries, field projections,
		///     pagination and sorting.
		/// </summary>
		/// <param name="options">
		///     Determines standard OData URL query options.
		///     This API supports $top, $skip, $orderby and $select. The available fields are documented in the Contact data
		///     model.
		///     This API doesn't support $filter and $expand.
		/// </param>
		/// <returns>An IQueryable of Contact.</returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[Paginated("get:Contacts")]
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/contacts", Name = "get:Contacts")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult GetContacts(ODataQueryOptions<Contact> options)
		{
			// Retrieve contacts
			var pagination = new models.Utilities.Pagination();
			// The OData options are passed on as bound. The Pagination instance follows the same
			// create, fill and return order as the other list actions.
			var results = ContactService.Get(User.Framework, User.Instance.Mappers, options, pagination);

			return PaginationContent<Contact>(results, pagination);
		}

		/// <summary>
		///     Gets a paginated list of contacts for the specified groups.
		///     This API supports field queries, field projections, pagination and sorting.
		/// </summary>
		/// <param name="ids">Ids of the groups to retrieve the contacts from.</param>
		/// <param name="options">
		///     OData default parameter that allows selection of the data and the 'total-count'.
		///     This API supports $top, $skip, $orderby, $expand and $select. The available fields are documented in the Contact
		///     data model.
		///     This API doesn't support $filter.
		/// </param>
		/// <returns>A paginated list of contacts.</returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[Paginated("get:ContactsByGroupArray")]
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/group-contacts", Name = "get:ContactsByGroupArray")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult GetContactsByGroupArray([ModelBinder(typeof(CommaDelimitedModelBinder))] string[] ids = null, ODataQueryOptions<Contact> options = null)
		{
			// Check options
			if (ids == null || !ids.Any())
			{
				// ids is filled by CommaDelimitedModelBinder from one comma-separated value. A
				// missing value leaves the default null, and an empty array is treated the same
				// way.
				return BadRequest();
			}

			// Every entry must be a well-formed GUID. Guid.TryParse rejects text such as "abc",
			// so one bad entry gives 400 before the service is called.
			// Duplicates and Guid.Empty entries are not removed; they reach the service as given,
			// in the order sent.
			Guid parsedId;
			if (ids.Any(i => !Guid.TryParse(i, out parsedId)))
			{
				return BadRequest();
			}

			var groups = ids.Select(Guid.Parse).ToArray();

			// Read contacts data from service
			var pagination = new models.Utilities.Pagination();
			// Contacts for all the parsed group ids are fetched in one call, with a single
			// Pagination for the combined page.
			var results = ContactService.GetByGroup(groups, User.Framework, User.Instance.Mappers, options, pagination);

			return PaginationContent<Contact>(results, pagination);
		}

		/// <summary>
		///     Gets a paginated list of contacts for an opportunity. This API supports field queries, field projections,
		///     pagination and sorting.
		/// </summary>
		/// <param name="opportunityId">Id of the opportunity to retrieve contacts from.</param>
		/// <param name="options">
		///     This parameter ads support for OData queries.
		///     This API supports $expand and $select. The available fields are documented in the Contact data model.
		///     This API doesn't support $filter.
		/// </param>
		/// <returns>A paginated list of contacts.</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[Paginated("get:ContactsByOpportunity")]
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/opportunities/{opportunityId}/contacts", Name = "get:ContactsByOpportunity")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		[ApiExplorerSettings(IgnoreApi = true)]
		[Obsolete]
		public IHttpActionResult GetContactsByOpportunity(Guid opportunityId, ODataQueryOptions<Contact> options)
		{
			// Check options
			if (opportunityId == Guid.Empty)
			{
				return BadRequest();
			}

			// Store total record count
			var pagination = new models.Utilities.Pagination();
			// Same query and Pagination handoff as GetAssociatedContactsFromOpportunity, under an
			// older path that stays callable.
			var results = ContactService.GetByOpportunity(opportunityId, User.Framework, User.Instance.Mappers, options, pagination);

			return PaginationContent<Contact>(results, pagination);
		}

		/// <summary>
		///     Gets a paginated list of contacts in proximity.
		/// </summary>
		/// <param name="latitude">Centre point latitude</param>
		/// <param name="longitude">Centre point longitude</param>
		/// <param name="radius">Proximity radius from the centre point</param>
		/// <param name="options">
		///     This parameter adds support for OData queries.
		///     This API supports $top, $skip, $orderby, $expand and $select. The available fields are documented in the Contact
		///     data model.
		///     This API doesn't support $filter.
		/// </param>
		/// <returns>A list of Contacts</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[Paginated("get:ContactsNearby")]
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/contacts/nearby", Name = "get:ContactsNearby")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult GetContactsNearby(decimal latitude, decimal longitude, int radius, ODataQueryOptions<Contact> options)
		{
			// Retrieve contacts
			var pagination = new models.Utilities.Pagination();
			// api/contacts/nearby, webinfo, myrecord and duplicate share their leading segments
			// with api/contacts/{contactId}. Attribute routing ranks literal segments ahead of
			// parameter segments, so these literal routes are matched before the id template.
			var results = ContactService.GetNearby(latitude, longitude, radius, User.Framework, User.Instance.Mappers, options, pagination);

			return PaginationContent<Contact>(results, pagination);
		}

		/// <summary>
		///     Gets a paginated list of contacts websites and social profiles.
		/// </summary>
		/// <param name="options">
		///     This parameter adds support for OData queries.
		///     This API supports $top, $skip, $orderby and $select.
		///     This API doesn't support $filter and $expand.
		/// </param>
		/// <returns>A list of ContactWebInfo</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[Paginated("get:ContactWebInfo")]
		[ResponseType(typeof(IEnumerable<WebInfo>))]
		[Route("api/contacts/webinfo", Name = "get:ContactWebInfo")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<WebInfo>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult GetContactWebInfo(ODataQueryOptions<WebInfo> options)
		{
			// Retrieve contacts
			var results = ContactService.GetWebInfo(User.Framework, options);

			return Ok(results);
		}

		/// <summary>
		///     Gets profile information for the currently authenticated contact record.
		///     Data for the current record can only be retrieved by the record itself using this API.
		/// </summary>
		/// <returns>Contact Data.</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Forbidden (403), if the request is authenticated but not authorized
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(Contact))]
		[Route("api/contacts/myrecord", Name = "get:MyRecord")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Contact))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult GetMyRecord()
		{
			// Retrieve contact
			var results = ContactService.Get(User.Instance.ID, User.Framework, User.Instance.Mappers);
			// The record is looked up by User.Instance.ID, so no id is read from the request. A
			// null result or an empty ID gives 404.
			if ((results == null) || (results.ID == Guid.Empty))
			{
				return NotFound();
			}

			return Ok(results);
		}

		/// <summary>
		///     Update a contact.
		/// </summary>
		/// <param name="contactId">Unique identifier of the contact</param>
		/// <param name="contact">Contact data</param>
		/// <returns>Updated contact data.</returns>
		/// <returns>
		///     OK (200), if update is successful.
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     Forbidden (403), if the request is authenticated but not authorized
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[ResponseType(typeof(Contact))]
		[Route("api/contacts/{contactId}", Name = "patch:Contact")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Contact))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PatchContact(Guid contactId, Contact contact)
		{
			// Check data
			if (contact == null ||
					contactId == Guid.Empty ||
					contactId != contact.ID)
			{
				// The route id must be non-empty and equal the body's ID, so a request cannot name
				// one contact in the URL and send another in the body.
				return BadRequest();
			}

			// Update record
			var results = ContactService.Update(contact, User.Framework, User.Instance.Mappers, true);
			// This Update call matches the one in PutContact except for the last argument, true
			// here and false there. That flag is the only difference between PATCH and PUT on this
			// route.
			if ((results == null) || (results.ID == Guid.Empty))
			{
				return NotFound();
			}

			return Ok(results);
		}

		/// <summary>
		///     Creates a new contact.
		/// </summary>
		/// <param name="contact">Contact data</param>
		/// <returns>New contact record.</returns>
		/// <returns>
		///     Created (201), the request resulted in a new resource created before the response was sent.
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(Contact))]
		[Route("api/contacts", Name = "post:Contact")]
		[SwaggerResponseRemoveDefaults]
		[SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(Contact))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PostContact(Contact contact)
		{
			// Check data
			if (contact == null || contact.ID != Guid.Empty)
			{
				// A new contact must arrive with an empty ID. The ID of the created record is
				// taken from the service result, never from the request.
				return BadRequest();
			}

			// Create new record
			var exceed = false;
			// exceed starts false and is passed by ref, so only the service can change it. Its
			// final value is read after the call returns.
			var results = ContactService.Create(contact, ref exceed, User.Framework, User.Instance.Mappers);
			if ((results == null) || (results.ID == Guid.Empty))
			{
				// A failed create gets 404, not 400, and it carries no limit header because that
				// is added only below.
				return NotFound();
			}

			// The header is written only after a successful create. Its value is the
			// bool.ToString() text, "True" or "False". It is how the client learns what the
			// service reported in exceed, while the record itself is still returned with 201.
			AddHeader("Act-Exceeded-Contact-Limits", exceed.ToString());

			// The 201 response is built from the route name "get:Contact", the new record's ID
			// and the created record as body.
			return CreatedContent("get:Contact", new { contactId = results.ID }, results);
		}

		/// <summary>
		///     Associates a contact or a list of contacts to a company.
		/// </summary>
		/// <param name="companyId">Unique identifier of the company</param>
		/// <param name="request">Contact Ids to associate</param>
		/// <returns>List of Contact IDs that have been added.</returns>
		/// <returns>
		///     OK (200), if remove/update process is success
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Forbidden (403), if the request is authenticated but not authorized
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/companies/{companyId}/associated-contacts", Name = "put:AssociatedContactsToCompany")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PutAssociatedContactsToCompany(Guid companyId, [FromBody] ContactListRequest request)
		{
			// Check parameters
			if ((companyId == Guid.Empty) ||
					(request == null) ||
					((request?.Contacts ?? new Guid[0]).Length == 0))
			{
				// The null-conditional already covers request == null, and `?? new Guid[0]` turns
				// a null list into length 0. A missing body, a missing list and an empty list all
				// give 400.
				return BadRequest();
			}

			// Assign record
			var results = CompanyService.AddContacts(companyId, request.Contacts, User.Framework, User.Instance.Mappers);
			// Only null means not found; an empty result is still returned with 200.
			if (results == null)
			{
				return NotFound();
			}

			return Ok(results);
		}

		/// <summary>
		///     Assigns a contact to a company.
		/// </summary>
		/// <param name="companyId">Unique identifier of the company</param>
		/// <param name="contactId">Contact Id to be added</param>
		/// <returns>Contact that is added.</returns>
		/// <returns>
		///     OK (200), if remove/update process is success
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Forbidden (403), if the request is authenticated but not authorized
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/companies/{companyId}/associated-contacts/{contactId}", Name = "put:AssociatedContactToCompany")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PutAssociatedContactsToCompany(Guid companyId, Guid contactId)
		{
			// The one-item list always passes the list check, so the only 400 from this route is
			// for an empty companyId.
			var contactList = new ContactListRequest
					{
							Contacts = new[] { contactId }
					};
			return PutAssociatedContactsToCompany(companyId, contactList);
		}

		/// <summary>
		///     Associates a contact to a group.
		/// </summary>
		/// <param name="groupId">Unique identifier of the group</param>
		/// <param name="request">Contact ID to associate</param>
		/// <returns>List of Contact IDs that have been added.</returns>
		/// <returns>
		///     OK (200), if remove/update process is success
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/groups/{groupId}/associated-contacts")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PutAssociatedContactsToGroup(Guid groupId, [FromBody] ContactListRequest request)
		{
			// Check parameters
			if ((groupId == Guid.Empty) ||
					(request == null) ||
					((request?.Contacts ?? new Guid[0]).Length == 0))
			{
				// Same rule as for companies: with `?? new Guid[0]`, a missing body, a missing
				// list and an empty list all give 400.
				return BadRequest();
			}

			// Assign record
			var results = GroupService.AddContacts(groupId, request.Contacts, User.Framework, User.Instance.Mappers);
			// Only null is treated as not found; an empty result still goes back with 200.
			if (results == null)
			{
				return NotFound();
			}

			return Ok(results);
		}

		/// <summary>
		///     Associates a contact to a group.
		/// </summary>
		/// <param name="groupId">Unique identifier of the group</param>
		/// <param name="contactId">Contact ID to associate</param>
		/// <returns>List of Contact IDs that have been added.</returns>
		/// <returns>
		///     OK (200), if remove/update process is success
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/groups/{groupId}/associated-contacts/{contactId}", Name = "put:AssociatedContactToGroup")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PutAssociatedContactsToGroup(Guid groupId, Guid contactId)
		{
			// The one-item list always passes the list check, so the only 400 from this route is
			// for an empty groupId.
			var contactList = new ContactListRequest
					{
							Contacts = new[] { contactId }
					};

			return PutAssociatedContactsToGroup(groupId, contactList);
		}

		/// <summary>
		///     Associates a contact to an opportunity.
		/// </summary>
		/// <param name="opportunityId">Unique identifier of the opportunity</param>
		/// <param name="request">Contact Ids to be associated</param>
		/// <returns>List of Contact IDs that are successfully added.</returns>
		/// <returns>
		///     OK (200), if remove/update process is success
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/opportunities/{opportunityId}/associated-contacts", Name = "put:AssociatedContactsToOpportunity")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request has been successfully processed and that the response contain list of assigned contacts.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PutAssociatedContactsToOpportunity(Guid opportunityId, ContactListRequest request)
		{
			// Check options
			if (opportunityId == Guid.Empty ||
					(request?.Contacts == null) ||
					!request.Contacts.Any())
			{
				// opportunityId, the body and a non-empty list are all required. A single
				// Guid.Empty inside the list is not screened here.
				return BadRequest();
			}

			// Assign opportunity contact list
			var results = OpportunityService.AddContacts(opportunityId, request.Contacts.ToArray(), User.Framework, User.Instance.Mappers)
					.ToList();

			// ToList materialises the service result once, so it is enumerated a single time. An
			// empty list gets 404 whatever the reason, so a 200 from here always carries at least
			// one entry.
			if (!results.Any())
			{
				return NotFound();
			}

			return Ok(results);
		}

		/// <summary>
		///     Associates a contact to an opportunity.
		/// </summary>
		/// <param name="opportunityId">Unique identifier of the opportunity</param>
		/// <param name="contactId">Contact Id to be added</param>
		/// <returns>Contact that is successfully added.</returns>
		/// <returns>
		///     OK (200), if remove/update process is success
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/opportunities/{opportunityId}/associated-contacts/{contactId}", Name = "put:AssociatedContactToOpportunity")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request has been successfully processed and that the response contain list of assigned contacts.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PutAssociatedContactsToOpportunity(Guid opportunityId, Guid contactId)
		{
			// The one-item list always passes the list check, so the only 400 from this route is
			// for an empty opportunityId.
			var contactList = new ContactListRequest
					{
							Contacts = new[] { contactId }
					};
			return PutAssociatedContactsToOpportunity(opportunityId, contactList);
		}

		/// <summary>
		///     Update a contact.
		/// </summary>
		/// <param name="contactId">Unique identifier of the contact</param>
		/// <param name="contact">Contact data</param>
		/// <returns>Updated contact data.</returns>
		/// <returns>
		///     OK (200), if update is successful.
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     Forbidden (403), if the request is authenticated but not authorized
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[ResponseType(typeof(Contact))]
		[Route("api/contacts/{contactId}", Name = "put:Contact")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Contact))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PutContact(Guid contactId, Contact contact)
		{
			// Check data
			if (contact == null ||
					contactId == Guid.Empty ||
					contactId != contact.ID)
			{
				// Same id rules as PatchContact: non-empty and equal to the body's ID.
				return BadRequest();
			}

			// Update record
			var results = ContactService.Update(contact, User.Framework, User.Instance.Mappers, false);
			// False as the last Update argument is what separates this from PatchContact. An empty
			// ID on the result counts as not found, the same as null.
			if ((results == null) || (results.ID == Guid.Empty))
			{
				return NotFound();
			}

			return Ok(results);
		}

		/// <summary>
		///     Updates a contact's accessors and editors per IReferencedCompanyAccessLevel
		/// </summary>
		/// <param name="contactId">ID of the contact</param>
		/// <param name="accessLevel">List of Ids to be set as accessors and/or editor</param>
		/// <returns>Updated access level of the contact</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Forbidden (403), if the request is authenticated but not authorized
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authorized
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[Route("api/contacts/{contactId}/access")]
		[ResponseType(typeof(AccessLevel))]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(AccessLevel))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PutContactAccessors(Guid contactId, [FromBody] AccessLevel accessLevel)
		{
			// Check params
			if (contactId == Guid.Empty)
			{
				// Only the contact id is checked here; the AccessLevel body is passed to
				// SetAccessors as bound.
				return BadRequest();
			}

			var results = ContactService.SetAccessors(contactId, accessLevel, User.Framework);
			if (results == null)
			{
				// A null result gives 404 here, while the GET on the same access route maps null
				// to 403.
				return NotFound();
			}

			return Ok(results);
		}

		/// <summary>
		///     Replicates a contact.
		/// </summary>
		/// <param name="contacts">List of contacts to be replicated</param>
		/// <param name="primaryFields">
		///     Determines if the duplicate is only for primary fields or with all ActOnContact fields.
		/// </param>
		/// <returns>A list of duplicated contacts</returns>
		/// <returns>
		///     OK (200), if the replicate process is a success
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/contacts/duplicate", Name = "put:DuplicateContacts")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PutDuplicateContacts([FromBody] ContactListRequest contacts, bool primaryFields = false)
		{
			// Check params
			if ((contacts?.Contacts == null) ||
					!contacts.Contacts.Any())
			{
				// A missing body, a null list and an empty list all give 400.
				return BadRequest();
			}

			// primaryFields is false unless the query sets it, and it is passed straight to the
			// service for every contact in the list.
			var results = ContactService.DuplicateContacts(contacts.Contacts, primaryFields, User.Framework, User.Instance.Mappers);
			// Only null is treated as not found; an empty list is still returned with 200.
			if (results == null)
			{
				return NotFound();
			}

			return Ok(results);
		}

		/// <summary>
		///     Replicates a contact.
		/// </summary>
		/// <param name="contactId">Id of the contact to be replicated</param>
		/// <param name="primaryFields">
		///     Determines if the duplicate is only for primary fields or with all ActOnContact fields.
		/// </param>
		/// <returns>The duplicated contact</returns>
		/// <returns>
		///     OK (200), if the replicate process is a success
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/contacts/{contactId}/duplicate", Name = "put:DuplicateContact")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PutDuplicateContacts(Guid contactId, bool primaryFields = false)
		{
			// The one-item list always passes the check in the list overload, so this route never
			// answers 400. An empty contactId still reaches the service.
			var contactList = new ContactListRequest
					{
							Contacts = new[] { contactId }
					};
			return PutDuplicateContacts(contactList, primaryFields);
		}

		/// <summary>
		///     Processes account criteria for a group.
		/// </summary>
		/// <param name="groupId">Unique identifier of the group</param>
		/// <param name="options">
		///     This parameter adds support for OData queries.
		///     This API supports $filter.
		///     This API doesn't support $select, $top, $skip, $orderBy.
		/// </param>
		/// <returns>A Success or Fail status</returns>
		/// <returns>
		///     NoContent (204), if remove process is success
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     Forbidden (403), if the request is authenticated but not authorized
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		[ResponseType(typeof(Contact))]
		[Route("api/groups/{groupId}/contacts", Name = "put:GroupCriteria")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Contact))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		[ApiExplorerSettings(IgnoreApi = true)]
		[Obsolete]
		public IHttpActionResult PutGroupCriteria(Guid groupId, ODataQueryOptions<Contact> options)
		{
			// Check options
			if (groupId == Guid.Empty)
			{
				return BadRequest();
			}

			// Process group criteria
			if (GroupService.SetGroupCriteria(groupId, User.Framework, User.Instance.Mappers, options))
			{
				// Success is reported as 204 with no body. The OData options, including $filter,
				// are handed whole to SetGroupCriteria.
				return NoContent();
			}

			// Any false from SetGroupCriteria gives 404.
			return NotFound();
		}

		/// <summary>
		///     Indicates if contact is subscribed to receive Hot Lead Alerts.
		///     Only record owner can change their subscription status.
		/// </summary>
		/// <param name="contactId">Contact record ID</param>
		/// <param name="active">Boolean: True to activate, False to disable.</param>
		/// <returns>A response code that indicates a success or failure.</returns>
		/// <returns>
		///     NoContent (204), if subscription status is changed.
		/// </returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(bool))]
		[Route("api/contacts/{contactId}/hotlead-subscription", Name = "put:HotLeadSubscription")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Contact))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PutHotLeadSubscription(Guid contactId, bool active = false)
		{
			// Check options
			if (contactId == Guid.Empty)
			{
				// contactId must be non-empty. active defaults to false when the query omits it,
				// so a PUT without that value turns the subscription off instead of leaving it as
				// it was.
				return BadRequest();
			}

			// Update hotlead subscription
			if (AnalyticService.UpdateHotLeadsSubscription(contactId, active, User.Framework))
			{
				return NoContent();
			}

			// Any false from UpdateHotLeadsSubscription gives 404.
			return NotFound();
		}

		/// <summary>
		///     Gets the association between a contact and a group between contacts.
		/// </summary>
		/// <param name="groupId">Unique identifier of the group.</param>
		/// <param name="contactId">Unique identifier of the contact.</param>
		/// <returns>Contact data.</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     NotFound (404), if no associated entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(Contact))]
		[Route("api/groups/{groupId}/contacts/{contactId}", Name = "get:DeprecatedContactByGroup")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Contact))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		[ApiExplorerSettings(IgnoreApi = true)]
		[Obsolete]
		public IHttpActionResult GetDeprecatedContactByGroup(Guid groupId, Guid contactId)
		{
			// Check options
			if (groupId == Guid.Empty || contactId == Guid.Empty)
			{
				return BadRequest();
			}

			// This GetByGroup overload takes two Guids and returns a single contact. Its route is
			// shared with the deprecated PUT and DELETE, which are told apart only by verb.
			var results = ContactService.GetByGroup(groupId, contactId, User.Framework, User.Instance.Mappers);
			// A null result or an empty ID counts as not found.
			if ((results == null) || (results.ID == Guid.Empty))
			{
				return NotFound();
			}

			return Ok(results);
		}

		/// <summary>
		///     Gets a paginated list of contacts for the specified group.
		///     This API supports field queries, field projections, pagination and sorting.
		/// </summary>
		/// <param name="groupId">Unique identifier of the group.</param>
		/// <param name="options">
		///     OData default parameter that allows selection of the data and the 'total-count'.
		///     This API supports $top, $skip, $orderby, $expand and $select. The available fields are documented in the Contact
		///     data model.
		///     This API doesn't support $filter.
		/// </param>
		/// <returns>A paginated list of contacts.</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[Paginated("get:DeprecatedContactsByGroup")]
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/groups/{groupId}/contacts", Name = "get:DeprecatedContactsByGroup")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		[ApiExplorerSettings(IgnoreApi = true)]
		[Obsolete]
		public IHttpActionResult GetDeprecatedContactsByGroup(Guid groupId, ODataQueryOptions<Contact> options)
		{
			// Check options
			if (groupId == Guid.Empty)
			{
				return BadRequest();
			}

			// Store total record count
			var pagination = new models.Utilities.Pagination();
			// Same query and Pagination handoff as GetAssociatedContactsFromGroup. This route is
			// hidden from the API explorer but is still registered and answered.
			var results = ContactService.GetByGroup(groupId, User.Framework, User.Instance.Mappers, options, pagination);

			return PaginationContent<Contact>(results, pagination);
		}

		/// <summary>
		///     Gets a paginated list of Contacts directly associated to the corresponding company.
		/// </summary>
		/// <param name="companyId">Unique identifier of the company.</param>
		/// <param name="options">
		///     This parameter adds support for OData queries.
		///     This API supports $expand and $select. The available fields are documented in the Contact data model.
		///     This API doesn't support $filter.
		/// </param>
		/// <returns>A list of Contact data.</returns>
		/// <returns>
		///     Not found (404), id not supplied or not found
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if not authorized or logged in
		/// </returns>
		/// <returns>
		///     ODataParse (400), if oData is incorrect
		/// </returns>
		/// <returns>
		///     Ok (200), result or blank array on fail
		/// </returns>
		[Paginated("get:DeprecatedByCompany")]
		[ResponseType(typeof(IEnumerable<Contact>))]
		[Route("api/companies/{companyId}/contacts", Name = "get:DeprecatedByCompany")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		[ApiExplorerSettings(IgnoreApi = true)]
		[Obsolete]
		public IHttpActionResult GetDeprecatedByCompany(Guid companyId, ODataQueryOptions<Contact> options)
		{
			// Get total record count
			var pagination = new models.Utilities.Pagination();
			// Same service call and Pagination handoff as GetAssociatedContactsFromCompany.
			var results = ContactService.GetByCompany(companyId, User.Framework, User.Instance.Mappers, options, pagination);

			return PaginationContent<Contact>(results, pagination);
		}

		/// <summary>
		///     Creates an association between a contact and a group between contacts.
		/// </summary>
		/// <param name="groupId">Unique identifier of the group.</param>
		/// <param name="contactId">Unique identifier of the contact.</param>
		/// <returns>New contact record.</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		[ResponseType(typeof(Contact))]
		[Route("api/groups/{groupId}/contacts/{contactId}", Name = "put:DeprecatedAssociateContactToGroup")]
		[ApiExplorerSettings(IgnoreApi = true)]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Contact))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		[Obsolete]
		public IHttpActionResult PutDeprecatedAssociateContactToGroup(Guid groupId, Guid contactId)
		{
			// Check options
			if (groupId == Guid.Empty || contactId == Guid.Empty)
			{
				return BadRequest();
			}

			// Associate contact to group
			var results = GroupService.PutContact(groupId, contactId, User.Framework, User.Instance.Mappers);
			// The contact is treated as not found when null or when its ID is Guid.Empty.
			if ((results == null) || (results.ID == Guid.Empty))
			{
				return NotFound();
			}

			return Ok(results);
		}

		/// <summary>
		///     Updates one of a contact's website profile and social media links.
		/// </summary>
		/// <param name="id">ID of the contact record</param>
		/// <param name="linkId">ID of the link to update</param>
		/// <param name="hyperLink">Link data</param>
		/// <returns>List of Hyperlinks</returns>
		/// <returns>
		///     BadRequest (400), if incorrect parameters are provided
		/// </returns>
		/// <returns>
		///     Forbidden (403), if the request is authenticated but not authorized
		/// </returns>
		/// <returns>
		///     NotFound (404), if no entity/entities is/are matched
		/// </returns>
		/// <returns>
		///     Unauthorized (401), if request is not authenticated
		/// </returns>
		/// <returns>
		///     InternalServerError (500), if an unhandled exception occurs
		/// </returns>
		[ResponseType(typeof(AccessLevel))]
		[Route("api/contacts/webinfo/{id}/HyperLink/{linkId}", Name = "put:WebInfo")]
		[SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(AccessLevel))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
		[SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
		[SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
		public IHttpActionResult PutWebInfo(string id, string linkId, [FromBody] HyperLinks hyperLink)
		{
			// Every check below adds to this one dictionary instead of returning at the first
			// failure. A single 400 then reports every bad field at once, each under the key of
			// the route value or payload member at fault.
			var result = new ModelStateDictionary();

			//validate route values and payload
			if (string.IsNullOrWhiteSpace(id))
			{
				// IsNullOrWhiteSpace also rejects a value made only of spaces, not just a missing
				// one.
				result.AddModelError("id", "Id is required");
			}

			if (string.IsNullOrWhiteSpace(linkId))
			{
				result.AddModelError("linkId", "LinkId is required");
			}

			// Name and Href are both required on every update, so a client changing only one of
			// them must resend the other unchanged.
			if (string.IsNullOrWhiteSpace(hyperLink?.Name))
			{
				result.AddModelError("hyperLink.Name", "hyperLink.Name is required");
			}

			if (string.IsNullOrWhiteSpace(hyperLink?.Href))
			{
				result.AddModelError("hyperLink.Href", "hyperLink.Href is required");
			}

			// The route linkId and the payload Id must match exactly. String inequality is ordinal
			// and case-sensitive, so "Ab12" and "ab12" count as different. This stops the URL from
			// naming one link while the body carries the data of another.
			if (linkId != hyperLink?.Id)
			{
				result.AddModelError("hyperLink.Id", "The linkId is different than the hyperLink.Id");
			}

			// One entry is enough to reject the request, for example a blank Href alone. The
			// service is then not called.
			if (result.Count > 0)
			{
				// Passing the dictionary to BadRequest returns the collected field errors in the
				// response body. The other 400 answers in this controller have no body.
				return BadRequest(result);
			}

			// Both id and linkId reach the service as the strings from the route; they are not
			// parsed here.
			var results = ContactService.UpdateWebInfo(id, linkId, hyperLink, User.Framework);

			//check if results are empty and return results
			if (results == null)
			{
				// Only null is treated as not found. Any other result, including an empty list,
				// goes back with 200.
				return NotFound();
			}

			return Ok(results);
		}
	}
}
