// Stand-in for the CRM engine's kinds of API event that the database's event log records.
// Internal: the site has its own enum of the same name and finds this one by reflection.
namespace Act.Framework.Database
{
    internal enum ApiEventLogEntryType
    {
        MAINTENANCE_DATABASE_BACKUP,
        MAINTENANCE_DATABASE_LOCK,
        MAINTENANCE_DATABASE_PENDING_LOCK,
        MAINTENANCE_DATABASE_UNLOCK
    }
}
