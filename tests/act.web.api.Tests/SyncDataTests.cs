/*
 * Tests the sync-data routes of the in-memory Site. These find contacts by business email, keep
 * only external ids already stored, and write a history as the user the body names. Contacts are
 * made directly through the engine session, and results are checked through the API or through the
 * engine.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class SyncDataTests : IClassFixture<Site>
    {
        readonly Site site;

        public SyncDataTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Makes a contact whose EMAIL field holds the given address, so the business-email search
        /// can match it.
        /// </summary>
        Guid NewContact(string email)
        {
            var contact = site.Framework.Contacts.CreateContact();
            contact.FullName = "Synced " + email;
            contact["EMAIL"] = email;
            contact.Update();
            return contact.ID;
        }

        [Fact]
        public void ContactsAreFoundByBusinessEmail()
        {
            var email = Guid.NewGuid().ToString("N") + "@example.com";
            var id = NewContact(email);

            // One address exists and the "nobody-" variant does not. The answer is an object keyed
            // by contact ID, so exactly one property must come back, naming the new contact.
            var found = (JObject)Read(site.Send("POST", "api/sync-data/search-contacts-by-business-email", new[] { email, "nobody-" + email }));

            Assert.Equal(id, Guid.Parse(Assert.Single(found.Properties()).Name));
        }

        [Fact]
        public void OnlyExternalIdsAlreadySyncedAreAnswered()
        {
            var contact = site.NewContact();
            // A fixed future start time. The task is posted with an ExternalId so the sync search
            // can find it.
            var start = new DateTime(2028, 11, 1, 9, 0, 0, DateTimeKind.Utc);
            var externalId = "ext-" + Guid.NewGuid().ToString("N");
            Assert.Equal(HttpStatusCode.Created, site.Send("POST", "api/tasks", new { Subject = "Synced", StartTime = start, EndTime = start.AddHours(1), ExternalId = externalId, Contacts = new[] { new { ID = contact } } }).StatusCode);

            // Of the two ids sent, only the one stored on the task is answered.
            Assert.Equal(new[] { externalId }, Read(site.Send("POST", "api/sync-data/search-synced-external-ids", new[] { externalId, "ext-unknown" })).Select(i => (string)i));
        }

        [Fact]
        public void AHistoryIsWrittenForTheUserTheBodyNames()
        {
            var contact = site.Framework.Contacts.CreateContact();
            contact.FullName = "History";
            contact.Update();
            var body = new { Regarding = "Synced call", HistoryTypeID = 1, CreateUserID = Jane, StartTime = DateTime.UtcNow, EndTime = DateTime.UtcNow, Contacts = new[] { new { ID = contact.ID } } };

            var history = Read(site.Send("POST", "api/history-sync", body));

            // Reads the history back through the engine for that contact. Its ID, Regarding and
            // CreateUserID must match the answer and the user the body named.
            var saved = site.Framework.Histories.GetHistories(null, contact, null).Cast<Act.Framework.Histories.History>().Single();
            Assert.Equal(new object[] { (Guid)history["id"], "Synced call", Jane }, new object[] { saved.ID, saved.Regarding, saved.CreateUserID });
            // A body without CreateUserID answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("POST", "api/history-sync", new { Regarding = "x", HistoryTypeID = 1 }).StatusCode);
            // A body that already carries an ID answers 400, even with CreateUserID given.
            Assert.Equal(HttpStatusCode.BadRequest, site.Send("POST", "api/history-sync", new { ID = Guid.NewGuid(), Regarding = "x", HistoryTypeID = 1, CreateUserID = Jane }).StatusCode);
        }
    }
}
