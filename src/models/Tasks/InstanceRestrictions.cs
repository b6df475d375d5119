namespace act.web.api.models.Tasks
{
    /// <summary>
    /// Which occurrences of recurring tasks a task list shows: every one (Basic), or only the
    /// first pending one of each series. Numbered as the engine's FirstInstanceRestriction.
    /// </summary>
    public enum InstanceRestrictions
    {
        Basic,
        OngoingPendingTasks
    }
}
