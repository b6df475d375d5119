using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Act.Framework;
using Act.Framework.MetaData;
using Act.Framework.MutableEntities;
using Act.SDK.Mapping;
using Act.Shared.Collections;
using act.web.api.models.Companies;
using act.web.api.models.Contacts;
using act.web.api.models.Groups;
using act.web.api.Internal.Extensions.Types;
using act.web.api.OData;
using act.web.api.models.Lists;
using act.web.api.models.Opportunities;
using act.web.api.models.Utilities;
using Microsoft.AspNet.OData.Query;
using Microsoft.AspNet.OData.Query.Expressions;
using Act.Framework.Products;
using Act.Controls.Searching;
using Microsoft.OData.UriParser;
using System.Web.Http.Results;
using System.Web.Http;
using Act.Server.Contracts;
using Framework = Act.Framework;
using ActFramework = Act.Framework.ActFramework;
using System.ComponentModel;
using log4net;
using Microsoft.OData.Edm;

namespace act.web.api.Services
{
    /// <summary>
    /// This handles group CRUD, static contact and opportunity membership, access levels, and
    /// dynamic criteria with their metadata and previews. Each call works on the framework instance
    /// passed in.
    /// </summary>
    public class GroupService : IGroupService
    {
        private readonly log4net.ILog log;
        private readonly IAccessorService accessorServices;
        private readonly IContactsService contactService;

        public GroupService(IAccessorService accessorService, IContactsService contactsService, IOpportunitiesService opportunityService,log4net.ILog logger)
        {
            accessorServices = accessorService;
            contactService = contactsService;
            OpportunityService = opportunityService;
            log = logger;
        }

        public IEnumerable<Contact> AddContacts(Guid id, Guid[] contacts, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelationType(id, GroupRelationType.Contacts, contacts, null, framework, mappers) as IEnumerable<Contact>;
        }

        private IOpportunitiesService OpportunityService { get; set; }

        public IEnumerable<Opportunity> AddOpportunities(Guid id, Guid[] opportunities, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelationType(id, GroupRelationType.Opportunities, opportunities, null, framework, mappers) as IEnumerable<Opportunity>;
        }

        public Group Create(Group group, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // A group whose Id already exists is not overwritten. Null signals the conflict to the
            // caller.
            var exisitingGroup = framework.Groups.GetGroupsByID(null, group.Id).Cast<Framework.Groups.Group>().FirstOrDefault();
            if (exisitingGroup != null)
            {
                return null;
            }
            else
            {
                var domainGroup = framework.Groups.CreateGroup();
                var mapper = mappers[typeof(Group)];

                var entity = new FrameworkMutableEntity<Framework.Groups.Group>(domainGroup);
                // Scalar fields are mapped first, then the record manager and parent, and only
                // then is the group saved once.
                mapper.MapToEntity(group, entity, true);

                MapComplexProperties(ref domainGroup, group, false, framework);

                domainGroup.Update();

                // The response is mapped back from the saved entity, so it reflects what was
                // stored rather than the request body.
                group = mapper.MapFromEntity<Group, BaseFrameworkMutableEntity<Framework.Groups.Group>,Framework.Groups.Group>(entity, null);

                return group;
            }
        }

        public bool DeleteContact(Guid id, Guid contactId, ActFramework framework)
        {
            var group = (framework.Groups.GetGroupsByID(null, id).Cast<Framework.Groups.Group>().FirstOrDefault());
            if (group == null)
            {
                return false;
            }

            var contacts = group.GetStaticContacts();
            var contact = (contacts.Cast<Framework.Contacts.Contact>().FirstOrDefault(c => c.ID == contactId));

            if (contact == null)
            {
                return false;
            }

            // The rest of the static list is rebuilt from IDs without the removed one, and then
            // saved. Non-static (criteria-based) members are not affected.
            var existingContactIds = contacts.Cast<Framework.Contacts.Contact>().Select(c => c.ID).ToList();
            existingContactIds.Remove(contactId);

            // An empty remainder is cleared directly instead of being passed to a by-ID lookup
            // with no IDs.
            if(existingContactIds.Count == 0)
            {
                group.ClearStaticContacts();
            }
            else
            {
               var updatedContacts = framework.Contacts.GetContactsByID(null, existingContactIds.ToArray());
               group.SetStaticContacts(updatedContacts);
            }

            group.Update();
            return true;
        }

        public bool DeleteGroup(Guid id, ActFramework framework)
        {
            var group = (framework.Groups.GetGroupsByID(null, id).Cast<Framework.Groups.Group>().FirstOrDefault());
            if (group != null)
            {
                // False means the group was not found. The deletion itself is left to the group
                // manager.
                framework.Groups.DeleteGroup(group);
                return true;
            }
            return false;
        }

        public bool DeleteContacts(Guid id, Guid[] contacts, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var updateRelation = UpdateRelationType(id, GroupRelationType.Contacts, null, contacts, framework, mappers) as bool?;
            return updateRelation ?? false;
        }

        public bool DeleteOpportunities(Guid id, Guid[] opportunities, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var updateRelation = UpdateRelationType(id, GroupRelationType.Opportunities, null, opportunities, framework, mappers) as bool?;
            return updateRelation ?? false;
        }

