using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web.Http.ModelBinding;
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Histories;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping.Exceptions;
using Microsoft.AspNet.OData.Query;
using act.web.api.models.ActivityTypes;
using act.web.api.models.Activities;
using act.web.api.models.MetaData.Picklists;

namespace act.web.api.Services
{
    /// <summary>
    /// Maps framework activity types and priorities to API models and keeps every custom type with
    /// one Completed and one NotComplete history type.
    /// </summary>
    public class ActivityTypesService : IActivityTypesService
    {
        private IMetadataService MetadataService { get; set; }

        public ActivityTypesService(IMetadataService metadataService)
        {
            MetadataService = metadataService;
        }

        public IQueryable GetActivityPriority( ActFramework framework, ODataQueryOptions<act.web.api.models.Activities.ActivityPriority> options)
        {
            List<act.web.api.models.Activities.ActivityPriority> result = framework.Activities.GetActivityPriorities(false)
                .Select(priority => new act.web.api.models.Activities.ActivityPriority
                {
                    Id = priority.Id,
                    Name = priority.Name,
                    Description = priority.Description,
                    IsActive = priority.IsActive
                }).ToList();

            // When options is null this returns an empty sequence, whereas GetActivityTypes below
            // returns the whole list.
            return (options?.ApplyTo(result.AsQueryable()) ?? new List<act.web.api.models.Activities.ActivityPriority>().AsQueryable());
        }

        public IQueryable GetActivityTypes(ActFramework framework, IDictionary<Type, Mapper> mappers,
                                           ODataQueryOptions<CustomActivityType> options)
        {
            List<CustomActivityType> result = framework.Activities.GetActivityTypes(true).Select(type =>
            {
                CustomActivityType customActivityType =
                    mappers[typeof(CustomActivityType)].MapFromWithoutCustomFields<CustomActivityType,
                        BaseFrameworkMutableEntity<ActivityType>, ActivityType>(new FrameworkEntity<ActivityType>(type));
                // History types are filled in only for custom types; see
                // GetClearHistoryTypesForCustomActivityType.
                customActivityType.HistoryTypes = GetClearHistoryTypesForCustomActivityType(framework, mappers, type);
                return customActivityType;
            }).ToList();

            return options == null ? result.AsQueryable() : options.ApplyTo(result.AsQueryable());
        }

        public CustomActivityType GetActivityTypes(int id, ActFramework framework,
                                                   IDictionary<Type, Mapper> mappers)
        {
            ActivityType activityType = framework.Activities.GetActivityType(id, true);

            // Returns null when no type, built-in or custom, has this id.
            if (activityType == null) return null;

            CustomActivityType customActivityType =
                mappers[typeof(CustomActivityType)].MapFromWithoutCustomFields<CustomActivityType,
                    BaseFrameworkMutableEntity<ActivityType>, ActivityType>(new FrameworkEntity<ActivityType>(activityType));
            customActivityType.HistoryTypes = GetClearHistoryTypesForCustomActivityType(framework, mappers, activityType);
            return customActivityType;
        }

        public CustomActivityType GetActivityTypes(string name, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            ActivityType activityType = framework.Activities.GetActivityType(name);

            // Returns null when no type has this name.
            if (activityType == null) return null;

            CustomActivityType customActivityType =
                mappers[typeof(CustomActivityType)].MapFromWithoutCustomFields<CustomActivityType,
                    BaseFrameworkMutableEntity<ActivityType>, ActivityType>(new FrameworkEntity<ActivityType>(activityType));
            customActivityType.HistoryTypes = GetClearHistoryTypesForCustomActivityType(framework, mappers, activityType);

            return customActivityType;
        }

