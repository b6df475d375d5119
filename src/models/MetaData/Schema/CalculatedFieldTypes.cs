namespace act.web.api.models.MetaData.Schema
{
    /// <summary>Result types of a calculated field; the names match the engine's field data types.</summary>
    public enum CalculatedFieldTypes
    {
        String,
        Int,
        Decimal,
        Money,
        Date
    }
}
