using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Histories;
using Act.SDK.Mapping;
using act.web.api.models.MetaData.Picklists;
using act.web.api.models.Preferences;
using act.web.api.models.TaskTypes;
using act.web.api.models.Users;
using act.web.api.Services.Preferences;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web.Http.ModelBinding;

namespace act.web.api.Services
{
    /// <summary>
    /// Maps framework activity types to TaskType models and adds each type's completion-history
    /// options and the calling user's default task preferences.
    /// </summary>
    public class TaskTypesService : ITaskTypesService
    {
        private readonly ITaskPreferencesService TaskPreferencesService;
        private readonly IMetadataService MetadataService;

        public TaskTypesService(ITaskPreferencesService preferencesService, IMetadataService metadataService)
        {
            this.TaskPreferencesService = preferencesService;
            this.MetadataService = metadataService;
        }

        public TaskType CreateCustomTaskType(TaskType taskType, Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // The duplicate-name check covers every activity type returned, inactive ones
            // included, not only custom ones, and the == comparison is case-sensitive.
            ActivityType domainCustomActivityType = this.GetCustomActivityTypes(framework, true).FirstOrDefault(x => x.Name == taskType.Name);
            if (domainCustomActivityType != null)
            {
                ModelStateDictionary modelState = new ModelStateDictionary();
                // The error is keyed to "Name" so the validation response points at that field.
                modelState.AddModelError("Name", $"Custom activity task with name '{taskType.Name}' already exist.");
                throw new Act.SDK.Mapping.Exceptions.ModelStateException("Model validation exceptions") { ModelState = modelState };
            }
            // Image.FromFile throws if the icon file is missing under the application base
            // directory, and nothing has been inserted at that point.
            Image imageDefault = Image.FromFile($"{AppDomain.CurrentDomain.BaseDirectory}/Content/Images/generic_activity.ico");
            // Throws ArgumentNullException when the request has no HistoryTypes list, before
            // anything is written, so an empty list must be sent instead of null.
            var historyTypes = this.GetBareCustomHistoryTypesFromClearHistoryTypes(taskType.HistoryTypes, taskType.Name);
            framework.Activities.InsertCustomActivityType(taskType.Name, taskType.Description, imageDefault, taskType.IsActive ?? true, historyTypes.ToArray());
            // The type is read back by name because the insert call returns nothing, and the
            // stored entity is what carries the new id.
            domainCustomActivityType = this.GetCustomActivityTypes(framework, true).FirstOrDefault(x => x.Name == taskType.Name);
            if (domainCustomActivityType == null)
            {
                return null;
            }
            var result = mappers[typeof(TaskType)].MapFromWithoutCustomFields<TaskType, BaseFrameworkMutableEntity<ActivityType>, ActivityType>(new FrameworkEntity<ActivityType>(domainCustomActivityType));
            // This must come before UpdateTaskPreferences, which receives result and so needs the
            // preferences on it.
            result.DefaultPreferences = taskType.DefaultPreferences ?? new TaskDefaultPreferences();
            result.HistoryTypes = this.GetClearHistoryTypesForCustomTaskType(framework, mappers, domainCustomActivityType);
            // This replaces the requested preferences with what the service returns, or null if it
            // returns null.
            result.DefaultPreferences = this.TaskPreferencesService.UpdateTaskPreferences(result, userId, framework)?.DefaultPreferences;
            return result;
        }

        /// <summary>
        /// Method to delete custom activity types.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userId"></param>
        /// <param name="framework"></param>
        /// <returns></returns>
        public bool DeleteCustomTaskType(int id, Guid userId, ActFramework framework)
        {
            // Returns false for an unknown id and throws while the type is still in use by any
            // activity.
            var activityManager = framework.Activities;
            ActivityType domainCustomActivityType = this.GetCustomActivityTypes(framework, true).FirstOrDefault(x => x.ActivityTypeId == id);
            if (domainCustomActivityType == null)
            {
                return false;
            }
            if (activityManager.IsActivityTypeInUse(domainCustomActivityType))
            {
                throw new Exception($"Cannot delete this custom activity task. Id:{domainCustomActivityType.ActivityTypeId} , Name:{domainCustomActivityType.Name}");
            }
            //delete validation pick list
            activityManager.DeleteCustomActivityType(domainCustomActivityType, domainCustomActivityType.PickListId);
            TaskPreferencesService.RemoveTaskPreferences(id, userId, framework);
            return true;
        }

