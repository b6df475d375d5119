using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace act.web.api.Tests
{
    public class GeographicsTests : IClassFixture<Site>
    {
        readonly Site site;

        public GeographicsTests(Site site)
        {
            this.site = site;
        }

        static StringContent Json(object body) => new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");

        JToken Get(string url) => JToken.Parse(site.Client.GetAsync(url).Result.Content.ReadAsStringAsync().Result);

        HttpResponseMessage Send(string method, string url) => site.Client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url)).Result;

        [Fact]
        public void CountriesAndTheirMasksAreListed()
        {
            var countries = Get("api/geographics/phonenumber/countries");
            Assert.Contains(countries, c => (string)c["name"] == "United Kingdom" && (int)c["countryCode"] == 44);

            var masks = Get("api/geographics/phonenumber/masks?$filter=country/name eq 'Germany'");
            Assert.Equal(new[] { "%%%% %%%%%%%" }, masks.Select(m => (string)m["maskText"]));
            Assert.Equal("%%%% %%% %%%%", (string)Get("api/geographics/phonenumber/masks/United Kingdom")["maskText"]);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/geographics/phonenumber/masks/Atlantis").Result.StatusCode);
        }

        [Fact]
        public void AnotherMaskBecomesTheDefaultAndTheDefaultCannotBeDeleted()
        {
            var masks = Get("api/geographics/phonenumber/masks").Where(m => (string)m["country"]["name"] == "United States").ToList();
            var other = masks.First(m => !(bool)m["default"]);
            var old = masks.First(m => (bool)m["default"]);

            var put = Send("PUT", "api/geographics/phonenumber/default-masks/" + other["id"]);

            Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            Assert.Equal((string)other["maskText"], (string)Get("api/geographics/phonenumber/masks/United States")["maskText"]);
            Assert.Equal(HttpStatusCode.BadRequest, Send("DELETE", "api/geographics/phonenumber/masks/" + other["id"]).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, Send("DELETE", "api/geographics/phonenumber/masks/" + old["id"]).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send("DELETE", "api/geographics/phonenumber/masks/" + Guid.NewGuid()).StatusCode);
        }

        [Fact]
        public void ContactsAreCountedByTheCityOfTheirBusinessAddress()
        {
            var city = "City" + Guid.NewGuid().ToString("N").Substring(0, 8);
            for (var i = 0; i < 2; i++)
                site.Client.PostAsync("api/contacts", Json(new { firstName = "Geo", lastName = "L" + i, businessAddress = new { city, state = "ST", country = "Nowhere" } })).Wait();

            var counts = Get("api/geographics/contact-geolocation");

            var count = counts.Single(c => (string)c["city"] == city);
            Assert.Equal(2, (int)count["count"]);
            Assert.Equal("Nowhere", (string)count["country"]);
        }
    }
}
