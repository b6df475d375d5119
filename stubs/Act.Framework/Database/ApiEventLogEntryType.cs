// Stand-in for the CRM engine's kinds of logged API event; internal, as the site finds it by reflection beside its own enum.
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
