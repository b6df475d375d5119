using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using act.web.api.models.Database;

namespace act.web.api.Internal.Actions
{
    /// <summary>
    /// Replies 202 Accepted with the lock result as body and a Location link to the given route.
    /// </summary>
    public class AcceptedDatabaseLockResult : IHttpActionResult
    {
        private readonly HttpRequestMessage request;
        private readonly LockResult lockResult;
        private readonly string location;

        public AcceptedDatabaseLockResult(HttpRequestMessage request, LockResult lockResult, string route)
        {
            this.request = request;
            this.lockResult = lockResult;
            // Resolved at construction from the route alone; new Uri in ExecuteAsync needs this to
            // be an absolute link.
            location = request.GetUrlHelper().Link(route, null);
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            var response = request.CreateResponse(System.Net.HttpStatusCode.Accepted, lockResult);
            response.Headers.Location = new System.Uri(location);
            return Task.FromResult(response);
        }
    }
}
