using act.web.api.models.Users;
using log4net;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.Users;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Act.Shared.Collections;
using Microsoft.AspNet.OData.Query;
using Microsoft.OData.UriParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using act.web.api.Internal.Extensions.Types;
using act.web.api.OData;
using act.web.api.Internal.Extensions.Types.Strings;
using api = act.web.api;
using MOCompanies = act.web.api.models.Companies;
using modelsCompanies = act.web.api.models.Companies;

namespace act.web.api.Services
{
    /// <summary>
    /// Translates between the API company models and the framework's Company entities. Each call
    /// works on the ActFramework and mappers passed in, so the service holds no per-user state.
    /// </summary>
    public class CompaniesService : ICompaniesService
    {
        private readonly ILog log;
        private readonly IAccessorService accessorServices;
        private readonly IContactsService contactService;

        public CompaniesService(IAccessorService accessorService, IContactsService contactsService, ILog logger)
        {
            accessorServices = accessorService;
            contactService = contactsService;
            log = logger;
        }

        public models.Contacts.Contact AddContact(Guid id, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var company = framework.Companies.GetCompaniesByID(null, id).Cast<Company>().FirstOrDefault();
            if(company == null) { return null;}

            // Returns null when either the company or the contact cannot be found; the link is
            // saved before the contact is mapped.
            var contact = framework.Contacts.GetContactsByID(null,  contactId);
            if (contact == null) { return null;}
            
            company.AppendStaticContacts(contact);
            company.Update();

            return contact.Cast<Contact>().Select(c => mappers[typeof(models.Contacts.Contact)].MapFromEntity<models.Contacts.Contact, FrameworkMutableEntity<Contact>, Contact>(new FrameworkMutableEntity<Contact>(c))).FirstOrDefault();
        }

        public IEnumerable<models.Contacts.Contact> AddContacts(Guid id, Guid[] contacts, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // The relation result is an object; anything that is not a contact list (null, or a
            // bool) comes back as null here.
            return (UpdateRelationType(id, MOCompanies.CompanyRelationType.Contact, contacts, null, framework, mappers)) as IEnumerable<models.Contacts.Contact>;
        }

        public IEnumerable<models.Opportunities.Opportunity> AddOpportunities(Guid id, Guid[] opportunities, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return (UpdateRelationType(id, MOCompanies.CompanyRelationType.Opportunity, opportunities, null, framework, mappers)) as IEnumerable<models.Opportunities.Opportunity>;
        }

        public MOCompanies.Company Create(MOCompanies.Company company, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            Company domainCompany = framework.Companies.CreateCompany();
            FrameworkMutableEntity<Company> mutableEntity = new FrameworkMutableEntity<Company>(domainCompany);
            var mapper = mappers[typeof(MOCompanies.Company)];
            // Maps the request onto a new entity and saves once, after the record manager and
            // parent are set, so a single Update stores all of it.
            mapper.MapToEntity<MOCompanies.Company, BaseFrameworkMutableEntity<Company>, Company>(company, mutableEntity, true);

            MapComplexProperties(ref domainCompany, company, false, framework);

            domainCompany.Update();

            company = mapper.MapFromEntity<MOCompanies.Company, FrameworkMutableEntity<Company>, Company>(mutableEntity);

            return company;
        }

        public bool Delete(Guid id, ActFramework framework)
        {
            var company = framework.Companies.GetCompaniesByID(null, id).Cast<Company>().FirstOrDefault();
            // False means no company has that id.
            if (company == null) { return false;}
            framework.Companies.DeleteCompany(company);
            return true;
        }

        public bool DeleteContacts(Guid id, Guid[] contacts, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var response = UpdateRelationType(id, MOCompanies.CompanyRelationType.Contact, null, contacts, framework, mappers) as bool?;

            // A null from the relation update (unknown company, empty list or a failure) is
            // reported as false.
            if(response == null) { return false;}

            return (bool)response;
        }

        public bool DeleteOpportunities(Guid id, Guid[] opportunities, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var response = UpdateRelationType(id, MOCompanies.CompanyRelationType.Opportunity, null, opportunities, framework, mappers) as bool?;

            if (response == null) { return false; }

            return (bool)response;
        }

