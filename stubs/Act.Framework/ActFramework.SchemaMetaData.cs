// Stand-in for the CRM engine's schema metadata of the session: read from the store when asked for.
namespace Act.Framework
{
    public partial class ActFramework
    {
        public MetaData.SchemaMetaData SchemaMetaData => new MetaData.SchemaMetaData(this);
    }
}
