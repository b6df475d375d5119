using System.Collections.Generic;
using Newtonsoft.Json;

namespace act.web.api.models.WebHooks
{
    /// <summary>
    /// A webhook sign-up as the client sends it. ChangedProperties names each member the request
    /// set, so a partial update touches only those.
    /// </summary>
    public class WebhookRequest
    {
        MonitorHooks monitor;
        string monitorName;
        TriggerEvents triggerEvent;
        string queryOption;
        string callbackUrl;
        string callbackToken;
        string description;

        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        public MonitorHooks Monitor
        {
            get => monitor;
            set => Set(ref monitor, value, nameof(Monitor));
        }

        /// <summary>The custom table watched when Monitor is database.</summary>
        public string MonitorName
        {
            get => monitorName;
            set => Set(ref monitorName, value, nameof(MonitorName));
        }

        public TriggerEvents TriggerEvent
        {
            get => triggerEvent;
            set => Set(ref triggerEvent, value, nameof(TriggerEvent));
        }

        /// <summary>OData options ($select, $filter, ...) for the records the webhook sends.</summary>
        public string QueryOption
        {
            get => queryOption;
            set => Set(ref queryOption, value, nameof(QueryOption));
        }

        public string CallbackUrl
        {
            get => callbackUrl;
            set => Set(ref callbackUrl, value, nameof(CallbackUrl));
        }

        public string CallbackToken
        {
            get => callbackToken;
            set => Set(ref callbackToken, value, nameof(CallbackToken));
        }

        public string Description
        {
            get => description;
            set => Set(ref description, value, nameof(Description));
        }

        void Set<T>(ref T field, T value, string name)
        {
            field = value;
            ChangedProperties.Add(name);
        }
    }
}
