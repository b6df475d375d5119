using Act.SDK.Mapping.ModelBinders;
using act.web.api.models.Analytics;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.ModelBinding;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Web API 2 controller for the dashboard analytics routes. Every action builds its arguments
    /// from the request, passes the caller's this.User.Framework to IAnalyticService, and maps a
    /// null result to 404. Actions without a verb attribute have names starting with Get, so Web
    /// API maps them to GET by convention. Of the statuses documented in the Swagger attributes,
    /// these actions themselves only produce 200 or 404. ResponseType only describes the body for
    /// ApiExplorer and Swagger; it does not change what is serialized.
    /// </summary>
    public class AnalyticsController : BaseActAPIController
    {

        #region Dependencies
        /// <summary>
        /// Set once in the constructor. The private setter keeps code outside this class from
        /// replacing it.
        /// </summary>
        private Services.IAnalyticService Service { get; set; }
        #endregion

        /// <summary>
        /// The service and logger arrive by constructor injection. The logger goes only to the base
        /// controller; this class does no logging of its own.
        /// </summary>
        public AnalyticsController(Services.IAnalyticService service, log4net.ILog logger)
            : base(logger)
        {
            this.Service = service;
        }

        /// <summary>
        /// Answers on two routes, util/guid and api/guid, and ApiExplorerSettings hides it from the
        /// generated API description. It uses neither the service nor the caller's framework.
        /// </summary>
        [Route("util/guid", Name = "get:util-guid")]
        [Route("api/guid", Name = "get:api-guid")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [ResponseType(typeof(Guid))]
        public HttpResponseMessage GetGuid()
        {
            // Guid.ToString() uses the "D" format: 32 hex digits grouped 8-4-4-4-12 with hyphens,
            // 36 characters in all. A new value is made on every call.
            string sUnique = Guid.NewGuid().ToString();
            // Built as a raw HttpResponseMessage, so the body is the bare string as text/plain in
            // UTF-8, with no JSON quotes and no content negotiation. ResponseType(Guid) only
            // describes it for ApiExplorer.
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(sUnique, Encoding.UTF8, "text/plain")
            };
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.CloseReasonCount>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/close-reason")]
        [ResponseType(typeof(List<models.Analytics.CloseReasonCount>))]
        public IHttpActionResult GetOpportunityCloseReasonCount(DateTime start, DateTime end, Act.Framework.Opportunities.OpportunityStatus status)
        {
            // status binds from the query string to the OpportunityStatus enum. start and end have
            // no default, so the request must supply them. The dates pass through unchanged, so
            // their order and range are left to the service.
            var oResult = this.Service.GetOpportunityCloseReasonCount(start, end, status, this.User.Framework);
            // The cast to IHttpActionResult is needed because NotFound() and Ok(oResult) return
            // different result types, and a conditional expression must have one common type. Only
            // a null result becomes 404. An empty list is still 200, serialized as an empty JSON
            // array. Every action in this class follows the same rule.
            return oResult == null ? (IHttpActionResult)NotFound() : Ok(oResult);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.CloseReasonDetails>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/close-reason-details")]
        [ResponseType(typeof(List<models.Analytics.CloseReasonDetails>))]
        public IHttpActionResult GetOpportunityCloseReasonDetails(DateTime start, DateTime end, Act.Framework.Opportunities.OpportunityStatus status, string closeReason)
        {
            // Takes the same window and status as the count action, plus closeReason, which has no
            // default and is passed as given.
            var oResult = this.Service.GetOpportunityCloseReasonDetails(start, end, status, closeReason, this.User.Framework);
            return oResult == null ? (IHttpActionResult)NotFound() : Ok(oResult);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.PipelineOpportunity>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunities/analytics/pipeline")]
        [ResponseType(typeof(List<models.Analytics.PipelineOpportunity>))]
        public IHttpActionResult GetOpportunityInPipeline(
            DateTime? start = null,
            DateTime? end = null,
            int? dateType = null,
            int? valueType = null,
            int? probabilityValue = null,
            string probabilityOperation = null,
            decimal? amountValue = null,
            string amountOperation = null,
            bool? omitPrivate = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] typeIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] userIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] stageIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] pickListItemIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] statuses = null)
        {
            // A nullable parameter left out of the query string stays null, and the service
            // receives it that way; this controller sets no defaults. This fourteen-field mapping
            // is repeated in seven actions, so a new filter field has to be added to each of them.
            var oFilters = new models.Analytics.CustomFilters()
            {
                Start = start,
                End = end,
                DateType = dateType,
                TypeIds = typeIds,
                UserIds = userIds,
                StageIds = stageIds,
                PickListItemIds = pickListItemIds,
                ValueType = valueType,
                Statuses = statuses,
                ProbabilityValue = probabilityValue,
                ProbabilityOperation = probabilityOperation,
                AmountValue = amountValue,
                AmountOperation = amountOperation,
                OmitPrivate = omitPrivate
            };
            // The same service method serves the POST pipelines route.
            var oResult = this.Service.GetOpportunityInPipeline(oFilters, this.User.Framework);
            return oResult == null ? (IHttpActionResult)NotFound() : Ok(oResult);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.PipelineOpportunity>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunities/analytics/top-open")]
        [ResponseType(typeof(List<models.Analytics.PipelineOpportunity>))]
        public IHttpActionResult GetTopOpenOpportunities(
            DateTime? start = null,
            DateTime? end = null,
            int? dateType = null,
            int? valueType = null,
            int? probabilityValue = null,
            string probabilityOperation = null,
            decimal? amountValue = null,
            string amountOperation = null,
            bool? omitPrivate = null,
            int? max = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] typeIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] userIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] stageIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] pickListItemIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] statuses = null)
        {
            // max is kept outside CustomFilters and passed to the service as its own argument.
            // When omitted it stays null, unlike the task-list action, whose max defaults to 50.
            var oFilters = new models.Analytics.CustomFilters()
            {
                Start = start,
                End = end,
                DateType = dateType,
                TypeIds = typeIds,
                UserIds = userIds,
                StageIds = stageIds,
                PickListItemIds = pickListItemIds,
                ValueType = valueType,
                Statuses = statuses,
                ProbabilityValue = probabilityValue,
                ProbabilityOperation = probabilityOperation,
                AmountValue = amountValue,
                AmountOperation = amountOperation,
                OmitPrivate = omitPrivate
            };
            // max is passed last, after the framework, unlike the filters object, which comes
            // first.
            var oResult = this.Service.GetTopOpenOpportunities(oFilters, this.User.Framework, max);
            return oResult == null ? (IHttpActionResult)NotFound() : Ok(oResult);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.PipelineOpportunity>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [HttpPost]
        [Route("api/opportunities/analytics/pipelines")]
        [ResponseType(typeof(List<models.Analytics.PipelineOpportunity>))]
        public IHttpActionResult GetOpportunityInPipeline(AnalyticsPipeline pipeline)
        {
            // The explicit [HttpPost] overrides the Get-prefix convention, so the filters come
            // from a JSON body. The request must carry a body that binds to AnalyticsPipeline,
            // because its members are read directly. Each list goes through ?.ToArray(), so a list
            // missing from the body stays null rather than becoming an empty array. That matches
            // what the GET overload passes when a query parameter is omitted.
            var oFilters = new models.Analytics.CustomFilters()
            {
                Start = pipeline.Start,
                End = pipeline.End,
                DateType = pipeline.DateType,
                ValueType = pipeline.ValueType,
                ProbabilityValue = pipeline.ProbabilityValue,
                ProbabilityOperation = pipeline.probabilityOperation,
                AmountValue = pipeline.AmountValue,
                AmountOperation = pipeline.AmountOperation,
                OmitPrivate = pipeline.OmitPrivate,
                TypeIds = pipeline.TypeIds?.ToArray(),
                UserIds = pipeline.UserIds?.ToArray(),
                StageIds = pipeline.StageIds?.ToArray(),
                PickListItemIds = pipeline.PickListItemIds?.ToArray(),
                Statuses = pipeline.Statuses?.ToArray()
            };
            // This is the same service call as the GET pipeline route. Equal inputs on either
            // route should produce equal CustomFilters, so a filter field added to one mapping
            // belongs in the other.
            var oResult = this.Service.GetOpportunityInPipeline(oFilters, this.User.Framework);
            return oResult == null ? (IHttpActionResult)NotFound() : Ok(oResult);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.TaskListActivity>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/activities/analytics/task-list")]
        [ResponseType(typeof(List<models.Analytics.UserActivityCount>))]
        public IHttpActionResult GetLimitedTaskListActivities(DateTime start, DateTime end, int max = 50, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] typeIds = null, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] priorityIds = null)
        {
            // typeIds and priorityIds are both string[] and are passed by position, so their order
            // here must match the service method's. max defaults to 50 only when the query string
            // omits it; any other value, zero or negative included, is passed on unchanged.
            var oData = this.Service.GetLimitedTaskListActivities(start, end, max, typeIds, priorityIds, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.UserActivityCount>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/activities/analytics/activity-by-user")]
        [ResponseType(typeof(List<models.Analytics.UserActivityCount>))]
        public IHttpActionResult GetActivityByUser(DateTime start, DateTime end, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] typeIds = null, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] userIds = null)
        {
            // typeIds and userIds share a type and are passed by position, so swapping them would
            // compile and filter on the wrong field.
            var oData = this.Service.GetActivityByUser(start, end, typeIds, userIds, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.UserActivityDetail>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/activities/analytics/activity-by-user-details")]
        [ResponseType(typeof(List<models.Analytics.UserActivityDetail>))]
        public IHttpActionResult GetActivityByUserDetails(DateTime start, DateTime end, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] typeIds, Guid userId)
        {
            // Unlike its sibling actions, typeIds has no default here. userId is a single Guid,
            // not a list.
            var oData = this.Service.GetActivityByUserDetails(start, end, typeIds, userId, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.MarketingLead>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/emarketing/analytics/campaign-leads")]
        [ResponseType(typeof(List<models.Analytics.MarketingLead>))]
        public IHttpActionResult GetCampaignLeads()
        {
            // Takes no filters; the only thing passed to GetHotLeads is the caller's framework.
            var oData = this.Service.GetHotLeads(this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.CampaignLeadInfo>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/emarketing/analytics/campaign-lead-info")]
        [ResponseType(typeof(List<models.Analytics.CampaignLeadInfo>))]
        public IHttpActionResult GetCampaignLeadInfo(DateTime start, DateTime end, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] statuses = null, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] userIds = null, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] campaignIds = null)
        {
            // statuses, userIds and campaignIds are all string[] and are passed by position.
            // Swapping any two of them would still compile and would hand the service the wrong
            // filter, so keep this order in step with the service method's parameters.
            var oData = this.Service.GetCampaignLeadInfo(start, end, statuses, userIds, campaignIds, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.CampaignInfo>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/emarketing/analytics/campaign-sent")]
        [ResponseType(typeof(List<models.Analytics.CampaignInfo>))]
        public IHttpActionResult GetCampaignSent(DateTime start, DateTime end)
        {
            // Only the date window is sent; no user or campaign filter applies.
            var oData = this.Service.GetCampaignSent(start, end, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.CampaignResult>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/emarketing/analytics/campaign-results")]
        [ResponseType(typeof(List<models.Analytics.CampaignResult>))]
        public IHttpActionResult GetCampaignResults(DateTime start, DateTime end, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] campaignIds = null)
        {
            // campaignIds stays null when omitted and is passed on that way.
            var oData = this.Service.GetCampaignResults(start, end, campaignIds, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(models.Analytics.CustomData))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/{entityname}/analytics/query")]
        [ResponseType(typeof(models.Analytics.CustomData))]
        public IHttpActionResult GetCustomData(
            string entityname,
            string field,
            string operation,
            
            DateTime? start = null,
            DateTime? end = null,
            int? dateType = null,
            int? valueType = null,

            int? probabilityValue = null,
            string probabilityOperation = null,
            decimal? amountValue = null,
            string amountOperation = null,
            bool? omitPrivate = null,

            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] typeIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] userIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] stageIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] pickListItemIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] statuses = null)
        {
            // This is the same fourteen-field mapping as the multi-line initializers, written on
            // one line; keep it in step with them.
            var oFilters = new models.Analytics.CustomFilters() { Start = start, End = end, DateType = dateType, TypeIds = typeIds, UserIds = userIds, StageIds = stageIds, PickListItemIds = pickListItemIds, ValueType = valueType, Statuses = statuses, ProbabilityValue = probabilityValue, ProbabilityOperation = probabilityOperation, AmountValue = amountValue, AmountOperation = amountOperation, OmitPrivate = omitPrivate };
            // entityname comes from the first URL segment, so this route matches any value there,
            // for example api/contacts/analytics/query as well as api/opportunity/analytics/query.
            // entityname, field and operation are passed to the service as given. field and
            // operation have no default, so the query string must supply them.
            var oData = this.Service.GetCustomData(entityname, field, operation, oFilters, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(models.Analytics.CustomData))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/{entityname}/analytics/query-details")]
        [ResponseType(typeof(System.Dynamic.ExpandoObject))]
        public IHttpActionResult GetCustomDataDetails(string entityname, string field, string fieldValue,
           DateTime? start = null,
            DateTime? end = null,
            int? dateType = null,
            int? valueType = null,

            int? probabilityValue = null,
            string probabilityOperation = null,
            decimal? amountValue = null,
            string amountOperation = null,
            bool? omitPrivate = null,

            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] typeIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] userIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] stageIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] pickListItemIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] statuses = null)
        {
            // This is the same filter mapping as the query action; keep both in step.
            var oFilters = new models.Analytics.CustomFilters() { Start = start, End = end, DateType = dateType, TypeIds = typeIds, UserIds = userIds, StageIds = stageIds, PickListItemIds = pickListItemIds, ValueType = valueType, Statuses = statuses, ProbabilityValue = probabilityValue, ProbabilityOperation = probabilityOperation, AmountValue = amountValue, AmountOperation = amountOperation, OmitPrivate = omitPrivate };
            // fieldValue is passed alongside field and the same filters the summary query takes,
            // so a details call can reuse the summary call's filter set.
            var oData = this.Service.GetCustomDataDetails(entityname, field, fieldValue, oFilters, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(models.Analytics.EmarketingHistory))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/emarketing/analytics/history")]
        [ResponseType(typeof(models.Analytics.EmarketingHistory))]
        public IHttpActionResult GetEmarketingHistory(DateTime start, DateTime end)
        {
            // Returns a single EmarketingHistory object rather than a list, so the null check
            // covers the whole response.
            var oData = this.Service.GetEmarketingHistory(start, end, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(models.Analytics.KpiData))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/analytics/kpi")]
        [ResponseType(typeof(models.Analytics.KpiData))]
        public IHttpActionResult GetKpiData(
            string groupName,
            DateTime? start = null,
            DateTime? end = null,
            int? dateType = null,
            int? valueType = null,
            int? probabilityValue = null,
            string probabilityOperation = null,
            decimal? amountValue = null,
            string amountOperation = null,
            bool? omitPrivate = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] typeIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] userIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] stageIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] pickListItemIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] statuses = null)
        {
            var oFilters = new models.Analytics.CustomFilters()
            {
                Start = start,
                End = end,
                DateType = dateType,
                TypeIds = typeIds,
                UserIds = userIds,
                StageIds = stageIds,
                PickListItemIds = pickListItemIds,
                ValueType = valueType,
                Statuses = statuses,
                ProbabilityValue = probabilityValue,
                ProbabilityOperation = probabilityOperation,
                AmountValue = amountValue,
                AmountOperation = amountOperation,
                OmitPrivate = omitPrivate
            };
            // groupName has no default, so the query string must supply it. It is passed to
            // GetKpiDataByContainer together with the full filter set.
            var oData = this.Service.GetKpiDataByContainer(groupName, oFilters, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.PeriodicActualAndPredictedRevenue>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/actual-predicted")]
        [ResponseType(typeof(List<models.Analytics.PeriodicActualAndPredictedRevenue>))]
        public IHttpActionResult GetOpportunityActualVersusPredictedRevenue([FromUri] PeriodicRevenueArgs args)
        {
            // [FromUri] makes Web API fill the complex PeriodicRevenueArgs from the query string.
            // Without it, Web API reads complex parameters from the request body, and a GET like
            // this one carries none.
            var oData = this.Service.GetOpportunityActualVersusPredictedRevenue(args, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.ForecastByProduct>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/forecast-by-product")]
        [ResponseType(typeof(List<models.Analytics.ForecastByProduct>))]
        public IHttpActionResult GetOpportunityForecastByProduct([ModelBinder(typeof(CommaDelimitedModelBinder))] string[] productIds = null)
        {
            // productIds is optional; when omitted, null goes to the service unchanged.
            var oData = this.Service.GetOpportunityForecastByProduct(productIds, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.ForecastByProductDetail>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/forecast-by-product-details")]
        [ResponseType(typeof(List<models.Analytics.ForecastByProductDetail>))]
        public IHttpActionResult GetOpportunityForecastByProductDetails(Guid productId)
        {
            // productId must parse as a Guid; one product is passed per call.
            var oData = this.Service.GetOpportunityForecastByProductDetails(productId, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.ForecastByRep>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/forecast-by-rep")]
        [ResponseType(typeof(List<models.Analytics.ForecastByRep>))]
        public IHttpActionResult GetOpportunityForecastByRep([ModelBinder(typeof(CommaDelimitedModelBinder))] string[] userIds = null)
        {
            // userIds is optional; when omitted, null goes to the service unchanged.
            var oData = this.Service.GetOpportunityForecastByRep(userIds, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.ForecastByRepDetail>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/forecast-by-rep-details")]
        [ResponseType(typeof(List<models.Analytics.ForecastByRepDetail>))]
        public IHttpActionResult GetOpportunityForecastByRepDetails(Guid userId)
        {
            // userId must parse as a Guid; one user is passed per call.
            var oData = this.Service.GetOpportunityForecastByRepDetails(userId, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.TimeInStage>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/stage-time")]
        [ResponseType(typeof(List<models.Analytics.TimeInStage>))]
        public IHttpActionResult GetOpportunityAverageTimeInStage(DateTime start, DateTime end, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] stageIds = null)
        {
            // stageIds is optional, while start and end are required.
            var oData = this.Service.GetOpportunityAverageTimeInStage(start, end, stageIds, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.OpportunityStageCount>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/stages/analytics/opportunity-count")]
        [ResponseType(typeof(List<models.Analytics.OpportunityStageCount>))]
        public IHttpActionResult GetOpportunityCountByStages(
            DateTime? start = null,
            DateTime? end = null,
            int? dateType = null,
            int? valueType = null,
            int? probabilityValue = null,
            string probabilityOperation = null,
            decimal? amountValue = null,
            string amountOperation = null,
            bool? omitPrivate = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] typeIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] userIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] stageIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] pickListItemIds = null,
            [ModelBinder(typeof(CommaDelimitedModelBinder))]
            string[] statuses = null)
        {
            var oFilters = new models.Analytics.CustomFilters()
            {
                Start = start,
                End = end,
                DateType = dateType,
                TypeIds = typeIds,
                UserIds = userIds,
                StageIds = stageIds,
                PickListItemIds = pickListItemIds,
                ValueType = valueType,
                Statuses = statuses,
                ProbabilityValue = probabilityValue,
                ProbabilityOperation = probabilityOperation,
                AmountValue = amountValue,
                AmountOperation = amountOperation,
                OmitPrivate = omitPrivate
            };
            // This uses the full CustomFilters set, so stageIds here filters the stages counted.
            var oData = this.Service.GetOpportunityCountByStages(oFilters, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.PeriodicRevenueAndCost>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/cost")]
        [ResponseType(typeof(List<models.Analytics.PeriodicRevenueAndCost>))]
        public IHttpActionResult GetOpportunityRevenueVersusCost([FromUri] PeriodicRevenueArgs args, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] productIds = null)
        {
            // args binds from the query string through [FromUri], as in the
            // actual-versus-predicted action. productIds is bound separately and stays null when
            // omitted.
            var oData = this.Service.GetOpportunityRevenueVersusCost(args, productIds, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.SalesByProduct>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/sales-by-product")]
        [ResponseType(typeof(List<models.Analytics.SalesByProduct>))]
        public IHttpActionResult GetOpportunitySalesByProduct(DateTime start, DateTime end, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] productIds = null)
        {
            // start and end are required. productIds stays null when omitted.
            var oData = this.Service.GetOpportunitySalesByProduct(start, end, productIds, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.SalesByProductDetail>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/sales-by-product-details")]
        [ResponseType(typeof(List<models.Analytics.SalesByProductDetail>))]
        public IHttpActionResult GetOpportunitySalesByProductDetails(DateTime start, DateTime end, Guid productId)
        {
            // Takes the same window as the summary action, narrowed to a single productId.
            var oData = this.Service.GetOpportunitySalesByProductDetails(start, end, productId, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.SalesByRep>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/sales-by-rep")]
        [ResponseType(typeof(List<models.Analytics.SalesByRep>))]
        public IHttpActionResult GetOpportunitySalesByRep(DateTime start, DateTime end, [ModelBinder(typeof(CommaDelimitedModelBinder))] string[] userIds = null)
        {
            // start and end are required. userIds stays null when omitted.
            var oData = this.Service.GetOpportunitySalesByRep(start, end, userIds, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.SalesByRepDetail>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/sales-by-rep-details")]
        [ResponseType(typeof(List<models.Analytics.SalesByRepDetail>))]
        public IHttpActionResult GetOpportunitySalesByRepDetails(DateTime start, DateTime end, Guid userId)
        {
            // Takes the same window as the summary action, narrowed to a single userId.
            var oData = this.Service.GetOpportunitySalesByRepDetails(start, end, userId, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }

        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(List<models.Analytics.WonLostMetrics>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.", null)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.", null)]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.", null)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.", null)]
        [Route("api/opportunity/analytics/revenue/won-lost")]
        [ResponseType(typeof(List<models.Analytics.WonLostMetrics>))]
        public IHttpActionResult GetOpportunityWonVersusLost(DateTime start, DateTime end)
        {
            // Only the date window is passed, with no user, product or stage filter.
            var oData = this.Service.GetOpportunityWonVersusLost(start, end, this.User.Framework);
            return oData == null ? (IHttpActionResult)NotFound() : Ok(oData);
        }
    }
}
