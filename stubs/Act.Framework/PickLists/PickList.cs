// Stand-in for the CRM engine's drop-down list: a copy of a stored list that UpdatePickList writes back.
using System;

namespace Act.Framework.PickLists
{
    public partial class PickList
    {
        internal PickList(Guid id, PickListType type, string name)
        {
            ID = id;
            Type = type;
            Name = name;
        }

        public Guid ID { get; }

        public string Name { get; set; }

        public string Description { get; set; }

        public PickListType Type { get; set; }

        public bool IsEditable { get; set; }

        public bool IsAutoInsert { get; set; }

        /// <summary>The name-parser list this is, if any.</summary>
        internal NameParserType? NameParser { get; set; }

        public PickListItemCollection Items { get; } = new PickListItemCollection();
    }
}
