/*
 * Publishes a typed notification event to SNS, tagged with a source and a message group id.
 */
using act.web.api.Models;

namespace act.web.api.Services
{
    public interface INotificationService
    {
        void PublishToSNS<T>(ActNotificationEvent<T> evnt, string source, string messageGroupId);
    }
}
