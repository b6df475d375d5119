/*
 * Holds one item of a drop-down list: its id, the value shown and its description.
 */
using System;
using Act.SDK.Mapping;

namespace act.web.api.models.MetaData.Picklists
{
    /// <summary>An item of a drop-down list.</summary>
    [MapHint]
    public class DropDownPickListItem
    {
        public Guid Id { get; set; }

        public string Value { get; set; }

        public string Description { get; set; }
    }
}
