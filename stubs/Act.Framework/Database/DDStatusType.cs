// Stand-in for the CRM engine's state of a database's demo data.
namespace Act.Framework.Database
{
    public enum DDStatusType
    {
        Nothing,
        Created,
        Deleted
    }
}