        public IQueryable Get(ActFramework framework, IDictionary<Type, Mapper> mappers, api.models.Utilities.Pagination pagination)
        {
            return Get(framework, mappers, null, pagination);
        }

        public IQueryable Get(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<MOCompanies.Company> options, api.models.Utilities.Pagination pagination)
        {
            var filter = options?.Filter;

            CompanyList companies;
            var orderByCriteria = ODataBinder.BindOrderBy<MOCompanies.Company>(options?.OrderBy, mappers, framework);

            if(filter != null)
            {
                // A $filter is run as a company lookup rather than as filter criteria, and the
                // lookup is then ordered.
                companies = LookupCompany(filter.FilterClause?.Expression, new ActFrameworkWrapper(framework), mappers).GetCompanies(orderByCriteria);
            }
            else
            {
                companies = framework.Companies.GetCompanies(orderByCriteria);
            }

            // Paging is applied to the framework list first; ApplyTo then works only on that
            // mapped page.
            var results = companies.GetRangeImpl(options, pagination).Cast<Company>().Select(c => mappers[typeof(MOCompanies.Company)].MapFromEntity<MOCompanies.Company, FrameworkMutableEntity<Company>, Company>(new FrameworkMutableEntity<Company>(c)));

            var allCompanies = results.AsQueryable();

            if (options == null) { return allCompanies;}
            return options.ApplyTo(allCompanies,
                AllowedQueryOptions.Filter | AllowedQueryOptions.OrderBy | AllowedQueryOptions.Skip | AllowedQueryOptions.Top);
        }

        public MOCompanies.Company Get(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var company = framework.Companies.GetCompaniesByID(null, id)
                .Cast<Company>().Select(c => mappers[typeof(MOCompanies.Company)].MapFromEntity<MOCompanies.Company, FrameworkMutableEntity<Company>, Company>(new FrameworkMutableEntity<Company>(c))).FirstOrDefault();

            return company;
        }

        public IQueryable GetByActivity(string id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<MOCompanies.Company> options, api.models.Utilities.Pagination pagination)
        {

            // The activity id is a composite string; Split yields the two parts the activity
            // lookup needs.
            var idTuple = ActivityService.Split(id);

            Act.Framework.Activities.Activity activity = ActivityService.GetActivityDomainEntity(idTuple.Item1, idTuple.Item2, framework);

            // An unknown activity gives an empty result with a count of 0 instead of an error.
            if (activity == null)
            {
                pagination.Count = 0;
                return new List<MOCompanies.Company>().AsQueryable();
            }

            List<Company> companies = activity.GetCompanies().Cast<Company>().ToList();
            companies.SetPagination(options, pagination);

            var results = companies.Select(c => mappers[typeof(MOCompanies.Company)].MapFromEntity<MOCompanies.Company, FrameworkMutableEntity<Company>, Company>(new FrameworkMutableEntity<Company>(c)));

            var allCompanies = results.AsQueryable();

            if (options == null) { return allCompanies;}
            return options.ApplyTo(allCompanies,
                AllowedQueryOptions.Skip | AllowedQueryOptions.Top);
        }

        public IQueryable GetByContact(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<MOCompanies.Company> options, api.models.Utilities.Pagination pagination)
        {
            var filters = new List<IFilterCriteria>();
            var filter = options?.Filter;
            var orderByCriteria = ODataBinder.BindOrderBy<MOCompanies.Company>(options?.OrderBy, mappers, framework);

            var contact = framework.Contacts.GetContactsByID(null, id).Cast<Contact>().FirstOrDefault();
            if(contact == null)
            {
                pagination.Count = 0;
                return new List<MOCompanies.Company>().AsQueryable();
            }

            if (filter != null)
            {
                var newCriteria = ODataBinder.Bind<MOCompanies.Company>(filter.FilterClause.Expression, filter.Context.Model, mappers, framework);
                // Bind may return null for a filter it cannot translate; then the contact's
                // companies are fetched unfiltered.
                if (newCriteria != null) { filters.Add(newCriteria);}
            }

            var companies = framework.Companies.GetCompaniesByStaticContact(contact, orderByCriteria, filters.ToArray()).GetRangeImpl(options, pagination).Cast<Company>();

            var allCompanies = companies.Select(c => mappers[typeof(MOCompanies.Company)].MapFromEntity<MOCompanies.Company, FrameworkMutableEntity<Company>, Company>(new FrameworkMutableEntity<Company>(c)));

            var queryableCompanies = allCompanies.AsQueryable();

            if (options == null) { return queryableCompanies;}
            return options.ApplyTo(queryableCompanies,
                AllowedQueryOptions.Filter | AllowedQueryOptions.OrderBy | AllowedQueryOptions.Skip | AllowedQueryOptions.Top);
        }

