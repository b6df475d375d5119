/*
 * Drives the database administration routes over HTTP. Backups are created, uploaded, read, listed
 * and deleted. The maintenance lock is set and cleared, demo data is created and removed, and open
 * sessions are listed. DatabaseCreationTests posts a new database and then connects to it directly
 * with ActConnector to check that sign-on gets as far as the subscription check. The pending-lock
 * test reaches the non-public MovePendingLockToLocked on DatabaseService by reflection, taking the
 * service from site.Container. Tests that change the lock, demo data or backups undo that change
 * before ending, since the fixture is shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using act.web.api.Auth;
using act.web.api.Security;
using act.web.api.Services;
using act.web.http.Services;
using Act.Framework;
using Act.Framework.Database;
using Act.SDK.Mapping;
using log4net;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class DatabaseTests : IClassFixture<Site>
    {
        readonly Site site;

        public DatabaseTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void ABackupIsWrittenListedReadAndDeleted()
        {
            // Creating a backup answers 202 with the zip name in fileName; the read below is
            // retried because the file may not exist yet.
            var accepted = site.Client.PostAsync("api/database/backups", Json(new { })).Result;
            Assert.Equal(HttpStatusCode.Accepted, accepted.StatusCode);
            var name = (string)JObject.Parse(accepted.Content.ReadAsStringAsync().Result)["fileName"];
            Assert.EndsWith(".zip", name);

            var read = site.Client.GetAsync("api/database/backups/" + name).Result;
            // Retries up to 50 times with 100 ms sleeps, about 5 seconds in all, and stops as soon
            // as the answer is anything but 404.
            for (var i = 0; i < 50 && read.StatusCode == HttpStatusCode.NotFound; i++)
            {
                Thread.Sleep(100);
                read = site.Client.GetAsync("api/database/backups/" + name).Result;
            }
            Assert.Equal(HttpStatusCode.OK, read.StatusCode);
            Assert.Contains(name, site.Client.GetStringAsync("api/database/backups").Result);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/database/backups/" + name).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Client.GetAsync("api/database/backups/" + name).Result.StatusCode);
            // A second delete of the same name answers 404, not 204.
            Assert.Equal(HttpStatusCode.NotFound, site.Client.DeleteAsync("api/database/backups/" + name).Result.StatusCode);
        }

        [Fact]
        public void AnUploadedBackupIsStoredInTheBackupFolder()
        {
            var name = "upload-" + Guid.NewGuid().ToString("N") + ".zip";
            // A multipart body with one part named file, carrying the target file name and a short
            // byte payload.
            var body = new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 80, 75, 5, 6 }), "file", name } };

            var accepted = site.Client.PutAsync("api/database/backups", body).Result;

            Assert.Equal(HttpStatusCode.Accepted, accepted.StatusCode);
            Assert.Equal(HttpStatusCode.OK, site.Client.GetAsync("api/database/backups/" + name).Result.StatusCode);
            // The relative Backup path is resolved against the test process's current directory.
            Assert.True(File.Exists(Path.Combine("Backup", name)));
        }

        [Fact]
        public void ALockThenAnUnlockShowInTheLockState()
        {
            // The lock body carries a reason and comments; the lock state is then read back
            // through lockType.
            var locked = site.Client.PostAsync("api/database/maintenance/lock", Json(new { reason = "Maintenance", comments = "tests" })).Result;
            Assert.Equal(HttpStatusCode.OK, locked.StatusCode);
            Assert.Equal("Locked", (string)JObject.Parse(site.Client.GetStringAsync("api/database/maintenance/lock").Result)["lockType"]);

            var unlocked = site.Client.PostAsync("api/database/maintenance/unlock", null).Result;
            Assert.Equal(HttpStatusCode.OK, unlocked.StatusCode);
            Assert.Equal("Unlocked", (string)JObject.Parse(site.Client.GetStringAsync("api/database/maintenance/lock").Result)["lockType"]);
        }

        [Fact]
        public void APendingLockFallsDueOnlyIfItIsStillPending()
        {
            var service = site.Container.GetInstance<IDatabaseService>();
            // The binding flags cover both instance and static methods so the lookup finds it
            // either way; Invoke passes the service as target, which a static method ignores.
            var fallDue = typeof(DatabaseService).GetMethod("MovePendingLockToLocked", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            // Runs twice: with true the pending lock is cleared by an unlock before it falls due
            // and must stay Unlocked; with false it must become Locked.
            foreach (var unlockedBefore in new[] { true, false })
            {
                site.Framework.Database.PendingLockDatabase(1, DatabaseLockReason.Maintenance, "tests");
                if (unlockedBefore)
                    Assert.Equal(HttpStatusCode.OK, site.Client.PostAsync("api/database/maintenance/unlock", null).Result.StatusCode);

                // The argument array must match the method's parameter list in number, order and
                // type, or Invoke throws.
                fallDue.Invoke(service, new object[] { Admin, DatabaseLockReason.Maintenance, "tests", site.Framework });

                Assert.Equal(unlockedBefore ? "Unlocked" : "Locked", (string)site.Get("api/database/maintenance/lock")["lockType"]);
                // Unlocks after each pass so the next pass and other tests start unlocked; the
                // status of this call is not checked.
                site.Client.PostAsync("api/database/maintenance/unlock", null).Wait();
            }
        }

        [Fact]
        public void DemoDataIsCreatedOnceAndDeleted()
        {
            // The first create answers 204 and a second one 400, so demo data can exist only once.
            Assert.Equal(HttpStatusCode.NoContent, site.Client.PostAsync("api/database/demo-data", null).Result.StatusCode);
            Assert.Equal("Created", (string)JObject.Parse(site.Client.GetStringAsync("api/database/demo-data-status").Result)["value"]);
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PostAsync("api/database/demo-data", null).Result.StatusCode);

            Assert.Equal(HttpStatusCode.NoContent, site.Client.DeleteAsync("api/database/demo-data").Result.StatusCode);
            // After the delete the status only has to differ from Created, and a second delete
            // answers 400.
            Assert.NotEqual("Created", (string)JObject.Parse(site.Client.GetStringAsync("api/database/demo-data-status").Result)["value"]);
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.DeleteAsync("api/database/demo-data").Result.StatusCode);
        }

        [Fact]
        public void TheOpenedSessionsListTheSignedOnUser()
        {
            var sessions = JArray.Parse(site.Client.GetStringAsync("api/opened/sessions").Result);

            // The list must hold a session whose userName is Admin.
            Assert.Contains(sessions, s => (string)s["userName"] == "Admin");
        }
    }

    public class DatabaseCreationTests : IClassFixture<Site>
    {
        readonly Site site;

        public DatabaseCreationTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void ANewDatabaseIsExposedAndASignOnToItReachesTheLicenceCheck()
        {
            // Db plus the first 8 hex digits of a GUID, such as Db3f2a9c10.
            var name = "Db" + Guid.NewGuid().ToString("N").Substring(0, 8);

            var created = site.Client.PostAsync("api/database", Json(new { databaseName = name, username = "Boss", password = "boss" })).Result;

            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            // Creation writes name.pad under Install.Folder\PadFiles and adds an entry with
            // dbName="name" to Admin.xml in the same folder.
            Assert.True(File.Exists(Path.Combine(Install.Folder, "PadFiles", name + ".pad")));
            Assert.Contains("dbName=\"" + name + "\"", File.ReadAllText(Path.Combine(Install.Folder, "PadFiles", "Admin.xml")));
            // Connects outside the HTTP site, with a map provider built from the assembly that
            // holds Claims.
            var connector = new ActConnector(new NeededMapProvider(typeof(Claims).Assembly), LogManager.GetLogger(typeof(DatabaseCreationTests)));
            // Signing on with the credentials given at creation must pass authentication and fail
            // only at the subscription check, raised as ForbiddenException.
            var refused = Assert.Throws<ForbiddenException>(() => connector.Connect(AuthenticationMechanisms.BasicAuthentication, "Boss", "boss", "localhost", name, null, false, false));
            Assert.Equal("Subscription required.", refused.Message);
        }

        [Fact]
        public void ADatabaseRequestWithoutABodyIsRefused()
        {
            // An empty JSON body is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.PostAsync("api/database", new StringContent("", Encoding.UTF8, "application/json")).Result.StatusCode);
        }
    }
}
