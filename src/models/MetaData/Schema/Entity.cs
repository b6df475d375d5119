using Act.SDK.Mapping;

namespace act.web.api.models.MetaData.Schema
{
    /// <summary>An entity (record type) of the database.</summary>
    [MapHint]
    public class Entity
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string TableName { get; set; }

        public string RecordType { get; set; }

        /// <summary>The record types of the entity's parents, sorted and comma-separated.</summary>
        public string Parents { get; set; }
    }
}
