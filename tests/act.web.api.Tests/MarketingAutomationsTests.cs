/*
 * Posts a marketing email result for a new contact, then reads it back through that contact's
 * campaign-results route, checking its fields and the total count header. A random campaign name
 * and contact keep the result apart from other tests on the shared site. A second test shows that
 * a post without an email id, or without any recipient, is refused with model-state errors.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Microsoft.Owin;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class MarketingAutomationsTests : IClassFixture<Site>
    {
        readonly Site site;

        public MarketingAutomationsTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void ACampaignResultPostedForAContactIsListedWithItsCount()
        {
            var contact = site.NewContact();
            var campaign = "Campaign " + Guid.NewGuid();

            var posted = site.Send("POST", "api/marketingautomations", new { emailId = Guid.NewGuid(), campaignName = campaign, contacts = new[] { contact }, subject = "Hello", opens = true });
            Assert.Equal(HttpStatusCode.Created, posted.StatusCode);

            // The total count is read from the response headers of this OWIN context, not from the
            // HttpResponseMessage, so the test attaches its own context to the request before
            // sending it.
            var host = new OwinContext();
            var request = new HttpRequestMessage(HttpMethod.Get, "api/contacts/" + contact + "/campaign-results?$top=10");
            request.SetOwinContext(host);
            var results = Read(site.Client.SendAsync(request).Result);
            // Single fails on zero or several results, so the new contact must hold only the
            // result just posted.
            var result = results.Single();
            Assert.Equal(campaign, (string)result["campaignName"]);
            Assert.Equal("Hello", (string)result["subjectLine"]);
            Assert.Equal(1, (int)result["opens"]);
            // The header value is a string: "1" for the single result.
            Assert.Equal("1", host.Response.Headers["Act-Resource-Totals"]);
            // A contact id that was never created answers an empty list rather than 404.
            Assert.Empty(Read(site.Send("GET", "api/contacts/" + Guid.NewGuid() + "/campaign-results")));
        }

        [Fact]
        public void AnEmailWithoutAnIdOrARecipientIsRefused()
        {
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("POST", "api/marketingautomations", new { campaignName = "No id", contacts = new[] { Guid.NewGuid() } }).StatusCode);

            var noRecipient = site.Send("POST", "api/marketingautomations", new { emailId = Guid.NewGuid(), campaignName = "No recipient" });
            Assert.Equal(HttpStatusCode.BadRequest, noRecipient.StatusCode);
            var errors = (JObject)Read(noRecipient)["modelState"];
            // The names are sorted before comparing, and the model state must name exactly these
            // two keys: contacts and receiverEmail.
            Assert.Equal(new[] { "contacts", "receiverEmail" }, errors.Properties().Select(p => p.Name).OrderBy(n => n));
        }
    }
}
