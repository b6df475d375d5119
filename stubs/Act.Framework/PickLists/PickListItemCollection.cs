// Stand-in for the CRM engine's items of a drop-down list, in their order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Act.Framework.PickLists
{
    public partial class PickListItemCollection : IEnumerable
    {
        readonly List<PickListItem> items = new List<PickListItem>();

        public int Count => items.Count;

        public PickListItem this[int index] => items[index];

        /// <summary>The item with this value, or null.</summary>
        public PickListItem this[string value] => items.FirstOrDefault(i => string.Equals(i.Value?.ToString(), value, StringComparison.Ordinal));

        public void Add(PickListItem item) => items.Add(item);

        public void Remove(PickListItem item) => items.Remove(item);

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}