        public Group Get(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var group = framework.Groups.GetGroupsByID(null, id).Cast<Framework.Groups.Group>().FirstOrDefault();
            if (group == null)
            {
                return null;
            }

            int totalContacts = 0;
            // GetTotalNumberOfGroupContacts is looked up by reflection so this works whether or
            // not the group manager exposes it. The signature must be public, instance, and take
            // exactly one Group. Its result is turned into text and parsed, so it must print as a
            // whole number within int range, or int.Parse throws.
            var staticMethod = framework.Groups.GetType().GetMethod("GetTotalNumberOfGroupContacts",
                                          System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance,
                                          Type.DefaultBinder, new Type[] {
                                     typeof(Framework.Groups.Group)}, null);
            if (staticMethod != null)
            {
                object[] parametersArray = new Framework.Groups.Group[1] { group };
                totalContacts = int.Parse(staticMethod.Invoke(framework.Groups, parametersArray).ToString());
            }
            else //Fallback
            {
                // The fallback loads every contact of the group just to count them.
                totalContacts = group.GetContacts().Count;
            }

            var mapper = mappers[typeof(Group)];

            var data = new FrameworkMutableEntity<Framework.Groups.Group>(group);
            var model = mapper.MapFromEntity<Group, BaseFrameworkMutableEntity<Framework.Groups.Group>, Framework.Groups.Group>(data, null);
            // The count is set after mapping, so it overrides whatever the mapper put in Contacts.
            model.Contacts = totalContacts;
            return model;
        }

        public IQueryable GetAll(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Group> options, Pagination pagination)
        {
            var filter = options?.Filter;
            var orders = ODataBinder.BindOrderBy<Group>(options?.OrderBy, mappers, framework);

            Framework.Groups.GroupList groups = null;

            if (filter != null)
            {
                // With a filter, groups come from a lookup built from the filter expression.
                // Without one, all groups are read in the bound order.
                var group = GetGroupLookup(filter.FilterClause.Expression, new ActFrameworkWrapper(framework), mappers);
                if (group != null)
                {
                    groups = group.GetGroups(orders);
                }
            }
            else
            {
                groups = framework.Groups.GetGroups(orders);
            }

            var page = groups
                                  .GetRangeImpl(options, pagination)
                                  .Cast<Framework.Groups.Group>()
                                  .Select(c => (mappers[typeof(Group)].MapFromEntity<Group, BaseFrameworkMutableEntity<Framework.Groups.Group>, Framework.Groups.Group>(new FrameworkMutableEntity<Framework.Groups.Group>(c),null)))
                                  .AsQueryable();

            // Only filter, skip, top and orderby are applied to the mapped page. Other OData
            // options in the request are not applied here.
            return options == null ? (IQueryable)page : options.ApplyTo(page, AllowedQueryOptions.Filter | AllowedQueryOptions.Skip | AllowedQueryOptions.Top | AllowedQueryOptions.OrderBy);
        }

        public IQueryable GetByContact(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Group> options, Pagination pagination)
        {
            var orders = ODataBinder.BindOrderBy<Group>(options?.OrderBy, mappers, framework);
            var contact = (framework.Contacts.GetContactsByID(null, id).Cast<Framework.Contacts.Contact>().FirstOrDefault());
            if (contact == null)
            {
                // When the contact is unknown, the result is an empty page with its count reset to
                // 0, not an error.
                pagination.Count = 0;
                return (new List<Group>()).AsQueryable();
            }

            // Only groups holding the contact as a static member are listed.
            var page = framework.Groups.GetGroupsByStaticContact(contact, orders)
                                       .GetRangeImpl(options, pagination)
                                       .Cast<Framework.Groups.Group>()
                                       .Select(g => (mappers[typeof(Group)].MapFromEntity<Group, BaseFrameworkMutableEntity<Framework.Groups.Group>, Framework.Groups.Group>(new FrameworkMutableEntity<Framework.Groups.Group>(g),null)))
                                       .AsQueryable();

            return options == null ? (IQueryable)page : options.ApplyTo(page, AllowedQueryOptions.Filter | AllowedQueryOptions.Skip | AllowedQueryOptions.Top | AllowedQueryOptions.OrderBy);
        }

        public IQueryable GetByGroup(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Group> options, Pagination pagination)
        {
            var orders = ODataBinder.BindOrderBy<Group>(options?.OrderBy, mappers, framework);
            var group = (framework.Groups.GetGroupsByID(null, id).Cast<Framework.Groups.Group>().FirstOrDefault());
            if (group == null)
            {
                // When the group is unknown, the result is an empty page with its count 0.
                pagination.Count = 0;
                return (new List<Group>()).AsQueryable();
            }

            var page = framework.Groups.GetSubGroups(group, orders)
                                       .GetRangeImpl(options, pagination)
                                       .Cast<Framework.Groups.Group>()
                                       .Select(g => (mappers[typeof(Group)].MapFromEntity<Group, BaseFrameworkMutableEntity<Framework.Groups.Group>, Framework.Groups.Group>(new FrameworkMutableEntity<Framework.Groups.Group>(g),null)))
                                       .AsQueryable();

            return options == null ? (IQueryable)page : options.ApplyTo(page, AllowedQueryOptions.Filter | AllowedQueryOptions.Skip | AllowedQueryOptions.Top | AllowedQueryOptions.OrderBy);
        }

        public IQueryable GetByOpportunity(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Group> options, Pagination pagination)
        {
            var orders = ODataBinder.BindOrderBy<Group>(options?.OrderBy, mappers, framework);
            var opportunity = (framework.Opportunities.GetOpportunities(new[] { id }, null).Cast<Framework.Opportunities.Opportunity>().FirstOrDefault());
            if (opportunity != null)
            {
                // Groups are mapped without custom fields here, unlike the other list methods.
                var page = opportunity.GetGroups(orders)
                                      .GetRangeImpl(options, pagination)
                                      .Cast<Framework.Groups.Group>()
                                      .Select(c => (mappers[typeof(Group)].MapFromWithoutCustomFields<Group, BaseFrameworkMutableEntity<Framework.Groups.Group>, Framework.Groups.Group>(new FrameworkMutableEntity<Framework.Groups.Group>(c), null)))
                                      .AsQueryable();

                return options == null ? (IQueryable)page : options.ApplyTo(page, AllowedQueryOptions.Filter | AllowedQueryOptions.Skip | AllowedQueryOptions.Top | AllowedQueryOptions.OrderBy);
            }
            else
            {
                // When the opportunity is unknown, the result is an empty page with its count 0.
                pagination.Count = 0;
                return (new List<Group>()).AsQueryable();
            }
        }

