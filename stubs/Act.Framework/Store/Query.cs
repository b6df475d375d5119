// Stand-in for the CRM engine's query processor: filters rows by filter criteria or lookup criteria and orders them by sort criteria.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Act.Framework.Database;
using Act.Framework.Lookups;
using Act.Shared.Collections;

namespace Act.Framework.Store
{
    /// <summary>A criteria kind that can test one record.</summary>
    internal interface IRowCriteria
    {
        bool Matches(Row row);
    }

    internal static class Query
    {
        /// <summary>
        /// The rows that meet every filter (a null filter adds no condition), in the order of the
        /// sort keys; rows that tie keep their order.
        /// </summary>
        internal static IEnumerable<Row> Apply(IEnumerable<Row> rows, IFilterCriteria[] filters, SortCriteria[] sort)
        {
            var list = rows.Where(r => filters == null || filters.All(f => Matches(r, f))).ToList();
            IOrderedEnumerable<Row> ordered = null;
            foreach (var key in (sort ?? new SortCriteria[0]).Where(s => s?.Property != null))
            {
                var column = ColumnOf(key.Property);
                Func<Row, object> value = r => r[column];
                var descending = key.Order == ListSortDirection.Descending;
                if (ordered == null)
                    ordered = descending ? list.OrderByDescending(value, SortComparer.Instance) : list.OrderBy(value, SortComparer.Instance);
                else
                    ordered = descending ? ordered.ThenByDescending(value, SortComparer.Instance) : ordered.ThenBy(value, SortComparer.Instance);
            }
            return ordered?.ToList() ?? list;
        }

        /// <summary>The rows that meet a lookup's criteria rows.</summary>
        internal static IEnumerable<Row> Apply(IEnumerable<Row> rows, Criteria[] criteria)
            => rows.Where(r => Matches(r, criteria)).ToList();

        internal static bool Matches(Row row, IFilterCriteria criteria)
        {
            if (criteria == null)
                return true;
            if (criteria is IRowCriteria rowCriteria)
                return rowCriteria.Matches(row);
            throw new NotSupportedException(string.Format("A {0} cannot be applied to records.", criteria.GetType().Name));
        }

        /// <summary>
        /// Evaluates criteria rows in order: each row's logical operator joins it to the next (None
        /// counts as And), And binds before Or, and a row's left and right parenthesis bytes ('('
        /// and ')') group rows. No rows match every record.
        /// </summary>
        internal static bool Matches(Row row, Criteria[] criteria)
        {
            if (criteria == null || criteria.Length == 0)
                return true;
            var tokens = new List<object>();
            for (int i = 0; i < criteria.Length; i++)
            {
                var c = criteria[i];
                if (c.LeftParenthesis == '(') tokens.Add('(');
                tokens.Add(Test(row, c));
                if (c.RightParenthesis == ')') tokens.Add(')');
                if (i < criteria.Length - 1) tokens.Add(c.LogicalOperator == LogicalOperator.Or ? LogicalOperator.Or : LogicalOperator.And);
            }
            int position = 0;
            return Or(tokens, ref position);
        }

        static bool Or(List<object> tokens, ref int position)
        {
            var result = And(tokens, ref position);
            while (position < tokens.Count && tokens[position] is LogicalOperator op && op == LogicalOperator.Or)
            {
                position++;
                result = And(tokens, ref position) | result;
            }
            return result;
        }

        static bool And(List<object> tokens, ref int position)
        {
            var result = Operand(tokens, ref position);
            while (position < tokens.Count && tokens[position] is LogicalOperator op && op == LogicalOperator.And)
            {
                position++;
                result = Operand(tokens, ref position) & result;
            }
            return result;
        }

        static bool Operand(List<object> tokens, ref int position)
        {
            if (position >= tokens.Count)
                return true;
            var token = tokens[position++];
            if (token is char open && open == '(')
            {
                var result = Or(tokens, ref position);
                if (position < tokens.Count && tokens[position] is char close && close == ')')
                    position++;
                return result;
            }
            return token is bool b && b;
        }

