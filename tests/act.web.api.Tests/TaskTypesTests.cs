/*
 * Drives the task-type routes of one shared site through create, read, replace, patch, batch patch
 * and delete, the regarding drop-down, refused requests, and the older activity-types routes. The
 * Site fixture is shared by every test in the class, so each test names its types with Unique to
 * avoid clashing with the others.
 */
using System;
using System.Linq;
using System.Net;
using Act.Framework.PickLists;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class TaskTypesTests : IClassFixture<Site>
    {
        readonly Site site;

        public TaskTypesTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// A new anonymous object each time it is read; priority 2 here is what the final read
        /// checks has survived the later PATCH calls.
        /// </summary>
        static object DefaultPreferences => new { Priority = 2, Duration = 30, Reminder = 0 };

        [Fact]
        public void ACustomTaskTypeIsCreatedReadChangedAndDeleted()
        {
            var name = Unique("Demo");
            var created = site.Send("POST", "api/task-types", new { Name = name, Description = "first", HistoryTypes = new[] { new { Name = name + " held" } } });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            // The created body gives the numeric id, which the Location header must echo as its
            // path.
            var id = (int)Read(created)["id"];
            Assert.Equal("/api/task-types/" + id, created.Headers.Location.AbsolutePath);

            var type = Read(site.Send("GET", $"api/task-types/{id}"));
            Assert.True((bool)type["isCustom"]);
            Assert.Contains(type["historyTypes"], h => (string)h["name"] == name + " held");
            Assert.Contains(Read(site.Send("GET", "api/task-types")), t => (int)t["id"] == id);

            // A PUT without HistoryTypes is not accepted, and the next read shows the name was not
            // changed by it.
            Assert.NotEqual(HttpStatusCode.OK, site.Send("PUT", $"api/task-types/{id}", new { Id = id, Name = name + " lost", Description = "second", DefaultPreferences }).StatusCode);
            Assert.Equal(name, (string)Read(site.Send("GET", $"api/task-types/{id}"))["name"]);
            Assert.Equal(HttpStatusCode.OK, site.Send("PUT", $"api/task-types/{id}", new { Id = id, Name = name, Description = "first", HistoryTypes = new object[0] }).StatusCode);
            Assert.Equal(HttpStatusCode.OK, site.Send("PUT", $"api/task-types/{id}", new { Id = id, Name = name + " put", Description = "second", HistoryTypes = new object[0], DefaultPreferences }).StatusCode);
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", $"api/task-types/{id}", new { Id = id, Description = "third" }).StatusCode);
            // Deactivating through the batch route returns the changed types; Single requires
            // exactly one, carrying the name from the second PUT and the description from the
            // PATCH.
            var batch = Read(site.Send("PATCH", "api/task-types/batch", new[] { new { Id = id, IsActive = false } })).Single();
            Assert.Equal(new object[] { name + " put", "third", false }, new object[] { (string)batch["name"], (string)batch["description"], (bool)batch["isActive"] });
            Assert.Equal(2, (int)Read(site.Send("GET", $"api/task-types/{id}"))["defaultPreferences"]["priority"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", $"api/task-types/{id}").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", $"api/task-types/{id}").StatusCode);
        }

        [Fact]
        public void TheRegardingDropDownOfATypeIsReadByIdOrName()
        {
            var name = Unique("Visit");
            var id = (int)Read(site.Send("POST", "api/task-types", new { Name = name, HistoryTypes = new object[0] }))["id"];
            // The type's picklist is filled through the framework directly, not through the API,
            // so the route below is only read.
            var type = site.Framework.Activities.GetActivityType(id, true);
            var list = site.Framework.PickLists.GetPickList(type.PickListId);
            list.Items.Add(new PickListItem("Site survey", string.Empty));
            site.Framework.PickLists.UpdatePickList(list);

            // The same route is asked with the numeric id and then with the type's name, and both
            // must give just the one added item.
            foreach (var key in new object[] { id, name })
                Assert.Equal(new[] { "Site survey" }, Read(site.Send("GET", $"api/task-types/{key}/regarding-dropdown")).Select(i => (string)i["value"]));
        }

        [Fact]
        public void SystemTypesAreKeptAndBadBatchesAndDuplicatesAreRefused()
        {
            // Type 1 cannot be deleted and gives BadRequest, while an id that does not exist gives
            // NotFound.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("DELETE", "api/task-types/1").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("DELETE", "api/task-types/99999").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", "api/task-types/99999").StatusCode);
            // A batch item with no Id is refused, and so is a PUT whose body Id differs from the
            // route id.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("PATCH", "api/task-types/batch", new[] { new { Name = "x" } }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("PUT", "api/task-types/5", new { Id = 6, Name = "x" }).StatusCode);
            var name = Unique("Twice");
            Assert.Equal(HttpStatusCode.Created, site.Send("POST", "api/task-types", new { Name = name, HistoryTypes = new object[0] }).StatusCode);
            // Posting the same name twice is refused, and the error text must say that it already
            // exists.
            var again = site.Send("POST", "api/task-types", new { Name = name, HistoryTypes = new object[0] });
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
            Assert.Contains("already exist", again.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void TheObsoleteActivityTypesRoutesServeTheSameTypes()
        {
            var name = Unique("Legacy");
            var created = site.Send("POST", "api/activity-types", new { Name = name, HistoryTypes = new object[0] });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (int)Read(created)["id"];

            // The unhyphenated and hyphenated older routes read the same type; the name is escaped
            // for use as a path segment.
            Assert.Equal(name, (string)Read(site.Send("GET", $"api/activitytypes/{id}"))["name"]);
            Assert.Equal(id, (int)Read(site.Send("GET", $"api/activity-types/{Uri.EscapeDataString(name)}"))["id"]);
            Assert.Contains(Read(site.Send("GET", "api/activitytypes")), t => (int)t["id"] == id);
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", $"api/activity-types/{id}", new { Id = id, Description = "patched" }).StatusCode);
            Assert.Equal("patched", (string)Read(site.Send("GET", $"api/activity-types/{id}"))["description"]);
            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", $"api/activity-types/{id}").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", $"api/activity-types/{id}").StatusCode);
            // A negative id is refused as a bad request rather than looked up.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("GET", "api/activity-types/-3").StatusCode);
        }
    }
}
