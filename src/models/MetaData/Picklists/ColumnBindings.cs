using System;
using Act.SDK.Mapping;

namespace act.web.api.models.MetaData.Picklists
{
    /// <summary>A field bound to a drop-down list, and how it uses the list.</summary>
    [MapHint]
    public class ColumnBindings
    {
        /// <summary>The model property name of the field.</summary>
        public string Name { get; set; }

        public string AliasName { get; set; }

        public string DisplayName { get; set; }

        public string RecordType { get; set; }

        public Guid PicklistId { get; set; }

        public bool IsLimitToList { get; set; }

        public bool IsMultiSelect { get; set; }

        public bool IsTypeAhead { get; set; }

        public bool ShowDescription { get; set; }
    }
}
