// Stand-in for the CRM engine's lock record of a database: its state, reason, comments, the user who set it and when it takes effect.
using System;

namespace Act.Framework.Database
{
    public partial class DatabaseLockInfo
    {
        public DatabaseLockState LockState { get; internal set; }

        public DatabaseLockReason? Reason { get; internal set; }

        public string Comments { get; internal set; }

        public Guid UserId { get; internal set; }

        public DateTime? Effective { get; internal set; }
    }
}
