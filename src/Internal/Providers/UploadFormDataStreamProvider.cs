using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace act.web.api.Internal.Providers
{
    /// <summary>
    /// Writes each uploaded file part into the root folder under the name it was sent with. With
    /// unique names, "_" and a new id go before the extension ("report.pdf" is kept as
    /// "report_1a2b....pdf"), so uploads of the same name never meet.
    /// </summary>
    public class UploadFormDataStreamProvider : MultipartFormDataStreamProvider
    {
        readonly bool uniqueNames;

        public UploadFormDataStreamProvider(string rootPath, bool uniqueNames)
            : base(rootPath)
        {
            this.uniqueNames = uniqueNames;
        }

        public override string GetLocalFileName(HttpContentHeaders headers)
        {
            var sent = headers.ContentDisposition?.FileName ?? headers.ContentDisposition?.FileNameStar;
            if (string.IsNullOrWhiteSpace(sent))
            {
                return base.GetLocalFileName(headers);
            }

            var name = Path.GetFileName(sent.Trim('"').Replace('\\', '/'));
            return uniqueNames
                ? Path.GetFileNameWithoutExtension(name) + "_" + Guid.NewGuid().ToString("N") + Path.GetExtension(name)
                : name;
        }
    }
}
