// Stand-in for the CRM engine's schema metadata: a record type (entity) that lookups can search.
namespace Act.Framework.MetaData
{
    public partial class Entity
    {
        internal Entity(string name, string tableName)
        {
            Name = name;
            TableName = tableName;
        }

        public string Name { get; }

        internal string TableName { get; }
    }
}
