using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using act.web.api.Internal.Extensions.Types;
using act.web.api.Models;
using act.web.api.models;
using act.web.api.models.Activities;
using act.web.api.models.Companies;
using act.web.api.models.Groups;
using act.web.api.models.Opportunities;
using act.web.api.models.Tasks;
using act.web.api.models.Utilities;
using act.web.api.OData;
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.CalendarDelegates;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using Act.Framework.Users;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping.Exceptions;
using log4net;
using Microsoft.AspNet.OData.Query;
using System.Web.Http.ModelBinding;
using Company = Act.Framework.Companies.Company;
using Group = Act.Framework.Groups.Group;
using Opportunity = Act.Framework.Opportunities.Opportunity;

namespace act.web.api.Services
{
    public partial class ActivityService : IActivityService
    {
        private readonly ILog log;
        /// <summary>
        /// This is the length of a GUID in its 36-character hyphenated form (32 hex digits and 4
        /// hyphens). IDs must begin with that form because Split cuts exactly this many characters.
        /// </summary>
        const int GUID_LENGTH = 36;

        public ActivityService(ILog logger)
        {
            log = logger;
        }

        /// <summary>
        /// Adds a contact to an occurrence and returns it as attached. Returns null when the
        /// occurrence is not visible to the current user or the contact ID matches no contact. A
        /// contact that is already attached is not added twice; its existing entry is returned.
        /// </summary>
        public models.Activities.EmbededActivityContact AddContact(string occurrenceID, Guid contactID, ActFramework framework, IDictionary<Type, Mapper> mappers, Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback)
        {
            Mapper mapper = mappers[typeof(models.Activities.EmbededActivityContact)];
            var parts = Split(occurrenceID);
            Guid id = parts.Item1;

            // && binds tighter than ||. A row matches when the current user is its accessor, or
            // when the current user created it and it is the organizer's own row (OrganizeUserId
            // equals AccessorId). The first matching row wins.
            var domainActivity = Find(id, parts.Item2, framework)
                                                                 .Cast<Activity>()
                                                                 .FirstOrDefault(a => a.AccessorId == framework.CurrentUser.ID ||
                                                                                      a.CreateUserId == framework.CurrentUser.ID &&
                                                                                      a.OrganizeUserId == a.AccessorId);

            if (domainActivity != null)
            {
                var contacts = framework.Contacts.GetContactsByID(null, contactID);
                if (contacts.Count > 0)
                {
                    if (domainActivity.ActivityContacts.Cast<ActivityContact>().All(c => c.Key != contactID))
                    {
                        domainActivity.ActivityContacts.Add(contacts[0]);
                        domainActivity.Update();
                        notificationCallback?.Invoke(Get(occurrenceID, DetailFormats.None, framework, mappers), null, EventService.TaskUpdated);
                    }

                    ActivityContact ac = domainActivity.ActivityContacts.Cast<ActivityContact>().First(c => c.Key == contactID);
                    return mapper.MapFromWithoutCustomFields<models.Activities.EmbededActivityContact,
                        BaseFrameworkMutableEntity<ActivityContact>, ActivityContact>(new FrameworkEntity<ActivityContact>(ac));
                }
            }

            return null;
        }

        /// <summary>
        /// This is the upper bound of the default query range, in months from now, read from the
        /// DefaultMaxRangeInMonths app setting. A missing setting gives Convert.ToInt32(null) = 0,
        /// a configured 0 is treated the same way, and both fall back to 60. A non-numeric value
        /// throws FormatException on every read, since nothing is stored in that case.
        /// </summary>
        public static int DefaultMaxRangeInMonths
        {
            get
            {
                // Zero doubles as "not yet read". Concurrent first reads may each read the
                // setting, but they all store the same value.
                if (__defaultMaxRangeInMonths == 0)
                {
                    __defaultMaxRangeInMonths = Convert.ToInt32(ConfigurationManager.AppSettings["DefaultMaxRangeInMonths"]);
                    if (__defaultMaxRangeInMonths == 0)
                        __defaultMaxRangeInMonths = 60;
                }
                return __defaultMaxRangeInMonths;
            }
        }
        private static int __defaultMaxRangeInMonths;

        /// <summary>
        /// Clears each task independently. Failures are collected per task ID and thrown together
        /// as one ModelStateException after every task has been tried. Tasks cleared before a
        /// failure stay cleared, and tasks that are already cleared are skipped without error.
        /// </summary>
        public bool ClearTasks(TaskListClearRequest clearTasks, ActFramework framework, IDictionary<Type, Mapper> mappers, Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback)
        {
            ModelStateDictionary lastException = new ModelStateDictionary();
            var taskIds = clearTasks.Tasks;
            foreach (var taskId in taskIds)
            {
                try
                {
                    var parts = Split(taskId);
                    Activity activity = GetActivityDomainEntity(parts.Item1, parts.Item2, framework);
                    
                    if(activity == null)
                    {
                        lastException.AddModelError(taskId, $"Unable to find existing tasks.  TaskId: {taskId}");
                        continue;
                    }

                    if (activity.IsCleared) continue;

                    // The history type is resolved per task, so a missing one is recorded against
                    // that task alone.
                    var historyType = GetTaskHistoryType(activity, clearTasks, framework);

                    // grantors[0] is used for clearing, so a grantor with Full access is needed.
                    // An empty array throws, and the failure is recorded for this task.
                    CalendarDelegateGrantor[] grantors = framework.CalendarDelegates.GetCalendarDelegateGrantorsByActivity(activity, CalendarAccessLevel.Full);
                    var history = framework.Activities.GetSharedHistoryForActivityInstance(activity);
                    string defaultHistoryDetails = history?.Details ?? String.Empty;
                    // Saved so it can be written back to recurring tasks after ClearActivity.
                    string regarding = activity.Regarding;

                    //--- Necessary in for the logic below to work ---//
                    activity.UpdateCoreFields();
                    // Each field given in the request's History overrides the task's own value.
                    bool isPrivate = clearTasks?.History?.IsPrivate ?? activity.IsPrivate;
                    DateTime startTime = clearTasks?.History?.StartTime ?? activity.StartTime;
                    DateTime endTime = clearTasks?.History?.EndTime ?? activity.EndTime;
                    // The ?? binds tighter than ?:, so this reads (IncludeDetailsToHistory ??
                    // true) ? ... : ... . A missing History or flag counts as true and takes the
                    // request's Details, or else the task's own Details. Only an explicit false
                    // keeps the shared history's existing details, which are an empty string when
                    // there is no shared history.
                    string details = clearTasks.History?.IncludeDetailsToHistory ?? true 
                        ? clearTasks?.History?.Details ?? activity.Details
                        : defaultHistoryDetails;

                    // A private clear, or a task with no shared history, goes through
                    // ClearActivity with plain values. Otherwise the shared history record is
                    // filled in and passed to ClearActivity.
                    if (isPrivate || history == null)
                    {
                        framework.Activities.ClearActivity(activity, grantors[0], historyType, isPrivate, startTime, endTime, details);

                        //--when this is a recurring activity, we need to update it.  The Regarding is what tells Framework how to clear the activity
                        if (activity.RecurSpec.Period != ActivityRecurPeriod.Never)
                        {
                            activity.Regarding = regarding;
                            activity.Update();
                        }
                                                
                    }
                    else
                    {
                        //--- Establish History Values ----//
                        history.Attachment = activity.Attachment;
                        history.StartTime = startTime;
                        history.EndTime = endTime;
                        history.Details = details;
                        history.IsPrivate = isPrivate;
                        // The request's Subject is used only in this branch.
                        history.Regarding = clearTasks?.History?.Subject ?? activity.Regarding;
                        history.HistoryType = historyType;
                        framework.Activities.ClearActivity(activity, grantors[0], history);
                    }
                    notificationCallback?.Invoke(Get(taskId, DetailFormats.None, framework, mappers), null, EventService.TaskUpdated);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Unable to clear tasks.  TaskId: {0}", taskId);
                    lastException.AddModelError(taskId, $"Unable to clear tasks.  TaskId: {taskId},  Exception: {ex.Message}");
                }
            }

            if (lastException.Count > 0) throw new ModelStateException("Unable to clear these tasks"){ModelState = lastException};
            return true;
        }

        /// <summary>
        /// Picks the history type by Id when one is given, otherwise by Name (current culture,
        /// ignoring case), otherwise the default. An Id or Name that matches nothing does not fall
        /// back to the default; it throws instead.
        /// </summary>
        private HistoryType GetTaskHistoryType(Activity domainTask, TaskListClearRequest clearTasks, ActFramework framework)
        {
            HistoryType historyType = null;
            var allHistoryTypes = framework.Histories.GetHistoryTypes(domainTask.Type, true, false).ToList();

            if (clearTasks.Result == null || !clearTasks.Result.Id.HasValue && clearTasks.Result.Name == null)
            {
                //--- Take the default history type ----//
                historyType = allHistoryTypes.FirstOrDefault(ht => ht.IsDefault);
            }
            else if (clearTasks.Result.Id.HasValue)
            {
                historyType = allHistoryTypes.FirstOrDefault(ht => ht.HistoryTypeId == clearTasks.Result.Id);
            }
            else if (clearTasks.Result.Name != null)
            {
                historyType = allHistoryTypes.FirstOrDefault(ht =>
                    string.Equals(ht.Name, clearTasks.Result.Name, StringComparison.CurrentCultureIgnoreCase));
            }

            if (historyType == null)
            {
                throw new Exception(
                        $"Unable to clear tasks (Regarding:{domainTask.Regarding}, Type:{domainTask.TypeName}) without a valid history type.");
            }

            return historyType;
        }
        

