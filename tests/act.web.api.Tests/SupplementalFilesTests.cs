/*
 * Tests the supplemental-file routes of the in-memory Site. These upload, download and delete the
 * single attachment of notes, documents, histories and activities, post a template, and read
 * layouts. Records are created through the API with a freshly made contact linked, then files are
 * sent as multipart form data with a part named file. For the template test, HttpContext.Current
 * is set to a simulated ASP.NET request carrying the same multipart bytes and cleared afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class SupplementalFilesTests : IClassFixture<Site>
    {
        readonly Site site;

        public SupplementalFilesTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Turns the anonymous body into a JObject and adds a Contacts array holding one new
        /// contact's ID. It posts the result, requires 201 Created, and returns the answer's
        /// lowercase id property.
        /// </summary>
        string NewRecord(string uri, object body)
        {
            var json = JObject.FromObject(body);
            json["Contacts"] = new JArray(new JObject { ["ID"] = site.NewContact() });
            var response = site.Client.PostAsync(uri, Json(json)).Result;
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            return (string)JObject.Parse(response.Content.ReadAsStringAsync().Result)["id"];
        }

        HttpResponseMessage Upload(string uri, string fileName, byte[] bytes)
        {
            // One form part named file, carrying the given file name, typed as octet-stream.
            var file = new ByteArrayContent(bytes);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            var form = new MultipartFormDataContent { { file, "file", fileName } };
            var posted = site.Client.PostAsync(uri, form);
            // Answered at once: an upload left waiting on the user's session lock fails here.
            Assert.True(posted.Wait(TimeSpan.FromSeconds(30)));
            return posted.Result;
        }

        [Fact]
        public void AFileAttachedToANoteDownloadsIdenticalAndIsDeleted()
        {
            var id = NewRecord("api/notes", new { NoteText = Unique("Note") });
            // Builds 3000 bytes of i*7 truncated to a byte, so values wrap around. For example,
            // i=37 gives 259, which is stored as 3.
            var bytes = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();

            var posted = Upload("api/attachments/notes/" + id, "report.bin", bytes);
            // A successful upload answers 202 Accepted. The note then reports the uploaded file
            // name as attachment.displayName.
            Assert.Equal(HttpStatusCode.Accepted, posted.StatusCode);
            Assert.Equal("report.bin", (string)JObject.Parse(site.Client.GetStringAsync("api/notes/" + id).Result)["attachment"]["displayName"]);

            var download = site.Client.GetAsync("api/attachments/notes/" + id).Result;
            Assert.Equal(HttpStatusCode.OK, download.StatusCode);
            Assert.Equal(bytes, download.Content.ReadAsByteArrayAsync().Result);

            // Delete answers 204, and a later download answers 404, so the attachment is really
            // gone.
            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/attachments/notes/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/attachments/notes/" + id).Result.StatusCode);
        }

        [Fact]
        public void AFileAttachedToADocumentOrAHistoryDownloadsIdenticalByEitherRoute()
        {
            // Two records are made with different HistoryTypeID values, each linked to its own new
            // contact.
            var document = NewRecord("api/documents", new { HistoryTypeID = -1, Regarding = Unique("Document"), StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow });
            var history = NewRecord("api/history", new { HistoryTypeID = 1, Regarding = Unique("Call"), StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow });
            var paper = Encoding.UTF8.GetBytes("the signed paper");
            var minutes = Encoding.UTF8.GetBytes("the minutes of the call");

            Assert.Equal(HttpStatusCode.Accepted, Upload("api/attachments/documents/" + document, "paper.txt", paper).StatusCode);
            Assert.Equal(HttpStatusCode.Accepted, Upload("api/attachments/history/" + history, "minutes.txt", minutes).StatusCode);

            // Each file is read through the other record kind's route, so both routes reach the
            // same attachment. A delete through one route is likewise seen as 404 through the
            // other.
            Assert.Equal(paper, site.Client.GetByteArrayAsync("api/attachments/history/" + document).Result);
            Assert.Equal(minutes, site.Client.GetByteArrayAsync("api/attachments/documents/" + history).Result);
            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/attachments/history/" + document).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/attachments/documents/" + document).Result.StatusCode);
        }

        [Fact]
        public void AFileAttachedToATaskDownloadsIdentical()
        {
            var contact = site.NewContact();
            // Starts at 09:00 UTC tomorrow. The id is read case-insensitively because this answer
            // is parsed without NewRecord.
            var start = DateTime.UtcNow.Date.AddDays(1).AddHours(9);
            var task = site.Client.PostAsync("api/tasks", Json(new { Subject = Unique("Task"), StartTime = start, EndTime = start.AddHours(1), ActivityTypeName = "Call", Contacts = new[] { new { ID = contact } } })).Result;
            var id = (string)JObject.Parse(task.Content.ReadAsStringAsync().Result).GetValue("id", StringComparison.OrdinalIgnoreCase);
            var agenda = Encoding.UTF8.GetBytes("1. budget\n2. dates\n");

            Assert.Equal(HttpStatusCode.Accepted, Upload("api/attachments/activities/" + id, "agenda.txt", agenda).StatusCode);
            Assert.Equal(agenda, site.Client.GetByteArrayAsync("api/attachments/activities/" + id).Result);
            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/attachments/activities/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/attachments/activities/" + id).Result.StatusCode);
        }

        [Fact]
        public void ASecondFileIsRefusedUntilTheFirstIsDeleted()
        {
            var id = NewRecord("api/notes", new { NoteText = Unique("Note") });
            Assert.Equal(HttpStatusCode.Accepted, Upload("api/attachments/notes/" + id, "first.txt", Encoding.UTF8.GetBytes("first")).StatusCode);

            // The second upload answers 409 Conflict and names the file already attached. The
            // stored content stays that of the first file.
            var second = Upload("api/attachments/notes/" + id, "second.txt", Encoding.UTF8.GetBytes("second"));

            Assert.Equal(HttpStatusCode.Conflict, second.StatusCode);
            Assert.Contains("first.txt", second.Content.ReadAsStringAsync().Result);
            Assert.Equal("first", site.Client.GetStringAsync("api/attachments/notes/" + id).Result);
        }

        [Fact]
        public void AnUnknownRecordOrABodyThatIsNotMultipartIsRefused()
        {
            // Random GUIDs name records that do not exist: GET and DELETE answer 404. A JSON body
            // answers 415 even for an unknown record, so the multipart check comes first.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/attachments/notes/" + Guid.NewGuid()).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/attachments/history/" + Guid.NewGuid()).Result.StatusCode);
            Assert.Equal(HttpStatusCode.UnsupportedMediaType, site.Client.PostAsync("api/attachments/notes/" + Guid.NewGuid(), Json(new { file = "x" })).Result.StatusCode);
        }

        /// <summary>The host's view of an upload: the action reads the body through HttpContext.Current.</summary>
        sealed class HostedUpload : SimpleWorkerRequest
        {
            /// <summary>
            /// Holds the whole multipart body, handed to ASP.NET as already preloaded.
            /// </summary>
            readonly byte[] body;

            /// <summary>
            /// Virtual root "/", the temp folder as physical path, page api/templates, empty query,
            /// and output discarded.
            /// </summary>
            public HostedUpload(byte[] body) : base("/", Path.GetTempPath(), "api/templates", "", TextWriter.Null)
            {
                this.body = body;
            }

            public override byte[] GetPreloadedEntityBody() => body;

            public override bool IsEntireEntityBodyIsPreloaded() => true;

            /// <summary>
            /// Answers Content-Length with the body's size. Every other known header falls back to
            /// the base request.
            /// </summary>
            public override string GetKnownRequestHeader(int index) => index == HeaderContentLength ? body.Length.ToString() : base.GetKnownRequestHeader(index);
        }

        [Fact]
        public void AnUploadedTemplateIsKeptInTheTemplatesFolder()
        {
            var name = Unique("letter") + ".adt";
            // 2000 bytes of i*13 truncated to a byte, so the file is not uniform.
            var bytes = Enumerable.Range(0, 2000).Select(i => (byte)(i * 13)).ToArray();
            var file = new ByteArrayContent(bytes);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            var form = new MultipartFormDataContent { { file, "file", name } };
            // Buffering the form makes the bytes placed in HttpContext identical to those posted,
            // including the multipart boundary.
            form.LoadIntoBufferAsync().Wait();

            HttpContext.Current = new HttpContext(new HostedUpload(form.ReadAsByteArrayAsync().Result));
            try
            {
                Assert.Equal(HttpStatusCode.NoContent, site.Client.PostAsync("api/templates", form).Result.StatusCode);
            }
            finally
            {
                // Clears the context so later tests in the class do not see it. It then re-applies
                // the application settings, as the Site's handler does before each request.
                HttpContext.Current = null;
                Install.KeepTheApplicationSettings();
            }
            // The template must land under the database's data root, in a templates folder, with
            // its uploaded name and identical bytes.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(site.Framework.ActDatabase.GetDataRootPath(), "templates", name)));
        }

        [Fact]
        public void LayoutsAreListedAndServedAsXmlOrJson()
        {
            // The layout that ships in the install folder.
            var name = "Contact.cly";
            // Contact.cly must appear among the listed layouts by name.
            Assert.Contains(site.Get("api/layouts"), l => (string)l["name"] == name);
            var xml = site.Client.GetAsync("api/layouts/" + name).Result;
            // With no Accept header the layout is served as XML.
            Assert.Equal("application/xml", xml.Content.Headers.ContentType.MediaType);
            Assert.Contains("<field name=\"FULLNAME\"", xml.Content.ReadAsStringAsync().Result);

            var request = new HttpRequestMessage(HttpMethod.Get, "api/layouts/" + name);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Asking for JSON converts the XML, where attributes become properties prefixed with
            // @, so the first field's name is read as @name.
            var json = JObject.Parse(site.Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal("FULLNAME", (string)json["layout"]["field"][0]["@name"]);

            // A layout that does not exist answers 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/layouts/none.cly").Result.StatusCode);
        }
    }
}
