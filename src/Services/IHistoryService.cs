/*
 * Defines the operations the API layer calls for history records, in two parallel families:
 * history items and history documents. Each family has create, read by id, list, list by company,
 * contact, group or opportunity, update and delete. Every method receives the ActFramework session
 * and the mapper dictionary as arguments, so the contract holds no session state and each call
 * works against whatever session the caller passes. Reads and writes exchange the API History
 * model, while GetHistoryDomainEntity returns the framework's own history object. List methods
 * take OData query options plus a Pagination value and return a non-generic IQueryable.
 */
using act.web.api.models.Histories;
using Act.Framework;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
namespace act.web.api.Services
{
    public interface IHistoryService
    {
        /// <summary>
        /// Links a contact to a history and returns the resulting History model, whereas
        /// RemoveContact reports only a bool.
        /// </summary>
        History AddContact(Guid historyId, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers);
        History CreateHistoryDocument(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);
        History CreateHistoryItem(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool DeleteHistoryDocument(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool DeleteHistoryItem(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// Unlike the other lookups, the activity identifier arrives as a string rather than a
        /// Guid, so any parsing or checking of it is left to the implementation.
        /// </summary>
        IQueryable GetByActivity(string id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, Microsoft.AspNet.OData.Query.ODataQueryOptions<History> options, models.Utilities.Pagination pagination);
        History GetHistoryDocumentById(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable GetHistoryDocuments(DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, Microsoft.AspNet.OData.Query.ODataQueryOptions<History> options, models.Utilities.Pagination pagination);
        IQueryable GetHistoryDocumentsByCompany(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, Microsoft.AspNet.OData.Query.ODataQueryOptions<History> options, models.Utilities.Pagination pagination);
        IQueryable GetHistoryDocumentsByContact(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, Microsoft.AspNet.OData.Query.ODataQueryOptions<History> options, models.Utilities.Pagination pagination);
        IQueryable GetHistoryDocumentsByGroup(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, Microsoft.AspNet.OData.Query.ODataQueryOptions<History> options, models.Utilities.Pagination pagination);
        IQueryable GetHistoryDocumentsByOpportunity(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, Microsoft.AspNet.OData.Query.ODataQueryOptions<History> options, models.Utilities.Pagination pagination);
        /// <summary>
        /// Takes no mappers and no format because it returns the framework entity unmapped, for
        /// callers that work on the record itself rather than on the API model.
        /// </summary>
        Act.Framework.Histories.History GetHistoryDomainEntity(Guid id, ActFramework framework);
        History GetHistoryItemById(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable GetHistoryItems(DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, Microsoft.AspNet.OData.Query.ODataQueryOptions<History> options, models.Utilities.Pagination pagination);
        IQueryable GetHistoryItemsByCompany(Guid companyId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, Microsoft.AspNet.OData.Query.ODataQueryOptions<History> options, models.Utilities.Pagination pagination);
        IQueryable GetHistoryItemsByContact(Guid contactId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, Microsoft.AspNet.OData.Query.ODataQueryOptions<History> options, models.Utilities.Pagination pagination);
        IQueryable GetHistoryItemsByGroup(Guid groupId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, Microsoft.AspNet.OData.Query.ODataQueryOptions<History> options, models.Utilities.Pagination pagination);
        IQueryable GetHistoryItemsByOpportunity(Guid opportunityId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, Microsoft.AspNet.OData.Query.ODataQueryOptions<History> options, models.Utilities.Pagination pagination);
        bool RemoveContact(Guid historyId, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// partial defaults to false, so a caller that omits it gets the non-partial update path.
        /// </summary>
        History UpdateHistoryDocument(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);
        History UpdateHistoryItem(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);
        /// <summary>
        /// Has exactly the same parameters as CreateHistoryItem, so callers choose between the two
        /// by method name rather than by any argument.
        /// </summary>
        History CreateHistoryItemForUser(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);
    }
}
