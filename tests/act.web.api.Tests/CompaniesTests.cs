/*
 * Tests company records over HTTP: create, read, filter, PATCH versus PUT, delete, and the error
 * codes. It also covers divisions under a parent and links between companies and contacts made and
 * removed from either side, including older route forms. Records are created through New, which
 * requires 201 and returns the new id. Names come from Unique, and the filters and counts depend
 * on no other records sharing those names.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class CompaniesTests : IClassFixture<Site>
    {
        readonly Site site;

        public CompaniesTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Posts the body and returns the "id" of the created record, failing unless the status is
        /// 201 Created.
        /// </summary>
        string New(string url, object body)
        {
            var created = site.Send("POST", url, body);
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            return (string)Read(created)["id"];
        }

        [Fact]
        public void CompaniesArePostedReadFilteredChangedAndDeleted()
        {
            var name = Unique("Co ");
            var first = New("api/companies", new { name = name + " A", phone = "555-0201", address = new { city = "Leeds" } });
            New("api/companies", new { name = name + " B", phone = "555-0202" });

            var read = site.Get("api/companies/" + first);
            Assert.Equal("555-0201", (string)read["phone"]);
            Assert.Equal("Leeds", (string)read["address"]["city"]);
            // Both companies start with the same name prefix, so startswith with descending order
            // gives B before A.
            var list = site.Get("api/companies?$filter=startswith(name, '" + name + "')&$orderby=name desc");
            Assert.Equal(new[] { name + " B", name + " A" }, list.Select(c => (string)c["name"]));

            // PATCH sends only the phone; the asserts below show the address is left in place.
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", "api/companies/" + first, new { id = first, phone = "555-0299" }).StatusCode);
            read = site.Get("api/companies/" + first);
            Assert.Equal("555-0299", (string)read["phone"]);
            Assert.Equal("Leeds", (string)read["address"]["city"]);
            // PUT with only a name replaces the record, so the phone, which was not sent, reads
            // back as null.
            Assert.Equal(HttpStatusCode.OK, site.Send("PUT", "api/companies/" + first, new { id = first, name = name + " C" }).StatusCode);
            read = site.Get("api/companies/" + first);
            Assert.Equal(name + " C", (string)read["name"]);
            Assert.Null((string)read["phone"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/companies/" + first).Result.StatusCode);
            // After a 204 delete, the id is no longer found.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/companies/" + first).Result.StatusCode);
        }

        [Fact]
        public void ADivisionIsListedUnderItsParentCompany()
        {
            var parent = New("api/companies", new { name = Unique("Parent ") });
            var division = New("api/companies", new { name = Unique("Division "), parentID = parent });

            var divisions = site.Get("api/companies/" + parent + "/divisions");

            Assert.Equal(new[] { division }, divisions.Select(d => (string)d["id"]));
            // The divisions route accepts an OData filter; one that matches nothing gives an empty
            // list.
            Assert.Empty(site.Get("api/companies/" + parent + "/divisions?$filter=Name eq 'none'"));
            // A division has no divisions of its own.
            Assert.Empty(site.Get("api/companies/" + division + "/divisions"));
        }

        [Fact]
        public void ContactsAndCompaniesAreLinkedAndUnlinkedFromEitherSide()
        {
            var company = New("api/companies", new { name = Unique("Linked "), address = new { city = "Leeds" } });
            var one = New("api/contacts", new { firstName = "One", lastName = Unique("L") });
            var two = New("api/contacts", new { firstName = "Two", lastName = Unique("L") });

            // One contact is linked from the company side by route id, and the other from the
            // contact side with a list of company ids in the body.
            Assert.True(site.Send("PUT", "api/companies/" + company + "/associated-contacts/" + one).IsSuccessStatusCode);
            Assert.True(site.Send("PUT", "api/contacts/" + two + "/associated-companies", new { companies = new[] { company } }).IsSuccessStatusCode);

            var contacts = site.Get("api/companies/" + company + "/associated-contacts").Select(c => (string)c["id"]).ToList();
            Assert.Equal(new[] { one, two }.OrderBy(i => i), contacts.OrderBy(i => i));
            Assert.Equal(new[] { company }, site.Get("api/contacts/" + one + "/associated-companies").Select(c => (string)c["id"]));
            // The "in" operator matches the company's city, Leeds; a list without Leeds matches
            // nothing.
            Assert.Equal(new[] { company }, site.Get("api/contacts/" + one + "/associated-companies?$filter=City in ('Leeds', 'York')").Select(c => (string)c["id"]));
            Assert.Empty(site.Get("api/contacts/" + one + "/associated-companies?$filter=City in ('York')"));
            // The shorter contacts/{id}/companies and companies/{id}/contacts routes return the
            // same links.
            Assert.Equal(new[] { company }, site.Get("api/contacts/" + two + "/companies").Select(c => (string)c["id"]));
            Assert.Equal(2, site.Get("api/companies/" + company + "/contacts").Count());

            // Unlinking is also done once from each side: by route id for one contact and by body
            // list for the other.
            Assert.True(site.Send("DELETE", "api/contacts/" + one + "/associated-companies/" + company).IsSuccessStatusCode);
            Assert.True(site.Send("DELETE", "api/companies/" + company + "/associated-contacts", new { contacts = new[] { two } }).IsSuccessStatusCode);
            Assert.Empty(site.Get("api/companies/" + company + "/associated-contacts"));
            Assert.Empty(site.Get("api/contacts/" + two + "/associated-companies"));
        }

        [Fact]
        public void TheDeprecatedCompanyContactRoutesLinkAndUnlink()
        {
            var company = New("api/companies", new { name = Unique("Old ") });
            var contact = New("api/contacts", new { firstName = "Old", lastName = Unique("L") });

            // The older companies/{id}/contacts/{id} form links and unlinks, and the result shows
            // through the associated-contacts routes.
            Assert.True(site.Send("PUT", "api/companies/" + company + "/contacts/" + contact).IsSuccessStatusCode);
            Assert.Equal(new[] { contact }, site.Get("api/companies/" + company + "/associated-contacts").Select(c => (string)c["id"]));
            Assert.True(site.Send("DELETE", "api/companies/" + company + "/contacts/" + contact).IsSuccessStatusCode);
            Assert.Empty(site.Get("api/contacts/" + contact + "/associated-companies"));
        }

        [Fact]
        public void AnEmptyOrMismatchedIdIsABadRequestAndAnUnknownCompanyIsNotFound()
        {
            var id = New("api/companies", new { name = Unique("Co ") });
            var unknown = Guid.NewGuid();

            // A body id that differs from the route id is refused before any lookup.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("PATCH", "api/companies/" + id, new { id = Guid.NewGuid(), name = "x" }).StatusCode);
            // The empty GUID is refused as a bad request, while a well-formed unknown id is not
            // found.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.GetAsync("api/companies/" + Guid.Empty).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/companies/" + unknown).Result.StatusCode);
            // PUT on an unknown id is not found; it does not create the company.
            Assert.Equal(HttpStatusCode.NotFound, site.Send("PUT", "api/companies/" + unknown, new { id = unknown, name = "x" }).StatusCode);
        }
    }
}
