using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace act.web.api.Tests
{
    public class ConfigurationsTests : IClassFixture<Site>
    {
        const string Admin = "5f1b6a52-3c1e-4f43-9d0a-1b2c3d4e5f60";
        const string Jane = "6a2c7b63-4d2f-4054-8e1b-2c3d4e5f6071";

        readonly Site site;

        public ConfigurationsTests(Site site)
        {
            this.site = site;
        }

        static StringContent Json(object body) => new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");

        static string Unique(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 8);

        HttpStatusCode Put(string url, object body) => site.Client.PutAsync(url, Json(body)).Result.StatusCode;

        string Read(string url)
        {
            var response = site.Client.GetAsync(url).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JToken.Parse(response.Content.ReadAsStringAsync().Result).ToString();
        }

        [Theory]
        [InlineData("api/analytics/definitions/insight-views")]
        [InlineData("api/analytics/definitions/myact-views")]
        public void AViewDefinitionIsSavedReadAndDeleted(string url)
        {
            var definition = Unique("{layout:");
            Assert.Equal(HttpStatusCode.NoContent, Put(url, new { userId = Admin, definition }));
            Assert.Equal(definition, Read(url));

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync(url).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync(url).Result.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.DeleteAsync(url).Result.StatusCode);
        }

        [Fact]
        public void KpiViewsAreKeptByName()
        {
            var cube = Unique("Cube");
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/analytics/definitions/kpi-views/" + cube).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, Put("api/analytics/definitions/kpi-views/" + cube, new { userId = Admin, definition = "kpi one" }));
            Assert.Equal(HttpStatusCode.NoContent, Put("api/analytics/definitions/kpi-views/" + cube + "x", new { userId = Admin, definition = "kpi two" }));
            Assert.Equal("kpi one", Read("api/analytics/definitions/kpi-views/" + cube));
            Assert.Equal("kpi two", Read("api/analytics/definitions/kpi-views/" + cube + "x"));
        }

        [Fact]
        public void ThePipelineSettingsAreSavedAndRead()
        {
            var settings = Unique("columns:");
            Assert.Equal(HttpStatusCode.NoContent, Put("api/analytics/settings/opportunity-pipeline", new { userId = Admin, settingsDefinition = settings }));
            Assert.Equal(settings, Read("api/analytics/settings/opportunity-pipeline"));
        }

        [Fact]
        public void AnotherUsersOrAnEmptyDefinitionIsRefused()
        {
            foreach (var url in new[] { "api/analytics/definitions/insight-views", "api/analytics/settings/opportunity-pipeline" })
            {
                var refused = site.Client.PutAsync(url, Json(new { userId = Jane, definition = "theirs", settingsDefinition = "theirs" })).Result;
                Assert.False(refused.IsSuccessStatusCode);
                Assert.Contains("Permission denied.", refused.Content.ReadAsStringAsync().Result);
                Assert.DoesNotContain("theirs", site.Client.GetAsync(url).Result.Content?.ReadAsStringAsync().Result ?? "");
            }
            Assert.Equal(HttpStatusCode.BadRequest, Put("api/analytics/definitions/myact-views", new { userId = Admin, definition = " " }));
            Assert.Equal(HttpStatusCode.BadRequest, Put("api/analytics/definitions/kpi-views/Cube", new { userId = Admin }));
        }

        [Fact]
        public void TheDeprecatedCopiesUnderUsersReachTheSameSettings()
        {
            var settings = Unique("old pipeline ");
            Assert.Equal(HttpStatusCode.NoContent, Put("api/users/analytics/configurations/opportunity-pipeline/" + Admin, new { userId = Admin, settingsDefinition = settings }));
            Assert.Equal(settings, Read("api/users/analytics/configurations/opportunity-pipeline"));
            Assert.Equal(settings, Read("api/analytics/settings/opportunity-pipeline"));

            var definition = Unique("old insight ");
            Assert.Equal(HttpStatusCode.NoContent, Put("api/users/analytics/configurations/view-definitions/" + Admin, new { userId = Admin, definition }));
            Assert.Equal(definition, Read("api/users/analytics/configurations/view-definitions"));
            Assert.Equal(definition, Read("api/analytics/definitions/insight-views"));
            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/users/analytics/configurations/view-definitions/" + Admin).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/users/analytics/configurations/view-definitions").Result.StatusCode);

            Assert.Equal(HttpStatusCode.BadRequest, Put("api/users/analytics/configurations/opportunity-pipeline/" + Jane, new { userId = Jane, settingsDefinition = "x" }));
            Assert.Equal(HttpStatusCode.Unauthorized, Put("api/users/analytics/configurations/view-definitions/" + Jane, new { userId = Jane, definition = "x" }));
        }
    }
}
