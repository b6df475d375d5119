/*
 * Checks that creating, updating, re-assigning and deleting a task, and creating and deleting a
 * daily series, each publish one change event to the SNS topic named in the app settings. Call
 * sends form-encoded AWS query requests to the local SNS/SQS endpoint and parses the XML reply,
 * Values pulls named elements out of it, and EnabledSite gives a site whose publisher is switched
 * on. The test makes a fresh queue and subscribes it to the topic. It then drives the site over
 * HTTP and polls the queue for six event bodies, and its finally block unsubscribes and deletes
 * the queue whether or not the asserts pass.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Xml.Linq;
using act.web.api.Services.SNS;
using Newtonsoft.Json.Linq;
using Xunit;
using static act.web.api.Tests.Shared;

namespace act.web.api.Tests
{
    /// <summary>
    /// The change events of tasks and series, read back from moto_server (SNS and SQS on
    /// 127.0.0.1:5000): a queue of its own is subscribed to the events topic that ./start makes,
    /// and a site started with AWSSNSEnabled true publishes to it.
    /// </summary>
    public class TaskEventsTests : IClassFixture<StartedSite>
    {
        const string Moto = "http://127.0.0.1:5000/";
        static readonly HttpClient moto = new HttpClient();

        static XDocument Call(string service, params (string, string)[] parameters)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Moto) { Content = new FormUrlEncodedContent(parameters.Select(p => new KeyValuePair<string, string>(p.Item1, p.Item2))) };
            // The credential scope carries the service name, so the one endpoint can tell SNS
            // calls from SQS calls; no real signature is computed.
            request.Headers.TryAddWithoutValidation("Authorization", $"AWS4-HMAC-SHA256 Credential=dummy/20260101/us-east-1/{service}/aws4_request, SignedHeaders=host, Signature=none");
            var response = moto.SendAsync(request).Result;
            // The response body is the assertion message, so a refused call reports the service's
            // error XML.
            Assert.True(response.IsSuccessStatusCode, response.Content.ReadAsStringAsync().Result);
            return XDocument.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Matches on the local name so the AWS XML namespace can be ignored, and searches every
        /// depth; a CreateQueue reply yields one QueueUrl.
        /// </summary>
        static IEnumerable<string> Values(XDocument document, string name) => document.Descendants().Where(e => e.Name.LocalName == name).Select(e => e.Value);

        /// <summary>
        /// A site of its own whose publishing service runs as with AWSSNSEnabled true. The service
        /// reads the setting once, when the site starts, and Mono's configuration cannot be
        /// switched at run time, so its flag is set on the started service.
        /// </summary>
        static Site EnabledSite()
        {
            var site = new Site();
            var service = site.Container.GetInstance<ISnsPublishService>();
            // Sets the non-public instance property by reflection; if the property is renamed,
            // GetProperty returns null and this line throws.
            service.GetType().GetProperty("IsAWSSNSEnabled", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, true);
            return site;
        }

        [Fact]
        public void ChangesOfTasksSeriesAndOrganizersArePublished()
        {
            var topic = ConfigurationManager.AppSettings["AWSSNSTopicName"];
            // A queue name unique to each run keeps messages from earlier runs out of the six that
            // are read.
            var queue = "events-" + Guid.NewGuid().ToString("N");
            var queueUrl = Values(Call("sqs", ("Action", "CreateQueue"), ("QueueName", queue)), "QueueUrl").Single();
            // Every topic whose ARN contains the configured name is subscribed, and each
            // subscription ARN is kept for the cleanup below. RawMessageDelivery true makes the
            // SQS Body the published JSON itself rather than an SNS envelope, which is what
            // JObject.Parse below expects.
            var subscriptions = Values(Call("sns", ("Action", "ListTopics")), "TopicArn").Where(arn => arn.Contains(topic))
                .Select(arn => Values(Call("sns", ("Action", "Subscribe"), ("TopicArn", arn), ("Protocol", "sqs"), ("Endpoint", "arn:aws:sqs:us-east-1:123456789012:" + queue),
                    ("Attributes.entry.1.key", "RawMessageDelivery"), ("Attributes.entry.1.value", "true")), "SubscriptionArn").Single()).ToList();
            try
            {
                using (var site = EnabledSite())
                {
                    var contact = site.NewContact();
                    var start = new DateTime(2028, 12, 4, 9, 0, 0, DateTimeKind.Utc);
                    var task = new { Subject = "Evented", StartTime = start, EndTime = start.AddHours(1), Contacts = new[] { new { ID = contact } } };
                    var id = (string)JObject.Parse(site.Send("POST", "api/tasks", task).Content.ReadAsStringAsync().Result)["id"];
                    Assert.Equal(HttpStatusCode.OK, site.Send("PATCH", "api/tasks/" + id, new { Details = "changed" }).StatusCode);
                    Assert.Equal(HttpStatusCode.NoContent, site.Send("PUT", $"api/organizers/{Jane}/tasks/{id}").StatusCode);
                    Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", "api/tasks/" + id).StatusCode);
                    var series = (string)JObject.Parse(site.Send("POST", "api/recurring-tasks", new
                    {
                        task.Subject, task.StartTime, task.EndTime, task.Contacts,
                        RecurSpec = new { SeriesStart = start, SeriesEnd = start.AddDays(2), Frequency = 1, RecurType = "Daily", Day = new { } }
                    }).Content.ReadAsStringAsync().Result)["id"];
                    Assert.Equal(HttpStatusCode.NoContent, site.Send("DELETE", "api/recurring-tasks/" + series).StatusCode);

                    var events = new List<JObject>();
                    // At most ten long polls of up to one second each, taking up to ten messages
                    // per poll, stopping as soon as six events have arrived.
                    for (var tries = 0; tries < 10 && events.Count < 6; tries++)
                        events.AddRange(Values(Call("sqs", ("Action", "ReceiveMessage"), ("QueueUrl", queueUrl), ("MaxNumberOfMessages", "10"), ("WaitTimeSeconds", "1")), "Body").Select(JObject.Parse));

                    // The sequence comparison needs exactly these six in this order, so any extra
                    // or missing event fails.
                    Assert.Equal(new[] { "task.created", "task.updated", "organizer.changed", "task.deleted", "activityseries.created", "activityseries.deleted" },
                        events.Select(e => (string)e["Event"]));
                    Assert.Equal("changed", (string)events[1]["Object"]["Details"]);
                    // OldObject holds the task as it was before the PATCH, when no Details had
                    // been set.
                    Assert.Null((string)events[1]["OldObject"]["Details"]);
                    Assert.Equal(series, (string)events[5]["Object"]["ID"]);
                }
            }
            finally
            {
                foreach (var subscription in subscriptions)
                    Call("sns", ("Action", "Unsubscribe"), ("SubscriptionArn", subscription));
                Call("sqs", ("Action", "DeleteQueue"), ("QueueUrl", queueUrl));
            }
        }
    }
}
