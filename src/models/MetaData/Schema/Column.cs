using System;
using Act.SDK.Mapping;

namespace act.web.api.models.MetaData.Schema
{
    /// <summary>
    /// A field of an entity as the schema describes it. Properties without a value set by the
    /// service are read by name from the engine's column.
    /// </summary>
    [MapHint]
    public class Column
    {
        public Guid Id { get; set; }

        /// <summary>The model property name of the field, e.g. "firstName" or "customFields/my_field".</summary>
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string AliasName { get; set; }

        public string TableName { get; set; }

        public string ColumnName { get; set; }

        public string RecordType { get; set; }

        /// <summary>The data type name, e.g. "String", "DateTime" or "Url".</summary>
        public string Type { get; set; }

        public string ColumnType { get; set; }

        public ushort? Length { get; set; }

        public int? Scale { get; set; }

        public bool IsAllowBlank { get; set; }

        public bool IsPrimary { get; set; }

        public bool IsTracked { get; set; }

        public bool IsDefinedField { get; set; }

        public bool IsDisplayed { get; set; }

        public bool IsProtected { get; set; }

        public bool IsNullable { get; set; }

        public bool IsVirtual { get; set; }

        public string DefaultValue { get; set; }

        public string FieldFormat { get; set; }

        public string ChangeEvent { get; set; }

        public string EnterEvent { get; set; }

        public string LeaveEvent { get; set; }

        public PickListInfo Picklist { get; set; }
    }
}
