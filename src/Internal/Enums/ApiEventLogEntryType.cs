namespace act.web.api.Internal.Enums
{
    /// <summary>
    /// The kinds of API event that the database's event log records. The names are those of the
    /// engine's own kinds, which are matched by name.
    /// </summary>
    public enum ApiEventLogEntryType
    {
        MAINTENANCE_DATABASE_BACKUP,
        MAINTENANCE_DATABASE_LOCK,
        MAINTENANCE_DATABASE_PENDING_LOCK,
        MAINTENANCE_DATABASE_UNLOCK
    }
}
