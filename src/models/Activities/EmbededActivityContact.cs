using System;
using Act.SDK.Mapping;

namespace act.web.api.models.Activities
{
    /// <summary>A contact of a task: its id, name, e-mail address and whether it was invited.</summary>
    [MapHint]
    public class EmbededActivityContact
    {
        public Guid ID { get; set; }

        public string DisplayName { get; set; }

        public string EmailAddress { get; set; }

        public bool IsInvited { get; set; }
    }
}
