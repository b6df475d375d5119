/*
 * Checks that documents and history items share one record shape but stay on separate routes.
 * Documents live under api/documents and contacts/{id}/documents, history items under api/history
 * and contacts/{id}/history. Each Post sends one record of a given type linked to one contact.
 * Here type -1 is accepted by the document routes and type 1 by the history routes, and a document
 * post with type 1 is refused.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class DocumentsTests : IClassFixture<Site>
    {
        readonly Site site;

        public DocumentsTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Start and end times are both set to now and one contact link is sent; the response is
        /// returned unchecked.
        /// </summary>
        HttpResponseMessage Post(string uri, int type, string regarding, Guid contact) =>
            site.Client.PostAsync(uri, Json(new { HistoryTypeID = type, Regarding = regarding, StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow, Contacts = new[] { new { ID = contact } } })).Result;

        /// <summary>
        /// True if the JSON array at uri holds a record with the given id.
        /// </summary>
        bool Lists(string uri, string id) => JArray.Parse(site.Client.GetStringAsync(uri).Result).Any(h => (string)h["id"] == id);

        [Fact]
        public void ADocumentIsPostedListedChangedAndDeleted()
        {
            var contact = site.NewContact();
            var regarding = Unique("Document");
            var posted = Post("api/documents", -1, regarding, contact);
            Assert.Equal(HttpStatusCode.Created, posted.StatusCode);
            var id = (string)JObject.Parse(posted.Content.ReadAsStringAsync().Result)["id"];

            Assert.Equal(regarding, (string)JObject.Parse(site.Client.GetStringAsync("api/documents/" + id).Result)["regarding"]);
            // OData $filter on Regarding with the value quoted; the record is then looked for by
            // id.
            Assert.True(Lists("api/documents?$filter=Regarding eq '" + regarding + "'", id));
            Assert.True(Lists("api/contacts/" + contact + "/documents", id));

            // The PUT sends the whole record again, id included, with the changed regarding.
            var put = site.Client.PutAsync("api/documents/" + id, Json(new { ID = id, HistoryTypeID = -1, Regarding = regarding + " put", StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow, Contacts = new[] { new { ID = contact } } })).Result;
            Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            Assert.Equal(regarding + " put", (string)JObject.Parse(site.Client.GetStringAsync("api/documents/" + id).Result)["regarding"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/documents/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/documents/" + id).Result.StatusCode);
        }

        [Fact]
        public void DocumentsAndHistoryItemsStayApart()
        {
            var contact = site.NewContact();
            var document = (string)JObject.Parse(Post("api/documents", -1, Unique("Paper"), contact).Content.ReadAsStringAsync().Result)["id"];
            var item = (string)JObject.Parse(Post("api/history", 1, Unique("Call"), contact).Content.ReadAsStringAsync().Result)["id"];

            // Each contact list must hold exactly the one record of its kind, so a history item
            // never shows under documents or the reverse.
            Assert.Equal(new[] { document }, JArray.Parse(site.Client.GetStringAsync("api/contacts/" + contact + "/documents").Result).Select(h => (string)h["id"]));
            Assert.Equal(new[] { item }, JArray.Parse(site.Client.GetStringAsync("api/contacts/" + contact + "/history").Result).Select(h => (string)h["id"]));
            // Reading or deleting an id through the other kind's route answers 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/documents/" + item).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/history/" + document).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/documents/" + item).Result.StatusCode);
            // A document post with type 1 is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Post("api/documents", 1, "not a document", contact).StatusCode);
        }
    }
}
