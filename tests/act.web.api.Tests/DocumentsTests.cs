using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace act.web.api.Tests
{
    public class DocumentsTests : IClassFixture<Site>
    {
        readonly Site site;

        public DocumentsTests(Site site)
        {
            this.site = site;
        }

        static StringContent Json(object body) => new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");

        static string Unique(string what) => what + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        Guid NewContact()
        {
            var contact = site.Framework.Contacts.CreateContact();
            contact["FULLNAME"] = Unique("Contact");
            contact.Update();
            return contact.ID;
        }

        HttpResponseMessage Post(string uri, int type, string regarding, Guid contact) =>
            site.Client.PostAsync(uri, Json(new { HistoryTypeID = type, Regarding = regarding, StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow, Contacts = new[] { new { ID = contact } } })).Result;

        bool Lists(string uri, string id) => JArray.Parse(site.Client.GetStringAsync(uri).Result).Any(h => (string)h["id"] == id);

        [Fact]
        public void ADocumentIsPostedListedChangedAndDeleted()
        {
            var contact = NewContact();
            var regarding = Unique("Document");
            var posted = Post("api/documents", -1, regarding, contact);
            Assert.Equal(HttpStatusCode.Created, posted.StatusCode);
            var id = (string)JObject.Parse(posted.Content.ReadAsStringAsync().Result)["id"];

            Assert.Equal(regarding, (string)JObject.Parse(site.Client.GetStringAsync("api/documents/" + id).Result)["regarding"]);
            Assert.True(Lists("api/documents?$filter=Regarding eq '" + regarding + "'", id));
            Assert.True(Lists("api/contacts/" + contact + "/documents", id));

            var put = site.Client.PutAsync("api/documents/" + id, Json(new { ID = id, HistoryTypeID = -1, Regarding = regarding + " put", StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow, Contacts = new[] { new { ID = contact } } })).Result;
            Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            Assert.Equal(regarding + " put", (string)JObject.Parse(site.Client.GetStringAsync("api/documents/" + id).Result)["regarding"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/documents/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/documents/" + id).Result.StatusCode);
        }

        [Fact]
        public void ADocumentListsUnderEachRecordItIsLinkedTo()
        {
            var company = site.Framework.Companies.CreateCompany();
            company["NAME"] = Unique("Company");
            company.Update();
            var group = site.Framework.Groups.CreateGroup();
            group["NAME"] = Unique("Group");
            group.Update();
            var opportunity = site.Framework.Opportunities.CreateOpportunity();
            opportunity["NAME"] = Unique("Opportunity");
            opportunity.Update();

            var posted = site.Client.PostAsync("api/documents", Json(new
            {
                HistoryTypeID = -1,
                Regarding = Unique("Linked"),
                StartTime = DateTime.UtcNow,
                EndTime = DateTime.UtcNow,
                Companies = new[] { new { ID = company.ID } },
                Groups = new[] { new { ID = group.ID } },
                Opportunities = new[] { new { ID = opportunity.ID } }
            })).Result;
            var id = (string)JObject.Parse(posted.Content.ReadAsStringAsync().Result)["id"];

            foreach (var uri in new[] { "api/companies/" + company.ID, "api/groups/" + group.ID, "api/opportunities/" + opportunity.ID })
            {
                Assert.True(Lists(uri + "/documents", id), uri);
            }
        }

        [Fact]
        public void DocumentsAndHistoryItemsStayApart()
        {
            var contact = NewContact();
            var document = (string)JObject.Parse(Post("api/documents", -1, Unique("Paper"), contact).Content.ReadAsStringAsync().Result)["id"];
            var item = (string)JObject.Parse(Post("api/history", 1, Unique("Call"), contact).Content.ReadAsStringAsync().Result)["id"];

            Assert.Equal(new[] { document }, JArray.Parse(site.Client.GetStringAsync("api/contacts/" + contact + "/documents").Result).Select(h => (string)h["id"]));
            Assert.Equal(new[] { item }, JArray.Parse(site.Client.GetStringAsync("api/contacts/" + contact + "/history").Result).Select(h => (string)h["id"]));
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/documents/" + item).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/history/" + document).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/documents/" + item).Result.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Post("api/documents", 1, "not a document", contact).StatusCode);
        }
    }
}