        public IQueryable GetDynamicListCriteria(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Criteria> options)
        {
            var group = framework.Groups.GetGroupsByID(null, id).Cast<Framework.Groups.Group>().FirstOrDefault();
            if (group == null)
            {
                // When the group is unknown, the result is an empty result rather than an error.
                return (new Criteria[0]).AsQueryable();
            }

            // Stored criteria are converted with the static AutoMapper configuration, not with the
            // per-request mappers.
            var criteria = AutoMapper.Mapper.Map<Framework.Lookups.Criteria[], Criteria[]>(group.GetCriteria());

            if (options == null)
            {
                return criteria.AsQueryable();
            }

            return options.ApplyTo(criteria.AsQueryable());
        }

        private List<DynamicListMetadataFields> GetDynamicListCriteriaCampaignResultMetadata(ActFramework framework)
        {
            var metaData = framework.Lookups.GetEntityByName("CAMPAIGN_RESULTS");
            return framework.Lookups.GetColumnsByEntity(metaData)
                                    .Select(
                                                descriptor => new DynamicListMetadataFields()
                                                {
                                                    Name = descriptor.DisplayName,
                                                    Table = descriptor.Table.Name,
                                                    Column = descriptor.Column.Name,
                                                    DataType = descriptor.Column.DataType.DomainEnum,
                                                    List = descriptor.Column.PickList.PicklistID != Guid.Empty ? new DynamicListDropdown(framework.PickLists.GetPickList(descriptor.Column.PickList.PicklistID)) : null
                                                }
                                    )
                                    .OrderBy(c => c.Name)
                                    .ToList();
        }

        private List<DynamicListMetadataFields> GetDynamicListCriteriaContactMetadata(ActFramework framework)
        {
            return framework.Lookups.GetContactSchema()
                                    .Select(
                                                descriptor => new DynamicListMetadataFields()
                                                {
                                                    Name = descriptor.DisplayName,
                                                    Table = descriptor.Table.Name,
                                                    Column = descriptor.Column.Name,
                                                    DataType = descriptor.Column.DataType.DomainEnum,
                                                    List = descriptor.Column.PickList.PicklistID != Guid.Empty ? new DynamicListDropdown(framework.PickLists.GetPickList(descriptor.Column.PickList.PicklistID)) : null
                                                }
                                    )
                                    .OrderBy(c => c.Name)
                                    .ToList();
        }

        public IQueryable GetDynamicListCriteriaContactPreview(List<Criteria> criteriaList, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Contact> options, Pagination pagination)
        {
            // MapDynamicCriteria always returns an array, and it throws on a bad table, column or
            // value before any lookup runs.
            var search = MapDynamicCriteria(criteriaList, framework);
            if (search != null)
            {
                var contactLookup = framework.Lookups.LookupContactsReplace(search, true, true);
                if (contactLookup != null)
                {
                    // Preview rows are always sorted by full name. The OData options are applied
                    // afterwards to the mapped list.
                    var contacts = contactLookup.GetContacts(new SortCriteria[] { new SortCriteria(((MutableEntityManager)framework.Contacts).GetMutableEntityFieldDescriptor("TBL_CONTACT.FULLNAME", true), ListSortDirection.Ascending) });
                    var descriptors = contacts.FieldDescriptors;

                    // The full name and business email columns are added so that every preview row
                    // carries them regardless of the criteria.
                    descriptors.Add(((MutableEntityManager)framework.Contacts).GetMutableEntityFieldDescriptor("TBL_CONTACT.FULLNAME", true));
                    descriptors.Add(((MutableEntityManager)framework.Contacts).GetMutableEntityFieldDescriptor("TBL_CONTACT.BUSINESS_EMAIL", true));

                    // Each searched contact column that is displayable and not Int or Char is
                    // removed and then re-added, so it appears once in the loaded fields. A failed
                    // removal is ignored and the column is still added.
                    foreach (var crit in search)
                    {
                        if (crit.Column.Entity.Name.ToUpper() == "CONTACT" &&
                            crit.Column.Column.ColumnType != Column.ColumnTypeNum.Int &&
                            crit.Column.Column.ColumnType != Column.ColumnTypeNum.Char &&
                            crit.Column.Table.IsDisplayed)
                        {
                            StringBuilder sb = new StringBuilder(crit.Column.Table.Name);

                            sb.Append(".");
                            sb.Append(crit.Column.Column.Name);

                            try
                            {
                                descriptors.Remove(((MutableEntityManager)framework.Contacts).GetMutableEntityFieldDescriptor(sb.ToString(), true));
                            }
                            catch (Exception)
                            {
                            }

                            descriptors.Add(((MutableEntityManager)framework.Contacts).GetMutableEntityFieldDescriptor(sb.ToString(), true));
                        }
                    }

                    var domainContacts = contacts.Cast<Act.Framework.Contacts.Contact>()
                                        .Select(c => mappers[typeof(Contact)].MapFromEntity<Contact, BaseFrameworkMutableEntity<Act.Framework.Contacts.Contact>, Act.Framework.Contacts.Contact>(new FrameworkMutableEntity<Act.Framework.Contacts.Contact>(c),null))
                                        .AsQueryable();

                    return options == null ? (IQueryable)domainContacts : options.ApplyTo(domainContacts);
                }
            }
            return (new List<Contact>()).AsQueryable();
        }

