using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Batch;
using log4net;

namespace act.web.api.Internal.Handlers
{
    /// <summary>
    /// Splits a multipart/mixed batch into sub-requests, runs them through the server, and returns
    /// one multipart/mixed reply.
    /// </summary>
    public class ApiBatchHandler : HttpBatchHandler
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private const string MultiPartContentSubtype = "mixed";
        private const string ApplicationSupportedContentType = "application/json";

        /// <summary>
        /// Creates a new instance of the <see cref="ApiBatchHandler"/> with the given <see cref="HttpMessageHandler"/>.
        /// </summary>
        /// <param name="httpServer">Api HttpServer</param>
        public ApiBatchHandler(HttpServer httpServer)
            : base(httpServer)
        {
            // Sequential is needed for the stop-at-first-401/403 rule. The non-sequential path
            // always runs every request.
            ExecutionOrder = BatchExecutionOrder.Sequential;

            // Matched case-insensitively against the media type only, so parameters such as the
            // boundary don't affect acceptance.
            SupportedContentTypes = new List<string>
            {
                "multipart/mixed"
            };
        }

        #region P

        /// <summary>
        /// Gets a thread-safe collection of the supported content types in the request and response MIME fields.
        /// </summary>
        public IList<string> SupportedContentTypes { get; private set; }

        private BatchExecutionOrder executionOrder;

        /// <summary>
        /// Gets or sets the order of executing the batch requests.
        /// </summary>
        /// <remarks><c>ExecutionOrder.Sequential</c> by default==.</remarks>
        public BatchExecutionOrder ExecutionOrder
        {
            get { return executionOrder; }
            set
            {
                // Rejects casts of undefined numbers, e.g. (BatchExecutionOrder)5, which the
                // switch below would otherwise ignore.
                if (!Enum.IsDefined(typeof(BatchExecutionOrder), value))
                {
                    throw new InvalidEnumArgumentException("value", (int)value, typeof(BatchExecutionOrder));
                }
                executionOrder = value;
            }
        }

        #endregion

        /// <summary>
        /// Processes a batch request.
        /// </summary>
        /// <param name="request">The batch request message.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the batch request.</param>
        /// <returns>
        /// A <see cref="Task"/> representing the response message for the batch request.
        /// </returns>
        public async override Task<HttpResponseMessage> ProcessBatchAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Runs before parsing, so a missing body or content type yields 400 and an unsupported
            // one 415 rather than a parse exception.
            ValidateRequest(request);

            IList<HttpRequestMessage> requests;
            try
            {
                requests = await ParseBatchRequestsAsync(request, cancellationToken);
            }
            catch (Exception ex)
            {
                log.Error("Batch Request: Unable to parse the request.", ex);
                throw;
            }

