namespace act.web.api.models.MetaData.Schema
{
    /// <summary>The formula of a calculated field and the type of its result.</summary>
    public class CalculatedField
    {
        public string Formula { get; set; }

        public CalculatedFieldTypes FieldType { get; set; }

        /// <summary>The formula as it is shown, with field names.</summary>
        public string Fields { get; set; }
    }
}
