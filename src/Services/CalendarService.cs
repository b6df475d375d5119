using Act.Framework;
using Act.Framework.ActivityAccessors;
using Act.Framework.Activities;
using Act.Framework.CalendarDelegates;
using Act.Framework.ComponentModel;
using Act.Framework.Histories;
using act.web.api.models.Calendar;
using act.web.api.OData;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using static Act.Framework.ComparisonFilterCriteria;

namespace act.web.api.Services
{
    /// <summary>
    /// Service for fetching/creating/updating/deleting calendar entries.
    /// </summary>
    public class CalendarService : ICalendarService
    {
        /// <summary>
        /// Supplies the preference store for both reading and saving calendar preferences. All
        /// preference keys use the CalendarPreferencePrefix.
        /// </summary>
        private readonly IUserPreferencesService userPreferencesService;

        /// <summary>
        /// Prefix used for user calendar preferences.
        /// </summary>
        private const string CalendarPreferencePrefix = "CALENDARS/PREFERENCES/";

        /// <summary>
        /// Inline function that converts comparison operator names to the corresponding type.
        /// </summary>
        private readonly Func<string, Operation> ComparisonOperator = comparisonOperator => (Operation)Enum.Parse(typeof(Operation), comparisonOperator == "Equal" ? "Equals" : comparisonOperator);

        /// <summary>
        /// Inline function that converts logical operator names to the corresponding type.
        /// </summary>
        private readonly Func<string, FilterClause.LogicalConnector> LogicalOperator = logicalOperator => (FilterClause.LogicalConnector)Enum.Parse(typeof(FilterClause.LogicalConnector), logicalOperator);

        /// <summary>
        /// Inline function that parses a string to <seealso cref="DateTime"/>.
        /// </summary>
        private readonly Func<string, DateTime> DateParse = value => DateTime.Parse(value);

        public CalendarService(IUserPreferencesService preferencesService)
        {
            // initialize the preferences service for the user preferences
            this.userPreferencesService = preferencesService;
        }

        /// <summary>
        /// Returns a queryable collection of <seealso cref="Schedule"/> corresponding to the specified filters contained in the <seealso cref="ODataQueryOptions{Schedule}"/>.
        /// </summary>
        public IQueryable GetScheduleByRange(ActFramework framework, IDictionary<Type, Act.SDK.Mapping.Mapper> mappers, ODataQueryOptions<Schedule> options)
        {
            // fetch the and filter parameters that were specified
            var codeVisitor = new QueryNodeActVisitor<Microsoft.OData.UriParser.QueryNode>();
            // When there are no options or no $filter, the visitor collects no parameters. Both
            // fetches then fall back to today through the end of the current month. A FilterClause
            // is assumed to always carry an Expression.
            options?.Filter?.FilterClause?.Expression.Accept(codeVisitor);

            // get the current user
            var currentUser = framework.CalendarDelegates.UserAsDelegationGrantor();

            // fetch and sort all activities and history entries into a single collection
            var items = GetActivities(codeVisitor.FilterParameters, currentUser, framework)
                .Concat(GetHistories(codeVisitor.FilterParameters, currentUser, framework))
                .OrderBy(d => d.StartTime);

            // aggregate all the items, divided by days, into a single schedule list
            var schedule = new List<Schedule>();
            Schedule currentDay = null;
            var currentDate = DateTime.MinValue;
            foreach (var item in items)
            {
                // The start time is round-tripped through the current culture's short date string
                // to drop the time of day. Grouping therefore depends on that format parsing back
                // under the same culture.
                var date = DateTime.Parse(item.StartTime.ToShortDateString());
                // Items are sorted by StartTime, so the date never goes backwards. A new day
                // starts only when it advances, and days with no items get no entry. The null
                // check makes sure the first item opens a day.
                if (currentDay == null || currentDate < date)
                {
                    currentDate = date;
                    currentDay = new Schedule
                    {
                        Date = currentDate.ToShortDateString(),
                        Items = new List<ScheduledItems>()
                    };
                    schedule.Add(currentDay);
                }

                // Only Activity and History have their own counters. Total below counts every item
                // whatever its type.
                switch (item.RecordType)
                {
                    case CalendarRecordTypes.Activity:
                        currentDay.TotalActivities++;
                        break;
                    case CalendarRecordTypes.History:
                        currentDay.TotalHistories++;
                        break;
                }
                currentDay.Total++;
                currentDay.Items.Add(item);
            }

            // Query options run against the grouped days, not the individual items, so $top or
            // $skip count days. The raw $filter was already used above to pick the date range.
            // Stable ordering is off, so the days keep their date order rather than sort by their text.
            return options == null ?
                schedule.AsQueryable() :
                options.ApplyTo(schedule.AsQueryable(), new ODataQuerySettings { EnsureStableOrdering = false });
        }

