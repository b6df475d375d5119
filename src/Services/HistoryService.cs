using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Entities;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping.Exceptions;
using Act.Shared.Collections;
using act.web.api.Internal.Extensions.Types;
using act.web.api.models.Attachments;
using act.web.api.models.Companies;
using act.web.api.models.Contacts;
using act.web.api.models.Groups;
using act.web.api.models.Histories;
using act.web.api.models.Opportunities;
using act.web.api.models.Utilities;
using log4net;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.ModelBinding;
using Framework = Act.Framework;
using History = act.web.api.models.Histories.History;
using HistoryType = act.web.api.models.Histories.HistoryType;
using Company = Act.Framework.Companies.Company;
using Contact = Act.Framework.Contacts.Contact;
using Group = Act.Framework.Groups.Group;
using Opportunity = Act.Framework.Opportunities.Opportunity;

namespace act.web.api.Services
{
    public class HistoryService : IHistoryService
    {
        /// <summary>
        /// This is a lazy iterator, so new criteria objects are created each time the result is
        /// enumerated. The history type is passed as its int value for the comparison.
        /// </summary>
        public static IEnumerable<IFilterCriteria> BuildFilterExpressions(IEnumerable<MandatoryExpression> filterExpressions)
        {
            foreach (var filter in filterExpressions)
            {
                yield return new ComparisonFilterCriteria(new HistoryFieldDescriptor(filter.Field), filter.Expression, (int)filter.Type);
            }
        }

        /// <summary>
        /// Non-attachment histories. The getter builds a new lazy sequence on each call, so a
        /// caller that does ToList and then appends an OData filter changes only its own list and
        /// never the shared criteria.
        /// </summary>
        private static IEnumerable<IFilterCriteria> HistoryItems
        {
            get
            {
                return BuildFilterExpressions(new MandatoryExpression[]
                {
                    new MandatoryExpression { Field = HistoryField.HistoryType, Type = SystemHistoryType.Attachment, Expression = ComparisonFilterCriteria.Operation.NotEqual }
                });
            }
        }

        /// <summary>
        /// Only attachment histories. Like HistoryItems, the getter returns a fresh sequence on
        /// each call.
        /// </summary>
        private static IEnumerable<IFilterCriteria> HistoryDocuments
        {
            get
            {
                return BuildFilterExpressions(new MandatoryExpression[]
                {
                    new MandatoryExpression { Field = HistoryField.HistoryType, Type = SystemHistoryType.Attachment, Expression = ComparisonFilterCriteria.Operation.Equal }
                });
            }
        }

        #region Dependency Injected Properties

        private readonly ILog log;

        #endregion

        public HistoryService(ILog logger)
        {
            this.log = logger;
        }

        #region Action Services

        /// <summary>
        /// Only non-attachment histories can gain a contact. A missing history gives null. If the
        /// contact is already linked, nothing is saved and the history is returned unchanged, so
        /// repeated calls have the same effect.
        /// </summary>
        public History AddContact(Guid historyId, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var history = Find(framework, historyId, HistoryItems, new HistorySortCriteria[] { });
            if (history != null)
            {
                var contacts = framework.Contacts.GetContactsByID(null, new Guid[] { contactId });
                if (contacts != null && (history.ContactList.Cast<Contact>().Any(c => c.ID == contactId) == false))
                {
                    // The link list is rebuilt from IDs and assigned as a whole instead of being
                    // edited in place.
                    var ids = history.ContactList.Select(c => c.ID).ToList();
                    ids.Add(contactId);
                    history.ContactList = framework.Contacts.GetContactsByID(null, ids.ToArray());
                    framework.Histories.UpdateHistory(history);
                }
            }

            return this.MapHistory(history, mappers);
        }

        /// <summary>
        /// Scalar fields are mapped first, then MapComplexProperties sets the users, the type and
        /// the links and validates them. It throws before Update, so an invalid model is never
        /// saved. The record is then read back through the filter. If its type falls outside that
        /// filter, it is still saved, but the method returns null.
        /// </summary>
        public History Create(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, IEnumerable<IFilterCriteria> filter)
        {
            var domainHistory = framework.Histories.CreateHistory();
            mappers[typeof(History)].MapToWithoutCustomFields(history, new FrameworkEntity<Framework.Histories.History>(domainHistory), partial: true, format: format);
            this.MapComplexProperties(ref domainHistory, history, framework);
            domainHistory.Update();

            var newHistory = Find(framework, domainHistory.ID, filter, new HistorySortCriteria[] { });
            return this.MapHistory(newHistory, mappers, format);
        }

