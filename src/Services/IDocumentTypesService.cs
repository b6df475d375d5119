using System;
using Act.Framework.Context;
using System.Collections.Generic;
using System.Linq;
using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.MetaData.TypeCodes;
using Microsoft.AspNet.OData.Query;
using DomainHistoryElementMemo = Act.Framework.Histories.HistoryElementMemo;
using HistoryElementMemo = act.web.api.models.Histories.HistoryElementMemo;

namespace act.web.api.Services
{
    public interface IDocumentTypesService
    {
        /// <summary>
        /// Two overloads: this one is queryable with OData options, and the other returns one type
        /// by name.
        /// </summary>
        IQueryable GetHistoryTypesForDocuments(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<HistoryType> options);
        HistoryType GetHistoryTypesForDocuments(string name, ActFramework framework, IDictionary<Type, Mapper> mappers);
    }
}
