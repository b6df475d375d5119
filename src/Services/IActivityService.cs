/*
 * Occurrences are named by string ids, while series, whose ids carry no date, are named by Guids.
 * The list methods take OData query options and return an untyped IQueryable; those that also take
 * a Pagination fill it for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using act.web.api.Models;
using act.web.api.models.Activities;
using act.web.api.models.Tasks;
using act.web.api.models.Utilities;
using Act.Framework;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Microsoft.AspNet.OData.Query;

namespace act.web.api.Services
{
    /// <summary>
    /// Tasks (activity occurrences) and recurring series: read, create, change, clear, delete and
    /// link. Occurrence ids are the activity id, with the date as MMddyyyy for an occurrence of a
    /// series. The methods that change data call the notification callback with the new object,
    /// the old one (or null) and the event name.
    /// </summary>
    public interface IActivityService
    {
        /// <summary>
        /// The occurrence is named by its string id, so an occurrence of a series can be chosen;
        /// returns the contact as embedded in the activity.
        /// </summary>
        EmbededActivityContact AddContact(string occurrenceID, Guid contactID, ActFramework user, IDictionary<Type, Mapper> mappers,
            Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback);

        bool RemoveContact(string occurrenceId, Guid contactID, ActFramework user, IDictionary<Type, Mapper> mappers,
            Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback);

        /// <summary>
        /// Clears the tasks the request names; the bool reports the outcome for the request as a
        /// whole.
        /// </summary>
        bool ClearTasks(TaskListClearRequest clearTasks, ActFramework user, IDictionary<Type, Mapper> mappers,
            Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback);

        bool UnclearTasks(TaskListRequest unclearTaskListRequest, ActFramework user, IDictionary<Type, Mapper> mappers,
            Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback);

        /// <summary>
        /// Takes no notification callback, unlike ClearTasks.
        /// </summary>
        bool Deprecated_Clear(string activityId, ClearActivity history, ActFramework user, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Needs neither mappers nor a callback.
        /// </summary>
        bool ClearAlarm(string id, ActFramework user);

        /// <summary>
        /// organizerId is nullable in both Create overloads and in the occurrence Update.
        /// </summary>
        ActivityOccurrence Create(ActivityOccurrence activity, Guid? organizerId, DetailFormats format, ActFramework user, IDictionary<Type, Mapper> mappers,
            Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback);

        /// <summary>
        /// The series overload, whose callback takes series instead of occurrences.
        /// </summary>
        ActivitySeries Create(ActivitySeries series, Guid? organizerId, DetailFormats format, ActFramework user, IDictionary<Type, Mapper> mappers,
            Action<ActivitySeries, ActivitySeries, string> notificationCallback);

        /// <summary>
        /// Names the occurrence by a separate string id, while the series overload below takes no
        /// id at all.
        /// </summary>
        ActivityOccurrence Update(string id, ActivityOccurrence occurrence, Guid? organizerId, DetailFormats format, bool patch, ActFramework user,
            IDictionary<Type, Mapper> mappers, Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback);

        ActivitySeries Update(ActivitySeries series, DetailFormats format, bool patch, ActFramework user, IDictionary<Type, Mapper> mappers,
            Action<ActivitySeries, ActivitySeries, string> notificationCallback);

        /// <summary>
        /// Deletes the occurrences that a task list request names.
        /// </summary>
        bool DeleteTasks(TaskListRequest taskListRequest, ActFramework user, IDictionary<Type, Mapper> mappers,
            Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback);

        /// <summary>
        /// Takes a Guid, since a series id has no date part.
        /// </summary>
        bool DeleteRecurringTasks(Guid id, ActFramework user, IDictionary<Type, Mapper> mappers,
            Action<ActivitySeries, ActivitySeries, string> notificationCallback);

        /// <summary>
        /// Returns the copies made, as occurrences.
        /// </summary>
        List<ActivityOccurrence> DuplicateTasks(TaskListRequest taskListRequest, ActFramework user, IDictionary<Type, Mapper> mappers,
            Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback);

        /// <summary>Assigns the task to another organizer; the callback gets the change, the event name and the new organizer's id.</summary>
        bool ScheduleFor(string activityId, Guid organizerId, ActFramework user, Action<TasOrganizerChanged, string, string> notificationCallback);

        ActivityOccurrence Get(string id, DetailFormats format, ActFramework user, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Takes both the OData options and a Pagination to fill.
        /// </summary>
        IQueryable GetAll(DetailFormats format, ActFramework user, IDictionary<Type, Mapper> mappers, ODataQueryOptions<ActivityOccurrence> options, Pagination pagination);

        /// <summary>
        /// Selects by the given ids and takes no Pagination.
        /// </summary>
        IQueryable GetTaskList(string[] taskIds, DetailFormats format, ActFramework user, IDictionary<Type, Mapper> mappers, ODataQueryOptions<ActivityOccurrence> options);

        /// <summary>
        /// recurType restricts which kinds of instance are listed.
        /// </summary>
        IQueryable GetTaskListActivities(InstanceRestrictions recurType, DetailFormats format, ActFramework user, IDictionary<Type, Mapper> mappers,
            ODataQueryOptions<ActivityOccurrence> options, Pagination pagination);

        /// <summary>
        /// Priorities need neither format nor mappers.
        /// </summary>
        IQueryable GetTaskPriorities(ActFramework user, ODataQueryOptions<ActivityPriority> options);

        IQueryable GetActivitiesByContact(Guid contactId, DetailFormats format, ActFramework user, IDictionary<Type, Mapper> mappers,
            ODataQueryOptions<ActivityOccurrence> options, Pagination pagination);

        /// <summary>
        /// showFor picks which of the company's activities are included.
        /// </summary>
        IQueryable GetActivitiesByCompany(Guid companyId, CompanyFilter showFor, DetailFormats format, ActFramework user, IDictionary<Type, Mapper> mappers,
            ODataQueryOptions<ActivityOccurrence> options, Pagination pagination);

        IQueryable GetActivitiesByOpportunities(Guid opportunityId, DetailFormats format, ActFramework user, IDictionary<Type, Mapper> mappers,
            ODataQueryOptions<ActivityOccurrence> options, Pagination pagination);

        /// <summary>
        /// Reads one series by its Guid; the overload below lists series with OData options and
        /// pagination.
        /// </summary>
        ActivitySeries GetSeries(Guid id, DetailFormats format, ActFramework user, IDictionary<Type, Mapper> mappers);

        IQueryable GetSeries(DetailFormats format, ActFramework user, IDictionary<Type, Mapper> mappers, ODataQueryOptions<ActivitySeries> options, Pagination pagination);
    }
}
