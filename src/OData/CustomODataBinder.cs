/*
 * Turns an OData filter tree into the record store's filter criteria and an orderby chain into
 * sort criteria. Bind dispatches on node kind and calls itself for child nodes. Binary operators
 * bind both operands first and then combine them, into a FilterClause for and/or or a
 * ComparisonFilterCriteria for comparisons. Property references are resolved to field descriptors
 * through GetProperty, which renames a few standard fields with GetDefaultFieldNames. Most
 * unsupported shapes produce null instead of an error. Non-property sort expressions throw
 * ODataException, and GetOperation throws NotImplementedException for operators outside its list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Act.Framework;
using Act.Framework.CustomEntities;
using Act.Framework.MutableEntities;
using Act.SDK.Mapping;
using Act.Shared.Collections;
using FilterClause = Act.Framework.FilterClause;
using act.web.api.Models;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;

namespace act.web.api.OData
{
    /// <summary>
    /// OData binder implementation for portal OData implementation.
    /// </summary>
    public static class CustomODataBinder
    {
        /// <summary>
        /// Bind the expression tree into an IFilterCriteria object.
        /// </summary>
        /// <param name="queryNode">Node to start binding.</param>
        /// <param name="descriptors">Collection of publicly accessible fields.</param>
        /// <param name="parentDescriptors">Collection of publicly accessible fields.</param>
        /// <returns>Filter criteria object.</returns>
        internal static IFilterCriteria Bind(
            QueryNode queryNode,
            IEnumerable<CustomEntityFieldDescriptor> descriptors,
            Dictionary<string, MutableEntityFieldDescriptor> parentDescriptors = null
        )
        {
            // Null input and any node kind not listed below, such as a conversion node, yield
            // null.
            if (queryNode != null)
            {
                switch (queryNode.Kind)
                {
                    case QueryNodeKind.BinaryOperator:
                        return BindBinaryOperator(queryNode as BinaryOperatorNode, descriptors, parentDescriptors);

                    case QueryNodeKind.Constant:
                        var constantNode = queryNode as ConstantNode;
                        if (constantNode == null)
                        {
                            return null;
                        }
                        
                        // Uses the parsed typed value, so dates arrive as DateTimeOffset or
                        // DateTime for the conversions in BindBinaryOperatorComparison.
                        return new ConstantFilterCriteria
                        {
                            Value = constantNode.Value
                        };

                    case QueryNodeKind.SingleValueFunctionCall:
                        return BindFunctionCall(queryNode as SingleValueFunctionCallNode, descriptors, parentDescriptors);

                    case QueryNodeKind.SingleValuePropertyAccess:
                        var propertyNode = queryNode as SingleValuePropertyAccessNode;
                        
                        // The property reference becomes a criteria that wraps the Property of the
                        // descriptor resolved by GetProperty.
                        return new PropertyFilterCriteria
                        {
                            Value = GetProperty(propertyNode, descriptors, parentDescriptors).Property
                        };

                    // Only the lambda body is bound, against the same descriptors. For example,
                    // "Items/any(i: i/Name eq 'x')" becomes the comparison on Name alone, and the
                    // collection path is not part of the result.
                    case QueryNodeKind.Any:
                        var anyNode = queryNode as AnyNode;
                        var node = anyNode?.Body as BinaryOperatorNode;
                        return node == null ? null : BindBinaryOperator(node, descriptors, parentDescriptors);
                }
            }

            return null;
        }

        /// <summary>
        /// Bind a binary operator node.
        /// </summary>
        /// <param name="binaryOperatorNode">Binary operator node to bind.</param>
        /// <param name="descriptors">Collection of publicly accessible fields.</param>
        /// <param name="parentDescriptors">Collection of publicly accessible fields.</param>
        /// <returns>Bound filter.</returns>
        private static IFilterCriteria BindBinaryOperator(
            BinaryOperatorNode binaryOperatorNode,
            IEnumerable<CustomEntityFieldDescriptor> descriptors,
            Dictionary<string, MutableEntityFieldDescriptor> parentDescriptors = null
        )
        {
            // Both operands are bound before the operator is examined, so a child that returns
            // null reaches the combination or comparison step as null.
            IFilterCriteria left = Bind(binaryOperatorNode.Left, descriptors, parentDescriptors);
            IFilterCriteria right = Bind(binaryOperatorNode.Right, descriptors, parentDescriptors);

            switch (binaryOperatorNode.OperatorKind)
            {
                case BinaryOperatorKind.And:
                case BinaryOperatorKind.Or:
                    return BindBinaryOperatorCombination(left, right, binaryOperatorNode.OperatorKind);
                case BinaryOperatorKind.Equal:
                case BinaryOperatorKind.NotEqual:
                case BinaryOperatorKind.GreaterThan:
                case BinaryOperatorKind.LessThan:
                case BinaryOperatorKind.GreaterThanOrEqual:
                case BinaryOperatorKind.LessThanOrEqual:
                    return BindBinaryOperatorComparison(left, right, binaryOperatorNode.OperatorKind);
                // Operators outside and/or and the six comparisons, such as arithmetic, produce
                // null.
                default:
                    return null;
            }
        }

        /// <summary>
        ///  Bind a binary operator combination node.
        /// </summary>
        /// <param name="leftNode">Left mapped node.</param>
        /// <param name="rightNode">Right mapped node.</param>
        /// <param name="operation">Binary operator kind.</param>
        /// <returns>Bound filter.</returns>
        private static IFilterCriteria BindBinaryOperatorCombination(IFilterCriteria leftNode, IFilterCriteria rightNode, BinaryOperatorKind operation)
        {
            // Each clause holds exactly two criteria. Since the parser nests chains, "a and b and
            // c" becomes a clause of (a and b) joined with c.
            return new FilterClause(
                new IFilterCriteria[] { leftNode, rightNode },
                (operation == BinaryOperatorKind.And) ? FilterClause.LogicalConnector.And : FilterClause.LogicalConnector.Or
            );
        }

        /// <summary>
        /// Bind a binary operator comparison node.
        /// </summary>
        /// <param name="leftNode">Left mapped node.</param>
        /// <param name="rightNode">Right mapped node.</param>
        /// <param name="operation">Binary operator kind.</param>
        /// <returns>Bound filter.</returns>
        private static IFilterCriteria BindBinaryOperatorComparison(IFilterCriteria leftNode, IFilterCriteria rightNode, BinaryOperatorKind operation)
        {
            if (leftNode is PropertyFilterCriteria) {
                var property = (PropertyFilterCriteria)leftNode;

                if (rightNode is PropertyFilterCriteria)
                {
                    return new ComparisonFilterCriteria(
                        property.Value,
                        GetOperation(operation),
                        ((PropertyFilterCriteria)rightNode).Value
                    );
                }
                else if (rightNode is ConstantFilterCriteria)
                {
                    var constant = rightNode as ConstantFilterCriteria;

                    // A DateTimeOffset is converted to the server's local clock time and loses its
                    // offset before comparison.
                    if (constant.Value is DateTimeOffset)
                    {
                        return new ComparisonFilterCriteria(
                            property.Value,
                            GetOperation(operation),
                            ((DateTimeOffset)constant.Value).LocalDateTime
                        );
                    }
                    else if (constant.Value is DateTime)
                    {
                        return new ComparisonFilterCriteria(
                            property.Value,
                            GetOperation(operation),
                            (DateTime)constant.Value
                        );
                    } else if (property.Value != null)
                    {
                        return new ComparisonFilterCriteria(
                            property.Value,
                            GetOperation(operation),
                            constant.Value
                        );
                    }
                }
            } 
            else if (leftNode is ConstantFilterCriteria) {
                // Operand order is kept and the operator is not flipped, so "5 lt Age" becomes (5,
                // LessThan, Age). Dates on this side are passed without the local-time conversion.
                var constant = (ConstantFilterCriteria)leftNode;

                if (rightNode is ConstantFilterCriteria)
                {
                    return new ComparisonFilterCriteria(
                        constant.Value,
                        GetOperation(operation),
                        ((ConstantFilterCriteria)rightNode).Value
                    );
                } else if (rightNode is PropertyFilterCriteria)
                {
                    return new ComparisonFilterCriteria(
                        constant.Value,
                        GetOperation(operation),
                        ((PropertyFilterCriteria)rightNode).Value
                    );
                }
            }

            // Any other pairing, such as a null child or a function-call result on either side,
            // yields null.
            return null;
        }

        /// <summary>
        /// Bind a function call node.
        /// </summary>
        /// <param name="singleValueFunctionCallNode">Function Call node.</param>
        /// <param name="descriptors">Collection of publicly accessible fields.</param>
        /// <param name="parentDescriptors">Collection of publicly accessible fields.</param>
        /// <returns>Filter criteria</returns>
        private static IFilterCriteria BindFunctionCall(
            SingleValueFunctionCallNode singleValueFunctionCallNode,
            IEnumerable<CustomEntityFieldDescriptor> descriptors,
            Dictionary<string, MutableEntityFieldDescriptor> parentDescriptors = null
        )
        {
            var functionName = singleValueFunctionCallNode.Name;
            // Names are matched case-sensitively against the lowercase forms.
            if (
                functionName == "contains"
                || functionName == "startswith"
                || functionName == "endswith"
            ) {
                var parameters = singleValueFunctionCallNode.Parameters.ToArray();
                
                if (parameters.Length == 2)
                {
                    // The first argument must bind to a property and the second to a constant; any
                    // other shape returns null.
                    var binaryLeftNode = Bind(parameters[0], descriptors, parentDescriptors) as PropertyFilterCriteria;
                    var binaryRightNode = Bind(parameters[1], descriptors, parentDescriptors) as ConstantFilterCriteria;

                    if (binaryLeftNode != null && binaryRightNode != null)
                    {
                        // Builds a LIKE pattern by adding wildcards: contains(Name,'ab') gives
                        // "%ab%", startswith gives "ab%", endswith gives "%ab".
                        string valueTest = Convert.ToString(binaryRightNode.Value);
                        if (singleValueFunctionCallNode.Name != "startswith")
                            valueTest = "%" + valueTest;
                        if (singleValueFunctionCallNode.Name != "endswith")
                            valueTest += "%";
                        
                        // Only string constants produce a Like comparison; a numeric argument
                        // yields null even though a pattern was built.
                        if (binaryRightNode.Value is string)
                            return new ComparisonFilterCriteria(
                                binaryLeftNode.Value,
                                ComparisonFilterCriteria.Operation.Like,
                                valueTest
                            );
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Create a sort criteria object.
        /// </summary>
        /// <param name="orderByClause">Order by clause.</param>
        /// <param name="descriptors">Collection of publicly accessible fields.</param>
        /// <returns>Sort criteria object.</returns>
        internal static SortCriteria[] BindOrderBy(OrderByClause orderByClause, IEnumerable<CustomEntityFieldDescriptor> descriptors)
        {
            // A missing clause returns null, not an empty array.
            if (orderByClause == null)
            {
                return null;
            }

            var sortCriteria = new List<SortCriteria>();

            // Follows the ThenBy chain, so the criteria keep the order in which the keys appear in
            // the orderby option.
            for (; orderByClause != null; orderByClause = orderByClause.ThenBy)
            {
                // Only direct property references can be sorted on; expressions such as function
                // calls reject the whole request.
                if (!(orderByClause.Expression is SingleValuePropertyAccessNode))
                {
                    throw new ODataException("Unable to sort on this column.");
                }

                var node = (SingleValuePropertyAccessNode)orderByClause.Expression;
                // Matching is exact on DisplayName after renaming, so "Created" looks for "Create
                // Date". This differs from GetProperty, which matches on alias case-insensitively.
                // When nothing matches, a null field is passed to SortCriteria.
                var field = descriptors.FirstOrDefault(d => d.DisplayName.Equals(GetDefaultFieldNames(node.Property.Name)));
                // Any direction other than Ascending becomes Descending.
                var direction = orderByClause.Direction == OrderByDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;

                sortCriteria.Add(new SortCriteria(field, direction));
            }

            return sortCriteria.ToArray();
        }

        /// <summary>
        /// Maps a binary operator into a comparison operator.
        /// </summary>
        /// <param name="kind">Binary operator kind.</param>
        /// <returns>Comparison operator.</returns>
        private static ComparisonFilterCriteria.Operation GetOperation(BinaryOperatorKind kind)
        {
            // Covers exactly the six kinds that BindBinaryOperator routes here; any other kind
            // throws NotImplementedException.
            switch (kind)
            {
                case BinaryOperatorKind.Equal:
                    return ComparisonFilterCriteria.Operation.Equal;

                case BinaryOperatorKind.GreaterThan:
                    return ComparisonFilterCriteria.Operation.GreaterThan;

                case BinaryOperatorKind.LessThan:
                    return ComparisonFilterCriteria.Operation.LessThan;

                case BinaryOperatorKind.LessThanOrEqual:
                    return ComparisonFilterCriteria.Operation.LessThanEqualTo;

                case BinaryOperatorKind.GreaterThanOrEqual:
                    return ComparisonFilterCriteria.Operation.GreaterThanEqualTo;

                case BinaryOperatorKind.NotEqual:
                    return ComparisonFilterCriteria.Operation.NotEqual;

                default:
                    throw new NotImplementedException("Operator not implemented");
            }
        }

        /// <summary>
        /// Bind a property to a field descriptor.
        /// </summary>
        /// <param name="singleValuePropertyAccessNode">SingleValuePropertyAccessNode node to bind to a field descriptor.</param>
        /// <param name="descriptors">Collection of publicly accessible fields.</param>
        /// <param name="parentDescriptors">Collection of publicly accessible fields.</param>
        /// <returns>PropertyDescriptor for found match, otherwise null.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static ActCustomPropertyDescriptor GetProperty(
            SingleValuePropertyAccessNode singleValuePropertyAccessNode,
            IEnumerable<CustomEntityFieldDescriptor> descriptors,
            Dictionary<string, MutableEntityFieldDescriptor> parentDescriptors = null
        )
        {
            if (singleValuePropertyAccessNode == null)
            {
                return null;
            }

            // Standard fields are renamed first, so "Edited" is looked up as "Edit Date".
            var propertyName = GetDefaultFieldNames(singleValuePropertyAccessNode.Property.Name);
            // Each descriptor is matched on its Alias, or on its DisplayName when Alias is null,
            // passed through FieldDescriptorPatch.PatchAlias and compared ignoring case.
            MutableEntityFieldDescriptor descriptor = descriptors.FirstOrDefault(d => FieldDescriptorPatch.PatchAlias(d.Alias ?? d.DisplayName).Equals(propertyName, StringComparison.OrdinalIgnoreCase));

            // A bare "ID" that no descriptor matches is resolved through the declaring type. For
            // example, ID on EmbeddedCompany becomes "CompanyID" and is then looked up in
            // parentDescriptors.
            if (propertyName == "ID" && descriptor == null)
            {
                var displayName = singleValuePropertyAccessNode.Property.DeclaringType.FullTypeName();

                switch (displayName)
                {
                    case "act.web.api.models.Companies.EmbeddedCompany":
                        propertyName = "CompanyID";
                        break;

                    case "act.web.api.models.Contacts.EmbeddedContact":
                        propertyName = "ContactID";
                        break;

                    case "act.web.api.models.Groups.EmbeddedGroup":
                        propertyName = "GroupID";
                        break;

                        case "act.web.api.models.Opportunities.EmbeddedOpportunity":
                        propertyName = "OPPORTUNITYID";
                        break;
                }

                // For an unlisted declaring type the name stays "ID" and is still looked up here;
                // without parentDescriptors the descriptor stays null.
                if (parentDescriptors != null && parentDescriptors.TryGetValue(propertyName, out MutableEntityFieldDescriptor field)) {
                    descriptor = field;
                }
            }

            // Always returns a wrapper, even when no descriptor was found, and carries the
            // possibly renamed name such as "CompanyID".
            return new ActCustomPropertyDescriptor(propertyName, (CustomEntityFieldDescriptor)descriptor);
        }

        /// <summary>
        /// Maps a property name to a display name.
        /// </summary>
        /// <param name="name">Property name to get display name.</param>
        /// <returns>Display name.</returns>
        private static string GetDefaultFieldNames(string name)
        {
            // Case-sensitive exact match; names not listed are returned unchanged.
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

                default:
                    return name;
            }
        }

        /// <summary>
        /// Defines a simple filter criteria class based on the ConstantNode.
        /// </summary>
        public class ConstantFilterCriteria : IFilterCriteria
        {
            /// <summary>
            /// Gets or sets the value of the node.
            /// </summary>
            public object Value { get; set; }

            /// <summary>
            /// Gets the value of the constant for the clause.
            /// </summary>
            /// <returns>Value of the constant.</returns>
            public string GetClause()
            {
                // Relies on Value being set; a null constant would fail here.
                return this.Value.ToString();
            }
        }

        /// <summary>
        /// Defines a simple filter criteria class based on the PropertyNode.
        /// </summary>
        public class PropertyFilterCriteria : IFilterCriteria
        {
            /// <summary>
            /// Gets or sets the value of the node.
            /// </summary>
            public PropertyDescriptor Value { get; set; }

            /// <summary>
            /// Gets the value of the constant for the clause.
            /// </summary>
            /// <returns>Value of the constant.</returns>
            public string GetClause()
            {
                // Yields the descriptor's name, so Value must be set before a clause is requested.
                return this.Value.Name;
            }
        }
    }
}
