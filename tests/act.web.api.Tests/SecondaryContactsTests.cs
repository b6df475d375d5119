/*
 * Tests secondary contacts, which live under a primary contact's route. It covers creating,
 * reading, partial and full updates, deleting, promoting one to a contact of its own, and the rule
 * that a secondary contact is only found under its own primary contact. Each test gives its
 * records a Unique last name so filters on lastName find only its own rows.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class SecondaryContactsTests : IClassFixture<Site>
    {
        readonly Site site;

        public SecondaryContactsTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Creates a primary contact through the API and returns its id.
        /// </summary>
        string NewContact(string last) => (string)Read(site.Send("POST", "api/contacts", new { firstName = "Main", lastName = last }))["id"];

        [Fact]
        public void SecondaryContactsArePostedReadChangedAndDeletedUnderTheirContact()
        {
            var last = Unique("Sc");
            var primary = NewContact(last);
            var url = "api/contacts/" + primary + "/secondary-contacts";

            var created = site.Send("POST", url, new { firstName = "Assistant", lastName = last, businessPhone = "555-0400" });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (string)Read(created)["id"];
            // The Location of a new secondary contact points to the plain contacts route, not the
            // nested one.
            Assert.Equal("/api/contacts/" + id, created.Headers.Location.AbsolutePath);

            Assert.Equal(new[] { id }, site.Get(url).Select(c => (string)c["id"]));
            // A secondary contact does not appear in the main contacts list, even with a matching
            // last name.
            Assert.DoesNotContain(site.Get("api/contacts?$filter=lastName eq '" + last + "'"), c => (string)c["id"] == id);
            // PATCH sets only the mobile phone, so the business phone must still read 555-0400.
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", url + "/" + id, new { id, mobilePhone = "555-0401" }).StatusCode);
            var read = site.Get(url + "/" + id);
            Assert.Equal("555-0400", (string)read["businessPhone"]);
            Assert.Equal("555-0401", (string)read["mobilePhone"]);
            // PUT omits businessPhone, so it comes back null.
            Assert.Equal(HttpStatusCode.OK, site.Send("PUT", url + "/" + id, new { id, fullName = "Aide " + last, firstName = "Aide", lastName = last }).StatusCode);
            read = site.Get(url + "/" + id);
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
            var id = (string)Read(site.Send("POST", url, new { firstName = "Deputy", lastName = last }))["id"];

            // Promote takes no body.
            Assert.True(site.Send("PUT", url + "/" + id + "/promote").IsSuccessStatusCode);

            // After promotion, the contact is gone from the secondary list and found in the main
            // contacts list under the same id.
            Assert.Empty(site.Get(url));
            Assert.Contains(site.Get("api/contacts?$filter=lastName eq '" + last + "'"), c => (string)c["id"] == id);
        }

        [Fact]
        public void ASecondaryContactIsFoundOnlyUnderItsOwnContact()
        {
            var last = Unique("So");
            var primary = NewContact(last);
            var other = NewContact(last);
            var id = (string)Read(site.Send("POST", "api/contacts/" + primary + "/secondary-contacts", new { firstName = "Only", lastName = last }))["id"];

            // The same id under another contact is answered 404. An empty-Guid parent is answered
            // 400. Posting under an unknown parent is answered 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/contacts/" + other + "/secondary-contacts/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.GetAsync("api/contacts/" + Guid.Empty + "/secondary-contacts/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("POST", "api/contacts/" + Guid.NewGuid() + "/secondary-contacts", new { firstName = "Lost" }).StatusCode);
        }
    }
}
