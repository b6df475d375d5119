namespace act.web.api.OData
{
    /// <summary>
    /// Query filter parameters class containing properties: ComparisonOperator, Name, Value, LogicalOperator.
    /// </summary>
    public class QueryFilterParam
    {
        /// <summary>
        /// Gets or sets the comparison operator.
        /// </summary>
        public string ComparisonOperator { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the logical operator.
        /// </summary>
        public string LogicalOperator { get; set; }
    }
}
