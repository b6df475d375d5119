using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace act.web.api.OData
{
  public class ODataErrorResult : IHttpActionResult
  {
    public ODataErrorResult()
    {
    }

    public ODataErrorResult(HttpRequestMessage request)
    {
      this.Request = request;
    }

    public string Content { get; set; }

    /// <summary>
    /// Always answers 400 Bad Request. Content must be set first, because StringContent throws
    /// ArgumentNullException on null.
    /// </summary>
    public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
    {
      return Task.FromResult(new HttpResponseMessage(HttpStatusCode.BadRequest)
      {
        Content = new StringContent(this.Content),
        ReasonPhrase = this.ReasonPhrase,
        RequestMessage = this.Request,
      });
    }

    public string ReasonPhrase { get; set; }

    public HttpRequestMessage Request { get; set; }
  }
}
