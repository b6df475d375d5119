/*
 * Exercises the opportunities HTTP API end to end through the shared Site fixture. It covers sales
 * processes with their stages, opportunities placed in a stage, the products on an opportunity,
 * links to companies, contacts and groups, access settings, and filtered, ordered and paged lists.
 * Each test creates its own process through NewProcess and its own opportunity through
 * NewOpportunity, with Unique names, so it never depends on rows another test left behind. Ok
 * sends a request through site.Send, fails the test on any non-success status and parses the body.
 * Tests that need a response header attach an OwinContext to the request and read the header from
 * that context after the call.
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
    public class OpportunitiesTests : IClassFixture<Site>
    {
        /// <summary>
        /// One Site instance per test class, because xUnit creates an IClassFixture once and passes
        /// it to every test in the class.
        /// </summary>
        readonly Site site;

        public OpportunitiesTests(Site site)
        {
            this.site = site;
        }

        JToken Ok(string method, string url, object body = null)
        {
            var response = site.Send(method, url, body);
            // The failure message holds the status and the response text, so a failing call shows
            // the server's own error. Content?. covers a response that has no content.
            Assert.True(response.IsSuccessStatusCode, response.StatusCode + " " + response.Content?.ReadAsStringAsync().Result);
            // A 204 answer has no body to parse, so null is returned for it instead of calling
            // Read.
            return response.StatusCode == HttpStatusCode.NoContent ? null : Read(response);
        }

        JToken NewProcess(string name)
        {
            // Two stages are created: Lead (number 1, probability 10) and Close (number 2,
            // probability 90). Tests take stages[0] as Lead and stages[1] as Close, so they rely
            // on the response listing stages in the posted order.
            return Ok("POST", "api/opportunities/processes", new { name, stages = new[] { new { name = "Lead", probability = 10, number = 1 }, new { name = "Close", probability = 90, number = 2 } } });
        }

        string NewOpportunity(string name, string stageId, object contacts = null, object companies = null, object groups = null, string status = null)
        {
            // Every opportunity gets a total of 100 and a close date 30 days ahead. The unnamed
            // arguments stay null unless a test passes them. The id is read as a string so it can
            // go straight into URLs.
            return (string)Ok("POST", "api/opportunities", new { name, estimatedCloseDate = DateTime.UtcNow.AddDays(30), total = 100, status, stage = new { id = stageId }, contacts, companies, groups })["id"];
        }

        [Fact]
        public void AnOpportunityPostedWithAStageAContactAndAProductComesBackWithThem()
        {
            // stages[1] is Close, so the opportunity is expected to take that stage's probability
            // of 90.
            var stage = (string)NewProcess(Unique("P"))["stages"][1]["id"];
            var contact = site.NewContact();

            var id = NewOpportunity(Unique("Deal"), stage, new[] { new { id = contact } });
            // A quantity of 4 at a discount price of 12.5 gives the productTotal of 50 that is
            // checked below.
            Ok("POST", "api/opportunities/" + id + "/products", new { name = "Widget", quantity = 4, price = 12.5, discountPrice = 12.5 });

            var read = Ok("GET", "api/opportunities/" + id);
            Assert.Equal(stage, (string)read["stage"]["id"]);
            Assert.Equal(90, (int)read["probability"]);
            Assert.Equal(contact, (Guid)read["contacts"].Single()["id"]);
            Assert.Equal(50m, (decimal)read["productTotal"]);
        }

        [Fact]
        public void TheListFiltersByStatusInAnyFormOrdersPagesAndListsByIds()
        {
            var stage = (string)NewProcess(Unique("P"))["stages"][0]["id"];
            var name = Unique("List");
            var open = NewOpportunity(name + "a", stage);
            var won = NewOpportunity(name + "b", stage, status: "Won");

            // The Won status is written as a lower-case string, a capitalised string and the
            // number 1. Each form must select only the won opportunity, and the stage clause keeps
            // other tests' rows out of the list.
            foreach (var status in new[] { "'won'", "'Won'", "1" })
            {
                var list = Ok("GET", "api/opportunities?$filter=status eq " + status + " and stage/id eq " + stage);
                Assert.Equal(new[] { won }, list.Select(o => (string)o["id"]));
            }
            // The OwinContext set on the request lets the test read headers the server writes to
            // the OWIN response, here Act-Resource-Totals.
            var host = new OwinContext();
            var request = new HttpRequestMessage(HttpMethod.Get, "api/opportunities?$filter=stage/id eq " + stage + "&$orderby=name desc&$top=1");
            request.SetOwinContext(host);
            var page = Read(site.Client.SendAsync(request).Result);
            Assert.Equal(new[] { won }, page.Select(o => (string)o["id"]));
            // $top=1 returns only the won row, which comes first because "b" sorts after "a" under
            // name desc. The totals header still counts both opportunities in the stage, giving
            // "2".
            Assert.Equal("2", host.Response.Headers["Act-Resource-Totals"]);

            // opportunity-lists takes a comma-separated id list and still honours $orderby and
            // $filter.
            var byIds = Ok("GET", "api/opportunity-lists?ids=" + open + "," + won + "&$orderby=name desc");
            Assert.Equal(new[] { won, open }, byIds.Select(o => (string)o["id"]));
            Assert.Equal(new[] { open }, Ok("GET", "api/opportunity-lists?ids=" + open + "," + won + "&$filter=name eq '" + name + "a'").Select(o => (string)o["id"]));
        }

        [Fact]
        public void PatchChangesOneFieldPutReplacesAndDeleteRemoves()
        {
            var stage = (string)NewProcess(Unique("P"))["stages"][0]["id"];
            var name = Unique("Edit");
            var id = NewOpportunity(name, stage);

            // The PATCH sends only id and description, so the name and the total of 100 must keep
            // their posted values.
            var patched = Ok("PATCH", "api/opportunities/" + id, new { id, description = "patched" });
            Assert.Equal("patched", (string)patched["description"]);
            Assert.Equal(name, (string)patched["name"]);
            Assert.Equal(100m, (decimal)patched["total"]);

            // PUT replaces the whole record. The omitted description comes back null, and status
            // Lost gives probability 0 even though the stage's probability is 10.
            var put = Ok("PUT", "api/opportunities/" + id, new { id, name = name + "x", estimatedCloseDate = DateTime.UtcNow.AddDays(5), status = "Lost" });
            Assert.Equal(name + "x", (string)put["name"]);
            Assert.Null((string)put["description"]);
            Assert.Equal(0, (int)put["probability"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", "api/opportunities/" + id).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", "api/opportunities/" + id).StatusCode);
        }

        [Fact]
        public void BadOrUnknownOpportunitiesAreRefused()
        {
            var stage = (string)NewProcess(Unique("P"))["stages"][0]["id"];
            var id = NewOpportunity(Unique("Bad"), stage);
            var unknown = Guid.NewGuid().ToString();

            // A body id that differs from the URL id, and a PUT without an estimated close date,
            // are answered 400. Unknown ids are answered 404 for GET, PATCH and DELETE.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("PATCH", "api/opportunities/" + id, new { id = unknown, name = "x" }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("PUT", "api/opportunities/" + id, new { id, name = "no close date" }).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", "api/opportunities/" + unknown).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("PATCH", "api/opportunities/" + unknown, new { id = unknown, name = "x" }).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("DELETE", "api/opportunities/" + unknown).StatusCode);
        }

        [Fact]
        public void TheOpportunitiesOfACompanyContactOrGroupAreListed()
        {
            var stage = (string)NewProcess(Unique("P"))["stages"][0]["id"];
            // The company and group are created through site.Framework, not through the API, and
            // are saved with Update before the opportunity links them.
            var company = site.Framework.Companies.CreateCompany();
            company["NAME"] = Unique("Co");
            company.Update();
            var contact = site.NewContact();
            var group = site.Framework.Groups.CreateGroup();
            group["NAME"] = Unique("Gr");
            group.Update();
            var id = NewOpportunity(Unique("Rel"), stage, new[] { new { id = contact } }, new[] { new { id = company.ID } }, new[] { new { id = group.ID } });

            // Each owner is checked under both route names, and each must list exactly the one
            // opportunity.
            foreach (var owner in new[] { "companies/" + company.ID, "contacts/" + contact, "groups/" + group.ID })
            {
                Assert.Equal(new[] { id }, Ok("GET", "api/" + owner + "/associated-opportunities").Select(o => (string)o["id"]));
                Assert.Equal(new[] { id }, Ok("GET", "api/" + owner + "/opportunities").Select(o => (string)o["id"]));
            }
            // An unknown contact yields an empty list, not a 404.
            Assert.Empty(Ok("GET", "api/contacts/" + Guid.NewGuid() + "/associated-opportunities"));
        }

        [Fact]
        public void TheAccessOfAnOpportunityIsReadAndSet()
        {
            var stage = (string)NewProcess(Unique("P"))["stages"][0]["id"];
            var id = NewOpportunity(Unique("Acc"), stage);

            // Restricted access with one accessor echoes that accessor back in the answer.
            Assert.Equal(Jane, (Guid)Ok("PUT", "api/opportunities/" + id + "/access", new { type = "Restricted", accessors = new[] { new { id = Jane } } })["accessors"].Single()["id"]);
            var set = Ok("PUT", "api/opportunities/" + id + "/access", new { type = "Private" });
            Assert.Equal(set, Ok("GET", "api/opportunities/" + id + "/access"));
            // Private reads back as type 1 and no longer lists Jane. Public and AllUsers both read
            // back as type 0.
            Assert.Equal(1, (int)set["type"]);
            Assert.DoesNotContain(Jane, set["accessors"].Select(a => (Guid)a["id"]));
            Assert.Equal(0, (int)Ok("PUT", "api/opportunities/" + id + "/access", new { type = "Public" })["type"]);
            Assert.Equal(0, (int)Ok("PUT", "api/opportunities/" + id + "/access", new { type = "AllUsers" })["type"]);
            // The access of an unknown opportunity is answered 403, not 404.
            Assert.Equal(HttpStatusCode.Forbidden, site.Send("GET", "api/opportunities/" + Guid.NewGuid() + "/access").StatusCode);
        }

        [Fact]
        public void AProcessWithTwoStagesListsBothAndIsChangedAndDeleted()
        {
            var name = Unique("Proc");
            var process = NewProcess(name);
            var id = (string)process["id"];

            var read = Ok("GET", "api/opportunities/processes/" + id);
            // The process lists its stages in the order they were posted.
            Assert.Equal(new[] { "Lead", "Close" }, read["stages"].Select(s => (string)s["name"]));
            Assert.Contains(id, Ok("GET", "api/opportunities/processes").Select(p => (string)p["id"]));

            // PATCH keeps the name. The following PUT, sent without a description, clears it.
            var patched = Ok("PATCH", "api/opportunities/processes/" + id, new { id, description = "patched" });
            Assert.Equal(name, (string)patched["name"]);
            Assert.Equal("patched", (string)patched["description"]);
            var put = Ok("PUT", "api/opportunities/processes/" + id, new { id, name = name + "x" });
            Assert.Equal(name + "x", (string)put["name"]);
            Assert.Null((string)put["description"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", "api/opportunities/processes/" + id).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", "api/opportunities/processes/" + id).StatusCode);
            // A second delete of the same process is answered 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Send("DELETE", "api/opportunities/processes/" + id).StatusCode);
        }

        [Fact]
        public void AStageInsertedIntoAProcessMovesTheLaterOnesAndIsChangedAndDeleted()
        {
            var process = (string)NewProcess(Unique("Proc"))["id"];

            // The new stage is posted with number 1. Sorted by number, the stages must read Lead,
            // Middle, Close, so Close has been moved past the new stage.
            var stage = Ok("POST", "api/opportunities/processes/" + process + "/stages", new { name = "Middle", probability = 50, number = 1 });
            var id = (string)stage["id"];
            Assert.Equal(new[] { "Lead", "Middle", "Close" }, Ok("GET", "api/opportunities/processes/" + process + "/stages").OrderBy(s => (int)s["number"]).Select(s => (string)s["name"]));
            // The new stage also appears in the list of stages across all processes.
            Assert.Contains(id, Ok("GET", "api/opportunities/stages").Select(s => (string)s["id"]));

            var patched = Ok("PATCH", "api/opportunities/stages/" + id, new { id, probability = 60 });
            Assert.Equal("Middle", (string)patched["name"]);
            Assert.Equal(60, (int)Ok("GET", "api/opportunities/stages/" + id)["probability"]);
            Assert.Equal("Renamed", (string)Ok("PUT", "api/opportunities/stages/" + id, new { id, name = "Renamed", number = 1, probability = 55 })["name"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", "api/opportunities/stages/" + id).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", "api/opportunities/stages/" + id).StatusCode);
            // After the delete, the process is back to its original two stages.
            Assert.Equal(2, Ok("GET", "api/opportunities/processes/" + process + "/stages").Count());
        }

        [Fact]
        public void TheProductsOfAnOpportunityAreAddedTotalledChangedAndRemoved()
        {
            var stage = (string)NewProcess(Unique("P"))["stages"][0]["id"];
            var id = NewOpportunity(Unique("Prod"), stage);

            // A catalogue product is created, and its id is linked to the opportunity's line
            // through productID.
            var catalogue = (string)Ok("POST", "api/products", new { name = Unique("Gear"), price = 10 })["id"];
            // The posted total of 1 is not kept: the line total is quantity times discount price,
            // 3 × 8 = 24.
            var product = Ok("POST", "api/opportunities/" + id + "/products", new { name = "Gear", productID = catalogue, quantity = 3, price = 10, discountPrice = 8, total = 1 });
            var productId = (string)product["id"];
            Assert.Equal(24m, (decimal)product["total"]);
            var spare = (string)Ok("POST", "api/opportunities/" + id + "/products", new { name = "Spare", quantity = 1 })["id"];
            var host = new OwinContext();
            var request = new HttpRequestMessage(HttpMethod.Get, "api/opportunities/" + id + "/products");
            request.SetOwinContext(host);
            // Both sides are sorted because the test does not rely on the order of the list.
            Assert.Equal(new[] { productId, spare }.OrderBy(p => p), Read(site.Client.SendAsync(request).Result).Select(p => (string)p["id"]).OrderBy(p => p));
            Assert.Equal("2", host.Response.Headers["Act-Resource-Totals"]);

            // PATCH changes only the quantity, so the name and productID stay. The total becomes 5
            // × 8 = 40, as read back below.
            var patched = Ok("PATCH", "api/opportunities/" + id + "/products/" + productId, new { id = productId, quantity = 5 });
            Assert.Equal(new[] { "Gear", catalogue }, new[] { (string)patched["name"], (string)patched["productID"] });
            var read = Ok("GET", "api/opportunities/" + id + "/products/" + productId);
            Assert.Equal(new object[] { 40m, catalogue }, new object[] { (decimal)read["total"], (string)read["productID"] });
            // The PUT body has no productID, so the link is reset to the empty Guid.
            var put = Ok("PUT", "api/opportunities/" + id + "/products/" + productId, new { id = productId, name = "Cog", quantity = 1, discountPrice = 2 });
            Assert.Equal(new[] { "Cog", Guid.Empty.ToString() }, new[] { (string)put["name"], (string)put["productID"] });

            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", "api/opportunities/" + id + "/products/" + productId).StatusCode);
            Assert.Equal(new[] { spare }, Ok("GET", "api/opportunities/" + id + "/products").Select(p => (string)p["id"]));
            // Adding a product to an unknown opportunity is answered 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Send("POST", "api/opportunities/" + Guid.NewGuid() + "/products", new { name = "Lost" }).StatusCode);
        }
    }
}
