using System.Collections.Generic;

namespace act.web.api.models.Lists
{
    /// <summary>
    /// A record type that dynamic list criteria can test: its label, its entity name and its columns.
    /// </summary>
    public class DynamicListMetadata
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public List<DynamicListMetadataFields> Fields { get; set; }
    }
}
