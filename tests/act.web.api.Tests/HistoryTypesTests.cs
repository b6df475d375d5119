/*
 * Checks the history-type routes over HTTP on the site shared through the Site class fixture. The
 * routes cover listing, lookup by numeric id or by name, the types under a task type, and the
 * document-only Attachment type. The two helpers block on .Result, parse the body as a JSON array
 * or object and pull out "name", so each request completes before its assertion runs. Most routes
 * are asked both with and without the hyphen, and both spellings must return the same data.
 */
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace act.web.api.Tests
{
    public class HistoryTypesTests : IClassFixture<Site>
    {
        readonly Site site;

        public HistoryTypesTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Keeps the names in the order the server sends them, so an equality check against this
        /// array also compares order.
        /// </summary>
        string[] Names(string uri) => JArray.Parse(site.Client.GetStringAsync(uri).Result).Select(t => (string)t["name"]).ToArray();

        string Name(string uri) => (string)JObject.Parse(site.Client.GetStringAsync(uri).Result)["name"];

        [Fact]
        public void HistoryTypesAreListedAndFoundByIdNameAndTaskType()
        {
            Assert.Contains("Meeting Held", Names("api/history-types"));
            // Assert.Equal on two arrays compares element by element, so both spellings must list
            // the same names in the same order.
            Assert.Equal(Names("api/history-types"), Names("api/historytypes"));
            Assert.Equal("Call Completed", Name("api/history-types/1"));
            // The name is URL-escaped in the path (%20 for the space), and the lookup by name must
            // return id 1, the same type that /1 returns.
            Assert.Equal(1, (int)JObject.Parse(site.Client.GetStringAsync("api/history-types/Call%20Completed").Result)["id"]);
            Assert.Equal("Call Completed", Name("api/historytypes/Call%20Completed"));

            // For the Call task type (id 1), "Common" is expected as well as the four call kinds.
            var calls = new[] { "Call Completed", "Call Attempted", "Call Left Message", "Call Received", "Common" };
            foreach (var uri in new[] { "api/task-types/1/history-types", "api/task-types/Call/history-types", "api/activity-types/1/history-types", "api/activitytypes/Call/historytypes" })
            {
                // Both sides are sorted because the test does not fix order across these routes;
                // the sets must match exactly, with no extra names.
                Assert.Equal(calls.OrderBy(n => n), Names(uri).OrderBy(n => n));
            }
            // The OData-style $filter narrows task type 2's list to the one matching entry.
            Assert.Equal(new[] { "Meeting Held" }, Names("api/task-types/2/history-types?$filter=Name eq 'Meeting Held'"));
        }

        [Fact]
        public void DocumentTypesAreTheAttachmentTypeOnly()
        {
            Assert.Equal(new[] { "Attachment" }, Names("api/documents/history-types"));
            Assert.Equal(new[] { "Attachment" }, Names("api/documents/historytypes"));
            Assert.Equal("Attachment", Name("api/documents/history-types/Attachment"));
            Assert.DoesNotContain("Attachment", Names("api/task-types/1/history-types"));
            // A type that exists but is not a document type answers 404 under the documents route.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/documents/history-types/Call%20Completed").Result.StatusCode);
        }

        [Fact]
        public void AnUnknownOrNegativeTypeIsAnswered()
        {
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/history-types/999").Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/history-types/No%20such%20type").Result.StatusCode);
            // A negative id is refused as a bad request, while an unknown positive id or name
            // gives 404.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.GetAsync("api/history-types/-1").Result.StatusCode);
            // An unknown task type answers an empty list, not 404.
            Assert.Empty(Names("api/task-types/999/history-types"));
        }
    }
}