        public IQueryable GetByOpportunity(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<MOCompanies.Company> options, api.models.Utilities.Pagination pagination)
        {
            var filter = options?.Filter;

            var orderByCriteria = ODataBinder.BindOrderBy<MOCompanies.Company>(options?.OrderBy, mappers, framework);

            var opportunity = framework.Opportunities.GetOpportunitiesByID(null, id).Cast<Opportunity>().FirstOrDefault();
            if (opportunity == null)
            {
                pagination.Count = 0;
                // Unlike the other lookups, an unknown opportunity yields null rather than an
                // empty queryable.
                return null;
            }

            CompanyList companies = null;
            // Looks up the filtered overload at runtime. When it is absent or no filter was given,
            // the unfiltered call below is used and any $filter is left to ApplyTo on the fetched
            // page.
            MethodInfo method = typeof(CompanyManager).GetMethod("GetCompaniesByStaticOpportunity", BindingFlags.Public | BindingFlags.Instance, null, CallingConventions.Any, new[] { typeof(Opportunity), typeof(SortCriteria[]), typeof(IFilterCriteria[]) }, null);

            if (method != null && filter != null)
            {
                IFilterCriteria[] filters = {
                    ODataBinder.Bind<MOCompanies.Company>(filter.FilterClause.Expression, filter.Context.Model, mappers, framework)
                };

                companies = (CompanyList)method.Invoke(framework.Companies, new object[] { opportunity, orderByCriteria, filters });
            }
            else
            {
                companies = framework.Companies.GetCompaniesByStaticOpportunity(opportunity, orderByCriteria);
            }

            var allCompanies = companies.GetRangeImpl(options, pagination).Cast<Company>().Select(c => mappers[typeof(MOCompanies.Company)].MapFromEntity<MOCompanies.Company, FrameworkMutableEntity<Company>, Company>(new FrameworkMutableEntity<Company>(c)));

            var queryableCompanies = allCompanies.AsQueryable();
            if (options == null) { return queryableCompanies;}
            return options.ApplyTo(queryableCompanies,
                method != null && filter != null
                    ? AllowedQueryOptions.Filter | AllowedQueryOptions.OrderBy | AllowedQueryOptions.Skip | AllowedQueryOptions.Top
                    : AllowedQueryOptions.OrderBy | AllowedQueryOptions.Skip | AllowedQueryOptions.Top);
        }

        public models.Contacts.AccessLevel GetCompanyAccessLevel(Guid companyId, ActFramework framework)
        {
            var company = framework.Companies.GetCompaniesByID(null, companyId).FirstOrDefault() as Company;
            if(company != null)
            {
                // All-users access wins; otherwise the company is limited or private depending on
                // IsLimitedAccess.
                var allUsersAccess = company.AccessType == AccessType.AllUsers ? 1 : 0;
                var isLimitedAccess = company.IsLimitedAccess();

                var type = allUsersAccess != 0 ? models.Contacts.AccessTypes.AllUsers : (isLimitedAccess ?  models.Contacts.AccessTypes.Limited : models.Contacts.AccessTypes.Private);

                // Only team and user accessors are reported, matching what SetAccessors accepts.
                var result = framework.Companies.GetAccessors(company).Where(a => a.AccessorType == AccessorType.Team || a.AccessorType == AccessorType.User).ToList();

                return new models.Contacts.AccessLevel { Type = type, Accessors = accessorServices.MapToModel(result).ToList()};
            }
            return null;
        }

