/*
 * Drives the metadata routes for custom fields, data types, entities and drop-down lists. For
 * fields and lists it creates, lists through several equivalent routes, reads, updates and
 * deletes, then checks the status codes for missing or mismatched ids. Unique names keep tests
 * apart on the shared site. One test opens a second Site to show that a field added on one sign-on
 * can be set on a contact through the next.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class MetadataTests : IClassFixture<Site>
    {
        readonly Site site;

        public MetadataTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Requires 201 and parses the body as a single object; JObject.Parse throws on an array,
        /// which is why the phone and address posts below read their responses as arrays
        /// themselves.
        /// </summary>
        JObject Created(string url, object body)
        {
            var response = site.Client.PostAsync(url, Json(body)).Result;
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ACustomTextFieldIsAddedListedReadChangedAndDeleted()
        {
            var name = Unique("Hobby");
            // The record type in the route is "contact", and the created field reports its table
            // name as CONTACT, checked next.
            var field = Created("api/metadata/contact/fields", new { name, type = "String", length = 40 });
            var id = (string)field["id"];
            Assert.Equal("CONTACT", (string)field["tableName"]);

            // The field must appear under the record-type route, under the general fields route,
            // and under the general route filtered by the recordType query; the following reads
            // check the same three ways for a single field.
            Assert.Contains(site.Get("api/metadata/contact/fields"), f => (string)f["id"] == id);
            Assert.Contains(site.Get("api/metadata/fields"), f => (string)f["id"] == id);
            Assert.Equal(name, (string)site.Get("api/metadata/contact/fields/" + id)["columnName"]);
            Assert.Equal(name, (string)site.Get("api/metadata/fields/" + id)["columnName"]);
            Assert.Contains(site.Get("api/metadata/fields?recordType=contact"), f => (string)f["id"] == id);
            Assert.Equal(name, (string)site.Get("api/metadata/fields/" + id + "?recordType=contact")["columnName"]);

            // The object returned on creation is changed in place and sent whole as the PUT body,
            // so its id and other properties match the server's copy.
            field["displayName"] = name + " renamed";
            var put = site.Client.PutAsync("api/metadata/contact/fields/" + id, Json(field)).Result;
            Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            Assert.Equal(name + " renamed", (string)site.Get("api/metadata/contact/fields/" + id)["displayName"]);

            // After the delete, a read gives 404 and the list no longer holds the id.
            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/metadata/contact/fields/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/metadata/contact/fields/" + id).Result.StatusCode);
            Assert.DoesNotContain(site.Get("api/metadata/contact/fields"), f => (string)f["id"] == id);
        }

        [Fact]
        public void ANewCustomFieldCanBeSetOnAContactOnTheNextSignOn()
        {
            var name = Unique("shoe");
            Created("api/metadata/contact/fields", new { name, type = "String", length = 20 });

            // The second Site is disposed at the end of the block; the test only checks that the
            // field added above can be set and read through it.
            using (var next = new Site())
            {
                // customFields is keyed by the field's name as it was given on creation.
                var contact = next.Client.PostAsync("api/contacts", Json(new { firstName = "Field", lastName = name, customFields = new JObject { [name] = "forty-two" } })).Result;
                Assert.Equal(HttpStatusCode.Created, contact.StatusCode);
                var id = (string)JObject.Parse(contact.Content.ReadAsStringAsync().Result)["id"];

                var read = JObject.Parse(next.Client.GetStringAsync("api/contacts/" + id).Result);
                Assert.Equal("forty-two", (string)read["customFields"][name]);
            }
        }

        [Fact]
        public void PhoneAndAddressTypesMakeTheirFieldGroups()
        {
            var phone = Unique("Fax");
            // A Phone field answers an array of 2 created fields, so this post is read directly
            // rather than through Created.
            var phones = site.Client.PostAsync("api/metadata/company/fields", Json(new { name = phone, type = "Phone" })).Result;
            Assert.Equal(HttpStatusCode.Created, phones.StatusCode);
            Assert.Equal(2, JArray.Parse(phones.Content.ReadAsStringAsync().Result).Count);

            var address = Unique("Depot");
            var addresses = site.Client.PostAsync("api/metadata/company/fields", Json(new { name = address, type = "Address" })).Result;
            Assert.Equal(HttpStatusCode.Created, addresses.StatusCode);
            // An Address field answers an array of 7 created fields.
            Assert.Equal(7, JArray.Parse(addresses.Content.ReadAsStringAsync().Result).Count);

            // Column names are lowercased on both sides so the check ignores case.
            var listed = site.Get("api/metadata/company/fields").Select(f => ((string)f["columnName"]).ToLowerInvariant()).ToList();
            // The group's columns carry the given name plus a suffix: "_city" for the address,
            // "_suffix" for the phone.
            Assert.Contains((address + "_city").ToLowerInvariant(), listed);
            Assert.Contains((phone + "_suffix").ToLowerInvariant(), listed);
        }

        [Fact]
        public void TheDataTypesAndTheEntitiesAreListed()
        {
            var all = site.Get("api/metadata/datatypes").Select(t => (string)t["name"]).ToList();
            // Filtering by recordType=Contact drops Picture but keeps String.
            var forContacts = site.Get("api/metadata/datatypes?recordType=Contact").Select(t => (string)t["name"]).ToList();
            Assert.Contains("Picture", all);
            Assert.DoesNotContain("Picture", forContacts);
            Assert.Contains("String", forContacts);

            var entities = site.Get("api/metadata/entities");
            Assert.Contains(entities, e => (string)e["name"] == "Contact");
            // The seed's custom entities, with their parents and fields.
            Assert.Contains(entities, e => (string)e["name"] == "Invoice" && (string)e["parents"] == "Company, Contact");
            // The parents value is a single comma-joined string, compared as a whole.
            Assert.Contains(entities, e => (string)e["name"] == "Project" && (string)e["parents"] == "Group, Opportunity");
            // The entity is named in lowercase in the route, while its table reports as
            // CUST_INVOICE.
            Assert.Contains(site.Get("api/metadata/invoice/fields"), f => (string)f["columnName"] == "INVOICE_NUMBER" && (string)f["displayName"] == "Invoice Number" && (string)f["tableName"] == "CUST_INVOICE");
        }

        [Fact]
        public void FieldRequestsThatDoNotAgreeAreRefused()
        {
            var missing = Guid.NewGuid();
            // An empty JSON body is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PostAsync("api/metadata/contact/fields", new StringContent("", Encoding.UTF8, "application/json")).Result.StatusCode);
            // The id in the body differs from the id in the route, and this gives 400 even though
            // the route id does not exist.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PutAsync("api/metadata/contact/fields/" + missing, Json(new { id = Guid.NewGuid(), name = "x", recordType = "Contact" })).Result.StatusCode);
            // Guid.Empty in the route gives 400, while an unknown random id gives 404 on the next
            // line.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.DeleteAsync("api/metadata/contact/fields/" + Guid.Empty).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/metadata/contact/fields/" + missing).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/metadata/contact/fields/" + missing).Result.StatusCode);
        }

        [Fact]
        public void ADropDownListWithTwoItemsListsBothAndIsChangedAndDeleted()
        {
            var name = Unique("Colours");
            // Items are sent with values only; their ids come back from the server and are read at
            // the items route.
            var list = Created("api/metadata/drop-down/lists", new { name, items = new[] { new { value = "Red" }, new { value = "Blue" } } });
            var id = (string)list["id"];

            Assert.Contains(site.Get("api/metadata/drop-down/lists"), l => (string)l["id"] == id);
            Assert.Equal(name, (string)site.Get("api/metadata/drop-down/lists/" + id)["name"]);
            var items = site.Get("api/metadata/drop-down/lists/" + id + "/items");
            // Sorted, because the test does not fix the order of items.
            Assert.Equal(new[] { "Blue", "Red" }, items.Select(i => (string)i["value"]).OrderBy(v => v));
            var item = (string)items[0]["id"];
            Assert.Equal((string)items[0]["value"], (string)site.Get("api/metadata/drop-down/lists/" + id + "/items/" + item)["value"]);
            // The picklists route reaches the same list and items as the drop-down route.
            Assert.Equal(2, site.Get("api/metadata/picklists/" + id + "/items").Count());
            Assert.Equal((string)items[0]["value"], (string)site.Get("api/metadata/picklists/" + id + "/items/" + item)["value"]);

            list["description"] = "changed";
            // The Red item is renamed in place, keeping its id, and the whole list is sent back;
            // the check afterwards expects exactly Blue and Green.
            list["items"].Single(i => (string)i["value"] == "Red")["value"] = "Green";
            Assert.Equal(HttpStatusCode.OK, site.Client.PutAsync("api/metadata/drop-down/lists/" + id, Json(list)).Result.StatusCode);
            Assert.Equal("changed", (string)site.Get("api/metadata/drop-down/lists/" + id)["description"]);
            Assert.Equal(new[] { "Blue", "Green" }, site.Get("api/metadata/drop-down/lists/" + id + "/items").Select(i => (string)i["value"]).OrderBy(v => v));

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/metadata/drop-down/lists/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/metadata/drop-down/lists/" + id).Result.StatusCode);
        }

        [Fact]
        public void AFieldBoundToADropDownListShowsInTheBindings()
        {
            var list = Created("api/metadata/drop-down/lists", new { name = Unique("Sizes"), items = new[] { new { value = "S" }, new { value = "L" } } });
            var id = (string)list["id"];
            var field = Unique("Size");
            // The PickListString type with a picklist id binds the new field to the list just
            // created.
            Created("api/metadata/contact/fields", new { name = field, type = "PickListString", picklist = new { id } });

            var bindings = site.Get("api/metadata/contact/picklists/" + id);
            // The binding lists the field by aliasName, equal to the name given on creation.
            Assert.Contains(bindings["fields"], f => (string)f["aliasName"] == field);
            Assert.Contains(site.Get("api/metadata/contact/picklists"), p => (string)p["id"] == id);
            Assert.Contains(site.Get("api/metadata/picklists?recordType=contact"), p => (string)p["id"] == id);
            Assert.Equal(id, (string)site.Get("api/metadata/picklists/" + id + "?recordType=contact")["id"]);
        }

        [Fact]
        public void DropDownRequestsThatDoNotAgreeAreRefused()
        {
            var missing = Guid.NewGuid();
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/metadata/drop-down/lists/" + missing).Result.StatusCode);
            // A body id that differs from the route id gives 400, although the route id is
            // unknown.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PutAsync("api/metadata/drop-down/lists/" + missing, Json(new { id = Guid.NewGuid(), name = "x" })).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/metadata/drop-down/lists/" + missing).Result.StatusCode);
            // Guid.Empty as the item id gives 400, even though the list itself does not exist.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.GetAsync("api/metadata/drop-down/lists/" + missing + "/items/" + Guid.Empty).Result.StatusCode);
        }
    }
}
