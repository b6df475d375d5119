using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace act.web.api.Tests
{
    public class SecondaryContactsTests : IClassFixture<Site>
    {
        readonly Site site;

        public SecondaryContactsTests(Site site)
        {
            this.site = site;
        }

        static StringContent Json(object body) => new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");

        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        HttpResponseMessage Send(string method, string url, object body = null) =>
            site.Client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url) { Content = body == null ? null : Json(body) }).Result;

        static JToken Read(HttpResponseMessage response) => JToken.Parse(response.Content.ReadAsStringAsync().Result);

        JToken Get(string url) => Read(site.Client.GetAsync(url).Result);

        string NewContact(string last) => (string)Read(Send("POST", "api/contacts", new { firstName = "Main", lastName = last }))["id"];

        [Fact]
        public void SecondaryContactsArePostedReadChangedAndDeletedUnderTheirContact()
        {
            var last = Unique("Sc");
            var primary = NewContact(last);
            var url = "api/contacts/" + primary + "/secondary-contacts";

            var created = Send("POST", url, new { firstName = "Assistant", lastName = last, businessPhone = "555-0400" });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (string)Read(created)["id"];
            Assert.Equal("/api/contacts/" + id, created.Headers.Location.AbsolutePath);

            Assert.Equal(new[] { id }, Get(url).Select(c => (string)c["id"]));
            Assert.DoesNotContain(Get("api/contacts?$filter=lastName eq '" + last + "'"), c => (string)c["id"] == id);
            Assert.Equal(HttpStatusCode.OK, Send("PATCH", url + "/" + id, new { id, mobilePhone = "555-0401" }).StatusCode);
            var read = Get(url + "/" + id);
            Assert.Equal("555-0400", (string)read["businessPhone"]);
            Assert.Equal("555-0401", (string)read["mobilePhone"]);
            Assert.Equal(HttpStatusCode.OK, Send("PUT", url + "/" + id, new { id, fullName = "Aide " + last, firstName = "Aide", lastName = last }).StatusCode);
            read = Get(url + "/" + id);
            Assert.Equal("Aide", (string)read["firstName"]);
            Assert.Null((string)read["businessPhone"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync(url + "/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync(url + "/" + id).Result.StatusCode);
        }

        [Fact]
        public void APromotedSecondaryContactBecomesAContactOfItsOwn()
        {
            var last = Unique("Sp");
            var primary = NewContact(last);
            var url = "api/contacts/" + primary + "/secondary-contacts";
            var id = (string)Read(Send("POST", url, new { firstName = "Deputy", lastName = last }))["id"];

            Assert.True(Send("PUT", url + "/" + id + "/promote").IsSuccessStatusCode);

            Assert.Empty(Get(url));
            Assert.Contains(Get("api/contacts?$filter=lastName eq '" + last + "'"), c => (string)c["id"] == id);
        }

        [Fact]
        public void ASecondaryContactIsFoundOnlyUnderItsOwnContact()
        {
            var last = Unique("So");
            var primary = NewContact(last);
            var other = NewContact(last);
            var id = (string)Read(Send("POST", "api/contacts/" + primary + "/secondary-contacts", new { firstName = "Only", lastName = last }))["id"];

            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/contacts/" + other + "/secondary-contacts/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.GetAsync("api/contacts/" + Guid.Empty + "/secondary-contacts/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send("POST", "api/contacts/" + Guid.NewGuid() + "/secondary-contacts", new { firstName = "Lost" }).StatusCode);
        }
    }
}
