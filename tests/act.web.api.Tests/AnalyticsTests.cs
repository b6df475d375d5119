/*
 * Exercises the analytics endpoints over HTTP against a shared Site fixture, checking the numbers
 * they report. Each test makes its own records: opportunities at a new stage, closed
 * opportunities, campaign emails or a task. It then queries the matching analytics route and
 * asserts counts, totals or names. Where other records can fall in the same period, the test
 * compares before-and-after results instead of absolute values. Every call except the bad-request
 * and GUID checks goes through Ok, which fails the test on any non-success status.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    public class AnalyticsTests : IClassFixture<Site>
    {
        readonly Site site;

        public AnalyticsTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Sends the request, reads the body synchronously and fails with the status code and body
        /// text as the message unless the status is a success. It returns the parsed JSON, so
        /// callers can index into arrays or objects directly.
        /// </summary>
        JToken Ok(string method, string url, object body = null)
        {
            var response = site.Send(method, url, body);
            var text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, response.StatusCode + " " + text);
            return JToken.Parse(text);
        }

        /// <summary>A new process whose first stage holds two open opportunities of 100 and 300; the stage's id.</summary>
        string StageWithTwoOpportunities(string name)
        {
            // The process has a single stage with probability 10, and the test takes its id from
            // the first element of the returned stages.
            var stage = (string)Ok("POST", "api/opportunities/processes", new { name = Unique("P"), stages = new[] { new { name = "Lead", probability = 10, number = 1 } } })["stages"][0]["id"];
            foreach (var total in new[] { 100, 300 })
            {
                // Names become name + "100" and name + "300", so later asserts can tell the two
                // opportunities apart by total.
                Ok("POST", "api/opportunities", new { name = name + total, estimatedCloseDate = DateTime.UtcNow.AddDays(30), total, stage = new { id = stage } });
            }
            return stage;
        }

        [Fact]
        public void ThePipelineCountsTheOpportunitiesMadeAtAStage()
        {
            var name = Unique("Pipe");
            var stage = StageWithTwoOpportunities(name);

            var pipeline = Ok("GET", "api/opportunities/analytics/pipeline?stageIds=" + stage);
            Assert.Equal(new[] { name + "100", name + "300" }, pipeline.Select(o => (string)o["name"]).OrderBy(n => n));
            // Weighting by the stage's probability of 10 gives 10 for the 100 opportunity and 30
            // for the 300 one: 40 in all.
            Assert.Equal(40m, pipeline.Sum(o => (decimal)o["weightedTotal"]));
            Assert.Equal(2, Ok("POST", "api/opportunities/analytics/pipelines", new { stageIds = new[] { stage } }).Count());
            // Only the 300 opportunity passes amount > 200.
            Assert.Single(Ok("GET", "api/opportunities/analytics/pipeline?stageIds=" + stage + "&amountValue=200&amountOperation=gt"));
            // With max=1, top-open keeps just the larger total, 300.
            Assert.Equal(name + "300", (string)Ok("GET", "api/opportunities/analytics/top-open?max=1&stageIds=" + stage).Single()["name"]);

            var count = Ok("GET", "api/stages/analytics/opportunity-count?stageIds=" + stage).Single();
            Assert.Equal(2, (int)count["count"]);
            // 100 + 300 = 400.
            Assert.Equal(400m, (decimal)count["total"]);
            var kpi = Ok("GET", "api/analytics/kpi?groupName=g&stageIds=" + stage);
            Assert.Equal(2m, (decimal)kpi.Single(k => (string)k["name"] == "OpenCount")["value"]);
        }

        [Fact]
        public void WonAndLostOpportunitiesAreCountedInThePeriod()
        {
            // The window runs from yesterday to two days ahead as whole dates, so opportunities
            // closing now fall inside it. Note the singular "opportunity" in this route.
            var url = "api/opportunity/analytics/revenue/won-lost?start=" + DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd") + "&end=" + DateTime.UtcNow.AddDays(2).ToString("yyyy-MM-dd");
            // Other opportunities may already be closed in this window, so the test records the
            // counts first and checks only the increase. Element 0 holds the won figures and
            // element 1 the lost ones.
            var before = Ok("GET", url);
            var stage = (string)Ok("GET", "api/opportunities/stages")[0]["id"];
            foreach (var status in new[] { "Won", "Won", "Lost" })
            {
                Ok("POST", "api/opportunities", new { name = Unique("Closed"), estimatedCloseDate = DateTime.UtcNow, total = 50, status, stage = new { id = stage } });
            }

            var after = Ok("GET", url);
            Assert.Equal((int)before[0]["count"] + 2, (int)after[0]["count"]);
            // Two won opportunities of 50 each raise the won total by 100.
            Assert.Equal((decimal)before[0]["total"] + 100m, (decimal)after[0]["total"]);
            Assert.Equal((int)before[1]["count"] + 1, (int)after[1]["count"]);
        }

        [Fact]
        public void TheEmailsOfACampaignAreCountedInThePeriod()
        {
            var contact = site.NewContact();
            var campaign = Guid.NewGuid();
            foreach (var opens in new[] { true, false })
            {
                // Both emails share the campaign id, and only the first is marked as opened, which
                // should give sent 2 and opened 1.
                Ok("POST", "api/marketingautomations", new { emailId = Guid.NewGuid(), campaignId = campaign, campaignName = "Spring", contacts = new[] { contact }, sendDate = DateTime.UtcNow, opens });
            }
            var period = "start=" + DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd") + "&end=" + DateTime.UtcNow.AddDays(2).ToString("yyyy-MM-dd");

            var sent = Ok("GET", "api/emarketing/analytics/campaign-sent?" + period).Single(c => (Guid)c["campaignID"] == campaign);
            Assert.Equal(2, (int)sent["sent"]);
            Assert.Equal(1, (int)sent["opened"]);
            Assert.Equal(2, Ok("GET", "api/emarketing/analytics/campaign-results?" + period + "&campaignIds=" + campaign).Count());
            // A period far in the past must return no rows for the same campaign.
            Assert.Empty(Ok("GET", "api/emarketing/analytics/campaign-results?start=2001-01-01&end=2001-12-31&campaignIds=" + campaign));
        }

        [Fact]
        public void TheActivitiesOfAPeriodAreListedAndCountedByUser()
        {
            var contact = site.NewContact();
            // The start falls at a random minute up to 5,000,000 minutes (about 9.5 years) after
            // 2045-01-01. This makes another task in the same one-hour window unlikely, and Single
            // below depends on that.
            var start = new DateTime(2045, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMinutes(new Random().Next(5000000));
            var subject = Unique("Meet");
            Ok("POST", "api/tasks", new { subject, startTime = start, endTime = start.AddHours(1), activityTypeName = "Meeting", activityPriorityName = "High", contacts = new[] { new { id = contact } } });
            // The round-trip "o" format keeps the UTC time exact. The window opens one minute
            // before the start and closes at the task's end.
            var period = "start=" + start.AddMinutes(-1).ToString("o") + "&end=" + start.AddHours(1).ToString("o");

            Assert.Equal(subject, (string)Ok("GET", "api/activities/analytics/task-list?" + period).Single()["regarding"]);
            Assert.Equal(1, (int)Ok("GET", "api/activities/analytics/activity-by-user?" + period).Single()["count"]);
            // max=0 must give an empty list rather than no limit.
            Assert.Empty(Ok("GET", "api/activities/analytics/task-list?" + period + "&max=0"));
        }

        [Fact]
        public void AnyRecordTypeIsQueriedByAField()
        {
            var name = Unique("Query");
            var stage = StageWithTwoOpportunities(name);

            // A count on Name returns one row per distinct name, with the name in "value".
            var counts = Ok("GET", "api/opportunities/analytics/query?field=Name&operation=count&stageIds=" + stage);
            Assert.Equal(new[] { name + "100", name + "300" }, counts.Select(c => (string)c["value"]).OrderBy(n => n));
            Assert.Equal(400m, (decimal)Ok("GET", "api/opportunity/analytics/query?field=Total&operation=sum&stageIds=" + stage).Single()["result"]);
            Assert.Single(Ok("GET", "api/opportunities/analytics/query-details?field=Name&fieldValue=" + name + "100&stageIds=" + stage));
            // An unknown record type in the route is refused with 400. The call uses the raw
            // client because Ok would fail on it.
            Assert.Equal(HttpStatusCode.BadRequest, site.Client.GetAsync("api/nothing/analytics/query?field=Name&operation=count").Result.StatusCode);
        }

        [Fact]
        public void TheGuidRoutesGiveANewGuidEachTime()
        {
            // Both routes return the GUID as a JSON string, so the quotes are trimmed before
            // parsing.
            var first = site.Client.GetStringAsync("util/guid").Result.Trim('"');
            var second = site.Client.GetStringAsync("api/guid").Result.Trim('"');

            Assert.True(Guid.TryParse(first, out _), first);
            Assert.True(Guid.TryParse(second, out _), second);
            Assert.NotEqual(first, second);
        }
    }
}
