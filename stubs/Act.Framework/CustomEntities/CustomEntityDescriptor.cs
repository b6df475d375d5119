// Stand-in for the CRM engine's entity descriptor: names an entity of the schema metadata.
using Act.Framework.MetaData;

namespace Act.Framework.CustomEntities
{
    public partial class CustomEntityDescriptor
    {
        internal CustomEntityDescriptor(SchemaMetaData schema, string name)
        {
            Schema = schema;
            Name = name;
        }

        internal SchemaMetaData Schema { get; }

        public string Name { get; }
    }
}
