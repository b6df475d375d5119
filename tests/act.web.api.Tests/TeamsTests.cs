/*
 * Drives the team routes of one shared site: create with a roster, read by id and by name, change
 * the roster, replace, patch and delete, then the refused and unknown cases. Users turns a roster
 * reply into sorted user ids so rosters are compared without regard to order.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class TeamsTests : IClassFixture<Site>
    {
        readonly Site site;

        public TeamsTests(Site site)
        {
            this.site = site;
        }

        static Guid[] Users(JToken roster) => roster.Select(u => (Guid)u["id"]).OrderBy(u => u).ToArray();

        [Fact]
        public void ATeamWithTwoUsersListsBothAndItsRosterChanges()
        {
            var name = Unique("Sales");
            var created = site.Send("POST", "api/teams", new { Name = name, Description = "first", Roster = new[] { new { ID = Jane }, new { ID = Viewer } } });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (Guid)Read(created)["id"];

            Assert.Equal(new[] { Jane, Viewer }.OrderBy(u => u), Users(Read(site.Send("GET", $"api/teams/{id}"))["roster"]));
            // The roster is also found by the team's escaped name.
            Assert.Equal(new[] { Jane, Viewer }.OrderBy(u => u), Users(Read(site.Send("GET", $"api/teams/{Uri.EscapeDataString(name)}/roster"))));
            Assert.Contains(Read(site.Send("GET", "api/teams")), t => (Guid)t["id"] == id);

            // PUT adds to the roster rather than replacing it: starting from the two created
            // members, adding Admin and then removing the first member leaves Admin and Viewer.
            Assert.Equal(HttpStatusCode.OK, site.Send("PUT", $"api/teams/{id}/roster", new { Users = new[] { Admin } }).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", $"api/teams/{id}/roster", new { Users = new[] { Jane } }).StatusCode);
            Assert.Equal(new[] { Admin, Viewer }.OrderBy(u => u), Users(Read(site.Send("GET", $"api/teams/{id}/roster"))));

            // A full PUT changes name and description, and the PATCH then changes only the
            // description, as the read below checks.
            Assert.Equal(HttpStatusCode.OK, site.Send("PUT", $"api/teams/{id}", new { Id = id, Name = name + " put", Description = "second", Roster = new[] { new { ID = Jane } } }).StatusCode);
            Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", $"api/teams/{id}", new { Id = id, Description = "third" }).StatusCode);
            var team = Read(site.Send("GET", $"api/teams/{id}"));
            Assert.Equal(new[] { name + " put", "third" }, new[] { (string)team["name"], (string)team["description"] });

            Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", $"api/teams/{id}").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", $"api/teams/{id}").StatusCode);
        }

        [Fact]
        public void UnknownTeamsGiveNotFoundAndBadBodiesBadRequest()
        {
            var unknown = Guid.NewGuid();
            Assert.Equal(HttpStatusCode.NotFound, site.Send("GET", $"api/teams/{unknown}").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("DELETE", $"api/teams/{unknown}").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("PUT", $"api/teams/{unknown}/roster", new { Users = new[] { Jane } }).StatusCode);
            // A POST that names its own Id is refused, and so is a PUT whose body Id differs from
            // the route id.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("POST", "api/teams", new { Id = unknown, Name = "x" }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("PUT", $"api/teams/{unknown}", new { Id = Guid.NewGuid(), Name = "x" }).StatusCode);
            // For an unknown team an empty Users list gives BadRequest while a non-empty one gives
            // NotFound, so the empty list is refused first.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("PUT", $"api/teams/{unknown}/roster", new { Users = new Guid[0] }).StatusCode);
        }
    }
}
