// Stand-in for the CRM engine's database object: its lock, its open sessions and the names of its backup files.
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

        /// <summary>
        /// A file name for the database made of its name and the time: "Demo-20240501100000.zip".
        /// A span named Unique adds the milliseconds, so that two names never match; any other span
        /// keeps the name for the day.
        /// </summary>
        public string TimestampFileName(string extension, Enum span, out DateTime timestamp)
        {
            timestamp = DateTime.UtcNow;
            var format = span.ToString() == "Unique" ? "yyyyMMddHHmmssfff" : "yyyyMMdd";
            return string.Format("{0}-{1}.{2}", Name, timestamp.ToLocalTime().ToString(format, System.Globalization.CultureInfo.InvariantCulture), extension);
        }
    }
}
