// Stand-in for the CRM engine's entity descriptor: names an entity of the schema metadata.
using Act.Framework.MetaData;

namespace Act.Framework.CustomEntities
{
    public partial class CustomEntityDescriptor
    {
        /// <summary>Found by the site by its parameter types.</summary>
        internal CustomEntityDescriptor(SchemaMetaData schema, string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