        public IQueryable GetDivisions(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<modelsCompanies.SubCompany> options, api.models.Utilities.Pagination pagination)
        {
            var filters = new List<IFilterCriteria>();
            var filter = options?.Filter;
            var orderByCriteria = ODataBinder.BindOrderBy<modelsCompanies.SubCompany>(options?.OrderBy, mappers, framework);

            if (filter != null)
            {
                filters.Add(ODataBinder.Bind<modelsCompanies.SubCompany>(filter.FilterClause.Expression, filter.Context.Model, mappers, framework));
            }

            var company = framework.Companies.GetCompaniesByID(null, id).FirstOrDefault() as Company;
            var subCompanies = GetSubCompanies(company, filters, orderByCriteria, framework, mappers).AsQueryable();

            if (options == null) { return subCompanies;}
            return options.ApplyTo(subCompanies,
                AllowedQueryOptions.Skip | AllowedQueryOptions.Top);
        }
        
        private List<modelsCompanies.SubCompany> GetSubCompanies(Company company, List<IFilterCriteria> filters, SortCriteria[] orderByCriteria, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var subCompanies = new List<modelsCompanies.SubCompany>();
            var divisions = framework.Companies.GetSubCompanies(company, null, null);
            foreach (Company division in divisions)
            {
                // RootParentID is always Guid.Empty; ParentID and HierarchyLevel come from the
                // division itself.
                var subCompany = new modelsCompanies.SubCompany()
                {
                    ID = division.ID,
                    Name = division.Name,
                    RootParentID = Guid.Empty,
                    ParentID = division.ParentID,
                    HasDivisions = division.HasSubCompanies,
                    HierarchyLevel = division.HierarchyLevel
                };

                // Recurses so the full division tree under the company is returned, nested through
                // Divisions.
                if (subCompany.HasDivisions)
                {
                    subCompany.Divisions = GetSubCompanies(division, filters, orderByCriteria, framework, mappers);
                }

                subCompanies.Add(subCompany);
            }
            return subCompanies;
        }

        public IQueryable GetWebInfo(ActFramework framework, ODataQueryOptions<WebInfo> options)
        {
            CompanyURLs companyUrls;
            IEnumerable<WebInfo> webInfoGroups = GetWebInfoURLGroups(framework, out companyUrls);

            if (options == null) { return webInfoGroups.AsQueryable(); }
            return options.ApplyTo(webInfoGroups.AsQueryable());
        }

        /// <summary>
        /// Hands back the CompanyURLs it read from so a caller can edit the groups and save them
        /// through the same instance.
        /// </summary>
        private static IEnumerable<WebInfo> GetWebInfoURLGroups(ActFramework framework, out CompanyURLs companyUrls)
        {
            var results = new List<WebInfo>();
            companyUrls = new CompanyURLs(framework.Preferences.UserPreferences, "Company",
                framework.Companies);

            foreach (MutableEntityURLGroup urlGroup in companyUrls.MutableEntityURLGroups)
            {
                var webInfo = new WebInfo
                {
                    Id = urlGroup.Name.ToBase64String(),
                    Name = urlGroup.Name,
                    MutableEntityURLGroup = urlGroup
                };
                foreach (MutableEntityURL mutableEntityUrl in urlGroup.MutableEntityURLs)
                {
                    var hyperLink = new HyperLinks
                    {
                        Id = mutableEntityUrl.Name.ToBase64String(),
                        Name = mutableEntityUrl.Name,
                        Href = mutableEntityUrl.SourceURL,
                        MutableEntityURL = mutableEntityUrl
                    };
                    webInfo.HyperLinks.Add(hyperLink);
                }

                results.Add(webInfo);
                
            }

            return results;
        }

