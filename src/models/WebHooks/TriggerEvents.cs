namespace act.web.api.models.WebHooks
{
    /// <summary>
    /// What sets a webhook off: a record created or edited, or (for activities) the alarm time
    /// reached.
    /// </summary>
    public enum TriggerEvents
    {
        Created,
        Edited,
        On
    }
}
