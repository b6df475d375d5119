/*
 * Holds a drop-down list's settings and items as plain, untracked properties.
 */
using System;
using System.Collections.Generic;
using Act.Framework.PickLists;
using Act.SDK.Mapping;

namespace act.web.api.models.MetaData.Picklists
{
    /// <summary>A drop-down list and its items.</summary>
    [MapHint]
    public class DropDownList
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public PickListType Type { get; set; }

        public bool IsEditable { get; set; }

        public bool IsAutoInsert { get; set; }

        /// <summary>
        /// Starts as an empty list, so a list without items reads as empty rather than null unless
        /// a body sends null.
        /// </summary>
        public List<DropDownPickListItem> Items { get; set; } = new List<DropDownPickListItem>();
    }
}
