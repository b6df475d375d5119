/*
 * Checks the phone-mask and geolocation routes through site.Get and site.Send. Countries and masks
 * are listed and filtered, and a mask is made the default for its country. Deletion refuses the
 * current default, and contacts are counted by business-address city. The default-mask test
 * changes the United States masks in the shared fixture's database and deletes the former default.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class GeographicsTests : IClassFixture<Site>
    {
        readonly Site site;

        public GeographicsTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void CountriesAndTheirMasksAreListed()
        {
            var countries = site.Get("api/geographics/phonenumber/countries");
            // The United Kingdom entry must carry country code 44.
            Assert.Contains(countries, c => (string)c["name"] == "United Kingdom" && (int)c["countryCode"] == 44);

            var masks = site.Get("api/geographics/phonenumber/masks?$filter=country/name eq 'Germany'");
            // Filtering masks by country name must give exactly one mask for Germany.
            Assert.Equal(new[] { "%%%% %%%%%%%" }, masks.Select(m => (string)m["maskText"]));
            // The masks/{country} route returns a single mask object, and an unknown country
            // answers 404.
            Assert.Equal("%%%% %%% %%%%", (string)site.Get("api/geographics/phonenumber/masks/United Kingdom")["maskText"]);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/geographics/phonenumber/masks/Atlantis").Result.StatusCode);
        }

        [Fact]
        public void AnotherMaskBecomesTheDefaultAndTheDefaultCannotBeDeleted()
        {
            // At least two United States masks are needed, one default and one not, or First
            // throws.
            var masks = site.Get("api/geographics/phonenumber/masks").Where(m => (string)m["country"]["name"] == "United States").ToList();
            var other = masks.First(m => !(bool)m["default"]);
            var old = masks.First(m => (bool)m["default"]);

            var put = site.Send("PUT", "api/geographics/phonenumber/default-masks/" + other["id"]);

            Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            // After the PUT, the country route returns the new default's text.
            Assert.Equal((string)other["maskText"], (string)site.Get("api/geographics/phonenumber/masks/United States")["maskText"]);
            // The new default cannot be deleted (400), while the former default now can (204).
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("DELETE", "api/geographics/phonenumber/masks/" + other["id"]).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", "api/geographics/phonenumber/masks/" + old["id"]).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("DELETE", "api/geographics/phonenumber/masks/" + Guid.NewGuid()).StatusCode);
        }

        [Fact]
        public void ContactsAreCountedByTheCityOfTheirBusinessAddress()
        {
            // A fresh city name, so the count holds only the two contacts posted below.
            var city = "City" + Guid.NewGuid().ToString("N").Substring(0, 8);
            for (var i = 0; i < 2; i++)
                site.Client.PostAsync("api/contacts", Json(new { firstName = "Geo", lastName = "L" + i, businessAddress = new { city, state = "ST", country = "Nowhere" } })).Wait();

            var counts = site.Get("api/geographics/contact-geolocation");

            var count = counts.Single(c => (string)c["city"] == city);
            // Both contacts share the city, so the count is 2, and the country comes from their
            // address.
            Assert.Equal(2, (int)count["count"]);
            Assert.Equal("Nowhere", (string)count["country"]);
        }
    }
}
