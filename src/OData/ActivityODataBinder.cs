/*
 * Translates a parsed OData filter tree and order-by option into the CRM library's activity filter
 * and sort criteria, and separately scans the filter for the date window it implies. Bind walks
 * the tree recursively: property and literal leaves come back as wrapper objects, comparison nodes
 * unwrap them into ActivityComparisonFilterCriteria, and And/Or nodes join the results in
 * ActivityFilterClause objects, remapping client time fields to server fields on the way. Any
 * branch that cannot be bound yields null and is dropped by its parent combination. Comparisons on
 * fields the database cannot filter are recorded in the caller's unableToFilter dictionary
 * instead. GetMinMaxDates reads only StartTime and EndTime comparisons and runs independently of
 * Bind.
 */
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Lookups;
using Act.SDK.Mapping;
using FilterClause = Act.Framework.FilterClause;
using act.web.api.Services;
using Microsoft.AspNet.OData.Query;
using Microsoft.OData.UriParser;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace act.web.api.OData
{
    public static class ActivityODataBinder
    {
        /// <summary>
        /// Running bounds shared by every recursive GetMinMaxDates call. The public overload seeds
        /// them inverted (MinDate at MaxValue, MaxDate at MinValue), so the first matching
        /// comparison always replaces them and a bound left untouched can be detected afterwards.
        /// </summary>
        private class QueryDateContext
        {
            public DateTime MinDate = DateTime.MinValue;
            public DateTime MaxDate = DateTime.MaxValue;
        }

        /// <summary>
        /// Walks And/Or branches and folds each StartTime or EndTime comparison against a literal
        /// into the context, keeping the earliest lower bound and the latest upper bound, so the
        /// result spans every branch. Example: StartTime ge T1 and EndTime lt T2 recurses into both
        /// sides; the first sets MinDate to T1, the second sets MaxDate to T2 minus 1 ms. A Convert
        /// node is searched through its source; other node kinds leave the context unchanged.
        /// </summary>
        private static QueryDateContext GetMinMaxDates(QueryNode node, QueryDateContext context)
        {
            switch (node.Kind)
            {
                case QueryNodeKind.BinaryOperator:
                    var binaryNode = (BinaryOperatorNode)node;
                    // Only a property on the left compared with a literal on the right is read as
                    // a bound; any other binary node, including And and Or, is searched on both
                    // sides, so a literal on the left, as in T lt StartTime, contributes nothing.
                    if (binaryNode.Left.Kind == QueryNodeKind.SingleValuePropertyAccess &&
                        binaryNode.Right.Kind == QueryNodeKind.Constant)
                    {
                        var leftNode = (binaryNode.Left as SingleValuePropertyAccessNode);
                        if (leftNode.Property.Name == "StartTime" || leftNode.Property.Name == "EndTime")
                        {
                            // The literal is unboxed as DateTimeOffset and shifted to the server's
                            // local time, matching the DateTime.Now used for the default upper
                            // bound.
                            var date = ((DateTimeOffset)(binaryNode.Right as ConstantNode).Value).LocalDateTime;
                            switch (binaryNode.OperatorKind)
                            {
                                // Equality widens only the bound matching its property: StartTime
                                // eq T can lower MinDate and EndTime eq T can raise MaxDate. The
                                // range operators below apply to either property.
                                case BinaryOperatorKind.Equal:
                                    {
                                        if (leftNode.Property.Name == "StartTime" && date < context.MinDate)
                                        {
                                            context.MinDate = date;
                                            break;
                                        }
                                        if (leftNode.Property.Name == "EndTime" && date > context.MaxDate)
                                            context.MaxDate = date;
                                        break;
                                    }
                                // Strict bounds are moved one millisecond inward so the stored
                                // inclusive bound excludes the literal itself; GreaterThan below
                                // does the same in the other direction.
                                case BinaryOperatorKind.LessThan:
                                    {
                                        if (date > context.MaxDate)
                                            context.MaxDate = date.AddMilliseconds(-1);
                                        break;
                                    }
                                case BinaryOperatorKind.LessThanOrEqual:
                                    {
                                        if (date > context.MaxDate)
                                            context.MaxDate = date;
                                        break;
                                    }
                                case BinaryOperatorKind.GreaterThan:
                                    {
                                        if (date < context.MinDate)
                                            context.MinDate = date.AddMilliseconds(1);
                                        break;
                                    }
                                case BinaryOperatorKind.GreaterThanOrEqual:
                                    {
                                        if (date < context.MinDate)
                                            context.MinDate = date;
                                        break;
                                    }
                            }
                        }
                    }
                    else
                    {
                        context = ActivityODataBinder.GetMinMaxDates(binaryNode.Left, context);
                        context = ActivityODataBinder.GetMinMaxDates(binaryNode.Right, context);
                    }
                    break;
                case QueryNodeKind.Convert:
                    context = ActivityODataBinder.GetMinMaxDates(((ConvertNode)node).Source, context);
                    break;
            }
            return context;
        }

        /// <summary>
        /// Returns the inclusive (min, max) window for an activity query. A side that no comparison
        /// set falls back: no upper bound gives now plus ActivityService.DefaultMaxRangeInMonths
        /// months, no lower bound gives DateTime.MinValue. For a filter holding only StartTime ge
        /// T, the result is (T, now plus that many months).
        /// </summary>
        internal static Tuple<DateTime, DateTime> GetMinMaxDates(QueryNode node)
        {
            var context = ActivityODataBinder.GetMinMaxDates(node, new QueryDateContext { MinDate = DateTime.MaxValue, MaxDate = DateTime.MinValue });

            if(context.MaxDate == DateTime.MinValue)
            {
                context.MaxDate = DateTime.Now.AddMonths(ActivityService.DefaultMaxRangeInMonths);
            }
            if(context.MinDate == DateTime.MaxValue)
            {
                context.MinDate = DateTime.MinValue;
            }

            return Tuple.Create(context.MinDate, context.MaxDate);
        }

        /// <summary>
        /// Joins two bound subtrees under And or Or. Under And, a side that bound to null is
        /// discarded and the other is returned as is, so A and B with B unbindable becomes just A;
        /// under Or, a null side makes the result null. If both are null the result is null.
        /// Comparison criteria whose IsDB() reports false are rewritten through
        /// MapActivityPropertyToDb before being placed in the clause.
        /// </summary>
        private static IActivityFilterCriteria BindCombination(IActivityFilterCriteria left, IActivityFilterCriteria right, BinaryOperatorKind operation)
        {
            if (operation == BinaryOperatorKind.Or && (left == null || right == null))
                return null;
            if (left == null)
                return right;
            if (right == null)
                return left;

            FilterClause.LogicalConnector connector = operation == BinaryOperatorKind.And ? FilterClause.LogicalConnector.And : FilterClause.LogicalConnector.Or;

            if (left is ActivityComparisonFilterCriteria)
            {
                ActivityComparisonFilterCriteria criteria = (ActivityComparisonFilterCriteria)left;
                if (!criteria.IsDB())
                {
                    left = MapActivityPropertyToDb(criteria);
                }
            }

            if (right is ActivityComparisonFilterCriteria)
            {
                ActivityComparisonFilterCriteria criteria = (ActivityComparisonFilterCriteria)right;
                if (!criteria.IsDB())
                {
                    right = MapActivityPropertyToDb(criteria);
                }
            }

            return new ActivityFilterClause(new IActivityFilterCriteria[] { left, right }, connector);
        }

        /// <summary>
        /// Rewrites comparisons on the client time fields to their server counterparts:
        /// TimestampClient becomes StartTimeServer and EndTime becomes EndTimeServer, with the
        /// value reparsed from its string form and converted to UTC. Other fields come back
        /// unchanged.
        /// </summary>
        private static ActivityComparisonFilterCriteria MapActivityPropertyToDb(ActivityComparisonFilterCriteria criteria)
        {
            if (criteria == null)
                return null;

            DateTime date;
            ActivityField field = criteria.Fields[0].Field;
            switch (field)
            {
                case ActivityField.TimestampClient:
                    {
                        // Map timestampclient to StartTimeServer
                        ActivityFieldDescriptor descriptor = new ActivityFieldDescriptor(ActivityField.StartTimeServer);
                        // If the value's string does not parse, TryParse leaves date as
                        // DateTime.MinValue, and that is what gets converted and compared.
                        DateTime.TryParse(criteria.ComparisonValue.ToString(), out date);

                        return new ActivityComparisonFilterCriteria(descriptor, criteria.FilterOperation, date.ToUniversalTime());
                    }
                case ActivityField.EndTime:
                    {
                        // Map endtime to EndTimeServer
                        ActivityFieldDescriptor descriptor = new ActivityFieldDescriptor(ActivityField.EndTimeServer);
                        DateTime.TryParse(criteria.ComparisonValue.ToString(), out date);

                        return new ActivityComparisonFilterCriteria(descriptor, criteria.FilterOperation, date.ToUniversalTime());
                    }
            }

            return criteria;
        }

        /// <summary>
        /// Turns a comparison whose children Bind has already wrapped into a criterion. Only a
        /// property on the left is handled: property against property compares two fields, property
        /// against literal compares the field with the value. A literal on the left, or a left side
        /// that bound to null because its property has no mapping, yields null.
        /// </summary>
        private static IActivityFilterCriteria BindBinaryComparison(IActivityFilterCriteria left, IActivityFilterCriteria right, BinaryOperatorKind operation, Dictionary<string,object> unableToFilter)
        {
            if (left is PropertyFilterWrapper)
            {
                PropertyFilterWrapper leftWrapper = (PropertyFilterWrapper)left;

                if (right is PropertyFilterWrapper)
                {
                    return new ActivityComparisonFilterCriteria(leftWrapper.Value, GetOperation(operation), ((PropertyFilterWrapper)right).Value);
                }
                else if (right is ConstantFilterWrapper)
                {
                    ConstantFilterWrapper wrapper = right as ConstantFilterWrapper;
                    // DateTimeOffset literals are converted to local time. Comparisons of EndTime
                    // or TimestampClient with such a literal return null and so drop out of the
                    // enclosing combination; other date fields keep the comparison.
                    if (wrapper.Value is DateTimeOffset)
                    {
                        DateTime date = ((DateTimeOffset)wrapper.Value).LocalDateTime;
                        if (leftWrapper.Value.Field == ActivityField.EndTime)
                            return null;
                        if (leftWrapper.Value.Field == ActivityField.TimestampClient)
                            return null;

                        return new ActivityComparisonFilterCriteria(leftWrapper.Value, GetOperation(operation), date);
                    }
                    // A plain DateTime literal is passed through without time zone conversion and
                    // without the EndTime or TimestampClient exclusion above.
                    if(wrapper.Value is DateTime)
                    {
                        return new ActivityComparisonFilterCriteria(leftWrapper.Value, GetOperation(operation), (DateTime)wrapper.Value);
                    }
                    else
                    {
                        // Non-date values on fields that IsFieldDB rejects are not sent to the
                        // database: the field name and value go into unableToFilter for the
                        // caller, and the clause binds to null. A second condition on the same
                        // field replaces the value recorded for the first.
                        if (!IsFieldDB(leftWrapper.Value))
                        {
                            unableToFilter[leftWrapper.Value.Name] = wrapper.Value;
                            return null; //Ignore Clause
                        }

                        return new ActivityComparisonFilterCriteria(leftWrapper.Value, GetOperation(operation), wrapper.Value);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only ActivityField.Doctor is reported as not filterable in the database; every other
        /// field returns true.
        /// </summary>
        internal static bool IsFieldDB(ActivityFieldDescriptor descriptor)
        {
            switch (descriptor.Field) 
            {
                case ActivityField.Doctor: return false;
            }

            return true;
        }

        /// <summary>
        /// Binds both children first, then decides by operator: And/Or join the two bound results,
        /// the six comparisons combine the wrapped operand pair, and any other operator returns
        /// null. This keeps GetOperation from being reached with an unsupported kind.
        /// </summary>
        private static IActivityFilterCriteria BindBinaryNode(BinaryOperatorNode node, IFieldSource fieldSource, Dictionary<string, object> unableToFilter)
        {
            IActivityFilterCriteria left = ActivityODataBinder.Bind(node.Left, fieldSource, unableToFilter);
            IActivityFilterCriteria right = ActivityODataBinder.Bind(node.Right, fieldSource, unableToFilter);

            switch (node.OperatorKind)
            {
                case BinaryOperatorKind.Or:
                case BinaryOperatorKind.And:
                    return BindCombination(left, right, node.OperatorKind);
                case BinaryOperatorKind.Equal:
                case BinaryOperatorKind.NotEqual:
                case BinaryOperatorKind.GreaterThan:
                case BinaryOperatorKind.GreaterThanOrEqual:
                case BinaryOperatorKind.LessThan:
                case BinaryOperatorKind.LessThanOrEqual:
                    return BindBinaryComparison(left, right, node.OperatorKind, unableToFilter);
            }
            return null;
        }

        /// <summary>
        /// Recursive entry point for a filter tree. Returns real criteria for comparisons, In and
        /// string functions, wrapper objects for bare property and literal leaves, and null for
        /// anything it cannot bind; a Convert node binds as its source, and node kinds not listed
        /// also give null.
        /// unableToFilter is passed down and filled by BindBinaryComparison.
        /// </summary>
        internal static IActivityFilterCriteria Bind(QueryNode node, IFieldSource fieldSource, Dictionary<string, object> unableToFilter)
        {
            switch (node.Kind)
            {
                case QueryNodeKind.BinaryOperator:
                    return ActivityODataBinder.BindBinaryNode(node as BinaryOperatorNode, fieldSource, unableToFilter);
                case QueryNodeKind.Convert:
                    return ActivityODataBinder.Bind(((ConvertNode)node).Source, fieldSource, unableToFilter);
                case QueryNodeKind.SingleValuePropertyAccess:
                    {
                        var propertyNode = (SingleValuePropertyAccessNode)node;
                        string propName = propertyNode.Property.Name;
                        var fieldSourcePropName = fieldSource?.Get(propName)?.Name;
                        // A null fieldSource is treated the same as a missing mapping, and in both
                        // cases the property binds to null, so any comparison using it is dropped.
                        if (fieldSourcePropName != null) //filter only if property has a mapping
                        {
                            // The mapped name is matched to an ActivityField member ignoring case;
                            // First throws InvalidOperationException if no member has that name.
                            ActivityField field = Enum.GetValues(typeof(ActivityField)).Cast<ActivityField>().First(e=>e.ToString().ToLower() == fieldSourcePropName.ToLower());
                            return new PropertyFilterWrapper() { Value = new ActivityFieldDescriptor(field) };
                        }
                    }
                    break;
                case QueryNodeKind.Constant:
                    {
                        var constantNode = node as ConstantNode;
                        
                        // The raw literal value, which is null for an OData null literal, is
                        // carried up for BindBinaryComparison or BindFunctionCall to unwrap.
                        return new ConstantFilterWrapper() { Value = constantNode.Value };
                    }
                case QueryNodeKind.SingleValueFunctionCall:
                    {
                        return BindFunctionCall(node as SingleValueFunctionCallNode, fieldSource, unableToFilter);
                    }
                case QueryNodeKind.In:
                    {
                        InNode inNode = node as InNode;
                        if (inNode != null)
                        {
                            var left = inNode.Left;
                            var right = inNode.Right as CollectionConstantNode;
                            // The left side of an In expression is cast directly to a property
                            // access, so any other expression there throws InvalidCastException.
                            // If the right side is not a constant collection, objects is null.
                            var propName = ((SingleValuePropertyAccessNode)left).Property.Name;
                            var objects = right?.Collection.Select(x => x.Value).ToArray();
                            var descriptor = fieldSource?.Get(propName)?.Name;
                            if (descriptor != null)
                            {
                                // The mapped name is matched to an ActivityField member ignoring
                                // case, as for a single property.
                                return new ActivityInFilterCriteria(new ActivityFieldDescriptor(Enum.GetValues(typeof(ActivityField)).Cast<ActivityField>().First(e=>e.ToString().ToLower() == descriptor.ToLower())), objects);
                            }
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Binds contains, startswith and endswith on a mapped property and a string literal to a
        /// Like comparison. A wildcard goes on every side the function leaves open:
        /// contains(F,'abc') gives %abc%, startswith gives abc%, and endswith gives %abc. Other
        /// functions, other argument counts, unmapped properties and non-string literals return
        /// null.
        /// </summary>
        private static IActivityFilterCriteria BindFunctionCall(SingleValueFunctionCallNode node, IFieldSource fieldSource, Dictionary<string, object> unableToFilter)
        {
            IActivityFilterCriteria clause = null;
            switch (node.Name)
            {
                case "contains":
                case "startswith":
                case "endswith":
                    QueryNode[] parameters = node.Parameters.ToArray<QueryNode>();
                    if (parameters.Length == 2)
                    {
                        PropertyFilterWrapper left = ActivityODataBinder.Bind(parameters[0], fieldSource, unableToFilter) as PropertyFilterWrapper;
                        ConstantFilterWrapper right = ActivityODataBinder.Bind(parameters[1], fieldSource, unableToFilter) as ConstantFilterWrapper;

                        if (left != null && right != null && right.Value is string)
                        {
                            var value = right.Value.ToString();

                            if (node.Name != "startswith")
                                value = "%" + value;
                            if (node.Name != "endswith")
                                value = value + "%";

                            clause = new ActivityComparisonFilterCriteria(left.Value, Act.Framework.ComparisonFilterCriteria.Operation.Like, value);
                        }
                    }
                    break;
            }
            return clause;
        }

        /// <summary>
        /// Carries an OData literal through Bind's IActivityFilterCriteria return type until
        /// BindBinaryComparison or BindFunctionCall unwraps it; GetClause yields the value's string
        /// form.
        /// </summary>
        public class ConstantFilterWrapper : IActivityFilterCriteria
        {
            public Object Value { get; set; }

            public string GetClause()
            {
                return Value.ToString();
            }

            public ActivityFieldDescriptor[] Fields
            {
                get { throw new NotImplementedException(); }
            }

            public bool IsDB()
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Carries the ActivityFieldDescriptor of a mapped property up from Bind in the same way;
        /// GetClause yields the descriptor's name.
        /// </summary>
        public class PropertyFilterWrapper : IActivityFilterCriteria
        {
            public ActivityFieldDescriptor Value { get; set; }

            public string GetClause()
            {
                return Value.Name;
            }

            public ActivityFieldDescriptor[] Fields
            {
                get { throw new NotImplementedException(); }
            }

            public bool IsDB()
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Maps the six OData comparison operators to the library's comparison operations. Any
        /// other kind throws NotImplementedException, which BindBinaryNode avoids by passing only
        /// those six.
        /// </summary>
        private static ComparisonFilterCriteria.Operation GetOperation(BinaryOperatorKind kind)
        {
            switch (kind)
            {
                case BinaryOperatorKind.Equal:
                    return ComparisonFilterCriteria.Operation.EqualTo;
                case BinaryOperatorKind.GreaterThan:
                    return ComparisonFilterCriteria.Operation.GreaterThan;
                case BinaryOperatorKind.GreaterThanOrEqual:
                    return ComparisonFilterCriteria.Operation.GreaterThanOrEqualTo;
                case BinaryOperatorKind.LessThan:
                    return ComparisonFilterCriteria.Operation.LessThan;
                case BinaryOperatorKind.LessThanOrEqual:
                    return ComparisonFilterCriteria.Operation.LessThanOrEqualTo;
                case BinaryOperatorKind.NotEqual:
                    return ComparisonFilterCriteria.Operation.NotEqualTo;
            }
            throw new NotImplementedException("Operator not implemented");
        }

        /// <summary>
        /// Builds a sort from the first order-by clause only; further then-by keys are ignored, and
        /// a null option gives null. The expression must be a direct property access, or the cast
        /// throws InvalidCastException.
        /// </summary>
        internal static ActivitySortCriteria BindOrderBy(OrderByQueryOption orderBy, IFieldSource fieldSource)
        {
            ActivitySortCriteria sortCriteria = null;
            if (orderBy != null)
            {
                var orderByNode = (SingleValuePropertyAccessNode)orderBy.OrderByClause.Expression;
                string propName = orderByNode.Property.Name;
                // The client name id, in any letter case, is looked up as ACTIVITYID in
                // fieldSource. The mapped name is then matched to an ActivityField ignoring case,
                // as in Bind.
                if (propName.ToLower() == "id") propName = "ACTIVITYID";

                propName = fieldSource.Get(propName)?.Name;
                if (propName == null)
                    return sortCriteria;
                ActivityField field = Enum.GetValues(typeof(ActivityField)).Cast<ActivityField>().First(e=>e.ToString().ToLower() == propName.ToLower());
                ActivityFieldDescriptor descriptor = new ActivityFieldDescriptor(field);

                // Direction is read from the first order-by node, the same clause whose expression
                // supplied the field.
                var direction =
                    orderBy.OrderByNodes[0].Direction == OrderByDirection.Ascending
                        ? ListSortDirection.Ascending
                        : ListSortDirection.Descending;

                sortCriteria = new ActivitySortCriteria(descriptor, direction);
            }
            return sortCriteria;
        }
    }
}