        public IQueryable GetDynamicListCriteriaCompanyPreview(List<Criteria> criteriaList, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Company> options, Pagination pagination)
        {
            var search = MapDynamicCriteria(criteriaList, framework);
            if (search != null)
            {
                var companyLookup = framework.Lookups.LookupCompaniesReplace(search);
                if (companyLookup != null)
                {
                    var companies = companyLookup.GetCompanies(new SortCriteria[] { new SortCriteria(((MutableEntityManager)framework.Companies).GetMutableEntityFieldDescriptor("TBL_COMPANY.NAME", true), ListSortDirection.Ascending) });
                    var descriptors = companies.FieldDescriptors;

                    descriptors.Add(((MutableEntityManager)framework.Companies).GetMutableEntityFieldDescriptor("TBL_COMPANY.NAME", true));

                    // This applies the same column rule as the contact preview, for COMPANY
                    // columns. A failed removal is logged at Info and the column is still added.
                    foreach (var crit in search)
                    {
                        if (crit.Column.Entity.Name.ToUpper() == "COMPANY" &&
                            crit.Column.Column.ColumnType != Column.ColumnTypeNum.Int &&
                            crit.Column.Column.ColumnType != Column.ColumnTypeNum.Char &&
                            crit.Column.Table.IsDisplayed)
                        {
                            StringBuilder sb = new StringBuilder(crit.Column.Table.Name);

                            sb.Append(".");
                            sb.Append(crit.Column.Column.Name);

                            try
                            {
                                descriptors.Remove(((MutableEntityManager)framework.Companies).GetMutableEntityFieldDescriptor(sb.ToString(), true));
                            }
                            catch (Exception e)
                            {
                                log.Info(String.Format("Invalid operation. {0}", e.Message), e);
                            }

                            descriptors.Add(((MutableEntityManager)framework.Companies).GetMutableEntityFieldDescriptor(sb.ToString(), true));
                        }
                    }

                    var domainCompanies = companies.Cast<Framework.Companies.Company>()
                                        .Select(c => mappers[typeof(Company)].MapFromEntity<Company, BaseFrameworkMutableEntity<Framework.Companies.Company>, Framework.Companies.Company>(new FrameworkMutableEntity<Framework.Companies.Company>(c),null))
                                        .AsQueryable();

                    return options == null ? (IQueryable)domainCompanies : options.ApplyTo(domainCompanies);
                }
            }
            return (new List<Company>()).AsQueryable();
        }

        public IQueryable GetDynamicListCriteriaGroupPreview(List<Criteria> criteriaList, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Group> options, Pagination pagination)
        {
            var search = MapDynamicCriteria(criteriaList, framework);
            if (search != null)
            {
                var groupLookup = framework.Lookups.LookupGroupsReplace(search);
                if (groupLookup != null)
                {
                    var groups = groupLookup.GetGroups(new SortCriteria[] { new SortCriteria(((MutableEntityManager)framework.Groups).GetMutableEntityFieldDescriptor("TBL_GROUP.NAME", true), ListSortDirection.Ascending) });
                    var descriptors = groups.FieldDescriptors;


                    descriptors.Add(((MutableEntityManager)framework.Groups).GetMutableEntityFieldDescriptor("TBL_GROUP.NAME", true));

                    // This applies the same column rule for GROUP columns. A failed removal is
                    // logged and the column is re-added.
                    foreach (var crit in search)
                    {
                        if (crit.Column.Entity.Name.ToUpper() == "GROUP" &&
                            crit.Column.Column.ColumnType != Column.ColumnTypeNum.Int &&
                            crit.Column.Column.ColumnType != Column.ColumnTypeNum.Char &&
                            crit.Column.Table.IsDisplayed)
                        {
                            StringBuilder sb = new StringBuilder(crit.Column.Table.Name);

                            sb.Append(".");
                            sb.Append(crit.Column.Column.Name);

                            try
                            {
                                descriptors.Remove(((MutableEntityManager)framework.Groups).GetMutableEntityFieldDescriptor(sb.ToString(), true));
                            }
                            catch (Exception e)
                            {
                                log.Info(String.Format("Invalid operation. {0}", e.Message), e);
                            }

                            descriptors.Add(((MutableEntityManager)framework.Groups).GetMutableEntityFieldDescriptor(sb.ToString(), true));
                        }
                    }

                    var domainGroups = groups.Cast<Framework.Groups.Group>()
                                        .Select(g => mappers[typeof(Group)].MapFromEntity<Group, BaseFrameworkMutableEntity<Framework.Groups.Group>, Framework.Groups.Group>(new FrameworkMutableEntity<Framework.Groups.Group>(g),null))
                                        .AsQueryable();

                    return options == null ? (IQueryable)domainGroups : options.ApplyTo(domainGroups);
                }
            }
            return (new List<Group>()).AsQueryable();
        }

