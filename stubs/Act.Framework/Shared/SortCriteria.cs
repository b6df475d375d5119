// Stand-in for the CRM engine's sort criteria: one field and a direction, applied by Store.Query.
using System.ComponentModel;

namespace Act.Shared.Collections
{
    public partial class SortCriteria
    {
        public SortCriteria(PropertyDescriptor field, ListSortDirection direction)
        {
            Property = field;
            Order = direction;
        }

        /// <summary>The field to sort on; a null field leaves the order as it is.</summary>
        public PropertyDescriptor Property { get; }

        public ListSortDirection Order { get; }
    }
}
