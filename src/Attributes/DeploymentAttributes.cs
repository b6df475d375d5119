using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.Results;
using act.web.api.Internal.Extensions.Types.x509;
using Swashbuckle.Swagger;
using Act.SDK.Mapping.Extensions;
using Act.SDK.Mapping;

namespace act.web.api.Attributes
{
    /// <summary>
    /// Add this attribute to endpoints (function) in a RESTful service 
    /// that implementes the 
    /// <see cref="System.Web.Http.Filters.IAuthenticationFilter"/> Interface 
    /// to reject requests when the service is deployed on the cloud.
    /// 
    /// This attribute does not create principles, identities, or inject headers.
    /// 
    /// USAGE:
    /// Simply add this attribute (e.g. [RestrictedOnCloudDeploymentAttribute]) to functions you wish to restrict 
    /// on-cloud deployments.  Include business logic as per application design necessary to return negotiated HTTP status codes.
    /// <para>
    /// name="context" - Provides the context for performing the authentication and containing the request message to be authenticated and the resulting authentication results to be created
    /// </para>
    /// <para>
    /// name="cancellationToken" - A cancellation token that can be used to cancel the authentication request
    /// </para>
    /// CONSIDERATIONS:
    /// Works in conjuction with paired or complimentary gateway integrations
    /// to communicate intent of deployment.
    /// </summary>
    public class RestrictedOnCloudDeploymentAttribute : Attribute, IAuthenticationFilter
    {
        private bool restricted = false;

        public RestrictedOnCloudDeploymentAttribute()
        {
            bool.TryParse(ConfigurationManager.AppSettings["ActCloudDeployment"], out restricted);
        }

        public bool AllowMultiple { get { return false; } }

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            if (restricted)
            {
                // return required HTTP status code with value of true if cloud deployment.
                context.ErrorResult = new StatusCodeResult(HttpStatusCode.Forbidden, context.Request);
            }
            return Task.FromResult(0);
        }

        /// <see cref="System.Web.Http.Filters.IAuthenticationFilter.ChallengeAsync"/>
        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            context.Result = new ResultWithChallenge(context.Result);
            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// Add this attribute to endpoints (function) in a RESTful service 
    /// that implementes the 
    /// <see cref="System.Web.Http.Filters.IAuthenticationFilter"/> Interface 
    /// to process gateway keys in the request header.
    /// 
    /// If configuration is not found (e.g. GatewayDomainURL), the domain will be validated as is
    /// otherwise it must equal the expected domain.
    /// 
    /// This attribute does not create principles, identities, or inject headers.
    /// </summary>
    public class ApiKeyVerificationAttribute : Attribute, IAuthenticationFilter
    {
        private string clientParentId = "CLIENT-PARENT-ID";
        private string clientSecret = "+CLIENTSECRET=";

        public bool AllowMultiple { get { return false; } }

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            var request = context.Request;
            if (!IsValidRequest(request).Result)
            {
                // return required HTTP status code with value of true if headers were validated and verified
                context.ErrorResult = new UnauthorizedResult(new System.Net.Http.Headers.AuthenticationHeaderValue[] { }, context.Request);
            }
            return Task.FromResult(0);
        }

        private static string GetDomainUrl(HttpRequestMessage request)
        {
            string domain = ConfigurationManager.AppSettings["GatewayDomainURL"];

            if (string.IsNullOrEmpty(domain))
            {
                return request.RequestUri.ToString();
            }
            else
            {
                string root = string.Format("{0}://{1}", request.RequestUri.Scheme, request.RequestUri.Host);
                return HttpUtility.UrlDecode(request.RequestUri.ToString().Replace(root, string.Format("https://{0}", domain)));
            }
        }

