namespace act.web.api.models.MetaData.TypeCodes
{
    /// <summary>A name and value of an enumeration, such as a field data type.</summary>
    public class EnumTypes
    {
        public string Name { get; set; }

        public byte Value { get; set; }
    }
}
