/*
 * Walks a parsed filter tree and flattens it into a list of QueryFilterParam entries, one per
 * property reference. One shared entry, filterParameter, collects the operator and constant text
 * as nodes are visited. When a property access node is reached, the entry gets its name, is
 * appended to FilterParameters, and a new entry is started. Binary nodes visit their right side
 * before their left. For "Name eq 'x'", the value and comparison operator are therefore already on
 * the entry when the property closes it. A visitor instance keeps appending across calls, so use
 * one per tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.OData.UriParser;
using Microsoft.OData.Edm;

namespace act.web.api.OData
{
    /// <summary>
    /// Node visitor used by the QueryBinder to enumerate the query tree.
    /// </summary>
    /// <typeparam name="T">Use an instance of <see cref="QueryFilterParam"/>.</typeparam>
    public class QueryNodeActVisitor<T> : QueryNodeVisitor<T> where T : class
    {
        /// <summary>
        /// The entry being filled by the current run of visits; it is replaced only when a property
        /// access node completes it.
        /// </summary>
        QueryFilterParam filterParameter = new QueryFilterParam();

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryNodeActVisitor{T}"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        public QueryNodeActVisitor()
        {
            // Starts empty, so a tree with no property references leaves an empty list rather than
            // null.
            FilterParameters = new List<QueryFilterParam>();
        }

        /// <summary>
        /// Gets or sets the filter parameters.
        /// </summary>
        public List<QueryFilterParam> FilterParameters { get; set; }

        /// <summary>
        /// Visit all nodes in the tree.
        /// </summary>
        /// <param name="nodeIn">The query node to start visiting on.</param>
        /// <returns>The new node.</returns>
        public override T Visit(AnyNode nodeIn)
        {
            var anyNode = nodeIn as AnyNode;
            // The result copies the range variables of the any node; the real work is visiting the
            // source and body below, so that the comparisons inside the lambda body are collected
            // too.
            var nodeOut = new AllNode(anyNode.RangeVariables, anyNode.CurrentRangeVariable);

            if (anyNode.Source != null)
            {
                nodeOut.Source = anyNode.Source.Accept(this) as CollectionNode;
            }

            if (anyNode.Body != null)
            {
                // Visiting the body is what adds the lambda's comparisons to FilterParameters; the
                // returned value only matters for the copy built here.
                nodeOut.Body = (anyNode.Body as SingleValueNode).Accept(this) as SingleValueNode;
            }

            return nodeOut as T;
        }

        /// <summary>
        /// Visit all nodes involving binary operations.
        /// </summary>
        /// <param name="nodeIn">The query node to start visiting on.</param>
        /// <returns>The new node.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        public override T Visit(BinaryOperatorNode nodeIn)
        {
            // And/Or go to LogicalOperator and every other kind goes to ComparisonOperator. For "A
            // eq 1 and B eq 2", the And is set first and ends up on the entry for B, because the
            // right side completes the current entry before the left side runs.
            if (
                nodeIn.OperatorKind == Microsoft.OData.UriParser.BinaryOperatorKind.And
                ||
                nodeIn.OperatorKind == Microsoft.OData.UriParser.BinaryOperatorKind.Or
            )
                filterParameter.LogicalOperator = nodeIn.OperatorKind.ToString();
            else
                filterParameter.ComparisonOperator = nodeIn.OperatorKind.ToString();

            // Right before left: the constant usually sits on the right, so its value is stored
            // before the left-hand property closes the entry.
            nodeIn.Right.Accept(this);

            nodeIn.Left.Accept(this);

            return nodeIn as T;
        }

        /// <summary>
        /// Visit all nodes that start with a singleton and ends with navigation.
        /// </summary>
        /// <param name="nodeIn">The query node to start visiting on.</param>
        /// <returns>The new node.</returns>
        public override T Visit(CollectionNavigationNode nodeIn)
        {
            // Visiting the source lets property nodes beneath a navigation path reach
            // FilterParameters.
            if (nodeIn.Source != null)
                return new CollectionNavigationNode(
                    nodeIn.Source,
                    nodeIn.NavigationProperty,
                    nodeIn.Source.Accept(this) as IEdmPathExpression
                ) as T;

            return nodeIn as T;
        }

        /// <summary>
        /// Visit all nodes for representing a constant values.
        /// </summary>
        /// <param name="nodeIn">The query node to start visiting on.</param>
        /// <returns>The new node.</returns>
        public override T Visit(ConstantNode nodeIn)
        {
            // Stores the text as written in the query, not the parsed typed value, and overwrites
            // any earlier value still on this entry.
            filterParameter.Value = nodeIn.LiteralText;

            return nodeIn as T;
        }

        /// <summary>
        /// Visit all nodes for accessing the value of a non-implicit range variable in query.
        /// </summary>
        /// <param name="nodeIn">The query node to start visiting on.</param>
        /// <returns>The new node.</returns>
        public override T Visit(ResourceRangeVariableReferenceNode nodeIn)
        {
            // Throws InvalidOperationException naming the node kind rather than failing later on a
            // null dereference.
            CheckArgumentNull(nodeIn, "ResourceRangeVariableReferenceNode");

            return nodeIn.NavigationSource as T;
        }

        /// <summary>
        /// Visit all single value property access nodes.
        /// </summary>
        /// <param name="nodeIn">The query node to start visiting on.</param>
        /// <returns>The new node.</returns>
        public override T Visit(SingleValuePropertyAccessNode nodeIn)
        {
            filterParameter.Name = nodeIn.Property.Name;

            // The shared entry is added to the list and then replaced, so later visits cannot
            // change entries already in the list.
            FilterParameters.Add(filterParameter);

            filterParameter = new QueryFilterParam();

            // T is constrained to a class, so this returns null.
            return default(T);
        }

        /// <summary>
        /// Do a null reference check on pointer.
        /// </summary>
        /// <param name="node">The pointer to check.</param>
        /// <param name="name">The name of the pointer.</param>
        private void CheckArgumentNull(QueryNode node, string name)
        {
            if (node == null)
            {
                throw new InvalidOperationException("Unexpected null " + name + " node.");
            }
        }
    }
}
