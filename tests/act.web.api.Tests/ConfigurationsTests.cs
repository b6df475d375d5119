/*
 * Tests the per-user saved definitions: insight and MyAct views, KPI views keyed by cube name, and
 * the opportunity pipeline settings. Each is saved by PUT with the current user's id in the body,
 * then read back as a plain JSON string and, for views, deleted. Requests for another user's id or
 * with an empty definition are refused. Older routes under api/users must reach the same stored
 * values.
 */
using System.Linq;
using System.Net;
using act.web.api.Security;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class ConfigurationsTests : IClassFixture<Site>
    {
        readonly Site site;

        public ConfigurationsTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Sends the body as JSON by PUT and returns only the status code.
        /// </summary>
        HttpStatusCode Put(string url, object body) => site.Client.PutAsync(url, Json(body)).Result.StatusCode;

        [Theory]
        [InlineData("api/analytics/definitions/insight-views")]
        [InlineData("api/analytics/definitions/myact-views")]
        public void AViewDefinitionIsSavedReadAndDeleted(string url)
        {
            // The definition is any unique string; the server keeps it as given.
            var definition = Unique("{layout:");
            Assert.Equal(HttpStatusCode.NoContent, Put(url, new { userId = Admin, definition }));
            Assert.Equal(definition, (string)site.Get(url));

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync(url).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync(url).Result.StatusCode);
            // Deleting again, once nothing is stored, answers 400 rather than 204.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.DeleteAsync(url).Result.StatusCode);
        }

        [Fact]
        public void KpiViewsAreKeptByName()
        {
            var cube = Unique("Cube");
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/analytics/definitions/kpi-views/" + cube).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, Put("api/analytics/definitions/kpi-views/" + cube, new { userId = Admin, definition = "kpi one" }));
            // A second cube name gets its own definition, and saving it leaves the first one in
            // place.
            Assert.Equal(HttpStatusCode.NoContent, Put("api/analytics/definitions/kpi-views/" + cube + "x", new { userId = Admin, definition = "kpi two" }));
            Assert.Equal("kpi one", (string)site.Get("api/analytics/definitions/kpi-views/" + cube));
            Assert.Equal("kpi two", (string)site.Get("api/analytics/definitions/kpi-views/" + cube + "x"));
        }

        [Fact]
        public void ThePipelineSettingsAreSavedAndRead()
        {
            var settings = Unique("columns:");
            Assert.Equal(HttpStatusCode.NoContent, Put("api/analytics/settings/opportunity-pipeline", new { userId = Admin, settingsDefinition = settings }));
            Assert.Equal(settings, (string)site.Get("api/analytics/settings/opportunity-pipeline"));
        }

        [Fact]
        public void AnotherUsersOrAnEmptyDefinitionIsRefused()
        {
            foreach (var url in new[] { "api/analytics/definitions/insight-views", "api/analytics/settings/opportunity-pipeline" })
            {
                // One body carries both definition and settingsDefinition, so it fits either
                // route. The user id is another user's, not the signed-on one.
                var refused = site.Client.PutAsync(url, Json(new { userId = Jane, definition = "theirs", settingsDefinition = "theirs" })).Result;
                Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
                var error = Read(refused)["Errors"].Single();
                // The refusal body holds a single error, with the "Permission denied." message and
                // the forbidden-user-access code.
                Assert.Equal(new object[] { "Permission denied.", (int)ExceptionCode.ForbiddenUserAccessNotAllowed }, new object[] { (string)error["Message"], (int)error["Code"] });
                // Content may be null, which is read as an empty string; either way, the refused
                // value must not have been stored.
                Assert.DoesNotContain("theirs", site.Client.GetAsync(url).Result.Content?.ReadAsStringAsync().Result ?? "");
            }
            // A definition of only whitespace is refused, as is one that is missing.
            Assert.Equal(HttpStatusCode.BadRequest, Put("api/analytics/definitions/myact-views", new { userId = Admin, definition = " " }));
            Assert.Equal(HttpStatusCode.BadRequest, Put("api/analytics/definitions/kpi-views/Cube", new { userId = Admin }));
        }

        [Fact]
        public void TheDeprecatedCopiesUnderUsersReachTheSameSettings()
        {
            var settings = Unique("old pipeline ");
            // The older route takes the user id in the path. A value saved there reads back from
            // both the older and the newer route.
            Assert.Equal(HttpStatusCode.NoContent, Put("api/users/analytics/configurations/opportunity-pipeline/" + Admin, new { userId = Admin, settingsDefinition = settings }));
            Assert.Equal(settings, (string)site.Get("api/users/analytics/configurations/opportunity-pipeline"));
            Assert.Equal(settings, (string)site.Get("api/analytics/settings/opportunity-pipeline"));

            var definition = Unique("old insight ");
            Assert.Equal(HttpStatusCode.NoContent, Put("api/users/analytics/configurations/view-definitions/" + Admin, new { userId = Admin, definition }));
            Assert.Equal(definition, (string)site.Get("api/users/analytics/configurations/view-definitions"));
            Assert.Equal(definition, (string)site.Get("api/analytics/definitions/insight-views"));
            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/users/analytics/configurations/view-definitions/" + Admin).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/users/analytics/configurations/view-definitions").Result.StatusCode);

            // With another user's id, the older pipeline route answers 400 and the older
            // view-definitions route answers 401.
            Assert.Equal(HttpStatusCode.BadRequest, Put("api/users/analytics/configurations/opportunity-pipeline/" + Jane, new { userId = Jane, settingsDefinition = "x" }));
            Assert.Equal(HttpStatusCode.Unauthorized, Put("api/users/analytics/configurations/view-definitions/" + Jane, new { userId = Jane, definition = "x" }));
        }
    }
}
