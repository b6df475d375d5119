using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using System;
using System.Collections.Generic;

namespace act.web.api.OData
{
  /// <summary>
  /// Flattens an OData filter tree into FilterParameters, with one QueryFilterParam for each
  /// property access reached.
  /// </summary>
  public class QueryNodeActVisitor<T> : QueryNodeVisitor<T> where T : class
  {
    /// <summary>
    /// Operators and constants collect in this pending parameter, which is stored only when a
    /// property node is visited.
    /// </summary>
    private QueryFilterParam filterParameter = new QueryFilterParam();

    public QueryNodeActVisitor()
    {
      this.FilterParameters = new List<QueryFilterParam>();
    }

    public List<QueryFilterParam> FilterParameters { get; set; }

    public override T Visit(AnyNode nodeIn)
    {
      AllNode nodeOut = new AllNode(nodeIn.RangeVariables, nodeIn.CurrentRangeVariable);

      if (nodeIn.Source != null)
      {
        nodeOut.Source = nodeIn.Source.Accept(this) as CollectionNode;
      }

      if (nodeIn.Body != null)
      {
        nodeOut.Body = nodeIn.Body.Accept(this) as SingleValueNode;
      }

      return nodeOut as T;
    }

    public override T Visit(BinaryOperatorNode nodeIn)
    {
      if (nodeIn.OperatorKind == BinaryOperatorKind.And || nodeIn.OperatorKind == BinaryOperatorKind.Or)
      {
        // And/Or goes on the pending parameter, so it ends up attached to the next property that
        // is visited.
        this.filterParameter.LogicalOperator = nodeIn.OperatorKind.ToString();
      }
      else
      {
        this.filterParameter.ComparisonOperator = nodeIn.OperatorKind.ToString();
      }

      // Right is visited before Left. For "Name eq 'x'", Value and ComparisonOperator are set
      // before the property node stores the parameter.
      nodeIn.Right.Accept(this);
      nodeIn.Left.Accept(this);

      return nodeIn as T;
    }

    public override T Visit(CollectionNavigationNode nodeIn)
    {
      if (nodeIn.Source != null)
      {
        return new CollectionNavigationNode(nodeIn.Source, nodeIn.NavigationProperty, (IEdmPathExpression)nodeIn.Source.Accept(this)) as T;
      }

      return nodeIn as T;
    }

    public override T Visit(ConstantNode nodeIn)
    {
      this.filterParameter.Value = nodeIn.LiteralText;
      return nodeIn as T;
    }

    public override T Visit(ResourceRangeVariableReferenceNode nodeIn)
    {
      this.CheckArgumentNull(nodeIn, "ResourceRangeVariableReferenceNode");
      return nodeIn.NavigationSource as T;
    }

    public override T Visit(SingleValuePropertyAccessNode nodeIn)
    {
      this.filterParameter.Name = nodeIn.Property.Name;
      this.FilterParameters.Add(this.filterParameter);
      // Start a fresh parameter so later operators and values don't overwrite the one just stored.
      this.filterParameter = new QueryFilterParam();

      return default(T);
    }

    private void CheckArgumentNull(QueryNode node, string name)
    {
      if (node == null)
      {
        throw new InvalidOperationException("Unexpected null " + name + " node.");
      }
    }
  }
}
