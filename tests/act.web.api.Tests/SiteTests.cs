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
        public void ASignedOnRequestRunsThroughTheFilterAndTheService()
        {
            var response = site.Client.GetAsync("api/multilanguage/currencies").Result;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("USD", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ARequestWithoutAGoodTokenIsChallenged()
        {
            foreach (var token in new[] { null, site.Token + "x" })
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "api/multilanguage/currencies");
                request.Headers.Authorization = token == null ? null : new AuthenticationHeaderValue("Bearer", token);
                var response = new HttpClient(site.Server) { BaseAddress = site.Client.BaseAddress }.SendAsync(request).Result;

                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.Contains(response.Headers.WwwAuthenticate, h => h.Scheme == "Bearer");
            }
        }

        [Fact]
        public void TheSystemVersionNeedsNoSignOn()
        {
            var response = new HttpClient(site.Server) { BaseAddress = site.Client.BaseAddress }.GetAsync("api/system").Result;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }
    }
}
