// Stand-in for the CRM engine's lookup criteria: (column, operator, value) rows joined by logical operators, evaluated by Store.Query.
using System;
using Act.Framework.Database;
using Act.Framework.MetaData;

namespace Act.Framework.Lookups
{
    /// <summary>Joins a criteria row to the next one; the last row has None.</summary>
    public enum LogicalOperator
    {
        None = 0,
        And,
        Or
    }

    public enum OperatorEnum
    {
        IsEqual,
        IsNotEqual,
        IsGreaterThan,
        IsGreaterThanOrEqual,
        IsLessThan,
        IsLessThanOrEqual,
        GreaterThanDate,
        LessThanDate,
        YearEquals,
        MonthEquals,
        DayEquals,
        IsNull,
        IsNotNull,
        Includes,
        StartsWith,
        EndsWith,
        Wildcarded,
        NotWildcarded,

        EqualTo = IsEqual,
        NotEqualTo = IsNotEqual
    }

    /// <summary>Values that stand for a condition rather than a literal.</summary>
    public enum ValueEnum
    {
        IsNull = 0,
        True,
        False
    }

    /// <summary>A column that criteria can test: its table and its column.</summary>
    public partial class CriteriaColumn
    {
        internal CriteriaColumn(DBFieldDescriptor field)
        {
            Table = new Table(field.TableName);
            Column = new Column(field.ColumnName, new DataType(DataType.DomainOf(field.ACTFieldType))) { ColumnType = Column.TypeOf(field.ACTFieldType) };
            DisplayName = field.DisplayName;
            Entity = new Entity(field.RecordType == RecordType.None ? field.TableName : field.RecordType.ToString().ToUpperInvariant(), field.TableName);
        }

        /// <summary>The field's name as users see it.</summary>
        public string DisplayName { get; }

        /// <summary>The record type the column belongs to.</summary>
        public Entity Entity { get; }

        public Table Table { get; }

        public Column Column { get; }
    }

    /// <summary>
    /// One criteria row. The two bytes are the characters before and after the row: '(' and ')'
    /// group rows, a space or zero adds nothing.
    /// </summary>
    public partial class Criteria
    {
        public Criteria(LogicalOperator logicalOperator, byte leftParenthesis, byte rightParenthesis, CriteriaColumn column, OperatorEnum op, object value)
        {
            LogicalOperator = logicalOperator;
            LeftParenthesis = leftParenthesis;
            RightParenthesis = rightParenthesis;
            Column = column;
            Operator = op;
            Value = value;
        }

        public LogicalOperator LogicalOperator { get; set; }

        internal byte LeftParenthesis { get; }

        internal byte RightParenthesis { get; }

        public CriteriaColumn Column { get; }

        public OperatorEnum Operator { get; }

        public object Value { get; }
    }

    /// <summary>Thrown when a query names a field that no column backs.</summary>
    [Serializable]
    public class InvalidColumnException : Exception
    {
        public InvalidColumnException(string message) : base(message) { }
    }
}
