using System;
using Act.Framework;
using Act.SDK.Mapping;

namespace act.web.api.models.Opportunities
{
    /// <summary>An opportunity as another record embeds it: its id and name.</summary>
    [MapHint("Opportunities", RecordType.Opportunity)]
    public class EmbeddedOpportunity
    {
        public Guid ID { get; set; }

        [FieldMap("NAME")]
        public string Name { get; set; }
    }
}
