// Stand-in for the CRM engine's note field descriptor: a column of the NOTE table.
using Act.Framework.Database;
using Act.Framework.MutableEntities;

namespace Act.Framework.Notes
{
    public partial class NoteFieldDescriptor : MutableEntityFieldDescriptor
    {
        public NoteFieldDescriptor(string tableName, string columnName, string displayName, FieldDataType type)
            : base(tableName, columnName, displayName, type) { }
    }
}