        /// <summary>Tests one criteria row against a record's value of its column.</summary>
        static bool Test(Row row, Criteria criteria)
        {
            var value = row[criteria.Column?.Column?.Name ?? string.Empty];
            var target = criteria.Value;
            if (target is ValueEnum special)
                target = special == ValueEnum.True ? true : special == ValueEnum.False ? false : special == ValueEnum.IsNull ? null : (object)(int)special;
            var text = Text(target);
            switch (criteria.Operator)
            {
                case OperatorEnum.IsEqual:
                    return target == null ? IsNull(value) : AreEqual(value, target);
                // A record with a null or database-null value counts as not equal and so matches
                // here, unlike SQL's <> with a value, which gives unknown for NULL and drops the
                // record.
                case OperatorEnum.IsNotEqual:
                    return target == null ? !IsNull(value) : !AreEqual(value, target);
                case OperatorEnum.IsGreaterThan:
                    return Compare(value, target) > 0;
                case OperatorEnum.IsGreaterThanOrEqual:
                case OperatorEnum.GreaterThanDate:
                    return Compare(value, target) >= 0;
                case OperatorEnum.IsLessThan:
                case OperatorEnum.LessThanDate:
                    return Compare(value, target) < 0;
                case OperatorEnum.IsLessThanOrEqual:
                    return Compare(value, target) <= 0;
                case OperatorEnum.YearEquals:
                    return AsDate(value)?.Year == AsInt(target);
                case OperatorEnum.MonthEquals:
                    return AsDate(value)?.Month == AsInt(target);
                case OperatorEnum.DayEquals:
                    return AsDate(value)?.Day == AsInt(target);
                case OperatorEnum.IsNull:
                    return IsNull(value);
                case OperatorEnum.IsNotNull:
                    return !IsNull(value);
                case OperatorEnum.Includes:
                    return !IsNull(value) && Text(value).IndexOf(text ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0;
                case OperatorEnum.StartsWith:
                    return !IsNull(value) && Text(value).StartsWith(text ?? string.Empty, StringComparison.OrdinalIgnoreCase);
                case OperatorEnum.EndsWith:
                    return !IsNull(value) && Text(value).EndsWith(text ?? string.Empty, StringComparison.OrdinalIgnoreCase);
                case OperatorEnum.Wildcarded:
                    return Like(value, (text ?? string.Empty).Replace('*', '%').Replace('?', '_'));
                // A record with no value matches here, while SQL's NOT LIKE gives unknown for NULL
                // and drops it.
                case OperatorEnum.NotWildcarded:
                    return !Like(value, (text ?? string.Empty).Replace('*', '%').Replace('?', '_'));
                default:
                    return false;
            }
        }

        /// <summary>The record column a field reads: its column name, without any table prefix.</summary>
        internal static string ColumnOf(PropertyDescriptor field)
            => ColumnOf((field as DBFieldDescriptor)?.ColumnName ?? field?.Name);

        internal static string ColumnOf(string name)
            => name == null ? null : name.Substring(name.LastIndexOf('.') + 1);

        /// <summary>Null, a database null, or empty text.</summary>
        internal static bool IsNull(object value)
            => value == null || value is DBNull || (value is string s && s.Length == 0);

        internal static bool AreEqual(object left, object right)
        {
            left = Normalize(left);
            right = Normalize(right);
            if (left == null || right == null)
                return left == null && right == null;
            return Compare(left, right) == 0;
        }

        /// <summary>
        /// Orders two values as the database would, converting one side to the other's type
        /// (a date, a truth value, an id or a number) where it is one. Null when either is null
        /// or a side cannot be read as the other's type.
        /// </summary>
        internal static int? Compare(object left, object right)
        {
            left = Normalize(left);
            right = Normalize(right);
            if (left == null || right == null)
                return null;
            if (left is DateTime || right is DateTime)
            {
                var l = AsDate(left);
                var r = AsDate(right);
                if (l == null || r == null) return null;
                var a = l.Value;
                var b = r.Value;
                if (a.Kind != b.Kind && a.Kind != DateTimeKind.Unspecified && b.Kind != DateTimeKind.Unspecified)
                {
                    a = a.ToUniversalTime();
                    b = b.ToUniversalTime();
                }
                return a.CompareTo(b);
            }
            if (left is bool || right is bool)
            {
                var l = AsBool(left);
                var r = AsBool(right);
                return l == null || r == null ? (int?)null : l.Value.CompareTo(r.Value);
            }
            if (left is Guid || right is Guid)
            {
                if (!Guid.TryParse(Text(left), out var l) || !Guid.TryParse(Text(right), out var r)) return null;
                return l.CompareTo(r);
            }
            if (IsNumber(left) || IsNumber(right))
            {
                var l = AsDecimal(left);
                var r = AsDecimal(right);
                if (l != null && r != null) return l.Value.CompareTo(r.Value);
            }
            return string.Compare(Text(left), Text(right), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>SQL LIKE: % matches any run of characters, _ one character; case is ignored.</summary>
        internal static bool Like(object value, string pattern)
        {
            // Empty text never matches here, not even the pattern %, though SQL's '' LIKE '%' is
            // true.
            if (IsNull(value) || pattern == null)
                return false;
            var regex = new StringBuilder("^");
            foreach (var c in pattern)
                regex.Append(c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()));
            regex.Append("$");
            return Regex.IsMatch(Text(Normalize(value)), regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }

        /// <summary>The items of an In right side: a collection, list text such as (1,'it''s',NULL), or one value.</summary>
        internal static IEnumerable<object> ListOf(object value)
        {
            if (value == null)
                return new object[0];
            if (value is string s)
            {
                s = s.Trim();
                return s.StartsWith("(") && s.EndsWith(")") ? ParseList(s.Substring(1, s.Length - 2)) : new object[] { s };
            }
            if (value is IEnumerable items)
                return items.Cast<object>().ToArray();
            return new[] { value };
        }

        static List<object> ParseList(string text)
        {
            var items = new List<object>();
            int i = 0;
            while (i < text.Length)
            {
                while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
                if (i < text.Length && text[i] == '\'')
                {
                    var item = new StringBuilder();
                    i++;
                    while (i < text.Length)
                    {
                        if (text[i] == '\'' && i + 1 < text.Length && text[i + 1] == '\'') { item.Append('\''); i += 2; }
                        else if (text[i] == '\'') { i++; break; }
                        else item.Append(text[i++]);
                    }
                    items.Add(item.ToString());
                    while (i < text.Length && text[i] != ',') i++;
                }
                else
                {
                    int start = i;
                    while (i < text.Length && text[i] != ',') i++;
                    var raw = text.Substring(start, i - start).Trim();
                    items.Add(string.Equals(raw, "NULL", StringComparison.OrdinalIgnoreCase) ? null : raw);
                }
                i++;
            }
            return items;
        }

        /// <summary>A value written as SQL text.</summary>
        internal static string Literal(object value)
        {
            value = Normalize(value);
            switch (value)
            {
                case null: return "NULL";
                case PropertyDescriptor field: return ColumnOf(field);
                case bool b: return b ? "1" : "0";
                case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                default:
                    return IsNumber(value) ? Text(value) : "'" + Text(value).Replace("'", "''") + "'";
            }
        }

        static object Normalize(object value)
        {
            if (value is DBNull) return null;
            if (value is DateTimeOffset offset) return offset.UtcDateTime;
            return value;
        }

        static string Text(object value) => value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);

        static bool IsNumber(object value)
            => value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
               || value is long || value is ulong || value is float || value is double || value is decimal;

        static DateTime? AsDate(object value)
        {
            value = Normalize(value);
            if (value is DateTime d) return d;
            if (value is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed)) return parsed;
            return null;
        }

        static bool? AsBool(object value)
        {
            if (value is bool b) return b;
            if (IsNumber(value)) return Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0;
            var s = Text(value)?.Trim();
            if (bool.TryParse(s, out var parsed)) return parsed;
            if (s == "1") return true;
            if (s == "0") return false;
            return null;
        }

        static decimal? AsDecimal(object value)
        {
            try
            {
                if (value is Enum) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                if (IsNumber(value)) return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                if (value is bool b) return b ? 1 : 0;
                if (decimal.TryParse(Text(value), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)) return parsed;
            }
            catch (OverflowException)
            {
            }
            return null;
        }

        static int? AsInt(object value)
        {
            var number = AsDecimal(value);
            return number == null ? (int?)null : (int)number.Value;
        }

        /// <summary>Sort order: nulls first, then as Compare orders them, else by text.</summary>
        sealed class SortComparer : IComparer<object>
        {
            internal static readonly SortComparer Instance = new SortComparer();

            public int Compare(object x, object y)
            {
                var xNull = IsNull(x);
                var yNull = IsNull(y);
                if (xNull || yNull)
                    return xNull == yNull ? 0 : xNull ? -1 : 1;
                return Query.Compare(x, y) ?? string.Compare(Text(x), Text(y), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
