// Stand-in for the CRM engine's database lock states.
namespace Act.Framework.Database
{
    public enum DatabaseLockState
    {
        Unlocked,
        PendingLock,
        Locked
    }
}
