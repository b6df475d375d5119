// Stand-in for the CRM engine's custom entity fields: a column of a custom entity's table.
using Act.Framework.Database;
using Act.Framework.MutableEntities;

namespace Act.Framework.CustomEntities
{
    public partial class CustomEntityFieldDescriptor : MutableEntityFieldDescriptor
    {
        public CustomEntityFieldDescriptor(string tableName, string columnName, string displayName, FieldDataType type)
            : base(tableName, columnName, displayName, type) { }

        /// <summary>The field's SQL alias; null when the field has none.</summary>
        public string Alias { get; set; }
    }
}
