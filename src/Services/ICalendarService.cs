/*
 * Declares the schedule query and the calendar preference calls. The schedule query takes OData
 * options for Schedule items and the SDK mappers. The preference calls read and create-or-modify a
 * user's calendar preferences. Each call takes the ActFramework.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework;
using act.web.api.models.Calendar;
using Microsoft.AspNet.OData.Query;

namespace act.web.api.Services
{
    /// <summary>The user's schedule (activities and histories by day) and calendar preferences.</summary>
    public interface ICalendarService
    {
        IQueryable GetScheduleByRange(ActFramework framework, IDictionary<Type, Act.SDK.Mapping.Mapper> mappers, ODataQueryOptions<Schedule> options);

        CalendarPreferences GetCalendarPreferences(Guid userId, ActFramework framework);

        CalendarPreferences CreateOrModifyCalendarPreferences(CalendarPreferences settings, ActFramework framework);
    }
}
