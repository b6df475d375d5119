/*
 * Tests the product catalogue API through site.Send: create, read, list, partial and full update,
 * delete, and the requests that are refused. Names come from Unique because a second product with
 * the same name is refused.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class ProductsTests : IClassFixture<Site>
    {
        readonly Site site;

        public ProductsTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void AProductIsPostedReadListedChangedAndDeleted()
        {
            var name = Unique("Prod");
            var created = site.Send("POST", "api/products", new { name, itemNumber = "I-1", price = 12.5, cost = 3 });
            // A successful POST is answered 201, not 200.
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (string)Read(created)["id"];
            Assert.Equal(name, (string)Read(site.Send("GET", "api/products/" + id))["name"]);
            Assert.Contains(id, Read(site.Send("GET", "api/products")).Select(p => (string)p["id"]));

            // PATCH sends only the price, so the item number and cost keep their posted values.
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", "api/products/" + id, new { id, price = 14 }).StatusCode);
            var patched = Read(site.Send("GET", "api/products/" + id));
            Assert.Equal(14m, (decimal)patched["price"]);
            Assert.Equal("I-1", (string)patched["itemNumber"]);
            Assert.Equal(3m, (decimal)patched["cost"]);

            // PUT omits itemNumber and cost, so they come back as null and 0.
            Assert.Equal(HttpStatusCode.OK, site.Send("PUT", "api/products/" + id, new { id, name, price = 20 }).StatusCode);
            var put = Read(site.Send("GET", "api/products/" + id));
            Assert.Null((string)put["itemNumber"]);
            Assert.Equal(0m, (decimal)put["cost"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", "api/products/" + id).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", "api/products/" + id).StatusCode);
            // A second delete of the same product is answered 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Send("DELETE", "api/products/" + id).StatusCode);
        }

        [Fact]
        public void BadProductRequestsAreRefused()
        {
            var name = Unique("Dup");
            var id = (string)Read(site.Send("POST", "api/products", new { name, price = 1 }))["id"];

            // A duplicate name, a client-chosen id on POST and a body id that differs from the URL
            // id are each answered 400. An unknown id on PUT is answered 404.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("POST", "api/products", new { name, price = 2 }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("POST", "api/products", new { id = Guid.NewGuid(), name = Unique("Id") }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("PATCH", "api/products/" + id, new { id = Guid.NewGuid(), price = 3 }).StatusCode);
            var unknown = Guid.NewGuid();
            Assert.Equal(HttpStatusCode.NotFound, site.Send("PUT", "api/products/" + unknown, new { id = unknown, name = "x" }).StatusCode);
            // None of the refused requests changed the stored price of 1.
            Assert.Equal(1m, (decimal)Read(site.Send("GET", "api/products/" + id))["price"]);
        }
    }
}
