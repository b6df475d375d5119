using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.Groups;
using act.web.api.models.Contacts;
using act.web.api.models.Utilities;
using Act.Framework.Context;
using Act.Framework.Contacts;
using Microsoft.AspNet.OData.Query;
using Act.Framework.Entities;
using Act.Framework.Extensions;
using Act.Framework.Funnels;
using Act.Framework.Groups;
using Act.Framework.Serialization;
using Act.Server.Contracts;
using Act.SDK.Mapping.Converters;
using Activity = Act.Framework.Activities.Activity;
using model = act.web.api.models.Groups.Group;
using DomainEntity = Act.Framework.Groups.Group;
using Contact = act.web.api.models.Contacts.Contact;
using AccessLevel = act.web.api.models.Contacts.AccessLevel;
using Condition = Act.Framework.Lists.Condition;
using Criteria = act.web.api.models.Lists.Criteria;
using Opportunity = act.web.api.models.Opportunities.Opportunity;
using Query = Act.Framework.Lists.Query;


namespace act.web.api.Services
{
    /// <summary>
    /// Here model is the API Group type and DomainEntity the framework Group, so signatures use
    /// model for request and response shapes.
    /// </summary>
    public interface IGroupService
    {
        IEnumerable<Contact> AddContacts(System.Guid id, System.Guid[] contacts, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IEnumerable<Opportunity> AddOpportunities(Guid id, Guid[] opportunities, ActFramework framework, IDictionary<Type, Mapper> mappers);
        model Create(model group, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// This removes one contact by id and needs no mappers. DeleteContacts below takes an array
        /// and also receives mappers.
        /// </summary>
        bool DeleteContact(Guid id, Guid contactId, ActFramework framework);
        bool DeleteContacts(System.Guid id, System.Guid[] contacts, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool DeleteGroup(Guid id, ActFramework framework);
        bool DeleteOpportunities(System.Guid id, System.Guid[] opportunities, ActFramework framework, IDictionary<Type, Mapper> mappers);
        model Get(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable GetAll(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<model> options, Pagination pagination);
        IQueryable GetByContact(System.Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<model> options, Pagination pagination);
        IQueryable GetByGroup(System.Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<model> options, Pagination pagination);
        IQueryable GetByOpportunity(System.Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<model> options, Pagination pagination);
        /// <summary>
        /// This reads the stored criteria of an existing group, selected by id, as a query of
        /// Criteria models.
        /// </summary>
        IQueryable GetDynamicListCriteria(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Criteria> options);
        /// <summary>
        /// Each preview takes a criteria list rather than a group id, so criteria can be evaluated
        /// before they are saved. There is one overload per result type: company, contact, group
        /// and opportunity.
        /// </summary>
        IQueryable GetDynamicListCriteriaCompanyPreview(List<Criteria> criteriaList, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<models.Companies.Company> options, Pagination pagination);
        IQueryable GetDynamicListCriteriaContactPreview(List<Criteria> criteriaList, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Contact> options, Pagination pagination);
        IQueryable GetDynamicListCriteriaGroupPreview(List<Criteria> criteriaList, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<model> options, Pagination pagination);
        IQueryable GetDynamicListCriteriaOpportunityPreview(List<Criteria> criteriaList, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination);
        /// <summary>
        /// The metadata and operator lists need no mappers or id and depend only on the framework.
        /// </summary>
        IQueryable GetDynamicListCriteriaMetaData(ActFramework framework, ODataQueryOptions<models.Lists.DynamicListMetadata> options);
        IQueryable GetDynamicListCriteriaOperators(ActFramework framework, ODataQueryOptions<models.Lists.Operator> options);
        AccessLevel GetGroupAccessLevel(Guid groupId, ActFramework framework);
        /// <summary>
        /// This adds a single contact by id and returns that contact as a model, unlike
        /// AddContacts, which takes an array.
        /// </summary>
        Contact PutContact(Guid id, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers);
		AccessLevel SetAccessors(System.Guid groupId, AccessLevel accessLevel, ActFramework framework);
        /// <summary>
        /// Criteria here come in as contact OData options rather than as a Criteria list.
        /// </summary>
        bool SetGroupCriteria(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Contact> options);
        model Update(model group, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);
        /// <summary>
        /// This persists a criteria list for the group and reports success as a bool.
        /// </summary>
        bool UpdateDynamicListCriteria(Guid id, List<Criteria> criteriaList, ActFramework framework);
    }
}
