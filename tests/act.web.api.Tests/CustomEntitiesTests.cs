/*
 * Exercises the custom-entity HTTP routes against a shared Site fixture. Records of the Invoice
 * and Project entities are posted, listed, filtered, changed and deleted. Bad bodies and unknown
 * ids are checked for the status and message they get back. Each test builds its own parent
 * records, contacts through site.NewContact and companies, groups and opportunities through
 * site.Framework. It then finds its rows again by the ids returned or by values from Unique.
 * Requests go through the Post helper or site.Client directly and block on .Result.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Act.Framework.CustomEntities;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    /// <summary>
    /// xUnit builds one Site for all tests in this class and hands it to the constructor.
    /// </summary>
    public class CustomEntitiesTests : IClassFixture<Site>
    {
        readonly Site site;

        public CustomEntitiesTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Builds the link array the API reads for a parent kind: Ids(a, b) gives [{"id": a},
        /// {"id": b}], and a call with no ids gives an empty array.
        /// </summary>
        static JArray Ids(params Guid[] ids) => new JArray(ids.Select(id => new JObject { ["id"] = id }));

        /// <summary>
        /// Posts the body as JSON to api/custom/entities/{entity} and blocks for the response; the
        /// status is left to the caller so refusals can be asserted too.
        /// </summary>
        HttpResponseMessage Post(string entity, JObject body) => site.Client.PostAsync("api/custom/entities/" + entity, Json(body)).Result;

        [Fact]
        public void AnInvoiceOfAContactIsPostedListedChangedAndDeleted()
        {
            var contact = site.NewContact();
            var number = Unique("INV");
            // Fields are sent by display name with spaces; the list below reads the same field
            // back as invoice_Number.
            var posted = Post("Invoice", new JObject { ["Invoice Number"] = number, ["Amount"] = 12.5m, ["contacts"] = Ids(contact) });
            var body = posted.Content.ReadAsStringAsync().Result;
            Assert.Equal(HttpStatusCode.Created, posted.StatusCode);
            // The Location header must end with the new record's own route, built from the id in
            // the response body.
            Assert.EndsWith("api/custom/entities/Invoice/" + (string)JObject.Parse(body)["id"], posted.Headers.Location.ToString());
            var id = (string)JObject.Parse(body)["id"];

            // Single fails the test unless the list holds the new id exactly once.
            var listed = JArray.Parse(site.Client.GetStringAsync("api/custom/entities/Invoice").Result).Single(e => (string)e["id"] == id);
            Assert.Equal(number, (string)listed["invoice_Number"]);
            Assert.Equal(contact, (Guid)listed["contacts"].Single()["id"]);

            // The PUT writes the field as Invoice_Number and sends the contact link again; the
            // read below shows the change took.
            var put = site.Client.PutAsync("api/custom/entities/Invoice/" + id, Json(new JObject { ["id"] = id, ["Invoice_Number"] = number + "b", ["contacts"] = Ids(contact) })).Result;
            Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            Assert.Equal(number + "b", (string)JObject.Parse(site.Client.GetStringAsync("api/custom/entities/Invoice/" + id).Result)["invoice_Number"]);
            // Posting with the read-side name invoice_Number also sets the field, so the name used
            // in responses is accepted as input.
            var byReadName = JObject.Parse(Post("Invoice", new JObject { ["invoice_Number"] = number + "c", ["contacts"] = Ids(contact) }).Content.ReadAsStringAsync().Result);
            Assert.Equal(number + "c", (string)byReadName["invoice_Number"]);

            // Delete answers 204, and a later read of the same id answers 404.
            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/custom/entities/Invoice/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/custom/entities/Invoice/" + id).Result.StatusCode);
        }

        [Fact]
        public void ARecordLinksToTheParentKindsItsEntityHasAndIsFoundByThem()
        {
            // Parents are made through the framework, not over HTTP, and each is saved with Update
            // before its ID is linked.
            var company = site.Framework.Companies.CreateCompany();
            company["NAME"] = Unique("Company");
            company.Update();
            var group = site.Framework.Groups.CreateGroup();
            group["NAME"] = Unique("Group");
            group.Update();
            var opportunity = site.Framework.Opportunities.CreateOpportunity();
            opportunity["NAME"] = Unique("Opportunity");
            opportunity.Update();

            // Invoice is linked to a company and Project to a group and an opportunity; the
            // refusal test shows an Invoice with groups is rejected, so the allowed parent kinds
            // differ per entity.
            var invoice = Post("Invoice", new JObject { ["Invoice Number"] = Unique("INV"), ["companies"] = Ids(company.ID) });
            var project = Post("Project", new JObject { ["Project Name"] = Unique("Project"), ["groups"] = Ids(group.ID), ["opportunities"] = Ids(opportunity.ID) });
            Assert.Equal(HttpStatusCode.Created, invoice.StatusCode);
            Assert.Equal(HttpStatusCode.Created, project.StatusCode);
            var projectId = (string)JObject.Parse(project.Content.ReadAsStringAsync().Result)["id"];

            var read = JObject.Parse(site.Client.GetStringAsync("api/custom/entities/Project/" + projectId).Result);
            Assert.Equal(group.ID, (Guid)read["groups"].Single()["id"]);
            Assert.Equal(opportunity.ID, (Guid)read["opportunities"].Single()["id"]);
            // The OData any() over Companies selects records linked to the company; since the
            // company is new, Single expects just this invoice.
            var byCompany = JArray.Parse(site.Client.GetStringAsync("api/custom/entities/Invoice?$filter=Companies/any(c: c/ID eq " + company.ID + ")").Result);
            Assert.Equal((string)JObject.Parse(invoice.Content.ReadAsStringAsync().Result)["id"], (string)byCompany.Single()["id"]);
            var byOpportunity = JArray.Parse(site.Client.GetStringAsync("api/custom/entities/Project?$filter=Opportunities/any(o: o/ID eq " + opportunity.ID + ")").Result);
            Assert.Equal(projectId, (string)byOpportunity.Single()["id"]);
        }

        [Fact]
        public void ARecordWithoutAParentOrWithAParentKindItsEntityLacksIsRefused()
        {
            // Two numbers are kept so the list check below can prove that neither refused record
            // was stored.
            var numbers = new[] { Unique("INV"), Unique("INV") };
            var alone = Post("Invoice", new JObject { ["Invoice Number"] = numbers[0] });
            // A valid contact plus a random group id; the refusal comes from Invoice not taking
            // groups, as the asserted message shows.
            var grouped = Post("Invoice", new JObject { ["Invoice Number"] = numbers[1], ["contacts"] = Ids(site.NewContact()), ["groups"] = Ids(Guid.NewGuid()) });

            Assert.Equal(HttpStatusCode.BadRequest, alone.StatusCode);
            Assert.Contains("At least one linked table is required.", alone.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.BadRequest, grouped.StatusCode);
            Assert.Contains("Groups are not linked to this custom entity", grouped.Content.ReadAsStringAsync().Result);
            Assert.DoesNotContain(JArray.Parse(site.Client.GetStringAsync("api/custom/entities/Invoice").Result), e => numbers.Contains((string)e["invoice_Number"]));

            var id = (Guid)JObject.Parse(Post("Invoice", new JObject { ["Invoice Number"] = Unique("INV"), ["contacts"] = Ids(site.NewContact()) }).Content.ReadAsStringAsync().Result)["id"];
            // Reads LastModified straight from the framework's sub-entity manager, so the check
            // does not depend on the HTTP layer.
            DateTime Edited() => site.Framework.CustomEntities.GetSubEntityManager<CustomSubEntity>("Invoice").GetCustomEntitiesByID(null, id).Single().LastModified;
            var edited = Edited();
            // A PUT body with only the id carries no parent link and is refused; the timestamp
            // compared below must not move, showing nothing was written.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PutAsync("api/custom/entities/Invoice/" + id, Json(new JObject { ["id"] = id })).Result.StatusCode);
            Assert.Equal(edited, Edited());
        }

        [Fact]
        public void AnUnknownRecordOrABodyForAnotherIdIsAnswered()
        {
            // A fresh GUID stands for a record that does not exist.
            var unknown = Guid.NewGuid().ToString();

            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/custom/entities/Invoice/" + unknown).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/custom/entities/Invoice/" + unknown).Result.StatusCode);
            // With the body id equal to the route id, an unknown record answers 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.PutAsync("api/custom/entities/Invoice/" + unknown, Json(new JObject { ["id"] = unknown, ["Amount"] = 1 })).Result.StatusCode);
            // With a body id differing from the route the answer is 400, even though the record is
            // also missing, so the id mismatch is answered first.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PutAsync("api/custom/entities/Invoice/" + unknown, Json(new JObject { ["id"] = Guid.NewGuid().ToString() })).Result.StatusCode);
        }
    }
}
