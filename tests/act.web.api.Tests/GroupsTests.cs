using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace act.web.api.Tests
{
    public class GroupsTests : IClassFixture<Site>
    {
        readonly Site site;

        public GroupsTests(Site site)
        {
            this.site = site;
        }

        static StringContent Json(object body) => new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");

        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        HttpResponseMessage Send(string method, string url, object body = null) =>
            site.Client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url) { Content = body == null ? null : Json(body) }).Result;

        static JToken Read(HttpResponseMessage response) => JToken.Parse(response.Content.ReadAsStringAsync().Result);

        JToken Get(string url) => Read(site.Client.GetAsync(url).Result);

        string New(string url, object body)
        {
            var created = Send("POST", url, body);
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            return (string)Read(created)["id"];
        }

        [Fact]
        public void GroupsArePostedReadFilteredChangedAndDeleted()
        {
            var name = Unique("Grp ");
            var id = New("api/groups", new { name = name + " A", description = "first" });
            New("api/groups", new { name = name + " B" });

            Assert.Equal("first", (string)Get("api/groups/" + id)["description"]);
            Assert.Equal(new[] { name + " B", name + " A" }, Get("api/groups?$filter=startswith(name, '" + name + "')&$orderby=name desc").Select(g => (string)g["name"]));

            Assert.Equal(HttpStatusCode.OK, Send("PATCH", "api/groups/" + id, new { id, name = name + " C" }).StatusCode);
            Assert.Equal("first", (string)Get("api/groups/" + id)["description"]);
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/groups/" + id, new { id, name = name + " D" }).StatusCode);
            var read = Get("api/groups/" + id);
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

            Assert.Equal(new[] { child }, Get("api/groups/" + parent + "/associated-groups").Select(g => (string)g["id"]));
            Assert.Equal(new[] { child }, Get("api/groups/" + parent + "/groups").Select(g => (string)g["id"]));
        }

        [Fact]
        public void ContactsAndGroupsAreLinkedAndUnlinkedFromEitherSide()
        {
            var group = New("api/groups", new { name = Unique("Members ") });
            var other = New("api/groups", new { name = Unique("Others ") });
            var one = New("api/contacts", new { firstName = "One", lastName = Unique("L") });
            var two = New("api/contacts", new { firstName = "Two", lastName = Unique("L") });

            Assert.True(Send("PUT", "api/groups/" + group + "/associated-contacts/" + one).IsSuccessStatusCode);
            Assert.True(Send("PUT", "api/contacts/" + two + "/associated-groups", new { groups = new[] { group, other } }).IsSuccessStatusCode);

            Assert.Equal(new[] { one, two }.OrderBy(i => i), Get("api/groups/" + group + "/associated-contacts").Select(c => (string)c["id"]).OrderBy(i => i));
            Assert.Equal(new[] { group, other }.OrderBy(i => i), Get("api/contacts/" + two + "/associated-groups").Select(g => (string)g["id"]).OrderBy(i => i));
            Assert.Equal(new[] { group }, Get("api/contacts/" + one + "/groups").Select(g => (string)g["id"]));
            Assert.Equal(2, Get("api/group-contacts?ids=" + group + "," + other).Count());
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.GetAsync("api/group-contacts").Result.StatusCode);

            Assert.True(Send("DELETE", "api/contacts/" + two + "/associated-groups/" + other).IsSuccessStatusCode);
            Assert.True(Send("DELETE", "api/groups/" + group + "/associated-contacts", new { contacts = new[] { one } }).IsSuccessStatusCode);
            Assert.Equal(new[] { two }, Get("api/groups/" + group + "/associated-contacts").Select(c => (string)c["id"]));
            Assert.Empty(Get("api/groups/" + other + "/associated-contacts"));
        }

        [Fact]
        public void TheDeprecatedGroupContactRoutesLinkReadAndUnlink()
        {
            var group = New("api/groups", new { name = Unique("Old ") });
            var contact = New("api/contacts", new { firstName = "Old", lastName = Unique("L") });

            Assert.True(Send("PUT", "api/groups/" + group + "/contacts/" + contact).IsSuccessStatusCode);
            Assert.Equal(contact, (string)Get("api/groups/" + group + "/contacts/" + contact)["id"]);
            Assert.Equal(new[] { contact }, Get("api/groups/" + group + "/contacts").Select(c => (string)c["id"]));
            Assert.True(Send("DELETE", "api/groups/" + group + "/contacts/" + contact).IsSuccessStatusCode);
            Assert.Empty(Get("api/contacts/" + contact + "/associated-groups"));
        }

        [Fact]
        public void DynamicCriteriaAreStoredReadAndPreviewed()
        {
            var last = Unique("Dyn");
            New("api/contacts", new { firstName = "Dyn", lastName = last });
            var group = New("api/groups", new { name = Unique("Dynamic ") });
            var criteria = new[] { new { table = "CONTACT", column = "LASTNAME", dataType = "Text", @operator = "Includes", value = last, logicalOperator = "None" } };

            Assert.True(Send("PUT", "api/lists/" + group + "/dynamic-criteria", criteria).IsSuccessStatusCode);
            var stored = Get("api/lists/" + group + "/dynamic-criteria").Single();
            Assert.Equal("LASTNAME", (string)stored["column"]);
            Assert.Equal(last, (string)stored["value"]);

            var preview = Send("POST", "api/dynamic-list/contact-preview", criteria);
            Assert.Equal(HttpStatusCode.OK, preview.StatusCode);
            Assert.Equal(new[] { last }, Read(preview).Select(c => (string)c["lastName"]));
            Assert.Equal(new[] { last }, Read(Send("POST", "api/dynamic-list/preview", criteria)).Select(c => (string)c["lastName"]));
            Assert.Contains(Get("api/dynamic-list/metadata"), m => m.ToString().Contains("LASTNAME"));
            Assert.NotEmpty(Get("api/dynamic-list/operators"));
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

            Assert.Equal(new[] { name }, Read(Send("POST", "api/dynamic-list/company-preview", criteria)).Select(c => (string)c["name"]));
            Assert.Equal(new[] { name }, Read(Send("POST", "api/dynamic-list/group-preview", groupCriteria)).Select(c => (string)c["name"]));
            var opportunities = Send("POST", "api/dynamic-list/opportunity-preview", opportunityCriteria);
            Assert.Equal(HttpStatusCode.OK, opportunities.StatusCode);
            Assert.Empty(Read(opportunities));
        }

        [Fact]
        public void AGroupsCriteriaAreSetFromAContactFilter()
        {
            var last = Unique("Crit");
            var group = New("api/groups", new { name = Unique("Filtered ") });

            Assert.Equal(HttpStatusCode.NoContent, Send("PUT", "api/groups/" + group + "/contacts?$filter=lastName eq '" + last + "'").StatusCode);

            var stored = Get("api/lists/" + group + "/dynamic-criteria").Single();
            Assert.Equal(last, (string)stored["value"]);
            Assert.Equal(HttpStatusCode.NotFound, Send("PUT", "api/groups/" + Guid.NewGuid() + "/contacts?$filter=lastName eq 'x'").StatusCode);
        }
    }
}
