using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using act.web.api.models.Attachments;

namespace act.web.api.Internal.Actions
{
    /// <summary>
    /// Replies 202 Accepted with the attachment as body and a Location link to it.
    /// </summary>
    public class AcceptedAttachmentActionResult : IHttpActionResult
    {
        private readonly HttpRequestMessage request;
        private readonly AttachmentEntity attachmentEntity;
        private readonly string location;

        public AcceptedAttachmentActionResult(HttpRequestMessage request, AttachmentEntity attachmentEntity, string route)
        {
            this.request = request;
            this.attachmentEntity = attachmentEntity;
            // The attachment's DisplayName is the route's "filename" value, so both
            // attachmentEntity and its Attachment must be set.
            location = request.GetUrlHelper().Link(route, new { filename = attachmentEntity.Attachment.DisplayName });
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            var response = request.CreateResponse(HttpStatusCode.Accepted, attachmentEntity);
            response.Headers.Location = new System.Uri(location);
            return Task.FromResult(response);
        }
    }
}
