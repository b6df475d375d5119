/*
 * Exercises the task, series, calendar and association routes of one shared site, checking status
 * codes and what is read back. PostTask is the common way in: it builds a task body, posts it and
 * checks the Created status and Location header. Ids turns a list reply into its ids, and
 * Eventually polls a route until queued background work has shown. Every test places its tasks in
 * a month no other test in the class uses, so the date-filtered lists and calendar reads see only
 * that test's tasks.
 */
using System;
using System.Linq;
using System.Net;
using act.web.api.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class TasksTests : IClassFixture<Site>
    {
        readonly Site site;

        public TasksTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// The params contacts default to one new contact when none are passed; tests pass them by
        /// name as contacts:.
        /// </summary>
        JObject PostTask(DateTime start, string type = "Meeting", object extra = null, string uri = "api/tasks", params Guid[] contacts)
        {
            var body = JObject.FromObject(new
            {
                Subject = Unique("Task"),
                StartTime = start,
                EndTime = start.AddHours(1),
                ActivityTypeName = type,
                ActivityPriorityName = "High",
                Contacts = (contacts.Any() ? contacts : new[] { site.NewContact() }).Select(c => new { ID = c }).ToArray()
            });
            // Merge adds the extra properties to the body; with default settings a property
            // already present is replaced, and arrays present in both are concatenated.
            if (extra != null)
                body.Merge(JObject.FromObject(extra));
            var response = site.Send("POST", uri, body);
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            var task = (JObject)Read(response);
            // The Location is checked against api/tasks even when the task was posted through
            // another route, such as the organizer one.
            Assert.Equal("/api/tasks/" + (string)task["id"], response.Headers.Location.AbsolutePath);
            return task;
        }

        static string[] Ids(JToken list) => list.Select(t => (string)t["id"]).ToArray();

        [Fact]
        public void ATaskPostedWithTypePriorityTimeAndContactsComesBackWithThemInTheCalendarAndUnderEachContact()
        {
            var contacts = new[] { site.NewContact(), site.NewContact() };
            var start = new DateTime(2027, 3, 10, 9, 0, 0, DateTimeKind.Utc);
            var id = (string)PostTask(start, contacts: contacts)["id"];

            var task = site.Get("api/tasks/" + id);
            Assert.Equal("Meeting", (string)task["activityTypeName"]);
            Assert.Equal("High", (string)task["activityPriorityName"]);
            // The read-back time may come with an offset, so it is turned to UTC before comparing
            // with the UTC start.
            Assert.Equal(start, ((DateTime)task["startTime"]).ToUniversalTime());
            // Both sides are sorted so only the set of contacts matters, not their order.
            Assert.Equal(contacts.OrderBy(c => c), task["contacts"].Select(c => (Guid)c["id"]).OrderBy(c => c));
            foreach (var contact in contacts)
                Assert.Contains(id, Ids(site.Get($"api/contacts/{contact}/associated-tasks")));

            var calendar = site.Get("api/calendar?$filter=StartTime ge 2027-03-10T00:00:00Z and StartTime le 2027-03-11T00:00:00Z");
            // The window covers one day, so the calendar must return a single day entry whose
            // items include this task by title and id.
            var day = Assert.Single(calendar);
            Assert.Contains(day["items"], i => (string)i["title"] == (string)task["subject"] && (string)i["id"] == id);
        }

        [Fact]
        public void TasksAreListedByDateTypeAndClearedSortedAndPaged()
        {
            var calls = new[] { 1, 2, 3 }.Select(d => (string)PostTask(new DateTime(2028, 2, d, 9, 0, 0, DateTimeKind.Utc), "Call")["id"]).ToArray();
            var meeting = (string)PostTask(new DateTime(2028, 2, 4, 9, 0, 0, DateTimeKind.Utc))["id"];
            // Clearing the first call keeps it out of only those lists that filter on IsCleared.
            Assert.Equal(HttpStatusCode.NoContent, site.Send("PUT", $"api/tasks/{calls[0]}/clear", new { }).StatusCode);

            var range = "StartTime ge 2028-02-01T00:00:00Z and StartTime lt 2028-03-01T00:00:00Z";
            // Type id 1 is Call, as the replace test also shows; with the cleared call and the
            // meeting filtered out, descending order gives the third call then the second.
            Assert.Equal(new[] { calls[2], calls[1] }, Ids(site.Get($"api/tasks?$filter={range} and ActivityTypeId eq 1 and IsCleared eq false&$orderby=StartTime desc")));
            // Without a type or cleared filter all four tasks of the month are listed in ascending
            // order: first call, second, third, meeting. Skipping one and taking one gives the
            // second call, so cleared tasks still appear here.
            Assert.Equal(new[] { calls[1] }, Ids(site.Get($"api/tasks?$filter={range}&$orderby=StartTime&$skip=1&$top=1")));
            // The window runs from the start of day two to 23:00 on day three, so only the second
            // and third calls fall inside it.
            Assert.Equal(new[] { calls[1], calls[2] }, Ids(site.Get("api/tasks?$filter=StartTime ge 2028-02-02T00:00:00Z and StartTime le 2028-02-03T23:00:00Z and Subject ne 'x'&$orderby=StartTime")));
            // The ids are passed comma-separated in the query, and the reply is compared in sorted
            // order.
            Assert.Equal(new[] { meeting, calls[1] }.OrderBy(i => i), Ids(site.Get($"api/tasks-lists?taskIds={meeting},{calls[1]}")).OrderBy(i => i));
        }

        [Fact]
        public void ATaskIsReplacedPatchedAndDeletedAndATaskIsPostedForAnotherOrganizer()
        {
            var task = PostTask(new DateTime(2028, 3, 1, 9, 0, 0, DateTimeKind.Utc));
            var id = (string)task["id"];

            // The whole object returned by the POST is sent again with a new subject and type id
            // 1, which reads back as Call.
            task["subject"] = "Replaced " + id;
            task["activityTypeId"] = 1;
            Assert.Equal(HttpStatusCode.OK, site.Send("PUT", "api/tasks/" + id, task).StatusCode);
            // PATCH sets only the given fields, naming the priority by name; the subject and type
            // set by the PUT must survive it.
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", "api/tasks/" + id, new { Details = "patched", ActivityPriorityName = "Low" }).StatusCode);
            var changed = site.Get("api/tasks/" + id);
            Assert.Equal(new[] { "Replaced " + id, "Call", "patched", "Low" }, new[] { (string)changed["subject"], (string)changed["activityTypeName"], (string)changed["details"], (string)changed["activityPriorityName"] });

            var other = (string)PostTask(new DateTime(2028, 3, 2, 9, 0, 0, DateTimeKind.Utc), uri: $"api/organizers/{Jane}/tasks")["id"];
            // Posting under an organizer route makes that user the task's organizer.
            Assert.Equal(Jane, (Guid)site.Get("api/tasks/" + other)["organizerId"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", "api/tasks/" + id).StatusCode);
            // The collection DELETE takes the ids in its body.
            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", "api/tasks", new { Tasks = new[] { other } }).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", "api/tasks/" + id).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", "api/tasks/" + other).StatusCode);
        }

        [Fact]
        public void TasksOfACompanyAndOfAnOpportunityAreListedUnderThem()
        {
            // The company and opportunity are made through the framework directly, then linked by
            // passing their ids as extra fields on the task.
            var company = site.Framework.Companies.CreateCompany();
            company.Name = Unique("Company");
            company.Update();
            var opportunity = site.Framework.Opportunities.CreateOpportunity();
            opportunity.Name = Unique("Opportunity");
            opportunity.Update();
            var id = (string)PostTask(new DateTime(2028, 4, 1, 9, 0, 0, DateTimeKind.Utc), extra: new
            {
                Companies = new[] { new { ID = company.ID } },
                Opportunities = new[] { new { ID = opportunity.ID } }
            })["id"];

            Assert.Equal(new[] { id }, Ids(site.Get($"api/companies/{company.ID}/associated-tasks?showFor=Company")));
            Assert.Equal(new[] { id }, Ids(site.Get($"api/opportunities/{opportunity.ID}/associated-tasks")));
        }

        [Fact]
        public void ClearingWritesTheAskedHistoryAndUnclearingAndClearingAlarmsWork()
        {
            var id = (string)PostTask(new DateTime(2028, 5, 3, 9, 0, 0, DateTimeKind.Utc), extra: new { IsAlarmed = true, LeadMinutes = 15 })["id"];
            var other = (string)PostTask(new DateTime(2028, 5, 4, 9, 0, 0, DateTimeKind.Utc))["id"];
            var subject = Unique("Held");

            Assert.Equal(HttpStatusCode.NoContent, site.Send("PUT", $"api/tasks/{id}/clear", new
            {
                Result = "Completed",
                History = new { Subject = subject, StartTime = new DateTime(2028, 5, 3, 9, 0, 0, DateTimeKind.Utc), EndTime = new DateTime(2028, 5, 3, 10, 0, 0, DateTimeKind.Utc) }
            }).StatusCode);
            Assert.True((bool)site.Get("api/tasks/" + id)["isCleared"]);
            var day = site.Get("api/calendar?$filter=StartTime ge 2028-05-03T00:00:00Z and StartTime lt 2028-05-04T00:00:00Z").Single();
            // The history written by clearing shows in the calendar with the asked subject and a
            // record type different from the task's own entry on the same day.
            Assert.Contains(day["items"], i => (string)i["title"] == subject && (string)i["recordType"] != (string)day["items"].First(t => (string)t["id"] == id)["recordType"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", $"api/tasks/{id}/clear").StatusCode);
            Assert.False((bool)site.Get("api/tasks/" + id)["isCleared"]);
            // The batch clear is given both ids, including one that was just uncleared; the checks
            // after it and after the batch unclear read the second task.
            Assert.Equal(HttpStatusCode.NoContent, site.Send("PUT", "api/tasks/clear", new { Tasks = new[] { id, other } }).StatusCode);
            Assert.True((bool)site.Get("api/tasks/" + other)["isCleared"]);
            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", "api/tasks/clear", new { Tasks = new[] { id, other } }).StatusCode);
            Assert.False((bool)site.Get("api/tasks/" + other)["isCleared"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Send("PUT", $"api/tasks/{id}/clear-alarms").StatusCode);
            // The cleared alarm is read through ActivityService directly, taking the first result
            // it returns for the task's id.
            Assert.True(ActivityService.Find(Guid.Parse(id), DateTime.MinValue, site.Framework)[0].IsAlarmCleared);
        }

        [Fact]
        public void TasksAreDuplicatedOneOrMany()
        {
            var first = PostTask(new DateTime(2028, 6, 1, 9, 0, 0, DateTimeKind.Utc));
            var second = PostTask(new DateTime(2028, 6, 2, 9, 0, 0, DateTimeKind.Utc));

            // The single duplicate route still answers with a list, here holding exactly one copy
            // with a new id and the same subject.
            var copy = Read(site.Send("PUT", $"api/tasks/{first["id"]}/duplicate")).Single();
            Assert.NotEqual((string)first["id"], (string)copy["id"]);
            Assert.Equal((string)first["subject"], (string)site.Get("api/tasks/" + copy["id"])["subject"]);

            var copies = Read(site.Send("PUT", "api/tasks/duplicate", new { Tasks = new[] { first["id"], second["id"] } }));
            // The copies' subjects are compared sorted against the originals' subjects, so the
            // reply order does not matter.
            Assert.Equal(new[] { first["subject"], second["subject"] }.Select(s => (string)s).OrderBy(s => s), copies.Select(c => (string)c["subject"]).OrderBy(s => s));
            Assert.DoesNotContain((string)second["id"], Ids(copies));
        }

        [Fact]
        public void AContactIsAddedToATaskAndRemoved()
        {
            var id = (string)PostTask(new DateTime(2028, 7, 1, 9, 0, 0, DateTimeKind.Utc))["id"];
            var contact = site.NewContact();

            // Adding a contact to a task answers with that contact, whose id must equal the one
            // given.
            Assert.Equal(contact, (Guid)Read(site.Send("PUT", $"api/contacts/{contact}/associated-tasks/{id}"))["id"]);
            Assert.Contains(id, Ids(site.Get($"api/contacts/{contact}/associated-tasks")));
            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", $"api/contacts/{contact}/associated-tasks/{id}").StatusCode);
            Assert.DoesNotContain(contact, site.Get("api/tasks/" + id)["contacts"].Select(c => (Guid)c["id"]));
        }

        [Fact]
        public void TheOrganizerOfATaskIsReassigned()
        {
            var id = (string)PostTask(new DateTime(2028, 8, 1, 9, 0, 0, DateTimeKind.Utc))["id"];

            Assert.Equal(HttpStatusCode.NoContent, site.Send("PUT", $"api/organizers/{Jane}/tasks/{id}").StatusCode);
            Assert.Equal(Jane, (Guid)site.Get("api/tasks/" + id)["organizerId"]);
        }

        [Fact]
        public void AWeeklySeriesOfThreeShowsThreeOccurrencesAndIsChangedAndDeleted()
        {
            var start = new DateTime(2029, 1, 3, 9, 0, 0, DateTimeKind.Utc);
            var contact = site.NewContact();
            var response = site.Send("POST", "api/recurring-tasks", new
            {
                Subject = Unique("Weekly"),
                StartTime = start,
                EndTime = start.AddHours(1),
                ActivityTypeName = "Call",
                Contacts = new[] { new { ID = contact } },
                RecurSpec = new { SeriesStart = start, SeriesEnd = start.AddDays(14).AddHours(1), Frequency = 1, RecurType = "Weekly", Day = new { DaysOfWeek = new[] { "Monday" } } }
            });
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            var id = (string)Read(response)["id"];

            var occurrences = site.Get($"api/contacts/{contact}/associated-tasks?$orderby=StartTime");
            // The series ends one hour after start plus 14 days, so occurrences at start, start
            // plus 7 days and start plus 14 days, the last ending exactly at SeriesEnd, are the
            // three expected, ordered by StartTime.
            Assert.Equal(new[] { start, start.AddDays(7), start.AddDays(14) }, occurrences.Select(o => ((DateTime)o["startTime"]).ToUniversalTime()));
            // Each occurrence points back to the series through recurSourceActivityId.
            Assert.All(occurrences, o => Assert.Equal(id, (string)o["recurSourceActivityId"]));
            Assert.Contains(id, Ids(site.Get("api/recurring-tasks")));

            // The series read back is changed and sent whole with PUT, then patched with only
            // Details and its own ID.
            var series = (JObject)site.Get("api/recurring-tasks/" + id);
            series["location"] = "Room 1";
            Assert.Equal(HttpStatusCode.OK, site.Send("PUT", "api/recurring-tasks/" + id, series).StatusCode);
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", "api/recurring-tasks/" + id, new { ID = id, Details = "agenda" }).StatusCode);
            var changed = site.Get("api/recurring-tasks/" + id);
            Assert.Equal(new[] { "Room 1", "agenda" }, new[] { (string)changed["location"], (string)changed["details"] });

            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", "api/recurring-tasks/" + id).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", "api/recurring-tasks/" + id).StatusCode);
            // Deleting the series also removes its occurrences from the contact's list.
            Assert.Empty(site.Get($"api/contacts/{contact}/associated-tasks"));
        }

        [Fact]
        public void RecurringTasksByRestrictionAndThePrioritiesAreListed()
        {
            var id = (string)PostTask(new DateTime(2029, 2, 1, 9, 0, 0, DateTimeKind.Utc))["id"];

            // The plain, non-recurring task posted above must still be listed among the ongoing
            // pending tasks.
            Assert.Contains(id, Ids(site.Get("api/recurring-tasks/OngoingPendingTasks")));
            // The priorities must be exactly these three names in this order.
            Assert.Equal(new[] { "Low", "Medium", "High" }, site.Get("api/tasks/priorities").Select(p => (string)p["name"]));
        }

        /// <summary>Waits for the host's queued work to show its result.</summary>
        JToken Eventually(string uri, Func<JToken, bool> done)
        {
            // Up to 100 reads with a 100 ms sleep after each miss, so roughly ten seconds plus
            // request time before giving up; the sleep sits in the loop increment and so does not
            // run after a success.
            for (var tries = 0; tries < 100; tries++, System.Threading.Thread.Sleep(100))
            {
                var result = site.Get(uri);
                if (done(result))
                    return result;
            }
            // The exception carries the route that never met its condition.
            throw new TimeoutException(uri);
        }

        [Fact]
        public void TasksAndSeriesWithNewContactsAreSavedByTheHostsBackgroundWork()
        {
            var contact = site.NewContact();
            var start = new DateTime(2029, 5, 2, 9, 0, 0, DateTimeKind.Utc);
            var subject = Unique("Synced");
            // This route answers OK rather than Created and saves in the background, so the task
            // is found by polling the contact's list.
            Assert.Equal(HttpStatusCode.OK, site.Send("POST", "api/tasks-with-contacts", new
            {
                Subject = subject, StartTime = start, EndTime = start.AddHours(1), ActivityTypeName = "Call",
                Contacts = new[] { new { ID = contact } },
                NewContacts = new[] { new { FullName = Unique("New"), IsInvited = true } }
            }).StatusCode);
            var task = Eventually($"api/contacts/{contact}/associated-tasks", l => l.Any())[0];
            Assert.Equal(subject, (string)task["subject"]);
            // The existing contact plus the one made from NewContacts gives two.
            Assert.Equal(2, task["contacts"].Count());

            var id = (string)task["id"];
            // The PATCH repeats both current contacts and adds one new one, so three are expected
            // once the location change shows.
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", "api/tasks-with-contacts/" + id, new { ID = id, Location = "Room 2", Contacts = task["contacts"].Select(c => new { ID = (Guid)c["id"] }), NewContacts = new[] { new { FullName = Unique("Later") } } }).StatusCode);
            Assert.Equal(3, Eventually("api/tasks/" + id, t => (string)t["location"] == "Room 2")["contacts"].Count());

            var other = site.NewContact();
            Assert.Equal(HttpStatusCode.OK, site.Send("POST", "api/recurring-tasks-with-contacts", new
            {
                Subject = Unique("Series"), StartTime = start, EndTime = start.AddHours(1), ActivityTypeName = "Call",
                Contacts = new[] { new { ID = other } },
                NewContacts = new[] { new { FullName = Unique("Guest") } },
                RecurSpec = new { SeriesStart = start, SeriesEnd = start.AddDays(7).AddHours(1), Frequency = 1, RecurType = "Weekly", Day = new { DaysOfWeek = new[] { "Wednesday" } } }
            }).StatusCode);
            // A weekly series ending one hour after start plus 7 days has two occurrences; the
            // series id is read from the first occurrence's recurSourceActivityId.
            var series = (string)Eventually($"api/contacts/{other}/associated-tasks", l => l.Count() == 2)[0]["recurSourceActivityId"];
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", "api/recurring-tasks-with-contacts/" + series, new { ID = series, Details = "agenda" }).StatusCode);
            // Nothing further is checked here; the call throws on timeout if the patched details
            // never show.
            Eventually("api/recurring-tasks/" + series, s => (string)s["details"] == "agenda");
        }

        [Fact]
        public void UnknownTasksAndSeriesGiveNotFoundAndBadIdsOrBodiesBadRequest()
        {
            var unknown = Guid.NewGuid();
            // Each pair is sent with no body, and the assertion message names the method and route
            // so a failing pair is easy to find.
            foreach (var (method, uri) in new[] { ("GET", $"api/tasks/{unknown}"), ("GET", $"api/recurring-tasks/{unknown}"), ("DELETE", $"api/recurring-tasks/{unknown}"),
                ("PUT", $"api/tasks/{unknown}/clear-alarms") })
                Assert.True(HttpStatusCode.NotFound == site.Send(method, uri).StatusCode, method + " " + uri);
            foreach (var method in new[] { "PUT", "PATCH" })
                Assert.True(HttpStatusCode.NotFound == site.Send(method, $"api/tasks/{unknown}", new { Subject = "x" }).StatusCode, method);

            // The empty GUID is refused as a bad request rather than looked up.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("GET", $"api/recurring-tasks/{Guid.Empty}").StatusCode);
            // A POST that supplies its own ID is refused.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("POST", "api/tasks", new { ID = "given", Subject = "x" }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("DELETE", "api/tasks", new { Tasks = new string[0] }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("POST", "api/tasks-with-contacts", new { ID = "given", Subject = "x" }).StatusCode);
            // The body ID differs from the route ID, and that is refused as a bad request even
            // though the route ID is unknown.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("PATCH", $"api/recurring-tasks-with-contacts/{unknown}", new { ID = Guid.NewGuid(), Subject = "x" }).StatusCode);
            var invalid = site.Send("POST", "api/tasks", new { Subject = "no contact", StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow });
            Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
            // A task with no contacts is refused, and the error text must mention contact.
            Assert.Contains("contact", invalid.Content.ReadAsStringAsync().Result);
        }
    }
}
