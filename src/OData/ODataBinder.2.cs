using Act.Framework;
using Act.Framework.Lookups;
using Act.Framework.Opportunities;
using Act.SDK.Mapping;
using Act.Shared.Collections;
using act.web.api.Models;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

// ReSharper disable once CheckNamespace
namespace act.web.api.OData
{
    /// <summary>
    /// Turns parsed OData query trees into framework criteria. Bind and BindOrderBy build filter
    /// and sort criteria for typed queries, and BindLookup builds grouped lookup criteria. Most
    /// binders return null for node shapes they do not handle, so callers must treat null as no
    /// criterion.
    /// </summary>
    public static class ODataBinder
    {
        /// <summary>
        /// Carries a bound property side. BindBinaryComparison unwraps it, so it is never used as a
        /// finished criterion.
        /// </summary>
        public class PropertyFilterWrapper : IFilterCriteria
        {
            public PropertyDescriptor Value { get; set; }

            public string GetClause()
            {
                return Value.Name;
            }
        }

        /// <summary>
        /// Carries a bound literal side. Value may be null for a literal null, which
        /// BindBinaryComparison turns into a null test.
        /// </summary>
        public class ConstantFilterWrapper : IFilterCriteria
        {
            public object Value { get; set; }

            public string GetClause()
            {
                return Value.ToString();
            }
        }

        /// <summary>
        /// Called only for And and Or; any other kind would map to Or.
        /// </summary>
        private static IFilterCriteria BindCombination(IFilterCriteria left, IFilterCriteria right, BinaryOperatorKind operation)
        {
            return new FilterClause(new[] { left, right },
                operation == BinaryOperatorKind.And ? FilterClause.LogicalConnector.And : FilterClause.LogicalConnector.Or);
        }

        /// <summary>
        /// Builds one comparison from two bound sides. Pairs other than property/property,
        /// property/constant, constant/constant and constant/property return null.
        /// </summary>
        private static IFilterCriteria BindBinaryComparison(IFilterCriteria left, IFilterCriteria right, BinaryOperatorKind operation)
        {
            if (left is PropertyFilterWrapper)
            {
                PropertyFilterWrapper propertyWrapper = (PropertyFilterWrapper)left;

                if (right is PropertyFilterWrapper)
                {
                    return new ComparisonFilterCriteria(propertyWrapper.Value, GetOperation(operation), ((PropertyFilterWrapper)right).Value);
                }

                if (right is ConstantFilterWrapper)
                {
                    ConstantFilterWrapper cfw = right as ConstantFilterWrapper;
                    // An offset timestamp is converted to server local time before comparing; a
                    // plain DateTime is passed through unchanged.
                    if (cfw.Value is DateTimeOffset)
                    {
                        return new ComparisonFilterCriteria(propertyWrapper.Value, GetOperation(operation), ((DateTimeOffset)cfw.Value).LocalDateTime);
                    }

                    if (cfw.Value is DateTime)
                    {
                        return new ComparisonFilterCriteria(propertyWrapper.Value, GetOperation(operation), (DateTime)cfw.Value);
                    }

                    // eq null and ne null become IsNull and IsNotNull. Other operators against
                    // null keep their normal operation with an empty right side.
                    if (cfw.Value == null)
                    {
                        ComparisonFilterCriteria.Operation isIsNotOperation = GetIsIsNotOperations(operation);
                        ComparisonFilterCriteria filterCriteria = new ComparisonFilterCriteria(propertyWrapper.Value, isIsNotOperation, string.Empty);

                        // set the rightSide string property to "NULL" so that a "IS NULL" sql query will be generated
                        FieldInfo rightSide = filterCriteria.GetType().GetField("rightSide", BindingFlags.Instance | BindingFlags.NonPublic);
                        // rightSide is looked up as non-public first and public second, so either
                        // declaration works. If neither exists, the criterion is returned with its
                        // empty right side.
                        if (rightSide == null)
                        {
                            rightSide = filterCriteria.GetType().GetField("rightSide", BindingFlags.Instance | BindingFlags.Public);
                        }

                        // get the operation from the non public field to decide if we need to set the value to "NULL"
                        FieldInfo operation1 = filterCriteria.GetType().GetField("operation", BindingFlags.Instance | BindingFlags.NonPublic);
                        // The right side is forced to the literal NULL only when the stored
                        // operation really is IsNull or IsNotNull, so a null compared with gt or
                        // lt keeps the empty string.
                        if (rightSide != null && operation1 != null)
                        {
                            string s = operation1.GetValue(filterCriteria)?.ToString();
                            if (s != null)
                            {
                                ComparisonFilterCriteria.Operation ret2;
                                if (Enum.TryParse(s, out ret2))
                                {
                                    if (ret2 == ComparisonFilterCriteria.Operation.IsNull || ret2 == ComparisonFilterCriteria.Operation.IsNotNull)
                                    {
                                        rightSide.SetValue(filterCriteria, "NULL");
                                    }
                                }
                            }
                        }

                        return filterCriteria;
                    }

                    return new ComparisonFilterCriteria(propertyWrapper.Value, GetOperation(operation), cfw.Value);
                }
            }
            else if (left is ConstantFilterWrapper)
            {
                ConstantFilterWrapper constWrapper = (ConstantFilterWrapper)left;
                if (right is ConstantFilterWrapper)
                {
                    ConstantFilterWrapper rightSide = right as ConstantFilterWrapper;
                    return new ComparisonFilterCriteria(constWrapper.Value, GetOperation(operation), rightSide.Value);
                }

                if (right is PropertyFilterWrapper)
                {
                    PropertyFilterWrapper rightSide = right as PropertyFilterWrapper;
                    return new ComparisonFilterCriteria(constWrapper.Value, GetOperation(operation), rightSide.Value);
                }
            }

            return null;
        }

