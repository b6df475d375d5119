// Small replacement of Microsoft.AspNet.WebApi.Extensions.Compression.Server, written for this project:
// a message handler that compresses responses above a size threshold for clients that accept it.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Extensions.Compression.Core.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.AspNet.WebApi.Extensions.Compression.Server
{
    /// <summary>
    /// Lets the inner handler answer, then replaces a response body longer than the threshold by
    /// its compressed form, using the first encoding of the request's Accept-Encoding (highest
    /// quality first, request order among equals) that one of the compressors offers.
    /// </summary>
    public class ServerCompressionHandler : DelegatingHandler
    {
        private const int DefaultThreshold = 860;

        private readonly int threshold;
        private readonly ICompressor[] compressors;

        public ServerCompressionHandler(params ICompressor[] compressors)
            : this(DefaultThreshold, compressors)
        {
        }

        public ServerCompressionHandler(int contentSizeThreshold, params ICompressor[] compressors)
        {
            threshold = contentSizeThreshold;
            this.compressors = compressors ?? new ICompressor[0];
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            var content = response?.Content;
            if (content == null || content.Headers.ContentEncoding.Count > 0)
                return response;

            var compressor = ChooseCompressor(request);
            if (compressor == null)
                return response;

            // Buffers the body; the original content stays readable afterwards.
            var body = await content.ReadAsByteArrayAsync().ConfigureAwait(false);
            if (body.Length <= threshold)
                return response;

            byte[] compressed;
            using (var output = new MemoryStream())
            {
                using (var zip = compressor.CreateCompressionStream(output))
                    await zip.WriteAsync(body, 0, body.Length, cancellationToken).ConfigureAwait(false);
                compressed = output.ToArray();
            }

            var replacement = new ByteArrayContent(compressed);
            foreach (var header in content.Headers)
            {
                if (!string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(header.Key, "Content-MD5", StringComparison.OrdinalIgnoreCase))
                    replacement.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            replacement.Headers.ContentEncoding.Add(compressor.EncodingType);

            response.Content = replacement;
            content.Dispose();
            if (!response.Headers.Vary.Contains("Accept-Encoding"))
                response.Headers.Vary.Add("Accept-Encoding");
            return response;
        }

        private ICompressor ChooseCompressor(HttpRequestMessage request)
        {
            var all = request.Headers.AcceptEncoding
                .Select((value, index) => new { value.Value, Quality = value.Quality ?? 1.0, index })
                .ToList();
            var refused = all.Where(e => e.Quality <= 0).Select(e => e.Value).ToList();
            var accepted = all
                .Where(e => e.Quality > 0)
                .OrderByDescending(e => e.Quality)
                .ThenBy(e => e.index);

            foreach (var encoding in accepted)
            {
                if (encoding.Value == "*")
                    return compressors.FirstOrDefault(c => !refused.Contains(c.EncodingType, StringComparer.OrdinalIgnoreCase));
                var match = compressors.FirstOrDefault(c => string.Equals(c.EncodingType, encoding.Value, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                    return match;
            }
            return null;
        }
    }
}
