using Act.Framework;
using act.web.api.models.MarketingAutomation;
using act.web.api.Internal.Extensions.Types;
using AutoMapper;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace act.web.api.Services
{
	/// <summary>
	/// This class provides all the methods related to marketing automation.
	/// </summary>
	public class MarketingAutomation : IMarketingAutomation
	{
		/// <summary>
		/// Looked up once per instance and reused on later calls, even when a different framework
		/// object is passed.
		/// </summary>
		private PropertyInfo marketingAutomationPropertyInfo;
		
		/// <summary>
		/// Method to fetch the resultant list of campaign result data for every contact.
		/// </summary>
		/// <param name="contactId"></param>
		/// <param name="framework"></param>
		/// <param name="options"></param>
		/// <returns>IQueryable</returns>
		public IQueryable GetCampaignResults(Guid contactId, ActFramework framework, ODataQueryOptions<CampaignResult> options, models.Utilities.Pagination pagination)
		{
			var queryResult = new List<CampaignResult>();

			// The method is non-public and matched by name and a single Guid parameter; if it is
			// absent, the result stays an empty list that still goes through the OData options.
			var methodInfo = framework.MarketingAutomationManager.GetType().GetMethod("GetCampaignResultsByContact",
				BindingFlags.Instance | BindingFlags.NonPublic, null, CallingConventions.Any, new Type[] { typeof(Guid) }, null);

			if (methodInfo != null)
			{
				var campaignResultData = (IReadOnlyCollection<Act.Framework.MarketingAutomation.TBL_CAMPAIGN_RESULT>)methodInfo.Invoke(framework.MarketingAutomationManager, new object[] { contactId });
				queryResult = Mapper.Map<IReadOnlyCollection<Act.Framework.MarketingAutomation.TBL_CAMPAIGN_RESULT>, List<models.MarketingAutomation.CampaignResult>>(campaignResultData);
			}

			queryResult.SetPagination(options, pagination);
			if (options == null)
			{
				return queryResult.AsQueryable<CampaignResult>();
			}

			return options.ApplyTo(queryResult.AsQueryable<CampaignResult>());
		}

		public MarketingAutomationEmail CreateChronicleAMAEmail(MarketingAutomationEmail email, ActFramework framework)
		{
			var marketingAutomationManager = GetMarketingAutomationManager(framework);

			if (marketingAutomationManager != null)
			{
				var methodInfo = GetMethodInfoForChronicleAMAEmail(marketingAutomationManager);
				if (methodInfo != null)
				{
					// When the caller supplies no contacts, they are looked up by the receiver
					// address.
					if (email.Contacts == null || email.Contacts.Length == 0)
					{
						email.Contacts = GetContacts(email.ReceiverEmail, framework);
					}

					// Argument order must match the parameter types in
					// GetMethodInfoForChronicleAMAEmail; the target takes plain bool, so null
					// flags become false.
					var result = methodInfo.Invoke(marketingAutomationManager, new object[] {
					email.EmailId,
					email.CampaignId,
					email.CampaignName,
					email.Contacts,
					email.ReceiverEmail,
					email.SenderEmail,
					email.SendDate,
					email.Subject,
					email.Url,
					email.JumpUrl,
					email.Clicks ?? false ,
					email.ClickDate,
					email.Opens ?? false,
					email.OpenDate,
					email.Bounced ?? false,
					email.Unsubscribed ?? false,
					email.Complained ?? false,
					email.IsPrivate ?? false
				});

					email.Id = Guid.Parse(result.ToString());

					// An empty Guid counts as failure, as does a missing manager or method; all of
					// these return null.
					if (email.Id != Guid.Empty)
					{
						return email;
					}
				}
			}

			return null;
		}

		private Guid[] GetContacts(string emailAddress, ActFramework framework)
		{
			var methodInfo = framework.Contacts.GetType().GetMethod("GetContactsByEmailAddress", BindingFlags.Instance | BindingFlags.NonPublic);

			if (methodInfo != null)
			{
				// A null result or anything that is not a Guid[] becomes an empty array, so
				// callers never get null.
				return (methodInfo.Invoke(framework.Contacts, new object[] { emailAddress })) as Guid[] ?? new Guid[0];
			}
			else
			{
				return new Guid[0];
			}
		}

		private object GetMarketingAutomationManager(ActFramework framework)
		{
			if (marketingAutomationPropertyInfo == null)
			{
				marketingAutomationPropertyInfo = framework.GetType().GetProperty("MarketingAutomationManager");
			}

			return marketingAutomationPropertyInfo != null ? marketingAutomationPropertyInfo.GetValue(framework) : null;
		}

		/// <summary>
		/// The signature has 18 parameters; GetMethod returns null unless every type matches in
		/// this exact order.
		/// </summary>
		private static MethodInfo GetMethodInfoForChronicleAMAEmail(object marketingAutomationManager)
		{
			return marketingAutomationManager.GetType().GetMethod("ChronicleCampaignResult",
				new Type[] {
					typeof(Guid),
					typeof(Guid),
					typeof(string),
					typeof(Guid[]),
					typeof(string),
					typeof(string),
					typeof(DateTime?),
					typeof(string),
					typeof(string),
					typeof(string),
					typeof(bool),
					typeof(DateTime?),
					typeof(bool),
					typeof(DateTime?),
					typeof(bool),
					typeof(bool),
					typeof(bool),
					typeof(bool)
				});
		}
	}
}
