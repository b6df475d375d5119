using Act.Framework.Database;

namespace act.web.api.models.MetaData.Schema
{
    /// <summary>The definition of a field to create.</summary>
    public class NewColumn
    {
        /// <summary>The field's display name; for a phone or address group, the name of the group.</summary>
        public string Name { get; set; }

        /// <summary>The kind of field: Phone and Address make a group of fields, Calculated a formula field.</summary>
        public FieldDataTypes Type { get; set; }

        public FieldDataType DataType { get; set; }

        public bool? IsAllowBlank { get; set; }

        public bool? IsPrimary { get; set; }

        public bool? IsTracked { get; set; }

        public string DefaultValue { get; set; }

        public string FieldFormat { get; set; }

        public int? Length { get; set; }

        public int? Precision { get; set; }

        public int? Scale { get; set; }

        public CalculatedField Calculated { get; set; }

        public NewPickListInfo Picklist { get; set; }

        public string ChangeEvent { get; set; }

        public string EnterEvent { get; set; }

        public string LeaveEvent { get; set; }
    }
}
