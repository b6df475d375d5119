/*
 * Integration tests for webhook registrations, run over HTTP against the shared Site fixture, with
 * one test starting a second Site and one reading the stored row through WebhookContext. Register
 * creates an activity hook whose filter and description embed a short random text, which lets
 * later asserts find that registration among others. Tests cover the full lifecycle of create,
 * list, replace, partial update, suspend, resume and delete, survival across a site restart, the
 * token reset, validation refusals, and the shape of the stored resource URL. Most tests delete
 * the registration they created at the end so the shared list does not keep growing.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using act.web.api.Webhooks.Schema;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class WebhooksTests : IClassFixture<Site>
    {
        readonly Site site;

        public WebhooksTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Posts an activity hook on Created whose filter matches the given description; the
        /// callback points at port 9 on the loopback address. Callers read the id from the body
        /// themselves.
        /// </summary>
        HttpResponseMessage Register(string description) =>
            site.Client.PostAsync("api/webhooks", Json(new { monitor = "activity", triggerEvent = "Created", queryOption = "$filter=(regarding eq '" + description + "')", callbackUrl = "http://127.0.0.1:9/hook", callbackToken = "secret", description })).Result;

        [Fact]
        public void ARegistrationIsStoredListedChangedSuspendedAndDeleted()
        {
            // Eight hex characters from a new Guid keep descriptions apart between runs and tests
            // sharing the site.
            var description = "hook " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var created = Register(description);
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (string)JObject.Parse(created.Content.ReadAsStringAsync().Result)["id"];
            Assert.EndsWith("api/webhooks/" + id, created.Headers.Location.ToString());

            Assert.Contains(id, site.Client.GetStringAsync("api/webhooks").Result);

            // PUT replaces the whole registration, here changing the trigger event, callback URL
            // and description.
            var put = site.Client.PutAsync("api/webhooks/" + id, Json(new { monitor = "activity", triggerEvent = "Edited", callbackUrl = "http://127.0.0.1:9/other", callbackToken = "secret", description = description + " put" })).Result;
            Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            // PATCH sends only a description; the read below must show that value together with
            // the callback URL set by PUT, so fields missing from a PATCH keep their previous
            // values.
            var patch = site.Send("PATCH", "api/webhooks/" + id, new { description = description + " patched" });
            Assert.Equal(HttpStatusCode.OK, patch.StatusCode);
            var read = JObject.Parse(site.Client.GetStringAsync("api/webhooks/" + id).Result);
            Assert.Equal(description + " patched", (string)read["description"]);
            Assert.Equal("http://127.0.0.1:9/other", (string)read["callbackUrl"]);

            // Suspend sets the suspended timestamp and continue clears it back to null; both
            // answer NoContent with no body.
            Assert.Equal(HttpStatusCode.NoContent, site.Client.PutAsync("api/webhooks/" + id + "/suspend", null).Result.StatusCode);
            Assert.NotNull((DateTime?)JObject.Parse(site.Client.GetStringAsync("api/webhooks/" + id).Result)["suspended"]);
            Assert.Equal(HttpStatusCode.NoContent, site.Client.PutAsync("api/webhooks/" + id + "/continue", null).Result.StatusCode);
            Assert.Null((DateTime?)JObject.Parse(site.Client.GetStringAsync("api/webhooks/" + id).Result)["suspended"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/webhooks/" + id).Result.StatusCode);
            // After deletion both a read and a second delete answer NotFound.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/webhooks/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/webhooks/" + id).Result.StatusCode);
        }

        [Fact]
        public void ARegistrationComesBackAfterARestartOfTheSite()
        {
            var id = (string)JObject.Parse(Register("restart " + Guid.NewGuid().ToString("N").Substring(0, 8)).Content.ReadAsStringAsync().Result)["id"];

            // A second Site separate from the fixture; finding the registration there shows it is
            // persisted, not held in memory. The using block disposes it and the delete inside
            // removes the test's row.
            using (var restarted = new Site())
            {
                Assert.Equal(HttpStatusCode.OK, restarted.Client.GetAsync("api/webhooks/" + id).Result.StatusCode);
                restarted.Client.DeleteAsync("api/webhooks/" + id).Wait();
            }
        }

        [Fact]
        public void ResettingTheTokenAnswersEveryRegistrationOfTheUser()
        {
            var description = "reset " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var id = (string)JObject.Parse(Register(description).Content.ReadAsStringAsync().Result)["id"];

            // The reset takes no body and applies to all registrations of the signed-on user, so
            // the answer must include this test's id.
            var reset = site.Client.PutAsync("api/webhooks/reset-token", null).Result;

            Assert.Equal(HttpStatusCode.OK, reset.StatusCode);
            Assert.Contains(id, reset.Content.ReadAsStringAsync().Result);
            site.Client.DeleteAsync("api/webhooks/" + id).Wait();
        }

        [Fact]
        public void AnAlarmOnAnythingButActivitiesAndADatabaseHookWithoutATableAreRefused()
        {
            var description = "alarm " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A contact monitor with the On trigger is an alarm, which is allowed only for
            // activities.
            var alarm = site.Client.PostAsync("api/webhooks", Json(new { monitor = "contact", triggerEvent = "On", queryOption = "$filter=(lastName eq '" + description + "')", callbackUrl = "http://127.0.0.1:9/hook", callbackToken = "secret", description })).Result;
            // A database monitor with no table is refused; it carries no description, so only the
            // alarm could leave the description in the list.
            var table = site.Client.PostAsync("api/webhooks", Json(new { monitor = "database", triggerEvent = "Created", callbackUrl = "http://127.0.0.1:9/hook", callbackToken = "secret" })).Result;

            Assert.Equal(HttpStatusCode.BadRequest, alarm.StatusCode);
            Assert.Contains("Alarms can only be set for activities.", alarm.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.BadRequest, table.StatusCode);
            // The refused alarm must not have been stored.
            Assert.DoesNotContain(description, site.Client.GetStringAsync("api/webhooks").Result);

            var id = (string)JObject.Parse(Register(description).Content.ReadAsStringAsync().Result)["id"];
            // A PUT that would turn an existing hook into a contact alarm is refused as well, and
            // the stored description must stay unchanged.
            var put = site.Client.PutAsync("api/webhooks/" + id, Json(new { monitor = "contact", triggerEvent = "On", queryOption = "$filter=(lastName eq '" + description + " put')", callbackUrl = "http://127.0.0.1:9/other", callbackToken = "secret", description = description + " put" })).Result;
            Assert.Equal(HttpStatusCode.BadRequest, put.StatusCode);
            Assert.Equal(description, (string)JObject.Parse(site.Client.GetStringAsync("api/webhooks/" + id).Result)["description"]);
            site.Client.DeleteAsync("api/webhooks/" + id).Wait();
        }

        [Fact]
        public void TheStoredResourceUrlCoversTheWholeFilterAndKeepsItThroughAPatch()
        {
            var description = "url " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The filter has two terms joined by or, which the stored URL must keep together
            // inside one group.
            var created = site.Client.PostAsync("api/webhooks", Json(new { monitor = "activity", triggerEvent = "Created", queryOption = "$filter=(regarding eq '" + description + "') or (regarding eq 'other')", callbackUrl = "http://127.0.0.1:9/hook", callbackToken = "secret", description })).Result;
            var id = (Guid)JObject.Parse(created.Content.ReadAsStringAsync().Result)["id"];
            // Reads the stored resource URL straight from the database, takes everything after
            // "&$filter=" and URL-decodes it.
            string Filter()
            {
                using (var db = new WebhookContext())
                {
                    var url = db.Registrations.Single(r => r.Id == id).ResourceUrl;
                    return WebUtility.UrlDecode(url.Substring(url.IndexOf("&$filter=") + "&$filter=".Length));
                }
            }
            // The stored filter must be a gt comparison of some field against an ISO timestamp
            // ending in Z or an offset, and-ed with the whole user filter in its own parentheses,
            // for example (field gt T) and ((regarding eq 'url 1a2b3c4d') or (regarding eq
            // 'other')). The description is only letters, digits and a space, so it matches itself
            // literally.
            var expected = @"^\(\w+ gt \d{4}-\d\d-\d\dT\d\d:\d\d:\d\d(Z|[+-]\d\d:\d\d)\) and \(\(regarding eq '" + description + @"'\) or \(regarding eq 'other'\)\)$";

            Assert.Matches(expected, Filter());
            // A PATCH that changes only the trigger event must leave the filter in the same shape.
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", "api/webhooks/" + id, new { triggerEvent = "Edited" }).StatusCode);
            Assert.Matches(expected, Filter());
            site.Client.DeleteAsync("api/webhooks/" + id).Wait();
        }

        [Fact]
        public void AnUnknownOrEmptyIdIsAnsweredWithoutAChange()
        {
            // Suspending an unknown id answers NotFound, while the all-zero Guid is rejected as
            // BadRequest before any lookup.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.PutAsync("api/webhooks/" + Guid.NewGuid() + "/suspend", null).Result.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.GetAsync("api/webhooks/" + Guid.Empty).Result.StatusCode);
        }
    }
}
