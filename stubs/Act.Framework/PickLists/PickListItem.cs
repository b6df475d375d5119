// Stand-in for the CRM engine's drop-down list item: a value and its description.
using System;

namespace Act.Framework.PickLists
{
    public partial class PickListItem
    {
        public PickListItem(object value, string description)
            : this(Guid.NewGuid(), value, description)
        {
        }

        internal PickListItem(Guid id, object value, string description)
        {
            ID = id;
            Value = value;
            Description = description;
        }

        public Guid ID { get; }

        public object Value { get; set; }

        public string Description { get; set; }
    }
}
