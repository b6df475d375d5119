using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using act.web.api.models.Contacts;
using Microsoft.Owin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace act.web.api.Tests
{
    public class ContactsTests : IClassFixture<Site>
    {
        readonly Site site;

        public ContactsTests(Site site)
        {
            this.site = site;
        }

        static StringContent Json(object body) => new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");

        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        HttpResponseMessage Send(string method, string url, object body = null) =>
            site.Client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url) { Content = body == null ? null : Json(body) }).Result;

        static JToken Read(HttpResponseMessage response) => JToken.Parse(response.Content.ReadAsStringAsync().Result);

        string NewContact(string first, string last, string phone = null, string interest = null, string city = null)
        {
            var created = Send("POST", "api/contacts", new { firstName = first, lastName = last, businessPhone = phone, businessAddress = new { city }, customFields = new { Interest = interest } });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            return (string)Read(created)["id"];
        }

        [Fact]
        public void ContactsArePostedReadFilteredSortedPagedChangedAndDeleted()
        {
            var last = Unique("Lc");
            var anna = NewContact("Anna", last, "555-0101", "chess");
            var bert = NewContact("Bert", last, "555-0102", "golf");

            var read = Read(site.Client.GetAsync("api/contacts/" + anna).Result);
            Assert.Equal("Anna", (string)read["firstName"]);
            Assert.Equal("555-0101", (string)read["businessPhone"]);
            Assert.Equal("chess", (string)read["customFields"]["cusT_INTEREST"]);

            var list = site.Client.GetAsync("api/contacts?$filter=lastName eq '" + last + "'&$orderby=firstName desc").Result;
            Assert.Equal(HttpStatusCode.OK, list.StatusCode);
            Assert.Equal(new[] { "Bert", "Anna" }, Read(list).Select(c => (string)c["firstName"]));
            var host = new OwinContext();
            var pageRequest = new HttpRequestMessage(HttpMethod.Get, "api/contacts?$filter=lastName eq '" + last + "'&$orderby=firstName&$top=1&$skip=1");
            pageRequest.SetOwinContext(host);
            var page = site.Client.SendAsync(pageRequest).Result;
            Assert.Equal(new[] { "Bert" }, Read(page).Select(c => (string)c["firstName"]));
            Assert.Equal("2", host.Response.Headers["Act-Resource-Totals"]);
            Assert.Equal("2", host.Response.Headers["Act-Resource-Pages"]);

            var patched = Send("PATCH", "api/contacts/" + anna, new { id = anna, businessPhone = "555-0199" });
            Assert.Equal(HttpStatusCode.OK, patched.StatusCode);
            read = Read(site.Client.GetAsync("api/contacts/" + anna).Result);
            Assert.Equal("555-0199", (string)read["businessPhone"]);
            Assert.Equal("Anna", (string)read["firstName"]);
            Assert.Equal("chess", (string)read["customFields"]["cusT_INTEREST"]);

            var put = Send("PUT", "api/contacts/" + bert, new { id = bert, fullName = "Bertha " + last, firstName = "Bertha", lastName = last });
            Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            Assert.Null((string)Read(put)["businessPhone"]);
            Assert.Equal("Bertha", (string)Read(site.Client.GetAsync("api/contacts/" + bert).Result)["firstName"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/contacts/" + anna).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/contacts/" + anna).Result.StatusCode);
        }

        [Fact]
        public void ACreatedContactIsLocatedAtItsOwnRoute()
        {
            var created = Send("POST", "api/contacts", new { firstName = "Loc", lastName = Unique("L") });

            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            Assert.EndsWith("api/contacts/" + (string)Read(created)["id"], created.Headers.Location.ToString());
        }

        [Fact]
        public void MyRecordIsTheSignedOnUsersContact()
        {
            var response = site.Client.GetAsync("api/contacts/myrecord").Result;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(site.Session.ID.ToString(), (string)Read(response)["id"]);
        }

        [Fact]
        public void NearbyFindsContactsWithinTheRadius()
        {
            var last = Unique("Ln");
            Place(NewContact("Near", last), 51.5m, -0.12m);
            Place(NewContact("Far", last), 48.85m, 2.35m);

            var response = site.Client.GetAsync("api/contacts/nearby?latitude=51.51&longitude=-0.13&radius=10&$filter=lastName eq '" + last + "'").Result;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(new[] { "Near" }, Read(response).Select(c => (string)c["firstName"]));
        }

        /// <summary>The API has no field for a contact's position (the engine geocodes it): the test sets it through the engine.</summary>
        void Place(string id, decimal latitude, decimal longitude)
        {
            var contact = site.Framework.Contacts.GetContactsByID(null, Guid.Parse(id)).Cast<Act.Framework.Contacts.Contact>().Single();
            contact["LATITUDE"] = latitude;
            contact["LONGITUDE"] = longitude;
            contact.Update();
        }

        [Fact]
        public void ANamePartThatIsNotInTheFullNameIsRefused()
        {
            var last = Unique("Lp");
            var id = NewContact("Cora", last);

            var response = Send("PATCH", "api/contacts/" + id, new { id, fullName = "Cora " + last, firstName = "Dora" });

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("conflicts with the fullName", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ABodyWhoseIdIsNotTheRoutesIsABadRequestAndAnUnknownContactIsNotFound()
        {
            var id = NewContact("Ida", Unique("Li"));

            Assert.Equal(HttpStatusCode.BadRequest, Send("PATCH", "api/contacts/" + id, new { id = Guid.NewGuid(), firstName = "Ida" }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Send("POST", "api/contacts", new { id, firstName = "Twice" }).StatusCode);
            var unknown = Guid.NewGuid();
            Assert.Equal(HttpStatusCode.NotFound, Send("PUT", "api/contacts/" + unknown, new { id = unknown, fullName = "No One" }).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/contacts/" + unknown).Result.StatusCode);
        }

        [Fact]
        public void DuplicatingCopiesTheContactsOneByOneOrAsAList()
        {
            var last = Unique("Ld");
            var one = NewContact("Dup", last, "555-0300");
            var two = NewContact("Dupe", last);

            var single = Send("PUT", "api/contacts/" + one + "/duplicate?primaryFields=true", null);
            var both = Send("PUT", "api/contacts/duplicate", new { contacts = new[] { one, two } });

            Assert.Equal(HttpStatusCode.OK, single.StatusCode);
            var copy = Read(single).Single();
            Assert.NotEqual(one, (string)copy["id"]);
            Assert.Equal("555-0300", (string)copy["businessPhone"]);
            Assert.Equal(2, Read(both).Count());
            Assert.Equal(5, Read(site.Client.GetAsync("api/contacts?$filter=lastName eq '" + last + "'").Result).Count());
            Assert.Equal(HttpStatusCode.BadRequest, Send("PUT", "api/contacts/duplicate", new { contacts = new string[0] }).StatusCode);
        }

        [Fact]
        public void AccessLevelsAreReadAndSetForContactsCompaniesAndGroups()
        {
            var contact = NewContact("Priv", Unique("La"));
            var company = (string)Read(Send("POST", "api/companies", new { name = Unique("Access co ") }))["id"];
            var group = (string)Read(Send("POST", "api/groups", new { name = Unique("Access group ") }))["id"];

            foreach (var (url, type) in new[] { ("api/contacts/" + contact, AccessTypes.Private), ("api/companies/" + company, AccessTypes.Private), ("api/groups/" + group, AccessTypes.Admin) })
            {
                Assert.NotEqual((int)type, (int)Read(site.Client.GetAsync(url + "/access").Result)["type"]);
                var set = Send("PUT", url + "/access", new { type = type.ToString() });
                Assert.Equal(HttpStatusCode.OK, set.StatusCode);
                Assert.Equal((int)type, (int)Read(site.Client.GetAsync(url + "/access").Result)["type"]);
            }
        }

        [Fact]
        public void WebInfoLinksAreListedAndOneIsReplaced()
        {
            foreach (var entity in new[] { "contacts", "companies" })
            {
                var groups = Read(site.Client.GetAsync("api/" + entity + "/webinfo").Result);
                var group = groups.First();
                var link = group["hyperLinks"].First();
                var href = "https://example.org/" + Unique("w");

                var put = Send("PUT", "api/" + entity + "/webinfo/" + group["id"] + "/HyperLink/" + link["id"], new { id = link["id"], name = "Renamed", href });

                Assert.Equal(HttpStatusCode.OK, put.StatusCode);
                var links = Read(site.Client.GetAsync("api/" + entity + "/webinfo").Result).First(g => (string)g["id"] == (string)group["id"])["hyperLinks"];
                Assert.Contains(links, l => (string)l["name"] == "Renamed" && (string)l["href"] == href);
                Assert.Equal(HttpStatusCode.BadRequest, Send("PUT", "api/" + entity + "/webinfo/" + group["id"] + "/HyperLink/" + link["id"], new { id = link["id"], name = "", href }).StatusCode);
            }
        }

        [Fact]
        public void AHotLeadSubscriptionIsSetForAKnownContactOnly()
        {
            var id = NewContact("Hot", Unique("Lh"));

            Assert.Equal(HttpStatusCode.NoContent, Send("PUT", "api/contacts/" + id + "/hotlead-subscription?active=true").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send("PUT", "api/contacts/" + Guid.NewGuid() + "/hotlead-subscription?active=true").StatusCode);
        }

        [Fact]
        public void OpportunitiesAreLinkedToContactsCompaniesAndGroupsFromEitherSide()
        {
            var name = Unique("Deal ");
            var opportunity = (string)Read(Send("POST", "api/opportunities", new { name, estimatedCloseDate = DateTime.UtcNow.AddDays(30) }))["id"];
            var contact = NewContact("Buyer", Unique("Lo"));
            var other = NewContact("Seller", Unique("Lo"));
            var company = (string)Read(Send("POST", "api/companies", new { name }))["id"];
            var group = (string)Read(Send("POST", "api/groups", new { name }))["id"];
            var url = "api/opportunities/" + opportunity;

            Assert.True(Send("PUT", url + "/associated-contacts/" + contact).IsSuccessStatusCode);
            Assert.True(Send("PUT", "api/contacts/" + other + "/associated-opportunities/" + opportunity).IsSuccessStatusCode);
            Assert.True(Send("PUT", url + "/associated-companies", new { companies = new[] { company } }).IsSuccessStatusCode);
            Assert.True(Send("PUT", url + "/associated-groups/" + group).IsSuccessStatusCode);

            Assert.Equal(new[] { contact, other }.OrderBy(i => i), Read(site.Client.GetAsync(url + "/associated-contacts").Result).Select(c => (string)c["id"]).OrderBy(i => i));
            Assert.Equal(new[] { opportunity }, Read(site.Client.GetAsync("api/contacts/" + contact + "/associated-opportunities").Result).Select(o => (string)o["id"]));
            Assert.Equal(new[] { company }, Read(site.Client.GetAsync(url + "/associated-companies").Result).Select(c => (string)c["id"]));
            Assert.Equal(new[] { group }, Read(site.Client.GetAsync(url + "/groups").Result).Select(g => (string)g["id"]));
            Assert.Equal(2, Read(site.Client.GetAsync(url + "/contacts").Result).Count());

            Assert.True(Send("DELETE", url + "/associated-contacts", new { contacts = new[] { contact, other } }).IsSuccessStatusCode);
            Assert.True(Send("DELETE", url + "/associated-companies/" + company).IsSuccessStatusCode);
            Assert.True(Send("DELETE", url + "/associated-groups", new { groups = new[] { group } }).IsSuccessStatusCode);
            Assert.Empty(Read(site.Client.GetAsync(url + "/associated-contacts").Result));
            Assert.Empty(Read(site.Client.GetAsync(url + "/associated-companies").Result));
            Assert.Empty(Read(site.Client.GetAsync(url + "/associated-groups").Result));
        }

        [Fact]
        public void ADateFilterTakesTheWholeSecondItNames()
        {
            var last = Unique("Lt");
            var id = NewContact("Tim", last);
            var created = ((DateTime)Read(site.Client.GetAsync("api/contacts/" + id).Result)["created"]).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");

            int Count(string op) => Read(site.Client.GetAsync("api/contacts?$filter=lastName eq '" + last + "' and created " + op + " " + created).Result).Count();

            Assert.Equal(new[] { 0, 1, 1, 0 }, new[] { Count("gt"), Count("ge"), Count("le"), Count("lt") });
        }
    }
}