        /// <summary>
        /// Clears a single task. Returns false when the task cannot be found, and true when it is
        /// or already was cleared. Any failure while clearing is rethrown wrapped in "Unable to
        /// clear tasks".
        /// </summary>
        public bool Deprecated_Clear(string activityId, models.Activities.ClearActivity history, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var parts = Split(activityId);
            Activity activity = GetActivityDomainEntity(parts.Item1, parts.Item2, framework);
            if (activity == null) return false;
            if (activity.IsCleared) return true;

            CalendarDelegateGrantor[] grantors = framework.CalendarDelegates.GetCalendarDelegateGrantorsByActivity(activity, CalendarAccessLevel.Full);
            //History type cannot be null when clearing tasks.  So look for type submitted in request, if not found then use adefault history type
            var historyTypes = framework.Histories.GetHistoryTypes(activity.Type, true, false).ToList();
            var historyTypeName = history.HistoryType?.Name;
            var historyType = historyTypes.FirstOrDefault(ht => string.Equals(ht.Name, historyTypeName, StringComparison.CurrentCultureIgnoreCase));
            // Unlike GetTaskHistoryType, a missing or unmatched name falls back to the default
            // history type.
            historyType = historyType ?? historyTypes.FirstOrDefault(ht => ht.IsDefault);
            
            if (historyType == null)
            {
                throw new Exception($"Unable to clear tasks (Regarding:{activity.Regarding}, Type:{activity.TypeName}) without a valid history type.");
            }

            var defaultHistory = framework.Activities.GetSharedHistoryForActivityInstance(activity);
            string defaultHistoryDetails = defaultHistory?.Details ?? String.Empty;

            try
            {
                string regarding = activity.Regarding;
                // Regarding is set to the request's Subject before UpdateCoreFields and is
                // restored below for recurring activities.
                activity.Regarding = history.Subject;
                //--- Necessary in for the logic below to work ---//
                activity.UpdateCoreFields();
                if (history.IsPrivate || defaultHistory == null)
                {
                    // With IncludeDetailsToHistory false, this branch writes empty details, while
                    // the shared-history branch keeps the existing details.
                    framework.Activities.ClearActivity(activity, grantors[0], historyType, history.IsPrivate, 
                        history.StartTime, history.EndTime, history.IncludeDetailsToHistory ? history.Details : string.Empty);

                    //--when this is a recurring activity, we need to update it.  The Regarding is what tells Framework how to clear the activity
                    if (activity.RecurSpec.Period != ActivityRecurPeriod.Never)
                    {
                        activity.Regarding = regarding;
                        activity.Update();
                    }
                                            
                }
                else
                {
                    //--- Establish History Values ----//
                    defaultHistory.Attachment = activity.Attachment;
                    defaultHistory.StartTime = history.StartTime;
                    defaultHistory.EndTime = history.EndTime;
                    defaultHistory.Details = history.IncludeDetailsToHistory ? history.Details : defaultHistoryDetails;
                    defaultHistory.IsPrivate = history.IsPrivate;
                    defaultHistory.Regarding = history.Subject;
                    defaultHistory.HistoryType = historyType;
                    framework.Activities.ClearActivity(activity, grantors[0], defaultHistory);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to clear tasks", ex);
            }
            return true;
        }

        public bool ClearAlarm(string id, ActFramework framework)
        {
            var parts = Split(id);
            Activity activity = GetActivityDomainEntity(parts.Item1, parts.Item2, framework);
            if (activity == null) return false;
            if (activity.IsCleared) return true;
            framework.Activities.ClearAlarm(activity);
            return true;
        }

        public ActivityOccurrence Create(ActivityOccurrence activity, Guid? organizerId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback)
        {
            activity.SetTransformation(format);
            
            Act.Framework.Activities.ActivityTemplate domainActivity = framework.Activities.CreateActivity();
            // false keeps one activity shared by all of its contacts.
            domainActivity.InsertSeparateActivityPerContact = false;

            domainActivity.Details = activity.Details;
            domainActivity.EndTime = activity.EndTime;
            domainActivity.IsCleared = activity.IsCleared;
            domainActivity.IsPrivate = activity.IsPrivate;
            domainActivity.IsTimeless = activity.IsTimeless;
            domainActivity.Location = activity.Location;
            domainActivity.StartTime = activity.StartTime;
            domainActivity.Regarding = activity.Subject;
            domainActivity.IsAlarmed = activity.IsAlarmed;
            domainActivity.LeadMinutes = activity.LeadMinutes;
            // A blank ExternalId defaults to the new activity's ActivityId as text.
            domainActivity.ExternalId = string.IsNullOrWhiteSpace(activity.ExternalId) ? domainActivity.ActivityId.ToString() : activity.ExternalId;

            //--- Map additional properties ---//
            if (organizerId != null) domainActivity.Organizer = framework.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(organizerId.Value);
            // Throws ModelStateException when no contact resolves, before Update runs, so nothing
            // is saved.
            SetActivitySubEntities(domainActivity, activity, framework);
            UpdateActivitySubProperties(domainActivity, activity, false, framework);
            domainActivity.Update();

            // The first instance is mapped only to get its ID. Get then reloads it with its
            // relationships and RecurSpec.
            activity = mappers[typeof(ActivityOccurrence)].MapFromWithoutCustomFields<ActivityOccurrence,
                        BaseFrameworkMutableEntity<Act.Framework.Activities.Activity>, Act.Framework.Activities.Activity>(
                new FrameworkEntity<Act.Framework.Activities.Activity>(
                    framework.Activities
                             .GetActivityInstancesByActivityId(domainActivity.ActivityId)
                             .Cast<Act.Framework.Activities.Activity>()
                             .FirstOrDefault()
                ), format: format);

            activity = Get(activity.ID, format, framework, mappers);
            notificationCallback?.Invoke(activity, null, EventService.TaskCreated);
            return activity;
        }

        public ActivitySeries Create(ActivitySeries activitySeries, Guid? organizerId, DetailFormats format, ActFramework framework,
            IDictionary<Type, Mapper> mappers, Action<ActivitySeries, ActivitySeries, string> notificationCallback)
        {
            activitySeries.SetTransformation(format);

            Act.Framework.Activities.ActivityTemplate domainActivity = framework.Activities.CreateActivity();
            domainActivity.InsertSeparateActivityPerContact = false;

            domainActivity.Details = activitySeries.Details;
            domainActivity.IsPrivate = activitySeries.IsPrivate;
            domainActivity.IsTimeless = activitySeries.IsTimeless;
            domainActivity.Location = activitySeries.Location;
            // A SeriesStart of DateTime.MinValue means unset and falls back to StartTime.
            domainActivity.StartTime = activitySeries.RecurSpec.SeriesStart == DateTime.MinValue ? activitySeries.StartTime : activitySeries.RecurSpec.SeriesStart;
            domainActivity.Regarding = activitySeries.Subject;
            domainActivity.IsAlarmed = activitySeries.IsAlarmed;
            domainActivity.LeadMinutes = activitySeries.LeadMinutes;
            domainActivity.ExternalId = string.IsNullOrWhiteSpace(activitySeries.ExternalId) ? domainActivity.ActivityId.ToString() : activitySeries.ExternalId;
            // EndTime is derived from Duration rather than taken from the model: a start of 14:00
            // with a Duration of 0:45 gives 14:45.
            domainActivity.EndTime = domainActivity.StartTime.Add(activitySeries.Duration);
            
            domainActivity.RecurSpec.EndDate = activitySeries.RecurSpec.SeriesEnd;
            domainActivity.RecurSpec.Month = activitySeries.RecurSpec.Month;
            domainActivity.RecurSpec.Frequency = activitySeries.RecurSpec.Frequency;
            domainActivity.RecurSpec.IsEndless = activitySeries.RecurSpec.IsEndless;
            domainActivity.RecurSpec.Period = activitySeries.RecurSpec.RecurType;
            // Day.Ordinal is read here, so RecurSpec.Day must be present.
            domainActivity.RecurSpec.Modifier = activitySeries.RecurSpec.Day.Ordinal;

            //--- Map additional properties ---//
            if (organizerId != null) domainActivity.Organizer = framework.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(organizerId.Value);
            SetRecurSpecDay(activitySeries, domainActivity.RecurSpec);
            SetActivitySubEntities(domainActivity, activitySeries, framework);
            UpdateActivitySubProperties(domainActivity, activitySeries, false, framework);
            domainActivity.Update();

            var activityRecurring = mappers[typeof(ActivityOccurrence)].MapFromWithoutCustomFields<ActivityOccurrence,
                BaseFrameworkMutableEntity<Act.Framework.Activities.Activity>, Act.Framework.Activities.Activity>(
                new FrameworkEntity<Act.Framework.Activities.Activity>(
                    framework.Activities.GetActivityInstancesByActivityId(domainActivity.ActivityId).Cast<Act.Framework.Activities.Activity>().FirstOrDefault()),
                format: format);
            // The series is returned by the ActivityID of its first instance.
            activitySeries = GetSeries(activityRecurring.ActivityID, format, framework, mappers);
            notificationCallback?.Invoke(activitySeries, null, EventService.ActivitySeriesCreated);
            return activitySeries;
        }

        /// <summary>
        /// Deletes each task on its own. Messages for all failures are gathered under the single
        /// key TaskId and thrown together after the loop. Tasks already deleted stay deleted when
        /// later ones fail.
        /// </summary>
        public bool DeleteTasks(TaskListRequest taskListRequest, ActFramework framework, IDictionary<Type, Mapper> mappers, Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback)
        {
            ModelStateDictionary lastException = new ModelStateDictionary();
            var taskIds = taskListRequest.Tasks;
            foreach (var taskId in taskIds)
            {
                try
                {
                    var parts = Split(taskId);
                    var domainTask = Find(parts.Item1, parts.Item2, framework)
                                                                          .Cast<Activity>()
                                                                          .FirstOrDefault(a => a.AccessorId == framework.CurrentUser.ID ||
                                                                                               a.CreateUserId == framework.CurrentUser.ID &&
                                                                                               a.OrganizeUserId == a.AccessorId);
                    if (domainTask == null)
                    {
                        throw new Exception(string.Format("Unable find tasks ({0}) for user {1}", taskId, framework.CurrentUser.ID));
                    }

                    CalendarDelegateGrantor[] taskGrantors = framework.CalendarDelegates.GetCalendarDelegateGrantorsByActivity(domainTask, CalendarAccessLevel.Full);
                    // grantors[0] needs a grantor with Full access. An empty array throws, and the
                    // failure is recorded for this task.
                    var deleted = MapActivityOccurrence(domainTask, DetailFormats.None, framework, mappers);
                    framework.Activities.DeleteActivity(domainTask, taskGrantors[0], false);
                    notificationCallback?.Invoke(deleted, null, EventService.TaskDeleted);
                }
                catch (Exception ex)
                {
                    lastException.AddModelError("TaskId", ex.Message);
                }
            }

            if (lastException.Count > 0) throw new ModelStateException("Unable to delete these tasks") { ModelState = lastException };
            return true;
        }

        public bool DeleteRecurringTasks(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers, Action<ActivitySeries, ActivitySeries, string> notificationCallback)
        {
            // DateTime.MinValue is the same value Split gives for an ID with no date suffix.
            ActivityList activityList = Find(id, DateTime.MinValue, framework);
            if (activityList.Count == 0) return false;

            CalendarDelegateGrantor[] grantors = framework.CalendarDelegates.GetCalendarDelegateGrantorsByActivity(activityList[0], CalendarAccessLevel.Full);
            // A missing Full-access grantor is reported as AccessViolationException rather than as
            // a false return.
            if (grantors.Length == 0) throw new AccessViolationException("API User does not have access to edit this activity");

            //If we don't map the series then it can only delete a single occurrence at a time
            var series = MapActivitySeries(activityList[0], DetailFormats.None, framework, mappers);
            framework.Activities.DeleteActivity(activityList[0], grantors[0], true);
            notificationCallback?.Invoke(series, null, EventService.ActivitySeriesDeleted);
            return true;
        }

        /// <summary>
        /// Copies each task and returns the copies. IDs that find nothing are skipped, so the
        /// result may be shorter than the request. Exceptions are not caught here: a failure stops
        /// the loop, and copies made before it remain.
        /// </summary>
        public List<ActivityOccurrence> DuplicateTasks(TaskListRequest taskListRequest, ActFramework framework, IDictionary<Type, Mapper> mappers, Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback)
        {
            var responses = new List<ActivityOccurrence>();
            var taskIds = taskListRequest.Tasks;
            foreach (var taskId in taskIds)
            {
                var parts = Split(taskId);
                var list = Find(parts.Item1, parts.Item2, framework);
                if (list.Count > 0)
                {
                    var domainTask = list[0];
                    // An instance of a recurring task is replaced by its series source, so the
                    // copy is taken from the source.
                    if (domainTask.RecurSourceActivityId != Guid.Empty)
                    {
                        domainTask = framework.Activities.GetActivityList(null,
                                                                          new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.ActivityId),
                                                                                                               Act.Framework.ComparisonFilterCriteria.Operation.Equals,
                                                                                                               domainTask.RecurSourceActivityId), DateTime.MinValue,
                                                                          DateTime.MaxValue)[0];
                    }

                    var newTask = domainTask.CreateCopyTemplate();
                    // The copy is saved before mapping because it is read back by its ActivityId.
                    newTask.Update();

                    var taskOccurrence = mappers[typeof(ActivityOccurrence)].MapFromWithoutCustomFields<ActivityOccurrence,
                        BaseFrameworkMutableEntity<Act.Framework.Activities.Activity>, Act.Framework.Activities.Activity>(
                        new FrameworkEntity<Act.Framework.Activities.Activity>(
                            framework.Activities.GetActivityInstancesByActivityId(newTask.ActivityId).Cast<Act.Framework.Activities.Activity>().FirstOrDefault()));

                    var response = Get(taskOccurrence.ID, DetailFormats.None, framework, mappers);
                    responses.Add(response);
                    notificationCallback?.Invoke(response, null, EventService.TaskCreated);
                }
            }
            return responses;
        }

