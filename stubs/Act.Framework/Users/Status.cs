// Stand-in for the CRM engine's user states as a user record reports them.
namespace Act.Framework.Users
{
    public enum Status
    {
        Active,
        Inactive
    }
}
