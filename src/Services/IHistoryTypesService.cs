/*
 * Looks up history type codes in three ways: as an OData-queryable list, as a list filtered by
 * activity type, or as a single HistoryType found by numeric id or by name.
 */
using act.web.api.models.MetaData.TypeCodes;
using Act.Framework;
using Act.SDK.Mapping;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;

namespace act.web.api.Services
{
    public interface IHistoryTypesService
    {
        System.Linq.IQueryable GetHistoryTypes(ActFramework framework, IDictionary<Type, Mapper> mappers,ODataQueryOptions<HistoryType> options);
        /// <summary>
        /// The int and string overloads differ only in key type, so passing "12" as a string
        /// selects the by-name lookup, not the id 12.
        /// </summary>
        HistoryType GetHistoryTypes(int id, Act.Framework.ActFramework framework, System.Collections.Generic.IDictionary<System.Type, Mapper> mappers);
        HistoryType GetHistoryTypes(string name, Act.Framework.ActFramework framework, System.Collections.Generic.IDictionary<System.Type, Mapper> mappers);
        System.Linq.IQueryable GetHistoryTypesByActivityType(ActivityType activitytype, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<HistoryType> options);
    }
    
}
