using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Lookups;
using Act.SDK.Mapping;
using Microsoft.AspNet.OData.Query;
using Microsoft.OData.UriParser;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace act.web.api.OData
{
    /// <summary>
    /// Binding walks the parsed filter tree bottom-up. A null result means the condition produced
    /// no criterion, and BindCombination drops null operands so the rest of the filter still
    /// applies.
    /// </summary>
    public static class ActivityODataBinder
    {
        private class QueryDateContext
        {
            public DateTime MinDate = DateTime.MinValue;
            public DateTime MaxDate = DateTime.MaxValue;
        }

        /// <summary>
        /// This widens the window rather than intersecting it. Every StartTime or EndTime
        /// comparison can only move MinDate earlier or MaxDate later, whatever And or Or joins
        /// them. For example, StartTime ge D1 or StartTime ge D2, with D2 a day before D1, leaves
        /// MinDate at D2.
        /// </summary>
        private static QueryDateContext GetMinMaxDates(QueryNode node, QueryDateContext context)
        {
            switch (node.Kind)
            {
                case QueryNodeKind.BinaryOperator:
                    BinaryOperatorNode opNode = node as BinaryOperatorNode;
                    // A property compared with a constant is a leaf and is never descended into.
                    // Properties other than StartTime and EndTime in that position contribute
                    // nothing.
                    if (opNode.Left.Kind == QueryNodeKind.SingleValuePropertyAccess && opNode.Right.Kind == QueryNodeKind.Constant)
                    {
                        SingleValuePropertyAccessNode propNode = opNode.Left as SingleValuePropertyAccessNode;
                        if (propNode.Property.Name == "StartTime" || propNode.Property.Name == "EndTime")
                        {
                            // The constant must be a DateTimeOffset. It is shifted to server local
                            // time, the same clock DateTime.Now uses for the default upper bound.
                            DateTime dt = ((DateTimeOffset)(opNode.Right as ConstantNode).Value).LocalDateTime;
                            switch (opNode.OperatorKind)
                            {
                                // Equal on StartTime only moves the lower bound, and Equal on
                                // EndTime only moves the upper bound.
                                case BinaryOperatorKind.Equal:
                                    if (propNode.Property.Name == "StartTime" && dt < context.MinDate)
                                    {
                                        context.MinDate = dt;
                                    }
                                    else if (propNode.Property.Name == "EndTime" && dt > context.MaxDate)
                                    {
                                        context.MaxDate = dt;
                                    }
                                    break;

                                // Upper comparisons on either StartTime or EndTime move the same
                                // MaxDate.
                                case BinaryOperatorKind.LessThan:
                                case BinaryOperatorKind.LessThanOrEqual:
                                    if (dt > context.MaxDate)
                                    {
                                        context.MaxDate = dt;
                                    }
                                    break;

                                case BinaryOperatorKind.GreaterThan:
                                case BinaryOperatorKind.GreaterThanOrEqual:
                                    if (dt < context.MinDate)
                                    {
                                        context.MinDate = dt;
                                    }
                                    break;
                            }
                        }
                        return context;
                    }
                    context = GetMinMaxDates(opNode.Left, context);
                    context = GetMinMaxDates(opNode.Right, context);
                    break;
            }
            return context;
        }

        internal static Tuple<DateTime, DateTime> GetMinMaxDates(QueryNode node)
        {
            // The seed is inverted, MaxValue and MinValue meaning no bound seen yet, so the first
            // bound found always replaces it.
            var result = GetMinMaxDates(node, new QueryDateContext() { MinDate = DateTime.MaxValue, MaxDate = DateTime.MinValue });
            if (result.MaxDate == DateTime.MinValue)
            {
                // When the query has no upper bound, the window ends DefaultMaxRangeInMonths
                // months from now, in local time.
                result.MaxDate = DateTime.Now.AddMonths(Services.ActivityService.DefaultMaxRangeInMonths);
            }
            if (result.MinDate == DateTime.MaxValue)
            {
                // When the query has no lower bound, the window stays open at the start.
                result.MinDate = DateTime.MinValue;
            }
            return new Tuple<DateTime, DateTime>(result.MinDate, result.MaxDate);
        }

        /// <summary>
        /// Holds a field between Bind and the comparison or function-call binding. Fields and IsDB
        /// throw, so it must not end up inside a returned filter.
        /// </summary>
        public class PropertyFilterWrapper : IActivityFilterCriteria
        {
            public ActivityFieldDescriptor Value { get; set; }
            public string GetClause()
            {
                return this.Value.Name;
            }
            public ActivityFieldDescriptor[] Fields
            {
                get
                {
                    throw new NotSupportedException();
                }
            }
            public bool IsDB()
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Holds a raw constant between Bind and the comparison or function-call binding. Fields
        /// and IsDB throw, so it must not end up inside a returned filter.
        /// </summary>
        public class ConstantFilterWrapper : IActivityFilterCriteria
        {
            public object Value { get; set; }
            public string GetClause()
            {
                return this.Value.ToString();
            }
            public ActivityFieldDescriptor[] Fields
            {
                get
                {
                    throw new NotSupportedException();
                }
            }
            public bool IsDB()
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A null side was dropped during binding, so the other side stands alone. With Or this
        /// keeps only the remaining condition.
        /// </summary>
        private static IActivityFilterCriteria BindCombination(IActivityFilterCriteria left, IActivityFilterCriteria right, BinaryOperatorKind operation)
        {
            if (left == null) { return right; }
            if (right == null) { return left; }

            // Any operator other than And becomes OR. Only And and Or reach here.
            FilterClause.LogicalConnector connector = operation == BinaryOperatorKind.And ? FilterClause.LogicalConnector.AND : FilterClause.LogicalConnector.OR;

            // Start and end date comparisons not on database fields are swapped for their UTC
            // fields before joining.
            if (left is ActivityComparisonFilterCriteria)
            {
                ActivityComparisonFilterCriteria leftAcc = (ActivityComparisonFilterCriteria)left;
                if (!leftAcc.IsDB())
                {
                    left = MapActivityPropertyToDb(leftAcc);
                }
            }
            if (right is ActivityComparisonFilterCriteria)
            {
                ActivityComparisonFilterCriteria rightAcc = (ActivityComparisonFilterCriteria)right;
                if (!rightAcc.IsDB())
                {
                    right = MapActivityPropertyToDb(rightAcc);
                }
            }
            return new ActivityFilterClause(new[] { left, right }, connector);
        }

        /// <summary>
        /// Applicable only for ACTIVITY_START_DATE and ACTIVITY_END_DATE since ACTIVITY_DATE is session dependent and cannot be translated
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        private static ActivityComparisonFilterCriteria MapActivityPropertyToDb(ActivityComparisonFilterCriteria criteria)
        {
            if (criteria == null)
            {
                return null;
            }

            DateTime dt;
            // Only the first field decides the mapping. Any other field returns the criterion
            // unchanged.
            switch (criteria.Fields[0].Field)
            {
                case ActivityField.ACTIVITY_START_DATE:
                    ActivityFieldDescriptor newFieldDestinationTimeZone = new ActivityFieldDescriptor(ActivityField.ACTIVITY_START_DATE_UTC);
                    // The value round-trips through its string form. If parsing fails, dt stays
                    // DateTime.MinValue, and an unspecified-kind result is treated as local by
                    // ToUniversalTime.
                    DateTime.TryParse(criteria.ComparisonValue.ToString(), out dt);
                    return new ActivityComparisonFilterCriteria(newFieldDestinationTimeZone, criteria.FilterOperation, dt.ToUniversalTime());

                case ActivityField.ACTIVITY_END_DATE:
                    ActivityFieldDescriptor newFieldDestinationTimeZone2 = new ActivityFieldDescriptor(ActivityField.ACTIVITY_END_DATE_UTC);
                    DateTime.TryParse(criteria.ComparisonValue.ToString(), out dt);
                    return new ActivityComparisonFilterCriteria(newFieldDestinationTimeZone2, criteria.FilterOperation, dt.ToUniversalTime());
            }

            return criteria;
        }

        /// <summary>
        /// Only a property on the left produces criteria. A constant on the left, or a side already
        /// null, yields null.
        /// </summary>
        private static IActivityFilterCriteria BindBinaryComparison(
            IActivityFilterCriteria left,
            IActivityFilterCriteria right,
            BinaryOperatorKind operation,
            Dictionary<string, object> unableToFilter)
        {
            if (left is PropertyFilterWrapper)
            {
                PropertyFilterWrapper leftFV = left as PropertyFilterWrapper;
                if (right is PropertyFilterWrapper)
                {
                    return new ActivityComparisonFilterCriteria(leftFV.Value, GetOperation(operation), (right as PropertyFilterWrapper).Value);
                }
                if (right is ConstantFilterWrapper)
                {
                    ConstantFilterWrapper rightConstant = right as ConstantFilterWrapper;

                    // Start and end date checks come before IsFieldDB, so those comparisons return
                    // null without reaching unableToFilter.
                    if (rightConstant.Value is DateTimeOffset)
                    {
                        // Offsets are brought to server local time before comparing.
                        DateTime dt = ((rightConstant.Value as DateTimeOffset?) ?? DateTimeOffset.MinValue).LocalDateTime;
                        if (leftFV.Value.Field == ActivityField.ACTIVITY_START_DATE)
                        {
                            // Nothing to do here as we are going to ignore all Start Date related parameters.
                            return null;
                        }
                        if (leftFV.Value.Field == ActivityField.ACTIVITY_END_DATE)
                        {
                            // Nothing to do here as we are going to ignore all Date related parameters.
                            return null;
                        }
                        return new ActivityComparisonFilterCriteria(leftFV.Value, GetOperation(operation), dt);

                    }
                    // Plain DateTime constants pass through with no date-field or IsFieldDB check.
                    if (rightConstant.Value is DateTime)
                    {
                        DateTime dt = (DateTime)rightConstant.Value;
                        return new ActivityComparisonFilterCriteria(leftFV.Value, GetOperation(operation), dt);
                    }
                    // A field the database cannot filter is recorded by name with its value only,
                    // and the operator is not kept. A second condition on the same field replaces
                    // the value recorded for the first.
                    if (!IsFieldDB(leftFV.Value))
                    {
                        unableToFilter[leftFV.Value.Name] = rightConstant.Value;
                        return null;
                    }

                    return new ActivityComparisonFilterCriteria(leftFV.Value, GetOperation(operation), rightConstant.Value);
                }
            }
            return null;
        }

        /// <summary>
        /// Only NOSTATUSCODE is reported as not filterable by the database.
        /// </summary>
        internal static bool IsFieldDB(ActivityFieldDescriptor descriptor)
        {
            switch (descriptor.Field)
            {
                case ActivityField.NOSTATUSCODE:
                    return false;
            }
            return true;
        }

        private static IActivityFilterCriteria BindBinaryNode(BinaryOperatorNode node, IFieldSource fieldSource, Dictionary<string, object> unableToFilter)
        {
            // Both children are bound before the operator is examined, so a dropped child has
            // already written to unableToFilter.
            IActivityFilterCriteria left = Bind(node.Left, fieldSource, unableToFilter);
            IActivityFilterCriteria right = Bind(node.Right, fieldSource, unableToFilter);
            switch (node.OperatorKind)
            {
                case BinaryOperatorKind.And:
                case BinaryOperatorKind.Or:
                    return BindCombination(left, right, node.OperatorKind);

                case BinaryOperatorKind.Equal:
                case BinaryOperatorKind.NotEqual:
                case BinaryOperatorKind.GreaterThan:
                case BinaryOperatorKind.GreaterThanOrEqual:
                case BinaryOperatorKind.LessThan:
                case BinaryOperatorKind.LessThanOrEqual:
                    return BindBinaryComparison(left, right, node.OperatorKind, unableToFilter);
            }
            // Other operators, such as Has or arithmetic, produce no criterion.
            return null;
        }

        internal static IActivityFilterCriteria Bind(QueryNode node, IFieldSource fieldSource, Dictionary<string, object> unableToFilter)
        {
            string fieldSourcePropName;
            switch (node.Kind)
            {
                case QueryNodeKind.BinaryOperator:

                    return BindBinaryNode(node as BinaryOperatorNode, fieldSource, unableToFilter);

                case QueryNodeKind.SingleValuePropertyAccess:

                    string clause = (node as SingleValuePropertyAccessNode).Property.Name;
                    // Query property names resolve through fieldSource. A null fieldSource or an
                    // unknown name gives null.
                    fieldSourcePropName = fieldSource?.Get(clause)?.Name;

                    if (fieldSourcePropName != null)
                    {
                        // Matches ActivityField by name ignoring case. First throws
                        // InvalidOperationException when no member matches.
                        ActivityField fd = Enum.GetValues(typeof(ActivityField)).Cast<ActivityField>().First((e) => e.ToString().ToLower() == fieldSourcePropName.ToLower());
                        return new PropertyFilterWrapper()
                        {
                            Value = new ActivityFieldDescriptor(fd)
                        };
                    }
                    break;

                case QueryNodeKind.Constant:

                    ConstantNode constant = node as ConstantNode;
                    return new ConstantFilterWrapper()
                    {
                        Value = constant.Value
                    };

                case QueryNodeKind.SingleValueFunctionCall:

                    return BindFunctionCall(node as SingleValueFunctionCallNode, fieldSource, unableToFilter);

            }
            return null;
        }

        private static IActivityFilterCriteria BindFunctionCall(SingleValueFunctionCallNode node, IFieldSource fieldSource, Dictionary<string, object> unableToFilter)
        {
            switch (node.Name)
            {
                case "contains":
                case "startswith":
                case "endswith":
                    // Only the two-argument form, with the field first and a string constant
                    // second, becomes a LIKE.
                    QueryNode[] args = node.Parameters.ToArray();
                    if (args.Length == 2)
                    {
                        PropertyFilterWrapper l = Bind(args[0], fieldSource, unableToFilter) as PropertyFilterWrapper;
                        ConstantFilterWrapper r = Bind(args[1], fieldSource, unableToFilter) as ConstantFilterWrapper;

                        string pattern = r?.Value?.ToString();
                        // contains puts % on both sides, startswith only after, and endswith only
                        // before. With Ab, startswith gives Ab%, endswith gives %Ab and contains
                        // gives %Ab%.
                        if (node.Name != "startswith")
                        {
                            pattern = "%" + pattern;
                        }
                        if (node.Name != "endswith")
                        {
                            pattern += "%";
                        }

                        // A constant that is not a string gives no criterion.
                        if (l != null && r != null && r.Value?.GetType() == typeof(string))
                        {
                            return new ActivityComparisonFilterCriteria(l.Value, ComparisonFilterCriteria.Operation.Like, pattern);
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Only the six comparison kinds map, and any other kind throws, so callers pass only
        /// those.
        /// </summary>
        private static ComparisonFilterCriteria.Operation GetOperation(BinaryOperatorKind kind)
        {
            switch (kind)
            {
                case BinaryOperatorKind.Equal:
                    return ComparisonFilterCriteria.Operation.Equal;

                case BinaryOperatorKind.GreaterThan:
                    return ComparisonFilterCriteria.Operation.GreaterThan;

                case BinaryOperatorKind.GreaterThanOrEqual:
                    return ComparisonFilterCriteria.Operation.GreaterThanEqualTo;

                case BinaryOperatorKind.LessThan:
                    return ComparisonFilterCriteria.Operation.LessThan;

                case BinaryOperatorKind.LessThanOrEqual:
                    return ComparisonFilterCriteria.Operation.LessThanEqualTo;

                case BinaryOperatorKind.NotEqual:
                    return ComparisonFilterCriteria.Operation.NotEqual;

                default:
                    throw new NotImplementedException("Operator not implemented");
            }
        }

        /// <summary>
        /// Only the first sort key is used, and its expression must be a plain property access. A
        /// null orderBy gives null.
        /// </summary>
        internal static ActivitySortCriteria BindOrderBy(OrderByQueryOption orderBy, IFieldSource fieldSource)
        {
            ActivitySortCriteria result = null;
            if (orderBy != null)
            {
                string propName = (orderBy.OrderByClause.Expression as SingleValuePropertyAccessNode).Property.Name;
                // id in any case is renamed ACTIVITYID before the fieldSource lookup.
                if (propName.ToLower() == "id")
                {
                    propName = "ACTIVITYID";
                }
                propName = fieldSource.Get(propName).Name;
                ActivityFieldDescriptor AactivityFieldDescriptor = new ActivityFieldDescriptor(Enum.GetValues(typeof(ActivityField)).Cast<ActivityField>().First((e) => e.ToString().ToLower() == propName.ToLower()));

                ListSortDirection direction = orderBy.OrderByNodes[0].Direction == OrderByDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
                result = new ActivitySortCriteria(AactivityFieldDescriptor, direction);
            }
            return result;
        }
    }
}
