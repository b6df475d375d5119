/*
 * Converts parsed OData filter and orderby trees into the CRM framework's criteria objects along
 * two paths. Bind walks a filter tree recursively. Property and constant leaves become wrapper
 * objects, binary nodes pair them into comparisons or FilterClause groups, and contains,
 * startswith and endswith calls become Like comparisons. BindOrderBy turns the orderby chain into
 * SortCriteria. BindLookup walks the same kind of tree into a list of LookupNode groups, each
 * holding Criteria rows joined by logical operators; a group index passed by reference decides
 * when a new group starts. Both paths resolve OData property names to CRM fields through the
 * mapper dictionary, which is keyed by model type.
 */
using Act.Framework;
using Act.Framework.ComponentModel;
using Act.Framework.Database;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.SDK.Mapping;
using Act.Shared;
using Act.Shared.Collections;
using FilterClause = Act.Framework.FilterClause;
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
using System.Web;

namespace act.web.api.OData
{
	/// <summary>
	/// Every member is static and works only on its arguments, so no state carries over between
	/// calls.
	/// </summary>
	public static class ODataBinder
	{
		/// <summary>
		/// Carries a literal from the filter tree from Bind to BindBinaryComparison, where it is
		/// unwrapped into a comparison. GetClause gives the value's text form.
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
		/// Carries the resolved field descriptor for a property reference so a comparison can be
		/// built against it. GetClause gives only the descriptor name.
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
		/// Joins two already-bound sides under one FilterClause. Any operator other than And is
		/// treated as Or, which holds because BindBinaryNode calls this only for And and Or.
		/// </summary>
		private static IFilterCriteria BindCombination(IFilterCriteria left, IFilterCriteria right, BinaryOperatorKind operation)
		{
			return new FilterClause(new IFilterCriteria[] { left, right }, operation == BinaryOperatorKind.And ? FilterClause.LogicalConnector.And : FilterClause.LogicalConnector.Or);
		}

		/// <summary>
		/// Builds one comparison from two bound sides and picks the overload by what each side
		/// wraps. Property-to-property and constant-first pairs pass through unchanged.
		/// Property-to-constant pairs get special handling for dates and null. Any other pairing,
		/// including a null side, yields null.
		/// </summary>
		private static IFilterCriteria BindBinaryComparison(IFilterCriteria left, IFilterCriteria right, BinaryOperatorKind operation)
		{
			if (left is PropertyFilterWrapper)
			{
				PropertyFilterWrapper leftWrapper = (PropertyFilterWrapper)left;

				if (right is PropertyFilterWrapper)
				{
					// Two fields compare column to column.
					return new ComparisonFilterCriteria(leftWrapper.Value, GetOperation(operation), ((PropertyFilterWrapper)right).Value);
				}
				else if (right is ConstantFilterWrapper)
				{
					ConstantFilterWrapper rightWrapper = right as ConstantFilterWrapper;

					// OData date literals arrive as DateTimeOffset. How they become a DateTime
					// depends on the CRM data type of the field on the left, so the descriptor is
					// cast to DBFieldDescriptor.
					if (rightWrapper.Value is DateTimeOffset)
					{
						PropertyDescriptor pd = leftWrapper.Value;
						DBFieldDescriptor dbFD = (DBFieldDescriptor)pd;

						FieldDataType fieldType = dbFD.ACTFieldType;
						switch (fieldType)
						{
							case FieldDataType.DateTime:
							case FieldDataType.MemberCustomPicklistLookup:
								TimeSpan offset = ((DateTimeOffset)rightWrapper.Value).Offset;
								DateTime dt = ((DateTimeOffset)rightWrapper.Value).DateTime;
								switch (dbFD.ColumnName)
								{
									// These columns keep the full timestamp. The offset only sets
									// the Kind, Utc for a zero offset and Local otherwise, and the
									// clock value stays as written: 10:30 at +02:00 stays 10:30
									// with Kind Local and is not converted.
									case "CREATEDATE":
									case "EDITDATE":
									case "LASTMEETDATE":
									case "IMPORTDATE":
									case "LASTREACHDATE":
									case "LASTATTEMPTDATE":
									case "LASTLETTERDATE":
									case "LASTRESULTS":
									case "LASTEMAILDATE":
										var kind = offset == new TimeSpan(0, 0, 0) ? DateTimeKind.Utc : DateTimeKind.Local;
										// Overwrites the wrapper's value with a DateTime, so the
										// cast when the comparison is built always succeeds.
										rightWrapper.Value = DateTime.SpecifyKind(dt, kind);
										break;
									// Other date columns compare by calendar day. The time is
									// dropped to midnight and marked Utc, so a literal at 23:45
									// matches from the start of that day.
									default:
										var time = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
										rightWrapper.Value = DateTime.SpecifyKind(time, DateTimeKind.Utc);
										break;
								}

								return new ComparisonFilterCriteria(leftWrapper.Value, GetOperation(operation), (DateTime)rightWrapper.Value);
							case FieldDataType.DateTimeOffset:
							case FieldDataType.DateTimeOffsetMDYTZ:
							// Offset-aware field types and all other types get the instant
							// converted to the server's local time. On a server at +02:00, 10:30
							// at +00:00 becomes 12:30.
							default:
								return new ComparisonFilterCriteria(leftWrapper.Value, GetOperation(operation), ((DateTimeOffset)rightWrapper.Value).LocalDateTime);
						}
					}
					else if (rightWrapper.Value is DateTime)
					{
						return new ComparisonFilterCriteria(leftWrapper.Value, GetOperation(operation), (DateTime)rightWrapper.Value);
					}
					else if (rightWrapper.Value == null)
					{
						// Equal maps to IsNull and NotEqual to IsNotNull. Other operators keep
						// their usual mapping and so compare against the empty string given here.
						var op = GetIsIsNotOperations(operation);
						var comparison = new ComparisonFilterCriteria(leftWrapper.Value, op, string.Empty);
						// The criteria is built with an empty string. Its rightSide field is then
						// found by reflection, first among non-public and then among public
						// fields, so that it can be replaced with the text NULL.
						FieldInfo rightSide = comparison.GetType().GetField("rightSide", BindingFlags.Instance | BindingFlags.NonPublic)
										  ?? comparison.GetType().GetField("rightSide", BindingFlags.Instance | BindingFlags.Public);
						// The operation field is read back by reflection and parsed by name. The
						// right side is changed only when that operation is IsNull or IsNotNull;
						// if either field is not found, the comparison keeps its empty right side.
						FieldInfo operationField = comparison.GetType().GetField("operation", BindingFlags.Instance | BindingFlags.NonPublic);
						if (rightSide != null && operationField != null)
						{
							var opStr = operationField.GetValue(comparison)?.ToString();
							if (opStr != null && Enum.TryParse(opStr, out op))
							{
								if (op == ComparisonFilterCriteria.Operation.IsNull || op == ComparisonFilterCriteria.Operation.IsNotNull)
								{
									rightSide.SetValue(comparison, "NULL");
								}
							}
						}
						return comparison;
					}
					else
					{
						// Strings, numbers and enum values are compared as they are.
						return new ComparisonFilterCriteria(leftWrapper.Value, GetOperation(operation), rightWrapper.Value);
					}
				}
			}
			else if (left is ConstantFilterWrapper)
			{
				// A constant on the left is passed in order; the operator is not mirrored.
				ConstantFilterWrapper leftWrapper = (ConstantFilterWrapper)left;

				if (right is ConstantFilterWrapper)
				{
					var rightWrapper = right as ConstantFilterWrapper;
					return new ComparisonFilterCriteria(leftWrapper.Value, GetOperation(operation), rightWrapper.Value);
				}
				else if (right is PropertyFilterWrapper)
				{
					var rightWrapper = right as PropertyFilterWrapper;
					return new ComparisonFilterCriteria(leftWrapper.Value, GetOperation(operation), rightWrapper.Value);
				}
			}

			// Reached when a side is null or is a criteria that is already complete rather than a
			// wrapper.
			return null;
		}

