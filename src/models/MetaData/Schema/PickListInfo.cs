using System;
using Act.SDK.Mapping;

namespace act.web.api.models.MetaData.Schema
{
    /// <summary>The drop-down list bound to a field, and how the field uses it.</summary>
    [MapHint]
    public class PickListInfo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsLimitToList { get; set; }

        public bool IsMultiSelect { get; set; }

        public bool IsTypeAhead { get; set; }

        public bool ShowDescription { get; set; }
    }
}
