namespace act.web.api.Controllers
{
    using act.web.api.Attributes;
    using act.web.api.models.Companies;
    using act.web.api.models.Contacts;
    using act.web.api.models.Groups;
    using act.web.api.models.Lists;
    using act.web.api.models.Opportunities;
    using act.web.api.models.Utilities;
    using act.web.api.Services;
    using Microsoft.AspNet.OData.Query;
    using Swashbuckle.Swagger.Annotations;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Web.Http;
    using System.Web.Http.Description;
    using AccessLevel = models.Contacts.AccessLevel;

    /// <summary>
    /// These actions carry no verb attributes apart from PatchGroup. Web API picks each HTTP verb
    /// from the method-name prefix (Get, Post, Put, Delete), so renaming a method can change the
    /// verb it answers. Every service call is made with the caller's User.Framework, and most also
    /// pass User.Instance.Mappers.
    /// </summary>
    public class GroupsController : BaseActAPIController
    {
        /// <summary>
        /// This is assigned only in the constructor, and every group query and change goes through
        /// it.
        /// </summary>
        private IGroupService GroupService { get; set; }

        /// <summary>
        /// This is used only for linking groups to contacts and unlinking them.
        /// </summary>
        private IContactsService ContactService { get; set; }

        /// <summary>
        /// This is used only for linking groups to opportunities and unlinking them.
        /// </summary>
        private IOpportunitiesService OpportunityService { get; set; }

        /// <summary>
        /// The three services and the logger come from the caller. The logger is passed on to the
        /// base controller, and the services are stored for the actions and never replaced
        /// afterwards.
        /// </summary>
        public GroupsController(IGroupService groupService, IContactsService contactService, IOpportunitiesService opportunityService, log4net.ILog logger)
            : base(logger)
        {
            this.ContactService = contactService;
            this.GroupService = groupService;
            this.OpportunityService = opportunityService;
        }

