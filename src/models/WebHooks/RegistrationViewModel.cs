/*
 * Carries a stored webhook's id, server, database, watched records, trigger, callback address and
 * any suspension time; unlike WebhookRequest, it holds no callback token, query options or table
 * name.
 */
using System;

namespace act.web.api.models.WebHooks
{
    /// <summary>A webhook sign-up as the service lists it.</summary>
    public class RegistrationViewModel
    {
        public Guid Id { get; set; }

        public string Server { get; set; }

        public string Database { get; set; }

        public MonitorHooks Monitor { get; set; }

        public TriggerEvents TriggerEvent { get; set; }

        public string CallbackUrl { get; set; }

        public string Description { get; set; }

        public DateTime? Suspended { get; set; }
    }
}