        /// <summary>
        /// Both children are bound before the operator is checked. For And and Or an unbound left or
        /// right child drops the whole combination; other operators, such as arithmetic, return null.
        /// </summary>
        private static IFilterCriteria BindBinaryNode<T>(BinaryOperatorNode node, IEdmModel model, IDictionary<Type, Mapper> mappers, ActFramework framework)
        {
            IFilterCriteria left = Bind<T>(node.Left, model, mappers, framework);
            IFilterCriteria right = Bind<T>(node.Right, model, mappers, framework);
            switch (node.OperatorKind)
            {
                case BinaryOperatorKind.And:
                case BinaryOperatorKind.Or:
                    if (left == null || right == null) return null;
                    return BindCombination(
                        left,
                        right,
                        node.OperatorKind);

                case BinaryOperatorKind.Equal:
                case BinaryOperatorKind.NotEqual:
                case BinaryOperatorKind.GreaterThan:
                case BinaryOperatorKind.GreaterThanOrEqual:
                case BinaryOperatorKind.LessThan:
                case BinaryOperatorKind.LessThanOrEqual:
                    return BindBinaryComparison(left, right, node.OperatorKind);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Entry point for filter binding. T selects the mapper in mappers; framework is needed to
        /// resolve Stage ID and Name.
        /// </summary>
        internal static IFilterCriteria Bind<T>(QueryNode node, IEdmModel model, IDictionary<Type, Mapper> mappers, ActFramework framework)
        {
            switch (node.Kind)
            {
                case QueryNodeKind.All:
                    // For lambda nodes only the body is bound, and only when it is a binary
                    // operator node.
                    return Bind<T>((node as AllNode)?.Body as BinaryOperatorNode, model, mappers, framework);

                case QueryNodeKind.Any:
                    return Bind<T>((node as AnyNode)?.Body as BinaryOperatorNode, model, mappers, framework);

                case QueryNodeKind.BinaryOperator:
                    return BindBinaryNode<T>(node as BinaryOperatorNode, model, mappers, framework);

                case QueryNodeKind.Constant:
                    ConstantNode cn = node as ConstantNode;
                    if (cn != null)
                    {
                        if (cn.Value is ODataEnumValue)
                        {
                            ODataEnumValue enumValue = cn.Value as ODataEnumValue;
                            // The CLR enum type comes from the model's ClrTypeAnnotation, so the
                            // enum type must carry that annotation in model.
                            Type type = model.GetAnnotationValue<ClrTypeAnnotation>(cn.TypeReference.Definition).ClrType;

                            object v = Enum.Parse(type, enumValue.Value);
                            // Won and Lost are stored with a prefix: Won binds as "Closed - Won"
                            // and Lost as "Closed - Lost". Other statuses keep their enum value.
                            if (type == typeof(OpportunityStatus))
                            {
                                if (v.ToString() == "Won" || v.ToString() == "Lost")
                                {
                                    v = "Closed" + " - " + v;
                                }
                            }

                            return new ConstantFilterWrapper { Value = v };
                        }

                        return new ConstantFilterWrapper { Value = cn.Value };
                    }

                    return null;

                case QueryNodeKind.Convert:
                    ConvertNode convertNode = node as ConvertNode;
                    if (convertNode != null)
                    {
                        SingleValueNode convertNodeSource = convertNode.Source;
                        // An 'in' wrapped in a conversion, whose left side is a function call such
                        // as cast, becomes a raw column comparison against a literal list.
                        InNode convertInNode = convertNodeSource as InNode;

                        if (convertInNode != null)
                        {
                            SingleValueNode inNodeLeftNode = convertInNode.Left;
                            if (inNodeLeftNode != null)
                            {
                                IFilterCriteria filterCriteria = null;

                                SingleValueFunctionCallNode inNodeFunctionCall = inNodeLeftNode as SingleValueFunctionCallNode;
                                if (inNodeFunctionCall != null)
                                {
                                    filterCriteria = BindFunctionCall<T>(inNodeFunctionCall, model, mappers, framework);
                                }

                                CollectionConstantNode collectionConstantNode = convertInNode.Right as CollectionConstantNode;
                                if (collectionConstantNode != null)
                                {
                                    ComparisonFilterCriteria comparisonFilterCriteria = filterCriteria as ComparisonFilterCriteria;
                                    if (comparisonFilterCriteria != null)
                                    {
                                        // These are read and written by name as public instance
                                        // fields. The left side becomes the column name and the
                                        // right side the formatted list, e.g. (1,'a',NULL).
                                        FieldInfo leftSideFieldFieldInfo = comparisonFilterCriteria.GetType().GetField("leftSideField", BindingFlags.Instance | BindingFlags.Public);
                                        FieldInfo leftSideFieldInfo = comparisonFilterCriteria.GetType().GetField("leftSide", BindingFlags.Instance | BindingFlags.Public);
                                        FieldInfo rightSideFieldInfo = comparisonFilterCriteria.GetType().GetField("rightSide", BindingFlags.Instance | BindingFlags.Public);
                                        string column = DiscoverColumn<T>(leftSideFieldFieldInfo.GetValue(comparisonFilterCriteria) as PropertyDescriptor);
                                        leftSideFieldInfo.SetValue(comparisonFilterCriteria, column);
                                        rightSideFieldInfo.SetValue(comparisonFilterCriteria, FormatInList(collectionConstantNode));
                                        return comparisonFilterCriteria;
                                    }
                                }
                            }
                        }

                        // A conversion around a property, open property, function call, nested
                        // comparison or constant binds as if it were absent; any other source
                        // returns null.
                        SingleValuePropertyAccessNode propertyAccess1 = convertNodeSource as SingleValuePropertyAccessNode;
                        if (propertyAccess1 != null)
                        {
                            return new PropertyFilterWrapper
                            {
                                Value = GetProperty<T>(propertyAccess1, mappers, framework).Property.Descriptor
                            };
                        }

                        SingleValueOpenPropertyAccessNode propertyAccess2 = convertNodeSource as SingleValueOpenPropertyAccessNode;
                        if (propertyAccess2 != null)
                        {
                            return new PropertyFilterWrapper
                            {
                                Value = GetProperty<T>(propertyAccess2, mappers, framework).Property.Descriptor
                            };
                        }

                        SingleValueFunctionCallNode svfcn = convertNodeSource as SingleValueFunctionCallNode;
                        if (svfcn != null)
                        {
                            return BindFunctionCall<T>(svfcn, model, mappers, framework);
                        }

                        BinaryOperatorNode bon = convertNodeSource as BinaryOperatorNode;
                        if (bon != null)
                        {
                            return BindBinaryNode<T>(bon, model, mappers, framework);
                        }

                        ConstantNode constantNode = convertNodeSource as ConstantNode;
                        if (constantNode != null)
                        {
                            return new ConstantFilterWrapper { Value = constantNode.Value };
                        }
                    }

                    return null;

                case QueryNodeKind.SingleValueFunctionCall:
                    return BindFunctionCall<T>(node as SingleValueFunctionCallNode, model, mappers, framework);

                case QueryNodeKind.SingleValueOpenPropertyAccess:
                    return new PropertyFilterWrapper
                    {
                        Value = GetProperty<T>((SingleValueOpenPropertyAccessNode)node, mappers, framework).Property.Descriptor
                    };

                case QueryNodeKind.SingleValuePropertyAccess:
                    return new PropertyFilterWrapper
                    {
                        Value = GetProperty<T>((SingleValuePropertyAccessNode)node, mappers, framework).Property.Descriptor
                    };

                case QueryNodeKind.In:
                    InNode inNode = node as InNode;
                    if (inNode != null)
                    {
                        SingleValueNode inNodeLeft = inNode.Left;
                        CollectionConstantNode inNodeRight = inNode.Right as CollectionConstantNode;
                        // The left side must be a plain property access, otherwise this cast
                        // throws InvalidCastException.
                        ICustomFieldInfo field = GetProperty<T>((SingleValuePropertyAccessNode)inNodeLeft, mappers, framework).Property;
                        // values is null when the right side is not a constant collection.
                        object[] values = inNodeRight?.Collection.Select(x => x.Value).ToArray();

                        return new InFilterCriteria(field.Descriptor, values);
                    }
                    return null;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Renders a constant collection as a parenthesised list; [1, "O'Neil", null] becomes
        /// (1,'O''Neil',NULL).
        /// </summary>
        private static string FormatInList(CollectionConstantNode node)
        {
            IEnumerable<string> items = node.Collection.Select(x => FormatInListValue(x.Value));
            return "(" + string.Join(",", items) + ")";
        }

        private static string FormatInListValue(object value)
        {
            if (value == null)
            {
                return "NULL";
            }

            // Only these numeric types are emitted bare, in invariant culture so 2.5 never becomes
            // 2,5. Booleans, dates and strings are quoted.
            if (value is byte || value is sbyte || value is short || value is int || value is long
                || value is decimal || value is double || value is float)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            // Embedded single quotes are doubled so the value stays one quoted literal.
            return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Column used for the left side of an 'in' list. Stage ID in an opportunity query maps to
        /// the qualified column O.STAGEID; names are compared case-insensitively, and everything
        /// else uses the descriptor name.
        /// </summary>
        private static string DiscoverColumn<T>(PropertyDescriptor pd)
        {
            string column = pd.Name;
            if (String.Compare(typeof(T).Name, typeof(Opportunity).Name, true) == 0 && String.Compare(pd.ComponentType.Name, "Stage", true) == 0 && String.Compare(pd.Name, "ID", true) == 0)
            {
                column = "O.STAGEID";
            }
            return column;
        }

        /// <summary>
        /// Handles only cast, contains, startswith and endswith with exactly two arguments;
        /// anything else returns null.
        /// </summary>
        private static IFilterCriteria BindFunctionCall<T>(SingleValueFunctionCallNode node, IEdmModel model, IDictionary<Type, Mapper> mappers, ActFramework framework)
        {
            switch (node.Name)
            {
                case "cast":
                case "contains":
                case "startswith":
                case "endswith":
                    QueryNode[] parameters = node.Parameters.ToArray();
                    if (parameters.Length == 2)
                    {
                        // Strips a conversion around a function call and a tolower or toupper
                        // wrapper. Any other wrapping function throws NotImplementedException.
                        parameters[0] = RemoveUnsupportedQueryNodes(parameters[0]);

                        // Perform a case-insensitive search on a property.
                        PropertyFilterWrapper left = Bind<T>(parameters[0], model, mappers, framework) as PropertyFilterWrapper;
                        ConstantFilterWrapper right = Bind<T>(parameters[1], model, mappers, framework) as ConstantFilterWrapper;
                        // Needs a property on the left and a literal on the right, otherwise the
                        // call binds to nothing.
                        if (left != null && right != null)
                        {
                            string d = right.Value.ToString();
                            // Wildcards: contains 'Jo' becomes %Jo%, startswith 'Jo' becomes Jo%,
                            // endswith 'Jo' becomes %Jo.
                            if (node.Name != "cast")
                            {
                                if (node.Name != "startswith")
                                {
                                    d = "%" + d;
                                }

                                if (node.Name != "endswith")
                                {
                                    d = d + "%";
                                }

                                // Wildcards apply only to string literals; a non-string literal in
                                // these functions binds to nothing.
                                if (right.Value is string)
                                {
                                    return new ComparisonFilterCriteria(left.Value, ComparisonFilterCriteria.Operation.Like, d);
                                }
                            }
                            else
                            {
                                // cast binds as NotLike against the second argument's text as
                                // given, with no wildcards.
                                return new ComparisonFilterCriteria(left.Value, ComparisonFilterCriteria.Operation.NotLike, d);
                            }

                            #region Case Description
                            // CONTAINS: e.g. https://hostDomain:port/ACT/act.web.api/v1.4/Individuals?$filter=contains(FirstName, 'Joseph') 
                            // STARTSWITH: https://hostDomain:port/ACT/act.web.api/v1.4/Individuals?$filter=startswith(FirstName, 'Joseph') 
                            // ENDSWITH: https://hostDomain:port/ACT/act.web.api/v1.4/Individuals?$filter=endswith(FirstName, 'Joseph') 
                            // CAST: https://hostDomain:port/ACT/act.web.api/v1.4/Opportunities?$filter=(Sales/Amount ne cast(IsSold, 'System.Boolean'))&$count=true&$orderby=ExpectedDate desc&$top=250
                            #endregion
                        }
                    }

                    break;
            }

            return null;
        }

        /// <summary>
        /// Maps the six comparison kinds. Any other kind throws NotImplementedException, so And, Or
        /// and arithmetic must not reach here.
        /// </summary>
        private static ComparisonFilterCriteria.Operation GetOperation(BinaryOperatorKind kind)
        {
            switch (kind)
            {
                case BinaryOperatorKind.Equal: return ComparisonFilterCriteria.Operation.Equal;
                case BinaryOperatorKind.NotEqual: return ComparisonFilterCriteria.Operation.NotEquals;
                case BinaryOperatorKind.GreaterThanOrEqual: return ComparisonFilterCriteria.Operation.GreaterThanEqualTo;
                case BinaryOperatorKind.LessThanOrEqual: return ComparisonFilterCriteria.Operation.LessThanEqualTo;
                case BinaryOperatorKind.GreaterThan: return ComparisonFilterCriteria.Operation.GreaterThan;
                case BinaryOperatorKind.LessThan: return ComparisonFilterCriteria.Operation.LessThan;
                default: throw new NotImplementedException("Operator not implemented");
            }
        }

        /// <summary>
        /// Used only for a null right side: eq and ne become the null tests, and the rest fall back
        /// to GetOperation.
        /// </summary>
        private static ComparisonFilterCriteria.Operation GetIsIsNotOperations(BinaryOperatorKind kind)
        {
            switch (kind)
            {
                case BinaryOperatorKind.Equal: return ComparisonFilterCriteria.Operation.IsNull;
                case BinaryOperatorKind.NotEqual: return ComparisonFilterCriteria.Operation.IsNotNull;
                default: return GetOperation(kind);
            }
        }

        /// <summary>
        /// Returns null, not an empty array, when there is no $orderby. Clauses follow ThenBy
        /// order, so $orderby=A desc,B gives [A descending, B ascending].
        /// </summary>
        internal static SortCriteria[] BindOrderBy<T>(OrderByQueryOption orderBy, IDictionary<Type, Mapper> mappers, ActFramework framework)
        {
            if (orderBy == null)
                return null;

            List<SortCriteria> sortCriteria = new List<SortCriteria>();
            OrderByClause clause = orderBy.OrderByClause;
            act.web.api.Models.ActPropertyDescriptor prop = null;

            while (clause != null)
            {
                prop = null;
                if (clause.Expression is SingleValuePropertyAccessNode)
                {
                    prop = GetProperty<T>((SingleValuePropertyAccessNode)clause.Expression, mappers, framework);
                    // A typed property the mapper does not know is an error for sorting.
                    if (prop.Property == null)
                    {
                        throw new ODataException($"{prop.Name} field does not exists.");
                    }
                }

                if (clause.Expression is SingleValueOpenPropertyAccessNode)
                {
                    prop = GetProperty<T>(clause.Expression as SingleValueOpenPropertyAccessNode, mappers, framework);
                }

                // An unknown open property ends the loop quietly: earlier clauses are kept and
                // later ones are ignored.
                if (prop?.Property == null)
                    return sortCriteria.ToArray();

                ListSortDirection dir = clause.Direction == OrderByDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
                sortCriteria.Add(new SortCriteria(prop.Property.Descriptor, dir));

                // next...
                clause = clause.ThenBy;
            }

            return sortCriteria.ToArray();
        }

        /// <summary>
        /// The whole tree counts as the rightmost leaf, so its last criterion ends with no
        /// connector.
        /// </summary>
        internal static List<LookupNode> BindLookup(QueryNode node, IActFrameworkWrapper framework, IFieldSource mapper)
        {
            return BindLookup(node, null, framework, mapper, true);
        }

        /// <summary>
        /// Example: (A or B) and C yields two groups, [A Or, B None] and [C None], and both groups
        /// end with OperatorKind And. A group's OperatorKind is the connector to the group after
        /// it; the last group copies the one before it, since nothing follows it.
        /// </summary>
        private static List<LookupNode> BindLookup(QueryNode node, BinaryOperatorKind? parentKind, IActFrameworkWrapper framework, IFieldSource mapper, bool isRightMostLeaf)
        {
            var result = new List<LookupNode>();
            int listIndex = 0;
            BindLookupList(node, parentKind, framework, mapper, isRightMostLeaf, ref listIndex, ref result);

            // Set rightmost criteria LogicalOperator to none
            int count = result.Count - 1;
            // Expects at least one criterion in the last group; an empty group makes this index -1
            // and throws.
            int criteriaCount = result[count].CriteriaNode.Count - 1;
            result[count].CriteriaNode[criteriaCount].LogicalOperator = LogicalOperator.None;

            if (count > 0)
            {
                result[count].OperatorKind = result[count - 1].OperatorKind;
            }

            return result;
        }

        private static void BindLookupList(QueryNode node, BinaryOperatorKind? parentKind, IActFrameworkWrapper framework, IFieldSource mapper, bool isRightMostLeaf, ref int listIndex, ref List<LookupNode> result)
        {
            // Reaching an index past the end opens a new group. parentKind is dropped so that the
            // new group starts from the node's own operator.
            if (listIndex >= result.Count)
            {
                parentKind = null;
                result.Add(new LookupNode());
            }

            switch (node.Kind)
            {
                case QueryNodeKind.Constant:
                case QueryNodeKind.BinaryOperator:
                case QueryNodeKind.SingleValuePropertyAccess:
                    BindBinaryNodeLookup(node as BinaryOperatorNode, parentKind, framework, mapper, isRightMostLeaf, ref listIndex, ref result);
                    break;

                case QueryNodeKind.SingleValueFunctionCall:
                    {
                        Criteria criteria = BindFunctionCallLookup(node as SingleValueFunctionCallNode, framework, mapper);
                        // Inside a group a function call takes the group's connector. As the
                        // rightmost leaf it takes the parent's connector, or keeps None when there
                        // is no parent. Kinds are converted by name, so only names LogicalOperator
                        // also has, such as And and Or, convert; Enum.Parse throws for the rest.
                        if (!isRightMostLeaf)
                        {
                            criteria.LogicalOperator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), result[listIndex].OperatorKind.ToString());
                        }
                        else if (parentKind != null)
                        {
                            criteria.LogicalOperator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), parentKind.ToString());
                        }

                        result[listIndex].CriteriaNode.Add(criteria);
                    }

                    break;

                case QueryNodeKind.UnaryOperator:
                    // not(...) is handled only around a function call such as contains. The group
                    // is then marked NotEqual, and the criterion keeps the None connector it got
                    // from BindFunctionCallLookup.
                    Criteria notCriteria = BindFunctionCallLookup((node as UnaryOperatorNode)?.Operand as SingleValueFunctionCallNode, framework, mapper);
                    result[listIndex].CriteriaNode.Add(notCriteria);
                    result[listIndex].OperatorKind = BinaryOperatorKind.NotEqual;
                    break;
            }
        }

        /// <summary>
        /// Walks an And/Or tree left side first, appending criteria to result[listIndex]. A right
        /// child joined with a different And/Or kind starts a new group.
        /// </summary>
        private static void BindBinaryNodeLookup(BinaryOperatorNode node, BinaryOperatorKind? parentKind, IActFrameworkWrapper framework, IFieldSource mapper, bool isRightMostLeaf, ref int listIndex, ref List<LookupNode> result)
        {
            // A bare constant or property, such as $filter=true, comes here as null and makes no
            // criterion, so it is refused as the callers refuse a filter that binds to nothing.
            if (node == null)
                throw new ArgumentException("Unable to process filter");

            // A group's operator is set only once, by its first node. Later nodes in the same
            // group keep it unless a transition rewrites it.
            if (result[listIndex].OperatorKind == null)
            {
                result[listIndex].OperatorKind = parentKind ?? node.OperatorKind;
            }

            // Anything other than And and Or, such as eq or gt, is a single comparison and becomes
            // one criterion.
            bool isLeafNode = node.OperatorKind != BinaryOperatorKind.And && node.OperatorKind != BinaryOperatorKind.Or;

            // left node is a leaf - set criteria with the node's left value
            if (isLeafNode)
            {
                // get right node's operator kind. it will try to use the last set kind unless this is the last item and there's no operator kind set yet
                Criteria criteria = GetLookupCriteria(node, GetLookupLogicalOperator(parentKind, isLeafNode, isRightMostLeaf), framework, mapper);
                result[listIndex].CriteriaNode.Add(criteria);
                return;
            }

            // this represents the convert node for Compiled Function Conditions. Removing the convert node causes Compiled Function Conditions to be treated as Dashboard filters.
            SingleValueNode leftNodeConverted = ParseConvertedNode(node.Left);
            SingleValueNode rightNodeConverted = ParseConvertedNode(node.Right);

            bool isOperatorTransition = false;
            if (leftNodeConverted is BinaryOperatorNode)
            {
                BinaryOperatorNode binaryNode = leftNodeConverted as BinaryOperatorNode;
                // A transition means the left child joins its terms with the other operator, such
                // as the Or inside (A or B) and C. That child is then treated as rightmost, so its
                // last term ends with None.
                isOperatorTransition = node.OperatorKind != binaryNode.OperatorKind && (binaryNode.OperatorKind == BinaryOperatorKind.And || binaryNode.OperatorKind == BinaryOperatorKind.Or);
                if (isOperatorTransition)
                {
                    result[listIndex].OperatorKind = binaryNode.OperatorKind;
                }

                // Process left side
                BindLookupList(binaryNode, node.OperatorKind, framework, mapper, isOperatorTransition, ref listIndex, ref result);
            }
            else if (leftNodeConverted is SingleValueFunctionCallNode)
            {
                // With no operator from above, a function call on the left uses the group's
                // operator as its connector.
                if (parentKind == null)
                {
                    parentKind = result[listIndex].OperatorKind;
                }
                BindLookupList(leftNodeConverted as SingleValueFunctionCallNode, parentKind, framework, mapper, isRightMostLeaf, ref listIndex, ref result);
            }

            // Process right node
            if (rightNodeConverted is BinaryOperatorNode)
            {
                BinaryOperatorNode binaryNode = rightNodeConverted as BinaryOperatorNode;

                bool nextIsOperatorTransition = node.OperatorKind != binaryNode.OperatorKind && (binaryNode.OperatorKind == BinaryOperatorKind.And || binaryNode.OperatorKind == BinaryOperatorKind.Or);
                // On a transition the current group is closed. Its last criterion loses its
                // connector, the group keeps this node's operator as the link to the next group,
                // and the right child is bound into a new group as its rightmost part.
                if (isOperatorTransition || nextIsOperatorTransition)
                {
                    // Set prev criteria operator to prev node's operator kind before transition
                    //      and set current node's operator kind to the upcoming operator kind
                    int crPrevIndex = result[listIndex].CriteriaNode.Count;
                    if (crPrevIndex > 0)
                    {
                        if (Enum.IsDefined(typeof(BinaryOperatorKind), result[listIndex].CriteriaNode[crPrevIndex - 1].LogicalOperator.ToString()))
                        {
                            BinaryOperatorKind prevOpKind = (BinaryOperatorKind)Enum.Parse(typeof(BinaryOperatorKind), result[listIndex].CriteriaNode[crPrevIndex - 1].LogicalOperator.ToString());
                            result[listIndex].OperatorKind = prevOpKind;
                        }
                        result[listIndex].CriteriaNode[crPrevIndex - 1].LogicalOperator = LogicalOperator.None;
                        result[listIndex].OperatorKind = node.OperatorKind;
                    }
                    listIndex++;
                    isRightMostLeaf = true;
                }

                BindLookupList(binaryNode, node.OperatorKind, framework, mapper, isRightMostLeaf, ref listIndex, ref result);
            }
            else if (rightNodeConverted is SingleValueFunctionCallNode)
            {
                // A function call on the right keeps the caller's rightmost flag, so in A and
                // contains(...) it ends the group with None.
                BindLookupList(rightNodeConverted as SingleValueFunctionCallNode, parentKind, framework, mapper, isRightMostLeaf, ref listIndex, ref result);
            }
        }

        /// <summary>
        /// Removes one level of conversion only.
        /// </summary>
        private static SingleValueNode ParseConvertedNode(SingleValueNode node)
        {
            ConvertNode convertNode = node as ConvertNode;
            return convertNode != null ? convertNode.Source : node;
        }

        /// <summary>
        /// Reduces a filter argument to the node that names the field. Case functions are removed,
        /// so case handling is left to the underlying search, and any other function is rejected.
        /// </summary>
        private static SingleValueNode RemoveUnsupportedQueryNodes(QueryNode node)
        {
            ConvertNode convertNode = node as ConvertNode;

            if (convertNode != null && convertNode.Source is SingleValueFunctionCallNode)
            {
                // NOTE: Remove unnecessary ConvertNode added at a later breaking version run (Microsoft.OData.Core V7.4)
                // https://github.com/OData/AspNet/issues/344
                node = convertNode.Source;
            }

            SingleValueFunctionCallNode unaryFunctionCall = node as SingleValueFunctionCallNode;
            if (unaryFunctionCall != null)
            {
                switch (unaryFunctionCall.Name)
                {
                    case "tolower":
                    case "toupper":
                        // NOTE: Remove unary function that affects the filter, but keep the field/property
                        return unaryFunctionCall.Parameters.FirstOrDefault() as SingleValueNode;

                    default:
                        throw new NotImplementedException($"This function ({unaryFunctionCall.Name}) is not supported at this time.");
                }
            }

            return node as SingleValueNode;
        }

        /// <summary>
        /// Lookup form of contains, startswith and endswith. The literal goes into the criterion
        /// without wildcards, and the operator carries the match kind; other functions or argument
        /// counts return null.
        /// </summary>
        private static Criteria BindFunctionCallLookup(SingleValueFunctionCallNode node, IActFrameworkWrapper framework, IFieldSource mapper)
        {
            switch (node.Name)
            {
                case "contains":
                case "startswith":
                case "endswith":
                    var parameters = node.Parameters.ToArray();
                    if (parameters.Length == 2)
                    {
                        // Cannot Resolve Property
                        ICustomFieldInfo prop = null;
                        string propName = string.Empty;

                        parameters[0] = RemoveUnsupportedQueryNodes(parameters[0]);

                        // Perform a case-insensitive search on a property.
                        SingleValuePropertyAccessNode svpan = parameters[0] as SingleValuePropertyAccessNode;
                        // Field resolution tries the plain mapped name, then a property on the
                        // navigated item, then an open property, then a converted open property. A
                        // later match overwrites an earlier one.
                        if (svpan != null)
                        {
                            propName = svpan.Property.Name;
                            prop = mapper.Get(PropertyMapName(svpan.Property.Name));
                            if (prop == null)
                            {
                                if (svpan.Source is SingleNavigationNode)
                                {
                                    string itemType = (((SingleNavigationNode)svpan.Source).NavigationSource).Name;
                                    // mapper must be a Mapper here, and the navigation source's
                                    // name must match a property of the mapped type.
                                    PropertyInfo property = ((Mapper)mapper).TypeMappedTo.GetProperty(itemType);
                                    propName = svpan.Property.Name;

                                    prop = mapper.Get(property, PropertyMapName(svpan.Property.Name));
                                }
                            }
                        }

                        SingleValueOpenPropertyAccessNode svopan = parameters[0] as SingleValueOpenPropertyAccessNode;
                        if (svopan != null)
                        {
                            prop = mapper.Get(PropertyMapName(svopan.Name));
                            propName = svopan.Name;
                        }

                        if (parameters[0] is ConvertNode)
                        {
                            SingleValueOpenPropertyAccessNode svopanc = (parameters[0] as ConvertNode).Source as SingleValueOpenPropertyAccessNode;
                            if (svopanc != null)
                            {
                                prop = mapper.Get(PropertyMapName(svopanc.Name));
                                propName = svopanc.Name;
                            }
                        }

                        // The second argument must be a constant node, otherwise this cast throws.
                        string litValue = ((ConstantNode)parameters[1]).Value.ToString();
                        OperatorEnum oe = OperatorEnum.Contains;

                        // prop may still be null here; propName is passed along so the column can
                        // still be named.
                        CriteriaColumn c = framework.GetCriteriaColumn(prop, propName);

                        byte lp = 32;
                        byte rp = 32;

                        switch (node.Name)
                        {
                            case "contains":
                                oe = OperatorEnum.Contains;
                                break;

                            case "startswith":
                                oe = OperatorEnum.BeginsWith;
                                break;

                            case "endswith":
                                oe = OperatorEnum.EndsWith;
                                break;
                        }

                        return new Criteria(LogicalOperator.None, lp, rp, c, oe, litValue);
                        #region Case Description
                        // CONTAINS: e.g. https://hostDomain:port/ACT/act.web.api/v1.4/Individuals?$filter=contains(FirstName, 'Joseph')
                        // STARTSWITH: https://hostDomain:port/ACT/act.web.api/v1.4/Individuals?$filter=startswith(FirstName, 'Joseph') 
                        // ENDSWITH: https://hostDomain:port/ACT/act.web.api/v1.4/Individuals?$filter=endswith(FirstName, 'Joseph') 
                        #endregion
                    }

                    break;
            }

            return null;
        }

        /// <summary>
        /// Builds one lookup criterion from a comparison such as Name eq 'x'. The field must be on
        /// the left; the right side is read as a constant, a converted constant or a bare
        /// True/False.
        /// </summary>
        internal static Criteria GetLookupCriteria(BinaryOperatorNode node, LogicalOperator logicalOperator, IActFrameworkWrapper framework, IFieldSource mapper)
        {
            // either left or right is supposed to be a property (otherwise we have bigger issues)
            SingleValueNode left = RemoveUnsupportedQueryNodes(node.Left);
            SingleValueNode right = node.Right;

            string propName = string.Empty;

            byte lp = 0;
            byte rp = 0;

            ICustomFieldInfo prop = null;
            SingleValuePropertyAccessNode svpan = left as SingleValuePropertyAccessNode;
            if (svpan != null)
            {
                propName = svpan.Property.Name;
                // altemailaddress, in any case, maps to the PersonalEmailAddress field.
                if (propName.ToLower() == "altemailaddress")
                {
                    prop = mapper.Get(PropertyMapName("PersonalEmailAddress"));
                }
                else if (svpan.Source is ResourceRangeVariableReferenceNode)
                {
                    prop = mapper.Get(PropertyMapName(svpan.Property.Name));
                }
                else if (svpan.Source is SingleNavigationNode)
                {
                    // A property of a navigated item resolves through the property of that name on
                    // the mapped type; mapper must be a Mapper.
                    string itemType = (((SingleNavigationNode)svpan.Source).NavigationSource).Name;
                    PropertyInfo property = ((Mapper)mapper).TypeMappedTo.GetProperty(itemType);
                    propName = svpan.Property.Name;

                    prop = mapper.Get(property, PropertyMapName(svpan.Property.Name));
                }
            }

            // A conversion on the left can hide an open or typed property; either one is resolved
            // by name on the queried entity only.
            if (left is ConvertNode)
            {
                ConvertNode svcn = left as ConvertNode;

                SingleValueOpenPropertyAccessNode svopan = svcn.Source as SingleValueOpenPropertyAccessNode;

                if (svopan != null)
                {
                    propName = svopan.Name;
                    prop = mapper.Get(PropertyMapName(svopan.Name));
                }
                else
                {
                    SingleValuePropertyAccessNode svpann = svcn.Source as SingleValuePropertyAccessNode;

                    if (svpann != null)
                    {
                        propName = svpann.Property.Name;
                        prop = mapper.Get(PropertyMapName(svpann.Property.Name));
                    }
                }
            }

            if (left is SingleValueOpenPropertyAccessNode)
            {
                SingleValueOpenPropertyAccessNode svopan = left as SingleValueOpenPropertyAccessNode;
                propName = svopan.Name;
                prop = mapper.Get(PropertyMapName(svopan.Name));
            }

            CriteriaColumn c = framework.GetCriteriaColumn(prop, propName);

            OperatorEnum oe = GetLookupOperation(node.OperatorKind);
            object litValue = null;

            // Right sides other than these leave litValue null.
            switch (right.Kind)
            {
                case QueryNodeKind.Constant:
                    SetNodeConstantOperatorAndValue(right as ConstantNode, prop, ref oe, ref litValue);
                    break;

                case QueryNodeKind.Convert:
                    SetNodeConstantOperatorAndValue((right as ConvertNode).Source as ConstantNode, prop, ref oe, ref litValue);
                    break;

                case QueryNodeKind.SingleValueOpenPropertyAccess:
                    // An open property named exactly True or False, compared with a bool field,
                    // becomes IsTrue or IsFalse. Other names, or a non-bool field, leave the value
                    // null.
                    if (prop?.PropertyType == typeof(bool))
                    {
                        if (((right as SingleValueOpenPropertyAccessNode)?.Name != "True") &&
                            ((right as SingleValueOpenPropertyAccessNode)?.Name != "False"))
                        {
                            break;
                        }

                        bool ret;
                        if (Boolean.TryParse((right as SingleValueOpenPropertyAccessNode).Name, out ret))
                        {
                            litValue = ret ? ValueEnum.IsTrue : ValueEnum.IsFalse;
                        }
                    }
                    break;

                default:
                    break;
            }

            return new Criteria(logicalOperator, lp, rp, c, oe, litValue);
        }

        /// <summary>
        /// Picks the literal value and, for dates and nulls, rewrites the operator. Checks run in
        /// this order, so a bool or offset constant is handled before the field's type is looked
        /// at.
        /// </summary>
        private static void SetNodeConstantOperatorAndValue(ConstantNode node, ICustomFieldInfo propertyDescriptor, ref OperatorEnum oe, ref object value)
        {
            if (node.Value is bool)
            {
                //we need the "special case" is,0,1 for Active flag
                value = (bool)node.Value ? ValueEnum.IsTrue : ValueEnum.IsFalse;
                return;
            }

            // Offset constants: eq and ne compare local time in round-trip form, while range
            // operators use UTC and switch to date-only operators. gt and le add one second, so gt
            // 10:00:00 UTC is sent as GreaterThanDateOnly 10:00:01.
            if (node.Value is DateTimeOffset)
            {
                switch (oe)
                {
                    case OperatorEnum.Equals:
                    case OperatorEnum.NotEquals:
                        value = ((DateTimeOffset)node.Value).LocalDateTime.ToString("O", CultureInfo.InvariantCulture);
                        break;

                    case OperatorEnum.GreaterThan:
                        value = ((DateTimeOffset)node.Value).UtcDateTime.AddSeconds(1).ToString("O", CultureInfo.InvariantCulture);
                        oe = OperatorEnum.GreaterThanDateOnly;
                        break;

                    case OperatorEnum.GreaterThanEqual:
                        value = ((DateTimeOffset)node.Value).UtcDateTime.ToString("O", CultureInfo.InvariantCulture);
                        oe = OperatorEnum.GreaterThanDateOnly;
                        break;

                    case OperatorEnum.LessThan:
                        value = ((DateTimeOffset)node.Value).UtcDateTime.ToString("O", CultureInfo.InvariantCulture);
                        oe = OperatorEnum.LessThanDateOnly;
                        break;

                    case OperatorEnum.LessThanEqual:
                        value = ((DateTimeOffset)node.Value).UtcDateTime.AddSeconds(1).ToString("O", CultureInfo.InvariantCulture);
                        oe = OperatorEnum.LessThanDateOnly;
                        break;
                }

                return;
            }

            // A constant against a DateTime field is parsed with the current culture, and text
            // that does not parse becomes DateTime.MinValue. Range operators become date-only ones
            // here, without the one-second shift used for offsets.
            if (propertyDescriptor?.PropertyType == typeof(DateTime) && node.Value != null)
            {
                DateTime dt;
                DateTime.TryParse(node.Value.ToString(), out dt);
                value = dt;
                switch (oe)
                {
                    case OperatorEnum.LessThan:
                    case OperatorEnum.LessThanEqual:
                        oe = OperatorEnum.LessThanDateOnly;
                        break;

                    case OperatorEnum.GreaterThan:
                    case OperatorEnum.GreaterThanEqual:
                        oe = OperatorEnum.GreaterThanDateOnly;
                        break;
                }

                return;
            }

            // Null for any field type ends here, including DateTime fields. Per the note below, eq
            // null gives IsNotNull, ne null gives IsNull, and every other operator also gives
            // IsNotNull.
            if (node.Value == null)
            {
                value = ValueEnum.IsNull;

                // NOTE: The client is sending back "eq" instead of "neq" for filtering
                oe = oe == OperatorEnum.NotEquals ? OperatorEnum.IsNull : OperatorEnum.IsNotNull;

                return;
            }

            // Numbers, or any literal against a byte, int or decimal field, are passed as the
            // literal text from the query rather than the parsed value, so the query's own
            // spelling is kept.
            if (node.Value is byte || propertyDescriptor?.PropertyType == typeof(byte)
                || node.Value is int || propertyDescriptor?.PropertyType == typeof(int)
                || node.Value is decimal || propertyDescriptor?.PropertyType == typeof(decimal))
            {
                value = node.LiteralText;
                return;
            }

            value = node.Value;
        }

        /// <summary>
        /// A rightmost leaf gets None. Otherwise only And and Or are valid, and a missing or other
        /// kind throws NotImplementedException.
        /// </summary>
        private static LogicalOperator GetLookupLogicalOperator(BinaryOperatorKind? kind, bool isLeafNode, bool isRightMostLeaf)
        {
            if (isLeafNode && isRightMostLeaf)
            {
                return LogicalOperator.None;
            }

            if (kind != null)
            {
                switch (kind.Value)
                {
                    case BinaryOperatorKind.And: return LogicalOperator.And;
                    case BinaryOperatorKind.Or: return LogicalOperator.Or;
                    default: throw new NotImplementedException("Operator not implemented");
                }
            }

            throw new NotImplementedException("Operator not implemented");
        }

        private static OperatorEnum GetLookupOperation(BinaryOperatorKind kind)
        {
            switch (kind)
            {
                case BinaryOperatorKind.Equal: return OperatorEnum.Equals;
                case BinaryOperatorKind.NotEqual: return OperatorEnum.NotEquals;
                case BinaryOperatorKind.GreaterThanOrEqual: return OperatorEnum.GreaterThanEqual;
                case BinaryOperatorKind.LessThanOrEqual: return OperatorEnum.LessThanEqual;
                case BinaryOperatorKind.GreaterThan: return OperatorEnum.GreaterThan;
                case BinaryOperatorKind.LessThan: return OperatorEnum.LessThan;
                default: throw new NotImplementedException("Operator not implemented");
            }
        }

        /// <summary>
        /// The mapper for T must exist, or the indexer throws KeyNotFoundException. A navigation
        /// source replaces it with the mapper whose type name equals the navigated entity type's
        /// name, and SingleOrDefault requires at most one such mapper. An unknown name yields a
        /// descriptor with a null field.
        /// </summary>
        private static act.web.api.Models.ActPropertyDescriptor GetProperty<T>(SingleValueOpenPropertyAccessNode node, IDictionary<Type, Mapper> mappers, ActFramework framework = null)
        {
            if (node != null)
            {
                string propertyName = node.Name;
                ICustomFieldInfo prop = mappers[typeof(T)].Get(propertyName);

                SingleNavigationNode sourceNode = node.Source as SingleNavigationNode;
                if (sourceNode?.NavigationSource != null)
                {
                    string navigationSource = sourceNode.NavigationSource.EntityType().Name;
                    prop = mappers.SingleOrDefault(k => k.Key.Name == navigationSource).Value.Get(propertyName);
                }
                var resourceRangeSource = node.Source as ResourceRangeVariableReferenceNode;
                if (resourceRangeSource?.NavigationSource != null)
                {
                    string navigationSource = resourceRangeSource.NavigationSource.EntityType().Name;
                    prop = mappers.SingleOrDefault(k => k.Key.Name == navigationSource).Value.Get(propertyName);
                }

                return new act.web.api.Models.ActPropertyDescriptor(propertyName, prop);
            }

            return null;
        }

        /// <summary>
        /// The declaring type is found by its full EDM name in T's assembly, so model and CLR type
        /// names must match.
        /// </summary>
        private static act.web.api.Models.ActPropertyDescriptor GetProperty<T>(SingleValuePropertyAccessNode node, IDictionary<Type, Mapper> mappers, ActFramework framework = null)
        {
            if (node != null)
            {
                ICustomFieldInfo prop = null;
                string propertyName = node.Property.Name;

                // If nav is loaded
                Type type = typeof(T).Assembly.GetType(node.Property.DeclaringType.FullTypeName());
                // Address properties are reached through a navigation on the owning entity. The
                // source must be a navigation over the range variable, and the field resolves
                // through that navigation property on the entity's mapper.
                if (type == typeof(act.web.api.models.Address))
                {
                    SingleNavigationNode target = (SingleNavigationNode)node.Source;
                    ResourceRangeVariableReferenceNode range = target.Source as ResourceRangeVariableReferenceNode;
                    Type entityType = typeof(T).Assembly.GetType(range.TypeReference.FullName());
                    PropertyInfo prop1 = mappers[entityType].TypeMappedTo.GetProperty(target.NavigationSource.Name);

                    prop = mappers[entityType].Get(prop1, propertyName);
                }
                else
                {
                    #region Conditional Compiled Sort and Filter
                    // Special Cases handled in-line from CCW
                    if (type == typeof(act.web.api.models.Opportunities.Stage))
                    {
                        // Stage id and name, in any case, come from the framework's stage
                        // descriptors rather than the mapper, so framework must be non-null for
                        // them.
                        switch (propertyName.ToLower())
                        {
                            case "id":
                                prop = new CustomFieldInfo(framework.Opportunities.GetStageFieldDescriptor(true));
                                break;

                            case "name":
                                prop = new CustomFieldInfo(framework.Opportunities.GetStageFieldDescriptor(false));
                                break;

                            default:
                                prop = mappers[type].Get(propertyName);
                                break;
                        }
                    }
                    else
                    #endregion
                    prop = mappers[type].Get(propertyName);
                }

                return new act.web.api.Models.ActPropertyDescriptor(propertyName, prop);
            }

            return null;
        }

        /// <summary>
        /// Turns the encoded space x0020 in a field name back into a space; Firstx0020Name becomes
        /// First Name.
        /// </summary>
        private static string PropertyMapName(string name)
        {
            return name.Replace("x0020", " ");
        }
    }
}