        public IQueryable GetDynamicListCriteriaOpportunityPreview(List<Criteria> criteriaList, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination)
        {
            var search = MapDynamicCriteria(criteriaList, framework);
            if (search != null)
            {
                var opportunityLookUp = framework.Lookups.LookupOpportunitiesReplace(search);

                if (opportunityLookUp != null)
                {
                    var opportunities = opportunityLookUp.GetOpportunities(new SortCriteria[] { new SortCriteria(((MutableEntityManager)framework.Opportunities).GetMutableEntityFieldDescriptor("TBL_OPPORTUNITY.NAME", true), ListSortDirection.Ascending) });
                    var descriptors = opportunities.FieldDescriptors;


                    descriptors.Add(((MutableEntityManager)framework.Opportunities).GetMutableEntityFieldDescriptor("TBL_OPPORTUNITY.NAME", true));
                    
                    // This applies the same column rule for OPPORTUNITY columns. A failed removal
                    // is logged and the column is re-added.
                    foreach (var crit in search)
                    {
                        if (crit.Column.Entity.Name.ToUpper() == "OPPORTUNITY" &&
                            crit.Column.Column.ColumnType != Column.ColumnTypeNum.Int &&
                            crit.Column.Column.ColumnType != Column.ColumnTypeNum.Char &&
                            crit.Column.Table.IsDisplayed)
                        {
                            StringBuilder sb = new StringBuilder(crit.Column.Table.Name);

                            sb.Append(".");
                            sb.Append(crit.Column.Column.Name);

                            try
                            {
                                descriptors.Remove(((MutableEntityManager)framework.Opportunities).GetMutableEntityFieldDescriptor(sb.ToString(), true));
                            }
                            catch (Exception e)
                            {
                                log.Info(String.Format("Invalid operation. {0}", e.Message), e);
                            }

                            descriptors.Add(((MutableEntityManager)framework.Opportunities).GetMutableEntityFieldDescriptor(sb.ToString(), true));
                        }
                    }

                    // The stage count is taken from the first row's sales process and applied to
                    // every row. It is 0 when the preview has no rows.
                    var stageCount = opportunities != null && opportunities.Count() > 0 ? opportunities[0].Stage.Process.Stages.Count() : 0;
                    var domainOpportunities = opportunities.Cast<Framework.Opportunities.Opportunity>()
                                                           .Select(o => OpportunityService.MapOpportunity(o, stageCount, false, mappers))
                                                           .AsQueryable();

                    return options == null ? (IQueryable)domainOpportunities : options.ApplyTo(domainOpportunities);
                }
            }
            return (new List<Opportunity>()).AsQueryable();
        }

        public IQueryable GetDynamicListCriteriaMetaData(ActFramework framework, ODataQueryOptions<DynamicListMetadata> options)
        {
            // The Type values name the lookup entities, and Name is the display label. Each field
            // list is sorted by display name.
            var metadata = new List<DynamicListMetadata>()
            {
                new DynamicListMetadata()
                {
                    Name = "Contacts",
                    Type = "CONTACT",
                    Fields = GetDynamicListCriteriaContactMetadata(framework)
                },
                new DynamicListMetadata()
                {
                    Name = "Opportunities",
                    Type = "OPPORTUNITY",
                    Fields = GetDynamicListCriteriaOpportunityMetadata(framework)
                },
                new DynamicListMetadata()
                {
                    Name = "Opportunity Products",
                    Type = "PRODUCT_SERVICE",
                    Fields = GetDynamicListCriteriaOpportunityProductMetadata(framework)
                },
                new DynamicListMetadata()
                {
                    Name = "Campaign Results",
                    Type = "CAMPAIGN_RESULTS",
                    Fields = GetDynamicListCriteriaCampaignResultMetadata(framework)
                }
            };

            if (options == null)
            {
                return metadata.AsQueryable();
            }

            return options.ApplyTo(metadata.AsQueryable());
        }

        public IQueryable GetDynamicListCriteriaOperators(ActFramework framework, ODataQueryOptions<Operator> options)
        {
            // There is one entry per supported data type, each with the operators the framework
            // allows for it.
            var operators = new List<Operator>()
            {
                new Operator()
                {
                    DataType = models.Lists.DomainEnum.Currency,
                    Operators = framework.Lookups.GetOperators(Framework.MetaData.DomainEnum.Currency)
                },
                new Operator()
                {
                    DataType = models.Lists.DomainEnum.Bits,
                    Operators = framework.Lookups.GetOperators(Framework.MetaData.DomainEnum.Bits)
                },
                new Operator()
                {
                    DataType = models.Lists.DomainEnum.Integer,
                    Operators = framework.Lookups.GetOperators(Framework.MetaData.DomainEnum.Integer)
                },
                new Operator()
                {
                    DataType = models.Lists.DomainEnum.DateTime,
                    Operators = framework.Lookups.GetOperators(Framework.MetaData.DomainEnum.DateTime)
                },
                new Operator()
                {
                    DataType = models.Lists.DomainEnum.Float,
                    Operators = framework.Lookups.GetOperators(Framework.MetaData.DomainEnum.Float)
                },
                new Operator()
                {
                    DataType = models.Lists.DomainEnum.Date,
                    Operators = framework.Lookups.GetOperators(Framework.MetaData.DomainEnum.Date)
                },
                new Operator()
                {
                    DataType = models.Lists.DomainEnum.Money,
                    Operators = framework.Lookups.GetOperators(Framework.MetaData.DomainEnum.Money)
                },
                new Operator()
                {
                    DataType = models.Lists.DomainEnum.Decimal,
                    Operators = framework.Lookups.GetOperators(Framework.MetaData.DomainEnum.Decimal)
                },
                new Operator()
                {
                    DataType = models.Lists.DomainEnum.Text,
                    Operators = framework.Lookups.GetOperators(Framework.MetaData.DomainEnum.Text)
                }
            };

            if (options == null)
            {
                return operators.AsQueryable();
            }

            return options.ApplyTo(operators.AsQueryable());
        }

        private List<DynamicListMetadataFields> GetDynamicListCriteriaOpportunityMetadata(ActFramework framework)
        {
            var descriptors = framework.Lookups.GetOpportunitiesSchema();
            return descriptors.Select(
                                        descriptor => new DynamicListMetadataFields()
                                        {
                                            Name = descriptor.DisplayName,
                                            Table = descriptor.Table.Name,
                                            Column = descriptor.Column.Name,
                                            DataType = descriptor.Column.DataType.DomainEnum,
                                            List = descriptor.Column.PickList.PicklistID != Guid.Empty ? new DynamicListDropdown(framework.PickLists.GetPickList(descriptor.Column.PickList.PicklistID)) : null
                                        }
                              )
                              .Where(c => !c.Name.StartsWith("[Product]"))
                              .OrderBy(c => c.Name)
                              .ToList();
        }