        private static CompanyLookup LookupCompany(QueryNode node, IActFrameworkWrapper framework, IDictionary<Type, Mapper> mappers)
        {
            var mapper = mappers[typeof(MOCompanies.Company)];

            // Reads the lookup's non-public Sql property so the generated clause can be rewritten;
            // if the property is not found, the lookup is used exactly as the framework built it.
            var property = typeof(CompanyLookup).GetProperty("Sql", BindingFlags.Instance | BindingFlags.NonPublic);

            var lookupNodeList = ODataBinder.BindLookup(node, framework, mapper);

            // An empty bind result means the filter could not be turned into lookup criteria, so
            // the request fails instead of returning every company.
            if (lookupNodeList.Count == 0) { throw new ArgumentException("Unable to process filter"); }

            CompanyLookup companyLookup = null;

            // The first node starts a new lookup; each later node widens it on Or or narrows it on
            // And. Any other operator kind on a later node is skipped.
            for (var index = 0; index < lookupNodeList.Count; index++)
            {
                if (index == 0)
                {
                    companyLookup = ((ActFrameworkWrapper)framework).ActFramework.Lookups.LookupCompaniesReplace(lookupNodeList[index].CriteriaNode.ToArray());

                    if (property != null)
                    {
                        var clauseString = property.GetValue(companyLookup).ToString();

                        // The lookup criteria carry no negated text match, so a not-equal on the
                        // first node is expressed by turning LIKE into NOT LIKE in the raw clause.
                        // Only the first node gets this rewrite.
                        if (clauseString.Contains("LIKE") && lookupNodeList[index].OperatorKind == BinaryOperatorKind.NotEqual)
                        {
                            clauseString = clauseString.Replace("LIKE", "NOT LIKE");
                        }

                        property.SetValue(companyLookup, clauseString);
                    }
                }
                else
                {
                    if (lookupNodeList[index].OperatorKind == BinaryOperatorKind.Or)
                    {
                        companyLookup = ((ActFrameworkWrapper)framework).ActFramework.Lookups.LookupCompaniesAppend(lookupNodeList[index].CriteriaNode.ToArray(), companyLookup);
                    }
                    else if (lookupNodeList[index].OperatorKind == BinaryOperatorKind.And)
                    {
                        companyLookup = ((ActFrameworkWrapper)framework).ActFramework.Lookups.LookupCompaniesNarrow(lookupNodeList[index].CriteriaNode.ToArray(), companyLookup);
                    }
                }
            }

            return companyLookup;
        }

        private void MapComplexProperties(ref Company domainCompany, MOCompanies.Company company, bool partial, ActFramework framework)
        {
            // The record manager is applied when the request names one and the company allows the
            // change; a user that cannot be resolved leaves it as it is.
            if (company.RecordManager != null && domainCompany.CanChangeRecordManager)
            {
                var recordManager = framework.Users.GetUser(company.RecordManager);
                if (recordManager != null)
                {
                    domainCompany.SetRecordManager(recordManager);
                }
            }
            // Create always passes partial as false, so the parent is always applied on create; a
            // partial update applies it only when ParentID was among the changed properties.
            if (!partial || company.ChangedProperties.Contains("ParentID"))
            {
                SetParentCompany(domainCompany, company.ParentID, framework);
            }
        }

        public bool RemoveContact(Guid id, Guid contactId, ActFramework framework)
        {
            var company = framework.Companies.GetCompaniesByID(null, id).Cast<Company>().FirstOrDefault();
            if(company == null) { return false;}

            var contacts = company.GetStaticContacts();

            // When the contact is not among the static contacts, the call still succeeds if that
            // contact exists and belongs to no company, treating it as already unlinked.
            if(contacts == null || contacts.All(c => c.ID != contactId))
            {
                var contact = framework.Contacts.GetContactsByID(null, contactId).Cast<Contact>().FirstOrDefault();
                return contact != null && contact.CompanyID == Guid.Empty;
            }

            var contactIds = contacts.Where(c => c.ID != contactId).Select(c => c.ID).ToArray();

            // Removing the last contact clears the list instead of setting an empty one.
            if (contactIds.Length > 0)
            {
                var newContacts = framework.Contacts.GetContactsByID(null, contactIds);
                if (newContacts != null && newContacts.Count > 0)
                {
                    company.SetStaticContacts(newContacts);
                }
            }
            else
            {
                company.ClearStaticContacts();
            }
            
            company.Update();
            
            return true;
        }

