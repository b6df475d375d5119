// Stand-in for the CRM engine's attributes of a field, by kind; a kind the field lacks reads null.
using System.Collections.Generic;

namespace Act.Framework.Database
{
    public partial class FieldAttributeCollection
    {
        internal readonly Dictionary<FieldProperty, object> Values;

        internal FieldAttributeCollection(IDictionary<FieldProperty, object> values)
        {
            Values = new Dictionary<FieldProperty, object>(values ?? new Dictionary<FieldProperty, object>());
        }

        public object this[FieldProperty property]
        {
            get => Values.TryGetValue(property, out var value) ? value : null;
            set => Values[property] = value;
        }

        public bool Contains(FieldProperty property) => Values.ContainsKey(property);
    }
}