        private async Task<bool> IsValidRequest(HttpRequestMessage request)
        {
            // check if JSON WEB TOKEN to support gateway proxy
            // this feature allows gateway to peer into request
            // to provide additional metadata such as authentication and claims-izing.
            // verify using gateway key per ApplicationId.
            if (request.Headers.Authorization.Claims().Issuer != request.RequestUri.Authority)
            {
                try
                {

                    if (request.Headers.Authorization.CertificateClaims(ConfigurationManager.AppSettings["AsymmetricPublicKey"]) != null)
                    {
                        return true;
                    }
                }
                catch
                {
                    throw new UnauthorizedAccessException();
                }
            }

            string requestUri = GetDomainUrl(request);

            var clientId = request.Headers.FirstOrDefault(h => h.Key.Equals("ClientId", StringComparison.CurrentCultureIgnoreCase)).Value?.ToList()[0] ?? "COMPANION";

            var authHeader = request.Headers.FirstOrDefault(h => h.Key.Equals("ApiKey", StringComparison.CurrentCultureIgnoreCase));
            if (authHeader.Value == null || !authHeader.Value.Any())
            {
                return false;
            }

            var authParts = new System.Net.Http.Headers.AuthenticationHeaderValue("ApiKey", authHeader.Value.ToList()[0]).Parameter.Split(':');
            if (authParts.Length != 4)
            {
                return false;
            }

            if (!authParts[0].Equals(clientParentId, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (MemoryCache.Default.Contains(authParts[2]))
            {
                return false;
            }

            long begin_unix;
            if (!long.TryParse(authParts[3], out begin_unix))
            {
                return false;
            }
            if (DateTime.UtcNow.UnixTimeFromDateTime() - begin_unix > 3600)
            {
                return false;
            }

            try
            {
                if (!MemoryCache.Default.Add(authParts[2], authParts[3], DateTime.UtcNow.AddSeconds(3600)))
                {
                    return false;
                }
            }
            catch
            {
                throw;
            }

            MD5 md5 = MD5.Create();
            var escaped = Uri.EscapeUriString(requestUri.ToLowerInvariant());
            var hash = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(escaped)));
            md5.Dispose();

            // ApiKey | begin_unix | nonce | uri_hash
            var data = $"{clientParentId}{authParts[3]}{authParts[2]}{hash}";

            var gatewayKey = $"{ClientId(clientId)}+{ApiReleaseDate.APIReleaseDate}{clientSecret}";
            var k = Convert.FromBase64String(gatewayKey);
            var d = Encoding.UTF8.GetBytes(data);
            using (var sha512 = new HMACSHA512(k))
            {
                var hashValue = sha512.ComputeHash(d);
                var ourKey = Convert.ToBase64String(hashValue);

                if (!authParts[1].Equals(ourKey, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        /// <see cref="System.Web.Http.Filters.IAuthenticationFilter.ChallengeAsync"/>
        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            context.Result = new ResultWithChallenge(context.Result);
            return Task.FromResult(0);
        }

        public string ClientId(string client = null)
        {
            byte[] id = Convert.FromBase64String(ApiReleaseDate.ClientId(client));
            return Encoding.ASCII.GetString(id);
        }
    }

    public class ResultWithChallenge : IHttpActionResult
    {
        private readonly IHttpActionResult next;

        public ResultWithChallenge(IHttpActionResult next)
        {
            this.next = next;
        }

        public async Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            var response = await next.ExecuteAsync(cancellationToken);

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response.Headers.WwwAuthenticate.Add(new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer"));
            }

            return response;
        }
    }

    /// <summary>
    /// This class fixes: "Can't figure out the schema for System.Web.HttpPostedFileBase"
    /// https://github.com/domaindrivendev/Swashbuckle/issues/273#issuecomment-98002630
    /// </summary>
    public class MultipartFileParamTypes : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, System.Web.Http.Description.ApiDescription apiDescription)
        {
            if (operation.operationId == "SupplementalFiles_PostActivityAttachmentById"
                || operation.operationId == "SupplementalFiles_PostHistoryAttachmentsById"
                || operation.operationId == "SupplementalFiles_PostNoteAttachmentsById")
            {
                operation.consumes.Add("multipart/form-data");
                operation.parameters.Add(new Parameter { name = "file", type = "file", @in = "formData", description = "File to upload.", required = true });
            }
        }
    }

    public class MimeMultipartContentFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (actionContext.Request.Content.IsMimeMultipartContent() == false)
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }
        }
    }

    /// <summary>
    /// This handles:
    ///   "Can't have multiple operations with the same verb and route, consider ordering the HTTP methods with the ordering
    ///    feature of Swashbuckle & enabling the HttpActionExpectedConfig option, exiting."
    /// </summary>
    public class MultipleOperationsWithSameVerbFilter : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, System.Web.Http.Description.ApiDescription apiDescription)
        {
            if (operation.parameters == null)
                return;

            foreach (Parameter param in operation.parameters)
                if (param.@in != "body")
                {
                    string By = param.name == "id" ? "By" : param.required == true ? "And" : "Or";
                    operation.operationId = operation.operationId + $"{By}{param.name.Capitalize()}";
                }
        }
    }
}
