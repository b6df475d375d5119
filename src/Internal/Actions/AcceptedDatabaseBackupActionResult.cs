using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using act.web.api.models.Database;

namespace act.web.api.Internal.Actions
{
    /// <summary>
    /// Replies 202 Accepted with the backup info as body and a Location link to it.
    /// </summary>
    public class AcceptedDatabaseBackupActionResult : IHttpActionResult
    {
        private readonly HttpRequestMessage request;
        private readonly DatabaseBackupInfo databaseBackupInfo;
        private readonly string location;

        public AcceptedDatabaseBackupActionResult(HttpRequestMessage request, DatabaseBackupInfo databaseBackupInfo, string route)
        {
            this.request = request;
            this.databaseBackupInfo = databaseBackupInfo;
            // The backup's FileName becomes the route's "filename" value; databaseBackupInfo must
            // not be null.
            location = request.GetUrlHelper().Link(route, new { filename = databaseBackupInfo.FileName });
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            var response = request.CreateResponse(System.Net.HttpStatusCode.Accepted, databaseBackupInfo);
            response.Headers.Location = new System.Uri(location);
            return Task.FromResult(response);
        }
    }
}
