// Stand-in for the CRM engine's custom entity fields: a column of a custom entity's table.
using System;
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

        /// <summary>The field's value type as such (DateTime, not DateTime?): a custom record's fields are read and written as plain values.</summary>
        public override Type PropertyType => Nullable.GetUnderlyingType(base.PropertyType) ?? base.PropertyType;
    }
}
