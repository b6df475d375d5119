using System;
using Act.Framework.Database;

namespace act.web.api.models.Database
{
    /// <summary>
    /// The lock state of the database: its kind, the reason and the user who set it, and when a
    /// pending lock takes effect.
    /// </summary>
    public class LockResult
    {
        public LockResult(DatabaseLockInfo info)
        {
            LockTypeId = (DatabaseLockType)(int)info.LockState;
            LockType = info.LockState.ToString();
            Reason = info.Reason?.ToString();
            UserId = info.UserId;
            Effective = info.Effective;
        }

        public DatabaseLockType LockTypeId { get; set; }

        public string LockType { get; set; }

        public string Reason { get; set; }

        public Guid UserId { get; set; }

        public DateTime? Effective { get; set; }
    }
}