        /// <summary>
        /// Returns the calendar preferences belonging to the user with the specified id.
        /// </summary>
        public CalendarPreferences GetCalendarPreferences(Guid userId, ActFramework framework)
        {
            // The cast assumes the service returns an IQueryable of Preference and throws
            // InvalidCastException otherwise.
            var preferences = (IQueryable<models.Users.Preference>)userPreferencesService.GetAllPreferences(userId, framework, null);

            // A missing preference yields the default value of its type, so string entries are
            // null and DayOfWeek, int, DateTime or bool entries take their defaults.
            return new CalendarPreferences
            {
                FirsDayOfWorkWeek = GetPreferenceTypedValue<DayOfWeek>(preferences, $"{CalendarPreferencePrefix}FIRSTDAYOFWORKWEEK"),
                NumberOfWorkWeekDays = GetPreferenceTypedValue<int>(preferences, $"{CalendarPreferencePrefix}WORKWEEKDAYCOUNT"),
                StartTime = GetPreferenceTypedValue<DateTime>(preferences, $"{CalendarPreferencePrefix}STARTTIME"),
                EndTme = GetPreferenceTypedValue<DateTime>(preferences, $"{CalendarPreferencePrefix}ENDTIME"),
                DailyCalendarIncrement = GetPreferenceTypedValue<int>(preferences, $"{CalendarPreferencePrefix}DAILYINCREMENT"),
                WorkWeekCalendarIncrement = GetPreferenceTypedValue<int>(preferences, $"{CalendarPreferencePrefix}WORKWEEKINCREMENT"),
                FirsDayOfWeek = GetPreferenceTypedValue<DayOfWeek>(preferences, $"{CalendarPreferencePrefix}FIRSTDAYOFWEEK"),
                FirstWeekOfYearMonth = GetPreferenceTypedValue<int>(preferences, $"{CalendarPreferencePrefix}FIRSTWEEKOFYEARMONTH"),
                FirstWeekOfYearDay = GetPreferenceTypedValue<int>(preferences, $"{CalendarPreferencePrefix}FIRSTWEEKOFYEARDAY"),
                CalendarShowOn = GetPreferenceTypedValue<string>(preferences, $"{CalendarPreferencePrefix}SHOWON"),
                EnablePopupsFor = GetPreferenceTypedValue<string>(preferences, $"{CalendarPreferencePrefix}ENABLEPOPUPS"),
                ActivityDurationBanner = GetPreferenceTypedValue<int>(preferences, $"{CalendarPreferencePrefix}ACTIVITYDURATIONBANNER"),
                DisplayEvents = GetPreferenceTypedValue<bool>(preferences, $"{CalendarPreferencePrefix}DISPLAYEVENTS"),
            };
        }

        /// <summary>
        /// Updates existing calendar preferences for the currently authenticated user, creates them, if inexistent.
        /// </summary>
        public CalendarPreferences CreateOrModifyCalendarPreferences(CalendarPreferences settings, ActFramework framework)
        {
            // convert the settings to a list of user's preferences
            var preferences = ConvertCalendarPreferencesToPreferenceList(settings);

            // create or modify these preferences, one by one
            foreach (var preference in preferences)
                userPreferencesService.CreateOrModifyPreference(preference, true, framework);

            // The input object is returned as sent, not re-read from storage.
            return settings;
        }

