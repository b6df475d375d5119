using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Act.Server.Contracts;
using act.web.api.models.Histories;
using Microsoft.AspNet.OData.Query;
using Activity = Act.Framework.Activities.Activity;
using act.web.api.models.Utilities;
using Act.Framework.Entities;
using DomainModels = Act.Framework.Histories;
using DocumentType = act.web.api.models.MetaData.TypeCodes.DocumentType;
using HistoryType = act.web.api.models.MetaData.TypeCodes.HistoryType;
using ActivityType = act.web.api.models.MetaData.TypeCodes.ActivityType;

namespace act.web.api.Services
{
    /// <summary>
    /// Most members take a DetailFormats value, which the implementation receives for shaping the
    /// returned History. Documents and items have parallel sets of members.
    /// </summary>
    public interface IHistoryService
    {
        /// <summary>
        /// The history and contact are both chosen by id. The result is the history model, not the
        /// contact.
        /// </summary>
        History AddContact(Guid historyId, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers);
        History CreateHistoryDocument(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);
        History CreateHistoryItem(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// Mappers are passed even though only a bool is returned.
        /// </summary>
        bool DeleteHistoryDocument(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool DeleteHistoryItem(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// The activity id is a string here, while every other id in this contract is a Guid.
        /// </summary>
        IQueryable GetByActivity(string id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination);
        History GetHistoryDocumentById(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable GetHistoryDocuments(DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination);
        IQueryable GetHistoryDocumentsByCompany(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination);
        IQueryable GetHistoryDocumentsByContact(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination);
        IQueryable GetHistoryDocumentsByGroup(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination);
        IQueryable GetHistoryDocumentsByOpportunity(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination);
        /// <summary>
        /// This returns the framework History rather than the API model, so it takes no mappers or
        /// format.
        /// </summary>
        DomainModels.History GetHistoryDomainEntity(Guid id, ActFramework framework);
        History GetHistoryItemById(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable GetHistoryItems(DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination);
        IQueryable GetHistoryItemsByCompany(Guid companyId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination);
        IQueryable GetHistoryItemsByContact(Guid contactId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination);
        IQueryable GetHistoryItemsByGroup(Guid groupId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination);
        IQueryable GetHistoryItemsByOpportunity(Guid opportunityId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<History> options, Pagination pagination);
        bool RemoveContact(Guid historyId, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// Omitting partial selects the non-partial path. The same default applies to
        /// UpdateHistoryItem.
        /// </summary>
        History UpdateHistoryDocument(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);
        History UpdateHistoryItem(History history, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);
    }
}
