/*
 * Tests routes that do not belong to one entity: current currency and registration, the CORS
 * origin list and preflight answers, adding and removing origins in the customer settings file,
 * $batch, cache refresh, and rate limiting. The origin test fakes an ASP.NET host for the file
 * writer and resets it in finally. The rate-limit test starts its own Site, whose security filter
 * is replaced by one that talks to a local RateLimitServer.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Web;
using System.Web.Hosting;
using act.web.api.Internal.Handlers;
using act.web.api.Security;
using act.web.api.Services;
using log4net;
using Newtonsoft.Json.Linq;
using RateLimit;
using Xunit;

namespace act.web.api.Tests
{
    public class SharedRoutesTests : IClassFixture<Site>
    {
        readonly Site site;

        public SharedRoutesTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void TheCurrentCurrencyAndTheRegistrationAreReported()
        {
            var current = JObject.Parse(site.Client.GetStringAsync("api/multilanguage/currencies/current").Result);
            var deprecated = JObject.Parse(site.Client.GetStringAsync("api/multilanguage/currency").Result);
            var registration = site.Client.GetAsync("api/registration").Result;

            // The older currency route must return the same JSON as the current one.
            Assert.Equal(current.ToString(), deprecated.ToString());
            Assert.Contains((string)current["code"], site.Client.GetStringAsync("api/multilanguage/currencies").Result);
            Assert.Equal(HttpStatusCode.OK, registration.StatusCode);
        }

        [Fact]
        public void TheConfiguredOriginsAreListedAndAnsweredOnAPreflight()
        {
            Assert.Contains("http://localhost:3000", site.Client.GetStringAsync("api/cors").Result);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/cors/unknown.example").Result.StatusCode);

            var preflight = new HttpRequestMessage(HttpMethod.Options, "api/system");
            preflight.Headers.Add("Origin", "http://localhost:3000");
            preflight.Headers.Add("Access-Control-Request-Method", "GET");
            var answer = site.Client.SendAsync(preflight).Result;
            var other = new HttpRequestMessage(HttpMethod.Options, "api/system");
            other.Headers.Add("Origin", "http://elsewhere.example");
            other.Headers.Add("Access-Control-Request-Method", "GET");

            Assert.Equal("http://localhost:3000", answer.Headers.GetValues("Access-Control-Allow-Origin").Single());
            // An origin that is not configured gets no Access-Control-Allow-Origin header in the
            // preflight answer.
            Assert.False(site.Client.SendAsync(other).Result.Headers.Contains("Access-Control-Allow-Origin"));
        }

        [Fact]
        public void AnOriginIsAddedToTheCustomerSettingsFileAndRemoved()
        {
            var origin = "http://" + Guid.NewGuid().ToString("N") + ".example";
            var second = "http://" + Guid.NewGuid().ToString("N") + ".example";
            // The host maps the site's folder, where the customer settings file lies beside the configuration.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            // HttpContext.Current gives the settings writer a request context, built on the
            // application path set above.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("api/cors", "", TextWriter.Null));
            try
            {
                Assert.Equal(HttpStatusCode.Created, site.Client.PutAsync("api/cors?id=" + origin, null).Result.StatusCode);
                Assert.Equal(HttpStatusCode.Created, site.Client.PutAsync("api/cors?id=" + second, null).Result.StatusCode);
                // Looking the origin up in upper case still finds it.
                Assert.Equal(HttpStatusCode.OK, site.Client.GetAsync("api/cors?id=" + second.ToUpper()).Result.StatusCode);
                Assert.Contains(origin, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web.customer.config")));
                var preflight = new HttpRequestMessage(HttpMethod.Options, "api/system");
                preflight.Headers.Add("Origin", second);
                preflight.Headers.Add("Access-Control-Request-Method", "GET");
                // An origin that was just added is answered on a preflight at once, without a
                // restart.
                Assert.Equal(second, site.Client.SendAsync(preflight).Result.Headers.GetValues("Access-Control-Allow-Origin").Single());

                Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/cors?id=" + origin).Result.StatusCode);
                // A second delete of the same origin is answered 404.
                Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/cors?id=" + origin).Result.StatusCode);
                Assert.Equal(HttpStatusCode.OK, site.Client.GetAsync("api/cors?id=" + second).Result.StatusCode);
                Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/cors?id=" + second).Result.StatusCode);
                // Removing the added origins leaves the configured one in place.
                Assert.Contains("http://localhost:3000", site.Client.GetStringAsync("api/cors").Result);
            }
            finally
            {
                // The fake context and domain data are cleared in finally, so later tests do not
                // run with them even when an assertion fails.
                HttpContext.Current = null;
                AppDomain.CurrentDomain.SetData(".appVPath", null);
                AppDomain.CurrentDomain.SetData(".appPath", null);
                Install.KeepTheApplicationSettings();
            }
        }

        [Fact]
        public void ABatchOfTwoGetsAnswersBothInOrder()
        {
            var batch = new MultipartContent("mixed");
            foreach (var path in new[] { "api/multilanguage/currencies/current", "api/system" })
            {
                // Each part carries an absolute URI and a copy of the client's Authorization
                // header, because a request packed in HttpMessageContent does not pick up the
                // client's default headers.
                var request = new HttpRequestMessage(HttpMethod.Get, new Uri(site.Client.BaseAddress, path));
                request.Headers.Authorization = site.Client.DefaultRequestHeaders.Authorization;
                batch.Add(new HttpMessageContent(request));
            }

            // The route hands the batch to the host's global server (the one the ASP.NET start
            // configures), which has no virtual path outside ASP.NET: here the program's batch
            // handler sends its parts to this site's server.
            var response = new HttpClient(new ApiBatchHandler(site.Server)) { BaseAddress = site.Client.BaseAddress }.PostAsync("api/$batch", batch).Result;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Each part of the multipart answer is read back as an HTTP response, in the order of
            // the parts.
            var parts = response.Content.ReadAsMultipartAsync().Result.Contents.Select(c => c.ReadAsHttpResponseMessageAsync().Result).ToList();
            Assert.Equal(2, parts.Count);
            Assert.All(parts, p => Assert.Equal(HttpStatusCode.OK, p.StatusCode));
            // Each part must equal the body of the same GET sent on its own.
            Assert.Equal(site.Client.GetStringAsync("api/multilanguage/currencies/current").Result, parts[0].Content.ReadAsStringAsync().Result);
            Assert.Equal(site.Client.GetStringAsync("api/system").Result, parts[1].Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ACacheRefreshWithATokenRenewsTheSessionAndWithoutOneIsRefused()
        {
            // The authenticated client is answered 204.
            Assert.Equal(HttpStatusCode.NoContent, site.Client.PostAsync("api/cache-refresh", null).Result.StatusCode);

            // The client without a token is answered 401.
            Assert.Equal(HttpStatusCode.Unauthorized, site.Anonymous.PostAsync("api/cache-refresh", null).Result.StatusCode);
        }

        [Fact]
        public void WithTheRateLimitSettingsRequestsPastThePlanLimitAnswer429()
        {
            // Binding port 0 lets the system pick a free port. The listener is stopped at once so
            // RateLimitServer can use that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The test expects the first two requests to pass and the third to be refused, which
            // matches the 2 given here.
            using (var server = new RateLimitServer(port, "provider", 2))
            using (var limited = new Site())
            {
                // The application and key registered here are the ones the RateLimitService below
                // presents.
                server.AddApplication("app", "key");
                // The existing SecureMessageAttribute is swapped for one that keeps its token
                // parser, instance provider and authenticator but adds a RateLimitService that
                // calls the local server's authrep endpoint.
                var filter = limited.Configuration.Filters.Select(f => f.Instance).OfType<SecureMessageAttribute>().Single();
                limited.Configuration.Filters.Remove(filter);
                limited.Configuration.Filters.Add(new SecureMessageAttribute(filter.TokenParser, filter.InstanceProvider, filter.ActAuthenticator,
                    new RateLimitService("app", "key", "provider", server.Url + "transactions/authrep.xml"), LogManager.GetLogger(typeof(SharedRoutesTests))));

                // Three identical requests: two within the limit and one past it.
                var answers = Enumerable.Range(0, 3).Select(i => limited.Client.GetAsync("api/multilanguage/currencies/current").Result.StatusCode).ToList();

                Assert.Equal(new[] { HttpStatusCode.OK, HttpStatusCode.OK, (HttpStatusCode)429 }, answers.ToArray());
            }
        }

        [Fact]
        public void WithoutTheRateLimitSettingsARequestPasses()
        {
            // The shared Site has no rate-limit service in its filter, so the request passes.
            Assert.Equal(HttpStatusCode.OK, site.Client.GetAsync("api/multilanguage/currencies/current").Result.StatusCode);
        }
    }
}
