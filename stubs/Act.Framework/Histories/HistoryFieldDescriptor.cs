// Stand-in for the CRM engine's history field descriptor: a column of the HISTORY table.
using Act.Framework.Database;
using Act.Framework.MutableEntities;

namespace Act.Framework.Histories
{
    public partial class HistoryFieldDescriptor : MutableEntityFieldDescriptor
    {
        public HistoryFieldDescriptor(string tableName, string columnName, string displayName, FieldDataType type)
            : base(tableName, columnName, displayName, type) { }

        /// <summary>One of the fixed fields; its column is the field's name in capitals.</summary>
        public HistoryFieldDescriptor(HistoryField field)
            : base("HISTORY", field.ToString().ToUpperInvariant(), field.ToString(), TypeOf(field)) { }

        static FieldDataType TypeOf(HistoryField field)
        {
            switch (field)
            {
                case HistoryField.HistoryID: return FieldDataType.Guid;
                case HistoryField.HistoryType: return FieldDataType.Int;
                case HistoryField.StartTime:
                case HistoryField.EndTime:
                case HistoryField.CreateDate:
                case HistoryField.EditDate: return FieldDataType.DateTime;
                case HistoryField.Details: return FieldDataType.Memo;
                default: return FieldDataType.String;
            }
        }
    }
}