        /// <summary>
        /// Returns null when no row for the ID is visible to the current user.
        /// </summary>
        public ActivityOccurrence Get(string id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var parts = Split(id);
            Guid guid = parts.Item1;

            var domainOccurrence = Find(guid, parts.Item2, framework)
                                                                 .Cast<Activity>()
                                                                 .FirstOrDefault(a => a.AccessorId == framework.CurrentUser.ID ||
                                                                                     a.CreateUserId == framework.CurrentUser.ID &&
                                                                                     a.OrganizeUserId == a.AccessorId);
            
            if (domainOccurrence != null)
            {
                // For an instance, the series source is mapped instead, so the returned fields,
                // relationships and RecurSpec all come from the source. The source lookup matches
                // on accessor or creator only, without the organizer test used above.
                if (domainOccurrence.RecurSourceActivityId != Guid.Empty)
                {
                    domainOccurrence = framework.Activities.GetActivityList(null,
                                                          new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.ActivityId),
                                                                                               Act.Framework.ComparisonFilterCriteria.Operation.Equals,
                                                                                               domainOccurrence.RecurSourceActivityId), DateTime.MinValue,
                                               DateTime.MaxValue).Cast<Activity>().FirstOrDefault(a => a.AccessorId == framework.CurrentUser.ID || a.CreateUserId == framework.CurrentUser.ID);
                }

                var occurrence = mappers[typeof(ActivityOccurrence)].MapFromWithoutCustomFields<ActivityOccurrence,
                    BaseFrameworkMutableEntity<Act.Framework.Activities.Activity>, Act.Framework.Activities.Activity>(
                    new FrameworkEntity<Act.Framework.Activities.Activity>(domainOccurrence), format: format);

                MapRelationships(domainOccurrence, occurrence, mappers);

                occurrence.RecurSpec = mappers[typeof(RecurSpec)].MapFromWithoutCustomFields<RecurSpec,
                    BaseFrameworkMutableEntity<Act.Framework.Activities.Activity>, Act.Framework.Activities.Activity>(
                    new FrameworkEntity<Act.Framework.Activities.Activity>(domainOccurrence));

