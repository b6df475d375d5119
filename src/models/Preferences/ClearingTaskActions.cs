namespace act.web.api.models.Preferences
{
    /// <summary>What is done when a task is cleared.</summary>
    public enum ClearingTaskActions
    {
        Nothing
    }
}
