/*
 * Declares the contract for single lookups of activity and history types by ID or name, for the
 * regarding picklist of an activity type, and for OData-queryable lists of these types. Every
 * member takes the ActFramework and the mapper dictionary from the caller instead of holding them.
 */
using act.web.api.models.Metadata.TypeCodes;
using Act.Framework;
using Act.SDK.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.OData.Query;

namespace act.web.api.Services
{
    public interface ITypeInfoService
    {
        ActivityType GetActivityType(ActFramework framework, IDictionary<Type, Mapper> mappers, int activityTypeID);
        ActivityType GetActivityType(ActFramework framework, IDictionary<Type, Mapper> mappers, string activityTypeName);
        /// <summary>
        /// In the implementation, the picklist members return null, not an empty sequence, when the
        /// activity type is missing or has no picklist.
        /// </summary>
        IEnumerable<act.web.api.models.MetaData.Picklists.PickListItem> GetActivityTypeRegardingPicklist(int activityTypeId, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IEnumerable<act.web.api.models.MetaData.Picklists.PickListItem> GetActivityTypeRegardingPicklistByName(string activityTypeName, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable GetActivityTypes(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<ActivityType> options);
        HistoryType GetHistoryType(ActFramework framework, IDictionary<Type, Mapper> mappers, string typeName);
        /// <summary>
        /// A null activity type lists history types without an activity type filter; an activity
        /// type that cannot be found makes the implementation return null.
        /// </summary>
        IQueryable GetHistoryTypes(ActivityType activitytype, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<HistoryType> options);
        HistoryType GetLibraryDocumentHistoryType(ActFramework framework, IDictionary<Type, Mapper> mappers, string typeName);
        IQueryable GetLibraryDocumentHistoryTypes(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<HistoryType> options);
    }
}
