/*
 * Starts the real site by running the repository's start script under bash on a free loopback
 * port, then tests it over HTTP. StartedSite's constructor finds the repository root and picks a
 * port. It launches the script and polls api/system until it answers OK. Dispose sends SIGTERM to
 * the script and waits for it to end. The tests check the HTML pages and that signing on as Admin
 * to Demo is refused with the licence message. They also check the swagger document's content and
 * gzip compression of its response.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace act.web.api.Tests
{
    /// <summary>
    /// The site as ./start serves it (the ASP.NET host behind nginx) on a free port, for what needs
    /// the real host: the pages, the start step of Application_Start, swagger and compression.
    /// </summary>
    public sealed class StartedSite : IDisposable
    {
        readonly Process start;

        public StartedSite()
        {
            var repository = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries' folder until it reaches a directory that contains a
            // file named start.
            while (!File.Exists(Path.Combine(repository.FullName, "start")))
                repository = repository.Parent;

            // Binding to port 0 makes the OS choose a free port. The listener stops at once so the
            // script can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // UseShellExecute is false, so bash is run directly in the repository root with the
            // port as the script's argument.
            start = Process.Start(new ProcessStartInfo("bash", "start " + port) { WorkingDirectory = repository.FullName, UseShellExecute = false });
            Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromMinutes(2) };
            // Tries up to 120 times with a one-second Sleep in the loop's iterator, so the fixture
            // waits about two minutes at most.
            for (var tries = 0; tries < 120; tries++, System.Threading.Thread.Sleep(1000))
            {
                try
                {
                    // While the host is still starting, the refused connection surfaces through
                    // Result as an AggregateException, which is swallowed so polling continues.
                    if (Client.GetAsync("api/system").Result.StatusCode == HttpStatusCode.OK)
                        return;
                }
                catch (AggregateException)
                {
                }
            }
            // Reached only if no try got OK. The exception fails the fixture and with it every
            // test in the class.
            throw new TimeoutException("./start did not serve api/system");
        }

        public HttpClient Client { get; }

        public void Dispose()
        {
            Client.Dispose();
            // The start script stops the host and nginx when it is asked to end.
            Process.Start("kill", "-TERM " + start.Id).WaitForExit();
            // Waits up to 30 seconds for the script itself to exit after the signal.
            start.WaitForExit(30000);
        }
    }

    public class StartTests : IClassFixture<StartedSite>
    {
        readonly StartedSite site;

        public StartTests(StartedSite site)
        {
            this.site = site;
        }

        [Fact]
        public void TheStartedSiteServesItsPagesAndAnswersASignOnWithTheLicenceCheck()
        {
            // The empty path is the site root. Each page must answer 200 with text/html.
            foreach (var page in new[] { "", "OData/Index", "ActHooks/Index" })
            {
                var response = site.Client.GetAsync(page).Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
            }

            // Same sign-on as the in-memory tests, but through the real host: Admin on Demo must
            // be refused with the subscription message.
            var signOn = new HttpRequestMessage(HttpMethod.Post, "authorize");
            signOn.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("Admin:admin")));
            signOn.Headers.Add("Act-Server-Name", "localhost");
            signOn.Headers.Add("Act-Database-Name", "Demo");
            var refused = site.Client.SendAsync(signOn).Result;
            Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
            Assert.Contains("Subscription required.", refused.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void TheSwaggerDocumentDescribesTheRoutesWithTheirComments()
        {
            var document = JObject.Parse(site.Client.GetStringAsync("swagger/docs/v1").Result);

            Assert.Equal("2.0", (string)document["swagger"]);
            // This summary text must come from the Cors GET action's documentation comment, which
            // shows comments reach the swagger document.
            Assert.Equal("The GetAllowedCors method is used to retrieve the origins which are allowed for CORS requests.", (string)document["paths"]["/api/Cors"]["get"]["summary"]);
        }

        [Fact]
        public void ALargeAnswerIsCompressedForAClientThatAcceptsIt()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "swagger/docs/v1");
            request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            var response = site.Client.SendAsync(request).Result;

            // Assert.Single requires gzip to be the only content encoding. The second request
            // sends no Accept-Encoding, so its plain body is what the unpacked stream must equal.
            Assert.Equal("gzip", Assert.Single(response.Content.Headers.ContentEncoding));
            using (var unpacked = new StreamReader(new GZipStream(response.Content.ReadAsStreamAsync().Result, CompressionMode.Decompress)))
                Assert.Equal(site.Client.GetStringAsync("swagger/docs/v1").Result, unpacked.ReadToEnd());
        }
    }
}