        private List<DynamicListMetadataFields> GetDynamicListCriteriaOpportunityProductMetadata(ActFramework framework)
        {
            return framework.Lookups.GetProductsSchema()
                                    .Select(
                                                descriptor => new DynamicListMetadataFields()
                                                {
                                                    Name = descriptor.DisplayName,
                                                    Table = descriptor.Table.Name,
                                                    Column = descriptor.Column.Name,
                                                    DataType = descriptor.Column.DataType.DomainEnum,
                                                    List = descriptor.Column.PickList.PicklistID != Guid.Empty ? new DynamicListDropdown(framework.PickLists.GetPickList(descriptor.Column.PickList.PicklistID)) : null
                                                }
                                    )
                                    .OrderBy(c => c.Name)
                                    .ToList();
        }

        public AccessLevel GetGroupAccessLevel(Guid groupId, ActFramework framework)
        {
            var group = framework.Groups.GetGroupsByID(null, groupId).FirstOrDefault() as Framework.Groups.Group;

            if (group != null)
            {
                // Admin takes precedence over the limited check, and anything neither admin nor
                // limited is reported as Open.
                var admin = group.AccessType == AccessType.Admin ? 1 : 0;
                var isLimited = group.IsLimitedAccess();

                var type = admin == 1 ? AccessTypes.Admin : isLimited ? AccessTypes.Limited : AccessTypes.Open;
                // Only Team and User accessors are reported. Other accessor types are filtered out
                // of the response.
                var accessors = framework.Groups.GetAccessors(group)
                                        .Where(a=> a.AccessorType == AccessorType.Team || a.AccessorType == AccessorType.User)
                                        .ToList();


                return new AccessLevel
                {
                    Type = type,
                    Accessors = accessorServices.MapToModel(accessors).ToList()
                };
            }
            return null;
        }

        private Framework.Lookups.GroupLookup GetGroupLookup(QueryNode node, IActFrameworkWrapper framework, IDictionary<Type, Mapper> mappers)
        {
            var mapper = mappers[typeof(Group)];
            var binded = ODataBinder.BindLookup(node, framework, mapper);
            if (binded.Count == 0)
            {
                // An unbindable filter fails the request with ArgumentException, not an empty
                // page.
                throw new ArgumentException("Unable to process filter");
            }

            Framework.Lookups.GroupLookup groupLookup = null;
            // Bound nodes are folded strictly in list order, with no operator precedence. The
            // first replaces, each Or appends, and each And narrows the running result. Any other
            // operator kind is skipped. For example, nodes [a, Or b, And c] give (a ∪ b) ∩ c.
            for (int i = 0; i < binded.Count; i++)
            {
                if (i == 0)
                {
                    groupLookup = ((ActFrameworkWrapper)framework).ActFramework.Lookups.LookupGroupsReplace(binded[i].CriteriaNode.ToArray());
                }
                else if (binded[i].OperatorKind == BinaryOperatorKind.Or)
                {
                    groupLookup = ((ActFrameworkWrapper)framework).ActFramework.Lookups.LookupGroupsAppend(binded[i].CriteriaNode.ToArray(), groupLookup);
                }
                else if (binded[i].OperatorKind == BinaryOperatorKind.And)
                {
                    groupLookup = ((ActFrameworkWrapper)framework).ActFramework.Lookups.LookupGroupsNarrow(binded[i].CriteriaNode.ToArray(), groupLookup);
                }
            }
            return groupLookup;
        }

        private void MapComplexProperties(ref Framework.Groups.Group domainGroup, Group group, bool partial, ActFramework framework)
        {
            // The record manager is set only when the user lookup returns someone. An unknown ID
            // leaves the current manager in place.
            if (group.RecordManager != null && domainGroup.CanChangeRecordManager)
            {
                var item = framework.Users.GetUser(group.RecordManager);
                if (item != null)
                {
                    domainGroup.SetRecordManager(item);
                }
            }

            // On a partial update, the parent is touched only when ParentID is listed in
            // ChangedProperties. Otherwise an absent ParentID (Guid.Empty) would clear the parent.
            if (!partial || group.ChangedProperties.Contains("ParentID"))
            {
                SetParentGroup(domainGroup, group.ParentID, framework);
            }
        }

        public Contact PutContact(Guid id, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var group = (framework.Groups.GetGroupsByID(null, id).Cast<Framework.Groups.Group>().FirstOrDefault());
            if (group == null)
            {
                return null;
            }

            var contacts = group.GetStaticContacts();
            var contact = (contacts.Cast<Framework.Contacts.Contact>().FirstOrDefault(c => c.ID == contactId));

            // A contact that is already a member is returned without saving anything.
            if (contact == null)
            {
                //Get Existing contacts
                var existingContactIds = contacts.Cast<Framework.Contacts.Contact>().Select(c => c.ID).ToList();
                existingContactIds.Add(contactId);

                // The group is saved with the new ID before the contact is re-found. If the by-ID
                // lookup does not return that ID, the member list built from it is still saved and
                // the method returns null.
                contacts = framework.Contacts.GetContactsByID(null, existingContactIds.ToArray());
                group.SetStaticContacts(contacts);
                group.Update();

                contact = (contacts.Cast<Framework.Contacts.Contact>().FirstOrDefault(c => c.ID == contactId));

                if (contact == null)
                {
                    return null;
                }
            }

            var mapper = mappers[typeof(Contact)];
            return mapper.MapFromWithoutCustomFields<Contact, BaseFrameworkMutableEntity<Framework.Contacts.Contact>, Framework.Contacts.Contact>(new FrameworkMutableEntity<Framework.Contacts.Contact>(contact), null);
        }

