// Stand-in for the CRM engine's user, continued: whether the user is active (the ISACTIVE column).
namespace Act.Framework.Users
{
    public partial class User
    {
        public Status Status => Row["ISACTIVE"] is bool active && !active ? Status.Inactive : Status.Active;
    }
}
