namespace act.web.api.Internal.Providers
{
    /// <summary>
    /// Writes each uploaded file part into the root folder under the very name it was sent with,
    /// replacing a file of that name.
    /// </summary>
    public class FileUploadDataStreamProvider : UploadFormDataStreamProvider
    {
        public FileUploadDataStreamProvider(string rootPath)
            : base(rootPath, false)
        {
        }
    }
}