        public AccessLevel SetAccessors(Guid groupId, AccessLevel accessLevel, ActFramework framework)
        {
            var group = framework.Groups.GetGroupsByID(null, groupId).FirstOrDefault() as Framework.Groups.Group;

            if (group != null)
            {
                // For Limited, the group is saved as Open first, and then the given accessors are
                // set and saved. Each requested ID keeps only a matching Team or User accessor.
                if (accessLevel.Type == AccessTypes.Limited)
                {
                    group.AccessType = AccessType.Open;
                    group.Update();

                    var accessors = accessLevel.Accessors
                                               .Select(accessor => framework.Groups.GetAccessors(new Guid[] { accessor.Id })
                                                                                   .FirstOrDefault(a => a.AccessorType == AccessorType.Team || a.AccessorType == AccessorType.User))
                                               .ToArray();
                    framework.Groups.SetAccessors(group, accessors);
                    group.Update();
                }
                else
                {
                    // AccessTypes and AccessType are matched by member name, so the names must
                    // stay identical in both enums, or Enum.Parse throws.
                    group.AccessType = (AccessType)System.Enum.Parse(typeof(AccessType), accessLevel.Type.ToString());
                    if (group.AccessType == AccessType.Open)
                    {
                        // Switching to Open resets the accessor list to the admin team, the
                        // all-users team and the admin user. Admin keeps its current accessors.
                        var accessorTypes = new Framework.MutableEntities.Accessor[] { framework.Groups.GetAccessorAdminTeam(), framework.Groups.GetAccessorAllUsersTeam(), framework.Groups.GetAccessorAdminUser() };
                        framework.Groups.SetAccessors(group, accessorTypes);
                    }
                    group.Update();
                }
            }
            // The result is re-read from the saved group. It is null when the group does not
            // exist.
            return GetGroupAccessLevel(groupId, framework);
        }

        public bool SetGroupCriteria(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, Microsoft.AspNet.OData.Query.ODataQueryOptions<Contact> options)
        {
            var filter = options?.Filter;
            var group = framework.Groups.GetGroupsByID(null, id).Cast<Framework.Groups.Group>().FirstOrDefault();
            if (group != null && filter != null)
            {
                var lookupNodes = ODataBinder.BindLookup(filter.FilterClause.Expression, new ActFrameworkWrapper(framework), mappers[typeof(Contact)]);
                // Only the first bound node is stored. Further Or/And nodes from the filter are
                // discarded. The filter is bound against the Contact mapper, so it must use
                // contact fields.
                group.SetCriteria(lookupNodes[0].CriteriaNode.ToArray());
                group.Update();
                return true;
            }
            return false;
        }

        private static void SetParentGroup(Framework.Groups.Group domainGroup, Guid parentId, ActFramework framework)
        {
            if (parentId != Guid.Empty)
            {
                var parent = framework.Groups.GetGroupsByID(null, parentId).Cast<Framework.Groups.Group>().FirstOrDefault();
                if (parent != null)
                {
                    domainGroup.AccessType = parent.AccessType;
                    domainGroup.SetParent(parent);
                    // A child takes its parent's access type before the parent is set.
                    return;
                }
            }

            // This is reached for an empty or unknown parentId. The current parent is cleared only
            // if it still resolves as a group. Because Create passes partial=false, a new group
            // without ParentID always reaches this path.
            var existing = framework.Groups.GetGroupsByID(null, domainGroup.ParentID).Cast<Framework.Groups.Group>().FirstOrDefault();
            if (existing != null)
            {
                domainGroup.ClearParent();
            }
        }