        public IEnumerable<DropDownPickListItem> GetActivityTypesRegardingPicklist(int id, ActFramework framework,
                                                                                   IDictionary<Type, Mapper> mappers)
        {
            ActivityType activityType = framework.Activities.GetActivityType(id, true);

            // Returns null both when the type is not found and when it has no pick list
            // (PickListId is Guid.Empty).
            if (activityType != null && activityType.PickListId != Guid.Empty)
                return this.MetadataService.GetDropDownPickListItem(activityType.PickListId,framework,mappers);
            return null;
        }

        public IEnumerable<DropDownPickListItem> GetActivityTypesRegardingPicklist(string name, ActFramework framework,
                                                                                   IDictionary<Type, Mapper> mappers)
        {
            ActivityType activityType = framework.Activities.GetActivityType(name);

            if (activityType != null && activityType.PickListId != Guid.Empty)
                return this.MetadataService.GetDropDownPickListItem(activityType.PickListId, framework, mappers);
            return null;
        }

        public CustomActivityType CreateCustomActivityType(CustomActivityType customActivityType, ActFramework framework,
                                                           IDictionary<Type, Mapper> mappers)
        {
            ActivityManager mActivityManager = framework.Activities;
            // Only custom types are checked, and the match is an exact, case-sensitive string
            // comparison.
            ActivityType tempCAT =
                GetCustomActivityTypes(framework, true).FirstOrDefault(x => x.Name == customActivityType.Name);

            if (tempCAT != null)
            {
                ModelStateDictionary modelState = new ModelStateDictionary();
                modelState.AddModelError("Name",
                                         $"Custom activity type with name '{customActivityType.Name}' already exist.");
                throw new ModelStateException("Model validation exceptions") { ModelState = modelState };
            }

            // Image.FromFile throws if the icon file is missing under the application base
            // directory, so the create fails before inserting.
            Image customActivityTypeIcon =
                Image.FromFile($"{AppDomain.CurrentDomain.BaseDirectory}/Content/Images/generic_activity.ico");
            List<BareCustomHistoryType> historyTypes =
                GetBareCustomHistoryTypesFromClearHistoryTypes(customActivityType.HistoryTypes, customActivityType.Name);

            // When IsActive is unset, the new type is created active.
            mActivityManager.InsertCustomActivityType(customActivityType.Name, customActivityType.Description, customActivityTypeIcon,
                                                      (customActivityType.IsActive.HasValue
                                                           ? customActivityType.IsActive.Value
                                                           : true), historyTypes.ToArray());

            // The new type is found again by its name among the custom types, so the response
            // reflects what was stored. The method returns null if it cannot be found.
            tempCAT = GetCustomActivityTypes(framework, true).FirstOrDefault(x => x.Name == customActivityType.Name);

            if (tempCAT == null) return null;

            CustomActivityType _customActivityType =
                mappers[typeof(CustomActivityType)].MapFromWithoutCustomFields<CustomActivityType,
                    BaseFrameworkMutableEntity<ActivityType>, ActivityType>(new FrameworkEntity<ActivityType>(tempCAT));

            _customActivityType.HistoryTypes = GetClearHistoryTypesForCustomActivityType(framework, mappers, tempCAT);

            return _customActivityType;
        }

