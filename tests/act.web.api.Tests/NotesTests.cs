/*
 * Exercises the notes routes. A note is posted linked to records and must show under each linked
 * record's notes route. It is then changed by PUT and PATCH, gains and loses a contact link, and
 * is deleted, including through a contact. The last test covers the requests that are refused.
 * Post requires 201 and returns the new note's id; Lists reports whether the array at a URI holds
 * an entry with that id.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class NotesTests : IClassFixture<Site>
    {
        readonly Site site;

        public NotesTests(Site site)
        {
            this.site = site;
        }

        string Post(object note)
        {
            var response = site.Client.PostAsync("api/notes", Json(note)).Result;
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            return (string)JObject.Parse(response.Content.ReadAsStringAsync().Result)["id"];
        }

        bool Lists(string uri, string id) => JArray.Parse(site.Client.GetStringAsync(uri).Result).Any(n => (string)n["id"] == id);

        [Fact]
        public void ANotePostedForAContactIsReadChangedAndDeleted()
        {
            var contact = site.NewContact();
            var text = Unique("Note");
            // The request uses PascalCase property names, while responses are read with camelCase
            // names such as noteText.
            var id = Post(new { NoteText = text, Contacts = new[] { new { ID = contact } } });

            Assert.Equal(text, (string)JObject.Parse(site.Client.GetStringAsync("api/notes/" + id).Result)["noteText"]);
            Assert.True(Lists("api/contacts/" + contact + "/notes", id));

            // The PUT sends the full note, links included; the PATCH that follows sends only the
            // id and IsPrivate.
            var put = site.Client.PutAsync("api/notes/" + id, Json(new { ID = id, NoteText = text + " put", IsPrivate = false, Contacts = new[] { new { ID = contact } } })).Result;
            Assert.Equal(HttpStatusCode.OK, put.StatusCode);
            var patch = site.Send("PATCH", "api/notes/" + id, new { ID = id, IsPrivate = true });
            Assert.Equal(HttpStatusCode.OK, patch.StatusCode);
            // The text set by the PUT survives the PATCH, and only IsPrivate changes to true.
            var read = JObject.Parse(site.Client.GetStringAsync("api/notes/" + id).Result);
            Assert.Equal(text + " put", (string)read["noteText"]);
            Assert.True((bool)read["isPrivate"]);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/notes/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/notes/" + id).Result.StatusCode);
            // A second delete of the same note gives 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/notes/" + id).Result.StatusCode);
        }

        [Fact]
        public void ANoteListsUnderEachRecordItIsLinkedTo()
        {
            // The company, group and opportunity are made through site.Framework, not the HTTP
            // API, and each is named and saved with Update before its ID is linked.
            var company = site.Framework.Companies.CreateCompany();
            company["NAME"] = Unique("Company");
            company.Update();
            var group = site.Framework.Groups.CreateGroup();
            group["NAME"] = Unique("Group");
            group.Update();
            var opportunity = site.Framework.Opportunities.CreateOpportunity();
            opportunity["NAME"] = Unique("Opportunity");
            opportunity.Update();

            var id = Post(new
            {
                NoteText = Unique("Linked"),
                Companies = new[] { new { ID = company.ID } },
                Groups = new[] { new { ID = group.ID } },
                Opportunities = new[] { new { ID = opportunity.ID } }
            });

            // Groups and opportunities are checked under both the plural and the singular route;
            // uri is the assertion message, so a failure names the route.
            foreach (var uri in new[] { "api/companies/" + company.ID, "api/groups/" + group.ID, "api/group/" + group.ID, "api/opportunities/" + opportunity.ID, "api/opportunity/" + opportunity.ID })
            {
                Assert.True(Lists(uri + "/notes", id), uri);
            }
            // A contact not linked to the note does not list it.
            Assert.False(Lists("api/contacts/" + site.NewContact() + "/notes", id));
        }

        [Fact]
        public void ANoteGainsAndLosesAContact()
        {
            var first = site.NewContact();
            var second = site.NewContact();
            var id = Post(new { NoteText = Unique("Shared"), Contacts = new[] { new { ID = first } } });

            // PUT with no body adds the contact link.
            Assert.Equal(HttpStatusCode.OK, site.Client.PutAsync("api/notes/" + id + "/contacts/" + second, null).Result.StatusCode);
            Assert.True(Lists("api/contacts/" + second + "/notes", id));

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/notes/" + id + "/contacts/" + second).Result.StatusCode);
            Assert.False(Lists("api/contacts/" + second + "/notes", id));
            Assert.True(Lists("api/contacts/" + first + "/notes", id));
            // Removing a link that is already gone gives 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/notes/" + id + "/contacts/" + second).Result.StatusCode);
        }

        [Fact]
        public void AContactsNoteIsDeletedThroughThatContactOnly()
        {
            var owner = site.NewContact();
            var id = Post(new { NoteText = Unique("Owned"), Contacts = new[] { new { ID = owner } } });

            // Deleting through a contact that is not linked gives 404, and the next line shows the
            // note still exists.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/contacts/" + site.NewContact() + "/notes/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.OK, site.Client.GetAsync("api/notes/" + id).Result.StatusCode);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/contacts/" + owner + "/notes/" + id).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/notes/" + id).Result.StatusCode);
        }

        [Fact]
        public void ANoteWithoutALinkOrWithAnIdIsRefused()
        {
            var alone = site.Client.PostAsync("api/notes", Json(new { NoteText = "alone" })).Result;
            Assert.Equal(HttpStatusCode.BadRequest, alone.StatusCode);
            // The refusal text must name all four link kinds.
            Assert.Contains("At least one of these (Companies, Contacts, Groups, or Opportunities) requires an item", alone.Content.ReadAsStringAsync().Result);
            // A post that carries its own ID is refused with 400, even with a valid contact link.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PostAsync("api/notes", Json(new { ID = Guid.NewGuid(), NoteText = "named", Contacts = new[] { new { ID = site.NewContact() } } })).Result.StatusCode);
            // Adding a contact to an unknown note gives 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.PutAsync("api/notes/" + Guid.NewGuid() + "/contacts/" + site.NewContact(), null).Result.StatusCode);
        }
    }
}
