using System.Collections.Generic;
using act.web.api.Models;
using act.web.api.Services.SNS;

namespace act.web.api.Services
{
    /// <summary>
    /// Hands change events to the notification topic. The source, when given, travels as the
    /// message's "source" attribute.
    /// </summary>
    public class NotificationService : INotificationService
    {
        private readonly ISnsPublishService snsPublishService;

        public NotificationService(ISnsPublishService snsPublishService)
        {
            this.snsPublishService = snsPublishService;
        }

        public void PublishToSNS<T>(ActNotificationEvent<T> evnt, string source, string messageGroupId)
        {
            var attributes = string.IsNullOrEmpty(source) ? null : new Dictionary<string, string> { { "source", source } };
            snsPublishService.Publish(evnt, messageGroupId, attributes);
        }
    }
}
