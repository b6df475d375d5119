using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Act.Framework;
using Act.Framework.WebBuilder;
using Act.SDK.Mapping;
using act.web.api.models.MetaData.TypeCodes;
using Microsoft.AspNet.OData.Query;
using HistoryType = Act.Framework.MetaData.TypeCodes.History.HistoryType;
using HistoryTypeModel = act.web.api.models.MetaData.TypeCodes.HistoryType;
using ActivityType = Act.Framework.MetaData.TypeCodes.Activity.ActivityType;
using ActivityTypeModel = act.web.api.models.MetaData.TypeCodes.ActivityType;


namespace act.web.api.Services
{
    public interface IHistoryTypesService
    {
        /// <summary>
        /// GetHistoryTypes has three overloads: queryable with OData options, by int id, or by
        /// string name. A numeric argument binds to the int overload.
        /// </summary>
        IQueryable GetHistoryTypes(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<HistoryTypeModel> options);
        HistoryTypeModel GetHistoryTypes(int id, ActFramework framework, IDictionary<Type, Mapper> mappers);
        HistoryTypeModel GetHistoryTypes(string name, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// This filters by an API activity type model rather than by id, and returns history type
        /// models.
        /// </summary>
        IQueryable GetHistoryTypesByActivityType(ActivityTypeModel activitytype, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<HistoryTypeModel> options);
    }
}
