using System.Collections.Generic;
using Act.Framework.PickLists;

namespace act.web.api.models.MetaData.Picklists
{
    /// <summary>The definition of a drop-down list to create, with its first items.</summary>
    public class CreateDropDownList
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public PickListType Type { get; set; }

        public bool IsEditable { get; set; }

        public bool IsAutoInsert { get; set; }

        public List<DropDownPickListItem> Items { get; set; }
    }
}
