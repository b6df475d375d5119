// Stand-in for the CRM engine's database object: its lock and its open sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Database;
using Act.Framework.Users;

namespace Act.Framework
{
    public partial class ActDatabase
    {
        public DatabaseLockInfo RetrieveDatabaseLockInfo() => framework.Database.LockInfo;

        /// <summary>One entry per logged-on session of this database.</summary>
        public IEnumerable<SessionUser> GetSessionUsers() =>
            ActFramework.OpenSessions(framework.Store).Select(f => new SessionUser
            {
                UserId = f.CurrentUser.ID,
                UserName = f.CurrentUser.UserName,
                HostName = f.HostName
            }).ToList();

        public bool IsUserLoggedOn(User user) => GetSessionUsers().Any(s => s.UserId == user.ID);
    }
}
