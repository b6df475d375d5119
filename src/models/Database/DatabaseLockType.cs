namespace act.web.api.models.Database
{
    /// <summary>The lock state of the database, and how far a lock attempt has gone.</summary>
    public enum DatabaseLockType
    {
        Unlocked = 0,
        PendingLock = 1,
        Locked = 2,
        NoLockActive = Unlocked,
        LockAttemptInProcess = PendingLock,
        LockAttemptCompleted = Locked
    }
}