        /// <summary>
        /// Gets all groups.
        /// </summary>
        /// <param name="options">Odata options.</param>
        /// <returns>List of groups.</returns>
        [Route("api/groups", Name = "get:Groups")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Group>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Group>))]
        [Paginated("get:Groups")]
        public IHttpActionResult GetGroups(ODataQueryOptions<Group> options)
        {
            // One Pagination instance is handed to the service and then to PaginationContent.
            // Whatever the service records on it reaches the paged response, so both calls must
            // receive the same object.
            Pagination pg = new Pagination();
            var oPgGroup = this.GroupService.GetAll(this.User.Framework, this.User.Instance.Mappers, options, pg);
            return this.PaginationContent<Group>(oPgGroup, pg);
        }

        /// <summary>
        /// Get groups by contact Id.
        /// </summary>
        /// <param name="contactId">Contact Id</param>
        /// <returns>List of groups.</returns>
        [Route("api/contacts/{contactId}/associated-groups", Name = "get:AssociatedGroupsFromContact")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Group>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Group>))]
        [Paginated("get:AssociatedGroupsFromContact")]
        public IHttpActionResult GetAssociatedGroupsFromContact(Guid contactId, ODataQueryOptions<Group> options)
        {
            // The same Pagination object goes to GetByContact and to PaginationContent, tying the
            // returned page to its paging details.
            Pagination pg = new Pagination();
            var oPgGroup = this.GroupService.GetByContact(contactId, this.User.Framework, this.User.Instance.Mappers, options, pg);
            return this.PaginationContent<Group>(oPgGroup, pg);
        }

        /// <summary>
        /// Get groups by group Id.
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="options">Odata options.</param>
        /// <returns>List of groups.</returns>
        [Route("api/groups/{groupId}/associated-groups", Name = "get:AssociatedGroupsFromGroup")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Group>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Group>))]
        [Paginated("get:AssociatedGroupsFromGroup")]
        public IHttpActionResult GetAssociatedGroupsFromGroup(Guid groupId, ODataQueryOptions<Group> options)
        {
            // The one Pagination instance is shared between GetByGroup and PaginationContent for
            // the same reason as in GetGroups.
            Pagination pg = new Pagination();
            var oPgGroup = this.GroupService.GetByGroup(groupId, this.User.Framework, this.User.Instance.Mappers, options, pg);
            return this.PaginationContent<Group>(oPgGroup, pg);
        }

        /// <summary>
        /// Get groups for the opportunity.
        /// </summary>
        /// <param name="opportunityId">Opportunity Id</param>
        /// <returns>List of groups.</returns>
        [Route("api/opportunities/{opportunityId}/associated-groups", Name = "get:AssociatedGroupsFromOpportunity")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Group>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Group>))]
        [Paginated("get:AssociatedGroupsFromOpportunity")]
        public IHttpActionResult GetAssociatedGroupsFromOpportunity(Guid opportunityId, ODataQueryOptions<Group> options)
        {
            // An empty opportunity id gets 400 before the service is queried. The deprecated
            // opportunity route reaches this check too, because it delegates here.
            if (opportunityId == Guid.Empty)
            {
                return this.BadRequest();
            }

            // The Pagination is created only after the id check passes. A rejected request never
            // reaches the service or the paging step.
            Pagination pg = new Pagination();
            var oPgGroup = this.GroupService.GetByOpportunity(opportunityId, this.User.Framework, this.User.Instance.Mappers, options, pg);
            return this.PaginationContent<Group>(oPgGroup, pg);
        }

        /// <summary>
        /// Gets group.
        /// </summary>
        /// <param name="groupId">Group ID.</param>
        /// <returns>Group.</returns>
        [Route("api/groups/{groupId}", Name = "get:Group")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Group))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Group))]
        public IHttpActionResult GetGroups(Guid groupId)
        {
            // An empty id is turned into 400 before any lookup, so the service is only asked about
            // real ids.
            if (groupId == Guid.Empty)
            {
                return this.BadRequest();
            }

            var group = this.GroupService.Get(groupId, this.User.Framework, this.User.Instance.Mappers);
            // The service may signal "absent" either by null or by a group with an empty id. Both
            // cases are mapped to 404.
            if (group == null || group.Id == Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(group);
        }

        /// <summary>
        /// Gets collection of dynamic list criteria.
        /// </summary>
        /// <param name="listId">List Id.</param>
        /// <param name="options">Odata options.</param>
        /// <returns>Collection of dynamic list criteria.</returns>
        [Route("api/lists/{listId}/dynamic-criteria", Name = "get:DynamicListCriteria")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Criteria>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Criteria>))]
        [Paginated("get:DynamicListCriteria")]
        public IHttpActionResult GetDynamicListCriteria(Guid listId, ODataQueryOptions<Criteria> options)
        {
            // This Pagination is passed to PaginationContent, while the criteria lookup receives
            // only the list id, the framework, the mappers and the OData options.
            Pagination pg = new Pagination();
            var criteria = this.GroupService.GetDynamicListCriteria(listId, this.User.Framework, this.User.Instance.Mappers, options);
            return this.PaginationContent<Criteria>(criteria, pg);
        }

        /// <summary>
        /// Gets dynamic list criteria metadata.
        /// </summary>
        /// <param name="options">Odata options.</param>
        /// <returns>Collection of dynamic list criteria metadata.</returns>
        [Route("api/dynamic-list/metadata", Name = "get:DynamicListCriteriaMetadata")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<DynamicListMetadata>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<DynamicListMetadata>))]
        [Paginated("get:DynamicListCriteriaMetadata")]
        public IHttpActionResult GetDynamicListCriteriaMetadata(ODataQueryOptions<DynamicListMetadata> options)
        {
            Pagination pg = new Pagination();
            var metaData = this.GroupService.GetDynamicListCriteriaMetaData(this.User.Framework, options);
            return this.PaginationContent<Criteria>(metaData, pg);
        }

        /// <summary>
        /// Gets list of operators.
        /// </summary>
        /// <param name="options">Odata options.</param>
        /// <returns>Collection of operators.</returns>
        [Route("api/dynamic-list/operators", Name = "get:DynamicListCriteriaOperators")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<object>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<object>))]
        public IHttpActionResult GetDynamicListCriteriaOperators(ODataQueryOptions<Operator> options)
        {
            // Operators are returned with a plain Ok, so this action does no Pagination and
            // carries no Paginated attribute.
            var operators = this.GroupService.GetDynamicListCriteriaOperators(this.User.Framework, options);
            return this.Ok(operators);
        }

        /// <summary>
        /// Access level for current user.
        /// </summary>
        /// <param name="groupId">Group ID.</param>
        /// <returns>Access level for the group.</returns>
        [Route("api/groups/{groupId}/access", Name = "get:GroupAccessLevel")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(AccessLevel))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(AccessLevel))]
        public IHttpActionResult GetGroupAccessLevel(Guid groupId)
        {
            // No empty-id check is made here, so Guid.Empty is passed to the service. A null
            // access level is answered with 403 rather than 404, meaning the caller is treated as
            // having no access to the group.
            var accessLevel = GroupService.GetGroupAccessLevel(groupId, this.User.Framework);
            if (accessLevel != null)
            {
                return this.Ok(accessLevel);
            }
            return this.Forbidden();
        }

        /// <summary>
        /// Updates the list of accessors with new access level of a group.
        /// </summary>
        /// <param name="groupId">Group ID.</param>
        /// <param name="accessLevel">Access level.</param>
        /// <returns>Accessor list updated.</returns>
        [Route("api/groups/{groupId}/access", Name = "put:GroupAccessors")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(AccessLevel))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(AccessLevel))]
        public IHttpActionResult PutGroupAccessors(Guid groupId, [FromBody] AccessLevel accessLevel)
        {
            // An empty group id is rejected with 400 before the access level is sent to the
            // service.
            if (groupId == Guid.Empty)
            {
                return this.BadRequest();
            }

            // A null result from SetAccessors is treated as "group not found" and answered with
            // 404. A non-null result is the access level after the change and is returned as it
            // is.
            var afterAccessLevel = GroupService.SetAccessors(groupId, accessLevel, this.User.Framework);
            if (afterAccessLevel == null)
            {
                return this.NotFound();
            }

            return this.Ok(afterAccessLevel);
        }

        /// <summary>
        /// Gets list of company from dynamic list criteria.
        /// </summary>
        /// <param name="criteria">List of criteria.</param>
        /// <param name="options">Odata options.</param>
        /// <returns>Collection of company.</returns>
        [Route("api/dynamic-list/company-preview", Name = "post:DynamicListCriteriaCompanyPreview")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Company>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Company>))]
        public IHttpActionResult PostDynamicListCriteriaCompanyPreview(List<Criteria> criteria, ODataQueryOptions<Company> options)
        {
            // Criteria arrive in the request body, which is why previewing is a POST even though
            // nothing is stored. The matching companies are paged through the shared Pagination
            // object.
            Pagination pg = new Pagination();
            var companies = GroupService.GetDynamicListCriteriaCompanyPreview(criteria, this.User.Framework, this.User.Instance.Mappers, options, pg);
            return this.PaginationContent<Company>(companies, pg);
        }

        /// <summary>
        /// Gets list of contact from dynamic list criteria.
        /// </summary>
        /// <param name="criteria">List of criteria.</param>
        /// <param name="options">Odata options.</param>
        /// <returns>Collection of contact.</returns>
        [Route("api/dynamic-list/preview", Name = "post:DynamicListCriteriaPreview")]
        [Route("api/dynamic-list/contact-preview", Name = "post:DynamicListCriteriaContactPreview")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Contact>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Contact>))]
        public IHttpActionResult PostDynamicListCriteriaContactPreview(List<Criteria> criteria, ODataQueryOptions<Contact> options)
        {
            // Both routes bind to this one action. Removing either Route attribute stops the
            // callers that use that path, while the behaviour behind them stays the same.
            Pagination pg = new Pagination();
            var contacts = GroupService.GetDynamicListCriteriaContactPreview(criteria, this.User.Framework, this.User.Instance.Mappers, options, pg);
            return this.PaginationContent<Contact>(contacts, pg);
        }

        /// <summary>
        /// Gets list of group from dynamic list criteria.
        /// </summary>
        /// <param name="criteria">List of criteria.</param>
        /// <param name="options">Odata options.</param>
        /// <returns>Collection of group.</returns>
        [Route("api/dynamic-list/group-preview", Name = "post:DynamicListCriteriaGroupPreview")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Group>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Group>))]
        public IHttpActionResult PostDynamicListCriteriaGroupPreview(List<Criteria> criteria, ODataQueryOptions<Group> options)
        {
            Pagination pg = new Pagination();
            // This previews the groups a set of criteria would match. Nothing is saved, and paging
            // goes through the shared Pagination instance.
            var groups = GroupService.GetDynamicListCriteriaGroupPreview(criteria, this.User.Framework, this.User.Instance.Mappers, options, pg);
            return this.PaginationContent<Group>(groups, pg);
        }

        /// <summary>
        /// Gets list of opportunity from dynamic list criteria.
        /// </summary>
        /// <param name="criteria">List of criteria.</param>
        /// <param name="options">Odata options.</param>
        /// <returns>Collection of opportunity.</returns>
        [Route("api/dynamic-list/opportunity-preview", Name = "post:DynamicListCriteriaOpportunityPreview")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Opportunity>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Opportunity>))]
        public IHttpActionResult PostDynamicListCriteriaOpportunityPreview(List<Criteria> criteria, ODataQueryOptions<Opportunity> options)
        {
            Pagination pg = new Pagination();
            // This previews the matching opportunities without saving the criteria. Paging details
            // come from the Pagination passed to the service.
            var opportunities = GroupService.GetDynamicListCriteriaOpportunityPreview(criteria, this.User.Framework, this.User.Instance.Mappers, options, pg);
            return this.PaginationContent<Opportunity>(opportunities, pg);
        }

        /// <summary>
        /// Creates group.
        /// </summary>
        /// <param name="group">Group.</param>
        /// <returns>Group created.</returns>
        [Route("api/groups", Name = "post:Group")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Created indicates that the request resulted in a new resource created before the response was sent.", typeof(Group))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Group))]
        public IHttpActionResult PostGroup(Group group)
        {
            // A body that already carries an Id is rejected with 400, so a caller can never choose
            // the id of a new group. The id the service returns is the one used for the Location
            // URI.
            if (group == null || group.Id != Guid.Empty)
            {
                return this.BadRequest();
            }

            var createdGroup = this.GroupService.Create(group, this.User.Framework, this.User.Instance.Mappers);
            // A null result or an empty id from Create is reported as 404, the same way the read
            // and update actions report a missing group.
            if (createdGroup == null || createdGroup.Id == Guid.Empty)
            {
                return this.NotFound();
            }

            // The route name "get:Group" and the anonymous object's groupId member must match the
            // Name and {groupId} template of GetGroups(Guid). The Location URI of the 201 response
            // is built from them, so renaming either side breaks that link.
            return this.CreatedContent("get:Group", new { groupId = createdGroup.Id }, createdGroup);
        }

        [Route("api/contacts/{contactId}/associated-groups/{groupId}", Name = "put:AssociatedGroupToContact")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request has been successfully processed and that the response contain list of assigned contacts.", typeof(IEnumerable<Contact>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Group>))]
        public IHttpActionResult PutAssociatedGroupsToContact(Guid contactId, Guid groupId)
        {
            // The single-id route wraps the id in a one-element GroupListRequest and calls the
            // body-bound overload. It therefore gets exactly the same validation and responses as
            // the bulk route. The overload is chosen by the argument type, not by routing.
            return this.PutAssociatedGroupsToContact(contactId, new models.Groups.GroupListRequest { Groups = new Guid[] { groupId } });
        }

        [Route("api/opportunities/{opportunityId}/associated-groups/{groupId}", Name = "put:AssociatedGroupToOpportunity")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request has been successfully processed and that the response contain list of assigned contacts.", typeof(IEnumerable<Contact>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Group>))]
        public IHttpActionResult PutAssociatedGroupsToOpportunity(Guid opportunityId, Guid groupId)
        {
            // This wraps the single id in a one-element list and calls the bulk overload, so the
            // checks and 200/404 results stay identical to the list route.
            return this.PutAssociatedGroupsToOpportunity(opportunityId, new models.Groups.GroupListRequest { Groups = new Guid[] { groupId } });
        }

        [Route("api/opportunities/{opportunityId}/associated-groups/{groupId}", Name = "delete:AssociatedGroupFromOpportunity")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult DeleteAssociatedGroupsFromOpportunity(Guid opportunityId, Guid groupId)
        {
            // This delegates to the bulk overload with a one-element list. A 204 or 404 therefore
            // comes from OpportunityService.RemoveGroups, not from any check here.
            return this.DeleteAssociatedGroupsFromOpportunity(opportunityId, new models.Groups.GroupListRequest { Groups = new Guid[] { groupId } });
        }

        [Route("api/contacts/{contactId}/associated-groups/{groupId}", Name = "delete:AssociatedGroupFromContact")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult DeleteAssociatedGroupsFromContact(Guid contactId, Guid groupId)
        {
            // This delegates to the bulk overload with a one-element list. A 204 or 404 therefore
            // comes from ContactService.RemoveGroups.
            return this.DeleteAssociatedGroupsFromContact(contactId, new models.Groups.GroupListRequest { Groups = new Guid[] { groupId } });
        }

        /// <summary>
        /// Updates the group.
        /// </summary>
        /// <param name="groupId">Group ID.</param>
        /// <param name="group">Group.</param>
        /// <returns>Updated group.</returns>
        [Route("api/groups/{groupId}", Name = "put:Group")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Group))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Group))]
        public IHttpActionResult PutGroup(Guid groupId, Group group)
        {
            // The id in the route must equal the id in the body. A mismatch is answered with 400
            // rather than updating the group named by either one. An empty route id also fails
            // here, so the service never sees Guid.Empty.
            if (group == null || groupId == Guid.Empty || groupId != group.Id)
            {
                return this.BadRequest();
            }

            // The final false argument is the only difference from PatchGroup, which passes true.
            // Otherwise the two actions validate and respond identically.
            var myGroup = this.GroupService.Update(group, this.User.Framework, this.User.Instance.Mappers, false);
            if (myGroup == null || myGroup.Id == Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(myGroup);
        }

        /// <summary>
        /// Patches the group.
        /// </summary>
        /// <param name="groupId">Group ID.</param>
        /// <param name="group">Group.</param>
        /// <returns>Updated group details.</returns>
        [HttpPatch]
        [Route("api/groups/{groupId}", Name = "patch:Group")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(Group))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Group))]
        public IHttpActionResult PatchGroup(Guid groupId, Group group)
        {
            if (group == null || groupId == Guid.Empty || groupId != group.Id)
            {
                return this.BadRequest();
            }

            // This passes true to Update where PutGroup passes false. The validation, the 404 on a
            // null or empty-id result, and the 200 body are the same.
            var myGroup = this.GroupService.Update(group, this.User.Framework, this.User.Instance.Mappers, true);
            if (myGroup == null || myGroup.Id == Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(myGroup);
        }

        /// <summary>
        /// Updates the dynamic list criteria.
        /// </summary>
        /// <param name="listId">List Id.</param>
        /// <param name="criteria">List of criteria.</param>
        /// <returns>NoContent.</returns>
        [Route("api/lists/{listId}/dynamic-criteria", Name = "put:DynamicListCriteria")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Criteria>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Contact))]
        public IHttpActionResult PutDynamicListCriteria(Guid listId, List<Criteria> criteria)
        {
            // Only an absent criteria list is rejected here. An empty list passes through to the
            // service, whose false result is reported as 404. Success answers 204 with no body.
            if (listId == Guid.Empty || criteria == null)
            {
                return this.BadRequest();
            }

            if (!this.GroupService.UpdateDynamicListCriteria(listId, criteria, this.User.Framework))
            {
                return this.NotFound();
            }

            return this.NoContent();
        }

        /// <summary>
        /// Associate group to contact.
        /// </summary>
        /// <param name="contactId">Contact Id</param>
        /// <param name="groupList"> List of group ids</param>
        /// <returns>Collection of associated group</returns>
        [Route("api/contacts/{contactId}/associated-groups", Name = "put:AssociatedGroupsToContact")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request has been successfully processed and that the response contain list of assigned contacts.", typeof(IEnumerable<Contact>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Group>))]
        public IHttpActionResult PutAssociatedGroupsToContact(Guid contactId, [FromBody] models.Groups.GroupListRequest groupList)
        {
            // The request is rejected before the service is called when the contact id is empty,
            // the body or its Groups is missing, or Groups has no entries. The null-conditional
            // keeps a missing body from throwing.
            if (contactId == Guid.Empty || groupList?.Groups == null || !groupList.Groups.Any())
            {
                return this.BadRequest();
            }

            // ToList makes the service result materialise once. The emptiness check and the
            // response body then use the same items rather than enumerating the source twice. An
            // empty result is treated as "contact not found" and answered with 404.
            var contactsWithIds = this.ContactService.AddGroups(contactId, groupList.Groups.ToArray(), this.User.Framework, this.User.Instance.Mappers).ToList();
            if (!contactsWithIds.Any())
            {
                return this.NotFound();
            }

            return this.Ok(contactsWithIds);
        }

        /// <summary>
        /// Associate group to opportunity.
        /// </summary>
        /// <param name="opportunityId">Opportunity Id</param>
        /// <param name="groupList"> List of group ids</param>
        /// <returns>Collection of associated group</returns>
        [Route("api/opportunities/{opportunityId}/associated-groups", Name = "put:AssociatedGroupsToOpportunity")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request has been successfully processed and that the response contain list of assigned contacts.", typeof(IEnumerable<Contact>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(IEnumerable<Group>))]
        public IHttpActionResult PutAssociatedGroupsToOpportunity(Guid opportunityId, [FromBody] models.Groups.GroupListRequest groupList)
        {
            // The rules match the contact variant: an empty opportunity id, a missing body, a
            // missing Groups array or an empty one each give 400.
            if (opportunityId == Guid.Empty || groupList?.Groups == null || !groupList.Groups.Any())
            {
                return this.BadRequest();
            }

            // ToList materialises the result once for both the Any check and the response. No
            // associated items at all is reported as 404.
            var contactsWithIds = this.OpportunityService.AddGroups(opportunityId, groupList.Groups.ToArray(), this.User.Framework, this.User.Instance.Mappers).ToList();
            if (!contactsWithIds.Any())
            {
                return this.NotFound();
            }

            return this.Ok(contactsWithIds);
        }

        /// <summary>
        /// Remove group from opportunity.
        /// </summary>
        /// <param name="opportunityId">Opportunity id</param>        
        /// <returns>none.</returns>
        [Route("api/opportunities/{opportunityId}/associated-groups", Name = "delete:AssociatedGroupsFromOpportunity")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult DeleteAssociatedGroupsFromOpportunity(Guid opportunityId, [FromBody] models.Groups.GroupListRequest groupList)
        {
            // An empty Groups array is rejected with 400. A true result from RemoveGroups gives
            // 204, and any false result gives 404.
            if (opportunityId == Guid.Empty || groupList == null || groupList.Groups == null || groupList.Groups.Length == 0)
            {
                return this.BadRequest();
            }
            
            // A true result means the groups were unlinked and the response is 204. False is
            // reported as 404 without telling the caller which id was missing.
            if (this.OpportunityService.RemoveGroups(opportunityId, groupList.Groups, this.User.Framework, this.User.Instance.Mappers))
            {
                return this.NoContent();
            }

            return this.NotFound();
        }

        /// <summary>
        /// Remove group from contact.
        /// </summary>
        /// <param name="contactId">Contact id</param>        
        /// <returns>none.</returns>
        [Route("api/contacts/{contactId}/associated-groups", Name = "delete:AssociatedGroupsFromContact")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult DeleteAssociatedGroupsFromContact(Guid contactId, [FromBody] models.Groups.GroupListRequest groupList)
        {
            // An empty contact id, a missing body or an empty Groups array give 400. Only
            // RemoveGroups returning true produces 204.
            if (contactId == Guid.Empty || groupList == null || groupList.Groups == null || groupList.Groups.Length == 0)
            {
                return this.BadRequest();
            }

            // Removal succeeds only when the service returns true. Any false result becomes 404.
            if (this.ContactService.RemoveGroups(contactId, groupList.Groups, this.User.Framework, this.User.Instance.Mappers))
            {
                return this.NoContent();
            }

            return this.NotFound();
        }

        /// <summary>
        /// Deletes a group.
        /// </summary>
        /// <param name="groupId">Group Id.</param>
        /// <returns>IHttpActionResult.</returns>
        [Route("api/groups/{groupId}", Name = "delete:Group")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult DeleteGroup(Guid groupId)
        {
            // An empty id gives 400. After that, a false result from DeleteGroup is reported as
            // 404 and success as 204 with no body.
            if (groupId == Guid.Empty)
            {
                return this.BadRequest();
            }

            if (!this.GroupService.DeleteGroup(groupId, this.User.Framework))
            {
                return this.NotFound();
            }

            return this.NoContent();
        }

        /// <summary>
        /// Deprecated:Use GetAssociatedGroupsFromContact instead.
        /// Gets groups by contact Id.
        /// </summary>
        /// <param name="contactId">Contact Id</param>
        /// <returns>List of groups.</returns>
        [Route("api/contacts/{contactId}/groups", Name = "get:DeprecatedGroupsByContact")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Group>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [ResponseType(typeof(IEnumerable<Group>))]
        [Paginated("get:DeprecatedGroupsByContact")]
        [Obsolete]
        public IHttpActionResult GetDeprecatedGroupsByContact(Guid contactId, ODataQueryOptions<Group> options)
        {
            // This deprecated route delegates to the current action, so it keeps the same
            // validation and paging. ApiExplorerSettings hides it from the generated API
            // description while it still answers requests.
            return this.GetAssociatedGroupsFromContact(contactId, options);
        }

        /// <summary>
        /// Deprecated:Use GetAssociatedGroupsFromGroup instead.
        /// Get groups by group Id.
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <returns>List of groups.</returns>
        [Route("api/groups/{groupId}/groups", Name = "get:DeprecatedGroupsByGroup")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Group>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [ResponseType(typeof(IEnumerable<Group>))]
        [Paginated("get:DeprecatedGroupsByGroup")]
        [Obsolete]
        public IHttpActionResult GetDeprecatedGroupsByGroup(Guid groupId, ODataQueryOptions<Group> options)
        {
            // This delegates to GetAssociatedGroupsFromGroup, so the old path returns exactly what
            // the new one does. It is kept out of the API description.
            return this.GetAssociatedGroupsFromGroup(groupId, options);
        }

        /// <summary>
        /// Deprecated:Use GetAssociatedGroupsFromOpportunity instead.
        /// Gets groups by opportunity Id.
        /// </summary>
        /// <param name="opportunityId">Opportunity Id</param>
        /// <returns>List of groups.</returns>
        [Route("api/opportunities/{opportunityId}/groups", Name = "get:DeprecatedGroupsByOpportunity")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Group>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [ResponseType(typeof(IEnumerable<Group>))]
        [Paginated("get:DeprecatedGroupsByOpportunity")]
        [Obsolete]
        public IHttpActionResult GetDeprecatedGroupsByOpportunity(Guid opportunityId, ODataQueryOptions<Group> options)
        {
            // This delegates to GetAssociatedGroupsFromOpportunity, so it inherits that action's
            // 400 for an empty opportunity id.
            return this.GetAssociatedGroupsFromOpportunity(opportunityId, options);
        }
    }
}
