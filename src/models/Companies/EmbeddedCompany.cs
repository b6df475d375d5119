using System;
using Act.Framework;
using Act.SDK.Mapping;

namespace act.web.api.models.Companies
{
    /// <summary>A company as another record embeds it: its id and name.</summary>
    [MapHint("Companies", RecordType.Company)]
    public class EmbeddedCompany
    {
        public Guid ID { get; set; }

        [FieldMap("NAME")]
        public string Name { get; set; }
    }
}
