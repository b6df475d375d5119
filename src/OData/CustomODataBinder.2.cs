using Act.Framework;
using Act.Framework.CustomEntities;
using Act.Shared.Collections;
using act.web.api.Models;
using AutoMapper.QueryableExtensions.Impl;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace act.web.api.OData
{
  /// <summary>
  /// Turns a parsed OData filter and orderby into the product's IFilterCriteria and SortCriteria,
  /// resolving property names against the given field descriptors.
  /// </summary>
  public static class CustomODataBinder
  {
    /// <summary>
    /// Returns null for a null node or any kind not listed here, and that null flows up into the
    /// enclosing comparison or clause.
    /// </summary>
    internal static IFilterCriteria Bind(QueryNode queryNode, IEnumerable<CustomEntityFieldDescriptor> descriptors)
    {
      if (queryNode != null)
      {
        switch (queryNode.Kind)
        {
          case QueryNodeKind.BinaryOperator:
            return CustomODataBinder.BindBinaryOperator(queryNode as BinaryOperatorNode, descriptors);

          case QueryNodeKind.Constant:
            ConstantNode constantNode = queryNode as ConstantNode;
            if (constantNode == null)
            {
              return null;
            }

            return new ConstantFilterCriteria()
            {
              Value = constantNode.Value
            };

          case QueryNodeKind.SingleValueFunctionCall:
            return CustomODataBinder.BindFunctionCall(queryNode as SingleValueFunctionCallNode, descriptors);

          case QueryNodeKind.SingleValuePropertyAccess:
            SingleValuePropertyAccessNode singleValuePropertyNode = queryNode as SingleValuePropertyAccessNode;

            return new PropertyFilterCriteria()
            {
              Value = CustomODataBinder.GetProperty(singleValuePropertyNode, descriptors).Property,
            };
        }
      }

      return null;
    }

    private static IFilterCriteria BindBinaryOperator(BinaryOperatorNode binaryOperatorNode, IEnumerable<CustomEntityFieldDescriptor> descriptors)
    {
      // Both operands are bound before the operator is checked, so the operands of an unsupported
      // operator are still walked.
      var left = CustomODataBinder.Bind(binaryOperatorNode.Left, descriptors);
      var right = CustomODataBinder.Bind(binaryOperatorNode.Right, descriptors);

      switch (binaryOperatorNode.OperatorKind)
      {
        case BinaryOperatorKind.And:
        case BinaryOperatorKind.Or:
          return CustomODataBinder.BindBinaryOperatorCombination(left, right, binaryOperatorNode.OperatorKind);

        case BinaryOperatorKind.Equal:
        case BinaryOperatorKind.NotEqual:
        case BinaryOperatorKind.GreaterThan:
        case BinaryOperatorKind.GreaterThanOrEqual:
        case BinaryOperatorKind.LessThan:
        case BinaryOperatorKind.LessThanOrEqual:
          return CustomODataBinder.BindBinaryOperatorComparison(left, right, binaryOperatorNode.OperatorKind);
      }

      // Any operator outside And/Or and the six comparisons, such as arithmetic, yields null.
      return null;
    }

    private static IFilterCriteria BindBinaryOperatorCombination(IFilterCriteria leftNode, IFilterCriteria rightNode, BinaryOperatorKind operation)
    {
      // Always a two-element clause; a null operand from an unsupported subtree is passed into it
      // as it is.
      return new FilterClause(new IFilterCriteria[] { leftNode, rightNode }, ((operation == BinaryOperatorKind.Or) ? FilterClause.LogicalConnector.Or : FilterClause.LogicalConnector.And));
    }

    private static IFilterCriteria BindBinaryOperatorComparison(IFilterCriteria leftNode, IFilterCriteria rightNode, BinaryOperatorKind operation)
    {
      // The accepted pairings are property/property, property/constant, constant/constant and
      // constant/property; any other pairing, including a null side, returns null.
      if (leftNode is PropertyFilterCriteria)
      {
        var property = (PropertyFilterCriteria)leftNode;

        if (rightNode is PropertyFilterCriteria)
        {
          var value = (PropertyFilterCriteria)rightNode;

          return new ComparisonFilterCriteria(property.Value, CustomODataBinder.GetOperation(operation), value.Value);
        }
        else if (rightNode is ConstantFilterCriteria)
        {
          var constant = (ConstantFilterCriteria)(rightNode as ConstantFilterCriteria);
          // Converted to server-local time, so a 12:00 UTC literal becomes 14:00 on a server at
          // UTC+2.
          if (constant.Value is DateTimeOffset) // convert since the filter returned the wrong type
          {
            return new ComparisonFilterCriteria(property.Value, CustomODataBinder.GetOperation(operation), ((DateTimeOffset)constant.Value).LocalDateTime);
          }

          if (constant.Value is DateTime) // convert since the filter returned the wrong type
          {
            return new ComparisonFilterCriteria(property.Value, CustomODataBinder.GetOperation(operation), (DateTime)constant.Value);
          }

          return new ComparisonFilterCriteria(property.Value, CustomODataBinder.GetOperation(operation), constant.Value);
        }
      }
      else if (leftNode is ConstantFilterCriteria)
      {
        var constant = (ConstantFilterCriteria)leftNode;

        if (rightNode is ConstantFilterCriteria)
        {
          var value = (ConstantFilterCriteria)rightNode;

          return new ComparisonFilterCriteria(constant.Value, CustomODataBinder.GetOperation(operation), value.Value);
        }
        else if (rightNode is PropertyFilterCriteria)
        {
          var property = (PropertyFilterCriteria)rightNode;

          return new ComparisonFilterCriteria(constant.Value, CustomODataBinder.GetOperation(operation), property.Value);
        }
      }

      return null;
    }

    private static IFilterCriteria BindFunctionCall(SingleValueFunctionCallNode singleValueFunctionCallNode, IEnumerable<CustomEntityFieldDescriptor> descriptors)
    {
      // Only these three names are bound; any other function returns null.
      switch (singleValueFunctionCallNode.Name)
      {
        case "contains":
        case "startswith":
        case "endswith":
          // Needs exactly two arguments, a property first and a constant second; any other shape
          // returns null.
          QueryNode[] queryNodes = singleValueFunctionCallNode.Parameters.ToArray();
          if (queryNodes.Length == 2)
          {
            var property = CustomODataBinder.Bind(queryNodes[0], descriptors) as PropertyFilterCriteria;
            var constant = CustomODataBinder.Bind(queryNodes[1], descriptors) as ConstantFilterCriteria;

            if (property != null && constant != null)
            {
              string value = Convert.ToString(constant.Value);
              // This builds a Like pattern: for the text ab, contains gives %ab%, startswith gives
              // ab% and endswith gives %ab.
              if (singleValueFunctionCallNode.Name != "startswith")
              {
                value = "%" + value;
              }

              if (singleValueFunctionCallNode.Name != "endswith")
              {
                value += "%";
              }

              // A non-string constant returns null even though the pattern was built.
              if (constant.Value is string)
              {
                return new ComparisonFilterCriteria(property.Value, ComparisonFilterCriteria.Operation.Like, value);
              }
            }
          }

          break;
      }

      return null;
    }

    /// <summary>
    /// Returns null when there is no orderby; otherwise one SortCriteria per clause, in ThenBy
    /// order.
    /// </summary>
    internal static SortCriteria[] BindOrderBy(OrderByClause orderByClause, IEnumerable<CustomEntityFieldDescriptor> descriptors)
    {
      if (orderByClause == null)
      {
        return null;
      }

      List<SortCriteria> sortCriterias = new List<SortCriteria>();

      for (; orderByClause != null; orderByClause = orderByClause.ThenBy)
      {
        // Only plain property sorts are allowed; a sort on an expression such as length(Name)
        // throws ODataException.
        if (orderByClause.Expression is SingleValuePropertyAccessNode == false)
        {
          throw new ODataException("Unable to sort on this column.");
        }

        SingleValuePropertyAccessNode singleValuePropertyNode = (SingleValuePropertyAccessNode)orderByClause.Expression;

        // Matching is a case-sensitive comparison against DisplayName after the name is mapped;
        // with no match, a null descriptor goes into the SortCriteria.
        CustomEntityFieldDescriptor descriptor = descriptors
          .FirstOrDefault(d => d.DisplayName.Equals(CustomODataBinder.GetDefaultFieldNames(singleValuePropertyNode.Property.Name)));

        // Any direction other than Ascending sorts descending.
        ListSortDirection direction = orderByClause.Direction == OrderByDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;

        sortCriterias.Add(new SortCriteria(descriptor, direction));
      }

      return sortCriterias.ToArray();
    }

    private static ComparisonFilterCriteria.Operation GetOperation(BinaryOperatorKind kind)
    {
      switch (kind)
      {
        case BinaryOperatorKind.Equal:
          return ComparisonFilterCriteria.Operation.Equal;

        case BinaryOperatorKind.NotEqual:
          return ComparisonFilterCriteria.Operation.NotEqual;

        case BinaryOperatorKind.GreaterThanOrEqual:
          return ComparisonFilterCriteria.Operation.GreaterThanOrEqual;

        case BinaryOperatorKind.GreaterThan:
          return ComparisonFilterCriteria.Operation.GreaterThan;

        case BinaryOperatorKind.LessThanOrEqual:
          return ComparisonFilterCriteria.Operation.LessThanOrEqual;

        case BinaryOperatorKind.LessThan:
          return ComparisonFilterCriteria.Operation.LessThan;
      }

      // Reached only for operators outside the six comparisons, which BindBinaryOperator never
      // passes in.
      throw new NotImplementedException("Operator not implemented");
    }
    private static ActCustomPropertyDescriptor GetProperty(SingleValuePropertyAccessNode singleValuePropertyAccessNode, IEnumerable<CustomEntityFieldDescriptor> descriptors)
    {
      if (singleValuePropertyAccessNode == null)
      {
        return null;
      }

      // Maps the OData name to a field display name, for example "Created" becomes "Create Date".
      string propertyName = GetDefaultFieldNames(singleValuePropertyAccessNode.Property.Name);

      CustomEntityFieldDescriptor descriptor = descriptors.FirstOrDefault(d => d.DisplayName.Equals(propertyName));

      // The descriptor is null when no display name matches; the property is still built from the
      // mapped name.
      return new ActCustomPropertyDescriptor(propertyName, descriptor);
    }

    private static string GetDefaultFieldNames(string name)
    {
      switch (name)
      {
        case "Created":
          return "Create Date";

        case "Edited":
          return "Edit Date";

        case "EditedBy":
          return "Last Edited By";

        case "RecordOwner":
          return "Record Creator";

        case "RecordManager":
          return "Record Manager";
      }

      // Names not listed above pass through unchanged as display names.
      return name;
    }

    public class ConstantFilterCriteria : IFilterCriteria
    {
      public object Value { get; set; }

      public string GetClause()
      {
        return this.Value.ToString();
      }
    }

    public class PropertyFilterCriteria : IFilterCriteria
    {
      public PropertyDescriptor Value { get; set; }

      public string GetClause()
      {
        return this.Value.Name;
      }
    }
  }
}
