using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.ModelBinding;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using Swashbuckle.Swagger.Annotations;
using Act.SDK.Mapping;
using act.web.api.Services;
using act.web.api.models.Companies;
using act.web.api.Attributes;
using act.web.api.models.Contacts;
using act.web.api.Internal.Extensions.Http;
using act.web.api.models.Groups;
using act.web.api.models.Opportunities;
using act.web.api.models.Utilities;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Web API controller for opportunities and their processes, stages, products and access
    /// levels, and for linking opportunities to companies, contacts and groups. Each action works
    /// against the caller's User.Framework. Most actions also pass User.Instance.Mappers to the
    /// service. Throughout, a null result or one whose ID is Guid.Empty is reported as NotFound.
    /// </summary>
    public class OpportunitiesController : BaseActAPIController
    {
        private ICompaniesService CompanyService { get; set; }
        private IContactsService ContactService { get; set; }
        private IGroupService GroupService { get; set; }
        private IOpportunitiesService OpportunityService { get; set; }
        private IProductsService ProductServices { get; set; }

        /// <summary>
        /// All services and the logger come in through the constructor. The logger is handed to the
        /// base controller.
        /// </summary>
        public OpportunitiesController(IOpportunitiesService opportunityService, ICompaniesService companyService,
            IContactsService contactService, IGroupService groupService, IProductsService productServices, log4net.ILog logger) : base(logger)
        {
            this.CompanyService = companyService;
            this.ContactService = contactService;
            this.GroupService = groupService;
            this.OpportunityService = opportunityService;
            this.ProductServices = productServices;
        }

        /// <summary>
        /// PATCH and PUT on an opportunity differ only in the boolean passed to UpdateOpportunity:
        /// PATCH passes true, PUT passes false.
        /// </summary>
        [HttpPatch]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Opportunity), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId:guid}", Name = "patch:Opportunity")]
        [ResponseType(typeof(Opportunity))]
        public IHttpActionResult PatchOpportunity(System.Guid opportunityId, Opportunity opportunity)
        {
            // The ID in the route and the ID in the body must be the same non-empty GUID.
            // Otherwise the request is rejected before the service is called.
            if (opportunity == null || opportunityId == System.Guid.Empty || opportunityId != opportunity.ID)
            {
                return this.BadRequest();
            }

            Opportunity opp = this.OpportunityService.UpdateOpportunity(opportunity, true, this.User.Framework, this.User.Instance.Mappers);
            // A null or empty-ID result from the update is reported as NotFound, not as a server
            // error.
            if (opp == null || opp.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(opp);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(IHttpActionResult), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}", Name = "delete:DeleteOpportunity")]
        public IHttpActionResult DeleteOpportunity(System.Guid opportunityId)
        {
            // Guid.Empty is rejected here, so the service only ever receives a real ID.
            if (opportunityId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            bool success = this.OpportunityService.DeleteOpportunity(opportunityId, this.User.Framework);
            // The service's false result is always reported as NotFound, whatever caused it.
            if (!success)
            {
                return this.NotFound();
            }

            return this.NoContent();
        }

        #region OPPORTUNITIES / PROCESSES

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<Process>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/processes", Name = "get:OpportunityProcesses")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Process>))]
        public IHttpActionResult GetOpportunityProcesses(ODataQueryOptions<Process> options)
        {
            // The OData options are passed through unapplied. Any filtering or paging of processes
            // happens inside GetProcesses.
            var processes = this.OpportunityService.GetProcesses(this.User.Framework, this.User.Instance.Mappers, options);
            return this.Ok(processes);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Process), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        /// "processId:guid" to prevent "get:opportunities/processes" to interfere with "get:opportunities/{opportunityId}"
        [Route("api/opportunities/processes/{processId:guid}", Name = "get:OpportunityProcess")]
        [ResponseType(typeof(Process))]
        public IHttpActionResult GetOpportunityProcess(System.Guid processId)
        {
            Process process = this.OpportunityService.GetProcess(processId, this.User.Framework, this.User.Instance.Mappers);
            if (process == null || process.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(process);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(ProcessRequest), Description = "Created indicates that the request resulted in a new resource created before the response was sent.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/processes", Name = "post:OpportunityProcess")]
        [ResponseType(typeof(Process))]
        public IHttpActionResult PostOpportunityProcess([FromBody] ProcessRequest newProcess)
        {
            // Only a missing body is checked here. Any validation of the process fields is left to
            // AddProcess.
            if (newProcess == null)
            {
                return this.BadRequest();
            }

            Process process = this.OpportunityService.AddProcess(newProcess, this.User.Framework, this.User.Instance.Mappers);
            if (process == null || process.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            // The anonymous object's property name must match the {processId} parameter of the
            // "get:OpportunityProcess" route, so the Location header can be built from it.
            return this.CreatedContent("get:OpportunityProcess", new
            {
                processId = process.ID
            }, process);
        }

        /// <summary>
        /// PATCH and PUT on a process differ only in the boolean passed to UpdateProcess: PATCH
        /// passes true, PUT passes false.
        /// </summary>
        [HttpPatch]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Process), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/processes/{processId:guid}", Name = "patch:OpportunityProcess")]
        [ResponseType(typeof(Process))]
        public IHttpActionResult PatchOpportunityProcess(System.Guid processId, [FromBody] Process process)
        {
            // The body's ID must equal the route's processId. A body without an ID, or with a
            // different one, gets BadRequest.
            if (processId == System.Guid.Empty || process == null || process.ID != processId)
            {
                return this.BadRequest();
            }

            Process prcs = this.OpportunityService.UpdateProcess(processId, process, true, this.User.Framework, this.User.Instance.Mappers);
            if (prcs == null || prcs.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(prcs);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Process), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/processes/{processId:guid}", Name = "put:OpportunityProcess")]
        [ResponseType(typeof(Process))]
        public IHttpActionResult PutOpportunityProcess(System.Guid processId, [FromBody] Process process)
        {
            // This is the same ID agreement rule as PATCH. The route and body IDs must match.
            if (processId == System.Guid.Empty || process == null || process.ID != processId)
            {
                return this.BadRequest();
            }

            Process prcs = this.OpportunityService.UpdateProcess(processId, process, false, this.User.Framework, this.User.Instance.Mappers);
            if (prcs == null || prcs.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(prcs);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(IHttpActionResult), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/processes/{processId:guid}", Name = "delete:OpportunityProcess")]
        public IHttpActionResult DeleteOpportunityProcess(System.Guid processId)
        {
            if (processId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            // A false result from the service is reported as NotFound.
            bool success = this.OpportunityService.DeleteProcess(processId, this.User.Framework);
            if (!success)
            {
                return this.NotFound();
            }

            return this.NoContent();
        }

        #endregion OPPORTUNITIES / PROCESSES

        #region OPPORTUNITIES / STAGES

        /// <summary>
        /// Get all workflow stages
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<Stage>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/stages", Name = "get:OpportunityStages")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Stage>))]
        public IHttpActionResult GetOpportunityStages(ODataQueryOptions<Stage> options)
        {
            // Lists all stages, with no process restriction. The options are handed to the service
            // unapplied.
            var stages = this.OpportunityService.GetStages(this.User.Framework, this.User.Instance.Mappers, options);
            return this.Ok(stages);
        }

        /// <summary>
        /// Get a workflow stage details
        /// </summary>
        /// <param name="stageId">A unique Stage identifier.</param>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Stage), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/stages/{stageId:guid}", Name = "get:OpportunityStage")]
        [ResponseType(typeof(Stage))]       /// "stageId:guid" not to confuse guid with "stages" route
        public IHttpActionResult GetOpportunityStage(System.Guid stageId)
        {
            Stage stage = this.OpportunityService.GetStage(stageId, this.User.Framework, this.User.Instance.Mappers);
            if (stage == null || stage.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(stage);
        }

        /// <summary>
        /// Get all Opportunity Stages
        /// </summary>
        /// <param name="processId">A unique process identifier. </param>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<Stage>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/processes/{processId}/stages", Name = "get:OpportunityStagesByProcess")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Stage>))]
        public IHttpActionResult GetOpportunityStagesByProcess(System.Guid processId, ODataQueryOptions<Stage> options)
        {
            // processId has no guid constraint in this route and is not checked for Guid.Empty.
            // The value is passed to the service as it is.
            var stages = this.OpportunityService.GetStages(processId, this.User.Framework, this.User.Instance.Mappers, options);
            return this.Ok(stages);
        }

        /// <summary>
        /// PATCH and PUT on a stage differ in the boolean passed to UpdateStage, true here and
        /// false for PUT, and in their success response. PATCH answers with CreatedContent pointing
        /// at "get:OpportunityStage", while PUT answers with Ok.
        /// </summary>
        [HttpPatch]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Stage), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/stages/{stageId:guid}", Name = "patch:OpportunityStage")]            /// "stageId:guid" not to confuse guid with "stages" route
        [ResponseType(typeof(Stage))]
        public IHttpActionResult PatchOpportunityStage(System.Guid stageId, [FromBody] Stage stage)
        {
            // The stage ID must be non-empty and must match the ID in the body.
            if (stageId == System.Guid.Empty || stage == null || stage.ID != stageId)
            {
                return this.BadRequest();
            }

            Stage updatedStage = this.OpportunityService.UpdateStage(stageId, stage, true, this.User.Framework, this.User.Instance.Mappers);
            if (updatedStage == null || updatedStage.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            // The property name stageId must match the {stageId} parameter of
            // "get:OpportunityStage" so the Location link can be generated.
            return this.CreatedContent("get:OpportunityStage", new
            {
                stageId = updatedStage.ID
            }, updatedStage);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Stage), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/stages/{stageId:guid}", Name = "put:OpportunityStage")]            /// "stageId:guid" not to confuse guid with "stages" route
        [ResponseType(typeof(Stage))]
        public IHttpActionResult PutOpportunityStage(System.Guid stageId, [FromBody] Stage stage)
        {
            // Same route and body ID agreement as PATCH.
            if (stageId == System.Guid.Empty || stage == null || stage.ID != stageId)
            {
                return this.BadRequest();
            }

            Stage updatedStage = this.OpportunityService.UpdateStage(stageId, stage, false, this.User.Framework, this.User.Instance.Mappers);
            if (updatedStage == null || updatedStage.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(updatedStage);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Stage), Description = "Created indicates that the request resulted in a new resource created before the response was sent.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/processes/{processId}/stages", Name = "post:OpportunityStage")]
        [ResponseType(typeof(Stage))]
        public IHttpActionResult PostOpportunityStage(System.Guid processId, [FromBody] StageInfo stage)
        {
            // Only processId is checked. The stage body goes to AddStage even when it is null.
            if (processId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            Stage newStage = this.OpportunityService.AddStage(processId, stage, this.User.Framework, this.User.Instance.Mappers);
            if (newStage == null || newStage.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            // The Location header for a new stage points at the stage itself, not at the process
            // it was added to.
            return this.CreatedContent("get:OpportunityStage", new
            {
                stageId = newStage.ID
            }, newStage);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(IHttpActionResult), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/stages/{stageId:guid}", Name = "delete:OpportunityStage")]        //// "stageId:guid" not to confuse guid with "stages" route
        public IHttpActionResult DeleteOpportunityStage(System.Guid stageId)
        {
            if (stageId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            // A false result from the service is reported as NotFound.
            bool success = this.OpportunityService.DeleteStage(stageId, this.User.Framework);
            if (!success)
            {
                return this.NotFound();
            }

            return this.NoContent();
        }

        #endregion OPPORTUNITIES / STAGES

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Paginated("get:Opportunities")]
        [Route("api/opportunities", Name = "get:Opportunities")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Opportunity>))]
        public IHttpActionResult GetOpportunities(ODataQueryOptions<Opportunity> options)
        {
            // The incoming request and context are used only to build altOptions. The service
            // never receives the original options.
            HttpRequestMessage request = options.Request;
            var uri = request.RequestUri;
            var url = uri.AbsoluteUri;
            var context = options.Context;
            // From here on, altOptions carries the status-normalized $filter, and it replaces
            // options for the rest of this method.
            var altOptions = this.ReplaceFilterInOptions(request, uri, url, context);

            // The same Pagination instance goes to the service and then to PaginationContent.
            // Anything the service records on it is what the paged response reports.
            var pagination = new Pagination();
            var opportunities = this.OpportunityService.GetAll(this.User.Framework, this.User.Instance.Mappers, altOptions, pagination);
            return this.PaginationContent<Opportunity>(opportunities, pagination);
        }

        /// <summary>
        /// Builds a new set of query options for the opportunity list in which the $filter text
        /// names OpportunityStatus members with their exact casing and in quotes. Opportunities are
        /// filtered by status name, and clients may send a status in lower case or as a number.
        /// Only $filter is rewritten. Every other query parameter is copied over unchanged.
        /// </summary>
        private ODataQueryOptions<Opportunity> ReplaceFilterInOptions(HttpRequestMessage request, System.Uri uri, string url, ODataQueryContext context)
        {
            // Replacing strings in $filter parameter to enable Enum Status accordingly
            var queryKeyValues = request.UriParameter();
            // With no $filter, the loop is skipped and the request is only rebuilt from its
            // existing parameters.
            if (queryKeyValues.ContainsKey("$filter"))
            {
                var queryValue = queryKeyValues["$filter"].ToString();

                var compareStatus = string.Empty;

                var replaceStatus = string.Empty;

                // This checks every member of the status enum in turn, in both lower-case and
                // numeric form.
                foreach (Act.Framework.Opportunities.OpportunityStatus status in Enum.GetValues(typeof(Act.Framework.Opportunities.OpportunityStatus)))
                {
                    // Restore the casing of lower-case status names
                    compareStatus = string.Format("status eq '{0}'", status).ToLower();
                    // The replacement always uses the member name as the enum prints it, quoted,
                    // so the lower-case and numeric forms both end up as the same text.
                    replaceStatus = string.Format("status eq '{0}'", status);
                    // The test ignores case, but Replace only matches the exact lower-case text.
                    // For example, "status eq 'open'" is rewritten, while a filter already in the
                    // enum's own casing matches the replacement and stays as it is.
                    if (queryValue.ToLower().Contains(compareStatus))
                    {
                        queryKeyValues["$filter"] = queryValue = queryValue.Replace(compareStatus, replaceStatus);
                    }

                    // Replace numeric status values with status names
                    var statusValue = (int)Enum.Parse(typeof(Act.Framework.Opportunities.OpportunityStatus), string.Format("{0}", status));
                    compareStatus = string.Format("status eq {0}", statusValue);
                    if (queryValue.ToLower().Contains(compareStatus))
                    {
                        queryKeyValues["$filter"] = queryValue = queryValue.Replace(compareStatus, replaceStatus);
                    }
                }
            }

            // The base URL keeps the scheme, authority and path of the incoming request and drops
            // its query. The query is rebuilt below from queryKeyValues, so the rewritten $filter
            // takes the place of the original.
            System.UriBuilder builder = new System.UriBuilder(string.Format("{0}{1}{2}{3}", uri.Scheme, System.Uri.SchemeDelimiter, uri.Authority, uri.AbsolutePath));
            // The builder has no query at this point, so this collection starts out empty. It is
            // used because its ToString produces a URL-encoded query string.
            var q = System.Web.HttpUtility.ParseQueryString(builder.Query);
            foreach (var item in queryKeyValues)
            {
                var value = item.Value.ToString();
                // Parameters with an empty or whitespace-only value are left out of the rebuilt
                // query.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    q[item.Key] = value;
                }
            }
            // The collection encodes each key and value here, so quotes and spaces in the
            // rewritten filter reach the new URI in escaped form.
            builder.Query = q.ToString();

            // The synthetic request is always a GET. It exists only to carry the rebuilt query
            // string into ODataQueryOptions.
            var altRequest = new HttpRequestMessage(HttpMethod.Get, builder.ToString());
            // The new request needs the original HttpConfiguration, because ODataQueryOptions
            // reads OData settings and services through the request's configuration.
            altRequest.SetConfiguration(request.GetConfiguration());
            // The original EDM context is reused, so the new options describe the same Opportunity
            // model as the incoming ones.
            var altOptions = new ODataQueryOptions<Opportunity>(context, altRequest);
            return altOptions;
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunity-lists", Name = "get:OpportunityList")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Opportunity>))]
        public IHttpActionResult GetOpportunityList([ModelBinder(typeof(Act.SDK.Mapping.ModelBinders.CommaDelimitedModelBinder))] string[] ids, ODataQueryOptions<Opportunity> options)
        {
            // A missing or empty ids list is rejected before any parsing.
            if (ids == null || !ids.Any())
            {
                return this.BadRequest();
            }

            // Every entry must be a GUID. Any other text, such as "abc", gets BadRequest before
            // the service is called.
            System.Guid parsedId;
            if (ids.Any(id => !System.Guid.TryParse(id, out parsedId)))
            {
                return this.BadRequest();
            }

            var idsGuid = ids.Select(System.Guid.Parse).ToArray();

            var pagination = new Pagination();
            var opportunities = this.OpportunityService.GetByIds(idsGuid, this.User.Framework, this.User.Instance.Mappers, options, pagination);
            return this.PaginationContent<Opportunity>(opportunities, pagination);
        }

        /// <summary>
        /// Get an opportunity.
        /// </summary>
        /// <param name="opportunityId">A unique opportunity identifier.</param>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Opportunity), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}", Name = "get:Opportunity")]
        [ResponseType(typeof(Opportunity))]
        public IHttpActionResult GetOpportunity(System.Guid opportunityId)
        {
            if (opportunityId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            Opportunity currentOpportunity = this.OpportunityService.GetById(opportunityId, this.User.Framework, this.User.Instance.Mappers);
            if (currentOpportunity == null || currentOpportunity.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(currentOpportunity);
        }

        /// <summary>
        /// This is a hidden alias. It calls the same service method with the same arguments as
        /// GetAssociatedOpportunitiesFromGroup, so the results must stay the same.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Paginated("get:opportunitiesByGroup")]
        [Route("api/groups/{groupId}/opportunities", Name = "get:opportunitiesByGroup")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Opportunity>))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecatedByGroup(System.Guid groupId, ODataQueryOptions<Opportunity> options)
        {
            if (groupId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            var pagination = new Pagination();
            var opportunities = this.OpportunityService.GetOpportunitiesByGroup(groupId, this.User.Framework, this.User.Instance.Mappers, options, pagination);
            return this.PaginationContent<Opportunity>(opportunities, pagination);
        }

        /// <summary>
        /// This is a hidden alias, but it passes false to GetOpportunitiesByCompany, while the
        /// associated-opportunities route passes true. The two company listings can therefore
        /// differ.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Paginated("get:GetByDeprecatedCompany")]
        [Route("api/companies/{companyId}/opportunities", Name = "get:GetByDeprecatedCompany")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Opportunity>))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetByDeprecatedCompany(System.Guid companyId, ODataQueryOptions<Opportunity> options)
        {
            if (companyId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            var pagination = new Pagination();
            var opportunities = this.OpportunityService.GetOpportunitiesByCompany(companyId, false, this.User.Framework, this.User.Instance.Mappers, options, pagination);
            return this.PaginationContent<Opportunity>(opportunities, pagination);
        }

        /// <summary>
        /// This is a hidden alias. It calls the same service method with the same arguments as
        /// GetAssociatedOpportunitiesFromContact.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Paginated("get:opportunitiesByContact")]
        [Route("api/contacts/{contactId}/opportunities", Name = "get:opportunitiesByContact")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Opportunity>))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult GetDeprecatedByContact(System.Guid contactId, ODataQueryOptions<Opportunity> options)
        {
            if (contactId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            var pagination = new Pagination();
            var opportunities = this.OpportunityService.GetOpportunitiesByContact(contactId, this.User.Framework, this.User.Instance.Mappers, options, pagination);
            return this.PaginationContent<Opportunity>(opportunities, pagination);
        }

        /// <summary>
        /// The boolean true passed to GetOpportunitiesByCompany is the only difference from the
        /// hidden companies/{companyId}/opportunities route.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Paginated("get:AssociatedOpportunitiesFromCompany")]
        [Route("api/companies/{companyId}/associated-opportunities", Name = "get:AssociatedOpportunitiesFromCompany")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Opportunity>))]
        public IHttpActionResult GetAssociatedOpportunitiesFromCompany(System.Guid companyId, ODataQueryOptions<Opportunity> options)
        {
            if (companyId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            // The same Pagination instance is handed to the service and then to PaginationContent.
            var pagination = new Pagination();
            var opportunities = this.OpportunityService.GetOpportunitiesByCompany(companyId, true, this.User.Framework, this.User.Instance.Mappers, options, pagination);
            return this.PaginationContent<Opportunity>(opportunities, pagination);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Paginated("get:GetAssociatedOpportunitiesFromContact")]
        [Route("api/contacts/{contactId}/associated-opportunities", Name = "get:GetAssociatedOpportunitiesFromContact")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Opportunity>))]
        public IHttpActionResult GetAssociatedOpportunitiesFromContact(System.Guid contactId, ODataQueryOptions<Opportunity> options)
        {
            if (contactId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            var pagination = new Pagination();
            var opportunities = this.OpportunityService.GetOpportunitiesByContact(contactId, this.User.Framework, this.User.Instance.Mappers, options, pagination);
            return this.PaginationContent<Opportunity>(opportunities, pagination);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Paginated("get:GetAssociatedOpportunitiesFromGroup")]
        [Route("api/groups/{groupId}/associated-opportunities", Name = "get:GetAssociatedOpportunitiesFromGroup")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Opportunity>))]
        public IHttpActionResult GetAssociatedOpportunitiesFromGroup(System.Guid groupId, ODataQueryOptions<Opportunity> options)
        {
            if (groupId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            var pagination = new Pagination();
            var opportunities = this.OpportunityService.GetOpportunitiesByGroup(groupId, this.User.Framework, this.User.Instance.Mappers, options, pagination);
            return this.PaginationContent<Opportunity>(opportunities, pagination);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Opportunity), Description = "Created indicates that the request resulted in a new resource created before the response was sent.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities", Name = "post:Opportunity")]
        [ResponseType(typeof(Opportunity))]
        public IHttpActionResult PostOpportunity(Opportunity opportunity)
        {
            // A new opportunity must arrive without an ID. A body that already has a non-empty ID
            // gets BadRequest, so clients cannot choose the ID of a created record.
            if (opportunity == null || opportunity.ID != System.Guid.Empty)
            {
                return this.BadRequest();
            }

            Opportunity newOpportunity = this.OpportunityService.CreateOpportunity(opportunity, this.User.Framework, this.User.Instance.Mappers);
            if (newOpportunity == null || newOpportunity.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            // The property name opportunityId must match the {opportunityId} parameter of
            // "get:Opportunity" for the Location header to be built.
            return this.CreatedContent("get:Opportunity", new
            {
                opportunityId = newOpportunity.ID
            }, newOpportunity);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Opportunity), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}", Name = "put:Opportunity")]
        [ResponseType(typeof(Opportunity))]
        public IHttpActionResult PutOpportunity(System.Guid opportunityId, Opportunity opportunity)
        {
            // Same ID agreement rule as PatchOpportunity. Only the boolean passed to
            // UpdateOpportunity differs.
            if (opportunity == null || opportunityId == System.Guid.Empty || opportunityId != opportunity.ID)
            {
                return this.BadRequest();
            }

            Opportunity opp = this.OpportunityService.UpdateOpportunity(opportunity, false, this.User.Framework, this.User.Instance.Mappers);
            if (opp == null || opp.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(opp);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(AccessLevel), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}/access", Name = "get:OpportunityAccessLevel")]
        [ResponseType(typeof(AccessLevel))]
        public IHttpActionResult GetOpportunityAccessLevel(System.Guid opportunityId)
        {
            // opportunityId is not checked for Guid.Empty here. It goes straight to the service.
            AccessLevel access = this.OpportunityService.GetOpportunityAccessLevel(opportunityId, this.User.Framework);
            // A null access level is answered with Forbidden, not NotFound. This is the only
            // action in the controller that uses that status.
            return access != null ? (IHttpActionResult)this.Ok(access) : this.Forbidden();
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(AccessLevel), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}/access", Name = "put:OpportunityAccessors")]
        [ResponseType(typeof(AccessLevel))]
        public IHttpActionResult PutOpportunityAccessors(System.Guid opportunityId, [FromBody] AccessLevel accessLevel)
        {
            // Only the route ID is checked. accessLevel goes to SetAccessors even when the body is
            // null.
            if (opportunityId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            AccessLevel access = this.OpportunityService.SetAccessors(opportunityId, accessLevel, this.User.Framework);
            // A null result from SetAccessors is reported as NotFound.
            return access != null ? (IHttpActionResult)this.Ok(access) : this.NotFound();
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/companies/{companyId}/associated-opportunities", Name = "put:AssociatedOpportunitiesToCompany")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<Opportunity>))]
        public IHttpActionResult PutAssociatedOpportunitiesToCompany(System.Guid companyId, [FromBody] OpportunityListRequest opportunityList)
        {
            // The company ID must be non-empty and the list must hold at least one opportunity ID.
            // A missing body, a missing array or an empty array each get BadRequest.
            if (companyId == System.Guid.Empty || opportunityList == null || opportunityList.Opportunities == null || opportunityList.Opportunities.Length == 0)
            {
                return this.BadRequest();
            }

            IEnumerable<Opportunity> opportunities = this.CompanyService.AddOpportunities(companyId, opportunityList.Opportunities, this.User.Framework, this.User.Instance.Mappers);
            // Only a null result from AddOpportunities counts as NotFound. An empty list is
            // returned as Ok.
            if (opportunities == null)
            {
                return this.NotFound();
            }

            return this.Ok(opportunities);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/companies/{companyId}/associated-opportunities/{opportunityId}", Name = "put:AssociatedOpportunityToCompany")]
        [ResponseType(typeof(IEnumerable<Opportunity>))]
        public IHttpActionResult PutAssociatedOpportunitiesToCompany(System.Guid companyId, System.Guid opportunityId)
        {
            // The single-ID route wraps its ID in a one-element list and reuses the list action,
            // so both routes share the same validation and service call.
            return this.PutAssociatedOpportunitiesToCompany(companyId, new OpportunityListRequest
            {
                Opportunities = new[]
                {
                    opportunityId
                }
            });
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(IHttpActionResult), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/companies/{companyId}/associated-opportunities", Name = "delete:AssociatedOpportunitiesFromCompany")]
        public IHttpActionResult DeleteAssociatedOpportunitiesFromCompany(System.Guid companyId, [FromBody] OpportunityListRequest opportunityList)
        {
            // Same preconditions as the company PUT. The company ID must be non-empty and the list
            // must have at least one ID.
            if (companyId == System.Guid.Empty || opportunityList == null || opportunityList.Opportunities == null || opportunityList.Opportunities.Length == 0)
            {
                return this.BadRequest();
            }

            bool success = this.CompanyService.DeleteOpportunities(companyId, opportunityList.Opportunities, this.User.Framework, this.User.Instance.Mappers);

            // A false result from the company service is reported as NotFound.
            return success ? (IHttpActionResult)this.NoContent() : this.NotFound();
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(IHttpActionResult), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/companies/{companyId}/associated-opportunities/{opportunityId}", Name = "delete:AssociatedOpportunityFromCompany")]
        public IHttpActionResult DeleteAssociatedOpportunitiesFromCompany(System.Guid companyId, System.Guid opportunityId)
        {
            // The single ID is wrapped in a one-element list so the list action's checks and
            // service call apply unchanged.
            return this.DeleteAssociatedOpportunitiesFromCompany(companyId, new OpportunityListRequest
            {
                Opportunities = new[]
                {
                    opportunityId
                }
            });
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/contacts/{contactId}/associated-opportunities", Name = "put:AssociatedOpportunitiesToContact")]
        [ResponseType(typeof(IEnumerable<Opportunity>))]
        public IHttpActionResult PutAssociatedOpportunitiesToContact(System.Guid contactId, [FromBody] OpportunityListRequest opportunityList)
        {
            // A present but empty Opportunities array gets BadRequest.
            if (contactId == System.Guid.Empty || opportunityList == null || opportunityList.Opportunities == null || opportunityList.Opportunities.Length == 0)
            {
                return this.BadRequest();
            }

            // The link is made through the contact service, keyed by the contact, not through the
            // opportunity service.
            IEnumerable<Opportunity> opportunities = this.ContactService.AddOpportunities(contactId, opportunityList.Opportunities, this.User.Framework, this.User.Instance.Mappers);
            if (opportunities == null)
            {
                return this.NotFound();
            }

            return this.Ok(opportunities);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/contacts/{contactId}/associated-opportunities/{opportunityId}", Name = "put:AssociatedOpportunityToContact")]
        [ResponseType(typeof(IEnumerable<Opportunity>))]
        public IHttpActionResult PutAssociatedOpportunitiesToContact(System.Guid contactId, System.Guid opportunityId)
        {
            // Wraps the single opportunity ID so the contact list action handles it.
            return this.PutAssociatedOpportunitiesToContact(contactId, new OpportunityListRequest
            {
                Opportunities = new[]
                {
                    opportunityId
                }
            });
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(IHttpActionResult), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/contacts/{contactId}/associated-opportunities", Name = "delete:AssociatedOpportunitiesFromContact")]
        public IHttpActionResult DeleteAssociatedOpportunitiesFromContact(System.Guid contactId, [FromBody] OpportunityListRequest opportunityList)
        {
            if (contactId == System.Guid.Empty || opportunityList == null || opportunityList.Opportunities == null || opportunityList.Opportunities.Length == 0)
            {
                return this.BadRequest();
            }

            // RemoveOpportunities on the contact service is used here, and the company and group
            // counterparts use DeleteOpportunities. The outcome is reported the same way: true
            // gives NoContent, false gives NotFound.
            bool success = this.ContactService.RemoveOpportunities(contactId, opportunityList.Opportunities, this.User.Framework, this.User.Instance.Mappers);
            return success ? (IHttpActionResult)this.NoContent() : this.NotFound();
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(IHttpActionResult), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/contacts/{contactId}/associated-opportunities/{opportunityId}", Name = "delete:AssociatedOpportunityFromContact")]
        public IHttpActionResult DeleteAssociatedOpportunitiesFromContact(System.Guid contactId, System.Guid opportunityId)
        {
            // Wraps the single opportunity ID so the contact list action handles it.
            return this.DeleteAssociatedOpportunitiesFromContact(contactId, new OpportunityListRequest
            {
                Opportunities = new[]
                {
                    opportunityId
                }
            });
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/groups/{groupId}/associated-opportunities", Name = "put:AssociatedOpportunitiesToGroup")]
        [ResponseType(typeof(IEnumerable<Opportunity>))]
        public IHttpActionResult PutAssociatedOpportunitiesToGroup(System.Guid groupId, [FromBody] OpportunityListRequest opportunityList)
        {
            // The group ID must be non-empty and the list must hold at least one opportunity ID.
            if (groupId == System.Guid.Empty || opportunityList == null || opportunityList.Opportunities == null || opportunityList.Opportunities?.Length == 0)
            {
                return this.BadRequest();
            }

            // The link is made through the group service, keyed by the group.
            IEnumerable<Opportunity> opportunities = this.GroupService.AddOpportunities(groupId, opportunityList.Opportunities, this.User.Framework, this.User.Instance.Mappers);
            if (opportunities == null)
            {
                return this.NotFound();
            }

            return this.Ok(opportunities);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/groups/{groupId}/associated-opportunities/{opportunityId}", Name = "put:AssociatedOpportunityToGroup")]
        [ResponseType(typeof(IEnumerable<Opportunity>))]
        public IHttpActionResult PutAssociatedOpportunitiesToGroup(System.Guid groupId, System.Guid opportunityId)
        {
            // Wraps the single opportunity ID so the group list action handles it.
            return this.PutAssociatedOpportunitiesToGroup(groupId, new OpportunityListRequest
            {
                Opportunities = new[]
                {
                    opportunityId
                }
            });
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/groups/{groupId}/associated-opportunities", Name = "delete:AssociatedOpportunitiesFromGroup")]
        [ResponseType(typeof(IEnumerable<Opportunity>))]
        public IHttpActionResult DeleteAssociatedOpportunitiesFromGroup(System.Guid groupId, [FromBody] OpportunityListRequest opportunityList)
        {
            // Same preconditions as the group PUT. The group ID must be non-empty and the list
            // must have at least one ID.
            if (groupId == System.Guid.Empty || opportunityList == null || opportunityList.Opportunities == null || opportunityList.Opportunities?.Length == 0)
            {
                return this.BadRequest();
            }

            bool success = this.GroupService.DeleteOpportunities(groupId, opportunityList.Opportunities, this.User.Framework, this.User.Instance.Mappers);
            // Success is NoContent, and a false result from the group service is NotFound.
            return success ? (IHttpActionResult)this.NoContent() : this.NotFound();
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Opportunity>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/groups/{groupId}/associated-opportunities/{opportunityId}", Name = "delete:AssociatedOpportunityFromGroup")]
        [ResponseType(typeof(IEnumerable<Opportunity>))]
        public IHttpActionResult DeleteAssociatedOpportunitiesFromGroup(System.Guid groupId, System.Guid opportunityId)
        {
            // Wraps the single opportunity ID so the group list action handles it.
            return this.DeleteAssociatedOpportunitiesFromGroup(groupId, new OpportunityListRequest
            {
                Opportunities = new[]
                {
                    opportunityId
                }
            });
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(System.Collections.Generic.IEnumerable<OpportunityProduct>), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Paginated("get:OpportunityProducts")]
        [Route("api/opportunities/{opportunityId}/products", Name = "get:OpportunityProducts")]
        [ResponseType(typeof(System.Collections.Generic.IEnumerable<OpportunityProduct>))]
        public IHttpActionResult GetOpportunityProducts(System.Guid opportunityId, ODataQueryOptions<OpportunityProduct> options)
        {
            if (opportunityId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            var pagination = new Pagination();
            // Products for an opportunity are listed through the products service, not through the
            // opportunity service that handles single-product reads and writes.
            var products = this.ProductServices.GetByOpportunity(opportunityId, this.User.Framework, this.User.Instance.Mappers, options, pagination);
            return this.PaginationContent<OpportunityProduct>(products, pagination);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(OpportunityProduct), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}/products/{productId}", Name = "get:OpportunityProduct")]
        [ResponseType(typeof(OpportunityProduct))]
        public IHttpActionResult GetOpportunityProduct(System.Guid opportunityId, System.Guid productId)
        {
            // Only productId is checked for Guid.Empty here. The opportunity ID goes to the
            // service as it is.
            if (productId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            OpportunityProduct product = this.OpportunityService.GetProduct(opportunityId, productId, this.User.Framework, this.User.Instance.Mappers);
            // Whatever GetProduct returns is passed to Ok without a null check.
            return this.Ok(product);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(OpportunityProduct), Description = "Created indicates that the request resulted in a new resource created before the response was sent.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}/products", Name = "post:OpportunityProduct")]
        [ResponseType(typeof(OpportunityProduct))]
        public IHttpActionResult PostOpportunityProduct(System.Guid opportunityId, [FromBody] OpportunityProduct product)
        {
            // Only the opportunity ID and the presence of a body are checked. The product's own ID
            // is not looked at before AddProduct.
            if (opportunityId == System.Guid.Empty || product == null)
            {
                return this.BadRequest();
            }

            OpportunityProduct newProduct = this.OpportunityService.AddProduct(opportunityId, product, this.User.Framework, this.User.Instance.Mappers);
            if (newProduct == null || newProduct.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            // The Location header uses the OpportunityID on the created product together with its
            // ID. Both property names must match the parameters of the "get:OpportunityProduct"
            // route.
            return this.CreatedContent("get:OpportunityProduct", new
            {
                opportunityId = newProduct.OpportunityID,
                productId = newProduct.ID
            }, newProduct);
        }

        /// <summary>
        /// PATCH and PUT on a product differ only in the boolean passed to UpdateProduct: PATCH
        /// passes true, PUT passes false.
        /// </summary>
        [HttpPatch]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(OpportunityProduct), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}/products/{productId}", Name = "patch:OpportunityProduct")]
        [ResponseType(typeof(OpportunityProduct))]
        public IHttpActionResult PatchOpportunityProduct(System.Guid opportunityId, System.Guid productId, [FromBody] OpportunityProduct product)
        {
            // The product ID in the route must match the body's ID. Both the opportunity ID and
            // the product ID must be non-empty.
            if (opportunityId == System.Guid.Empty || productId == System.Guid.Empty || product == null || product.ID != productId)
            {
                return this.BadRequest();
            }

            // The route's productId is not passed to the service. It is used only through the
            // equality check against product.ID.
            OpportunityProduct newProduct = this.OpportunityService.UpdateProduct(opportunityId, product, true, this.User.Framework, this.User.Instance.Mappers);
            return newProduct == null || newProduct.ID == System.Guid.Empty ? (IHttpActionResult)this.NotFound() : this.Ok(newProduct);
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(OpportunityProduct), Description = "OK indicates that the request succeeded and that the requested information is in the response.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}/products/{productId}", Name = "put:OpportunityProduct")]
        [ResponseType(typeof(OpportunityProduct))]
        public IHttpActionResult PutOpportunityProduct(System.Guid opportunityId, System.Guid productId, [FromBody] OpportunityProduct product)
        {
            // Same ID rules as PATCH. Both IDs must be non-empty, and the route's productId must
            // equal the body's ID.
            if (opportunityId == System.Guid.Empty || productId == System.Guid.Empty || product == null || product.ID != productId)
            {
                return this.BadRequest();
            }

            OpportunityProduct newProduct = this.OpportunityService.UpdateProduct(opportunityId, product, false, this.User.Framework, this.User.Instance.Mappers);
            return newProduct == null || newProduct.ID == System.Guid.Empty ? (IHttpActionResult)this.NotFound() : this.Ok(newProduct);
        }

        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(IHttpActionResult), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}/products/{productId}", Name = "delete:OpportunityProduct")]
        public IHttpActionResult DeleteOpportunityProduct(System.Guid opportunityId, System.Guid productId)
        {
            if (opportunityId == System.Guid.Empty || productId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            // A single product is removed by wrapping its ID in a one-element array for
            // RemoveProducts.
            bool success = this.OpportunityService.RemoveProducts(opportunityId, new System.Guid[] { productId }, this.User.Framework, this.User.Instance.Mappers);

            return !success ? (IHttpActionResult)this.NotFound() : this.NoContent();
        }

        #region DEPRECATED

        /// <summary>
        /// Associate Company to Opportunity.
        /// </summary>
        /// <param name="id">A unique opportunity identifier.</param>
        /// <param name="companyId">A unique company identifier.</param>
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(Company), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{id}/companies/{companyId}")]
        [ResponseType(typeof(Company))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PutDeprecatedCompanyInOpportunity(System.Guid id, System.Guid companyId)
        {
            // Both the opportunity ID and the company ID must be non-empty.
            if (id == System.Guid.Empty || companyId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            // AddCompanies takes a list. Here it always receives one company ID.
            var newCompanies = this.OpportunityService.AddCompanies(id, new[] { companyId }, this.User.Framework, this.User.Instance.Mappers);
            // Only the first company returned is reported. An empty result, or a first item with
            // an empty ID, is reported as NotFound.
            var firstOrDefault = newCompanies.FirstOrDefault();
            if (firstOrDefault == null || firstOrDefault.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(firstOrDefault);
        }

        /// <summary>
        /// Dissassociate Company from Opportunity. WARNING: This operation can't be undone.
        /// </summary>
        /// <param name="opportunityId">A unique opportunity identifier.</param>
        /// <param name="companyId">A unique company identifier.</param>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(IHttpActionResult), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}/companies/{companyId}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult DeleteDeprecatedCompany(System.Guid opportunityId, System.Guid companyId)
        {
            // The arguments are swapped on purpose. The company-side delete takes the company ID
            // first and the opportunity ID second.
            return this.DeleteAssociatedOpportunitiesFromCompany(companyId, opportunityId);
        }

        /// <summary>
        /// Associate Contact to Opportunity.
        /// </summary>
        /// <param name="id">A unique opportunity identifier.</param>
        /// <param name="contactId">A unique contact identifier.</param>
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(Contact), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{id}/contacts/{contactId}")]
        [ResponseType(typeof(Contact))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PutDeprecatedContactInOpportunity(System.Guid id, System.Guid contactId)
        {
            // Both the opportunity ID and the contact ID must be non-empty.
            if (id == System.Guid.Empty || contactId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            var newContacts = this.OpportunityService.AddContacts(id, new[] { contactId }, this.User.Framework, this.User.Instance.Mappers);
            // Only the first contact returned is reported. An empty result, or a first item with
            // an empty ID, is reported as NotFound.
            var firstOrDefault = newContacts.FirstOrDefault();
            if (firstOrDefault == null || firstOrDefault.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(firstOrDefault);
        }

        /// <summary>
        /// Dissassociate Contact from Opportunity. WARNING: This operation can't be undone.
        /// </summary>
        /// <param name="opportunityId">A unique opportunity identifier.</param>
        /// <param name="contactId">A unique contact identifier.</param>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(IHttpActionResult), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}/contacts/{contactId}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult DeleteDeprecatedContact(System.Guid opportunityId, System.Guid contactId)
        {
            // The arguments are swapped on purpose. The contact-side delete takes the contact ID
            // first and the opportunity ID second.
            return this.DeleteAssociatedOpportunitiesFromContact(contactId, opportunityId);
        }

        /// <summary>
        /// Associate Group to Opportunity.
        /// </summary>
        /// <param name="id">A unique opportunity identifier.</param>
        /// <param name="groupId">A unique group identifier.</param>
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(Group), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{id}/groups/{groupId}")]
        [ResponseType(typeof(Group))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PutDeprecatedGroupInOpportunity(System.Guid id, System.Guid groupId)
        {
            // Both the opportunity ID and the group ID must be non-empty.
            if (id == System.Guid.Empty || groupId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            var newGroups = this.OpportunityService.AddGroups(id, new[] { groupId }, this.User.Framework, this.User.Instance.Mappers);
            var firstOrDefault = newGroups.FirstOrDefault();
            // The Group model exposes its key as Id, not ID as the other models do.
            if (firstOrDefault == null || firstOrDefault.Id == System.Guid.Empty)
            {
                return this.NotFound();
            }

            return this.Ok(firstOrDefault);
        }

        /// <summary>
        /// Dissassociate Group from Opportunity. WARNING: This operation can't be undone.
        /// </summary>
        /// <param name="opportunityId">A unique opportunity identifier.</param>
        /// <param name="groupId">A unique group identifier.</param>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, Type = typeof(IHttpActionResult), Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/opportunities/{opportunityId}/groups/{groupId}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult DeleteDeprecatedGroup(System.Guid opportunityId, System.Guid groupId)
        {
            // The arguments are swapped on purpose. The group-side delete takes the group ID first
            // and the opportunity ID second.
            return this.DeleteAssociatedOpportunitiesFromGroup(groupId, opportunityId);
        }

        /// <summary>
        /// This is a hidden alias under api/processes. Its body matches PostOpportunityStage,
        /// including the Location header built from "get:OpportunityStage".
        /// </summary>
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Stage), Description = "Created indicates that the request resulted in a new resource created before the response was sent.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/processes/{processId}/stages", Name = "post:DeprecatedOpportunityStage")]
        [ResponseType(typeof(Stage))]
        [ApiExplorerSettings(IgnoreApi = true)]
        [Obsolete]
        public IHttpActionResult PostDeprecatedOpportunityStage(System.Guid processId, [FromBody] StageInfo stage)
        {
            if (processId == System.Guid.Empty)
            {
                return this.BadRequest();
            }

            Stage newStage = this.OpportunityService.AddStage(processId, stage, this.User.Framework, this.User.Instance.Mappers);
            if (newStage == null || newStage.ID == System.Guid.Empty)
            {
                return this.NotFound();
            }

            return this.CreatedContent("get:OpportunityStage", new
            {
                stageId = newStage.ID
            }, newStage);
        }

        #endregion DEPRECATED
    }
}