        public api.models.Contacts.AccessLevel SetAccessors(Guid companyId, api.models.Contacts.AccessLevel accessLevel, ActFramework framework)
        {
            var company = framework.Companies.GetCompaniesByID(null, companyId).FirstOrDefault() as Company;
            if (company != null)
            {
                // Limited access is stored as Private with an explicit accessor list. Each
                // requested id becomes its first Team or User accessor.
                if (accessLevel.Type == api.models.Contacts.AccessTypes.Limited)
                {
                    company.AccessType = AccessType.Private;
                    company.Update();

                    Act.Framework.MutableEntities.Accessor[] accessors = accessLevel.Accessors
                        .Select(accessor => framework.Companies.GetAccessors(new[] { accessor.Id })
                            .FirstOrDefault(a => a.AccessorType == AccessorType.Team || a.AccessorType == AccessorType.User))
                        .ToArray();

                    framework.Companies.SetAccessors(company, accessors);
                    company.Update();
                }
                else
                {
                    // Parses by name, so every other AccessTypes value must have an AccessType
                    // member of the same name; otherwise Enum.Parse throws ArgumentException.
                    company.AccessType = (AccessType)Enum.Parse(typeof(AccessType), accessLevel.Type.ToString());

                    // A private company gets the admin team, the all-users team and the admin user
                    // as its accessors.
                    if (company.AccessType == AccessType.Private)//private - add the admin team and all user team
                    {
                        Act.Framework.MutableEntities.Accessor[] accessors =
                        {
                            framework.Companies.GetAccessorAdminTeam(),
                            framework.Companies.GetAccessorAllUsersTeam(),
                            framework.Companies.GetAccessorAdminUser()
                        };

                        framework.Companies.SetAccessors(company, accessors);
                    }

                    company.Update();
                }
            }

            // Re-reads the stored state so the caller sees what was actually saved; null when the
            // company does not exist.
            return GetCompanyAccessLevel(companyId, framework);
        }

        /// <summary>
        /// A known parent makes the company inherit the parent's access type before linking. An
        /// empty or unknown parentId removes the current parent, if there is one.
        /// </summary>
        private static void SetParentCompany(Company domainCompany, Guid parentId, ActFramework framework)
        {
            if(parentId != Guid.Empty)
            {
                var parentCompany = framework.Companies.GetCompaniesByID(null, parentId).Cast<Company>().FirstOrDefault();
                if (parentCompany != null)
                {
                    domainCompany.AccessType = parentCompany.AccessType;
                    domainCompany.SetParent(parentCompany);
                    return;
                }
            }

            var orgPmr = framework.Companies.GetCompaniesByID(null, domainCompany.ParentID).Cast<Company>().FirstOrDefault();
            if (orgPmr != null)
            {
                domainCompany.ClearParent();
            }
        }

