/*
 * Checks the calendar route, which groups tasks and histories by day, and the calendar preferences
 * round trip. The first test places four tasks and one history at fixed times in 2029. It then
 * reads back a two-day range and a whole month capped by $top. The second test saves preferences
 * with POST, then replaces them with PUT, and reads them back after each step.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class CalendarTests : IClassFixture<Site>
    {
        readonly Site site;

        public CalendarTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void TheCalendarGroupsActivitiesAndHistoriesOfTheRangeByDay()
        {
            var contact = site.NewContact();
            var day = new DateTime(2029, 9, 4, 9, 0, 0, DateTimeKind.Utc);
            // Tasks start at 09:00 and 12:00 on the 4th, 09:00 on the 5th and 09:00 on the 12th.
            // Only the first three fall in the two-day filter below.
            foreach (var start in new[] { day, day.AddHours(3), day.AddDays(1), day.AddDays(8) })
                Assert.Equal(HttpStatusCode.Created, site.Send("POST", "api/tasks", new { Subject = "Calendar " + start, StartTime = start, EndTime = start.AddHours(1), Contacts = new[] { new { ID = contact } } }).StatusCode);
            // The history sits at 14:00 on the 4th. This route answers 200 rather than 201.
            Assert.Equal(HttpStatusCode.OK, site.Send("POST", "api/history-sync", new { Regarding = "Calendar history", HistoryTypeID = 1, CreateUserID = site.Framework.CurrentUser.ID, StartTime = day.AddHours(5), EndTime = day.AddHours(6), Contacts = new[] { new { ID = contact } } }).StatusCode);

            var calendar = Read(site.Send("GET", "api/calendar?$filter=StartTime ge 2029-09-04T00:00:00Z and StartTime le 2029-09-05T23:59:59Z"));

            // The 4th has two tasks plus one history, giving 3; the 5th has one task.
            Assert.Equal(new[] { 3, 1 }, calendar.Select(d => (int)d["total"]));
            Assert.Equal(new[] { 2, 1 }, calendar.Select(d => (int)d["totalActivities"]));
            Assert.Equal(1, (int)calendar[0]["totalHistories"]);
            Assert.Equal("Calendar history", (string)calendar[0]["items"].Last()["title"]);
            var firstDays = Read(site.Send("GET", "api/calendar?$filter=StartTime ge 2029-09-01T00:00:00Z and StartTime le 2029-09-30T23:59:59Z&$top=2"));
            // Across all of September, $top=2 yields the days 4 and 5. So $top counts days, not
            // items: the 4th alone holds three items.
            Assert.Equal(new[] { 4, 5 }, firstDays.Select(d => DateTime.Parse((string)d["date"]).Day));
        }

        [Fact]
        public void PreferencesAreSavedByPostAndPutAndReadBack()
        {
            Assert.Equal(HttpStatusCode.OK, site.Send("GET", "api/calendar/preferences").StatusCode);
            // FirsDayOfWeek is spelt as the API's field is spelt.
            Assert.Equal(HttpStatusCode.OK, site.Send("POST", "api/calendar/preferences", new { FirsDayOfWeek = "Monday", NumberOfWorkWeekDays = 5, DailyCalendarIncrement = 15, CalendarShowOn = "Day" }).StatusCode);
            Assert.Equal(15, (int)Read(site.Send("GET", "api/calendar/preferences"))["dailyCalendarIncrement"]);

            Assert.Equal(HttpStatusCode.OK, site.Send("PUT", "api/calendar/preferences", new { FirsDayOfWeek = "Sunday", NumberOfWorkWeekDays = 4, DailyCalendarIncrement = 30, CalendarShowOn = "Week" }).StatusCode);
            var preferences = Read(site.Send("GET", "api/calendar/preferences"));
            // The day of week reads back as a number, with Sunday as 0, while CalendarShowOn reads
            // back as its name.
            Assert.Equal(new object[] { 0, 4, 30, "Week" }, new object[] { (int)preferences["firsDayOfWeek"], (int)preferences["numberOfWorkWeekDays"], (int)preferences["dailyCalendarIncrement"], (string)preferences["calendarShowOn"] });
        }
    }
}
