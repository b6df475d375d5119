// Stand-in for the CRM engine's preference scopes: a preference is kept for one user or for the database.
namespace Act.Shared.Config
{
    public enum DBAccessLevel
    {
        USER,
        DATABASE
    }
}
