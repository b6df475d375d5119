using Act.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;

namespace act.web.api.Services
{
	/// <summary>
	/// Reaches the analytics manager only through reflection, so this class has no compile-time
	/// reference to the manager's type. Each method looks its target up by name on every call. When
	/// the manager or the method is missing, it returns false, null or an empty list.
	/// </summary>
	public class AnalyticService : IAnalyticService
	{
		/// <summary>
		/// Set on first use from whichever framework is passed, then reused for every later call on
		/// this instance, so all frameworks given to one instance must be of the same runtime type.
		/// A lookup that finds nothing is not kept, so it is repeated on each call.
		/// </summary>
		private PropertyInfo analyticsPropertyInfo;
		/// <summary>
		/// Returns null when the framework type has no public Analytics property. Every method
		/// below treats that as the analytics component being absent.
		/// </summary>
		public object GetAnalyticsManager(ActFramework framework)
		{
			if(this.analyticsPropertyInfo == null)
			{
				this.analyticsPropertyInfo = framework.GetType().GetProperty("Analytics");
			}

			if (this.analyticsPropertyInfo == null)
				return null;

			// Only the PropertyInfo is cached; the manager is read fresh from the given framework
			// on each call.
			return this.analyticsPropertyInfo.GetValue(framework);
		}

		public bool DeleteInsightViewDefinitions(Guid userId, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if(analyticsManager != null)
			{
				// GetMethod by name alone throws AmbiguousMatchException when the manager has more
				// than one public overload of that name, so every name looked up in this class
				// must be unique on the manager. A missing method is handled the same way as a
				// missing manager.
				var methodInfo = analyticsManager.GetType().GetMethod("DeleteAnalyticsViewDefinition");
				if(methodInfo != null)
				{
					// The id is sent as Guid.ToString() gives it, the 36-character hyphenated
					// form. The detail queries below pass Guid values unchanged. Invoke does no
					// conversion, so each argument must already match the target parameter's type,
					// or an ArgumentException is thrown.
					var result = methodInfo.Invoke(analyticsManager, new object[] { userId.ToString() });
					// The unboxing cast requires the target to return bool. A null or any other
					// return type throws here rather than giving false.
					return (bool)result;
				}
			}
			return false;
		}

		public bool DeleteMyActViewDefinitions(Guid userId, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("DeleteMyActViewDefinition");
				if (methodInfo != null)
				{
					var result = methodInfo.Invoke(analyticsManager, new object[] { userId.ToString() });
					return (bool)result;
				}
			}
			return false;
		}

