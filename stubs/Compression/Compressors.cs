// Small replacement of Microsoft.AspNet.WebApi.Extensions.Compression.Server, written for this project:
// the compressor contract and the gzip/deflate compressors over System.IO.Compression.
using System.IO;
using System.IO.Compression;
using System.Net.Http.Extensions.Compression.Core.Interfaces;

namespace System.Net.Http.Extensions.Compression.Core.Interfaces
{
    /// <summary>One content coding the server can apply to a response body.</summary>
    public interface ICompressor
    {
        /// <summary>The Content-Encoding token, e.g. "gzip".</summary>
        string EncodingType { get; }

        /// <summary>Wraps <paramref name="destination"/> in a stream that compresses what is written to it; the destination stays open.</summary>
        Stream CreateCompressionStream(Stream destination);
    }
}

namespace System.Net.Http.Extensions.Compression.Core.Compressors
{
    public class GZipCompressor : ICompressor
    {
        public string EncodingType => "gzip";

        public Stream CreateCompressionStream(Stream destination) =>
            new GZipStream(destination, CompressionMode.Compress, leaveOpen: true);
    }

    public class DeflateCompressor : ICompressor
    {
        public string EncodingType => "deflate";

        public Stream CreateCompressionStream(Stream destination) =>
            new DeflateStream(destination, CompressionMode.Compress, leaveOpen: true);
    }
}
