/*
 * Looks up activity types and history types in the supplied ActFramework and turns each into an
 * API model with the mapper registered for that model type. The list methods hand an in-memory
 * queryable to the caller's OData options. The framework and mapper dictionary are passed into
 * every call rather than held, so the only stored state is the metadata service used for regarding
 * picklists. History types are split on ActivityTypeID: those at -1 come only from the
 * library-document methods, and all others come from the plain history methods. Single lookups
 * return null when nothing matches.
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
    public class TypeInfoService : ITypeInfoService
    {
        /// <summary>
        /// Set once by the constructor and used only to fetch regarding picklist items.
        /// </summary>
        private IMetadataService MetadataService { get; set; }

        #region Constructor

        public TypeInfoService(IMetadataService metadataService)
        {
            MetadataService = metadataService;
        }

        #endregion

        /// <summary>
        /// Maps a framework activity type found by ID. The mappers dictionary must hold an entry
        /// keyed by the ActivityType model type, or the indexer throws KeyNotFoundException.
        /// </summary>
        public ActivityType GetActivityType(ActFramework framework, IDictionary<Type, Mapper> mappers, int activityTypeID)
        {
            var activityType = framework.Activities.GetActivityType(activityTypeID);

            if (activityType == null)
            {
                return null;
            }

            // Custom fields are skipped, and the framework object is wrapped in FrameworkEntity to
            // fit the mapper's BaseFrameworkMutableEntity type argument.
            var type = mappers[typeof(ActivityType)].MapFromWithoutCustomFields<ActivityType, BaseFrameworkMutableEntity<Act.Framework.Activities.ActivityType>, Act.Framework.Activities.ActivityType>(new FrameworkEntity<Act.Framework.Activities.ActivityType>(activityType));

            return type;
        }

        /// <summary>
        /// Same as the ID overload, but the framework lookup is by name.
        /// </summary>
        public ActivityType GetActivityType(ActFramework framework, IDictionary<Type, Mapper> mappers, string activityTypeName)
        {
            var activityType = framework.Activities.GetActivityType(activityTypeName);

            if (activityType == null)
            {
                return null;
            }

            var type = mappers[typeof(ActivityType)].MapFromWithoutCustomFields<ActivityType, BaseFrameworkMutableEntity<Act.Framework.Activities.ActivityType>, Act.Framework.Activities.ActivityType>(new FrameworkEntity<Act.Framework.Activities.ActivityType>(activityType));

            return type;
        }

        /// <summary>
        /// Returns null both when no activity type has this ID and when it has no regarding
        /// picklist (PickListId is Guid.Empty). Callers cannot tell these cases apart and must
        /// handle null rather than an empty sequence.
        /// </summary>
        public IEnumerable<act.web.api.models.MetaData.Picklists.PickListItem> GetActivityTypeRegardingPicklist(int activityTypeId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var activityType = framework.Activities.GetActivityType(activityTypeId);

            if (activityType != null && activityType.PickListId != Guid.Empty)
            {
                return MetadataService.GetPicklistItems(framework, mappers, activityType.PickListId);
            }
            return null;
        }

        /// <summary>
        /// Name-based counterpart of GetActivityTypeRegardingPicklist, with the same null results.
        /// </summary>
        public IEnumerable<act.web.api.models.MetaData.Picklists.PickListItem> GetActivityTypeRegardingPicklistByName(string activityTypeName, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var activityType = framework.Activities.GetActivityType(activityTypeName);

            if (activityType != null && activityType.PickListId != Guid.Empty)
            {
                return MetadataService.GetPicklistItems(framework, mappers, activityType.PickListId);
            }
            return null;
        }

        /// <summary>
        /// Maps every activity type eagerly into a list before the query options run, so filtering,
        /// ordering and paging happen in memory over the full set.
        /// </summary>
        public IQueryable GetActivityTypes(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<ActivityType> options)
        {
            var personTypeModel = new List<ActivityType>();

            var activityTypes = framework.Activities.GetActivityTypes(false);

            foreach (var activityType in activityTypes)
            {
                var type = mappers[typeof(ActivityType)].MapFromWithoutCustomFields<ActivityType, BaseFrameworkMutableEntity<Act.Framework.Activities.ActivityType>, Act.Framework.Activities.ActivityType>(new FrameworkEntity<Act.Framework.Activities.ActivityType>(activityType));

                personTypeModel.Add(type);
            }

            return options.ApplyTo(personTypeModel.AsQueryable());
        }

        /// <summary>
        /// Returns a model only for a history type that exists and whose ActivityTypeID is not -1.
        /// A name that resolves to a -1 type yields null here and is only reachable through
        /// GetLibraryDocumentHistoryType.
        /// </summary>
        public HistoryType GetHistoryType(ActFramework framework, IDictionary<Type, Mapper> mappers, string typeName)
        {
            var historyType = framework.Histories.GetHistoryType(typeName);

            if (historyType != null && historyType.ActivityTypeID != -1)
            {

                var type = mappers[typeof(HistoryType)].MapFromWithoutCustomFields<HistoryType, BaseFrameworkMutableEntity<Act.Framework.Histories.HistoryType>, Act.Framework.Histories.HistoryType>(new FrameworkEntity<Act.Framework.Histories.HistoryType>(framework.Histories.GetHistoryType(typeName)));

                return type;
            }
            return null;
        }

        /// <summary>
        /// With an activity type, lists only the history types for it; with null, lists them
        /// without an activity type filter. Either way, types with ActivityTypeID -1 are dropped.
        /// Returns null, not an empty query, when the given activity type cannot be found.
        /// </summary>
        public IQueryable GetHistoryTypes(ActivityType activitytype, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<HistoryType> options)
        {            
            Act.Framework.Histories.HistoryType[] histories;

            if (activitytype != null)
            {
                // A blank or whitespace name falls back to the Id. For example, Name "" with Id 3
                // looks up ID 3, while Name "Call" ignores the Id entirely.
                var activityType = string.IsNullOrWhiteSpace(activitytype.Name) ? framework.Activities.GetActivityType(activitytype.Id) : framework.Activities.GetActivityType(activitytype.Name);
                
                if (activityType == null)
                { 
                    return null;
                }

                histories = framework.Histories.GetHistoryTypes(activityType, true, false);
            }
            else
            {
                histories = framework.Histories.GetHistoryTypes(false, true);
            }


            // Where and Select are deferred, so each history type is mapped only when the query
            // returned by ApplyTo is enumerated, and the mappers dictionary is read at that time.
            return options.ApplyTo(histories.Where(filter => filter.ActivityTypeID != -1)
                                            .Select(types => mappers[typeof(HistoryType)]
                                            .MapFromWithoutCustomFields<HistoryType, 
                                                                        BaseFrameworkMutableEntity<Act.Framework.Histories.HistoryType>,
                                                                        Act.Framework.Histories.HistoryType>(
                    new FrameworkEntity<Act.Framework.Histories.HistoryType>(types)))
                    .AsQueryable()
                );

        }


        /// <summary>
        /// Mirror of GetHistoryType that accepts only a history type whose ActivityTypeID is -1 and
        /// returns null for any other.
        /// </summary>
        public HistoryType GetLibraryDocumentHistoryType(ActFramework framework, IDictionary<Type, Mapper> mappers, string typeName)
        {
            var historyType = framework.Histories.GetHistoryType(typeName);

            if (historyType != null && historyType.ActivityTypeID == -1)
            {
                var type = mappers[typeof(HistoryType)].MapFromWithoutCustomFields<HistoryType, BaseFrameworkMutableEntity<Act.Framework.Histories.HistoryType>, Act.Framework.Histories.HistoryType>(new FrameworkEntity<Act.Framework.Histories.HistoryType>(framework.Histories.GetHistoryType(typeName)));

                return type;
            }
            return null;
        }

        /// <summary>
        /// Lists the history types whose ActivityTypeID is -1, fetched with the same
        /// GetHistoryTypes call as the null branch of GetHistoryTypes. Mapping is again deferred
        /// until the result is enumerated.
        /// </summary>
        public IQueryable GetLibraryDocumentHistoryTypes(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<HistoryType> options)
        {            
            var histories = framework.Histories.GetHistoryTypes(false, true);

            var historyTypes = histories.Where(filter => filter.ActivityTypeID == -1)
                                 .Select(types => mappers[typeof(HistoryType)]
                                 .MapFromWithoutCustomFields<HistoryType, 
                                                             BaseFrameworkMutableEntity<Act.Framework.Histories.HistoryType>, 
                                                             Act.Framework.Histories.HistoryType>(
                    new FrameworkEntity<Act.Framework.Histories.HistoryType>(types)));

            return options.ApplyTo(historyTypes.AsQueryable());
        }
    }
}
