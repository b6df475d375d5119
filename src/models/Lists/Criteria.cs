namespace act.web.api.models.Lists
{
    /// <summary>
    /// One rule of a dynamic list: a table column, how it compares with Value, and how the rule
    /// joins the one before it.
    /// </summary>
    public class Criteria
    {
        public string Table { get; set; }

        public string Column { get; set; }

        public DomainEnum DataType { get; set; }

        public Act.Framework.Lookups.OperatorEnum Operator { get; set; }

        public object Value { get; set; }

        public Act.Framework.Lookups.LogicalOperator LogicalOperator { get; set; }
    }
}
