/*
 * Exercises the group routes over HTTP. Groups are created, read, filtered, patched, replaced and
 * deleted. Subgroups and contacts are linked and unlinked from both the group and the contact
 * side. Dynamic criteria are stored, read and previewed. New posts a body, requires 201 and
 * returns the new id, which later routes are built from. Names take values from Unique so filters
 * and previews can pick out the rows each test made. The deprecated groups/{id}/contacts routes
 * are checked beside their associated-contacts counterparts.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class GroupsTests : IClassFixture<Site>
    {
        readonly Site site;

        public GroupsTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Posts the body through site.Send, fails the test unless the answer is 201, and returns
        /// the id from the parsed body as a string.
        /// </summary>
        string New(string url, object body)
        {
            var created = site.Send("POST", url, body);
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            return (string)Read(created)["id"];
        }

        [Fact]
        public void GroupsArePostedReadFilteredChangedAndDeleted()
        {
            var name = Unique("Grp ");
            var id = New("api/groups", new { name = name + " A", description = "first" });
            New("api/groups", new { name = name + " B" });

            Assert.Equal("first", (string)site.Get("api/groups/" + id)["description"]);
            // startswith with orderby name desc must return exactly the two groups, B before A.
            Assert.Equal(new[] { name + " B", name + " A" }, site.Get("api/groups?$filter=startswith(name, '" + name + "')&$orderby=name desc").Select(g => (string)g["name"]));

            // PATCH changes only the fields sent, so after the rename the description stays
            // "first".
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", "api/groups/" + id, new { id, name = name + " C" }).StatusCode);
            Assert.Equal("first", (string)site.Get("api/groups/" + id)["description"]);
            // PUT replaces the whole record, so the description it leaves out is read back as
            // null.
            Assert.Equal(HttpStatusCode.OK, site.Send("PUT", "api/groups/" + id, new { id, name = name + " D" }).StatusCode);
            var read = site.Get("api/groups/" + id);
            Assert.Equal(name + " D", (string)read["name"]);
            Assert.Null((string)read["description"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/groups/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/groups/" + id).Result.StatusCode);
        }

        [Fact]
        public void ASubgroupIsAnAssociatedGroupOfItsParent()
        {
            var parent = New("api/groups", new { name = Unique("Parent ") });
            var child = New("api/groups", new { name = Unique("Child "), parentID = parent });

            // A group posted with parentID shows under both associated-groups and groups of its
            // parent.
            Assert.Equal(new[] { child }, site.Get("api/groups/" + parent + "/associated-groups").Select(g => (string)g["id"]));
            Assert.Equal(new[] { child }, site.Get("api/groups/" + parent + "/groups").Select(g => (string)g["id"]));
        }

        [Fact]
        public void ContactsAndGroupsAreLinkedAndUnlinkedFromEitherSide()
        {
            var group = New("api/groups", new { name = Unique("Members ") });
            var other = New("api/groups", new { name = Unique("Others ") });
            var one = New("api/contacts", new { firstName = "One", lastName = Unique("L") });
            var two = New("api/contacts", new { firstName = "Two", lastName = Unique("L") });

            // Links from the group side, one contact per route.
            Assert.True(site.Send("PUT", "api/groups/" + group + "/associated-contacts/" + one).IsSuccessStatusCode);
            // Links from the contact side, several groups in one body.
            Assert.True(site.Send("PUT", "api/contacts/" + two + "/associated-groups", new { groups = new[] { group, other } }).IsSuccessStatusCode);

            // Both sides are sorted before comparing, since the order of these lists is not
            // asserted.
            Assert.Equal(new[] { one, two }.OrderBy(i => i), site.Get("api/groups/" + group + "/associated-contacts").Select(c => (string)c["id"]).OrderBy(i => i));
            Assert.Equal(new[] { group, other }.OrderBy(i => i), site.Get("api/contacts/" + two + "/associated-groups").Select(g => (string)g["id"]).OrderBy(i => i));
            Assert.Equal(new[] { group }, site.Get("api/contacts/" + one + "/groups").Select(g => (string)g["id"]));
            // group-contacts takes a comma-separated ids list and returns two entries for these
            // two ids; without ids it answers 400.
            Assert.Equal(2, site.Get("api/group-contacts?ids=" + group + "," + other).Count());
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.GetAsync("api/group-contacts").Result.StatusCode);

            // Unlinks from the contact side by route id, then from the group side by a body list.
            Assert.True(site.Send("DELETE", "api/contacts/" + two + "/associated-groups/" + other).IsSuccessStatusCode);
            Assert.True(site.Send("DELETE", "api/groups/" + group + "/associated-contacts", new { contacts = new[] { one } }).IsSuccessStatusCode);
            // The group keeps only contact two, and the other group is left with no contacts.
            Assert.Equal(new[] { two }, site.Get("api/groups/" + group + "/associated-contacts").Select(c => (string)c["id"]));
            Assert.Empty(site.Get("api/groups/" + other + "/associated-contacts"));
        }

        [Fact]
        public void TheDeprecatedGroupContactRoutesLinkReadAndUnlink()
        {
            var group = New("api/groups", new { name = Unique("Old ") });
            var contact = New("api/contacts", new { firstName = "Old", lastName = Unique("L") });

            Assert.True(site.Send("PUT", "api/groups/" + group + "/contacts/" + contact).IsSuccessStatusCode);
            // The deprecated route can also read one linked contact by its id.
            Assert.Equal(contact, (string)site.Get("api/groups/" + group + "/contacts/" + contact)["id"]);
            Assert.Equal(new[] { contact }, site.Get("api/groups/" + group + "/contacts").Select(c => (string)c["id"]));
            Assert.True(site.Send("DELETE", "api/groups/" + group + "/contacts/" + contact).IsSuccessStatusCode);
            // Unlinking through the deprecated route also empties the contact's associated-groups.
            Assert.Empty(site.Get("api/contacts/" + contact + "/associated-groups"));
        }

        [Fact]
        public void DynamicCriteriaAreStoredReadAndPreviewed()
        {
            var last = Unique("Dyn");
            New("api/contacts", new { firstName = "Dyn", lastName = last });
            var group = New("api/groups", new { name = Unique("Dynamic ") });
            // One criterion matching the contact's last name exactly; @operator escapes the C#
            // keyword so the JSON property is named operator.
            var criteria = new[] { new { table = "CONTACT", column = "LASTNAME", dataType = "Text", @operator = "EqualTo", value = last, logicalOperator = "None" } };

            // Criteria are stored under api/lists/{group}, a different root from the group routes.
            Assert.True(site.Send("PUT", "api/lists/" + group + "/dynamic-criteria", criteria).IsSuccessStatusCode);
            var stored = site.Get("api/lists/" + group + "/dynamic-criteria").Single();
            Assert.Equal("LASTNAME", (string)stored["column"]);
            Assert.Equal(last, (string)stored["value"]);

            // Preview runs the criteria without a group and must find exactly the contact posted
            // above.
            var preview = site.Send("POST", "api/dynamic-list/contact-preview", criteria);
            Assert.Equal(HttpStatusCode.OK, preview.StatusCode);
            Assert.Equal(new[] { last }, Read(preview).Select(c => (string)c["lastName"]));
            Assert.Contains(site.Get("api/dynamic-list/metadata"), m => m.ToString().Contains("LASTNAME"));
            Assert.NotEmpty(site.Get("api/dynamic-list/operators"));
        }

        [Fact]
        public void TheOtherPreviewsSearchTheirOwnRecordTypes()
        {
            var name = Unique("Prev ");
            New("api/companies", new { name });
            New("api/groups", new { name });
            var criteria = new[] { new { table = "COMPANY", column = "NAME", dataType = "Text", @operator = "Includes", value = name, logicalOperator = "None" } };
            var groupCriteria = new[] { new { table = "GROUPS", column = "NAME", dataType = "Text", @operator = "Includes", value = name, logicalOperator = "None" } };
            var opportunityCriteria = new[] { new { table = "OPPORTUNITY", column = "NAME", dataType = "Text", @operator = "Includes", value = name, logicalOperator = "None" } };

            Assert.Equal(new[] { name }, Read(site.Send("POST", "api/dynamic-list/company-preview", criteria)).Select(c => (string)c["name"]));
            Assert.Equal(new[] { name }, Read(site.Send("POST", "api/dynamic-list/group-preview", groupCriteria)).Select(c => (string)c["name"]));
            // No opportunity was made with this name, so the opportunity preview answers 200 with
            // an empty list.
            var opportunities = site.Send("POST", "api/dynamic-list/opportunity-preview", opportunityCriteria);
            Assert.Equal(HttpStatusCode.OK, opportunities.StatusCode);
            Assert.Empty(Read(opportunities));
        }

        [Fact]
        public void AGroupsCriteriaAreSetFromAContactFilter()
        {
            var last = Unique("Crit");
            var group = New("api/groups", new { name = Unique("Filtered ") });

            // A PUT with an OData $filter and no body is stored as the group's criteria and
            // answers 204.
            Assert.Equal(HttpStatusCode.NoContent, site.Send("PUT", "api/groups/" + group + "/contacts?$filter=lastName eq '" + last + "'").StatusCode);

            var stored = site.Get("api/lists/" + group + "/dynamic-criteria").Single();
            Assert.Equal(last, (string)stored["value"]);
            // The same request for an unknown group answers 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Send("PUT", "api/groups/" + Guid.NewGuid() + "/contacts?$filter=lastName eq 'x'").StatusCode);
        }
    }
}
