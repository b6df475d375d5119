using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Net.Http.Headers;

using act.web.api.models.Utilities;
using Domain = Act.Server.Contracts;
using Mappers = Act.SDK.Mapping;
using SDK = act.web.api.models;
using server = Act.Server.Contracts;
using shared = Act.Shared.Collections;

using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;

using act.web.api.models.Companies;
using act.web.api.models.Contacts;
using act.web.api.models.Users;
using log4net;

using Swashbuckle.Swagger.Annotations;
using act.web.api.Attributes;
using act.web.api.Services;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Web API controller for company records and their links to contacts, opportunities and
    /// activities. Actions without a verb attribute get their HTTP verb from the method name prefix
    /// (Get, Post, Put, Delete), so renaming a method can change which requests reach it. Every
    /// service call receives User.Framework from the base controller.
    /// </summary>
    public class CompaniesController : BaseActAPIController
    {
        private ICompaniesService Service { get; set; }

        private IContactsService ContactService { get; set; }

        private IOpportunitiesService OpportunityService { get; set; }

        /// <summary>
        /// The three services and the logger arrive through the constructor, and the logger is
        /// handed to the base controller.
        /// </summary>
        public CompaniesController(ICompaniesService service, IContactsService contactService, IOpportunitiesService opportunityService, ILog logger) : base(logger)
        {
            this.Service = service;
            this.ContactService = contactService;
            this.OpportunityService = opportunityService;
        }

        /// <summary>
        /// Removes the association between the specified company and the specified contact.
        /// </summary>
        /// <param name="contactId">Contact identifier</param>
        /// <param name="companyList">List of companies to be removed.</param>
        /// <returns>No remove if an error occurs.</returns>
        [Route("api/contacts/{contactId}/associated-companies", Name = "delete:AssociatedCompaniesFromContact")]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        public IHttpActionResult DeleteAssociatedCompaniesFromContact(Guid contactId, [FromBody] CompanyListRequest companyList)
        {
            // This rejects an empty contact ID and a missing or empty company list before the
            // service is called. A null request body also lands here through the ?. check.
            if (contactId == Guid.Empty || companyList?.Companies == null || companyList.Companies.Any() == false)
                return BadRequest();

            // A false result from RemoveCompanies is reported as NotFound, whatever the cause. The
            // opportunity variant reports the same outcome as BadRequest.
            if (ContactService.RemoveCompanies(contactId, companyList.Companies, User.Framework, User.Instance.Mappers))
                return NoContent();

            return NotFound();
        }


        /// <summary>
        /// Removes the association between the specified company and the specified contact.
        /// </summary>
        /// <param name="contactId">Contact identifier</param>
        /// <param name="companyId">Company identifier</param>
        /// <returns>No remove if an error occurs.</returns>
        [Route("api/contacts/{contactId}/associated-companies/{companyId}", Name = "delete:AssociatedCompanyFromContact")]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        public IHttpActionResult DeleteAssociatedCompaniesFromContact(Guid contactId, Guid companyId)
        {
            // The single-ID route wraps the ID in a one-element list, so it shares the list
            // action's checks and service call. An empty companyId is not caught by those checks:
            // the array has one element, so Any() is true and Guid.Empty goes on to the service.
            return DeleteAssociatedCompaniesFromContact(contactId, new CompanyListRequest()
            {
                Companies = new Guid[] { companyId }
            });
        }

        /// <summary>
        /// Without [FromBody], the complex CompanyListRequest is still read from the request body,
        /// which is Web API's default for complex types. The Delete prefix of the method name
        /// supplies the HTTP verb.
        /// </summary>
        [Route("api/opportunities/{opportunityId}/associated-companies", Name = "delete:AssociatedCompaniesFromOpportunity")]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IEnumerable<SDK.Contacts.Contact>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult DeleteAssociatedCompaniesFromOpportunity(Guid opportunityId, CompanyListRequest companyList)
        {
            if (opportunityId == Guid.Empty || companyList?.Companies == null || companyList.Companies.Any() == false)
                return BadRequest();

            // A false result here yields 400 rather than 404. Success always yields 204 with no
            // body.
            if (OpportunityService.RemoveCompanies(opportunityId, companyList.Companies.ToArray(), User.Framework, User.Instance.Mappers) == false)
                return BadRequest();

            return NoContent();
        }

        [Route("api/opportunities/{opportunityId}/associated-companies/{companyId}", Name = "delete:AssociatedCompanyFromOpportunity")]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IEnumerable<SDK.Contacts.Contact>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult DeleteAssociatedCompaniesFromOpportunity(Guid opportunityId, Guid companyId)
        {
            // Same wrapping as the contact variant, so an empty companyId passes the list check
            // and reaches RemoveCompanies. An empty opportunityId is still rejected with 400.
            return DeleteAssociatedCompaniesFromOpportunity(opportunityId, new CompanyListRequest()
            {
                Companies = new Guid[] { companyId }
            });
        }

        /// <summary>
        /// Delete the specific company by its unique identifier
        /// </summary>
        /// <param name="companyId">Company's unique identifier</param>
        /// <returns>No content if operation succeded</returns>
        [Route("api/companies/{companyId}", Name = "delete:Company")]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        public IHttpActionResult DeleteCompany(Guid companyId)
        {
            // An empty ID is turned away with 400 before any service call.
            if (companyId == Guid.Empty)
                return BadRequest();

            // A false from Delete is reported as 404, whatever made it fail.
            if (Service.Delete(companyId, User.Framework) == false)
                return NotFound();

            return NoContent();
        }

        /// <summary>
        /// Get a specific company's info by unique identifier
        /// </summary>
        /// <param name="companyId">Company's unique identifier</param>
        /// <returns>Company's info</returns>
        [Route("api/companies/{companyId}", Name = "get:Company")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Company))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Company))]
        public IHttpActionResult GetCompany(Guid companyId)
        {
            if (companyId == Guid.Empty)
                return BadRequest();

            var company = Service.Get(companyId, User.Framework, User.Instance.Mappers);

            // A company with an empty ID counts as absent, the same as null, so 200 is sent only
            // for a record with a real ID.
            if (company == null || company.ID == Guid.Empty)
                return NotFound();

            return Ok(company);
        }

        /// <summary>
        /// Get companies.
        /// </summary>
        /// <returns>Collection of company's information.</returns>
        [Route("api/companies", Name = "get:Companies")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Company>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Company>))]
        [Paginated("get:Companies")]
        public IHttpActionResult GetCompanies(ODataQueryOptions<Company> options)
        {
            // The Pagination instance given to the service is the same one passed to
            // PaginationContent with the result, so keep both calls on one instance. The name
            // given to Paginated above matches this action's route Name, and the same pairing
            // holds on every paginated action here.
            var pagination = new Pagination();
            var result = Service.Get(User.Framework, User.Instance.Mappers, options, pagination);

            return PaginationContent<Company>(result, pagination);
        }

        /// <summary>
        /// Get companies by their activity's unique identifier
        /// </summary>
        [Route("api/activities/{activityId}/associated-companies", Name = "get:AssociatedCompaniesFromActivity")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Company>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Company>))]
        [Paginated("get:AssociatedCompaniesFromActivity")]
        public IHttpActionResult GetAssociatedCompaniesFromActivity(string activityId, ODataQueryOptions<Company> options)
        {
            // activityId is a string and is not checked. Any value, including an empty one, goes
            // straight to GetByActivity.
            var pagination = new Pagination();
            var result = Service.GetByActivity(activityId, User.Framework, User.Instance.Mappers, options, pagination);

            return PaginationContent<Company>(result, pagination);
        }

        /// <summary>
        /// Get companies by their contact's unique identifier
        /// </summary>
        [Route("api/contacts/{contactId}/associated-companies", Name = "get:AssociatedCompaniesByContact")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Company>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Company>))]
        [Paginated("get:AssociatedCompaniesByContact")]
        public IHttpActionResult GetAssociatedCompaniesByContact(Guid contactId, ODataQueryOptions<Company> options)
        {
            // Unlike the opportunity listing, an empty contactId is not rejected here and reaches
            // GetByContact as is.
            var pagination = new Pagination();
            var result = Service.GetByContact(contactId, User.Framework, User.Instance.Mappers, options, pagination);

            return PaginationContent<Company>(result, pagination);
        }

        /// <summary>
        /// Get companies by their opportunity's unique identifier
        /// </summary>
        /// <param name="opportunityId">Opportunity's unique identifier</param>
        [Route("api/opportunities/{opportunityId}/associated-companies", Name = "get:AssociatedCompaniesFromOpportunity")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Company>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Company>))]
        [Paginated("get:AssociatedCompaniesFromOpportunity")]
        public IHttpActionResult GetAssociatedCompaniesFromOpportunity(Guid opportunityId, ODataQueryOptions<Company> options)
        {
            // Guid.Empty is rejected before any service call. The deprecated opportunity listing
            // delegates here and so shares this check.
            if (opportunityId == System.Guid.Empty)
                return BadRequest();

            var pagination = new Pagination();
            var result = Service.GetByOpportunity(opportunityId, User.Framework, User.Instance.Mappers, options, pagination);

            return PaginationContent<Company>(result, pagination);
        }

        /// <summary>
        /// Gets the access level of a company
        /// </summary>
        /// <param name="companyId">Company's unique identifier</param>
        [Route("api/companies/{companyId}/access", Name = "get:CompanyAccessLevel")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(AccessLevel))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(AccessLevel))]
        public IHttpActionResult GetCompanyAccessLevel(Guid companyId)
        {
            // companyId is not checked for Guid.Empty. A null result, whatever its cause, is
            // answered with the base controller's Forbidden, so this action never returns
            // NotFound.
            var result = Service.GetCompanyAccessLevel(companyId, User.Framework);

            if (result != null)
                return Ok(result);

            return Forbidden();
        }

        /// <summary>
        /// Gets the sub-companies linked to a company
        /// </summary>
        /// <param name="companyId">Company's unique identifier</param>
        /// <returns>Collection of sub-companies' information</returns>
        [Route("api/companies/{companyId}/divisions", Name = "get:CompanyDivisions")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<SubCompany>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<SubCompany>))]
        [Paginated("get:CompanyDivisions")]
        public IHttpActionResult GetCompanyDivisions(Guid companyId, ODataQueryOptions<SubCompany> options)
        {
            // companyId is not checked for Guid.Empty, so any value is passed to GetDivisions
            // together with the paging state.
            var pagination = new Pagination();
            var result = Service.GetDivisions(companyId, User.Framework, User.Instance.Mappers, options, pagination);

            return PaginationContent<SubCompany>(result, pagination);
        }

        /// <summary>
        /// The literal "webinfo" segment ranks above the {companyId} parameter in attribute-route
        /// precedence, so GET api/companies/webinfo reaches this action and not GetCompany.
        /// </summary>
        [Route("api/companies/webinfo", Name = "get:CompanyWebInfo")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<WebInfo>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<WebInfo>))]
        [Paginated("get:CompanyWebInfo")]
        public IHttpActionResult GetCompanyWebInfo(ODataQueryOptions<WebInfo> options)
        {
            var result = Service.GetWebInfo(User.Framework, options);

            return Ok(result);
        }

        /// <summary>
        /// Modifies partially a specified company.
        /// </summary>
        /// <param name="companyId">Company's unique identifier</param>
        /// <param name="company">Company</param>
        /// <returns>Modified company's information.</returns>
        [Route("api/companies/{companyId}", Name = "patch:Company")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Company))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Company))]
        [HttpPatch]
        public IHttpActionResult PatchCompany(Guid companyId, Company company)
        {
            // The route ID and the body ID must agree, so the body cannot redirect the change to
            // another record. For example, a route ID A with a body carrying ID B is rejected with
            // 400, as is an empty route ID or a null body.
            if (company == null || companyId == Guid.Empty || companyId != company.ID)
                return BadRequest();

            // The only difference from PutCompany is the true passed as the last argument to
            // Update. Validation and result handling are the same in both actions.
            var result = Service.Update(company, User.Framework, User.Instance.Mappers, true);
            if (result == null || result.ID == Guid.Empty)
                return NotFound();

            return Ok(result);
        }

        /// <summary>
        /// Creates a new company.
        /// </summary>
        /// <returns>Created company's information.</returns>
        [Route("api/companies", Name = "post:Company")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(Company))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Company))]
        public IHttpActionResult PostCompany(Company company)
        {
            // A new company must arrive without an ID, and any non-empty ID in the body is
            // rejected. The ID of the created record comes back from Create.
            if (company == null || company.ID != Guid.Empty)
                return BadRequest();

            var result = Service.Create(company, User.Framework, User.Instance.Mappers);
            // A null result, or one whose ID is empty, is reported as NotFound. Created is
            // returned only when Create hands back a record with a real ID.
            if (result == null || result.ID == Guid.Empty)
                return NotFound();

            // The route name "get:Company" and the key companyId must match GetCompany's Route
            // Name and its {companyId} template. If either side is renamed, the link to the new
            // company can no longer be built from these values.
            return CreatedContent<Company>("get:Company", new { companyId = result.ID }, result);
        }

        [Route("api/contacts/{contactId}/associated-companies", Name = "put:AssociatedCompaniesToContact")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<SDK.Contacts.Contact>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<SDK.Contacts.Contact>))]
        public IHttpActionResult PutAssociatedCompaniesToContact(Guid contactId, [FromBody] CompanyListRequest companyList)
        {
            if (contactId == Guid.Empty || companyList?.Companies == null || companyList.Companies.Any() == false)
                return BadRequest();

            IEnumerable<Company> result = ContactService.AddCompanies(contactId, companyList.Companies, User.Framework, User.Instance.Mappers);
            // Only null counts as failure here. An empty sequence still yields 200 with an empty
            // list.
            if (result == null)
                return NotFound();

            return Ok(result);
        }

        /// <summary>
        /// Sets the association between the specified Contact and Company.
        /// </summary>
        /// <param name="contactId">Contact identifier</param>
        /// <param name="companyId">Company identifier</param>
        /// <returns>It returns a collection of the repository company</returns>
        [Route("api/contacts/{contactId}/associated-companies/{companyId}", Name = "put:AssociatedCompanyToContact")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<SDK.Contacts.Contact>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<SDK.Contacts.Contact>))]
        public IHttpActionResult PutAssociatedCompaniesToContact(Guid contactId, Guid companyId)
        {
            // One ID becomes a one-element list and goes through the list action's validation. An
            // empty companyId passes that validation because the list is not empty.
            return PutAssociatedCompaniesToContact(contactId, new CompanyListRequest()
            {
                Companies = new Guid[] { companyId }
            });
        }

        [Route("api/opportunities/{opportunityId}/associated-companies", Name = "put:AssociatedCompaniesToOpportunity")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<SDK.Contacts.Contact>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<SDK.Contacts.Contact>))]
        public IHttpActionResult PutAssociatedCompaniesToOpportunity(Guid opportunityId, [FromBody] CompanyListRequest companyList)
        {
            if (opportunityId == Guid.Empty || companyList?.Companies == null || companyList.Companies.Any() == false)
                return BadRequest();

            // As in the contact variant, only a null result becomes 404. Any non-null sequence,
            // even an empty one, is returned with 200.
            IEnumerable<Company> result = OpportunityService.AddCompanies(opportunityId, companyList.Companies, User.Framework, User.Instance.Mappers);
            if (result == null)
                return NotFound();

            return Ok(result);
        }

        [Route("api/opportunities/{opportunityId}/associated-companies/{companyId}", Name = "put:AssociatedCompanyToOpportunity")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<SDK.Contacts.Contact>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<SDK.Contacts.Contact>))]
        public IHttpActionResult PutAssociatedCompaniesToOpportunity(Guid opportunityId, Guid companyId)
        {
            // Same one-element wrapping as the other single-ID routes, with the same handling of
            // an empty companyId.
            return PutAssociatedCompaniesToOpportunity(opportunityId, new CompanyListRequest()
            {
                Companies = new Guid[] { companyId }
            });
        }

        /// <summary>
        /// Modifies a specified company.
        /// </summary>
        /// <param name="companyId">Company's unique identifier</param>
        /// <param name="company">Company</param>
        /// <returns>Modified company's information.</returns>
        [Route("api/companies/{companyId}", Name = "put:Company")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Company))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Company))]
        public IHttpActionResult PutCompany(Guid companyId, Company company)
        {
            if (company == null || companyId == Guid.Empty || companyId != company.ID)
                return BadRequest();

            // Same checks as PatchCompany. The only difference is false as the last argument to
            // Update.
            var result = Service.Update(company, User.Framework, User.Instance.Mappers, false);
            if (result == null || result.ID == Guid.Empty)
                return NotFound();

            return Ok(result);
        }

        /// <summary>
        /// Sets the access level of a company
        /// </summary>
        /// <param name="companyId">Company's unique identifier</param>
        /// <param name="accessLevel">Company's access level</param>
        [Route("api/companies/{companyId}/access", Name = "put:CompanyAccessors")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(AccessLevel))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(AccessLevel))]
        public IHttpActionResult PutCompanyAccessors(Guid companyId, [FromBody] AccessLevel accessLevel)
        {
            // Only the company ID is checked, so a missing body reaches SetAccessors with a null
            // accessLevel. A null result becomes 404.
            if (companyId == Guid.Empty)
                return BadRequest();

            var result = Service.SetAccessors(companyId, accessLevel, User.Framework);
            if (result == null)
                return NotFound();

            return Ok(result);
        }

        [Route("api/companies/webinfo/{id}/HyperLink/{linkId}", Name = "put:CompanyWebInfo")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(AccessLevel))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(AccessLevel))]
        public IHttpActionResult PutCompanyWebInfo(string id, string linkId, [FromBody] HyperLinks hyperLink)
        {
            // A local dictionary is used rather than the controller's ModelState, so only the
            // checks below decide whether the request is rejected. Binding errors in ModelState
            // are not consulted.
            System.Web.Http.ModelBinding.ModelStateDictionary errors = new System.Web.Http.ModelBinding.ModelStateDictionary();

            // Route values arrive as strings here, so a whitespace-only value counts as missing,
            // just like an absent one.
            if (string.IsNullOrWhiteSpace(id))
                errors.AddModelError("id", "Id is required");

            if (string.IsNullOrWhiteSpace(linkId))
                errors.AddModelError("linkId", "LinkId is required");

            // The ?. operator lets a missing body fall through to these errors instead of
            // throwing.
            if (string.IsNullOrWhiteSpace(hyperLink?.Name))
                errors.AddModelError("hyperLink.Name", "hyperLink.Name is required");

            if (string.IsNullOrWhiteSpace(hyperLink?.Href))
                errors.AddModelError("hyperLink.Href", "hyperLink.Href is required");

            // String comparison here is ordinal and case-sensitive, so linkId "a1" with
            // hyperLink.Id "A1" fails. A missing body gives a null Id, which never equals the
            // route value, so a null body always records this error alongside the Name and Href
            // ones.
            if (linkId != hyperLink?.Id)
                errors.AddModelError("hyperLink.Id", "The linkId is different than the hyperLink.Id");

            // All checks run before this return, so a single 400 reports every failing field
            // together, keyed by the names used above.
            if (errors.Count > 0)
                return BadRequest(errors);

            // This is reached only when every field check passed. A null from UpdateWebInfo
            // becomes 404.
            var result = Service.UpdateWebInfo(id, linkId, hyperLink, User.Framework);

            if (result == null)
                return NotFound();

            return Ok(result);
        }

        /// <summary>
        /// Removes the association between the specified company and the specified contact.
        /// </summary>
        /// <param name="contactId">Contact identifier</param>
        /// <param name="companyId">Company identifier</param>
        /// <returns>No remove if an error occurs.</returns>
        [Route("api/companies/{companyId}/contacts/{contactId}", Name = "delete:DeprecatedContact")]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult DeleteDeprecatedContact(Guid companyId, Guid contactId)
        {
            // This route is hidden from Swagger by ApiExplorerSettings but is still routed.
            // Because of [Obsolete], any compiled call to this method raises a warning.
            if (companyId == Guid.Empty || contactId == Guid.Empty)
                return BadRequest();

            // A false from RemoveContact is reported as 400 with a fixed message, not as 404.
            if (Service.RemoveContact(companyId, contactId, User.Framework) == false)
                return BadRequest("Contact may be linked to company.");

            return NoContent();
        }

        /// <summary>
        /// Sets the association between the specified Contact and Company.
        /// </summary>
        /// <param name="contactId">Contact identifier</param>
        /// <param name="companyId">Company identifier</param>
        /// <returns>It returns a collection of the repository company</returns>
        [Route("api/companies/{companyId}/contacts/{contactId}", Name = "put:DeprecatedContact")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Contact))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Contact))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PutDeprecatedContact(Guid companyId, Guid contactId)
        {
            // Both IDs must be non-empty. Unlike the single-ID associated-company routes, this
            // check covers the company ID as well.
            if (companyId == Guid.Empty || contactId == Guid.Empty)
                return BadRequest();

            var result = Service.AddContact(companyId, contactId, User.Framework, User.Instance.Mappers);

            // A null result, or one with an empty ID, is reported as 404.
            if (result == null || result.ID == Guid.Empty)
                return NotFound();

            return Ok(result);
        }

        /// <summary>
        /// Get companies by their activity unique identifier.
        /// </summary>
        /// <returns>Collection of repository company information.</returns>
        /// <remarks>This action is deprecated</remarks>
        [Route("api/activities/{activityId}/companies", Name = "get:DeprecatedCompaniesByActivity")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Company>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Company>))]
        [Paginated("get:DeprecatedCompaniesByActivity")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecatedCompaniesByActivity(string activityId, ODataQueryOptions<Company> options)
        {
            // This delegates to the current action, so validation, paging and the service call are
            // the same. Only the route and the Paginated name differ.
            return GetAssociatedCompaniesFromActivity(activityId, options);
        }

        /// <summary>
        /// Get companies by their contact unique identifier.
        /// </summary>
        /// <returns>Collection of repository company information.</returns>
        /// <remarks>This action is deprecated</remarks>
        [Route("api/contacts/{contactId}/companies", Name = "get:DeprecatedCompaniesByContact")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Company>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Company>))]
        [Paginated("get:DeprecatedCompaniesByContact")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecatedCompaniesByContact(Guid contactId, ODataQueryOptions<Company> options)
        {
            // This delegates to GetAssociatedCompaniesByContact, so an empty contactId is handled
            // exactly as it is there.
            return GetAssociatedCompaniesByContact(contactId, options);
        }

        /// <summary>
        /// Get companies by their opportunity unique identifier.
        /// </summary>
        /// <param name="opportunityId">Opportunity's unique identifier</param>
        /// <returns>Collection of repository company information.</returns>
        /// <remarks>This action is deprecated</remarks>
        [Route("api/opportunities/{opportunityId}/companies", Name = "get:DeprecatedCompaniesByOpportunity")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Company>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Company>))]
        [Paginated("get:DeprecatedCompaniesByOpportunity")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecatedCompaniesByOpportunity(Guid opportunityId, ODataQueryOptions<Company> options)
        {
            // This delegates to GetAssociatedCompaniesFromOpportunity and inherits its Guid.Empty
            // check and 400 response.
            return GetAssociatedCompaniesFromOpportunity(opportunityId, options);
        }
    }
}
