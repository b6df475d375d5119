namespace act.web.api.models.Database
{
    /// <summary>The lock state of the database, and how far a lock attempt has gone.</summary>
    public enum DatabaseLockType
    {
        Unlocked,
        PendingLock,
        Locked,
        NoLockActive,
        LockAttemptInProcess,
        LockAttemptCompleted
    }
}