        /// <summary>
        /// Returns null when no company has the id; with partial set, only changed properties are
        /// mapped.
        /// </summary>
        public MOCompanies.Company Update(MOCompanies.Company company, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
        {
            Company domainCompany = framework.Companies.GetCompaniesByID(null, company.ID).Cast<Company>().FirstOrDefault();
            if (domainCompany == null) { return null;}

            var mapper = mappers[typeof(MOCompanies.Company)];

            FrameworkMutableEntity<Company> domainMutableEntity = new FrameworkMutableEntity<Company>(domainCompany);
            mapper.MapToEntity(company, domainMutableEntity, partial);

            MapComplexProperties(ref domainCompany, company, partial, framework);

            domainCompany.Update();

            company = mapper.MapFromEntity<MOCompanies.Company, FrameworkMutableEntity<Company>, Company>(domainMutableEntity);

            return company;

        }

        private object UpdateRelation(Company company, MOCompanies.CompanyRelationType type, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            try
            {
                switch (type)
                {
                    case MOCompanies.CompanyRelationType.Contact:
                        // When both lists are given, only the additions are applied for contacts;
                        // the removals are ignored.
                        if (added.Any())
                        {
                            var contacts = framework.Contacts.GetContactsByID(null, added);
                            company.AppendStaticContacts(contacts);
                            company.Update(); 
                            return contactService.MapContactsFromEntities(contacts.Cast<Contact>(), framework, mappers);
                        }

                        if (removed.Any())
                        {

                            // Removal rebuilds the list: clear everything, save, then re-append
                            // the contacts that remain. Nothing changes unless at least one
                            // removed id is currently linked, yet true is returned either way.
                            var currentContacts = company.GetStaticContacts().Select(c => c.ID).ToArray();
                            if (currentContacts.Any() && currentContacts.Intersect(removed).ToArray().Any())
                            {
                                var contactIds = currentContacts.Except(removed).ToArray();
                                var contacts = framework.Contacts.GetContactsByID(null, contactIds);
                                company.ClearStaticContacts();
                                company.Update();
                                if (contacts.Any())
                                {
                                    company.AppendStaticContacts(contacts);
                                    company.Update();
                                }
                            }

                            return true;
                        }
                        return false;

                    case MOCompanies.CompanyRelationType.Opportunity:
                        // Opportunities are added and removed in one call; the result is the
                        // mapped added opportunities, else true when only removals were asked for,
                        // else null.
                        company.UpdateOpportunities(added, removed);
                        if (added != null && added.Length > 0)
                        {
                            var opportunityMapper = mappers[typeof(models.Opportunities.Opportunity)];
                            return framework.Opportunities.GetOpportunitiesByID(null, added).Cast<Opportunity>().Select(c => opportunityMapper.MapFromWithoutCustomFields<models.Opportunities.Opportunity, FrameworkMutableEntity<Opportunity>, Opportunity>(new FrameworkMutableEntity<Opportunity>(c))).ToList();
                        }
                        if (removed != null && removed.Length > 0)
                        {
                            return true;
                        }
                        return null;
                    default: return null;
                }
            }
            catch (Exception e)
            {
                log.DebugFormat("Unable to manage company relationships: Adding|Removing Opportunities.  Exception:{0}", e.Message);
            }

            return null;
        }

        private object UpdateRelationType(Guid id, MOCompanies.CompanyRelationType type, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            object response = null;
            Company company = framework.Companies.GetCompaniesByID(null, id).Cast<Company>().FirstOrDefault();
            if (company != null)
            {
                // Nothing is touched when both lists are null or empty, and null is returned as
                // for an unknown company.
                if ( (added != null && added.Length > 0) || (removed != null && removed.Length > 0))
                {
                    response = UpdateRelation(company, type, added.NoNullsAllowed(), removed.NoNullsAllowed(), framework,
                        mappers);
                }
            }

            return response;
        }

        public IQueryable UpdateWebInfo(string id, string linkId, HyperLinks hyperLink, ActFramework framework)
        {
            bool found = false;

            CompanyURLs companyUrls;
            WebInfo webInfo = GetWebInfoURLGroups(framework, out companyUrls).FirstOrDefault(item => item.Id == id);

            if (webInfo != null)
            {
                // The HyperLinks snapshot was built before this removal, so it still holds every
                // link and the group can be rebuilt from it in its original order, with only the
                // link matching linkId replaced.
                webInfo.MutableEntityURLGroup.RemoveEditableURLs();
                foreach (var url in webInfo.HyperLinks)
                {
                    if (url.Id == linkId)
                    {
                        webInfo.MutableEntityURLGroup.AddMutableEntity(hyperLink.Name, hyperLink.Href, false, true);
                        found = true;
                    }
                    else
                    {
                        webInfo.MutableEntityURLGroup.AddMutableEntity(url.Name, url.Href, false, true);
                    }
                }
            }

            // Saves even when no group matched id; the result is null whenever linkId matched no
            // link in the group.
            companyUrls.SaveToDBPreference();
            return found ? GetWebInfo(framework, null) : null;
        }
    }
}
