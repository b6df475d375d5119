// Stand-in for the CRM engine's schema designer: lists, adds, changes and removes the fields of a record type.
using System;
using System.Linq;
using Act.Framework.CustomEntities;

namespace Act.Framework.Database
{
    public partial class FieldDescriptorCollection
    {
        /// <summary>Fields have no per-user access in the stand-in, so both kinds of access list every field.</summary>
        public FieldDescriptor[] GetFields(RecordType recordType, FieldDescriptorAccess access)
            => GetFields(recordType).ToArray();

        /// <summary>The fields of an entity that is not one of the record types by name, or of a custom entity; none when neither has its name.</summary>
        public FieldDescriptor[] GetFields(CustomEntityDescriptor descriptor, FieldDescriptorAccess access)
        {
            foreach (var recordType in RecordTypeNames.Where(r => r.Key < RecordType.CustomContact).Select(r => r.Key))
                if (string.Equals(MetaData.SchemaMetaData.EntityNameOf(RecordTypeNames[recordType]), descriptor.Name, StringComparison.OrdinalIgnoreCase))
                    return GetFields(recordType, access);
            var custom = framework.Store.Seed.CustomEntities.FirstOrDefault(c => string.Equals(c.Name, descriptor.Name, StringComparison.OrdinalIgnoreCase));
            return custom == null ? new FieldDescriptor[0] : GetFields<FieldDescriptor>(framework.Store, custom, RecordType.CustomEntity);
        }

        Store.RecordTypeSeed SchemaOf(RecordType recordType)
        {
            if (!RecordTypeNames.TryGetValue(recordType, out var name) || !framework.Store.Schema.TryGetValue(name, out var schema))
                throw new InvalidOperationException(string.Format("The record type {0} has no fields.", recordType));
            return schema;
        }

        /// <summary>Writes a field into its record type's schema; a field the schema lacks is added, unless its column is taken.</summary>
        public void Save(FieldDescriptor descriptor)
        {
            var schema = SchemaOf(descriptor.RecordType);
            lock (framework.Store.Sync)
            {
                var seed = schema.Fields.FirstOrDefault(f => f.ID == descriptor.ID);
                if (seed == null)
                {
                    if (schema.Fields.Any(f => string.Equals(f.Column, descriptor.ColumnName, StringComparison.OrdinalIgnoreCase)))
                        throw new InvalidOperationException(string.Format("The field '{0}' already exists.", descriptor.ColumnName));
                    seed = new Store.FieldSeed { Column = descriptor.ColumnName };
                    schema.Fields.Add(seed);
                }
                descriptor.TableName = schema.Table;
                descriptor.WriteTo(seed);
            }
        }

        /// <summary>Removes a field from its record type's schema, and its values from the records.</summary>
        public void Delete(FieldDescriptor descriptor)
        {
            var schema = SchemaOf(descriptor.RecordType);
            lock (framework.Store.Sync)
            {
                schema.Fields.RemoveAll(f => f.ID == descriptor.ID);
                foreach (var row in framework.Store.Table(schema.Table).Rows)
                    row.Values.Remove(descriptor.ColumnName);
            }
        }

        /// <summary>Descriptors and schema metadata are read from the store on every call, so there is nothing to reload.</summary>
        public void RefreshSchema()
        {
        }
    }
}
