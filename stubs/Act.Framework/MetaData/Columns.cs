// Stand-in for the CRM engine's schema metadata: tables, their columns and the columns' data types.
using Act.Framework.Database;

namespace Act.Framework.MetaData
{
    /// <summary>The kinds of column data; the site casts them by number to its own list of kinds, so the order is kept.</summary>
    public enum DomainEnum
    {
        Text,
        Integer,
        Decimal,
        Float,
        Currency,
        Money,
        Bits,
        Date,
        DateTime,
        Address
    }

    public partial class Table
    {
        internal Table(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public partial class Column
    {
        internal Column(string name, DataType dataType)
        {
            Name = name;
            DataType = dataType;
        }

        public string Name { get; }

        public DataType DataType { get; }
    }

    public partial class DataType
    {
        internal DataType(DomainEnum domain)
        {
            DomainEnum = domain;
        }

        public DomainEnum DomainEnum { get; }

        /// <summary>The domain of a field type.</summary>
        internal static DomainEnum DomainOf(FieldDataType type)
        {
            switch (type)
            {
                case FieldDataType.Int: return DomainEnum.Integer;
                case FieldDataType.Decimal: return DomainEnum.Decimal;
                case FieldDataType.Money: return DomainEnum.Currency;
                case FieldDataType.Bit: return DomainEnum.Bits;
                case FieldDataType.Date: return DomainEnum.Date;
                case FieldDataType.DateTime:
                case FieldDataType.DateTimeOffset:
                case FieldDataType.DateTimeOffsetMDYTZ:
                case FieldDataType.Time:
                case FieldDataType.TimeStamp: return DomainEnum.DateTime;
                default: return DomainEnum.Text;
            }
        }
    }
}
