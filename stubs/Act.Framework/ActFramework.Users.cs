// Stand-in for the CRM engine's session: its user manager.
using Act.Framework.Users;

namespace Act.Framework
{
    public partial class ActFramework
    {
        UserManager users;

        public UserManager Users => users ?? (users = new UserManager(this));
    }
}
