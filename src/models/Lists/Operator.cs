using Act.Framework.Lookups;

namespace act.web.api.models.Lists
{
    /// <summary>
    /// The operators that dynamic list criteria may use on one kind of column.
    /// </summary>
    public class Operator
    {
        public DomainEnum DataType { get; set; }

        public OperatorEnum[] Operators { get; set; }
    }
}
