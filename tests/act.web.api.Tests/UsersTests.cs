/*
 * Integration tests that drive the user endpoints of the running site over HTTP and check the
 * results through later reads of the same API. Every test shares one Site fixture, so users made
 * here stay alongside those from other tests; names come from Unique and are asserted on later.
 * NewUser is the common setup step: it creates a user, checks the Created answer and hands back
 * the id that the later gets, deletes and permission lookups use. One test also signs on through
 * ActConnector to show that a newly created user's credentials are checked as far as the licence
 * step.
 */
using System;
using System.Linq;
using System.Net;
using act.web.api.Auth;
using act.web.api.Security;
using Act.SDK.Mapping;
using log4net;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    /// <summary>
    /// xUnit builds one Site for the whole class and passes it to the constructor, so all tests
    /// here share its client and its data.
    /// </summary>
    public class UsersTests : IClassFixture<Site>
    {
        /// <summary>
        /// Permission ids compared against the id field of the permission lists;
        /// PermissionsFollowTheRole checks that the second one is the AdministerUsers feature.
        /// </summary>
        static readonly string ApiAccess = "d2722a8f-2d66-44f3-b859-02cba8240156";
        static readonly string AdministerUsers = "b8d90559-54af-4f74-9011-e00afef75571";

        readonly Site site;

        public UsersTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Creates a user whose password is "pw-" followed by its name, which the sign-on test
        /// relies on, and returns the id from the response body.
        /// </summary>
        string NewUser(string name, string role = "Standard")
        {
            var response = site.Client.PostAsync("api/users", Json(new { username = name, password = "pw-" + name, roleName = role, firstName = "New", lastName = name })).Result;
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            var user = JObject.Parse(response.Content.ReadAsStringAsync().Result);
            // The Location header must point at the new user's own resource, so the id in the body
            // and the URL have to agree.
            Assert.EndsWith("api/users/" + (string)user["id"], response.Headers.Location.ToString());
            return (string)user["id"];
        }

        [Fact]
        public void AUserCreatedWithARoleIsListedAndSignsOnToTheLicenceCheck()
        {
            var name = Unique("u");
            var id = NewUser(name, "Manager");

            var read = site.Get("api/users/" + id);
            Assert.Equal(name, (string)read["userName"]);
            Assert.Equal("Manager", (string)read["role"]);
            // The user must show up both in the user list and among the accessors.
            Assert.Contains(site.Get("api/users"), u => (string)u["id"] == id);
            Assert.Contains(site.Get("api/accessors"), a => (string)a["id"] == id);

            // Signs on outside the HTTP client with the new credentials; refusal for a missing
            // subscription, rather than for bad credentials, shows that the user and password were
            // accepted.
            var connector = new ActConnector(new NeededMapProvider(typeof(Claims).Assembly), LogManager.GetLogger(typeof(UsersTests)));
            var refused = Assert.Throws<ForbiddenException>(() => connector.Connect(AuthenticationMechanisms.BasicAuthentication, name, "pw-" + name, "localhost", "Demo", null, false, false));
            Assert.Equal("Subscription required.", refused.Message);
            Assert.Equal(ExceptionCode.ForbiddenSubscriptionRequired, refused.Code);
        }

        [Fact]
        public void AContactBecomesAUser()
        {
            var last = Unique("c");
            var contact = site.Client.PostAsync("api/contacts", Json(new { firstName = "Made", lastName = last })).Result;
            Assert.Equal(HttpStatusCode.Created, contact.StatusCode);
            var contactId = (string)JObject.Parse(contact.Content.ReadAsStringAsync().Result)["id"];

            // Posting under a contact turns that existing contact into a user; the response id is
            // then read back as a user with the given name.
            var created = site.Client.PostAsync("api/contacts/" + contactId + "/users", Json(new { username = last, password = "pw", roleName = "Standard" })).Result;
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (string)JObject.Parse(created.Content.ReadAsStringAsync().Result)["id"];
            Assert.Equal(last, (string)site.Get("api/users/" + id)["userName"]);

            // A random contact id has no contact behind it, so no user is created and the answer
            // is NotFound.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.PostAsync("api/contacts/" + Guid.NewGuid() + "/users", Json(new { username = Unique("n"), password = "pw", roleName = "Standard" })).Result.StatusCode);
        }

        [Fact]
        public void AUserIsDeletedWithItsRecordsReassignedOrWithItsContactInfo()
        {
            var kept = NewUser(Unique("k"));
            // Deleting with reassignTo hands the user's records to Jane; NoContent marks success.
            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/users/" + kept + "?reassignTo=" + Jane).Result.StatusCode);
            Assert.DoesNotContain(site.Get("api/users"), u => (string)u["id"] == kept);
            // Once deleted, both a second delete and a read of the same id answer NotFound.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/users/" + kept).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/users/" + kept).Result.StatusCode);

            var removed = NewUser(Unique("r"));
            // The contact-info route deletes the user together with its contact details and takes
            // no reassignTo.
            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/users/" + removed + "/contact-info").Result.StatusCode);
            Assert.DoesNotContain(site.Get("api/users"), u => (string)u["id"] == removed);
        }

        [Fact]
        public void NeitherTheSignedOnUserNorAUserReassignedToItselfOrToNoOneIsDeleted()
        {
            // The client is signed on as Admin, so this id is the signed-on user.
            var me = (string)site.Get("api/users").First(u => (string)u["userName"] == "Admin")["id"];
            var other = NewUser(Unique("s"));
            // Each pair holds the URL tail and a fragment of the expected error text: deleting
            // oneself, reassigning to the user being deleted, and reassigning to a random id with
            // no user.
            foreach (var refusal in new[] { new[] { me, "You cannot delete yourself" }, new[] { other + "?reassignTo=" + other, "Can't reassign to the deleted user." }, new[] { other + "?reassignTo=" + Guid.NewGuid(), "Reassign user was not found" } })
            {
                var response = site.Client.DeleteAsync("api/users/" + refusal[0]).Result;
                Assert.False(response.IsSuccessStatusCode);
                Assert.Contains(refusal[1], response.Content.ReadAsStringAsync().Result);
            }
            // Both users must still be listed after all three refused deletes.
            Assert.Contains(site.Get("api/users"), u => (string)u["id"] == me);
            Assert.Contains(site.Get("api/users"), u => (string)u["id"] == other);
        }

        [Fact]
        public void PermissionsFollowTheRole()
        {
            Assert.Contains(site.Get("api/users/permissions"), p => (string)p["id"] == ApiAccess);
            Assert.Contains(site.Get("api/permissions"), p => (string)p["id"] == AdministerUsers);
            Assert.Equal("AdministerUsers", (string)site.Get("api/permissions/" + AdministerUsers)["featureName"]);

            // Jane's permissions must be exactly the one ApiAccess entry, in that order and with
            // nothing else.
            Assert.Equal(new[] { ApiAccess }, site.Get("api/users/" + Jane + "/permissions").Select(p => (string)p["id"]));
            Assert.Equal("Integration", (string)site.Get("api/users/" + Jane + "/permissions/" + ApiAccess)["category"]["name"]);
            // A permission the user does not hold answers NotFound, not an empty body.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/users/" + Jane + "/permissions/" + AdministerUsers).Result.StatusCode);
            // An unknown user id gives an empty list, while the all-zero Guid is rejected as
            // BadRequest.
            Assert.Empty(site.Get("api/users/" + Guid.NewGuid() + "/permissions"));
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.GetAsync("api/users/" + Guid.Empty + "/permissions").Result.StatusCode);
        }
    }
}
