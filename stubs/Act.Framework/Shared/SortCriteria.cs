// Stand-in for the CRM engine's sort criteria: one field and a direction, applied by Store.Query.
using System.ComponentModel;

namespace Act.Shared.Collections
{
    public partial class SortCriteria
    {
        public SortCriteria(PropertyDescriptor field, ListSortDirection direction)
        {
            Field = field;
            Direction = direction;
        }

        /// <summary>The field to sort on; a null field leaves the order as it is.</summary>
        internal PropertyDescriptor Field { get; }

        internal ListSortDirection Direction { get; }

        /// <summary>The field to sort on, as the site reads it.</summary>
        public PropertyDescriptor Property => Field;

        /// <summary>The direction, as the site reads it.</summary>
        public ListSortDirection Order => Direction;
    }
}
