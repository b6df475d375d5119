namespace act.web.api.OData
{
  /// <summary>
  /// One flattened filter term: the operators hold BinaryOperatorKind names such as "Equal" or
  /// "And", and Value holds the literal text.
  /// </summary>
  public class QueryFilterParam
  {
    public string ComparisonOperator { get; set; }

    public string Value { get; set; }

    public string Name { get; set; }

    public string LogicalOperator { get; set; }
  }
}