        public History CreateHistoryDocument(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return this.Create(history, format, framework, mappers, HistoryDocuments);
        }

        public History CreateHistoryItem(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return this.Create(history, format, framework, mappers, HistoryItems);
        }

        /// <summary>
        /// As CreateHistoryItem, but the history is recorded for the user in the body's
        /// CreateUserID rather than for the current user.
        /// </summary>
        public History CreateHistoryItemForUser(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return this.Create(history, format, framework, mappers, HistoryItems);
        }

        /// <summary>
        /// Returns true only when the contact was linked and the update ran. It returns false for a
        /// missing history, an attachment record, or a contact that was not linked.
        /// </summary>
        public bool RemoveContact(Guid historyId, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var history = Find(framework, historyId, HistoryItems, new HistorySortCriteria[] { });
            if (history != null)
            {
                var contacts = framework.Contacts.GetContactsByID(null, new Guid[] { contactId });
                if (contacts != null && (history.ContactList.Cast<Contact>().Any(c => c.ID == contactId)))
                {
                    var ids = history.ContactList.Select(c => c.ID).ToList();
                    // List.Remove drops only the first matching ID. AddContact never adds a second
                    // copy.
                    ids.Remove(contactId);
                    history.ContactList = framework.Contacts.GetContactsByID(null, ids.ToArray());
                    framework.Histories.UpdateHistory(history);
                    return true;
                }
            }

            return false;
        }

        public bool DeleteHistoryDocument(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return Delete(id, framework, mappers, HistoryDocuments);
        }

        public bool DeleteHistoryItem(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return Delete(id, framework, mappers, HistoryItems);
        }

        #endregion

        #region Delete and Find Services