        public CustomActivityType UpdateCustomActivityType(CustomActivityType customActivityType, ActFramework framework,
                                                           IDictionary<Type, Mapper> mappers, bool partial = false)
        {
            ActivityManager mActivityManager = framework.Activities;
            ActivityType domainCustomActivityType =
                GetCustomActivityTypes(framework, true).FirstOrDefault(
                    x => x.ActivityTypeId == customActivityType.Id);

            if (domainCustomActivityType == null)
                return null;

            // The stored history types are read before mapping. A partial update that omits
            // HistoryTypes sends them back unchanged.
            List<BareCustomHistoryType> historyTypes = GetBareCustomHistoryTypesForCustomActivityType(framework,
                                                                                                      domainCustomActivityType);

            Mapper mapper = mappers[typeof(CustomActivityType)];
            FrameworkEntity<ActivityType> domainEntity = new FrameworkEntity<ActivityType>(domainCustomActivityType);

            mapper.MapToWithoutCustomFields<CustomActivityType, BaseFrameworkMutableEntity<ActivityType>, ActivityType>(
                customActivityType, domainEntity, partial);

            // The name check runs for full updates, and for partial updates that supply a name. It
            // runs before UpdateCustomActivityType, so a clash throws before anything is written.
            if (!partial || (partial && !string.IsNullOrEmpty(customActivityType.Name)))
            {
                ActivityType tempCAT =
                    GetCustomActivityTypes(framework, true).FirstOrDefault(x => x.Name == customActivityType.Name);

                // A match on the type's own Id is not a clash, so an update may keep its current
                // name.
                if (tempCAT != null && tempCAT.ActivityTypeId != customActivityType.Id)
                {
                    ModelStateDictionary modelState = new ModelStateDictionary();
                    modelState.AddModelError("Name",
                                             $"Custom activity type with name '{customActivityType.Name}' already exist.");
                    throw new ModelStateException("Model validation exceptions") { ModelState = modelState };
                }
            }

            // The generated names use domainCustomActivityType.Name as read after the mapping step
            // above.
            if (!partial || (partial && customActivityType.HistoryTypes != null))
                historyTypes = GetBareCustomHistoryTypesFromClearHistoryTypes(customActivityType.HistoryTypes,
                                                                              domainCustomActivityType.Name);

            // When IsActive is omitted, the stored flag is kept.
            mActivityManager.UpdateCustomActivityType(domainCustomActivityType,
                                                      (customActivityType.IsActive.HasValue
                                                           ? customActivityType.IsActive.Value
                                                           : domainCustomActivityType.IsActive), historyTypes.ToArray());

            ActivityType updatedCustomActivityType =
                GetCustomActivityTypes(framework, true).FirstOrDefault(
                    x => x.ActivityTypeId == domainCustomActivityType.ActivityTypeId);

            if (updatedCustomActivityType == null) return null;

            CustomActivityType resultCustomActivityType =
                mappers[typeof(CustomActivityType)].MapFromWithoutCustomFields<CustomActivityType,
                    BaseFrameworkMutableEntity<ActivityType>, ActivityType>(new FrameworkEntity<ActivityType>(
                                                                                                   updatedCustomActivityType));

            resultCustomActivityType.HistoryTypes =
                GetClearHistoryTypesForCustomActivityType(framework, mappers, updatedCustomActivityType);

            return resultCustomActivityType;
        }

        public bool DeleteCustomActivityType(int id, ActFramework framework)
        {
            ActivityManager mActivityManager = framework.Activities;
            ActivityType domainCustomActivityType =
                GetCustomActivityTypes(framework, true).FirstOrDefault(x => x.ActivityTypeId == id);

            if (domainCustomActivityType == null)
                return false;

            // A type in use is refused with an exception. False is returned only when no custom
            // type has this id, and built-in types count as not found.
            if (mActivityManager.IsActivityTypeInUse(domainCustomActivityType))
                throw new Exception(
                    $"Cannot delete this custom activity task. Id:{domainCustomActivityType.ActivityTypeId} , Name:{domainCustomActivityType.Name}");

            // The type's pick list id is passed along with the type being deleted.
            mActivityManager.DeleteCustomActivityType(domainCustomActivityType, domainCustomActivityType.PickListId);

            return true;
        }
        #region PRIVATE METHODS

        /// <summary>
        /// Create, update and delete look types up only through this method, so built-in activity
        /// types are never changed by this service.
        /// </summary>
        private ActivityType[] GetCustomActivityTypes(ActFramework framework, bool includeInactive)
        {
            return
                framework.Activities.GetActivityTypes(includeInactive)
                         .Where(x => x.IsCustom)
                         .ToArray();
        }

