namespace act.web.api.Services
{
    /// <summary>
    /// Event names follow a lowercase "entity.action" form, with task events and activity series
    /// events kept in separate groups.
    /// </summary>
    public class EventService
    {
        public const string TaskCreated = "task.created";
        public const string TaskUpdated = "task.updated";
        public const string TaskDeleted = "task.deleted";
        public const string OrganizerChanged = "organizer.changed";

        public const string ActivitySeriesCreated = "activityseries.created";
        public const string ActivitySeriesUpdated = "activityseries.updated";
        public const string ActivitySeriesDeleted = "activityseries.deleted";
    }
}