        /// <summary>
        /// Converts calendar preferences to a list of user's preferences.
        /// </summary>
        private List<models.Users.Preference> ConvertCalendarPreferencesToPreferenceList(CalendarPreferences settings)
        {
            // These names must match the keys read in GetCalendarPreferences, or saved values will
            // not be found.
            return new List<models.Users.Preference>
            {
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}FIRSTDAYOFWORKWEEK",
                    Value = settings.FirsDayOfWorkWeek
                },
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}WORKWEEKDAYCOUNT",
                    Value = settings.NumberOfWorkWeekDays
                },
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}STARTTIME",
                    Value = settings.StartTime
                },
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}ENDTIME",
                    Value = settings.EndTme
                },
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}DAILYINCREMENT",
                    Value = settings.DailyCalendarIncrement
                },
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}WORKWEEKINCREMENT",
                    Value = settings.WorkWeekCalendarIncrement
                },
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}FIRSTDAYOFWEEK",
                    Value = settings.FirsDayOfWeek
                },
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}FIRSTWEEKOFYEARMONTH",
                    Value = settings.FirstWeekOfYearMonth
                },
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}FIRSTWEEKOFYEARDAY",
                    Value = settings.FirstWeekOfYearDay
                },
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}SHOWON",
                    Value = settings.CalendarShowOn
                },
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}ENABLEPOPUPS",
                    Value = settings.EnablePopupsFor
                },
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}ACTIVITYDURATIONBANNER",
                    Value = settings.ActivityDurationBanner
                },
                new models.Users.Preference
                {
                    Name = $"{CalendarPreferencePrefix}DISPLAYEVENTS",
                    Value = settings.DisplayEvents
                },
            };
        }

        /// <summary>
        /// Fetches the <see cref="models.Users.Preference.Value"/> for the preference with the specified name.
        /// </summary>
        private T GetPreferenceTypedValue<T>(IQueryable<models.Users.Preference> preferences, string name)
        {
            // If names are duplicated, the first match wins. A missing name gives a null value.
            var value = preferences.FirstOrDefault(x => x.Name == name)?.Value;
            if (value == null)
                return default(T);
            try
            {
                // Enums are parsed from their string form, so both names and numeric strings are
                // accepted. Other types go through Convert.ChangeType, which uses the current
                // culture.
                return typeof(T).IsEnum ?
                    (T)Enum.Parse(typeof(T), value.ToString()) :
                    (T)System.Convert.ChangeType(value, typeof(T));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the last day of the month for the date specified.
        /// </summary>
        private DateTime EndOfMonth(DateTime date)
        {
            // Steps back to day 1 before adding a month, so AddMonths never clamps a late day. For
            // the 15th of a 30-day month: go back to the 1st, forward to the 1st of the next
            // month, then back one day to the 30th. The time of day is kept.
            var firstDayOfTheMonth = date.AddDays(1 - date.Day);
            firstDayOfTheMonth = firstDayOfTheMonth.AddMonths(1);

            return firstDayOfTheMonth.AddDays(-1);
        }

        /// <summary>
        /// Returns the activities corresponding to the filter specified.
        /// </summary>
        private IEnumerable<ScheduledItems> GetActivities(IEnumerable<QueryFilterParam> filters, ActivityAccessor currentUser, ActFramework framework)
        {
            // This is an iterator, so the parsing and the SDK call run only when the result is
            // enumerated. Only StartTime filters count, and their operators are ignored here. They
            // are sorted so the earlier date is the start whatever the order in the query. Any
            // beyond two are ignored. Values are parsed with the current culture.
            var dates = filters.Where(st => string.Equals(st.Name, "StartTime", StringComparison.CurrentCultureIgnoreCase))
                .Select(s => DateParse(s.Value))
                .OrderBy(o => o)
                .ToArray();
            // With no StartTime filter, the range starts today at midnight.
            var firstDate = dates.Any() ? dates[0] : DateTime.Now.Date;
            // With a single date, the range ends on the last day of that month, at the same time
            // of day as firstDate.
            var lastDate = dates.Count() > 1 ? dates[1] : EndOfMonth(firstDate);

            // No extra criteria are passed, and only the current user's calendar is queried.
            var enumerable = framework.Activities.GetActivitiesForCalendar(new IActivityFilterCriteria[] { },
                new ActivityAccessor[] { currentUser }, false, firstDate, lastDate);
            // Duration is in fractional minutes and is negative if EndTime precedes StartTime.
            foreach (var item in enumerable)
                yield return new ScheduledItems
                {
                    Id = item.ActivityId,
                    StartTime = item.StartTime,
                    EndTime = item.EndTime,
                    RecordType = CalendarRecordTypes.Activity,
                    Title = item.Regarding,
                    Duration = item.EndTime.Subtract(item.StartTime).TotalMinutes,
                    DurationDisplay = item.Duration,
                    IsPrivate = item.IsPrivate,
                    Details = item.Details
                };
        }

        /// <summary>
        /// Returns the histories corresponding to the filter specified.
        /// </summary>
        private IEnumerable<ScheduledItems> GetHistories(IEnumerable<QueryFilterParam> filters, ActivityAccessor currentUser, ActFramework framework)
        {
            // The filters are ordered by their parsed date but keep their own operators and
            // connectors.
            var activityFilters = filters.Where(st =>
                    string.Equals(st.Name, "StartTime", StringComparison.CurrentCultureIgnoreCase))
                .OrderBy(o => DateParse(o.Value)).ToArray();

            // generate default start/end date filters if missing
            var dateFilter = !activityFilters.Any() ? new QueryFilterParam
            {
                Name = "StartTime",
                ComparisonOperator = Operation.GreaterThanOrEqual.ToString(),
                Value = DateTime.Now.Date.ToString(CultureInfo.CurrentCulture)
            } : activityFilters[0];
            // With zero or one filter, the end bound defaults to the end of that month with "And".
            // Otherwise the second filter's LogicalOperator is used and must name a
            // LogicalConnector member, or Enum.Parse throws. The default values are formatted and
            // parsed back in the current culture.
            var endDateFilter = activityFilters.Length <= 1 ? new QueryFilterParam
            {
                Name = "StartTime",
                ComparisonOperator = Operation.SmallerThanOrEqual.ToString(),
                Value = EndOfMonth(DateParse(dateFilter.Value)).Date.AddDays(1).AddSeconds(-1).ToString(CultureInfo.CurrentCulture),
                LogicalOperator = FilterClause.LogicalConnector.And.ToString()
            } : activityFilters[1];

            // Histories whose HistoryTypeId is -1 are left out.
            var notEqualsCriteria = new ComparisonFilterCriteria(framework.Histories.GetFieldDescriptor("HistoryTypeId"),
                Operation.NotEquals, -1);
            var startTimeFieldDescriptor = framework.Histories.GetFieldDescriptor("StartTime");
            // Only "Equal" is renamed to "Equals". Every other operator name must match an
            // Operation member exactly, or Enum.Parse throws.
            var startDateCriteria = new ComparisonFilterCriteria(startTimeFieldDescriptor,
                ComparisonOperator(dateFilter.ComparisonOperator), DateParse(dateFilter.Value));
            var endDateCriteria = new ComparisonFilterCriteria(startTimeFieldDescriptor,
                ComparisonOperator(endDateFilter.ComparisonOperator), DateParse(endDateFilter.Value));

            var filterCriteria = new IFilterCriteria[]
            {
                notEqualsCriteria,
                new FilterClause(new IFilterCriteria[]{startDateCriteria, endDateCriteria}, LogicalOperator(endDateFilter.LogicalOperator))
            };

            // This sort is redundant for the caller, which re-sorts the merged list by StartTime.
            var sortCriteria = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), ListSortDirection.Ascending) };

            // retrieve the actual histories
            var histories = framework.Histories.GetHistories(sortCriteria, filterCriteria).Cast<History>();

            foreach (var history in histories)
                yield return new ScheduledItems
                {
                    Id = history.ID,
                    StartTime = history.StartTime,
                    EndTime = history.EndTime,
                    RecordType = CalendarRecordTypes.History,
                    Title = history.Regarding,
                    Duration = history.EndTime.Subtract(history.StartTime).TotalMinutes,
                    DurationDisplay = history.Duration,
                    IsPrivate = history.IsPrivate,
                    Details = history.Details
                };
        }
    }
}
