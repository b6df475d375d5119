using System;
using Act.Framework;
using Act.SDK.Mapping;

namespace act.web.api.models.Groups
{
    /// <summary>A group as another record embeds it: its id and name.</summary>
    [MapHint("Groups", RecordType.Group)]
    public class EmbeddedGroup
    {
        public Guid ID { get; set; }

        [FieldMap("NAME")]
        public string Name { get; set; }
    }
}
