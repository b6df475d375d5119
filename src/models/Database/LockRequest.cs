using Act.Framework.Database;

namespace act.web.api.models.Database
{
    /// <summary>A request to lock the database: why, a comment, and the minutes to wait before the lock.</summary>
    public class LockRequest
    {
        public int DelayUntilLock { get; set; }

        public DatabaseLockReason Reason { get; set; }

        public string Comments { get; set; }
    }
}