            try
            {
                var responses = await ExecuteRequestMessagesAsync(requests, cancellationToken);
                return await CreateResponseMessageAsync(responses, request, cancellationToken);
            }
            finally
            {
                // Sub-requests and their resources are tied to the outer request's lifetime
                // whether execution succeeds or throws.
                foreach (var subRequest in requests)
                {
                    request.RegisterForDispose(subRequest.GetResourcesForDisposal());
                    request.RegisterForDispose(subRequest);
                }
            }
        }

        /// <summary>
        /// Creates a response message from a list of responses.
        /// </summary>
        /// <param name="responses">The list of responses.</param>
        /// <param name="request">The corresponding batch request message.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation.</param>
        /// <remarks>Each response is added to a multipart/mixed batch response. The status of the
        /// batch response is OK, unless a response is Unauthorized or Forbidden, in which case that
        /// status is used.</remarks>
        /// <returns>A <see cref="Task"/> representing creation of the response message.</returns>
        public Task<HttpResponseMessage> CreateResponseMessageAsync(
            IList<HttpResponseMessage> responses,
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            if (responses == null)
            {
                throw new ArgumentNullException("responses");
            }

            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var batchContent = new MultipartContent(MultiPartContentSubtype);
            // OK unless a 401 or 403 is met; then that status is used and later responses are left
            // out of the body.
            HttpStatusCode? responseStatus = HttpStatusCode.OK;
            foreach (var response in responses)
            {
                // add the response to the batch.
                batchContent.Add(new HttpMessageContent(response));

                if (response.StatusCode != HttpStatusCode.Unauthorized &&
                    response.StatusCode != HttpStatusCode.Forbidden) continue;
                responseStatus = response.StatusCode;
                break;
            }

            var responseMessage = request.CreateResponse(responseStatus.Value);
            responseMessage.Content = batchContent;
            return Task.FromResult(responseMessage);
        }

        /// <summary>
        /// Executes the given requests in a sequential or parallel order depending on the given execution order.
        /// </summary>
        /// <param name="requests">The requests to execute.</param>
        /// <param name="cancellationToken">The cancellation token assigned for this task.</param>
        /// <returns>A list of <see cref="HttpResponseMessage"/> instances.</returns>
        public async Task<IList<HttpResponseMessage>> ExecuteRequestMessagesAsync(IEnumerable<HttpRequestMessage> requests, CancellationToken cancellationToken)
        {
            if (requests == null)
            {
                throw new ArgumentNullException("requests");
            }

            var responses = new List<HttpResponseMessage>();
            try
            {
                switch (ExecutionOrder)
                {
                    case BatchExecutionOrder.Sequential:
                        // Execute each request in the given order. Processing stops after
                        // the first response that is Unauthorized or Forbidden.
                        foreach (var request in requests)
                        {
                            // Appended to any Accept value the part already carries, so
                            // sub-replies can be produced as JSON.
                            request.Headers.Add("Accept", ApplicationSupportedContentType);
                            var response = await Invoker.SendAsync(request, cancellationToken);

                            // Anything outside 2xx and 3xx is logged with its body, else its
                            // reason phrase, else "Unknown Error"; the response is still returned.
                            if ((int) response.StatusCode < 200 || (int)response.StatusCode >= 400)
                            {
                                string errorMessage = "Unknown Error";

                                // response.Content can sometimes return a null
                                // response.ReasonPhrase has a value to return
                                if (response.Content != null)
                                {
                                    errorMessage = await response.Content.ReadAsStringAsync();
                                }
                                else if (response.ReasonPhrase != null)
                                {
                                    errorMessage = response.ReasonPhrase;
                                }

                                log.ErrorFormat("{0}: {1} {2} | {3}", response.StatusCode, response.RequestMessage?.Method, response.RequestMessage?.RequestUri, errorMessage);
                            }

                            responses.Add(response);

                            if (response.StatusCode != HttpStatusCode.Unauthorized &&
                                response.StatusCode != HttpStatusCode.Forbidden) continue;
                            
                            break;
                        }
                        break;
                    case BatchExecutionOrder.NonSequential:
                        // All requests start at once with no Accept header, no error logging and
                        // no early stop; Task.WhenAll keeps responses in request order.
                        responses.AddRange(await Task.WhenAll(requests.Select(request => Invoker.SendAsync(request, cancellationToken))));
                        break;
                }
                return responses;
            }
            catch
            {
                // Releases only the responses gathered before the failure, then rethrows.
                foreach (var response in responses)
                {
                    if (response != null)
                    {
                        response.Dispose();
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Parses the given multipart MIME formatted request into a list of requests.
        /// </summary>
        /// <param name="request">Selected Outer Request for source of headers and information</param>
        /// <param name="cancellationToken">The token assigned for this task.</param>
        /// <returns>Batch requests.</returns>
        public async Task<IList<HttpRequestMessage>> ParseBatchRequestsAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                log.Error("Batch Request: Request is null");
                throw new ArgumentNullException("request");
            }

            var requests = new List<HttpRequestMessage>();
            // Checks for cancellation before reading the body.
            cancellationToken.ThrowIfCancellationRequested();

            var multipart = await request.Content.ReadAsMultipartAsync(cancellationToken);
            foreach (var content in multipart.Contents)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var httpRequest = await content.ReadAsHttpRequestMessageAsync(cancellationToken);
                // Copies the outer request's properties so each sub-request is handled in the same
                // server context.
                httpRequest.CopyBatchRequestProperties(request);

                // A part with its own Authorization header keeps it. Otherwise the first outer
                // Authorization value is reused as a Bearer token: the text after its last space,
                // e.g. "Bearer abc123" gives "abc123"; with no space the whole value is used.
                if (httpRequest.Headers.Authorization == null)
                {
                    IEnumerable<string> authorizationValues;
                    string headers = request.Headers.TryGetValues("Authorization", out authorizationValues)
                        ? authorizationValues.FirstOrDefault()
                        : null;
                    if (headers != null)
                    {
                        var idx = headers.LastIndexOf(" ", StringComparison.OrdinalIgnoreCase) +1;
                        httpRequest.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                                "Bearer",
                                headers.Substring(idx));
                    }
                }
                requests.Add(httpRequest);
            }

            return requests;
        }

        /// <summary>
        /// Repeats the null check because it is also the first step of ProcessBatchAsync.
        /// </summary>
        private void ValidateRequest(HttpRequestMessage request)
        {
            if (request == null)
            {
                log.Error("Batch Request: Request was null");
                throw new ArgumentNullException("request");
            }

            if (request.Content == null)
            {
                log.Error("Batch Request: There is no content in the batch request");
                throw new HttpResponseException(request.CreateErrorResponse(HttpStatusCode.BadRequest, "There is no content in the batch request"));
            }

            var contentType = request.Content.Headers.ContentType;
            if (contentType == null)
            {
                log.Error("Batch Request: Missing content-type");
                throw new HttpResponseException(request.CreateErrorResponse(HttpStatusCode.BadRequest, "Missing content-type"));
            }

            if (!SupportedContentTypes.Contains(contentType.MediaType,
                    StringComparer.OrdinalIgnoreCase))
            {
                log.Error("Batch Request: Unsupported content-type");
                throw new HttpResponseException(request.CreateErrorResponse(HttpStatusCode.UnsupportedMediaType, "Unsupported content-type"));
            }
        }        
    }
}