        public IQueryable Get(Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<TaskType> options)
        {


            // Preferences are loaded once and passed to every per-type lookup below, not reloaded
            // for each type.
            IEnumerable<Preference> preferences = TaskPreferencesService.GetAllPreferences(userId, framework);

            // The whole list is built in memory, with an in-use check per type, before any OData
            // query option is applied.
            var tasktypes = framework.Activities.GetActivityTypes(true).Select((ActivityType type) =>
            {
                TaskType target = mappers[typeof(TaskType)].MapFromWithoutCustomFields<TaskType, BaseFrameworkMutableEntity<ActivityType>, ActivityType>(new FrameworkEntity<ActivityType>(type));
                target.HistoryTypes = GetClearHistoryTypesForCustomTaskType(framework, mappers, type);
                target.DefaultPreferences = TaskPreferencesService.GetListTaskPreferencesForTaskType(new[] { target }, userId, framework, preferences).FirstOrDefault()?.DefaultPreferences;
                target.IsDeletable = !framework.Activities.IsActivityTypeInUse(type);
                return target;
            }).ToList();

            // Without options, the full list is returned. If ApplyTo gives back something that is
            // not IQueryable, the fallback below returns an empty sequence.
            IQueryable result = options == null ? tasktypes.AsQueryable() : options.ApplyTo(tasktypes.AsQueryable()) as IQueryable;
            return result ?? new List<ActivityType>().AsQueryable();
        }

        /// <summary>
        /// Returns an empty list for built-in types, which have no linked history types.
        /// </summary>
        private List<BareCustomHistoryType> GetBareCustomHistoryTypesForCustomActivityType(ActFramework framework, ActivityType activityType)
        {
            var result = new List<BareCustomHistoryType>();
            if (activityType.IsCustom)
            {
                HistoryType[] linkedHistories = framework.Histories.GetHistoryTypes(activityType);
                result.AddRange(linkedHistories.Select(h => new BareCustomHistoryType(h)));
            }
            return result;
        }

        /// <summary>
        /// Get a List with the BareCustomHistoryTypes that will be attached to any created or updated activity
        /// </summary>
        /// <param name="historyTypes"></param>
        /// <param name="customActivityTypeName"></param>
        /// <returns></returns>
        private List<BareCustomHistoryType> GetBareCustomHistoryTypesFromClearHistoryTypes(List<BareCustomHistoryType> historyTypes, string customActivityTypeName)
        {
            if (historyTypes == null)
            {
                throw new ArgumentNullException("historyTypes");
            }
            historyTypes = historyTypes.Where(h => h.ClearType != HistoryClearType.CustomizedActivity).ToList();
            var result = new List<BareCustomHistoryType>();
            if (historyTypes.Any(h => h.ClearType == HistoryClearType.Group))
            {
                var groupHistoryType = historyTypes.First(h => h.ClearType == HistoryClearType.Group);
                result.Add(new BareCustomHistoryType(groupHistoryType.Name, groupHistoryType.Description, HistoryClearType.Group, groupHistoryType.IsDefault));
            }
            else
            {
                bool hasDefault = historyTypes.Any(h => h.IsDefault);
                result.Add(new BareCustomHistoryType(customActivityTypeName + " - Completed", string.Empty, HistoryClearType.Group, !hasDefault));
            }
            if (historyTypes.Any(h => h.ClearType == HistoryClearType.NotCompleted))
            {
                var notCompletedHistoryType = historyTypes.First(h => h.ClearType == HistoryClearType.NotCompleted);
                result.Add(new BareCustomHistoryType(notCompletedHistoryType.Name, notCompletedHistoryType.Description, HistoryClearType.NotCompleted, notCompletedHistoryType.IsDefault));
            }
            else
            {
                result.Add(new BareCustomHistoryType(customActivityTypeName + " - Not Completed", string.Empty, HistoryClearType.NotCompleted, false));
            }
            var centralHistoryTypes = historyTypes.Where(h => h.ClearType == HistoryClearType.Central);
            foreach (var centralHistoryType in centralHistoryTypes)
            {
                result.Add(new BareCustomHistoryType(centralHistoryType.Name, centralHistoryType.Description, HistoryClearType.Central, centralHistoryType.IsDefault));
            }
            return result;
        }

