// Stand-in for the CRM engine's custom entity definition: a user-defined record type, its table and the record types it links to.
using System;
using System.Linq;
using Act.Framework.Store;

namespace Act.Framework.CustomEntities
{
    public partial class CustomEntityDefinition
    {
        internal CustomEntityDefinition(RecordTypeSeed seed)
        {
            Seed = seed;
        }

        internal RecordTypeSeed Seed { get; }

        public string Name => Seed.Name;

        public string TableName => Seed.Table;

        internal bool IsLinkedTo(string parent) => Seed.Parents.Any(p => string.Equals(p, parent, StringComparison.OrdinalIgnoreCase));
    }
}
