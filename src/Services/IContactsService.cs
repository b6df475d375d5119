using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.Context;
using Act.Framework.Contacts;
using Act.Framework.Entities;
using Act.Framework.Extensions;
using Act.Framework.Funnels;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Serialization;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Act.Server.Contracts;
using act.web.api.models.Companies;
using act.web.api.models.Groups;
using act.web.api.models.Histories;
using act.web.api.models.Opportunities;
using act.web.api.models.Utilities;
using Microsoft.AspNet.OData.Query;
using Act.Framework.Scheduling;
using DomainEntity = Act.Framework.Contacts.Contact;
using Contact = act.web.api.models.Contacts.Contact;
using AccessLevel = act.web.api.models.Contacts.AccessLevel;
using Company = act.web.api.models.Companies.Company;
using Group = act.web.api.models.Groups.Group;
using Opportunity = act.web.api.models.Opportunities.Opportunity;
using DomainGroup = Act.Framework.Groups.Group;
using act.web.api.models.Users;


namespace act.web.api.Services
{
    /// <summary>
    /// Every member receives the ActFramework to work against, and those that return API models
    /// also receive the mapper table keyed by type. Neither is held by the contract, so callers
    /// supply both on each call.
    /// </summary>
    public interface IContactsService
    {
        /// <summary>
        /// The id selects the contact and the array lists the ids to link. The result is a sequence
        /// of company models rather than a bool, so callers get the mapped entities back in one
        /// call.
        /// </summary>
        IEnumerable<Company> AddCompanies(System.Guid id, System.Guid[] companies, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IEnumerable<Group> AddGroups(System.Guid id, System.Guid[] groups, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IEnumerable<Opportunity> AddOpportunities(System.Guid id, System.Guid[] opportunities, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// hasExceededLimit is passed by reference, so the implementation can report a limit
        /// condition to the caller alongside the returned contact. Callers must pass an assignable
        /// variable, and its incoming value is visible to the implementation.
        /// </summary>
        Contact Create(Contact contact, ref bool hasExceededLimit, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool Delete(System.Guid id, ActFramework framework);
        /// <summary>
        /// The result is non-generic IQueryable, so the contract does not fix the element type;
        /// callers adding query operators must cast or check ElementType. This overload takes no
        /// OData options.
        /// </summary>
        IQueryable Get(ActFramework framework, IDictionary<Type, Mapper> mappers, Pagination pagination);
        IQueryable Get(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Contact> options, Pagination pagination);
        Contact Get(System.Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable GetByCompany(System.Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Contact> options, Pagination pagination);
        /// <summary>
        /// GetByGroup has three overloads. A single Guid yields a query, a Guid plus contactId
        /// yields one contact, and a Guid[] queries across several groups. The type of the first
        /// argument picks among them.
        /// </summary>
        IQueryable GetByGroup(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Contact> options, Pagination pagination);
        Contact GetByGroup(Guid id, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable GetByGroup(Guid[] ids, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Contact> options, Pagination pagination);
        IQueryable GetByOpportunity(System.Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Contact> options, Pagination pagination);
        AccessLevel GetContactAccessLevel(Guid contactId, ActFramework framework);
        /// <summary>
        /// Latitude and longitude are decimal, so the values pass through exactly as given. The
        /// radius is a whole number.
        /// </summary>
        IQueryable GetNearby(decimal latitude, decimal longitude, int radius, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Contact> options, Pagination pagination);
        IQueryable GetWebInfo(ActFramework framework, ODataQueryOptions<WebInfo> options);
		AccessLevel SetAccessors(System.Guid contactId, AccessLevel accessLevel, ActFramework framework);
        /// <summary>
        /// Omitting partial selects the non-partial path; pass true for a partial update.
        /// </summary>
        Contact Update(Contact contact, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);
        /// <summary>
        /// The ids arrive as strings, unlike the Guid ids elsewhere, so parsing them is left to the
        /// implementation.
        /// </summary>
        IQueryable UpdateWebInfo(string id, string linkId, HyperLinks hyperLink, ActFramework framework);
        /// <summary>
        /// Here the ref flag comes before the contact, unlike Create, so positional calls must
        /// follow this order.
        /// </summary>
        Contact CreateSecondary(Guid primaryContactId, ref bool hasExceededLimit, Contact contact, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable GetSecondary(Guid primaryContactId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Contact> options, Pagination pagination);
        Contact GetSecondary(Guid primaryContactId, Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool DeleteSecondary(Guid primaryContactId, Guid id, ActFramework framework);
        List<Contact> DuplicateContacts(Guid[] contactIds, bool allFields, ActFramework framework, IDictionary<Type, Mapper> mappers);
        Contact UpdateSecondary(Guid primaryContactId, Contact contact, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);
        /// <summary>
        /// This is public, so other services can turn domain contacts into API models with the same
        /// mappers.
        /// </summary>
        IEnumerable<Contact> MapContactsFromEntities(IEnumerable<DomainEntity> domainContacts, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool PromoteSecondary(Guid primaryContactId, Guid id, ActFramework framework);
        bool RemoveCompanies(System.Guid contactId, System.Guid[] companies, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool RemoveGroups(System.Guid contactId, System.Guid[] groups, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool RemoveOpportunities(System.Guid contactId, System.Guid[] opportunities, ActFramework framework, IDictionary<Type, Mapper> mappers);
    }
}