		/// <summary>
		/// Binds both children first and then dispatches on the operator. For And and Or a null
		/// left or right side cancels the combination. Operators outside the six comparisons, such
		/// as arithmetic, yield null.
		/// </summary>
		private static IFilterCriteria BindBinaryNode<T>(BinaryOperatorNode node, IEdmModel model, IDictionary<System.Type, Mapper> mappers, ActFramework framework)
		{
			IFilterCriteria leftOperator = Bind<T>(node.Left, model, mappers, framework);
			IFilterCriteria rightOperator = Bind<T>(node.Right, model, mappers, framework);

			switch (node.OperatorKind)
			{
				case BinaryOperatorKind.And:
				case BinaryOperatorKind.Or:
					{
						if (leftOperator == null || rightOperator == null) return null;

						return BindCombination(leftOperator, rightOperator, node.OperatorKind);
					}
				case BinaryOperatorKind.Equal:
				case BinaryOperatorKind.GreaterThan:
				case BinaryOperatorKind.NotEqual:
				case BinaryOperatorKind.GreaterThanOrEqual:
				case BinaryOperatorKind.LessThanOrEqual:
				case BinaryOperatorKind.LessThan:
					{
						return BindBinaryComparison(leftOperator, rightOperator, node.OperatorKind);
					}
				default:
					return null;
			}
		}
		/// <summary>
		/// Recursive entry point for filter trees. It returns a full criteria for operator and
		/// function nodes, a wrapper for property and constant leaves, and null for node kinds it
		/// does not handle. T is the model type whose mapper resolves unqualified property names.
		/// </summary>
		internal static IFilterCriteria Bind<T>(this QueryNode node, IEdmModel model, IDictionary<System.Type, Mapper> mappers, ActFramework framework)
		{
			switch (node.Kind)
			{
				// Only the lambda body is bound, as a plain comparison; the any or all quantifier
				// itself adds nothing to the criteria.
				case QueryNodeKind.All:
					return Bind<T>((node as AllNode)?.Body as BinaryOperatorNode, model, mappers, framework);
				case QueryNodeKind.Any:
					return Bind<T>((node as AnyNode)?.Body as BinaryOperatorNode, model, mappers, framework);
				case QueryNodeKind.BinaryOperator:
					return BindBinaryNode<T>(node as BinaryOperatorNode, model, mappers, framework);
				case QueryNodeKind.Constant:
					{
						var constantNode = node as ConstantNode;
						if (constantNode != null)
						{
							// Enum literals are parsed by member name into the CLR enum type
							// recorded in the EDM model's type annotation.
							if (constantNode.Value is ODataEnumValue)
							{
								var data = constantNode.Value as ODataEnumValue;
								var edmEnumType = model.GetAnnotationValue<ClrTypeAnnotation>(constantNode.TypeReference.Definition).ClrType;
								var enums = Enum.Parse(edmEnumType, data.Value);
								// Won and Lost opportunity statuses are rewritten to the text
								// "Closed - Won" or "Closed - Lost". The value is then a string
								// and no longer an enum.
								if (edmEnumType == typeof(OpportunityStatus))
								{
									if (enums.ToString() == "Won" || enums.ToString() == "Lost")
									{
										enums = "Closed" + " - " + enums;
									}
								}
								return new ConstantFilterWrapper { Value = enums };
							}
							else
							{
								return new ConstantFilterWrapper { Value = constantNode.Value };
							}
						}
						else
						{
							return null;
						}
					}
				// Implicit conversions wrap many node kinds. The source is unwrapped and tried
				// against each known kind in turn, and the first match wins.
				case QueryNodeKind.Convert:
					{
						var convert = node as ConvertNode;
						if (convert == null)
						{
							goto default;
						}

						var convertNode = convert.Source;

						// An 'in' whose left side is a function call is first bound as that
						// function's comparison. It is then rewritten so its left side is the
						// column name and its right side is the list text from BuildInList.
						if (convertNode is InNode inn)
						{
							if (inn.Left != null)
							{
								IFilterCriteria left = null;
								if (inn.Left is SingleValueFunctionCallNode functionCallNode)
								{
									left = BindFunctionCall<T>(functionCallNode, model, mappers, framework);
								}

								if (inn.Right is CollectionConstantNode collectionConstantNode)
								{
									if (left is ComparisonFilterCriteria leftAsCompare)
									{
										// leftSideField, leftSide and rightSide are public fields
										// of ComparisonFilterCriteria reached by reflection.
										// leftSideField supplies the descriptor that
										// DiscoverColumn turns into a column name.
										FieldInfo leftSideField = leftAsCompare.GetType().GetField("leftSideField", BindingFlags.Instance | BindingFlags.Public);
										FieldInfo leftSide = leftAsCompare.GetType().GetField("leftSide", BindingFlags.Instance | BindingFlags.Public);
										FieldInfo rightSide = leftAsCompare.GetType().GetField("rightSide", BindingFlags.Instance | BindingFlags.Public);

										var columnName = DiscoverColumn<T>(leftSideField.GetValue(leftAsCompare) as PropertyDescriptor);

										leftSide.SetValue(leftAsCompare, columnName);
										rightSide.SetValue(leftAsCompare, BuildInList(collectionConstantNode));

										return leftAsCompare;
									}
								}
							}
						}

						// Otherwise property accesses become wrappers, function calls and nested
						// operators are bound fully, and constants become wrappers.
						SingleValueOpenPropertyAccessNode openPropertyAccess = convertNode as SingleValueOpenPropertyAccessNode;

						if (openPropertyAccess != null)
						{
							return new PropertyFilterWrapper { Value = GetProperty<T>(openPropertyAccess, mappers, framework).Property.Descriptor };
						}

						SingleValuePropertyAccessNode propertyAccess = convertNode as SingleValuePropertyAccessNode;

						if (propertyAccess != null)
						{
							return new PropertyFilterWrapper { Value = GetProperty<T>(propertyAccess, mappers, framework).Property.Descriptor };
						}

						SingleValueFunctionCallNode function = convertNode as SingleValueFunctionCallNode;

						if (function != null)
						{
							return BindFunctionCall<T>(function, model, mappers, framework);
						}

						BinaryOperatorNode binary = convertNode as BinaryOperatorNode;

						if (binary != null)
						{
							return BindBinaryNode<T>(binary, model, mappers, framework);
						}

						ConstantNode constant = convertNode as ConstantNode;

						if (constant != null)
						{
							return new ConstantFilterWrapper { Value = constant.Value };
						}

						// An 'in' whose left side is a plain property becomes an InFilterCriteria
						// over the raw constant values. The left side is a declared or an open
						// property access.
						if (convertNode is InNode inNode)
						{
							SingleValueNode left = inNode.Left;
							CollectionConstantNode right = inNode.Right as CollectionConstantNode;
							ICustomFieldInfo leftField = (left is SingleValueOpenPropertyAccessNode openLeft ? GetProperty<T>(openLeft, mappers, framework) : GetProperty<T>((SingleValuePropertyAccessNode)left, mappers, framework)).Property;

							// The value array is null when the right side is not a constant
							// collection.
							object[] leftColumn = right?.Collection.Select(x => x.Value).ToArray();

							return new InFilterCriteria(leftField.Descriptor, leftColumn);
						}

						// Any other converted source yields null.
						goto default;
					}
				case QueryNodeKind.SingleValueFunctionCall:
					{
						return BindFunctionCall<T>(node as SingleValueFunctionCallNode, model, mappers, framework);
					}
				case QueryNodeKind.SingleValueOpenPropertyAccess:
					{
						var result = new PropertyFilterWrapper
						{
							Value = GetProperty<T>((SingleValueOpenPropertyAccessNode)node, mappers, framework).Property.Descriptor
						};
						return result;
					}
				case QueryNodeKind.SingleValuePropertyAccess:
					{
						var result = new PropertyFilterWrapper
						{
							Value = GetProperty<T>((SingleValuePropertyAccessNode)node, mappers, framework).Property.Descriptor
						};
						return result;
					}
				// A bare 'in' node is bound the same way as the converted property case above.
				case QueryNodeKind.In:
					{
						var inNode = node as InNode;
						if (inNode == null)
						{
							goto default;
						}

						var left = inNode.Left;
						var right = inNode.Right as CollectionConstantNode;
						var leftField = (left is SingleValueOpenPropertyAccessNode openLeft ? GetProperty<T>(openLeft, mappers, framework) : GetProperty<T>((SingleValuePropertyAccessNode)left, mappers, framework)).Property;
						var leftColumn = right?.Collection.Select(x => x.Value).ToArray();
						return new InFilterCriteria(leftField.Descriptor, leftColumn);
					}
				default:
					return null;
			}
		}

