/*
 * Declares the reads and writes behind the dashboard analytics. The reads cover activity,
 * campaign, contact, opportunity and KPI figures. The writes cover the stored view definitions and
 * settings for the Insight, MyAct, KPI and pipeline views. Every member takes the ActFramework as
 * a parameter, last in all but GetTopOpenOpportunities. Most reads return dynamic values or
 * sequences of them, so the shape of each result is set by the implementation, not by this
 * contract. The updates and deletes return a bool.
 */
using Act.Framework;
using System;
using System.Collections.Generic;

namespace act.web.api.Services
{
	/// <summary>
	/// The dashboard analytics and the analytics view settings, read from and written to the
	/// engine's analytics component.
	/// </summary>
	public interface IAnalyticService
	{
		/// <summary>
		/// The two deletes take an explicit userId, whereas the matching Get calls take only the
		/// framework.
		/// </summary>
		bool DeleteInsightViewDefinitions(Guid userId, ActFramework framework);

		bool DeleteMyActViewDefinitions(Guid userId, ActFramework framework);

		/// <summary>
		/// Ids for filtering come as string arrays rather than typed keys. Of the date-range reads,
		/// only this one also takes a max count.
		/// </summary>
		IEnumerable<dynamic> GetLimitedTaskListActivities(DateTime start, DateTime end, int max, string[] typeIds, string[] priorityIds, ActFramework framework);

		IEnumerable<dynamic> GetActivityByUser(DateTime start, DateTime end, string[] typeIds, string[] userIds, ActFramework framework);

		/// <summary>
		/// The Details variants take a single user, product or reason in place of the array their
		/// summary counterpart takes. Here that is one Guid userId, against the userIds array of
		/// GetActivityByUser.
		/// </summary>
		IEnumerable<dynamic> GetActivityByUserDetails(DateTime start, DateTime end, string[] typeIds, Guid userId, ActFramework framework);

		dynamic GetCampaignLeadInfo(DateTime start, DateTime end, string[] statuses, string[] userIds, string[] campaignIds, ActFramework framework);

		dynamic GetCampaignResults(DateTime start, DateTime end, string[] campaignIds, ActFramework framework);

		dynamic GetCampaignSent(DateTime start, DateTime end, ActFramework framework);

		dynamic GetContactGeoLocations(ActFramework framework);

		/// <summary>
		/// GetCustomData and GetCustomDataDetails name the entity, field and operation as plain
		/// strings, so any checking of those names falls to the implementation.
		/// </summary>
		dynamic GetCustomData(string entity, string field, string operation, models.Analytics.CustomFilters filters, ActFramework framework);

		dynamic GetCustomDataDetails(string entity, string field, string fieldValue, models.Analytics.CustomFilters filters, ActFramework framework);

		dynamic GetEmarketingHistory(DateTime start, DateTime end, ActFramework framework);

		dynamic GetInsightViewDefinitions(ActFramework framework);

		dynamic GetHotLeads(ActFramework framework);

		dynamic GetKpiDataByContainer(string name, models.Analytics.CustomFilters filters, ActFramework framework);

		dynamic GetKpiViewDefinitions(string name, ActFramework framework);

		dynamic GetMyActViewDefinitions(ActFramework framework);

		IEnumerable<dynamic> GetOpportunityActualVersusPredictedRevenue(models.Analytics.PeriodicRevenueArgs args, ActFramework framework);

		IEnumerable<dynamic> GetOpportunityAverageTimeInStage(DateTime start, DateTime end, string[] stageIds, ActFramework framework);

		/// <summary>
		/// The close-reason reads take the engine's OpportunityStatus value as a filter, and the
		/// details variant adds one closeReason string.
		/// </summary>
		IEnumerable<dynamic> GetOpportunityCloseReasonCount(DateTime start, DateTime end, Act.Framework.Opportunities.OpportunityStatus status, ActFramework framework);

		IEnumerable<dynamic> GetOpportunityCloseReasonDetails(DateTime start, DateTime end, Act.Framework.Opportunities.OpportunityStatus status, string closeReason, ActFramework framework);

		IEnumerable<dynamic> GetOpportunityCountByStages(models.Analytics.CustomFilters filters, ActFramework framework);

		IEnumerable<dynamic> GetOpportunityForecastByProduct(string[] productIds, ActFramework framework);

		IEnumerable<dynamic> GetOpportunityForecastByProductDetails(Guid productId, ActFramework framework);

		IEnumerable<dynamic> GetOpportunityForecastByRep(string[] userIds, ActFramework framework);

		IEnumerable<dynamic> GetOpportunityForecastByRepDetails(Guid userId, ActFramework framework);

		IEnumerable<dynamic> GetOpportunityInPipeline(models.Analytics.CustomFilters filters, ActFramework framework);

		/// <summary>
		/// maxResults is a nullable int and comes after framework, unlike the parameter order of
		/// every other member.
		/// </summary>
		IEnumerable<dynamic> GetTopOpenOpportunities(models.Analytics.CustomFilters filters, ActFramework framework, int? maxResults);

		dynamic GetOpportunityPipelineViewSettings(ActFramework framework);

		IEnumerable<dynamic> GetOpportunityRevenueVersusCost(models.Analytics.PeriodicRevenueArgs args, string[] productIds, ActFramework framework);

		IEnumerable<dynamic> GetOpportunitySalesByProduct(DateTime start, DateTime end, string[] productIds, ActFramework framework);

		IEnumerable<dynamic> GetOpportunitySalesByProductDetails(DateTime start, DateTime end, Guid productId, ActFramework framework);

		IEnumerable<dynamic> GetOpportunitySalesByRep(DateTime start, DateTime end, string[] userIds, ActFramework framework);

		IEnumerable<dynamic> GetOpportunitySalesByRepDetails(DateTime start, DateTime end, Guid userId, ActFramework framework);

		IEnumerable<dynamic> GetOpportunityWonVersusLost(DateTime start, DateTime end, ActFramework framework);

		bool UpdateHotLeadsSubscription(Guid contactId, bool isActive, ActFramework framework);

		/// <summary>
		/// The Insight, MyAct and KPI writes take a ConfigurationDefinition model.
		/// UpdateOpportunityPipelineViewSettings instead takes its settings as a string, plus an
		/// explicit userId.
		/// </summary>
		bool UpdateInsightViewDefinitions(models.Configuration.ConfigurationDefinition definition, ActFramework framework);

		bool UpdateKpiContainerConfiguration(string name, models.Configuration.ConfigurationDefinition container, ActFramework framework);

		bool UpdateMyActViewDefinitions(models.Configuration.ConfigurationDefinition definition, ActFramework framework);

		bool UpdateOpportunityPipelineViewSettings(Guid userId, string settingsDefinition, ActFramework framework);
	}
}
