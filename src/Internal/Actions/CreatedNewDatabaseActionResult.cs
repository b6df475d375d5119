using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace act.web.api.Internal.Actions
{
    /// <summary>
    /// Replies 201 Created with no body and no Location header.
    /// </summary>
    public class CreatedNewDatabaseActionResult : IHttpActionResult
    {
        private readonly HttpRequestMessage request;

        public CreatedNewDatabaseActionResult(HttpRequestMessage request)
        {
            this.request = request;
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {

            var response = request.CreateResponse(HttpStatusCode.Created);

            return Task.FromResult(response);
        }
    }
}