		/// <summary>
		/// Renders a constant collection as literal list text. Values 1, it's and null give
		/// (1,'it''s',NULL). Enum values use their member name, numbers are written in the
		/// invariant culture without quotes, and everything else is quoted with any embedded single
		/// quote doubled.
		/// </summary>
		private static string BuildInList(CollectionConstantNode node)
		{
			var items = node.Collection.Select(c =>
			{
				object v = c?.Value;
				if (v is ODataEnumValue enumValue) v = enumValue.Value;
				if (v == null) return "NULL";
				if (v is byte || v is sbyte || v is short || v is ushort || v is int || v is uint
					|| v is long || v is ulong || v is float || v is double || v is decimal)
				{
					return Convert.ToString(v, CultureInfo.InvariantCulture);
				}
				return "'" + Convert.ToString(v, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
			});
			return "(" + string.Join(",", items) + ")";
		}

		/// <summary>
		/// Returns the descriptor's name as the column to filter on. The one exception is the stage
		/// ID when binding opportunities. The type and field name checks ignore case.
		/// </summary>
		private static string DiscoverColumn<T>(PropertyDescriptor pd)
		{
			string result = pd.Name;

			if (string.Compare(typeof(T).Name, typeof(Opportunity).Name, true) == 0
				&& string.Compare(pd.ComponentType.Name, "Stage", true) == 0
				&& string.Compare(pd.Name, "ID", true) == 0)
			{

				//A special case for opportunities. Since the only stageId's we care about are those that link to our standard stage master and we deal with them
				//in many places throughout our code via a single column, we adjust the value used for filtering here so that the wrong relationship may not be
				//be used and missing rows be returned
				result = "O.STAGEID"; 
			}

			return result;
		}

		/// <summary>
		/// Turns contains, startswith, endswith and cast calls that have exactly two arguments into
		/// one comparison. Other names, other argument counts, or arguments that don't bind to a
		/// property and a constant yield null.
		/// </summary>
		private static IFilterCriteria BindFunctionCall<T>(SingleValueFunctionCallNode node, IEdmModel model, IDictionary<System.Type, Mapper> mappers, ActFramework framework)
		{
			switch (node.Name)
			{
				case "cast":
				case "contains":
				case "startswith":
				case "endswith":
					QueryNode[] parameters = node.Parameters.ToArray();
					var parameterNodes = 2;
					if (parameters.Count() == parameterNodes)
					{
						FunctionCalls functionCall = FunctionCalls.None;
						// The first argument is stripped of any tolower, toupper, month, day or
						// year wrapper so that the bare property binds. Any other wrapping
						// function throws NotImplementedException.
						parameters[0] = RemoveUnsupportedQueryNodes(parameters[0], ref functionCall);

						var left = Bind<T>(parameters[0], model, mappers, framework) as PropertyFilterWrapper;
						var right = Bind<T>(parameters[1], model, mappers, framework) as ConstantFilterWrapper;

						if (left != null && right != null)
						{
							var rightValue = right.Value.ToString();

							// Wildcards depend on the function. contains gets % on both ends, so
							// abc becomes %abc%. startswith gets % only at the end (abc%), and
							// endswith only at the start (%abc).
							if (node.Name != "cast")
							{
								if (node.Name != "startswith")
								{
									rightValue = "%" + rightValue;
								}
								if (node.Name != "endswith")
								{
									rightValue = rightValue + "%";
								}

								// A Like is built only for string literals. For any other literal
								// type the method falls through and returns null.
								if (right.Value is string)
								{
									return new ComparisonFilterCriteria(left.Value, ComparisonFilterCriteria.Operation.Like, rightValue);
								}
							}
							else
							{
								// For cast, the second argument's text becomes the right side of
								// an In comparison, with no wildcards added.
								return new ComparisonFilterCriteria(left.Value, ComparisonFilterCriteria.Operation.In, rightValue);
							}
						}
					}
					break;
			}
			return null;
		}

		/// <summary>
		/// Maps the six OData comparison operators one to one. Anything else, including And and Or,
		/// throws.
		/// </summary>
		private static ComparisonFilterCriteria.Operation GetOperation(BinaryOperatorKind kind)
		{
			switch (kind)
			{
				case BinaryOperatorKind.Equal:
					return ComparisonFilterCriteria.Operation.Equal;
				case BinaryOperatorKind.NotEqual:
					return ComparisonFilterCriteria.Operation.NE;
				case BinaryOperatorKind.GreaterThan:
					return ComparisonFilterCriteria.Operation.GT;
				case BinaryOperatorKind.GreaterThanOrEqual:
					return ComparisonFilterCriteria.Operation.GE;
				case BinaryOperatorKind.LessThanOrEqual:
					return ComparisonFilterCriteria.Operation.LE;
				case BinaryOperatorKind.LessThan:
					return ComparisonFilterCriteria.Operation.LT;
				default:
					throw new NotImplementedException("Operator not implemented");
			}
		}

		/// <summary>
		/// Used only for null literals.
		/// </summary>
		private static ComparisonFilterCriteria.Operation GetIsIsNotOperations(BinaryOperatorKind kind)
		{
			switch (kind)
			{
				case BinaryOperatorKind.Equal:
					return ComparisonFilterCriteria.Operation.IsNull;
				case BinaryOperatorKind.NotEqual:
					return ComparisonFilterCriteria.Operation.IsNotNull;
				default:
					return GetOperation(kind);
			}
		}

		/// <summary>
		/// Walks the orderby chain from the first clause through ThenBy and adds one SortCriteria
		/// per key, in request order. Returns null when there is no orderby option at all.
		/// </summary>
		internal static SortCriteria[] BindOrderBy<T>(OrderByQueryOption orderBy, IDictionary<System.Type, Mapper> mappers, ActFramework framework)
		{
			if (orderBy == null) return null;
			List<SortCriteria> parameters = new List<SortCriteria>();
			OrderByClause clause = orderBy.OrderByClause;
			// Holds the descriptor resolved for the current clause.
			ActPropertyDescriptor propertyDescriptor = null;
			while (clause != null)
			{
				propertyDescriptor = null;
				if (clause.Expression is SingleValuePropertyAccessNode)
				{
					propertyDescriptor = GetProperty<T>((SingleValuePropertyAccessNode)clause.Expression, mappers, framework);

					// A declared property with no mapped CRM field stops the whole request with an
					// ODataException that names the field.
					if (propertyDescriptor.Property == null)
					{
						throw new ODataException(string.Format("{0} field does not exists.", propertyDescriptor.Name));
					}
				}
				if (clause.Expression is SingleValueOpenPropertyAccessNode)
				{
					propertyDescriptor = GetProperty<T>(clause.Expression as SingleValueOpenPropertyAccessNode, mappers, framework);
				}

				// An unresolved key ends the walk early. The keys collected so far are returned
				// and any later ThenBy keys are dropped, so an unresolved first key gives an empty
				// array.
				if (propertyDescriptor?.Property == null)
				{
					return parameters.ToArray();
				}
				var orderDir = clause.Direction == OrderByDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
				parameters.Add(new SortCriteria(propertyDescriptor.Property.Descriptor, orderDir));
				clause = clause.ThenBy;
			}
			return parameters.ToArray();
		}

		/// <summary>
		/// Entry point for the lookup path. It starts at the root with no parent operator and
		/// treats the root as the rightmost leaf.
		/// </summary>
		internal static List<LookupNode> BindLookup(QueryNode node, IActFrameworkWrapper framework, IFieldSource mapper)
		{
			return BindLookup(node, null, framework, mapper, true);
		}

		/// <summary>
		/// Builds the group list and then fixes up its end. The last criterion of the last group
		/// gets no trailing logical operator. When there is more than one group, the last group
		/// takes the joining operator of the group before it. The last group must hold at least one
		/// criterion for the indexing below.
		/// </summary>
		private static List<LookupNode> BindLookup(QueryNode node, BinaryOperatorKind? parentKind, IActFrameworkWrapper framework, IFieldSource mapper, bool isRightMostLeaf)
		{
			var lookupList = new List<LookupNode>();
			// listIndex is the group currently being filled. The recursive helpers advance it by
			// reference when a new group must start.
			int listIndex = 0;

			BindLookupList(node, parentKind, framework, mapper, isRightMostLeaf, ref listIndex, ref lookupList);


			int lastListIndex = (lookupList.Count - 1);
			int lastListNodeIndex = (lookupList[(lastListIndex)].CriteriaNode.Count - 1);
			lookupList[lastListIndex].CriteriaNode[lastListNodeIndex].LogicalOperator = 0;
			if (lastListIndex > 0)
			{
				lookupList[lastListIndex].OperatorKind = lookupList[lastListIndex - 1].OperatorKind;
			}

			return lookupList;

		}

		/// <summary>
		/// Adds one node to the current group. If listIndex has moved past the end, a new empty
		/// group is appended first, and the parent operator is cleared so that the group's own
		/// first binary node sets its operator kind.
		/// </summary>
		private static void BindLookupList(QueryNode node, BinaryOperatorKind? parentKind, IActFrameworkWrapper framework, IFieldSource mapper, bool isRightMostLeaf, ref int listIndex, ref List<LookupNode> result)
		{
			if (listIndex >= result.Count)
			{
				parentKind = null;
				result.Add(new LookupNode());
			}

			switch (node.Kind)
			{
				case QueryNodeKind.BinaryOperator:
					{
						BindBinaryNodeLookup(node as BinaryOperatorNode, parentKind, framework, mapper, isRightMostLeaf, ref listIndex, ref result);
						break;
					}
				case QueryNodeKind.Constant:
					{
						BindBinaryNodeLookup(node as BinaryOperatorNode, parentKind, framework, mapper, isRightMostLeaf, ref listIndex, ref result);
						break;
					}
				case QueryNodeKind.SingleValuePropertyAccess:
					{
						BindBinaryNodeLookup(node as BinaryOperatorNode, parentKind, framework, mapper, isRightMostLeaf, ref listIndex, ref result);
						break;
					}
				// A function call such as contains becomes one Criteria row. If it is not the
				// rightmost leaf, it links to the next row through the group's operator kind. If
				// it is the rightmost leaf, it takes the parent's operator when one exists and
				// otherwise keeps None. The operator is converted by name, so only And and Or
				// parse.
				case QueryNodeKind.SingleValueFunctionCall:
					{
						var lookupFunction = BindFunctionCallLookup(node as SingleValueFunctionCallNode, framework, mapper);

						if (!isRightMostLeaf)
						{
							lookupFunction.LogicalOperator = (LogicalOperator)System.Enum.Parse(typeof(LogicalOperator), result[listIndex].OperatorKind.ToString());
						}
						else if (parentKind != null)
						{
							lookupFunction.LogicalOperator = (LogicalOperator)System.Enum.Parse(typeof(LogicalOperator), parentKind.ToString());
						}

						result[listIndex].CriteriaNode.Add(lookupFunction);

						break;
					}
				// A negated function call such as not contains(...) adds the inner call's row and
				// marks the whole group NotEqual.
				case QueryNodeKind.UnaryOperator:
					{
						var lookupFunction = BindFunctionCallLookup((((UnaryOperatorNode)node)?.Operand) as SingleValueFunctionCallNode, framework, mapper);
						result[listIndex].CriteriaNode.Add(lookupFunction);
						result[listIndex].OperatorKind = BinaryOperatorKind.NotEqual;
						break;
					}
			}
		}

		/// <summary>
		/// Adds a comparison as one Criteria row. For And and Or it walks the left child and then
		/// the right child, so rows stay in reading order.
		/// </summary>
		private static void BindBinaryNodeLookup(BinaryOperatorNode node, BinaryOperatorKind? parentKind, IActFrameworkWrapper framework, IFieldSource mapper, bool isRightMostLeaf, ref int listIndex, ref List<LookupNode> result)
		{
			// A bare constant or property, such as $filter=true, comes here as null and makes no
			// criterion, so it is refused as the callers refuse a filter that binds to nothing.
			if (node == null)
				throw new ArgumentException("Unable to process filter");

			// A group's operator kind is set only once, by the first binary node that reaches it:
			// the parent's operator if one is given, otherwise this node's own.
			if (result[listIndex].OperatorKind == null)
			{
				result[listIndex].OperatorKind = parentKind ?? node.OperatorKind;
			}

			// Any operator other than And or Or is a comparison leaf, such as Name eq 'x'.
			bool isLeafNode = (node.OperatorKind != BinaryOperatorKind.And && node.OperatorKind != BinaryOperatorKind.Or);


			if (isLeafNode)
			{
				var criteria = GetLookupCriteria(node, GetLookupLogicalOperator(parentKind, isLeafNode, isRightMostLeaf), framework, mapper);
				result[listIndex].CriteriaNode.Add(criteria);
			}
			else
			{
				// Implicit conversions around the children are unwrapped so that their real kind
				// decides the branch.
				var leftSide = ParseConvertedNode(node.Left);
				var rightSide = ParseConvertedNode(node.Right);

				bool nextAndNeedsOr = false;

				if (leftSide is BinaryOperatorNode)
				{
					BinaryOperatorNode nodeLeft = leftSide as BinaryOperatorNode;


					// Consider (A or B) and C. The left child's operator differs from this node's,
					// so the group takes the child's operator and the left subtree is bound as its
					// own rightmost part. The right side is then moved to a new group.
					nextAndNeedsOr = ((node.OperatorKind != nodeLeft.OperatorKind)
										&& (nodeLeft.OperatorKind == BinaryOperatorKind.And || nodeLeft.OperatorKind == BinaryOperatorKind.Or));

					if (nextAndNeedsOr)
					{
						result[listIndex].OperatorKind = nodeLeft.OperatorKind;
					}

					BindLookupList(nodeLeft, node.OperatorKind, framework, mapper, nextAndNeedsOr, ref listIndex, ref result);
				}
				else if (leftSide is SingleValueFunctionCallNode)
				{
					// A function call on the left inherits the group's operator when there is no
					// parent, so it links to the row that follows.
					if (!parentKind.HasValue)
					{
						parentKind = result[listIndex].OperatorKind;
					}

					BindLookupList(leftSide as SingleValueFunctionCallNode, parentKind, framework, mapper, isRightMostLeaf, ref listIndex, ref result);
				}

				if (rightSide is BinaryOperatorNode)
				{
					BinaryOperatorNode nodeRight = rightSide as BinaryOperatorNode;
					// A right child that is an And or Or different from this node, as in A and (B
					// or C), also needs a new group.
					bool nextOrNeedsNewGroup = (node.OperatorKind != nodeRight.OperatorKind
									   && (nodeRight.OperatorKind == BinaryOperatorKind.And || nodeRight.OperatorKind == BinaryOperatorKind.Or));


					// Before the new group starts, the current group's last row loses its trailing
					// operator. The group's operator kind becomes this node's, and BindLookup
					// passes it on to the last group as the join.
					if (nextAndNeedsOr || nextOrNeedsNewGroup)
					{
						var lastNodeLogicalOperator = result[listIndex].CriteriaNode.Count;
						if (lastNodeLogicalOperator > 0)
						{
							if (System.Enum.IsDefined(typeof(BinaryOperatorKind), result[listIndex].CriteriaNode[lastNodeLogicalOperator - 1].LogicalOperator.ToString()))
							{
								BinaryOperatorKind bok = (BinaryOperatorKind)System.Enum.Parse(typeof(BinaryOperatorKind), result[listIndex].CriteriaNode[lastNodeLogicalOperator - 1].LogicalOperator.ToString());
								result[listIndex].OperatorKind = bok;
							}

							result[listIndex].CriteriaNode[lastNodeLogicalOperator - 1].LogicalOperator = 0;
							result[listIndex].OperatorKind = node.OperatorKind;
						}

						// Moving listIndex past the end makes BindLookupList append the new group,
						// and the right subtree becomes its rightmost part.
						listIndex = listIndex + 1;
						isRightMostLeaf = true;
					}

					BindLookupList(nodeRight, node.OperatorKind, framework, mapper, isRightMostLeaf, ref listIndex, ref result);
				}
				else if (rightSide is SingleValueFunctionCallNode)
				{
					// A function call on the right uses the parent's operator as it stands.
					BindLookupList(rightSide as SingleValueFunctionCallNode, parentKind, framework, mapper, isRightMostLeaf, ref listIndex, ref result);
				}
			}
		}

		/// <summary>
		/// Strips one ConvertNode layer and returns any other node unchanged.
		/// </summary>
		private static SingleValueNode ParseConvertedNode(SingleValueNode node)
		{
			if (node is ConvertNode cn)
			{
				return cn.Source;
			}

			return node;
		}

		/// <summary>
		/// Unwraps a supported function around a property so the property can be bound, and reports
		/// which function it was through functionCall. For year(CreateDate) it returns the
		/// CreateDate node and sets year. A ConvertNode around a function call is peeled off first.
		/// A node that is not a function call is returned as a SingleValueNode, or null if it is
		/// not one.
		/// </summary>
		private static SingleValueNode RemoveUnsupportedQueryNodes(QueryNode node, ref FunctionCalls functionCall)
		{
			if (node is ConvertNode cn)
			{
				if (cn.Source is SingleValueFunctionCallNode)
				{
					node = cn.Source;
				}
			}

			if (node is SingleValueFunctionCallNode singleValue)
			{

				System.Enum.TryParse<FunctionCalls>(singleValue.Name, out functionCall);

				switch (functionCall)
				{
					case FunctionCalls.tolower:
					case FunctionCalls.toupper:
					case FunctionCalls.month:
					case FunctionCalls.day:
					case FunctionCalls.year:
						{
							// Only the first argument is kept. For tolower and toupper the case
							// change is dropped; for month, day and year the date part is carried
							// on in functionCall.
							return singleValue.Parameters.FirstOrDefault() as SingleValueNode;
						}
					case FunctionCalls.None:
					default:
						{
							// Any other function name, or a name that does not parse, stops the
							// request here.
							throw new NotImplementedException($"This function ({singleValue.Name}) is not supported at this time.");
						}
				}
			}
			else
			{
				return node as SingleValueNode;
			}
		}

		/// <summary>
		/// Builds a lookup Criteria row for contains, startswith or endswith with two arguments.
		/// Its logical operator starts as None and the caller sets it. Other names or argument
		/// counts give null.
		/// </summary>
		private static Criteria BindFunctionCallLookup(SingleValueFunctionCallNode node, IActFrameworkWrapper framework, IFieldSource mapper)
		{
			switch (node.Name)
			{
				case "contains":
				case "startswith":
				case "endswith":
					QueryNode[] parameters = node.Parameters.ToArray();
					if (parameters.Count() == 2)
					{
						ICustomFieldInfo propertyDescriptor = null;
						string propertyName = string.Empty;
						FunctionCalls functionCall = FunctionCalls.None;
						parameters[0] = RemoveUnsupportedQueryNodes(parameters[0], ref functionCall);

						if (parameters[0] is SingleValuePropertyAccessNode)
						{
							SingleValuePropertyAccessNode node0 = parameters[0] as SingleValuePropertyAccessNode;
							propertyName = node0.Property.Name;
							// The name goes through PropertyMapName before the mapper lookup. If
							// nothing maps and the property sits behind a navigation, it is looked
							// up again under the mapped type's property named after the navigation
							// source.
							propertyDescriptor = mapper.Get(PropertyMapName(node0.Property.Name));
							if (propertyDescriptor == null && node0.Source is SingleNavigationNode) // extended properties
							{
								var snode = (SingleNavigationNode)node0.Source;
								var navScope = snode.NavigationSource.Name;
								var edmMapperType = ((Mapper)mapper).TypeMappedTo.GetProperty(navScope);
								propertyName = node0.Property.Name;
								propertyDescriptor = mapper.Get(edmMapperType, PropertyMapName(node0.Property.Name));
							}
						}

						if (parameters[0] is SingleValueOpenPropertyAccessNode)
						{
							SingleValueOpenPropertyAccessNode functionProperty = parameters[0] as SingleValueOpenPropertyAccessNode;
							if (functionProperty != null)
							{
								propertyDescriptor = mapper.Get(PropertyMapName(functionProperty.Name));
								propertyName = functionProperty.Name;
							}
						}
						if (parameters[0] is ConvertNode)
						{
							var secondFunctionProperty = (parameters[0] as ConvertNode).Source as SingleValueOpenPropertyAccessNode;
							if (secondFunctionProperty != null)
							{
								propertyDescriptor = mapper.Get(PropertyMapName(secondFunctionProperty.Name));
								propertyName = secondFunctionProperty.Name;
							}
						}

						// The second argument must be a constant. Its text is the search value,
						// sent without wildcards because the operator carries the matching mode.
						string value = ((ConstantNode)parameters[1]).Value.ToString();
						byte bindingType = (byte)32;
						byte returnColumnType = (byte)32;

						// The framework resolves the column from the descriptor, which may be
						// null, with the raw property name passed alongside.
						var column = framework.GetCriteriaColumn(propertyDescriptor, propertyName);

						OperatorEnum operatorEnum;
						switch (node.Name)
						{
							case "contains":
								operatorEnum = OperatorEnum.Includes;
								break;
							case "startswith":
								operatorEnum = OperatorEnum.StartsWith;
								break;
							case "endswith":
								operatorEnum = OperatorEnum.EndsWith;
								break;
							default:
								operatorEnum = OperatorEnum.Includes;
								break;
						}

						return new Criteria(LogicalOperator.None, bindingType, returnColumnType, column, operatorEnum, value);
					}
					break;
			}
			return null;
		}

		/// <summary>
		/// Turns one comparison such as City eq 'x' into a Criteria row. The left side is stripped
		/// of supported functions and resolved to a field. The operator is mapped together with any
		/// month, day or year part. The right side's constant sets the value and can change the
		/// operator.
		/// </summary>
		internal static Criteria GetLookupCriteria(BinaryOperatorNode node, LogicalOperator logicalOperator, IActFrameworkWrapper framework, IFieldSource mapper)
		{
			FunctionCalls functionCall = FunctionCalls.None;
			SingleValueNode leftSide = RemoveUnsupportedQueryNodes(node.Left, ref functionCall);
			SingleValueNode rightSide = node.Right;
			string propertyName = string.Empty;
			byte columnTypeToSearch = (byte)0;
			byte columnTypeToReturn = (byte)0;
			ICustomFieldInfo propertyDescriptor = null;

			if (leftSide is SingleValuePropertyAccessNode)
			{
				SingleValuePropertyAccessNode node0 = leftSide as SingleValuePropertyAccessNode;
				propertyName = node0.Property.Name;

				// Matching on altemailaddress ignores case, and it resolves through the
				// PersonalEmailAddress mapping.
				string nodeName = propertyName.ToLower();  //special case for the alt email address
				if (nodeName == "altemailaddress")
				{
					propertyDescriptor = mapper.Get(PropertyMapName("PersonalEmailAddress"));
				}
				else if (node0.Source is ResourceRangeVariableReferenceNode)
				{
					propertyDescriptor = mapper.Get(PropertyMapName(node0.Property.Name));
				}
				else if (node0.Source is SingleNavigationNode)
				{
					var navigationNode = (SingleNavigationNode)node0.Source;
					var navScope = navigationNode.NavigationSource.Name;
					var edmMapperType = ((Mapper)mapper).TypeMappedTo.GetProperty(navScope);
					propertyName = node0.Property.Name;
					propertyDescriptor = mapper.Get(edmMapperType, PropertyMapName(node0.Property.Name));
				}
			}
			// A converted left side is unwrapped to an open or declared property, which is looked
			// up on the main mapper.
			if (leftSide is ConvertNode)
			{
				var convertNode = leftSide as ConvertNode;
				var funcNode = convertNode.Source as SingleValueOpenPropertyAccessNode;
				if (funcNode != null)
				{
					propertyName = funcNode.Name;
					propertyDescriptor = mapper.Get(PropertyMapName(funcNode.Name));
				}
				else
				{
					var accessNode = convertNode.Source as SingleValuePropertyAccessNode;
					if (accessNode != null)
					{
						propertyName = accessNode.Property.Name;
						propertyDescriptor = mapper.Get(PropertyMapName(accessNode.Property.Name));
					}
				}
			}

			if (leftSide is SingleValueOpenPropertyAccessNode)
			{
				SingleValueOpenPropertyAccessNode node0 = leftSide as SingleValueOpenPropertyAccessNode;

				propertyName = node0.Name;
				propertyDescriptor = mapper.Get(PropertyMapName(node0.Name));
			}
			// propertyDescriptor is still null here if nothing matched.
			var column = framework.GetCriteriaColumn(propertyDescriptor, propertyName);

			var oper = GetLookupOperation(node.OperatorKind, functionCall);

			object value = null;

			// Only constant, converted-constant and open-property right sides set a value; any
			// other kind leaves the value null.
			switch (rightSide.Kind)
			{
				case QueryNodeKind.Constant:
					{
						SetNodeConstantOperatorAndValue(rightSide as ConstantNode, propertyDescriptor, ref oper, ref value);
						break;
					}
				case QueryNodeKind.Convert:
					{
						SetNodeConstantOperatorAndValue((rightSide as ConvertNode).Source as ConstantNode, propertyDescriptor, ref oper, ref value);
						break;
					}
				case QueryNodeKind.SingleValueOpenPropertyAccess:
					{
						// For a bool field, a bare True or False that was parsed as an open
						// property name is treated as the boolean literal.
						if (propertyDescriptor?.PropertyType == typeof(bool))
						{
							var convertNode = rightSide as SingleValueOpenPropertyAccessNode;
							if (convertNode?.Name == $"{bool.TrueString}" || convertNode?.Name == $"{bool.FalseString}")
							{
								if (bool.TryParse(convertNode.Name, out var result))
								{
									value = result ? ValueEnum.True : ValueEnum.False;
								}
							}
						}
						break;
					}
			}

			return new Criteria(logicalOperator, columnTypeToSearch, columnTypeToReturn, column, oper, value);
		}

		/// <summary>
		/// Converts a literal into the value the lookup engine expects and, for dates and nulls,
		/// can switch the operator. Booleans become ValueEnum.True or ValueEnum.False.
		/// </summary>
		private static void SetNodeConstantOperatorAndValue(ConstantNode node, ICustomFieldInfo propertyDescriptor, ref OperatorEnum oe, ref object value)
		{
			if (node.Value is bool)
			{
				value = (bool)node.Value ? ValueEnum.True : ValueEnum.False;
			}
			else if (node.Value is DateTimeOffset)
			{
				// For offset dates, equality compares the local-time text. Range operators use the
				// UTC text in round-trip format and switch to the date operators. Greater-than and
				// less-or-equal add one second, so le 10:00:00Z is sent as LessThanDate 10:00:01Z.
				switch (oe)
				{
					case OperatorEnum.IsEqual:
					case OperatorEnum.IsNotEqual:
						value = ((DateTimeOffset)node.Value).LocalDateTime.ToString("O", CultureInfo.InvariantCulture);
						break;
					case OperatorEnum.IsGreaterThan:
						value = ((DateTimeOffset)node.Value).UtcDateTime.AddSeconds(1).ToString("O", CultureInfo.InvariantCulture);
						oe = OperatorEnum.GreaterThanDate;
						break;
					case OperatorEnum.IsGreaterThanOrEqual:
						value = ((DateTimeOffset)node.Value).UtcDateTime.ToString("O", CultureInfo.InvariantCulture);
						oe = OperatorEnum.GreaterThanDate;
						break;
					case OperatorEnum.IsLessThanOrEqual:
						value = ((DateTimeOffset)node.Value).UtcDateTime.AddSeconds(1).ToString("O", CultureInfo.InvariantCulture);
						oe = OperatorEnum.LessThanDate; 
						break;
					case OperatorEnum.IsLessThan:
						value = ((DateTimeOffset)node.Value).UtcDateTime.ToString("O", CultureInfo.InvariantCulture); 
						oe = OperatorEnum.LessThanDate; 
						break;
				}
				return;

			}
			else if ((propertyDescriptor?.PropertyType == typeof(DateTime)) && node.Value != null)
			{
				if ((node.Value is DateTime))
				{
					DateTime.TryParse(node.Value.ToString(), out DateTime result);
					value = result;
					switch (oe)
					{
						case OperatorEnum.IsGreaterThan:
						case OperatorEnum.IsGreaterThanOrEqual:
							oe = OperatorEnum.GreaterThanDate;
							break;
						case OperatorEnum.IsLessThanOrEqual:
						case OperatorEnum.IsLessThan:
							oe = OperatorEnum.LessThanDate;
							break;
					}
				}
				if ((node.Value is int))
				{
					value = node.Value.ToString();
				}
			}
			else
			{
				// quick catch to handle nulls for operators - IsNull

				if (node.Value == null)
				{
					// eq null becomes IsNull and ne null becomes IsNotNull. Any other operator
					// with null also becomes IsNull.
					value = ValueEnum.IsNull;
					oe = oe == OperatorEnum.IsNotEqual ? OperatorEnum.IsNotNull : OperatorEnum.IsNull;
				}
				else if (node.Value is byte || propertyDescriptor?.PropertyType == typeof(byte)
						|| node.Value is int || propertyDescriptor?.PropertyType == typeof(int)
						|| node.Value is decimal || propertyDescriptor?.PropertyType == typeof(decimal))
				{
					// literal text is used for certain data types
					value = node.LiteralText;
				}
				else
				{
					// Other values, such as strings, pass unchanged.
					value = node.Value;
				}
			}
		}

		/// <summary>
		/// The rightmost leaf gets None because nothing follows it. Other leaves take And or Or
		/// from the parent. A leaf that is not rightmost and has no And or Or parent throws
		/// NotImplementedException.
		/// </summary>
		private static LogicalOperator GetLookupLogicalOperator(BinaryOperatorKind? kind, bool isLeafNode, bool isRightMostLeaf)
		{
			if (isLeafNode && isRightMostLeaf)
			{
				return LogicalOperator.None;
			}
			if (kind != null)
			{
				switch (kind)
				{
					case BinaryOperatorKind.And:
						return LogicalOperator.And;
					case BinaryOperatorKind.Or:
						return LogicalOperator.Or;
					default:
						throw new NotImplementedException("Operator not implemented");
				}
			}

			throw new NotImplementedException("Operator not implemented");
		}

		/// <summary>
		/// Maps comparison operators to lookup operators. eq combined with month, day or year
		/// becomes the matching date-part operator, so year(CreateDate) eq n gives YearEquals.
		/// Date-part functions with any other operator fall back to the plain operator.
		/// </summary>
		private static OperatorEnum GetLookupOperation(BinaryOperatorKind kind, FunctionCalls functionCall)
		{
			switch (kind)
			{
				case BinaryOperatorKind.Equal:
					if (functionCall == FunctionCalls.month) { return OperatorEnum.MonthEquals; }
					if (functionCall == FunctionCalls.day) { return OperatorEnum.DayEquals; }
					if (functionCall == FunctionCalls.year) { return OperatorEnum.YearEquals; }
					return OperatorEnum.IsEqual;
				case BinaryOperatorKind.NotEqual:
					return OperatorEnum.IsNotEqual;
				case BinaryOperatorKind.GreaterThan:
					return OperatorEnum.IsGreaterThan;
				case BinaryOperatorKind.GreaterThanOrEqual:
					return OperatorEnum.IsGreaterThanOrEqual;
				case BinaryOperatorKind.LessThanOrEqual:
					return OperatorEnum.IsLessThanOrEqual;
				case BinaryOperatorKind.LessThan:
					return OperatorEnum.IsLessThan;
				default:
					throw new NotImplementedException("Operator not implemented");
			}
		}

		/// <summary>
		/// Resolves a dynamic property name on T's mapper. If the property is reached through a
		/// navigation or a range variable with a navigation source, it is resolved again on the
		/// mapper whose key type name equals that entity type's name. The field in the result may
		/// be null.
		/// </summary>
		private static ActPropertyDescriptor GetProperty<T>(SingleValueOpenPropertyAccessNode node, IDictionary<System.Type, Mapper> mappers, ActFramework framework = null)
		{
			if (node == null) return null;
			string propertyName = node.Name;

			ICustomFieldInfo leftSide = mappers[typeof(T)].Get(propertyName);

			if (node.Source is SingleNavigationNode)
			{
				SingleNavigationNode sourceNode = (SingleNavigationNode)node.Source;
				if (sourceNode != null && sourceNode.NavigationSource != null)
				{
					var navScope = sourceNode.NavigationSource.EntityType().Name;
					// Mapper keys must have distinct type names, because SingleOrDefault throws
					// when more than one matches.
					leftSide = mappers.SingleOrDefault(k => k.Key.Name == navScope).Value.Get(propertyName); 
				}
			}

			if (node.Source is ResourceRangeVariableReferenceNode)
			{
				ResourceRangeVariableReferenceNode sourceNode = (ResourceRangeVariableReferenceNode)node.Source;
				if (sourceNode != null && sourceNode.NavigationSource != null)
				{
					var navScope = sourceNode.NavigationSource.EntityType().Name;
					leftSide = mappers.SingleOrDefault(k => k.Key.Name == navScope).Value.Get(propertyName);
				}
			}

			return new ActPropertyDescriptor(propertyName, leftSide);
		}

		/// <summary>
		/// Resolves a declared property to a CRM field. It finds the CLR type in T's assembly whose
		/// full name matches the EDM declaring type, then picks the mapper for that type, with
		/// special handling for addresses, stages and processes.
		/// </summary>
		private static ActPropertyDescriptor GetProperty<T>(SingleValuePropertyAccessNode node, IDictionary<System.Type, Mapper> mappers, ActFramework framework = null)
		{
			if (node == null) return null;
			ICustomFieldInfo leftSide = null;

			string leftSideField = node.Property.Name;
			System.Type parentType = typeof(T).Assembly.GetType(node.Property.DeclaringType.FullTypeName());
			// Address properties are reached by navigation from a parent entity. The parent's
			// mapper is chosen from the range variable's type, and the field is looked up under
			// the parent's property named after the navigation source.
			if (parentType == typeof(models.Address))
			{
				SingleNavigationNode sourceNode = (SingleNavigationNode)node.Source;
				var addressParent = sourceNode.Source as ResourceRangeVariableReferenceNode;
				var mappingType = typeof(T).Assembly.GetType(addressParent.TypeReference.FullName());
				var prop = mappers[mappingType].TypeMappedTo.GetProperty(((SingleResourceNode)sourceNode).NavigationSource.Name);
				leftSide = mappers[mappingType].Get(prop, leftSideField);
			}
			else if (parentType == typeof(models.Opportunities.Stage))
			{
				// Stage id and name come from the framework's stage descriptor, with true for id
				// and false for name. Other stage fields use the mapper.
				switch (leftSideField.ToLower())
				{
					case "id":
						leftSide = new CustomFieldInfo(framework.Opportunities.GetStageFieldDescriptor(true));
						break;
					case "name":
						leftSide = new CustomFieldInfo(framework.Opportunities.GetStageFieldDescriptor(false));
						break;
					default:
						leftSide = mappers[parentType].Get(leftSideField);
						break;
				}
			}
			else if (parentType == typeof(models.Opportunities.Process))
			{
				// The process descriptor method that takes a bool is looked up by reflection. If
				// it exists it is called with true for id and false for name; otherwise the
				// parameterless overload is used for both.
				var method = framework?.Opportunities.GetType().GetMethod("GetProcessFieldDescriptor", BindingFlags.Public | BindingFlags.Instance, null, new System.Type[] { typeof(bool) }, null);
				switch (leftSideField.ToLower())
				{
					case "id":
						{
							MutableEntityFieldDescriptor descriptor;
							if (method != null)
							{
								descriptor = (MutableEntityFieldDescriptor)method.Invoke(framework.Opportunities, new object[] { true });
							}
							else
							{
								descriptor = framework?.Opportunities.GetProcessFieldDescriptor();
							}
							leftSide = new CustomFieldInfo(descriptor);
							break;
						}
					case "name":
						{
							MutableEntityFieldDescriptor descriptor;
							if (method != null)
							{
								descriptor = (MutableEntityFieldDescriptor)method.Invoke(framework.Opportunities, new object[] { false });
							}
							else
							{
								descriptor = framework?.Opportunities.GetProcessFieldDescriptor();
							}
							leftSide = new CustomFieldInfo(descriptor);
							break;
						}
					default:
						leftSide = mappers[parentType].Get(leftSideField);
						break;
				}
			}
			else
			{
				// All other types use their own mapper, so the type must be a key in mappers.
				leftSide = mappers[parentType].Get(leftSideField);
			}

			return new ActPropertyDescriptor(leftSideField, leftSide);
		}

		/// <summary>
		/// Replaces the x0020 token in EDM names with a space before mapper lookups, so
		/// Firstx0020Name becomes First Name.
		/// </summary>
		private static string PropertyMapName(string name)
		{
			return name.Replace("x0020", " ");
		}
	}
}
