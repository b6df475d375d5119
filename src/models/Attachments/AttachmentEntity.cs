using System;

namespace act.web.api.models.Attachments
{
    /// <summary>The attachment of a record, with the id of the record that owns it.</summary>
    public class AttachmentEntity
    {
        public Guid Id { get; set; }

        public Attachment Attachment { get; set; }
    }
}
