namespace act.web.api.models.Lists
{
    /// <summary>
    /// A column that dynamic list criteria can test: its label, table, column, kind of data and,
    /// when it has one, its pick list.
    /// </summary>
    public class DynamicListMetadataFields
    {
        public string Name { get; set; }

        public string Table { get; set; }

        public string Column { get; set; }

        public Act.Framework.MetaData.DomainEnum DataType { get; set; }

        public DynamicListDropdown List { get; set; }
    }
}
