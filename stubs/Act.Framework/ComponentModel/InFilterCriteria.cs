// Stand-in for the CRM engine's In criteria: a field matched against a list of values.
using System.ComponentModel;
using System.Linq;
using Act.Framework.Store;

namespace Act.Framework.ComponentModel
{
    /// <summary>Matches records whose field equals one of the values.</summary>
    public partial class InFilterCriteria : IFilterCriteria, IRowCriteria
    {
        readonly PropertyDescriptor field;
        readonly object[] values;

        public InFilterCriteria(PropertyDescriptor field, object[] values)
        {
            this.field = field;
            this.values = values ?? new object[0];
        }

        public string GetClause()
            => Query.ColumnOf(field) + " IN (" + string.Join(",", values.Select(Query.Literal)) + ")";

        bool IRowCriteria.Matches(Row row)
        {
            var value = row[Query.ColumnOf(field)];
            return values.Any(v => Query.AreEqual(value, v));
        }
    }
}
