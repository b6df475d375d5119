namespace act.web.api.models.Attachments
{
    /// <summary>
    /// A file attached to a record: the name it is shown by, where it is stored, and its size in
    /// KB. TempPath is where an upload waits before it is added.
    /// </summary>
    [Act.SDK.Mapping.MapHint]
    public class Attachment
    {
        public string DisplayName { get; set; }

        public string FileName { get; set; }

        public string FileExtension { get; set; }

        public long FileSize { get; set; }

        public string FileSizeDisplay { get; set; }

        public string TempPath { get; set; }
    }
}
