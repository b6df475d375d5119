using System;

namespace act.web.api.models.Opportunities
{
    /// <summary>
    /// The stage of an opportunity. A filter on ID or Name tests the opportunity's stage fields.
    /// </summary>
    public partial class Stage
    {
        public Guid ID { get; set; }

        public string Name { get; set; }
    }
}
