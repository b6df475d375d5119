using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Microsoft.Owin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace act.web.api.Tests
{
    public class MarketingAutomationsTests : IClassFixture<Site>
    {
        readonly Site site;

        public MarketingAutomationsTests(Site site)
        {
            this.site = site;
        }

        static StringContent Json(object body) => new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");

        HttpResponseMessage Send(string method, string url, object body = null) =>
            site.Client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url) { Content = body == null ? null : Json(body) }).Result;

        static JToken Read(HttpResponseMessage response) => JToken.Parse(response.Content.ReadAsStringAsync().Result);

        [Fact]
        public void ACampaignResultPostedForAContactIsListedWithItsCount()
        {
            var contact = site.Framework.Contacts.CreateContact();
            contact["FULLNAME"] = "Campaign Contact";
            contact.Update();
            var campaign = "Campaign " + Guid.NewGuid();

            var posted = Send("POST", "api/marketingautomations", new { emailId = Guid.NewGuid(), campaignName = campaign, contacts = new[] { contact.ID }, subject = "Hello", opens = true });
            Assert.Equal(HttpStatusCode.Created, posted.StatusCode);

            var host = new OwinContext();
            var request = new HttpRequestMessage(HttpMethod.Get, "api/contacts/" + contact.ID + "/campaign-results?$top=10");
            request.SetOwinContext(host);
            var results = Read(site.Client.SendAsync(request).Result);
            var result = results.Single();
            Assert.Equal(campaign, (string)result["campaignName"]);
            Assert.Equal("Hello", (string)result["subjectLine"]);
            Assert.Equal(1, (int)result["opens"]);
            Assert.Equal("1", host.Response.Headers["Act-Resource-Totals"]);
            Assert.Empty(Read(Send("GET", "api/contacts/" + Guid.NewGuid() + "/campaign-results")));
        }

        [Fact]
        public void AnEmailWithoutAnIdOrARecipientIsRefused()
        {
            Assert.Equal(HttpStatusCode.BadRequest, Send("POST", "api/marketingautomations", new { campaignName = "No id", contacts = new[] { Guid.NewGuid() } }).StatusCode);

            var noRecipient = Send("POST", "api/marketingautomations", new { emailId = Guid.NewGuid(), campaignName = "No recipient" });
            Assert.Equal(HttpStatusCode.BadRequest, noRecipient.StatusCode);
            var errors = (JObject)Read(noRecipient)["modelState"];
            Assert.Equal(new[] { "contacts", "receiverEmail" }, errors.Properties().Select(p => p.Name).OrderBy(n => n));
        }
    }
}
