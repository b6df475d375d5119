using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.Preferences;
using act.web.api.models.TaskTypes;
using act.web.api.models.Users;
using Act.Shared.Config;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using Preference = act.web.api.models.Users.Preference;

namespace act.web.api.Services.Preferences
{
    /// <summary>
    /// Every member except GetCalendarColors acts on behalf of the user given by userId, through
    /// the supplied ActFramework.
    /// </summary>
    public interface ITaskPreferencesService
    {
        IQueryable GetCalendarColors(ODataQueryOptions<CalendarColorPalette> options);
        IEnumerable<Preference> GetAllPreferences(Guid userId, ActFramework framework);
        TaskPreferences GetPreferences(Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers);
        TaskPreferences UpdateGeneralPreferences(TaskPreferences model, Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// preferences is optional and defaults to null. It takes the same Preference type that
        /// GetAllPreferences returns for a user.
        /// </summary>
        List<TaskType> GetListTaskPreferencesForTaskType(IEnumerable<TaskType> activityTasks, Guid userId, ActFramework framework, IEnumerable<Preference> preferences= null);
        TaskType UpdateTaskPreferences(TaskType taskType, Guid userId, ActFramework framework);
        bool RemoveTaskPreferences(int activityTaskId, Guid userId, ActFramework framework);
    }
}
