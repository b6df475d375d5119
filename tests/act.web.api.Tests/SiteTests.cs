/*
 * Runs tests against the in-memory Site, which xUnit builds once and shares across this class's
 * tests. The tests check four things. A request with no bearer token, or a broken one, gets 401
 * with a Bearer challenge. Basic sign-on to authorize answers 403 with the licence error, or 401
 * for bad credentials or a missing database header. The api/system route answers without sign-on.
 * Calling into another application domain while a dependency scope is open marshals none of the
 * site's objects across.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Services;
using Xunit;

namespace act.web.api.Tests
{
    public class SiteTests : IClassFixture<Site>
    {
        readonly Site site;

        public SiteTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void ARequestWithoutAGoodTokenIsChallenged()
        {
            // There are two cases: no Authorization header at all, and the fixture's own token
            // with one character appended, so it no longer matches what was issued.
            foreach (var token in new[] { null, site.Token + "x" })
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "api/multilanguage/currencies");
                request.Headers.Authorization = token == null ? null : new AuthenticationHeaderValue("Bearer", token);
                // The Anonymous client carries no default Authorization header, so only the header
                // set on this request is sent.
                var response = site.Anonymous.SendAsync(request).Result;

                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.Contains(response.Headers.WwwAuthenticate, h => h.Scheme == "Bearer");
            }
        }

        [Fact]
        public void SignOnAnswersWithTheLicenceOrRefusesTheCredentials()
        {
            // Builds a POST to authorize with a Basic header holding base64 of the UTF-8
            // "user:password" text, the server header, and the database header only when one is
            // given.
            HttpResponseMessage SignOn(string credentials, string database)
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "authorize");
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credentials)));
                request.Headers.Add("Act-Server-Name", "localhost");
                if (database != null)
                    request.Headers.Add("Act-Database-Name", database);
                return site.Anonymous.SendAsync(request).Result;
            }

            // Correct credentials on Demo get past the credential check but are refused with 403
            // and an Errors body. A wrong password, or no database header, answers 401 instead.
            var refused = SignOn("Jane:jane", "Demo");
            Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
            Assert.Contains("\"Errors\"", refused.Content.ReadAsStringAsync().Result);
            Assert.Contains("Subscription required.", refused.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.Unauthorized, SignOn("Jane:wrong", "Demo").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, SignOn("Jane:jane", null).StatusCode);
        }

        [Fact]
        public void TheSystemVersionNeedsNoSignOn()
        {
            var response = site.Anonymous.GetAsync("api/system").Result;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        /// <summary>
        /// The ASP.NET host runs the site in a domain of its own and is called from it (the request
        /// body, the response): nothing of an open request scope may go out with such a call, or
        /// the host keeps it and its lease runs out.
        /// </summary>
        [Fact]
        public void ARequestScopeStaysInTheSiteWhenTheHostIsCalled()
        {
            // The new domain stands in for the host. The tracking handler is registered
            // process-wide, so it sees every object marshaled by reference during the call.
            var domain = AppDomain.CreateDomain("host");
            var marshaled = new Tracker();
            TrackingServices.RegisterTrackingHandler(marshaled);
            try
            {
                // Creates the Host in the new domain from this test assembly and gets back a proxy
                // to it.
                var host = (Host)domain.CreateInstanceFromAndUnwrap(typeof(Host).Assembly.Location, typeof(Host).FullName);
                // The scope comes from the site's own dependency resolver, and the cross-domain
                // call is made while it is open.
                using (site.Configuration.DependencyResolver.BeginScope())
                    host.ReadTheBody();

                Assert.Empty(marshaled.Objects);
            }
            finally
            {
                // Unregistering happens in finally so the handler stops recording even when the
                // assertion fails, and the domain is then unloaded.
                TrackingServices.UnregisterTrackingHandler(marshaled);
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Host derives from MarshalByRefObject, so its calls go through a proxy across domains.
        /// Its method is empty because only the crossing itself matters.
        /// </summary>
        public class Host : MarshalByRefObject
        {
            public void ReadTheBody()
            {
            }
        }

        class Tracker : ITrackingHandler
        {
            public List<object> Objects { get; } = new List<object>();

            /// <summary>The test runner marshals its own objects across domains meanwhile; those are not the site's.</summary>
            public void MarshaledObject(object obj, ObjRef or)
            {
                // Drops objects whose assembly name starts with "xunit", in any case. Everything
                // else counts as marshaled by the site.
                if (!obj.GetType().Assembly.GetName().Name.StartsWith("xunit", StringComparison.OrdinalIgnoreCase))
                    Objects.Add(obj);
            }

            public void UnmarshaledObject(object obj, ObjRef or)
            {
            }

            public void DisconnectedObject(object obj)
            {
            }
        }
    }
}
