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
            set { monitor = value; ChangedProperties.Add(nameof(Monitor)); }
        }

        /// <summary>The custom table watched when Monitor is database.</summary>
        public string MonitorName
        {
            get => monitorName;
            set { monitorName = value; ChangedProperties.Add(nameof(MonitorName)); }
        }

        public TriggerEvents TriggerEvent
        {
            get => triggerEvent;
            set { triggerEvent = value; ChangedProperties.Add(nameof(TriggerEvent)); }
        }

        /// <summary>OData options ($select, $filter, ...) for the records the webhook sends.</summary>
        public string QueryOption
        {
            get => queryOption;
            set { queryOption = value; ChangedProperties.Add(nameof(QueryOption)); }
        }

        public string CallbackUrl
        {
            get => callbackUrl;
            set { callbackUrl = value; ChangedProperties.Add(nameof(CallbackUrl)); }
        }

        public string CallbackToken
        {
            get => callbackToken;
            set { callbackToken = value; ChangedProperties.Add(nameof(CallbackToken)); }
        }

        public string Description
        {
            get => description;
            set { description = value; ChangedProperties.Add(nameof(Description)); }
        }
    }
}
