/*
 * Tests the contact endpoints over HTTP. These cover create, read, OData filtering, sorting and
 * paging with total headers, and PATCH versus PUT. They also cover delete, error codes,
 * duplication, access levels, web-info links, hot-lead subscriptions, and links between
 * opportunities and other records. Contacts come from NewContact, which checks the 201 status and
 * the Location header. Last names come from Unique, and every filter by last name depends on no
 * other contact sharing it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using act.web.api.models.Contacts;
using Microsoft.Owin;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class ContactsTests : IClassFixture<Site>
    {
        readonly Site site;

        public ContactsTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Posts a contact with optional phone, city and Interest custom field. It requires 201 and
        /// a Location header ending in the new contact's route, then returns the new id.
        /// </summary>
        string NewContact(string first, string last, string phone = null, string interest = null, string city = null)
        {
            var created = site.Send("POST", "api/contacts", new { firstName = first, lastName = last, businessPhone = phone, businessAddress = new { city }, customFields = new { Interest = interest } });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (string)Read(created)["id"];
            Assert.EndsWith("api/contacts/" + id, created.Headers.Location.ToString());
            return id;
        }

        [Fact]
        public void ContactsArePostedReadFilteredSortedPagedChangedAndDeleted()
        {
            var last = Unique("Lc");
            var anna = NewContact("Anna", last, "555-0101", "chess");
            var bert = NewContact("Bert", last, "555-0102", "golf");

            var read = site.Get("api/contacts/" + anna);
            Assert.Equal("Anna", (string)read["firstName"]);
            Assert.Equal("555-0101", (string)read["businessPhone"]);
            // The custom field posted as Interest reads back under the key "cusT_INTEREST".
            Assert.Equal("chess", (string)read["customFields"]["cusT_INTEREST"]);

            var list = site.Client.GetAsync("api/contacts?$filter=lastName eq '" + last + "'&$orderby=firstName desc").Result;
            Assert.Equal(HttpStatusCode.OK, list.StatusCode);
            Assert.Equal(new[] { "Bert", "Anna" }, Read(list).Select(c => (string)c["firstName"]));
            // A filter that is not a valid condition answers with an "Unable to process filter"
            // message.
            Assert.Contains("Unable to process filter", site.Client.GetAsync("api/contacts?$filter=true").Result.Content.ReadAsStringAsync().Result);
            // An OWIN context is attached to the request so the test can read the response headers
            // the server sets on it.
            var host = new OwinContext();
            var pageRequest = new HttpRequestMessage(HttpMethod.Get, "api/contacts?$filter=lastName eq '" + last + "'&$orderby=firstName&$top=1&$skip=1");
            pageRequest.SetOwinContext(host);
            var page = site.Client.SendAsync(pageRequest).Result;
            // Ascending by first name, skipping one and taking one leaves Bert.
            Assert.Equal(new[] { "Bert" }, Read(page).Select(c => (string)c["firstName"]));
            Assert.Equal("2", host.Response.Headers["Act-Resource-Totals"]);
            // With two matches and a page size of one, the headers report 2 records over 2 pages.
            Assert.Equal("2", host.Response.Headers["Act-Resource-Pages"]);

            // PATCH changes only the phone; the first name and custom field stay as they were.
            var patched = site.Send("PATCH", "api/contacts/" + anna, new { id = anna, businessPhone = "555-0199" });
            Assert.Equal(HttpStatusCode.OK, patched.StatusCode);
            read = site.Get("api/contacts/" + anna);
            Assert.Equal("555-0199", (string)read["businessPhone"]);
            Assert.Equal("Anna", (string)read["firstName"]);
            Assert.Equal("chess", (string)read["customFields"]["cusT_INTEREST"]);

            var created = (DateTime?)site.Get("api/contacts/" + bert)["created"];
            // The created date is the engine's: a PUT, even one that names another, leaves it as it is.
            var put = site.Send("PUT", "api/contacts/" + bert, new { id = bert, fullName = "Bertha " + last, firstName = "Bertha", lastName = last, created = new DateTime(2000, 1, 1) });
            Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            // The PUT body has no phone, so the replaced contact's phone is null in the response.
            Assert.Null((string)Read(put)["businessPhone"]);
            read = site.Get("api/contacts/" + bert);
            Assert.Equal("Bertha", (string)read["firstName"]);
            Assert.NotNull(created);
            Assert.Equal(created, (DateTime?)read["created"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/contacts/" + anna).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/contacts/" + anna).Result.StatusCode);
        }

        [Fact]
        public void MyRecordIsTheSignedOnUsersContact()
        {
            var response = site.Client.GetAsync("api/contacts/myrecord").Result;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The signed-on user's record has the same id as the session.
            Assert.Equal(site.Session.ID.ToString(), (string)Read(response)["id"]);
        }

        [Fact]
        public void NearbyFindsContactsWithinTheRadius()
        {
            var last = Unique("Ln");
            NewContact("Near", last, city: "London");
            NewContact("Far", last, city: "Paris");

            // The coordinates are in central London. The Paris contact, several hundred kilometres
            // away, falls outside a radius of 10, and the last-name filter keeps out other
            // contacts.
            var response = site.Client.GetAsync("api/contacts/nearby?latitude=51.51&longitude=-0.13&radius=10&$filter=lastName eq '" + last + "'").Result;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(new[] { "Near" }, Read(response).Select(c => (string)c["firstName"]));
        }

        [Fact]
        public void ANamePartThatIsNotInTheFullNameIsRefused()
        {
            var last = Unique("Lp");
            var id = NewContact("Cora", last);

            // "Dora" is not part of the full name "Cora …", so the update is refused.
            var response = site.Send("PATCH", "api/contacts/" + id, new { id, fullName = "Cora " + last, firstName = "Dora" });

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("conflicts with the fullName", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ABodyWhoseIdIsNotTheRoutesIsABadRequestAndAnUnknownContactIsNotFound()
        {
            var id = NewContact("Ida", Unique("Li"));

            Assert.Equal(HttpStatusCode.BadRequest, site.Send("PATCH", "api/contacts/" + id, new { id = Guid.NewGuid(), firstName = "Ida" }).StatusCode);
            // Posting a body whose id is already taken is refused.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("POST", "api/contacts", new { id, firstName = "Twice" }).StatusCode);
            var unknown = Guid.NewGuid();
            Assert.Equal(HttpStatusCode.NotFound, site.Send("PUT", "api/contacts/" + unknown, new { id = unknown, fullName = "No One" }).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/contacts/" + unknown).Result.StatusCode);
        }

        [Fact]
        public void DuplicatingCopiesTheContactsOneByOneOrAsAList()
        {
            var last = Unique("Ld");
            var one = NewContact("Dup", last, "555-0300");
            var two = NewContact("Dupe", last);

            // Duplicating one contact returns an array with the single copy, which has a new id
            // and the original's phone.
            var single = site.Send("PUT", "api/contacts/" + one + "/duplicate?primaryFields=true", null);
            var both = site.Send("PUT", "api/contacts/duplicate", new { contacts = new[] { one, two } });

            Assert.Equal(HttpStatusCode.OK, single.StatusCode);
            var copy = Read(single).Single();
            Assert.NotEqual(one, (string)copy["id"]);
            Assert.Equal("555-0300", (string)copy["businessPhone"]);
            Assert.Equal(2, Read(both).Count());
            // Two originals, one copy from the single call and two from the list call make 5 with
            // this last name.
            Assert.Equal(5, site.Get("api/contacts?$filter=lastName eq '" + last + "'").Count());
            // An empty contact list is a bad request.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("PUT", "api/contacts/duplicate", new { contacts = new string[0] }).StatusCode);
        }

        [Fact]
        public void AccessLevelsAreReadAndSetForContactsCompaniesAndGroups()
        {
            var contact = NewContact("Priv", Unique("La"));
            var company = (string)Read(site.Send("POST", "api/companies", new { name = Unique("Access co ") }))["id"];
            var group = (string)Read(site.Send("POST", "api/groups", new { name = Unique("Access group ") }))["id"];

            // Contacts and companies are set to Private and the group to Admin. Each is first
            // checked to differ, so a read after the PUT shows a real change. The type is sent by
            // name and read back as its number.
            foreach (var (url, type) in new[] { ("api/contacts/" + contact, AccessTypes.Private), ("api/companies/" + company, AccessTypes.Private), ("api/groups/" + group, AccessTypes.Admin) })
            {
                Assert.NotEqual((int)type, (int)site.Get(url + "/access")["type"]);
                var set = site.Send("PUT", url + "/access", new { type = type.ToString() });
                Assert.Equal(HttpStatusCode.OK, set.StatusCode);
                Assert.Equal((int)type, (int)site.Get(url + "/access")["type"]);
            }
        }

        [Fact]
        public void WebInfoLinksAreListedAndOneIsReplaced()
        {
            foreach (var entity in new[] { "contacts", "companies" })
            {
                var groups = site.Get("api/" + entity + "/webinfo");
                var group = groups.First();
                var link = group["hyperLinks"].First();
                var href = "https://example.org/" + Unique("w");

                // The first link of the first group is renamed with a new href, and the change is
                // checked within that group. The change stays in place after the test.
                var put = site.Send("PUT", "api/" + entity + "/webinfo/" + group["id"] + "/HyperLink/" + link["id"], new { id = link["id"], name = "Renamed", href });

                Assert.Equal(HttpStatusCode.OK, put.StatusCode);
                var links = site.Get("api/" + entity + "/webinfo").First(g => (string)g["id"] == (string)group["id"])["hyperLinks"];
                Assert.Contains(links, l => (string)l["name"] == "Renamed" && (string)l["href"] == href);
                // An empty link name is refused.
                Assert.Equal(HttpStatusCode.BadRequest, site.Send("PUT", "api/" + entity + "/webinfo/" + group["id"] + "/HyperLink/" + link["id"], new { id = link["id"], name = "", href }).StatusCode);
            }
        }

        [Fact]
        public void AHotLeadSubscriptionIsSetForAKnownContactOnly()
        {
            var id = NewContact("Hot", Unique("Lh"));

            Assert.Equal(HttpStatusCode.NoContent, site.Send("PUT", "api/contacts/" + id + "/hotlead-subscription?active=true").StatusCode);
            // An unknown contact id is not found rather than quietly subscribed.
            Assert.Equal(HttpStatusCode.NotFound, site.Send("PUT", "api/contacts/" + Guid.NewGuid() + "/hotlead-subscription?active=true").StatusCode);
        }

        [Fact]
        public void OpportunitiesAreLinkedToContactsCompaniesAndGroupsFromEitherSide()
        {
            var name = Unique("Deal ");
            var opportunity = (string)Read(site.Send("POST", "api/opportunities", new { name, estimatedCloseDate = DateTime.UtcNow.AddDays(30) }))["id"];
            var contact = NewContact("Buyer", Unique("Lo"));
            var other = NewContact("Seller", Unique("Lo"));
            var company = (string)Read(site.Send("POST", "api/companies", new { name }))["id"];
            var group = (string)Read(site.Send("POST", "api/groups", new { name }))["id"];
            var url = "api/opportunities/" + opportunity;

            // Links are made by four route forms: by id from the opportunity, by id from the
            // contact, by body list for companies and by id for groups.
            Assert.True(site.Send("PUT", url + "/associated-contacts/" + contact).IsSuccessStatusCode);
            Assert.True(site.Send("PUT", "api/contacts/" + other + "/associated-opportunities/" + opportunity).IsSuccessStatusCode);
            Assert.True(site.Send("PUT", url + "/associated-companies", new { companies = new[] { company } }).IsSuccessStatusCode);
            Assert.True(site.Send("PUT", url + "/associated-groups/" + group).IsSuccessStatusCode);

            Assert.Equal(new[] { contact, other }.OrderBy(i => i), site.Get(url + "/associated-contacts").Select(c => (string)c["id"]).OrderBy(i => i));
            Assert.Equal(new[] { opportunity }, site.Get("api/contacts/" + contact + "/associated-opportunities").Select(o => (string)o["id"]));
            Assert.Equal(new[] { company }, site.Get(url + "/associated-companies").Select(c => (string)c["id"]));
            Assert.Equal(new[] { group }, site.Get(url + "/groups").Select(g => (string)g["id"]));
            // The shorter contacts route counts the same two linked contacts.
            Assert.Equal(2, site.Get(url + "/contacts").Count());

            // Both contacts are unlinked by one body list, the company by id and the group by body
            // list.
            Assert.True(site.Send("DELETE", url + "/associated-contacts", new { contacts = new[] { contact, other } }).IsSuccessStatusCode);
            Assert.True(site.Send("DELETE", url + "/associated-companies/" + company).IsSuccessStatusCode);
            Assert.True(site.Send("DELETE", url + "/associated-groups", new { groups = new[] { group } }).IsSuccessStatusCode);
            Assert.Empty(site.Get(url + "/associated-contacts"));
            Assert.Empty(site.Get(url + "/associated-companies"));
            Assert.Empty(site.Get(url + "/associated-groups"));
        }

        [Fact]
        public void ADateFilterTakesTheWholeSecondItNames()
        {
            var last = Unique("Lt");
            var id = NewContact("Tim", last);
            // The created time is cut to whole seconds in UTC, dropping any fraction.
            var created = ((DateTime)site.Get("api/contacts/" + id)["created"]).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");

            int Count(string op) => site.Get("api/contacts?$filter=lastName eq '" + last + "' and created " + op + " " + created).Count();

            // If created is 10:15:30.250, a filter at 10:15:30 takes the whole of that second. So
            // gt and lt find nothing, while ge and le find the contact.
            Assert.Equal(new[] { 0, 1, 1, 0 }, new[] { Count("gt"), Count("ge"), Count("le"), Count("lt") });
        }
    }
}
