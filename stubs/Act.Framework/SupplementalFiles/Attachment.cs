// Stand-in for the CRM engine's attachment: a file under the database's attachments folder and the record it is attached to.
using System;
using System.IO;

namespace Act.Framework.SupplementalFiles
{
    public partial class Attachment
    {
        internal Attachment(AttachmentMate mate, string fileName, string displayName)
        {
            Mate = mate;
            FileName = fileName;
            DisplayName = displayName;
        }

        internal AttachmentMate Mate { get; }

        /// <summary>The record that holds the attachment; empty until it is added to one.</summary>
        internal Guid OwnerID { get; set; }

        public string DisplayName { get; }

        /// <summary>The full path of the kept file.</summary>
        public string FileName { get; }

        public string FileExtension => Path.GetExtension(FileName);

        /// <summary>The size in KB, rounded up.</summary>
        public long FileSize => File.Exists(FileName) ? (new FileInfo(FileName).Length + 1023) / 1024 : 0;

        public string FileSizeDisplay => FileSize + "KB";
    }
}
