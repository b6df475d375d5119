using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.PickLists;

namespace act.web.api.models.Lists
{
    /// <summary>
    /// The pick list of a criteria column: its id, its name and the values it offers.
    /// </summary>
    public class DynamicListDropdown
    {
        public DynamicListDropdown(PickList pickList)
        {
            Id = pickList?.ID ?? Guid.Empty;
            Name = pickList?.Name;
            Items = pickList?.Items.Cast<PickListItem>().Select(i => i.Value?.ToString()).ToList() ?? new List<string>();
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public List<string> Items { get; set; }
    }
}
