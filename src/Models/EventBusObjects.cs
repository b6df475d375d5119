using act.web.api.Security;

namespace act.web.api.Models
{
    /// <summary>
    /// This class defines the structure of what is broadcast to the client-side event bus
    /// </summary>
    /// <typeparam name="T">The type of the object to broadcast</typeparam>
    public class NexusEvent<T>
    {
        /// <summary>
        /// The name of the event
        /// </summary>
        public string Event { get; set; }
        /// <summary>
        /// The entity that the event is about
        /// </summary>
        public T Object { get; set; }
        /// <summary>
        /// For update events, the object prior to updates.
        /// </summary>
        public T OldObject { get; set; }
        /// <summary>
        /// Who initiated the event.
        /// </summary>
        public Claims Claims { get; set; }
    }

    /// <summary>
    /// Holds a task id and the user ids before and after the change, all as plain strings; nothing
    /// here checks that they are set or differ.
    /// </summary>
    public class TasOrganizerChanged
    {
        public string OldUserId { get; set; }
        public string NewUserId { get; set; }
        public string TaskId { get; set; }
    }
}
