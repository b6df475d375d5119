/*
 * Produces a 400 Bad Request response whose body is the Content string. The response also carries
 * the reason phrase and the originating request. Content, ReasonPhrase and Request are plain
 * settable properties and are read only when ExecuteAsync runs. Content must be set before then,
 * because StringContent is built from it. The response is built synchronously and returned as an
 * already completed task, and the cancellation token is not used.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace act.web.api.OData
{
    /// <summary>
    /// Implementation of the <see cref="IHttpActionResult"/> interface that is strictly for returning OData error response.
    /// </summary>
    public class ODataErrorResult : IHttpActionResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ODataErrorResult"/> class.
        /// </summary>
        public ODataErrorResult()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ODataErrorResult"/> class.
        /// </summary>
        /// <param name="request">A <see cref="HttpRequestMessage"/>.</param>
        public ODataErrorResult(HttpRequestMessage request)
        {
            // Stored so the response can point back to the request through RequestMessage.
            this.Request = request;
        }

        /// <summary>
        /// Gets or sets the content used to serialize. Must be a valid OData error object.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Executes the asynchronous result.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for canceling the operation.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            // The status is always BadRequest, whatever the content holds.
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.BadRequest)
            {
                Content = new StringContent(this.Content),
                ReasonPhrase = ReasonPhrase,
                RequestMessage = Request
            });
        }

        /// <summary>
        /// Gets or sets the reason phrase which typically is sent by servers together with the status code. 
        /// </summary>
        public string ReasonPhrase { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="HttpRequestMessage"/>.
        /// </summary>
        public HttpRequestMessage Request { get; set; }
    }
}
