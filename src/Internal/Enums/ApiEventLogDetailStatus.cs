namespace act.web.api.Internal.Enums
{
    /// <summary>
    /// How an API event logged in the database ended. The names are those of the engine's own
    /// statuses, which are matched by name.
    /// </summary>
    public enum ApiEventLogDetailStatus
    {
        InProgress,
        CompletedSuccessfully,
        CompletedWithErrors
    }
}