        /// <summary>
        /// Same rules as the overload above, applied to the API model type.
        /// </summary>
        private List<BareCustomHistoryType> GetBareCustomHistoryTypesFromClearHistoryTypes(List<TaskTypesHistoryType> historyTypes, string customActivityTypeName)
        {
            if (historyTypes == null)
            {
                throw new ArgumentNullException(nameof(historyTypes));
            }
            historyTypes = historyTypes.Where(h => h.ClearType != HistoryClearType.CustomizedActivity).ToList();
            var result = new List<BareCustomHistoryType>();
            if (historyTypes.Any(h => h.ClearType == HistoryClearType.Group))
            {
                var groupHistoryType = historyTypes.First(h => h.ClearType == HistoryClearType.Group);
                result.Add(new BareCustomHistoryType(groupHistoryType.Name, groupHistoryType.Description, HistoryClearType.Group, groupHistoryType.IsDefault));
            }
            else
            {
                bool hasDefault = historyTypes.Any(h => h.IsDefault);
                result.Add(new BareCustomHistoryType(customActivityTypeName + " - Completed", string.Empty, HistoryClearType.Group, !hasDefault));
            }
            if (historyTypes.Any(h => h.ClearType == HistoryClearType.NotCompleted))
            {
                var notCompletedHistoryType = historyTypes.First(h => h.ClearType == HistoryClearType.NotCompleted);
                result.Add(new BareCustomHistoryType(notCompletedHistoryType.Name, notCompletedHistoryType.Description, HistoryClearType.NotCompleted, notCompletedHistoryType.IsDefault));
            }
            else
            {
                result.Add(new BareCustomHistoryType(customActivityTypeName + " - Not Completed", string.Empty, HistoryClearType.NotCompleted, false));
            }
            var centralHistoryTypes = historyTypes.Where(h => h.ClearType == HistoryClearType.Central);
            foreach (var centralHistoryType in centralHistoryTypes)
            {
                result.Add(new BareCustomHistoryType(centralHistoryType.Name, centralHistoryType.Description, HistoryClearType.Central, centralHistoryType.IsDefault));
            }
            return result;
        }


        public TaskType GetById(int id, Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // Returns null for an unknown id. Inactive types are included.
            ActivityType domainActivityType = framework.Activities.GetActivityType(id, true);
            if (domainActivityType == null)
            {
                return null;
            }
            TaskType result = mappers[typeof(TaskType)].MapFromWithoutCustomFields<TaskType, BaseFrameworkMutableEntity<ActivityType>, ActivityType>(new FrameworkEntity<ActivityType>(domainActivityType));
            result.HistoryTypes = GetClearHistoryTypesForCustomTaskType(framework, mappers, domainActivityType);
            // Passes null where Get passes its preloaded preference list.
            result.DefaultPreferences = this.TaskPreferencesService.GetListTaskPreferencesForTaskType(new TaskType[] { result }, userId, framework, null)
                .FirstOrDefault()?.DefaultPreferences;
            result.IsDeletable = !framework.Activities.IsActivityTypeInUse(domainActivityType);
            return result;
        }

        /// <summary>
        /// Built-in types get an empty list, never null.
        /// </summary>
        private List<TaskTypesHistoryType> GetClearHistoryTypesForCustomTaskType(ActFramework framework, IDictionary<Type, Mapper> mappers, ActivityType activityType)
        {
            var result = new List<TaskTypesHistoryType>();
            if (activityType.IsCustom)
            {
                HistoryType[] linkedHistories = framework.Histories.GetHistoryTypes(activityType);
                result.AddRange(linkedHistories.Select((HistoryType h) => mappers[typeof(TaskTypesHistoryType)]
                    .MapFromWithoutCustomFields<TaskTypesHistoryType, BaseFrameworkMutableEntity<HistoryType>, HistoryType>(new FrameworkEntity<HistoryType>(h))));
            }
            return result;
        }

        /// <summary>
        /// No IsCustom filter is applied, so callers check IsCustom themselves where it matters.
        /// </summary>
        private ActivityType[] GetCustomActivityTypes(ActFramework framework, bool includeInactive)
        {
            return framework.Activities.GetActivityTypes(includeInactive).ToArray();
        }

        /// <summary>
        /// Returns drop down of with picklist id based on the tasktypeId
        /// </summary>
        /// <param name="taskTypeId"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns></returns>
        public IEnumerable<DropDownPickListItem> GetRegardingDropdownList(int taskTypeId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            ActivityType domainActivityType = framework.Activities.GetActivityType(taskTypeId, true);
            if (domainActivityType != null && domainActivityType.PickListId != Guid.Empty)
            {
                return this.MetadataService.GetDropDownPickListItem(domainActivityType.PickListId, framework, mappers);
            }
            return null;
        }

        /// <summary>
        /// Returns dropdown with the pickList id based on the tasktype name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns></returns>
        public IEnumerable<DropDownPickListItem> GetRegardingDropdownList(string name, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            ActivityType domainActivityType = framework.Activities.GetActivityType(name);
            if (domainActivityType != null && domainActivityType.PickListId != Guid.Empty)
            {
                return this.MetadataService.GetDropDownPickListItem(domainActivityType.PickListId, framework, mappers);
            }
            return null;
        }