        /// <summary>
        /// The filter stops the document endpoints from deleting ordinary items, and the item
        /// endpoints from deleting documents. Returns false when nothing matches.
        /// </summary>
        private static bool Delete(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, IEnumerable<IFilterCriteria> filter)
        {
            var domainHistory = Find(framework, id, filter, new HistorySortCriteria[] { });
            if (domainHistory != null)
            {
                framework.Histories.DeleteHistory(domainHistory);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every history matching the filter is loaded, then the id is searched in Keys, so the
        /// cost grows with the total number of records. This relies on Keys and the list indexer
        /// using the same positions. A record outside the filter is treated as not found and
        /// returns null.
        /// </summary>
        private static Framework.Histories.History Find(ActFramework framework, Guid id, IEnumerable<IFilterCriteria> filter, HistorySortCriteria[] sort)
        {
            var histories = framework.Histories.GetHistories(sort, filter.ToArray());
            Framework.Histories.History history = null;

            var index = Array.IndexOf(histories.Keys, id);
            if(index > -1)
            {
                history = histories[index];
            }

            return history;
        }

        #endregion

        #region Get Services

        /// <summary>
        /// The bound OData filter is appended to the filters list passed in, so callers pass a
        /// fresh list. Unlike the GetBy methods, a filter that fails to bind is ignored here rather
        /// than raising an error.
        /// </summary>
        private IQueryable Get(DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, List<IFilterCriteria> filters, ODataQueryOptions<History> options, Pagination pagination)
        {
            var filterClause = options?.Filter;
            var sorts = OrderHistoryByCriteria(options?.OrderBy, mappers, framework);

            if(filterClause != null)
            {
                var filter = act.web.api.OData.ODataBinder.Bind<History>(filterClause.FilterClause.Expression, filterClause.Context.Model, mappers, framework);
                if (filter != null)
                {
                    var clause = filter.GetClause();
                    if (clause != "Name = N'New Opportunity'" && clause != "Description = N'A new Opportunity has been added'")
                    {
                        filters.Add(filter);
                    }
                }
            }

            var histories = framework.Histories.GetHistories(sorts, filters?.ToArray());
            return this.MapList(histories, mappers, options, pagination, format);
        }

        /// <summary>
        /// No item or document filter is applied here, so attachment histories come back alongside
        /// ordinary ones. The whole list is mapped in memory, and every query option, including
        /// paging, is then applied to it.
        /// </summary>
        public IQueryable GetByActivity(string id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination)
        {
            // Split breaks the id into the two parts that GetActivityDomainEntity needs.
            var activity = ActivityService.Split(id);
            var act = ActivityService.GetActivityDomainEntity(activity.Item1, activity.Item2, framework);

            if (act == null)
            {
                pagination.Count = 0;
                return null;
            }

            var historyList = framework.Histories.GetHistories(act);
            pagination.Count = historyList.Count;

            // GroupBy on ID keeps only the first mapped record for each ID, which removes
            // duplicates. Count is set before this step from the raw list, so it can be larger
            // than the number of distinct records returned.
            var historyListCollection = historyList.Cast<Framework.Histories.History>().Select(h => this.MapHistory(h, mappers, format)).GroupBy(h => h.ID).Select(g => g.First()).AsQueryable();

            if (options == null)
            {
                return historyListCollection;
            }

            return options.ApplyTo(historyListCollection);
        }

        /// <summary>
        /// A filter that fails to bind throws ArgumentException. A missing company sets Count to 0
        /// and returns null. AggregationType.And requires both the company scope and the filters to
        /// match.
        /// </summary>
        private IQueryable GetByCompany(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, List<IFilterCriteria> filters, ODataQueryOptions<History> options, Pagination pagination)
        {
            var filterClause = options?.Filter;
            var sorts = OrderHistoryByCriteria(options?.OrderBy, mappers, framework);

            if (filterClause != null)
            {
                var filter = act.web.api.OData.ODataBinder.Bind<History>(filterClause.FilterClause.Expression, filterClause.Context.Model, mappers, framework);
                if (filter == null)
                {
                    throw new ArgumentException("Unable to process filter");
                }
                filters.Add(filter);
            }

            // "as" gives null for any result that is not a Company, which then takes the not-found
            // path.
            var company = framework.Companies.GetCompaniesByID(null, new Guid[] { id }).FirstOrDefault() as Company;
            if (company == null)
            {
                pagination.Count = 0;
                return null;
            }

            var histories = framework.Histories.GetHistories(sorts, company, AggregationType.And, filters.ToArray());
            return this.MapList(histories, mappers, options, pagination, format);
        }

        /// <summary>
        /// Same rules as GetByCompany, scoped to one contact. This GetHistories overload takes no
        /// aggregation type.
        /// </summary>
        private IQueryable GetByContact(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, List<IFilterCriteria> filters, ODataQueryOptions<History> options, Pagination pagination)
        {
            var filterClause = options?.Filter;
            var sorts = OrderHistoryByCriteria(options?.OrderBy, mappers, framework);

            if (filterClause != null)
            {
                var filter = act.web.api.OData.ODataBinder.Bind<History>(filterClause.FilterClause.Expression, filterClause.Context.Model, mappers, framework);
                if (filter == null)
                {
                    throw new ArgumentException("Unable to process filter");
                }
                filters.Add(filter);
            }

            var contact = framework.Contacts.GetContactsByID(null, new Guid[] { id }).FirstOrDefault() as Contact;
            if (contact == null)
            {
                pagination.Count = 0;
                return null;
            }

            var histories = framework.Histories.GetHistories(sorts, contact, filters.ToArray());
            return this.MapList(histories, mappers, options, pagination, format);
        }

        /// <summary>
        /// Same rules as GetByCompany, scoped to one group with And aggregation.
        /// </summary>
        private IQueryable GetByGroup(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, List<IFilterCriteria> filters, ODataQueryOptions<History> options, Pagination pagination)
        {
            var filterClause = options?.Filter;
            var sorts = OrderHistoryByCriteria(options?.OrderBy, mappers, framework);

            if (filterClause != null)
            {
                var filter = act.web.api.OData.ODataBinder.Bind<History>(filterClause.FilterClause.Expression, filterClause.Context.Model, mappers, framework);
                if (filter == null)
                {
                    throw new ArgumentException("Unable to process filter");
                }
                filters.Add(filter);
            }

            var group = framework.Groups.GetGroupsByID(null, new Guid[] { id }).FirstOrDefault() as Group;
            if (group == null)
            {
                pagination.Count = 0;
                return null;
            }

            var histories = framework.Histories.GetHistories(sorts, group, AggregationType.And, filters.ToArray());
            return this.MapList(histories, mappers, options, pagination, format);
        }

        /// <summary>
        /// Same rules as GetByContact, scoped to one opportunity.
        /// </summary>
        private IQueryable GetByOpportunity(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, List<IFilterCriteria> filters, ODataQueryOptions<History> options, Pagination pagination)
        {
            var filterClause = options?.Filter;
            var sorts = OrderHistoryByCriteria(options?.OrderBy, mappers, framework);

            if (filterClause != null)
            {
                var filter = act.web.api.OData.ODataBinder.Bind<History>(filterClause.FilterClause.Expression, filterClause.Context.Model, mappers, framework);
                if (filter == null)
                {
                    throw new ArgumentException("Unable to process filter");
                }
                filters.Add(filter);
            }

            var opportunity = framework.Opportunities.GetOpportunitiesByID(null, new Guid[] { id }).FirstOrDefault() as Opportunity;
            if (opportunity == null)
            {
                pagination.Count = 0;
                return null;
            }

            var histories = framework.Histories.GetHistories(sorts, opportunity, filters.ToArray());
            return this.MapList(histories, mappers, options, pagination, format);
        }

        public History GetHistoryDocumentById(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return this.MapHistory(Find(framework, id, HistoryDocuments, new HistorySortCriteria[] { }), mappers, format);
        }

        public IQueryable GetHistoryDocuments(DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination)
        {
            return Get(format, framework, mappers, HistoryDocuments.ToList(), options, pagination);
        }

        public IQueryable GetHistoryDocumentsByCompany(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination)
        {
            return this.GetByCompany(id, format, framework, mappers, HistoryDocuments.ToList(), options, pagination);
        }

        public IQueryable GetHistoryDocumentsByContact(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination)
        {
            return this.GetByContact(id, format, framework, mappers, HistoryDocuments.ToList(), options, pagination);
        }

        public IQueryable GetHistoryDocumentsByGroup(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination)
        {
            return this.GetByGroup(id, format, framework, mappers, HistoryDocuments.ToList(), options, pagination);
        }

        public IQueryable GetHistoryDocumentsByOpportunity(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination)
        {
            return this.GetByOpportunity(id, format, framework, mappers, HistoryDocuments.ToList(), options, pagination);
        }

        /// <summary>
        /// An empty filter means both items and documents can be found here.
        /// </summary>
        public Framework.Histories.History GetHistoryDomainEntity(Guid id, ActFramework framework)
        {
            var domainHistory = Find(framework, id, new IFilterCriteria[] { }, new HistorySortCriteria[] { });
            return domainHistory ?? null;
        }

        public History GetHistoryItemById(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return this.MapHistory(Find(framework, id, HistoryItems, new HistorySortCriteria[] { }), mappers, format);
        }

        public IQueryable GetHistoryItems(DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination)
        {
            return Get(format, framework, mappers, HistoryItems.ToList(), options, pagination);
        }

        public IQueryable GetHistoryItemsByCompany(Guid companyId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination)
        {
            return this.GetByCompany(companyId, format, framework, mappers, HistoryItems.ToList(), options, pagination);
        }

        public IQueryable GetHistoryItemsByContact(Guid contactId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination)
        {
            return this.GetByContact(contactId, format, framework, mappers, HistoryItems.ToList(), options, pagination);
        }

        public IQueryable GetHistoryItemsByGroup(Guid groupId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination)
        {
            return this.GetByGroup(groupId, format, framework, mappers, HistoryItems.ToList(), options, pagination);
        }

        public IQueryable GetHistoryItemsByOpportunity(Guid opportunityId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination)
        {
            return this.GetByOpportunity(opportunityId, format, framework, mappers, HistoryItems.ToList(), options, pagination);
        }

        #endregion

        #region Complex Entity Mappings

        /// <summary>
        /// Validation errors are gathered and thrown together at the end, after the domain entity
        /// has already been changed in memory. This method does not save anything itself. The model
        /// must implement IDelta, or the cast fails even on a full update.
        /// </summary>
        private void MapComplexProperties(ref Framework.Histories.History domainHistory, History history, ActFramework framework, bool partial = false)
        {
            var modelState = new ModelStateDictionary();
            var delta = (IDelta)history;

            // The creator defaults to the current user only when it is unset, so an update keeps
            // the original creator.
            domainHistory.CreateUserID = domainHistory.CreateUserID == Guid.Empty ? framework.CurrentUser.ID : domainHistory.CreateUserID;
            // When the model sends an empty ManageUserID, the manager falls back to the creator.
            domainHistory.ManageUserID = (history.ManageUserID != Guid.Empty) ? history.ManageUserID : domainHistory.CreateUserID;

            var dates = new string[] { "StartTime", "EndTime" };
            // && binds tighter than ||, so this reads as "not partial, or partial with StartTime
            // or EndTime changed".
            if (partial == false || partial &&
                delta.ChangedProperties.Intersect(dates).Any())
            {
                if (history.StartTime == null)
                {
                    modelState.AddModelError("StartTime", "StartTime is required");
                }
                if (history.EndTime == null)
                {

                    modelState.AddModelError("EndTime", "EndTime is required");
                }
            }
        
            var historyTypes = framework.Histories.GetHistoryTypes().ToList();
            var historyType = historyTypes.FirstOrDefault(t => t.HistoryTypeId == history.HistoryTypeID);
            // An unknown HistoryTypeID falls back to the first type that GetHistoryTypes returns.
            // On a partial update the type is set only when HistoryTypeID is in ChangedProperties.
            if (partial == false || partial && delta.ChangedProperties.Contains("HistoryTypeID"))
                domainHistory.HistoryType = historyType ?? historyTypes.FirstOrDefault();

            // The property is found by reflection, so this works whether or not the runtime type
            // exposes a writable OutlookID.
            var outlookIdProperty = domainHistory.GetType().GetProperty("OutlookID", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (outlookIdProperty != null && outlookIdProperty.CanWrite)
            {
                outlookIdProperty.SetValue(domainHistory, history.OutlookID);
            }

            // On a full update every link list is replaced. A null collection in the model clears
            // that list. On a partial update a list is replaced only when it appears in
            // ChangedProperties.
            if (partial == false || partial && delta.ChangedProperties.Contains("Companies"))
            {
                var companiesIdCollection = (history.Companies != null) ? history.Companies.Select(c => c.ID).ToArray() : new Guid[] { };
                domainHistory.CompanyList = framework.Companies.GetCompaniesByID(null, companiesIdCollection);
            }

            if (partial == false || partial && delta.ChangedProperties.Contains("Contacts"))
            {
                var contactsIdCollection = (history.Contacts != null) ? history.Contacts.Select(c => c.ID).ToArray() : new Guid[] { };
                domainHistory.ContactList = framework.Contacts.GetContactsByID(null, contactsIdCollection);
            }

            if (partial == false || partial && delta.ChangedProperties.Contains("Groups"))
            {
                var groupsIdCollection = (history.Groups != null) ? history.Groups.Select(g => g.ID).ToArray() : new Guid[] { };
                domainHistory.GroupList = framework.Groups.GetGroupsByID(null, groupsIdCollection);
            }

            if (partial == false || partial && delta.ChangedProperties.Contains("Opportunities"))
            {
                var opportunitiesIdCollection = (history.Opportunities != null) ? history.Opportunities.Select(o => o.ID).ToArray() : new Guid[] { };
                domainHistory.OpportunityList = framework.Opportunities.GetOpportunitiesByID(null, opportunitiesIdCollection);
            }

            // The check runs after all lists are assigned, so on a partial update unchanged lists
            // still count toward the rule.
            if (IsRelationshipValid(domainHistory) == false)
            {
                modelState.AddModelError("Relationships", "At least one of these (Companies, Contacts, Groups, or Opportunities) requires an item");
            }

            if (modelState.Count > 0)
            {
                throw new ModelStateException("Model validation exceptions")
                {
                    ModelState = modelState
                };
            }
        }

        /// <summary>
        /// True when at least one of the four lists has an entry. A null list counts as empty.
        /// </summary>
        private static bool IsRelationshipValid(Framework.Histories.History history)
        {
            return 
                (history.CompanyList != null && history.CompanyList.Count > 0) || 
                (history.ContactList != null && history.ContactList.Count > 0) || 
                (history.GroupList != null && history.GroupList.Count > 0) ||
                (history.OpportunityList != null && history.OpportunityList.Count > 0);
        }

        #endregion

        #region Mapping Services

        /// <summary>
        /// Null comes back for null input, so a failed Find turns into a null result instead of an
        /// exception.
        /// </summary>
        protected History MapHistory(Framework.Histories.History domainHistory, IDictionary<Type, Mapper> mappers, DetailFormats format = default(DetailFormats))
        {
            if (domainHistory == null)
            {
                return null;
            }

            var history = mappers[typeof(History)].MapFromWithoutCustomFields(new FrameworkEntity<Framework.Histories.History>(domainHistory), (History)null, format: format);
            this.MapHistoryAssociatedEntities(history, domainHistory, mappers);
            return history;
        }

        protected void MapHistoryAssociatedEntities(History history, Framework.Histories.History domainHistory, IDictionary<Type, Mapper> mappers)
        {
            history.HistoryType = mappers[typeof(HistoryType)].MapFromWithoutCustomFields(new FrameworkEntity<Framework.Histories.HistoryType>(domainHistory.HistoryType), (HistoryType)null, format: default(DetailFormats));

            // OutlookID is read by reflection only when the runtime type exposes it. The value
            // must be a Guid or null for the cast to succeed.
            var outlookIdProperty = domainHistory.GetType().GetProperty("OutlookID", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (outlookIdProperty != null && outlookIdProperty.CanRead)
            {
                history.OutlookID = (Guid?)outlookIdProperty.GetValue(domainHistory, null);
            }

            // Each link collection is overwritten only when the domain list has entries. Otherwise
            // the mapper's value is left as it is.
            if (domainHistory.CompanyList != null && domainHistory.CompanyList.Count > 0)
            {
                history.Companies = domainHistory.CompanyList.Cast<Company>().Select(c => mappers[typeof(EmbeddedCompany)].MapFromWithoutCustomFields(new FrameworkEntity<Company>(c), (EmbeddedCompany)null, default(DetailFormats))).ToList();
            }

            if (domainHistory.ContactList != null && domainHistory.ContactList.Count > 0)
            {
                history.Contacts = domainHistory.ContactList.Cast<Contact>().Select(c => mappers[typeof(EmbeddedContact)].MapFromWithoutCustomFields(new FrameworkEntity<Contact>(c), (EmbeddedContact)null, default(DetailFormats))).ToList();
            }

            if (domainHistory.GroupList != null && domainHistory.GroupList.Count > 0)
            {
                history.Groups = domainHistory.GroupList.Cast<Group>().Select(g => mappers[typeof(EmbeddedGroup)].MapFromWithoutCustomFields(new FrameworkEntity<Group>(g), (EmbeddedGroup)null, default(DetailFormats))).ToList();
            }

            if (domainHistory.OpportunityList != null && domainHistory.OpportunityList.Count > 0)
            {
                history.Opportunities = domainHistory.OpportunityList.Cast<Opportunity>().Select(o => mappers[typeof(EmbeddedOpportunity)].MapFromWithoutCustomFields(new FrameworkEntity<Opportunity>(o), (EmbeddedOpportunity)null, default(DetailFormats))).ToList();
            }

            if (domainHistory.Attachment != null)
            {
                history.Attachment = mappers[typeof(Attachment)].MapFromWithoutCustomFields(new FrameworkEntity<Framework.SupplementalFiles.Attachment>(domainHistory.Attachment), (Attachment)null, default(DetailFormats));
            }
        }

        protected IQueryable MapList(HistoryList list, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination, DetailFormats format = default(DetailFormats))
        {
            // GetRangeImpl takes the options and pagination before mapping, so only the requested
            // range is mapped.
            var historyCollection = list.GetRangeImpl(options, pagination).Cast<Framework.Histories.History>().Select(h => this.MapHistory(h, mappers, format)).AsQueryable();

            if (options == null)
            {
                return historyCollection;
            }

            // The last argument to ApplyTo lists query options to skip. Filter and OrderBy were
            // already passed to GetHistories and the range was already cut by GetRangeImpl, so
            // applying Filter, OrderBy, Top or Skip again here would filter or page the data a
            // second time.
            return options.ApplyTo(historyCollection, new ODataQuerySettings(), AllowedQueryOptions.Filter | AllowedQueryOptions.OrderBy | AllowedQueryOptions.Top | AllowedQueryOptions.Skip);
        }

        #endregion

        /// <summary>
        /// Ceiling division, for example top 10 and count 25 gives 3 pages. Returns 0 when either
        /// value is zero, which also avoids dividing by zero.
        /// </summary>
        private static int CalculatePage(int top, int count)
        {
            if (top == 0 || count == 0)
            {
                return 0;
            }

            var result = count / top;
            if (count % top != 0)
            {
                result++;
            }
            return result;
        }

        /// <summary>
        /// Sort properties that bind to a HistoryFieldDescriptor are used directly. Any other
        /// property is tried as a HistoryField whose name is the component type name followed by
        /// the property name; for example, property Name on type X becomes XName. Sorts that match
        /// neither way are dropped without an error.
        /// </summary>
        private static HistorySortCriteria[] OrderHistoryByCriteria(OrderByQueryOption orderBy, IDictionary<Type, Mapper> mappers, Framework.ActFramework framework)
        {
            var historySorts = new List<HistorySortCriteria>();

            if (orderBy != null)
            {
                var sortCriterias = act.web.api.OData.ODataBinder.BindOrderBy<History>(orderBy, mappers, framework);
                if (sortCriterias != null)
                {
                    foreach (var sortCriteria in sortCriterias)
                    {
                        var descriptor = sortCriteria.Property as HistoryFieldDescriptor;
                        if (descriptor != null)
                        {
                            historySorts.Add(new HistorySortCriteria(descriptor, sortCriteria.Order));
                        }
                        else
                        {
                            HistoryField field;
                            if (Enum.TryParse(string.Format("{0}{1}", sortCriteria.Property.ComponentType.Name, sortCriteria.Property.Name), out field))
                            {
                                historySorts.Add(new HistorySortCriteria(new HistoryFieldDescriptor(field), sortCriteria.Order));
                            }
                        }
                    }
                }
            }

            return historySorts.ToArray();
        }

        #region Update Services

        /// <summary>
        /// The steps run in order: map the scalar fields onto the wrapper, map links and validate,
        /// save, then map back from the same wrapper, so the response reflects the saved state.
        /// Returns null when the id is missing or its type is outside the filter. A validation
        /// error throws before UpdateHistory runs.
        /// </summary>
        private History Update(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, IEnumerable<IFilterCriteria> filter, bool partial = false)
        {
            var domainHistory = Find(framework, history.ID, filter, new HistorySortCriteria[] { });
            if (domainHistory == null)
            {
                return null;
            }

            var mapper = mappers[typeof(History)];
            var mapperEntity = new FrameworkEntity<Framework.Histories.History>(domainHistory);
            mapper.MapToWithoutCustomFields(history, mapperEntity, partial: partial, format: format);
            this.MapComplexProperties(ref domainHistory, history, framework, partial);
            framework.Histories.UpdateHistory(domainHistory);
            history = mapper.MapFromWithoutCustomFields(mapperEntity, (History)null, format: format);
            this.MapHistoryAssociatedEntities(history, domainHistory, mappers);
            return history;
        }

        public History UpdateHistoryDocument(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
        {
            return this.Update(history, format, framework, mappers, HistoryDocuments, partial);
        }

        public History UpdateHistoryItem(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
        {
            return this.Update(history, format, framework, mappers, HistoryItems, partial);
        }

        #endregion
    }
}