		public IEnumerable<dynamic> GetLimitedTaskListActivities(DateTime start, DateTime end, int max, string[] typeIds, string[] priorityIds, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if(analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetTaskListActivities");
				if(methodInfo != null)
				{
					// Invoke matches arguments by position, so this array must follow the target's
					// parameter order. Exceptions raised inside the target come back wrapped in
					// TargetInvocationException.
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { start, end, max, typeIds, priorityIds });
					// ToList enumerates the result here, so a lazily built sequence runs inside
					// this call. A null result makes Cast throw ArgumentNullException.
					return results.Cast<dynamic>().ToList();
				}
			}
			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetActivityByUser(DateTime start, DateTime end, string[] typeIds, string[] userIds, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("ActivitiesByUser");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { start, end, typeIds, userIds });
					return results.Cast<dynamic>().ToList();
				}
			}
			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetActivityByUserDetails(DateTime start, DateTime end, string[] typeIds, Guid userId, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("ActivityByUserDetails");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { start, end, typeIds, userId });
					return results.Cast<dynamic>().ToList();
				}
			}
			return new List<dynamic>();
		}

		public dynamic GetCampaignLeadInfo(DateTime start, DateTime end, string[] statuses, string[] userIds, string[] campaignIds, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetCampaignLeadInfo");
				if (methodInfo != null)
				{
					// The result is returned without casting or enumeration. With the manager
					// present the caller gets whatever type the target returns; without it, an
					// empty list.
					var results = methodInfo.Invoke(analyticsManager, new object[] { start, end, statuses, userIds, campaignIds});
					return results;
				}
			}
			return new List<dynamic>();
		}

		public dynamic GetCampaignResults(DateTime start, DateTime end, string[] campaignIds, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetCampaignResults");
				if (methodInfo != null)
				{
					var results = methodInfo.Invoke(analyticsManager, new object[] { start, end, campaignIds });
					return results;
				}
			}
			return new List<dynamic>();
		}

		public dynamic GetCampaignSent(DateTime start, DateTime end, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetCampaignInfo");
				if (methodInfo != null)
				{
					var results = methodInfo.Invoke(analyticsManager, new object[] { start, end });
					return results;
				}
			}
			return new List<dynamic>();
		}

		public dynamic GetContactGeoLocations(ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("ContactCountByLocation");
				if (methodInfo != null)
				{
					// The cast throws InvalidCastException if the result is not enumerable. The
					// sequence itself is returned without being enumerated here.
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { });
					return results;
				}
			}
			return new List<dynamic>();
		}

		public dynamic GetCustomData(
			string entity,
			string field,
			string operation,
			models.Analytics.CustomFilters filters, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetCustomData");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { entity, field, operation, filters });
					return results;
				}
			}
			return new List<dynamic>();
		}

		public dynamic GetCustomDataDetails(
			string entity, 
			string field, 
			string fieldValue, 
			models.Analytics.CustomFilters filters, 
			ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetCustomDataDetails");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { entity, field, fieldValue, filters });
					return results;
				}
			}
			return new List<dynamic>();
		}

		public dynamic GetEmarketingHistory(DateTime start, DateTime end, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("EmarketingHistory");
				if (methodInfo != null)
				{
					var results = methodInfo.Invoke(analyticsManager, new object[] { start, end });
					return results;
				}
			}
			// This method, the view-definition getters and the pipeline settings getter fall back
			// to null instead of an empty list, so their callers must check for null.
			return null;
		}

		public dynamic GetInsightViewDefinitions(ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if(analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetAnalyticsViewDefinition");
				if(methodInfo != null)
				{
					// An empty argument array matches a parameterless target; a target that takes
					// parameters would make Invoke throw TargetParameterCountException.
					var result = methodInfo.Invoke(analyticsManager, new object[] { });
					return result;
				}
			}
			return null;
		}

		public dynamic GetHotLeads(ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if(analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetHotLeads");
				if(methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { });
					return results.Cast<dynamic>().ToList();
				}
			}
			return new List<dynamic>();
		}

		public dynamic GetKpiDataByContainer(string name, models.Analytics.CustomFilters filters, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				// Returned as the raw enumerable rather than a list, so enumeration is deferred to
				// the caller.
				var methodInfo = analyticsManager.GetType().GetMethod("GetKPIDataByGroup");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { name, filters });
					return results;
				}
			}
			return new List<dynamic>();
		}

		public dynamic GetKpiViewDefinitions(string name, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetKPIGroupDefinition");
				if (methodInfo != null)
				{
					var result = methodInfo.Invoke(analyticsManager, new object[] { name });
					return result;
				}
			}
			return null;
		}

		public dynamic GetMyActViewDefinitions(ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetMyActViewDefinition");
				if (methodInfo != null)
				{
					var result = methodInfo.Invoke(analyticsManager, new object[] { });
					return result;
				}
			}
			return null;
		}

		public IEnumerable<dynamic> GetOpportunityActualVersusPredictedRevenue(models.Analytics.PeriodicRevenueArgs args, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("OpportunityActualVersusPredictedRevenue");
				if (methodInfo != null)
				{
					// PeriodicRevenueArgs is unpacked as Interval, Start, End, FiscalYearStart in
					// that order. When the target method exists, a null args throws
					// NullReferenceException before the manager is called.
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { args.Interval, args.Start, args.End, args.FiscalYearStart });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunityAverageTimeInStage(DateTime start, DateTime end, string[] stageIds, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("AverageTimeInStage");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { start, end, stageIds });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunityCloseReasonCount(DateTime start, DateTime end, Act.Framework.Opportunities.OpportunityStatus status, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("OpportunityCloseReasonCount");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { start, end, status });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunityCloseReasonDetails(DateTime start, DateTime end, Act.Framework.Opportunities.OpportunityStatus status, string closeReason, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("OpportunityCloseReasonDetails");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { start, end, status, closeReason });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunityCountByStages(models.Analytics.CustomFilters filters, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("OpportunityCountByStage");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { filters });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunityForecastByProduct(string[] productIds, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("ForecastByProduct");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { productIds });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunityForecastByProductDetails(Guid productId, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("ForecastByProductDetails");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { productId });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunityForecastByRep(string[] userIds, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("ForecastByRep");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { userIds });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunityForecastByRepDetails(Guid userId, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("ForecastByRepDetails");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { userId });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunityInPipeline(models.Analytics.CustomFilters filters, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetPipelineOpportunities");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { filters });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetTopOpenOpportunities(models.Analytics.CustomFilters filters, ActFramework framework, int? maxResults)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetTopOpenOpportunities");
				if (methodInfo != null)
				{
					// A null maxResults reaches the target as a null argument, so that parameter
					// must accept null.
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { filters, maxResults });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public dynamic GetOpportunityPipelineViewSettings(ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("GetOppPipelineViewSettings");
				if (methodInfo != null)
				{
					var result = methodInfo.Invoke(analyticsManager, new object[] { });
					return result;
				}
			}
			return null;
		}

		public IEnumerable<dynamic> GetOpportunityRevenueVersusCost(models.Analytics.PeriodicRevenueArgs args, string[] productIds, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("OpportunityRevenueVersusCost");
				if (methodInfo != null)
				{
					// Arguments are in the same order as the actual-versus-predicted query, with
					// productIds added last.
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { args.Interval, args.Start, args.End, args.FiscalYearStart, productIds });
					return results.Cast<dynamic>().ToList();
				}
			}
			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunitySalesByProduct(DateTime start, DateTime end, string[] productIds, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("SalesByProduct");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { start, end, productIds });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunitySalesByProductDetails(DateTime start, DateTime end, Guid productId, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("SalesByProductDetails");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { start, end, productId });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunitySalesByRep(DateTime start, DateTime end, string[] userIds, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("SalesByRep");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { start, end, userIds });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunitySalesByRepDetails(DateTime start, DateTime end, Guid userId, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("SalesByRepDetails");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { start, end, userId });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public IEnumerable<dynamic> GetOpportunityWonVersusLost(DateTime start, DateTime end, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("WonVersusLostOpportunities");
				if (methodInfo != null)
				{
					var results = (IEnumerable)methodInfo.Invoke(analyticsManager, new object[] { start, end });
					return results.Cast<dynamic>().ToList();
				}
			}

			return new List<dynamic>();
		}

		public bool UpdateHotLeadsSubscription(Guid contactId, bool isActive, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if(analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("HotLeadsSubscription");
				if(methodInfo != null)
				{
					// The contact id is sent in string form, as the user ids are in the other
					// update and delete calls.
					var result = methodInfo.Invoke(analyticsManager, new object[] { contactId.ToString(), isActive });
					return (bool)result;
				}
			}
			return false;
		}
		
		public bool UpdateInsightViewDefinitions(models.Configuration.ConfigurationDefinition definition, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("UpdateAnalyticsViewDefinition");
				if (methodInfo != null)
				{
					// The user id is sent in string form, and the definition payload is passed as
					// given.
					var result = methodInfo.Invoke(analyticsManager, new object[] { definition.UserId.ToString(), definition.Definition });
					return (bool)result;
				}
			}
			return false;
		}

		public bool UpdateKpiContainerConfiguration(string name, models.Configuration.ConfigurationDefinition container, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("UpdateKPIGroupDefinition");
				if (methodInfo != null)
				{
					// The definition is stored under the given name. The name is passed as
					// received, so callers must use the same name for this update and for
					// GetKpiViewDefinitions.
					var result = methodInfo.Invoke(analyticsManager, new object[] { name, container.Definition });
					return (bool)result;
				}
			}
			return false;
		}

		public bool UpdateMyActViewDefinitions(models.Configuration.ConfigurationDefinition definition, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if (analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("UpdateMyActViewDefinition");
				if (methodInfo != null)
				{
					var result = methodInfo.Invoke(analyticsManager, new object[] { definition.UserId.ToString(), definition.Definition });
					return (bool)result;
				}
			}
			return false;
		}

		public bool UpdateOpportunityPipelineViewSettings(Guid userId, string settingsDefinition, ActFramework framework)
		{
			var analyticsManager = this.GetAnalyticsManager(framework);
			if(analyticsManager != null)
			{
				var methodInfo = analyticsManager.GetType().GetMethod("UpdateOppPipelineViewSettings");
				if(methodInfo != null)
				{
					var result = methodInfo.Invoke(analyticsManager, new object[] { userId.ToString(), settingsDefinition });
					// Convert.ToBoolean turns a null result into false and also accepts values
					// such as the string "True". The other update and delete methods use a direct
					// cast, which throws in those cases.
					return Convert.ToBoolean(result);
				}
			}
			return false;
		}
	}
}