        /// <summary>
        /// Returns null for an unknown id. For built-in types only the preferences step runs. With
        /// partial set, omitted Name, HistoryTypes and DefaultPreferences are left unchanged.
        /// </summary>
        public TaskType UpdateCustomTaskType(TaskType taskType, Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
        {
            ActivityType domainCustomActivityType = this.GetCustomActivityTypes(framework, true).FirstOrDefault(x => x.ActivityTypeId == taskType.Id);
            if (domainCustomActivityType == null)
            {
                return null;
            }
            // Built-in types skip mapping, the name check and the framework update entirely.
            if (domainCustomActivityType.IsCustom)
            {
                // A full update needs the HistoryTypes list, as a create does. It is refused here,
                // before anything is mapped or saved.
                if (!partial && taskType.HistoryTypes == null)
                {
                    throw new ArgumentNullException(nameof(taskType.HistoryTypes));
                }
                List<BareCustomHistoryType> historyTypes = this.GetBareCustomHistoryTypesForCustomActivityType(framework, domainCustomActivityType);
                mappers[typeof(TaskType)].MapToWithoutCustomFields<TaskType, BaseFrameworkMutableEntity<ActivityType>, ActivityType>(taskType, new FrameworkEntity<ActivityType>(domainCustomActivityType), partial, null);
                // A partial update that sends no name skips the duplicate check. The type's own id
                // is excluded from the match so that it can keep its name.
                if (!partial || !string.IsNullOrEmpty(taskType.Name))
                {
                    ActivityType domainCustomActivityTypeWithSameName = this.GetCustomActivityTypes(framework, true).FirstOrDefault(x => x.Name == taskType.Name);
                    if (domainCustomActivityTypeWithSameName != null && domainCustomActivityTypeWithSameName.ActivityTypeId != taskType.Id)
                    {
                        ModelStateDictionary modelState = new ModelStateDictionary();
                        modelState.AddModelError("Name", $"Custom activity task with name '{taskType.Name}' already exist.");
                        throw new Act.SDK.Mapping.Exceptions.ModelStateException("Model validation exceptions") { ModelState = modelState };
                    }
                }
                // The framework is updated twice. The first call saves the existing history list
                // rebuilt under the rules above, and the second saves the requested list. When a
                // partial update omits HistoryTypes, both calls send the existing list unchanged.
                if (!partial || taskType.HistoryTypes != null)
                {
                    historyTypes = this.GetBareCustomHistoryTypesFromClearHistoryTypes(historyTypes, domainCustomActivityType.Name);//Overwrite the default clear history type values.
                }
                // A null IsActive keeps the type's current active state.
                framework.Activities.UpdateCustomActivityType(domainCustomActivityType, taskType.IsActive ?? domainCustomActivityType.IsActive, historyTypes.ToArray());
                if (!partial || taskType.HistoryTypes != null)
                {
                    historyTypes = this.GetBareCustomHistoryTypesFromClearHistoryTypes(taskType.HistoryTypes, domainCustomActivityType.Name);//Overwrite the default clear history type values.
                }
                framework.Activities.UpdateCustomActivityType(domainCustomActivityType, taskType.IsActive ?? domainCustomActivityType.IsActive, historyTypes.ToArray());
            }
            // The type is read again by id so the response shows the stored state after both
            // updates.
            domainCustomActivityType = this.GetCustomActivityTypes(framework, true).FirstOrDefault(x => x.ActivityTypeId == domainCustomActivityType.ActivityTypeId);
            if (domainCustomActivityType == null)
            {
                return null;
            }
            var result = mappers[typeof(TaskType)].MapFromWithoutCustomFields<TaskType, BaseFrameworkMutableEntity<ActivityType>, ActivityType>(new FrameworkEntity<ActivityType>(domainCustomActivityType));
            if (domainCustomActivityType.IsCustom)
            {
                result.HistoryTypes = GetClearHistoryTypesForCustomTaskType(framework, mappers, domainCustomActivityType);
            }

            // Preferences are saved from the incoming model, not from result. A partial update
            // without DefaultPreferences leaves result.DefaultPreferences as mapped and writes no
            // preferences; a full update without them writes the defaults, as a create does.
            if (!partial || taskType.DefaultPreferences != null)
            {
                taskType.DefaultPreferences = taskType.DefaultPreferences ?? new TaskDefaultPreferences();
                result.DefaultPreferences = this.TaskPreferencesService.UpdateTaskPreferences(taskType, userId, framework)?.DefaultPreferences;
            }


            return result;
        }
    }
}
