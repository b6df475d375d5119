namespace act.web.api.models.Calendar
{
    /// <summary>The kinds of calendar items.</summary>
    public enum CalendarRecordTypes
    {
        Activity,
        History
    }
}
