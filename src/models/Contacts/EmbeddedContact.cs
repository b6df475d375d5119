using System;
using Act.Framework;
using Act.SDK.Mapping;

namespace act.web.api.models.Contacts
{
    /// <summary>A contact as another record embeds it: its id and name.</summary>
    [MapHint("Contacts", RecordType.Contact)]
    public class EmbeddedContact
    {
        public Guid ID { get; set; }

        [FieldMap("FULLNAME")]
        public string FullName { get; set; }
    }
}
