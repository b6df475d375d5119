// Stand-in for the CRM engine's user manager: finds the users of the database (rows of USERS).
using System;
using System.Linq;

namespace Act.Framework.Users
{
    public partial class UserManager
    {
        readonly ActFramework framework;

        internal UserManager(ActFramework framework)
        {
            this.framework = framework;
        }

        /// <summary>The user with the id; null when there is none.</summary>
        public User GetUser(Guid id)
        {
            lock (framework.Store.Sync)
            {
                var row = framework.Store.Table("USERS").Get(id);
                return row == null ? null : new User(framework, row);
            }
        }

        /// <summary>The user with the user name or display name; null when there is none.</summary>
        public User GetUser(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            lock (framework.Store.Sync)
            {
                var row = framework.Store.Table("USERS").Rows.FirstOrDefault(r => string.Equals((string)r["USERNAME"], name, StringComparison.OrdinalIgnoreCase))
                    ?? framework.Store.Table("USERS").Rows.FirstOrDefault(r => string.Equals((string)r["DISPLAYNAME"], name, StringComparison.OrdinalIgnoreCase));
                return row == null ? null : new User(framework, row);
            }
        }
    }
}