        public Group Update(Group group, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
        {
            var domainGroup = framework.Groups.GetGroupsByID(null, group.Id).Cast<Framework.Groups.Group>().FirstOrDefault();
            if (domainGroup == null)
            {
                // Null means the group does not exist. Nothing is created by an update.
                return null;
            }

            var mapper = mappers[typeof(Group)];

            var entity = new FrameworkMutableEntity<Framework.Groups.Group>(domainGroup);
            // The partial flag limits both the mapper and the parent handling to the properties
            // that changed.
            mapper.MapToEntity(group, entity, partial);

            MapComplexProperties(ref domainGroup, group, partial, framework);

            domainGroup.Update();

            group = mapper.MapFromEntity<Group, BaseFrameworkMutableEntity<Framework.Groups.Group>, Framework.Groups.Group>(entity, null);

            return group;
        }

        public bool UpdateDynamicListCriteria(Guid id, List<Criteria> criteriaList, ActFramework framework)
        {
            var group = framework.Groups.GetGroupsByID(null, id).Cast<Framework.Groups.Group>().FirstOrDefault();

            if (group != null)
            {
                var criteria = MapDynamicCriteria(criteriaList, framework);

                // The whole criteria set is replaced. An empty list stores an empty criteria
                // array.
                group.SetCriteria(criteria);
                group.Update();
                return true;
            }
            return false;
        }

        /// <summary>
        /// This mutates the incoming Criteria objects: Value is replaced in place before being
        /// copied into the framework criterion. Value.ToString() must then name a ValueEnum member
        /// or its numeric value, or Enum.Parse throws and the whole request fails. On Text and
        /// Integer columns only a value that names a member is converted.
        /// </summary>
        private static Framework.Lookups.Criteria[] MapDynamicCriteria(IEnumerable<Criteria> criteriaList, ActFramework framework)
        {
            var mappedCriteria = new List<Framework.Lookups.Criteria>();

            foreach (var criteria in criteriaList)
            {
                // Table and Column must name a criteria column known to Lookups. Each output
                // criterion keeps the input order and its logical operator.
                var descriptor = framework.Lookups.GetCriteriaColumn(criteria.Table, criteria.Column, true);

                // Bits columns are always converted to ValueEnum, whatever the operator.
                if (descriptor.Column.DataType.DomainEnum == Framework.MetaData.DomainEnum.Bits)
                {
                    criteria.Value = (Framework.Lookups.ValueEnum)System.Enum.Parse(typeof(Framework.Lookups.ValueEnum), criteria.Value.ToString());
                }
                else if (descriptor.Column.DataType.DomainEnum == Framework.MetaData.DomainEnum.Text || descriptor.Column.DataType.DomainEnum == Framework.MetaData.DomainEnum.Integer)
                {
                    // Text and Integer columns convert only for equal, not-equal and the wildcard
                    // operators, and only a value that names a ValueEnum member. Comparisons and
                    // plain values keep the raw value.
                    if ((criteria.Operator == Framework.Lookups.OperatorEnum.EqualTo || criteria.Operator == Framework.Lookups.OperatorEnum.NotEqualTo || criteria.Operator == Framework.Lookups.OperatorEnum.Wildcarded || criteria.Operator == Framework.Lookups.OperatorEnum.NotWildcarded)
                        && System.Enum.IsDefined(typeof(Framework.Lookups.ValueEnum), criteria.Value.ToString()))
                    {
                        criteria.Value = (Framework.Lookups.ValueEnum)System.Enum.Parse(typeof(Framework.Lookups.ValueEnum), criteria.Value.ToString());
                    }
                }
                else if (descriptor.Column.DataType.DomainEnum == Framework.MetaData.DomainEnum.DateTime ||
                         descriptor.Column.DataType.DomainEnum == Framework.MetaData.DomainEnum.Float ||
                         descriptor.Column.DataType.DomainEnum == Framework.MetaData.DomainEnum.Date ||
                         descriptor.Column.DataType.DomainEnum == Framework.MetaData.DomainEnum.Decimal)
                {
                    // Date, time and numeric columns convert only for the wildcard operators.
                    // Currency, Money and other types are never converted.
                    if (criteria.Operator == Framework.Lookups.OperatorEnum.Wildcarded || criteria.Operator == Framework.Lookups.OperatorEnum.NotWildcarded)
                    {
                        criteria.Value = (Framework.Lookups.ValueEnum)System.Enum.Parse(typeof(Framework.Lookups.ValueEnum), criteria.Value.ToString());
                    }
                }

                mappedCriteria.Add(new Framework.Lookups.Criteria(criteria.LogicalOperator, 0, 0, descriptor, criteria.Operator, criteria.Value));
            }

            return mappedCriteria.ToArray();
        }

        /// <summary>
        /// Contacts and opportunities follow different rules here. For contacts, a non-empty added
        /// list returns straight after appending, so any removals sent in the same call are
        /// ignored. For opportunities, both lists are passed together to UpdateOpportunities. Both
        /// branches call Any() or Length on the lists, so they rely on the NoNullsAllowed calls in
        /// UpdateRelationType.
        /// </summary>
        private object UpdateRelation(Framework.Groups.Group group, GroupRelationType type, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            switch (type)
            {
                case GroupRelationType.Contacts:
                    if (added.Any())
                    {
                        var contacts = (framework.Contacts.GetContactsByID(null, added));
                        group.AppendStaticContacts(contacts);
                        group.Update();
                        return contactService.MapContactsFromEntities(contacts.Cast<Framework.Contacts.Contact>(), framework, mappers);
                    }
                    if (removed.Any())
                    {
                        // This removal runs only when at least one listed ID is a current static
                        // member. Otherwise nothing is saved, but the method still returns true.
                        var ids = group.GetStaticContacts().Select(c => c.ID).ToArray();
                        if (ids.Any() && ids.Intersect(removed).ToArray().Any())
                        {
                            var updated = ids.Except(removed)
                                .ToArray();
                            var contacts = framework.Contacts.GetContactsByID(null, updated);
                            // The static list is cleared and saved first, and the survivors are
                            // appended and saved again. If the removal leaves no contacts, the
                            // group stays cleared. For example, members {A,B,C} with removed {B}
                            // ends as {A,C}.
                            group.ClearStaticContacts();
                            group.Update();

                            if (contacts.Any())
                            {
                                group.AppendStaticContacts(contacts);
                                group.Update();
                            }
                        }
                        return true;
                    }
                    return false;
                case GroupRelationType.Opportunities:
                    // The return value depends on the lists. When anything was added, it is the
                    // mapped list of added opportunities (AddOpportunities casts it to
                    // IEnumerable<Opportunity>). When only removals were sent, it is true.
                    // Otherwise the break leads to null, which DeleteOpportunities turns into
                    // false.
                    group.UpdateOpportunities(added, removed);

                    if (added != null && added.Length > 0)
                    {
                        var mapper = mappers[typeof(Opportunity)];
                        return framework.Opportunities
                                        .GetOpportunitiesByID(null, added)
                                        .Cast<Framework.Opportunities.Opportunity>()
                                        .Select(c => mapper.MapFromWithoutCustomFields<Opportunity, BaseFrameworkMutableEntity<Framework.Opportunities.Opportunity>,Framework.Opportunities.Opportunity>(new FrameworkMutableEntity<Framework.Opportunities.Opportunity>(c),null))
                                        .ToList();
                    }
                    if (removed != null && removed.Length > 0)
                    {
                        return true;
                    }
                    break;
                default:
                    return null;
            }
            return null;
        }

        /// <summary>
        /// This returns null when the group is missing or both lists are empty or null. Add callers
        /// then return null, and Delete callers return false through their null-coalescing. No
        /// group lookup result is ever saved in that case.
        /// </summary>
        private object UpdateRelationType(Guid id, GroupRelationType type, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            object result = null;

            var group = framework.Groups.GetGroupsByID(null, id).Cast<Framework.Groups.Group>().FirstOrDefault();
            if (group != null)
            {
                if ((added != null && added.Length > 0) || (removed != null && removed.Length > 0))
                {
                    result = UpdateRelation(group, type, added.NoNullsAllowed(), removed.NoNullsAllowed(), framework, mappers);
                }
            }
            return result;
        }
    }
}