                return occurrence;
            }
            return null;
        }

        private static Activity[] GetActivitiesByCompany(Company company, DateRange range, Act.Framework.Activities.ActivitySortCriteria orderByCriteria, IActivityFilterCriteria[] filterCriteria, CompanyFilter companyFilter, ActFramework framework, Mapper mapper)
        {
            switch (companyFilter)
            {
                case CompanyFilter.All:
                    return framework.Activities.GetActivitiesForAllCompanies(orderByCriteria, filterCriteria, company, range.Minimum, range.Maximum).Cast<Activity>().ToArray();
                case CompanyFilter.Company:
                    return framework.Activities.GetActivitiesForCompany(orderByCriteria, filterCriteria, company, range.Minimum, range.Maximum).Cast<Activity>().ToArray();
                case CompanyFilter.CompanyContact:
                    return framework.Activities.GetActivitiesForCompanyContacts(orderByCriteria, filterCriteria, company, range.Minimum, range.Maximum).Cast<Activity>().ToArray();
                // A CompanyFilter value not listed above returns an empty array.
                default: return new Activity[0];
            }
        }

        public IQueryable GetActivitiesByCompany(Guid companyId, CompanyFilter showFor, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers,
            ODataQueryOptions<ActivityOccurrence> options, Pagination pagination)
        {
            Mapper mapper = mappers[typeof(ActivityOccurrence)];
            var filter = options?.Filter;
            var order = options?.OrderBy;
            Activity[] filtered = null;

            // Without $orderby the list is sorted by OccurTime, ascending.
            var orderByCriteria = ActivityODataBinder.BindOrderBy(order, mapper) ?? new Act.Framework.Activities.ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.OccurTime), System.ComponentModel.ListSortDirection.Ascending);
            DateRange range = GetDateRange(filter);

            //-- Used to pass values from OData events to the framework --//
            var lookupTable = new Dictionary<string, object>();

            var company = framework.Companies.GetCompaniesByID(null, companyId).Cast<Company>().FirstOrDefault();
            // An unknown company gives an empty result with Count set to 0, not an error.
            if (company == null)
            {
                pagination.Count = 0;
                return new List<ActivityOccurrence>().AsQueryable();
            }

            if (filter != null)
            {
                // Bind returns null for a filter it cannot turn into framework criteria. The
                // unfiltered query below is then used, and the $filter is applied only in memory
                // by ApplyTo at the end. Bind also records values such as IsCleared in
                // lookupTable.
                var filterCriteria = ActivityODataBinder.Bind(filter.FilterClause.Expression, mapper, lookupTable);
                if (filterCriteria != null)
                {
                    filtered = GetActivitiesByCompany(company, range, orderByCriteria, new[] { filterCriteria }, showFor, framework, mapper);
                }
            }

            if (filtered == null)
            {
                filtered = GetActivitiesByCompany(company, range, orderByCriteria, new IActivityFilterCriteria[0], showFor, framework, mapper);
            }

            //Handle Custom Fields
            if (lookupTable.Any())
            {
                // IsCleared is applied here in memory rather than by the framework. Dictionary
                // keys are unique, so the Aggregate applies at most one IsCleared test.
                filtered = lookupTable.Where(item => item.Key == "IsCleared")
                                      .Aggregate(filtered, (current, item) => current.Where(a => a.IsCleared == (bool)item.Value).ToArray());
            }

            var query = MapActivities(filtered, range.Maximum, orderByCriteria, format, framework, mappers).AsQueryable();
            // Pagination is set on the whole mapped list before ApplyTo runs. ApplyTo applies only
            // $filter, so the order comes from orderByCriteria.
            query.SetPagination(options, pagination);

            return options == null ? (IQueryable)query : options.ApplyTo(query, Microsoft.AspNet.OData.Query.AllowedQueryOptions.Filter);
        }

        public IQueryable GetActivitiesByContact(Guid contactId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers,
                                                 ODataQueryOptions<ActivityOccurrence> options, Pagination pagination)
        {
            Mapper mapper = mappers[typeof(ActivityOccurrence)];
            var filter = options?.Filter;
            var order = options?.OrderBy;
            Activity[] filtered = null;

            var orderByCriteria = ActivityODataBinder.BindOrderBy(order, mapper)
                                  ?? new Act.Framework.Activities.ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.OccurTime),
                                                                                       System.ComponentModel.ListSortDirection.Ascending);
            DateRange range = GetDateRange(filter);

            //-- Used to pass values from OData events to the framework --//
            var lookupTable = new Dictionary<string, object>();
            var contact = framework.Contacts.GetContactsByID(null, contactId).Cast<Contact>().FirstOrDefault();
            if (contact == null)
            {
                pagination.Count = 0;
                return new List<ActivityOccurrence>().AsQueryable();
            }

            if (filter != null)
            {
                var filterCriteria = ActivityODataBinder.Bind(filter.FilterClause.Expression, mapper, lookupTable);
                if (filterCriteria != null)
                {
                    filtered = framework.Activities.GetActivitiesForContact(orderByCriteria, new[] { filterCriteria }, contact, range.Minimum, range.Maximum)
                                        .Cast<Activity>()
                                        .ToArray();
                }
            }

            if (filtered == null)
            {
                filtered = framework.Activities.GetActivitiesForContact(orderByCriteria, null, contact, range.Minimum, range.Maximum)
                                    .Cast<Activity>()
                                    .ToArray();
            }

            //Handle Custom Fields
            if (lookupTable.Any())
            {
                filtered = lookupTable.Where(item => item.Key == "IsCleared")
                                      .Aggregate(filtered, (current, item) => current.Where(a => a.IsCleared == (bool)item.Value).ToArray());
            }

            var query = MapActivities(filtered, range.Maximum, orderByCriteria, format, framework, mappers).AsQueryable();
            query.SetPagination(options, pagination);

            return options == null ? (IQueryable)query : options.ApplyTo(query, Microsoft.AspNet.OData.Query.AllowedQueryOptions.Filter);
        }

        public IQueryable GetActivitiesByOpportunities(Guid opportunityId, DetailFormats format, ActFramework framework,
            IDictionary<Type, Mapper> mappers, ODataQueryOptions<ActivityOccurrence> options, Pagination pagination)
        {
            Mapper mapper = mappers[typeof(ActivityOccurrence)];
            var filter = options?.Filter;
            var order = options?.OrderBy;
            Activity[] filtered = null;

            var orderByCriteria = ActivityODataBinder.BindOrderBy(order, mapper) ?? new Act.Framework.Activities.ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.OccurTime), System.ComponentModel.ListSortDirection.Ascending);
            DateRange range = GetDateRange(filter);

            //-- Used to pass values from OData events to the framework --//
            var lookupTable = new Dictionary<string, object>();
            var opportunity = framework.Opportunities.GetOpportunitiesByID(null, opportunityId).Cast<Opportunity>().FirstOrDefault();

            if (opportunity == null)
            {
                pagination.Count = 0;
                return new List<ActivityOccurrence>().AsQueryable();
            }

            if (filter != null)
            {
                var filterCriteria = ActivityODataBinder.Bind(filter.FilterClause.Expression, mapper, lookupTable);
                if (filterCriteria != null)
                {
                    filtered = framework.Activities.GetActivitiesForOpportunities(orderByCriteria, new[] { filterCriteria }, opportunity, range.Minimum, range.Maximum)
                                        .Cast<Activity>()
                                        .ToArray();
                }
            }

            if (filtered == null)
            {
                filtered = framework.Activities.GetActivitiesForOpportunities(orderByCriteria, new IActivityFilterCriteria[0], opportunity, range.Minimum, range.Maximum)
                                    .Cast<Activity>()
                                    .ToArray();
            }

            //Handle Custom Fields
            if (lookupTable.Any())
            {
                filtered = lookupTable.Where(item => item.Key == "IsCleared")
                                      .Aggregate(filtered, (current, item) => current.Where(a => a.IsCleared == (bool)item.Value).ToArray());
            }

            var query = MapActivities(filtered, range.Maximum, orderByCriteria, format, framework, mappers).AsQueryable();
            query.SetPagination(options, pagination);

            return options == null ? (IQueryable)query : options.ApplyTo(query, Microsoft.AspNet.OData.Query.AllowedQueryOptions.Filter);
        }

        /// <summary>
        /// Uses the same visibility rule as the other lookups, but compares against the current
        /// user's delegation grantor key instead of CurrentUser.ID.
        /// </summary>
        public static Activity GetActivityDomainEntity(Guid id, DateTime date, ActFramework framework)
        {
            var grantor = framework.CalendarDelegates.UserAsDelegationGrantor();
            var instance = Find(id, date, framework)
                                                    .Cast<Activity>()
                                                    .FirstOrDefault(a => a.AccessorId == grantor.Key ||
                                                                         a.CreateUserId == grantor.Key &&
                                                                         a.OrganizeUserId == a.AccessorId);

            return instance;
        }

        public IQueryable GetAll(DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<ActivityOccurrence> options, Pagination pagination)
        {
            Mapper mapper = mappers[typeof(ActivityOccurrence)];
            var filter = options?.Filter;
            var order = options?.OrderBy;

            List<IFilterCriteria> filters = new List<IFilterCriteria>();
            Activity[] filtered = null;

            Act.Framework.Activities.ActivitySortCriteria orderByCriteria = ActivityODataBinder.BindOrderBy(order, mapper) ?? new Act.Framework.Activities.ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.OccurTime), System.ComponentModel.ListSortDirection.Ascending);
            DateRange dateRange = GetDateRange(filter);

            //-- Used to pass values from OData events to the framework --//
            var lookupTable = new Dictionary<string, object>();

            if (filter != null)
            {
                var filterCriteria = ActivityODataBinder.Bind(filter.FilterClause.Expression, mapper, lookupTable);
                if (filterCriteria != null)
                {
                    filters.Add(filterCriteria.AppendCustomCriteria(framework));

                    filtered = framework.Activities.GetActivitiesForCalendar(filters.Cast<IActivityFilterCriteria>().ToArray(), null, false, dateRange.Minimum, dateRange.Maximum);
                }
            }

            if (filtered == null)
            {
                // The unfiltered calendar query adds one more millisecond on top of the range from
                // GetDateRange.
                filtered = 
                    framework.Activities.GetActivitiesForCalendar(
                            new IActivityFilterCriteria[0], 
                            null, 
                            false, 
                            dateRange.Minimum, 
                            dateRange.Maximum.AddMilliseconds(1))
                        .ToArray();
            }

            //Handle Custom Fields
            if (lookupTable.Any())
            {
                filtered = lookupTable.Where(item => item.Key == "IsCleared")
                    .Aggregate(filtered,
                        (current, item) => current.Where(a => a.IsCleared == (bool) item.Value).ToArray());
            }

            var query = MapActivities(filtered, dateRange.Maximum, orderByCriteria, format, framework, mappers).AsQueryable();
            query.SetPagination(options, pagination);

            return options == null ? query : options.ApplyTo(query, Microsoft.AspNet.OData.Query.AllowedQueryOptions.Filter);
        }

        private DateRange GetDateRange(FilterQueryOption filter)
        {
            var minimumDate = DateTime.MinValue;
            // Without a filter the range runs from DateTime.MinValue to now plus
            // DefaultMaxRangeInMonths. With the fallback of 60, anything scheduled more than five
            // years ahead is left out.
            var maximumDate = DateTime.Now.AddMonths(DefaultMaxRangeInMonths);

            if (filter == null) return new DateRange(minimumDate, maximumDate);

            var dateRange = ActivityODataBinder.GetMinMaxDates(filter.FilterClause.Expression);
            // The upper bound is pushed one millisecond past the latest date found in the filter,
            // so 23:59:59.999 becomes the following midnight.
            var range = new DateRange(dateRange.Item1, dateRange.Item2.AddMilliseconds(1));
            return range;
        }

        public IQueryable GetTaskList(string[] taskIds, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<ActivityOccurrence> options)
        {
            // A null or empty taskIds gives an empty result.
            if (taskIds != null && taskIds.Length > 0)
            {
                // Select is deferred, so Get runs for each ID only when the query is enumerated,
                // and again on every enumeration. An ID that finds nothing yields a null element.
                var tasks = taskIds.Select(taskId => Get(taskId, format, framework, mappers)).AsQueryable();

                return options == null ? (IQueryable)tasks : options.ApplyTo(tasks, Microsoft.AspNet.OData.Query.AllowedQueryOptions.Filter);
            }

            return new List<ActivityOccurrence>().AsQueryable();
        }

        public IQueryable GetTaskListActivities(InstanceRestrictions recurType, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<ActivityOccurrence> options, 
            Pagination pagination)
        {
            Mapper mapper = mappers[typeof(ActivityOccurrence)];
            var filter = options?.Filter;
            var order = options?.OrderBy;

            List<IFilterCriteria> filters = new List<IFilterCriteria>();
            Activity[] filtered = null;

            Act.Framework.Activities.ActivitySortCriteria orderByCriteria = ActivityODataBinder.BindOrderBy(order, mapper)
                                                                            ?? new Act.Framework.Activities.ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.OccurTime),
                                                                                System.ComponentModel.ListSortDirection.Ascending);
            DateRange dateRange = GetDateRange(filter);

            //-- Used to pass values from OData events to the framework --//
            var lookupTable = new Dictionary<string, object>();
            if (filter != null)
            {
                var filterCriteria = ActivityODataBinder.Bind(filter.FilterClause.Expression, mapper, lookupTable);
                if (filterCriteria != null)
                {
                    filters.Add(filterCriteria.AppendCustomCriteria(framework));

                    filtered = framework.Activities.GetTaskListItems(null, filters.Cast<IActivityFilterCriteria>().ToArray(), dateRange.Minimum, dateRange.Maximum, (FirstInstanceRestriction)recurType)
                                        .Cast<Activity>()
                                        .ToArray();
                }
            }

            if (filtered == null)
            {
                // As in GetAll, the unfiltered task query adds one more millisecond to the
                // maximum.
                filtered = 
                    framework.Activities.GetTaskListItems(null, new IActivityFilterCriteria[0], dateRange.Minimum, dateRange.Maximum.AddMilliseconds(1),
                                                          (FirstInstanceRestriction)recurType, true).Cast<Activity>().ToArray();
            }

            //Handle Custom Fields
            if (lookupTable.Any())
            {
                filtered = lookupTable.Where(item => item.Key == "IsCleared")
                    .Aggregate(filtered,
                        (current, item) => current.Where(a => a.IsCleared == (bool) item.Value).ToArray());
            }

            var query = MapActivities(filtered, dateRange.Maximum, orderByCriteria, format, framework, mappers).AsQueryable();
            query.SetPagination(options, pagination);

            return options == null ? query : options.ApplyTo(query, Microsoft.AspNet.OData.Query.AllowedQueryOptions.Filter);
        }

        public IQueryable GetTaskPriorities(ActFramework framework, ODataQueryOptions<models.Activities.ActivityPriority> options)
        {
            var list =
                framework.Activities.GetActivityPriorities(false)
                         .Select(
                             priority =>
                                 new models.Activities.ActivityPriority { Id = priority.Id, Name = priority.Name, Description = priority.Description, IsActive = priority.IsActive })
                         .ToList();
                         
            // All query options are applied to the priority list, not just $filter.
            return options?.ApplyTo(list.AsQueryable()) ?? list.AsQueryable();
        }

        public ActivitySeries GetSeries(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            Mapper mapper = mappers[typeof(ActivitySeries)];
            Mapper specMapper = mappers[typeof(RecurSpec)];
            Mapper companyMapper = mappers[typeof(EmbeddedCompany)];
            Mapper contactMapper = mappers[typeof(models.Activities.EmbededActivityContact)];
            Mapper groupsMapper = mappers[typeof(EmbeddedGroup)];
            Mapper opportunityMapper = mappers[typeof(EmbeddedOpportunity)];

            // Rows are grouped by series source, where a row with an empty RecurSourceActivityId
            // is its own source, and the earliest OccurTime in each group is kept. FirstOrDefault
            // returns null when the ID matches nothing.
            return framework.Activities.GetActivityList(null,
                new ActivityComparisonFilterCriteria(
                    new ActivityFieldDescriptor(ActivityField.ActivityId),
                    Act.Framework.ComparisonFilterCriteria.Operation.Equals,
                    id), DateTime.MinValue, DateTime.MaxValue)
                .Cast<Activity>()
                .GroupBy(a => a.RecurSourceActivityId == Guid.Empty ? a.ActivityId : a.RecurSourceActivityId)
                .Select(g => g.OrderBy(o => o.OccurTime).First())
                .Select(c =>
                {
                    var source = new FrameworkEntity<Activity>(c);
                    var series = mapper.MapFromWithoutCustomFields<ActivitySeries, BaseFrameworkMutableEntity<Activity>, Activity>(source, format: format);
                    RecurSpec spec = specMapper.MapFromWithoutCustomFields<RecurSpec, BaseFrameworkMutableEntity<Activity>, Activity>(source);
                    var opportuniites = c.GetOpportunitiesFromDB();
            
                    series.RecurSpec = spec;
                    series.Companies = c.GetCompaniesFromDB()
                                        .Cast<Company>()
                                        .Select(
                                            company => companyMapper.MapFromWithoutCustomFields<EmbeddedCompany, BaseFrameworkMutableEntity<Company>, Company>(new FrameworkEntity<Company>(company)))
                                        .ToList();
                    series.Contacts = c.GetActivityContactsFromDB()
                                       .Cast<ActivityContact>()
                                       .Select(
                                           contact =>
                                               contactMapper.MapFromWithoutCustomFields<models.Activities.EmbededActivityContact,
                                                   BaseFrameworkMutableEntity<ActivityContact>, ActivityContact>(
                                                   new FrameworkEntity<ActivityContact>(contact)))
                                       .ToList();
                    series.Groups = c.GetGroupsFromDB()
                                     .Cast<Group>()
                                     .Select(
                                         group => groupsMapper.MapFromWithoutCustomFields<EmbeddedGroup, BaseFrameworkMutableEntity<Group>, Group>(new FrameworkEntity<Group>(group)))
                                     .ToList();
                    // GetOpportunitiesFromDB may return null, which leaves Opportunities null. The
                    // other collections are mapped as returned.
                    series.Opportunities = opportuniites?
                            .Cast<Opportunity>()
                            .Select(
                                opportunity =>
                                    opportunityMapper.MapFromWithoutCustomFields<EmbeddedOpportunity,
                                        BaseFrameworkMutableEntity<Opportunity>, Opportunity>(
                                        new FrameworkEntity<Opportunity>(opportunity)))
                            .ToList();

                    return series;
                })
                .FirstOrDefault();
        }

        public IQueryable GetSeries(DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<ActivitySeries> options, Pagination pagination)
        {
            Mapper mapper = mappers[typeof(ActivitySeries)];
            Mapper specMapper = mappers[typeof(RecurSpec)];
            Mapper companyMapper = mappers[typeof(EmbeddedCompany)];
            Mapper contactMapper = mappers[typeof(models.Activities.EmbededActivityContact)];
            Mapper groupsMapper = mappers[typeof(EmbeddedGroup)];
            Mapper opportunityMapper = mappers[typeof(EmbeddedOpportunity)];

            // options must not be null here; unlike the list methods, it is dereferenced directly.
            var filter = options.Filter;
            var orderByCriteria = ActivityODataBinder.BindOrderBy(options.OrderBy, mapper);
            // Only rows whose OccurSequence is 0 or less are listed.
            var seriesFilterCriteria = new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.OccurSequence), Act.Framework.ComparisonFilterCriteria.Operation.LessThanOrEqual, 0);
            ActivityList activityList = null;

            //-- Used to pass values from OData events to the framework --//
            var lookupTable = new Dictionary<string, object>();
            if (filter != null)
            {
                var bindCriteria = ActivityODataBinder.Bind(filter.FilterClause.Expression, mapper, lookupTable);
                if (bindCriteria != null)
                {
                    activityList = framework.Activities.GetActivityList(orderByCriteria, new[] { bindCriteria, seriesFilterCriteria }, DateTime.MinValue, DateTime.MaxValue);
                }
                else
                {
                    // Unlike the activity lists, a filter that cannot be bound is rejected with
                    // ArgumentException rather than falling back to an unfiltered query.
                    throw new ArgumentException("Unable to process filter");
                }
                
            }
            else
            {
                activityList = framework.Activities.GetActivityList(orderByCriteria, new[] { seriesFilterCriteria }, DateTime.MinValue, DateTime.MaxValue);
            }

            // GetRangeImpl pages the mapped list first, so the $filter, $orderby, $top and $skip
            // given to ApplyTo act on that page, not on the full list.
            var query = activityList
                    .Cast<Activity>()
                    .GroupBy(a => a.RecurSourceActivityId == Guid.Empty ? a.ActivityId : a.RecurSourceActivityId)
                    .Select(g => g.OrderBy(o => o.OccurTime).First())
                    .Select(c =>
                    {
                        var source = new FrameworkEntity<Activity>(c);
                        var series = mapper.MapFromWithoutCustomFields<ActivitySeries, BaseFrameworkMutableEntity<Activity>, Activity>(source, format: format);
                        RecurSpec spec = specMapper.MapFromWithoutCustomFields<RecurSpec, BaseFrameworkMutableEntity<Activity>, Activity>(source);
                        var opportuniites = c.GetOpportunitiesFromDB();

                        series.RecurSpec = spec;
                        series.Companies = c.GetCompaniesFromDB()
                                            .Cast<Company>()
                                            .Select(
                                                company =>
                                                    companyMapper.MapFromWithoutCustomFields<EmbeddedCompany, BaseFrameworkMutableEntity<Company>, Company>(
                                                        new FrameworkEntity<Company>(company)))
                                            .ToList();
                        series.Contacts = c.GetActivityContactsFromDB()
                                           .Cast<ActivityContact>()
                                           .Select(
                                               contact =>
                                                   contactMapper.MapFromWithoutCustomFields<models.Activities.EmbededActivityContact,
                                                       BaseFrameworkMutableEntity<ActivityContact>, ActivityContact>(
                                                       new FrameworkEntity<ActivityContact>(contact)))
                                           .ToList();
                        series.Groups = c.GetGroupsFromDB()
                                         .Cast<Group>()
                                         .Select(
                                             group =>
                                                 groupsMapper.MapFromWithoutCustomFields<EmbeddedGroup, BaseFrameworkMutableEntity<Group>, Group>(
                                                     new FrameworkEntity<Group>(group)))
                                         .ToList();
                        series.Opportunities = opportuniites?
                                .Cast<Opportunity>()
                                .Select(
                                    opportunity =>
                                        opportunityMapper.MapFromWithoutCustomFields<EmbeddedOpportunity,
                                            BaseFrameworkMutableEntity<Opportunity>, Opportunity>(
                                            new FrameworkEntity<Opportunity>(opportunity)))
                                .ToList();

                        return series;
                    }).ToList()
                    .GetRangeImpl(options, pagination)
                    .ToList()
                    .AsQueryable();

            return options.ApplyTo(query, Microsoft.AspNet.OData.Query.AllowedQueryOptions.Filter
                                          | Microsoft.AspNet.OData.Query.AllowedQueryOptions.OrderBy
                                          | Microsoft.AspNet.OData.Query.AllowedQueryOptions.Top
                                          | Microsoft.AspNet.OData.Query.AllowedQueryOptions.Skip);
        }

        private List<ActivityOccurrence> MapActivities(IReadOnlyList<Activity> domainActivities, DateTime max, Act.Framework.Activities.ActivitySortCriteria orderByCriteria, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            Mapper mapper = mappers[typeof(ActivityOccurrence)];
            Mapper recurrenceMapper = mappers[typeof(RecurSpec)];

            // source is set only for rows that are not instances of a series. Instances carry
            // their source's ID in sourceID and get their spec in the lookup below.
            var collection = (from c in domainActivities
                              select new
                              {
                                  occurrence = mapper.MapFromWithoutCustomFields<ActivityOccurrence, BaseFrameworkMutableEntity<Activity>, Activity>(
                                                   new FrameworkEntity<Activity>(c), format: format),
                                  source = c.RecurSourceActivityId == Guid.Empty
                                               ? recurrenceMapper.MapFromWithoutCustomFields<RecurSpec, BaseFrameworkMutableEntity<Activity>, Activity>(
                                                     new FrameworkEntity<Activity>(c))
                                               : null,
                                  sourceID = c.RecurSourceActivityId,
                              }).ToList();

            // domainActivities and collection share index order because the projection above keeps
            // source order. Relationships are mapped from the domain row at the same index.
            for (int i = 0; i < collection.Count; i++)
            {
                MapRelationships(domainActivities[i], collection[i].occurrence, mappers);
            }

            //-- Dictionary Initialization --//
            var recurSpecs = collection.Where(r => r.source != null)
                                       .GroupBy(r => r.occurrence.ActivityID)
                                       .ToDictionary(r => r.Key, r => r.First().source);
          

            //-- Required for instances only.  An instance retains the source ID, which in turn has a RecurSpec but it belongs to the source, not the instanceId
            Guid[] notfound = collection.Where(r => r.source == null && !recurSpecs.ContainsKey(r.sourceID))
                .Select(r => r.sourceID)
                .Distinct()
                .ToArray();

            // recurSpecs holds the specs of rows that are their own series source, keyed by
            // ActivityID. An instance whose source is not in the list goes into notfound. Distinct
            // and the ContainsKey test keep each missing source ID once, so the Add below never
            // meets an existing key. Example: a list with instances A1 and A2 of series A, but not
            // A itself, gives notfound = {A}. That means one lookup, and both instances get A's
            // spec.
            if (notfound.Length > 0)
            {
                ActivityInFilterCriteria activityFilterCriteria = new ActivityInFilterCriteria(new ActivityFieldDescriptor(ActivityField.ActivityId), notfound);
                // All missing sources are fetched in one In query, bounded by the same maximum
                // date as the list. A source that this query does not return leaves its instances
                // without a RecurSpec.
                List<Activity> conditions = framework.Activities
                    .GetActivityList(orderByCriteria, new[] { activityFilterCriteria }, DateTime.MinValue, max)
                    .Cast<Activity>()
                    .ToList();

                foreach (var missingID in notfound)
                {
                    Activity conditionActivity = conditions.FirstOrDefault(r => r.ActivityId == missingID);
                    if (conditionActivity != null)
                    {
                        recurSpecs.Add(missingID,
                            recurrenceMapper.MapFromWithoutCustomFields<RecurSpec, BaseFrameworkMutableEntity<Activity>, Activity>(
                                new FrameworkEntity<Activity>(conditionActivity)));
                    }
                }
            }

            var output = collection.Select(r => r.occurrence).ToList();
            foreach (var activity in output)
            {
                // A row with an empty RecurSourceActivityId is its own source, so its own ID is
                // the key.
                Guid sourceID = activity.RecurSourceActivityId == Guid.Empty ? activity.ActivityID : activity.RecurSourceActivityId;
                if (recurSpecs.ContainsKey(sourceID))
                {
                    activity.RecurSpec = recurSpecs[sourceID];
                }
            }
            return output;
        }

        /// <summary>
        /// This will retrieve additional descendent entities
        /// </summary>
        private static void MapRelationships(Activity domainActivity, ActivityOccurrence activity, IDictionary<Type, Mapper> mappers)
        {
            // A null or empty collection leaves the model property as the mapper set it. Contacts
            // are read through GetActivityContactsFromDB; companies, groups and opportunities are
            // read through the Get methods.
            var companies = domainActivity.GetCompanies();
            if (companies != null && companies.Count > 0)
            {
                activity.Companies = companies.Cast<Company>()
                                              .Select(c => mappers[typeof(EmbeddedCompany)].MapFromWithoutCustomFields<EmbeddedCompany, BaseFrameworkMutableEntity<Company>, Company>(new FrameworkEntity<Company>(c)))
                                              .ToList();
            }

            var contacts = domainActivity.GetActivityContactsFromDB();
            if (contacts != null && contacts.Count > 0)
            {
                activity.Contacts = contacts.Cast<ActivityContact>()
                                            .Select(c =>
                                                        mappers[typeof(models.Activities.EmbededActivityContact)].
                                                            MapFromWithoutCustomFields<models.Activities.EmbededActivityContact,
                                                                BaseFrameworkMutableEntity<ActivityContact>, ActivityContact>(
                                                                new FrameworkEntity<ActivityContact>(c)))
                                            .ToList();
            }

            var groups = domainActivity.GetGroups();
            if (groups != null && groups.Count > 0)
            {
                activity.Groups = groups.Cast<Group>()
                                        .Select(g => mappers[typeof(EmbeddedGroup)].MapFromWithoutCustomFields<EmbeddedGroup,
                                            BaseFrameworkMutableEntity<Group>, Group>(new FrameworkEntity<Group>(g)))
                                        .ToList();
            }

            var opportunities = domainActivity.GetOpportunities();
            if (opportunities != null && opportunities.Count > 0)
            {
                activity.Opportunities = opportunities.Cast<Opportunity>()
                                                      .Select(o =>
                                                                  mappers[typeof(EmbeddedOpportunity)].MapFromWithoutCustomFields<EmbeddedOpportunity,
                                                                      BaseFrameworkMutableEntity<Opportunity>, Opportunity>(new FrameworkEntity<Opportunity>(o)))
                                                      .ToList();
            }

            if (domainActivity.Attachment != null)
            {
                activity.Attachment = mappers[typeof(models.Attachments.Attachment)]
                                      .MapFromWithoutCustomFields<models.Attachments.Attachment, BaseFrameworkMutableEntity<Act.Framework.SupplementalFiles.Attachment>, Act.Framework.SupplementalFiles.Attachment>(
                                                                 new FrameworkEntity<Act.Framework.SupplementalFiles.Attachment>(domainActivity.Attachment));
            }
        }

        /// <summary>
        /// Returns false when the occurrence is not visible or the contact is not attached. Returns
        /// true only after the removal has been saved.
        /// </summary>
        public bool RemoveContact(string occurrenceId, Guid contactID, ActFramework framework, IDictionary<Type, Mapper> mappers, Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback)
        {
            var parts = Split(occurrenceId);
            Guid id = parts.Item1;

            var domainActivity = Find(id, parts.Item2, framework)
                                                                 .Cast<Activity>()
                                                                 .FirstOrDefault(a => a.AccessorId == framework.CurrentUser.ID ||
                                                                                      a.CreateUserId == framework.CurrentUser.ID &&
                                                                                      a.OrganizeUserId == a.AccessorId);

            Act.Framework.Activities.ActivityContact contact = domainActivity?.ActivityContacts
                                                                              .Cast<Act.Framework.Activities.ActivityContact>()
                                                                              .FirstOrDefault(c => c.Key == contactID);
            if (contact != null)
            {
                domainActivity.ActivityContacts.Remove(contact);
                domainActivity.Update();
                notificationCallback?.Invoke(Get(occurrenceId, DetailFormats.None, framework, mappers), null, EventService.TaskUpdated);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Assigns a new organizer, who must exist and be Active. Only the GUID part of activityId
        /// is used; any date suffix is replaced by DateTime.MinValue.
        /// </summary>
        public bool ScheduleFor(string activityId, Guid organizerId, ActFramework framework, Action<TasOrganizerChanged, string, string> notificationCallback)
        {
            var organizer = framework.Users.GetUser(organizerId);
            if (organizer == null || organizer.Status != Status.Active) return false;
            var activity = GetActivityDomainEntity(Split(activityId).Item1, DateTime.MinValue, framework);
            if (activity == null) return false;

            try
            {
                var grantor = activity.Organizer.Key;
                activity.Organizer = framework.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(organizerId);
                activity.Update();
                notificationCallback?.Invoke(new TasOrganizerChanged { OldUserId = grantor.ToString(), NewUserId = organizerId.ToString(), TaskId = activityId }, EventService.OrganizerChanged, organizerId.ToString());
            }
            catch
            {
                // Any failure while reassigning is reported only as false; the exception is
                // neither logged nor rethrown.
                return false;
            }

            return true;
        }

        private void SetActivitySubEntities<TModel>(Act.Framework.Activities.IActivity domainOccurrence, BaseActivity<TModel> occurrence, ActFramework framework, bool partial = false)
        {
            ModelStateDictionary errors = new ModelStateDictionary();

            // On a partial update only the collections named in ChangedProperties are touched. On
            // a full update every collection is replaced, and a null collection in the model
            // empties it.
            if (!partial || occurrence.ChangedProperties.Contains(nameof(ActivityOccurrence.Companies)))
            {
                Guid[] companies = occurrence.Companies != null ? occurrence.Companies.Select(c => c.ID).ToArray() : new Guid[0];
                CompanyList companyList = framework.Companies.GetCompaniesByID(null, companies);
                domainOccurrence.SetCompanies(companyList);
            }

            if (!partial || occurrence.ChangedProperties.Contains(nameof(ActivityOccurrence.Contacts)))
            {
                // Contact IDs that GetContactsByID does not return are dropped without error. Only
                // the check below catches the case where none remain.
                Guid[] contactIds = occurrence.Contacts != null ? occurrence.Contacts.Select(c => c.ID).ToArray() : new Guid[0];
                ContactList contacts = framework.Contacts.GetContactsByID(null, contactIds);

                // Contacts are replaced as a whole, not merged with the existing ones.
                domainOccurrence.ActivityContacts.Clear();
                foreach (var contact in contacts.Cast<Contact>())
                {
                    domainOccurrence.ActivityContacts.Add(contact);
                }

                // At least one contact is required. The error is thrown after all four collections
                // have been set on the domain object but before the caller's Update runs.
                if (domainOccurrence.ActivityContacts.Count == 0) errors.AddModelError(nameof(ActivityOccurrence.Contacts), "Invalid property: At least one contact must be associated with the Activity.");
            }

            if (!partial || occurrence.ChangedProperties.Contains(nameof(ActivityOccurrence.Groups)))
            {
                Guid[] groups = occurrence.Groups != null ? occurrence.Groups.Select(g => g.ID).ToArray() : new Guid[0];
                GroupList groupList = framework.Groups.GetGroupsByID(null, groups);
                // A null group list leaves the groups as they were.
                if (groupList != null) domainOccurrence.SetGroups(groupList);
            }

            if (!partial || occurrence.ChangedProperties.Contains(nameof(ActivityOccurrence.Opportunities)))
            {
                Guid[] opportunities = occurrence.Opportunities != null ? occurrence.Opportunities.Select(o => o.ID).ToArray() : new Guid[0];
                OpportunityList opportunityList = framework.Opportunities.GetOpportunities(opportunities, null);
                domainOccurrence.SetOpportunities(opportunityList);
            }

            if (errors.Count > 0)
            {
                throw new ModelStateException("Model validation exceptions"){ModelState = errors};
            }
        }

        private static void SetRecurSpecDay(ActivitySeries series, ActivityRecurSpec recurSpec)
        {
            if (series.RecurSpec.Day != null)
            {
                // The day is replaced only when DayAsInt or DayType differs from the stored one. A
                // null Day in the request leaves the stored day untouched.
                if (series.RecurSpec.Day.DayAsInt != recurSpec.Day.DayAsInt || series.RecurSpec.Day.DayType != recurSpec.Day.DayType)
                {
                    switch (series.RecurSpec.Day.DayType)
                    {
                        // Day types not listed below leave the stored day in place.
                        default:
                            break;
                        case Act.Framework.Activities.ActivityRecurDayType.ByDayOfWeek:
                            // Each day is cast by numeric value to ActivityRecurNamedDay, so both
                            // enums must use the same numbers for the same day.
                            recurSpec.Day = new ActivityRecurDay(series.RecurSpec.Day.DaysOfWeek.Select(d => (ActivityRecurNamedDay)d).ToArray());
                            break;
                        case Act.Framework.Activities.ActivityRecurDayType.ByTypedDay:
                            recurSpec.Day = new ActivityRecurDay(series.RecurSpec.Day.TypedDay);
                            break;
                        case Act.Framework.Activities.ActivityRecurDayType.ByDayNumber:
                            recurSpec.Day = new ActivityRecurDay(series.RecurSpec.Day.DayAsInt);
                            break;
                        case Act.Framework.Activities.ActivityRecurDayType.ByBusinessWeekday:
                            recurSpec.Day = new ActivityRecurDay();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Splits an occurrence ID into its activity GUID and an optional date. The first 36
        /// characters must be a GUID. Anything after that is read from index 36 as MMddyyyy: two
        /// digits of month, two of day and four of year. With no suffix the date is
        /// DateTime.MinValue.
        /// </summary>
        public static Tuple<Guid, DateTime> Split(string ID)
        {
            // Shorter input fails here with ArgumentException. A null ID throws
            // NullReferenceException on Length.
            if (ID.Length < GUID_LENGTH) throw new ArgumentException("ID Must be at least 36 characters");

            Guid id = Guid.Parse(ID.Substring(0, GUID_LENGTH));
            DateTime date = DateTime.MinValue;
            if (ID.Length > GUID_LENGTH)
            {
                int day, month, year;
                // A suffix shorter than eight characters makes Substring throw
                // ArgumentOutOfRangeException before this message is reached. Characters past the
                // eighth are ignored. int.TryParse also accepts a leading sign or whitespace.
                if (!int.TryParse(ID.Substring(GUID_LENGTH, 2), out month) ||
                    !int.TryParse(ID.Substring(GUID_LENGTH+2, 2), out day) ||
                    !int.TryParse(ID.Substring(GUID_LENGTH+4, 4), out year))
                {
                    throw new ArgumentException("Invalid ID, could not parse secondary Occurrence ID");
                }

                // Digits that parse but name no real date, such as month 13, throw
                // ArgumentOutOfRangeException from the DateTime constructor.
                date = new DateTime(year, month, day);
            }

            return new Tuple<Guid, DateTime>(id, date);
        }

        /// <summary>
        /// Tasks that are not cleared are left as they are. Failures are gathered under the key
        /// TaskId and thrown together after all tasks have been tried.
        /// </summary>
        public bool UnclearTasks(TaskListRequest unclearTaskListRequest, ActFramework framework, IDictionary<Type, Mapper> mappers, Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback)
        {
            ModelStateDictionary ms = new ModelStateDictionary();
            var taskIds = unclearTaskListRequest.Tasks;
            foreach (var taskId in taskIds)
            {
                try
                {
                    var parts = Split(taskId);
                    Activity activity = GetActivityDomainEntity(parts.Item1, parts.Item2, framework);

                    if (activity == null)
                    {
                        throw new Exception($"Unable to find taskId: {taskId}");
                    }

                    if (activity.IsCleared)
                    {
                        activity.IsCleared = false;
                        activity.Update();
                        notificationCallback?.Invoke(Get(taskId, DetailFormats.None, framework, mappers), null, EventService.TaskUpdated);
                    }
                }
                catch (Exception ex)
                {
                    ms.AddModelError("TaskId", ex.Message);
                }
            }

            if (ms.Count > 0) throw new ModelStateException("Unable to clear these tasks") { ModelState = ms };

            return true;
        }

        public ActivitySeries Update(ActivitySeries activitySeries, DetailFormats format, bool partial, ActFramework framework, IDictionary<Type, Mapper> mappers, Action<ActivitySeries, ActivitySeries, string> notificationCallback)
        {
            Activity domainActivitySeries =
                framework.Activities.GetActivityList(null,
                    new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.ActivityId),
                        Act.Framework.ComparisonFilterCriteria.Operation.Equals,
                        activitySeries.ID), DateTime.MinValue, DateTime.MaxValue).Cast<Activity>().FirstOrDefault();


            // Returns null when no activity has this ActivityId in any date range.
            if (domainActivitySeries == null) return null;

            //Load Series Specific Properties
            var oldSeries = MapActivitySeries(domainActivitySeries, DetailFormats.None, framework, mappers);
            // These are copied from the stored series so the start and end used below stay at the
            // stored values when the request's RecurSpec has no SeriesStart.
            activitySeries.StartTime = domainActivitySeries.StartTime;
            activitySeries.EndTime = domainActivitySeries.EndTime;

            //Map Updates from Object into Series
            mappers[typeof(ActivitySeries)].MapToWithoutCustomFields<ActivitySeries, BaseFrameworkMutableEntity<Activity>, Activity>(activitySeries,
                new FrameworkEntity<Activity>(domainActivitySeries), @partial: partial, format: format);

            if (activitySeries.RecurSpec != null)
            {
                if (!partial || activitySeries.ChangedProperties.Contains(nameof(ActivitySeries.RecurSpec)))
                {
                    //-- Start -- Bugfix.  Work around framework.  The model binders overwrites unspecified values with the defaults since they're not being passed in.
                    // Need to set unspecified values, back to their original values
                    if (partial)
                    {
                        // On a partial update RecurSpec.Day must be present. Each of DayAsInt,
                        // DayType and Ordinal that is not in its ChangedProperties is reset to the
                        // stored value; Ordinal is taken from RecurModifier.
                        if (!activitySeries.RecurSpec.Day.ChangedProperties.Contains(nameof(RecurDay.DayAsInt)))
                            activitySeries.RecurSpec.Day.DayAsInt = domainActivitySeries.RecurSpec.Day.DayAsInt;

                        if (!activitySeries.RecurSpec.Day.ChangedProperties.Contains(nameof(RecurDay.DayType)))
                            activitySeries.RecurSpec.Day.DayType = domainActivitySeries.RecurSpec.Day.DayType;

                        if (!activitySeries.RecurSpec.Day.ChangedProperties.Contains(nameof(RecurDay.Ordinal)))
                            activitySeries.RecurSpec.Day.Ordinal = domainActivitySeries.RecurModifier;
                    }
                    //-- End --//

                    //Map all properties other than the Day property
                    mappers[typeof(RecurSpec)].MapToWithoutCustomFields<RecurSpec, BaseFrameworkMutableEntity<Activity>, Activity>(
                        activitySeries.RecurSpec,
                        new FrameworkEntity<Activity>(domainActivitySeries), @partial: partial);

                    //Add the day property manually
                    SetRecurSpecDay(activitySeries, domainActivitySeries.RecurSpec);

                    // EntireSeries applies the start, end and recurrence changes to every
                    // occurrence, unlike the ThisEventOnly used for single occurrences.
                    domainActivitySeries.RecurChangeOption = Act.Framework.Activities.RecurringChangeOption.EntireSeries;
                    if (activitySeries.RecurSpec != null)
                    {
                        // A SeriesStart of DateTime.MinValue means unset, and StartTime then holds
                        // the stored start copied in above. EndTime is always start plus Duration:
                        // a start of 09:00 with a Duration of 1:30 gives 10:30.
                        domainActivitySeries.StartTime = activitySeries.RecurSpec.SeriesStart == DateTime.MinValue
                            ? activitySeries.StartTime
                            : activitySeries.RecurSpec.SeriesStart;

                        domainActivitySeries.EndTime = domainActivitySeries.StartTime.Add(activitySeries.Duration);
                    }
                }
            }

            ModelStateDictionary exceptions = new ModelStateDictionary();
            UpdateActivitySubProperties(domainActivitySeries, activitySeries, @partial, framework);
            domainActivitySeries.Update();

            if (exceptions.Count > 0) throw new ModelStateException("Unable to update these tasks") { ModelState = exceptions };

            var updatedSeries = GetSeries(domainActivitySeries.ActivityId, format, framework, mappers);
            notificationCallback?.Invoke(updatedSeries, oldSeries, EventService.ActivitySeriesUpdated);
            return updatedSeries;
        }

        public ActivityOccurrence Update(string id, ActivityOccurrence occurrence, Guid? organizerId, DetailFormats format, bool @partial, ActFramework framework, IDictionary<Type, Mapper> mappers, Action<ActivityOccurrence, ActivityOccurrence, string> notificationCallback)
        {
            var parts = Split(id);
            Activity domainOccurrence = GetActivityDomainEntity(parts.Item1, parts.Item2, framework);
            // Returns null when no occurrence has this id, which the controller answers with 404.
            if (domainOccurrence == null) return null;

            //Load the activity before it gets updated
            var oldOccurrence = MapActivityOccurrence(domainOccurrence, DetailFormats.None, framework, mappers);

            mappers[typeof(ActivityOccurrence)].MapToWithoutCustomFields<ActivityOccurrence, BaseFrameworkMutableEntity<Activity>, Activity>(occurrence,
                new FrameworkEntity<Activity>(domainOccurrence), @partial: partial, format: format);

            // The organizer changes only when organizerId is given and, on a partial update, when
            // OrganizerId is also in ChangedProperties.
            if (organizerId != null)
            {
                if (!partial || occurrence.ChangedProperties.Contains(nameof(ActivityOccurrence.OrganizerId)))
                {
                    domainOccurrence.Organizer = framework.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(organizerId.Value);
                }
            }

            string[] timeProps = new[]
            {
                nameof(ActivityOccurrence.StartTime),
                nameof(ActivityOccurrence.EndTime)
            };

            // RecurChangeOption is set only when the times change. A partial update that names
            // neither time leaves the change option as it was.
            if (!partial || occurrence.ChangedProperties.Intersect(timeProps).Any())
            {
                domainOccurrence.RecurChangeOption = Act.Framework.Activities.RecurringChangeOption.ThisEventOnly;
                domainOccurrence.StartTime = occurrence.StartTime;
                domainOccurrence.EndTime = occurrence.EndTime;
            }

            //Load the descendent properties ...

            ModelStateDictionary exceptions = new ModelStateDictionary();
            SetActivitySubEntities(domainOccurrence, occurrence, framework, @partial);
            UpdateActivitySubProperties(domainOccurrence, occurrence, @partial, framework);
            domainOccurrence.Update();

            if (exceptions.Count > 0) throw new ModelStateException("Unable to update these tasks") { ModelState = exceptions };
            // This is read after Update. When the saved occurrence is marked alarm-cleared, the
            // framework's ClearAlarm is also called.
            if (domainOccurrence.IsAlarmCleared)
            {
                framework.Activities.ClearAlarm(domainOccurrence);
            }

            // The reload uses the id argument, which holds the occurrence's date.
            var o = Get(id, format, framework, mappers);
            notificationCallback?.Invoke(o, oldOccurrence, EventService.TaskUpdated);
            return o;
        }
        
        /// <summary>
        /// Applies changes of the activity type and priority, given either by id or by name.
        /// </summary>
        private void UpdateActivitySubProperties<TModel>(Act.Framework.Activities.IActivity targetActivity, BaseActivity<TModel> sourceActivity, bool partial, ActFramework framework)
        {
            //ActivityTypeName is a better choice.  ActivityTypeId is still used for historical reasons
            if (sourceActivity.ChangedProperties.Contains(nameof(BaseActivity<TModel>.ActivityTypeId)))
            {
                // ActivityTypeId takes precedence. ActivityTypeName is looked at only when the ID
                // was not changed. An ID or name that matches no type is ignored without error.
                var activityType = framework.Activities.GetActivityTypes().ToList().FirstOrDefault(t => t.ActivityTypeId.Equals(sourceActivity.ActivityTypeId));
                if (activityType != null)
                {
                    if (targetActivity.Type.ActivityTypeId != activityType.ActivityTypeId)
                        targetActivity.Type = activityType;
                }
            }
            else if (sourceActivity.ChangedProperties.Contains(nameof(BaseActivity<TModel>.ActivityTypeName)))
            {
                var activityType = framework.Activities.GetActivityTypes()
                    .ToList()
                    .FirstOrDefault(t =>
                        t.Name.Equals(sourceActivity.ActivityTypeName,
                            StringComparison.InvariantCultureIgnoreCase));

                if (activityType != null)
                {
                    if (targetActivity.Type.Name != activityType.Name)
                        targetActivity.Type = activityType;
                }
            }

            if (sourceActivity.ChangedProperties.Contains(nameof(BaseActivity<TModel>.ActivityPriorityId)))
            {
                var activityPriority =
                    framework.Activities.GetActivityPriorities(false)
                             .ToList()
                             .FirstOrDefault(t => t.Id.Equals(sourceActivity.ActivityPriorityId));

                if (activityPriority != null)
                {
                    if (targetActivity.Priority.Id != activityPriority.Id)
                        targetActivity.Priority = activityPriority;
                }
                // Returning here skips the name lookup, so a changed priority ID wins over a
                // changed priority name.
                return;
            }

            if (sourceActivity.ChangedProperties.Contains(nameof(BaseActivity<TModel>.ActivityPriorityName)))
            {
                var activityPriority =
                    framework.Activities.GetActivityPriorities(false)
                             .ToList()
                             .FirstOrDefault(t => t.Name.Equals(sourceActivity.ActivityPriorityName, StringComparison.InvariantCultureIgnoreCase));

                if (activityPriority != null)
                {
                    if (targetActivity.Priority.Name != activityPriority.Name)
                        targetActivity.Priority = activityPriority;
                }
            }
        }

        /// <summary>
        /// Fields and relationships come from the given row. RecurSpec comes from the row's series
        /// source when the row is an instance. Returns null for a null row.
        /// </summary>
        private ActivityOccurrence MapActivityOccurrence(Activity @partial, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            if (@partial == null) return null;

            Activity shared = @partial;
            if (@partial.RecurSourceActivityId != Guid.Empty)
            {
                shared = framework.Activities.GetActivityList(null,
                                                              new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.ActivityId),
                                                                                                   Act.Framework.ComparisonFilterCriteria.Operation.Equals,
                                                                                                   shared.RecurSourceActivityId), DateTime.MinValue,
                                              DateTime.MaxValue)[0];
            }

            Mapper mapper = mappers[typeof(ActivityOccurrence)];
            ActivityOccurrence occurrence = mapper.MapFromWithoutCustomFields<ActivityOccurrence, BaseFrameworkMutableEntity<Activity>, Activity>(
                new FrameworkEntity<Activity>(@partial), format: format);
            
            MapRelationships(@partial, occurrence, mappers);
            occurrence.RecurSpec = mappers[typeof(RecurSpec)].MapFromWithoutCustomFields<RecurSpec, BaseFrameworkMutableEntity<Activity>, Activity>(
                new FrameworkEntity<Activity>(shared));

            return occurrence;
        }

        /// <summary>
        /// Maps the fields, RecurSpec and contacts only; companies, groups and opportunities are
        /// not loaded here.
        /// </summary>
        private ActivitySeries MapActivitySeries(Activity sourceActivity, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            if (sourceActivity == null) return null;

            Mapper mapper = mappers[typeof(ActivitySeries)];
            Mapper specMapper = mappers[typeof(RecurSpec)];
            Mapper companyMapper = mappers[typeof(EmbeddedCompany)];
            Mapper contactMapper = mappers[typeof(models.Activities.EmbededActivityContact)];
            Mapper groupsMapper = mappers[typeof(EmbeddedGroup)];
            Mapper opportunityMapper = mappers[typeof(EmbeddedOpportunity)];

            var source = new FrameworkEntity<Activity>(sourceActivity);
            ActivitySeries series = mapper.MapFromWithoutCustomFields<ActivitySeries, BaseFrameworkMutableEntity<Activity>, Activity>(source, format: format);
            RecurSpec spec = specMapper.MapFromWithoutCustomFields<RecurSpec, BaseFrameworkMutableEntity<Activity>, Activity>(source);

            series.RecurSpec = spec;
            
            series.Contacts = sourceActivity.GetActivityContactsFromDB()
                                       .Cast<ActivityContact>()
                                       .Select(
                                           contact =>
                                               contactMapper.MapFromWithoutCustomFields<models.Activities.EmbededActivityContact,
                                                   BaseFrameworkMutableEntity<ActivityContact>, ActivityContact>(
                                                   new FrameworkEntity<ActivityContact>(contact)))
                                       .ToList();

            return series;
        }
    }
}
