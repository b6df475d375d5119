using System;

namespace act.web.api.models.Opportunities
{
    /// <summary>
    /// The sales process of an opportunity. A filter on ID or Name tests the opportunity's process
    /// fields.
    /// </summary>
    public partial class Process
    {
        public Guid ID { get; set; }

        public string Name { get; set; }
    }
}
