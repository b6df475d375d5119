// Stand-in for the CRM engine's reasons for locking a database.
namespace Act.Framework.Database
{
    public enum DatabaseLockReason
    {
        Maintenance,
        Backup,
        Restore,
        Synchronization,
        Other
    }
}
