// Stand-in for the CRM engine's schema metadata as lookups see it: whether a table is shown, a column's storage kind and pick list.
using System;
using Act.Framework.Database;

namespace Act.Framework.MetaData
{
    public partial class Table
    {
        /// <summary>Whether the table's records are shown in lists.</summary>
        public bool IsDisplayed { get; internal set; } = true;
    }

    public partial class Column
    {
        public enum ColumnTypeNum
        {
            Char,
            Varchar,
            Int,
            Decimal,
            Bit,
            DateTime,
            Guid,
            Text
        }

        public ColumnTypeNum ColumnType { get; internal set; } = ColumnTypeNum.Varchar;

        public PickListInfo PickList { get; internal set; } = new PickListInfo(Guid.Empty);

        /// <summary>The storage kind of a field type.</summary>
        internal static ColumnTypeNum TypeOf(FieldDataType type)
        {
            switch (type)
            {
                case FieldDataType.Int: return ColumnTypeNum.Int;
                case FieldDataType.Decimal:
                case FieldDataType.Money: return ColumnTypeNum.Decimal;
                case FieldDataType.Bit: return ColumnTypeNum.Bit;
                case FieldDataType.Date:
                case FieldDataType.DateTime:
                case FieldDataType.DateTimeOffset:
                case FieldDataType.DateTimeOffsetMDYTZ:
                case FieldDataType.Time:
                case FieldDataType.TimeStamp: return ColumnTypeNum.DateTime;
                case FieldDataType.Guid: return ColumnTypeNum.Guid;
                case FieldDataType.Memo: return ColumnTypeNum.Text;
                default: return ColumnTypeNum.Varchar;
            }
        }

        /// <summary>The pick list a column draws its values from; an empty id for none.</summary>
        public partial class PickListInfo
        {
            internal PickListInfo(Guid picklistId)
            {
                PicklistID = picklistId;
            }

            public Guid PicklistID { get; }
        }
    }
}
