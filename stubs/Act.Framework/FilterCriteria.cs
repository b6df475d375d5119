// Stand-in for the CRM engine's filter criteria: comparisons and clauses that Store.Query applies to a table's rows.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Act.Framework.Store;

namespace Act.Framework
{
    /// <summary>A condition on a record; GetClause gives it as SQL-like text.</summary>
    public interface IFilterCriteria
    {
        string GetClause();
    }

    /// <summary>Joins criteria with one connector. A null entry adds no condition.</summary>
    public partial class FilterClause : IFilterCriteria, IRowCriteria
    {
        public enum LogicalConnector
        {
            And,
            Or
        }

        readonly IFilterCriteria[] criteria;
        readonly LogicalConnector connector;

        public FilterClause(IFilterCriteria[] criteria, LogicalConnector connector)
        {
            this.criteria = criteria ?? new IFilterCriteria[0];
            this.connector = connector;
        }

        internal IFilterCriteria[] Criteria => criteria;

        public string GetClause()
        {
            var parts = criteria.Where(c => c != null).Select(c => c.GetClause()).ToArray();
            return "(" + string.Join(connector == LogicalConnector.And ? " AND " : " OR ", parts) + ")";
        }

        bool IRowCriteria.Matches(Row row)
        {
            var present = criteria.Where(c => c != null).ToArray();
            if (present.Length == 0)
                return true;
            return connector == LogicalConnector.And ? present.All(c => Query.Matches(row, c)) : present.Any(c => Query.Matches(row, c));
        }
    }

    /// <summary>
    /// Compares two sides, each a field (a PropertyDescriptor) or a value. The binder rewrites
    /// leftSide (the left column's name) and rightSide (the value) by reflection, and reads the
    /// operation field back the same way.
    /// </summary>
    public partial class ComparisonFilterCriteria : IFilterCriteria, IRowCriteria
    {
        public enum Operation
        {
            Equals,
            NotEquals,
            GreaterThan,
            GreaterThanOrEqual,
            LessThan,
            LessThanOrEqual,
            Like,
            In,
            IsNull,
            IsNotNull,

            Equal = Equals,
            EqualTo = Equals,
            NotEqual = NotEquals,
            NotEqualTo = NotEquals,
            NE = NotEquals,
            GT = GreaterThan,
            GE = GreaterThanOrEqual,
            GreaterThanOrEqualTo = GreaterThanOrEqual,
            GreaterThanEqualTo = GreaterThanOrEqual,
            LT = LessThan,
            LE = LessThanOrEqual,
            LessThanOrEqualTo = LessThanOrEqual,
            LessThanEqualTo = LessThanOrEqual,
            SmallerThanOrEqual = LessThanOrEqual
        }

        /// <summary>The field on the left, or null when the left side is a value.</summary>
        public PropertyDescriptor leftSideField;

        /// <summary>The left field's column name, or the left value.</summary>
        public object leftSide;

        /// <summary>The field on the right, or null when the right side is a value.</summary>
        readonly PropertyDescriptor rightSideField;

        /// <summary>The right value; for In, a list such as (1,'a') or a collection.</summary>
        public object rightSide;

        Operation operation;

        public ComparisonFilterCriteria(object leftSide, Operation operation, object rightSide)
        {
            leftSideField = leftSide as PropertyDescriptor;
            this.leftSide = leftSideField != null ? Query.ColumnOf(leftSideField) : leftSide;
            rightSideField = rightSide as PropertyDescriptor;
            this.rightSide = rightSideField != null ? Query.ColumnOf(rightSideField) : rightSide;
            this.operation = operation;
        }

        public string GetClause()
        {
            var left = leftSideField != null ? Convert.ToString(leftSide, CultureInfo.InvariantCulture) : Query.Literal(leftSide);
            var right = rightSideField != null ? Convert.ToString(rightSide, CultureInfo.InvariantCulture) : Query.Literal(rightSide);
            switch (operation)
            {
                case Operation.IsNull: return left + " IS NULL";
                case Operation.IsNotNull: return left + " IS NOT NULL";
                case Operation.In: return left + " IN " + (rightSide is string s && s.StartsWith("(") ? s : "(" + right + ")");
                case Operation.Like: return left + " LIKE " + right;
                case Operation.NotEquals: return left + " <> " + right;
                case Operation.GreaterThan: return left + " > " + right;
                case Operation.GreaterThanOrEqual: return left + " >= " + right;
                case Operation.LessThan: return left + " < " + right;
                case Operation.LessThanOrEqual: return left + " <= " + right;
                default: return left + " = " + right;
            }
        }

        bool IRowCriteria.Matches(Row row)
        {
            var left = leftSideField != null ? row[Query.ColumnOf(leftSide as string ?? leftSideField.Name)] : leftSide;
            var right = rightSideField != null ? row[Query.ColumnOf(rightSide as string ?? rightSideField.Name)] : rightSide;
            switch (operation)
            {
                case Operation.IsNull: return Query.IsNull(left);
                case Operation.IsNotNull: return !Query.IsNull(left);
                case Operation.Like: return Query.Like(left, Convert.ToString(right, CultureInfo.InvariantCulture));
                case Operation.In: return Query.ListOf(right).Any(item => Query.AreEqual(left, item));
                case Operation.Equals: return Query.AreEqual(left, right);
                case Operation.NotEquals: return !Query.AreEqual(left, right);
                default:
                    var order = Query.Compare(left, right);
                    if (order == null) return false;
                    switch (operation)
                    {
                        case Operation.GreaterThan: return order > 0;
                        case Operation.GreaterThanOrEqual: return order >= 0;
                        case Operation.LessThan: return order < 0;
                        default: return order <= 0;
                    }
            }
        }
    }
}
