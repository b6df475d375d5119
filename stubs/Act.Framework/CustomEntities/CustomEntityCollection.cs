// Stand-in for the CRM engine's custom entities of a database: the seed data's user-defined record types, each with a record manager.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Act.Framework.CustomEntities
{
    public partial class CustomEntityCollection
    {
        readonly ActFramework framework;

        internal CustomEntityCollection(ActFramework framework)
        {
            this.framework = framework;
        }

        internal IEnumerable<CustomEntityDefinition> Definitions => framework.Store.Seed.CustomEntities.Select(s => new CustomEntityDefinition(s));

        internal static string ParentOf(RecordType recordType)
        {
            switch (recordType)
            {
                case RecordType.Company:
                case RecordType.CustomCompany: return "Company";
                case RecordType.Contact:
                case RecordType.CustomContact: return "Contact";
                case RecordType.Group:
                case RecordType.CustomGroup: return "Group";
                case RecordType.Opportunity:
                case RecordType.CustomOpportunity: return "Opportunity";
                default: return null;
            }
        }

        /// <summary>The custom entities whose records link to records of this type.</summary>
        public CustomEntityDefinition[] GetCustomSubEntities(RecordType recordType)
        {
            var parent = ParentOf(recordType);
            return Definitions.Where(d => parent != null && d.IsLinkedTo(parent)).ToArray();
        }

        /// <summary>
        /// The parent-id column of a custom entity's link table, named CUST_<PARENT>_<ENTITY> with
        /// the column <PARENT>ID; null when no custom entity links to that parent so.
        /// </summary>
        internal CustomEntityFieldDescriptor GetLinkColumn(string table, string column)
        {
            foreach (var parent in new[] { "Company", "Contact", "Group", "Opportunity" })
            {
                var prefix = "CUST_" + parent.ToUpperInvariant() + "_";
                if (!table.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || !string.Equals(column, parent + "ID", StringComparison.OrdinalIgnoreCase))
                    continue;
                var entity = Definitions.FirstOrDefault(d => d.IsLinkedTo(parent) && string.Equals(d.Name.ToUpperInvariant(), table.Substring(prefix.Length), StringComparison.OrdinalIgnoreCase));
                if (entity != null)
                    return new CustomEntityFieldDescriptor(table.ToUpperInvariant(), column.ToUpperInvariant(), parent + " ID", Database.FieldDataType.Guid) { Alias = column.ToUpperInvariant(), RecordType = RecordType.CustomEntity };
            }
            return null;
        }

        /// <summary>The record manager of the custom entity of this name (case ignored); throws when there is none.</summary>
        public CustomEntityManager<T> GetSubEntityManager<T>(string entityName) where T : CustomSubEntity
        {
            var definition = Definitions.FirstOrDefault(d => string.Equals(d.Name, entityName, StringComparison.OrdinalIgnoreCase));
            if (definition == null)
                throw new ArgumentException(string.Format("Custom entity '{0}' does not exist.", entityName), nameof(entityName));
            return new CustomEntityManager<T>(framework, definition);
        }
    }
}
