using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xunit;

namespace act.web.api.Tests
{
    public class SiteTests : IClassFixture<Site>
    {
        readonly Site site;

        public SiteTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void ARequestWithoutAGoodTokenIsChallenged()
        {
            foreach (var token in new[] { null, site.Token + "x" })
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "api/multilanguage/currencies");
                request.Headers.Authorization = token == null ? null : new AuthenticationHeaderValue("Bearer", token);
                var response = site.Anonymous.SendAsync(request).Result;

                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.Contains(response.Headers.WwwAuthenticate, h => h.Scheme == "Bearer");
            }
        }

        [Fact]
        public void SignOnAnswersWithTheLicenceOrRefusesTheCredentials()
        {
            HttpResponseMessage SignOn(string credentials, string database)
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "authorize");
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credentials)));
                request.Headers.Add("Act-Server-Name", "localhost");
                if (database != null)
                    request.Headers.Add("Act-Database-Name", database);
                return site.Anonymous.SendAsync(request).Result;
            }

            var refused = SignOn("Jane:jane", "Demo");
            Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
            Assert.Contains("\"Errors\"", refused.Content.ReadAsStringAsync().Result);
            Assert.Contains("Subscription required.", refused.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.Unauthorized, SignOn("Jane:wrong", "Demo").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, SignOn("Jane:jane", null).StatusCode);
        }

        [Fact]
        public void TheSystemVersionNeedsNoSignOn()
        {
            var response = site.Anonymous.GetAsync("api/system").Result;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }
    }
}
