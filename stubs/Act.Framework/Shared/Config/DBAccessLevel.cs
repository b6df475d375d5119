// Stand-in for the CRM engine's preference scopes: the site reads a user's preferences.
namespace Act.Shared.Config
{
    public enum DBAccessLevel
    {
        USER
    }
}
