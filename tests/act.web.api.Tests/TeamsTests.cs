using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace act.web.api.Tests
{
    public class TeamsTests : IClassFixture<Site>
    {
        static readonly Guid Admin = Guid.Parse("5f1b6a52-3c1e-4f43-9d0a-1b2c3d4e5f60");
        static readonly Guid Jane = Guid.Parse("6a2c7b63-4d2f-4054-8e1b-2c3d4e5f6071");
        static readonly Guid Viewer = Guid.Parse("7b3d8c74-5e30-4165-9f2c-3d4e5f607182");
        readonly Site site;

        public TeamsTests(Site site)
        {
            this.site = site;
        }

        HttpResponseMessage Send(string method, string uri, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), uri);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return site.Client.SendAsync(request).Result;
        }

        static JToken Read(HttpResponseMessage response) => JToken.Parse(response.Content.ReadAsStringAsync().Result);

        static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        static Guid[] Users(JToken roster) => roster.Select(u => (Guid)u["id"]).OrderBy(u => u).ToArray();

        [Fact]
        public void ATeamWithTwoUsersListsBothAndItsRosterChanges()
        {
            var name = Unique("Sales");
            var created = Send("POST", "api/teams", new { Name = name, Description = "first", Roster = new[] { new { ID = Jane }, new { ID = Viewer } } });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (Guid)Read(created)["id"];

            Assert.Equal(new[] { Jane, Viewer }.OrderBy(u => u), Users(Read(Send("GET", $"api/teams/{id}"))["roster"]));
            Assert.Equal(new[] { Jane, Viewer }.OrderBy(u => u), Users(Read(Send("GET", $"api/teams/{Uri.EscapeDataString(name)}/roster"))));
            Assert.Contains(Read(Send("GET", "api/teams")), t => (Guid)t["id"] == id);

            Assert.Equal(HttpStatusCode.OK, Send("PUT", $"api/teams/{id}/roster", new { Users = new[] { Admin } }).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, Send("DELETE", $"api/teams/{id}/roster", new { Users = new[] { Jane } }).StatusCode);
            Assert.Equal(new[] { Admin, Viewer }.OrderBy(u => u), Users(Read(Send("GET", $"api/teams/{id}/roster"))));

            Assert.Equal(HttpStatusCode.OK, Send("PUT", $"api/teams/{id}", new { Id = id, Name = name + " put", Description = "second", Roster = new[] { new { ID = Jane } } }).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send("PATCH", $"api/teams/{id}", new { Id = id, Description = "third" }).StatusCode);
            var team = Read(Send("GET", $"api/teams/{id}"));
            Assert.Equal(new[] { name + " put", "third" }, new[] { (string)team["name"], (string)team["description"] });

            Assert.Equal(HttpStatusCode.NoContent, Send("DELETE", $"api/teams/{id}").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send("GET", $"api/teams/{id}").StatusCode);
        }

        [Fact]
        public void UnknownTeamsGiveNotFoundAndBadBodiesBadRequest()
        {
            var unknown = Guid.NewGuid();
            Assert.Equal(HttpStatusCode.NotFound, Send("GET", $"api/teams/{unknown}").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send("DELETE", $"api/teams/{unknown}").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send("PUT", $"api/teams/{unknown}/roster", new { Users = new[] { Jane } }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Send("POST", "api/teams", new { Id = unknown, Name = "x" }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Send("PUT", $"api/teams/{unknown}", new { Id = Guid.NewGuid(), Name = "x" }).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Send("PUT", $"api/teams/{unknown}/roster", new { Users = new Guid[0] }).StatusCode);
        }
    }
}
