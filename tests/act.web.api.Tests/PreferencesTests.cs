/*
 * Tests the preferences API: name/value preferences whose id is the Base64 of the UTF-8 name,
 * defaults that answer until a user value is set, contact salutation and name affix settings, and
 * task settings with their colour palette. The Put helper requires 200 and parses the answer.
 * Tests that change a shared setting first read the whole document, change one value and write the
 * whole document back.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class PreferencesTests : IClassFixture<Site>
    {
        readonly Site site;

        public PreferencesTests(Site site)
        {
            this.site = site;
        }

        JToken Put(string url, object body)
        {
            // Json from Shared serialises the anonymous body as application/json.
            var response = site.Client.PutAsync(url, Json(body)).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void APreferenceIsSavedSearchedChangedAndDeleted()
        {
            // A TESTS/ prefix with a random hex part keeps the name apart from real preferences
            // and from other runs.
            var name = "TESTS/" + Guid.NewGuid().ToString("N");
            var posted = site.Client.PostAsync("api/preferences", Json(new { name, value = "one" })).Result;
            Assert.Equal(HttpStatusCode.OK, posted.StatusCode);
            var id = (string)JObject.Parse(posted.Content.ReadAsStringAsync().Result)["id"];
            // The returned id decodes to the name, which shows that the id is the UTF-8 name in
            // Base64.
            Assert.Equal(name, Encoding.UTF8.GetString(Convert.FromBase64String(id)));

            Assert.Contains(site.Get("api/preferences"), p => (string)p["name"] == name && (string)p["value"] == "one");
            Put("api/preferences/" + id, new { id, value = "two" });
            // Base64 can contain +, / and =, so the id is escaped before it goes into a query or
            // path.
            var found = site.Get("api/preferences?search=" + Uri.EscapeDataString(id));
            Assert.Equal("two", (string)found.Single()["value"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/preferences/" + Uri.EscapeDataString(id)).Result.StatusCode);
            Assert.DoesNotContain(site.Get("api/preferences"), p => (string)p["name"] == name);
            // Once the preference is deleted, searching by its id is answered 400.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.GetAsync("api/preferences?search=" + Uri.EscapeDataString(id)).Result.StatusCode);
        }

        [Fact]
        public void PreferenceRequestsWithoutAKeyOrWithTwoKeysAreRefused()
        {
            var id = Convert.ToBase64String(Encoding.UTF8.GetBytes("TESTS/one"));
            // A POST without a name, and a PUT that carries a name but no body id, are both
            // answered 400.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PostAsync("api/preferences", Json(new { value = "x" })).Result.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PutAsync("api/preferences/" + id, Json(new { name = "TESTS/one", value = "x" })).Result.StatusCode);
        }

        [Fact]
        public void TheCalendarDefaultsAnswerUntilTheUserSetsAValue()
        {
            const string name = "CALENDARS/PREFERENCES/WORKDAYEND";
            var id = Convert.ToBase64String(Encoding.UTF8.GetBytes(name));
            // Before any user value is set, the calendar's work-day end reads its default of
            // 17:00.
            Assert.Equal("17:00", (string)site.Get("api/preferences").Single(p => (string)p["name"] == name)["value"]);

            Put("api/preferences/" + id, new { id, value = "18:30" });
            Assert.Equal("18:30", (string)site.Get("api/preferences?search=" + Uri.EscapeDataString(id)).Single()["value"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/preferences/" + Uri.EscapeDataString(id)).Result.StatusCode);
            // Deleting the user's value brings the default back.
            Assert.Equal("17:00", (string)site.Get("api/preferences?search=" + Uri.EscapeDataString(id)).Single()["value"]);
        }

        [Fact]
        public void SalutationSettingsAndNameAffixesAreReadAndChanged()
        {
            var read = site.Get("api/preferences/contact/salutation-and-names");
            var useFirstName = read["salutationSettings"].Single(s => (string)s["code"] == "USEFIRSTNAME");
            // The flag is flipped rather than set, so the change is visible whatever value it
            // started with.
            var flipped = !(bool)useFirstName["value"];
            useFirstName["value"] = flipped;
            var title = "T" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".";
            ((JArray)read["nameAffixSettings"].Single(s => (string)s["name"] == "Prefix")["items"]).Add(title);

            // The whole document, with its changed flag and added prefix, is written back in one
            // PUT.
            Put("api/preferences/contact/salutation-and-names", read);

            var again = site.Get("api/preferences/contact/salutation-and-names");
            Assert.Equal(flipped, (bool)again["salutationSettings"].Single(s => (string)s["code"] == "USEFIRSTNAME")["value"]);
            Assert.Contains(title, again["nameAffixSettings"].Single(s => (string)s["name"] == "Prefix")["items"].Select(i => (string)i));
            // A body carrying only an empty salutationSettings array is answered 400.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PutAsync("api/preferences/contact/salutation-and-names", Json(new { salutationSettings = new object[0] })).Result.StatusCode);
        }

        [Fact]
        public void TaskPreferencesAreReadAndChangedAndThePaletteIsListed()
        {
            var tasks = site.Get("api/preferences/tasks");
            var conflicts = !(bool)tasks["taskConflictChecking"];
            tasks["taskConflictChecking"] = conflicts;
            Put("api/preferences/tasks", tasks);
            Assert.Equal(conflicts, (bool)site.Get("api/preferences/tasks")["taskConflictChecking"]);
            // The flag is flipped back and saved again, so the test leaves the setting as it found
            // it.
            tasks["taskConflictChecking"] = !conflicts;
            Put("api/preferences/tasks", tasks);
            Assert.Equal(!conflicts, (bool)site.Get("api/preferences/tasks")["taskConflictChecking"]);

            var palette = site.Get("api/preferences/tasks/color-palette");
            Assert.NotEmpty(palette);
            Assert.All(palette, c => Assert.StartsWith("#", (string)c["hex"]));
            // The palette route honours $top, so $top=2 returns two colours.
            Assert.Equal(2, site.Get("api/preferences/tasks/color-palette?$top=2").Count());
        }
    }
}
