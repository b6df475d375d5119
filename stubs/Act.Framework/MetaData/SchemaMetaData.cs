// Stand-in for the CRM engine's schema metadata: the tables with their columns and the entities (the custom ones with their parents), read from the store's schema.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Act.Framework.Database;

namespace Act.Framework.MetaData
{
    public partial class SchemaMetaData
    {
        internal SchemaMetaData(ActFramework framework)
        {
            foreach (var recordType in FieldDescriptorCollection.RecordTypeNames.Keys.Where(r => r < RecordType.CustomContact))
            {
                var name = FieldDescriptorCollection.RecordTypeNames[recordType];
                if (!framework.Store.Schema.TryGetValue(name, out var schema) || TableByName.Contains(schema.Table))
                    continue;
                var table = new Table(schema.Table);
                foreach (var field in FieldDescriptorCollection.GetFields<FieldDescriptor>(framework.Store, recordType))
                    table.ColumnByName[field.ColumnName] = Column.Of(field);
                TableByName[schema.Table] = table;
                EntityByName[EntityNameOf(name)] = new Entity(EntityNameOf(name), schema.Table);
            }
            // The custom entities, each below the record types it links to.
            foreach (var custom in framework.Store.Seed.CustomEntities)
            {
                var table = new Table(custom.Table);
                foreach (var field in FieldDescriptorCollection.GetFields<FieldDescriptor>(framework.Store, custom, RecordType.CustomEntity))
                    table.ColumnByName[field.ColumnName] = Column.Of(field);
                TableByName[custom.Table] = table;
                EntityByName[custom.Name] = new Entity(custom.Name, custom.Table) { ParentEntities = custom.Parents.Select(p => (Entity)EntityByName[p]).ToArray() };
            }
        }

        public IDictionary TableByName { get; } = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);

        public IDictionary EntityByName { get; } = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);

        /// <summary>The entity name of a record type: its own name, but "product_service" for products.</summary>
        internal static string EntityNameOf(string recordTypeName)
            => string.Equals(recordTypeName, "Product", StringComparison.OrdinalIgnoreCase) ? "product_service" : recordTypeName;
    }
}
