/*
 * Exercises the history routes over HTTP. Items are posted, read, changed with PUT and PATCH,
 * paged, and listed under each kind of linked record. Contacts are added to and removed from
 * items, and bodies that do not fit are refused. Clearing a task is checked for the history it
 * records. Post stamps start and end times onto any anonymous body, requires 201 and returns the
 * parsed record, so callers pass only the fields they check. Parent companies, groups and
 * opportunities are made through site.Framework, contacts through site.NewContact.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class HistoryTests : IClassFixture<Site>
    {
        readonly Site site;

        public HistoryTests(Site site)
        {
            this.site = site;
        }

        JObject Post(object history)
        {
            // The body becomes a JObject so the times can be set after the fact; the chained
            // assignment gives StartTime and EndTime the same instant.
            var body = JObject.FromObject(history);
            body["StartTime"] = body["EndTime"] = DateTime.UtcNow;
            var response = site.Client.PostAsync("api/history", Json(body)).Result;
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void AHistoryItemPostedForAContactIsReadChangedAndDeleted()
        {
            var contact = site.NewContact();
            var regarding = Unique("Call");
            var id = (string)Post(new { HistoryTypeID = 1, Regarding = regarding, Details = "talked", Contacts = new[] { new { ID = contact } } })["id"];

            var read = JObject.Parse(site.Client.GetStringAsync("api/history/" + id).Result);
            Assert.Equal(regarding, (string)read["regarding"]);
            Assert.Equal("talked", (string)read["details"]);
            Assert.Contains(JArray.Parse(site.Client.GetStringAsync("api/contacts/" + contact + "/history").Result), h => (string)h["id"] == id);

            // PUT replaces the item with a new type, regarding and details.
            var put = site.Client.PutAsync("api/history/" + id, Json(new { ID = id, HistoryTypeID = 2, Regarding = regarding + " put", Details = "put", StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow, Contacts = new[] { new { ID = contact } } })).Result;
            Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            // PATCH sends only the id and Details; the read below shows the regarding from the PUT
            // kept and the details replaced.
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", "api/history/" + id, new { ID = id, Details = "patched" }).StatusCode);
            read = JObject.Parse(site.Client.GetStringAsync("api/history/" + id).Result);
            Assert.Equal(regarding + " put", (string)read["regarding"]);
            Assert.Equal("patched", (string)read["details"]);
            // The history type set by the PUT is read back by name.
            Assert.Equal("Call Attempted", (string)read["historyType"]["name"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/history/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/history/" + id).Result.StatusCode);
            // A second delete of the same id answers 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/history/" + id).Result.StatusCode);
        }

        [Fact]
        public void TheListIsFilteredSortedAndPaged()
        {
            var prefix = Unique("Listed");
            var contact = site.NewContact();
            // Regardings are posted out of order: b, c, a.
            foreach (var n in new[] { "b", "c", "a" })
            {
                Post(new { HistoryTypeID = 1, Regarding = prefix + n, Contacts = new[] { new { ID = contact } } });
            }

            // Sorting desc gives c, b, a; skip 1 drops c and top 2 keeps b and a, which the assert
            // expects.
            var page = JArray.Parse(site.Client.GetStringAsync("api/history?$filter=startswith(Regarding,'" + prefix + "')&$orderby=Regarding desc&$top=2&$skip=1").Result);

            Assert.Equal(new[] { prefix + "b", prefix + "a" }, page.Select(h => (string)h["regarding"]));
        }

        [Fact]
        public void AHistoryListsUnderEachRecordItIsLinkedTo()
        {
            var company = site.Framework.Companies.CreateCompany();
            company["NAME"] = Unique("Company");
            company.Update();
            var group = site.Framework.Groups.CreateGroup();
            group["NAME"] = Unique("Group");
            group.Update();
            var opportunity = site.Framework.Opportunities.CreateOpportunity();
            opportunity["NAME"] = Unique("Opportunity");
            opportunity.Update();

            var id = (string)Post(new
            {
                HistoryTypeID = 1,
                Regarding = Unique("Linked"),
                Companies = new[] { new { ID = company.ID } },
                Groups = new[] { new { ID = group.ID } },
                Opportunities = new[] { new { ID = opportunity.ID } }
            })["id"];

            foreach (var uri in new[] { "api/companies/" + company.ID, "api/groups/" + group.ID, "api/opportunities/" + opportunity.ID })
            {
                // The one item must list under each of its three linked records.
                Assert.Contains(JArray.Parse(site.Client.GetStringAsync(uri + "/history").Result), h => (string)h["id"] == id);
            }
            // A fresh contact with no linked items has an empty history list.
            Assert.Empty(JArray.Parse(site.Client.GetStringAsync("api/contacts/" + site.NewContact() + "/history").Result));
        }

        [Fact]
        public void AContactIsAddedToAndRemovedFromAHistoryItem()
        {
            var contact = site.NewContact();
            // The item starts linked to a different contact, so it still has a link after the
            // added one is removed below.
            var id = (string)Post(new { HistoryTypeID = 1, Regarding = Unique("Shared"), Contacts = new[] { new { ID = site.NewContact() } } })["id"];

            var added = site.Client.PutAsync("api/history/" + id + "/contacts/" + contact, null).Result;
            Assert.Equal(HttpStatusCode.OK, added.StatusCode);
            // The PUT answers 200 with the updated item, whose contacts include the added one.
            Assert.Contains(JObject.Parse(added.Content.ReadAsStringAsync().Result)["contacts"], c => (Guid)c["id"] == contact);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/history/" + id + "/contacts/" + contact).Result.StatusCode);
            Assert.Empty(JArray.Parse(site.Client.GetStringAsync("api/contacts/" + contact + "/history").Result));
            // Removing a contact that is no longer linked answers 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/history/" + id + "/contacts/" + contact).Result.StatusCode);
        }

        [Fact]
        public void ABodyThatDoesNotFitTheRouteIsRefused()
        {
            var id = (string)Post(new { HistoryTypeID = 1, Regarding = Unique("Kept"), Contacts = new[] { new { ID = site.NewContact() } } })["id"];
            // No Companies, Contacts, Groups or Opportunities in the body, so it is refused with
            // the listed message.
            var unlinked = site.Client.PostAsync("api/history", Json(new { HistoryTypeID = 1, Regarding = "alone", StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow })).Result;
            Assert.Equal(HttpStatusCode.BadRequest, unlinked.StatusCode);
            Assert.Contains("At least one of these (Companies, Contacts, Groups, or Opportunities) requires an item", unlinked.Content.ReadAsStringAsync().Result);

            // Refused with 400: a POST carrying its own ID, a POST with the type the documents
            // routes take, and a PATCH whose ID differs from the route.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PostAsync("api/history", Json(new { ID = Guid.NewGuid(), HistoryTypeID = 1 })).Result.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PostAsync("api/history", Json(new { HistoryTypeID = -1, Regarding = "a document" })).Result.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("PATCH", "api/history/" + id, new { ID = Guid.NewGuid(), Details = "other" }).StatusCode);
            // Adding a contact to an unknown item answers 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.PutAsync("api/history/" + Guid.NewGuid() + "/contacts/" + site.NewContact(), null).Result.StatusCode);
        }

        [Fact]
        public void ClearingATaskRecordsAHistoryListedUnderTheTask()
        {
            var subject = Unique("Task");
            // Tomorrow at 09:00 UTC, for example UtcNow on day D gives D+1 09:00, and the task
            // ends an hour later.
            var start = DateTime.UtcNow.Date.AddDays(1).AddHours(9);
            var task = site.Client.PostAsync("api/tasks", Json(new { Subject = subject, StartTime = start, EndTime = start.AddHours(1), ActivityTypeName = "Call", Contacts = new[] { new { ID = site.NewContact() } } })).Result;
            Assert.Equal(HttpStatusCode.Created, task.StatusCode);
            // The id is read case-insensitively, so either id or ID in the task response is
            // accepted.
            var id = (string)JObject.Parse(task.Content.ReadAsStringAsync().Result).GetValue("id", StringComparison.OrdinalIgnoreCase);
            Assert.Empty(JArray.Parse(site.Client.GetStringAsync("api/activities/" + id + "/history").Result));

            Assert.True(site.Client.PutAsync("api/tasks/" + id + "/clear", Json(new { })).Result.IsSuccessStatusCode);

            // Clearing records exactly one history, with the task subject as regarding and type
            // Call Completed.
            var history = JArray.Parse(site.Client.GetStringAsync("api/activities/" + id + "/history").Result).Single();
            Assert.Equal(subject, (string)history["regarding"]);
            Assert.Equal("Call Completed", (string)history["historyType"]["name"]);
        }
    }
}