        private List<ClearHistoryType> GetClearHistoryTypesForCustomActivityType(ActFramework framework,
                                                                                 IDictionary<Type, Mapper> mappers,
                                                                                 ActivityType activityType)
        {
            List<ClearHistoryType> result = new List<ClearHistoryType>();

            // Built-in types get an empty history list rather than null.
            if (activityType.IsCustom)
            {
                HistoryType[] histories = framework.Histories.GetHistoryTypes(activityType);
                result.AddRange(histories.Select(h => mappers[typeof(ClearHistoryType)]
                                 .MapFromWithoutCustomFields<ClearHistoryType, BaseFrameworkMutableEntity<HistoryType>,
                                HistoryType>(new FrameworkEntity<HistoryType>(h))));
            }

            return result;
        }
        
        /// <summary>
        /// Wraps the stored history types unchanged; empty for non-custom types.
        /// </summary>
        private List<BareCustomHistoryType> GetBareCustomHistoryTypesForCustomActivityType(ActFramework framework,
                                                                                           ActivityType activityType)
        {
            List<BareCustomHistoryType> result = new List<BareCustomHistoryType>();
            if (activityType.IsCustom)
            {
                HistoryType[] histories = framework.Histories.GetHistoryTypes(activityType);

                result.AddRange( histories.Select(h => new BareCustomHistoryType(h)));
            }

            return result;
        }

        private List<BareCustomHistoryType> GetBareCustomHistoryTypesFromClearHistoryTypes(
            List<ClearHistoryType> historyTypes, string customActivityTypeName)
        {
            // A null list throws, so a create, or a full update, without HistoryTypes fails here
            // rather than getting the generated defaults.
            if(historyTypes == null) throw new ArgumentNullException("historyTypes");

            // Custom clear types are dropped before anything else, so they never reach the result
            // and a Custom entry flagged default does not stop the generated Completed entry from
            // becoming the default.
            historyTypes = historyTypes.Where(h => h.ClearType != HistoryClearType.Custom).ToList();

            List <BareCustomHistoryType> resultHistories = new List<BareCustomHistoryType>();

            // The result always holds exactly one Completed and one NotComplete entry, in that
            // order, followed by every None entry. Only the first supplied Completed and
            // NotComplete are kept, and further duplicates are ignored.
            if (historyTypes.Any(h => h.ClearType == HistoryClearType.Completed))
            {
                ClearHistoryType historyType = historyTypes.First(h => h.ClearType == HistoryClearType.Completed);
                resultHistories.Add(new BareCustomHistoryType(historyType.Name,
                                                              historyType.Description,
                                                              HistoryClearType.Completed,
                                                              historyType.IsDefault));
                }
                else
                {
                // The generated Completed entry becomes the default only when no remaining entry
                // is default. An empty list gives a default "X - Completed". A list holding only a
                // default None entry gives a non-default one.
                bool isDefault = historyTypes.Any(h => h.IsDefault);
                resultHistories.Add(new BareCustomHistoryType($"{customActivityTypeName} - Completed", string.Empty,
                                                              HistoryClearType.Completed, !isDefault));
            }

            if (historyTypes.Any(h => h.ClearType == HistoryClearType.NotComplete))
            {
                ClearHistoryType historyType = historyTypes.First(h => h.ClearType == HistoryClearType.NotComplete);
                resultHistories.Add(new BareCustomHistoryType(historyType.Name,
                                                              historyType.Description,
                                                              HistoryClearType.NotComplete,
                                                              historyType.IsDefault));
            }
            else
            {
                resultHistories.Add(new BareCustomHistoryType($"{customActivityTypeName} - Not Completed", string.Empty,
                                                              HistoryClearType.NotComplete, false));
            }

            foreach (ClearHistoryType item in historyTypes.Where(h => h.ClearType == HistoryClearType.None))
            {
                resultHistories.Add(new BareCustomHistoryType(item.Name, item.Description, HistoryClearType.None,
                                                              item.IsDefault));
            }

            return resultHistories;
        }

        #endregion PRIVATE METHODS
    }
}
