/*
 * Sends messages to a notification topic through the injected SNS client, but only when the
 * AWSSNSEnabled setting parses as true. When it is not true, every publish call returns without
 * doing anything. Each publish lists the topics, takes the first one whose ARN contains the
 * configured topic name, and sends a single request with a message group id and any string
 * attributes. The generic overload turns the object into JSON with Json.NET and then follows the
 * same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using Amazon;
using Amazon.Runtime;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using Newtonsoft.Json;

namespace act.web.api.Services.SNS
{
	public class SnsPublishService : ISnsPublishService
	{
		const string DefaultMessageGroupId = "1000";
		IAmazonSimpleNotificationService SNSClient { get; set; }
		string TopicName { get; set; }
		bool IsAWSSNSEnabled { get; set; }

		public SnsPublishService(IAmazonSimpleNotificationService snsClient)
		{
			this.SNSClient = snsClient;
			this.TopicName = ConfigurationManager.AppSettings["AWSSNSTopicName"];

			bool awsSnsEnabled;
			// A missing or unparsable value leaves the flag false, so publishing stays off unless
			// the setting is present and true.
			bool.TryParse(ConfigurationManager.AppSettings["AWSSNSEnabled"], out awsSnsEnabled);
			this.IsAWSSNSEnabled = awsSnsEnabled;
		}

		public void Publish(string message, string messageGroupId = null, Dictionary<string, string> attributes = null)
		{
			if (!IsAWSSNSEnabled) return;

			var topic = GetListOfTopicsInAmazonSNS().Topics
				.Where(t => t.TopicArn.Contains(this.TopicName)).FirstOrDefault();
			// Once publishing is enabled, a missing topic raises an error rather than being
			// skipped.
			if (topic == null)
			{
				throw new System.Exception("SNS topic does not exist");
			}

			PublishMessageToTopic(message, topic.TopicArn, messageGroupId, attributes);
		}

		public void Publish<T>(T obj, string messageGroupId = null, Dictionary<string, string> attributes = null)
		{
			this.Publish(JsonConvert.SerializeObject(obj), messageGroupId, attributes);
		}

		private ListTopicsResponse GetListOfTopicsInAmazonSNS()
		{
			var listTopicRequest = new ListTopicsRequest();
			var response = this.SNSClient.ListTopics(listTopicRequest);
			while (!string.IsNullOrEmpty(response.NextToken))
			{
				listTopicRequest.NextToken = response.NextToken;
				var page = this.SNSClient.ListTopics(listTopicRequest);
				response.Topics.AddRange(page.Topics);
				response.NextToken = page.NextToken;
			}
			return response;
		}

		private void PublishMessageToTopic(string message, string topicArn, string messageGroupId, Dictionary<string, string> attributes)
		{
			var request = new PublishRequest(topicArn, message)
			{
				MessageGroupId = string.IsNullOrEmpty(messageGroupId) ? DefaultMessageGroupId : messageGroupId
			};

			if (attributes!= null && attributes.Any())
			{
				foreach(var att in attributes)
				{
					request.MessageAttributes.Add(att.Key, new MessageAttributeValue() {  StringValue = att.Value, DataType = "String"  });
				}
			}
			this.SNSClient.Publish(request);
		}
	}
}
