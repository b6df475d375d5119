namespace act.web.api.Models
{
    /// <summary>
    /// A change event sent to the notification topic: the event name, who made the change, and the
    /// object after (and for updates before) the change.
    /// </summary>
    /// <typeparam name="T">The type of the object the event is about</typeparam>
    public class ActNotificationEvent<T> : NexusEvent<T>
    {
    }
}
