using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace act.web.api.Tests
{
    public class CompaniesTests : IClassFixture<Site>
    {
        readonly Site site;

        public CompaniesTests(Site site)
        {
            this.site = site;
        }

        static StringContent Json(object body) => new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");

        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        HttpResponseMessage Send(string method, string url, object body = null) =>
            site.Client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url) { Content = body == null ? null : Json(body) }).Result;

        static JToken Read(HttpResponseMessage response) => JToken.Parse(response.Content.ReadAsStringAsync().Result);

        string New(string url, object body)
        {
            var created = Send("POST", url, body);
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            return (string)Read(created)["id"];
        }

        [Fact]
        public void CompaniesArePostedReadFilteredChangedAndDeleted()
        {
            var name = Unique("Co ");
            var first = New("api/companies", new { name = name + " A", phone = "555-0201", address = new { city = "Leeds" } });
            New("api/companies", new { name = name + " B", phone = "555-0202" });

            var read = Read(site.Client.GetAsync("api/companies/" + first).Result);
            Assert.Equal("555-0201", (string)read["phone"]);
            Assert.Equal("Leeds", (string)read["address"]["city"]);
            var list = Read(site.Client.GetAsync("api/companies?$filter=startswith(name, '" + name + "')&$orderby=name desc").Result);
            Assert.Equal(new[] { name + " B", name + " A" }, list.Select(c => (string)c["name"]));

            Assert.Equal(HttpStatusCode.OK, Send("PATCH", "api/companies/" + first, new { id = first, phone = "555-0299" }).StatusCode);
            read = Read(site.Client.GetAsync("api/companies/" + first).Result);
            Assert.Equal("555-0299", (string)read["phone"]);
            Assert.Equal("Leeds", (string)read["address"]["city"]);
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/companies/" + first, new { id = first, name = name + " C" }).StatusCode);
            read = Read(site.Client.GetAsync("api/companies/" + first).Result);
            Assert.Equal(name + " C", (string)read["name"]);
            Assert.Null((string)read["phone"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/companies/" + first).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/companies/" + first).Result.StatusCode);
        }

        [Fact]
        public void ADivisionIsListedUnderItsParentCompany()
        {
            var parent = New("api/companies", new { name = Unique("Parent ") });
            var division = New("api/companies", new { name = Unique("Division "), parentID = parent });

            var divisions = Read(site.Client.GetAsync("api/companies/" + parent + "/divisions").Result);

            Assert.Equal(new[] { division }, divisions.Select(d => (string)d["id"]));
            Assert.Empty(Read(site.Client.GetAsync("api/companies/" + division + "/divisions").Result));
        }

        [Fact]
        public void ContactsAndCompaniesAreLinkedAndUnlinkedFromEitherSide()
        {
            var company = New("api/companies", new { name = Unique("Linked ") });
            var one = New("api/contacts", new { firstName = "One", lastName = Unique("L") });
            var two = New("api/contacts", new { firstName = "Two", lastName = Unique("L") });

            Assert.True(Send("PUT", "api/companies/" + company + "/associated-contacts/" + one).IsSuccessStatusCode);
            Assert.True(Send("PUT", "api/contacts/" + two + "/associated-companies", new { companies = new[] { company } }).IsSuccessStatusCode);

            var contacts = Read(site.Client.GetAsync("api/companies/" + company + "/associated-contacts").Result).Select(c => (string)c["id"]).ToList();
            Assert.Equal(new[] { one, two }.OrderBy(i => i), contacts.OrderBy(i => i));
            Assert.Equal(new[] { company }, Read(site.Client.GetAsync("api/contacts/" + one + "/associated-companies").Result).Select(c => (string)c["id"]));
            Assert.Equal(new[] { company }, Read(site.Client.GetAsync("api/contacts/" + two + "/companies").Result).Select(c => (string)c["id"]));
            Assert.Equal(2, Read(site.Client.GetAsync("api/companies/" + company + "/contacts").Result).Count());

            Assert.True(Send("DELETE", "api/contacts/" + one + "/associated-companies/" + company).IsSuccessStatusCode);
            Assert.True(Send("DELETE", "api/companies/" + company + "/associated-contacts", new { contacts = new[] { two } }).IsSuccessStatusCode);
            Assert.Empty(Read(site.Client.GetAsync("api/companies/" + company + "/associated-contacts").Result));
            Assert.Empty(Read(site.Client.GetAsync("api/contacts/" + two + "/associated-companies").Result));
        }

        [Fact]
        public void TheDeprecatedCompanyContactRoutesLinkAndUnlink()
        {
            var company = New("api/companies", new { name = Unique("Old ") });
            var contact = New("api/contacts", new { firstName = "Old", lastName = Unique("L") });

            Assert.True(Send("PUT", "api/companies/" + company + "/contacts/" + contact).IsSuccessStatusCode);
            Assert.Equal(new[] { contact }, Read(site.Client.GetAsync("api/companies/" + company + "/associated-contacts").Result).Select(c => (string)c["id"]));
            Assert.True(Send("DELETE", "api/companies/" + company + "/contacts/" + contact).IsSuccessStatusCode);
            Assert.Empty(Read(site.Client.GetAsync("api/contacts/" + contact + "/associated-companies").Result));
        }

        [Fact]
        public void AnEmptyOrMismatchedIdIsABadRequestAndAnUnknownCompanyIsNotFound()
        {
            var id = New("api/companies", new { name = Unique("Co ") });
            var unknown = Guid.NewGuid();

            Assert.Equal(HttpStatusCode.BadRequest, Send("PATCH", "api/companies/" + id, new { id = Guid.NewGuid(), name = "x" }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.GetAsync("api/companies/" + Guid.Empty).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/companies/" + unknown).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send("PUT", "api/companies/" + unknown, new { id = unknown, name = "x" }).StatusCode);
        }
    }
}
